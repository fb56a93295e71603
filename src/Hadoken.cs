/*
 * Runs a stick-input combo that turns the next kick into a guaranteed critical attack. Update
 * follows a sequence of down, then down-side, then side. It shows one more arrow sprite at each
 * step and drops back to the start when the timer runs out. A kick at the final step starts the
 * sounds, shows the sprite, adds 100 crit chance and sets hMode. While hMode is set, the sprite
 * faces the ball's velocity. An enemy hit (after 0.1 seconds) or leaving damage mode calls
 * StopEffect, which stops the sounds and removes the crit bonus 0.3 seconds later.
 */
using UnityEngine;

public class Hadoken : BallChip
{
    [SerializeField]
    private float timerLength;

    [Header("Sounds")]
    [SerializeField]
    private FMODUnity.EventReference _playerScreamSound;
    [SerializeField]
    private FMODUnity.StudioEventEmitter _loopEmitter = null;
    [SerializeField]
    private FMODUnity.StudioEventEmitter _kickEmitter = null;

    [SerializeField]
    private GameObject allArrows;
    [SerializeField]
    private SpriteRenderer
        down,
        down_side,
        side;
    [SerializeField]
    private Color arrowColorPart, arrowColorFull;

    private bool _isSoundActive;
    private SpriteRenderer sp;
    private bool hMode;
    private int sequenceState;
    private int dmg;
    private Vector3 lastScale;
    private float timer;

    public override void ActionBind()
    {
        MyBall.Kicked += Kicked;
        MyBall.LeaveDmgMode += OnDamageModeEnd;
        MyBall.EnemyHit += EnemyHit;
    }

    public override void ActionUnBind()
    {
        MyBall.Kicked -= Kicked;
        MyBall.LeaveDmgMode -= OnDamageModeEnd;
        MyBall.EnemyHit -= EnemyHit;
    }

    public override void Setup()
    {
        sp = GetComponent<SpriteRenderer>();
        dmg = MyBall.Stats.Dmg;

        // The arrows are moved under the player, two units up, so they follow the player instead
        // of the ball.
        allArrows.transform.SetParent(PlayerBehaviour.Instance.transform);
        allArrows.transform.localPosition = new Vector3(0, 2, 0);
    }

    private void Update()
    {
        var direction = PlayerBehaviour.Instance.Input.MoveDirection;

        // These are separate ifs rather than else-ifs, so one frame's input that fits several
        // steps can advance more than one step.
        if(sequenceState == 0)
        { 
            // Step one needs the stick held nearly straight down: x within ±0.25 and y below -0.5.
            // It also restarts the timer for the whole combo.
            if(direction.x > -0.25f && direction.x < 0.25f && direction.y < -0.5f)
            {
                sequenceState = 1;
                timer = timerLength;
                AcivateArrowa(sequenceState, direction.x > 0);
            }
        }
        if (sequenceState == 1)
        {
            // Step two needs a diagonal: |x| above 0.3 with y between -0.8 and -0.2.
            if(direction.x > 0.3f || direction.x < -0.3f)
            {
                if (direction.y > -0.8f && direction.y < -0.2f)
                {
                    sequenceState = 2;
                    AcivateArrowa(sequenceState, direction.x > 0);
                }
            }
        }
        if (sequenceState == 2)
        {
            // Step three needs a sideways push: |x| above 0.5 with y above -0.25.
            if (direction.x > 0.5f || direction.x < -0.5f)
            {
                if (direction.y > -0.25f)
                {
                    sequenceState = 3;
                    AcivateArrowa(sequenceState, direction.x > 0);
                }
            }
        }

        // The timer keeps falling in every state, so step three is lost if no kick arrives before
        // the timer set at step one runs out. While the combo is idle this branch runs every frame
        // and keeps the arrows hidden.
        if(timer <= 0)
        {
            sequenceState = 0;
            AcivateArrowa(sequenceState, direction.x > 0);
        }

        if (hMode) // change dir
        {
            // While the attack is active, the sprite's right axis follows the ball's velocity.
            transform.right = MyBall.RBody.velocity;
        }

        timer -= Time.deltaTime;
    }

    private void AcivateArrowa(int count, bool right)
    {
        // Case 0 hides every arrow and restores the partial colour. Case 3 shows them all in the
        // full colour. Cases 1 and 2 only change which arrows are visible.
        switch (count)
        {
            case 0:
                down.gameObject.SetActive(false);
                down_side.gameObject.SetActive(false);
                side.gameObject.SetActive(false);
                down.color = arrowColorPart;
                down_side.color = arrowColorPart;
                side.color = arrowColorPart;
                break;
            case 1:
                down.gameObject.SetActive(true);
                down_side.gameObject.SetActive(false);
                side.gameObject.SetActive(false);
                break;
            case 2:
                down.gameObject.SetActive(true);
                down_side.gameObject.SetActive(true);
                side.gameObject.SetActive(false);
                break;
            case 3:
                down.gameObject.SetActive(true);
                down_side.gameObject.SetActive(true);
                side.gameObject.SetActive(true);
                down.color = arrowColorFull;
                down_side.color = arrowColorFull;
                side.color = arrowColorFull;
                break;
        }
        // A negative x scale mirrors the arrows for a leftward combo.
        if(right)
            allArrows.transform.localScale = new Vector3(1, 1, 1);
        else
            allArrows.transform.localScale = new Vector3(-1, 1, 1);
    }

    private void Kicked()
    {
        if(sequenceState == 3)
        {
            StartSounds();
            sp.enabled = true;
            // The hMode check adds the 100 bonus only once, even if the ball is kicked again while
            // the attack is active.
            if (!hMode)
                MyBall.CritChance += 100;
            hMode = true;
            sequenceState = 0;
            AcivateArrowa(sequenceState, true);
        }
    }

    private void EnemyHit(Health health)
    {
        // Called by name after a 0.1 second delay, so the hit that triggered this still happens
        // with the attack active.
        Invoke("StopEffect", 0.1f);
    }

    private void OnDamageModeEnd()
    {
        StopEffect();
    }

    private void OnWallHit(Collision2D collision)
    {
        StopEffect();
    }

    private void StopEffect()
    {
            _loopEmitter.Stop();
            _kickEmitter.Stop();
            _isSoundActive = false;
        
        // Only schedules the crit removal when the bonus was added, so the +100 and -100 stay
        // paired. The 0.3 second delay keeps the bonus for that long after the effect stops.
        if (hMode)
            Invoke("ResetCritChance", 0.3f);
        hMode = false;
        sp.enabled = false;
    }

    private void ResetCritChance()
    {
        MyBall.CritChance -= 100;
    }

    private void StartSounds()
    {
        _isSoundActive = true;
        FMODUnity.RuntimeManager.PlayOneShot(_playerScreamSound, transform.position);
        _kickEmitter.Play();
        _loopEmitter.Play();
    }
}
