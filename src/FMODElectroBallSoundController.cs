using FMODUnity;
using UnityEngine;

// Script is added to the Electro Balls
public class FMODElectroBallSoundController : FMODBallSoundController
{
    /// <summary>
    /// Must match the parameter name on both the damage-mode loop and hit events.
    /// </summary>
    [SerializeField] private string _dmgMultiplierParameter = "Ball_Electro_DMG_Multiplier";

    private float _dmgMultiplier;

    // On Saber selection, damage parameter of the damage mode sound is set
    public void SetDMGMultiplier(float value)
    {
        // Stored so later hit sounds can reuse the value.
        _dmgMultiplier = value;
        _damageModeLoopSound.SetParameter(_dmgMultiplierParameter, value);
    }

    // On Ball Hit sound is played with the damage parameter set
    public override void PlayHitSound()
    {
        base.PlayHitSound();
        // Set after Play, so the parameter applies to the instance just started.
        _hitSound.SetParameter(_dmgMultiplierParameter, _dmgMultiplier);
    }
}
