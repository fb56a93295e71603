/*
 * Each physics step, moves this object onto a followed transform, eases its rotation toward the
 * direction of travel, and keeps its sprite upright and facing the target's parent; public methods
 * toggle an animator flag and set a shader blend for rage mode.
 */
using UnityEngine;

namespace Boss.Myriapoda {
    public class MyriapodaTail : MonoBehaviour {
        [SerializeField] private float rotationSpeed = 1.5f;

        [SerializeField] SpriteRenderer spriteRenderer;
        [SerializeField] private Animator anim;
        [SerializeField] private Transform followTarget;

        private Vector3 _lastPosition;

        private Transform _transform;

        void Start() {
            _transform = transform;
        }

        void FixedUpdate() {
            var currentPos = followTarget.position;
            var direction = currentPos - _lastPosition;

            // Squared threshold: movement under about 0.0316 units per step is ignored, freezing
            // position, rotation and flip.
            if (direction.sqrMagnitude > 0.001f) {
                _transform.position = currentPos;
                // Atan2 measures from +x, so moving straight up gives 90 + 90 = 180 degrees.
                var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90f;
                // With a 0.02 step, t = 1.5 × 0.02 = 0.03.
                transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.AngleAxis(angle, Vector3.forward), rotationSpeed * Time.deltaTime);
                _lastPosition = currentPos;

                spriteRenderer.flipX = followTarget.parent.transform.position.x > transform.position.x;
                // Reset after rotating so the sprite never tilts.
                spriteRenderer.transform.rotation = Quaternion.identity;
            }

        }

        public void SetScream(bool isActive) {
            anim.SetBool("isOpener", isActive);
        }

        public void EnterRageMode() {
            Debug.Log("Enter RageMode");
            var material = spriteRenderer.material;

            if (material != null) {
                material.SetFloat("_ColorRampBlend", .3f);
            } else {
                Debug.LogError("EnterRageMode: No Material found!");
            }
        }
    }
}
