/*
 * Ties the ball to the player with a visible band. Each frame it draws the line and places both
 * connector ends, and it pulls the ball toward the player when the previous frame's distance
 * reached maxDistance.
 */
using UnityEngine;

public class RubberBand : BallChip
{
    [SerializeField] LineRenderer bandLine;
    [SerializeField] Transform connectorBall;
    [SerializeField] Transform connectorPlayer;
    [SerializeField] float maxDistance;
    [SerializeField] float bounceStrenght;

    private Rigidbody2D rb;

    private Vector3[] linePos;

    void Awake()
    {
        // Squared once so Update can compare against sqrMagnitude; 3 becomes 9.
        maxDistance *= maxDistance;
        linePos = new Vector3[] { transform.position, PlayerBehaviour.Instance.transform.position };
    }

    public override void Setup()
    {
        rb = MyBall.GetComponent<Rigidbody2D>();

        int index = StatNames.IndexOf("effect");
        if (index >= 0)
        {
            // The effect stat is a percentage, for example 150 gives a strength of 1.5.
            bounceStrenght = StatValues[index] / 100f;
        }
    }

    public override void ActionBind()
    {

    }

    public override void ActionUnBind()
    {

    }

    void Update()
    {
        if (PlayerBehaviour.Instance == null) 
        { 
            return; 
        }

        // Uses the previous frame's positions, before the refresh below. The pull is skipped when
        // gravity is zero, the body is kinematic or the Ball is disabled, and it scales with
        // distance.
        if ((linePos[1] - linePos[0]).sqrMagnitude >= maxDistance && rb.gravityScale != 0 && !rb.isKinematic && MyBall.enabled)
        {
            rb.AddForce((linePos[1] - linePos[0]) * bounceStrenght);
        }

        linePos[0] = transform.position;
        linePos[1] = PlayerBehaviour.Instance.transform.position;

        bandLine.SetPositions(linePos);

        connectorBall.position = linePos[0];
        connectorPlayer.position = linePos[1];

        Vector2 diff = linePos[0] - linePos[1];

        connectorBall.transform.right = diff;
        connectorPlayer.transform.right = diff;
    }
}
