/*
 * Raises the kick ability multiplier once the player has stayed grounded for _timerThreshold
 * seconds, and resets it to 1 on leaving the ground. Timer works as a small state machine: it
 * starts running on landing, accumulates time while grounded, applies the boost once, and clears
 * everything when airborne.
 */
using UnityEngine;

public class GroundedChip : CharChip
{
    private PlayerBehaviour _playerBehaviour;
    private PlayerAbility _playerAbility;
    private float _timer;
    private bool _timerRunning;
    private bool _timerReached = false;
    private float _multiplier;

    [SerializeField] private float _timerThreshold = 5;
    [SerializeField] private ParticleSystem _particles;

    void Start()
    {
        _playerBehaviour = PlayerBehaviour.Instance;
        _playerAbility = _playerBehaviour.GetComponentInChildren<KickAttack>();
        // The kick_strength stat is a percentage; 25 gives a multiplier of 1.25.
        _multiplier = 1 + (StatValues[StatNames.IndexOf("kick_strength")] / 100f);
    }

    void Update()
    {
        Timer();
    }

    private void Timer()
    {
        // After the threshold is reached, _timerRunning stays true, so leaving the ground still
        // resets the multiplier and the particles.
        if (!_playerBehaviour.OnGrounded && _timerRunning)
        {
            _timerRunning = false;
            _timerReached = false;
            _timer = 0;
            _particles.Stop();
            SetKickVelocity(1);
        }
        else if (_playerBehaviour.OnGrounded && !_timerRunning && !_timerReached)
        {
            _timerRunning = true;
        }

        else if (_timerRunning && !_timerReached)
        {
            _timer += Time.deltaTime;
            // The boost is applied once; _timerReached then stops further accumulation until the
            // next reset.
            if (_timer >= _timerThreshold)
            {
                _timerReached = true;
                _particles.Play();
                SetKickVelocity(_multiplier);
            }
        }
    }

    private void SetKickVelocity(float multiply = 1)
    {
        _playerAbility.SetAbilityMultiplier(multiply);
    }
}
