/*
 * Plays dust particles on the player's jump and landing events, which are hooked in Start and
 * unhooked in OnDestroy. Jumps made while already airborne are skipped.
 */
using UnityEngine;

public class PlayerJumpLandParticle : MonoBehaviour
{
    [SerializeField] private ParticleSystem jumpParticle;
    [SerializeField] private ParticleSystem landParticle;
    [SerializeField] private PlayerBehaviour playerBehaviour;

    void Start()
    {
        playerBehaviour.Jump += SpawnJumpParticle;
        playerBehaviour.Land += SpawnLandingParticle;
    }

    private void OnDestroy()
    {
        playerBehaviour.Jump -= SpawnJumpParticle;
        playerBehaviour.Land -= SpawnLandingParticle;
    }
    private void SpawnJumpParticle(bool inAir)
    {
        if (inAir) { return; }
        jumpParticle.Play();
    }

    private void SpawnLandingParticle()
    {
        landParticle.Play();
    }
}
