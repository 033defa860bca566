using System;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

using Wellalor.Game;


namespace Wellalor.Interface
{
    /// <summary>
    /// Audio tab of the options screen: sound effect and music volume, each in ten steps.
    /// </summary>
    public class UIOptionsScreen_Audio : UIOptionsTab
    {
        public UIOptionsScreen_Audio(IUserInterface Parent)
            : base(Parent, "Audio", "Volume", -370.0f,
                new string[] { "Sound Effects Volume", "Music Volume" }, new int[] { 10, 10 })
        {
        }

        /// <summary>
        /// Reloads the displayed values from the configuration, so changes made elsewhere show.
        /// </summary>
        public override void OnShowingChanged()
        {
            _ItemArray[0].Value = (int)(Globals.Configuration.SFXVolume * 10.0f + 0.5f);
            _ItemArray[1].Value = (int)(Globals.Configuration.MusicVolume * 10.0f + 0.5f);
        }

        /// <summary>
        /// Writes a row's value to the configuration and applies it as Globals.StartTheEngine does.
        /// </summary>
        protected override void Apply(int Index)
        {
            switch (Index)
            {
                case 0:
                    Globals.Configuration.SFXVolume = _ItemArray[0].Value / 10.0f;
                    SoundEffect.MasterVolume = Globals.Configuration.SFXVolume;
                    break;
                case 1:
                    Globals.Configuration.MusicVolume = _ItemArray[1].Value / 10.0f;
                    MediaPlayer.Volume = Globals.Configuration.MusicVolume;
                    break;
            }
        }
    }
}
