/*
 * Animates a layer's door and slides its collider back while the door opens and forward while it
 * closes. While that collider is moving, it cancels the attack of a touching object tagged "Ball"
 * chosen by name.
 */
using UnityEngine;
using DG.Tweening;
using FMODUnity;

public class WallLayerDoor : MonoBehaviour
{
    [SerializeField] Animator animFront;
    [SerializeField] Animator animBack;
    [SerializeField] Transform colliderTransform;
    [SerializeField] bool isBottomLayer;

    [SerializeField] EventReference _openDoorSound;
    [SerializeField] EventReference _closeDoorSound;

    Vector2 colliderInitPos;

    const float moveBackDistX = 1f;
    Tween colliderMovingTween;
    bool isMoving;

    private void Awake()
    {
        if (colliderTransform != null)
        {
            colliderInitPos = colliderTransform.localPosition;
        }
    }

    public void OpenDoor(float duration)
    {
        if (colliderTransform != null)
        {
            colliderMovingTween.Kill();
            isMoving = true;
            // The previous tween is killed first so an open and a close never move the collider at
            // once; isMoving stays true only until the tween completes.
            colliderMovingTween = colliderTransform.DOLocalMoveX(colliderInitPos.x + moveBackDistX, duration).OnComplete(() => { isMoving = false; });
        }

        RuntimeManager.PlayOneShot(_openDoorSound, transform.position);
        animFront.SetTrigger("open");
        // A bottom-row door drives only its front animator.
        if (!isBottomLayer)
        {
            animBack.SetTrigger("open");
        }
    }
    public void CloseDoor(float duration)
    {
        if (colliderTransform != null)
        {
            colliderMovingTween.Kill();
            isMoving = true;
            colliderMovingTween = colliderTransform.DOLocalMoveX(colliderInitPos.x, duration).OnComplete(() => { isMoving = false; });
        }

        RuntimeManager.PlayOneShot(_closeDoorSound, transform.position);
        animFront.SetTrigger("close");
        if (!isBottomLayer)
        {
            animBack.SetTrigger("close");
        }
    }

    /// <summary>
    /// Checks run in order and the first name substring that matches wins. Contact only counts
    /// while the collider is moving, so stationary doors leave attacks alone.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!isMoving)
            return;

        Transform collisionObj = collision.transform;

        if (collision.transform.tag == "Ball")
        {
            if (collisionObj.name.Contains("WallCanon"))
            {
                collisionObj.GetComponentInChildren<WallCanon>().CancleCanon();
            }
            else if (collisionObj.name.Contains("Axe"))
            {
                collisionObj.GetComponentInChildren<AxeDmg>().CancleStuck();
            }
            else if (collisionObj.name.Contains("Bite"))
            {
                collisionObj.GetComponentInChildren<BiteDmg>().StopBite();
            }
            else if (collisionObj.name.Contains("Saw"))
            {
                collisionObj.GetComponentInChildren<SawDmg>().CancleSaw();
            }
        }
    }
}
