/*
 * Base for per-achievement listeners: AchievementSystem sets AchievementEntry and calls Register,
 * and OnDestroy calls Unregister to detach the handlers.
 */
using UnityEngine;

public abstract class AchievementObserver : MonoBehaviour
{
    public string AchievementEntry { get; set; }

    private void OnDestroy()
    {
        Unregister();
    }

    public abstract void Register();
    public abstract void Unregister();

    [ContextMenu("DebugEntry")]
    public void TestDebug()
    {
        Debug.Log(AchievementEntry);
    }
}
