/*
 * Runs a scene that loads a map, shows a start button once both the map and the inventory report
 * ready, offers the merge tutorial once per save, and then moves to another scene. Readiness
 * arrives from outside through MapReady and InventoryReady, and both funnel into ReadyCheck.
 * Leaving goes through SwitchScene: it blocks repeat calls, clears the temporary container, raises
 * OnFirstLevelStarted on the opening stage, and loads either after the achievement display or
 * after a one-second fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Databox;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BetweenController : MonoBehaviour
{
    public static BetweenController instance;

    [SerializeField] private GameObject startButton;
    private bool mapReady;
    private bool inventoryReady;

    [SerializeField] private MapLoader mapLoader;

    [SerializeField] private GameObject inventoryTutorial;

    [SerializeField] private Databox.DataboxObject gameSave, runSave;

    public Action OnFirstLevelStarted;

    private void Awake() {
        if(instance == null) {
            instance = this;
        }
        // The map loads in Awake, ahead of any Start, even on a component that did not become the
        // static instance.
        mapLoader.Load();
    }

    private bool isSwitchingScene = false;

    void Start()
    {
        gameSave.LoadDatabase();
        // The flag is read after LoadDatabase. When it is already true, the tutorial check is
        // never scheduled.
        if(!gameSave.GetData<BoolType>(TableName: DataTable_KEYS.GameProgression.TableName, EntryName: DataTable_KEYS.GameProgression.Tutorial.EntryName, DataKey: DataTable_KEYS.GameProgression.Tutorial._MergeTutorial).Value)
        {
            // The check runs once, half a second later, not in this frame.
            Invoke(nameof(CheckForMergeTutorial), 0.5f);
        }
        Cursor.visible = true;
    }

    void CheckForMergeTutorial()
    {
        if(InventoryController.instance.AreThereMergableItems() && !InventoryController.instance.nonInteractableInventory)
        {
            inventoryTutorial.SetActive(true);
            InventoryInputHandler.instance.SetBlockInputs(true);
            // The flag is written and saved only when the tutorial actually shows. With no
            // mergeable items it stays false, and the check is scheduled again the next time this
            // scene starts.
            gameSave.GetData<BoolType>(TableName: DataTable_KEYS.GameProgression.TableName, EntryName: DataTable_KEYS.GameProgression.Tutorial.EntryName, DataKey: DataTable_KEYS.GameProgression.Tutorial._MergeTutorial).Value = true;
            gameSave.SaveDatabase();
        }
    }

    public void MapReady(bool value)
    {
        mapReady = value;
        ReadyCheck();
    }

    public void InventoryReady(bool value)
    {
        inventoryReady = value;
        ReadyCheck();
    }

    void ReadyCheck()
    {
        // With a non-interactable inventory the start button keeps whatever state it had.
        if(InventoryController.instance.nonInteractableInventory) return;

        // Both flags must be true. A later MapReady(false) or InventoryReady(false) hides the
        // button again.
        if(mapReady && inventoryReady)
        {
            startButton.SetActive(true);
        }
        else
        {
            startButton.SetActive(false);
        }
    }

    public void SwitchScene(string name)
    {
        // The flag is never cleared, so only the first call on this component acts.
        if (isSwitchingScene) return;
        isSwitchingScene = true;

        InventoryController.instance.ClearTempContainer();
        // The first-level check reads runSave before the load starts, so listeners fire while this
        // scene is still loaded.
        CheckFirstLevel();
        HandleAchievementsLoadScene(name);
    }

    void HandleAchievementsLoadScene(string sceneName)
    {
        if (AchievementSystem.Instance != null)
        {
            // On this path the load waits for AchievementsDisplayed and no fade is started.
            AchievementSystem.Instance.AchievementsDisplayed += () => SceneManager.LoadScene(sceneName);
            AchievementSystem.Instance.InvokeShowAchievements();
        }
        else
        {
            StartCoroutine(LoadScene(sceneName));
        }
    }

    private void CheckFirstLevel()
    {
        var biotopNr = DataBoxTools.GetCurrentBiotop(runSave).Value;
        var currentStage = DataBoxTools.GetCurrentStageX(runSave);
        var stageFinished = DataBoxTools.GetStageFinished(runSave);
        // Biotope 0, stage 0 and not finished counts as the first level. Biotope 0, stage 0
        // already finished raises no event.
        bool isFirstLevel = biotopNr == 0 && currentStage == 0 && !stageFinished;
        if (isFirstLevel)
        {
            OnFirstLevelStarted?.Invoke();
        }
    }

    IEnumerator LoadScene(string sceneName)
    {
        // The fade and the wait both last 1 second, so the load begins as the fade ends.
        BlackScreenFade.Instance.FadeIn(1f);
        yield return new WaitForSeconds(1f);
        SceneManager.LoadScene(sceneName);
    }
}
