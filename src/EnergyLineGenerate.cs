/*
 * Turns a ball's flight in damage mode into energy lines. While damage mode is on, every
 * level-element hit stores the ball's position, and each hit after the first spans a line between
 * the last two stored points. Lines come from a fixed pool built in Setup and are reused in turn.
 * Leaving damage mode resets the hit count and restores gravity.
 */
using UnityEngine;

public class EnergyLineGenerate : BallChip {

    [Header("Effect Settings")]
    [SerializeField] private GameObject _energyLinePrefab;
    [SerializeField] private int _energyLineAmount = 3;
    [SerializeField] private float _minLineLength = 3f;
    private EnergyLine[] _energyLines;
    private int _lineIndex;
    /// <summary>
    /// Two-slot buffer written alternately by the parity of the hit count, so it holds the two most
    /// recent hit positions.
    /// </summary>
    private Vector2[] _wallhitPos = new Vector2[2];
    private int _wallhitCount;
    private bool _dmgMode;

    public override void Setup() {
        _energyLineAmount = MyBall.Stats.StatValues[MyBall.Stats.StatNames.IndexOf("count")];
        _energyLines = new EnergyLine[_energyLineAmount];
        GameObject energyLines = new("EnergyLines");
        for (int i = 0; i < _energyLineAmount; i++) {
            GameObject newLine = Instantiate(_energyLinePrefab, energyLines.transform);
            _energyLines[i] = newLine.GetComponent<EnergyLine>();
            _energyLines[i]._ball = MyBall;
            _energyLines[i].gameObject.SetActive(false);
        }
        _lineIndex = 0;
    }

    public override void ActionBind() {
        MyBall.LevelElementHit += OnLevelElementsHit;
        MyBall.EnterDmgMode += OnDamageModeStart;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
    }

    public override void ActionUnBind() {
        MyBall.LevelElementHit -= OnLevelElementsHit;
        MyBall.EnterDmgMode -= OnDamageModeStart;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
    }

    private void SetEnergyLine() {
        float distance = Vector2.Distance(_wallhitPos[0], _wallhitPos[1]);
        // A span shorter than _minLineLength makes no line and leaves _lineIndex unchanged.
        if (distance < _minLineLength) {
            return;
        }
        // Direction is half the span from slot 0 to slot 1; e.g. hits at (0,0) and (4,0) give
        // distance 4, midpoint (2,0) and direction (2,0).
        Vector2 lineMidPoint = _wallhitPos[0] + 0.5f * (_wallhitPos[1] - _wallhitPos[0]);
        Vector2 direction = lineMidPoint - _wallhitPos[0];
        _energyLines[_lineIndex].InitLine(lineMidPoint, direction, distance);
        // Round-robin reuse: with three lines, the fourth line overwrites the first pool entry.
        _lineIndex = (_lineIndex + 1) % _energyLineAmount;
    }

    #region - Level Element Collision -
    private void OnLevelElementsHit(Collision2D collision) {
        if (!_dmgMode) {
            return;
        }
        
        _wallhitPos[_wallhitCount % 2] = transform.position;
        _wallhitCount++;
        if (_wallhitCount > 1) {
            SetEnergyLine();
        }
    }

    private void OnDamageModeStart() {
        _dmgMode = true;
        MyBall.GetComponent<Rigidbody2D>().gravityScale = 0f;
    }

    private void OnDamageModeEnd() {
        _dmgMode = false;
        _wallhitCount = 0;
        MyBall.GetComponent<Rigidbody2D>().gravityScale = 1f;
    }

    #endregion
}
