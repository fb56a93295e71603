/*
 * Unlocks an achievement on the first item that a GumMachine purchase unlocks, then unsubscribes.
 * FindObjectsOfType with true also finds an inactive machine, and the first one returned is used.
 * With no machine at all, the observer's GameObject is deactivated.
 */
using System.Linq;
using UnityEngine;

public class GumMachineUnlockObserver : AchievementObserver
{
    private GumMachine gumMachine;

    public override void Register()
    {
        gumMachine = FindObjectsOfType<GumMachine>(true).FirstOrDefault();
        if (gumMachine == null)
        {
            gameObject.SetActive(false);
            return;
        }
        gumMachine.OnItemUnlocked += HandleItemUnlocked;
    }

    public override void Unregister()
    {
        if (gumMachine != null)
        {
            gumMachine.OnItemUnlocked -= HandleItemUnlocked;
        }
    }

    private void HandleItemUnlocked()
    {
        Unregister();
        AchievementSystem.Instance.Unlock(AchievementEntry);
        AchievementSystem.Instance.UnlockSteam(AchievementEntry);
    }
}
