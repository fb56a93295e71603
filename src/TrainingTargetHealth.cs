/*
 * Health for a training target that shows a point value and dies at zero HP. On death it disables
 * itself, respawns or is destroyed, depending on its flags. TrainingTargetManager sets points and
 * orderInLayer before calling SetupHealth, which fills HP and copies those values to the text and
 * the sorting orders. Every death raises the Death UnityEvent and EnemyEvents.InvokeOnDeath, which
 * is how TrainingTargetManager learns of kills, and reports to managerScript when one is assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;


public class TrainingTargetHealth : Health
{
    private int _currentHP;
    /// <summary>
    /// Hides the base maxHP. Awake and the clamps in this class read this field.
    /// </summary>
    public new int maxHP = 10;
    [SerializeField]
    private bool isRandomPosition = true;
    [SerializeField]
    private bool respawn;
    [SerializeField]
    private bool isDisableOnDeath;

    [SerializeField]
    private UnityEvent Death;
    [SerializeField]
    private AimingLevelManagerScript managerScript;

    [SerializeField]
    private SpriteRenderer spriteRenderer;
    [SerializeField]
    private float fadeDuration;

    [SerializeField]
    private TMP_Text pointText;
    public int points;
    public int orderInLayer;

    public override bool IsAlive => _currentHP > 0;

    private void Awake()
    {
        _currentHP = maxHP;
    }

    /// <summary>
    /// points and orderInLayer must already be set, because they are copied here to the text, the
    /// sprite's sorting order and the Canvas on pointText's parent.
    /// </summary>
    public void SetupHealth(int currentHealth, int maxHealth)
    {
        _currentHP = currentHealth;
        maxHP = maxHealth;

        pointText.text = points.ToString();
        spriteRenderer.sortingOrder = orderInLayer;
        pointText.transform.parent.GetComponent<Canvas>().sortingOrder = orderInLayer;
    }

    public void MovePos(Transform pos)
    {
        transform.position = pos.position;
    }

    public override void IncreaseHealth(int value)
    {
        // Clamped to 0..maxHP. For example, 3 HP plus 4 with maxHP 5 gives 5.
        _currentHP = Mathf.Clamp(_currentHP + value, 0, maxHP);
    }

    public override void DecreaseHealth(int value, bool hitEffects = true)
    {
        // Routes to the main overload as a non-critical hit.
        DecreaseHealth(value, false, hitEffects);
    }

    /// <summary>
    /// Direction and power are ignored; only the damage applies.
    /// </summary>
    public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
    {
        DecreaseHealth(value, hitEffects);
    }

    public override void DecreaseHealth(int value, bool isCriticalHit, bool hitEffects)
    {
        // A target already at 0 HP takes no further hits, so Die runs once per life.
        if (_currentHP > 0)
        {
            if (hitEffects)
            {
                Effector.Instance.CamShake(0.15f, 6, 6);
            }
            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);
            if (_currentHP == 0)
            {
                Die();
            }

            // Drops the target's point value, not the damage, on every hit; the flag is true for
            // values of 500 or more.
            DmgTextHandler.instance.DropText(points.ToString() ?? "", transform.position, points >= 500);

        }
    }

    public override void Die()
    {
        Death?.Invoke();
        EnemyEvents.InvokeOnDeath(transform);

        if (managerScript != null)
        {
            managerScript.UpdateKilledAmount();
        }

        // Deactivation leaves the object as an inactive child that TrainingTargetManager can
        // reuse.
        if (isDisableOnDeath == true)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // With respawn on, HP refills and managerScript's target count rises. With
            // isRandomPosition off, the same object stays alive in place.
            if (respawn == true)
            {
                _currentHP = maxHP;
                managerScript.AddToTargetCount(1);

                if (isRandomPosition)
                {
                    if (!managerScript.IsFinished())
                    {
                        // Places a copy at the local origin of a random parent from managerScript,
                        // then removes this one. Once managerScript reports it is finished, only
                        // the removal happens.
                        GameObject initObject = Instantiate(gameObject, managerScript.GetRandPos());
                        initObject.transform.localPosition = new Vector2(0, 0);
                    }

                    Destroy(gameObject);

                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void Disabled()
    {
        // Stops further respawns, signals stage clear and fades the sprite to gray over
        // fadeDuration.
        respawn = false;

        AbstractStageController.Instance?.StageClear();

        ((StageController)AbstractStageController.Instance)?.SendTrain(false);

        spriteRenderer.DOColor(Color.gray, fadeDuration);
    }

    public override GameObject GetMainObject()
    {
        return this.gameObject;
    }
}
