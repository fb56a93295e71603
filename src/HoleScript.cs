using UnityEngine;

/// <summary>
/// One wall hole whose state drives its sprite and animation and which can spawn a rock.
/// </summary>
public class HoleScript : MonoBehaviour
{
    private int state;
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private GameObject rockPrefab;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Sprite[] sprites;
    [SerializeField] private Animator anim;

    [SerializeField] private FMODUnity.EventReference _spawnSound;
    [SerializeField] private FMODUnity.EventReference _openGateSound;


    /// <summary>
    /// Method to spawn a rock at the spawn point. It plays a sound when spawning.
    /// </summary>
    public void SpawnRocks()
    {
        Debug.Log("SpawnRock");
        FMODUnity.RuntimeManager.PlayOneShot(_spawnSound, transform.position);
        Instantiate(rockPrefab, spawnPoint.transform.position, spawnPoint.transform.rotation);
    }

    /// <summary>
    /// Method that triggers hole gate animation
    /// </summary>
    public void OpenGate()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_openGateSound, transform.position);
        anim.SetTrigger("OpenGate");
    }

    /// <summary>
    /// State: int [0,2] depended of the state the wall will open or close the gate the next time big bug touch the wall.
    /// </summary>
    public int State
    {
        get => state;
        set
        {
            state = value;
            // Fires an animator trigger named "0", "1" or "2".
            anim.SetTrigger(state.ToString());
            // Value must be a valid sprite index, in practice 0 to 2.
            spriteRenderer.sprite = sprites[value];
        }
    }
}
