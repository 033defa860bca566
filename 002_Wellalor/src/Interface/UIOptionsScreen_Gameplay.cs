using System;

using Wellalor.Game;


namespace Wellalor.Interface
{
    /// <summary>
    /// Gameplay tab of the options screen: soft aim strength in ten steps, and the on/off
    /// settings for the reticule, map pathfinding, navigation arrow and colour-blind mode.
    /// </summary>
    public class UIOptionsScreen_Gameplay : UIOptionsTab
    {
        public UIOptionsScreen_Gameplay(IUserInterface Parent)
            : base(Parent, "Gameplay", "Setting", -370.0f,
                new string[] { "Soft Aim", "Hide Reticule", "Hide Map Pathfinding", "Navigation Always On", "Color Blind Mode" },
                new int[] { 10, 1, 1, 1, 1 })
        {
        }

        /// <summary>
        /// Reloads the displayed values from the configuration. The soft aim step is the inverse
        /// of the mapping in Apply.
        /// </summary>
        public override void OnShowingChanged()
        {
            float SoftAimMod = Globals.Configuration.SoftAimMod;
            _ItemArray[0].Value = MathHelper.Clamp(SoftAimMod >= 1.0f ? (int)(SoftAimMod + 4.5f) : (int)(SoftAimMod * 5.0f + 0.5f), 0, _ItemArray[0].MaxValue);
            _ItemArray[1].Value = Globals.Configuration.HideReticule ? 1 : 0;
            _ItemArray[2].Value = Globals.Configuration.HidePathfinding ? 1 : 0;
            _ItemArray[3].Value = Globals.Configuration.NavModeAlwaysOn ? 1 : 0;
            _ItemArray[4].Value = Globals.Configuration.ColorBlindMode ? 1 : 0;
        }

        /// <summary>
        /// Writes a row's value to the configuration; the game reads these settings every frame.
        /// The soft aim step maps as BEPlayerController.SetSoftAimMod does: step 5 is 1, higher
        /// steps are the step minus 4, lower ones the step divided by 5.
        /// </summary>
        protected override void Apply(int Index)
        {
            switch (Index)
            {
                case 0:
                    int Step = _ItemArray[0].Value;
                    Globals.Configuration.SoftAimMod = Step == 5 ? 1.0f : (Step > 5 ? Step - 4.0f : Step / 5.0f);
                    Globals.PlayerControllerBehavior.SetSoftAimMod(Step);
                    break;
                case 1:
                    Globals.Configuration.HideReticule = _ItemArray[1].Value == 1;
                    break;
                case 2:
                    Globals.Configuration.HidePathfinding = _ItemArray[2].Value == 1;
                    break;
                case 3:
                    Globals.Configuration.NavModeAlwaysOn = _ItemArray[3].Value == 1;
                    break;
                case 4:
                    Globals.Configuration.ColorBlindMode = _ItemArray[4].Value == 1;
                    break;
            }
        }
    }
}
