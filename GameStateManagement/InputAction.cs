using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    /// <summary>
    /// A set of gamepad buttons and keys that trigger one action.
    /// </summary>
    public class InputAction
    {
        readonly Buttons[] buttons;
        readonly Keys[] keys;
        readonly bool newPressOnly;

        /// <summary>
        /// Either array may be null. With newPressOnly, only a press that was up last frame counts.
        /// </summary>
        public InputAction(Buttons[] buttons, Keys[] keys, bool newPressOnly)
        {
            this.buttons = buttons ?? new Buttons[0];
            this.keys = keys ?? new Keys[0];
            this.newPressOnly = newPressOnly;
        }

        /// <summary>
        /// True when the action is pressed by controllingPlayer, or by any player when it is null.
        /// </summary>
        public bool Evaluate(InputState state, PlayerIndex? controllingPlayer, out PlayerIndex player)
        {
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                player = (PlayerIndex)i;
                if (controllingPlayer.HasValue && controllingPlayer.Value != player)
                    continue;

                foreach (Buttons button in buttons)
                {
                    if (state.CurrentGamePadStates[i].IsButtonDown(button) && !(newPressOnly && state.LastGamePadStates[i].IsButtonDown(button)))
                        return true;
                }
                foreach (Keys key in keys)
                {
                    if (state.CurrentKeyboardStates[i].IsKeyDown(key) && !(newPressOnly && state.LastKeyboardStates[i].IsKeyDown(key)))
                        return true;
                }
            }
            player = PlayerIndex.One;
            return false;
        }
    }
}
