/*
 * Runs a timed target-shooting training round. ToggleTraining starts or stops it: StartTraining
 * spawns maxTargetsAtOnce targets and starts a one-second countdown, and StopTraining ends the
 * round, either from a toggle or when the countdown reaches zero. Targets are children of
 * targetPool, and inactive ones are reused before the prefab is instantiated. Each target loops
 * along an orientation pair that no other live target holds. usedOrientationPairs maps live
 * targets to their paths, and EnemyEvents.OnDeath drives HandleDeathTarget, which frees the path,
 * adds score and schedules a replacement.
 */
using DG.Tweening;
using FMODUnity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class TrainingTargetManager : MonoBehaviour
{
    /// <summary>
    /// Seconds left in the running round, counted down by Countdown from trainingDuration.
    /// </summary>
    private int timer;

    [Header("Training Gameplay")]
    [SerializeField] private int trainingDuration = 60;
    [SerializeField] private int alarmTime = 10;
    /// <summary>
    /// SetTargetMovement needs a free pair for every live target, so orientationPairs must hold at
    /// least this many entries.
    /// </summary>
    [SerializeField] private int maxTargetsAtOnce = 3;
    [SerializeField] private int targetHealth = 5;

    private bool isTrainingStarted;

    [Space]
    [SerializeField] private GameObject targetPrefab;
    [SerializeField] private Transform targetPool;
    [SerializeField] private Transform[] orientationPoints;
    [SerializeField] private List<OrientationPair> orientationPairs;
    /// <summary>
    /// Maps each live target's transform to the path it follows. StopTraining walks this map to
    /// retire every live target.
    /// </summary>
    private Dictionary<Transform, OrientationPair> usedOrientationPairs;

    [Header("Score")]
    [SerializeField] private int score;
    /// <summary>
    /// HandleDeathTarget recovers the score by matching the target's current scale. If two entries
    /// share a scale, the first one's score is used.
    /// </summary>
    [SerializeField] private TargetScaleScore[] targetScaleScores;
    [SerializeField] private ScoreTextCounter scoreUI;
    /// <summary>
    /// Counts instantiated targets and gives each new one the next sorting order, so later targets
    /// and their point text draw above earlier ones.
    /// </summary>
    private int targetCounter = 0;

    [Header("Surroundings")]
    [SerializeField] private GameObject exitDoorInteractable;
    [SerializeField] private UnityEngine.Rendering.Universal.Light2D lampLight;
    [SerializeField] private Color readyColor;
    [SerializeField] private Color trainingColor;

    [Header("Sound")]
    [SerializeField] private string _countdownTimeParameter = "UI_Countdown_Timer";
    [SerializeField] private string _isStageClearParameter = "Is_Stage_Clear";
    [SerializeField] private string _stageTypeParameter = "Stage_Type";
    [SerializeField] private EventReference _timerNormal;
    [SerializeField] private EventReference _timerAlarm;
    [SerializeField] private EventReference _timerAlarmNotification;
    [SerializeField] private EventReference _failure;
    [SerializeField] private EventReference _success;

    public Action<int> OnTrainingStopped;

    /// <summary>
    /// The timer and score display stay hidden until a round begins.
    /// </summary>
    private void Start()
    {
        usedOrientationPairs = new Dictionary<Transform, OrientationPair>();
        Timer.Instance.SetTextVisibility(false);
        Timer.Instance.SetTime(0);

        scoreUI.SetScore(0, false);
        scoreUI.gameObject.SetActive(false);
    }

    public void ToggleTraining()
    {
        if (isTrainingStarted)
        {
            StopTraining();
        }
        else
        {
            StartTraining();
        }
    }

    private void StartTraining()
    {
        // Sets the FMOD global parameters for a running round. The countdown parameter is reset
        // here and is only lowered once the timer drops below alarmTime.
        RuntimeManager.StudioSystem.setParameterByName(_stageTypeParameter, 4);
        RuntimeManager.StudioSystem.setParameterByName(_isStageClearParameter, 0);
        RuntimeManager.StudioSystem.setParameterByName(_countdownTimeParameter, 11);

        isTrainingStarted = true;
        lampLight.color = trainingColor;
        exitDoorInteractable.SetActive(false);

        score = 0;
        scoreUI.SetScore(0, false);
        for (int i = 0; i < maxTargetsAtOnce; i++)
        {
            SpawnTarget();
        }

        StartCountdown();
    }

    private void StopTraining()
    {
        RuntimeManager.StudioSystem.setParameterByName(_stageTypeParameter, 6);
        RuntimeManager.StudioSystem.setParameterByName(_isStageClearParameter, 1);
        RuntimeManager.StudioSystem.setParameterByName(_countdownTimeParameter, 11);

        // Cancels every pending Invoke on this component, including Countdown and any SpawnTarget
        // queued by HandleDeathTarget, so no target appears after the round ends.
        CancelInvoke();

        isTrainingStarted = false;
        lampLight.color = readyColor;
        // The keys are copied to an array because HandleDeathTarget removes entries during the
        // loop. isTrainingStarted is already false, so those calls free paths and stop tweens
        // without scoring or respawning.
        foreach (Transform target in usedOrientationPairs.Keys.ToArray())
        {
            target.gameObject.SetActive(false);
            HandleDeathTarget(target);
        }

        exitDoorInteractable.SetActive(true);
        usedOrientationPairs.Clear();
        // Listeners receive the final score.
        OnTrainingStopped?.Invoke(score);
    }

    private void StartCountdown()
    {
        Timer.Instance.SetTime(trainingDuration);

        if (Timer.Instance != null)
        {
            timer = trainingDuration;
            // The first call runs at once, so the display drops from trainingDuration to one less
            // immediately, then by one each second.
            InvokeRepeating("Countdown", 0f, 1f);
        }
    }

    private void Countdown() 
    {
        timer--;
        Timer.Instance.SetTime(timer);

        // At zero the round ends, and the lines below still run once more, playing the failure
        // sound.
        if (timer <= 0)
        {
            CancelInvoke("Countdown");
            StopTraining();
        }

        // Example with alarmTime 10: the notification plays at 10, alarm ticks play from 10 down
        // to 1, the FMOD countdown is set from 9 down to 0, failure plays at 0, and normal ticks
        // play above 10.
        if (timer == alarmTime) RuntimeManager.PlayOneShot(_timerAlarmNotification);

        if (timer < alarmTime) RuntimeManager.StudioSystem.setParameterByName(_countdownTimeParameter, timer);
        RuntimeManager.PlayOneShot(timer == 0 ? _failure : (timer <= alarmTime ? _timerAlarm : _timerNormal));
    }

    private void SpawnTarget()
    {
        if (!isTrainingStarted)
        {
            return;
        }

        // Finds the first inactive child, which is a target deactivated on death or by
        // StopTraining, and reuses it before creating a new one.
        int poolIndex = -1;
        for (int i = 0; i < targetPool.childCount; i++)
        {
            if (!targetPool.GetChild(i).gameObject.activeSelf)
            {
                poolIndex = i;
                break;
            }
        }

        TrainingTargetHealth target;
        if (poolIndex > -1)
        {
            target = targetPool.GetChild(poolIndex).GetComponent<TrainingTargetHealth>();

            target.transform.localPosition = Vector3.zero;
            // Scale and points come from the same random entry, which is what lets
            // HandleDeathTarget later recover the score from the scale.
            int randomScaleIndex = UnityEngine.Random.Range(0, targetScaleScores.Length);
            target.transform.localScale = targetScaleScores[randomScaleIndex].scale;
            target.points = targetScaleScores[randomScaleIndex].scoreValue;
            // A pooled target sits at 0 HP; SetupHealth refills it and shows its new points.
            target.SetupHealth(targetHealth, targetHealth);

            target.gameObject.SetActive(true);

            SetTargetMovement(target.transform);
        }
        else
        {
            targetCounter++;

            // New targets become children of targetPool, so they join the pool for later reuse.
            target = Instantiate(targetPrefab, targetPool).GetComponent<TrainingTargetHealth>();
            target.orderInLayer = targetCounter;
            target.transform.localPosition = Vector3.zero;
            int randomScaleIndex = UnityEngine.Random.Range(0, targetScaleScores.Length);
            target.transform.localScale = targetScaleScores[randomScaleIndex].scale;
            target.points = targetScaleScores[randomScaleIndex].scoreValue;
            target.SetupHealth(targetHealth, targetHealth);

            // Adds HandleDeathTarget to the static death event once per created target. After the
            // first call removes the entry, the ContainsKey check makes further calls for the same
            // death return early.
            EnemyEvents.OnDeath += HandleDeathTarget;
            SetTargetMovement(target.transform);
        }
    }

    private void SetTargetMovement(Transform target)
    {
        // Starts from all pairs and removes those held by live targets, leaving only free paths.
        List<OrientationPair> availablePairs = new List<OrientationPair>(orientationPairs);
        foreach (OrientationPair pair in usedOrientationPairs.Values)
        {
            availablePairs.Remove(pair);
        }

        int randomPairIndex = UnityEngine.Random.Range(0, availablePairs.Count);
        OrientationPair randomPair = availablePairs[randomPairIndex];
        usedOrientationPairs.Add(target, randomPair);

        // The target starts on the first point, moves linearly to each next point in stepDuration
        // seconds, then returns to the first and loops. For example, three points at stepDuration
        // 2 give a 6-second loop. SetTarget lets DOTween.Kill(target) stop it.
        target.position = randomPair.orientationPoints[0].position;
        float stepDuration = randomPair.stepDuration;
        Sequence targetSequence = DOTween.Sequence();

        for (int i = 1; i < randomPair.orientationPoints.Length; i++)
        {
            targetSequence.Append(target.DOMove(randomPair.orientationPoints[i].position, stepDuration).SetEase(Ease.Linear));
        }
        targetSequence.Append(target.DOMove(randomPair.orientationPoints[0].position, stepDuration).SetEase(Ease.Linear));
        targetSequence.SetLoops(-1).SetTarget(target);
    }

    private void HandleDeathTarget(Transform killedTarget)
    {
        // Ignores transforms not tracked here, such as other enemies or targets already retired.
        if (!usedOrientationPairs.ContainsKey(killedTarget))
        {
            return;
        }
        usedOrientationPairs.Remove(killedTarget);
        DOTween.Kill(killedTarget);

        // Only a running round scores and respawns; a replacement appears one second later.
        if (isTrainingStarted)
        {
            score += targetScaleScores.Where(tss => tss.scale == (Vector2)killedTarget.localScale).First().scoreValue;
            scoreUI.SetScore(score, true);
            Invoke("SpawnTarget", 1f);
        }
    }

    /// <summary>
    /// Draws each path in the editor. The closing segment back to the first point is drawn only for
    /// three or more points, because with two points the single segment already covers the return.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        foreach (OrientationPair pair in orientationPairs)
        {
            if (pair.orientationPoints.Any())
            {
                Gizmos.color = pair.gizmoColor;
                for (int i = 1; i < pair.orientationPoints.Length; i++)
                {
                    Gizmos.DrawLine(pair.orientationPoints[i].position, pair.orientationPoints[i - 1].position);
                }
                if (pair.orientationPoints.Length > 2)
                {
                    Gizmos.DrawLine(pair.orientationPoints[pair.orientationPoints.Length - 1].position, pair.orientationPoints[0].position);
                }
            }
        }
    }

    /// <summary>
    /// One route a target can follow, with its editor colour and the seconds spent on each segment.
    /// </summary>
    [Serializable]
    private struct OrientationPair
    {
        public Transform[] orientationPoints;
        public Color gizmoColor;
        public float stepDuration;
    }

    /// <summary>
    /// A target size and the score it is worth when killed.
    /// </summary>
    [Serializable]
    private struct TargetScaleScore
    {
        public Vector2 scale;
        public int scoreValue;
    }
}
