/*
 * Mirrors the ball's damage mode into the animator's DMG bool, setting it on entering and clearing
 * it on leaving.
 */
using UnityEngine;

public class BananaAnim : MonoBehaviour
{
    [SerializeField] private Ball ball;
    [SerializeField] private Animator anim;

    void Start()
    {
        ball.EnterDmgMode += Enter;
        ball.LeaveDmgMode += Leave;
    }

    void Update()
    {

    }

    private void Enter()
    {
        anim.SetBool("DMG", true);
    }

    private void Leave()
    {
        anim.SetBool("DMG", false);
    }
}
