using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Health bars of the wall boss; each wall layer takes the next free bar.
/// </summary>
public class WallBossHealthBars : MonoBehaviour
{
    [SerializeField] private Image[] healthbars;

    private int nextBar;

    public Image GetHealthbar()
    {
        return healthbars[nextBar++];
    }
}
