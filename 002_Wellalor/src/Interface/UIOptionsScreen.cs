/*
 * Builds the options screen as four tabs, each owning a screen object that receives this
 * collection. It lays the tabs side by side in one bar centered on x = 0 and shows the screen of
 * the tab at the current index. RefreshCurrentTab re-runs the current screen's showing-changed
 * handling without switching tabs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Wellalor.State;
using Wellalor.Interface;

namespace Wellalor.Interface
{
    public class UIOptionsScreen : ITabCollection
    {
        public UIOptionsScreen(CPlayState PlayState) : base(PlayState)
        {
            // Create tabs.
            _TabArray = new ITabCollection.CTab[4];
            _TabArray[0] = new ITabCollection.CTab("Controls", new UIOptionsScreen_Controls(this));
            _TabArray[1] = new ITabCollection.CTab("Video", new UIOptionsScreen_Video(this));
            _TabArray[2] = new ITabCollection.CTab("Audio", new UIOptionsScreen_Audio(this));
            _TabArray[3] = new ITabCollection.CTab("Gameplay", new UIOptionsScreen_Gameplay(this));

            // Size and position tabs.
            float tabWidth = TabBarWidth / _TabArray.Length;
            // Starting half the bar width left of zero centers the row: with a bar width of 800,
            // each tab is 200 wide and the tabs start at x = -400, -200, 0 and 200.
            Vector2 tabLocation = new Vector2(0, 0);
            tabLocation.X = -TabBarWidth * 0.5f;
            tabLocation.Y = TabBarY;
            foreach (ITabCollection.CTab tab in _TabArray)
            {
                tab.Area.X = (int)tabLocation.X;
                tab.Area.Y = (int)tabLocation.Y;
                tab.Area.Width = (int)tabWidth;
                tab.Area.Height = (int)TabBarHeight;
                tabLocation.X += tabWidth;
            }

            // Activate the first tab.
            _TabArray[_TabIndex].Screen.Showing = true;
        }

        public void RefreshCurrentTab()
        {
            _TabArray[_TabIndex].Screen.OnShowingChanged();
        }
    }
}
