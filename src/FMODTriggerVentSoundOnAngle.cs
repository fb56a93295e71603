using FMODUnity;
using UnityEngine;

// Script is added to the vents so that a sound event is fired when the angle of the vents is reached
public class FMODTriggerVentSoundOnAngle : MonoBehaviour
{
    [SerializeField] private StudioEventEmitter _ventOneShotEmitter;
    /// <summary>
    /// Trigger threshold in degrees, with the variance lowering it: 5 and 0.1 fire at 4.9 or more.
    /// </summary>
    [SerializeField] private float _angle = 5f;
    [SerializeField] private float _angleVariance = 0.1f;

    public float currentAngle;

    private void Update()
    {
        //gets you the angle between 0-180 no matter which direction the angle has because it flips on z axis
        currentAngle = (180f - Mathf.Abs(180f - transform.eulerAngles.z));

        if (currentAngle >= _angle - _angleVariance) //if the angle of first number is between or equal second number(incl. variance)
        {
            // The emitter is not restarted while playing, so the sound repeats only after it ends
            // while the angle stays high.
            if (_ventOneShotEmitter.IsPlaying()) //if the emitter is playing do nothing else play the sound
            {
                return;
            }
            else
            {
                _ventOneShotEmitter.Play();
            }
        }
    }
}
