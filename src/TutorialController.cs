using Databox;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialController : AbstractStageController
{
    [SerializeField] private DataboxObject gameSave;
    [SerializeField] private Train train;
    [SerializeField] private Transform arrivePosition;
    [SerializeField] private Transform playerSpawnPoint;
    [SerializeField] private Transform ballsSpawnPoint;
    private void Awake()
    {
        Instance = this;
        initial.LoadDatabase();
#if !UNITY_EDITOR
        Cursor.visible = false;
#endif
    }

    public override void StageClear()
    {
        train.SetExitCallbacks(OnEndArrived,DestroyPlayerAndBalls);
    }

    void OnEndArrived()
    {
        gameSave.LoadDatabase();
        gameSave
            .GetData<BoolType>(DataTable_KEYS.GameProgression.TableName,
                DataTable_KEYS.GameProgression.Tutorial.EntryName, DataTable_KEYS.GameProgression.Tutorial._PlayTutorial).Value = true;
        gameSave.SaveDatabase();
        StaticSettings.DO_PLAY_TUTORIAL = false;
        SceneManager.LoadScene("GeneralLevel");
    }

    void DestroyPlayerAndBalls()
    {
        Destroy(playerInstance);
        for (int i = 0; i < ballInstances.Length; i++)
        {
            
            Destroy(ballInstances[i].gameObject);
            
        }
    }
    public void HandlePlayer()
    {
        SpawnPlayer();
        playerInstance.SetActive(true);
        playerInstance.transform.position = playerSpawnPoint.position;
    }
    
    public void HandleBalls()
    {
        for (int i = 0; i < ballInstances.Length; i++)
        {
            ballInstances[i].gameObject.SetActive(true);
            ballInstances[i].transform.position = ballsSpawnPoint.position;
        }
    }

    public void BackToMainMenu()
    {
        ResumeGame();
        SceneManager.LoadScene("MainScreen");
        
    }

}
