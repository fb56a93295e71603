using System;
using UnityEngine;

/// <summary>
/// Opens and closes the pause menu and stops the stage's time while it is open.
/// </summary>
public class PauseManager : MonoBehaviour
{
    public event Action paused;

    [SerializeField] private GameObject pauseMenu;

    public void Pause()
    {
        AbstractStageController.Instance.PauseGame();
        pauseMenu.SetActive(true);
        paused?.Invoke();
    }

    public void Resume()
    {
        pauseMenu.SetActive(false);
        AbstractStageController.Instance.ResumeGame();
    }
}
