using UnityEngine;

namespace AlvoLio.Audio
{
    /// <summary>
    /// Plays UI sound clips through one audio source.
    /// </summary>
    public class LANRIRIA_AudioManager : MonoBehaviour
    {
        public static LANRIRIA_AudioManager Instance;

        [SerializeField] private AudioSource audioSource;

        private void Awake()
        {
            Instance = this;
        }

        public void PlaySound(AudioClip clip)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
