using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Enables overcharge on the player's kick as soon as the chip is initialized.
/// </summary>
public class OverCharge : CharChip
{
    public override void Init(PlayerBehaviour player, List<string> statNames, List<int> statValues)
    {
        base.Init(player, statNames, statValues);

        // The stage adds chips while the player is still inactive, so inactive children are searched.
        var kickAttack = (_player.transform).GetComponentInChildren<KickAttack>(true);
        if (kickAttack)
        {
            kickAttack.SetOverCharge(true);
        }
        else
        {
            Debug.LogError("Could not find any Script to attach CharChip OverCharge");
        }
    }
}
