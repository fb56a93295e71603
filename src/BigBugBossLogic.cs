/*
 * Drives a charging bug boss. Once a PlayerHealth object exists, the boss walks in its facing
 * direction and, on a timer, may charge: it turns toward the player if needed, winds up with the
 * lowered horn collider, then runs. TurnAround ends a walk with a turn animation, or ends a run
 * with a crash, knockback and the WallHit event. The charging, running and turning flags gate new
 * attacks, and the sign of localScale.x sets every horizontal velocity.
 */
using System.Collections;
using UnityEngine;

public class BigBugBossLogic : Enemy
{
    [SerializeField] private Animator anim;
    [SerializeField] private ParticleSystem chargePs;
    [SerializeField] private GameObject player;

    [SerializeField] private AudioClip wallHitClip;
    [SerializeField] private AudioClip chargeClip;

    [SerializeField] private float walkSpeed = 4f;
    [SerializeField] private float runSpeed = 12f;

    [SerializeField] private GameObject col_hornUp;
    [SerializeField] private GameObject col_hornDown;

    [Header("RageMode")]
    [SerializeField] private float walkSpeedMultiply = 1.4f;
    [SerializeField] private float runSpeedMultiply = 1.4f;
    [SerializeField] private float newAttackTimeMultiply = .4f;

    [SerializeField] private Transform[] deathRemains;
    private GameObject deathRemaindersHolder;

    private Rigidbody2D rb;

    private bool stunned;
    private bool charging;
    private bool running;
    private bool turning;

    [SerializeField] private float noChargeZone;

    [SerializeField] private float chargingTime;
    [SerializeField] private float newAttackTime;

    public System.Action WallHit;

    void Start()
    {
        Init();
        // The death remains share one parent, taken from the first entry and activated by Die, so
        // the array needs at least one element.
        deathRemaindersHolder = deathRemains[0].parent.gameObject;

        rb = GetComponent<Rigidbody2D>();

        running = false;

        StartCoroutine(LookForPlayer());
    }

    IEnumerator LookForPlayer()
    {
        // Polls every half second, restarting itself, until a PlayerHealth exists; then it waits
        // one more second before walking and starting the attack loop.
        player = FindObjectOfType<PlayerHealth>()?.gameObject;

        yield return new WaitForSeconds(0.5f);

        if (player == null)
        {
            anim.SetTrigger("Idle");
            StartCoroutine(LookForPlayer());
        }
        else
        {
            yield return new WaitForSeconds(1);
            anim.SetTrigger("Walk");
            SetXVelocity(walkSpeed);
            StartCoroutine(ChooseAttacks());
        }
    }

    IEnumerator ChooseAttacks()
    {
        yield return new WaitForSeconds(newAttackTime);

        // Integer Random.Range excludes the maximum, so 0 to 4 is drawn and a charge is tried
        // about one time in five, only while no charge, run, stun or turn is active.
        if (Random.Range(0, 5) == 1 && !charging && !running && !stunned && !turning)
        ChargeTurn(player);

        StartCoroutine(ChooseAttacks());
    }


    public void TurnAround()
    {
        turning = true;
        if (running)
        {
            anim.SetBool("Attack", false);
            anim.SetBool("Crash", true);
            running = false;
            rb.velocity = Vector2.zero;
            // Knockback opposite the facing: with walkSpeed 4 and scale x 1, the impulse is -12
            // along x.
            rb.AddForce(-walkSpeed * Mathf.Sign(transform.localScale.x) * Vector2.right * 3, ForceMode2D.Impulse);
            StartCoroutine(WaitThanTurn(1));
        }
        else
        {
            // While walking only the animation is triggered; turning stays true until Turn clears
            // it.
            anim.SetTrigger("Turn");
        }
        StopCoroutine(ChargeUp());
    }

    [ContextMenu("Charge")]
    private void ChargeTurn(GameObject player)
    {
        float dif = transform.position.x - player.transform.position.x;
        if (Mathf.Abs(dif) < noChargeZone) return;

        // dif is positive when the player is left of the boss, and facing is read as localScale.x
        // being exactly 1 or -1. Example: boss at x 10, player at 5, scale 1 gives dif 5, so it
        // flips and charges left.
        if (dif >= 2 && transform.localScale.x == 1) //Player stands in the left back -> Boss turn around and charge towards him
            ChargeAttack(true);
        else if (dif <= -2 && transform.localScale.x == -1)//Player stands in the right back -> Boss turn around and charge towards him
            ChargeAttack(true);
        else //Player stand in front of Boss -> charge towards him
            ChargeAttack(false);
    }

    private void ChargeAttack(bool turn)
    {
        if (turn)
        {
            Vector3 scale = transform.localScale;
            scale.x = -scale.x;
            transform.localScale = scale;
        }
        StopCoroutine(ChargeUp());
        StartCoroutine(ChargeUp());
    }

    private IEnumerator ChargeUp()
    {
        // Velocity is zeroed during the wind-up; after chargingTime the run starts at runSpeed,
        // and running stays true until TurnAround handles it.
        charging = true;
        anim.speed = 1;
        anim.SetTrigger("Charge");
        rb.velocity = Vector2.zero;
        chargePs.Play();
        SwitchHornCollider(true);
        yield return new WaitForSeconds(chargingTime);
        charging = false;
        running = true;
        chargePs.Stop();
        anim.SetBool("Attack",true);
        SetXVelocity(runSpeed);
    }

    private IEnumerator WaitThanTurn(float wait)
    {
        Effector.Instance.CamShake(0.15f, 6, 6);
        // WallHit subscribers, such as HolesController advancing its holes, run at impact, before
        // the one-second wait.
        WallHit?.Invoke();
        yield return new WaitForSeconds(wait);
        Debug.Log(Time.frameCount + " WaitThanTurn 2");
        anim.SetBool("Crash", false);
        anim.SetTrigger("Injured_turn");
        SwitchHornCollider(false);
        anim.speed = 1;
    }

    public void Turn()
    {
        Vector3 scale = transform.localScale;
        scale.x = -scale.x;
        transform.localScale = scale;
        SetXVelocity(walkSpeed);
        turning = false;
    }

    private void SetXVelocity(float speed)
    {
        var velocity = rb.velocity;
        // Only x is replaced, so vertical motion is kept; a negative scale makes the speed
        // negative.
        velocity.x = speed * Mathf.Sign(transform.localScale.x);
        rb.velocity = velocity;
    }

    protected void SwitchHornCollider(bool isDown)
    {
        col_hornDown.SetActive(isDown);
        col_hornUp.SetActive(!isDown);
    }

    protected override void StunStart()
    {
    }

    protected override void StunEnd()
    {
    }

    protected override void RageModeStart()
    {
        // Each call multiplies again; with the defaults, walk 4 becomes 5.6, run 12 becomes 16.8,
        // and an attack interval of 5 becomes 2 seconds.
        walkSpeed *= walkSpeedMultiply;
        runSpeed *= runSpeedMultiply;
        newAttackTime *= newAttackTimeMultiply;
    }

    public void InstaKill()
    {
        GetComponent<Boss.BossMainHealth>().DecreaseHealth(5000, true);
    }

    public void Die()
    {
        Color color = GetComponent<BossBodyPartHealth>().enemyColor;
        int rowIndex = GetComponent<BossBodyPartHealth>().rowIndex;
        
        Effector.Instance?.Death(transform.position, color, rowIndex);
        Effector.Instance?.Death(new Vector3(transform.position.x + 1, transform.position.y, transform.position.z), color, rowIndex);
        Effector.Instance?.Death(new Vector3(transform.position.x - 1, transform.position.y, transform.position.z), color, rowIndex);

        // The first remain lands 1.5 units left of the boss and the rest on it. The cast before
        // RunFinish below requires the stage controller to be a StageController.
        deathRemains[0].position = transform.position + Vector3.left * 1.5f;
        for (int i = 1; i < deathRemains.Length; i++)
            deathRemains[i].position = transform.position;

        deathRemaindersHolder.SetActive(true);

        ((StageController)AbstractStageController.Instance).RunFinish();
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Without a controller the interval drops by 1 second. Otherwise it drops by a percentage
        // of itself: 5 / 100 * scale 10 * (level 1 + 1) = 1, leaving 4.
        newAttackTime -= abstractStageController == null ? 1 : newAttackTime / 100 * abstractStageController.difficultyStats.AttackCooldownScale * (abstractStageController.EnemyLevel + 1);
    }

    public void InstaKill_INSPECTORBUTTON()
    {
        GetComponent<Boss.BossMainHealth>().DecreaseHealth(5000, true);
    }
}
