/*
 * Health for a target that reports kills to an aiming-level manager. Damage shakes the camera,
 * clamps health, calls Die at zero and shows damage text. Die raises the death events and then,
 * depending on flags, disables the object, respawns it or destroys it. With random positioning, a
 * respawn places a copy at a random point from the manager while the level is unfinished and
 * destroys this one. Disabled stops respawning, clears the stage, turns off the collider and greys
 * the sprite.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;

public class TargetHealth : Health
{
    public int maxHP = 10;
    int _currentHP;
    private bool markedToDestroy;
    [SerializeField] private AimingLevelManagerScript managerScript;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private float fadeDuration;

    [SerializeField] bool isRandomPosition = true;
    [SerializeField] bool respawn;
    [SerializeField] bool isDisableOnDeath;
    [SerializeField] UnityEvent Death;
    public override bool IsAlive
    {
        get { return _currentHP > 0; }
    }

    private void Awake()
    {
        // Awake fills health, and SetupHealth can later override both values.
        _currentHP = maxHP;
    }

    /// <summary>
    /// Nothing is clamped here, so the current value may exceed the given maximum.
    /// </summary>
    public void SetupHealth(int currentHealth, int maxHealth)
    {
        _currentHP = currentHealth;
        maxHP = maxHealth;
    }

    public void MovePos(Transform pos)
    {
        transform.position = pos.position;
    }

    public override void IncreaseHealth(int value)
    {
        _currentHP = Mathf.Clamp(_currentHP + value, 0, maxHP);
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        DecreaseHealth(value, false, hitEffects);
    }

    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        DecreaseHealth(value, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        // The shake plays before damage is applied, and damage text is also shown on the killing
        // hit.
        if (_currentHP > 0)
        {
            if (hitEffects)
            {
                Effector.Instance.CamShake(0.15f, 6, 6);
            }

            // A negative value heals, capped at maxHP.
            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);
            if (_currentHP == 0)
            {
                Die();
            }
            DmgTextHandler.instance.DropText(value.ToString(), transform.position, isCriticalHit);
        }
    }


    public override void Die()
    {
        if (markedToDestroy)
        {
            Debug.LogError("Object already marked to destroyed");
            return;
        }
            
            Death?.Invoke();

            EnemyEvents.InvokeOnDeath(transform);

            if (managerScript != null)
            {
                // The kill is reported before any respawn is handled.
                managerScript.UpdateKilledAmount();
                Debug.Log(Time.frameCount + " " + gameObject.name);
            }

            // Disabling takes precedence over respawning, and the object keeps zero health.
            if (isDisableOnDeath)
            {
                gameObject.SetActive(false);
                return;
            }
            if (respawn)
            {
                // Health is refilled and the target count raised; with isRandomPosition off, this
                // same object stays in place at full health.
                _currentHP = maxHP;
                managerScript.AddToTargetCount(1);

                if (isRandomPosition)
                {
                    if (!managerScript.IsFinished())
                    {
                        // The copy is parented under the random point, and zeroing its local
                        // position puts it exactly on that point; its Awake refills health from
                        // maxHP.
                        GameObject newTarget = Instantiate(gameObject, managerScript.GetRandPos());
                        newTarget.transform.localPosition = new Vector2(0, 0);
                        // The manager's reference is moved to the new copy.
                        managerScript.targetHealth = newTarget.GetComponent<TargetHealth>();
                    }


                    Destroy(gameObject);
                    // Destroy takes effect at the end of the frame, and the flag blocks a second
                    // Die before then.
                    markedToDestroy = true;
                    return;
                }
            }
            else
            {
                // Without respawn, the target is destroyed.
                Destroy(gameObject);
                markedToDestroy = true;
            }
    }


    public void Disabled()
    {
        respawn = false;
        AbstractStageController.Instance?.StageClear();
        ((StageController)AbstractStageController.Instance)?.SendTrain(false);
        GetComponent<Collider2D>().enabled = false;
        spriteRenderer.DOColor(Color.gray, fadeDuration);
    }

    public override GameObject GetMainObject()
    {
        return gameObject;
    }
}
