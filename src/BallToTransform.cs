/*
 * Moves every ball instance listed by the stage controller to a spawn point and zeroes its
 * velocity; when isOnce is set, calls after the first do nothing.
 */
using UnityEngine;

public class BallToTransform : MonoBehaviour
{
    bool isPerformed;
    [SerializeField] Transform ballSpawn;

    [SerializeField] bool isOnce = true;

    public void TeleportBalls()
    {
        if (isPerformed)
        {
            return;
        }

        foreach (var item in AbstractStageController.Instance.GetBallInstances())
        {
            item.transform.position = ballSpawn.position;
            item.SetVelocity(Vector2.zero);
        }

        // The flag is latched only when isOnce is true, so with it off the teleport repeats on
        // each call.
        if (isOnce) isPerformed = true;
    }
}
