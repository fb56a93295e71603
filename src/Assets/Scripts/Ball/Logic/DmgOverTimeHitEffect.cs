/*
 * Applies damage over time to enemies the ball hits, as a ball chip. Each enemy hit adds or
 * refreshes an entry that holds a number of remaining ticks. A repeating Tick sets a flag. Update
 * then works through the list one entry per frame: it deals damage, moves and plays the particle
 * effect, and plays the sound. When the pass ends, it removes entries that have no ticks left. The
 * list, the flag and the index cursor are shared state between the hit handler, Tick and Update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Ball.Logic
{
    using FMODUnity;

    public class DmgOverTimeHitEffect : BallChip
    {
        public static string Burn_Text = "Burn";

        [Header("Effect Settings")]
        [SerializeField]
        private bool useBallEffectStats;
        [SerializeField]
        private float tickRate;
        [SerializeField]
        private int dmgPerTick = 1, ticksPerHit;
        [SerializeField]
        private ParticleSystem dmgEffect;


        [SerializeField]
        private EventReference _fireHitSound;

        /// <summary>
        /// Holds at most one entry per Health, because Contains and IndexOf use
        /// TickHealthTuple.Equals, which matches entries by their health reference.
        /// </summary>
        private List<TickHealthTuple> effectedEnemies = new List<TickHealthTuple>();

        /// <summary>
        /// Set by Tick and cleared by Update once a pass over the whole list has finished.
        /// </summary>
        private bool applyDmg;
        /// <summary>
        /// Cursor into effectedEnemies for the current pass. It advances by one entry per frame.
        /// </summary>
        private int index;

        public override void Setup()
        {
            index = 0;

            // Cancelling first keeps a repeated Setup from stacking a second repeating Tick. The
            // zero delay makes the first tick fire right away.
            CancelInvoke();
            InvokeRepeating(nameof(Tick), 0, tickRate);

            if (useBallEffectStats)
            {
                dmgPerTick = MyBall.Stats.StatValues[MyBall.Stats.StatNames.IndexOf("dot")];
            }
            // The chip's own stat list is read after the ball stats, so a "dot" entry here
            // replaces any value taken from the ball.
            int v = StatNames.IndexOf("dot");
            if (v >= 0) dmgPerTick = StatValues[v];
        }

        public override void ActionBind()
        {
            MyBall.EnemyHit += OnEnemyHit;
        }

        public override void ActionUnBind()
        {
            MyBall.EnemyHit -= OnEnemyHit;
        }

        /// <summary>
        /// With three entries, one Tick gives three frames that each damage one enemy, and a fourth
        /// frame that cleans the list and resets the cursor.
        /// </summary>
        void Update()
        {
            if (applyDmg)
            {
                if (index < effectedEnemies.Count)
                {
                    if (effectedEnemies[index].health != null)
                    {
                        // Damage comes before the decrement, so an entry created with ticksPerHit
                        // 3 is damaged on three passes and removed at the end of the third.
                        effectedEnemies[index].health.DecreaseHealth(dmgPerTick);
                        effectedEnemies[index].ticksLeft--;
                        dmgEffect.transform.position = effectedEnemies[index].health.gameObject.transform.position;
                        dmgEffect.Play();
                        PlayDmgTickSound(effectedEnemies[index].health.gameObject);
                    }
                    else
                    {
                        // An enemy whose Health has been destroyed compares equal to null in
                        // Unity. Its count is zeroed so that CleanList drops it.
                        effectedEnemies[index].ticksLeft = 0;
                    }
                    index++;
                }
                else
                {
                    applyDmg = false;
                    CleanList();
                    index = 0;
                }
            }
        }

        private void CleanList()
        {
            // Walking backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int i = effectedEnemies.Count - 1; i >= 0; i--)
            {
                if (effectedEnemies[i].ticksLeft <= 0)
                {
                    effectedEnemies.RemoveAt(i);
                }
            }
        }

        void Tick()
        {
            applyDmg = true;
        }

        private void OnEnemyHit(Health health)
        {
            var hhTuple = new TickHealthTuple(ticksPerHit, health);
            // A new tuple equals an existing one when it has the same Health, so a repeat hit
            // lands in the else branch.
            if (!effectedEnemies.Contains(hhTuple))
            {
                effectedEnemies.Add(hhTuple);
                DmgTextHandler.instance.DropText(Burn_Text, health.transform.position);
                PlayDmgTickSound(health.gameObject);
            }
            else
            {
                // A repeat hit resets the remaining ticks to the full count instead of adding a
                // second entry. The burn text and sound play only on the first hit.
                effectedEnemies[effectedEnemies.IndexOf(hhTuple)].ticksLeft = ticksPerHit;
            }
        }

        private void PlayDmgTickSound(GameObject gameobject)
        {
            if (_fireHitSound.IsNull) return;
            RuntimeManager.PlayOneShotAttached(_fireHitSound, gameobject);
        }
    }
}
