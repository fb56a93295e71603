/*
 * Shows a minutes:seconds time in a text element and can run a pulsing alarm on it; the first
 * Timer is published as Instance.
 */
using TMPro;
using UnityEngine;

public class Timer : MonoBehaviour
{
    public static Timer Instance;
    [SerializeField] private TMP_Text textElement;
    [SerializeField] private Color color0;
    [SerializeField] private Color color1;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        
        // Starts by showing 15.1 seconds, which renders as "0:15".
        this.SetTime(15.1f);
    }

    public void SetTextVisibility(bool isVisible)
    {
        this.textElement.gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// Minutes and seconds are truncated to whole numbers, and negative times get a leading minus;
    /// 75.9 shows "1:15" and -75.9 shows "-1:15".
    /// </summary>
    public void SetTime(float time)
    {
        if (time >= 0)
        {
            this.textElement.text = ((int)(time / 60f)).ToString() + ':' + ((int)(time % 60)).ToString("D2");
        }
        else
        {
            this.textElement.text = '-' + ((int)(Mathf.Abs(time) / 60f)).ToString() + ':' + ((int)(Mathf.Abs(time) % 60)).ToString("D2");
        }
    }

    /// <summary>
    /// Alarm0 runs on whole seconds and Alarm1 half a second later. Each second the text grows by 5
    /// points in color0, then shrinks back in color1.
    /// </summary>
    public void Alarm()
    {
        InvokeRepeating("Alarm0", 0f, 1f);
        InvokeRepeating("Alarm1", 0.5f, 1f);
    }

    /// <summary>
    /// Once the text reads "0:00", this applies one last pulse and stops repeating.
    /// </summary>
    private void Alarm0()
    {
        if (textElement.text == "0:00")
        {
            CancelInvoke("Alarm0");
            textElement.color = color0;
            textElement.fontSize += 5;
            textElement.rectTransform.anchoredPosition -= new Vector2(3.5f, 0f);
        }
        else
        {
            textElement.color = color0;
            textElement.fontSize += 5;
            textElement.rectTransform.anchoredPosition -= new Vector2(3.5f, 0f);
        }
    }

    private void Alarm1()
    {
        // After Alarm0 stops, nothing resets the colour between ticks, so this finds color1 still
        // set. It then restores color0 and the larger size, and stops too.
        if (textElement.color == color1)
        {
            CancelInvoke("Alarm1");
            textElement.color = color0;
            textElement.fontSize += 5;
            textElement.rectTransform.anchoredPosition -= new Vector2(3.5f, 0f);
        }
        else
        {
            textElement.color = color1;
            textElement.fontSize -= 5;
            textElement.rectTransform.anchoredPosition += new Vector2(3.5f, 0f);
        }
    }

}
