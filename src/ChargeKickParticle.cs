/*
 * Moves a kick-circle particle effect to a point, turns it toward a direction and plays it. An
 * inspector button replays it with the test position and direction.
 */
using UnityEngine;

public class ChargeKickParticle : MonoBehaviour
{
    [SerializeField] private ParticleSystem kickCircle;
    [SerializeField] private Vector3 testPosition;
    [SerializeField] private Vector3 testDirection;
    [InspectorButton(nameof(Test))]
    public bool clickMe;
    public void HitCircle(Vector3 position, Vector3 direction)
    {
        transform.position = position;

        ParticleSystem.MainModule main = kickCircle.main;

        // The angle is in radians with y negated, so direction (1,0) gives 0 and (0,1) gives -π/2.
        float angle = Mathf.Atan2(-direction.y, direction.x);
        main.startRotationZ = angle;

        kickCircle.Play();
    }
    private void Test()
    {
        HitCircle(testPosition, testDirection);
    }
}
