/*
 * Builds an input action asset in code, with a Player map of five actions and a PlayerValueBase
 * map with one Move action. The actions get no bindings here. Enable and Disable switch both maps
 * at once, and the struct wrappers look the actions up by name.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Input actions of the player, in the shape the Input System generates from the input actions
/// asset: the "Player" map and the "PlayerValueBase" map used on Steam Deck.
/// </summary>
public class PlayerInputAsset
{
    public InputActionAsset asset { get; }

    private readonly InputActionMap m_Player;
    private readonly InputActionMap m_PlayerValueBase;

    public PlayerInputAsset()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        m_Player = asset.AddActionMap("Player");
        m_Player.AddAction("Move");
        m_Player.AddAction("Jump");
        m_Player.AddAction("Attack");
        m_Player.AddAction("StopBall");
        m_Player.AddAction("Interact");
        m_PlayerValueBase = asset.AddActionMap("PlayerValueBase");
        m_PlayerValueBase.AddAction("Move");
    }

    public void Enable() => asset.Enable();

    public void Disable() => asset.Disable();

    /// <summary>
    /// Each read builds a new wrapper around the same map, so keeping a wrapper works the same as
    /// reading the property again.
    /// </summary>
    public PlayerActions Player => new PlayerActions(m_Player);

    public PlayerValueBaseActions PlayerValueBase => new PlayerValueBaseActions(m_PlayerValueBase);

    public struct PlayerActions
    {
        private readonly InputActionMap map;

        public PlayerActions(InputActionMap map) { this.map = map; }

        /// <summary>
        /// Each access looks the action up by name, so renaming an action in the constructor makes
        /// this indexer throw.
        /// </summary>
        public InputAction Move => map["Move"];
        public InputAction Jump => map["Jump"];
        public InputAction Attack => map["Attack"];
        public InputAction StopBall => map["StopBall"];
        public InputAction Interact => map["Interact"];
    }

    public struct PlayerValueBaseActions
    {
        private readonly InputActionMap map;

        public PlayerValueBaseActions(InputActionMap map) { this.map = map; }

        public InputAction Move => map["Move"];
    }
}
