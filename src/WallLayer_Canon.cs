/*
 * Cannon layer that, once its object is out, sweeps through a list of angles and fires one bomb at
 * each. The angle and speed lists used depend on whether the layer sits in the MID or TOP row.
 * Shots are spread evenly across openedDuration minus its start and end buffers. NextPhase and
 * RageModeStart shorten openedDuration, compressing the whole salvo.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using DG.Tweening;
using FMODUnity;

public class WallLayer_Canon : WallLayer
{
    [Header("LayerSpecific")]
    [SerializeField] GameObject bombBulletInstance;
    [SerializeField] Transform spawnPoint;
    [SerializeField] float[] canonRotationsZ_mid; //Rotation in euler for the respective canon-object shot
    [SerializeField] float[] canonRotationsZ_top; //Rotation in euler for the respective canon-object shot
    [SerializeField] float[] canonShootSpeed_mid; //must be same length as canonRotationsZ
    [SerializeField] float[] canonShootSpeed_top; //must be same length as canonRotationsZ
    Tween rotationTween;
    float tmpRotZ = 0;

    int shotsCount;
    bool isStunned = false;

    [Header("NextPhase")]
    [SerializeField] private float openedDurationMultiply = 0.7f; 

    [Header("RageMode")]
    [SerializeField] private float openedDurationMultiplier = 0.8f; 

    [Header("Sound")]
    [SerializeField] private EventReference _cannonShootSound;
    [SerializeField] private StudioEventEmitter _swivelSound;

    protected override void Awake()
    {
        base.Awake();

        // The angle and speed lists are read with the same index, so each pair must have equal
        // lengths.
        if (canonRotationsZ_mid.Length != canonShootSpeed_mid.Length || canonRotationsZ_top.Length != canonShootSpeed_top.Length)
        {
            Debug.LogError("Canon-Rotation ElementCount doesnt fit Canon-ShootSpeed ElementCount!");
        }
    }

    private void Update()
    {
        if (rotationTween != null && rotationTween.IsPlaying())
        {
            // The swivel sound's speed parameter follows how far the barrel turned since the last
            // frame; tmpRotZ holds the previous angle.
            _swivelSound.SetParameter("Rotation_Speed", Mathf.Abs((layerObject.localEulerAngles.z - tmpRotZ) * Time.deltaTime * 100f));
            tmpRotZ = layerObject.localEulerAngles.z;
        }
    }

    protected override IEnumerator LayerObjectAttack()
    {
        if (startAttackBufferPercent + endAttackBufferPercent >= 100f)
        {
            Debug.LogWarning("Wait-Buffers are larger than actual openedDuration!");
            yield break;
        }

        float[] canonRotationZs;
        float[] canonShootSpeeds;
        switch (this.currentLayer)
        {
            case WallBossManager.WALL_LAYERS.BOTTOM:
                Debug.LogError("Canon shouldn't be at the bottom anymore");
                yield break;

            case WallBossManager.WALL_LAYERS.MID:
                canonRotationZs = canonRotationsZ_mid;
                canonShootSpeeds = canonShootSpeed_mid;
                break;

            case WallBossManager.WALL_LAYERS.TOP:
                canonRotationZs = canonRotationsZ_top;
                canonShootSpeeds = canonShootSpeed_top;
                break;
            default:
                canonRotationZs = new float[0];
                canonShootSpeeds = new float[0];
                break;
        }

        shotsCount = canonRotationZs.Length;
        if (shotsCount == 0)
        {
            Debug.LogWarning("Canonlayer will shoot zero bullets");
            yield break;
        }

        // Example: 5 s open, 15 % and 10 % give buffers of 0.75 s and 0.5 s. Four shots are then
        // (5 - 1.25) / 3 = 1.25 s apart, and a single shot has no gap.
        float startBufferDuration = (startAttackBufferPercent / 100) * openedDuration;
        float endBufferDuration = (endAttackBufferPercent / 100) * openedDuration;

        _swivelSound.Play();
        tmpRotZ = 0f;
        rotationTween = layerObject.DOLocalRotate(new Vector3(0, 0, canonRotationZs[0]), startBufferDuration).OnComplete(() => { StopSwivelSound(false); }); // Rotate to first angle

        float gapBetweenShotsDuration = (shotsCount == 1) ? 0 : (openedDuration - (startBufferDuration + endBufferDuration)) / (shotsCount - 1);

        yield return new WaitForSeconds(startBufferDuration);

        // counter runs from shotsCount down to 1, so shotsCount - counter indexes 0, 1, 2 … for
        // speeds and angles.
        int counter = shotsCount;
        while (true)
        {
            // While stunned, a shot is skipped but the sweep and the counter still advance.
            if (!isStunned)
            {
                GameObject bullet =  Instantiate(bombBulletInstance, spawnPoint.position, transform.rotation);
                // The bomb's right axis is set opposite the spawn point's right.
                bullet.transform.right = -spawnPoint.right;
                bullet.GetComponent<CanonBomb>().Fire(canonShootSpeeds[shotsCount - counter]);

                RuntimeManager.PlayOneShot(_cannonShootSound, transform.position);
                objectAnimator.SetTrigger("Shoot");
            }

            if (--counter != 0)
            {
                _swivelSound.Play();
                rotationTween = layerObject.DOLocalRotate(new Vector3(0, 0, canonRotationZs[shotsCount - counter]), gapBetweenShotsDuration).SetEase(Ease.InOutExpo).OnComplete(() => { StopSwivelSound(false); }); //Rotate to next angle-point
                yield return new WaitForSeconds(gapBetweenShotsDuration);
                continue;
            }
            else
            {
                _swivelSound.Play();
                // After the last shot the barrel returns to 0° within half the end buffer, before
                // the object retracts.
                rotationTween = layerObject.DOLocalRotate(new Vector3(0, 0, 0), 0.5f * endBufferDuration).SetEase(Ease.Linear).OnComplete(() => { StopSwivelSound(true); }); //Rotate back to start-position
                break;
            }
        }
    }

    protected override void CancleAttack()
    {
        _swivelSound.Play();
        rotationTween.Kill();
        rotationTween = layerObject.DOLocalRotate(new Vector3(0, 0, 0), 0.2f).SetEase(Ease.Linear).OnComplete(() => { StopSwivelSound(true); });
    }

    public override void NextPhase(WallLayer killedLayer)
    {
        // Compounds on each call: 5 s becomes 3.5 s, then 2.45 s.
        openedDuration *= openedDurationMultiply;
    }

    protected override void StunStart()
    {
    }

    protected override void StunEnd()
    {
    }

    protected override void RageModeStart()
    {
        openedDuration *= openedDurationMultiplier;
    }

    private void StopSwivelSound(bool fadeout)
    {
        _swivelSound.AllowFadeout = fadeout;
        _swivelSound.Stop();
    }
}
