/*
 * Single per-player holder of stuck seeds: adding a seed enables its collider, and reaching
 * MaxSeeds costs the player one health and clears them. For half a second after the player hits a
 * ball, ClearSeed does nothing, so clearing is blocked during that window.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class FlowerSeedManager : MonoBehaviour
{
    public static FlowerSeedManager Instance;
    public List<GameObject> seeds;
    [SerializeField] new private Collider2D collider;
    [SerializeField] int MaxSeeds;

    private string _seedCountParameter = "Player_Seed_Count";

    bool attackAble = true;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else 
        {
            Destroy(this);
        }
        
        PlayerBehaviour.Instance.AttackAbility.HitBall += DirectKickProtection;
    }
    void DirectKickProtection(Ball ball)
    {
        attackAble = false;
        Invoke("MakeKickableAgain", .5f);
    }
    void MakeKickableAgain()
    {
        attackAble = true;
    }

    public void AddSeed(GameObject seed)
    {
        seeds.Add(seed);
        collider.enabled = true;
        // If this lands inside the half-second lock, ClearSeed returns early and the seeds stay
        // after the damage.
        if (seeds.Count >= MaxSeeds)
        {
            PlayerBehaviour.Instance.Health.DecreaseHealth(1, Vector3.zero, 1f, true, false);
            ClearSeed();
        }
    }

    public void ClearSeed()
    {
        if (!attackAble) return;
        collider.enabled = false;
        foreach(GameObject s in seeds) { Destroy(s); }
        seeds.Clear();
        // Resets the FMOD parameter tracking the seed count.
        RuntimeManager.StudioSystem.setParameterByName(_seedCountParameter, 0);
    }
    void OnDestroy()
    {
        PlayerBehaviour.Instance.AttackAbility.HitBall -= DirectKickProtection;
    }
}
