/*
 * A player ability with two ways of taking a ball. While the ability runs, StartAbility enables
 * the detector and sets stopping, and each ball passed to TriggerStay is stopped once with an
 * upward velocity until EndAbility clears the list. Holding the stop input instead starts
 * holdTimer; once it reaches minHoldTime, a touching ball is captured, up to maxBallHolds, and
 * pulled toward dribblePos every frame by the Hold coroutine. A hold ends through StopHold(false)
 * when the input is released, when the ball reports a hit, or when the ball gets more than 2 units
 * away.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using Unity.VisualScripting;


public class StopBall : PlayerAbility
{
    [SerializeField] private Transform stopBallDetector;
    [SerializeField] private int maxBallHolds = 1;
    [SerializeField] private PlayerBehaviour _playerBehaviour;
    private List<Ball> _hittedBalls;
    private List<Ball> _holdingBalls;

    [SerializeField] private EventReference s_control;

    //dribble thingy
    [SerializeField] private Transform dribblePos;
    private float minHoldTime = 0.3f;
    private bool stopping=false;

    private float holdTimer;
    private float drippleTimer;

    private void Awake()

    {
        _hittedBalls = new List<Ball>();
        _holdingBalls = new List<Ball>();
    }

    private void Update()
    {

        // A holdTimer of -1 means no hold is in progress; only non-negative values count up.
        if (holdTimer >= 0) { holdTimer += Time.deltaTime; }
    

        if (_holdingBalls.Count > 0)
            foreach (Ball _ball in _holdingBalls)
            {
                // Squared distance avoids a square root: 4 means 2 units.
                if ((_ball.transform.position - transform.position).sqrMagnitude > 4)
                {
                    BreakHolding();
                    // BreakHolding clears the list being looped over, so the loop must stop here.
                    return;
                }
            }
    }

    public void TriggerStay(Collider2D collision)
    {
        if (collision.TryGetComponent<Ball>(out Ball ball))
        {
            if (ball.enabled == false 
                || ball.unstoppable) { return; }

            // Holding wins over stopping; a ball already held, or already stopped during this
            // activation, is not taken again.
            if (holdTimer >= minHoldTime && _holdingBalls.Count < maxBallHolds && !_holdingBalls.Contains(ball))
            {
                // Any hit on a held ball releases every hold.
                ball.BallHit += BreakHolding;
                _holdingBalls.Add(ball);
                ball.SetVelocity(Vector2.zero);
                ball.CheckVelocity();
                StartCoroutine(Hold(ball));
            }
            else if (stopping && !_hittedBalls.Contains(ball))
            {
                _hittedBalls.Add(ball);
                Stop(ball);
            }
        }
    }
    private void BreakHolding() { StopHold(false); }

    private void Stop(Ball ball)
    {
        if (ball.unstoppable) { return; }

        RuntimeManager.PlayOneShot(s_control, transform.position);
        
        Vector3 Dir = Vector3.zero;
        // The direction from the detector to the ball only decides which way the player faces.
        Dir = ball.transform.position - stopBallDetector.transform.position;

        ball.StopBall(Vector2.up * _playerBehaviour.ControlSettings.StopBallUpVelocity);
        FlipModel(Dir);
        
        HitBall?.Invoke(ball);
    }

    private IEnumerator Hold(Ball ball)
    {
        // Never reset, so the sine phase carries on across holds.
        drippleTimer += Time.deltaTime;
        if (PlayerBehaviour.Instance.Body.velocity != Vector2.zero)
        {
            // t = 0.75 + sin/2 swings between 0.25 and 1.25, and Lerp clamps it to 1, so while the
            // player moves the ball alternates between a quarter step and snapping onto
            // dribblePos.
            ball.RBody.MovePosition(Vector2.Lerp(ball.transform.position, dribblePos.position,0.75f+Mathf.Sin(drippleTimer*10)/2));
        }
        else
        {
            // While the player stands still, the ball closes 20% of the remaining gap each frame.
            ball.RBody.MovePosition(Vector2.Lerp(ball.transform.position, dribblePos.position, 0.2f));
        }
        yield return new WaitForNextFrameUnit();
        // Each run waits a frame and then starts a fresh copy, so the hold continues until
        // StopAllCoroutines in StopHold(false).
        StartCoroutine(Hold(ball));
    }

    protected override void FlipModel(Vector3 Dir)
    {
        Vector3 scale = _playerBehaviour.AnimationHandler.transform.localScale;

        // A Dir.x of exactly 0 leaves the facing unchanged.
        if (Dir.x > 0)
        {
            scale.x = 1;
            dribblePos.parent.transform.localScale = scale;
        }
        else if (Dir.x < 0)
        {
            scale.x = -1;
            dribblePos.parent.transform.localScale = scale;
        }
    }

    public override float GetDuration()
    {
        return _playerBehaviour.ControlSettings.StopBallDuration;
    }

    public override void StartAbility()
    {
        _playerBehaviour.AnimationHandler.PlayerAnimator.SetTrigger
            (PlayerAnimationHandler.STOPBALL);

        // Starting the ability cancels any hold timing in progress.
        holdTimer = -1;
        
        stopBallDetector.gameObject.SetActive(true);
        stopping = true;
    }

    public override void EndAbility()
    {
        stopping = false;
        stopBallDetector.gameObject.SetActive(false);

        // Clears the per-activation record so the next activation can stop the same balls again.
        _hittedBalls.Clear();
    }

    private void OnEnable()
    {
        _playerBehaviour.Input.StopHold += StopHold;
    }

    private void OnDisable()
    {
        _playerBehaviour.Input.StopHold -= StopHold;
    }

    private void StopHold(bool _holding)
    {
        if (_holding)
        {
            // A press restarts timing from 0; TriggerStay captures a ball only after minHoldTime.
            holdTimer = 0;
        }
        else
        {
            holdTimer = -1;
            // Unhooks each ball before clearing the list, so released balls no longer call
            // BreakHolding.
            foreach (Ball _ball in _holdingBalls)
                _ball.BallHit -= BreakHolding;

            _holdingBalls.Clear();
            StopAllCoroutines();
        }
        // The detector follows the input: shown while it is held, hidden on release.
        stopBallDetector.gameObject.SetActive(_holding);
    }
    public override void SetAbilityMultiplier(float multiply = 1) { }
    public override void SetOverCharge(bool isOverCharge) { }
}
