/*
 * Wraps one SoundEffectInstance, registers it with a scene, and on each Update sets its volume and
 * stereo pan from the distance and horizontal offset between the scene camera's object and the
 * sound's game object. Sounds without an object, or flagged PlayAsGlobal, play at their flat
 * volume, centred.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Wellalor.Graphics;
using Wellalor.Manager;

namespace Wellalor.Game
{
    public class CSoundEffect
    {
        /// <summary>
        /// Shared by every instance. Beyond this distance a positioned sound's volume becomes 0.
        /// </summary>
        public static float AudibleDistance = 2000;

        public CScene Scene;
        public CGameObject GameObject;
        public SoundEffectInstance SoundEffectInstance;
        public float Volume;

        public bool IsDone
        {
            get
            {
                if (SoundEffectInstance != null)
                {
                    return (SoundEffectInstance.State == SoundState.Stopped);
                }
                else return true;
            }
        }

        public bool PlayAsGlobal = false;

        /// <summary>
        /// With a null SoundEffect the constructor returns early. The instance stays null, the
        /// sound is not registered, and IsDone reports true.
        /// </summary>
        public CSoundEffect(CScene Scene, SoundEffect SoundEffect, float Volume, bool Loop)
        {
            if (SoundEffect == null) return;
            SoundEffectInstance = SoundEffect.CreateInstance();
            SoundEffectInstance.IsLooped = Loop;
            this.Volume = Volume;
            this.Scene = Scene;
            this.Scene.AddSoundEffect(this);
            GameObject = null;
            Update();
        }

        public CSoundEffect(CGameObject GameObject, SoundEffect SoundEffect, float Volume, bool Loop)
        {
            if (SoundEffect == null) return;
            SoundEffectInstance = SoundEffect.CreateInstance();
            SoundEffectInstance.IsLooped = Loop;
            this.Volume = Volume;
            // A game object with no scene gets no scene registration, and Update then plays the
            // sound at flat volume.
            if (GameObject != null && GameObject.Scene != null)
            {
                Scene = GameObject.Scene;
                Scene.AddSoundEffect(this);
            }
            this.GameObject = GameObject;
            Update();
        }



        public void Update()
        {
            // An inactive owner stops the sound, and IsDone then reports true.
            if (GameObject != null) if (!GameObject.Active)
                {
                    SoundEffectInstance.Stop();
                }

            if (SoundEffectInstance != null && GameObject != null && GameObject.Scene != null  && !PlayAsGlobal)
            {
                Vector2 V = GameObject.Scene.Camera.GameObject.LocationWorld - GameObject.LocationWorld;

                // Linear falloff scaled by Volume, then eased as 1 - (1 - a)² so the volume stays
                // higher near the edge of range. With distance 1000 and Volume 1, a = 0.5 and the
                // result is 0.75.
                float Attenuation = MathHelper.Saturate((AudibleDistance - V.Length()) / AudibleDistance) * Volume;

                
                Attenuation = 1 - Attenuation;
                Attenuation *= Attenuation;
                Attenuation = 1 - Attenuation;
                

                SoundEffectInstance.Volume = Attenuation;

                // Silent sounds are paused rather than stopped, so they resume from the same point
                // when they come back into range.
                if (SoundEffectInstance.Volume == 0 && SoundEffectInstance.State == SoundState.Playing)
                {
                    SoundEffectInstance.Pause();
                }
                else if (SoundEffectInstance.Volume != 0 && SoundEffectInstance.State == SoundState.Paused)
                {
                    SoundEffectInstance.Resume();
                }

                // V points from the sound to the camera, so the sign is flipped: a source 1000
                // units right of the camera gives V.X = -1000 and pan 0.5.
                SoundEffectInstance.Pan = -MathHelper.Clamp(V.X / AudibleDistance, -1, 1);

            }
            else if (SoundEffectInstance != null)
            {
                SoundEffectInstance.Volume = Volume;
                SoundEffectInstance.Pan = 0;
            }
        }
    }
}
