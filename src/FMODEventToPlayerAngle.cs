/*
 * Sets an FMOD parameter to the angle between this object's direction of movement and the
 * direction from this object to the player, on every listed emitter that is playing. Each physics
 * step first makes sure a PlayerBehaviour is held. It then computes the angle, but in ball mode
 * only while the Ball's _dmgMode is set. The movement direction comes either from the Rigidbody2D
 * velocity or from the change in position since the last computation. Vector2.Angle gives 0 when
 * moving straight at the player and 180 when moving directly away.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class FMODEventToPlayerAngle : MonoBehaviour
{
    [SerializeField] private string _parameterName = "Event_Player_Angle";
    [SerializeField] private List<StudioEventEmitter> studioEventEmitters = new List<StudioEventEmitter>();
    
    [SerializeField] private bool _isBall;
    [SerializeField] private Ball _ball;

    [SerializeField] private bool _useRigidbody = true;
    [SerializeField] private Rigidbody2D _rigidbodyEvent;

    [SerializeField] private PlayerBehaviour _player;
    
    private Vector2 _playerPosition;
    private Vector2 _eventPosition;
    private Vector2 _prevEventPosition;
    
    private Vector2 _eventMovementDirection;
    private Vector2 _eventToPlayerVector;
    [SerializeField] private float _eventConeAngle;
    
    /// <summary>
    /// With _useRigidbody on, any inspector-assigned rigidbody is replaced by the one on this
    /// object. Otherwise the starting position seeds the position difference, so the first step
    /// does not measure movement from the world origin.
    /// </summary>
    private void Start()
    {
        FindPlayer();
        
        if(_useRigidbody)
        {
            _rigidbodyEvent = GetComponent<Rigidbody2D>();
        }
        else
        {
            _prevEventPosition = transform.position;
        }
        
        if(_isBall) 
        {
            _ball = GetComponent<Ball>();
        }
    }

    private void FixedUpdate()
    {
        // While no player exists, each step searches again and does nothing else, so the angle
        // starts updating on the first step after a player is found.
        if(_player == null)
        {
            FindPlayer();
            return;
        }
        
        if(_isBall)
        {
            if(_ball._dmgMode)
                CalculateAngle();
        }
        else
        {
            CalculateAngle();
        }
    }

    private void CalculateAngle()
    {
        _playerPosition = new Vector2(_player.transform.position.x, _player.transform.position.y);
        _eventPosition = new Vector2(transform.position.x, transform.position.y);
        _eventToPlayerVector = _playerPosition - _eventPosition;
        
        // Calculate Movement Direction
        if(_useRigidbody)
        {
            // A stationary rigidbody has no direction. The method returns before SetParameter, so
            // the emitters keep the last angle they were given.
            if(_rigidbodyEvent.velocity.magnitude == 0)
            {
                return;
            }
            else
            {
                _eventMovementDirection = _rigidbodyEvent.velocity.normalized;
            }
        }
        else
        {
            
            // Dividing by deltaTime only scales the vector and does not change the angle.
            // _prevEventPosition advances only when this runs, so in ball mode, after _dmgMode was
            // off, the first difference can span several steps.
            _eventMovementDirection = (_eventPosition - _prevEventPosition) / Time.deltaTime;
            _prevEventPosition = _eventPosition;
        }

        // Calculate Angle between player and event
        _eventConeAngle = Vector2.Angle(_eventToPlayerVector, _eventMovementDirection);

        // Set Parameter
        SetParameter();
    }

    private void SetParameter()
    {
        // Emitters that are not playing are skipped and do not receive this angle.
        foreach (var v in studioEventEmitters)
        {
            if (v.IsPlaying())
            {
                v.SetParameter(_parameterName, _eventConeAngle);
            }
        }
    }

    private void FindPlayer()
    {
        _player = FindObjectOfType<PlayerBehaviour>();
    }
}
