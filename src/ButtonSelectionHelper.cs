/*
 * Keeps some UI element selected for keyboard and gamepad navigation. Every 0.1 s it checks the
 * EventSystem's current selection. If nothing usable is selected, it picks the first active,
 * interactable entry in an inspector-ordered priority list. If none of those qualify, it falls
 * back to the first qualifying selectable Unity knows of.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class ButtonSelectionHelper : MonoBehaviour
{
    [SerializeField] Selectable[] selectRanking;

    // Start is called before the first frame update
    void Start()
    {
        //add this to canvas
        InvokeRepeating("SelectIfNotSelected", 0f, 0.1f);
    }

    public void SelectIfNotSelected()
    {
        // Returns early when there is no EventSystem, or when the current selection is still
        // active in the hierarchy and interactable.
        if (EventSystem.current == null || (EventSystem.current.currentSelectedGameObject != null
                                          && EventSystem.current.currentSelectedGameObject.activeInHierarchy
                                          && EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().interactable))
            return;
        for (int i = 0; i < selectRanking.Length; i++)
        {
            if (selectRanking[i].gameObject != null && selectRanking[i].gameObject.activeInHierarchy && selectRanking[i].interactable)
            {
                EventSystem.current.SetSelectedGameObject(selectRanking[i].gameObject);
                return;
            }
        }
        // This fallback only runs when no ranked entry qualifies, which includes the case of an
        // empty ranking.
        Selectable[] selectables = Selectable.allSelectablesArray;
        for (int i = 0; i < selectables.Length; i++)
        {
            if (selectables[i].gameObject != null && selectables[i].gameObject.activeInHierarchy && selectables[i].interactable)
            {
                EventSystem.current.SetSelectedGameObject(selectables[i].gameObject);
                return;
            }
        }
    }
}
