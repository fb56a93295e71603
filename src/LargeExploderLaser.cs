/*
 * Runs a two-volley boss laser attack as a coroutine: after a wait the tri laser set fires, then
 * after timeBetweenShots the quad set fires, while a boss Animator gets triggers for charge-up,
 * resuming from pause and stopping the loop. Each volley drives every LaserActivation through the
 * prepare, shoot and disappear animator bools, switching its sound, damage collider and hit
 * particles, then clears those bools. CanShoot is false from the start of a run until both volleys
 * finish. CancelLasers stops every coroutine on this component and deactivates all laser objects.
 */
using System.Collections;
using UnityEngine;

public class LargeExploderLaser : MonoBehaviour
{
    public bool CanShoot { get => canShoot; }

    [Space]
    [SerializeField] float startWaitDuration = 2;
    [SerializeField] float announceDuration = 0.25f;
    [SerializeField] float shootDuration = 0.1f;
    [SerializeField] float disappearDuration = 0.2f;
    [Space]
    [SerializeField] float timeBetweenShots = 2;
    [Header("Boss Laser Animation")]
    [SerializeField] private Animator anim;
    private string START_LASER_TRIGGER = "StartLaser";
    private string START_LASER_AGAIN_BOOL = "isStartLaserAgain";
    private string STOP_LASER_LOOP_TRIGGER = "StopLaserLoop";
    private string START_LASER_FROM_PAUSE_TRIGGER = "StartLaserFromPause";
    private float LASER_CHARGEUP_DURATION = 0.8f;
    private float PRE_LASERTIME_DURATION = 0.3f;
    [Header("Laser Activation Animation")]
    private string LASER_PREPARE_SHOOT_BOOL = "PrepareShoot";
    private string LASER_SHOOT_BOOL = "Shoot";
    private string LASER_DISAPPEAR_BOOL = "Disappear";
    [SerializeField] LaserActivation[] triLasers;
    [SerializeField] LaserActivation[] quadLasers;

    private bool canShoot = true;

    public void StartShootRoutine()
    {
        StartCoroutine(ShootRoutine());
    }

    /// <summary>
    /// With the default field values one run takes 2 + (1.1 + 0.25 + 0.1 + 0.2) + 2 + (0.3 + 0.25 +
    /// 0.1 + 0.2) = 6.5 seconds.
    /// </summary>
    IEnumerator ShootRoutine()
    {
        canShoot = false;

        yield return new WaitForSeconds(startWaitDuration);

        yield return StartCoroutine(Shoot(triLasers, true));

        yield return new WaitForSeconds(timeBetweenShots);

        yield return StartCoroutine(Shoot(quadLasers, false));

        canShoot = true;
    }

    IEnumerator Shoot(LaserActivation[] lasers, bool startAgain)
    {
        if (startAgain)
            anim.SetTrigger(START_LASER_TRIGGER);
        else
            anim.SetTrigger(START_LASER_FROM_PAUSE_TRIGGER);

        // The first volley waits for charge-up plus pre-laser time (0.8 + 0.3 = 1.1 s), while a
        // volley resumed from pause waits only 0.3 s.
        yield return new WaitForSeconds(startAgain ? LASER_CHARGEUP_DURATION + PRE_LASERTIME_DURATION : PRE_LASERTIME_DURATION);

        foreach (LaserActivation lA in lasers)
        {
            lA.ActivateAnimationBool(LASER_PREPARE_SHOOT_BOOL);
            lA.HandleSound(true);
        }
        yield return new WaitForSeconds(announceDuration);

        foreach (LaserActivation lA in lasers)
        {
            lA.ActivateAnimationBool(LASER_SHOOT_BOOL);
            lA.SetDMGBoxActivation(true);
            lA.HandleParticlesVFX(true);
        }
        yield return new WaitForSeconds(shootDuration);

        anim.SetTrigger(STOP_LASER_LOOP_TRIGGER);

        foreach (LaserActivation lA in lasers)
        {
            lA.ActivateAnimationBool(LASER_DISAPPEAR_BOOL);
            lA.HandleSound(false);
            lA.SetDMGBoxActivation(false);
            lA.HandleParticlesVFX(false);
        }

        yield return new WaitForSeconds(disappearDuration);

        foreach (LaserActivation lA in lasers)
        {
            lA.ResetAnimationBools();
        }

        // This bool is true after the tri volley and false after the quad volley, so a full run
        // leaves it false.
        anim.SetBool(START_LASER_AGAIN_BOOL, startAgain);
    }

    void SetLaserActivations(bool isActive)
    {
        foreach (LaserActivation lA in triLasers)
        {
            lA.gameObject.SetActive(isActive);
        }
        foreach (LaserActivation lA in quadLasers)
        {
            lA.gameObject.SetActive(isActive);
        }
    }

    public void CancelLasers()
    {
        StopAllCoroutines();
        SetLaserActivations(false);
    }

    public void ChangeTimeBetweenShots(float multiply)
    {
        // The current value is scaled, so repeated calls compound: 2 × 0.5 gives 1, and a second
        // call gives 0.5.
        timeBetweenShots *= multiply;
    }
}
