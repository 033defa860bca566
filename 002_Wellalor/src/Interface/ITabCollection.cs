/*
 * Runs a menu of tabbed child screens. Each frame, Update fades the menu, eases an animated
 * selector toward the current tab's Area, switches tabs from left/right inputs or mouse clicks,
 * and opens a quit confirmation whose answer it handles on a later frame. Only one child has
 * Showing set at a time, but every child is updated and drawn each frame so hidden ones can fade
 * out. Draw renders the background, then lets the children draw in their own batches, then draws
 * the sliding selector, the optional top bar and the tab labels. _TabArray must hold at least one
 * tab before Update or Draw runs, since both index it directly.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Wellalor;
using Wellalor.Manager;
using Wellalor.Interface;
using Wellalor.State;
using Wellalor.Graphics;
namespace Wellalor.Interface
{
    public class ITabCollection : IUserInterface
    {
        /// <summary>
        /// Grows the given rectangle by Margin on every side; e.g. a 200x80 tab at (100, 300) with
        /// margin 60 becomes 320x200 at (40, 240).
        /// </summary>
        protected void _SetItemSelectorArea(Rectangle value, int Margin)
        {
            // Set the destination area (a margin around the specified area).
            _SelectorAreaTarget.X = value.X - Margin;
            _SelectorAreaTarget.Y = value.Y - Margin;
            _SelectorAreaTarget.Width = value.Width + Margin * 2;
            _SelectorAreaTarget.Height = value.Height + Margin * 2;
        }
        /// <summary>
        /// Moves the float copy 85% of the remaining distance toward the target on each call, so
        /// the speed follows how often Update runs; e.g. X going from 0 to 100 reads 85, 97.75,
        /// 99.66. The floats keep fractional progress that an integer Rectangle would lose.
        /// </summary>
        protected void _UpdateSelectorArea()
        {
            _SelectorAreaFloats.X = MathHelper.Lerp(_SelectorAreaFloats.X, _SelectorAreaTarget.X, 0.85f);
            _SelectorAreaFloats.Y = MathHelper.Lerp(_SelectorAreaFloats.Y, _SelectorAreaTarget.Y, 0.85f);
            _SelectorAreaFloats.Z = MathHelper.Lerp(_SelectorAreaFloats.Z, _SelectorAreaTarget.Width, 0.85f);
            _SelectorAreaFloats.W = MathHelper.Lerp(_SelectorAreaFloats.W, _SelectorAreaTarget.Height, 0.85f);

            // Adds 0.5 and then casts, which truncates toward zero, to give the integer rectangle
            // that Draw uses.
            _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
            _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
            _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
            _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
        }

        protected CPlayState _PlayState;
        /// <summary>
        /// _TabIndex indexes this array, and the wrap-around in Update keeps it within 0..Length-1.
        /// </summary>
        protected CTab[] _TabArray;
        protected int _TabIndex = 0;
        protected float TabBarY = 300;
        protected float TabBarWidth = 1000;
        protected float TabBarHeight = 80;
        private Texture2D _Texture_MenuBackground;
        private Texture2D _Texture_TabsBackground;
        private Texture2D _Texture_ItemSelector;
        private Texture2D _Texture_ItemSelector2;
        protected Rectangle _SelectorAreaTarget;
        protected Vector4 _SelectorAreaFloats;
        protected Rectangle _SelectorArea;
        /// <summary>
        /// Edge sizes passed to the nine-patch drawer for both selector textures.
        /// </summary>
        protected Rectangle _Texture_ItemSelector_Edges = new Rectangle(93, 93, 93, 93);
        public bool DrawTopBar = true;
        public bool DrawBackground = true;

        /// <summary>
        /// With a null PlayState, the quit handling is skipped and tab input depends only on
        /// Showing and remapping.
        /// </summary>
        public ITabCollection(CPlayState PlayState)
        {
            _PlayState = PlayState;
            _Texture_MenuBackground = Globals.ResourceManager.LoadTexture2D("Interface/MenuBackground");
            _Texture_TabsBackground = Globals.ResourceManager.LoadTexture2D("Interface/TabsBackground");
            _Texture_ItemSelector = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelectTabs");
            _Texture_ItemSelector2 = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelectTabs2");
        }
        /// <summary>
        /// Pairs a label with the screen it shows. Area is both the click target and the place
        /// where the label and selector are drawn.
        /// </summary>
        public class CTab
        {
            public string Name;
            public IUserInterface Screen;
            public Rectangle Area;

            public CTab(string Name, IUserInterface Screen)
            {
                this.Name = Name;
                this.Screen = Screen;
            }
        }

        public override void Update()
        {
            // Fades at 10 per second, so a full fade in or out takes 0.1 s; Saturate keeps the
            // value in 0..1.
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * (_Showing ? 10 : -10));

            // The selector follows whichever tab is current, with a 60-pixel margin.
            _SetItemSelectorArea(_TabArray[_TabIndex].Area, 60);
            _UpdateSelectorArea();

            if(_PlayState != null)
            {
                // A result for any other directive is left untouched here, and the rest of Update
                // goes on.
                if(_PlayState.ConfirmationBox.GetResult() != UIConfirmationBox.EResult.None)
                    if(_PlayState.ConfirmationBox.Directive == "Quit")
                    {
                        if(_PlayState.ConfirmationBox.GetResult() == UIConfirmationBox.EResult.Okay)
                        {
                            _Showing = false;
                            _Opacity = 0;
                            _PlayState.Scene.Clear();
                            _PlayState.GoToMainScreen();
                            Globals.PlayerCameraControllerBehavior.ResetDefaults();
                            Globals.DrawHud = true;
                        }
                        // Clearing the result on both Okay and Cancel stops the same answer from
                        // being acted on again next frame. The return skips tab input and child
                        // updates for this frame.
                        _PlayState.ConfirmationBox.ClearResult();
                        return;
                    }
            }

            // Tab input is read only while the menu is visible, the play state does not hold input
            // focus (or there is none), and controls are not being remapped.
            if (Showing && 
                ((_PlayState != null && !_PlayState.HasInputFocus) || _PlayState == null)
                && !Globals.Remapping)
            {
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuTabLeft))
                {
                    // The old screen is hidden before the index moves, so only the newly chosen
                    // one has Showing set.
                    _TabArray[_TabIndex].Screen.Showing = false;
                    _TabIndex--;
                    // Wraps left past the first tab to the last; with 3 tabs, index 0 becomes 2.
                    if (_TabIndex < 0)
                    {
                        _TabIndex = _TabArray.Length - 1;
                    }
                    _TabArray[_TabIndex].Screen.Showing = true;
                    if (Globals.MenuTabSwitch != null)
                        Globals.MenuTabSwitch.Play();
                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuTabRight))
                {
                    _TabArray[_TabIndex].Screen.Showing = false;
                    _TabIndex++;
                    // Wraps right past the last tab back to the first.
                    if (_TabIndex >= _TabArray.Length)
                    {
                        _TabIndex = 0;
                    }
                    _TabArray[_TabIndex].Screen.Showing = true;
                    if (Globals.MenuTabSwitch != null)
                        Globals.MenuTabSwitch.Play();
                }

                Point mouse = new Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);
                if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                {
                    // Click on a tab
                    for (int i = 0; i < _TabArray.Length; i++)
                    {
                        Rectangle area = _TabArray[i].Area;
                        // The first tab whose Area contains the mouse wins. Clicking the current
                        // tab re-shows it and still plays the switch sound.
                        if (area.Contains(mouse))
                        {
                            _TabArray[_TabIndex].Screen.Showing = false;
                            _TabIndex = i;
                            _TabArray[_TabIndex].Screen.Showing = true;
                            if (Globals.MenuTabSwitch != null)
                                Globals.MenuTabSwitch.Play();
                            break;
                        }
                    }
                }


                if (_PlayState != null)
                {
                    if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuExit))
                    {
                        // The quit box is not opened on the controls tab and not reopened while it
                        // is already showing. Its answer is handled by the Quit branch above on a
                        // later Update.
                        if (!_PlayState.ConfirmationBox.Showing &&
                            _TabArray[_TabIndex].Screen.GetType() != typeof(UIPauseScreen_Controls))
                        {
                            _PlayState.ConfirmationBox.Show(
                                "Quit", "Quit?", "You will lose any unsaved progress",
                                UIConfirmationBox.EButtons.OkayCancel, null);
                        }
                    }
                }
            }

            // Every child screen is updated, not only the selected one, so hidden screens keep
            // running their own fades.
            if((_PlayState != null && !_PlayState.HasInputFocus) || _PlayState == null)
                foreach (CTab tab in _TabArray)
                    tab.Screen.Update();
        }


        public override void Draw(SpriteBatch SpriteBatch)
        {
            float opacity = _Opacity;
            // Nothing is drawn once the menu has fully faded out.
            if (opacity == 0) return;

            Vector2 pos;


            if (DrawBackground)
            {
                SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                pos.X = -(Globals.ScreenResolution.X * 0.5f);
                pos.Y = -360;
                // Stretched over the whole screen at layer depth 1, the back of a BackToFront
                // batch.
                SpriteBatch.Draw(_Texture_MenuBackground, new Rectangle(0, 0, Globals.ScreenResolution.X, Globals.ScreenResolution.Y), null, Color.White * opacity, 0, Vector2.Zero, SpriteEffects.None, 1);

                // The batch is ended before the children draw because child screens call Begin and
                // End themselves, as the objectives screen does.
                SpriteBatch.End();
            }


            // Draw tabbed screens
            foreach (CTab tab in _TabArray)
                tab.Screen.Draw(SpriteBatch);


            // A new batch holds the selector, top bar and labels, which are drawn over the
            // children.
            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);


            // Draw selection
            #region Selection Tabs
            Rectangle selectArea;
            selectArea = _SelectorArea;
            // While fading, the bar moves left by half of how much it widens, so it stays
            // centered; at opacity 0.5 it moves 250 left and grows 500 wider.
            selectArea.X -= (int)(500 * (1 - opacity));
            selectArea.Width += (int)(1000 * (1 - opacity));

            // An extra strip of menu background is drawn 60 pixels below the selector top only
            // when the first tab is the objectives screen and it is the current tab.
            if (_TabIndex == 0 && _TabArray[0].Screen.GetType() == typeof(UIPauseScreen_Objectives))
            {
                Rectangle topBgArea = new Rectangle(-800, selectArea.Y + 60, 2000, 200);
                InterfaceDrawer.Draw(SpriteBatch, _Texture_MenuBackground, topBgArea, Color.White);
            }

            InterfaceDrawer.DrawNinePatchWithExtensionsLR(SpriteBatch, _Texture_ItemSelector,
                                                        selectArea, Color.White * opacity, _Texture_ItemSelector_Edges, 1,
                                                        2000, 2000);
            #endregion Selection Tabs

            #region Top Bar
            if (DrawTopBar)
            {
                // Fixed top bar, given the same slide-and-widen fade as the selector.
                selectArea = new Rectangle(-580, -430, 1160, 240);
                selectArea.X -= (int)(500 * (1 - opacity));
                selectArea.Width += (int)(1000 * (1 - opacity));

                InterfaceDrawer.DrawNinePatchWithExtensionsLR(SpriteBatch, _Texture_ItemSelector2,
                                                                selectArea, Color.White * opacity, _Texture_ItemSelector_Edges, 1,
                                                                2000, 2000);
            }
            #endregion Top Bar

            Point mouse = new Point((int)Globals.ControlManager.MousePositionInterface.X,
                    (int)Globals.ControlManager.MousePositionInterface.Y);
            
            // Draw tabs
            foreach (CTab tab in _TabArray)
            {
                float tabFontSize = 0.75f;
                // pos is the tab's center; subtracting half the scaled text size centers the label
                // on it.
                pos.X = tab.Area.X + tab.Area.Width * 0.5f;
                pos.Y = tab.Area.Y + tab.Area.Height * 0.5f;
                Vector2 tabDim = Globals.FontBoldGlow.MeasureString(tab.Name);
                bool isHighlighted = tab.Area.Contains(mouse);
                bool isSelected = tab == _TabArray[_TabIndex];
                // Hovered or selected tabs are white, and the others are half-bright cyan.
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, tab.Name, pos - (tabDim * tabFontSize * 0.5f), (isHighlighted || isSelected ? Color.White : Color.Cyan * 0.5f) * opacity, 0, Vector2.Zero, tabFontSize, SpriteEffects.None, 0f);
                pos.X += tab.Area.Width;


                //draw more stuff
                UIPauseScreen_Upgrade screen = tab.Screen as UIPauseScreen_Upgrade;
                // Upgrade screens add extra drawing inside this batch, after their tab label.
                if (screen != null)
                {
                    screen.DrawMore(SpriteBatch);
                }
            }


            SpriteBatch.End();
        }

    }
}
