/*
 * Speeds up each ball that enters this trigger and plays a sound attached to that ball. Enabling
 * the object resets its use count and schedules deactivation after activeDuration seconds. Once
 * useAmount balls have been accelerated, the object deactivates at once.
 */
using UnityEngine;
using FMODUnity;

public class AccelerationField : MonoBehaviour
{
    public float speedMultiplier = 1.5f;
    public float activeDuration = 2f;
    public int useAmount = 3;
    private int currentUseAmount;

    [Header("Sound")]
    [SerializeField] private EventReference _ballAccelerationSound;
    [SerializeField] private string _otherBallSpeedParameter = "Other_Ball_Speed";

    public void Init(float speedMultiplier, float activeDuration)
    {
        this.speedMultiplier = speedMultiplier;
        this.activeDuration = activeDuration;
        // While inactive there is nothing to reschedule, because OnEnable will schedule with the
        // new duration.
        if (!isActiveAndEnabled) return;
        CancelInvoke("DisableObject");
        Invoke("DisableObject", activeDuration);
    }

    private void OnEnable()
    {
        currentUseAmount = 0;
        // A field instantiated active gets here before Init, which then schedules the end again.
        Invoke("DisableObject", activeDuration);
    }

    private void DisableObject()
    {
        gameObject.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Ball") && collision.TryGetComponent(out Ball ball))
        {
            ball.AccelerateSpeed(speedMultiplier);

            currentUseAmount++;

            TriggerBallAccelerationSound(ball);

            if (currentUseAmount >= useAmount)
            {
                // Cancels every pending call on this behaviour, including the timed deactivation.
                CancelInvoke();
                DisableObject();
            }
        }
    }

    private void TriggerBallAccelerationSound(Ball ball)
    {
        ball.TryGetComponent(out Rigidbody2D ballRb);

        var instance = RuntimeManager.CreateInstance(_ballAccelerationSound);
        RuntimeManager.AttachInstanceToGameObject(instance, ball.transform, true);

        if (ballRb != null)
        {
            // Sends the ball's speed; a velocity of (3, 4) gives 5.
            instance.setParameterByName(_otherBallSpeedParameter, Mathf.Sqrt(ballRb.velocity.sqrMagnitude), false);
        }

        instance.start();
        // Lets FMOD free the instance once it finishes playing.
        instance.release();
    }
}
