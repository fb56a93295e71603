/*
 * Connects the generated PlayerInputAsset to gameplay code. Awake builds the asset and hooks its
 * action phases to plain C# delegates, Update reads the move stick each frame, and OnEnable and
 * OnDisable switch the whole asset on and off. A started phase means a press and a canceled phase
 * a release, so listeners get paired true and false calls for held inputs. A Steam Deck check
 * picks which action map supplies movement.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Environment = System.Environment;

public class PlayerInput : MonoBehaviour
{
    /// <summary>
    /// Created in Awake, which Unity runs before OnEnable, so Enable never sees it null.
    /// </summary>
    private PlayerInputAsset _playerInputAsset;
    public Action<bool> AttackCharge;
    public Action<bool> StopHold;
    public Action<bool> JumpPressing;
    public Action Interact;
    public Vector2 MoveDirection { get; private set; }
    public Action AttackRelease;
    public Action Jump;
    public Action Dash;
    public Action StopBall;

    public float XAbsDirection;
    
    /// <summary>
    /// Inspector switch that only gates the Debug.Log output in the callbacks.
    /// </summary>
    [SerializeField] private bool debug;

    /// <summary>
    /// Set once in SetupControlActions; Update uses it to pick the PlayerValueBase map for
    /// movement.
    /// </summary>
    bool isSteamDeck = false;
    private void Awake()
    {
        _playerInputAsset = new PlayerInputAsset();
        LoadSettings();
        SetupControlActions();
    }
    
    private void SteamActionMapChange()
    {
        // Any one of three checks is enough: SteamDeck=1 in the environment, a Linux handheld
        // device, or a Linux process with both the Steam app and game IDs set.
        isSteamDeck = Environment.GetEnvironmentVariable("SteamDeck") == "1";

        if (!isSteamDeck && SystemInfo.operatingSystem.ToLower().Contains("linux"))
        {
            if (SystemInfo.deviceType == DeviceType.Handheld)
                isSteamDeck = true;
        }
        if (!isSteamDeck && Environment.GetEnvironmentVariable("SteamAppId") != null && Environment.GetEnvironmentVariable("SteamGameId") != null)
        {
            if (SystemInfo.operatingSystem.ToLower().Contains("linux"))
                isSteamDeck = true;
        }
    }

    private void SetupControlActions()
    {
        SteamActionMapChange();

        #region General

        _playerInputAsset.Player.Interact.started += ctx =>
        {
            if (debug)
                Debug.Log("Interact.started");
            Interact?.Invoke();
        };

        #endregion

        #region Ball
        _playerInputAsset.Player.StopBall.started += ctx =>
        {
            if (debug)
                Debug.Log("Stop.started");

            // A press-and-release pair for holding; the ball ability starts and ends a hold on
            // these calls.
            StopHold?.Invoke(true);
        };

        _playerInputAsset.Player.StopBall.canceled += ctx =>
        {
            if (debug)
                Debug.Log("Stop.started");

            // A release first reports that the hold has ended, then fires the one-off StopBall
            // action.
            StopHold?.Invoke(false);
            StopBall?.Invoke();
        };

        // The performed phase only logs; gameplay uses the started and canceled phases.
        _playerInputAsset.Player.Attack.performed += ctx =>
        {
            if (debug)
                Debug.Log("Attack.performed");
        };
        _playerInputAsset.Player.Attack.started += ctx =>
        {
            if (debug)
                Debug.Log("Attack.started");

            AttackCharge?.Invoke(true);
        };

        _playerInputAsset.Player.Attack.canceled += ctx =>
        {
            if (debug)
                Debug.Log("Attack.canceled");

            // On release the shot fires before charging is cleared, and any ball hold also ends.
            AttackRelease?.Invoke();
            AttackCharge?.Invoke(false);
            StopHold?.Invoke(false);
                    
        };
        #endregion

        #region Movement
        _playerInputAsset.Player.Jump.performed += ctx =>
        {
            if (debug)
                Debug.Log(".Jump.performed");
                    
        };
        _playerInputAsset.Player.Jump.started += ctx =>
        {
            // Jump fires once per press, while JumpPressing stays true until the button is
            // released.
            Jump?.Invoke();
            JumpPressing?.Invoke(true);
            if (debug)
                Debug.Log("Jump.started");
                    
        };

        _playerInputAsset.Player.Jump.canceled += ctx =>
        {
            JumpPressing?.Invoke(false);
            if (debug)
                Debug.Log("Jump.canceled");

        };
        #endregion


    }

    private void Update()
    {
        // Both maps yield a Vector2; only the source map differs.
        if (isSteamDeck)
        {
            MoveDirection = _playerInputAsset.PlayerValueBase.Move.ReadValue<Vector2>();
        }
        else
        {
            MoveDirection = _playerInputAsset.Player.Move.ReadValue<Vector2>();
        }
            

        // Size of the horizontal input regardless of side, e.g. -0.7 gives 0.7.
        XAbsDirection = Mathf.Abs(MoveDirection.x);
    }
    
    
    private void LoadSettings()
    {
    }

    public void OnEnable()
    {
        _playerInputAsset.Enable();
    }

    public void OnDisable()
    {
        _playerInputAsset.Disable();
    }
}
