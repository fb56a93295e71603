/*
 * Makes this object the scene's FMOD listener attenuation point while enabled. On enable it finds
 * the StudioListener, sets its attenuation object, and makes the listener's PositionConstraint
 * follow this transform alone. On disable it only deactivates the constraint. The listener object
 * must carry a PositionConstraint.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Animations;

public class FMODStudioAttenuationObjectSetter : MonoBehaviour
{
    private StudioListener _listener;
    private PositionConstraint _constraint;
    private ConstraintSource _constraintSource;

    private void OnEnable()
    {
        SetListenerAttObj();
        SetConstraintSource();
    }

    private void OnDisable()
    {
        if (_constraint != null)
        {
            _constraint.constraintActive = false;
        }
    }

    private void SetListenerAttObj()
    {
        _listener = FindObjectOfType<StudioListener>();
        _constraint = _listener.GetComponent<PositionConstraint>();

        _listener.attenuationObject = gameObject;
    }

    private void SetConstraintSource()
    {
        if (_constraint.sourceCount >= 0)
        {
            // Removes sources from the last index down so the indices still to be removed stay
            // valid.
            for (int i = _constraint.sourceCount - 1; i >= 0; i--)
            {
                _constraint.RemoveSource(i);
            }
        }

        _constraintSource.weight = 1;
        _constraintSource.sourceTransform = transform;

        _constraint.AddSource(_constraintSource);

        _constraint.constraintActive = true;
    }
}
