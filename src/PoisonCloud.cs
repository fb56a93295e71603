/*
 * Turns the player entering and leaving one cloud into calls on a PoisonCloudManager stored under
 * the player's object. If the player has none, one is created from the prefab. All clouds share
 * that one manager and its count. inCloud makes sure each cloud reports a leave only once for each
 * entry.
 */
using UnityEngine;
using FMODUnity;

public class PoisonCloud : MonoBehaviour
{
    [SerializeField] float stayTime;
    [SerializeField] float poisonTime;
    [SerializeField] PoisonCloudManager poisonCloudManagerPrefab;
    [SerializeField] Animator anim;
    PoisonCloudManager pcm;
    private float _FMODInPoisonTimer;

    float stayTimer, poisonTimer;
    bool inCloud = false;

    void Start()
    {
        stayTimer = stayTime;
    }

    public void PlayerEnters(Collider2D col)
    {
        inCloud = true;
        // It looks in the player's children first so that overlapping clouds reuse a single
        // manager.
        pcm = col.GetComponentInChildren<PoisonCloudManager>();
        if (pcm != null)
        {
            pcm.PlayerEnters();
        }
        else
        {
            pcm = Instantiate(poisonCloudManagerPrefab, col.transform);
            pcm.PlayerEnters();
        }   
    }

    public void PlayerLeaves(Collider2D col)
    {
        if (!inCloud) return;
        inCloud = false;
        // The manager's count goes down 0.05 s after the exit. Entering a neighbouring cloud
        // within that time is counted before this cloud is removed.
        Invoke("DelayedLeave", 0.05f);
    }

    void DelayedLeave()
    {
        pcm.PlayerLeaves();
    }

    /// <summary>
    /// Plays the kill animation and releases the player at once, not after a delay. The object is
    /// destroyed 0.5 s later.
    /// </summary>
    public void KillCloud()
    {
        anim.SetTrigger("Kill");
        if (inCloud)
        {
            inCloud = false;
            pcm.PlayerLeaves();
        }
        Destroy(gameObject,0.5f);
    }
    
}
