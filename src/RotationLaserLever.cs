/*
 * Implements an interactable lever that retracts and blocks its linked laser gun for a countdown
 * of timerSeconds, then unblocks it and becomes usable again. SetLock, called from outside,
 * cancels any running countdown and sets whether the lever can be pulled at all.
 */
using System.Collections;
using FMODUnity;
using TMPro;
using UnityEngine;

public class RotationLaserLever : MonoBehaviour
{
    [field: SerializeField] public bool canBeUsed { get; private set; }
    [field: SerializeField] public bool isLocked { get; private set; }
    
    [SerializeField] private Animator leverAnim;
    
    [SerializeField] private Animator leverInfoAnim;
    [SerializeField, Space(10)] private TMP_Text timerText;
    [SerializeField] private GameObject interactable;
    [SerializeField] private int timerSeconds;
    public RotatingLaserGun laserGun;

    private const string TRIGGER_PULL = "Pull";
    private const string TRIGGER_LOCK = "Lock";
    private const string TRIGGER_BLUE = "Blue";
    private const string TRIGGER_YELLOW = "Yellow";

    [Header("Sound")]
    [SerializeField] EventReference _leverSound;
    [SerializeField] EventReference _interactionDeniedSound;
    
    private void Start()
    {
        timerText.text = string.Empty;
        
        canBeUsed = true;
        isLocked = false;
        interactable.SetActive(canBeUsed && !isLocked);
    }

    public void PullLever()
    {
        // A pull is accepted only while no countdown is running and the lever is unlocked;
        // otherwise the denied sound plays.
        if (canBeUsed && !isLocked)
        {
            RuntimeManager.PlayOneShot(_leverSound, transform.position);
            
            leverAnim.SetTrigger(TRIGGER_PULL);
            leverInfoAnim.SetTrigger(TRIGGER_YELLOW);
            canBeUsed = false;
            interactable.SetActive(canBeUsed && !isLocked);
            laserGun.AnimateIn();
            // Blocking after retracting also switches off the gun's laser immediately.
            laserGun.SetBlock(true);
            StartCoroutine(TimerRoutine());
        }
        else
        {
            RuntimeManager.PlayOneShot(_interactionDeniedSound, transform.position);
        }
    }

    private IEnumerator TimerRoutine()
    {
        // With timerSeconds of 5, the text shows 5, 4, 3, 2, 1, one second each; with 0 or less
        // the loop is skipped and the gun unblocks at once.
        for (var i = timerSeconds; i > 0; i--)
        {
            timerText.text = i.ToString();
            yield return new WaitForSeconds(1);
        }

        timerText.text = string.Empty;
        // Unblocking does not extend the gun again; it stays retracted until something else
        // activates it.
        laserGun.SetBlock(false);
        
        if (!isLocked)
        {
            leverInfoAnim.SetTrigger(TRIGGER_BLUE);
        }
        
        canBeUsed = true;
        interactable.SetActive(canBeUsed && !isLocked);
    }

    public void SetLock(bool isLocked)
    {
        this.isLocked = isLocked;
        // Stopping the countdown here means the timer's own unblock never runs, so the gun is
        // unblocked directly below.
        StopAllCoroutines();
        laserGun.SetBlock(false);
        timerText.text = string.Empty;
        canBeUsed = true;
        timerText.enabled = !isLocked;

        if (isLocked)
        {
            leverInfoAnim.SetTrigger(TRIGGER_LOCK);
        }
        else if (!isLocked && canBeUsed)
        {
            leverInfoAnim.SetTrigger(TRIGGER_BLUE);
        }
        else if (isLocked && canBeUsed)
        {
            leverInfoAnim.SetTrigger(TRIGGER_YELLOW);
        }

        // The interactable object follows only the lock state here, because canBeUsed has just
        // been reset to true.
        interactable.SetActive(!isLocked);
    }
}
