/*
 * Runs a boss's inhale-and-release attack on every ball in play except those whose names contain
 * Wrapper. Inhale cancels each ball's ongoing special effect, turns off gravity, tweens the balls
 * into an absorption point and hides them, then plays the closing animations and raises
 * CanRelease. ReleaseBalls moves the balls to random release points, reactivates them with gravity
 * and raises CanInhale. The two flags alternate, and callers poll them to sequence the attack.
 */
using DG.Tweening;
using FMODUnity;
using System.Collections;
using UnityEngine;

public class LargeExploderInhale : MonoBehaviour
{
    // Inhale
    [Header("Inhale")]
    [SerializeField] private Animator bossAnim;
    [SerializeField] private Transform absorptionPoint;
    [SerializeField] private Ease absorbEase;
    [SerializeField] private float absorbSpeed = 4f;


    [Space]
    [SerializeField] private float animEndDuration = 1f;
    [SerializeField] private float crunchAnimDuration = 2f;

    // VFX
    [Header("Inhale VFX")]
    [SerializeField] private float vfxFadeDuration = 0.5f;
    [SerializeField] private Animator inhaleVFXAnim;
    [SerializeField] private SpriteRenderer inhaleVFXRenderer;
    /// <summary>
    /// The inhale VFX fades between fully transparent and 25% alpha.
    /// </summary>
    Color fadeColor = new Color(1, 1, 1, 0.25f);
    Color startColor = new Color(1, 1, 1, 0f);
    private string INHALE_VFX_INHALING_BOOL = "isInhaling";

    // Release
    [Header("Release")]
    [SerializeField] private int crunchAmount = 2;
    [SerializeField] private Transform[] releasePoints;

    [Header("Sound Controller")]
    [SerializeField] FMODLargeExploderBossSoundController _bossSoundController;

    /// <summary>
    /// Length of one crunch loop; AnimateCrunch multiplies it by crunchAmount.
    /// </summary>
    private float CRUNCH_ANIM_DURATION = 0.6f;
    private string INHALE_START_TRIGGER = "StartInhale";
    private string INHALE_STOP_TRIGGER = "StopInhale";
    private string CRUNCH_STOP_TRIGGER = "StopCrunch";
    private string CRUNCH_BOOL = "isCrunching";

    private int ballAmount;
    private int absorbedAmount;

    private bool canRelease = false;
    public bool CanRelease
    {
        get => canRelease;
    }

    private bool canInhale = true;
    public bool CanInhale
    {
        get => canInhale;
    }

    public void Inhale()
    {
        StartCoroutine(InhaleRoutine());
    }

    IEnumerator InhaleRoutine()
    {
        canInhale = false;
        bossAnim.SetTrigger(INHALE_START_TRIGGER);

        _bossSoundController.PlayInhaleSound();

        inhaleVFXAnim.SetBool(INHALE_VFX_INHALING_BOOL, true);
        inhaleVFXRenderer.color = startColor;
        inhaleVFXRenderer.DOColor(fadeColor, vfxFadeDuration);

        // Clone gives a separate array, so nulling Wrapper entries below leaves the stage
        // controller's own array alone.
        Ball[] droppedBalls = (Ball[])AbstractStageController.Instance.GetBallInstances().Clone();

        ballAmount = 0;
        for (int i = 0; i < droppedBalls.Length; i++)
        {
            if(droppedBalls[i].name.Contains("WallCanon"))
            {
                droppedBalls[i].GetComponentInChildren<WallCanon>().CancleCanon();
            }
            if (droppedBalls[i].name.Contains("Axe"))
            {
                droppedBalls[i].GetComponentInChildren<AxeDmg>().CancleStuck();
            }
            // This chain is else-if, so a name matching several of Bite, Nano, Saw and Dragon only
            // gets the first cancel; WallCanon and Axe are checked on their own.
            if (droppedBalls[i].name.Contains("Bite"))
            {
                droppedBalls[i].GetComponentInChildren<BiteDmg>().StopBite();
            }
            else if (droppedBalls[i].name.Contains("Nano"))
            {
                droppedBalls[i].GetComponentInChildren<NanoSplit>().CancelSplit();
            }
            else if (droppedBalls[i].name.Contains("Saw"))
            {
                droppedBalls[i].GetComponentInChildren<SawDmg>().CancleSaw();
            }
            else if (droppedBalls[i].name.Contains("Dragon"))
            {
                droppedBalls[i].GetComponent<DragonEffect>().DisableDragon();
            }

            // Wrapper balls are nulled so that later loops skip them and they are not counted in
            // ballAmount.
            if (droppedBalls[i].name.Contains("Wrapper"))
            {
                droppedBalls[i] = null;
            }
            else{ ballAmount++; }
        }

        SetBallsPhysics(droppedBalls, false);

        absorbedAmount = 0;
        for (int i = 0; i < droppedBalls.Length; i++)
        {
            if (droppedBalls[i] != null)
            {    
                StartCoroutine(MoveBall(droppedBalls[i].transform, absorptionPoint.position));
            }
        }

        // Each MoveBall adds one to absorbedAmount when its ball is hidden, so this ends once
        // every counted ball arrives; with no balls it passes at once.
        yield return new WaitUntil(() => ballAmount == absorbedAmount);

        Debug.Log("Absorbed all");
        inhaleVFXRenderer.DOColor(startColor, vfxFadeDuration);

        yield return new WaitForSeconds(animEndDuration);

        bossAnim.SetTrigger(INHALE_STOP_TRIGGER);
        _bossSoundController.StopInhaleSound();

        inhaleVFXAnim.SetBool(INHALE_VFX_INHALING_BOOL, false);

        yield return new WaitForSeconds(crunchAnimDuration);
        bossAnim.SetTrigger(CRUNCH_STOP_TRIGGER);
        // LargeExploderBrain waits on this flag before moving on to the lasers.
        canRelease = true;
    }

    IEnumerator MoveBall(Transform ballTransform, Vector3 targetPosition)
    {
        // Duration scales with distance, so balls arrive at a constant speed: 8 units at
        // absorbSpeed 4 takes 2 s.
        float duration = Vector3.Distance(ballTransform.position, targetPosition) / absorbSpeed;

        yield return ballTransform.DOMove(targetPosition, duration).SetEase(absorbEase).WaitForCompletion();
        ballTransform.gameObject.SetActive(false);
        absorbedAmount++;
    }

    public void ReleaseBalls()
    {
        canRelease = false;
        StartCoroutine(AnimateCrunch(crunchAmount));

        Ball[] droppedBalls = (Ball[])AbstractStageController.Instance.GetBallInstances().Clone();

        for (int i = 0; i < droppedBalls.Length; i++)
        {
            if (droppedBalls[i].name.Contains("Wrapper"))
            {
                droppedBalls[i] = null;
            }
        }

        for (int i = 0; i < droppedBalls.Length; i++)
        {
            if (droppedBalls[i] != null)
            {
                // Each ball gets an independent random point, so several can share one;
                // releasePoints must not be empty.
                droppedBalls[i].transform.position = releasePoints[Random.Range(0, releasePoints.Length)].position;
            }
        }

        SetBalls(droppedBalls, true);
        // Balls are activated before gravity is restored, and SetBalls also plays a release sound
        // for each ball.
        SetBallsPhysics(droppedBalls, true);
        canInhale = true;
    }

    void SetBallsPhysics(Ball[] balls, bool isActive)
    {
        for (int i = 0; i < balls.Length; i++)
        {
            if (balls[i] != null)
            {
                balls[i].GetComponent<Rigidbody2D>().gravityScale = isActive ? 1 : 0;
            }
        }
    }

    void SetBalls(Ball[] balls, bool isActive)
    {
        for (int i = 0; i < balls.Length; i++)
        {
            if (balls[i] != null)
            {
                balls[i].gameObject.SetActive(isActive);
                _bossSoundController.PlayBallReleaseSound(balls[i].gameObject);
            }
        }
    }

    IEnumerator AnimateCrunch(int amount)
    {
        bossAnim.SetBool(CRUNCH_BOOL, true);
        // At crunchAmount 2, the crunch runs for 2 × 0.6 = 1.2 s.
        yield return new WaitForSeconds(amount * CRUNCH_ANIM_DURATION);
        bossAnim.SetBool(CRUNCH_BOOL, false);
    }
}
