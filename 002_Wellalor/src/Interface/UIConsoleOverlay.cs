/*
 * Keeps a scrolling log of colored text lines. Print appends a line that starts 500 units to the
 * left, Update eases every line toward a slot stacked upward by its age, and Draw renders only the
 * newest 36 lines plus an optional version string. The lines live in one list capped at 100 and
 * ordered oldest first.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Graphics;

namespace Wellalor.Interface
{
    public class UIConsoleOverlay
    {
        public void Update(GameTime GameTime)
        {
            float elapsedTime = (float)GameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < _LineList.Count; i++)
            {
                CLine line = _LineList[i];
                Vector2 targetLocation;
                targetLocation.X = 0;
                // The newest line sits one spacing above zero and older ones stack higher: with 3
                // lines, indices 0, 1 and 2 target Y -60, -40 and -20.
                targetLocation.Y = (_LineList.Count - i) * -_LineSpacing;

                // Each call closes a quarter of the remaining distance, so new lines slide in from
                // X -500 over several frames.
                line.Position.X = MathHelper.Lerp(line.Position.X, targetLocation.X, 0.25f);
                line.Position.Y = MathHelper.Lerp(line.Position.Y, targetLocation.Y, 0.25f);
            }
        }
        public void Draw(SpriteBatch SpriteBatch)
        {
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            Vector2 Offset;
            // Added to every line's position, so the newest line's target Y of -20 draws at 340.
            Offset.X = -640.0f;
            Offset.Y = 360.0f;

            float scale = 0.45f;
            // Only the last 36 lines are drawn; with 50 lines, drawing starts at index 14.
            int lineIndex = _LineList.Count - 36;
            if (lineIndex < 0) lineIndex = 0;
            for (int i = lineIndex; i < _LineList.Count; i++)
            {
                CLine line = _LineList[i];
                Vector2 size = Globals.FontBoldOutline.MeasureString(line.Text);
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, line.Text, line.Position + Offset, line.Color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            }

            if (Globals.VersionString != null)
            {
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, Globals.VersionString, 
                    new Vector2(520.0f, 340.0f), 
                    Color.Cyan, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
            }

            SpriteBatch.End();
        }

        public void Print(string Text)
        {
            Print(Text, Color.Yellow);
        }
        public void Print(string Text, Color Color)
        {
            CLine line = new CLine();
            line.Position = new Vector2(-500.0f, 0.0f);
            line.Text = Text;
            line.Color = Color;

            _LineList.Add(line);
            // Drops the oldest line once more than 100 are held, keeping the list at 100.
            if (_LineList.Count > 100) _LineList.RemoveAt(0);
        }

        private List<CLine> _LineList = new List<CLine>();
        private float _LineSpacing = 20;

        public class CLine
        {
            public string Name;
            public string Text;
            public Color Color;
            public Vector2 Position;
        }
    }
}
