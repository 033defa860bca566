/*
 * Shows a game-over overlay with a title and a two-entry menu, driven by menu inputs or the mouse.
 * The constructor loads textures, builds the entries and gives each one a hit rectangle. Update
 * fades _Opacity toward shown or hidden, moves the selection and runs the chosen action. Draw
 * paints the background, the title and the entries at the current opacity. _Showing and _Opacity
 * come from the base type and link the two methods: Update changes them, and Draw reads _Opacity
 * to decide whether to paint at all.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.State;
using Wellalor.Manager;
using Wellalor.Graphics;

namespace Wellalor.Interface
{
    internal class UIGameOverScreen : IUserInterface
    {
        private CPlayState
            _PlayState;

        private Texture2D
            _Texture_MenuBackgroundMask,
            _Texture_MenuLetterboxBar,
            _Texture_SeparatorLine;

        private string _Title = "Mission Failed!";

        /// <summary>
        /// Area serves two uses: Update tests the mouse against it, and Draw centres the entry's
        /// text on it.
        /// </summary>
        public class CMenuItem
        {
            public string Text;
            public Rectangle Area;

            public CMenuItem(string Text)
            {
                this.Text = Text;
            }
        }

        private CMenuItem[] _MenuItemArray;
        private int  _SelectedMenuItemIndex = 0;

        public UIGameOverScreen(CPlayState PlayState)
        {
            _PlayState = PlayState;

            _Texture_MenuBackgroundMask = Globals.ResourceManager.LoadTexture2D("Interface/MenuBackground");
            _Texture_MenuLetterboxBar = Globals.ResourceManager.LoadTexture2D("Interface/MenuLetterboxBar");
            _Texture_SeparatorLine = Globals.ResourceManager.LoadTexture2D("Interface/SeparatorLine");

            _SelectedMenuItemIndex = 0;
            _MenuItemArray = new CMenuItem[]
            {
                new CMenuItem("Go to File Select"),
                new CMenuItem("Exit Game"),
            };

            // Areas are 400 wide and centred on X = 0, and rows start 50 apart while each is 60
            // tall. Entry 0 gets (-200, 0, 400, 60) and entry 1 gets (-200, 50, 400, 60). In the
            // overlap at Y 50–59 the hit test checks index 0 first and breaks, so the first entry
            // wins there.
            Point Position = new Point(0, 0);
            for (int i = 0; i < _MenuItemArray.Length; i++)
            {
                CMenuItem iMenuItem = _MenuItemArray[i];
                iMenuItem.Area = new Rectangle(Position.X - 200, Position.Y, 400, 60);
                Position.Y += 50;
            }

            _Showing = true;
            // Starting at half opacity means the fade-in needs only 0.05 s at the 10-per-second
            // rate used in Update.
            _Opacity = 0.5f;
        }

        public override void Update()
        {
            // Opacity moves 10 units per second toward 1 when shown or 0 when hidden, and Saturate
            // clamps it to 0–1. This step runs before the hidden check so that a fade-out still
            // plays.
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * ((_Showing) ? 10.0f : -10.0f));
            if (!_Showing) return;

            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
            {
                // Both directions wrap: up from the first entry goes to the last, and down from
                // the last goes back to the first.
                _SelectedMenuItemIndex--;
                if (_SelectedMenuItemIndex < 0) _SelectedMenuItemIndex = _MenuItemArray.Length - 1;
            }

            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
            {
                _SelectedMenuItemIndex++;
                if (_SelectedMenuItemIndex >= _MenuItemArray.Length) _SelectedMenuItemIndex = 0;
            }

            bool DoSelection = false;
            // Mouse activity takes priority. In any frame where the mouse moved or was
            // left-clicked, MenuSelect is not checked. A click outside every area selects nothing.
            if (Globals.ControlManager.MouseMoved || Globals.ControlManager.GetMousePressed(MouseButtons.Left))
            {
                Point MousePosition = new Point(
                (int)Globals.ControlManager.MousePositionInterface.X,
                (int)Globals.ControlManager.MousePositionInterface.Y);

                for (int i = 0; i < _MenuItemArray.Length; i++)
                {
                    CMenuItem iMenuItem = _MenuItemArray[i];
                    if (iMenuItem.Area.Contains(MousePosition))
                    {
                        _SelectedMenuItemIndex = i;
                        if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                        {
                            DoSelection = true;
                        }
                        break;
                    }
                }
            }
            else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
            {
                DoSelection = true;
            }

            if (DoSelection)
            {
                // Actions are tied to array positions, so reordering _MenuItemArray changes what
                // each entry does.
                if (_SelectedMenuItemIndex == 0)
                {
                    _Showing = false;
                    // Opacity drops straight to zero, with no fade-out, before the scene is
                    // cleared and the state switches.
                    _Opacity = 0.0f;

                    _PlayState.Scene.Clear();
                    _PlayState.GoToFileSelectScreen();

                    // The player object is reactivated and the camera reset after the file-select
                    // switch has been requested.
                    Globals.PlayerGameObject.Active = true;
                    Globals.PlayerCameraControllerBehavior.ResetDefaults();
                }
                else if (_SelectedMenuItemIndex == 1)
                {
                    Globals.Running = false;
                }
            }
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            // Nothing is drawn once the fade-out has fully finished.
            if (_Opacity == 0.0f) return;

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // The background mask is stretched over the whole screen resolution and tinted by
            // opacity.
            SpriteBatch.Draw(_Texture_MenuBackgroundMask, new Rectangle(0, 0, Globals.ScreenResolution.X, Globals.ScreenResolution.Y), null, Color.White * _Opacity, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);

            Vector2 TextSize = Globals.FontBoldGlow.MeasureString(_Title);
            // Subtracting half the measured size centres the title on (0, -200).
            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Title, new Vector2(0.0f, -200.0f) + (TextSize * -0.5f), Color.White * _Opacity, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);

            const float FontScale = 0.6f;

            for (int i = 0; i < _MenuItemArray.Length; i++)
            {
                TextSize = Globals.FontBoldGlow.MeasureString(_MenuItemArray[i].Text);
                Point Center = _MenuItemArray[i].Area.Center;
                // The selected entry is drawn in white and the others in cyan. Horizontal centring
                // uses the text width scaled by FontScale, so a 200-wide string is shifted left by
                // 60.
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _MenuItemArray[i].Text, new Vector2(Center.X - (TextSize.X * FontScale * 0.5f), Center.Y - (TextSize.Y * 0.5f)), ((_SelectedMenuItemIndex != i) ? Color.Cyan : Color.White) * _Opacity, 0.0f, Vector2.Zero, FontScale, SpriteEffects.None, 1.0f);
            }

            SpriteBatch.End();
        }
    }
}
