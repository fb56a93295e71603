/*
 * Drives the game's feedback and level components through the shared scene of HubTest and its base
 * classes, where EngineHost steps frames and simulated seconds and reads or writes serialized
 * private fields. Each test builds only the objects it needs with the Mk, Player, Ball, Body and
 * On helpers, advances time, and then checks visible state: text, colours, parents, camera
 * targets, positions, FMOD parameters and loaded scenes. Several tests check pooling by finding
 * exactly one instance of a type, inactive ones included, after it has been used twice.
 */
using System.Collections.Generic;
using System.Linq;
using AlvoLio.Tools;
using Cinemachine;
using FMODUnity;
using ScriptableObjectEvent;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Combat feedback, camera, level elements, scriptable-object events and the idle demo.</summary>
public class FeedbackAndLevelTests : HubTest
{
    /// <summary>
    /// Returns an active object of the type, as FindObjectOfType does; tests use it where the scene
    /// holds exactly one.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>A trigger box whose forwarder hands balls that enter it to the given handler, as the level's portals are wired.</summary>
    static Transform Portal(float x, UnityEngine.Events.UnityAction<Collider2D> entered)
    {
        // Only colliders tagged Ball are forwarded, and the persistent listener added below is the
        // kind the editor serializes, so the forwarder calls it just as it would a scene-wired
        // one.
        var forward = Mk<LANRIRIA_CollisionForward2D>("Portal", null, ("Tags", new[] { "Ball" }));
        forward.transform.position = new Vector3(x, 0, 0);
        forward.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        UnityEventTools.AddPersistentListener(EngineHost.GetField<TriggerEvent2D>(forward, "EnterTriggerEvent"), entered);
        return forward.transform;
    }

    [Fact]
    public void AHitDropsItsAmountFromThePoolAndShakesTheCameraNoise()
    {
        var health = Enemy<MonsterHealth>(new Vector2(2, 0));
        // One frame lets the new objects start before the camera noise component is looked up.
        EngineHost.Frame();
        var noise = Find<CinemachineBasicMultiChannelPerlin>();

        // After this hit one drop text shows 3 and both noise gains are 6; 0.6 s later the gains
        // are back at 0 and the text has hidden itself.
        health.DecreaseHealth(3, false, true);
        var text = Assert.Single(Object.FindObjectsOfType<DmgTextDrop>());
        Assert.Equal("3", text.GetComponent<TextMeshPro>().text);
        Assert.Equal((6f, 6f), (noise.m_AmplitudeGain, noise.m_FrequencyGain));
        EngineHost.Run(0.6f);
        Assert.Equal((0f, 0f), (noise.m_AmplitudeGain, noise.m_FrequencyGain));
        Assert.False(text.gameObject.activeSelf);

        // With the second argument true the amount goes to the punch text, so the drop text is
        // only reused by the next hit, which shows 1.
        health.DecreaseHealth(2, true, false);
        health.DecreaseHealth(1, false, false);
        // The same drop text instance comes back, which shows it went back to a pool rather than
        // being destroyed and recreated.
        Assert.Same(text, Assert.Single(Object.FindObjectsOfType<DmgTextDrop>()));
        Assert.Equal("1", text.GetComponent<TextMeshPro>().text);
        Assert.Equal("2", Find<DmgTextPunch>().GetComponent<TextMeshPro>().text);
    }

    [Fact]
    public void ASplatTakenAgainFromThePoolHasTheColourOfTheNewHit()
    {
        var spawner = Find<ParticleSplatterSpawner>();
        var drop = new GameObject("Drop");
        // The splat prefab needs its DropBehaviour wired to the renderer whose colour the test
        // reads.
        Set(drop.AddComponent<DropBehaviour>(), ("spriteRenderer", drop.AddComponent<SpriteRenderer>()));
        EngineHost.MakePrefab(drop);
        Set(spawner, ("dropSprites", new[] { new Sprite() }), ("splatPrefab", drop));
        var ground = new GameObject("Ground");
        // A collision list keyed on the ground object, so the callback sent below finds one
        // collision event at the origin.
        spawner.GetComponent<ParticleSystem>().collisionEvents[ground] = new List<ParticleCollisionEvent> { new ParticleCollisionEvent(Vector3.zero) };
        EngineHost.Frame();
        foreach (var colour in new[] { Color.red, Color.green })
        {
            spawner.currentSplatColor = colour;
            // Calls the particle collision callback by message, the way the engine delivers it.
            spawner.gameObject.SendMessage("OnParticleCollision", ground, SendMessageOptions.DontRequireReceiver);
            Assert.Equal(colour, Find<DropBehaviour>().GetComponent<SpriteRenderer>().color);
            EngineHost.Run(5.1f); // faded out and back in the pool
        }
        // Counting inactive objects too, only one splat ever existed, so the second colour was
        // applied to the pooled one.
        Assert.Single(Object.FindObjectsOfType<DropBehaviour>(true));
    }

    [Fact]
    public void StatusMarkersFollowThePlayerForTheirTime()
    {
        var player = Player(Vector2.zero);
        var fx = Effector.Instance;
        GameObject Marker(string field) => EngineHost.GetField<GameObject>(fx, field);

        fx.Slow(true);
        fx.Danger(true, 1f);
        fx.StickToGround(1f);
        // While active, each marker is reparented under the player so it follows them.
        Assert.All(new[] { "slowEffect", "dangerEffect", "stickEffect" }, f => Assert.True(Marker(f).activeSelf && Marker(f).transform.parent == player.transform));
        EngineHost.Run(1.1f);
        // Once the one-second danger time has passed, the poison sign's alpha sits at 1 to two
        // decimal places.
        Assert.Equal(1f, EngineHost.GetField<SpriteRenderer>(Marker("dangerEffect").GetComponent<PoisonSign>(), "sign").color.a, 2);
        // The stick marker ends with its unstick animation trigger, then switches off half a
        // second later.
        Assert.Contains("unstick", Marker("stickEffect").GetComponent<Animator>().firedTriggers);
        EngineHost.Run(0.5f);
        Assert.False(Marker("stickEffect").activeSelf);

        fx.Slow(false);
        fx.Danger(false);
        // Clearing puts these markers back under the effector, inactive.
        Assert.All(new[] { "slowEffect", "dangerEffect" }, f => Assert.True(!Marker(f).activeSelf && Marker(f).transform.parent == fx.transform));
    }

    [Fact]
    public void CameraTriggerMovesTheVirtualCameraAndBallFollowCyclesItsViews()
    {
        var transition = Mk<CinemachineVirtualCamera>("TransitionCam");
        transition.gameObject.AddComponent<CamTransition>();
        var point = Go().transform;
        var trigger = Mk<TriggerCamTransition>(null, null, ("cameraLookPoint", point));
        trigger.transform.position = new Vector3(5, 0, 0);
        trigger.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        var player = Player(Vector2.zero);
        // Moving the player into the trigger box at x = 5 and waiting three frames lets the
        // trigger aim the transition camera at the look point.
        player.transform.position = new Vector3(5, 0, 0);
        EngineHost.Frames(3);
        Assert.Same(point, transition.Follow);
        Assert.Same(point, transition.LookAt);

        var balls = new[] { Ball(new Vector2(0, 1), Vector2.zero), Ball(new Vector2(0, 3), Vector2.zero) };
        // The stage's ball list is what the follow camera picks from.
        EngineHost.SetField(Stage, "ballInstances", balls);
        var switchView = new InputAction();
        var (start, wide) = (Go().transform, Go().transform);
        var vcam = Mk<CinemachineVirtualCamera>();
        Mk<CamBallFollow>(null, null, ("action", switchView), ("startPos", start), ("bigPos", wide), ("vcam", vcam), ("activateTime", 1f));
        EngineHost.Frame();
        // A frame after the ball-follow camera appears, the transition camera component is off and
        // the view sits at the start point.
        Assert.False(transition.enabled);
        Assert.Same(start, vcam.Follow);
        // After the activateTime of 1 s the camera leaves its start point for the second ball, the
        // one at y = 3.
        EngineHost.Run(1.1f);
        Assert.Same(balls[1].transform, vcam.Follow);
        // Each press of the view action toggles between the wide point with orthographic size 15
        // and the start point with size 6.75.
        switchView.Perform(1f);
        Assert.Equal((wide, 15f), (vcam.Follow, vcam.m_Lens.OrthographicSize));
        switchView.Perform(1f);
        Assert.Equal((start, 6.75f), (vcam.Follow, vcam.m_Lens.OrthographicSize));
    }

    [Fact]
    public void PortalsVentilatorAndDetectorActOnBalls()
    {
        var pair = Mk<BallPortalPair>();
        var (left, right) = (Portal(0, pair.EnteredPortalL), Portal(10, pair.EnteredPortalR));
        Set(pair, ("portalColL", left.GetComponent<Collider2D>()), ("portalColR", right.GetComponent<Collider2D>()), ("portalPosL", left), ("portalPosR", right),
            ("burstL", Mk<ParticleSystem>()), ("burstR", Mk<ParticleSystem>()));
        // The ball starts 2 units left of the left portal at 10 units per second, so within 0.25 s
        // it reaches it and comes out at the right portal at x = 10, with that side's burst
        // playing.
        var ball = Ball(new Vector2(-2, 0), new Vector2(10, 0));
        ball.GetComponent<Rigidbody2D>().gravityScale = 1;
        EngineHost.Run(0.25f);
        Assert.InRange(ball.transform.position.x, 10, 12);
        Assert.True(EngineHost.GetField<ParticleSystem>(pair, "burstR").isPlaying);
        EngineHost.Run(0.5f);
        // Half a second later it is past x = 14, so it left the right portal still moving right.
        Assert.True(ball.transform.position.x > 14);

        var fan = Mk<VentilatorBlow>("Fan", null, ("blowStrenght", 1f));
        fan.transform.position = new Vector3(30, 0, 0);
        // The 6 by 6 fan box centred at x = 30 spans x 27 to 33, so the ball at x = 31 starts
        // inside it.
        fan.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(6, 6);
        fan.GetComponent<BoxCollider2D>().isTrigger = true;
        var blown = Ball(new Vector2(31, 0), Vector2.zero);
        blown.GetComponent<Rigidbody2D>().gravityScale = 1;

        var seen = new List<Collider2D>();
        // With single detection on, the detector at x = 34 must report the blown ball exactly once
        // over the half second.
        var detector = Mk<BallDetector>("Detector", null, ("doSingleDetection", true));
        detector.transform.position = new Vector3(34, 0, 0);
        EngineHost.GetField<UnityEngine.Events.UnityEvent<Collider2D>>(detector, "HandleColliderEvent").AddListener(seen.Add);
        EngineHost.Run(0.5f);
        // The fan pushes towards +x: the ball gains positive x velocity and moves past x = 32.
        Assert.True(blown.RBody.velocity.x > 0 && blown.transform.position.x > 32);
        Assert.Equal(new Collider2D[] { blown.GetComponent<Collider2D>() }, seen);
    }

    [Fact]
    public void KickedTrashSwitchesItsSpriteOnlyWhileFast()
    {
        var trash = Body(Vector2.zero, "Trash");
        var sprite = trash.GetComponent<SpriteRenderer>();
        var script = On<Trash>(trash, ("rb", Rb(trash.transform)), ("rbSprite", sprite), ("sprites", new[] { new Sprite(), new Sprite(), new Sprite() }), ("velocityFactor", 1f));
        Collider2D Hitter(float speed)
        {
            // The hitter is placed well away from the trash; only the speed given to its body
            // differs between the two hits.
            var hitter = Body(new Vector2(0, 20), "Hitter");
            Rb(hitter.transform).velocity = new Vector2(speed, 0);
            return hitter.GetComponent<Collider2D>();
        }
        EngineHost.Frame();
        var first = sprite.sprite;
        script.AddVelocity(Hitter(4)); // a sprite every 1/16 s
        // Waits at most 0.5 s of simulated time for the sprite to change.
        Assert.True(Until(() => sprite.sprite != first, 0.5f));
        script.AddVelocity(Hitter(0.5f)); // 4 s a sprite, past the 1 s threshold: it stops switching
        var shown = sprite.sprite;
        EngineHost.Run(5f);
        Assert.Same(shown, sprite.sprite);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EventToPlayerAngleOfAnObjectFlyingStraightAwayIs180(bool useRigidbody)
    {
        var shot = Body(new Vector2(2, 0), "Shot");
        Rb(shot.transform).velocity = new Vector2(-3, 0);
        var emitter = On<StudioEventEmitter>(shot);
        emitter.Play();
        // The theory runs once with _useRigidbody on and once with it off, and both must give the
        // same angle.
        On<FMODEventToPlayerAngle>(shot, ("studioEventEmitters", new List<StudioEventEmitter> { emitter }), ("_useRigidbody", useRigidbody));
        EngineHost.Frames(3); // it flies before the player is there
        // The shot at x = 2 flies left at 3 units per second while the player stands at x = 4, so
        // it moves straight away from the player and the parameter must read 180 to one decimal.
        Player(new Vector2(4, 0));
        EngineHost.Frame();
        Assert.Equal(180, emitter.EventInstance.rec.Parameters["Event_Player_Angle"], 1);
    }

    [Fact]
    public void RaisingAnEventCallsEveryListenerEvenWhenOneUnregistersDuringTheCall()
    {
        var evt = ScriptableObject.CreateInstance<IntEvent>();
        var got = new List<string>();
        IntEventListener Listener(string name)
        {
            var l = Mk<IntEventListener>(name, null, ("Event", evt));
            l.Response.AddListener(v => got.Add(name + v));
            return l;
        }
        var a = Listener("a");
        Listener("b");
        var quitter = Listener("q");
        quitter.Response.AddListener(_ => quitter.gameObject.SetActive(false));
        a.ToStringResponse.AddListener(s => got.Add("text " + s));
        EngineHost.Frame();

        evt.Raise(5);
        evt.Raise(6);

        // Listeners answer in reverse order of registration: q, then b, then a, whose text
        // response follows its int response. q switches itself off during the first raise, yet b
        // and a still hear 5, and q no longer answers 6.
        Assert.Equal(new[] { "q5", "b5", "a5", "text 5", "b6", "a6", "text 6" }, got);
    }

    [Fact]
    public void IdleDemoLoadsAfterSixtySecondsWithoutInput()
    {
        var demo = Mk<DEMOPlay>();
        var anyInput = new InputAction();
        // Any performed input resets the idle timer.
        anyInput.performed += _ => demo.ResetTimer();
        anyInput.Enable();

        EngineHost.Run(50f);
        anyInput.Press();
        // The press at 50 s restarts the count: 59.5 s after it nothing has loaded, and by 61.5 s
        // the DemoPlay scene is loaded.
        EngineHost.Run(59.5f);
        Assert.Empty(EngineHost.LoadedScenes);
        EngineHost.Run(2f);
        Assert.Equal("DemoPlay", EngineHost.LoadedScenes.First());
    }
}
