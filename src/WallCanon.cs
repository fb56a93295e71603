/*
 * Turns a ball in damage mode that hits a wall into a stationary cannon. The ball freezes facing
 * along the contact normal and fires projectiles on a timer. The cannon ends when its duration
 * runs out, when the ball is kicked or stops, or when it touches an enemy or a NutBossShells part.
 * _canonMode guards entry and exit, so start and end each run once per cannon phase.
 */
using FMODUnity;
using UnityEngine;

public class WallCanon : MonoBehaviour
{
    private const string EnemyTag = "Enemy";
    
    [SerializeField] private float _canonDuration = 10f;
    [SerializeField] private float _shootTickRate = 3f;
    [SerializeField] private float _firstShotDelay = 1f;
    [SerializeField] private Ball _ball;
    [SerializeField] private Rigidbody2D _rb;
    [SerializeField] private Animator _ballAnimator;
    [SerializeField] private ParticleSystem _particle;
    [SerializeField] private GameObject _projectilePrefab;
    [SerializeField] private Transform _projectileSpawn;
    private Collider2D checkInterruptionsCollider;
    private Vector2 _wallNormal;
    private float _canonTimer;
    private float _initGravityScale;
    private bool _canonMode;
    private int projectileDmg = 1;

    [SerializeField] private EventReference _cannonOpenSound;
    [SerializeField] private EventReference _cannonCloseSound;

    private void Awake()
    {
        checkInterruptionsCollider = GetComponent<Collider2D>(); //so Kabonk Dobonks nicht den Canon von der Wand redirecten
        checkInterruptionsCollider.enabled = false;
        // Cached so CanonEnd restores the original gravity after CanonStart zeroes it.
        _initGravityScale = _rb.gravityScale;
    }

    void Start()
    {
        _ball.Kicked += CancleCanon;
        _ball.BallStopped += CancleCanon;

        _ball.EnterDmgMode += OnDmgModeStart;
        _ball.LeaveDmgMode += OnDmgModeEnd;

        // Projectile damage is read once from the ball stats and needs a "damage" entry.
        projectileDmg = _ball.Stats.StatValues[_ball.Stats.StatNames.IndexOf("damage")];
    }

    /// <summary>
    /// The timer counts only in cannon mode and is reset by CanonStart; with the default 10 s, the
    /// cannon closes about ten seconds after opening.
    /// </summary>
    void Update() { if (_canonMode) { _canonTimer += Time.deltaTime; if (_canonTimer > _canonDuration) CancleCanon(); } }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (_canonMode && collision.transform.CompareTag(EnemyTag))
        {
            // Only enemies whose parent carries NutBossShells end the cannon here; this trigger
            // collider is enabled only during cannon mode.
            if (collision.transform.parent != null && collision.transform.parent.TryGetComponent<NutBossShells>(out _))
                CancleCanon();
        }
    }

    public void WallCollision(Collision2D other)
    {
        if (!_ball._dmgMode || _canonMode)
            return;

        // Only the first contact's normal is used.
        _wallNormal = other.contacts[0].normal;
        CanonStart(_wallNormal);

        // CanonStart has just set _canonMode, so hitting an Enemy-tagged object starts the cannon
        // and ends it at once.
        if (_canonMode && other.transform.CompareTag(EnemyTag)) CancleCanon();
    }

    private void CanonStart(Vector2 facingDirection)
    {
        _canonMode = true;
        _canonTimer = 0;
        checkInterruptionsCollider.enabled = true;
        _ballAnimator.SetTrigger("StartCanon");
        _rb.gravityScale = 0;
        _rb.velocity = Vector3.zero;
        _rb.angularVelocity = 0;
        _ball.SetSpeed(0);
        _ball.particleTrace.Stop();
        // Points the ball's up axis along the wall normal; ShootCanon aims projectiles opposite
        // this axis.
        _ball.transform.up = _wallNormal;
        _rb.constraints = RigidbodyConstraints2D.FreezeAll;
        
        FMODUnity.RuntimeManager.PlayOneShot(_cannonOpenSound, transform.position);
        
        // By default the first shot comes after 1 s and then every 3 s, until CancleCanon cancels
        // it.
        InvokeRepeating("ShootCanon", _firstShotDelay, _shootTickRate);
    }

    public void CancleCanon()
    {
        if (!_canonMode)
            return;

        CancelInvoke(nameof(ShootCanon));
        CanonEnd();
    }

    private void CanonEnd()
    {
        // The flag is cleared before OnDmgModeEnd, which skips its CanonNoDMG trigger while cannon
        // mode is still set.
        _canonMode = false;
        checkInterruptionsCollider.enabled = false;
        OnDmgModeEnd();
        _ball.SetSpeed(0);
        _ball.CheckVelocity();
        _rb.gravityScale = _initGravityScale;
        _rb.constraints = RigidbodyConstraints2D.None;
        _rb.angularVelocity = 0;
        
        FMODUnity.RuntimeManager.PlayOneShotAttached(_cannonCloseSound, this.gameObject);
    }

    private void ShootCanon()
    {
        _ballAnimator.SetTrigger("Shoot");

        var projectile = Instantiate(_projectilePrefab, _projectileSpawn.position, transform.rotation);
        projectile.transform.right = -_ball.transform.up; //Richtung Kanone

        projectile.GetComponent<Projectile>().FlipXSprite(true);
        projectile.GetComponent<Projectile>().Fire();
        
        projectile.GetComponent<WallCanonProjectile>().SetDmg(projectileDmg);
        
        _particle.Play();
    }

    private void OnDmgModeStart() { _ballAnimator.SetTrigger("CanonDMG"); }
    private void OnDmgModeEnd()
    {
        if (_canonMode)
            return;

        _ballAnimator.SetTrigger("CanonNoDMG");
    }

    private void OnDestroy()
    {
        _ball.Kicked -= CancleCanon;
        _ball.BallStopped -= CancleCanon;

        _ball.EnterDmgMode -= OnDmgModeStart;
        _ball.LeaveDmgMode -= OnDmgModeEnd;
    }
}
