using FMODUnity;
using UnityEngine;

// Manges the Parameters of the Banks set in Unitys Resources folder on certain events that apply to the banks of all biomes
// Script is placed in the StageController Prefab GameObject of the respective Boss Level
public class FMODBossParameterManager : MonoBehaviour
{
    [SerializeField] private string _bossPhaseParameter = "Boss_Phase", _stageTypeParameter = "Stage_Type", _stageClearParameter = "Is_Stage_Clear";

    private float _currentBossPhase;

    private void Start()
    {
        // Resets the phase on every boss level load, so the counter starts at 1 and not at the
        // last fight's value.
        RuntimeManager.StudioSystem.setParameterByName(_bossPhaseParameter, 1);  // Start of fight
        RuntimeManager.StudioSystem.setParameterByName(_stageClearParameter, 0); // Not done at start
    }

    // Called by LoadingScreenController script after Boss Arena is loaded
    public void StartBossFight()
    {
        // 2 marks a boss stage; BossDefeated sets 0 for a normal level.
        RuntimeManager.StudioSystem.setParameterByName(_stageTypeParameter, 2); // boss stage
    }

    // Incremented by every boss' base class script on each phase
    public void IncrementBossPhaseParameter()
    {
        // Reads the current global value before incrementing, so phase 1 becomes 2, then 3.
        RuntimeManager.StudioSystem.getParameterByName(_bossPhaseParameter, out _currentBossPhase);
        RuntimeManager.StudioSystem.setParameterByName(_bossPhaseParameter, ++_currentBossPhase);
    }

    // Called by LeaveBossLevelCollision script after boss is defeated...
    // ...in this case, public access comes not from another Script but from the inspector
    public void BossDefeated()
    {
        // Clear is set before the stage type returns to 0.
        RuntimeManager.StudioSystem.setParameterByName(_stageClearParameter, 1);
        RuntimeManager.StudioSystem.setParameterByName(_stageTypeParameter, 0); // back to normal Level
    }
}
