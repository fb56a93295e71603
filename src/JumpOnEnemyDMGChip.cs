/*
 * Periodically arms a damage collider. When the collider hits something, the player bounces away
 * from it, the target takes damage and the collider is disarmed for the cooldown. Start and each
 * hit schedule DmgTriggerRecharge through Invoke, which rearms the collider, sets activated and
 * shows the status text.
 */
using UnityEngine;

public class JumpOnEnemyDMGChip : CharChip
{
    [SerializeField] private float knockbackPower = 10;
    public static string JumpOn_Text = "Jump Hit";

    [SerializeField]
    GameObject colliderObject;
    float dmg;

    private float rechargeTimer = 3f;
    /// <summary>
    /// nameof keeps the Invoke string in step with the method name.
    /// </summary>
    private string dmgTriggerRechargeFunction = nameof(DmgTriggerRecharge);

    bool activated = false;

    void Start()
    {
        int damageStatIndex = StatNames.IndexOf("damage");
        if (damageStatIndex >= 0)
        {
            dmg = StatValues[damageStatIndex];
        }
        int rechargeTimerStatIndex = StatNames.IndexOf("cooldown");
        if (rechargeTimerStatIndex >= 0)
        {
            // The cooldown stat, in seconds, overrides the default of 3.
            rechargeTimer = StatValues[rechargeTimerStatIndex];
        }

        colliderObject.SetActive(false);
        Invoke(dmgTriggerRechargeFunction, rechargeTimer);
    }

    public void TriggerCollision(Collider2D collision)
    {
        if (activated)
        {
            Rigidbody2D rb = _player.GetComponent<Rigidbody2D>();

            Vector3 knockback = (transform.position - collision.gameObject.transform.position).normalized;

            // Replaces the player's velocity rather than adding to it, pointing from the hit
            // collider toward this transform at knockbackPower.
            rb.velocity = knockback * knockbackPower;

            colliderObject.SetActive(false);

            activated = false;
            Invoke(dmgTriggerRechargeFunction, rechargeTimer);

            // A target without a parent Health still causes knockback and recharge but takes no
            // damage; the float damage is truncated to an int.
            collision.GetComponentInParent<Health>()?.DecreaseHealth((int)dmg, true);
        }
    }

    private void DmgTriggerRecharge()
    {
        colliderObject.SetActive(true);
        activated = true;
        DmgTextHandler.instance.DropStatusText(transform.position, JumpOn_Text);
    }
}
