/*
 * Runs a panel for inserting chips into a ball. Opening it shows the selected ball's name and
 * icon, sizes the chip slots to the ball's maximum, links every slot to the ball and deposits and
 * equips the ball's existing chips. Closing it refreshes the ball's mini slot view with its
 * maximum and placed chip counts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class InsertWindow : MonoBehaviour
{
    public static InsertWindow instance;
    [SerializeField] private Image icon;
    [SerializeField] private InventoryContainer ballChipContainer;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private GameObject panel; 

    private InventoryAbstractItem _ball;


    private void Awake()
    {
        // Each new window replaces the static instance.
        instance = this;
    }

    private void Start()
    {
        panel.SetActive(false);
    }

    public void SetUpBallStats(InventoryAbstractItem ball)
    {
        _ball = ball;
        nameText.text = ball.ItemName;
        icon.gameObject.SetActive(true);
        icon.sprite = InventoryController.instance.GetBallIcon(ball.ID);

        // Slots are created for the ball's maximum chip count and each one receives the ball
        // reference.
        ballChipContainer.Init(InventoryController.instance.GetMaxBallChipCount(ball.ID));
        for (int i = 0; i < ballChipContainer.Slots.Count; i++)
        {
            ((InventoryBallChipSlot)ballChipContainer.Slots[i]).Ball = ball;
        }
        List<InventoryBallChip> chips = InventoryController.instance.InitBallChipsForBall(ball.ID);
        // Chip i goes into slot i, so the chip count must not exceed the slot count.
        for (int i = 0; i < chips.Count; i++)
        {
            ballChipContainer.Slots[i].DepositItemOnSlot(chips[i]);
            chips[i].Equip();
        }
        StartCoroutine(DelayedSelect());
    }
    IEnumerator DelayedSelect()
    {
        // Selection waits until the end of the frame in which the slots were filled, and needs at
        // least one slot.
        yield return new WaitForEndOfFrame();
        ballChipContainer.Slots[0].Select();
    }

    public void SetWindow(bool open)
    {
        panel.SetActive(open);
        if (open == true)
        {
            SetUpBallStats(InventoryInputHandler.instance.selectedItem);
        }
        else
        {
            // Closing before any ball was shown skips the refresh.
            if (_ball != null)
            {
                _ball.GetComponentInChildren<MiniChipSlotsView>()?.Init(InventoryController.instance.GetMaxBallChipCount(_ball.ID),
                    InventoryController.instance.GetCurrentPlacedBallChipCount(_ball.ID));
            }
        }
    }

    public bool GetOpen()
    {
        return panel.activeSelf;
    }

}
