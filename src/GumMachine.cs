/*
 * Runs a capsule vending machine that spends gum coins to unlock random locked items. Start loads
 * the coins and the three locked-item lists from gameSave, shuffles them into one queue and spawns
 * capsules from it over time. ShakeCapsules, SwirlStart, SwirlEnd and BuyCapsule form a timed
 * chain: it picks the capsule nearest the machine, unlocks and saves its item, releases the
 * capsule and spawns a replacement. Picking the capsule up plays the reveal and re-arms the
 * machine. canTriggerBuy blocks a new pull until the current one ends, and cost is recomputed from
 * how many items remain.
 */
using System.Collections.Generic;
using System.Linq;
using Databox;
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;

public class GumMachine : MonoBehaviour
{
    /// <summary>
    /// maxCapsulesSpawn is how many capsules spawn at Start. After that, each purchase spawns one
    /// replacement while items remain.
    /// </summary>
    [Header("Spawn")]
    [SerializeField] private int maxCapsulesSpawn = 30;
    [SerializeField] private float spawnDelay = 0.5f;

    [Header("Shake")]
    [SerializeField] private float swirlDuration = 5;
    [SerializeField] private float buyAfterSwirlDelay = 1;
    [SerializeField] private float capsuleShakeForce = 8;
    [SerializeField] private float capsuleTorque = 1;
    [Space]
    [SerializeField] private float shakeDelay = 0.15f;
    [SerializeField] private float shakeDuration = 0.15f;
    [SerializeField] private float shakeStrength = 1;
    [SerializeField] private int shakeVibrato = 10;
    [SerializeField] private float shakeRandomness = 90;

    [Header("Locked Items")]
    private List<string> allItems;
    /// <summary>
    /// Holds the items sitting in the machine as capsules. Together with allItems it makes up every
    /// item still to unlock, which is the total CostCalculation prices.
    /// </summary>
    [SerializeField] private List<string> spawnedItems;
    [SerializeField] private List<string> lockedCharChips;
    [SerializeField] private List<string> lockedBallChips;
    [SerializeField] private List<string> lockedBalls;
    [SerializeField] private Sprite[] capsuleBottoms;
    [SerializeField] private GumMachineCapsule capsulePrefab;
    [SerializeField] private Transform capsuleSpawnPoint;

    [Header("GumCoins")]
    [SerializeField] private TMP_Text gumCoinsText;
    [SerializeField] private TMP_Text costText;
    [SerializeField] private int cost = 1;
    [SerializeField] private int gumCoins;
    [SerializeField] private GameObject swirlObject;

    [Header("VFX")]
    [SerializeField] private ParticleSystem konfetti;

    [Header("Animation")]
    [SerializeField] private Transform lever;
    [SerializeField] private float leverTurnDuration = 1.5f;
    [Space]
    [SerializeField] private Transform pulledCapsuleSpawnPoint;
    [SerializeField] private float capsuleMoveDuration = 0.5f;
    [SerializeField] private float capsuleScaleDuration = 1;
    [SerializeField] private Vector3 capsuleTargetScale = new Vector3(8, 8, 1);
    [SerializeField] private float capsuleStayTargetDuration = 1;
    [SerializeField] private float capsuleStartAddY;
    [SerializeField] private Vector3 capsuleEndScale = new Vector3(1.15f, 1.15f, 1f);
    [SerializeField] private float capsuleEndAddY = -0.1f;
    [SerializeField] private Ease capsuleScaleEase;

    [SerializeField] private GumMachinePopup gumMachinePopup;

    [SerializeField] private DataboxObject gameSave;
    [SerializeField] private DataboxObject runSave;
    [SerializeField] private DataboxObject initial;

    [SerializeField] private GameObject interactable;
    [SerializeField] private Transform stageCenter;

    private PlayerInput playerInput;

    /// <summary>
    /// Holds the capsules whose colliders are inside the machine area. OnCapsuleEnter fills it, and
    /// OnCapsuleExit and purchases empty it. BuyCapsule only picks from this list.
    /// </summary>
    private List<GumMachineCapsule> availableGMCs;

    /// <summary>
    /// Stays false from a lever pull until the bought capsule is revealed or the purchase is
    /// denied, so SwirlStart ignores repeated pulls in between.
    /// </summary>
    private bool canTriggerBuy = true;

    [Header("Sound")]
    [SerializeField] private StudioEventEmitter e_machineNoise;
    [SerializeField] private EventReference s_leverSound;
    [SerializeField] private EventReference s_fireworks;
    [SerializeField] private EventReference s_deniedSound;

    public System.Action OnItemUnlocked;
    public System.Action OnEmpty;

    private void Start() 
    {
        availableGMCs = new List<GumMachineCapsule>();

        gumCoins = DataBoxTools.GetGumCoins(gameSave).Value;
        gumCoinsText.text = gumCoins.ToString();

        // Hides the interactable only when the player has no coins at all.
        DisableInteractable();
        
        lockedCharChips = DataBoxTools.GetLockedCharChips(gameSave).Value;
        lockedBallChips = DataBoxTools.GetLockedBallChips(gameSave).Value;
        lockedBalls = DataBoxTools.GetLockedBalls(gameSave).Value;

        // Returning here leaves allItems unset, so no capsules are spawned and no price is
        // computed.
        if (HasNoUnlockItems())
        {
            DisableMachineInteraction();
            return;
        }

        allItems = new List<string>();
        allItems.AddRange(lockedCharChips);
        allItems.AddRange(lockedBallChips);
        allItems.AddRange(lockedBalls);
        // Suffle all items to get random items
        allItems = this.ShuffleList(allItems);

        Debug.Log("AllItemsCount:" + allItems.Count);

        // Create Capsules to unlock
        CreateItemCapsules(maxCapsulesSpawn);

        // The spawn coroutine has already run to its first yield at this point. Moving an entry
        // from allItems to spawnedItems keeps their sum the same, so the price does not change.
        CostCalculation();
    }

    /// <summary>
    /// Prices one capsule by the number of items not yet unlocked (allItems plus spawnedItems):
    /// below 10 costs 4, below 20 costs 3, below 30 costs 2, otherwise 1. For example, buying when
    /// 20 items remain leaves 19, which raises the price from 2 to 3.
    /// </summary>
    private void CostCalculation()
    {
        if (allItems.Count + spawnedItems.Count < 10)
        {
            cost = 4;
        }
        else if (allItems.Count + spawnedItems.Count < 20)
        {
            cost = 3;
        }
        else if (allItems.Count + spawnedItems.Count < 30)
        {
            cost = 2;
        }
        else
        {
            cost = 1;
        }

        costText.text = cost.ToString();
    }
    private void CreateItemCapsules(int amount)
    {
        // With nothing left in the queue, no coroutine starts, so buying from an empty queue
        // spawns no replacement.
        if (!allItems.Any())
        {
            return;
        }
        
        StartCoroutine(CreateItemCapsulesRoutine(amount));
    }

    private System.Collections.IEnumerator CreateItemCapsulesRoutine(int amount)
    {
        if (spawnedItems == null)
        {
            spawnedItems = new List<string>();
        }
        // type is declared outside the loop. An entry found in none of the lists keeps the
        // previous entry's type, or NONE on the first pass, and NONE makes the switch skip Init.
        ItemEnum type = ItemEnum.NONE;

        // Spawns up to amount capsules from the front of allItems, taking each entry out as it
        // spawns so the price never counts a spawned item twice.
        for (int i = 0; i < amount && allItems.Count > 0; i++)
        {
            string entry = allItems[0];
            allItems.RemoveAt(0);
            
            // check type of item to get sprite
            Debug.Log("Try to create capsule for <color=yellow>" + entry + "!</color>");
            if (lockedCharChips.Contains(entry))
            {
                type = ItemEnum.CHIP;
            }
            else if (lockedBallChips.Contains(entry))
            {
                type = ItemEnum.BALLCHIP;
            }
            else if (lockedBalls.Contains(entry))
            {
                type = ItemEnum.BALL;
            }
            else
            {
                Debug.LogError(entry + " entry not found!");
            }

            // Get random bottom sprite to simulate different capsule colors
            Sprite capsuleBottomSprite = capsuleBottoms[Random.Range(0, capsuleBottoms.Length)];

            // The bottom sprite above uses the int Random.Range, which excludes its upper bound,
            // so any index works as long as capsuleBottoms holds at least one sprite. The capsule
            // joins availableGMCs only once OnCapsuleEnter is called for its collider.
            GumMachineCapsule gmc = Instantiate(capsulePrefab, capsuleSpawnPoint);

            // Init capsule with sprites
            switch (type)
            {
                case ItemEnum.CHIP:
                    gmc.Init(DataBoxTools.GetCharChipSprite(initial, entry), capsuleBottomSprite, entry, type) ;
                    break;

                case ItemEnum.BALLCHIP:
                    gmc.Init(DataBoxTools.GetBallChipSprite(initial, entry), capsuleBottomSprite, entry, type);
                    break;

                case ItemEnum.BALL:
                    gmc.Init(DataBoxTools.GetBallSprite(initial, entry), capsuleBottomSprite, entry, type);
                    break;

            }

            // Gives the new capsule a downward push of length 3 with torque 0.3; the next capsule
            // appears spawnDelay seconds later.
            gmc.AddShake(Vector2.down * 3f, 0.3f);
            spawnedItems.Add(entry);
            
            yield return new WaitForSeconds(spawnDelay);
        }
    }

    public void ShakeCapsules()
    {
        e_machineNoise.Play();
        // Get player input if not yet set
        if (playerInput == null)
        {
            playerInput = FindObjectOfType<PlayerInput>();
        }
        playerInput.AttackRelease?.Invoke();

        // Scale Machine to shake effect
        Sequence sequ = DOTween.Sequence();
        sequ.AppendInterval(shakeDelay);
        sequ.Append(transform.DOShakeScale(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness, snapping: true));

        // Shake all available capsules in random directions and torque
        Vector2 force;
        float torque;

        foreach (GumMachineCapsule gmc in availableGMCs)
        {
            // Both force components and the torque are a random value in [0, 1] times their
            // maximum, so no push is negative on either axis. With capsuleShakeForce 8, a capsule
            // gets a force between (0, 0) and (8, 8).
            force.x = Random.Range(0, 1f) * capsuleShakeForce;
            force.y = Random.Range(0, 1f) * capsuleShakeForce;
            torque = Random.Range(0, 1f) * capsuleTorque;

            gmc.AddShake(force, torque);
        }
    }

    /// <summary>
    /// Starts a purchase: the lever animation and the swirl begin together, and SwirlEnd follows
    /// after swirlDuration seconds. Invoke looks methods up by name, so SwirlEnd and BuyCapsule
    /// must keep those exact names.
    /// </summary>
    public void SwirlStart()
    {
        if (canTriggerBuy)
        {
            canTriggerBuy = false;
            swirlObject.SetActive(true);
            LeverAnimation();
            Invoke("SwirlEnd", swirlDuration);
        }
    }

    public void SwirlEnd()
    {
        e_machineNoise.Stop();
        swirlObject.SetActive(false);
        Invoke("BuyCapsule", buyAfterSwirlDelay);
    }

    private void LeverAnimation()
    {
        RuntimeManager.PlayOneShot(s_leverSound, transform.position);
        // Turns the lever half a turn and then snaps it back to zero, so the next pull starts from
        // the same pose.
        lever.DOLocalRotate(new Vector3(0, 0, -180), leverTurnDuration).OnComplete(delegate 
        {
            lever.localEulerAngles = Vector3.zero;
        });
    }

    private void DisableInteractable()
    {
        if (gumCoins < 1)
        {
            interactable.SetActive(false);
        }
    }

    /// <summary>
    /// Checks coins against the current cost, then takes the capsule in availableGMCs closest to
    /// the machine's own position. The strict comparison keeps the first of equally close capsules.
    /// </summary>
    public void BuyCapsule()
    {
        if (gumCoins >= cost)
        {
            Debug.Log("Buying...");
            GumMachineCapsule closestGMC = null;
            float distance;
            float smallestDistance = float.PositiveInfinity;
            foreach (GumMachineCapsule gmc in availableGMCs)
            {
                distance = Vector2.Distance(transform.position, gmc.transform.position);
                if (smallestDistance > distance)
                {
                    closestGMC = gmc;
                    smallestDistance = distance;
                }
            }
            
            // If no capsule is in reach yet, it retries every 0.2 seconds without charging, and
            // canTriggerBuy stays false until a capsule arrives.
            if (closestGMC == null)
            {
                Invoke("BuyCapsule", 0.2f);
                return;
            }

            // reset costs and gumcoins
            gumCoins -= cost;
            // Shows the price just paid; UnlockItem below recomputes cost and rewrites this label.
            costText.text = cost.ToString();
            gumCoinsText.text = gumCoins.ToString();
            DataBoxTools.DecreaseGumCoins(gameSave, cost);

            // Must run before HasNoUnlockItems, because UnlockItem removes the entry from its
            // locked list and from spawnedItems. Buying the last item therefore leaves all four
            // lists empty and raises OnEmpty.
            UnlockItem(closestGMC.UnlockEntry, closestGMC.ItemType);
            if (HasNoUnlockItems())
            {
                DisableMachineInteraction();
                OnEmpty?.Invoke();
            }

            availableGMCs.Remove(closestGMC);
            OnItemUnlocked?.Invoke();

            gameSave.SaveDatabase();
            interactable.SetActive(false);
            // Pull Capsule out of machine
            closestGMC.transform.position = pulledCapsuleSpawnPoint.transform.position;
            // The capsule was removed from availableGMCs above, so later shakes and purchases skip
            // it while it sits at the pull-out point.
            closestGMC.ReleaseCapsule();

            // HandleCapsulePickup removes this subscription itself, so each released capsule is
            // handled once.
            closestGMC.OnPickup += HandleCapsulePickup;

            CreateItemCapsules(1);
        }
        else
        {
            Debug.Log("Not enough GumCoins!");
            RuntimeManager.PlayOneShot(s_deniedSound, transform.position);
            // Re-arms the lever right away since nothing was bought; SwirlEnd has already stopped
            // the machine noise.
            canTriggerBuy = true;
        }
    }

    /// <summary>
    /// Adds any collider carrying a GumMachineCapsule to the pool that BuyCapsule and ShakeCapsules
    /// work on.
    /// </summary>
    public void OnCapsuleEnter(Collider2D collision)
    {
        if (collision.TryGetComponent(out GumMachineCapsule gmc))
        {
            availableGMCs.Add(gmc);
        }
    }

    public void OnCapsuleExit(Collider2D collision)
    {
        if (collision.TryGetComponent(out GumMachineCapsule gmc) && availableGMCs.Contains(gmc))
        {
            availableGMCs.Remove(gmc);
        }
    }

    /// <summary>
    /// Moves the entry from locked to unlocked, both in gameSave and in the matching local list. It
    /// then drops the entry from spawnedItems and reprices. BuyCapsule writes the database
    /// afterwards through SaveDatabase.
    /// </summary>
    private void UnlockItem(string entry, ItemEnum type)
    {
        switch (type)
        {
            case ItemEnum.BALL:
                Debug.Log("<color=green>Ball " + entry + " unlocked!</color>");
                DataBoxTools.AddUnlockedBall(gameSave, entry);
                DataBoxTools.RemoveLockedBall(gameSave, entry);

                lockedBalls.Remove(entry);
                break;

            case ItemEnum.CHIP:
                Debug.Log("<color=green>Chip " + entry + " unlocked!</color>");
                DataBoxTools.AddUnlockedCharChip(gameSave, entry);
                DataBoxTools.RemoveLockedCharChip(gameSave, entry);

                lockedCharChips.Remove(entry);
                break;

            case ItemEnum.BALLCHIP:
                Debug.Log("<color=green>Ballchip " + entry + " unlocked!</color>");
                DataBoxTools.AddUnlockedBallChip(gameSave, entry);
                DataBoxTools.RemoveLockedBallChip(gameSave, entry);

                lockedBallChips.Remove(entry);
                break;

            default:
                Debug.LogError("Item Type not found!");
                break;
        }

        spawnedItems.Remove(entry);
        CostCalculation();
    }

    /// <summary>
    /// Uses the playerInput cached by ShakeCapsules, so that call must have happened first. The
    /// reveal moves the capsule to stageCenter height plus capsuleStartAddY while scaling it to
    /// capsuleTargetScale. It holds for capsuleStayTargetDuration, then shrinks the capsule to
    /// capsuleEndScale at capsuleEndAddY.
    /// </summary>
    private void HandleCapsulePickup(GumMachineCapsule gmc)
    {
        playerInput.AttackRelease?.Invoke();
        gmc.OnPickup -= HandleCapsulePickup;
        // Execute Capsule opening animation and show new unlock entry
        Sequence sequ = DOTween.Sequence();

        sequ.Append(gmc.transform.DOMoveY(stageCenter.position.y + capsuleStartAddY, capsuleMoveDuration));
        sequ.Join(gmc.transform.DOScale(capsuleTargetScale, capsuleScaleDuration).SetEase(capsuleScaleEase));
        sequ.AppendInterval(capsuleStayTargetDuration);
        sequ.Append(gmc.transform.DOScale(capsuleEndScale, capsuleScaleDuration).SetEase(capsuleScaleEase));
        sequ.Join(gmc.transform.DOMoveY(stageCenter.position.y + capsuleEndAddY, capsuleScaleDuration));

        // canTriggerBuy is restored only here, after the reveal. The capsule is hidden, and the
        // interactable may come back 1.5 seconds later.
        sequ.OnComplete(delegate {
            gumMachinePopup.Show(gmc, DataBoxTools.GetLocalizedItemName(initial, gmc.UnlockEntry, gmc.ItemType));

            RuntimeManager.PlayOneShot(s_fireworks, transform.position);
            konfetti.Play();
            canTriggerBuy = true;
            gmc.gameObject.SetActive(false);
            Invoke("ActivateInteractable", 1.5f);
        });
    }

    /// <summary>
    /// Requires at least one coin, not the full cost, and at least one item left; otherwise the
    /// interactable stays hidden.
    /// </summary>
    private void ActivateInteractable()
    {
        if (gumCoins < 1 || HasNoUnlockItems())
        {
            interactable.SetActive(false);
            return;
        }
        interactable.SetActive(true);
    }

    /// <summary>
    /// Returns true once no capsule sits in the machine and every locked list is empty. allItems
    /// needs no check, because every queued item is also in one of the locked lists.
    /// </summary>
    private bool HasNoUnlockItems()
    {
        return spawnedItems.Count == 0 && lockedCharChips.Count == 0 && lockedBallChips.Count == 0 && lockedBalls.Count == 0;
    }

    private void DisableMachineInteraction()
    {
        interactable.SetActive(false);
    }

    /// <summary>
    /// Shuffles the given list in place and returns that same list, so the assignment in Start
    /// keeps the same reference.
    /// </summary>
    private List<T> ShuffleList<T>(List<T> list)
    {
        // https://www.geeksforgeeks.org/shuffle-a-given-array-using-fisher-yates-shuffle-algorithm/
        // This algorithm is quite efficient because it takes time proportional to the number of items being shuffled and it doesn’t require significant extra memory.
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Generate random index from 0 to i
            int j = Random.Range(0, i + 1);

            // Replace elements at index i and j
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }

        return list;
    }
}
