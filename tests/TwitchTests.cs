/*
 * Exercises the game's Twitch chat code against an in-process IRC server whose loopback port is
 * published through two environment variables, set in the constructor and cleared in Dispose. The
 * first test drives the settings handler through activate, deactivate and a failed reconnect. The
 * second checks the bare client. The third has five chat users vote on the map. Until polls a
 * condition while pumping engine frames, and MainThread installs the engine's synchronization
 * context so awaits in game code resume inside those frames.
 */
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Databox;
using TMPro;
using TwitchIrc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The streamer's channel setting and the chat vote on the next map node, against the
/// IRC server replacement on a free loopback port (TWITCH_IRC_HOST / TWITCH_IRC_PORT).
/// </summary>
public class TwitchTests : MapScreenTest
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own server and port.
    /// </summary>
    readonly IrcServer server = new IrcServer();
    /// <summary>
    /// Every socket opened by Chatter is kept here so Dispose can close it.
    /// </summary>
    readonly List<TcpClient> chatters = new List<TcpClient>();

    public TwitchTests()
    {
        // Both variables are set before any game code runs in the test.
        Environment.SetEnvironmentVariable("TWITCH_IRC_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("TWITCH_IRC_PORT", server.Port.ToString());
    }

    /// <summary>Makes the test thread Unity's main thread, so awaits in the game resume in a frame.</summary>
    sealed class MainThread : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the context that
        /// was current before the swap.
        /// </summary>
        readonly SynchronizationContext previous = SynchronizationContext.Current;
        public MainThread() => SynchronizationContext.SetSynchronizationContext(EngineHost.s_MainThread);
        public void Dispose() => SynchronizationContext.SetSynchronizationContext(previous);
    }

    /// <summary>Waits (at most 5 s of real time) for `done`, running frames meanwhile when `frames` is set.</summary>
    static bool Until(Func<bool> done, bool frames = true)
    {
        var clock = Stopwatch.StartNew();
        // The limit is 5 s of wall-clock time, not engine time. The final call to done() lets a
        // condition that became true on the last pass still succeed.
        while (!done() && clock.Elapsed.TotalSeconds < 5)
        {
            // Callers pass frames = false when they only wait on server-side state or on other
            // threads.
            if (frames) EngineHost.Frame();
            Thread.Sleep(5);
        }
        return done();
    }

    /// <summary>
    /// The list is read under its own lock because tests wait on it with frames off, while another
    /// thread writes to it.
    /// </summary>
    static bool Logged(string message) { lock (Debug.Messages) return Debug.Messages.Contains(message); }

    static TMP_Text Text(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        // The RectTransform is added before the TextMeshProUGUI, so the text lives under a UI
        // transform. A null parent leaves it at the scene root.
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent);
        return go.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>Another chat user: a plain IRC client that joins the channel.</summary>
    StreamWriter Chatter(string nick, string channel)
    {
        var tcp = new TcpClient();
        tcp.Connect(IPAddress.Loopback, server.Port);
        chatters.Add(tcp);
        // IRC lines end in CRLF. AutoFlush sends each command at once, so server-side waits see it
        // without further calls.
        var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        writer.WriteLine("PASS oauth:none");
        writer.WriteLine("NICK " + nick);
        writer.WriteLine("JOIN " + channel);
        return writer;
    }

    [Fact]
    public void ChannelSettingProvesTheStandbyAndIsSavedDeactivatingClearsIt()
    {
        using var mainThread = new MainThread();
        BootSaves();
        var channelText = Text("ChannelName");
        var manager = Add<TwitchManager>(("channelNameText", channelText));
        var (input, prompt) = (new GameObject("Input").AddComponent<TMP_InputField>(), Text("Prompt"));
        var (activate, deactivate) = (new GameObject("Activate").AddComponent<Button>(), new GameObject("Deactivate").AddComponent<Button>());
        var handler = Add<TwitchSettingsHandler>(("settingsSave", SettingsSave), ("textActivateButton", Text("Label")), ("channelInputfield", input),
            ("prompt", prompt), ("activateButton", activate), ("deactivateButton", deactivate));
        EngineHost.Frame();

        input.text = "streamer";
        // Assigning text does not raise the end-of-edit event, so the handler is called directly.
        handler.SetChannel(input.text); // the input field's end-of-edit event
        handler.ActivateTwitchConnection();

        Assert.True(Until(() => prompt.text.StartsWith("Connected")));
        // The check logs in anonymously and joins the channel.
        Assert.Equal(new[] { "*: PASS justinfan", "*: NICK justinfan171016", "justinfan171016: JOIN #streamer" }, server.Received());
        // Afterwards it leaves again: the channel ends empty while the manager stays on standby
        // without being connected.
        Assert.True(Until(() => server.Members("#streamer").Length == 0, false));
        Assert.True(manager.IsStandby);
        Assert.False(manager.IsConnected);
        Assert.Equal(("streamer", true), (channelText.text, channelText.gameObject.activeSelf));
        Assert.Equal((false, true, false), (activate.gameObject.activeSelf, deactivate.gameObject.activeSelf, input.interactable));
        // Reloading from disk shows the channel was written to the settings file, not only held in
        // memory.
        var saved = Db(SettingsSave.savePath, true);
        saved.LoadDatabase();
        Assert.Equal("streamer", DataBoxTools.GetChannel(saved).Value);

        // Deactivation takes effect synchronously, so it is asserted with no wait.
        handler.DeactivateTwitchConnection();
        Assert.False(manager.IsStandby);
        Assert.Equal(("", false), (channelText.text, channelText.gameObject.activeSelf));
        Assert.Equal(("Disconnected.", true, true), (prompt.text, activate.gameObject.activeSelf, input.interactable));

        server.Dispose(); // nothing listens on the port any more
        handler.ActivateTwitchConnection();
        Assert.True(Until(() => prompt.text.StartsWith("Could not connect")));
        Assert.False(manager.IsStandby);
        Assert.True(activate.enabled);
        manager.Disconnect(); // the failed client's listen thread runs until it is disconnected
    }

    [Fact]
    public void ClientIsNotConnectedBeforeConnectingAndStopsListeningWhenTheServerCloses()
    {
        // nulls stays 0 in this test, which shows that a closed server is not reported to the
        // callback as a null line.
        int lines = 0, nulls = 0;
        var client = new TwitchIRCClient(line => { if (line == null) nulls++; else lines++; });
        Assert.False(client.IsConnected());
        client.ConnectAsync("justinfan1", null, null).Wait();
        client.ListenForMessages();
        // The server answers registration with exactly one line. No engine is involved, so no
        // frames are run.
        Assert.True(Until(() => lines == 1, false)); // the welcome
        server.Dispose();
        // This gives the listen thread time to see the closed connection before the null count is
        // checked.
        Thread.Sleep(100);
        Assert.Equal(0, nulls);
        client.Disconnect();
    }

    [Fact]
    public void ChatVoteOnTheMapClicksTheWinningNode()
    {
        using var mainThread = new MainThread();
        var chat = new[] { "alice", "bob", "carol", "dave", "erin" }.ToDictionary(n => n, n => Chatter(n, "#streamer"));
        // All five chatters must have joined before the map opens, so none of their messages race
        // their JOIN.
        Assert.True(Until(() => server.Members("#streamer").Length == 5, false));
        (TMP_Text title, Transform options, EventSystem events) = (null, null, null);
        var (buttons, _, map) = OpenMapAfterFirstStage(container =>
        {
            events = new GameObject("EventSystem").AddComponent<EventSystem>();
            var option = new GameObject("Option");
            var row = Set(option.AddComponent<TwitchVoteOptionDisplay>(), ("voteCount", Text("Count", option.transform)), ("voteOption", Text("Option", option.transform)),
                ("CanvasGroup", option.AddComponent<CanvasGroup>()), ("normalColor", Color.white), ("winnerColor", Color.green), ("loserColor", Color.gray));
            EngineHost.MakePrefab(option);
            // Starting on standby with a channel set is what lets the vote connect once the map
            // shows.
            var manager = Add<TwitchManager>(("IsStandby", true), ("channelName", "streamer"), ("channelNameText", Text("ChannelName")));
            var display = new GameObject("VoteDisplay").AddComponent<TwitchVoteDisplay>();
            display.transform.SetParent(manager.transform);
            (title, options) = (Text("Title", display.transform), new GameObject("Options").transform);
            options.SetParent(display.transform);
            Set(display, ("titleText", title), ("countdownText", Text("Countdown", display.transform)), ("optionTemplate", row), ("optionsRoot", options),
                ("canvasGroup", display.gameObject.AddComponent<CanvasGroup>()));
            Set(manager, ("TwitchVoteDisplay", display));
            var number = Text("VoteNumber");
            EngineHost.MakePrefab(number.gameObject);
            // The duration is 5; isBlockInput turns the EventSystem off for the vote, which is
            // checked before and after.
            Add<LevelSelectVote>(("runSave", RunSave), ("stageElementsContainer", container), ("voteTextPrefab", number.gameObject),
                ("title", "Next stage?"), ("duration", 5), ("isBlockInput", true));
        });

        map.SetButtonSelected(); // the map is shown
        Assert.True(Until(() => title.text == "Next stage?"));
        Assert.False(events.enabled);
        // The game's anonymous nick joins the channel only once the vote is running.
        Assert.True(Until(() => server.Members("#streamer").Contains("justinfan171016"), false));
        // The button labelled "2" is named after its node's position, which is matched against the
        // saved map below.
        string second = buttons.Cast<Transform>().Single(b => b.GetComponentInChildren<TMP_Text>()?.text == "2").name;

        // Expected tally: carol's "!1" counts for lv1, alice moves from lv1 to lv2, bob votes lv2,
        // and dave is ignored, giving lv1 = 1 and lv2 = 2.
        chat["alice"].WriteLine("PRIVMSG #streamer :!lv1");
        chat["bob"].WriteLine("PRIVMSG #streamer :!lv2");
        chat["carol"].WriteLine("PRIVMSG #streamer :!1");
        chat["dave"].WriteLine("PRIVMSG #streamer :2"); // no "!": not a command
        chat["alice"].WriteLine("PRIVMSG #streamer :!2"); // alice's vote moves
        // Waiting for all five PRIVMSG lines at the server fixes their order before erin's line.
        Assert.True(Until(() => server.Received().Count(l => l.Contains("PRIVMSG")) == 5, false));
        chat["erin"].WriteLine("PRIVMSG #streamer :!lv3"); // no such option; the last line the game reads
        // Erin's unknown command is logged only after the game has read every earlier line, so the
        // tally is complete.
        Assert.True(Until(() => Logged("Error: Command not found!"), false));
        // Eight seconds outruns the 5-second vote, so the result is applied.
        EngineHost.Run(8f);

        var rows = options.Cast<Transform>().Select(o => o.GetComponent<TwitchVoteOptionDisplay>()).ToList();
        // Only the two offered options get rows. The winner's count turns green and the loser's
        // gray.
        Assert.Equal(new[] { ("lv1", 1, Color.gray), ("lv2", 2, Color.green) }, rows.Select(r => (r.Option, r.Count, EngineHost.GetField<TMP_Text>(r, "voteCount").color)));
        Assert.True(events.enabled);
        Assert.Equal("GeneralLevel", EngineHost.ActiveScene);
        var winner = SavedMap().Single(n => n.position.ToString() == second).position;
        var run = SavedRun();
        Assert.Equal((winner.x, winner.y), (State<IntType>(run, "CurrentStageX").Value, State<IntType>(run, "CurrentStageY").Value));
        // After the vote the game's nick leaves, so the channel holds the five chatters again.
        Assert.True(Until(() => server.Members("#streamer").Length == 5, false));
    }

    public override void Dispose()
    {
        // The game's client is disconnected before the server closes so that its listen thread
        // ends. Tests without a manager skip this step.
        if (TwitchManager.Instance != null) EngineHost.GetField<TwitchIRCClient>(TwitchManager.Instance, "client")?.Disconnect();
        foreach (var c in chatters) c.Close();
        server.Dispose();
        Environment.SetEnvironmentVariable("TWITCH_IRC_HOST", null);
        Environment.SetEnvironmentVariable("TWITCH_IRC_PORT", null);
        base.Dispose();
    }
}
