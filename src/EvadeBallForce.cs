using UnityEngine;

/// <summary>
/// On each dodge, pushes one random ball toward the player.
/// </summary>
public class EvadeBallForce : CharChip
{
    [SerializeField] float forceStrenght;
    Ball[] ballInstances;

    void Start()
    {
        _player.Dodge += MoveBallToPlayer;

        // The first two branches do the same thing; without a stage controller the array is
        // left empty.
        if (AbstractStageController.Instance != null)
            ballInstances = AbstractStageController.Instance.GetBallInstances();
        else if (AbstractStageController.Instance != null)
            ballInstances = AbstractStageController.Instance.GetBallInstances();
        else
            ballInstances = new Ball[0];

        int forceIndex = this.StatNames.IndexOf("force");
        if (forceIndex >= 0)
        {
            // The force stat replaces the serialized strength.
            this.forceStrenght = this.StatValues[forceIndex];
        }
    }

    [ContextMenu("move")]
    private void MoveBallToPlayer()
    {
        // The int overload of Random.Range excludes the upper bound, so every index is valid; an
        // empty array moves nothing.
        if (ballInstances.Length == 0)
            return;
        int selectedBall = Random.Range(0, ballInstances.Length);
        Rigidbody2D rb = ballInstances[selectedBall].GetComponent<Rigidbody2D>();
        Vector2 direction = transform.position - ballInstances[selectedBall].transform.position;

        rb.AddForce(direction.normalized * forceStrenght, ForceMode2D.Force);
    }
}
