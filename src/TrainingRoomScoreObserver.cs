/*
 * Unlocks an achievement when a training session stops with a score of at least scoreToReach,
 * which TrainingTargetManager passes through OnTrainingStopped. Unlike the other observers, it
 * stays subscribed after unlocking, so each later qualifying session repeats both unlock calls. At
 * the default, 15000 qualifies and 14999 does not.
 */
using System.Linq;
using UnityEngine;

public class TrainingRoomScoreObserver : AchievementObserver
{
    private TrainingTargetManager trainingTargetManager;
    [SerializeField] private int scoreToReach = 15000;

    public override void Register()
    {
        trainingTargetManager = FindObjectsOfType<TrainingTargetManager>(true).FirstOrDefault();
        if (trainingTargetManager != null)
        {
            trainingTargetManager.OnTrainingStopped += CheckScore;
        }
        else
        {
            gameObject.SetActive(false);
        }

    }

    public override void Unregister()
    {
        if (trainingTargetManager != null)
        {
            trainingTargetManager.OnTrainingStopped -= CheckScore;
        }

    }

    private void CheckScore(int reachedScore)
    {
        if (reachedScore >= scoreToReach)
        {
            AchievementSystem.Instance.Unlock(AchievementEntry);
            AchievementSystem.Instance.UnlockSteam(AchievementEntry);
        }
    }
}
