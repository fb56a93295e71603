/*
 * Runs the main menu. Start loads the initial database and either writes a fresh run save or loads
 * the existing one. Init then shows the Continue button only when the save marks a run as ongoing.
 * The buttons set StaticSettings and go through LoadScene, which fades to black for one second
 * before loading the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using Databox;
using UnityEngine;
using UnityEngine.SceneManagement;




public class MainMenu : MonoBehaviour
{
    [SerializeField] DataboxObject runSave;
    [SerializeField] DataboxObject initial;
    [SerializeField] DataboxObject gameSave;
    [SerializeField] DataboxObject defaultTable;

    [SerializeField] GameObject _continueButton;
    [SerializeField] DataboxSchemes _runSaveSchema;
    [SerializeField] MapGenerator mapGenerator;
    [SerializeField] MapLoader mapLoader;
    [SerializeField] FMODAreaBankLoader _areaBankLoader;


    private void Start()
    {
        initial.LoadDatabase();
        // Without a save file, one is written and Init runs at once. Otherwise Init is subscribed
        // before LoadDatabase so it runs when the load reports completion.
        if (!System.IO.File.Exists(runSave.savePath))
        {
            runSave.SaveDatabase();
            Init();
        }
        else
        {
            runSave.OnDatabaseLoaded += Init;
            runSave.LoadDatabase();
        }

        UnityEngine.Cursor.visible = true;
    }

    void Init()
    {
        // A missing entry or a false value leaves the Continue button unactivated.
        if (runSave.TryGetData<BoolType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName,
            DataTable_KEYS.Game.GameRunState._Ongoing, out BoolType data))
        {
           
            if (data.Value)
            {
                _continueButton.SetActive(true);
            }
        }
    }

    public void ContinueGame()
    {
        
        Debug.Log("ContinueGame Pressed");

        // The area bank is loaded before switching to HomeBase.
        _areaBankLoader.LoadNewAreaBank();
        StartCoroutine(LoadScene("HomeBase"));
    }

    public void SetBiotopeID(int ID) => StaticSettings.BIOTOP_ID = ID;

    public void NewGame(bool doTutorial)
    {
        Debug.Log("NewGame Pressed");
        StaticSettings.BIOTOP_ID = 0;
        StaticSettings.DO_PLAY_TUTORIAL = doTutorial;
        StaticSettings.IS_NEW_GAME = true;
        StartCoroutine(LoadScene("GenerateWorld"));
    }

    public void NewGame()
    {
        StaticSettings.BIOTOP_ID = 0;
        // The tutorial runs when IS_SHOW_DEMO is set or when the stored _PlayTutorial flag is
        // false. For example, a false flag outside demo mode calls NewGame(true).
        bool tutorialPlayed =  gameSave.GetData<BoolType>(DataTable_KEYS.GameProgression.TableName,
            DataTable_KEYS.GameProgression.Tutorial.EntryName,
            DataTable_KEYS.GameProgression.Tutorial._PlayTutorial).Value;

        NewGame(StaticSettings.IS_SHOW_DEMO || tutorialPlayed == false);
    }

    public void OpenGumMachineStage()
    {
        StartCoroutine(LoadScene("HomeBase"));
    }

    public void Exit()
    {
        Application.Quit();
    }

    IEnumerator LoadScene(string sceneName)
    {
        // The wait matches the one-second fade, so the scene switch starts once the screen is
        // black.
        BlackScreenFade.Instance.FadeIn(1f);
        yield return new WaitForSeconds(1);
        SceneManager.LoadSceneAsync(sceneName);
    }

    private void OnDisable()
    {
        // Matches the subscription in Start and does no harm when Init was never subscribed.
        runSave.OnDatabaseLoaded -= Init;
    }
}
