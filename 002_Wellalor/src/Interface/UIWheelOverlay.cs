using System;
using Microsoft.Xna.Framework;
using Wellalor.Game;

namespace Wellalor.Interface
{
    /// <summary>
    /// Base of the weapon and skill wheels shown while a button is held: fully opaque while
    /// active, then fading out once released.
    /// </summary>
    public class UIWheelOverlay
    {
        protected Vector2 _Position = new Vector2(0, 0);
        protected float _Opacity = 0.0f;
        private float _Timer = 0.0f;
        private float _FadeTime = 1.0f;
        private bool _Active = false;

        public bool Active { get { return _Active; } }

        /// <summary>
        /// Shows the wheel at full opacity; it stays until DeActivate, then fades out.
        /// </summary>
        public void Activate()
        {
            _Active = true;
            _Timer = _FadeTime;
        }

        public void DeActivate()
        {
            _Active = false;
        }

        /// <summary>
        /// Hides the wheel at once, without the fade.
        /// </summary>
        public void DeActivateNow()
        {
            _Active = false;
            _Timer = 0.0f;
            _Opacity = 0.0f;
        }

        /// <summary>
        /// Update function
        /// </summary>
        public void Update()
        {
            // While active the timer stays full; once released it runs down, and like
            // UIHotKeyOverlay the timer doubles as opacity.
            if (!_Active)
            {
                _Timer -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
                if (_Timer < 0.0f)
                {
                    _Timer = 0.0f;
                }
            }
            _Opacity = MathHelper.Clamp(_Timer / _FadeTime, 0, 1);
        }
    }
}
