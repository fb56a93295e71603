using UnityEngine;
using UnityEngine.SceneManagement;

public class FinishSceneHandler : MonoBehaviour
{

    private float _timer;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // The timer gains 1 per second, starting one second after Start, so it counts whole
        // seconds only.
        InvokeRepeating("Count", 1f, 1);
    }

    private void Count()
    {
        _timer++;
    }

    [SerializeField] private float timeAfterLeaveAllowed = 10f;

    public void LoadScene(string sceneName)
    {
        // The comparison is strict. With 10, leaving works from the 11th tick, about 11 seconds
        // in. Earlier calls are ignored.
        if(timeAfterLeaveAllowed < _timer)
        {
            SceneManager.LoadScene(sceneName);
        }
    }
}
