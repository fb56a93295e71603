/*
 * A countdown finish condition. TimeUp runs after timer seconds, and a one-second Countdown tick
 * updates the on-screen Timer and the FMOD countdown sounds and parameters. The countdown starts
 * when the player spawns unless startAction is set, in which case StartCountdown must be called
 * from elsewhere.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class TimeUpClearStage : FinishCondition
{
    [SerializeField]
    int timer;
    int counter;
    [SerializeField]
    bool canGoNegativ;

    [SerializeField]
    bool startAction;
    [SerializeField] UnityEvent TimeUpEvent;
    [SerializeField] int alarmTime = 10;

    [SerializeField] string _countdownTimeParameter = "UI_Countdown_Timer";
    [SerializeField] string _isStageClearParameter = "Is_Stage_Clear";

    // Sounds
    [SerializeField] EventReference _timerNormal;
    [SerializeField] EventReference _timerAlarm;
    [SerializeField] EventReference _timerAlarmNotification;
    [SerializeField] EventReference _failure;
    [SerializeField] EventReference _success;
    /// <summary>
    /// Cancels every pending Invoke on this component, both TimeUp and further Countdown ticks.
    /// </summary>
    public override void StopCondition()
    {
        CancelInvoke();
    }

    protected override void Init()
    {
        conditionID = "Countdown";
        if (!startAction)
        {
            // With startAction set, nothing here starts the countdown.
            AbstractStageController.Instance.PlayerSpawnedCallback += StartCountdown;
        }

        counter = timer;
        Timer.Instance?.SetTime(timer);
    }

    public void StartCountdown()
    {
        // Resets the countdown parameter to 11, above any value Countdown writes, which only
        // writes it once the counter is below alarmTime.
        RuntimeManager.StudioSystem.setParameterByName(_countdownTimeParameter, 11f);

        Invoke(nameof(TimeUp), timer);
        if (Timer.Instance != null)
        {
            counter = timer;
            // The first tick runs immediately, so the display drops from timer to timer minus 1 at
            // once.
            InvokeRepeating(nameof(Countdown), 0, 1);
        }
    }

    private void Countdown()
    {
        // Stops ticking at zero unless canGoNegativ allows the counter below zero.
        if ((counter - 1) < 0 && !canGoNegativ)
        {
            CancelInvoke(nameof(Countdown));
            return;
        }

        // Trace with alarmTime = 10: on the tick from 11 to 10, Alarm runs, then the notification
        // and alarm sounds play. From 9 down, the counter is also written to the FMOD parameter.
        if (counter - 1 == alarmTime)
        {
            Timer.Instance.Alarm();
        }

        counter--;

        Timer.Instance.SetTime(counter);

        if (counter == alarmTime) 
        { 
            RuntimeManager.PlayOneShot(_timerAlarmNotification);
        }

        if (counter < alarmTime)
        {
            RuntimeManager.StudioSystem.setParameterByName(_countdownTimeParameter, counter);
        }

        // At zero the failure sound plays instead of a tick; at or below alarmTime the alarm tick
        // plays.
        RuntimeManager.PlayOneShot(counter == 0? _failure : counter <= alarmTime? _timerAlarm : _timerNormal);

        if (counter == 0)
        {
            RuntimeManager.StudioSystem.setParameterByName(_isStageClearParameter, 1.0f);
        }
    }

    public void TimeUp()
    {
        AbstractStageController.Instance.StageConditionFinished(conditionID,this);
        TimeUpEvent?.Invoke();
        // On aiming levels, the target's health is disabled when time runs out.
        if (TryGetComponent(out AimingLevelManagerScript script))
        {
            script.targetHealth.Disabled();
        }
        RuntimeManager.StudioSystem.setParameterByName(_countdownTimeParameter, 11f);
    }
}
