/*
 * Health for a target that only takes damage while a ball tagged "Ball" within radius of it moves
 * faster than minSpeedToTakeDmg. Every DecreaseHealth overload checks the speed first. The main
 * overload clamps health, calls Die at zero, shakes the camera and shows damage text. Die raises
 * Death, reports the death and destroys the object; IncreaseHealth does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class TargetHealthSpeed : Health
{
    [SerializeField]
    private int maxHP = 10;
    [Header("Speed Check")]
    [SerializeField] float minSpeedToTakeDmg = 5;
    [SerializeField] LayerMask layerMask;
    [SerializeField] float radius = 1;

    int _currentHP;


    [SerializeField] UnityEvent Death;
    [SerializeField] UnityEvent Disable;

    public override bool IsAlive
    {
        get { return _currentHP > 0; }
    }

    private void Awake()
    {
        _currentHP = maxHP;
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        // The overload called next repeats the check, so the overlap query runs twice for this
        // hit.
        if (!IsBallFastEnough())
        {
            return;
        }
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        if (!IsBallFastEnough())
        {
            return;
        }

        if (_currentHP > 0)
        {
            Debug.Log(gameObject.name + "DecreaseHealth" + value);

            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);
            if (_currentHP == 0)
            {
                Die();
            }

            if (hitEffects)
            {
                Effector.Instance.CamShake(0.15f, 6, 6);
            }
            DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
        }
    }

    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        if (!IsBallFastEnough())
        {
            return;
        }

        DecreaseHealth(value, hitEffects);
    }

    public override void Die()
    {
        Death?.Invoke();

        EnemyEvents.InvokeOnDeath(transform);

        Destroy(gameObject);
    }

    public override GameObject GetMainObject()
    {
        return gameObject;
    }

    public override void IncreaseHealth(int value)
    {
    }


    bool IsBallFastEnough()
    {
        // Only colliders on layers in layerMask are considered.
        Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, radius, layerMask);
        foreach (var collider in cols)
        {
            if (collider.CompareTag("Ball"))
            {
                // The comparison is strictly greater; with the default 5, a ball moving at exactly
                // 5 deals no damage.
                if (collider.GetComponent<Ball>().RBody.velocity.magnitude > minSpeedToTakeDmg)
                {
                    return true;
                }
            }
        }
        // With no fast ball nearby, including no colliders at all, the hit is rejected.
        return false;
    }

    /// <summary>
    /// Shows the speed-check radius while the object is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
