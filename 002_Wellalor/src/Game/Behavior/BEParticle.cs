/*
 * Runs an FXParticle effect at its game object's world position, offset by a camera-relative
 * parallax, and queues it for drawing each frame. The effect is advanced in one of three places:
 * Update during play, UpdateEditMode in the editor, or Draw itself when the particle's ForceUpdate
 * flag is set. Update and UpdateEditMode skip their step in that case, so the effect is not
 * advanced twice. Save and Load share one stream with the particle, which writes and reads its own
 * properties first.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Wellalor;
using Wellalor.Data;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    public class BEParticle : IBehavior
    {
        public override string GetInstanceTypeCode() { return TypeCode; }
        public static readonly string TypeCode = "BEParticle";

        /// <summary>
        /// Created with the behavior and not replaced by any code here; the Particle property
        /// exposes this same instance for editing.
        /// </summary>
        private FXParticle _Particle = new FXParticle();
        private bool _KillGameObjectWhenDone = false;
        private float _ParallaxScaleX = 0.0f;
        private float _ParallaxScaleY = 0.0f;

        [System.ComponentModel.Description("Particle effect parameters.")]
        public FXParticle Particle
        {
            get { return _Particle; }
        }
        [System.ComponentModel.Description("If the particle effect is set to OneShot, then the game object will be destroyed when the particle effect is over.")]
        public bool KillGameObjectWhenDone
        {
            get { return _KillGameObjectWhenDone; }
            set { _KillGameObjectWhenDone = value; }
        }
        public float ParallaxScaleX
        {
            get { return _ParallaxScaleX; }
            set { _ParallaxScaleX = value; }
        }
        public float ParallaxScaleY
        {
            get { return _ParallaxScaleY; }
            set { _ParallaxScaleY = value; }
        }
        public bool FreeFloat
        {
            get { return Particle.FreeFloat; }
            set { Particle.FreeFloat = value; }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            _Particle.Save(PropertyStream);
            PropertyStream.Save_SInt32("KillGameObjectWhenDone", _KillGameObjectWhenDone ? 1 : 0);
            PropertyStream.Save_Float32("ParallaxScaleX", _ParallaxScaleX);
            PropertyStream.Save_Float32("ParallaxScaleY", _ParallaxScaleY);
            PropertyStream.Save_Done();
        }
        public override void Load(CPropertyStream PropertyStream)
        {
            // The particle consumes its part of the stream first, mirroring the order in Save,
            // before this loop reads the behavior's own keys.
            _Particle.Load(PropertyStream);

            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("KillGameObjectWhenDone", PropertyType.SInt32)) _KillGameObjectWhenDone = (PropertyStream.Value_SInt32 == 0) == false;
                if (PropertyStream.Check("ParallaxScaleX", PropertyType.Float32)) _ParallaxScaleX = PropertyStream.Value_Float32;
                if (PropertyStream.Check("ParallaxScaleY", PropertyType.Float32)) _ParallaxScaleY = PropertyStream.Value_Float32;
            }
        }

        /// <summary>
        /// Time fed to the particle by the fixed-step paths in UpdateEditMode and Draw; each call
        /// advances it by one sixtieth of a second instead of reading the game clock.
        /// </summary>
        private float _TotalTime = 0.0f;

        public BEParticle(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            _Particle.Start(_GameObject.Location);
        }
        public override void Update(GameTime gameTime)
        {
            // Skipped when ForceUpdate is set, because Draw then advances the effect itself.
            if (_Particle.ForceUpdate == false && _GameObject != null)
            {
                Vector2 parallax = new Vector2(
                    ((GameObject.Scene.Camera.GameObject.LocationWorld.X - GameObject.LocationWorld.X) * _ParallaxScaleX),
                    ((GameObject.Scene.Camera.GameObject.LocationWorld.Y - GameObject.LocationWorld.Y) * _ParallaxScaleY));
                _Particle.Update(_GameObject.LocationWorld + parallax, (float)gameTime.ElapsedGameTime.TotalSeconds, (float)gameTime.TotalGameTime.TotalSeconds);
                // A finished OneShot effect deactivates its object when either the particle's or
                // the behavior's KillGameObjectWhenDone is set.
                if ((_Particle.KillGameObjectWhenDone || _KillGameObjectWhenDone) && _Particle.OneShot && _Particle.GetIsDone()) _GameObject.Active = false;
            }
        }
        public override void UpdateEditMode() 
        { 
            if (_Particle.ForceUpdate == false)
            {
                // This method receives no GameTime, so each call counts as one 1/60 s frame.
                _Particle.Update(_GameObject.LocationWorld, 0.016666668f, _TotalTime);
                _TotalTime += 0.016666668f;
            }
        }
        public override void Draw()
        {
            // With ForceUpdate set, the effect is stepped here right before it is queued, applying
            // parallax as Update does and using the same fixed 1/60 s step as edit mode.
            if (_Particle.ForceUpdate == true)
            {
                Vector2 parallax = new Vector2(
                    ((GameObject.Scene.Camera.GameObject.LocationWorld.X - GameObject.LocationWorld.X) * _ParallaxScaleX),
                    ((GameObject.Scene.Camera.GameObject.LocationWorld.Y - GameObject.LocationWorld.Y) * _ParallaxScaleY));
                _Particle.Update(_GameObject.LocationWorld + parallax, 0.016666668f, _TotalTime);
                _TotalTime += 0.016666668f;
            }
            // Queued with additive blending on every draw, whichever path advanced the effect.
            SceneDrawer.AddParticle(EBlendMode.Add, _Particle);
        }
    }
}
