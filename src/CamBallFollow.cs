/*
 * Switches a Cinemachine camera between three views: a fixed start point, the highest ball and a
 * wide shot. Start shows the start point. After activateTime, switching is allowed and the camera
 * moves to the ball view. Each press of the input action then cycles the views 0, 1, 2 and back to
 * 0. Disabling the component or calling DeActivateSwitch returns to the start view.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

public class CamBallFollow : MonoBehaviour
{
    [SerializeField] private InputAction action;
    [SerializeField] private Transform startPos;
    [SerializeField] private Transform bigPos;

    [SerializeField] private CinemachineVirtualCamera vcam;
    [SerializeField] private float activateTime;

    private Ball[] balls;
    private int following;
    private bool canSwitch;
    private void Start()
    {
        CamTransition.Instance.vcam.enabled = false;

        balls = AbstractStageController.Instance.GetBallInstances();

        // Presses are ignored until this runs, because canSwitch stays false until then.
        Invoke("ActivateSwitch", activateTime);
        // -1 keeps the current mode, which is 0 on the first call.
        UpdateCam(-1);
    }

    private void ActivateSwitch()
    {
        canSwitch = true;
        Switch();
    }

    public void DeActivateSwitch()
    {
        Debug.Log("stop");
        canSwitch = false;
        UpdateCam(0);
    }

    private void Switch()
    {
        if(canSwitch)
        {
            following++;
            // Only three views exist, so the index wraps after 2.
            if (following > 2)
            {
                following = 0;
            }
            UpdateCam();
        }
    }
    private void UpdateCam(int follow = -1)
    {
        if (follow != -1) following = follow;

        if (following == 0)
        {
            vcam.Follow = startPos;
            vcam.m_Lens.OrthographicSize = 6.75f;
        }
        else if (following == 1)
        {
            // This reads the first ball, so at least one ball must have been spawned.
            Transform trans = balls[0].transform;

            for (int i = 0; i < balls.Length; i++)
            {
                // If any ball is inactive, the camera falls back to startPos and the lens size is
                // left as it was.
                if (!balls[i].gameObject.activeSelf)
                {
                    trans = startPos;
                    vcam.Follow = trans;
                    return;
                }
                // The highest ball is chosen once per call. The camera keeps following that ball
                // until the next update.
                if (balls[i].transform.position.y > trans.transform.position.y)
                {
                    trans = balls[i].transform;
                }

            }
            vcam.Follow = trans;
            vcam.m_Lens.OrthographicSize = 6.75f;
        }
        else
        {
            vcam.Follow = bigPos;

            // The larger orthographic size shows more of the stage than the 6.75 used by the other
            // views.
            vcam.m_Lens.OrthographicSize = 15f;
        }
    }

    private void OnActionPerformed(InputAction.CallbackContext context)
    {
        Switch();
    }

    private void OnEnable()
    {
        action.Enable();
        action.performed += OnActionPerformed;
    }
    private void OnDisable()
    {
        action.Disable();
        action.performed -= OnActionPerformed;

        UpdateCam(0);
    }
}
