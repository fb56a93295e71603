/*
 * Oscillates a transform's local scale, position and rotation around the values captured in Start,
 * with each channel switched by its own flag. A channel that is switched off snaps back to its
 * captured value on the next Update.
 */
using UnityEngine;

namespace AlvoLio.Tools
{
    public class LANRIRIA_SmallAnimations : MonoBehaviour
    {
        public bool scale, position, rotation;
        public float scaleSpeed = 1f, positionSpeed = 1f, rotationSpeed = 1f;
        /// <summary>
        /// Phase offset in radians added inside the sine; all three channels share it.
        /// </summary>
        public float startTimePoint;
        public Vector3 scaleDirection = Vector3.zero, positionDirection = Vector3.zero, rotationDirection = Vector3.zero;
        private Vector3 initialScale, initialPosition;
        private Quaternion initialRotation, tempRotation;
        
        void Start()
        {
            initialScale = transform.localScale;
            initialPosition = transform.localPosition;
            initialRotation = transform.localRotation;
        }

        void Update()
        {
            // The offset is direction times sin(time * speed + phase). With scaleDirection
            // (0.1,0.1,0.1) and speed 2 it peaks at +0.1 near 0.79 s and repeats every π seconds.
            if (scale)
                transform.localScale = initialScale + scaleDirection * Mathf.Sin(Time.time * scaleSpeed + startTimePoint);
            else if (initialScale != transform.localScale)
                transform.localScale = initialScale;

            if (position)
                transform.localPosition = initialPosition + positionDirection * Mathf.Sin(Time.time * positionSpeed + startTimePoint);
            else if (initialPosition != transform.localPosition)
                transform.localPosition = initialPosition;

            // Rotation oscillates in Euler degrees around the captured rotation's Euler angles.
            if (rotation)
                transform.localEulerAngles = initialRotation.eulerAngles + rotationDirection * Mathf.Sin(Time.time * rotationSpeed + startTimePoint);
            else if (initialRotation != transform.localRotation)
                transform.localRotation = initialRotation;

        }

        public void Stop()
        {
            scale = false;
            position = false;
            rotation = false;
        }
    }
}
