/*
 * Draws the rope as a two-point line from the world position fixed in Awake to the eye's current
 * world position, updated every frame.
 */
using UnityEngine;

public class RopeEnemyRopeOld : MonoBehaviour
{
    [SerializeField] Transform _eye;
    [SerializeField] LineRenderer _ropeLine;
    Vector3[] _linePos = new Vector3[2];

    private void Awake()
    {
        _linePos[0] = transform.position;
    }

    private void Update()
    {
        _linePos[1] = _eye.position;
        _ropeLine.SetPositions(_linePos);
    }
}
