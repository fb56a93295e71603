/*
 * Resets every ball the stage controller reports to this object's position. Any active stuck
 * behaviour on a ball is first cancelled, chosen by a substring of its GameObject name. Then all
 * balls except those whose name contains "Wrapper" are moved here with zero velocity.
 */
using UnityEngine;

public class BallSpawn : MonoBehaviour
{
    public void Spawn()
    {
        Ball[] balls = AbstractStageController.Instance.GetBallInstances();
        for (int i = 0; i < balls.Length; i++)
        {
            //Stop Stuck Ball from during Stuck
            if (balls[i].name.Contains("WallCanon"))
            {
                // The checks run in order and exclude each other, so a name matching several
                // keywords only gets the first cancel. The matched component must exist in the
                // ball's children, or GetComponentInChildren returns null and the call throws.
                balls[i].GetComponentInChildren<WallCanon>().CancleCanon();
            }
            else if (balls[i].name.Contains("Axe"))
            {
                balls[i].GetComponentInChildren<AxeDmg>().CancleStuck();
            }
            else if (balls[i].name.Contains("Bite"))
            {
                balls[i].GetComponentInChildren<BiteDmg>().StopBite();
            }
            else if (balls[i].name.Contains("Nano") && !balls[i].name.Contains("Nano Particle"))
            {
                balls[i].GetComponentInChildren<NanoSplit>().CancelSplit();
            }
            else if (balls[i].name.Contains("Saw"))
            {
                balls[i].GetComponentInChildren<SawDmg>().CancleSaw();
            }

            if (!balls[i].name.Contains("Wrapper")) // wrapper does not get a reset, because hes respawns at the same place where he kicked the ball away
            {
                balls[i].transform.position = transform.position;
                balls[i].RBody.velocity = Vector2.zero;
            }
        }
    }
}
