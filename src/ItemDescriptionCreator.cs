/*
 * Builds rich-text descriptions in which each stat is a line with its localized name and value,
 * wrapped in a color tag. The positive color is used when the value is above zero and the negative
 * color otherwise, so zero counts as negative. Awake converts both colors to hex once, and the
 * description methods use those strings, so they need Awake to have run. The first instance to
 * wake becomes instance; later ones still compute their own colors.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ItemDescriptionCreator : MonoBehaviour
{
    /// <summary>
    /// Set only while it is still null, so a second creator never replaces the first.
    /// </summary>
    public static ItemDescriptionCreator instance;

    [SerializeField]
    private Color positiveColor;
    [SerializeField]
    private Color negativeColor;

    private string colorCodePos;
    private string colorCodeNeg;

    private const string Weight_Special = "special";
    private const string Weight_Light = "light";
    private const string Weight_Medium = "medium";
    private const string Weight_Heavy = "heavy";
   
    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        colorCodePos = ColorUtility.ToHtmlStringRGBA(positiveColor);
        colorCodeNeg = ColorUtility.ToHtmlStringRGBA(negativeColor);
    }

    public string GetBallDescription(string description, List<string> statNames, List<int> statValues, int weight, int slots)
    {
        StringBuilder sb = new StringBuilder();

        // Damage is looked up before the null and count checks below, so a stat list with no
        // "damage" entry gives index -1 and no damage line is written.
        int index = statNames != null ? statNames.IndexOf("damage") : -1;
        // Damage is printed first and only when it is positive. The loop below skips that index,
        // so a damage value of 0 or less appears nowhere.
        if (index >= 0 && statValues != null && index < statValues.Count && statValues[index] > 0)
        {
            sb.AppendLine("<color=#" + colorCodePos + ">" + LocalizeString.GetAttributesLocalization("damage") + " : " + statValues[index].ToString() + "</color>");
        }

        // If the two lists differ in length, every other stat is left out, but a damage line may
        // still have been written above.
        if (statNames != null && statValues != null && statNames.Count == statValues.Count)
        {
            for (int i = 0; i < statValues.Count; i++)
            {
                if(i!=index)
                {
                    if (statValues[i] > 0)
                    {
                        sb.AppendLine("<color=#" + colorCodePos + ">" + LocalizeString.GetAttributesLocalization(statNames[i]) + " : " + statValues[i].ToString() + "</color>");
                    }
                    else
                    {
                        sb.AppendLine("<color=#" + colorCodeNeg + ">" + LocalizeString.GetAttributesLocalization(statNames[i]) + " : " + statValues[i].ToString() + "</color>");
                    }
                }
            }
        }
        // A blank line separates the stats from the description text, so with no stats the text
        // begins with an empty line.
        sb.AppendLine();
        sb.AppendLine(description);

        return sb.ToString();
    }

    /// <summary>
    /// Maps -1, 1, 2 and 3 to localized weight labels; any other value, including 0, gives an empty
    /// string.
    /// </summary>
    private string WeightToString(int weight)
    {
        switch (weight)
        {
            case -1:
                return LocalizeString.GetUILocalization(Weight_Special);
            case 1:
                return LocalizeString.GetUILocalization(Weight_Light);
            case 2:
                return LocalizeString.GetUILocalization(Weight_Medium);
            case 3:
                return LocalizeString.GetUILocalization(Weight_Heavy);
            default:
                return "";
        }
    }

    /// <summary>
    /// Same layout as GetBallDescription, but without moving damage to the front; stats appear in
    /// list order.
    /// </summary>
    public string GetItemDescription(string description, List<string> statNames, List<int> statValues)
    {
        StringBuilder sb = new StringBuilder();

        if (statNames != null && statValues != null && statNames.Count == statValues.Count)
        {
            for (int i = 0; i < statValues.Count; i++)
            {
                if (statValues[i] > 0)
                {
                    sb.AppendLine("<color=#" + colorCodePos + ">" + LocalizeString.GetAttributesLocalization(statNames[i]) + " : " + statValues[i].ToString() + "</color>");
                }
                else
                {
                    sb.AppendLine("<color=#" + colorCodeNeg + ">" + LocalizeString.GetAttributesLocalization(statNames[i]) + " : " + statValues[i].ToString() + "</color>");
                }
            }
        }
        sb.AppendLine();
        sb.AppendLine(description);

        return sb.ToString();
    }
}
