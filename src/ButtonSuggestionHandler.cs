/*
 * Shows or hides on-screen control hints for inventory actions by toggling each ControlTipp's
 * GameObject, called by other code through the static instance. The quick-merge hint also follows
 * InventoryInputHandler's moving-item event, so it shows only while merging is allowed and no item
 * is moving.
 */
using UnityEngine;

public class ButtonSuggestionHandler : MonoBehaviour
{
    public static ButtonSuggestionHandler instance;

    [SerializeField] private ControlTipp remove;
    [SerializeField] private ControlTipp accept;
    [SerializeField] private ControlTipp cancel;
    [SerializeField] private ControlTipp move;
    [SerializeField] private ControlTipp insert;
    [SerializeField] private ControlTipp quickmerge;
    [SerializeField] private ControlTipp quickequip;
    [SerializeField] private ControlTipp extrude;

    private bool isMovingItem;

    private bool canQuickMerge;

    private bool started;

    void Awake()
    {
        // Only the first instance to wake is kept; later ones leave the static reference
        // unchanged.
        if(instance == null)
        {
            instance = this;
        }
    }

    void Start()
    {
        InventoryInputHandler.instance.movingItemChanged += SetMovingItem;
        started = true;
    }

    void OnEnable()
    {
        // OnEnable runs before Start on first enable, so this check stops a double subscription
        // then.
        if (started)
        {
            InventoryInputHandler.instance.movingItemChanged += SetMovingItem;
        }
    }

    void OnDisable()
    {
        InventoryInputHandler.instance.movingItemChanged -= SetMovingItem;
    }

    #region Set switches

    private void SetMovingItem(InventoryAbstractItem item)
    {
        // A null item means the move ended, which can reveal a merge hint recorded meanwhile.
        isMovingItem = item != null;

        quickmerge.gameObject.SetActive(canQuickMerge && !isMovingItem);
    }

    public void MoveRemove(bool value)
    {
        move.gameObject.SetActive(value);
        remove.gameObject.SetActive(value);
    }

    public void AcceptCancel(bool value)
    {
        accept.gameObject.SetActive(value);
        cancel.gameObject.SetActive(value);
    }

    public void ActivateRemove(bool value)
    {
        remove.gameObject.SetActive(value);
    }

    public void ActivateAccept(bool value)
    {
        accept.gameObject.SetActive(value);
    }

    public void ActivateCancel(bool value)
    {
        cancel.gameObject.SetActive(value);
    }

    public void ActivateMove(bool value)
    {
        move.gameObject.SetActive(value);
    }

    public void ActivateInsert(bool value)
    {
        insert.gameObject.SetActive(value);
    }

    public void ActivateQuickMerge(bool value)
    {
        canQuickMerge = value;

        // While moving, the flag is only stored: ActivateQuickMerge(true) leaves the hint hidden
        // until SetMovingItem(null) shows it.
        if (!isMovingItem)
        {
            quickmerge.gameObject.SetActive(canQuickMerge && !isMovingItem);
        }
    }

    public void ActivateQuickEquip(bool value)
    {
        quickequip.gameObject.SetActive(value);
    }

    public void ActivateExtrude(bool value)
    {
        extrude.gameObject.SetActive(value);
    }
    #endregion



}
