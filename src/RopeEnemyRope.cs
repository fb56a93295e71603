/*
 * Stretches a rope sprite and spaces evenly the segment objects between the anchor and the eye,
 * following the eye every frame. Init has to be called before there are any segments to move.
 * Before that the count is zero and the loop does nothing.
 */
using UnityEngine;

public class RopeEnemyRope : MonoBehaviour
{
    [SerializeField] RopeEnemy _ropeEnemy;
    [SerializeField] Transform _eye;

    [SerializeField] GameObject _inBetweenPrefab;

    Transform[] _ropeInBetweens;

    [SerializeField] MonsterHealth health;

    int _inbetweensCount;

    public void Init(Transform _inBetweenHolder)
    {
        // The count is fallHeight cut down to an integer, minus one, and never below zero. A
        // fallHeight of 4.7 gives 3 segments, and 1 or less gives none.
        _inbetweensCount = (int)_ropeEnemy.fallHeight - 1 > 0 ? (int)_ropeEnemy.fallHeight - 1 : 0;
        _ropeInBetweens = new Transform[_inbetweensCount];
        for (int i = 0; i < _inbetweensCount; i++)
        {
            _ropeInBetweens[i] = Instantiate(_inBetweenPrefab, transform.position, Quaternion.identity, _inBetweenHolder).transform;
        }
    }

    private void Update()
    {
        // The eye hangs below the anchor, so its negative local Y times -3 gives a positive scale
        // that grows with the drop.
        transform.localScale = new Vector3(1, -3 * _eye.localPosition.y, 1);

        for (int i = 0; i < _inbetweensCount; i++)
        {
            // Segment i goes at the fraction (i + 1) / (count + 1) of the eye's offset. With 3
            // segments those are 1/4, 2/4 and 3/4.
            _ropeInBetweens[i].localPosition = _eye.localPosition / (_inbetweensCount + 1) * (i + 1);
        }
    }

    public void Death()
    {
        // The segments are created under a separate holder, so they are destroyed here one by one
        // when health reports death.
        foreach (Transform t in _ropeInBetweens)
        {
            Destroy(t.gameObject);
        }
    }
    private void OnDisable()
    {
        health.OnDeath -= Death;
    }

    private void OnEnable()
    {
        health.OnDeath += Death;
    }
}
