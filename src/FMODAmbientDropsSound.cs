using FMODUnity;
using System.Collections.Generic;
using UnityEngine;


//Script plays a timed ambient sound that could be simple rain, or Water/Sludge/Lava droping to the ground
public class FMODAmbientDropsSound : MonoBehaviour
{
    [SerializeField] private EventReference _dropSound;
    [SerializeField] private ParticleSystem _particles;

    //List to store collision events
    List<ParticleCollisionEvent> _events;

    private void Start()
    {
        //Find the particles and initialize the event list
        _particles = GetComponent<ParticleSystem>();
        // Reused for every collision to avoid allocating each time.
        _events = new List<ParticleCollisionEvent>();
    }

    //Function to handle particle collisions
    void OnParticleCollision(GameObject other)
    {
        //Get collision events from the particle system
        _particles.GetCollisionEvents(other, _events);
        
        //Play the drop sound at the location of the first collision event
        RuntimeManager.PlayOneShot(_dropSound, _events[0].intersection);
        //Clear the event list after handling the collisions
        _events.Clear();
    }
}
