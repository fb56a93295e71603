/*
 * Grows the ball on each level element hit during damage mode, multiplying its scale by
 * _scaleUpPercent up to _maxCount times, and tweens it back to scale 1 when damage mode ends.
 */
using DG.Tweening;
using UnityEngine;

public class WallScaleUp : BallChip
{
    [Header("Effect Settings")]
    [SerializeField] private int _maxCount = 3;
    [SerializeField] private float _scaleUpPercent = 1.25f;

    private int _currentCount;
    private float _currentScale = 1.0f;
    private bool _dmgMode = false;

    public override void Setup()
    {
        int index = StatNames.IndexOf("effect");
        if (index >= 0)
        {
            // The effect stat is a percentage of growth, so 25 becomes a factor of 1.25.
            _scaleUpPercent = 1 + StatValues[index] / 100f;
        }

        index = StatNames.IndexOf("count");
        if (index >= 0)
        {
            _maxCount = StatValues[index];
        }
    }

    public override void ActionBind()
    {
        MyBall.LevelElementHit += OnLevelElementsHit;
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind()
    {
        MyBall.LevelElementHit -= OnLevelElementsHit;
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    private void ResetScale()
    {
        _currentCount = 0;
        _currentScale = 1.0f;
        
        // Any running scale tween is killed first so two tweens never compete on the transform.
        DOTween.Kill(MyBall.transform);
        MyBall.transform.DOScale(1, 0.5f).SetEase(Ease.OutBounce);
    }

    private void OnLevelElementsHit(Collision2D collision)
    {
        if (_dmgMode && _currentCount < _maxCount)
        {
            // Growth compounds: with 1.25 and a max of 3, the scale goes 1.25, 1.5625, then about
            // 1.95.
            _currentScale *= _scaleUpPercent;
            
            DOTween.Kill(MyBall.transform);
            MyBall.transform.DOScale(_currentScale, 0.5f);

            _currentCount++;
        }
    }

    private void OnDamageModeStart()
    {
        _dmgMode = true;
    }

    private void OnDamageModeEnd()
    {
        _dmgMode = false;
        ResetScale();
    }
}
