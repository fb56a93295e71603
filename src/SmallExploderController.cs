/*
 * Spawns small exploder enemies at hole transforms, either as a random subset with staggered or
 * fixed appear times, or as a bomb rush that sweeps left to right across the holes. Init hides
 * every enemy and subscribes to its OnAttackFinished event, so it must run before any spawn. Each
 * spawn resets the counters and clears AttackReady, which turns true again once the expected
 * number of enemies report finishing, or when CancelAttack is called.
 */
using UnityEngine;

public class SmallExploderController : MonoBehaviour
{
    public int minAttackingEnemies = 3;

    [SerializeField] private Transform[] holes;
    [SerializeField] private SmallExploderAdd[] enemies;

    [Header("Appear Timing")]
    [SerializeField] private float defaultAppearDuration = 0.3f;
    [SerializeField] private float minAppearDuration = 0.2f;
    [SerializeField] private float maxAppearDuration = 1f;
    [SerializeField] private bool randomizeAppear;
    [SerializeField] private float bombRushDelay = 0.2f;

    [Header("Attack Complete")]
    private int enemiesAmount;
    private int enemiesFinished;
    public bool AttackReady { get => attackReady; }
    private bool attackReady;

    public void Init()
    {
        for (int i = 0; i < enemies.Length; i++)
        {
            enemies[i].gameObject.SetActive(false);
            enemies[i].OnAttackFinished += OnEnemyAttackFinished;
        }
        attackReady = true;
    }

    public void SpawnRandom()
    {
        ShuffleArray(holes);

        // The int overload excludes its upper bound, so the count runs from minAttackingEnemies to
        // enemies.Length - 1, and that many of the shuffled holes are used in order.
        int rndEnemies = Random.Range(minAttackingEnemies, enemies.Length);
        Debug.Log("Enemies: " + rndEnemies);
        enemiesAmount = rndEnemies;
        enemiesFinished = 0;

        for (int i = 0; i < rndEnemies; i++)
        {
            // With randomizing on, enemy i waits between minAppearDuration × i and
            // maxAppearDuration, so with 0.2 and 1, enemy 3 gets 0.6 to 1 s; otherwise every enemy
            // uses defaultAppearDuration.
            enemies[i].Setup(RandomTime(randomizeAppear, minAppearDuration * i, maxAppearDuration, defaultAppearDuration), holes[i]);
            enemies[i].StartSingleRoutine();
        }
        attackReady = false;
    }

    public void SpawnBombRush()
    {
        SortArrayByProperty(holes, hole => hole.position.x);

        // Enemies are indexed by hole index, so enemies needs at least as many entries as holes.
        int emptyHole = Random.Range(0, holes.Length);
        enemiesAmount = enemies.Length - 1;
        enemiesFinished = 0;

        Debug.Log("Enemies: " + enemiesAmount);
        bool passed = false;
        for (int i = 0; i < holes.Length; i++)
        {
            if (i == emptyHole)
            {
                passed = true;
                // With a delay of 0.2 and emptyHole 2, the delays are 0.2, 0.4, 2.0, 0.6, 0.8:
                // holes after the chosen one drop back one step so the sweep has no gap, and the
                // chosen hole's enemy appears at ten times the delay.
                enemies[i].Setup(bombRushDelay * 10, holes[i]);
            }
            else
                enemies[i].Setup(bombRushDelay * (passed ? i - 1 : i) + bombRushDelay, holes[i]);

            enemies[i].StartSingleRoutine();
        }

        attackReady = false;
    }

    void OnEnemyAttackFinished()
    {
        enemiesFinished++;
        if (enemiesFinished == enemiesAmount)
        {
            attackReady = true;
        }
    }

    float RandomTime(bool isRandom, float min, float max, float defaultValue)
    {
        if (isRandom)
            return Random.Range(min, max);
        else
            return defaultValue;
    }

    void ShuffleArray<T>(T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int randomIndex = Random.Range(0, i + 1);
            T temp = array[i];
            array[i] = array[randomIndex];
            array[randomIndex] = temp;
        }
    }

    void SortArrayByProperty<T, TKey>(T[] array, System.Func<T, TKey> keySelector)
    {
        // Shuffling first makes holes that share an x position come out of the sort in a varying
        // order.
        for (int i = array.Length - 1; i > 0; i--)
        {
            int randomIndex = Random.Range(0, i + 1);
            T temp = array[i];
            array[i] = array[randomIndex];
            array[randomIndex] = temp;
        }

        System.Array.Sort(array, (item1, item2) => System.Collections.Generic.Comparer<TKey>.Default.Compare(keySelector(item1), keySelector(item2)));
    }

    public void StartRageMode(float maxAppearDuration, float minAppearDuration)
    {
        this.maxAppearDuration = maxAppearDuration;
        this.minAppearDuration = minAppearDuration;

        foreach (SmallExploderAdd enemy in enemies)
        {
            enemy.ManualRageModeStart();
        }
    }

    public void CancelAttack()
    {
        attackReady = true;
    }

    public void Die()
    {
        foreach (SmallExploderAdd enemy in enemies)
        {
            enemy.gameObject.SetActive(false);
        }
    }
}
