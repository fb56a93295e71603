/*
 * Starts the assigned emitter when this object's 2D collider begins touching an object tagged
 * LevelElements, and stops it when such a contact ends.
 */
using FMODUnity;
using UnityEngine;

public class FMODGroundCheck : MonoBehaviour
{
   [SerializeField] private StudioEventEmitter _emitter;

   private void OnCollisionEnter2D(Collision2D collision)
   {
      if(collision.gameObject.CompareTag("LevelElements"))
      {
         _emitter?.Play();
      }
   }

   private void OnCollisionExit2D(Collision2D collision)
   {
      if(collision.gameObject.CompareTag("LevelElements"))
      { 
         _emitter?.Stop();
      }
   }
}
