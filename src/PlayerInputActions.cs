using System;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as Unity generates them from the input actions asset: one Player map
/// whose Move action reads WASD or the arrow keys as a 2D vector.
/// </summary>
public class PlayerInputActions : IDisposable
{
    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_Move;

    public PlayerInputActions()
    {
        m_Player = new InputActionMap("Player");
        m_Player_Move = m_Player.AddAction("Move");
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow")
            .With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow")
            .With("Right", "<Keyboard>/rightArrow");
    }

    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly PlayerInputActions m_Wrapper;
        public PlayerActions(PlayerInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction Move => m_Wrapper.m_Player_Move;
        public void Enable() => m_Wrapper.m_Player.Enable();
        public void Disable() => m_Wrapper.m_Player.Disable();
    }

    public void Dispose()
    {
        m_Player.Dispose();
    }
}
