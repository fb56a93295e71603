/*
 * Opens a spawn capsule a fixed time after Start by swapping to the open sprite, showing steam,
 * playing smoke, raising Spawn and playing the spawn sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SpawnCapsule : MonoBehaviour
{
    [SerializeField] private Sprite openSprite;
    [SerializeField] private float secondsToOpen = 2f;
    [SerializeField] ParticleSystem smokeParticles;
    [SerializeField] GameObject SpawnSteam;
    [SerializeField] UnityEvent Spawn;
    [SerializeField] FMODUnity.EventReference s_spawn;

    private SpriteRenderer sr;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        // The coroutine starts before the steam is hidden, but its first yield waits, so the steam
        // stays hidden until the capsule opens.
        StartCoroutine(OpenCapsuleAfterTime(secondsToOpen));
        SpawnSteam.SetActive(false);
    }

    

    private IEnumerator OpenCapsuleAfterTime(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        sr.sprite = openSprite;
        SpawnSteam.SetActive(true);
        smokeParticles.Play();
        Spawn?.Invoke();
      FMODUnity.RuntimeManager.PlayOneShot(s_spawn, transform.position);
    }
}
