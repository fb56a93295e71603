/*
 * Controls a rotating boss weapon ring: a model transform carrying laser guns, with Start pairing
 * each lever to the gun at the same index. StartRotate replaces any running rotation routine. If a
 * rotation tween was already running, it first plays a scale-up then scale-down pulse, and then
 * loops a linear full turn in the chosen direction with its sound. The other public methods switch
 * guns, lasers, sprites and lever locks for the guns named in an index array. ShootBulletsRoutine
 * fires bullets from the eligible guns over a number of ticks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class RotatingLaserAttack : MonoBehaviour
{
    [SerializeField] private Transform modelTransform;

    [Header("Bullets")]
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField] private float bulletSpeed = 12f;

    [Header("Scale Animation")]
    [SerializeField] private ScaleAnimationData scaleUp;
    [SerializeField] private ScaleAnimationData scaleDown;

    [Header("Bullet/Laserguns")]
    [SerializeField] private RotatingLaserGun[] laserGuns;

    [Header("Levers")]
    [SerializeField] private RotationLaserLever[] levers;

    [Header("Sound")]
    [SerializeField] private FMODRotatingLaserBossSoundController _soundController;

    private Tween rotationTween;
    private Sequence scaleSequence;
    private Coroutine rotationRoutine;

    private void Start()
    {
        // Lever i gets gun i, so levers.Length must not exceed laserGuns.Length or the indexing
        // throws.
        for (int i = 0; i < levers.Length; i++)
        {
            levers[i].laserGun = laserGuns[i];
        }
        if (_soundController == null)
            _soundController = GetComponentInParent<FMODRotatingLaserBossSoundController>();
    }

    public void StartRotate(bool isClockwise, float rotationSpeed)
    {
        if (rotationRoutine != null)
            StopCoroutine(rotationRoutine);
        rotationRoutine = StartCoroutine(RotationRoutine(isClockwise, rotationSpeed));
    }

    IEnumerator RotationRoutine(bool isClockwise, float rotationSpeed)
    {
        // The pulse plays only when a tween was actually running, so a first start rotates
        // immediately.
        StopContinuousRotation(out bool isStopped);
        if (isStopped)
            yield return StartCoroutine(AnimateRotationChange());

        // Clockwise means negative z. For example, from z = 90 a clockwise start targets -270, one
        // full turn. Restart then repeats that turn every rotationSpeed seconds, so rotationSpeed
        // is the duration of one revolution.
        float rotationAmount = (isClockwise ? -1 : 1) * 360f;
        float targetRotation = modelTransform.localEulerAngles.z + rotationAmount;

        _soundController.PlayTurnWeaponsSound();
        rotationTween = modelTransform.DORotate(new Vector3(0, 0, targetRotation), rotationSpeed, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Restart)
            .OnKill(() => Debug.Log("Rotation abgebrochen"));
    }

    IEnumerator AnimateRotationChange()
    {
        // Killing an unfinished pulse before building a new one keeps two sequences from scaling
        // the model at once.
        if (scaleSequence.IsActive())
            scaleSequence.Kill();

        scaleSequence = DOTween.Sequence();
        scaleSequence.Append(modelTransform.DOScale(scaleUp.scaleValue, scaleUp.scaleDuration).SetEase(scaleUp.ease));
        scaleSequence.Append(modelTransform.DOScale(scaleDown.scaleValue, scaleDown.scaleDuration).SetEase(scaleDown.ease));

        yield return scaleSequence.WaitForCompletion();
    }

    /// <summary>
    /// Stopping the routine first means a rotation still waiting on its scale pulse never creates
    /// its tween.
    /// </summary>
    public void StopContinuousRotation(out bool isStopped)
    {
        if (rotationRoutine != null)
        {
            StopCoroutine(rotationRoutine);
            rotationRoutine = null;
        }
        if (rotationTween.IsActive())
        {
            rotationTween.Kill();
            rotationTween = null;
            isStopped = true;

            _soundController.StopTurnWeaponsSound();
        }
        else
            isStopped = false;
    }

    public void ActivateLaserGuns(int[] activeGunIndices)
    {
        for (int i = 0; i < laserGuns.Length; i++)
        {
            // Listed guns that report IsBlocked are skipped, and indices outside laserGuns are
            // ignored.
            if (activeGunIndices.Contains(i) && laserGuns[i].IsBlocked == false)
                laserGuns[i].SetActivation(true);
        }
    }

    public void SetLaserGunSprites(int[] indices, bool isBlue)
    {
        for (int i = 0; i < laserGuns.Length; i++)
        {
            if (indices.Contains(i))
                laserGuns[i].SetSprite(isBlue);
        }
    }

    public void DeactivateLaserGuns()
    {
        for (int i = 0; i < laserGuns.Length; i++)
        {
            laserGuns[i].SetActivation(false);
        }
    }

    public void ToggleLasers(bool isActive, int[] activeGunIndices)
    {
        for (int i = 0; i < laserGuns.Length; i++)
        {
            if (activeGunIndices.Contains(i) && laserGuns[i].IsBlocked == false)
                laserGuns[i].ToggleLaser(isActive);
        }
    }

    public IEnumerator ShootBulletsRoutine(float startDelay, float interval, int ticks, int[] activeGunIndices)
    {
        yield return new WaitForSeconds(startDelay);

        for (int shot = 0; shot < ticks; shot++)
        {

            for (int i = 0; i < laserGuns.Length; i++)
            {
                // Example: 3 ticks with two eligible guns fire six bullets, with 0.1 s after each
                // bullet and interval seconds after each tick.
                if (activeGunIndices.Contains(i) && laserGuns[i].CanShoot())
                {
                    _soundController.PlayCannonShootSound(laserGuns[i].transform.position);

                    var bullet = Instantiate(bulletPrefab, laserGuns[i].transform.position, Quaternion.identity);
                    // Bullets travel along the gun's up axis at the moment of firing.
                    bullet.GetComponent<Rigidbody2D>().velocity = laserGuns[i].transform.up * bulletSpeed;
                    yield return new WaitForSeconds(0.1f);
                }
            }
            yield return new WaitForSeconds(interval);
        }
    }

    public void SetLeverLocks(bool isLocked, int[] lasergunIndices)
    {
        for (int i = 0; i < lasergunIndices.Length; i++)
        {
            // Unlike the other methods, this indexes levers directly, so every value must be a
            // valid lever index. The lever is shown both when locking and when unlocking.
            levers[lasergunIndices[i]].SetLock(isLocked);
            levers[lasergunIndices[i]].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// One step of the scale pulse: target uniform scale, duration and easing.
    /// </summary>
    [System.Serializable]
    private struct ScaleAnimationData
    {
        public float scaleDuration;
        public float scaleValue;
        public Ease ease;
    }
}
