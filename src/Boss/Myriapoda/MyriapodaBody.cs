/*
 * Snaps one body segment onto a follow target each physics step and turns it smoothly toward its
 * direction of travel, while its sprite stays upright and flips to face the motion. The head
 * switches movement and the scream pose on and off.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Boss.Myriapoda
{
    public class MyriapodaBody : MonoBehaviour
    {
        // Components
        [SerializeField] private Animator anim;
        [SerializeField] private SpriteRenderer spriteRenderer;

        // Variables
        [SerializeField] private Transform followTarget;
        [SerializeField] private float animationFeetOffset = 0.5f;
        [SerializeField] private float rotationSpeed = 5f;


        private static readonly int FeetCycleOffset = Animator.StringToHash("FeetCycleOffset");

        /// <summary>
        /// Starts at the origin, so the first step measures its delta from (0,0,0).
        /// </summary>
        private Vector3 _lastPosition;
        private Transform _transform;
        private bool moving = true;

        // Start is called before the first frame update
        private void Start()
        {
            _transform = transform;
            anim?.SetFloat(FeetCycleOffset, animationFeetOffset);
        }

        private void FixedUpdate()
        {
            if (moving)
            {
                var position = followTarget.position;
                var delta = position - _lastPosition;
                // Ignores moves shorter than about 0.032 units (√.001), so a nearly still target
                // leaves rotation and flip unchanged.
                if (delta.sqrMagnitude > .001f)
                {
                    _transform.position = position;

                    // The +90° offset turns the local down axis toward the movement, matching the
                    // head, which travels along -transform.up.
                    var angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg + 90;
                    transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.AngleAxis(angle, Vector3.forward), rotationSpeed*Time.deltaTime);

                    _lastPosition = position;

                    // Flip sprite
                    spriteRenderer.flipX = delta.x > 0;
                    spriteRenderer.transform.rotation = Quaternion.identity;
                }
            }
        }

        public void SetScream(bool isActive)
        {
            anim.SetBool("isOpener", isActive);
        }

        public void SetMovement(bool b)
        {
            moving = b;
        }

        public void EnterRageMode()
        {
            Debug.Log("Enter RageMode");
            // Renderer.material gives this renderer its own instance, so the blend changes only
            // this segment.
            Material mat = spriteRenderer.material;
            if (mat != null)
            {
                mat.SetFloat("_ColorRampBlend", .3f);
            }else
            { 
                Debug.LogError("EnterRageMode: No Material found!");
            }
        }
    }
}
