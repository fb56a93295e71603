/*
 * One energy slot in the HUD: an Image whose fill amount shows how full the slot is, and a slot
 * that can be nudged up or down.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyContainer : MonoBehaviour
{
    [SerializeField] private Image fillImage;
    [SerializeField] private RectTransform Slot;

    public void SetFilled(float filled)
    {
        this.fillImage.fillAmount = filled;
    }

    public float GetFill()
    {
        return fillImage.fillAmount;
    }

    /// <summary>
    /// Adds to the current height, so repeated calls shift the slot further each time.
    /// </summary>
    public void SetYOffset(float offset)
    {
        this.Slot.localPosition = new Vector2(this.Slot.localPosition.x, this.Slot.localPosition.y + offset);
    }
}
