using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Red screen border: shown while the player is at low health, flashed on every hit.
/// </summary>
public class RedBorderManager : MonoBehaviour
{
    public static RedBorderManager Instance;

    [SerializeField] private Image border;
    [SerializeField] private int lowHealth = 1;
    [SerializeField] private float lowHealthAlpha = 0.5f;

    private float restAlpha;

    private void Awake()
    {
        Instance = this;
    }

    public void SetHealth(int currentHp)
    {
        restAlpha = currentHp <= lowHealth ? lowHealthAlpha : 0;
        border.color = new Color(border.color.r, border.color.g, border.color.b, restAlpha);
    }

    public void Hit()
    {
        border.DOKill();
        border.color = new Color(border.color.r, border.color.g, border.color.b, 1);
        border.DOFade(restAlpha, 0.5f);
    }
}
