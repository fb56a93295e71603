/*
 * ShowHealthbar sets the fill and makes the bar fully visible, then Update fades it out each frame
 * until alpha drops below zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealthbar : MonoBehaviour
{
    private float showHealthSeconds = 1f;

    bool _showHealthbar = false;

    [SerializeField]
    Image healthbarInfo;

    [SerializeField]
    private CanvasGroup HPCanvasGroup;
    void Start()
    {
        HPCanvasGroup.alpha = 0f;
    }

    void Update()
    {
        if (_showHealthbar)
        {
            HealthbarFadeOut();
        }
    }

    public void ShowHealthbar(float healthPercent)
    {
        healthbarInfo.fillAmount = healthPercent;
        _showHealthbar = true;
        HPCanvasGroup.alpha = 1f;
    }

    void HealthbarFadeOut() 
    {
        // Fades from 1 to 0 over showHealthSeconds, so in about one second at the default.
        HPCanvasGroup.alpha -= Time.deltaTime / showHealthSeconds;
        if (HPCanvasGroup.alpha < 0f) {_showHealthbar = false;}
    }
}
