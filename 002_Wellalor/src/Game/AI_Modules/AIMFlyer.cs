/*
 * Steers a flying character toward a target altitude each frame, changing only vertical motion
 * and, for enemies, a tilt. Enemy controllers get the result through their movement vector, which
 * is read, changed and written back. NPC controllers get it as the object's vertical velocity. The
 * altitude follows the sensor's current target, offset by RelativeHeight, or falls back to
 * SetAltittude. Save and Load store the tuning values under fixed keys.
 */
using System;
using Wellalor.Data;
using Wellalor.Game.Behavior;
using Wellalor.Manager;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.AI_Modules
{
	class AIMFlyer : IAIModule
	{
		public static readonly string TypeCode = "AIMFlyer";
		public override string GetInstanceTypeCode()
		{
			return TypeCode;
		}

		/// <summary>
		/// Altitude used when there is no target, when LockAltittude is set, or when the controller
		/// is inactive; saved under the key "Altittude".
		/// </summary>
		float _SetAltittude;
		public float SetAltittude { get { return _SetAltittude; } set { _SetAltittude = value; } }

		float _ClimbRate;
		public float ClimbRate { get { return _ClimbRate; } set { _ClimbRate = value; } }

		/// <summary>
		/// Subtracted from the target's world Y, so a positive value puts the altitude at a smaller
		/// Y than the target's.
		/// </summary>
		float _RelativeHeight;
		public float RelativeHeight { get { return _RelativeHeight; } set { _RelativeHeight = value; } }

		float _AltittudeVariance = 0f;
		public float AltittudeVariance { get { return _AltittudeVariance; } set { _AltittudeVariance = value; } }

		/// <summary>
		/// Counted in enemy Update calls, not seconds, since the timer drops by one per call.
		/// </summary>
		float _VarianceLimit;
		public float VarianceLimit { get { return _VarianceLimit; } set { _VarianceLimit = value; } }

		/// <summary>
		/// Runtime-only state, recomputed or advanced by Update and not saved.
		/// </summary>
		float _CurrentAltittude = 0f;
		float _CurrentVariance = 0f;
		float _VarianceTimer = 0f;

		float _AccelrationTilt = 0f;
		public float AccelrationTilt 
		{
			get 
			{ 
				return _AccelrationTilt; 
			}
			set 
			{ 
				_AccelrationTilt = value; 
			}
		}

		/// <summary>
		/// Checked only by the enemy Update; the NPC Update tracks a target regardless.
		/// </summary>
		bool _LockAlttitude = false;

		public bool LockAltittude { get { return _LockAlttitude; } set { _LockAlttitude = value; } }

		CGameObject _Target = null;

		public AIMFlyer()
		{
			activeType = false;
		}

		/// <summary>
		/// Only Movement.Y is changed here, and only when outside the 10-unit band and not
		/// assaulting; otherwise the controller's own value passes through.
		/// </summary>
		public override void Update(GameTime gameTime, BEEnemyController tController)
		{
			Vector2 Movement = tController.MovementVector;

			if (tController.Active)
			{
				tController.CharacterBehavior.TryToDrop = true;

				_Target = tController.SensorModule.CurrentTarget;
				if (_Target != null && _LockAlttitude == false)
				{
					// Uses the variance from the previous roll, so the first tracking call adds 0.
					// Example: target Y 500, RelativeHeight 100, variance 0 gives 400.
					_CurrentAltittude = _Target.LocationWorld.Y - _RelativeHeight + _CurrentVariance;

					// The timer starts at 0, so the first tracking call rolls at once; with
					// VarianceLimit 30 a new roll follows every 30 calls.
					if (_VarianceTimer <= 0)
					{
						_VarianceTimer = _VarianceLimit;
						// The bound is truncated to int and the result centered on zero:
						// AltittudeVariance 40 gives 0..39 minus 20, so -20..19.
						_CurrentVariance = Globals.Random.Next((int)_AltittudeVariance) - _AltittudeVariance / 2;
					}
					if (_VarianceTimer > 0)
						_VarianceTimer--;
				}
				else
					_CurrentAltittude = _SetAltittude;

				// A 10-unit dead band on each side: with altitude 400, Y 420 climbs at -ClimbRate,
				// Y 385 moves at +ClimbRate, and Y 405 keeps the existing Movement.Y.
				if (tController.IsAssaulting == false)
				{
					if (tController.GameObject.Location.Y > _CurrentAltittude + 10)
						Movement.Y = -_ClimbRate;
					else if (tController.GameObject.Location.Y < _CurrentAltittude - 10)
						Movement.Y = _ClimbRate;
				}
			}
			else
			{
				_CurrentAltittude = _SetAltittude;

				if (tController.IsAssaulting == false)
				{
					if (tController.GameObject.Location.Y > _CurrentAltittude + 10)
						Movement.Y = -_ClimbRate;
					else if (tController.GameObject.Location.Y < _CurrentAltittude - 10)
						Movement.Y = _ClimbRate;
				}
			}

			// Movement is a copy of a struct, so the change takes effect only once written back.
			tController.MovementVector = Movement;

			// The tilt's sign follows the horizontal direction, and a zero X levels the object.
			if (tController.MovementVector.X < 0f)
				tController.GameObject.Rotation = -_AccelrationTilt;
			else if (tController.MovementVector.X > 0f)
				tController.GameObject.Rotation = _AccelrationTilt;
			else
				tController.GameObject.Rotation = 0f;
		}

		/// <summary>
		/// Unlike the enemy version, this one has no variance, lock or assault check, sets velocity
		/// directly, zeroes it inside the band, and leaves rotation alone.
		/// </summary>
		public override void Update(GameTime gameTime, BENPCController tController)
		{
			if (tController.Active)
			{
				tController.CharacterBehavior.TryToDrop = true;

				_Target = tController.SensorModule.CurrentTarget;
				if (_Target != null)
				{
					_CurrentAltittude = _Target.LocationWorld.Y - _RelativeHeight;

				}
				else
					_CurrentAltittude = _SetAltittude;

				if (tController.GameObject.Location.Y > _CurrentAltittude + 10)
					tController.GameObject.Velocity.Y = -_ClimbRate;
				else if (tController.GameObject.Location.Y < _CurrentAltittude - 10)
					tController.GameObject.Velocity.Y = _ClimbRate;
				else
					tController.GameObject.Velocity.Y = 0f;

			}
			else
			{
				_CurrentAltittude = _SetAltittude;

				if (tController.GameObject.Location.Y > _CurrentAltittude + 10)
					tController.GameObject.Velocity.Y = -_ClimbRate;
				else if (tController.GameObject.Location.Y < _CurrentAltittude - 10)
					tController.GameObject.Velocity.Y = _ClimbRate;
				else
					tController.GameObject.Velocity.Y = 0f;

			}
		}
	
		public override void Save(CPropertyStream PropertyStream)
		{
			PropertyStream.Save_Float32("Altittude", _SetAltittude);
			PropertyStream.Save_Float32("ClimbRate", _ClimbRate);
			PropertyStream.Save_Float32("RelativeHeight", _RelativeHeight);
			PropertyStream.Save_Float32("AltittudeVariance", _AltittudeVariance);
			PropertyStream.Save_Float32("VarianceLimit", _VarianceLimit);
			PropertyStream.Save_Float32("AccelrationTilt", _AccelrationTilt);
			PropertyStream.Save_SInt32("LockAltittude", (_LockAlttitude) ? 1 : 0);
			PropertyStream.Save_Done();

		}

		/// <summary>
		/// Reads entries until the stream ends; unknown keys or mismatched types are skipped and
		/// missing keys keep their current values.
		/// </summary>
		public override void Load(CPropertyStream PropertyStream)
		{
			while (PropertyStream.Load())
			{
				if (PropertyStream.Check("Altittude", PropertyType.Float32))
				{
					_SetAltittude = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("ClimbRate", PropertyType.Float32))
				{
					_ClimbRate = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("RelativeHeight", PropertyType.Float32))
				{
					_RelativeHeight = PropertyStream.Value_Float32;
				}

				else if (PropertyStream.Check("AltittudeVariance", PropertyType.Float32))
				{
					_AltittudeVariance = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("VarianceLimit", PropertyType.Float32))
				{
					_VarianceLimit = PropertyStream.Value_Float32;
				}

				else if (PropertyStream.Check("AccelrationTilt", PropertyType.Float32))
				{
					_AccelrationTilt = PropertyStream.Value_Float32;
				}

				else if (PropertyStream.Check("LockAltittude", PropertyType.SInt32))
				{
					// Any nonzero value counts as true.
					_LockAlttitude = (PropertyStream.Value_SInt32 == 0) ? false : true;
				}
			}
		}
	}
}
