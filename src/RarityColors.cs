/*
 * ScriptableObject asset, created from the editor's asset menu, that holds an inspector-set color
 * array.
 */
using UnityEngine;

[CreateAssetMenu(fileName =  "RarityColors", menuName = "ScriptableObjects/RarityColors", order = 1)]
public class RarityColors : ScriptableObject
{
    public Color[] colors;
}
