using UnityEngine;

/// <summary>
/// This is for the gum machine VFX.
/// </summary>
public class SwirlForce : MonoBehaviour
{
    /// <summary>
    /// Add shake to gum machine capsule.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        // make sure to use try get
        if (collision.gameObject.TryGetComponent<GumMachineCapsule>(out var gmc))
        {
            // Called every physics step while overlapping, and each call is an impulse, so a
            // capsule in the trigger keeps getting pushed up by 3 per step.
            gmc.AddShake(Vector2.up * 3, 0);
        }
    }
}
