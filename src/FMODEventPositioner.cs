using UnityEngine;

//Script allows for a emitter to be set on a collider on one point of it that always is closest to the players position
public class FMODEventPositioner : MonoBehaviour
{
    PlayerBehaviour _player;
    [SerializeField] private Collider2D _boundsCollider;
    [SerializeField] private Vector2 _playerPosition;

    private void Start()
    {
        _player = FindAnyObjectByType<PlayerBehaviour>();
    }
    private void Update()
    {
        if (_player == null)
        {
            // Searches again each frame until a player exists, then waits one more frame before
            // positioning.
            _player = FindObjectOfType<PlayerBehaviour>();
            return;
        }

        // A disabled collider leaves the emitter where it last was.
        if (_boundsCollider.isActiveAndEnabled)
        {
            PositionWithinBounds();
        }
    }

    private void PositionWithinBounds()
    {
        _playerPosition = new Vector2(_player.transform.position.x, _player.transform.position.y);
        // Inside the collider ClosestPoint returns the player's own position, so the sound sits on
        // the player.
        Vector2 _facePoint = _boundsCollider.ClosestPoint(_playerPosition);
        transform.position = _facePoint;
    }
}
