using FMODUnity;
using UnityEngine;

// Script raycasts down to see which surface type she is standing on
// Script is applied to the Player Prefab
public class FMODCheckGroundSurfaceType : MonoBehaviour
{
    [SerializeField] private FMODPlayerSoundController _soundController;
    /// <summary>
    /// Layers 1, 2 and 3 combined, giving mask value 14.
    /// </summary>
    [SerializeField] private LayerMask _layerMask = 1 << 1 | 1 << 2 | 1 << 3;
    [SerializeField] private float _raycastMaxDistance = 1.5f;

    private float _lastSurface;
    private float _currentSurface;
    /// <summary>
    /// Replaced in Start by the value for the current biome.
    /// </summary>
    private float _defaultSurface = 8f; // default floor set to Tiles
    private float _currentBiome;
    /// <summary>
    /// Keeps SetDefaultValues from pushing the same surface to FMOD on every physics frame.
    /// </summary>
    private bool _isDefault = false; // needed to avoid cpu stress
    private bool _blockRaycast = false;  // needed to prevent bug where the characters bounces worse as on the actual floor layer
    private bool _raycastCurrentlyHits = false;

    private void Start() // used to set the default for the selected biome
    {
        // Reads the biome from the global FMOD parameter, so Area_Type must already be set before
        // this Start runs.
        RuntimeManager.StudioSystem.getParameterByName("Area_Type", out _currentBiome);
        _defaultSurface = GetDefaultSurface(_currentBiome);

        SetDefaultValues();
    }

    private void FixedUpdate()
    {
        // Once a tagged surface is found, raycasting stops until UnblockRaycast is called or an
        // untagged collider is reported, keeping the last surface.
        if (_blockRaycast)
        {
            _raycastCurrentlyHits = false;

            return; // returns currently to the SurfaceType surface to which is raycasted at the moment to prevent bug...as described above
        }

        // Casts along the object's local down, so a rotated player casts in the rotated direction.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, transform.TransformDirection(-Vector3.up), _raycastMaxDistance, _layerMask);

        if (hit.collider != null) // if raycast hits something ...
        {
            CheckGroundSurfaceType(hit.collider);
            _raycastCurrentlyHits = true;
            Debug.DrawRay(transform.position, transform.TransformDirection(-Vector3.up) * hit.distance, Color.yellow); // ... shows ray in editor when the game is running
        }
        else
        {
            // Nothing below within 1.5 units falls back to the biome default, which is sent only
            // once thanks to _isDefault.
            SetDefaultValues();
            Debug.DrawRay(transform.position, transform.TransformDirection(-Vector3.up) * _raycastMaxDistance, Color.red); // ... shows ray in editor when the game is running
            _raycastCurrentlyHits = false;

        }
    }

    /// <summary>
    /// Must be called from outside after a surface hit, otherwise FixedUpdate never raycasts again.
    /// </summary>
    public void UnblockRaycast()
    {
        _blockRaycast = false;

        return;
    }

    public void CheckGroundSurfaceType(Collider2D groundCollider)
    {
        //if Hitobject has no GroundSurfaceType component...
        if (!groundCollider.TryGetComponent<FMODGroundSurfaceType>(out FMODGroundSurfaceType surfaceType))
        {
            _blockRaycast = false;

            // A hit on an untagged collider leaves the last surface in place while the ray still
            // hits or the default is already set.
            if (_isDefault || _raycastCurrentlyHits) // ...and if the default values have already been set do nothing ...
            {
                return;
            }
            else                          // ... else if the Default Values need to be set as here in the termiary got lost (returns nothing)
            {
                SetDefaultValues();

                return;
            }
        }
        else                            // if Hitobject has GroundSurfaceType component ...
        {
            _currentSurface = surfaceType.GetSurfaceType();   // ... referenced to the fitting SurfaceType
            _isDefault = false;
            // Blocks further raycasts so the surface stays fixed until unblocked.
            _blockRaycast = true;

            // Equal surfaces send nothing to the sound controller, avoiding repeated parameter
            // writes.
            if (_currentSurface == _lastSurface) // ... and if the values remain constant do non SetGroundSurfaceType in the FMODPlayerSoundController
            {
                return;
            }
            else                            // ... else do SetGroundSurfaceType in the FMODPlayerSoundController and refreshWhatSurfaceTypeISCurrentlyOn
            {
                _soundController.SetGroundSurfaceType(_currentSurface);
                _lastSurface = _currentSurface;
                return;
            }
        }
    }

    private void SetDefaultValues()
    {
        if (_isDefault) // if they are still set as default do nothing
        {
            return;
        }

        // _lastSurface is set too, so returning to a tagged floor of the same type sends no
        // update.
        _lastSurface = _defaultSurface;
        _currentSurface = _defaultSurface;
        _isDefault = true;
        _soundController.SetGroundSurfaceType(_defaultSurface);
    }

    // Helper function that maps the Level ID to the default ground type (8 = Tiles, 6 = Metal)
    private float GetDefaultSurface(float type)
    {
        // Science uses 6 (Metal); every other biome, including unknown ones, uses 8 (Tiles).
        float biome = type switch
        {
            (int)GameStates.Biotope.Under => 8f,
            (int)GameStates.Biotope.Water => 8f,
            (int)GameStates.Biotope.Lava => 8f,
            (int)GameStates.Biotope.Science => 6f,
            (int)GameStates.Biotope.Jungle => 8f,
            _ => 8f,
        };
        return biome;
    }
}
