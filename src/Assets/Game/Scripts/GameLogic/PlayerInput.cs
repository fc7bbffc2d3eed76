/*
 * Wraps Rewired player 0, fetched in Awake, and turns its actions into button states and one-step
 * directions. The input scheme decides where directions go: MoveDirection in the Gameplay scheme,
 * the cursor properties in any other scheme. CheckOnlyForUndo silences both direction kinds and
 * every button except Undo. Button states follow one query order: pressed this frame, released
 * this frame, held, none. Until Awake has set the player, every button and direction query returns
 * None or zero.
 */
using Rewired;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Reads the player's actions through Rewired.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerInput : GlobalBehaviour
    {
        public enum InputSchemes
        {
            Undefined,
            Map,
            Gameplay,
            Tilt
        }

        /// <summary>
        /// OnPress and OnRelease hold only on the frame of the change, and Pressed covers the
        /// frames in between.
        /// </summary>
        public enum ButtonState
        {
            None,
            OnPress,
            Pressed,
            OnRelease
        }

        #region Fields

        public const string HorizontalAction = "Horizontal";
        public const string VerticalAction = "Vertical";
        public const string ConfirmAction = "Confirm";
        public const string UndoAction = "Undo";
        public const string RestartAction = "Restart";
        public const string ShowHintsAction = "ShowHints";
        public const string BackToMapAction = "BackToMap";
        public const string MainMenuAction = "MainMenu";
        public const string ToggleMusicAction = "ToggleMusic";

        /// <summary>
        /// The stick must be pushed beyond half of full scale before CursorDirection reports a
        /// direction.
        /// </summary>
        private const float AxisDeadZone = 0.5f;

        private Rewired.Player _player;

        #endregion

        #region Properties

        public bool InputEnabled => _player != null;

        public InputSchemes InputScheme { get; set; }

        /// <summary>
        /// When set, only the Undo button reports a state, and both MoveDirection and the cursor
        /// properties return zero.
        /// </summary>
        public bool CheckOnlyForUndo { get; set; }

        public ControllerType InputType => ReInput.controllers.GetLastActiveControllerType();

        public bool HasAnyInput => _player != null && _player.GetAnyButton();

        public ButtonState ConfirmButton => GetButtonState(ConfirmAction);
        public ButtonState UndoButton => GetButtonState(UndoAction);
        public ButtonState RestartButton => GetButtonState(RestartAction);
        public ButtonState ShowHintsButton => GetButtonState(ShowHintsAction);
        public ButtonState BackToMapButton => GetButtonState(BackToMapAction);
        public ButtonState MainMenuButton => GetButtonState(MainMenuAction);

        public bool ToggleMusicOnPress => GetButtonState(ToggleMusicAction) == ButtonState.OnPress;

        public bool HasNewMoveDirection => MoveDirection != Vector2.zero;

        /// <summary>
        /// The direction pressed in this frame while playing a puzzle.
        /// </summary>
        public Vector2 MoveDirection =>
            InputScheme == InputSchemes.Gameplay && !CheckOnlyForUndo ? NewDirection() : Vector2.zero;

        /// <summary>
        /// Uses the same pressed-this-frame test as MoveDirection, so it is true only on the frame
        /// a direction is pressed, while CursorDirection follows the held axes.
        /// </summary>
        public bool HasNewCursorDirection =>
            InputScheme != InputSchemes.Gameplay && !CheckOnlyForUndo && NewDirection() != Vector2.zero;

        /// <summary>
        /// The held direction outside of a puzzle (map, menus).
        /// </summary>
        public Vector2 CursorDirection
        {
            get
            {
                if (_player == null || InputScheme == InputSchemes.Gameplay || CheckOnlyForUndo)
                    return Vector2.zero;

                var x = _player.GetAxis(HorizontalAction);
                var y = _player.GetAxis(VerticalAction);
                // The larger axis wins, and a tie goes to horizontal. For example, x 0.7 and y
                // -0.7 gives right, x 0.3 and y -0.8 gives down, and both axes under 0.5 gives
                // zero.
                if (Mathf.Abs(x) >= Mathf.Abs(y) && Mathf.Abs(x) > AxisDeadZone)
                    return x > 0f ? Vector2.right : Vector2.left;
                if (Mathf.Abs(y) > AxisDeadZone)
                    return y > 0f ? Vector2.up : Vector2.down;
                return Vector2.zero;
            }
        }

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();
            // Only the first Rewired player is ever read.
            _player = ReInput.players.GetPlayer(0);
        }

        /// <summary>
        /// True when the frame already points at a different PlayerInput.
        /// </summary>
        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame) =>
            frame.PlayerInput != null && frame.PlayerInput != this;

        private ButtonState GetButtonState(string action)
        {
            // Because && binds tighter than ||, this returns None for a missing player, or in
            // undo-only mode for any action but Undo.
            if (_player == null || CheckOnlyForUndo && action != UndoAction)
                return ButtonState.None;
            // Down is tested before up, so a press and a release in the same frame report OnPress.
            if (_player.GetButtonDown(action))
                return ButtonState.OnPress;
            if (_player.GetButtonUp(action))
                return ButtonState.OnRelease;
            return _player.GetButton(action) ? ButtonState.Pressed : ButtonState.None;
        }

        private Vector2 NewDirection()
        {
            if (_player == null)
                return Vector2.zero;
            // Only one direction is returned per frame: horizontal wins over vertical, and for
            // each axis the positive side is tested before the negative side.
            if (_player.GetButtonDown(HorizontalAction))
                return Vector2.right;
            if (_player.GetNegativeButtonDown(HorizontalAction))
                return Vector2.left;
            if (_player.GetButtonDown(VerticalAction))
                return Vector2.up;
            if (_player.GetNegativeButtonDown(VerticalAction))
                return Vector2.down;
            return Vector2.zero;
        }

        #endregion
    }
}
