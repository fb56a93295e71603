using UnityEngine;

// Script indicates the SurfaceType on the current GameObject. // The Raycast in FMODCheckGround Surface sees whether there is a GroundSurfacType attached to a GameObject and then reads the GroundSurfaceType
// Script is attached to a GameObject placed on the Floor
public class FMODGroundSurfaceType : MonoBehaviour
{
    /// <summary>
    /// Chosen per object in the inspector.
    /// </summary>
    [SerializeField] private GroundSurfaceType _groundSurfaceType;

    //Enums to determine which surface type the player is standing on
    private enum GroundSurfaceType
    {
        /// <summary>
        /// Values are FMOD surface parameter values, so renumbering changes which footstep sound
        /// plays.
        /// </summary>
        Concrete = 1,
        Glass = 4,
        Metal = 6,
        Mud = 7,
        Tiles = 8,
        Grass = 11
    }

    public float GetSurfaceType()
    {
        // Returned as a float because FMOD parameters are floats; Glass gives 4f.
        return (int)_groundSurfaceType;
    }
}
