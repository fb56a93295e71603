/*
 * One heart icon: a fill object toggled on or off, and a slot whose height offset adds up with
 * each call.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeartContainer : MonoBehaviour
{
    [SerializeField] private GameObject Fill;
    [SerializeField] private RectTransform Slot;

    public void SetFill(bool fill)
    {
        this.Fill.SetActive(fill);
    }

    public void SetYOffset(float offset)
    {
        this.Slot.localPosition = new Vector2(this.Slot.localPosition.x, this.Slot.localPosition.y + offset);
    }
}
