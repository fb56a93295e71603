/*
 * Draws the player's energy as a row of EnergyContainer slots under this object.
 * SetMaxEnergyPoints rebuilds the row, and SetCurrentEnergy or RefillAnimation fill it. The first
 * instance is reachable through the static instance field.
 */
using UnityEngine;

public class EnergyHUD : MonoBehaviour
{
    [SerializeField] private EnergyContainer energyContainer;
    private EnergyContainer[] energy;
    [SerializeField] private float offset = 0f;
    public static EnergyHUD instance;

    /// <summary>
    /// The object stays hidden until SetMaxEnergyPoints is called.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        gameObject.SetActive(false);
    }

    public void SetMaxEnergyPoints(int count)
    {
        this.gameObject.SetActive(true);
        energy = new EnergyContainer[count];
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Destroy(this.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < energy.Length; i++)
        {
            EnergyContainer temp = Instantiate(energyContainer, Vector3.zero, Quaternion.identity, this.transform);
            energy[i] = temp;
        }
        for (int i = 0; i < energy.Length; i++)
        {
            // Even slots move up by offset and odd slots move down, giving a zigzag row.
            if (i % 2 == 0)
            {
                energy[i].SetYOffset(offset);
            }
            else
            {
                energy[i].SetYOffset(-offset);
            }
        }
        SetCurrentEnergy(count, 1f);
    }

    public void RefillAnimation(float fillValue, int _currentEnergy)
    {
        energy[_currentEnergy].SetFilled(fillValue);
    }

    /// <summary>
    /// Slots below count are full, slots above it are empty, and slot count gets the partial fill;
    /// 4 slots, count 2 and fill 0.4 give 1, 1, 0.4, 0. When count equals the slot count, every
    /// slot is full and fill goes unused.
    /// </summary>
    public void SetCurrentEnergy(int count, float fill)
    {
        for (int i = 0; i < energy.Length; i++)
        {
            if (i < count)
            {
                energy[i].SetFilled(1f);
            }
            else if (i > count)
            {
                energy[i].SetFilled(0f);
            }
            else if (i == count)
            {
                energy[count].SetFilled(fill);
            }
        }
    }
}
