/*
 * Advances the attached Animator by firing its "Next" trigger about every two seconds of game
 * time.
 */
using UnityEngine;

public class Demo_Boxer : MonoBehaviour
{
    private Animator animator;
    private float next_animation_timer = 2f;

    private void Start()
    {
        animator = GetComponent<Animator>();    
    }

    private void Update()
    {
        if(next_animation_timer < Time.time)
        {
            animator.SetTrigger("Next");
            // The next deadline counts from this frame, so any lateness carries forward rather
            // than being caught up.
            next_animation_timer = Time.time + 2f;
        }
    }
}
