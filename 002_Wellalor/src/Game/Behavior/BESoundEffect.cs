/*
 * Plays one sound for a room object. Load reads the source, volume and loop flag. Start loads the
 * sound through the resource manager and plays it, and Deactivate stops it. Save writes the same
 * three keys that Load reads.
 */
using System;

using Microsoft.Xna.Framework.Audio;

using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A sound placed in a room. It starts playing when its object starts, fades and pans with the
    /// distance to the camera, and stops when deactivated or when its object goes away.
    /// </summary>
    public class BESoundEffect : IBehavior
    {
        public static readonly string TypeCode = "BESoundEffect";
        public override string GetInstanceTypeCode() { return TypeCode; }

        private string _SoundEffectSource = "";
        private float _Volume = 1f;
        /// <summary>
        /// _Volume and _Loop have no public property; they come from these defaults or from Load.
        /// </summary>
        private bool _Loop = true;

        private CSoundEffect _SoundEffect = null;

        [System.ComponentModel.Description("The sound to play.")]
        public string SoundEffectSource
        {
            get { return _SoundEffectSource; }
            set { _SoundEffectSource = value; }
        }

        public BESoundEffect(CGameObject GameObject)
            : base(GameObject)
        {
        }

        /// <summary>
        /// In the editor _SoundEffect stays null, so Deactivate there does nothing.
        /// </summary>
        public override void Start()
        {
            // Rooms open in the editor stay silent.
            if (Globals.EditorMode)
                return;

            SoundEffect Sound = Globals.ResourceManager.LoadSoundEffect(_SoundEffectSource);
            // A source that fails to load leaves the behaviour silent, and Deactivate then does
            // nothing.
            if (Sound != null)
            {
                // Volume and loop are passed once, at creation, so later changes to the fields do
                // not reach the playing sound.
                _SoundEffect = new CSoundEffect(_GameObject, Sound, _Volume, _Loop);
                _SoundEffect.SoundEffectInstance.Play();
            }
        }

        /// <summary>
        /// Stops the sound.
        /// </summary>
        public override void Deactivate()
        {
            if (_SoundEffect != null && _SoundEffect.SoundEffectInstance != null)
            {
                _SoundEffect.SoundEffectInstance.Stop();
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("SoundEffectSource", _SoundEffectSource);
            PropertyStream.Save_Float32("Volume", _Volume);
            PropertyStream.Save_SInt32("Loop", _Loop ? 1 : 0);
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Keys missing from the stream keep their defaults: volume 1 and looping on.
        /// </summary>
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("SoundEffectSource", PropertyType.String)) _SoundEffectSource = PropertyStream.Value_String;
                else if (PropertyStream.Check("Volume", PropertyType.Float32)) _Volume = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Loop", PropertyType.SInt32)) _Loop = (PropertyStream.Value_SInt32 != 0);
            }
        }
    }
}
