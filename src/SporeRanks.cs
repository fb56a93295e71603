/*
 * Moves a set of rank transforms between a start and an end position with DOTween sequences and
 * plays FMOD events for them. On start, each rank finds its animator, event emitter and collider
 * and is sent back to its start position. TopRanks first moves the ranks out part way with
 * colliders off as a warning. After a pause, it turns the colliders on and sends the ranks to
 * their end positions. Reverse returns them last rank first. The ranks' tweens are killed when the
 * object is disabled.
 */
using System;
using System.Collections;
using DG.Tweening;
using FMODUnity;
using UnityEngine;


public abstract class SporeRanks : MonoBehaviour
{
    [SerializeField] protected RankData[] rankPositions;

    [field: SerializeField]
    public bool IsAttacking { get; protected set; } = false;

    [Header("Sound")]
    [SerializeField]
    protected string _RankAttackStateparameter = "Rank_Attack_State";

    protected const string START_WIGGLE = "StartWiggle";
    protected const string STOP_WIGGLE = "StopWiggle";
    protected const string IS_MOVING = "IsMoving";

    [Serializable]
    protected class RankData
    {
        public Transform rank;
        public Vector2 startPos;
        public Vector2 endPos;
        public Vector2 teaseOffset;
        [HideInInspector] public Animator anim;
        [HideInInspector] public StudioEventEmitter studioEventEmitter;
        [HideInInspector] public Collider2D coll;

        public void Init()
        {
            anim = rank.GetComponent<Animator>();
            studioEventEmitter = rank.GetComponentInChildren<StudioEventEmitter>();
            coll = rank.GetComponent<Collider2D>();
        }
    }

    private void Start()
    {
        foreach (var ranks in rankPositions)
        {
            ranks.Init();
        }
        // Returns every rank to its start position and leaves the colliders off.
        StartCoroutine(ReverseRoutine());
    }

    private void OnDisable()
    {
        foreach (var ranks in rankPositions)
        {
            // Kills running tweens when the ranks are hidden, for example when a core dies.
            ranks.rank.DOKill();
        }
    }

    public abstract IEnumerator AttackRoutine();

    public abstract IEnumerator ReverseRoutine();

    protected void SetDamageCollsActivation(bool isActive)
    {
        foreach (var ranks in rankPositions)
        {
            ranks.coll.enabled = isActive;
        }
    }
}

public class TopRanks : SporeRanks
{
    [Header("General")]
    [SerializeField] protected float rankDelay = 0.2f;

    [Header("Attack")]
    [SerializeField] protected float attackOutDuration = 0.4f;

    [Header("Tease")]

    [SerializeField] protected float teaseOutDuration = 0.2f;
    [SerializeField] protected float teaseWaitDuration = 1f;

    [SerializeField] protected Ease rankEase;

    public override IEnumerator AttackRoutine()
    {
        IsAttacking = true;

        SetDamageCollsActivation(false);

        Sequence teaseOutSeq = DOTween.Sequence();
        int rank = 0;
        for (int i = 0; i < rankPositions.Length; i++)
        {
            rankPositions[i].anim.SetTrigger(START_WIGGLE);
            // Ranks start rankDelay apart. With 3 ranks, rankDelay 0.2 and teaseOutDuration 0.2,
            // the tease lasts 0.6 seconds.
            teaseOutSeq.Insert(rankDelay * i, rankPositions[i].rank
                .DOLocalMove(rankPositions[i].startPos + rankPositions[i].teaseOffset, teaseOutDuration)
                                .SetEase(rankEase).OnStart(() =>
                {
                    // The shared counter picks the rank whose tween starts, which relies on tweens
                    // starting in array order. The sound parameter is 0 for the tease, 1 for the
                    // attack and 2 for the reverse.
                    rankPositions[rank].studioEventEmitter.Play();
                    rankPositions[rank++].studioEventEmitter.SetParameter(_RankAttackStateparameter, 0);
                }));
        }
        yield return teaseOutSeq.WaitForCompletion();

        yield return new WaitForSeconds(teaseWaitDuration);

        // Colliders turn on only now, so the tease does no damage.
        SetDamageCollsActivation(true);

        Sequence attackOutSeq = DOTween.Sequence();
        rank = 0;
        for (int i = 0; i < rankPositions.Length; i++)
        {
            rankPositions[i].anim.SetTrigger(STOP_WIGGLE);
            attackOutSeq.Insert(rankDelay * i, rankPositions[i].rank
                .DOLocalMove(rankPositions[i].endPos, attackOutDuration).
                SetEase(rankEase).OnStart(() =>
                {
                    rankPositions[rank++].studioEventEmitter.SetParameter(_RankAttackStateparameter, 1);
                }));
        }
                                                                          
        yield return attackOutSeq.WaitForCompletion();
        IsAttacking = false;
    }

    public override IEnumerator ReverseRoutine()
    {
        // Counts down from the last rank, matching the reverse order in which the tweens start.
        int rank = rankPositions.Length - 1;
        Sequence seq = DOTween.Sequence();
        for (int i = rankPositions.Length - 1; i >= 0; i--)
        {
            seq.Insert(rankDelay * (rankPositions.Length - 1 - i), rankPositions[i].rank
                .DOLocalMove(rankPositions[i].startPos, attackOutDuration).
                SetEase(rankEase).OnStart(() =>
                {
                    rankPositions[rank--].studioEventEmitter.SetParameter(_RankAttackStateparameter, 2);
                }));
        }
        // Colliders stay on until every rank is back at its start.
        seq.OnComplete(()=>SetDamageCollsActivation(false));
        yield return seq.WaitForCompletion();
    }
}
