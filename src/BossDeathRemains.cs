/*
 * Launches a piece of boss debris as a dynamic body with one impulse of force and torque in Start,
 * optionally randomizing direction, force and spin. It plays or stops a sound on contact with
 * level geometry or balls. SetXDirection and SetYDirection fix an axis and turn off its
 * randomization, so they only take effect if called before Start runs.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class BossDeathRemains : MonoBehaviour
{
    [SerializeField] private Vector2 direction;
    [SerializeField] private bool isRandomDirectionX = true;
    [SerializeField] private bool isRandomDirectionY = true;

    [SerializeField] private float forcePower;
    [SerializeField] private float torquPower;

    [SerializeField] private bool isRandomForcePower = true;
    [SerializeField] private bool isRandomTorque = true;
    [SerializeField] private float forcePowerRandomMin;
    [SerializeField] private float forcePowerRandomMax = 6f;
    [SerializeField] private float torquPowerRandomMax = 3f;

    [Header("Sounds")]
    [SerializeField] private bool playSoundOnCollisionEnter = true;
    [SerializeField] private bool stopSoundOnCollisionExit;
    private FMODUnity.StudioEventEmitter _emitter;

    private Rigidbody2D rb;
    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;
        _emitter = GetComponent<FMODUnity.StudioEventEmitter>();
        
        if (isRandomDirectionX)
        {
            // When both axes are random, X is drawn first and normalized, then Y is replaced and
            // the vector is normalized again, so the final X comes from a normalized component
            // rather than the raw draw.
            direction = new Vector2(Random.Range(-1f, 1f), direction.y).normalized;
        }
        if (isRandomDirectionY)
        {
            direction = new Vector2(direction.x, Random.Range(-1f, 1f)).normalized;
        }
        if (isRandomTorque)
        {
            torquPower = Random.Range(-torquPowerRandomMax, torquPowerRandomMax);
        }

        forcePower = isRandomForcePower ? Random.Range(forcePowerRandomMin, forcePowerRandomMax) : forcePower;
        // A zero direction normalizes to zero, so then no force is applied.
        rb.AddForce(direction.normalized * forcePower, ForceMode2D.Impulse);
        rb.AddTorque(torquPower, ForceMode2D.Impulse);
    }

    public void SetYDirection(float yDir, bool randomize = false)
    {
        isRandomDirectionY = false;
        // With randomize, the value is drawn between 0 and yDir. Example: direction (0.6, 0.8)
        // with yDir 1 becomes (0.6, 1), normalized to about (0.51, 0.86).
        float dir = randomize ? Random.Range(0, yDir) : yDir;
        direction =new Vector2(direction.x, dir).normalized;
    }

    public void SetXDirection(float xDir, bool randomize = false)
    {
        isRandomDirectionX = false;
        float dir = randomize ? Random.Range(0, xDir) : xDir;
        direction = new Vector2(dir, direction.y).normalized;
        
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (playSoundOnCollisionEnter && (collision.transform.CompareTag("LevelElements") || collision.transform.CompareTag("Ball")))
        {
            _emitter.Play();
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        // Only contacts tagged LevelElements stop the sound; leaving a Ball does not.
        if(!stopSoundOnCollisionExit)
        {
            return;
        }
        if (collision.transform.CompareTag("LevelElements"))
        {
            _emitter.Stop();
        }
    }
}
