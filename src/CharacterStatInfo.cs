/*
 * Shows a character's stats on a set of optional StatLine widgets. SetPlayerStats stores the stats
 * and fills every assigned line. It also subscribes each line to that stat's change event, so
 * later changes reach the display. RemoveStats sets every assigned line to 0 for cards that have
 * no stats to show.
 */
using Databox;
using UnityEngine;

public class CharacterStatInfo : MonoBehaviour
{
    [Header("Stat References")]
    [SerializeField] protected StatLine hp;
    [SerializeField] protected StatLine energy;
    [Space]
    [SerializeField] protected StatLine strength;
    [SerializeField] protected StatLine powerLoad;
    [SerializeField] protected StatLine critChance;
    [Space]
    [SerializeField] protected StatLine jumps;
    [SerializeField] protected StatLine evasion;
    [SerializeField] protected StatLine luck;
    [SerializeField] protected StatLine maxBallsCount;
    [SerializeField] protected StatLine maxChipCount;
    [SerializeField] protected StatLine maxInventoryCount;
    /// <summary>
    /// Last stats passed to SetPlayerStats; RemoveStats leaves this reference as it is.
    /// </summary>
    protected PlayerStats playerStats;
    public void SetPlayerStats(PlayerStats stats)
    {
        this.playerStats = stats;
        this.AssignStats();
    }


    /// <summary>
    /// Each line is written with the stat's current value and a format string in which {0} takes
    /// the value. Lines left unassigned in the Inspector are skipped, so a panel can show any
    /// subset of stats.
    /// </summary>
    protected void AssignStats()
    {
        // health
        if (hp != null)
        {
            hp.SetStatValue(playerStats.MaxHealth.Value, "{0}");
            // hp.OnChange is called whenever MaxHealth raises OnValueChanged; every other line
            // below is hooked up the same way.
            playerStats.MaxHealth.OnValueChanged += hp.OnChange;
        }
        if (energy != null)
        {
            energy.SetStatValue(playerStats.MaxEnergy.Value, "{0}");
            playerStats.MaxEnergy.OnValueChanged += energy.OnChange;
        }

        // power
        if (strength != null)
        {
            strength.SetStatValue(playerStats.KickStrength.Value, "{0}");
            playerStats.KickStrength.OnValueChanged += strength.OnChange;
        }
        if (powerLoad != null)
        {
            powerLoad.SetStatValue(playerStats.PowerLoadingSpeed.Value, "{0}");
            playerStats.PowerLoadingSpeed.OnValueChanged += powerLoad.OnChange;
        }
        if (critChance != null)
        {
            // Crit chance, evasion and luck are shown with a percent sign.
            critChance.SetStatValue(playerStats.CritChance.Value, "{0} %");
            playerStats.CritChance.OnValueChanged += critChance.OnChange;
        }

        // movement
        if (jumps != null)
        {
            jumps.SetStatValue(playerStats.MaxJumps.Value, "{0}");
            playerStats.MaxJumps.OnValueChanged += jumps.OnChange;
        }
        if (evasion != null)
        {
            evasion.SetStatValue(playerStats.Dodge.Value, "{0} %");
            playerStats.Dodge.OnValueChanged += evasion.OnChange;
        }
        if (luck != null)
        {
            luck.SetStatValue(playerStats.Luck.Value, "{0} %");
            playerStats.Luck.OnValueChanged += luck.OnChange;
        }

        // inventory
        if (maxBallsCount != null)
        {
            maxBallsCount.SetStatValue(playerStats.MaxBallCount.Value, "{0}");
            playerStats.MaxBallCount.OnValueChanged += maxBallsCount.OnChange;
        }
        if (maxChipCount != null)
        {
            maxChipCount.SetStatValue(playerStats.MaxChipCount.Value, "{0}");
            playerStats.MaxChipCount.OnValueChanged += maxChipCount.OnChange;
        }
        if (maxInventoryCount != null)
        {
            maxInventoryCount.SetStatValue(playerStats.MaxInventoryCount.Value, "{0}");
            playerStats.MaxInventoryCount.OnValueChanged += maxInventoryCount.OnChange;
        }
    }

    /// <summary>
    /// Writes 0 to every assigned line with that line's usual format, so the percentage lines keep
    /// their sign. Subscriptions made by AssignStats are left in place.
    /// </summary>
    public void RemoveStats()
    {
        // health
        if (hp != null)
        {
            hp.SetStatValue(0, "{0}");
        }
        if (energy != null)
        {
            energy.SetStatValue(0, "{0}");
        }

        // power
        if (strength != null)
        {
            strength.SetStatValue(0, "{0}");
        }
        if (powerLoad != null)
        {
            powerLoad.SetStatValue(0, "{0}");
        }
        if (critChance != null)
        {
            critChance.SetStatValue(0, "{0} %");
        }

        // movement
        if (jumps != null)
        {
            jumps.SetStatValue(0, "{0}");
        }
        if (evasion != null)
        {
            evasion.SetStatValue(0, "{0} %");
        }
        if (luck != null)
        {
            luck.SetStatValue(0, "{0} %");
        }

        // inventory
        if (maxBallsCount != null)
        {
            maxBallsCount.SetStatValue(0, "{0}");
        }
        if (maxChipCount != null)
        {
            maxChipCount.SetStatValue(0, "{0}");
        }
        if (maxInventoryCount != null)
        {
            maxInventoryCount.SetStatValue(0, "{0}");
        }
    }
}
