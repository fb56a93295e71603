/*
 * Fan layer that, while its object is out, swings the fan pivot to a start angle, blows visible
 * air while sweeping to an end angle, then swings back to zero. Start and end angles come from the
 * MID or TOP row settings. The sweep lasts openedDuration minus both buffers. NextPhase and
 * RageModeStart shrink those buffer percentages, which lengthens the blowing time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;
using FMODUnity;

public class WallLayer_Fan : WallLayer
{
    [Header("LayerSpecific")]
    [SerializeField] Transform fanPivot;
    [SerializeField] GameObject airwaves;
    [SerializeField] SpriteRenderer airwavesCapPieceSR;
    [SerializeField] SpriteRenderer airwavesMainSR;

    [SerializeField] float fanRotationZ_mid_start;
    [SerializeField] float fanRotationZ_mid_end;
    [SerializeField] float fanRotationZ_top_start;
    [SerializeField] float fanRotationZ_top_end;
    Tween rotationTween;
    Tween activateTween1;
    Tween activateTween2;

    bool isAttacking;

    [Header("NextPhase")]
    [SerializeField] private float startAttackBufferMultiply = 0.5f;
    [SerializeField] private float endAttackBufferMultiply = 0.5f;

    [Header("RageMode")]
    [SerializeField] private float startAttackBufferMultiplyRM = 0.8f;
    [SerializeField] private float endAttackBufferMultiplyRM = 0.8f;

    [Header("Sounds")]
    [SerializeField] private StudioEventEmitter _loopSound;
    [SerializeField] private StudioEventEmitter _windSound;
    [SerializeField] private StudioEventEmitter _swivelSound;

    protected override void Awake()
    {
        base.Awake();
        airwaves.SetActive(false);
    }

    protected override IEnumerator LayerObjectAttack()
    {
        if (startAttackBufferPercent + endAttackBufferPercent >= 100f)
        {
            Debug.LogWarning("Wait-Buffers are larger than actual openedDuration!");
            yield break;
        }

        float fanRotationZ_start;
        float fanRotationZ_end;
        switch (this.currentLayer)
        {
            case WallBossManager.WALL_LAYERS.BOTTOM:
                Debug.LogError("Fan shouldn't be at the bottom anymore");
                yield break;

            case WallBossManager.WALL_LAYERS.MID:
                fanRotationZ_start = fanRotationZ_mid_start;
                fanRotationZ_end = fanRotationZ_mid_end;
                break;

            case WallBossManager.WALL_LAYERS.TOP:
                fanRotationZ_start = fanRotationZ_top_start;
                fanRotationZ_end = fanRotationZ_top_end;
                break;

            default:
                yield break;
        }

        float startBufferDuration = (startAttackBufferPercent / 100) * openedDuration;
        float endBufferDuration = (endAttackBufferPercent / 100) * openedDuration;
        // Example: 5 s open with 15 % and 10 % buffers gives 0.75 s to aim, 3.75 s of blowing and
        // 0.5 s of end buffer.
        float attackTime = openedDuration - startBufferDuration - endBufferDuration;

        RotateFan(fanRotationZ_start, startBufferDuration);

        yield return new WaitForSeconds(startBufferDuration);

        isAttacking = true;

        objectAnimator.SetBool("Spin", true);

        ActivateFan(true); //activate fans

        RotateFan(fanRotationZ_end, attackTime); //rotate paralell to midtile
        yield return new WaitForSeconds(attackTime);
        isAttacking = false;

        objectAnimator.SetBool("Spin", false);

        ActivateFan(false);

        // Only half the end buffer is used, so the fan is back at 0° before the object retracts.
        RotateFan(0, 0.5f * endBufferDuration); //rotate back
    }

    void RotateFan(float rotZ, float duration)
    {
        _swivelSound.Play();
        rotationTween = fanPivot.DOLocalRotate(new Vector3(0, 0, rotZ), duration).SetEase(Ease.Linear).OnComplete(() => { _swivelSound.Stop(); }); //rotate around pivot Z-Axis, fan appears coming out
    }

    void ActivateFan(bool activate)
    {
        if (activate)
        {
            // Both renderers take the cap piece's colour at zero alpha, so the airwaves fade in
            // from invisible each time.
            Color transparent = airwavesCapPieceSR.color;
            transparent.a = 0;
            airwavesCapPieceSR.color = transparent;
            airwavesMainSR.color = transparent;

            airwaves.SetActive(true);

            _loopSound.Play();
            _windSound.Play();

            float fadeTime = 0.15f;
            activateTween1 = airwavesCapPieceSR.DOFade(0.25f, fadeTime);
            activateTween2 = airwavesMainSR.DOFade(0.25f, fadeTime);
        }
        else
        {
            // Killing the fade-in tweens stops them from overriding the fade-out when the fan
            // shuts off within 0.15 s of starting. The airwaves object is disabled only after the
            // 0.1 s fade ends.
            activateTween1.Kill();
            activateTween2.Kill();

            _loopSound.Stop();
            _windSound.Stop();

            float fadeTime = 0.1f;
            airwavesCapPieceSR.DOFade(0f, fadeTime);
            airwavesMainSR.DOFade(0f, fadeTime).OnComplete(() => { airwaves.SetActive(false); });
        }
    }

    protected override void CancleAttack()
    {
        ActivateFan(false);
        rotationTween.Kill();
        objectAnimator.SetBool("Spin", false);
        // The rotation tween is killed so the 0.2 s return to 0° is not overridden by the sweep.
        RotateFan(0, 0.2f);
    }

    public override void NextPhase(WallLayer killedLayer)
    {
        // Compounds per call: 15 % and 10 % become 7.5 % and 5 %, raising blowing time in a 5 s
        // opening from 3.75 s to 4.375 s.
        startAttackBufferPercent *= startAttackBufferMultiply;
        endAttackBufferPercent *= endAttackBufferMultiply;
    }

    protected override void RageModeStart()
    {
        startAttackBufferPercent *= startAttackBufferMultiplyRM;
        endAttackBufferPercent *= endAttackBufferMultiplyRM;
    }

    protected override void StunStart()
    {
    }

    protected override void StunEnd()
    {
    }
}
