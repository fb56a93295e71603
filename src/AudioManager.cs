using UnityEngine;

// Script is placed in the Systems/SoundSystem of the Level Prefab
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Only the first instance lives on across scenes; later copies of the level prefab destroy
    /// themselves.
    /// </summary>
    public static AudioManager Instance;
    private void Awake()
    {
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else
        {
            // Destroys the whole GameObject, so anything else on it is removed too.
            Destroy(gameObject);
        }
    }
}
