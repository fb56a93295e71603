/*
 * Plays an enemy's damage feedback. A hit event is attached to this transform and carries the
 * enemy type as a numeric parameter, and an optional scream follows as an attached one-shot.
 * Subclasses override PlayDamageSounds to add parameters.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class FMODGenericMobDamageHitSoundController : MonoBehaviour
{
    [SerializeField] protected EventReference _damageHitSound;
    [SerializeField] protected EventReference _damageScreamSound;
    [SerializeField] protected EnemyType _enemyType;

    protected string _enemyTypeParameter = "Enemy_Type";

    /// <summary>
    /// The cast sends the declaration order, None 0, Bug 1 through Plant 5, so reordering these
    /// members changes what the FMOD parameter receives.
    /// </summary>
    protected enum EnemyType
    {
        None,
        Bug,
        Slime,
        Machine,
        Cyborg,
        Plant,
    }

    public virtual void PlayDamageSounds()
    {
        EventInstance eventInstance = RuntimeManager.CreateInstance(_damageHitSound);
        RuntimeManager.AttachInstanceToGameObject(eventInstance, transform);
        eventInstance.setParameterByName(_enemyTypeParameter, (int)_enemyType);
        eventInstance.start();
        // Releasing right after start lets FMOD free the instance once it finishes playing.
        eventInstance.release();
        
        // An unassigned scream reference skips the second sound.
        if(_damageScreamSound.IsNull)
            return;
        
        RuntimeManager.PlayOneShotAttached(_damageScreamSound, gameObject);
    }
}
