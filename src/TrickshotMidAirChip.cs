/*
 * Trickshot chip. On Start it gives each stage ball a trickshot child carrying the chance stat. It
 * then listens for the player's ball hits, and a hit while airborne activates that ball's child.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrickshotMidAirChip : CharChip
{
    private PlayerAbility _playerAbility;
    [SerializeField] private GameObject _trickshotObjectPrefab;
    private List<GameObject> _trickshotObjects = new List<GameObject>();
    private Ball[] _balls;

    private float _dropChance;

    private void Start()
    {
        var chanceIndex = StatNames.IndexOf("chance");
        if (chanceIndex >= 0) _dropChance = StatValues[chanceIndex];

        _playerAbility = _player.GetComponentInChildren<PlayerAbility>();
        _playerAbility.HitBall += ActivateBall;

        // Fetched once, so balls created later get no trickshot child.
        _balls = AbstractStageController.Instance.GetBallInstances();

        foreach (Ball ball in _balls)
        {
            // _trickshotObjects is filled in the same order as _balls, so index i pairs a ball
            // with its child.
            var trickBall = Instantiate(_trickshotObjectPrefab, ball.transform);
            _trickshotObjects.Add(trickBall);
            trickBall.GetComponent<TrickshotObject>()._dropChancePercent = _dropChance;
        }
    }
    
    private void ActivateBall(Ball ball)
    {
        // Only hits made while not grounded count as mid-air trickshots.
        if(!_player.OnGrounded)
        {
            for( int i = 0; i < _balls.Length; i++)
            {
                if( ball == _balls[i])
                {
                    _trickshotObjects[i].SetActive(true);
                    return;
                }
            }
        }
    }
    private void OnDestroy()
    {
        _playerAbility.HitBall -= ActivateBall;
    }
}
