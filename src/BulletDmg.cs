/*
 * Turns the ball into a damage projectile by subscribing to the ball's events in Start and
 * reacting to each one. When the ball enters damage mode, the damage is refilled to the ball's
 * stat value. A kick fires the shot: it knocks the player back, drops a shell, removes gravity and
 * boosts the speed a moment later. While shot, each enemy hit deals the current damage and then
 * lowers it by 10, until a final hit ricochets the ball in a random direction. Leaving damage mode
 * restores gravity and the skin, and arms the bullet again.
 */
using DG.Tweening;
using UnityEngine;
using AnimatorSpriteSwapSystem;
using FMODUnity;

/// <summary>
/// Dmg Object. Gets instatiated after the boss was hit the first time
/// </summary>
public class BulletDmg : MonoBehaviour
{
    [SerializeField]
    Ball ball;
    [SerializeField]
    Rigidbody2D rb;
    [SerializeField]
    ReskinDynamic rbDynamic;
    [SerializeField]
    int maxDmg;
    [SerializeField]
    float knockbackPower;
    [SerializeField]
    float shellSpawnSpeed;
    [SerializeField]
    float speedMultiplier;
    [SerializeField]
    float afterExplosionSpeed = 5;

    [SerializeField]
    GameObject shellPrefab;
    [SerializeField]
    Color shellBlendColor;
    /// <summary>
    /// True from the first kick until LeaveDmgMode. While false, further kicks fire the shot, and
    /// enemy hits only deal the fixed first-hit damage.
    /// </summary>
    bool isShot = false;
    

    /// <summary>
    /// Damage still left for this damage mode. EnterDmgMode refills it from maxDmg, and each
    /// non-final enemy hit lowers it by 10.
    /// </summary>
    int currentDmg;

    [SerializeField]
    private CapsuleCollider2D dmgCollider;
    [SerializeField]
    private float dmgCollNormalX;
    [SerializeField]
    private float dmgCollScaledX;

    #region Sound
    [Header("Sound")]
    [SerializeField] private EventReference _bulletShootSound;
    [SerializeField] private StudioEventEmitter _bulletRicochetSound;
    #endregion

    void Start()
    {
        ball.EnemyHit += EnemyHit;
        ball.LevelElementHit += ElementHit;
        ball.EnterDmgMode += EnterDmgMode;
        ball.Kicked += Kicked;
        ball.BallStopped += BallStop;
        ball.LeaveDmgMode += LeaveDmgMode;

        // Replaces any inspector value of maxDmg with the ball's stat, so the serialized field has
        // no effect after Start.
        maxDmg = ball.Stats.Dmg;
    }

    private void LeaveDmgMode()
    {
        // Undoes the zero gravity and the skin index 0 set in Kicked, and clears isShot so the
        // next kick fires a shot again.
        rb.gravityScale = 1;
        isShot = false;
        rbDynamic.SetIndex(1);
    }

    private void EnterDmgMode()
    {
        currentDmg = maxDmg;
    }

    void BallStop()
    {
        rb.angularVelocity = 0;
    }

    void Update()
    {
        // Points the sprite's right axis along the direction of travel each frame.
        transform.right = rb.velocity;
    }

    private void Kicked()
    {
        // if the dmg is kicked the player cant hurt himself
        if (isShot == true) return;

        // Switches the hit capsule to its scaled width while the shot flies. A ricochet or the
        // first enemy hit switches it back to the normal width.
        SetDmgCollSize(false);
        RuntimeManager.PlayOneShot(_bulletShootSound, transform.position);

        // knockback player
        isShot = true;
        rbDynamic.SetIndex(0);
        rb.gravityScale = 0;
        rb.angularVelocity = 0;
        // The boost runs 0.05 s later, so it multiplies whatever velocity the kick has set by
        // then.
        Invoke("DelayedBoost", 0.05f);
        
        // The knockback direction points from the ball to the player, pushing the player away from
        // the shot.
        PlayerBehaviour.Instance.KnockbackPlayer((PlayerBehaviour.Instance.transform.position - ball.transform.position).normalized, knockbackPower);

        // spawn shell
        GameObject spawnShell = Instantiate(shellPrefab, transform.position, Quaternion.identity);
        Rigidbody2D shellRB = spawnShell.GetComponent<Rigidbody2D>();
        shellRB.velocity = new Vector2(UnityEngine.Random.Range(-1f, 1f), 1) * shellSpawnSpeed;
        shellRB.AddTorque(shellSpawnSpeed * 10);
        // The fade lasts 2.99 s and ends just before the shell is destroyed at 3 s.
        spawnShell.GetComponent<SpriteRenderer>().DOColor(shellBlendColor, 2.99f);
        Destroy(spawnShell, 3);

        return;
    }

    void DelayedBoost()
    {
        rb.velocity = rb.velocity * speedMultiplier;
    }

    void ElementHit(Collision2D collision)
    {
        Debug.Log("DOT : " + (Vector2.Dot(ball.RBody.velocity.normalized, collision.contacts[0].point - new Vector2(transform.position.x, transform.position.y))));

        if (isShot)
        {
            // This compares the normalized velocity with the raw offset from the bullet to the
            // contact point. For example, moving (1,0) with a contact at offset (-1,0) gives -1 <
            // -0.5, so the ball ricochets.
            if (Vector2.Dot(ball.RBody.velocity.normalized, collision.contacts[0].point - new Vector2(transform.position.x, transform.position.y)) < -0.5f)
            {
                _bulletRicochetSound.Play();
                ball.SetVelocity(new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * afterExplosionSpeed);
                SetDmgCollSize(true);
            }
        }
    }

    void EnemyHit(Health health)
    {
        // first hit - deactivates dmg
        if (isShot == false)
        {
            // Before any shot, an enemy hit deals a flat 10 and puts the collider back to its
            // normal width.
            health.DecreaseHealth(10); // fake first Hit

            SetDmgCollSize(true);
            return;
        }
         
        // last hit - ricochets off the enemy
        if (currentDmg <= 10)
        {
            _bulletRicochetSound.Play();
            ball.SetVelocity(new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * afterExplosionSpeed);
            health.DecreaseHealth(ball.CalculateCritDamage(currentDmg, out bool isCrit), isCrit, true);
            return;
        }

        health.DecreaseHealth(ball.CalculateCritDamage(currentDmg, out bool isCrit1), isCrit1, true);
        currentDmg -= 10;
    }

    private void SetDmgCollSize(bool isNormal)
    {
        Vector2 vec = dmgCollider.size;
        vec.x = isNormal ? dmgCollNormalX : dmgCollScaledX;

        dmgCollider.size = vec;
    }
}
