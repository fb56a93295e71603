/*
 * Placed on the player, it counts how many poison clouds overlap the player and deals damage every
 * poisonTime seconds while that count is above zero. Two FMOD global parameters are updated as
 * well: one gets the fraction left until the next tick, the other the time spent in poison.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class PoisonCloudManager : MonoBehaviour
{
    [SerializeField] int damage;
    public float poisonTime;
    float poisonTimer;
    /// <summary>
    /// This is the number of clouds currently overlapping the player. Damage and sound updates run
    /// only while it is positive.
    /// </summary>
    int inCloudCounter = 0;

    private PlayerHealth playerHealth;

    private float _FMODInPoisonTimer;
    [SerializeField] private string _poisonParameterName = "Player_Status_Effect_Poison";
    [SerializeField] private string _poisonTimeParameterName = "Player_Time_In_Poison";
    private void Awake()
    {
        // PlayerBehaviour.Instance must already exist when this component wakes.
        playerHealth = PlayerBehaviour.Instance.GetComponent<PlayerHealth>();
    }
    void Update()
    {
        poisonTimer -= Time.deltaTime;
        // With poisonTime 1, entering at t = 0 deals damage at about 1 s, 2 s and so on, because
        // DmgPlayer sets the timer back to the full interval.
        if(poisonTimer <= 0 && inCloudCounter >0)
            DmgPlayer();
        if(inCloudCounter >0)
            HandleFMOD();
    }

    void DmgPlayer()
    {
        playerHealth.DecreaseHealth(damage,true);
        poisonTimer = poisonTime;
    }

    public void PlayerEnters()
    {
        // Only the first cloud restarts the countdown. Entering a second cloud does not delay the
        // next tick.
        if (inCloudCounter == 0)
            poisonTimer = poisonTime;
        inCloudCounter++;
        Effector.Instance.Danger(inCloudCounter>0,poisonTime);


        
    }

    public void PlayerLeaves()
    {
        inCloudCounter--;
        Effector.Instance.Danger(inCloudCounter > 0);

        if (inCloudCounter == 0)
        {
            poisonTimer = poisonTime;
            _FMODInPoisonTimer = 0;
            // The value 1 matches the timer set back to full just above.
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(_poisonParameterName, 1);
            FMODUnity.RuntimeManager.StudioSystem.setParameterByName(_poisonTimeParameterName, _FMODInPoisonTimer);
        }
    }

    private void HandleFMOD()
    {
        if (inCloudCounter > 0)
        {
            _FMODInPoisonTimer += Time.deltaTime;
        }
        else
        {
            _FMODInPoisonTimer = 0;
        }
        // This ratio falls from 1 right after a tick or reset to 0 just before the next damage.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName(_poisonParameterName, poisonTimer / poisonTime);
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName(_poisonTimeParameterName, _FMODInPoisonTimer);
    }
}
