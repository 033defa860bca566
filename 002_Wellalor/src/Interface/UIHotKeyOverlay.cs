/*
 * Draws the player's hotkey slots as a fading ellipse of blocks. Callers set Timer to show it, and
 * Update counts the timer down by elapsed game time and derives opacity from it. Draw lays out one
 * block per hotkey entry, but only while opacity is above zero. The equipped slot gets brighter
 * colors, and every color is scaled by the opacity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Graphics;

namespace Wellalor.Interface
{
    /// <summary>
    /// Displays weapons in the form of a circular hotkey UI.
    /// </summary>
    public class UIHotKeyOverlay
    {
        private Vector2 _Position = new Vector2(0,0);
        private float _Opacity=0.0f;
        private float _Timer = 0.0f;
        public float Timer { get { return _Timer; } set { _Timer = value; } }

        /// <summary>
        /// Update function
        /// </summary>
        public void Update()
        {
            // Offset of (0, -160) added to every block position.
            _Position = new Vector2(0, -160);
            _Timer -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
            if (_Timer < 0.0f)
            {
                _Timer = 0.0f;
            }
            // A timer above one second keeps full opacity, and the last second fades linearly; for
            // example, Timer 0.4 gives opacity 0.4.
            _Opacity = MathHelper.Clamp(_Timer, 0, 1);
        }

        /// <summary>
        /// Draw function
        /// </summary>
        /// <param name="SpriteBatch">XNA sprite batch.</param>
        public void Draw(SpriteBatch SpriteBatch)
        {
            if (_Opacity > 0)
            {
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                float offset = 0.75f;

                // Draw hotkey elements in an outer circle
                Int32 index = 0;
                foreach (CPlayerState.CHotKey element in Globals.PlayerState.HotKeyArray)
                {
                    // The angle is index over slot count times 2π, starting at the top and running
                    // clockwise on screen; with 8 slots, slot 2 lands at π/2, giving (200, 0).
                    float s = ((float)index / (float)(Globals.PlayerState.HotKeyArray.Length));
                    s *= (float)(Math.PI * 2);
                    // Radii are 200 across and 100 down, shrunk by the 0.75 offset to 150 by 75.
                    Vector2 vec = new Vector2((float)Math.Sin(s) * 200, -(float)Math.Cos(s) * 100);
                    Color col = (index != Globals.PlayerState.EquippedHotKeyIndex) ? Color.Cyan * 0.75f : Color.White;
                    Color iconcol = (index != Globals.PlayerState.EquippedHotKeyIndex) ? Color.Black * 0.25f : Color.Cyan * 0.5f;
                    // Labels are index+1, so the first slot shows 1.
                    InterfaceDrawer.DrawHotKeyBlock(SpriteBatch, (vec * (float)offset) + _Position, offset, index + 1, element.Name, element.Count, element.Texture, col * _Opacity, iconcol * _Opacity);

                    index++;
                }
                SpriteBatch.End();
            }
        }
    }
}
