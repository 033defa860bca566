/*
 * Draws user-interface elements in a coordinate space centered on the screen. Each drawing call
 * takes positions in interface units, multiplies them by Globals.InterfaceScale and adds
 * Globals.ScreenResolutionHalf before handing them to SpriteBatch, so an interface position of
 * (0,0) lands at the screen center. The nine-patch methods apply that transform themselves; the
 * other helpers, such as color-coded text, input prompts and the hotkey and weapon blocks, go
 * through the scaled Draw and DrawString overloads, so their offsets are also in interface units.
 * DoWordWrap and DrawStringWithColorCoding share a '^' color-code convention in text, and GetColor
 * supplies the palette those codes index. Besides the lazily built palette, the methods read
 * shared values from Globals, which must be set up before any call.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Wellalor.Graphics;
using Wellalor.Manager;

namespace Wellalor.Graphics
{
    /// <summary>
    /// Holds no instances and every method is static, drawing through the SpriteBatch it is given,
    /// so the caller must already have called Begin on that batch.
    /// </summary>
    public static class InterfaceDrawer
    {
        /* consider color array here */
        private static Color[] _ColorArray;

        /* Measures the length of a given string to position newlines correctly */
        public static string DoWordWrap (string Text, float Width, SpriteFont Font, float FontScale, ref int LineCount)
        {
            // Returns Text with '\n' inserted before each word that would push the running line
            // width past Width, and reports the number of lines through LineCount. LineCount is
            // set to 1 before the null check, so a null Text yields null with a count of 1.
            LineCount = 1;
            if (Text == null)
            {
                return null;
            }

            // Width is converted into unscaled font units so it can be compared with MeasureString
            // results; for example Width 600 with FontScale 1.5 becomes 400.
            Width /= FontScale;

            string CurrentWord = String.Empty;
            // The extra capacity leaves room for inserted newlines; the builder still grows if
            // more are needed.
            StringBuilder line = new StringBuilder (Text.Length + 32);
            // Splitting on single spaces means consecutive spaces produce empty words, each of
            // which is still measured and followed by a space in the output.
            string[] WordsArray = Text.Split (' ');

            float LineLength = 0.0f;

            for (int i = 0; i < WordsArray.Length; i++)
            {
                string CurrentWord2 = WordsArray[i];
                if (CurrentWord2.Length >= 2)
                {
                    // A word starting with '^' carries a color code; only the characters from
                    // index 2 onward are measured, so "^3red" is measured as "red". The word
                    // written to the output below keeps the code.
                    if (CurrentWord2[0] == '^')
                    {
                        string CurrentWordPlain = "";
                        for (int j = 2; j < CurrentWord2.Length; ++j)
                        {
                            CurrentWordPlain += CurrentWord2[j];
                        }
                        CurrentWord2 = CurrentWordPlain;
                    }
                }
                // The trailing space is measured because a space is appended after every word.
                float WordSize = Font.MeasureString (CurrentWord2 + " ").X;

                // A word wider than Width on its own is never split; it simply gets its own line.
                // The check also applies to the first word, so a too-wide first word makes the
                // output start with a newline and LineCount 2.
                if (LineLength + WordSize > Width)
                {
                    line.Append ('\n');
                    // The new line starts out holding the word being placed.
                    LineLength = WordSize;
                    LineCount++;
                }
                else
                {
                    LineLength += WordSize;
                }
                // The original word, color code included, is appended, so the result always ends
                // with a trailing space.
                line.Append (WordsArray[i]);
                line.Append (' ');
            }

            return line.ToString ();
        }

        /// <summary>
        /// Draws Texture over DestinationRectangle as a 3x3 grid: corners keep their size (times
        /// EdgeScale), edges stretch in one direction and the center in both. Edges is read as
        /// border thicknesses in texture pixels: X is left, Y top, Width right and Height bottom.
        /// </summary>
        public static void DrawNinePatch (SpriteBatch SpriteBatch, Texture2D Texture,
            Rectangle DestinationRectangle, Color Color, Rectangle Edges, float EdgeScale)
        {
            float InterfaceScale = Globals.InterfaceScale;

            // Interface units to screen pixels: X = -100 with InterfaceScale 2 and a
            // half-resolution of 640 gives -200 + 640 = 440. Width and height are only scaled.
            DestinationRectangle.X = (int)(DestinationRectangle.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            DestinationRectangle.Y = (int)(DestinationRectangle.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            DestinationRectangle.Width = (int)(DestinationRectangle.Width * InterfaceScale);
            DestinationRectangle.Height = (int)(DestinationRectangle.Height * InterfaceScale);
            // Borders are scaled by both the caller's EdgeScale and the interface scale.
            EdgeScale *= InterfaceScale;

            // Four column boundaries: outer left, inner left, inner right, outer right.
            float[] DestinationX = new float[4];
            DestinationX[0] = DestinationRectangle.Left;
            DestinationX[3] = DestinationRectangle.Right;
            DestinationX[1] = (int)(DestinationX[0] + Edges.X * EdgeScale);
            DestinationX[2] = (int)(DestinationX[3] - Edges.Width * EdgeScale);

            // If the left and right borders overlap, both inner boundaries collapse to their
            // midpoint and the middle column gets zero width. Example: left 440, right 480 and
            // borders of 32 give 472 and 448, which both become 460.
            if (DestinationX[1] > DestinationX[2])
            {
                DestinationX[1] = (DestinationX[1] + DestinationX[2]) * 0.5f;
                DestinationX[2] = DestinationX[1];
            }

            float[] DestinationY = new float[4];
            DestinationY[0] = DestinationRectangle.Top;
            DestinationY[3] = DestinationRectangle.Bottom;
            DestinationY[1] = (int)(DestinationY[0] + Edges.Y * EdgeScale);
            DestinationY[2] = (int)(DestinationY[3] - Edges.Height * EdgeScale);

            if (DestinationY[1] > DestinationY[2])
            {
                DestinationY[1] = (DestinationY[1] + DestinationY[2]) * 0.5f;
                DestinationY[2] = DestinationY[1];
            }

            // Source boundaries are fractions of the texture width from 0 to 1, turned back into
            // pixels per cell, so the border regions taken from the texture do not depend on
            // EdgeScale.
            float[] SourceX = new float[4];
            SourceX[0] = 0;
            SourceX[3] = 1;
            SourceX[1] = SourceX[0] + (float)Edges.X / Texture.Width;
            SourceX[2] = SourceX[3] - (float)Edges.Width / Texture.Width;

            float[] SourceY = new float[4];
            SourceY[0] = 0;
            SourceY[3] = 1;
            SourceY[1] = SourceY[0] + (float)Edges.Y / Texture.Height;
            SourceY[2] = SourceY[3] - (float)Edges.Height / Texture.Height;

            // Each cell pairs boundary i with i+1 in both the destination and source arrays, rows
            // outer and columns inner.
            for (int Y = 0; Y < 3; ++Y)
            {
                for (int X = 0; X < 3; ++X)
                {
                    // Cells with zero or negative width or height, such as a collapsed middle
                    // column, are skipped.
                    if (DestinationX[X + 1] > DestinationX[X] && DestinationY[Y + 1] > DestinationY[Y])
                    {
                        Rectangle NewDestinationRectangle = new Rectangle ((int)DestinationX[X], (int)DestinationY[Y],
                            (int)(DestinationX[X + 1] - DestinationX[X]), (int)(DestinationY[Y + 1] - DestinationY[Y]));

                        Rectangle NewSourceRectangle = new Rectangle ((int)(SourceX[X] * Texture.Width),
                            (int)(SourceY[Y] * Texture.Height), (int)((SourceX[X + 1] - SourceX[X]) * Texture.Width),
                            (int)((SourceY[Y + 1] - SourceY[Y]) * Texture.Height));

                        SpriteBatch.Draw (Texture, NewDestinationRectangle, NewSourceRectangle, Color);
                    }
                }
            }
        }

        /// <summary>
        /// Same nine-patch layout as DrawNinePatch, plus a strip LeftExtension wide left of the
        /// panel and RightExtension wide right of it in every row. Each strip stretches a single
        /// texture column: the leftmost one on the left and the rightmost one on the right.
        /// </summary>
        public static void DrawNinePatchWithExtensionsLR (SpriteBatch SpriteBatch, Texture2D Texture,
            Rectangle DestinationRectangle, Color Color, Rectangle Edges, float EdgeScale, float LeftExtension, float RightExtension)
        {
            float InterfaceScale = Globals.InterfaceScale;
            // Extensions are scaled only by the interface scale, not by EdgeScale.
            LeftExtension *= InterfaceScale;
            RightExtension *= InterfaceScale;
            DestinationRectangle.X = (int)(DestinationRectangle.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            DestinationRectangle.Y = (int)(DestinationRectangle.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            DestinationRectangle.Width = (int)(DestinationRectangle.Width * InterfaceScale);
            DestinationRectangle.Height = (int)(DestinationRectangle.Height * InterfaceScale);
            EdgeScale *= InterfaceScale;

            float[] DestinationX = new float[4];
            DestinationX[0] = DestinationRectangle.Left;
            DestinationX[3] = DestinationRectangle.Right;
            DestinationX[1] = (int)(DestinationX[0] + Edges.X * EdgeScale);
            DestinationX[2] = (int)(DestinationX[3] - Edges.Width * EdgeScale);

            if (DestinationX[1] > DestinationX[2])
            {
                DestinationX[1] = (DestinationX[1] + DestinationX[2]) * 0.5f;
                DestinationX[2] = DestinationX[1];
            }

            float[] DestinationY = new float[4];
            DestinationY[0] = DestinationRectangle.Top;
            DestinationY[3] = DestinationRectangle.Bottom;
            DestinationY[1] = (int)(DestinationY[0] + Edges.Y * EdgeScale);
            DestinationY[2] = (int)(DestinationY[3] - Edges.Height * EdgeScale);

            if (DestinationY[1] > DestinationY[2])
            {
                DestinationY[1] = (DestinationY[1] + DestinationY[2]) * 0.5f;
                DestinationY[2] = DestinationY[1];
            }

            float[] SourceX = new float[4];
            SourceX[0] = 0;
            SourceX[3] = 1;
            SourceX[1] = SourceX[0] + (float)Edges.X / Texture.Width;
            SourceX[2] = SourceX[3] - (float)Edges.Width / Texture.Width;

            float[] SourceY = new float[4];
            SourceY[0] = 0;
            SourceY[3] = 1;
            SourceY[1] = SourceY[0] + (float)Edges.Y / Texture.Height;
            SourceY[2] = SourceY[3] - (float)Edges.Height / Texture.Height;

            for (int Y = 0; Y < 3; ++Y)
            {
                for (int X = 0; X < 3; ++X)
                {
                    // Left extension for this row; its width works out to LeftExtension and it
                    // ends exactly at the panel's left edge. It is not subject to the size check
                    // applied to the grid cells.
                    if (X == 0)
                    {
                        Rectangle NewDestinationRectangle = new Rectangle ((int)(DestinationX[X] - LeftExtension), (int)DestinationY[Y],
                            (int)(DestinationX[X] - (DestinationX[X] - LeftExtension)), (int)(DestinationY[Y + 1] - DestinationY[Y]));

                        Rectangle NewSourceRectangle = new Rectangle ((int)(SourceX[X] * Texture.Width),
                            (int)(SourceY[Y] * Texture.Height), 1,
                            (int)((SourceY[Y + 1] - SourceY[Y]) * Texture.Height));

                        SpriteBatch.Draw (Texture, NewDestinationRectangle, NewSourceRectangle, Color);
                    }

                    // Same rule as DrawNinePatch: only cells with positive width and height are
                    // drawn.
                    if (DestinationX[X + 1] > DestinationX[X] && DestinationY[Y + 1] > DestinationY[Y])
                    {
                        Rectangle NewDestinationRectangle = new Rectangle ((int)DestinationX[X], (int)DestinationY[Y],
                            (int)(DestinationX[X + 1] - DestinationX[X]), (int)(DestinationY[Y + 1] - DestinationY[Y]));

                        Rectangle NewSourceRectangle = new Rectangle ((int)(SourceX[X] * Texture.Width),
                            (int)(SourceY[Y] * Texture.Height), (int)((SourceX[X + 1] - SourceX[X]) * Texture.Width),
                            (int)((SourceY[Y + 1] - SourceY[Y]) * Texture.Height));

                        SpriteBatch.Draw (Texture, NewDestinationRectangle, NewSourceRectangle, Color);
                    }

                    // The right extension starts at the panel's right edge and samples the
                    // texture's last column (texture width minus 1).
                    if (X == 2)
                    {
                        Rectangle NewDestinationRectangle = new Rectangle ((int)DestinationX[X + 1], (int)DestinationY[Y],
                            (int)(RightExtension), (int)(DestinationY[Y + 1] - DestinationY[Y]));

                        Rectangle NewSourceRectangle = new Rectangle ((int)(SourceX[X + 1] * Texture.Width - 1),
                            (int)(SourceY[Y] * Texture.Height), 1,
                            (int)((SourceY[Y + 1] - SourceY[Y]) * Texture.Height));

                        SpriteBatch.Draw (Texture, NewDestinationRectangle, NewSourceRectangle, Color);
                    }
                }
            }
        }

        /// <summary>
        /// Draws Texture stretched over DestinationRectangle after converting it from interface
        /// units to screen pixels; position and size are truncated to whole pixels.
        /// </summary>
        public static void Draw (SpriteBatch SpriteBatch, Texture2D Texture,
            Rectangle DestinationRectangle, Color Color)
        {
            float InterfaceScale = Globals.InterfaceScale;

            DestinationRectangle.X = (int)(DestinationRectangle.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            DestinationRectangle.Y = (int)(DestinationRectangle.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            DestinationRectangle.Width = (int)(DestinationRectangle.Width * InterfaceScale);
            DestinationRectangle.Height = (int)(DestinationRectangle.Height * InterfaceScale);

            SpriteBatch.Draw (Texture, DestinationRectangle, Color);
        }

        /// <summary>
        /// Position is mapped to screen pixels and the texture's own size is scaled by
        /// InterfaceScale, so a 64-pixel texture at scale 2 covers 128 screen pixels.
        /// </summary>
        public static void Draw (SpriteBatch SpriteBatch, Texture2D Texture,
            Vector2 Position, Color Color)
        {
            float InterfaceScale = Globals.InterfaceScale;

            Position.X = (int)(Position.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            Position.Y = (int)(Position.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);

            SpriteBatch.Draw (Texture, Position, null, Color, 0.0f, Vector2.Zero, Globals.InterfaceScale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Like the rectangle overload above but draws only SourceRectangle of the texture; null
        /// draws the whole texture.
        /// </summary>
        public static void Draw (SpriteBatch SpriteBatch, Texture2D Texture, Rectangle DestinationRectangle,
            Rectangle? SourceRectangle, Color Color)
        {
            float InterfaceScale = Globals.InterfaceScale;

            DestinationRectangle.X = (int)(DestinationRectangle.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            DestinationRectangle.Y = (int)(DestinationRectangle.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            DestinationRectangle.Width = (int)(DestinationRectangle.Width * InterfaceScale);
            DestinationRectangle.Height = (int)(DestinationRectangle.Height * InterfaceScale);

            SpriteBatch.Draw (Texture, DestinationRectangle, SourceRectangle, Color);        
        }

        /// <summary>
        /// Position counterpart of the overload above; the drawn size is the source region times
        /// InterfaceScale.
        /// </summary>
        public static void Draw (SpriteBatch SpriteBatch, Texture2D Texture, Vector2 Position,
            Rectangle? SourceRectangle, Color Color)
        {
            float InterfaceScale = Globals.InterfaceScale;

            Position.X = (int)(Position.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            Position.Y = (int)(Position.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);

            SpriteBatch.Draw (Texture, Position, SourceRectangle, Color, 0.0f, Vector2.Zero, Globals.InterfaceScale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Rotation, Origin, effects and depth pass through unchanged; Origin stays in texture
        /// pixels and is not scaled.
        /// </summary>
        public static void Draw (SpriteBatch SpriteBatch, Texture2D Texture, Rectangle DestinationRectangle,
            Rectangle? SourceRectangle, Color Color, float Rotation, Vector2 Origin,
            SpriteEffects SpriteEffects, float LayerDepth)
        {
            float InterfaceScale = Globals.InterfaceScale;

            DestinationRectangle.X = (int)(DestinationRectangle.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            DestinationRectangle.Y = (int)(DestinationRectangle.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            DestinationRectangle.Width = (int)(DestinationRectangle.Width * InterfaceScale);
            DestinationRectangle.Height = (int)(DestinationRectangle.Height * InterfaceScale);

            SpriteBatch.Draw (Texture, DestinationRectangle, SourceRectangle, Color, Rotation, Origin, SpriteEffects, LayerDepth);        
        }

        /// <summary>
        /// The caller's Scale is multiplied by InterfaceScale, so Scale 0.5 at InterfaceScale 2
        /// draws at 1.0.
        /// </summary>
        public static void Draw (SpriteBatch SpriteBatch, Texture2D Texture, Vector2 Position,
            Rectangle? SourceRectangle, Color Color, float Rotation, Vector2 Origin, float Scale,
            SpriteEffects SpriteEffects, float LayerDepth)
        {
            float InterfaceScale = Globals.InterfaceScale;

            Position.X = (int)(Position.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            Position.Y = (int)(Position.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            Scale *= InterfaceScale;

            SpriteBatch.Draw (Texture, Position, SourceRectangle, Color, Rotation, Origin, Scale, SpriteEffects, LayerDepth);
        }

        /// <summary>
        /// Per-axis version: both components of Scale are multiplied by InterfaceScale.
        /// </summary>
        public static void Draw (SpriteBatch SpriteBatch, Texture2D Texture, Vector2 Position,
            Rectangle? SourceRectangle, Color Color, float Rotation, Vector2 Origin, Vector2 Scale,
             SpriteEffects SpriteEffects, float LayerDepth)
        {
            float InterfaceScale = Globals.InterfaceScale;

            Position.X = (int)(Position.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            Position.Y = (int)(Position.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            Scale *= InterfaceScale;

            SpriteBatch.Draw (Texture, Position, SourceRectangle, Color, Rotation, Origin, Scale, SpriteEffects, LayerDepth);        
        }

        /// <summary>
        /// Draws text at the interface scale with no rotation; the position snaps to whole screen
        /// pixels.
        /// </summary>
        public static void DrawString (SpriteBatch SpriteBatch, SpriteFont SpriteFont, String Text, Vector2 Position,
            Color Color)
        {
            float InterfaceScale = Globals.InterfaceScale;

            Position.X = (int)(Position.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            Position.Y = (int)(Position.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);

            SpriteBatch.DrawString (SpriteFont, Text, Position, Color, 0.0f, Vector2.Zero, InterfaceScale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// The font scale is the caller's Scale times InterfaceScale; the last two parameters
        /// default to no effects and depth 0.
        /// </summary>
        public static void DrawString (SpriteBatch SpriteBatch, SpriteFont SpriteFont, String Text, Vector2 Position,
            Color Color, float Rotation, Vector2 Origin, float Scale, SpriteEffects SpriteEffects = SpriteEffects.None, float LayerDepth = 0.0f)
        {
            float InterfaceScale = Globals.InterfaceScale;

            Position.X = (int)(Position.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            Position.Y = (int)(Position.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            Scale *= InterfaceScale;

            SpriteBatch.DrawString (SpriteFont, Text, Position, Color, Rotation, Origin, Scale, SpriteEffects, LayerDepth);        
        }

        /// <summary>
        /// Per-axis scale counterpart of the overload above.
        /// </summary>
        public static void DrawString (SpriteBatch SpriteBatch, SpriteFont SpriteFont, String Text, Vector2 Position,
            Color Color, float Rotation, Vector2 Origin, Vector2 Scale, SpriteEffects SpriteEffects, float LayerDepth)
        {
            float InterfaceScale = Globals.InterfaceScale;

            Position.X = (int)(Position.X * InterfaceScale + Globals.ScreenResolutionHalf.X);
            Position.Y = (int)(Position.Y * InterfaceScale + Globals.ScreenResolutionHalf.Y);
            Scale *= InterfaceScale;

            SpriteBatch.DrawString (SpriteFont, Text, Position, Color, Rotation, Origin, Scale, SpriteEffects, LayerDepth);
        }

        /* return a pure color by index */
        public static Color GetColor (int ColorIndex)
        {
            // The palette is filled once, on the first call, and reused afterwards.
            if (_ColorArray == null)
            {
                _ColorArray = new Color[32];
                // Entries are ARGB values converted by MathHelper.ARGBToColor; '^' color codes in
                // text select them by position.
                _ColorArray[0] = MathHelper.ARGBToColor (0xFFFFFFFF);
                _ColorArray[1] = MathHelper.ARGBToColor (0xFFFF0000);
                _ColorArray[2] = MathHelper.ARGBToColor (0xFF00FF00);
                _ColorArray[3] = MathHelper.ARGBToColor (0xFFFFFF00);
                _ColorArray[4] = MathHelper.ARGBToColor (0xFF0000FF);
                _ColorArray[5] = MathHelper.ARGBToColor (0xFF00FFFF);
                _ColorArray[6] = MathHelper.ARGBToColor (0xFFFF00FF);
                _ColorArray[7] = MathHelper.ARGBToColor (0xFF000000);
                _ColorArray[8] = MathHelper.ARGBToColor (0xFFFF7F00);

                _ColorArray[9] = MathHelper.ARGBToColor (0xFF7F7F7F);
                _ColorArray[10] = MathHelper.ARGBToColor (0xFFBFBFBF);
                _ColorArray[11] = MathHelper.ARGBToColor (0xFFBFBFBF);
                _ColorArray[12] = MathHelper.ARGBToColor (0xFF007F00);
                _ColorArray[13] = MathHelper.ARGBToColor (0xFF7F7F00);
                _ColorArray[14] = MathHelper.ARGBToColor (0xFF00007F);
                _ColorArray[15] = MathHelper.ARGBToColor (0xFF7F0000);
                _ColorArray[16] = MathHelper.ARGBToColor (0xFF7F3F00);

                _ColorArray[17] = MathHelper.ARGBToColor (0xFFFF9919);
                _ColorArray[18] = MathHelper.ARGBToColor (0xFF007F7F);
                _ColorArray[19] = MathHelper.ARGBToColor (0xFF7F007F);
                _ColorArray[20] = MathHelper.ARGBToColor (0xFF1CA9C9);
                _ColorArray[21] = MathHelper.ARGBToColor (0xFF8F509D);
                _ColorArray[22] = MathHelper.ARGBToColor (0xFF3399CC);
                _ColorArray[23] = MathHelper.ARGBToColor (0xFFCCFFCC);
                _ColorArray[24] = MathHelper.ARGBToColor (0xFF006633);

                _ColorArray[25] = MathHelper.ARGBToColor (0xFFFF0033);
                _ColorArray[26] = MathHelper.ARGBToColor (0xFFB21919);
                _ColorArray[27] = MathHelper.ARGBToColor (0xFFB21919);
                _ColorArray[28] = MathHelper.ARGBToColor (0xFFCC9933);
                _ColorArray[29] = MathHelper.ARGBToColor (0xFF999933);
                _ColorArray[30] = MathHelper.ARGBToColor (0xFFFFFFBF);
                _ColorArray[31] = MathHelper.ARGBToColor (0xFFFFFF7F);
            }

            // Indexes wrap modulo 32, so 37 selects entry 5. C# % keeps the sign of the left
            // operand, so a negative index stays negative and the array access throws
            // IndexOutOfRangeException; callers must pass zero or more.
            ColorIndex = ColorIndex % _ColorArray.Length;

            return _ColorArray[ColorIndex];
        }

        /// <summary>
        /// Maps '0' to '9' to their values; any other character gives 0, so 'a' returns 0 rather
        /// than failing.
        /// </summary>
        public static int CharToDigit (char Char)
        {
            int Digit = Char - '0';

            if (Digit < 0 || Digit > 9)
                Digit = 0;

            return Digit;
        }

        /// <summary>
        /// Draws Text one character at a time so each can take its own color. UnrollCount caps the
        /// number of steps, where one step is a printable character, a newline or a whole '^' color
        /// code; a count below the number of steps draws only a prefix of the text.
        /// </summary>
        public static void DrawStringWithColorCoding (SpriteBatch SpriteBatch, SpriteFont SpriteFont,
            string Text, int UnrollCount, Vector2 Position, Color DefaultColor, float Rotation, float Scale)
        {
            // Offset is kept in unrotated text space and passed through MathHelper.RotatePoint
            // with Rotation for each character before Position is added.
            Vector2 Offset = Vector2.Zero;

            Color DrawColor = DefaultColor;

            int TextIndex = 0;

            for (int i = 0; i < UnrollCount; ++i)
            {
                // Text must hold at least one character when UnrollCount is positive, since this
                // first read happens before any length check.
                char Char = Text[TextIndex];

                // A code is '^' followed by up to two digits read as a decimal number: "^12" gives
                // 12, "^3x" gives 3 and leaves 'x' to be drawn, and '^' with no digit gives 0.
                if (Char == '^')
                {
                    ++TextIndex;
                    // A '^' or a code that reaches the end of Text ends the loop before the color
                    // change is applied.
                    if (TextIndex >= Text.Length)
                        break;

                    int ColorIndex = 0;

                    // The first digit of the code is read here; a second digit may follow below.
                    Char = Text[TextIndex];
                    if (Char >= '0' && Char <= '9')
                    {
                        ColorIndex += CharToDigit (Char);
                        ++TextIndex;
                        if (TextIndex >= Text.Length)
                            break;
                    }

                    Char = Text[TextIndex];

                    if (Char >= '0' && Char <= '9')
                    {
                        // A second digit shifts the first one into the tens place.
                        ColorIndex *= 10;
                        ColorIndex += CharToDigit (Char);
                        ++TextIndex;
                        if (TextIndex >= Text.Length)
                            break;
                    }

                    // The palette color replaces the current color, but the default color's alpha
                    // is kept, so a translucent default also makes coded text translucent.
                    DrawColor = GetColor (ColorIndex);
                    DrawColor.A = DefaultColor.A;
                }
                else if (Char == '\n')
                {
                    // A newline at the end of Text ends the loop; otherwise the pen returns to the
                    // line start and moves down by the font's line spacing times Scale.
                    ++TextIndex;
                    if (TextIndex >= Text.Length)
                        break;
                    Offset.X = 0;
                    Offset.Y += SpriteFont.LineSpacing * Scale;
                }
                else
                {
                    // Position and Offset are in interface units; the called DrawString overload
                    // applies InterfaceScale to both the position and the font scale, so the
                    // spacing computed here matches the drawn glyph size.
                    DrawString (SpriteBatch, SpriteFont, Char.ToString (), MathHelper.RotatePoint (Offset, Rotation) + Position,
                        DrawColor, Rotation, Vector2.Zero, Scale, SpriteEffects.None, 0.0f);

                    // The pen advances by the character's measured width plus the font's Spacing,
                    // times Scale.
                    Offset.X += (SpriteFont.MeasureString (Char.ToString ()).X + SpriteFont.Spacing) * Scale;

                    ++TextIndex;
                    if (TextIndex >= Text.Length)
                        break;
                }
            }
        }

        /// <summary>
        /// Draws a prompt for one logical input: a bracketed key or button label, or a gamepad
        /// button icon, chosen by whether the keyboard currently has input priority, followed by an
        /// optional caption.
        /// </summary>
        public static void DrawInput (SpriteBatch SpriteBatch, Vector2 Position, Color Color,
                        float Scale, Wellalor.Manager.CControlManager.EInput Input, Vector2 TextOffset, string Caption = null)
        {
            // A zero TextOffset means use the default of (-30, -10), so a caller cannot request an
            // exact zero offset.
            if (TextOffset == Vector2.Zero) TextOffset = new Vector2 (-30, -10);

            string InputText = null;
            Texture2D InputImage = null;

            // Fixed labels or icons for the inputs listed here. Where a branch sets nothing, as on
            // the keyboard side of MenuTabLeft and MenuTabRight, the input map lookup below
            // decides.
            if (Input == Wellalor.Manager.CControlManager.EInput.MenuSelect)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InputText = "[Enter]";
                }
                else
                {
                    InputImage = Globals.IconGamepadButtonA;
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.MenuBack)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InputText = "[Esc]";
                }
                else
                {
                    InputImage = Globals.IconGamepadButtonB;
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.MenuTabLeft)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                }
                else
                {
                    InputText = "[LB]";
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.MenuTabRight)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                }
                else
                {
                    InputText = "[RB]";
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.ButtonShield)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InputText = "[RMB]";
                }
                else
                {
                    InputText = "[LT]";
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.ButtonFire)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InputText = "[LMB]";
                }
                else
                {
                    InputText = "[RT]";
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.MenuExit)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InputText = "[BKSP]";
                }
                else
                {
                    InputImage = Globals.IconGamepadButtonY;
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.PanUp)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InputText = "[Q]";
                }
                else
                {
                    InputText = "[RT]";
                }
            }
            else if (Input == Wellalor.Manager.CControlManager.EInput.PanDown)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InputText = "[Z]";
                }
                else
                {
                    InputText = "[LT]";
                }
            }

            // Fallback: the first InputMapList entry for this input supplies the label. On
            // keyboard the key name is used, or the mouse button name when the key is Keys.None;
            // on gamepad face buttons become icons and the other listed buttons become text. A
            // gamepad button not in the switch leaves both null, and nothing is drawn.
            if (InputText == null && InputImage == null)
            {
                foreach (Wellalor.Manager.CControlManager.SInputMap InputMap in Globals.ControlManager.InputMapList)
                {
                    if (InputMap.Input == Input)
                    {
                        if (Globals.ControlManager.KeyboardHasInputPriority)
                        {
                            if (InputMap.KeyboardButton != Keys.None)
                                InputText = "[" + InputMap.KeyboardButton.ToString() + "]";
                            else
                                InputText = "[" + InputMap.MouseButton.ToString() + "]";
                        }
                        else
                        {
                            switch (InputMap.GamepadButton)
                            {
                                case Buttons.A:
                                    InputImage = Globals.IconGamepadButtonA;
                                    break;

                                case Buttons.B:
                                    InputImage = Globals.IconGamepadButtonB;
                                    break;

                                case Buttons.X:
                                    InputImage = Globals.IconGamepadButtonX;
                                    break;

                                case Buttons.Y:
                                    InputImage = Globals.IconGamepadButtonY;
                                    break;

                                case Buttons.RightShoulder:
                                    InputText = "[RB]";
                                    break;

                                case Buttons.LeftShoulder:
                                    InputText = "[LB]";
                                    break;

                                case Buttons.RightTrigger:
                                    InputText = "[RT]";
                                    break;

                                case Buttons.LeftTrigger:
                                    InputText = "[LT]";
                                    break;

                                case Buttons.Back:
                                    InputText = "[<]";
                                    break;

                                case Buttons.LeftThumbstickDown:
                                    InputText = "[L3]";
                                    break;
                            }
                        }
                        // Only the first matching map entry is used.
                        break;
                    }
                }
            }

            // The icon is centered on Position; the caption start then moves right by half the
            // icon width, not multiplied by Scale.
            if (InputImage != null)
            {
                Draw (SpriteBatch, InputImage, Position, null, Color, 0.0f,
                    new Vector2 (InputImage.Width * 0.5f, InputImage.Height * 0.5f), Scale, SpriteEffects.None, 0.0f);

                Position.X += InputImage.Width * 0.5f;
            }
            else if (InputText != null)
            {
                // The label is measured at the font's base size and drawn centered at 1.5 times
                // Scale.
                Vector2 TextSize = Globals.FontBoldOutline.MeasureString (InputText);

                DrawString (SpriteBatch, Globals.FontBoldOutline, InputText, Position, Color, 0.0f, TextSize * 0.5f, 1.5f * Scale, SpriteEffects.None, 0.0f);

                Position.X += TextSize.X * 0.5f;

                // Adds 10 units of extra space for this one label and caption pair.
                if (InputText == "[Esc]" && Caption == "Back")
                {
                    Position.X += 10;
                }
            }

            // The caption is drawn only when a label or icon was found, at 1.8 times Scale, from
            // the moved Position plus TextOffset.
            if ((InputImage != null || InputText != null) && Caption != null)
            {
                DrawString (SpriteBatch, Globals.FontBoldOutline, Caption, Position + TextOffset, Color, 0.0f, Vector2.Zero, 1.8f * Scale, SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// Draws Icon centered on Position and, if given, a caption starting one full icon width
        /// (unscaled) right of that center and 10 units up. The caption is always white and sized
        /// by TextScale, not Color or Scale. A null Icon draws nothing, caption included.
        /// </summary>
        public static void DrawIcon (SpriteBatch SpriteBatch, Vector2 Position, Color Color,
             float Scale, Texture2D Icon, string Caption = null, float TextScale = 1.0f)
        {
            Texture2D InputImage = Icon;

            if (InputImage != null)
            {
                Draw (SpriteBatch, InputImage, Position, null, Color, 0.0f,
                    new Vector2 (InputImage.Width * 0.5f, InputImage.Height * 0.5f), Scale, SpriteEffects.None, 0.0f);

                Position.X += InputImage.Width;
            }

            if (InputImage != null && Caption != null)
            {
                DrawString (SpriteBatch, Globals.FontBoldOutline, Caption, Position + new Vector2 (0, -10), Color.White, 0.0f, Vector2.Zero, 1.8f * TextScale, SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// Draws a 300 by 95 block, times Scale, centered on Position in interface units: a
        /// stretched Globals.Pixel in BackgroundColor, with count, icon, index and name on top in
        /// ForegroundColor. Example: Scale 0.5 gives a 150 by 47 block (height truncated from 47.5)
        /// whose top-left is Position minus (75, 23.75).
        /// </summary>
        public static void DrawHotKeyBlock (SpriteBatch SpriteBatch, Vector2 Position, float Scale, int Index, string Name, int Count,
                                            Texture2D Icon, Color ForegroundColor, Color BackgroundColor)
        {
            Vector2 Size = new Vector2 (300.0f, 95.0f) * Scale;
            Vector2 Origin = Vector2.Zero;

            Position -= Size * 0.5f;

            Rectangle WindowRect = new Rectangle ((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);

            Draw (SpriteBatch, Globals.Pixel, WindowRect, BackgroundColor);

            // A negative Count hides the count; otherwise it is zero-padded to three digits (7
            // shows as "007"), except for the item named "Blaster", which never shows one.
            if (Count >= 0)
            {
                if (Name != "Blaster")
                    DrawString (SpriteBatch, Globals.FontBoldGlow, Count.ToString ("000"), Position + new Vector2 (30, 30) * Scale,
                                    ForegroundColor, 0.0f, Origin, 0.75f * Scale, SpriteEffects.None, 0.0f);
            }

            // The icon occupies a 70 by 70 square at offset (180, 5), all times Scale.
            if (Icon != null)
            {
                WindowRect = new Rectangle ((int)(Position.X + 180 * Scale), (int)(Position.Y + 5 * Scale), (int)(70 * Scale), (int)(70 * Scale));
                Draw (SpriteBatch, Icon, WindowRect, null, ForegroundColor, 0.0f, Origin, SpriteEffects.None, 0.0f);
            }

            // Index -1 means no index label.
            if (Index != -1)
            {
                DrawString (SpriteBatch, Globals.FontBoldGlow, Index.ToString (), Position, ForegroundColor, 0.0f, Origin, 0.5f * Scale, SpriteEffects.None, 0.0f);
            }

            DrawString (SpriteBatch, Globals.FontBoldGlow, Name, Position + new Vector2 (30, 0) * Scale,
                            ForegroundColor, 0.0f, Origin, 0.5f * Scale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Same block layout as DrawHotKeyBlock without count or index labels. Returns the block
        /// rectangle in interface units, before the screen transform, so a caller comparing it with
        /// screen positions must apply the same InterfaceScale and half-resolution mapping.
        /// </summary>
        public static Rectangle DrawSkillBlock (SpriteBatch SpriteBatch, Vector2 Position, float Scale, int Index, string Name, int Count,
            Texture2D Icon, Color ForegroundColor, Color BackgroundColor)
        {
            Vector2 Size = new Vector2 (300.0f, 95.0f) * Scale;
            Vector2 Origin = Vector2.Zero;

            Position -= Size * 0.5f;

            Rectangle WindowRect = new Rectangle ((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);
            // Result is captured before WindowRect is reused for the icon.
            Rectangle Result = WindowRect;

            Draw (SpriteBatch, Globals.Pixel, WindowRect, BackgroundColor);

            if (Icon != null)
            {
                WindowRect = new Rectangle ((int)(Position.X + 180 * Scale), (int)(Position.Y + 5 * Scale), (int)(70 * Scale), (int)(70 * Scale));
                Draw (SpriteBatch, Icon, WindowRect, null, ForegroundColor, 0.0f, Origin, SpriteEffects.None, 0.0f);
            }

            DrawString (SpriteBatch, Globals.FontBoldGlow, Name, Position + new Vector2 (30, 0) * Scale,
                            ForegroundColor, 0.0f, Origin, 0.5f * Scale, SpriteEffects.None, 0.0f);

            return Result;
        }

        /// <summary>
        /// Weapon variant of the block: the ammo count shows only when Index is not -1 and the name
        /// is not "Blaster", and the index appears as "[n]" offset horizontally by Size.X + 20,
        /// times Scale. Returns the block rectangle in interface units.
        /// </summary>
        public static Rectangle DrawWeaponBlock (SpriteBatch SpriteBatch, Vector2 Position, float Scale, int Index, string Name, int AmmoCount,
            Texture2D Icon, Color ForegroundColor, Color BackgroundColor)
        {
            Vector2 Size = new Vector2 (300.0f, 95.0f) * Scale;
            Vector2 Origin = Vector2.Zero;

            Position -= Size * 0.5f;

            Rectangle WindowRect = new Rectangle ((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);
            Rectangle Result = WindowRect;

            Draw (SpriteBatch, Globals.Pixel, WindowRect, BackgroundColor);
            
            if (AmmoCount >= 0 && Index != -1 && Name != "Blaster")
            {
                DrawString (SpriteBatch, Globals.FontBoldGlow, AmmoCount.ToString ("000"), Position + new Vector2 (20, 30) * Scale,
                                ForegroundColor, 0.0f, Origin, 0.75f * Scale, SpriteEffects.None, 0.0f);
            }

            if (Index != -1)
            {
                DrawString (SpriteBatch, Globals.FontBoldGlow, "[" + Index.ToString () + "]", Position + new Vector2 (Size.X + 20, 30) * Scale,
                                ForegroundColor, 0.0f, Origin, 0.75f * Scale, SpriteEffects.None, 0.0f);
            }

            if (Icon != null)
            {
                WindowRect = new Rectangle ((int)(Position.X + 180 * Scale), (int)(Position.Y + 5 * Scale), (int)(70 * Scale), (int)(70 * Scale));
                Draw (SpriteBatch, Icon, WindowRect, null, ForegroundColor, 0.0f, Origin, SpriteEffects.None, 0.0f);
            }

            DrawString (SpriteBatch, Globals.FontBoldGlow, Name, Position + new Vector2 (30, 0) * Scale,
                            ForegroundColor, 0.0f, Origin, 0.5f * Scale, SpriteEffects.None, 0.0f);

            return Result;
        }

        /// <summary>
        /// Texture-based variant: the block size is BlockTex's dimensions times Scale, and BlockTex
        /// is drawn tinted with BackgroundColor with its top-left at the centered position. Text
        /// offsets and sizes use the fixed factor Upscale rather than Scale, and the returned
        /// rectangle is in interface units.
        /// </summary>
        public static Rectangle DrawWeaponBlock2 (SpriteBatch SpriteBatch, Vector2 Position, float Scale, int Index, string Name, int AmmoCount,
            Texture2D BlockTex, Texture2D Icon, Color ForegroundColor, Color BackgroundColor)
        {
            Vector2 Size = new Vector2 (BlockTex.Width, BlockTex.Height) * Scale;
            Vector2 Origin = Vector2.Zero;

            Position -= Size * 0.5f;

            float Upscale = 0.75f;

            Draw (SpriteBatch, BlockTex, Position, null, BackgroundColor, 0.0f, Origin, Scale, SpriteEffects.None, 0.0f);

            Rectangle WindowRect = new Rectangle ((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);
            Rectangle Result = WindowRect;
            float TX = 30;

            // Ammo appears under the same conditions as in DrawWeaponBlock, at offset (100, 175)
            // times 0.75.
            if (AmmoCount >= 0 && Index != -1 && Name != "Blaster")
            {
                DrawString (SpriteBatch, Globals.FontBoldGlow, AmmoCount.ToString ("000"), Position + new Vector2 (100, 175) * Upscale,
                                ForegroundColor, 0.0f, Origin, 0.75f * Upscale, SpriteEffects.None, 0.0f);
            }

            if (Index != -1)
            {
                DrawString (SpriteBatch, Globals.FontBoldGlow, "[" + Index.ToString () + "]", Position + new Vector2 (Size.X + 100, 100) * Upscale,
                                ForegroundColor, 0.0f, Origin, 0.75f * Upscale, SpriteEffects.None, 0.0f);

                // Upscale is reused as the name's font scale: 0.5, or 0.4 for either rocket
                // launcher spelling. Like the index label, the name is drawn only when Index is
                // not -1.
                Upscale = 0.5f;
                if (Name == "Rocket Launcher" || Name == "RocketLauncher")
                    Upscale = 0.4f;
                DrawString (SpriteBatch, Globals.FontBoldGlow, Name, Position + new Vector2 (TX, 110),
                    ForegroundColor, 0.0f, Origin, Upscale, SpriteEffects.None, 0.0f);

            }

            return Result;
        }

        /// <summary>
        /// Builds a circle outline texture of radius 200, 402 pixels square, with CreateCircle and
        /// draws it with its top-left corner at Position.
        /// </summary>
        public static void DrawSkillWheel (SpriteBatch SpriteBatch, Vector2 Position, Color DrawColor)
        {
            Texture2D Tex = CreateCircle (200);
            Draw (SpriteBatch, Tex, Position, DrawColor);
        }

        /// <summary>
        /// Returns a new texture of side radius * 2 + 2 holding a one-pixel white circle outline on
        /// transparent pixels; the caller receives the new texture. Example: radius 200 gives 402
        /// by 402.
        /// </summary>
        public static Texture2D CreateCircle (int radius)
        {
            int outerRadius = radius * 2 + 2;
            Texture2D texture = new Texture2D (Globals.GraphicsDevice, outerRadius, outerRadius);

            Color[] data = new Color[outerRadius * outerRadius];

            // Every pixel starts transparent; only outline pixels are set below.
            for (int i = 0; i < data.Length; i++) data[i] = Color.Transparent;

            // A step of 1/radius radians moves about one pixel along the circle, since arc length
            // is radius times angle; radius 200 takes about 1257 steps.
            for (double angle = 0; angle < Math.PI * 2; angle += 1.0f / radius)
            {
                // x and y fall in 0 to 2 * radius; the +1 column shift below keeps x + 1 inside
                // the 2 * radius + 2 width.
                var x = (int)Math.Round (radius + radius * Math.Cos (angle));
                var y = (int)Math.Round (radius + radius * Math.Sin (angle));

                data[y * outerRadius + x + 1] = Color.White;
            }

            // SetData fills the texture row by row, matching the y * outerRadius + x indexing used
            // above.
            texture.SetData (data);
            return texture;
        }
    }
}
