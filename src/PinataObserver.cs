/*
 * Unlocks an achievement the first time the scene's PinataHealth raises OnDeath, unsubscribing
 * before the unlock calls. Without an active PinataHealth, the observer deactivates its own
 * GameObject, and Unregister's null check covers that case.
 */
using UnityEngine;

public class PinataObserver : AchievementObserver
{
    private PinataHealth pinataHealth;

    public override void Register()
    {
        pinataHealth = FindObjectOfType<PinataHealth>();
        if (pinataHealth != null)
        {
            pinataHealth.OnDeath += HandlePinataDeath;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public override void Unregister()
    {
        if (pinataHealth != null)
        {
            pinataHealth.OnDeath -= HandlePinataDeath;
        }
    }

    private void HandlePinataDeath()
    {
        Unregister();
        AchievementSystem.Instance.Unlock(AchievementEntry);
        AchievementSystem.Instance.UnlockSteam(AchievementEntry);
    }
}
