/*
 * Coordinates the boss as a whole. Start caches the child colliders and hands the player to the
 * head as aim target, and EnterFollowMode switches the head to chasing the player. Die ends the
 * run, hides DMGBox projectiles and lays out the death remains at the body parts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Boss.Myriapoda
{
    public class MyriapodaLogic : MonoBehaviour
    {
        [SerializeField] private MyriapodaHead head;
        [SerializeField] private Transform[] BodyParts;
        [SerializeField] private Transform[] deathRemains;
        private GameObject deathRemaindersHolder;
        private GameObject _player;

        Collider2D[] colliderChildren;
        
        private void Start()
        {
            // deathRemains needs at least one entry with a parent; that parent is the holder
            // activated in Die.
            deathRemaindersHolder = deathRemains[0].parent.gameObject;
            // Cached once; colliders on child objects inactive at Start are left out.
            colliderChildren = GetComponentsInChildren<Collider2D>();
            _player = PlayerBehaviour.Instance.gameObject;
            head.SetAimTarget(_player.transform);
        }

        public void EnterFollowMode()
        {
            CancelInvoke();
            head.State = MyriapodaState.FOLLOW;
            head.FollowTarget = _player.transform;
            head.usePhaseTwo = true;
        }

        public GameObject Player
        {
            get => _player;
            set => _player = value;
        }

        public void Die()
        {
            // CALL AbstractStageController.RunFinish()
            ((StageController) AbstractStageController.Instance).RunFinish();

            // DISABLE Projectiles
            var projectiles = FindObjectsOfType<Projectile>().Where(p => p.gameObject.CompareTag("DMGBox")).ToArray();
            foreach (var p in projectiles)
            {
                p.gameObject.SetActive(false);
            }

            deathRemains[0].position = BodyParts[0].transform.position;
            for (int i = 1; i < deathRemains.Length; i++)
            {
                // Wraps over BodyParts when there are more remains; e.g. 5 remains on 3 parts put
                // remains 1 to 4 on parts 1, 2, 0, 1.
                deathRemains[i].position = BodyParts[i % BodyParts.Length].position;
            }
            deathRemaindersHolder.SetActive(true);
        }


        public void SetCollidersActive(bool isActive)
        {
            for (int i = 0; i < colliderChildren.Length; i++)
            {
                colliderChildren[i].enabled = isActive;
            }

        }
        

        public void InstaKill_INSPECTORBUTTON()
        {
            GetComponent<BossMainHealth>().DecreaseHealth(5000);
        }
    }
}
