using System;

using Wellalor.Game;
using Wellalor.State;


namespace Wellalor.Interface
{
    /// <summary>
    /// Video tab of the options screen: full-screen mode and brightness, in ten steps.
    /// </summary>
    public class UIOptionsScreen_Video : UIOptionsTab
    {
        public UIOptionsScreen_Video(IUserInterface Parent)
            : base(Parent, "Video", "Setting", -370.0f,
                new string[] { "Full Screen", "Brightness" }, new int[] { 1, 10 })
        {
        }

        /// <summary>
        /// Reloads the displayed values from the configuration, so changes made elsewhere (such as
        /// F11) show.
        /// </summary>
        public override void OnShowingChanged()
        {
            _ItemArray[0].Value = Globals.Configuration.FullScreenMode ? 1 : 0;
            _ItemArray[1].Value = MathHelper.Clamp((int)(Globals.Configuration.OptionBrightness + 0.5f), 0, _ItemArray[1].MaxValue);
        }

        /// <summary>
        /// Writes a row's value to the configuration and applies it: the full-screen switch goes
        /// through the same flag Globals.StartTheEngine raises, and the brightness is re-added to
        /// the current scene.
        /// </summary>
        protected override void Apply(int Index)
        {
            switch (Index)
            {
                case 0:
                    Globals.Configuration.FullScreenMode = _ItemArray[0].Value == 1;
                    Globals.TogglingScreenResize = true;
                    break;
                case 1:
                    Globals.Configuration.OptionBrightness = _ItemArray[1].Value;
                    (Globals.StateManager.State as CPlayState).Scene.ForceUpdateBrightness();
                    break;
            }
        }
    }
}
