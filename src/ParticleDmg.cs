/*
 * Each particle collision with an object that has a Health takes 1 damage from it, passed as
 * non-critical, and plays the hit sound at that object's position.
 */
using FMODUnity;
using UnityEngine;

public class ParticleDmg : MonoBehaviour {
    [SerializeField] private EventReference _particelhitSound;
    private int damage = 1;

    //particles use OnParticleCollision not OnTriggerEnter or OnCollisionEnter 
    private void OnParticleCollision(GameObject other) {
        Health health;
        if (other.TryGetComponent(out health)) {
            health.DecreaseHealth(damage, false, true);

            RuntimeManager.PlayOneShot(_particelhitSound, other.transform.position);
        }
    }

}
