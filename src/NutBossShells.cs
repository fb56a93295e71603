/*
 * Animates one boss shell. After a delay staggered by _shellID, PlayIdle starts a loop that pushes
 * the sprite outward along the shell's up axis and pulls it back to its start, pausing 1.5 seconds
 * after each return. A Ball that collides fast enough restarts a short hit animation and sends its
 * speed and the idle state to the sound controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class NutBossShells : MonoBehaviour
{
    [SerializeField] private Transform _spriteTransform;
    [SerializeField] private float _idleMoveDistance = 2.1f;
    [SerializeField] private int _shellID;

    [SerializeField] private FMODNutBossShellSoundController _soundController;

    private Animator _animator;
    private Ball ball;
    private Coroutine _playHitAnim;
    private Tween _idleTween;
    private Vector2 _initLocalPos;

    private float _idleMoveDuration = 0.2f;
    private bool _opening;
    /// <summary>
    /// Compared against squared velocity, so the threshold speed is about 5.48 units per second,
    /// the square root of 30.
    /// </summary>
    private float _minBallSqrVelocity = 30f;

    private void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
        _initLocalPos = _spriteTransform.localPosition;
    }

    public void PlayIdle(bool play)
    {
        if (play)
        {
            // With _idleMoveDuration at 0.2, shell 3 starts after 0.1 * 3 = 0.3 s; setting
            // _opening makes the first IdleMove go outward.
            Invoke("IdleMove", _idleMoveDuration / 2 * _shellID);
            _opening = true;
        }
        else
        {
            _idleTween.Kill();
            CancelInvoke();
            // A zero-duration tween snaps the sprite back to its starting local position.
            _spriteTransform.DOLocalMove(_initLocalPos, 0);
        }
    }

    private void IdleMove()
    {
        if (_opening)
        {
            _soundController.PlayShellIdleSound();
            _idleTween = _spriteTransform.DOMove(transform.position + transform.up * _idleMoveDistance, _idleMoveDuration)
                .SetEase(Ease.Linear)
                .OnComplete(() => IdleMove());
        }
        else
        {
            _idleTween = _spriteTransform.DOLocalMove(_initLocalPos, _idleMoveDuration)
                .SetEase(Ease.Linear)
                .OnComplete(() => Invoke("IdleMove", 1.5f));
        }
        // Flipped after the tween is scheduled, so each completion callback runs the opposite
        // direction.
        _opening = !_opening;
    }

    public void KillIdle()
    {
        _idleTween.Kill();
        CancelInvoke();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.transform.TryGetComponent(out ball)
            && ball.TryGetComponent(out Rigidbody2D rb))
        {
            if (rb.velocity.sqrMagnitude < _minBallSqrVelocity)
                return;

            // Stopping the earlier routine keeps it from clearing BallHit in the middle of a new
            // hit.
            if (_playHitAnim != null)
                StopCoroutine(_playHitAnim);

            _playHitAnim = StartCoroutine(PlayHitAnim());

            _soundController.PlayBallImpactSound(rb.velocity.magnitude,
                _animator.GetCurrentAnimatorStateInfo(0).IsName("Shell_Idle"));
        }
    }

    IEnumerator PlayHitAnim()
    {
        _animator.SetBool("BallHit", true);
        yield return new WaitForSeconds(.1f);
        _animator.SetBool("BallHit", false);
    }
}
