/*
 * Runs the boss fight: the slimes listed at start are made inviolable, and Activate pulls them to
 * the spawn point, replaces them with one big slime and starts the rage timer. Each spawned
 * slime's health OnDeath is hooked to a stored delegate: a big or middle slime wiggles and then
 * splits into slimes of the next size, which are launched outward, while a mini slime's death is
 * counted. When the count reaches big divisions times middle divisions the boss is defeated and
 * both death events fire. accumulatedHealth sums the HP of every generation for the shared health
 * bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BossSlimeOrganisator : MonoBehaviour
{
    public bool RageModeActivated { get; private set; }
    public GameObject slimeDropCollector;
    public Image healthbar;
    [SerializeField] private int _bigSlimeDivisions = 4;
    [SerializeField] private int _middleSlimeDivisions = 3;
    [SerializeField] private GameObject _bigSlimePrefab;
    [SerializeField] private GameObject _middleSlimePrefab;
    [SerializeField] private GameObject _miniSlimePrefab;
    [SerializeField] private Transform _spawn;
    [SerializeField] private int _spawnForceUpMin = 20;
    [SerializeField] private int _spawnForceUpMax = 80;
    [SerializeField] private int _spawnForceHorizontal = 70;
    [SerializeField] private float _deathWiggleTime = 1;
    [SerializeField] private float _spawnInviolableTime = 1.5f;
    /// <summary>
    /// Incremented per spawn so each new slime draws above the ones spawned before it.
    /// </summary>
    private int _spriteOrderer = 0;

    [SerializeField] private float _gatherDuration = 1.3f; // should be equally to the jump anticipation time
    /// <summary>
    /// The delegates are stored so DestroySlime can unsubscribe them from a slime's health before
    /// destroying it.
    /// </summary>
    private System.Action _bigSlimeDivideDelegate = null;
    [SerializeField] private List<GameObject> _currentSlimes = new List<GameObject>();
    private List<System.Action> _middleSlimeDivideDelegate = new List<System.Action>();
    private List<System.Action> _smallSlimeDestroyDelegate = new List<System.Action>();
    private int _slimeIDCounter = 0;
    public int accumulatedHealth;

    /// <summary>
    /// E.g. 4 big divisions times 3 middle divisions gives 12 mini slimes.
    /// </summary>
    private int _miniSlimesToKill;
    private int _miniSlimesKilled;

    public event System.Action OnDeath;

    [Header("Ragemode")]
    [SerializeField] private bool _useRageMode;
    [SerializeField] private float _timeTillRageMode = 30;
    [SerializeField] private UnityEvent ragemodeStart;

    [Header("Sound")]
    [SerializeField] private EventReference _mergeSound;
    [SerializeField] private string _mergeSoundDelayParameter = "Boss_Slime_Merge_Delay";

    /// <summary>
    /// Holds only the last tween made in the gathering loop.
    /// </summary>
    private Tweener _gathering;

    [SerializeField] public UnityEvent onDeath;

    private void Awake()
    {
        // A new root object that collects the slimes dropped by ground pounds.
        slimeDropCollector = new GameObject("slimeDropCollector");
        _miniSlimesToKill = _bigSlimeDivisions * _middleSlimeDivisions;
    }

    private void Start()
    {
        foreach (var currentSlime in _currentSlimes)
        {
            currentSlime.GetComponent<BossSlime>().MakeInviolable();
        }
        // The total is computed once, 0.2 s after Start.
        Invoke(nameof(AccumulateBossHealth), 0.2f);
    }

    void AccumulateBossHealth()
    {
        AbstractStageController tempAbstractStageControllerRef = AbstractStageController.Instance;
        // Reads prefab values, which have no difficulty scaling applied yet, so the loop below
        // applies the same formula as BossSlimeHealth.Start.
        int[] accumulatedHealthArray = new int[] { _bigSlimePrefab.GetComponent<BossSlimeHealth>().maxHP, _middleSlimePrefab.GetComponent< BossSlimeHealth>().maxHP, 
            _miniSlimePrefab.GetComponent<BossSlimeHealth>().maxHP };
        for (int i = 0; i < 3; i++)
        {
            accumulatedHealthArray[i] += tempAbstractStageControllerRef == null ? 0 : (int)(accumulatedHealthArray[i] / 100f * tempAbstractStageControllerRef.difficultyStats.HpScale * (tempAbstractStageControllerRef.EnemyLevel * tempAbstractStageControllerRef.EnemyLevel));
        }
        accumulatedHealth += accumulatedHealthArray[0];
        accumulatedHealth += accumulatedHealthArray[1] * this._bigSlimeDivisions;
        // E.g. with no stage controller, HP of 40, 10 and 4 and divisions of 4 and 3 give 40 + 40
        // + 48 = 128.
        accumulatedHealth += accumulatedHealthArray[2] * this._bigSlimeDivisions * this._middleSlimeDivisions;

    }
    public void Activate()
    {
        // E.g. a gather duration of 1.3 sets the merge delay parameter to 0.3.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName(this._mergeSoundDelayParameter, this._gatherDuration - 1.0f);
        Invoke(nameof(StartSlimeGathering), 0.5f);
        InitRageMode();
    }

    private void StartSlimeGathering()
    {
        float indexOffset = 0.2f;
        foreach (var currentSlime in _currentSlimes)
        {
            // Zero gravity keeps physics from pulling against the move tween.
            currentSlime.GetComponent<Rigidbody2D>().gravityScale = 0;
            currentSlime.GetComponent<FMODSlimeDividerBossSoundController>().PlayPrepareMergeSound();
            // Each tween lasts 0.2 s longer than the delay before SpawnBigSlime, so the slimes are
            // destroyed before their tweens complete.
            _gathering = currentSlime.transform.DOMove(_spawn.position, _gatherDuration + indexOffset).SetEase(Ease.InSine);
        }

        FMODUnity.RuntimeManager.PlayOneShot(_mergeSound, _spawn.position);
        Invoke(nameof(SpawnBigSlime), this._gatherDuration);

    }

    private void SpawnBigSlime()
    {
        this._gathering.Kill();
        foreach (var currentSlime in _currentSlimes)
        {
            Destroy(currentSlime);
        }
        // Clearing the list leaves the new big slime alone at index 0, which the delegate below
        // relies on.
        this._currentSlimes.Clear();

        GameObject newSlime = Instantiate(_bigSlimePrefab, _spawn.position, Quaternion.identity, transform);
        this._currentSlimes.Add(newSlime);
        this._bigSlimeDivideDelegate = () => {
            // The list is read when the delegate runs, not when it is made, so it divides whatever
            // slime is at index 0 at that time.
            StartCoroutine(DelayedDivideSlime(this._currentSlimes[0], _middleSlimePrefab, _bigSlimeDivisions, _deathWiggleTime));
        };
        _slimeIDCounter++;
        newSlime.GetComponentInChildren<BossSlimeHealth>().OnDeath += _bigSlimeDivideDelegate;
    }

    IEnumerator DelayedDivideSlime(GameObject slimeToDivide, GameObject newSlimePrefab, int divisionAmount, float deathWiggleTime)
    {
        // The wiggle freezes the slime and makes it inviolable, so it cannot be hit again during
        // the delay.
        slimeToDivide.GetComponent<BossSlime>().DeathWiggle();
        yield return new WaitForSeconds(deathWiggleTime);
        DivideSlime(slimeToDivide, newSlimePrefab, divisionAmount);
    }
    private void DivideSlime(GameObject slimeToDivide, GameObject newSlimePrefab, int divisionAmount)
    {
        float startDirection;
        BossSlime slimeToDivideScript = slimeToDivide.GetComponent<BossSlime>();

        switch (slimeToDivideScript.SlimeType)
        {
            case BossSlime.SLIME_TYPE.Big:
                // Integer division: 4 divisions give 1, and the loop then uses 1, 0, -1 and -2; 3
                // divisions give 1, 0 and -1.
                startDirection = (divisionAmount - 1) / 2;
                for (int i = 0; i < divisionAmount; i++)
                {
                    GameObject tmpNewSlime = Instantiate(newSlimePrefab, slimeToDivide.transform.position, Quaternion.identity, transform);
                    BossSlime newSlimeScript = tmpNewSlime.GetComponent<BossSlime>();
                    Rigidbody2D newSlimeRb = tmpNewSlime.GetComponent<Rigidbody2D>();

                    // tmpNewSlime is declared inside the loop, so each lambda keeps its own slime.
                    _middleSlimeDivideDelegate.Add(() => {
                        StartCoroutine(DelayedDivideSlime(tmpNewSlime, _miniSlimePrefab, _middleSlimeDivisions, _deathWiggleTime));
                    });
                    
                    tmpNewSlime.GetComponentInChildren<BossSlimeHealth>().OnDeath += _middleSlimeDivideDelegate[_middleSlimeDivideDelegate.Count - 1];

                    // reorder somehow
                    tmpNewSlime.GetComponentInChildren<SpriteRenderer>().sortingOrder = _spriteOrderer++;

                    // Slimes spawned after rage mode starts enter it at once.
                    if (RageModeActivated)
                        newSlimeScript.StartRageMode();

                    // inviolability           
                    if (startDirection == 0)
                    {
                        // The slime launched straight up gets a random facing of -1 or 1 instead
                        // of 0.
                        newSlimeScript.jumpDirection.x = UnityEngine.Random.Range(0, 2) * 2 - 1;
                    }
                    else
                    {
                        newSlimeScript.jumpDirection.x = startDirection;
                    }
                    // Runs on the organiser, so it keeps going after DivideSlime destroys the
                    // parent slime.
                    StartCoroutine(newSlimeScript.MakeInviolableOverTime(_spawnInviolableTime));
                    // adding force
                    int upForce = UnityEngine.Random.Range(_spawnForceUpMin, _spawnForceUpMax);
                    // E.g. four slimes with a horizontal force of 70 get x impulses of 70, 0, -70
                    // and -140.
                    Vector2 force = new Vector2(startDirection * _spawnForceHorizontal, upForce);
                    newSlimeRb.AddForce(force, ForceMode2D.Impulse);

                    startDirection--;
                    _currentSlimes.Add(tmpNewSlime);
                    _slimeIDCounter++;
                }
                break;

            case BossSlime.SLIME_TYPE.Middle:
                startDirection = (divisionAmount - 1) / 2;
                for (int i = 0; i < divisionAmount; i++)
                {
                    GameObject tmpNewSlime = Instantiate(newSlimePrefab, slimeToDivide.transform.position, Quaternion.identity, transform);
                    BossSlime newSlimeScript = tmpNewSlime.GetComponent<BossSlime>();
                    Rigidbody2D newSlimeRb = tmpNewSlime.GetComponent<Rigidbody2D>();

                    _smallSlimeDestroyDelegate.Add(() => {
                        KillMiniSlime(tmpNewSlime);
                    });

                    tmpNewSlime.GetComponentInChildren<BossSlimeHealth>().OnDeath += _smallSlimeDestroyDelegate[_smallSlimeDestroyDelegate.Count - 1];

                    // reorder somehow
                    tmpNewSlime.GetComponentInChildren<SpriteRenderer>().sortingOrder = _spriteOrderer++;

                    if (RageModeActivated)
                        newSlimeScript.StartRageMode();

                    // inviolability           
                    if (startDirection == 0)
                    {
                        newSlimeScript.jumpDirection.x = UnityEngine.Random.Range(0, 2) * 2 - 1;
                    }
                    else
                    {
                        newSlimeScript.jumpDirection.x = startDirection;
                    }
                    StartCoroutine(newSlimeScript.MakeInviolableOverTime(_spawnInviolableTime));
                    // adding force
                    int upForce = UnityEngine.Random.Range(_spawnForceUpMin, _spawnForceUpMax);
                    Vector2 force = new Vector2(startDirection * _spawnForceHorizontal, upForce);
                    newSlimeRb.AddForce(force, ForceMode2D.Impulse);

                    startDirection--;
                    _currentSlimes.Add(tmpNewSlime);
                    _slimeIDCounter++;
                }
                break;

            case BossSlime.SLIME_TYPE.Mini:
                break;
            default:
                break;
        }

        // The parent is removed only after its children are spawned at its position; a Mini spawns
        // nothing.
        DestroySlime(slimeToDivide);
    }

    private void KillMiniSlime(GameObject slime)
    {
        // The count is checked after removal, so the last mini slime is gone before BossDefeated
        // runs.
        DestroySlime(slime);
        _miniSlimesKilled++;
        if(_miniSlimesKilled >= _miniSlimesToKill)
        {
            this.BossDefeated();
        }
    }

    private void BossDefeated()
    {
        _currentSlimes.Clear();

        onDeath?.Invoke();
        OnDeath?.Invoke();
    }

    private void DestroySlime(GameObject slime)
    {
        // The slime must still be in _currentSlimes; every stored delegate is unsubscribed, since
        // removing one that was never added has no effect.
        BossSlimeHealth oldHealthComponent = _currentSlimes[_currentSlimes.IndexOf(slime)].GetComponentInChildren<BossSlimeHealth>();
        oldHealthComponent.OnDeath -= _bigSlimeDivideDelegate;
        foreach (var tmpDelegatePtr in _middleSlimeDivideDelegate)
        {
            oldHealthComponent.OnDeath -= tmpDelegatePtr;
        }
        foreach (var tmpDelegatePtr in _smallSlimeDestroyDelegate)
        {
            oldHealthComponent.OnDeath -= tmpDelegatePtr;
        }
        _currentSlimes.Remove(slime);
        Destroy(slime);
    }

    private void InitRageMode()
    {
        if (_useRageMode)
        {
            // E.g. 30 s with a timer scale of 10 at level 2 gives 30 - 6 = 24 s.
            _timeTillRageMode -= AbstractStageController.Instance == null ? 0 : _timeTillRageMode / 100 * AbstractStageController.Instance.difficultyStats.RageModeTimerScale * AbstractStageController.Instance.EnemyLevel;
            Invoke(nameof(EnterRageMode), _timeTillRageMode);
        }
    }

    private void EnterRageMode()
    {
        Debug.Log("Enter RageMode");
        // The flag makes later spawns enter rage mode; the loop applies it to the slimes alive
        // now.
        RageModeActivated = true;
        foreach (var currentSlime in _currentSlimes)
        {
            currentSlime.GetComponent<BossSlime>().StartRageMode();
        }
    }

    public void InstaKill_INSPECTORBUTTON()
    {
        // Iterates backwards because a mini slime's death removes it from the list at once; big
        // and middle slimes are removed only after the wiggle delay.
        for (int i = _currentSlimes.Count; i > 0; i--)
        {
            _currentSlimes[i-1].GetComponentInChildren<BossSlimeHealth>().DecreaseHealth(5000, true) ;
        }
    }
}
