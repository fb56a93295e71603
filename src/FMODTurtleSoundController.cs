/*
 * Turtle sound hooks: spawn, start-attack and end-attack are one-shots at the current position,
 * while the attack sound runs through an emitter so StopAttackSound can end it, which a one-shot
 * cannot.
 */
using UnityEngine;

public class FMODTurtleSoundController : MonoBehaviour
{
    [SerializeField] private FMODUnity.EventReference _spawnSound;
    [SerializeField] private FMODUnity.EventReference _startAttackSound;
    [SerializeField] private FMODUnity.EventReference _endAttackSound;
    [SerializeField] private FMODUnity.StudioEventEmitter _attackSound;

    public void PlaySpawnSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_spawnSound, transform.position);
    }

    public void PlayStartAttackSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_startAttackSound, transform.position);
    }

    public void PlayEndAttackSound()
    {
        FMODUnity.RuntimeManager.PlayOneShot(_endAttackSound, transform.position);
    }

    public void PlayAttackSound()
    {
        _attackSound.Play();
    }

    public void StopAttackSound()
    {
        _attackSound.Stop();
    }
}
