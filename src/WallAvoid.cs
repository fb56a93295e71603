/*
 * While the ball is in damage mode, AvoidTick casts a ray along the velocity every tickRate
 * seconds; on hitting the wall layer, it bends the velocity toward sliding along that wall.
 */
using UnityEngine;

public class WallAvoid : BallChip
{
    [SerializeField] private float tickRate = 0.05f;
    [SerializeField] private float modifierStrength = 0.5f;
    [SerializeField] private LayerMask wallLayer;
    [SerializeField] private float rayLength = 1.75f;
    [SerializeField] private float drag = 0.95f;

    Vector2 wallParallele;

    public override void ActionBind()
    {
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind()
    {
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }
    private void OnDamageModeStart()
    {
        InvokeRepeating("AvoidTick", 0, tickRate);
    }

    private void AvoidTick()
    {
        RaycastHit2D hit;
        float currentVelocity = MyBall.RBody.velocity.magnitude;

        hit = Physics2D.Raycast(transform.position, MyBall.RBody.velocity, rayLength, wallLayer);
        if (hit.collider != null)
        {
            // Rotating the normal 90 degrees gives a direction along the wall; it is flipped if
            // needed to match the ball's current sideways sense.
            wallParallele = new Vector2(-hit.normal.y, hit.normal.x);

            if (Vector2.Dot(wallParallele, MyBall.RBody.velocity) < 0f)
            {
                wallParallele *= -1;
            }

            // The target keeps the speed times drag along the wall; modifierStrength sets how far
            // each tick moves toward it, so 0.5 goes halfway.
            MyBall.RBody.velocity = Vector2.Lerp(MyBall.RBody.velocity, wallParallele * currentVelocity * drag, modifierStrength);
        }
    }

    private void OnDamageModeEnd()
    {
        // Cancels every Invoke on this component, which stops AvoidTick.
        CancelInvoke();
    }

    public override void Setup()
    {
        int index = StatNames.IndexOf("effect");
        if (index >= 0)
        {
            modifierStrength = StatValues[index] / 100f;
        }
    }
}
