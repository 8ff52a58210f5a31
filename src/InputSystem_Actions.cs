/*
 * Defines the Player action map in code: Move reads a 2D vector, Attack reads the left mouse
 * button and Sprint reads the Q key. The actions deliver input only between Enable and Disable.
 */
using UnityEngine.InputSystem;

// Действия ввода проекта (карта Player), как их генерирует Unity из InputSystem_Actions.inputactions
public class InputSystem_Actions
{
    public PlayerActions Player { get; } = new PlayerActions();

    public class PlayerActions
    {
        public InputAction Move { get; } = new InputAction("Move", InputActionType.Value);
        public InputAction Attack { get; } = new InputAction("Attack", InputActionType.Button, "<Mouse>/leftButton");
        public InputAction Sprint { get; } = new InputAction("Sprint", InputActionType.Button, "<Keyboard>/q");

        public PlayerActions()
        {
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            // A second composite on the same action, so the arrow keys move exactly as WASD does.
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        }

        /// <summary>
        /// Both methods switch all three actions together.
        /// </summary>
        public void Enable()
        {
            Move.Enable();
            Attack.Enable();
            Sprint.Enable();
        }

        public void Disable()
        {
            Move.Disable();
            Attack.Disable();
            Sprint.Disable();
        }
    }
}
