/*
 * Shows one stat as a name and a formatted value, with an optional points bar scaled by
 * pointsFactor. OnChange reuses the last format given to SetStatValue, so SetStatValue must run
 * first.
 */
using Databox;
using TMPro;
using UnityEngine;

public class StatLine : MonoBehaviour
{
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text valueText;
    [SerializeField] private StatLinePoints statLinePoints;

    [SerializeField] private float pointsFactor = 1;
    
    private string _format;

    public void SetStatName(string statName)
    {
        nameText.text = statName;
    }

    public void SetStatValue(int statValue, string format)
    {
        _format = format;
        valueText.text = string.Format(format, statValue);
        
        // The cast truncates, so a value of 7 with factor 0.5 shows 3 points.
        statLinePoints?.SetCount((int)(statValue * pointsFactor));
    }

    public void OnChange(DataboxType _type)
    {
        IntType newType = (IntType)_type;
        
        SetStatValue(newType.Value, _format);
    }
    
}
