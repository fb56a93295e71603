/*
 * Persistent singleton that owns the Twitch chat connection and turns chat lines into UserCommand
 * events. Connect builds a fresh TwitchIRCClient, connects, joins channelName, starts listening
 * and reports the result through callbacks. Every received line passes through ProcessMessage,
 * which raises OnUserCommand for lines the converter recognizes as commands. ActivateStandby
 * test-connects to a channel, shows its name and disconnects again, leaving the channel stored for
 * later Connect calls.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

public class TwitchManager : MonoBehaviour
{
    [field: SerializeField]
    public TwitchVoteDisplay TwitchVoteDisplay { get; private set; }

    [SerializeField]
    private string channelName;

    [SerializeField]
    private TMP_Text channelNameText;

    [field: SerializeField]
    public bool IsConnected { get; private set; }

    [field: SerializeField]
    public bool IsStandby { get; private set; }

    [SerializeField]
    private bool isDebugMessages = false;

    public Action<UserCommand> OnUserCommand;

    public static TwitchManager Instance;

    private TwitchIRCClient client;

    private TwitchMessageConverter msgConverter;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
            // A duplicate destroys only this component, not its GameObject.
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this);
        }
    }

    public async void ActivateStandby(string channelName, Action onSuccess, Action onFailure)
    {
        this.channelName = channelName;
        await Connect(onSuccess, onFailure);

        // Standby is set only after a successful test connection. The connection is closed right
        // away, and the channel stays in channelName for later Connect calls.
        if (IsConnected)
        {
            Debug.Log("Twitch Standby activated");
            IsStandby = true;
            Disconnect();

            channelNameText.text = channelName;
            channelNameText.gameObject.SetActive(true);
        }
    }

    public void DeactivateStandby()
    {
        Disconnect();
        IsStandby = false;

        channelNameText.text = string.Empty;
        channelNameText.gameObject.SetActive(false);
    }

    public async Task Connect(Action onSuccess, Action onFailure)
    {
        bool isJoined = false;
        bool isConnected = false;

        if(msgConverter == null)
        {
            msgConverter = new TwitchMessageConverter();
        }

        // An earlier client that is still connected is closed before a new one replaces it.
        if (client != null && client.IsConnected())
        {
            client.Disconnect();
            client = null;
        }

        client = new TwitchIRCClient(ProcessMessage);

        await client.ConnectAsync("justinfan171016", () => isConnected = true, () => isConnected = false);

        // The join is attempted even after a failed connect; in that case it reports failure
        // itself because the socket is not connected.
        await client.JoinChannelAsync(channelName, () => isJoined = true, () => isJoined = false);

        client.ListenForMessages();

        // IsConnected becomes true only here and false only through Disconnect; both connect and
        // join must succeed.
        if (isConnected && isJoined)
        {
            IsConnected = true;
            onSuccess?.Invoke();
        }
        else
        {
            onFailure?.Invoke();
        }
    }

    public void Disconnect()
    {
        Debug.Log("Twitch disconnected");
        client.Disconnect();
        IsConnected = false;
    }

    private void OnDestroy()
    {
        if (IsConnected)
        {
            client?.Disconnect();
        }
    }
    private void ProcessMessage(string message)
    {
        if(isDebugMessages)
        {
            Debug.Log(message);
        }

        if (msgConverter.IsCommand(message))
        {
            // Because ProcessMessage is the client's callback, OnUserCommand fires on the client's
            // read thread.
            UserCommand userCommand = msgConverter.ExtractUserCommand(message);            
            Debug.Log($"EXTRACTED: " + userCommand.user + " " + userCommand.command);
            OnUserCommand?.Invoke(userCommand);
        }
    }
}
