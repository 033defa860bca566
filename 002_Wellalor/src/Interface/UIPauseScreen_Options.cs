using System;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

using Wellalor.Game;
using Wellalor.Manager;
using Wellalor.State;


namespace Wellalor.Interface
{
    /// <summary>
    /// Options tab of the pause screen: the video, audio and gameplay settings of the options
    /// screen in one table (controls have their own tab).
    /// </summary>
    public class UIPauseScreen_Options : UIOptionsTab
    {
        public UIPauseScreen_Options(IUserInterface Parent)
            : base(Parent, "Options", "Setting", -340.0f,
                new string[] { "Full Screen", "Brightness", "Sound Effects Volume", "Music Volume", "Soft Aim", "Hide Reticule", "Hide Map Pathfinding", "Navigation Always On", "Color Blind Mode" },
                new int[] { 1, 10, 10, 10, 10, 1, 1, 1, 1 })
        {
        }

        /// <summary>
        /// Reloads the displayed values from the configuration, so changes made elsewhere (such as
        /// F11 or the main menu's options) show. The soft aim step is the inverse of the mapping in
        /// Apply.
        /// </summary>
        public override void OnShowingChanged()
        {
            float SoftAimMod = Globals.Configuration.SoftAimMod;
            _ItemArray[0].Value = Globals.Configuration.FullScreenMode ? 1 : 0;
            _ItemArray[1].Value = MathHelper.Clamp((int)(Globals.Configuration.OptionBrightness + 0.5f), 0, _ItemArray[1].MaxValue);
            _ItemArray[2].Value = (int)(Globals.Configuration.SFXVolume * 10.0f + 0.5f);
            _ItemArray[3].Value = (int)(Globals.Configuration.MusicVolume * 10.0f + 0.5f);
            _ItemArray[4].Value = MathHelper.Clamp(SoftAimMod >= 1.0f ? (int)(SoftAimMod + 4.5f) : (int)(SoftAimMod * 5.0f + 0.5f), 0, _ItemArray[4].MaxValue);
            _ItemArray[5].Value = Globals.Configuration.HideReticule ? 1 : 0;
            _ItemArray[6].Value = Globals.Configuration.HidePathfinding ? 1 : 0;
            _ItemArray[7].Value = Globals.Configuration.NavModeAlwaysOn ? 1 : 0;
            _ItemArray[8].Value = Globals.Configuration.ColorBlindMode ? 1 : 0;
        }

        /// <summary>
        /// Writes a row's value to the configuration and applies it as the options screen's Video,
        /// Audio and Gameplay tabs do.
        /// </summary>
        protected override void Apply(int Index)
        {
            int Value = _ItemArray[Index].Value;
            switch (Index)
            {
                case 0:
                    Globals.Configuration.FullScreenMode = Value == 1;
                    Globals.TogglingScreenResize = true;
                    break;
                case 1:
                    Globals.Configuration.OptionBrightness = Value;
                    (Globals.StateManager.State as CPlayState).Scene.ForceUpdateBrightness();
                    break;
                case 2:
                    Globals.Configuration.SFXVolume = Value / 10.0f;
                    SoundEffect.MasterVolume = Globals.Configuration.SFXVolume;
                    break;
                case 3:
                    Globals.Configuration.MusicVolume = Value / 10.0f;
                    MediaPlayer.Volume = Globals.Configuration.MusicVolume;
                    break;
                case 4:
                    // Step 5 is 1, higher steps are the step minus 4, lower ones the step divided
                    // by 5, as in BEPlayerController.SetSoftAimMod.
                    Globals.Configuration.SoftAimMod = Value == 5 ? 1.0f : (Value > 5 ? Value - 4.0f : Value / 5.0f);
                    Globals.PlayerControllerBehavior.SetSoftAimMod(Value);
                    break;
                case 5:
                    Globals.Configuration.HideReticule = Value == 1;
                    break;
                case 6:
                    Globals.Configuration.HidePathfinding = Value == 1;
                    break;
                case 7:
                    Globals.Configuration.NavModeAlwaysOn = Value == 1;
                    break;
                case 8:
                    Globals.Configuration.ColorBlindMode = Value == 1;
                    break;
            }
        }

        /// <summary>
        /// The menu button closes the pause screen as Back does.
        /// </summary>
        protected override bool BackPressed()
        {
            return base.BackPressed() ||
                Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu);
        }
    }
}
