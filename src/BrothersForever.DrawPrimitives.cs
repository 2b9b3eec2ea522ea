/*
 * Small 2D helpers that draw through the shared sprite batch and so must run between Begin and
 * End. Filled and outlined rectangles are made by stretching a pixel texture, and text goes
 * through DrawString.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Game
    {
        void FillRectangle(Rectangle rect, Color clr)
        {
            spriteBatch.Draw(imgPixel, rect, clr);
        }
        /// <summary>
        /// All four bars lie inside rect, so thickness grows inward and the corners overlap.
        /// </summary>
        void DrawRectangle(Rectangle rect, Color clr, int thickness = 1)
        {
            spriteBatch.Draw(imgPixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), clr);
            spriteBatch.Draw(imgPixel, new Rectangle(rect.X, rect.Y, thickness, rect.Height), clr);
            spriteBatch.Draw(imgPixel, new Rectangle(rect.X, rect.Y + rect.Height - thickness, rect.Width, thickness), clr);
            spriteBatch.Draw(imgPixel, new Rectangle(rect.X + rect.Width - thickness, rect.Y, thickness, rect.Height), clr);
        }
        public void DrawStringSimplified(string text, Rectangle rect, Color color, SpriteFont font = null, TextAlignment alignment = TextAlignment.TopLeft)
        {
            // A null font falls back to fontDebug. The text is wrapped into rect and the measured
            // size is discarded.
            if (font == null) font = fontDebug;
            DrawString(spriteBatch, font, text, rect, color, alignment, true, new Vector2(0, 0), out _);
        }
        
    }
}
