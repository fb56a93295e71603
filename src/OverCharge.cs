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

        var kickAttack = (_player.transform).GetComponentInChildren<KickAttack>();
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
