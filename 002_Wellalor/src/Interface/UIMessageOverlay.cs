/*
 * Shows one message box at a time, either a dialog with a title, text revealed one character at a
 * time, optional choices and two side portraits, or a centred instruction box with text only.
 * ShowMessage loads the frame textures, word-wraps the text and resets the reveal. Update, called
 * each frame, fades the opacities, advances the reveal and handles input, and Draw renders from
 * the same fields. Confirming first finishes the reveal, then closes the box and, when choices
 * exist, stores the selected index in the script global "Choice". Draw reads the wrapped text set
 * by ShowMessage once the box opacity is above zero.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Wellalor.Interface
{
    public class UIMessageOverlay
    {
        /// <summary>
        /// Target visibility only: Update fades _Opacity toward it, so the box stays visible for a
        /// few frames after this turns false.
        /// </summary>
        bool _Showing = false;
        bool _CanSkip = true;
        float _SkipTimer = 0;
        float _SkipTimerDuration = 0.5f;

        /// <summary>
        /// Reports the target state, not visibility; Opacity can still be above zero after this
        /// returns false.
        /// </summary>
        public bool Showing { get { return _Showing; } }

        float _TitleScale = 1.0f;
        /// <summary>
        /// Used both as the word-wrap scale in ShowMessage and as the draw scale, so the wrap width
        /// matches what is drawn.
        /// </summary>
        float _TextScale = 0.6f;
        bool _isInstruction = false;

        string _Title;
        string _Text;
        /// <summary>
        /// Null means no choice list; ShowMessage turns an empty array into null.
        /// </summary>
        string[] _Choices = null;
        int _SelectedChoice;

        public int SelectedChoice { get { return _SelectedChoice; } }

        public float Opacity { get { return _Opacity; } }

        /// <summary>
        /// Unlike HideDialog, zeroes every opacity at once, so nothing fades out.
        /// </summary>
        public void HideEverything()
        {
            _Showing = false;
            _Opacity = 0.0f;
            _PortraitLeftShowing = false;
            _PortraitLeftOpacity = 0.0f;
            _PortraitRightShowing = false;
            _PortraitRightOpacity = 0.0f;
        }

        public void ShowMessage(EPosition Position, bool IsInstruction, string Title, string Text, string[] Choices, bool CanSkip)
        {
            _Texture_Frame = Globals.ResourceManager.LoadTexture2D("Interface/DialogFrame");
            _Texture_Instruction_Frame = Globals.ResourceManager.LoadTexture2D("Interface/InstructionFrame");
            _Texture_Selector = Globals.ResourceManager.LoadTexture2D("Interface/Pixel");

            _isInstruction = IsInstruction;
            _Position = Position;
            _Title = Title;
            _Text = Text;
            // An empty array becomes null so the choice code is skipped. Any other value, null
            // included, restarts the 0.5 s delay during which Update ignores all input.
            if (Choices != null && Choices.Length == 0)
            {
                _Choices = null;
            }
            else
            {
                _Choices = Choices;
                _ChoiceDelayTimer = _ChoiceDelay;
            }
            _CanSkip = CanSkip;

            // Without choices the previous index is kept.
            if (_Choices != null) { _SelectedChoice = 0; }

            int WordWrapLines = 0;
            // Wraps at 900 units at the text scale; the line count it returns is not used.
            _WordWrappedText = Wellalor.Graphics.InterfaceDrawer.DoWordWrap(_Text, 900, Globals.FontNormal, _TextScale, ref WordWrapLines);
            // Restarts the reveal from zero characters.
            _UnrollTimer = 0.0f;
            _UnrollCount = 0;

            _Showing = true;

            if (Globals.MessageDisplaySoundFX != null) Globals.MessageDisplaySoundFX.Play();
        }

        /// <summary>
        /// Only clears the target state; the box fades out in about 0.1 s and portraits are
        /// untouched.
        /// </summary>
        public void HideDialog()
        {
            _Showing = false;
        }

        float _PortraitLeftOpacity = 0.0f;
        float _PortraitRightOpacity = 0.0f;
        bool _PortraitLeftShowing = false;
        bool _PortraitRightShowing = false;
        /// <summary>
        /// Location 0 is left and 1 is right; other values do nothing. The old texture is cleared
        /// first, so a null or empty source, or a load that throws (the exception is swallowed),
        /// leaves that side marked as showing with no texture, which Draw skips.
        /// </summary>
        public void ShowPortrait(int Location, string TextureSource)
        {
            if (Location == 0)
            {
                _PortraitLeftShowing = true;
                _PortraitLeft = null;
                try
                {
                    if (TextureSource != null && TextureSource != "")
                    {
                        _PortraitLeft = Globals.ResourceManager.LoadTexture2D(TextureSource);
                    }
                }
                catch { }
            }
            else if (Location == 1)
            {
                _PortraitRightShowing = true;
                _PortraitRight = null;
                try
                {
                    if (TextureSource != null && TextureSource != "")
                    {
                        _PortraitRight = Globals.ResourceManager.LoadTexture2D(TextureSource);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Keeps the texture so the portrait can fade out.
        /// </summary>
        public void HidePortrait(int Location)
        {
            if (Location == 0)
            {
                _PortraitLeftShowing = false;
            }
            else if (Location == 1)
            {
                _PortraitRightShowing = false;
            }
        }

        float _Opacity = 0.0f;

        float _ChoiceDelay = 0.5f;
        float _ChoiceDelayTimer = 0.0f;

        public enum EPosition
        {
            Top,
            Center,
            Bottom
        }

        Texture2D _PortraitLeft;
        Texture2D _PortraitRight;

        EPosition _Position = EPosition.Bottom;
        string _WordWrappedText;
        float _UnrollTimer;
        int _UnrollCount;

        Texture2D _Texture_Frame;
        Texture2D _Texture_Instruction_Frame;
        Texture2D _Texture_Selector;

        public void Update()
        {
            // Each opacity moves 10 units per second toward 1 or 0, clamped by Saturate; at 60 fps
            // one frame adds about 0.167, so a full fade takes about six frames.
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10.0f * (_Showing ? 1.0f : -1.0f));
            _PortraitLeftOpacity = MathHelper.Saturate(_PortraitLeftOpacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10.0f * (_PortraitLeftShowing ? 1.0f : -1.0f));
            _PortraitRightOpacity = MathHelper.Saturate(_PortraitRightOpacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10.0f * (_PortraitRightShowing ? 1.0f : -1.0f));

            // While hidden, the reveal sound is stopped and input is ignored.
            if (!_Showing)
            {
                if(Globals.MessageDisplaySoundFX.State == SoundState.Playing) Globals.MessageDisplaySoundFX.Stop();
                return;
            }

            // The reveal pauses while the pause screen is showing. Only one character is added per
            // frame, so at 30 fps (about 0.033 s per frame) every frame adds one and the leftover
            // time builds up, capping the reveal at 30 characters per second.
            if (_UnrollCount < _WordWrappedText.Length && !Globals.PlayerGameObject.Scene.PlayState.PauseScreen.Showing)
            {
                _UnrollTimer += (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
                if (_UnrollTimer > 0.02f)
                {
                    _UnrollTimer -= 0.02f;
                    _UnrollCount++;
                }
            }
            else
            {
                // Reached when the reveal is complete or the game is paused, and stops the reveal
                // sound.
                Globals.MessageDisplaySoundFX.Stop();
            }

            if(_ChoiceDelayTimer > 0.0f)
            {
                // While the delay runs, nothing else in this chain is checked, so even confirm is
                // ignored.
                _ChoiceDelayTimer -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
                if (_ChoiceDelayTimer < 0) _ChoiceDelayTimer = 0;
            }
            else if (Globals.ControlManager.GetInputPressed(Wellalor.Manager.CControlManager.EInput.MenuSelect) &&
                !Globals.ControlManager.GetInputPressed(Wellalor.Manager.CControlManager.EInput.ButtonMenu) ||
                Globals.ControlManager.GetMousePressed(MouseButtons.Left))
            {
                // Reached on MenuSelect without ButtonMenu, or on any left click, because && binds
                // before ||. A press during the reveal shows the full text; the next one closes
                // the box.
                if (_UnrollCount < _WordWrappedText.Length)
                {
                    _UnrollCount = _WordWrappedText.Length;
                }
                else
                {
                    if (_Choices != null)
                    {
                        // Written before closing so a script resuming after the box can read the
                        // chosen index.
                        Game.Script.C2Script.GlobalProperties["Choice"] = new Game.Script.C2ScriptVariable(_SelectedChoice);
                    }
                    _Showing = false;
                }
            }
            else if (Globals.ControlManager.GetInputPressed(Wellalor.Manager.CControlManager.EInput.MenuDown))
            {
                if (_Choices != null)
                {
                    // Wraps forward: with three choices, index 2 goes to 0.
                    _SelectedChoice++;
                    if (_SelectedChoice >= _Choices.Length)
                    {
                        _SelectedChoice = 0;
                    }
                }
            }
            else if (Globals.ControlManager.GetInputPressed(Wellalor.Manager.CControlManager.EInput.MenuUp))
            {
                if (_Choices != null)
                {
                    _SelectedChoice--;
                    // Wraps backward: index 0 goes to the last choice.
                    if (_SelectedChoice < 0)
                    {
                        _SelectedChoice = _Choices.Length - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Coordinates are centred on the origin: for example, the instruction box X is (1280 -
        /// 600) * 0.5 - 640 = -300, so a 600-wide box spans -300 to 300.
        /// </summary>
        public void Draw(SpriteBatch SpriteBatch)
        {
            // In color-blind mode frames are tinted black and text yellow.
            bool CB = Globals.Configuration.ColorBlindMode;
            if(_isInstruction)
            {
                // The instruction box returns early, so it never draws portraits, choices or the
                // input prompt.
                if (_Opacity == 0.0f) return;
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                SpriteFont Font = Globals.FontNormal;
                SpriteFont TitleFont = Globals.FontNormal;

                Rectangle SourceRect;
                Rectangle BoundsRect;
                Color TitleColor;

                SourceRect.X = 100;
                SourceRect.Y = 50;
                SourceRect.Width = 100;
                SourceRect.Height = 50;

                BoundsRect.Width = 600;
                // Grows from 0 to 100 with opacity; with Y = (720 - h) * 0.5 - 360 = -h / 2 it
                // stays centred vertically while it grows.
                BoundsRect.Height = (int)(100 * _Opacity);
                BoundsRect.X = (int)((1280 - BoundsRect.Width) * 0.5f) - 640;
                BoundsRect.Y = (int)((720 - BoundsRect.Height) * 0.5f) - 360;
                TitleColor = Color.White;
                if (CB) TitleColor = Color.Black;
                // Multiply scales every channel, alpha included, so the frame fades with the box.
                TitleColor = Color.Multiply(TitleColor,_Opacity);

                Wellalor.Graphics.InterfaceDrawer.DrawNinePatch(SpriteBatch, _Texture_Instruction_Frame, BoundsRect, TitleColor, SourceRect, 0.5f);

                Vector2 TextPosition;
                TextPosition.X = BoundsRect.X + 50;
                TextPosition.Y = BoundsRect.Y + 20;
                TitleColor = Color.White;
                if (CB) TitleColor = Color.Yellow;
                TitleColor = Color.Multiply(TitleColor, _Opacity);
                // Draws only the first _UnrollCount characters of the wrapped text.
                Wellalor.Graphics.InterfaceDrawer.DrawStringWithColorCoding(SpriteBatch, Font, _WordWrappedText, _UnrollCount, TextPosition, TitleColor, 0.0f, 1.0f);
                SpriteBatch.End();
                return;
            }

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // Portraits are drawn before the frame so the frame covers them. The left one slides
            // in from the left: at opacity 0.5 its X is -500 - 100 = -600.
            if (_PortraitLeftOpacity != 0 && _PortraitLeft != null)
            {
                Vector2 PortraitPos;
                PortraitPos.X = -500 - 200 * (1.0f - _PortraitLeftOpacity);
                PortraitPos.Y = -200;

                Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _PortraitLeft, PortraitPos, Color.White * _PortraitLeftOpacity);
            }

            if (_PortraitRightOpacity != 0 && _PortraitRight!=null)
            {
                Vector2 PortraitPos;
                // When fully visible, its right edge sits at 500; while fading it sits up to 200
                // further right.
                PortraitPos.X = 500 - _PortraitRight.Width + 200 * (1.0f - _PortraitRightOpacity);
                PortraitPos.Y = -200;

                Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _PortraitRight, PortraitPos, Color.White * _PortraitRightOpacity);
            }

            // Portraits can still fade after the box is fully hidden, so they are drawn before
            // this check.
            if (_Opacity == 0.0f) { SpriteBatch.End(); return; }


            Rectangle SourceRect2;
            Rectangle BoundsRect2;
            Color TitleColor2;

            SourceRect2.X = 100;
            SourceRect2.Y = 50;
            SourceRect2.Width = 100;
            SourceRect2.Height = 50;

            BoundsRect2.Width = 1000;
            // Height grows from 0 to 110 with opacity while the top stays at 190, so the frame
            // opens downward; X works out to -500 for the 1000-wide frame.
            BoundsRect2.Height = (int)(110 * _Opacity);
            BoundsRect2.X = (int)((1280 - BoundsRect2.Width) * 0.5f) - 640;
            BoundsRect2.Y = 190;
            TitleColor2 = Color.White;
            if (CB) TitleColor2 = Color.Black;
            TitleColor2 = Color.Multiply(TitleColor2, _Opacity);

            Wellalor.Graphics.InterfaceDrawer.DrawNinePatch(SpriteBatch, _Texture_Frame, BoundsRect2, TitleColor2, SourceRect2,0.5f);

            Vector2 Position;
            Position.X = BoundsRect2.X + 50;
            // The title sits 60 above the frame and is never revealed gradually.
            Position.Y = BoundsRect2.Y - 60;
            TitleColor2 = Color.White;
            if (CB) TitleColor2 = Color.Yellow;
            TitleColor2 = Color.Multiply(TitleColor2, _Opacity);
            Wellalor.Graphics.InterfaceDrawer.DrawStringWithColorCoding(SpriteBatch, Globals.FontBoldOutline, _Title, _Title.Length, Position, TitleColor2, 0.0f, _TitleScale);

            Position.X = BoundsRect2.X + 50;
            Position.Y = BoundsRect2.Y + 20;
            TitleColor2 = Color.White;
            if (CB) TitleColor2 = Color.Yellow;
            TitleColor2 = Color.Multiply(TitleColor2, _Opacity);
            Wellalor.Graphics.InterfaceDrawer.DrawStringWithColorCoding(SpriteBatch, Globals.FontNormal, _WordWrappedText, _UnrollCount, Position, TitleColor2, 0.0f, _TextScale);

            // Choices appear only once the whole text is shown.
            if (_UnrollCount == _WordWrappedText.Length)
            {
                Color ChoiceColor;
                if (_Choices != null && _Choices.Length > 0)
                {
                    BoundsRect2.X = -200;
                    // The frame bottom stays at 160 whatever the count: with two choices Y is 60
                    // and height is 100, so more choices grow the stack upward. This frame does
                    // not fade with opacity.
                    BoundsRect2.Y = 140 - _Choices.Length * 40;
                    BoundsRect2.Width = 700;
                    BoundsRect2.Height = _Choices.Length * 40 + 20;
                    ChoiceColor = Color.White;
                    if (CB) ChoiceColor = Color.Black;
                    Wellalor.Graphics.InterfaceDrawer.DrawNinePatch(SpriteBatch, _Texture_Frame, BoundsRect2, ChoiceColor, SourceRect2, 0.5f);
                }

                if (_Choices != null)
                {
                    for (int i = 0; i < _Choices.Length; i++)
                    {
                        Position.X = BoundsRect2.X + 10;
                        Position.Y = BoundsRect2.Y + 10 + i * 40;
                        if (i == _SelectedChoice)
                        {
                            Rectangle _rect;
                            _rect.X = (int)Position.X;
                            _rect.Y = (int)Position.Y;
                            _rect.Width = BoundsRect2.Width - 20;
                            _rect.Height = 40;
                            // Half-strength dark cyan bar behind the selected row.
                            Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _Texture_Selector, _rect, Color.Multiply(Color.DarkCyan,0.5f));
                        }

                        float TexScale = 0.5f;
                        Vector2 _strmeasure = (Globals.FontBoldGlow.MeasureString(_Choices[i])) * TexScale;
                        // Right-aligns the choice 20 units inside the frame, measured at the same
                        // 0.5 scale used to draw it.
                        Position.X = BoundsRect2.X + BoundsRect2.Width - _strmeasure.X-20.0f;
                        ChoiceColor = Color.Cyan;
                        if (CB) ChoiceColor = Color.Yellow;
                        Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Choices[i], Position, i == _SelectedChoice ? Color.White : ChoiceColor,0, Vector2.Zero, TexScale, SpriteEffects.None, 0.0f);
                    }
                }
            }

            if (_UnrollCount == _WordWrappedText.Length) {
                // Prompt scale pulses between 0.35 and 0.40 with a sine at 7 radians per second;
                // its color is the faded text color set above.
                Wellalor.Graphics.InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(500, 290), TitleColor2, 0.35f + (float)((Math.Sin(Globals.TimeManager.TotalGameTime.TotalSeconds * 7.0) * 0.5 + 0.5)) * 0.05f, Manager.CControlManager.EInput.MenuSelect, Vector2.Zero, null);
            }
            SpriteBatch.End();

            
        }
    }
}
