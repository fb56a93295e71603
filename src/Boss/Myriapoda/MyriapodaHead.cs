/*
 * Steers the boss head through a loop: walk to a waypoint, stop, fire a range attack, then walk
 * on, with a one-time scream at the first arrival. Movement goes through a Rigidbody2D toward
 * followTarget, a separate transform that MoveToNode places on random waypoints. PrepareShoot
 * stops the segments and chains StartAttackCharge and RangeAttackDone through Invoke delays. Once
 * MyriapodaLogic sets usePhaseTwo and points followTarget at the player, waypoint moves stop and
 * the head shoots on a random timer while chasing.
 */
using System;
using UnityEngine;
using FMODUnity;

namespace Boss.Myriapoda
{
    enum MyriapodaPhases
    {
        RANGE,
        FOLLOW
    }

    public enum MyriapodaState
    {
        WALKING,
        RANGE_ATTACK,
        FOLLOW,
        /// <summary>
        /// Set only by StartScream; FixedUpdate has no branch for it, so the head holds still until
        /// EndScream calls PrepareShoot.
        /// </summary>
        SCREAM_OPENING,
    }

    public class MyriapodaHead : Enemy
    {
        [Header("Scream Opener")]
        [SerializeField] float screamTime = 1.1f;
        [SerializeField] float shakeStrength = 12f;
        [SerializeField] float shakeVibrato = 40f;
        [SerializeField] private EventReference s_MyriaScream;
        [SerializeField] private ParticleSystem spitVFX;
        /// <summary>
        /// True until the first arrival, which triggers the scream instead of an attack;
        /// StartScream clears it.
        /// </summary>
        bool isOpening = true;

        /// <summary>
        /// True while stopped for an attack; WALKING and FOLLOW move the head only while it is
        /// false.
        /// </summary>
        bool _destinationReached;
        [Header("Movement")] [SerializeField] private float rotationSpeed = 5f;
        [Header("Movement")] [SerializeField] private float speed = 2f;
        [Header("Movement")] [SerializeField] private float timeBetweenAttacks = 4f;
        [SerializeField] string _FMODMovementParamName = "Myriapoda_Is_Moving";

        [Header("Hide in Walls")]
        [SerializeField] private WaypointNode startNode;
        [SerializeField] private WaypointNode[] wallTransitionNodes;
        [SerializeField] private WaypointNode[] shootNodes;
        [SerializeField] private WaypointNodeType currentTypeToMove;

        [Header("Shoot During Follow")]
        [SerializeField] private float minShootTime;
        [SerializeField] private float maxShootTime;
        /// <summary>
        /// Counts down only in FOLLOW while moving; it starts at maxShootTime and is re-rolled
        /// between minShootTime and maxShootTime after each shot.
        /// </summary>
        private float currentShootTime;

        private bool isInWall;

        public bool usePhaseTwo = false;

        // Images
        [SerializeField] private Transform followTarget;
        [SerializeField] private Transform aimTarget;

        [SerializeField] private Animator anim;

        bool _stunned;

        [Header("References")]
        [SerializeField] private MyriapodaBody[] bodies;
        [SerializeField] private MyriapodaTail tail;
        [SerializeField] private MyriapodaLogic logic;
        [SerializeField] private MyriapodaRangeAttack myriapodaRangeAttack;

        [Header("RageMode")]
        [SerializeField] float timeBetweenAttacksMultiply = .5f;
        [SerializeField] float anticipationSpeedMultiply = 2f;
        [SerializeField] float moveSpeedMultiply = 1.4f;
        [SerializeField] float rotateSpeedMultiply = 1.4f;

        public Transform FollowTarget { get => followTarget; set => followTarget = value; }

        [field: SerializeField]
        public MyriapodaState State { get; set; }

        private Rigidbody2D _rigidbody2D;

        private void Start()
        {
            Init();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            logic = GetComponentInParent<MyriapodaLogic>();
            followTarget.transform.position = startNode.transform.position;
            currentTypeToMove = startNode.type;
            currentShootTime = maxShootTime;
        }

        /// <summary>
        /// Scheduled by StartAttackCharge. Outside FOLLOW it sends the steering target to a random
        /// wall transition node without teleporting. In phase two MoveToNode returns at once, so
        /// the target stays on the player and the head chases again.
        /// </summary>
        public void RangeAttackDone()
        {
            if(State != MyriapodaState.FOLLOW)
            {
                MoveToNode(wallTransitionNodes, false);
                Debug.Log("Teleport to Node");
            }
            
            State = usePhaseTwo ? MyriapodaState.FOLLOW : MyriapodaState.WALKING;
            _destinationReached = false;
            SetBodyMovements(true);
        }

        void MoveToDestination(float turnModifier)
        {
            Vector3 direction = followTarget.position - transform.position;
            var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90;
            // turnModifier scales the lerp factor: at a 0.02 s physics step, rotationSpeed 5
            // closes about 10% of the angle per step while walking and 2.5% with FOLLOW's .25.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.AngleAxis(angle, Vector3.forward), rotationSpeed * turnModifier * Time.deltaTime);
            // Velocity follows the current facing, not the direct line to the target, so the head
            // curves toward it as it turns.
            _rigidbody2D.velocity = -transform.up * speed;
            
            // Flip sprite
            Vector3 scale = Vector3.one;
            // A -1 x scale mirrors the sprite when the target lies to the right.
            scale.x = followTarget.transform.position.x > transform.position.x ? -1 : 1;
            _spriteRenderer.transform.localScale = scale;
            _spriteRenderer.transform.rotation = Quaternion.identity;
        }

        private void FixedUpdate()
        {
            if (_stunned) return;
            if (State == MyriapodaState.WALKING)
            {
                // Sets a global FMOD parameter each physics step: 1 while moving, 0 whenever the
                // head stops to scream or shoot.
                RuntimeManager.StudioSystem.setParameterByName(_FMODMovementParamName, 1f);
                if (!_destinationReached)
                {
                    MoveToDestination(1);

                    // Arrival means within about 0.32 units (√0.1) of the target.
                    if ((transform.position - followTarget.position).sqrMagnitude < 0.1)
                    {
                        if (isOpening)
                        {
                            StartScream();
                            return;
                        }

                        // Shoot nodes start an attack; other nodes teleport the head near a random
                        // shoot node, from where it walks onto it.
                        if (currentTypeToMove == WaypointNodeType.Shoot)
                        {
                            PrepareShoot();
                        } else
                        {
                            MoveToNode(shootNodes, true);

                        }
                    }
                }
              
            }
            else if (State == MyriapodaState.RANGE_ATTACK && aimTarget != null)
            {
                RuntimeManager.StudioSystem.setParameterByName(_FMODMovementParamName, 0f);
                Vector3 direction = aimTarget.position - transform.position;
                var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90;
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.AngleAxis(angle, Vector3.forward), rotationSpeed * Time.deltaTime);
                
                // Flip sprite
                Vector3 scale = Vector3.one;
                scale.x = aimTarget.position.x > transform.position.x ? -1 : 1;
                _spriteRenderer.transform.localScale = scale;
                _spriteRenderer.transform.rotation = Quaternion.identity;
            } else if (State == MyriapodaState.FOLLOW)
            {
                if (!_destinationReached)
                {
                    RuntimeManager.StudioSystem.setParameterByName(_FMODMovementParamName, 1f);
                    MoveToDestination(.25f);

                    // The timer runs only while moving; if it expires inside a wall it stays
                    // negative and fires as soon as isInWall clears.
                    currentShootTime -= Time.deltaTime;
                    if (currentShootTime < 0 && !isInWall)
                    {
                        HandleShoot();
                    }
                }

               
            }
        }

        private void StartScream()
        {
            RuntimeManager.StudioSystem.setParameterByName(_FMODMovementParamName, 0f);
            _destinationReached = true;
            _rigidbody2D.velocity = Vector2.zero;
            State = MyriapodaState.SCREAM_OPENING;
            anim.SetTrigger("Opener");
            RuntimeManager.PlayOneShot(s_MyriaScream, transform.position);
            spitVFX.Play();
            foreach (var body in bodies)
            {
                body.SetScream(true);
            }
            tail.SetScream(true);
            isOpening = false;

            Effector.Instance.CamShake(screamTime, shakeStrength, shakeVibrato);
            Invoke("EndScream", screamTime);
        }

        private void EndScream()
        {
            spitVFX.Stop();
            foreach (var body in bodies)
            {
                body.SetScream(false);
            }
            tail.SetScream(false);
            PrepareShoot();
        }
        void PrepareShoot()
        {
            RuntimeManager.StudioSystem.setParameterByName(_FMODMovementParamName, 0f);
            if (_stunned) return;
            _destinationReached = true;
            _rigidbody2D.velocity = Vector2.zero;
            State = MyriapodaState.RANGE_ATTACK;
            // StartAttackCharge follows after LoadTime and RangeAttackDone after a further
            // timeBetweenAttacks + UnLoadTime; e.g. LoadTime 1, UnLoadTime 0.5 and the default 4
            // fire the attack at 1 s and resume movement at 5.5 s.
            myriapodaRangeAttack.Load();
            SetBodyMovements(false);
            Invoke("StartAttackCharge", myriapodaRangeAttack.LoadTime);
        }

        private void StartAttackCharge()
        {

            if (_stunned) return;
            Invoke("RangeAttackDone", timeBetweenAttacks + myriapodaRangeAttack.UnLoadTime);
            anim.SetTrigger("RangeAttack");
            myriapodaRangeAttack.StartUnload();
        }

        void SetBodyMovements(bool b)
        {
            for (int i = 0; i < bodies.Length; i++)
            {
                bodies[i].SetMovement(b);
            }   
        }

        public void SetAimTarget(Transform target)
        {
            aimTarget = target;
        }

        private void MoveToNode(WaypointNode[] nodes, bool useTeleportPoint)
        {
            if (usePhaseTwo)
            {
                return;
            }

            // nodes must be non-empty; int Random.Range excludes its upper bound, so any index
            // from 0 to Length-1 can be picked.
            WaypointNode randomWaypoint = nodes[UnityEngine.Random.Range(0, nodes.Length)];
            followTarget.transform.position = randomWaypoint.transform.position;
            // The type comes from nodes[0], not the chosen node, so every node in one array is
            // expected to share a type.
            currentTypeToMove = nodes[0].type;

            
            if (useTeleportPoint)
            {

                logic.SetCollidersActive(false);
                // The head lands at the node plus its offset while the target sits on the node, so
                // it then walks the offset before arriving.
                transform.position = (randomWaypoint.transform.position + (Vector3)randomWaypoint.teleportOffset);
                logic.SetCollidersActive(true);
            }
             
        }

        private void HandleShoot()
        {
            // Float Random.Range includes both bounds, so the next delay is anywhere from
            // minShootTime to maxShootTime.
            currentShootTime = UnityEngine.Random.Range(minShootTime, maxShootTime);
            PrepareShoot();
        }

        protected override void StunStart()
        {
            // No Stun on Boss
        }

        protected override void StunEnd()
        {
            // No Stun on Boss
        }

        protected override void RageModeStart()
        {
            // Rage Passive: All parts gets redish and glow
            foreach (MyriapodaBody body in bodies)
            {
                body.EnterRageMode();
            }
            tail.EnterRageMode();

            // Rage Passive: Projectile count increased to 5
            myriapodaRangeAttack.numberOfProjectiles = 5;

            // Rage Multipliers
            timeBetweenAttacks *= timeBetweenAttacksMultiply;
            // Each multiply compounds on the current value; with field defaults timeBetweenAttacks
            // goes 4 → 2, speed 2 → 2.8 and rotationSpeed 5 → 7.
            speed *= moveSpeedMultiply;
            rotationSpeed *= rotateSpeedMultiply;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.CompareTag("LevelElements"))
            {
                // Any collision with a LevelElements-tagged object marks the head as inside a
                // wall, which pauses FOLLOW shooting.
                isInWall = true;
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (collision.gameObject.CompareTag("LevelElements"))
            {
                isInWall = false;
            }
        }


        protected override void ApplyIndividualDifficultyScales()
        {
            // Subtracts timeBetweenAttacks/100 × AttackCooldownScale × EnemyLevel; e.g. 4 s with
            // scale 10 at level 2 loses 0.8 s, leaving 3.2 s.
            timeBetweenAttacks -= (abstractStageController == null) ? 0 : timeBetweenAttacks / 100f * abstractStageController.difficultyStats.AttackCooldownScale * abstractStageController.EnemyLevel;
        }
    }
}
