/*
 * Gives the ball one shatter per damage mode. The first kick while damage mode is on emits 'count'
 * particles, fires the animator's 'Shattered' trigger and plays a sound. When damage mode ends, a
 * shattered ball plays its return particles and sound before both flags reset.
 */
using UnityEngine;

public class NanoParticle : BallChip {
    [SerializeField] private ParticleSystem dmgParticles;
    [SerializeField] private ParticleSystem returnParticles;
    [SerializeField] private FMODNanoParticleBallSoundController _soundController;

    private int particleCount = 5;
    private bool isDamageMode;
    private bool shattered; // only up to one shatter happens

    public override void Setup() {
        particleCount = MyBall.Stats.StatValues[MyBall.Stats.StatNames.IndexOf("count")];
    }

    public override void ActionBind() {
        MyBall.Kicked += Kicked;
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind() {
        MyBall.Kicked -= Kicked;
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    private void OnEnable() {
    }

    private void OnDamageModeStart() {
        isDamageMode = true;
    }

    private void OnDamageModeEnd() {
        if (shattered == true) {
            returnParticles.Play();
            _soundController.ParticlesReturn();
        }
        isDamageMode = false;
        // Cleared here so the next damage mode can shatter again.
        shattered = false;
    }

    #region - Shatter Action -

    /// <summary>
    /// Kicks outside damage mode, or after a shatter in the same damage mode, do nothing.
    /// </summary>
    private void Kicked() {
        if (isDamageMode == true && shattered == false) {
            Shatter();
            shattered = true;
        }
    }

    private void Shatter() {
        dmgParticles.Emit(particleCount);
        MyBall.ballAnimator.SetTrigger("Shattered");

        _soundController.ShatterBall();
    }
    #endregion

}
