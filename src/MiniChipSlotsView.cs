/*
 * Shows up to minSlots.Length chip indicators. The first maxSlots are enabled, the first
 * placedCount of those show the placed sprite, and the rest of the images are hidden. With 5
 * images, maxSlots 3 and placedCount 1, the result is placed, free, free, hidden, hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniChipSlotsView : MonoBehaviour
{
    [SerializeField] private Image[] minSlots;
    [SerializeField] private Sprite free;
    [SerializeField] private Sprite placed;
    
    public void Init(int maxSlots, int placedCount)
    {
        for (int i = 0; i < Mathf.Min(maxSlots, minSlots.Length); i++)
        {
            minSlots[i].gameObject.SetActive(true);
            if (i < placedCount)
            {
                minSlots[i].sprite = placed;
            }
            else
            {
                minSlots[i].sprite = free;
            }
        }

        for (int i = maxSlots; i < minSlots.Length; i++)
        {
            minSlots[i].gameObject.SetActive(false);
        }
    }
}
