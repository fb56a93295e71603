/*
 * On Start, points the first CamTransition found at this object's transform.
 */
using UnityEngine;

public class StartCamTransition : MonoBehaviour
{
    void Start()
    {
        FindObjectOfType<CamTransition>().HandleCameraTransition(transform);
    }
}
