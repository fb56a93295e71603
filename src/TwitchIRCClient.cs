/*
 * Minimal IRC client for Twitch chat over a raw TCP socket. ConnectAsync opens the socket and
 * sends the login lines, and JoinChannelAsync sends JOIN. ListenForMessages starts a background
 * thread that hands each received line to the callback given at construction, and Disconnect stops
 * everything and closes it. Joining and listening use the streams that ConnectAsync creates, so it
 * has to run first. Outcomes reach callers through onSuccess and onFailure callbacks rather than
 * exceptions.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;

public class TwitchIRCClient
{
    // TWITCH_IRC_HOST / TWITCH_IRC_PORT point the client at another server (tests use a local one).
    private string ircServer = Environment.GetEnvironmentVariable("TWITCH_IRC_HOST") ?? "irc.chat.twitch.tv";
    /// <summary>
    /// Falls back to port 6667 when the variable is missing or is not an integer.
    /// </summary>
    private int ircPort = int.TryParse(Environment.GetEnvironmentVariable("TWITCH_IRC_PORT"), out int port) ? port : 6667;
    private TcpClient tcpClient;
    private StreamReader inputStream;
    private StreamWriter outputStream;
    private Action<string> msgCallback;
    private bool isListening;

    public TwitchIRCClient(Action<string> msgCallback)
    {
        this.msgCallback = msgCallback;
    }

    public async Task ConnectAsync(string username, Action onSuccess, Action onFailure)
    {
        try
        {
            tcpClient = new TcpClient();
            await tcpClient.ConnectAsync(ircServer, ircPort);

            inputStream = new StreamReader(tcpClient.GetStream());
            outputStream = new StreamWriter(tcpClient.GetStream());

            // The login lines go out as PASS then NICK and are flushed together. Nothing is read
            // back to confirm them, so onSuccess means only that the socket opened and the writes
            // completed.
            await outputStream.WriteLineAsync("PASS justinfan");
            await outputStream.WriteLineAsync("NICK " + username);
            await outputStream.FlushAsync();

            onSuccess?.Invoke();
        }
        catch (Exception ex)
        {
            Debug.LogError("Error connecting to Twitch IRC: " + ex.Message);
            onFailure?.Invoke();
        }
    }
    public void Disconnect()
    {        
        // Clearing isListening first makes the read loop exit at its next check.
        isListening = false;

        // Ensure proper cleanup
        if (inputStream != null)
        {
            inputStream.Close();
        }
        if (outputStream != null)
        {
            outputStream.Close();
        }
        if (tcpClient != null)
        {
            tcpClient.Close();
        }

        // Nulling the fields makes IsConnected return false afterwards.
        this.inputStream = null;
        this.outputStream = null;
        this.tcpClient = null;
    }

    public async Task JoinChannelAsync(string channel, Action onSuccess, Action onFailure)
    {
        // Joining requires a connected socket; otherwise the failure callback runs and nothing is
        // written.
        if (tcpClient != null && tcpClient.Connected)
        {
            await outputStream.WriteLineAsync("JOIN #" + channel);
            await outputStream.FlushAsync();
            onSuccess?.Invoke();
        }
        else
        {
            Debug.LogError("Not connected to IRC server.");
            onFailure?.Invoke();
        }
    }

    public void ListenForMessages()
    {
        isListening = true;

        // ReadLine blocks, so reading runs on its own thread. Any read or callback exception is
        // dropped and the loop continues while isListening is true and the server keeps the stream open.
        Thread listenThread = new Thread(() =>
        {
            while (isListening)
            {
                try
                {
                    string line = inputStream.ReadLine();
                    // A null line means the server closed the stream, which ends the thread.
                    if (line == null)
                    {
                        break;
                    }
                    // msgCallback runs on this background thread, not on Unity's main thread.
                    msgCallback(line);
                }
                catch (Exception)
                {
                }
            }
        });

        listenThread.Start();
    }

    public bool IsConnected()
    {
        // TcpClient.Connected reflects the state after the last socket operation, not a live check
        // of the connection.
        return tcpClient != null && tcpClient.Connected;
    }
}
