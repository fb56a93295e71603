/*
 * Overrides the generic damage sound to add a slime size parameter to the hit event. Unlike the
 * base method, it never plays the scream.
 */
using UnityEngine;

public class FMODSlimeDamageHitSoundController : FMODGenericMobDamageHitSoundController
{
    private string _slimeSizeParameter = "Enemy_Slime_Size";
    [SerializeField] private EnemySize _slimeSize;
    /// <summary>
    /// Sent as its declaration index, Small 0 up to Boss 3, so reordering these members changes the
    /// value FMOD receives.
    /// </summary>
    enum EnemySize
    {
        Small,
        Medium,
        Big,
        Boss
    }
    
    public override void PlayDamageSounds()
    {
        FMOD.Studio.EventInstance eventInstance = FMODUnity.RuntimeManager.CreateInstance(_damageHitSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(eventInstance, transform);
        eventInstance.setParameterByName(_enemyTypeParameter, (int)_enemyType);
        // Both parameters are set before start, so a medium slime starts with Enemy_Slime_Size 1.
        eventInstance.setParameterByName(_slimeSizeParameter, (int)_slimeSize);
       
        eventInstance.start();
        eventInstance.release();
    }
}
