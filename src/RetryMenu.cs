using UnityEngine;

/// <summary>
/// Pause menu entry that gives up the current run: the player dies and a new run starts.
/// </summary>
public class RetryMenu : MonoBehaviour
{
    public static RetryMenu Instance;

    [SerializeField] private GameObject menu;

    private void Awake()
    {
        Instance = this;
    }

    public void Kill()
    {
        if (menu != null)
        {
            menu.SetActive(false);
        }
        (AbstractStageController.Instance as StageController)?.CharacterDead();
    }
}
