using Databox;
using FMODUnity;
using UnityEngine;

// Script loads the banks containing the events of the current biome.
// It does so by first unloading the last scene's bank that is stored in the Databox
// and then loading the new bank
// Script is placed in the Systems/SoundSystem of the Level Prefab
public class FMODAreaBankLoader : MonoBehaviour
{
    /// <summary>
    /// Kept in the inspector alongside the run save.
    /// </summary>
    [SerializeField] private DataboxObject _gameSave;
    [SerializeField] private DataboxObject _runSave;

    /// <summary>
    /// Static, so the old area ID survives the level prefab being destroyed and rebuilt between
    /// scenes.
    /// </summary>
    private static int _oldAreaID, _newAreaID;
    private string _oldAreaName, _newAreaName;

    // Method is called by the TransitionScenes script when the transition starts
    public void SetOldAreaID(int ID)
    {
        _oldAreaID = ID;
    }

    // Method is called by the LoadingScene script when loading Level Scene is completed
    public void LoadNewAreaBank()
    {
        // Gets new level ID from Databox
        _newAreaID = _runSave.GetCurrentBiotop().Value;

        // Returns if loaded level ID is out of range
        if (_newAreaID < (int)GameStates.Biotope.Under || _newAreaID > (int)GameStates.Biotope.Jungle)
        {
            // Out-of-range IDs load nothing, since GetAreaBankName would only return "None".
            Debug.LogError("Bank Area ID is out of Range");
            return;
        }

        // Convert new level ID to actual name of the Bank
        _newAreaName = GetAreaBankName(_newAreaID);
        
        // Loading happens before the old bank is unloaded elsewhere, so shared events keep a bank
        // in memory during the transition.
        RuntimeManager.LoadBank(_newAreaName);
        Debug.Log($"Area Bank {_newAreaName} loaded");
    }

    // Method is called by the TransitionScenes script when the transition ends
    public void UnloadOldAreaBank()
    {
        // Returns if last loaded loaded level ID is out of range
        if (_oldAreaID < (int)GameStates.Biotope.Under || _oldAreaID > (int)GameStates.Biotope.Jungle)
        {
            Debug.LogError("Bank Area ID is out of Range");
            return;
        }

        // Convert last loaded level ID to actual name of the Bank
        _oldAreaName = GetAreaBankName(_oldAreaID);

        // Unloads Bank
        RuntimeManager.UnloadBank(_oldAreaName);
        Debug.Log($"Area Bank {_oldAreaName} unloaded");
    }


    // Called when entering end train scene from Boss/Minigame Scene to check, if manipulation of Banks is neccessary
    public void ManageAllAreaBanks()
    {
        _newAreaID = _runSave.GetCurrentBiotop().Value;
        // Same biome means the right bank is already loaded, so unloading and reloading it would
        // only cut sounds.
        if (_newAreaID == _oldAreaID)
        {
            Debug.Log("No Banks managed");
            return;
        }

        // Unload runs first here, so the new bank is loaded after the old one is gone; with equal
        // IDs this path is skipped above.
        UnloadOldAreaBank();
        LoadNewAreaBank();
    }

    // Helper function to match level ID to Bank name
    private string GetAreaBankName(int type)
    {
        // IDs must match the GameStates.Biotope range checked by the callers; anything else maps to "None".
        string biome = type switch
        {
            (int)GameStates.Biotope.Under => "Area_Underground",
            (int)GameStates.Biotope.Water => "Area_Water",
            (int)GameStates.Biotope.Lava => "Area_Lava",
            (int)GameStates.Biotope.Science => "Area_Science",
            (int)GameStates.Biotope.Jungle => "Area_Jungle",
            _ => "None",
        };
        return biome;
    }
}
