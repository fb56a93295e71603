/*
 * Runs one attacking section of the wall boss on a timer: its door opens, an inner object slides
 * out and attacks, then slides back and the door closes. Loop drives that cycle and records
 * progress in doorStatus and isOpened. CancleLoop reads both to unwind from whatever step was
 * reached, then raises loopCancled. OnKilled marks the layer dead, raises layerDied and runs an
 * immediate cancel. BindLayer must assign currentDoor before any cycle starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FMODUnity;
using System;

public abstract class WallLayer : Enemy
{
    [HideInInspector] public WallBossManager wallBossManager;
    protected WallLayerHealth wallLayerHealth;
    [HideInInspector] public bool isDead = false;
    [HideInInspector] public int id;
    public LAYER_TYPE type;

    [SerializeField] protected WallBossManager.WALL_LAYERS currentLayer;    //on which y-layer this layerObject should spawn
    [SerializeField] protected Transform layerObject;     //the layers INSIDE each layer that comes out & attacks
    [SerializeField] protected Animator objectAnimator;   //the layers INSIDE each layer that comes out & attacks

    [Header("Settings")]
    [SerializeField] protected bool enableAttack = true;
    [SerializeField] protected float objectComeOutDuration = 1f;   //how long will it take until objectInside is at its final (out-of-door-) position
    [SerializeField] protected float openedDuration = 5f;          //total time the layer is open
    [SerializeField] protected float objectGoBackDuration = 1f;    //how long will it take until objectInside is back into position
    [SerializeField] protected float closedDuration = 4f;         //time doors are closed until they open again
    /// <summary>
    /// Both buffers are percentages of openedDuration, not seconds. With 5 s open, 15 gives 0.75 s
    /// before the attack and 10 gives 0.5 s at its end; subclasses skip the attack if the two sum
    /// to 100 or more.
    /// </summary>
    [SerializeField] protected float startAttackBufferPercent = 15f;       //Percent in respect to openedDuration when objects starts to move
    [SerializeField] protected float endAttackBufferPercent = 10f;      //Percent in respect to openedDuration when objects starts to fade out

    [SerializeField] protected DOOR_STATUS doorStatus;
    protected enum DOOR_STATUS
    {
        OPENING,
        OPEN,
        CLOSING,
        CLOSED
    }

    /// <summary>
    /// Used both as the door animation lengths handed to WallLayerDoor and as the waits in Loop and
    /// CancleLoop, so door visuals and doorStatus change together.
    /// </summary>
    protected const float c_doorOpeningDuration = 0.5f;
    protected const float c_doorClosingDuration = 1f;

    private WallLayerDoor currentDoor;
    private Transform currentDoorCollider;
    public enum LAYER_TYPE
    {
        TURTLESPAWNER,
        CANON,
        FAN
    }

    [SerializeField] protected float initStartLoopDelay;

    private const float layerObjectMoveBackDist = 1f;

    [Header("Sound")]
    [SerializeField] private StudioEventEmitter _extendSound;
    [SerializeField] private StudioEventEmitter _retractSound;

    public Action<WallLayer> loopCancled;
    public Action<WallLayer> layerDied;

    protected abstract IEnumerator LayerObjectAttack();

    public abstract void NextPhase(WallLayer killedLayer);

    protected virtual void Awake()
    {
        // Turtle spawners have no WallLayerHealth; Start, InstaKill and OnDestroy check the same
        // type before touching it.
        if (type != LAYER_TYPE.TURTLESPAWNER)
            wallLayerHealth = GetComponentInChildren<WallLayerHealth>();

        // The inspector position is taken as the out position, and the object is pushed back by
        // layerObjectMoveBackDist so it starts hidden, e.g. x = 2 becomes 3.
        object_localActivePosX = layerObject.localPosition.x;
        object_localInactivePosX = layerObject.localPosition.x + layerObjectMoveBackDist;
        layerObject.localPosition = new Vector2(object_localInactivePosX, layerObject.localPosition.y);
    }

    protected virtual void Start()
    {
        Init();

        if(type != LAYER_TYPE.TURTLESPAWNER)
            wallLayerHealth.OnDeath += OnKilled;
    }

    public void InitStartLoop()
    {
        if (isDead)
            return;

        // Started by name, so the float argument becomes Loop's delay.
        StartCoroutine("Loop", initStartLoopDelay);
    }

    public void StartLoop(float delay)
    {
        if (isDead)
            return;

        StartCoroutine("Loop", delay);
    }

    public void BindLayer(WallBossManager.WALL_LAYERS newLayer, Transform newLayerHolder, WallLayerDoor door)
    {
        currentLayer = newLayer;
        transform.parent = newLayerHolder;
        transform.localPosition = Vector2.zero;

        currentDoor = door;
    }

    /// <summary>
    /// With defaults and no delay, a cycle runs 0.5 s door opening, 1 s come-out, 5 s open, 1 s
    /// go-back and 1 s door closing (8.5 s in all), then schedules the next cycle with
    /// closedDuration (4 s) as its delay.
    /// </summary>
    protected IEnumerator Loop(float delay = 0f)
    {
        if (isDead)
            yield break;

        StartCoroutine(Anticipation(delay));

        yield return new WaitForSeconds(delay);

        OpenDoors();
        yield return new WaitForSeconds(c_doorOpeningDuration);
        doorStatus = DOOR_STATUS.OPEN;

        LayerObjectComeOut();
        yield return new WaitForSeconds(objectComeOutDuration);
        // isOpened is true only while the object is fully out, which is when CancleLoop must call
        // CancleAttack.
        isOpened = true;

        if (enableAttack)
            StartCoroutine(LayerObjectAttack());

        yield return new WaitForSeconds(openedDuration);
        isOpened = false;

        LayerObjectGoBack();
        yield return new WaitForSeconds(objectGoBackDuration);

        CloseDoors();
        yield return new WaitForSeconds(c_doorClosingDuration);
        doorStatus = DOOR_STATUS.CLOSED;

        // Each cycle starts the next, so looping continues until endLoopAfterIteration is set or
        // the coroutines are stopped.
        if (!endLoopAfterIteration)
            StartCoroutine("Loop", closedDuration);
    }

    public IEnumerator CancleLoop(bool immediateCancle = false)
    {
        // When started on this layer, the caller has already stopped the other coroutines.
        if (cancleRunsOnSelf)
            cancleRunsOnSelf = false;
        else
            StopAllCoroutines();

        if (isOpened)
        {
            CancleAttack();
            isOpened = false;

            if (!immediateCancle)
                yield return new WaitForSeconds(0.2f);
        }

        float waitTime = 0f;
        switch (doorStatus)
        {
            // Doors still opening: the wait lets them finish, and marking them OPEN makes the
            // check after the wait retract and close. An immediate cancel snaps the object back
            // and closes at once.
            case DOOR_STATUS.OPENING:
                waitTime = c_doorOpeningDuration;
                doorStatus = DOOR_STATUS.OPEN;

                if (immediateCancle)
                {
                    LayerObjectGoBack(true);
                    CloseDoors();
                }
                break;

            // The wait covers the longer of door closing and retracting, 1 s each by default.
            case DOOR_STATUS.CLOSING:
                waitTime = (c_doorClosingDuration > objectGoBackDuration) ? c_doorClosingDuration : objectGoBackDuration;
                LayerObjectGoBack();
                break;

            // Only half the retract time is waited here; the OPEN check below then closes the
            // doors.
            case DOOR_STATUS.OPEN:
                waitTime = objectGoBackDuration/2f;

                if (immediateCancle)
                {
                    CloseDoors();
                    LayerObjectGoBack(true);
                }
                else
                {
                    LayerObjectGoBack();
                }
                break;
        }

        if (!immediateCancle)
        {
            yield return new WaitForSeconds(waitTime);
            waitTime = 0f;

            if (doorStatus == DOOR_STATUS.OPEN)
            {
                LayerObjectGoBack();
                CloseDoors();
                waitTime = (c_doorClosingDuration > objectGoBackDuration) ? c_doorClosingDuration : objectGoBackDuration;
            }

            yield return new WaitForSeconds(waitTime);
        }
        else
        {
            yield return new WaitForSeconds(0f);
        }

        doorStatus = DOOR_STATUS.CLOSED;

        loopCancled?.Invoke(this);
    }

    public void SwitchLayer(WallBossManager.WALL_LAYERS newLayer, Transform newLayerHolder, WallLayerDoor door)
    {
        BindLayer(newLayer, newLayerHolder, door);
    }

    #region LayerAttackIterationMethods

    protected void OpenDoors()
    {
        doorStatus = DOOR_STATUS.OPENING;
        currentDoor.OpenDoor(c_doorOpeningDuration);
    }

    protected void CloseDoors()
    {
        doorStatus = DOOR_STATUS.CLOSING;
        currentDoor.CloseDoor(c_doorClosingDuration);
    }

    protected float object_localActivePosX;
    protected float object_localInactivePosX;
    protected bool isOpened = false;
    
    protected bool endLoopAfterIteration;
    private Tween comeOutTween;

    protected void LayerObjectComeOut()
    {
        _extendSound?.Play();
        layerObject.transform.localRotation = Quaternion.identity;
        comeOutTween = layerObject.DOLocalMoveX(object_localActivePosX, objectComeOutDuration).OnComplete(() => { StopExtendSound(true); });
    }

    protected void LayerObjectGoBack(bool immediatly = false)
    {
        // Killing the come-out tween keeps it from fighting the retract when the object is
        // recalled mid-extension; immediatly makes the move take 0 s.
        comeOutTween.Kill();
        StopExtendSound(true);
        _retractSound?.Play();
        float gobackDur = (immediatly) ? 0f : objectGoBackDuration;
        layerObject.DOLocalMoveX(object_localInactivePosX, gobackDur).OnComplete(() => { StopRetractSound(true); });
    }

    protected virtual void CancleAttack()
    {

    }

    protected virtual IEnumerator Anticipation(float leftTime)
    {
        yield return null;
    }
    private bool isSwitching;
    private bool cancleRunsOnSelf;

    #endregion

    public virtual void OnKilled()
    {
        isDead = true;
        CancelInvoke("EnterRageMode");
        _stressVeignObject.SetActive(false);

        layerDied?.Invoke(this);
        // StartCoroutine needs an active GameObject, so the cancel runs only when active. The flag
        // makes CancleLoop skip its own StopAllCoroutines.
        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
            cancleRunsOnSelf = true;
            StartCoroutine(CancleLoop(true));
        }
    }

    protected override void RageModeStart()
    {
        Debug.LogWarning("RageModeStart - Not implemented yet");
    }

    protected override void ApplyIndividualDifficultyScales()
    {
        // Cuts the closed pause by AttackCooldownScale × EnemyLevel percent: 4 s with scale 5 at
        // level 2 loses 4/100*5*2 = 0.4 s, leaving 3.6 s. Without a stage controller it is
        // unchanged.
        closedDuration -= (abstractStageController == null) ? 0f : 
            (closedDuration / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel);
    }

    #region Debugging

    public void InstaKill()
    {
        if (this.type != LAYER_TYPE.TURTLESPAWNER)
        {
            // 1000 damage goes through the health path so OnDeath reaches OnKilled; spawners
            // without health are killed directly.
            wallLayerHealth.DecreaseHealth(1000);
        }
        else
        {
            OnKilled();
        }
    }

    private void OnDestroy()
    {
        if (type != LAYER_TYPE.TURTLESPAWNER)
            wallLayerHealth.OnDeath -= OnKilled;
    }

    private void StopExtendSound(bool fadeout)
    {
        if (_extendSound != null)
        {
            _extendSound.AllowFadeout = fadeout;
        }

        _extendSound?.Stop();
    }

    private void StopRetractSound(bool fadeout)
    {
        if (_retractSound != null)
        {
            _retractSound.AllowFadeout = fadeout;
        }

        _retractSound?.Stop();
    }

    #endregion
}
