/*
 * Holds an on-screen text line together with its fade state: current alpha, rising and falling
 * flags, and the time to start fading out. The constructor sets only the text, so alpha starts at
 * 0 with both flags off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace BrothersForeverNS
{
    public class HighOverhead
    {
        public string Text;
        public float Alpha;
        public bool AlphaAscending, AlphaDescending;
        public DateTime BeginDisappearanceAt;

        public HighOverhead(string text)
        {
            Text = text;
        }
    }
}
