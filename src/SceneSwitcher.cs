using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts loading the named scene asynchronously in single mode, replacing the open scenes, without
/// waiting for the load to finish.
/// </summary>
public class SceneSwitcher : MonoBehaviour
{
    public void LoadScene(string sceneName)
    {
        SceneManager.LoadSceneAsync(sceneName);
    }
}
