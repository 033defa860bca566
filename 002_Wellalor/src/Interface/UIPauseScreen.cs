using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Wellalor.State;
using Wellalor.Graphics;
using Wellalor.Manager;
using Wellalor.Data;

namespace Wellalor.Interface {
    /// <summary>
    /// Displays the objectives, inventory, map, upgrade, options and
    /// controls screens of Ben's pause menu.
    /// </summary>
    public class UIPauseScreen : ITabCollection {
        /// <summary>
        /// Gets the objectives screen.
        /// </summary>
        public UIPauseScreen_Objectives ObjectivesScreen { get { return _TabArray[0].Screen as UIPauseScreen_Objectives; } }

        /// <summary>
        /// Gets the inventory screen.
        /// </summary>
        public UIPauseScreen_Inventory InventoryScreen { get { return _TabArray[1].Screen as UIPauseScreen_Inventory; } }

        /// <summary>
        /// Gets the map screen.
        /// </summary>
        public UIPauseScreen_Map MapScreen { get { return _TabArray[2].Screen as UIPauseScreen_Map; } }

        /// <summary>
        /// Gets the upgrade screen.
        /// </summary>
        public UIPauseScreen_Upgrade UpgradeScreen { get { return _TabArray[3].Screen as UIPauseScreen_Upgrade; } }

        /// <summary>
        /// Gets the controls screen.
        /// </summary>
        public UIPauseScreen_Controls CodexScreen { get { return _TabArray[5].Screen as UIPauseScreen_Controls; } }

        /// <summary>
        /// Gets the options screen.
        /// </summary>
        public UIPauseScreen_Options OptionsScreen { get { return _TabArray[4].Screen as UIPauseScreen_Options; } }

        /// <summary>
        /// The last tab the player was on. Used when exiting out of
        /// the map.
        /// </summary>
        private int _LastTabIndex = -1;

        /// <summary>
        /// Initializes a new instance of the UIPauseScreen class with a PlayState reference.
        /// </summary>
        /// <param name="PlayState">The PlayState instance this UIPauseScreen is to reference.</param>
        public UIPauseScreen(CPlayState PlayState) : base(PlayState) {
            // The order of this array is fixed by the screen properties above and the indices used
            // in Update and Draw: 1 is inventory, 2 the map, 3 upgrades, 5 controls.
            _TabArray = new CTab[6];
            _TabArray[0] = new CTab("Overview", new UIPauseScreen_Objectives(this));
            _TabArray[1] = new CTab("Inventory", new UIPauseScreen_Inventory(this));
            _TabArray[2] = new CTab("Map", new UIPauseScreen_Map(this));
            _TabArray[3] = new CTab("Upgrades", new UIPauseScreen_Upgrade(this));
            _TabArray[4] = new CTab("Options", new UIPauseScreen_Options(this));
            _TabArray[5] = new CTab("Controls", new UIPauseScreen_Controls(this));

            // Calculate the tab start and end points
            float fTabWidth = TabBarWidth / _TabArray.Length;
            // The tabs start at -TabBarWidth/2, so the bar is centred on x = 0. For example, a
            // width of 1200 gives six 200-wide tabs from -600 to 600.
            Vector2 vTabPosition = new Vector2(-TabBarWidth * 0.5f, TabBarY);
            foreach (CTab tTab in _TabArray) {
                // Each position is cut to an int but the running X stays a float, so rounding
                // error does not build up across tabs.
                tTab.Area.X = (int)vTabPosition.X;
                tTab.Area.Y = (int)vTabPosition.Y;
                tTab.Area.Width = (int)fTabWidth;
                tTab.Area.Height = (int)TabBarHeight;
                vTabPosition.X += fTabWidth;
            }

            // Only the current tab's screen is marked showing; every switch in Update clears the
            // old tab before setting the new one.
            _TabArray[_TabIndex].Screen.Showing = true;
        }

        /// <summary>
        /// Shows/hides the pause screen due to input and handles tab input.
        /// </summary>
        public override void Update() {
            // Any of the menu button, the map button or a focus loss triggers this block, so
            // losing focus opens the menu the same way a button press does.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu) ||
                Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMap) || Globals.LostFocus) {
                // While the hacking interface is up, menu and map presses are ignored here and
                // only the base tab handling runs.
                if (_PlayState.HackingInterface == null) {
                    // The menu cannot open while a scene video plays; the first press stops the
                    // video instead and a later press opens the menu.
                    if (!_Showing && !_PlayState.Scene.PlayingVideo) {
                        // When showing open the last tab the player
                        // was on before showing this screen.

                        // If the map button is pressed and the player
                        // is pulling up the screen, open the map tab.
                        if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMap)) {
                            // Clear the showing state for the old tab
                            _TabArray[_TabIndex].Screen.Showing = false;

                            // The tab in use is saved here so a second map press can return to it;
                            // -1 means the map was not reached this way.
                            _LastTabIndex = _TabIndex;
                            _TabIndex = 2; // open map
                            _TabArray[_TabIndex].Screen.Showing = true;
                        }

                        // Returning right away skips base.Update, so the press that opened the
                        // menu is not also handled as tab input in the same frame.
                        _Showing = true;
                        _TabArray[_TabIndex].Screen.OnShowingChanged();
                        Globals.OpenMenu.Play();
                        return;
                    } else if (_PlayState.Scene.PlayingVideo) {
                        _PlayState.Scene.StopVideo();
                    } else if (_Showing && Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMap)) {
                        // Allow the player to exit the map screen
                        // and go back to the page they came from.
                        if (_TabArray[2].Screen.Showing && _LastTabIndex != -1) {
                            // This branch runs only when the map was opened by the map button, so
                            // the menu closes and the saved tab becomes current for the next
                            // opening. If the map was picked from the tab bar, _LastTabIndex stays
                            // -1 and the map button does nothing.
                            _TabArray[2].Screen.Showing = false;
                            _Showing = false;
                            _TabIndex = _LastTabIndex;
                            _LastTabIndex = -1;
                            _TabArray[_TabIndex].Screen.Showing = true;
                        }
                    }
                }
            }

            base.Update();
        }

        /// <summary>
        /// Draws the pause screen.
        /// </summary>
        /// <param name="SpriteBatch">XNA sprite drawer</param>
        public override void Draw(SpriteBatch SpriteBatch) {
            base.Draw(SpriteBatch);

            // Don't draw health bar on upgrade menu
            // Don't draw health bar if on shield tab and looking at stats
            if (_TabIndex != 3 && !(_TabIndex == 1 && (_TabArray[1].Screen as UIPauseScreen_Inventory).ShieldCounterOverlay.Showing == true))
                // Draw health bar (only shows when they're selecting a health container)
                _PlayState.HudOverlay.DrawPlayerHealthBar(SpriteBatch);

            // The prompts are drawn in their own Begin/End after base.Draw and the health bar, so
            // they appear on top.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // Draw tab input buttons
            InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-580.0f, TabBarY + 40.0f), Color.White * Opacity, 0.35f, CControlManager.EInput.MenuTabLeft, Vector2.Zero, null);
            // The tab prompts sit at ±580, symmetric with the centred tab bar.
            InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(580.0f, TabBarY + 40.0f), Color.White * Opacity, 0.35f, CControlManager.EInput.MenuTabRight, Vector2.Zero, null);
            // Exit input button
            if (_TabArray[_TabIndex].Screen.GetType() != typeof(UIPauseScreen_Controls))
                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-460.0f, -300.0f), Color.White * _Opacity, 0.35f, CControlManager.EInput.MenuExit, Vector2.Zero, "Quit");

            SpriteBatch.End();
        }
    }
}
