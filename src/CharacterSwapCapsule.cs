/*
 * Drives a character-swap capsule whose two lights show whether it is usable. Start reads the run
 * save and locks the capsule if the stage is finished, the stage index is above zero or the biome
 * is not zero. OpenSwapMenu raises StartSpawn, hides the player and dims the lights.
 * StartSwapRoutine then waits secondsToOpen before relighting, showing steam and smoke, raising
 * Spawn and playing the open sound.
 */
using Databox;
using FMODUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;

public class CharacterSwapCapsule : MonoBehaviour
{
    [SerializeField] private DataboxObject runSave;
    [SerializeField] private float secondsToOpen = 2f;
    [SerializeField] private ParticleSystem smokeParticles;
    [SerializeField] private GameObject spawnSteam;
    [SerializeField] private EventReference _openCapsuleSound;

    [Header("Light")]
    [SerializeField] private Light2D capsuleStateLight;
    [Header("Light")]
    [SerializeField] private Light2D capsuleStateLight2;
    [SerializeField] private Color availableColor;
    [SerializeField] private Color disabledColor;

    [SerializeField] UnityEvent StartSpawn;
    [SerializeField] UnityEvent Spawn;
    [SerializeField] UnityEvent Lock;
    void Start()
    {
        // Steam stays hidden until the capsule opens.
        spawnSteam.SetActive(false);

        var stageX = DataBoxTools.GetCurrentStageX(runSave);
        var biome = DataBoxTools.GetCurrentBiotop(runSave).Value;
        bool finished = DataBoxTools.GetStageFinished(runSave);

        // For example, stage 0, biome 0 and unfinished leaves the capsule unlocked with the
        // available color; stage 1 locks it and raises Lock.
        HandleState(finished || stageX > 0 || biome != 0);
    }

    public void OpenSwapMenu()
    {
        StartSpawn?.Invoke();
        
        spawnSteam.SetActive(false);
        capsuleStateLight.color = disabledColor;
        capsuleStateLight2.color = disabledColor;
        // The player object is deactivated while the swap runs.
        AbstractStageController.Instance.playerInstance.SetActive(false);
    }


    public void StartSwapRoutine()
    {
        // The wait uses scaled time, so it stalls while the time scale is 0.
        StartCoroutine(OpenCapsuleAfterTime(secondsToOpen));
    }

    private IEnumerator OpenCapsuleAfterTime(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        
        spawnSteam.SetActive(true);
        smokeParticles.Play();
        capsuleStateLight.color = availableColor;
        capsuleStateLight2.color = availableColor;
        Spawn?.Invoke();
        RuntimeManager.PlayOneShot(_openCapsuleSound, transform.position);
    }

    /// <summary>
    /// A locked capsule shows the disabled color and raises Lock; an unlocked one only sets the
    /// lights to the available color.
    /// </summary>
    private void HandleState(bool isLocked)
    {
        if (isLocked)
        {
            capsuleStateLight.color = disabledColor;
            capsuleStateLight2.color = disabledColor;
            Lock?.Invoke();
            return;
        }
        capsuleStateLight.color = availableColor;
        capsuleStateLight2.color = availableColor;
    }
}
