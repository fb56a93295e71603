/*
 * Spins the object about its z axis by RotationSpeed degrees per second, independent of frame
 * rate.
 */
using UnityEngine;

public class Ventiduct : MonoBehaviour
{
    [SerializeField] private float RotationSpeed;

    void Start()
    {
        
    }

    void Update()
    {
        transform.Rotate(Vector3.forward * RotationSpeed * Time.deltaTime);
    }
}
