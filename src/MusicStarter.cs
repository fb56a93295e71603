/*
 * Feeds scene state into FMOD global parameters that drive the music. Awake pushes the
 * inspector-set game state, area and stage type, and subscribes to the static stage-cleared event.
 * The setters let UnityEvents change each value later.
 */
using UnityEngine;

public class MusicStarter : MonoBehaviour
{
    [SerializeField] private GameStates.GameState _gameState;
    [SerializeField] private GameStates.Biotope _biotope;
    [SerializeField] private GameStates.Stagetype _stagetype;

    private void Awake()
    {
        ResetParamter();

        // The event is static, so OnDestroy must remove this handler or it would outlive the
        // object.
        AbstractStageController.OnStageCleared += StageFinished;
    }

    private void OnDestroy()
    {
        AbstractStageController.OnStageCleared -= StageFinished;
    }

    public void SetGameState(int value) //Nur für UnityEvent
    {
        _gameState = (GameStates.GameState)value;

        // The same integer is both cast to the enum and sent as the parameter, so the enum values
        // and the FMOD parameter values are the same numbers.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Game_State", value);
    }

    public void SetBiotope(int value) //Nur für UnityEvent
    {
        _biotope = (GameStates.Biotope)value;

        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Area_Type", value);
    }

    public void SetStagetype(int value) //Nur für UnityEvent
    {
        _stagetype = (GameStates.Stagetype)value;

        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Stage_Type", value);
    }

    private void ResetParamter()
    {
        // A None value leaves the existing global parameter as it was.
        if (_gameState != GameStates.GameState.None)
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Game_State", (float)_gameState, false);
        if (_biotope != GameStates.Biotope.None)
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Area_Type", (float)_biotope, false);
        if (_stagetype != GameStates.Stagetype.None)
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Stage_Type", (float)_stagetype, false);

        // Every state except Inventory clears the stage-clear flag, so a new stage starts
        // uncleared.
        if (_gameState != GameStates.GameState.Inventory)
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Is_Stage_Clear", 0, false);
    }

    private void StageFinished()
    {
        // Shop stages never raise the stage-clear flag.
        if (_stagetype != GameStates.Stagetype.Shop)
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Is_Stage_Clear", (float)1);
    }
}
