/*
 * Shield chip. On Start it reads an optional cooldown stat and hooks the player's before-damage
 * event, then charges the shield. A hit while charged sets preventDMG on the health component and
 * turns off the shielded parameter. The sprite then blinks for invincabilityTime, and the shield
 * recharges after the cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using UnityEngine;

public class ShieldChip : CharChip
{
    [SerializeField] private float knockbackPower = 20f;
    [SerializeField] private float invincabilityTime = 1f;
    [SerializeField] private GameObject spriteObject;
    
    private float rechargeTimer = 1f;
    private Rigidbody2D playerRB;

    private bool shieldActivated = false;

    [SerializeField] private string _isShieldedParameter = "Player_Is_Shielded";

    [SerializeField] private StudioEventEmitter _shieldSound;

    private void Start()
    {
        // If there is no "cooldown" stat, the default of 1 s is kept.
        var cooldownIndex = StatNames.IndexOf("cooldown");
        if( cooldownIndex >= 0) rechargeTimer = StatValues[cooldownIndex];

        _player.Health.OnPlayerBeforeDecreaseHealth += RecieveDamage;

        playerRB = this._player.GetComponent<Rigidbody2D>();

        // The shield starts charged.
        ShieldRecharge();
    }

    private void RecieveDamage()
    {
        if (shieldActivated)
        {
            // Set before the health decrease runs, which is why this uses the before-damage event.
            _player.Health.preventDMG = true;

            RuntimeManager.StudioSystem.setParameterByName(_isShieldedParameter, 0f);
            this.StartCoroutine(FadeOff());
        }
    }

    IEnumerator FadeOff()
    {
        spriteObject.SetActive(false);
        shieldActivated = false;
        // Each iteration waits 0.1 s, so invincabilityTime 1 gives 10 iterations. The sprite is
        // visible on even ones.
        for (int i = 0; i < invincabilityTime * 10f; i++)
        {
            if (i % 2 == 0)
                spriteObject.SetActive(true);
            else
                spriteObject.SetActive(false);


            yield return new WaitForSeconds(.1f);
        }

        spriteObject.SetActive(false);
        // Invoke calls ShieldRecharge by name, so renaming that method would silently stop the
        // recharge.
        Invoke("ShieldRecharge", rechargeTimer);
    }

    private void ShieldRecharge()
    {
        RuntimeManager.StudioSystem.setParameterByName(_isShieldedParameter, 1f);
        _shieldSound.Play();
        spriteObject.SetActive(true);
        shieldActivated = true;
    }

    private void OnDestroy()
    {
        _player.Health.OnPlayerBeforeDecreaseHealth -= RecieveDamage;
        _shieldSound.Stop();
    }
}
