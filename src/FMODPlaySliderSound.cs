/*
 * Sounds for a UI slider. A tick event plays whenever the value moves to a different tenth and
 * passes the value times ten as a parameter. A highlight sound plays on pointer hover or
 * selection. Nothing here subscribes PlayEventWithSliderValue, so it runs only when other code or
 * an inspector event calls it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FMODUnity;

public class FMODPlaySliderSound : MonoBehaviour, IPointerEnterHandler, ISelectHandler
{
    [SerializeField] EventReference _sliderSound;
    [SerializeField] EventReference _highlightSound;
    [SerializeField] string _parameter = "UI_Slider_Value";
    [SerializeField] Slider _slider;
    private float _previousValue;

    private void Start()
    {
        if(_slider == null)
        {
            _slider = GetComponent<Slider>();
        }

        // Rounds to the nearest tenth. For example, 0.46 becomes 4.6, rounds to 5, and is stored
        // as 0.5.
        _previousValue = Mathf.Round(_slider.value * 10f) * 0.1f;
    }

    public void PlayEventWithSliderValue()
    {
        // Snaps the slider itself to tenths, so it can only rest on values such as 0.4 or 0.5.
        _slider.value = Mathf.Round(_slider.value * 10f) * 0.1f;

        // The 0.0999 threshold lets a one-tenth step pass even when float error makes the
        // difference slightly under 0.1. For example, from 0.5 a move to 0.54 snaps back to 0.5
        // with no sound, while 0.56 snaps to 0.6 and plays.
        if (Mathf.Abs(_slider.value - _previousValue) < 0.0999)
        {
            return;
        }

        var instance = RuntimeManager.CreateInstance(_sliderSound);
        // For a value of 0.6 this sends 6.
        instance.setParameterByName(_parameter, _slider.value * 10f);
        instance.start();
        instance.release();

        // The last value that played becomes the reference for the next tenth-step check.
        _previousValue = _slider.value;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Plays at the world origin rather than at the slider.
        RuntimeManager.PlayOneShot(_highlightSound, new Vector3());
    }

    public void OnSelect(BaseEventData eventData)
    {
        RuntimeManager.PlayOneShot(_highlightSound, new Vector3());
    }
}
