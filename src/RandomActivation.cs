/*
 * Flickers a target object at random intervals without end. Each cycle waits a random time between
 * minTime and maxTime, then turns the object off and on a random number of times, each half
 * lasting offTime. At every off step it sets the sound parameter to 0, then starts the next cycle
 * as a new coroutine.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class RandomActivation : MonoBehaviour
{
    [SerializeField]
    private float minTime = 0.5f;
    [SerializeField]
    private float maxTime = 2f;
    [SerializeField]
    private float offTime = 0.05f;
    [SerializeField]
    private int maxCountFlicker = 3;
    [SerializeField]
    private int minCountFlicker;

    [SerializeField]
    private GameObject targetGameObject;
    
    [SerializeField]
    private StudioEventEmitter _lightSound;
    [SerializeField]
    private string _lightFlickerParameter = "Light_Flicker";
    
    void Start()
    {
        StartCoroutine(ToggleActivation());
    }

    private IEnumerator ToggleActivation()
    {
        // Wait for a random time between minTime and maxTime
        yield return new WaitForSeconds(Random.Range(minTime, maxTime));

        // Toggle the activation state several times with a short delay
        int count = Random.Range(minCountFlicker, maxCountFlicker);
        for (int i = 0; i < count; i++)
        {
            targetGameObject.SetActive(false);
            _lightSound.SetParameter(_lightFlickerParameter, 0);
            yield return new WaitForSeconds(offTime);
            targetGameObject.SetActive(true);
            yield return new WaitForSeconds(offTime);
        }
        // The current coroutine ends right after starting its successor, so only one cycle runs at
        // a time.
        StartCoroutine(ToggleActivation());
    }
}
