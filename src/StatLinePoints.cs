/*
 * Draws a count on a fixed row of point images in bands the length of the row. Up to one row, the
 * first count images are light and the rest dark. In the second band, pink-dark points overlay a
 * light row. Beyond two rows, pink-light points overlay pink-dark.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatLinePoints : MonoBehaviour
{
    [SerializeField] private Sprite sLight;
    [SerializeField] private Sprite sDark;
    [SerializeField] private Sprite pinkDark;
    [SerializeField] private Sprite pinkLight;
    [SerializeField] private Image[] pointImages;
    
    public void SetCount(int count)
    {
        // first section - dark to light
        if (count <= pointImages.Length)
        {
            for (int i = 0; i < pointImages.Length; i++)
            {
                if (i < count)
                {
                    pointImages[i].sprite = sLight;
                }
                else
                {
                    pointImages[i].sprite = sDark;
                }
            }
        }
        else if (count <= pointImages.Length * 2)
        {
            // With 5 images and a count of 7, i + 5 < 7 holds for i 0 and 1, so two images are
            // pink dark and three are light.
            for (int i = 0; i < pointImages.Length; i++)
            {
                // extend points - max per row
                if (i + pointImages.Length < count)
                {
                    pointImages[i].sprite = pinkDark;
                }
                else
                {
                    pointImages[i].sprite = sLight;
                }
            }
        }
        else
        {
            // Any count above three rows makes every image pink light.
            for (int i = 0; i < pointImages.Length; i++)
            {
                // extend points - max per row
                if (i + (pointImages.Length * 2) < count)
                {
                    pointImages[i].sprite = pinkLight;
                }
                else
                {
                    pointImages[i].sprite = pinkDark;
                }
            }
        }
        
    }
}
