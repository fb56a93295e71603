/*
 * Plays a configured clip through the shared audio manager when the pointer is pressed on this UI
 * element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using AlvoLio.Audio;

namespace AlvoLio.UI
{
    public class LANRIRIA_ButtonSoundScript : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
    {
        [SerializeField] private AudioClip clip;

        public void OnPointerEnter(PointerEventData ped)
        {
        }
		
		public void OnPointerDown(PointerEventData ped)
		{ 
            // Plays nothing when no manager instance exists.
            LANRIRIA_AudioManager.Instance?.PlaySound(clip);
		}
    }
}
