/*
 * A damageable tile that removes its own cell from the parent tilemap when it dies. Start finds
 * the parent collider, tilemap and manager and fills health. A ball collision hands the ball that
 * collider and scales its velocity. Every damage overload routes into the three-argument
 * DecreaseHealth, which clamps health, shows effects and damage text, and calls Die at zero. Die
 * disables the paired tile, reports the kill and clears the cell; on destruction the manager is
 * asked to check for completion.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System;
using UnityEngine.Events;
using Event = FMOD.Studio.EVENT_CALLBACK;

public class BreakableTile : Health
{
    public int maxHP = 10;
    Collider2D col2D;
    Tilemap tilemap;
    BreakableTileManager manager;
    
    bool markedToDestroy;
    int _currentHP;
    [SerializeField] UnityEvent<float> hpPercentChange;
    [SerializeField] Color enemyColor;
    
    [SerializeField] int rowIndex;
    public bool isDisabled;

    [SerializeField] float speedMultiplier;
    [SerializeField] private BreakableTile parallelTile;

    public override bool IsAlive
    {
        get { return _currentHP > 0; }
    }

    protected virtual void Start()
    {
        // The collider, tilemap and manager come from this object or its parents; the collider is
        // the one passed to the ball on impact.
        col2D = GetComponentInParent<Collider2D>();
        tilemap = GetComponentInParent<Tilemap>();
        manager = GetComponentInParent<BreakableTileManager>();

        _currentHP = maxHP;
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (isDisabled)
        {
            return;
        }

        if (collision.gameObject.tag == "Ball")
        {
            Ball ball = collision.gameObject.GetComponent<Ball>();
            ball.EnterEnemyTrigger(col2D);
            // The ball's velocity is scaled on each hit; for example, 1.2 turns a speed of 10 into
            // 12, and a value below 1 slows the ball.
            ball.RBody.velocity *= speedMultiplier;
        }
    }
    /// <summary>
    /// A tile's health can only go down.
    /// </summary>
    public override void IncreaseHealth(int value)
    {
        //no increase 
    }
    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        DecreaseHealth(value, false, hitEffects);
    }
    /// <summary>
    /// Direction and power are ignored; this overload becomes a non-critical hit.
    /// </summary>
    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {        
        DecreaseHealth(value, false, hitEffects);
    }
    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        // Hits on a dead or disabled tile are ignored.
        if (_currentHP > 0 && !isDisabled)
        {           
            // The clamp keeps health within 0..maxHP; for example, 3 HP hit for 5 becomes 0 and
            // leads to Die.
            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);
            if (_currentHP == 0)
            {
                DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
                Die();
                if (hitEffects)
                {
                    Effector.Instance.CamShake(0.15f, 6, 6);
                }
            }
            else
            {
                if (hitEffects)
                {
                    Effector.Instance?.Hit(transform.position, enemyColor, rowIndex);
                }

                // Reports the remaining fraction, for example 4 of 10 gives 0.4; nothing is sent
                // on the killing hit.
                hpPercentChange.Invoke((float)_currentHP / maxHP);

                if (hitEffects)
                {
                    Effector.Instance.CamShake(0.15f, 6, 6);
                }
                DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
            }
        }
    }

    public override void Die()
    {
        // Blocks a second death; the flag is set only after DestroyTile, because DestroyTile
        // itself returns early once the flag is set.
        if (markedToDestroy)
        {
            Debug.LogError("Object already marked to destroyed");
            return;
        }

        // The paired tile stops taking damage and reacting to balls once this one dies.
        parallelTile.isDisabled = true;
        Effector.Instance?.Death(transform.position, enemyColor, rowIndex);
        StageProgress.Instance.IncreaseCurrentlyKilled(1);
        Debug.Log(Time.frameCount + " " + gameObject.name + " destroyed, Currently killed increased");
        EnemyEvents.InvokeOnDeath(transform);

        DestroyTile();
        markedToDestroy = true;
    }

    void DestroyTile()
    {
        if (markedToDestroy)
        {
            Debug.LogError("Object already marked to destroyed");
            return;
        }

        // The cell is found by converting this object's world position, and it is cleared by
        // setting that cell's tile to null.
        Vector3Int positionInt = tilemap.WorldToCell(transform.position);
        tilemap.SetTile(positionInt, null);
    }

    private void OnDestroy()
    {
        // Lets the manager finish the task if this was the last tile; the null-conditional covers
        // a missing manager.
        manager?.CheckFinished();
    }

    public override GameObject GetMainObject()
    {
        return gameObject;
    }
}
