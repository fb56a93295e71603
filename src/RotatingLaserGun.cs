/*
 * Controls one retractable laser gun: it slides between its authored local position and a third of
 * that position with DOTween, swaps its sprite, and starts or stops a laser after a short buildup.
 * A lever can block the gun, which turns its laser off at once and keeps new lasers from firing
 * until the gun is unblocked.
 */
using System.Collections;
using DG.Tweening;
using FMODUnity;
using UnityEngine;

public class RotatingLaserGun : MonoBehaviour
{
    [field: SerializeField]public bool IsBlocked { get; private set; }
    [SerializeField] private Ease ease;
    [SerializeField] private LaserBase laser;
    public float sizeMultiplier = 2f;
    [SerializeField] private float toggleDuration = 0.25f;
    [SerializeField] private Sprite blueGunSprite;
    [SerializeField] private Sprite redGunSprite;
    private SpriteRenderer spriteRenderer;

    [Header("Sounds")] 
    [SerializeField] StudioEventEmitter _laserLoopSound;
    [SerializeField] EventReference _extendSound;
    [SerializeField] EventReference _retractSound;

    Vector2 outPos;
    private Coroutine activateRoutine;
    
    private const string LASER_BUILDUP_TRIGGER = "Buildup";
    private const string LASER_LASER_TRIGGER = "Laser";
    private const string LASER_DISSIPATE_TRIGGER = "Dissipate";
    private const string LASER_ACTIVE = "IsActive";

    private void Awake()
    {
        outPos = transform.localPosition;
        // The authored position is the extended one; the gun starts retracted at a third of it, so
        // an authored position of (3, 0) starts at (1, 0).
        transform.localPosition = outPos / 3;
        laser.SetAnimationBool(LASER_ACTIVE, false);
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public bool CanShoot()
    {
        // True only once the extend tween has reached outPos, so a gun still moving or retracted
        // cannot shoot.
        return (Vector2)transform.localPosition == outPos && !IsBlocked && gameObject.activeSelf;
    }

    public void SetSprite(bool isBlue)
    {
        spriteRenderer.sprite = isBlue ? blueGunSprite : redGunSprite;
    }

    public void SetActivation(bool isActive)
    {
        // A blocked gun ignores deactivation but can still be activated.
        if (IsBlocked && !isActive)
        {
            return;
        }
        
        gameObject.SetActive(isActive);
        
        if (isActive)
        {
            AnimateOut();
        }
        else
        {
            AnimateIn();
        }
    }

    public void SetBlock(bool isBlocked)
    {
        IsBlocked = isBlocked;

        // Unblocking does not restart the laser; it only lets later ToggleLaser calls work again.
        if (isBlocked)
        {
            DeactivateLaser();
        }
    }

    public void AnimateOut()
    {
        RuntimeManager.PlayOneShotAttached(_extendSound, gameObject);
        transform.DOLocalMove(outPos, toggleDuration).SetEase(ease);
    }

    public void AnimateIn()
    {
        RuntimeManager.PlayOneShotAttached(_retractSound, gameObject);
        transform.DOLocalMove(outPos / 3, toggleDuration).SetEase(ease);
    }

    public void ToggleLaser(bool isActive)
    {
        if (IsBlocked)
        {
            return;
        }
        
        if (isActive)
        {
            activateRoutine = StartCoroutine(ActivateLaser());
        }
        else
        {
            DeactivateLaser();
        }
    }

    private IEnumerator ActivateLaser()
    {
        laser.SetAnimationBool(LASER_ACTIVE, true);
        laser.SetAnimationTrigger(LASER_BUILDUP_TRIGGER);

        _laserLoopSound.Play();
        // The laser fires 0.3 seconds after the buildup animation starts.
        yield return new WaitForSeconds(0.3f);

        // Checked again after the wait, so a block that arrives during the buildup keeps the laser
        // from firing.
        if (!IsBlocked)
        {
            laser.ShootLaser();
            laser.SetAnimationTrigger(LASER_LASER_TRIGGER);
            
            laser.SetDMGBoxActivation(true);
        }
    }

    private void DeactivateLaser()
    {
        // Stopping any pending buildup keeps a late ShootLaser from firing after the laser has
        // been turned off.
        if (activateRoutine != null)
        {
            StopCoroutine(activateRoutine);
            activateRoutine = null;
        }
        _laserLoopSound.Stop();
        laser.SetAnimationBool(LASER_ACTIVE, false);
        laser.StopLaser();
        laser.SetAnimationTrigger(LASER_DISSIPATE_TRIGGER);
        laser.SetDMGBoxActivation(false);
    }
}
