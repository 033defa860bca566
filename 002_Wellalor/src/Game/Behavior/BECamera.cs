/*
 * Camera behavior that holds zoom, rotation and shake state for its game object and converts
 * points between world and screen space. World to screen subtracts the camera location, rotates,
 * multiplies by Scale times the global interface scale, then shifts to the screen center. Screen
 * to world undoes those steps in reverse order. Update advances the time used by the shake offset.
 * When ConstrainToLevelBoundaries is set, Update also clamps the object's location so the view
 * stays inside the scene's LevelSize, or centers on the level along any axis where the view is
 * larger. Scale and rotation are persisted.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

using Wellalor.Graphics;
using Wellalor.Data;

using Wellalor.Game.Database;
using Wellalor.Manager;

namespace Wellalor.Game.Behavior
{
	public class BECamera : IBehavior
	{
        public static readonly string TypeCode = "BECamera";
		public override string GetInstanceTypeCode() { return TypeCode; }

        private float _Scale = 1f;
        public float Scale
        {
            // When set through this property, values at or below 0.1 become 0.1, which keeps the
            // divisions by Scale away from zero; Load assigns the field directly.
            set { _Scale = (value > 0.1) ? value : 0.1f; }
            get { return _Scale; }
        }

        private float _ScaleDefault = 1f;
        public float ScaleDefault
        {
            set { _ScaleDefault = value; }
            get { return _ScaleDefault; }
        }      

        public float ScaleWithInterfaceScale
        {
            // Effective zoom used by the transforms: Scale times the global non-title-safe
            // interface scale.
            get { return _Scale * Globals.InterfaceScaleNonTitleSafe; }
        }

        private float _RotationRadians = 0f;
        public float Rotation
        {
            // This setter and getter work in degrees and convert to and from the radians field;
            // RotationRadians reads and writes the field directly.
            set { _RotationRadians = value * MathHelper.DegreesToRadians; }
            get { return _RotationRadians * MathHelper.RadiansToDegrees; }
        }
        [System.ComponentModel.Browsable(false)]
        public float RotationRadians
        {
            set { _RotationRadians = value; }
            get { return _RotationRadians; }
        }

        private bool _ConstrainToLevelBoundaries = false;
        public bool ConstrainToLevelBoundaries
        {
            set { _ConstrainToLevelBoundaries = value; }
            get { return _ConstrainToLevelBoundaries; }
        }

		public Rectangle Bounds
		{
			get 
			{
                // Screen-sized rectangle centered on the camera location, ignoring Scale and
                // rotation. Example: camera at (1000, 500) with an 800x600 resolution gives (600,
                // 200, 800, 600).
                return new Rectangle((int)(GameObject.LocationWorld.X - Globals.ScreenResolution.X * 0.5f), (int)(GameObject.LocationWorld.Y - Globals.ScreenResolution.Y * 0.5f), Globals.ScreenResolution.X, Globals.ScreenResolution.Y);
			}
		}

        public Vector2 CenterOffset
        {
            // Half the screen resolution: the screen point onto which the camera's world location
            // maps.
            get { return new Vector2(Globals.ScreenResolution.X * 0.5f, Globals.ScreenResolution.Y * 0.5f); }
        }

        /// <summary>
        /// Seconds of game time accumulated by Update; drives the shake waveform.
        /// </summary>
        private double _TimeAccumulator = 0.0f;

        public Vector2 ShakeStrength = new Vector2(0.0f, 0.0f);
        public Vector2 ShakeFrequency = new Vector2(10.0f, 10.0f);
        public Vector2 ShakeOffset
        {
            get
            {
                if (Globals.TimeManager != null)
                {
                    // X follows a sine and Y a cosine of elapsed seconds times frequency, scaled
                    // by strength. Example: strength (4, 4) at time 0 gives (0, 4); the default
                    // zero strength gives no offset.
                    double sx = (float)Math.Sin(_TimeAccumulator * ShakeFrequency.X) * ShakeStrength.X;
                    double sy = (float)Math.Cos(_TimeAccumulator * ShakeFrequency.Y) * ShakeStrength.Y;
                    return new Vector2((float)sx, (float)sy);
                }
                else
                {
                    // this shouldn't happen, but just in case...
                    return Vector2.Zero;
                }

            }
        }
        
		public BECamera(CGameObject GameObject)
			:base(GameObject)
		{

		}

        public override void Update(GameTime gameTime)
        {
            // Time advances whether or not the boundary constraint is on.
            _TimeAccumulator += gameTime.ElapsedGameTime.TotalSeconds;

            if (_ConstrainToLevelBoundaries)
            {
                // what we do is:
                // find out where left/top/right/bottom are supposed to be given the scale
                // if camera is scaled down and bigger than the map:
                // .. camera pos = <center of map>
                // else if camera is inside the map:
                // .. camera pos doesn't change
                // otherwise:
                // .. set camera pos such that camera edge stickus out of map by zero pixels
                float w = 1280 / Scale;
                // w and h are 1280 and 720 divided by Scale, so a smaller Scale widens the area
                // that must fit. Example: Scale 0.5 gives w 2560.
                float h = 720 / Scale;
                Vector2 pos = _GameObject.LocationWorld;
                if (w > _GameObject.Scene.LevelSize.Width)
                {
                    pos.X = _GameObject.Scene.LevelSize.Center.X;
                }
                else
                {
                    // Example: level Left 0, w 1280, camera X 100: 100 - 640 < 0, so X becomes
                    // 640. Only one edge needs correcting here because w already fits inside the
                    // level width.
                    if (pos.X - w * 0.5f < _GameObject.Scene.LevelSize.Left) { pos.X = _GameObject.Scene.LevelSize.Left + w * 0.5f; }
                    else if (pos.X + w * 0.5f > _GameObject.Scene.LevelSize.Right) { pos.X = _GameObject.Scene.LevelSize.Right - w * 0.5f; }
                }
                if (h > _GameObject.Scene.LevelSize.Height)
                {
                    pos.Y = _GameObject.Scene.LevelSize.Center.Y;
                }
                else
                {
                    if (pos.Y - h * 0.5f < _GameObject.Scene.LevelSize.Top) { pos.Y = _GameObject.Scene.LevelSize.Top + h * 0.5f; }
                    else if (pos.Y + h * 0.5f > _GameObject.Scene.LevelSize.Bottom) { pos.Y = _GameObject.Scene.LevelSize.Bottom - h * 0.5f; }
                }

                // The clamped position is written back only while the constraint is enabled.
                _GameObject.Location = pos;
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("Scale", _Scale);
            // Rotation is saved in radians under the name Roll, and Load reads that name back into
            // the radians field.
            PropertyStream.Save_Float32("Roll", _RotationRadians);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                // This assigns the field directly, so the 0.1 floor of the Scale setter does not
                // apply to loaded values.
                if (PropertyStream.Check("Scale", PropertyType.Float32)) _Scale = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Roll", PropertyType.Float32)) _RotationRadians = PropertyStream.Value_Float32;
            }
        }

		public Vector2 TransformPointFromWorldToScreen(Vector2 Point)
		{
            // Example with the camera at (100, 50), effective scale 2, no rotation and an 800x600
            // screen: world (110, 50) becomes (10, 0), then (20, 0), then (420, 300).
            Vector2 Result = Point - GameObject.LocationWorld;
            Result = Result.RotatePoint(_RotationRadians);
            Result *= _Scale * Globals.InterfaceScaleNonTitleSafe;
            Result += CenterOffset;

            return Result;
		}

		public Vector2 TransformPointFromScreenToWorld(Vector2 Point)
		{
            // Inverse of the method above, undoing its steps in reverse order: in the same setup,
            // (420, 300) returns (110, 50).
            Vector2 Result = Point - CenterOffset;
            Result /= (_Scale * Globals.InterfaceScaleNonTitleSafe);
            Result = Result.RotatePoint(-_RotationRadians);
            Result += GameObject.LocationWorld;

            return Result;
		}

        public Vector2 TransformPointFromScreenToWorld2(Vector2 Point)
        {
            // input is already centered for x and y at 0, so no need to subtract from center offset

            Vector2 Result = Point;
            Result /= (_Scale * Globals.InterfaceScaleNonTitleSafe);
            Result = Result.RotatePoint(-_RotationRadians);
            Result += GameObject.LocationWorld;

            return Result;
        }

        public bool IsVisible(Vector2 Point, float Radius)
        {
            Vector2 Resolution;
            Resolution.X = Globals.ScreenResolution.X;
            Resolution.Y = Globals.ScreenResolution.Y;
            // Camera radius is half the screen diagonal in world units. Example: 800x600 has a
            // diagonal of 1000, so at effective scale 2 the radius is 250.
            float CameraRadius = Resolution.Length() / (_Scale*Globals.InterfaceScaleNonTitleSafe) * 0.5f;
            float Distance = (GameObject.LocationWorld - Point).Length();

            // The circle encloses the whole screen at any rotation, so a point just outside a
            // corner of the view can still count as visible.
            return Distance < (Radius + CameraRadius);
        }
	}
}
