/*
 * Drives one node button on a map. SetActiveToGo either makes it a shaking, enlarged, selected
 * button that can be pressed, or returns it to a still, non-interactive one. Clicked plays the
 * click sound and passes the object's name to NextLevelCall, so the name identifies the chosen
 * node. The other setters change the icon, the background or the stored node type.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapElementButton : MonoBehaviour
{
    [SerializeField] Image icon;
    [SerializeField] Image backGround;

    [SerializeField] Sprite chooseableElement;
    [SerializeField] private MapElementButtonSound _buttonSound;

    private FlowNodeType.FlowNodeTypeEnum _nodeTypeEnum;

    public Action<string> NextLevelCall;

    private Button btn;

    public void Clicked()
    {
        Debug.Log(gameObject.name + " Clicked!");

        _buttonSound.PlayClickSound();
        // NextLevelCall must be assigned before the button is clicked.
        NextLevelCall(gameObject.name);
    }

    public void SetActiveToGo(bool on)
    {
        // The Button is fetched on first use and then reused.
        if (btn == null) btn = GetComponent<Button>();
        
        if(on)
        {
            print("active");
            // Shakes with strength 1 on x and y over a 3-second cycle that loops forever. Only
            // DOTween.Kill(transform) in the inactive branch stops it.
            transform.DOShakePosition(3, new Vector3(1, 1, 0), 3, 20).SetLoops(-1).SetEase(Ease.Unset);
            transform.localScale = Vector3.one * 1.2f;

            btn.enabled = true;
            btn.interactable = true;
            _buttonSound.IsActive(true);
            btn.Select();

            backGround.sprite = chooseableElement;

        }
        else
        {
            print("inactive");
            // The background keeps the chooseable sprite after deactivation unless SetBackground
            // replaces it.
            DOTween.Kill(transform);
            transform.localScale = Vector3.one;

            btn.enabled = false;
            btn.interactable = false;
            _buttonSound.IsActive(false);
        }


    }

    internal void SetType(FlowNodeType.FlowNodeTypeEnum flowNodeType, Sprite sprite)
    {
        icon.sprite = sprite;
        _nodeTypeEnum = flowNodeType;
    }

    public void SetIcon(Sprite sprite)
    {
        icon.sprite = sprite;
    }

    public void SetActiveIcon(bool value)
    {
        icon.enabled = value;
    }

    public void SetBackground(Sprite sprite)
    {
        backGround.sprite = sprite;
    }
}
