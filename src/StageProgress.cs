/*
 * Keeps a kill count and a total that can grow during the stage, and redraws the bar and the text
 * after every change.
 */
using DG.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Kill counter of the stage, shown as a bar and a "killed / total" text.
/// </summary>
public class StageProgress : Singleton<StageProgress>
{
    [SerializeField] private Image progressBar;
    [SerializeField] private TMP_Text progressText;

    public int CurrentlyKilled { get; private set; }
    public int TotalEnemyLimit { get; private set; }

    public void Init(int total)
    {
        CurrentlyKilled = 0;
        TotalEnemyLimit = total;
        UpdateDisplay();
    }

    public void IncreaseCurrentlyKilled(int amount)
    {
        CurrentlyKilled += amount;
        UpdateDisplay();
    }

    public void IncreaseTotalEnemyLimit(int amount)
    {
        TotalEnemyLimit += amount;
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        if (progressBar != null)
        {
            // The fill is kills over total, clamped to 0..1: 3 of 12 gives 0.25, 15 of 12 stays
            // full, and a total of zero shows empty instead of dividing by zero.
            progressBar.fillAmount = TotalEnemyLimit > 0 ? Mathf.Clamp01((float)CurrentlyKilled / TotalEnemyLimit) : 0;
        }
        if (progressText != null)
        {
            progressText.text = CurrentlyKilled + " / " + TotalEnemyLimit;
        }
    }
}
