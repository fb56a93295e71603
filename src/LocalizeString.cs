/*
 * Looks up localized text by table name and entry key through Unity Localization, and returns null
 * after logging when the lookup throws. The per-table helpers below only pass one of the fixed
 * table names to GetLocalization, so every caller has to cope with a null result.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class LocalizeString
{
    public static string ATTRIBUTE_TABLE = "Attributes";
    public static string BALLCHIPS_TABLE = "BallChips";
    public static string BALLS_TABLE = "Balls";
    public static string CHARACTER_TABLE = "Character";
    public static string CHARACTERCHIPS_TABLE = "CharacterChips";
    public static string UI_TABLE = "UI";
    public static string ACHIEVEMENTS_TABLE = "Achievements";

    /// <summary>
    /// A new LocalizedString is built on each call and resolved synchronously with
    /// GetLocalizedString. Any exception from that lookup is logged as a missing key and turned
    /// into null.
    /// </summary>
    public static string GetLocalization(string tableName, string key)
    {
        LocalizedString localizedText = new LocalizedString
        {
            TableReference = tableName,
            TableEntryReference = key
        };
        try
        {
            return localizedText.GetLocalizedString();
        }
        catch
        {
            Debug.Log("Key Missing: " + key + " in Table: " + tableName);
            return null;
        }
    }

    public static string GetUILocalization(string key)
    {
        return GetLocalization(UI_TABLE, key);
    }

    public static string GetAttributesLocalization(string key)
    {
        return GetLocalization(ATTRIBUTE_TABLE, key);
    }

    public static string GetBallChipsLocalization(string key)
    {
        return GetLocalization(BALLCHIPS_TABLE, key);
    }

    public static string GetBallsLocalization(string key)
    {
        return GetLocalization(BALLS_TABLE, key);
    }

    public static string GetCharacterLocalization(string key)
    {
        return GetLocalization(CHARACTER_TABLE, key);
    }

    public static string GetCharacterChipLocalization(string key)
    {
        return GetLocalization(CHARACTERCHIPS_TABLE, key);
    }

    public static string GetAchievementLocalization(string key)
    {
        return GetLocalization(ACHIEVEMENTS_TABLE, key);
    }
}
