/*
 * Spawns pickups as physics objects tossed upward from a position, and on request pulls existing
 * pickups to the player. An enemy drop rolls coins, health and an item. The item roll carries a
 * bonus that grows after each miss and resets on a hit, so items come more often the longer none
 * has dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class DropManager : MonoBehaviour
{
    public static DropManager Instance;
    [SerializeField] private float forcePower = 10;
    [SerializeField] private GameObject money;
    [SerializeField] private GameObject health;
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private GameObject gumCoin;

    /// <summary>
    /// Bonus added to the item drop chance. Awake resets it to zero, whatever the Inspector holds.
    /// </summary>
    [SerializeField] private float luckyFactor;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        luckyFactor = 0;
    }

    Vector3 GetDropForce()
    {
        // With forcePower 10, the force has x between -5 and 5 and y between 8 and 12, a mostly
        // upward toss.
        return new Vector3(UnityEngine.Random.Range(-.5f, .5f), UnityEngine.Random.Range(0.8f, 1.2f), 0) * forcePower;
    }

    public void NormalEnemyDrop(Vector3 position, float healthDropChance, float itemDropChance, bool isDropCoins)
    {
        if (isDropCoins)
        {
            CoinDrop(position, 1);
        }
        

            if (healthDropChance > 0 && Random.Range(0f,1f) < healthDropChance)
            {
                HealthDrop(position);
            }
            // Every miss adds 0.2, including calls with zero item chance. For example, a chance of
            // 0.1 after two misses needs a roll under 0.5, and any chance plus bonus above 1
            // always hits.
            if (itemDropChance > 0 && Random.Range(0f,1f) < (itemDropChance + luckyFactor))
            {
                ItemDrop(position);
                luckyFactor = 0;
            }
            else
            {
                luckyFactor += 0.2f;
            }
        
        
        
    }

    public void NormalEnemyDrop(Vector3 position, DropData dropData, bool isLootDisabled)
    {
        if (isLootDisabled)
        {
            // Disabled loot drops nothing, but it still counts as a miss and raises the bonus.
            NormalEnemyDrop(position,0,0,false);
        }
        else
        {
            NormalEnemyDrop(position, dropData.HealthDropChance, dropData.ItemDropChance,dropData.IsDropCoins);
        }
    }

    public void ItemDrop(Vector3 position)
    {
        var item = Instantiate(itemPrefab, position, Quaternion.identity,transform);
        item.GetComponent<Rigidbody2D>().AddForce(GetDropForce());
    }

    public void HealthDrop(Vector3 position)
    {
        var item = Instantiate(health, position, Quaternion.identity,transform);
        item.GetComponent<Rigidbody2D>().AddForce(GetDropForce());

    }

    public void GumCoinDrop(Vector3 position, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var item = Instantiate(gumCoin, position, Quaternion.identity,transform);
            item.GetComponent<Rigidbody2D>().AddForce(GetDropForce());
        }
    }
    public void SpecialEnemyDrop()
    {
        
    }

    public void BossDrop()
    {
        
    }

    public void CoinDrop(Vector3 position, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var item = Instantiate(money, position, Quaternion.identity,transform);
            item.GetComponent<Rigidbody2D>().AddForce(GetDropForce());
        }
    }

    public void CollectAllItems(Transform playerPos)
    {
        // Only active drops are found, and health drops are left where they are.
        var items = FindObjectsOfType<AbstractDrop>();
        foreach (var item in items)
        {
            if (item is HealthDropItem)
            {
                continue;
            }
            var rbs = item.GetComponentsInParent<Rigidbody2D>();
            foreach (var rb in rbs)
            {
                var forceVector = playerPos.position - item.transform.position;
                // The velocity is the raw offset, not normalized, so items farther away move
                // faster in proportion to their distance.
                rb.velocity = forceVector;
            }

            // Each item is collected through ForceCollect after 0.8 seconds of scaled time,
            // whether or not it has reached the player.
            StartCoroutine(ForceCollect(item));
            
        }
    }

    IEnumerator ForceCollect(AbstractDrop item)
    {
        yield return new WaitForSeconds(0.8f);
        item.ForceCollect();
    }

}
