/*
 * Shows how fast a ball moves through this trigger: on each physics step a ball stays inside, its
 * speed sets a fill target, Update eases the material's clip value toward that target, and
 * speedmeterEvent fires while the speed is above speedThreshold.
 */
using UnityEngine;
using UnityEngine.Events;

public class BallSpeedMeter : MonoBehaviour
{
    [SerializeField] private UnityEvent speedmeterEvent;
    [SerializeField] private float speedThreshold = 1f;
    [SerializeField] private float maxSpeed = 10;
    [SerializeField] private float fillerSpeed = 1;

    [SerializeField] private SpriteRenderer speedFiller;
    [SerializeField] private Transform threshArrow;

    private float _crampedBallVelocity = 0.5f;
    private float _previousCramp = 0.5f;
    
    private Material _mat;
    private float _ballVelocity;
    private float _timer;

    private float betweenValue = 0.5f;
    void Awake()
    {
        _mat = speedFiller.material;

        // Maps the threshold onto a 4-unit bar centred at 0. With threshold 1 and maxSpeed 10, the
        // arrow sits at x = 0.1*4 - 2 = -1.6.
        threshArrow.localPosition = new Vector3(((speedThreshold / maxSpeed) * 4) - 2, 1, 0);
    }
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.CompareTag("Ball"))
        {
            _ballVelocity = collision.GetComponent<Rigidbody2D>().velocity.magnitude;
            _timer = 0;
            // The next ease starts from the value on screen now, so the bar doesn't jump.
            _previousCramp = betweenValue;
            CrampFill();

            if (_ballVelocity > speedThreshold)
            {
                speedmeterEvent?.Invoke();
            }
        }
    }

    void Update()
    {
        _timer += Time.deltaTime * fillerSpeed;
        // Mathf.Lerp clamps _timer at 1, so the target is reached after 1/fillerSpeed seconds.
        betweenValue = Mathf.Lerp(_previousCramp, _crampedBallVelocity , _timer);
        _mat.SetFloat("_ClipUvRight", betweenValue);
    }

    private void CrampFill()
    {
        // Speed 0 gives 0.5 and maxSpeed gives 0. With maxSpeed 10, a speed of 5 gives 0.25.
        // Speeds above maxSpeed give values below 0, because nothing clamps them.
        _crampedBallVelocity = .5f - (_ballVelocity / maxSpeed * .5f);
    }
}
