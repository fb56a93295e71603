/*
 * Retargets the Cinemachine virtual camera on this object, setting both its look-at and follow
 * target whenever a camera-transition trigger fires. The subscription follows the component's
 * enabled state, and Awake stores this component as the static instance.
 */
using Cinemachine;
using UnityEngine;

public class CamTransition : MonoBehaviour
{
    public CinemachineVirtualCamera vcam;
    public static CamTransition Instance;
    void Awake()
    {
        vcam = GetComponent<CinemachineVirtualCamera>();
        Instance = this;
    }

    private void OnEnable()
    {
        TriggerCamTransition.OnCameraTransitionTriggered += HandleCameraTransition;
    }

    private void OnDisable()
    {
        TriggerCamTransition.OnCameraTransitionTriggered -= HandleCameraTransition;
    }


    public void HandleCameraTransition(Transform lookPoint)
    {
        // The camera is retargeted only when neither target is already the look point.
        if (vcam.LookAt != lookPoint && vcam.Follow != lookPoint)
        {
            vcam.LookAt = lookPoint;
            vcam.Follow = lookPoint;
        }
    }
}
