/*
 * Builds a PlayerStats from the run save, loading that database first if it is not yet loaded,
 * then fills the stat display.
 */
using Databox;
using UnityEngine;
using UnityEngine.UI;


public class CharacterStatWindow : CharacterStatInfo
{
    [SerializeField] private DataboxObject runSave;
    
    void Start()
    {
        if (!this.runSave.databaseLoaded)
            this.runSave.LoadDatabase();

        playerStats = new PlayerStats(this.runSave);
        AssignStats();
    }
}
