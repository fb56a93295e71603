// Stand-in for Cinemachine (2.x): virtual camera and noise component; plain, values kept.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5f };
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        // The pipeline components are looked up on this object and its children.
        public T GetCinemachineComponent<T>() where T : Component => GetComponentInChildren<T>();
    }

    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }
}
