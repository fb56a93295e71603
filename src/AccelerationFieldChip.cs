/*
 * Drops a pooled acceleration field at the character's position each time the player jumps while
 * in the air. The field's strength and lifetime come from the chip's stats. Start runs Init and
 * then subscribes to _player.Jump, and OnDestroy unsubscribes. Each airborne jump goes through
 * SpawnFromPool, which reactivates an inactive field from spawnedFields or instantiates a new one
 * under a shared container.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AccelerationFieldChip : CharChip
{
    [SerializeField] GameObject accelerationFieldPrefab;

    [SerializeField] float speedMultiplier = 1.5f;
    [SerializeField] float accelerationFieldActiveDuration = 2.0f;

    private List<AccelerationField> spawnedFields = new List<AccelerationField>();

    Transform container;

    void Start()
    {
        Init();
        _player.Jump += SpawnAccelerationfield;
    }

    private void OnDestroy()
    {
        _player.Jump -= SpawnAccelerationfield;
    }

    private void Init()
    {
        // A separate root object holds the fields, so a dropped field stays where it was placed
        // instead of following this chip.
        container = new GameObject("AF Container").transform;

        int idx = StatNames.IndexOf("velocity");
        
        if(idx >= 0) 
        {
            // The stat is a percentage bonus: a value of 50 gives 1 + 50 / 100 = 1.5, and a
            // missing stat keeps the serialized default.
            speedMultiplier = 1f + StatValues[idx] / 100f;
        }

        idx = StatNames.IndexOf("duration");
        
        if (idx >= 0)
        {
            accelerationFieldActiveDuration = StatValues[idx];
        }

    }

    void SpawnAccelerationfield(bool inAir)
    {
        if (!inAir)
        {
            return;
        }
        
        // Jumps reported with inAir false returned above, so only airborne jumps reach the pool.
        SpawnFromPool();
    }

    private void SpawnFromPool()
    {
        AccelerationField accelerationField = GetAvailablePoolObject();

        if (!spawnedFields.Any() || accelerationField == null)
        {
            GameObject accelerationFieldObject = Instantiate(accelerationFieldPrefab, transform.position, Quaternion.identity, container);
            AccelerationField component = accelerationFieldObject.GetComponent<AccelerationField>();
            // Only newly created fields get Init; a reused field keeps the multiplier and duration
            // it was created with.
            component.Init(speedMultiplier, accelerationFieldActiveDuration);

            spawnedFields.Add(component);
        }
        else
        {
            accelerationField.transform.position = transform.position;
            accelerationField.gameObject.SetActive(true);
        }
    }

    private AccelerationField GetAvailablePoolObject()
    {
        foreach (AccelerationField accelerationField in spawnedFields)
        {
            // A field counts as free once its GameObject has been deactivated; the first inactive
            // one in creation order is reused.
            if (!accelerationField.gameObject.activeSelf)
            {
                return accelerationField;
            }
        }
        return null;
    }

}
