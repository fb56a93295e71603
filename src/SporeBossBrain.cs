/*
 * Runs a three-core boss fight from one coroutine-driven component. StartFight opens the cores in
 * turn and enters phase 1, where spores emit and the eyes track the player. When all three cores
 * have closed from damage, both side cores make a wave attack and the cores reopen. SetPhase2
 * makes all three cores do a top-rank attack, then starts a loop that has the core nearest the
 * player make a wave attack at a set interval. Die stops every timer and coroutine and ends the
 * run after the cores' death animation.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class SporeBossBrain : MonoBehaviour
{
    [SerializeField] private float waveAttackInterval = 11f;
    [SerializeField] private float deathDuration = 3f;
    [SerializeField] private float startFightDelay = 2f;
    /// <summary>
    /// Seconds after StartFight before RageModeStart shortens the phase 2 interval, e.g. 11 * 0.8 =
    /// 8.8 seconds.
    /// </summary>
    [SerializeField] private float timeTillRageMode = 90f;
    [SerializeField] private float waveAttackIntervalMultiplier = 0.8f;

    [SerializeField] private int phase;
    [SerializeField] private SporeBossCore leftCore;
    [SerializeField] private SporeBossCoreLarge midCore;
    [SerializeField] private SporeBossCore rightCore;

    [SerializeField] private EventReference _startSound;

    public const float RANK_REVERSE_DELAY = 0.3f;

    [Header("RageMode")]
    [SerializeField] private bool useRageMode = false;
    /// <summary>
    /// Raised when a core closes and lowered when it reopens, but only outside phase 0; reaching 3
    /// starts the shared wave attack.
    /// </summary>
    [SerializeField] private int closedCores = 0;

    private bool isDead = false;

    private Transform player;

    /// <summary>
    /// Built once in Start and reused by every routine that must wait until no core is mid-attack.
    /// </summary>
    private WaitUntil waitUntilAttackedAll;

    private void Start()
    {
        waitUntilAttackedAll = new WaitUntil(() => { return !midCore.IsAttacking && !leftCore.IsAttacking && !rightCore.IsAttacking; });

        leftCore.OnCoreChanged += HandleClosedCoreCount;
        rightCore.OnCoreChanged += HandleClosedCoreCount;
        midCore.OnCoreChanged += HandleClosedCoreCount;
    }

    private void OnDestroy()
    {
        leftCore.OnCoreChanged -= HandleClosedCoreCount;
        rightCore.OnCoreChanged -= HandleClosedCoreCount;
        midCore.OnCoreChanged -= HandleClosedCoreCount;
    }

    public void StartFight()
    {
        // Cached here because UpdateEyes reads it, and UpdateEyes only starts after StartRoutine
        // reaches StartPhase1.
        player = PlayerBehaviour.Instance.transform;

        leftCore.InitRageMode();
        rightCore.InitRageMode();
        midCore.InitRageMode();

        // Rage mode is armed by a timed string-named Invoke, so Die's CancelInvoke also drops it.
        Invoke("RageModeStart", timeTillRageMode);
        StartCoroutine(StartRoutine());
    }

    private void UpdateEyes()
    {
        var playerPosition = (Vector2)player.position;
        leftCore.EyeLookAtPlayer(playerPosition);
        midCore.EyeLookAtPlayer(playerPosition);
        rightCore.EyeLookAtPlayer(playerPosition);
    }

    private void HandleClosedCoreCount(bool isActive)
    {
        // Phase is still 0 while StartRoutine opens the cores, so those openings are not counted.
        if (phase == 0) return;

        if (isActive)
            closedCores--;
        else
            closedCores++;

        // Each core must also be closed by lost health, not just closed.
        if (closedCores == 3 && !isDead &&
            midCore.IsCoreHPClosed && leftCore.IsCoreHPClosed && rightCore.IsCoreHPClosed)
        {
            // Drops each core's pending timed reopen, so the cores stay closed until this routine
            // reopens them.
            leftCore.CancelInvoke();
            rightCore.CancelInvoke();
            midCore.CancelInvoke();

            StartCoroutine(ClosedCoresRoutine());
        }
    }

    private IEnumerator ClosedCoresRoutine()
    {
        yield return new WaitForSeconds(1f);
        // The one-second pause comes first, then the wait for any running attack to finish.
        yield return waitUntilAttackedAll;

        // Both side waves start together, but only the right one is awaited before the cores
        // reopen.
        StartCoroutine(leftCore.WaveRankAttack(RANK_REVERSE_DELAY));
        yield return StartCoroutine(rightCore.WaveRankAttack(RANK_REVERSE_DELAY));

        leftCore.ResetCurrentLostHealth();
        rightCore.ResetCurrentLostHealth();
        midCore.ResetCurrentLostHealth();

        // Reopening the cores sends the closed count back down. Phase 1 then resumes; in phase 2
        // the Phase2 loop started by the phase switch is still running.
        if (phase == 1)
        {
            StartPhase1();
        }
    }

    public void SetCoreActivationEditor(int index, bool isActive)
    {
        // Index 0 is the left core, 1 the middle and 2 the right; any other index does nothing.
        switch (index)
        {
            case 0:
                leftCore.SetCoreActivation(isActive);
                break;
            case 1:
                midCore.SetCoreActivation(isActive);
                break;
            case 2:
                rightCore.SetCoreActivation(isActive);
                break;
        }
    }

    public void SetPhase2()
    {
        // Only a switch from phase 1 counts, so repeat calls after the first do nothing.
        if (phase != 1) return;

        phase = 2;

        StartCoroutine(PhaseSwitch());
    }

    private IEnumerator StartRoutine()
    {
        RuntimeManager.PlayOneShot(_startSound);
        yield return new WaitForSeconds(startFightDelay);

        // Phase is still 0 here, so these openings leave closedCores unchanged.
        midCore.SetCoreActivation(true);
        yield return new WaitForSeconds(0.5f);

        leftCore.SetCoreActivation(true);
        rightCore.SetCoreActivation(true);

        StartPhase1();
    }

    private void StartPhase1()
    {
        phase = 1;

        leftCore.SetSporesActivation(true);
        rightCore.SetSporesActivation(true);
        midCore.SetSporesActivation(true);
        // Starts at once and repeats every 0.2 seconds until Die cancels it.
        InvokeRepeating("UpdateEyes", 0, 0.2f);
    }

    private IEnumerator PhaseSwitch()
    {
        yield return waitUntilAttackedAll;

        // The side cores attack together and the middle core joins 0.2 seconds later; only the
        // middle attack is awaited.
        StartCoroutine(leftCore.TopRankAttack(1, RANK_REVERSE_DELAY));
        StartCoroutine(rightCore.TopRankAttack(1, RANK_REVERSE_DELAY));
        yield return new WaitForSeconds(0.2f);
        yield return StartCoroutine(midCore.TopRankAttack(1, RANK_REVERSE_DELAY));

        // Reopens any core that damage had closed, so phase 2 starts with all cores open.
        leftCore.ResetCurrentLostHealth();
        rightCore.ResetCurrentLostHealth();
        midCore.ResetCurrentLostHealth();

        StartCoroutine(Phase2());
    }

    private IEnumerator Phase2()
    {
        // The interval is read on each pass, so a rage mode change applies from the next cycle.
        yield return new WaitForSeconds(waveAttackInterval);

        Vector2 playerPosition = PlayerBehaviour.Instance.transform.position;
        float distance = Vector2.Distance(leftCore.transform.position, playerPosition);
        var nearestCore = leftCore;

        float m_distance = Vector2.Distance(midCore.transform.position, playerPosition);
        // The comparisons are strict, so a tie keeps the earlier core in the order left, middle,
        // right. With the player 2 units from the left core and 2 from the middle, the left core
        // attacks.
        if (distance > m_distance)
        {
            distance = m_distance;
            nearestCore = midCore;
        }

        float r_distance = Vector2.Distance(rightCore.transform.position, playerPosition);
        if (distance > r_distance)
        {
            nearestCore = rightCore;
        }

        yield return waitUntilAttackedAll;

        yield return StartCoroutine(nearestCore.WaveRankAttack(RANK_REVERSE_DELAY));

        // Each pass starts the next, so the loop runs until StopAllCoroutines in Die.
        StartCoroutine(Phase2());
    }

    public void Die()
    {
        isDead = true;

        // Cancels the eye updates, the rage mode timer and every running routine, phase 2
        // included.
        CancelInvoke();
        StopAllCoroutines();

        Effector.Instance.CamShake(0.15f, 6, 6);

        // Unsubscribes before the cores die, so their closing in Die does not reach the
        // closed-core handler.
        leftCore.OnCoreChanged -= HandleClosedCoreCount;
        rightCore.OnCoreChanged -= HandleClosedCoreCount;
        midCore.OnCoreChanged -= HandleClosedCoreCount;

        leftCore.Die(deathDuration);
        midCore.Die(deathDuration);
        rightCore.Die(deathDuration);

        // Ends the run one second after the cores' death shake ends.
        Invoke("FinishRun", deathDuration + 1);
    }

    private void RageModeStart()
    {
        waveAttackInterval *= waveAttackIntervalMultiplier;
    }

    public void InstaKill_INSPECTORBUTTON()
    {
        GetComponent<Boss.BossMainHealth>().DecreaseHealth(5000, true);
    }

    private void FinishRun()
    {
        ((StageController)AbstractStageController.Instance).RunFinish();
    }
}
