/*
 * A kick on the ball sends the dragon from the ball toward the nearest Enemy-tagged object that
 * has a Health. Update moves the dragon and deals damage once it is within 0.5 units, or hides it
 * if the target is gone. Spawning sets a cooldown flag and turns the ball to stone. An Invoke
 * clears both after cooldown seconds, and DisableDragon ends them at once. The Kicked subscription
 * lives only between OnEnable and OnDisable.
 */
using UnityEngine;

/// <summary>
/// Dragon ball: a kick releases the dragon, which flies to the nearest enemy and bites it, while the
/// ball itself turns to stone until the cooldown ends.
/// </summary>
public class DragonEffect : MonoBehaviour
{
    [SerializeField] private Ball ball;
    [SerializeField] private GameObject dragon;
    [SerializeField] private FMODDragonBallSoundController soundController;
    [SerializeField] private float cooldown = 4f;
    [SerializeField] private float dragonSpeed = 12f;
    [SerializeField] private int dragonDamage = 10;

    /// <summary>
    /// While isCooldown is true, further kicks spawn nothing; target is the Health the dragon
    /// chases.
    /// </summary>
    private bool isCooldown;
    private Health target;

    private void OnEnable()
    {
        ball.Kicked += SpawnDragon;
    }

    private void OnDisable()
    {
        ball.Kicked -= SpawnDragon;
    }

    private void SpawnDragon()
    {
        if (isCooldown)
        {
            return;
        }
        target = FindNearestEnemy();
        // With no enemy the method returns before the cooldown starts, so the kick costs nothing
        // and the ball keeps its look.
        if (target == null)
        {
            return;
        }
        isCooldown = true;
        dragon.transform.position = ball.transform.position;
        dragon.SetActive(true);
        ball.ballAnimator.SetBool("Stone", true);
        soundController.DragonSpawn();
        soundController.PetrifyBall();
        // The cooldown is timed from the spawn, whether or not the dragon ever reaches its target.
        Invoke(nameof(EndCooldown), cooldown);
    }

    private void Update()
    {
        if (!dragon.activeSelf)
        {
            return;
        }
        // A destroyed or deactivated target hides the dragon without damage, but the cooldown
        // still runs to its end.
        if (target == null || !target.gameObject.activeInHierarchy)
        {
            dragon.SetActive(false);
            return;
        }
        dragon.transform.position = Vector3.MoveTowards(dragon.transform.position, target.transform.position, dragonSpeed * Time.deltaTime);
        // At the default speed of 12 and 60 frames a second, the dragon closes 0.2 units per
        // frame. Hiding it after the hit stops Update from hitting again.
        if (Vector2.Distance(dragon.transform.position, target.transform.position) < 0.5f)
        {
            target.DecreaseHealth(dragonDamage, false, true);
            dragon.SetActive(false);
        }
    }

    private Health FindNearestEnemy()
    {
        Health nearest = null;
        float nearestDistance = float.MaxValue;
        foreach (GameObject enemy in GameObject.FindGameObjectsWithTag("Enemy"))
        {
            float distance = Vector2.Distance(enemy.transform.position, ball.transform.position);
            // The strict comparison keeps the first enemy found when distances tie.
            if (distance < nearestDistance && enemy.TryGetComponent(out Health health))
            {
                nearest = health;
                nearestDistance = distance;
            }
        }
        return nearest;
    }

    private void EndCooldown()
    {
        isCooldown = false;
        ball.ballAnimator.SetBool("Stone", false);
        soundController.CooldownEnd();
    }

    /// <summary>
    /// Called when the ball is swallowed: the dragon vanishes and the ball is ready again.
    /// </summary>
    public void DisableDragon()
    {
        // The pending call is cancelled first, so EndCooldown does not run a second time after
        // this early one.
        CancelInvoke(nameof(EndCooldown));
        dragon.SetActive(false);
        if (isCooldown)
        {
            EndCooldown();
        }
    }
}
