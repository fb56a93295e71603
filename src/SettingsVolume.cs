/*
 * Links a slider to an FMOD VCA that Awake looks up by path. Init sets both the slider and the
 * VCA, SetVolume sets only the VCA, so Init must follow Awake.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class SettingsVolume : MonoBehaviour
{
    [SerializeField]
    private string VCAPath;

    [SerializeField]
    private Slider slider;

    VCA vca;

    public float VolumeValue => slider.value;

    protected void Awake()
    {
        vca = RuntimeManager.GetVCA(VCAPath);
    }
    public virtual void Init(float value)
    {
        slider.value = value;
        vca.setVolume(value);
    }

    public virtual void SetVolume(float value)
    {
        vca.setVolume(value);
    }
}
