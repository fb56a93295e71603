/*
 * Each frame, pushes nearby, nearly resting balls toward the chip with a small continuous force.
 * Start copies the stage's ball array and nulls every ball whose name contains an excluded
 * substring. MoveBallToPlayer then skips null slots, balls beyond the start radius, balls already
 * moving and balls already close.
 */
using System.Linq;
using UnityEngine;

public class BallsToPlayer : CharChip
{
    /// <summary>
    /// Compared against a squared distance, so 300 means a radius of about 17.3 units.
    /// </summary>
    [SerializeField] private float startMoveDistance = 300f;
    [SerializeField] private float sqrMinDistance = 10f;
    [SerializeField] private float sqrMinVelocity = 5f;
    [SerializeField] private float forceStrength = 0.1f;
    [SerializeField] private Ball[] ballInstances;
    [SerializeField] private Rigidbody2D[] rb;

    private string[] excludedBalls = { "Wrapper", "Bolt", "Axe" };

    private void Start()
    {
        // Works on a clone, so nulling excluded entries leaves the stage's own array untouched.
        ballInstances = AbstractStageController.Instance.GetBallInstances().Clone() as Ball[];
        ExcludeSpecificBalls();
    }

    private void Update()
    {
        MoveBallToPlayer();
    }

    private void ExcludeSpecificBalls()
    {
        // Entries are set to null rather than removed, so the array length and the order of the
        // other balls stay unchanged.
        for (int i = ballInstances.Count(); i > 0; i--)
        {
            foreach (var Name in excludedBalls)
            {
                if (ballInstances[i - 1].gameObject.name.Contains(Name))
                {
                    ballInstances[i - 1] = null;
                    break;
                }
            }
        }
    }

    private void MoveBallToPlayer()
    {
        for (int i = 0; i < ballInstances.Length; i++)
        {
            if (ballInstances[i] == null)
            {
                continue;
            }

            if ((transform.position - ballInstances[i].transform.position).sqrMagnitude > startMoveDistance)
            {
                continue;
            }

            Rigidbody2D rb = ballInstances[i].GetComponent<Rigidbody2D>();
            Vector2 direction = transform.position - ballInstances[i].transform.position;

            // With the defaults, force is applied only while the ball's speed is under about 2.24
            // and it is more than about 3.16 units away, the square roots of 5 and 10.
            if (rb.velocity.sqrMagnitude < sqrMinVelocity && direction.sqrMagnitude > sqrMinDistance)
            {
                rb.AddForce(direction.normalized * forceStrength, ForceMode2D.Force);
            }
        }
    }
}
