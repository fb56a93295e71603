/*
 * Catches any object tagged Ball entering this trigger, stops it and moves it back to the respawn
 * point.
 */
using UnityEngine;

public class BallBorders : MonoBehaviour
{
   [SerializeField] private Transform _respawnPos;
   private void OnTriggerEnter2D(Collider2D collision)
   {
      if (collision.CompareTag("Ball"))
      {
         Transform trans = collision.transform;
         trans.GetComponent<Ball>().SetVelocity(Vector2.zero);
         trans.transform.position = _respawnPos.position;
      }
   }
}
