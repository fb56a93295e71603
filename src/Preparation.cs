using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Counts stops per ball and gives a chance, growing with the count, to redirect the next kick
/// toward a nearby enemy.
/// </summary>
public class Preparation : CharChip
{
    KickAbility _kickAbility;
    StopBall _stopBall;

    [SerializeField] private int executionChance;
    [SerializeField] private float percentageChance;


    //AutoAim
    [SerializeField] private LayerMask hitLayers;
    [SerializeField] private int autoAimRadius = 10;
    /// <summary>
    /// Holds at most five colliders; further overlaps in the radius are dropped.
    /// </summary>
    Collider2D[] hitColliders = new Collider2D[5];
    private Vector2 closestDirection;
    [SerializeField] private Transform target;

    //Tracks hits between ball and player
    Dictionary<Ball, int> dribbleCounterDic = new Dictionary<Ball, int>();

    void Start()
    {
        executionChance = StatValues[0];
        _kickAbility = _player.GetComponentInChildren<KickAbility>();
        _stopBall = _player.GetComponentInChildren<StopBall>();
        _kickAbility.HitBall += OnKick;
        _kickAbility.HitBall += EndPreparation;
        _stopBall.HitBall += CountPreparation;
    }

    //Checks for Dictionary with most current Drible Count (used to display which ball returns the highest execution chance)
    int _maxDribble;
    private int HighestDribbleCount()
    {
        // Max throws on an empty dictionary; CountPreparation always adds an entry before calling
        // this.
        _maxDribble = dribbleCounterDic.Values.Max();
        return _maxDribble;
    }

    /*      Hits and state changes for the preparation buff - START     */
    [SerializeField] SpriteRenderer targetIcon;
    [SerializeField] SpriteRenderer targetUnderlay;

    //Removes Entries of the Dictionary when the player is not longer in the buff state (also called when player touches a wall)
    private void EndPreparation(Ball ball)
    {
        // The icon is hidden only when the last tracked ball ends its preparation.
        if (dribbleCounterDic.Count <= 1 && dribbleCounterDic.ContainsKey(ball))
        { 
            {
                ball.NonDamageModeLevelElementHit -= EndPreparation;
                TurnEyesOff();
            }
        }

        dribbleCounterDic.Remove(ball);
        percentageChance = 0;
    }

    //Removes Entries of the Dictionary when the player is not longer in the buff state (also called when player touches a wall)
    private void EndPreparation(Collision2D other, Ball ball)
    {
        if (dribbleCounterDic.Count <= 1 && dribbleCounterDic.ContainsKey(ball))
        {
            TurnEyesOff();
        }

        dribbleCounterDic.Remove(ball);
        percentageChance = 0;
    }

    //Tracks ball dribbes and sets Entries into Dictionary
    private void CountPreparation(Ball ball)
    {
        dribbleCounterDic.TryAdd(ball, 0);
        // TryAdd leaves an existing count alone, so this increments for both new and known balls.
        dribbleCounterDic[ball] += 1;
        // Subscribes again on every stop, so repeated stops add repeated handlers.
        ball.NonDamageModeLevelElementHit += EndPreparation;

        // The icon follows the ball whose count ties the highest, so it shows the best chance.
        if (dribbleCounterDic[ball] == HighestDribbleCount())
        {
            TurnEyesOn(ball);
        }
    }

    //Shows Execution Chance Icon
    private void TurnEyesOn(Ball ball)
    {
        if (!targetIcon.gameObject.activeSelf)
        {
            targetUnderlay.gameObject.SetActive(true);
            targetIcon.gameObject.SetActive(true);
        }

        // Icon height scales with the chance, e.g. a chance of 0.5 gives 0.3125.
        targetIcon.size = new Vector2(0.625f, (0.625f * CalculateChance(ball)));
    }

    //Hides Execution Chance Icon
    private void TurnEyesOff()
    {
        targetIcon.size = new Vector2(0.625f, 0);
        targetIcon.gameObject.SetActive(false);
        targetUnderlay.gameObject.SetActive(false);
        percentageChance = 0;
    }
    /*      Hits and state changes for the preparation buff - END     */

    //Calculates the execution chance from the dribble count
    private float CalculateChance(Ball ball)
    {
        // The chance is cached once it reaches 1 and is cleared when a ball ends its preparation.
        if (percentageChance < 1)
        {
            // An executionChance of 20 with 3 stops gives 0.6; at 5 stops it reaches 1, a certain
            // redirect.
            percentageChance = (this.executionChance * dribbleCounterDic[ball]) / 100f;
        }
        return percentageChance;
    }

    //Executes on Kick (autoAim & setVelocity)
    private void OnKick(Ball ball)
    {
        if (dribbleCounterDic.ContainsKey(ball) && Random.value <= CalculateChance(ball))
        {
            Debug.Log("AutoAim with: " + ball.name);
            // Without an enemy in range the ball keeps its own direction.
            closestDirection = ball.RBody.velocity;

            int hits = Physics2D.OverlapCircleNonAlloc(transform.position, autoAimRadius, hitColliders, hitLayers);

            for (int i = 0; i < hits; i++)
            {
                // The last matching enemy in the buffer wins, not the nearest one.
                if (hitColliders[i].CompareTag("Enemy") && hitColliders[i].GetComponent<FlowerSeedManager>() == null)
                {
                    Vector2 dirToSource = hitColliders[i].transform.position - transform.position;
                    target = hitColliders[i].transform;
                    closestDirection = dirToSource;
                }
            }

            // Only the direction changes; the ball keeps its speed.
            ball.SetVelocity(closestDirection.normalized * ball.RBody.velocity.magnitude);
        }
    }
}
