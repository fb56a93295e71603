/*
 * Unlocks an achievement once any ball stays in damage mode for at least dmgModeTimeToReach whole
 * seconds in one stretch. Register hooks each ball's EnterDmgMode and LeaveDmgMode events to
 * closures that know the ball's index. Entering starts a coroutine that counts seconds for that
 * ball. Leaving stops the coroutine and compares the count with the threshold. Unregister removes
 * every hook and stops all timers, and it runs itself on success.
 */
using System.Collections;
using UnityEngine;

public class DamageModeTimeObserver : AchievementObserver
{
    [SerializeField] private int dmgModeTimeToReach = 7;
    /// <summary>
    /// These arrays are indexed by ball and have three slots, so they cover at most three balls
    /// from GetBallInstances.
    /// </summary>
    private int[] timers = new int[3];
    private Coroutine[] timerCoroutines = new Coroutine[3];
    private int secondsCounted;

    private Ball[] balls;
    private System.Action[] enterDMGModeActions = new System.Action[3];
    private System.Action[] leaveDMGModeActions = new System.Action[3];

    public override void Register()
    {
        balls = AbstractStageController.Instance.GetBallInstances();
        for (int i = 0; i < balls.Length; i++)
        {
            // Copies the loop index so each lambda keeps its own ball index. The delegates are
            // stored so Unregister can remove the same instances it added.
            int j = i;
            enterDMGModeActions[j] = new System.Action(() => StartTimer(j));
            balls[j].EnterDmgMode += enterDMGModeActions[j];

            leaveDMGModeActions[j] = new System.Action(() => StopTimer(j));
            balls[j].LeaveDmgMode += leaveDMGModeActions[j];
        }
    }

    public override void Unregister()
    {
        this.StopAllCoroutines();

        for (int i = 0; i < balls.Length; i++)
        {
            int j = i;
            balls[j].EnterDmgMode -= enterDMGModeActions[j];
            balls[j].LeaveDmgMode -= leaveDMGModeActions[j];
        }
    }

    private void StartTimer(int ballIndex)
    {
        Debug.Log("Start: " + ballIndex);
        timerCoroutines[ballIndex] = StartCoroutine(TimerCoroutine(ballIndex));
    }

    private void StopTimer(int ballIndex)
    {
        if (timerCoroutines[ballIndex] != null)
        {
            StopCoroutine(timerCoroutines[ballIndex]);
            timerCoroutines[ballIndex] = null;
        }
        Debug.Log("Start: " + ballIndex + " with seconds counted: " + timers[ballIndex]);
        // Counts are whole seconds: leaving after 7.4 s gives 7 and unlocks at the default
        // threshold of 7, while 6.9 s gives 6 and does not.
        if (timers[ballIndex] >= dmgModeTimeToReach)
        {
            Unregister();
            AchievementSystem.Instance.Unlock(AchievementEntry);
            AchievementSystem.Instance.UnlockSteam(AchievementEntry);
        }
    }

    private IEnumerator TimerCoroutine(int ballIndex)
    {
        timers[ballIndex] = 0;

        while (true)
        {
            yield return new WaitForSeconds(1);
            timers[ballIndex]++;
        }
    }
}
