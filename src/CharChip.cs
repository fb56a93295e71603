/*
 * Base class for player chips: Init gives each chip its player and two parallel stat lists, where
 * StatNames[i] pairs with StatValues[i], and subclasses look up a value by the index of its name.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CharChip : MonoBehaviour
{
    [field: SerializeField] protected PlayerBehaviour _player { get; private set; }
    public List<string> StatNames { get; private set; } = new();
    public List<int> StatValues { get; private set; } = new();

    public virtual void Init(PlayerBehaviour player, List<string> statNames, List<int> statValues)
    {
        // The lists are stored by reference as passed in.
        StatNames = statNames;
        StatValues = statValues;
        _player = player;
    }
}
