/*
 * Keeps two flags, player present and ball present, set from outside. After each change, allInside
 * is invoked whenever both flags are true, so it can fire more than once.
 */
using UnityEngine;
using UnityEngine.Events;

public class BallControlPlace : MonoBehaviour
{
    private bool _playerInPlace;
    private bool _ballInPLace;

    public UnityEvent allInside;
    
    public void PlayerInside(bool here)
    {
        _playerInPlace = here;
        Debug.Log("PlayerInside: " + here);
        
        Check();
    }

    public void BallInside(bool here)
    {
        _ballInPLace = here;
        Debug.Log("BallInside: " + here);
        
        Check();
    }

    private void Check()
    {
        if (_ballInPLace && _playerInPlace)
        {
            Debug.Log("BOTH INSIDE");
            allInside?.Invoke();
        }
    }
    
}
