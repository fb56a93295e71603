using FMODUnity;
using UnityEngine;

// Script an Emitter on collision. Currently set that a level's basis get's activated upon certain collisions
public class FMODPlayEmitterOnColision : MonoBehaviour
{
    [SerializeField] private StudioEventEmitter _emitter;

    /// <summary>
    /// Only used as the TryGetComponent target; its value is never read.
    /// </summary>
    private FMODPlayEmitterOnColision _justStorage;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Level elements and balls always trigger the emitter.
        if (collision.transform.CompareTag("LevelElements") || collision.transform.CompareTag("Ball"))
        {
            _emitter.Play();
        }
        else if (collision.transform.CompareTag("Enemy")) // splashes are activated by slimes and the splash script is also used for collisions with the player
        {
            // An Enemy only triggers the emitter if it also carries this same component.
            if (collision.gameObject.TryGetComponent(out _justStorage))
            {
                _emitter.Play();
            }
        }
    }
}
