/*
 * Gives the player one extra life. On the before-death event it triggers the "dies" animation,
 * restores health by the count stat and plays a sound. Two seconds later it strips bonus-life
 * chips from the saved run and deactivates itself. The handler unsubscribes itself, and the used
 * flag blocks a second run.
 */
using Databox; // for loading character chips
using FMODUnity; // FMOD namespace must be added to access stuff like RuntimeManager
using System.Collections.Generic;
using UnityEngine;

public class BonusLifeChip : CharChip
{
    [SerializeField] DataboxObject runSave;

    [SerializeField] private int bonusHp;

    [SerializeField] private EventReference _bonusLifeSound;

    private bool used = false;

    private Animator anim;

    void Start()
    {
        int countStatIndex = StatNames.IndexOf("count");
        if (countStatIndex >= 0)
        {
            // When present, the count stat overrides the serialized bonusHp.
            this.bonusHp = this.StatValues[countStatIndex];
        }

        PlayerHealth.OnPlayerBeforeDeath += PreventPlayerDeathAnimation;

        anim = GetComponentInChildren<Animator>();
    }

    void OnDisable()
    {
        // Also unsubscribes if the chip is disabled before it was ever used.
        PlayerHealth.OnPlayerBeforeDeath -= PreventPlayerDeathAnimation;
    }

    private void PreventPlayerDeathAnimation()
    {
        if (used) return;

        used = true;

        PlayerHealth.OnPlayerBeforeDeath -= PreventPlayerDeathAnimation;

        // Fetches the Animator again at the moment of use instead of relying on the one cached in
        // Start.
        anim = GetComponentInChildren<Animator>();

        anim.SetTrigger("dies");

        PlayerBehaviour.Instance.GetComponent<PlayerHealth>().IncreaseHealth(bonusHp);
        RuntimeManager.PlayOneShotAttached(_bonusLifeSound, PlayerBehaviour.Instance.gameObject);
        // Calls Deactivation by name after two seconds.
        Invoke("Deactivation", 2f);
    }

    private void Deactivation()
    {
        var chipSlots = runSave.GetData<StringListType>(
                DataTable_KEYS.Game.TableName,
                DataTable_KEYS.Character.EntryName,
                DataTable_KEYS.Character._Chips
                ).Value;

        var newChipSlots = new List<string>();
        Debug.Log("Picking new charchips");
        // Rebuilds the chip id list, dropping every id whose chip entry is named "c_bonuslife" and
        // deleting that entry from the chips table; the remaining ids keep their order.
        for (int i = 0; i < chipSlots.Count; i++)
        {
            // get id name with chip
            string name = runSave.GetData<StringType>(
                DataTable_KEYS.Chips.TableName,
                chipSlots[i],
                DataTable_KEYS.Chips.Chip._Name
                ).Value;
            Debug.Log("id: " + chipSlots[i] + " name: " + name);
            if (name == "c_bonuslife")
            {
                runSave.RemoveEntry(DataTable_KEYS.Chips.TableName, chipSlots[i]);

            }
            else
            {
                newChipSlots.Add(chipSlots[i]);
            }
        }
        runSave.SetData<StringListType>(
            DataTable_KEYS.Game.TableName,
            DataTable_KEYS.Character.EntryName,
            DataTable_KEYS.Character._Chips,
            new StringListType(newChipSlots)
            );
        // The object is deactivated and then the run save is written, both in the same call.
        gameObject.SetActive(false);
        runSave.SaveDatabase();
    }
}
