/*
 * Steers the BECamera on the same object every update. It follows the center of a target object,
 * adding an aim-based lead when the target is the player. It eases the camera's Scale toward a
 * desired zoom and adds a random shake that fades out. The result is rounded to whole pixels and
 * written to the object's location. Start must run before Update, because it finds the camera and
 * sets the target to the player. Zoom and Shake are the entry points for other code.
 */
using System;
using Microsoft.Xna.Framework;

using Wellalor.Graphics;
using Wellalor.Game.Database;
using Wellalor.Manager;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
	public class BECameraController : IBehavior
	{
        public static readonly string TypeCode = "BECameraController";
		public override string GetInstanceTypeCode() { return TypeCode; }

        BECamera _CameraBehavior;

        CGameObject _TargetGameObject;
        Vector2 _Target;

        Vector2 _TargetOffset;

        public CGameObject TargetGameObject
        {
            set { _TargetGameObject = value; }
            get { return _TargetGameObject; }
        }

        private bool _Connected = true;
        public bool Connected
        {
            set { _Connected = value; }
            get { return _Connected; }
        }

        public Vector2 Target
        {
            set { _Target = value; }
            get { return _Target; }
        }

        private float _ScaleDefault = 0.8f;
        public float ScaleDefault
        {
            set { _ScaleDefault = value; }
            get { return _ScaleDefault; }
        }
        /// <summary>
        /// -1 means no override; Update then eases toward _Scale.
        /// </summary>
        private float _ScaleOverride = -1f;
        private float _Scale = 0.8f;
        public float Scale
        {
            set { _Scale = value; }
            get { return _Scale; }
        }

        Vector2 _Location;
        public Vector2 Location
        {
            set 
            { 
                _Location = value;
                if (_GameObject != null) _GameObject.Location = value;
            }
            get { return _Location; }
        }

        // Camera Shake
        private bool _Shaking = false;
        private float _ShakeMagnitude = 0f;
        private float _ShakeDuration = 0f;
        private float _ShakeTimer = 0f;

        static Random random = new Random();
        Vector2 _ShakeOffset;

		public BECameraController(CGameObject GameObject)
			:base(GameObject)
		{

		}

		public override void Start()
		{
			// Null when the object has no BECamera; Update then skips the zoom step.
			_CameraBehavior = GameObject.FindBehavior(BECamera.TypeCode) as BECamera;
            _TargetGameObject = Globals.PlayerGameObject;
		}

        public override void Update(GameTime gameTime)
        {
            if (_Connected && _TargetGameObject != null)
            {
                // While disconnected or without a target, _Target keeps its last value, so the
                // camera keeps easing toward that point.
                _Target = _TargetGameObject.CenterWorld;

                if (_TargetGameObject == Globals.PlayerGameObject) 
                { 
                    // The lead eases toward the player's AimVector times 100, covering dt*10 of
                    // the remaining gap per update, about 0.17 at 60 updates per second.
                    _TargetOffset = Vector2.Lerp(_TargetOffset, Globals.PlayerControllerBehavior.AimVector * 100, (float)gameTime.ElapsedGameTime.TotalSeconds * 10);                    
                }
                else 
                {
                    _TargetOffset = Vector2.Zero; 
                }

                // sanity check
                if (float.IsNaN(_TargetOffset.X) || float.IsNaN(_TargetOffset.Y))
                {
                    _TargetOffset = Vector2.Zero;
                }
            }

            if (_CameraBehavior != null) 
            {
                float s = (_ScaleOverride == -1f) ? _Scale : _ScaleOverride;
                // Moves a tenth of the way toward the desired scale on every update, so the rate
                // depends on update count, not elapsed time.
                _CameraBehavior.Scale = _CameraBehavior.Scale * 0.9f + s * 0.1f; 
                
            }

            // CAMERA SHAKE! WOOT!
            if (gameTime != null)
			{
                // Follow rate: at 60 updates per second, dt*16 covers about 0.27 of the gap; the
                // factor is saturated to 1, so a long frame snaps to the target.
                _Location = Vector2.Lerp(_Location, _Target + _TargetOffset, MathHelper.Saturate((float)gameTime.ElapsedGameTime.TotalSeconds * 16f));

                if (_Shaking)
                {
                    _ShakeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (_ShakeTimer >= _ShakeDuration)
                    {
                        _Shaking = false;
                        _ShakeTimer = _ShakeDuration;
                    }

                    float normalizedTime = (_ShakeDuration > 0f) ? _ShakeTimer / _ShakeDuration : 1f;
                    // Zero at the end
                    float damper = _ShakeMagnitude * (1f - normalizedTime * normalizedTime);

                    _ShakeOffset = new Vector2(NextFloat(), NextFloat()) * damper;
                    // The offset is added into _Location itself, so it becomes the base of the
                    // next frame's lerp.
                    _Location += _ShakeOffset;
                }
			    // Adding 0.5 before the cast rounds positive coordinates to the nearest whole
			    // pixel.
			    GameObject.Location = new Vector2((int)(_Location.X + 0.5f), (int)(_Location.Y + 0.5f));
            }


        }

        public void Zoom(int zoomlevel)
        {
            // With _ScaleOverride at -1, each call restarts from _ScaleDefault, so zoom levels are
            // absolute rather than cumulative. Example: default 0.8 and zoomlevel 2 give 0.8 -
            // 2*0.8*0.05 = 0.72, and negative levels raise the scale.
            if(zoomlevel == 0 || _ScaleOverride == -1f)
            {               
                _Scale = _ScaleDefault;
            }

            _Scale -= zoomlevel * _Scale * 0.05f;

            _Scale = MathHelper.Clamp(_Scale, 0.1f, 1000);
        }

        public override void Draw()
        {
            return;
        }

        /// <summary>
        /// Restarts the shake at full magnitude; a call during a shake replaces it.
        /// </summary>
        public void Shake(float magnitude, float duration)
        {
            _Shaking = true;
            _ShakeMagnitude = magnitude;
            _ShakeDuration = duration;
            _ShakeTimer = 0f;
        }

        public float NextFloat()
        {
            // Uniform value in [-1, 1); the Random is static, so all controllers share it.
            return (float)random.NextDouble() * 2f - 1f;
        }

        public void ResetDefaults()
        {
            _ScaleOverride = -1f;
        }
	}
}
