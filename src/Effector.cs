/*
 * Central effects singleton. Hit and Death only queue requests, and LateUpdate plays at most one
 * queued effect per frame. Playing an effect moves this object to the enemy position and tints the
 * splatter, mini particles and death particles with the enemy colour. Camera shake works through
 * the virtual camera's Perlin noise gains. The slow, danger and stick indicators are reparented
 * between the player and this object.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;

public class Effector : MonoBehaviour
{
    /// <summary>
    /// Set by the first Effector to wake; later ones leave it unchanged.
    /// </summary>
    public static Effector Instance;

    [Header("Camera Shake")]
    [SerializeField] CinemachineVirtualCamera vcam;
    CinemachineBasicMultiChannelPerlin cbmcp;

    [Space]
    [SerializeField] ParticleSplatterSpawner particleSplatterSpawner;
    [SerializeField] ParticleSystem deathWallSplat;
    [SerializeField] ParticleSystem miniParticleSplatterSpawner;
    public ParticleSystem deathParticles;

    [SerializeField] GameObject slowEffect;
    [SerializeField] GameObject dangerEffect;
    [SerializeField] GameObject stickEffect;
    [SerializeField] EventReference s_enemyWallSplatt;

    /// <summary>
    /// One queued effect request. Row is used only by deaths, to pick the texture sheet row of the
    /// death particles.
    /// </summary>
    private class EffectBuffer
    {
        public Vector3 EnemyPosition;
        public Color EnemyColor;
        public int Row;

        public EffectBuffer(Vector3 enemyPosition, Color enemyColor, int row)
        {
            EnemyPosition = enemyPosition;
            EnemyColor = enemyColor;
            Row = row;
        }
    }

    Animator _stickyAnimator;
    List<EffectBuffer> _hitBuffer;
    List<EffectBuffer> _deathBuffer;

    bool playerSlowed = false;
    bool playerDanger = false;
    bool playerStickedToGround = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // The queues are created only for the instance that becomes Instance.
            _hitBuffer = new List<EffectBuffer>();
            _deathBuffer = new List<EffectBuffer>();
        }

        if (vcam == null)
        {
            // Falls back to any virtual camera in the scene when none was assigned.
            vcam = FindObjectOfType<CinemachineVirtualCamera>();
        }
        cbmcp = vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        // Noise starts at zero so the camera is still until a shake sets the gains.
        cbmcp.m_AmplitudeGain = 0;
        cbmcp.m_FrequencyGain = 0;

        _stickyAnimator = stickEffect.GetComponent<Animator>();
    }

    private void LateUpdate()
    {
        // Hits take priority, and only one request is handled per frame. For example, with three
        // hits and one death queued together, the death plays on the fourth LateUpdate.
        if (_hitBuffer.Count > 0)
        {
            HitExecution(_hitBuffer[0].EnemyPosition, _hitBuffer[0].EnemyColor, _hitBuffer[0].Row);
            _hitBuffer.RemoveAt(0);
        }
        else if (_deathBuffer.Count > 0)
        {
            DeathExecution(_deathBuffer[0].EnemyPosition, _deathBuffer[0].EnemyColor, _deathBuffer[0].Row);
            _deathBuffer.RemoveAt(0);
        }
    }

    public void Hit(Vector3 position, Color enemyColor, int row)
    {
        _hitBuffer.Add(new EffectBuffer(position, enemyColor, row));
    }

    public void HitExecution(Vector3 position, Color enemyColor, int row)
    {
        transform.position = position;

        var miniParticleMain = miniParticleSplatterSpawner.main;
        miniParticleMain.startColor = enemyColor;
        // The spawner reads this colour both for its burst and when handing out pooled splats, so
        // it must be set before playing.
        particleSplatterSpawner.currentSplatColor = enemyColor;
        particleSplatterSpawner.PlayHitParticles();
        miniParticleSplatterSpawner.Play();
    }

    public void Death(Vector3 position, Color enemyColor, int row)
    {
        _deathBuffer.Add(new EffectBuffer(position, enemyColor, row));
    }

    void DeathExecution(Vector3 position, Color enemyColor, int row)
    {
        transform.position = position;

        var miniParticleMain = miniParticleSplatterSpawner.main;
        miniParticleMain.startColor = enemyColor;

        // The row selects which sprite row of the texture sheet the death particles show.
        SwitchOutSprites(row);

        var deathWallSplatMain = deathWallSplat.main;
        deathWallSplatMain.startColor = enemyColor;

        particleSplatterSpawner.currentSplatColor = enemyColor;
        particleSplatterSpawner.PlayDeathParticles();
        miniParticleSplatterSpawner.Play();
        deathParticles.Play();
    }

    void SwitchOutSprites(int row)
    {
        var particleTexShAni = deathParticles.textureSheetAnimation;
        particleTexShAni.rowMode = ParticleSystemAnimationRowMode.Custom;
        particleTexShAni.rowIndex = row;
    }

    /// <summary>
    /// Calls can overlap. Whichever coroutine finishes first sets both gains back to zero.
    /// </summary>
    public void CamShake(float duration = 0.15f, float amplitudeGain = 6, float frequencyGain = 6)
    {
        StartCoroutine(DoCamShake(duration, amplitudeGain, frequencyGain));
    }

    IEnumerator DoCamShake(float duration, float amplitudeGain, float frequencyGain)
    {
        cbmcp.m_AmplitudeGain = amplitudeGain;
        cbmcp.m_FrequencyGain = frequencyGain;
        yield return new WaitForSeconds(duration);
        cbmcp.m_AmplitudeGain = 0;
        cbmcp.m_FrequencyGain = 0;
    }


    public void Slow(bool isActive)
    {
        // Acts only on a change of state, so repeated calls with the same value do nothing. When
        // active, the indicator is parented to the player at an offset of (1,1,0). When inactive,
        // it goes back under this object.
        if (playerSlowed != isActive)
        {
            slowEffect.transform.SetParent(isActive ? PlayerBehaviour.Instance.transform : transform);
            slowEffect.transform.position = PlayerBehaviour.Instance.transform.position + new Vector3(1,1,0);
            slowEffect.SetActive(isActive);
            playerSlowed = isActive;
        }
    }

    public void Danger(bool isActive, float time = 0)
    {
        // Also skipped when no player exists. The time is handed to PoisonSign.Fade along with the
        // new state.
        if (playerDanger != isActive && PlayerBehaviour.Instance != null)
        {
            dangerEffect.transform.SetParent(isActive ? PlayerBehaviour.Instance.transform : transform);
            dangerEffect.transform.position = PlayerBehaviour.Instance.transform.position + new Vector3(1,1, 0);
            dangerEffect.GetComponent<PoisonSign>().Fade(isActive, time);
            dangerEffect.SetActive(isActive);
            playerDanger = isActive;
        }
    }

    /// <summary>
    /// There is no state check, so each call starts its own unstick timer. For example,
    /// StickToGround(2) followed by StickToGround(5) one second later unsticks at the two-second
    /// mark of the first call.
    /// </summary>
    public void StickToGround(float stickTime)
    {
        stickEffect.transform.SetParent(PlayerBehaviour.Instance.transform);
        stickEffect.transform.position = PlayerBehaviour.Instance.transform.position;
        stickEffect.SetActive(true);
        playerStickedToGround = true;

        StartCoroutine(UnstickPlayer(stickTime));
    }

    IEnumerator UnstickPlayer(float stickTime)
    {
        yield return new WaitForSeconds(stickTime);
        // The check covers a destroyed stickEffect. The unstick animation then gets 0.5 seconds to
        // play before the object is hidden.
        if (stickEffect != null)
        {
            _stickyAnimator.SetTrigger("unstick");
            playerStickedToGround = false;
            yield return new WaitForSeconds(0.5f);
            stickEffect.SetActive(false);
        }
    }
}
