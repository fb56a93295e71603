/*
 * Casts a short ray forward every _rate seconds and fires hitEvent each time the ray meets
 * something on _layerMask. It therefore keeps firing while a wall stays within _distance.
 */
using UnityEngine;
using UnityEngine.Events;

public class WallDetector : MonoBehaviour
{
    [SerializeField] private LayerMask _layerMask;
    [SerializeField] private float _distance;
    [SerializeField] private float _rate = 0.1f;

    
    /// <summary>
    /// One slot is enough, since the check only needs to know whether anything was hit.
    /// </summary>
    private RaycastHit2D[] results = new RaycastHit2D[1];
    private bool _ready;

    [SerializeField] private UnityEvent hitEvent;
    private int _resultCount;

    void Start()
    {
        InvokeRepeating(nameof(RayCastCheck), _rate, _rate);
    }

    void RayCastCheck()
    {
        // A negative world x scale, including one inherited from a mirrored parent, means the
        // object faces the other way, so the ray is cast along -right.
        if(transform.lossyScale.x < 0)
        {
            _resultCount = Physics2D.RaycastNonAlloc(transform.position, -transform.right, results, _distance, _layerMask);
        }
        else
        {
            _resultCount = Physics2D.RaycastNonAlloc(transform.position, transform.right, results, _distance, _layerMask);
        }
        if (_resultCount > 0)
        {
            hitEvent.Invoke();
        }
    }

    private void OnDrawGizmos()
    {
        if (transform.lossyScale.x < 0)
        {
            // Draws the same mirrored ray that RayCastCheck uses.
            Gizmos.DrawLine(transform.position, transform.position + -transform.right * _distance);
            return;
        }
        Gizmos.DrawLine(transform.position, transform.position + transform.right * _distance);
    }
}
