using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One equipped-ball panel: a ball slot and, while it holds a ball, one chip slot per chip the
/// ball can carry, filled with the chips saved on it.
/// </summary>
public class InventoryBallStats : MonoBehaviour
{
    [SerializeField] private InventorySlot ballSlot;
    [SerializeField] private InventoryBallChipSlot chipSlotPrefab;
    [SerializeField] private Transform chipSlotParent;

    private readonly List<InventoryBallChipSlot> chipSlots = new List<InventoryBallChipSlot>();
    private InventoryContainer container;

    public void Init()
    {
        container = GetComponentInParent<InventoryContainer>();
        ballSlot.SlotType = InventorySlotType.BALL;
        ballSlot.InventoryContainerParent = container;
        ballSlot.OnItemDeposit -= BallChanged;
        ballSlot.OnItemDeposit += BallChanged;
    }

    /// <summary>
    /// Places a freshly built, already saved ball; the chip slots follow through BallChanged.
    /// </summary>
    public void SetBall(InventoryBall ball)
    {
        ball.Deposit(ballSlot.transform, ballSlot);
        ball.Equip();
    }

    private void OnDestroy()
    {
        if (ballSlot != null)
        {
            ballSlot.OnItemDeposit -= BallChanged;
        }
    }

    /// <summary>
    /// Rebuilds the chip slots whenever the ball slot gets a new ball or is emptied.
    /// </summary>
    private void BallChanged(InventoryAbstractItem ball)
    {
        foreach (InventoryBallChipSlot slot in chipSlots)
        {
            if (slot != null)
            {
                slot.gameObject.SetActive(false);
                Destroy(slot.gameObject);
            }
        }
        chipSlots.Clear();

        InventoryController controller = InventoryController.instance;
        if (ball == null || controller == null)
        {
            return;
        }
        Transform parent = chipSlotParent != null ? chipSlotParent : transform;
        int maxChips = controller.GetMaxBallChipCount(ball.ID);
        for (int i = 0; i < maxChips; i++)
        {
            InventoryBallChipSlot slot = Instantiate(chipSlotPrefab, parent);
            slot.SlotType = InventorySlotType.BALL_CHIP;
            slot.InventoryContainerParent = container;
            slot.Ball = ball;
            chipSlots.Add(slot);
        }

        List<InventoryBallChip> chips = controller.InitBallChipsForBall(ball.ID);
        for (int i = 0; i < chips.Count; i++)
        {
            if (i < chipSlots.Count)
            {
                // Already saved on the ball: placed without touching the save, marked equipped.
                chips[i].Deposit(chipSlots[i].transform, chipSlots[i]);
                chips[i].IsEquipped = true;
            }
            else
            {
                Destroy(chips[i].gameObject);
            }
        }
    }
}
