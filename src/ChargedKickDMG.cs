/*
 * At start, attaches an inactive charged object under each stage ball. When the player's ability
 * reports a charged hit on a ball, it activates that ball's object. _chargedObjects is filled in
 * the same order as _balls, so index i links a ball to its object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChargedKickDMG : CharChip
{
    PlayerAbility _playerAbility;

    [SerializeField] GameObject _chargedObjectPrefab;
    List<GameObject> _chargedObjects = new List<GameObject>();

    Ball[] _balls;

    [SerializeField] int additionalDMG;

    void Start()
    {
        // Takes the first stat value as the extra damage, whatever that stat is named.
        additionalDMG = StatValues[0];
        Debug.Log(additionalDMG);

        _playerAbility = _player.GetComponentInChildren<PlayerAbility>();
        _playerAbility.HitBallCharged += ActivateBall;
        _balls = AbstractStageController.Instance.GetBallInstances();
        foreach (var ball in _balls)
        {
            var chargedObject = Instantiate(_chargedObjectPrefab, ball.transform);
            _chargedObjects.Add(chargedObject);
            chargedObject.GetComponent<ChargedObject>().additionalDMG = additionalDMG;
        }
    }
    private void ActivateBall(Ball ball)
    {
        for (int i = 0; i < _balls.Length; i++)
        {
            var b = _balls[i];
            if (ball == b)
            {
                _chargedObjects[i].SetActive(true);
                return;
            }
        }
    }

    private void OnDestroy()
    {
        // Detaches from the ability event when this chip is destroyed.
        _playerAbility.HitBallCharged -= ActivateBall;
    }
}
