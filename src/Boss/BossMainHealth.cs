/*
 * Tracks a boss's hit points, which Start scales once by stage difficulty, and fires each
 * configured threshold event at most once as health falls. Every change reports the health
 * fraction through hpPercentChange. Damage also shakes the camera and calls Die at zero, which
 * runs deathAction and, when isDeathDestory is set, destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Boss
{
    public class BossMainHealth : Health
    {
        [SerializeField]
        GameObject mainGameObject;

        [SerializeField]
        bool isDeathDestory = true;
        /// <summary>
        /// Paired by index with hpEvents, so both arrays need the same length; Start only logs a
        /// mismatch.
        /// </summary>
        [SerializeField]
        private float[] percentEventThreshold;
        [SerializeField]
        private UnityEvent[] hpEvents;
        [SerializeField]
        private UnityEvent<float> hpPercentChange;
        public Action deathAction;
        public Action spawnAction;

        private int lastEventIndex = -1;
        public int maxHP = 10;
        private int _currentHP;

        private bool alive;

        public override bool IsAlive
        {
            get
            {
                return _currentHP > 0;
            }
        }

        void OnEnable(){
            spawnAction?.Invoke();
        }

        void Start(){
            var abstractStageController = AbstractStageController.Instance;
            // Adds maxHP/100 × HpScale × EnemyLevel², truncated to int; e.g. 10 HP with scale 5 at
            // level 2 adds 2, giving 12.
            maxHP += (abstractStageController == null) ? 0 : (int)(maxHP / 100f * abstractStageController.difficultyStats.HpScale * (abstractStageController.EnemyLevel * abstractStageController.EnemyLevel));

            _currentHP = maxHP;
            if (percentEventThreshold.Length != hpEvents.Length)
            {
                Debug.LogError("Arrays have different length");
            }
        }

        public override void IncreaseHealth(int value)
        {

            _currentHP = Mathf.Clamp(_currentHP + value, 0, maxHP);
            hpPercentChange.Invoke((float)_currentHP / maxHP);

        }

        public override void DecreaseHealth(int value, bool hitEffects = true)
        {
            if (value <= 0)
            {
                return;
            }

            _currentHP = Mathf.Clamp(_currentHP - value, 0, maxHP);
            hpPercentChange.Invoke((float)_currentHP / maxHP);
            // Scans forward from the last fired index: with maxHP 100 and thresholds [0.75, 0.5],
            // a drop to 40 fires both and sets lastEventIndex to 1. Thresholds need descending
            // order, since an index skipped before a later one fires is never revisited.
            for (int i = lastEventIndex + 1; i < hpEvents.Length; i++)
            {
                if (percentEventThreshold[i] * maxHP >= _currentHP)
                {
                    hpEvents[i]?.Invoke();
                    lastEventIndex = i;
                }
            }

            if (hitEffects)
            {
                // Call cam shake
                Effector.Instance.CamShake(0.15f, 6f, 6f);
            }
            
            if (_currentHP <= 0)
            {
                Die();
            }
        }

        public override void DecreaseHealth(int value, Vector3 direction, float power, bool hitEffects = true)
        {
            // Direction, power and the hitEffects flag are ignored, so the camera always shakes.
            DecreaseHealth(value, true);
            //cheap fix for boss knockback which would break finale
        }

        public override void DecreaseHealth(int value,bool isCriticalHit, bool hitEffects)
        {
            DecreaseHealth(value, true);
        }

        public override void Die()
        {
            deathAction?.Invoke();
            if (isDeathDestory)
            {
                Destroy(gameObject);
            }
        }

        public override GameObject GetMainObject()
        {
            return mainGameObject;
        }

        
    }
}
