using UnityEngine;

public class PlayerEnergy : MonoBehaviour
{
    public static PlayerEnergy instance;
    [SerializeField] private PlayerBehaviour _playerBehaviour;
    [SerializeField] float refillEnergyTime = 10f;
    
    /// <summary>
    /// Starts at 2 but Start replaces it with the player's MaxEnergy.
    /// </summary>
    private int _currentEnergy = 2;
    /// <summary>
    /// Progress of the current refill as a fraction of refillEnergyTime. It is kept after refilling
    /// stops, so the next UseEnergy can resume from it.
    /// </summary>
    private float currentFill;
    private bool isFilling;
    private float currentTime;
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public int GetEnergyCount()
    {
        return _currentEnergy;
    }
    private void Start()
    {
        _currentEnergy = _playerBehaviour.Stats.MaxEnergy.Value;
    }

    public void UseEnergy(int count)
    {
        _currentEnergy -= count;
        EnergyHUD.instance.SetCurrentEnergy(_currentEnergy,currentFill);
        // When refillEnergyTime is positive, this amounts to currentFill >= 1, which restarts the
        // timer. Otherwise partial progress resumes: fill 0.4 with a 10s refill gives currentTime
        // 4.
        if(refillEnergyTime*currentFill>=refillEnergyTime)
        {
            currentTime= 0;
        }
        else
        {
            currentTime= refillEnergyTime*currentFill;
        }
        isFilling= true;
    }

    void Update()
    {
        if (isFilling)
        {
            currentTime += Time.deltaTime;
            currentFill = currentTime / refillEnergyTime;
            EnergyHUD.instance.RefillAnimation(currentFill, _currentEnergy);
            // Subtracting instead of zeroing carries the overshoot: 10.3s on a 10s refill adds one
            // energy and keeps 0.3s.
            if(currentFill>1)
            {
                _currentEnergy++;
                EnergyHUD.instance.SetCurrentEnergy(_currentEnergy, 0);
                currentTime -= refillEnergyTime;
                // Refilling stops only once energy reaches MaxEnergy.
                if (_currentEnergy>= _playerBehaviour.Stats.MaxEnergy.Value)
                {
                    isFilling = false;
                }
            }

        }
    }
}
