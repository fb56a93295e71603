/*
 * Draws the player's health as a row of HeartContainer icons. SetMaxHealthPoints rebuilds the row
 * and SetCurrentHP updates it. The first instance is published through the static instance field,
 * and the object stays hidden until the row is built.
 */
using UnityEngine;

public class HealthPointsHUD : MonoBehaviour
{
    [SerializeField] private HeartContainer heardContainer;
    private HeartContainer[] hearts;
    public static HealthPointsHUD instance;
    [SerializeField] private float offset = 0f;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        this.gameObject.SetActive(false);
    }

    public void SetMaxHealthPoints(int count)
    {
        this.gameObject.SetActive(true);
        this.hearts = new HeartContainer[count];
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Destroy(this.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < this.hearts.Length; i++)
        {
            HeartContainer temp = Instantiate(heardContainer, Vector3.zero, Quaternion.identity, this.transform);
            this.hearts[i] = temp;
        }
        // Hearts alternate up and down by offset, as in the energy row.
        for (int i = 0; i < this.hearts.Length; i++)
        {
            if (i % 2 == 0)
            {
                this.hearts[i].SetYOffset(offset);
            }
            else
            {
                this.hearts[i].SetYOffset(-offset);
            }
        }
        this.SetCurrentHP(count);
    }

    /// <summary>
    /// The first count hearts show their fill and the rest show empty; 5 hearts and count 3 give
    /// full, full, full, empty, empty.
    /// </summary>
    public void SetCurrentHP(int count)
    {
        for (int i = 0; i < this.hearts.Length; i++)
        {
            if (i < count)
            {
                hearts[i].SetFill(true);
            }
            else if (i >= count)
            {
                hearts[i].SetFill(false);
            }
        }
    }
}
