/*
 * Makes a walking turtle alternate between resting and a shell dash that steers toward the player.
 * A single coroutine loops forever. It winds up facing the player, sets _walkDirection to the dash
 * velocity for dashDuration, then breaks, stops and idles for a random time. Walker.Update turns
 * _walkDirection.x into body velocity each frame, while Follow eases that value toward the
 * player's side.
 */
using System.Collections;
using UnityEngine;

public class TurtleFollower : Walker
{
    #region Variables
    [Header("Idle")]
    [SerializeField] private float minIdleDuration = 2.5f;
    [SerializeField] private float maxIdleDuration = 3.5f;
    /// <summary>
    /// Active only from the wind-up through the end of the dash.
    /// </summary>
    [SerializeField] private GameObject wallDetector;
    private float idleDuration;

    [Header("Dash Settings")]
    [SerializeField] private Vector2 dashVelocity;
    [SerializeField] private float lerpSpeed = 1.5f;
    [SerializeField] private AnimationClip prepareClip;
    [SerializeField] private float dashDuration = 5;
    [SerializeField] private float breakTime = .25f;

    [SerializeField] private ParticleSystem dashParticles;

    [Header("RageMode")]
    [SerializeField] private float speedMultiply = 1.4f;

    private bool isIdle;
    private bool isBouncing;

    private Vector2 currentDashVelocity;

    /// <summary>
    /// Stored at Start; facing swaps between this scale and its mirror.
    /// </summary>
    private Vector2 startScale;
    private Vector2 negativeStartScale;

    private string TRIGGER_SHELLMODE = "Shellmode";
    private string ANIM_ATTACKSPIN = "Attack Spin";

    private Transform player;
    private Coroutine changeStateRoutine;
    #endregion

    #region Unity Functions
    protected override void Start()
    {
        base.Start();
        player = PlayerBehaviour.Instance.transform;
        startScale = transform.localScale;
        negativeStartScale = new Vector2(-startScale.x, startScale.y);

        isIdle = true;
        // The handle is kept so that OnDisable can stop exactly this loop.
        changeStateRoutine = StartCoroutine(ChangeState());
    }

    #endregion

    #region Functions
    private IEnumerator ChangeState()
    {
        while (true)
        {
            if (isIdle)
            {
                wallDetector.SetActive(true);
                anim.SetTrigger(TRIGGER_SHELLMODE);
                
                isIdle = false;
                // The direction is chosen once at the start of the wind-up. Follow keeps updating
                // it during the dash.
                currentDashVelocity = transform.position.x < player.position.x ? dashVelocity : -dashVelocity;
                // An x of 0 stops walking during the wind-up, and FlipByWalkDirection keeps the
                // current facing when x is 0.
                _walkDirection.x = 0;
                FlipByWalkDirection();
                yield return new WaitForSeconds(prepareClip.length);
                _walkDirection = currentDashVelocity;
                isBouncing = true;
                
                dashParticles.Play();
            }
            else
            {
                wallDetector.SetActive(false);
                // The shell trigger is reissued only while the Attack Spin state is playing on
                // layer 0.
                if (ShellmodeCheck()) anim.SetTrigger(TRIGGER_SHELLMODE);
                yield return new WaitForSeconds(breakTime);

                dashParticles.Stop();
                _walkDirection = Vector2.zero;

                isBouncing = false;
                isIdle = true;
            }

            idleDuration = Random.Range(minIdleDuration, maxIdleDuration);
            // isIdle has just been toggled. After a dash starts this waits dashDuration, and after
            // a stop it waits a random idle time.
            yield return new WaitForSeconds(isIdle ? idleDuration : dashDuration);
        }
    }

    protected override void Update()
    {
        // The base method applies last frame's _walkDirection first, so Follow's change takes
        // effect on the next frame. Follow also runs while stunned, because the early return only
        // exits Walker.Update.
        base.Update();
        Follow();
    }

    private void Follow()
    {
        if (isBouncing)
        {
            if (player != null)
            {
                currentDashVelocity = transform.position.x < player.position.x ? dashVelocity : -dashVelocity;
                // Eases toward the target instead of snapping. At 60 fps with lerpSpeed 1.5, each
                // frame closes 2.5% of the gap, so turning around is gradual.
                _walkDirection.x = Mathf.Lerp(_walkDirection.x, currentDashVelocity.x, lerpSpeed * Time.deltaTime);
            }
            FlipByWalkDirection();
        }
    }

    private void FlipByWalkDirection()
    {
        // Negative x uses startScale and positive x uses its mirror. An x of 0 leaves the scale as
        // it is.
        if (_walkDirection.x < 0)
            transform.localScale = startScale;
        else if (_walkDirection.x > 0)
            transform.localScale = negativeStartScale;
    }

    private bool ShellmodeCheck()
    {
        return anim.GetCurrentAnimatorStateInfo(0).IsName(ANIM_ATTACKSPIN);
    }

    protected override void RageModeStart()
    {
        dashVelocity *= speedMultiply;
        // The dash already in progress is scaled too, not only later ones.
        _walkDirection *= speedMultiply;
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Same percentage cut as in TurtleBouncer. For example, 3.5 s with scale 10 and level 1
        // loses 0.35 s.
        minIdleDuration -= abstractStageController == null ? 0 : (((minIdleDuration / 100) * abstractStageController.difficultyStats.AttackCooldownScale) * abstractStageController.EnemyLevel);
        maxIdleDuration -= abstractStageController == null ? 0 : (((maxIdleDuration / 100) * abstractStageController.difficultyStats.AttackCooldownScale) * abstractStageController.EnemyLevel);
    }
    
    #endregion


    private void OnDisable()
    {
        // Start does not run again, so after re-enabling, the turtle stays in whatever state the
        // loop left it in.
        if (changeStateRoutine != null) StopCoroutine(changeStateRoutine);
    }
}
