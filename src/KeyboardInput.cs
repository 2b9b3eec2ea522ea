/*
 * Collects text from the window's TextInput event. Printable characters append to Buffer,
 * Backspace and Enter only set flags, and other control characters are dropped. The reader empties
 * all three with ClearBuffer after handling them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BrothersForeverNS
{
    /// <summary>
    /// Text typed into the window, collected until the game reads it.
    /// </summary>
    public class KeyboardInput
    {
        public string Buffer = "";
        public bool BackSpace;
        public bool Enter;

        public KeyboardInput(GameWindow window)
        {
            window.TextInput += (sender, e) =>
            {
                if (e.Key == Keys.Back)
                    BackSpace = true;
                else if (e.Key == Keys.Enter)
                    Enter = true;
                else if (!char.IsControl(e.Character))
                    Buffer += e.Character;
            };
        }

        public void ClearBuffer()
        {
            Buffer = "";
            BackSpace = false;
            Enter = false;
        }
    }
}
