using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Game
    {
        /// <summary>
        /// The camera at the player's eye, looking along his heading and YAngle.
        /// </summary>
        void ResetProjection()
        {
            viewport = GraphicsDevice.Viewport;
            // Map X becomes 3D X and map Y becomes 3D Z. The height is BasicAltitude in tiles plus
            // the camera offset.
            player3Dlocation = new Vector3(Player.Location.X * TILESIZE3D, Player.BasicAltitude * TILESIZE3D + PLAYER_CAMERA_HEIGHT, Player.Location.Y * TILESIZE3D);
            // A positive YAngle tilts the view down. The horizontal part is scaled by its cosine,
            // so the direction stays unit length whenever Heading is.
            Vector3 direction = new Vector3(Player.Heading.X * (float)Math.Cos(Player.YAngle), -(float)Math.Sin(Player.YAngle), Player.Heading.Y * (float)Math.Cos(Player.YAngle));
            viewMatrix = Matrix.CreateLookAt(player3Dlocation, player3Dlocation + direction, Vector3.Up);
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, viewport.AspectRatio, 0.1f, 1000f);
        }

        void RenderSkybox()
        {
            // Depth is off so the skybox never hides anything drawn later, and culling is off
            // because its faces are seen from inside. Both states are restored afterwards, so it
            // must be drawn before the rest of the scene.
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            modelSkybox.Draw(Matrix.CreateScale(800f) * Matrix.CreateTranslation(player3Dlocation), viewMatrix, projectionMatrix);
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// An upright textured rectangle (monsters, door lock icons), seen from both sides.
        /// </summary>
        void Draw3DverticalRectangle(Matrix transformation, Texture2D texture)
        {
            // Culling is off so both sides are visible. It is restored to counter-clockwise
            // culling at the end.
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            effectNoLight.World = transformation;
            effectNoLight.View = viewMatrix;
            effectNoLight.Projection = projectionMatrix;
            effectNoLight.Texture = texture;
            effectNoLight.CurrentTechnique.Passes[0].Apply();
            GraphicsDevice.SetVertexBuffer(rectangleVerticalBuffer);
            GraphicsDevice.Indices = rectangleIBuffer;
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Messages of the HighOverheadQueue, one at a time: fading in, held, fading out.
        /// </summary>
        public void DrawHighOverheads(float elapsedSeconds)
        {
            // The next queued message starts only once the current one is gone.
            if (CurrentHighOverhead == null)
            {
                if (HighOverheadQueue.Count == 0)
                    return;
                CurrentHighOverhead = HighOverheadQueue[0];
                HighOverheadQueue.RemoveAt(0);
                CurrentHighOverhead.Alpha = 0f;
                CurrentHighOverhead.AlphaAscending = true;
            }
            HighOverhead h = CurrentHighOverhead;
            if (h.AlphaAscending)
            {
                // Alpha changes by 2 per second: a 0.5 s fade in, a 3 s hold from the moment it is
                // full, then a 0.5 s fade out.
                h.Alpha += 2f * elapsedSeconds;
                if (h.Alpha >= 1f)
                {
                    h.Alpha = 1f;
                    h.AlphaAscending = false;
                    h.BeginDisappearanceAt = DateTime.Now.AddSeconds(3);
                }
            }
            else if (h.AlphaDescending)
            {
                h.Alpha -= 2f * elapsedSeconds;
                if (h.Alpha <= 0f)
                    CurrentHighOverhead = null;
            }
            else if (h.BeginDisappearanceAt < DateTime.Now)
            {
                h.AlphaDescending = true;
            }
            int alpha = (int)(255 * MathHelper.Clamp(h.Alpha, 0f, 1f));
            Rectangle rect = new Rectangle(0, 100, SCREENWIDTH - RIGHTBARSIZE, 100);
            // A black copy 2 px down and right acts as a drop shadow under the white text.
            DrawStringSimplified(h.Text, new Rectangle(rect.X + 2, rect.Y + 2, rect.Width, rect.Height), Color.FromNonPremultiplied(0, 0, 0, alpha), fontBig, TextAlignment.Top);
            DrawStringSimplified(h.Text, rect, Color.FromNonPremultiplied(255, 255, 255, alpha), fontBig, TextAlignment.Top);
        }

        /// <summary>
        /// The player menu at PlayerMenuAlfa.
        /// </summary>
        public void DrawPlayerMenu()
        {
            // Rebuilt every frame; only its Alfa comes from PlayerMenuAlfa.
            Popup menu = Popup.CreatePlayerMenu();
            menu.Alfa = PlayerMenuAlfa;
            DrawPopup(menu);
        }
    }
}
