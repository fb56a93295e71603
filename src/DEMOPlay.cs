using UnityEngine;
using UnityEngine.SceneManagement;

public class DEMOPlay : MonoBehaviour
{
    [SerializeField] private float timeUntilPlay = 60f;

    float timer;

    private void Start()
    {
        timer = timeUntilPlay;
        // Ticks once per second, so timer counts down in whole seconds.
        InvokeRepeating("CountDown", 1f, 1f);
    }

    // attach this to input system
    public void ResetTimer()
    {
        timer = timeUntilPlay;
    }

    // load the demo scene once the timer runs out
    private void CountDown()
    {
        timer--;
        // Loads only after the timer goes below zero, about 61s with the default 60; it keeps
        // firing and loading again each second after that.
        if (timer < 0)
        {
            SceneManager.LoadSceneAsync("DemoPlay");
        }
    }
}
