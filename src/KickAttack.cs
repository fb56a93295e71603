/*
 * Concrete kick that aims from the kickDetector transform toward the ball and turns charge input
 * into base-class state. Pressing starts charging; releasing snapshots the shared charge into
 * tmpKickChargeLevel for the next Kick and zeroes it. KickOn enables kickDetector for the attack,
 * and EndAbility disables it again and clears isCharged.
 */
using UnityEngine;
using Random = UnityEngine.Random;
public class KickAttack : KickAbility
{
    [SerializeField] private Transform kickDetector;
    private float slomoTimer;
    protected override Vector2 GetShootDirection(Ball ball)
    {
        return (ball.transform.position - kickDetector.transform.position).normalized;
    }

    protected override void ChargeAttack(bool charging)
    {
        if (charging)
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Player_Is_Charging", 1f);
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Player_Kick_Charge", 0f);
            loadingSoundEvent.Play();
            isCharging = true;
        }
        else
        {
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Player_Is_Charging", 0f);
            mat.SetFloat("_OutlineAlpha", 0);
            // Kick reads only this snapshot, so the release decides whether the next hit is
            // charged. KickChargeLevel restarts at zero for the next charge.
            tmpKickChargeLevel = _playerBehaviour.KickChargeLevel;
            _playerBehaviour.KickChargeLevel = 0;
            isCharging = false;
            ChargingParticle.SetActive(false);
        }
    }
    protected override void KickOn()
    {
        // Only a charge above 1 shows the kick flash, and it lasts for AttackDuration.
        if (_playerBehaviour.KickChargeLevel > 1f)
        {
            mat.SetFloat("_EffectAlpha", 1);
            StartCoroutine(DeaktivateKickingEffect(_playerBehaviour.ControlSettings.AttackDuration));
        }
        kickDetector.gameObject.SetActive(true);
    }

    public override void EndAbility()
    {
        kickDetector.gameObject.SetActive(false);
        if (isCharged)
        {
            isCharged = false;
        }
    }

}
