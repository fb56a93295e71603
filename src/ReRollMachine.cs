/*
 * A lever that spends coins to re-roll the linked vending machines. If the stage controller has at
 * least the current cost, it plays the lever sound and animation, deducts the coins, saves, raises
 * the next cost and asks the shop handler for a new item for each machine. Otherwise it plays the
 * no-money sound. Update writes the current cost to the label every frame.
 */
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class ReRollMachine : MonoBehaviour
{
    [SerializeField] private VendingMachine[] vendingMachines;
    [SerializeField] int reRollCost;
    [SerializeField] int addAmount;
    [SerializeField] TMP_Text costText;
    [SerializeField] Animator anim;
    [SerializeField] FMODUnity.EventReference _leverSound;
    [SerializeField] FMODUnity.EventReference _noMoneySound;
    
    public void ReRoll()
    {
        // Having exactly the cost in coins is enough.
        if(((StageController)AbstractStageController.Instance).Coins >= reRollCost)
        {
          FMODUnity.RuntimeManager.PlayOneShot(_leverSound, transform.position);
          anim.SetTrigger("Pull");
          ((StageController)AbstractStageController.Instance).AddCoins(-reRollCost);
          ((StageController)AbstractStageController.Instance).Save();
          // The cost grows linearly; with a cost of 10 and addAmount 5, successive rolls cost 10,
          // 15 and 20.
          reRollCost += addAmount;

          foreach (var item in vendingMachines)
          {
              ShopHandler.instance.GiveMeAItem(item);
              }
        }
        else
        {
          FMODUnity.RuntimeManager.PlayOneShot(_noMoneySound, transform.position);
        }
    }
    void Update()
    {
        costText.text = reRollCost.ToString();
    }
}
