/*
 * Implements a timed environmental hazard that, while active, damages and pushes away characters
 * of other teams that overlap its collision box. Update first advances an on/off cycle held in
 * _OnOrOff and _CycleTimer, then asks the scene for overlapping objects and sends each eligible
 * character to its player or enemy controller. Start collects beam and particle emitter behaviors
 * from the object and its direct children. Save and Load write and read the tunable settings by
 * name through a property stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Wellalor.Data;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Wellalor.Game.Behavior
{
	public class BEEviroHazard : IBehavior
	{
		/// <summary>
		/// Identifier string returned by GetInstanceTypeCode for this behavior.
		/// </summary>
		public static readonly string TypeCode = "BEEnviroHazard";
		public override string GetInstanceTypeCode()
		{
			return TypeCode;
		}

		/// <summary>
		/// Characters whose BECharacter.Team equals this string are skipped in Update. The same
		/// string is passed as both team arguments of each CDamageUnit.
		/// </summary>
		private string _DamageTeam = "";
		private float _DamageAmount = 0;
		private EDamageType _DamageType = EDamageType.Energetic;
		private float _DamageArmorPenetration = 0;
		private float _StunDuration = 0;

		/// <summary>
		/// Seconds spent off per cycle, exposed as CycleDuration and saved as "OffDuration". Zero
		/// switches the cycle off and keeps the hazard permanently on.
		/// </summary>
		private float _OffDuration = 5.0f;
		private float _OnDuration = 5.0f;

		/// <summary>
		/// X is applied away from the hazard's center, and Y is added only while the target is on
		/// the ground.
		/// </summary>
		Vector2 _KnockbackVector = new Vector2(0.0f, 0.0f);
		private float _PoisonDamage = 0.0f;
		private float _PoisonDuration = 0.0f;
		private float _ConfuseTime = 0.0f;
		private EElementType _ElementType = EElementType.None;

		private bool _CollidingWithPlayer = false;

		private List<BEBeamEmitter> _BeamEmitters;
		private List<BEParticle> _ParticleEmitters;
		/// <summary>
		/// True while the hazard is on. It defaults to false, so a cycling hazard starts off and
		/// first turns on after OffDuration seconds.
		/// </summary>
		private bool _OnOrOff;
		/// <summary>
		/// Seconds elapsed in the current on or off phase, reset to zero on each switch.
		/// </summary>
		private float _CycleTimer;

		[System.ComponentModel.Description("What team this hazard is on.")]
		public string DamageTeam { get { return _DamageTeam; } set { _DamageTeam = value; } }

		[System.ComponentModel.Description("How much damage this hazard does.")]
		public float DamageAmount { get { return _DamageAmount; } set { _DamageAmount = value; } }

		[System.ComponentModel.Description("What kind of damage this hazard does.")]
		public EDamageType DamageType { get { return _DamageType; } set { _DamageType = value; } }

		[System.ComponentModel.Description("How much damage this hazard does.")]
		public float DamageArmorPenetration { get { return _DamageArmorPenetration; } set { _DamageArmorPenetration = MathHelper.Saturate(value); } }

		[System.ComponentModel.Description("How long this hazard stuns characters for when they are hit by it.")]
		public float StunDuration { get { return _StunDuration; } set { _StunDuration = value; } }




		[System.ComponentModel.Description("How long this hazard stays off before it turns on again. Or set it to zero for a hazard that's always on.")]
		public float CycleDuration { get { return _OffDuration; } set { _OffDuration = value; } }
		[System.ComponentModel.Description("How long this hazard stays on before it turns off again.")]
		public float OnDuration { get { return _OnDuration; } set { _OnDuration = value; } }

		[System.ComponentModel.Description("")]
		public Vector2 KnockbackVector { get { return _KnockbackVector; } set { _KnockbackVector = value; } }

		[System.ComponentModel.Description("The amount of damage/frame that the poison does.")]
		public float PoisonDamage { get { return _PoisonDamage; } set { _PoisonDamage = value; } }

		[System.ComponentModel.Description("The amount of time the poison lasts.")]
		public float PoisonDuration { get { return _PoisonDuration; } set { _PoisonDuration = value; } }

		[System.ComponentModel.Description("The amount of time it causes confusion for..")]
		public float ConfuseTime { get { return _ConfuseTime; } set { _ConfuseTime = value; } }

		public EElementType ElementType { get { return _ElementType; } set { _ElementType = value; } }


		public BEEviroHazard(CGameObject tempObj)
			: base(tempObj)
		{
		}

		public override void Start()
		{
			// Both lists are recreated on every Start call, so repeated calls do not keep earlier
			// entries.
			_BeamEmitters = new List<BEBeamEmitter>();
			_ParticleEmitters = new List<BEParticle>();

			// Get the beams that are on it or its children!
			GatherEmitters(_GameObject);
			if (_GameObject.Children != null)
			{
				// Only direct children are searched, not grandchildren.
				foreach (var item in _GameObject.Children)
				{
					GatherEmitters(item);
				}
			}

			//////// GIVE IT A NAME IF IT DOESN'T HAVE ONE >.> <.< :3 //////////
			if (_GameObject.Name == "")
				_GameObject.Name = "EnviroHazard";
		}

		public override void Update(GameTime gameTime)
		{
			// An always-on hazard keeps the timer pinned at zero and never reaches the switching
			// logic below.
			if (_OffDuration == 0.0f)
			{
				_OnOrOff = true;
				_CycleTimer = 0.0f;
			}
			else
			{
				_CycleTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

				if (_OnOrOff)
				{
					// The comparison is strict and the overshoot is dropped on reset. With
					// OnDuration 5 at 60 fps, the phase lasts until the timer first passes 5,
					// about 5.0167 s, so each phase runs up to one frame longer than its setting.
					if (_CycleTimer > _OnDuration)
					{
						_OnOrOff = false;
						_CycleTimer = 0.0f;
					}
				}
				else
				{
					if (_CycleTimer > _OffDuration)
					{
						_OnOrOff = true;
						_CycleTimer = 0.0f;
					}
				}
			}

			// Damage is applied every frame while the hazard is on, to every overlapping
			// character.
			if (!_OnOrOff)
				return;

			// A new list is built each frame, and PhysicsGatherGameObjects fills it with objects
			// found for the hazard's world collision box.
			List<CGameObject> CollidingObjects = new List<CGameObject>();
			_GameObject.Scene.PhysicsGatherGameObjects(_GameObject.CollisionBoxWorld, CollidingObjects);

			int c = 0;
			// Every path through the loop advances c exactly once, either before the continue or
			// at the bottom.
			while (c < CollidingObjects.Count)
			{
				CGameObject tempObj = CollidingObjects[c];

				if (tempObj.CollisionType == ECollisionType.Character)
				{
					var CharacterCheck = tempObj.FindBehavior(BECharacter.TypeCode) as BECharacter;
					if (CharacterCheck != null)
					{
						if (CharacterCheck.Team == _DamageTeam)
						{
							c++;
							continue;
						}

						// The boxes are tested again here, so only objects whose world boxes
						// actually intersect take damage.
						if (tempObj.CollisionBoxWorld.Intersects(_GameObject.CollisionBoxWorld))
						{
							// Players at zero health or below fall through to the enemy branch,
							// which then runs only if an EnemyController is also present.
							if (CharacterCheck.PlayerController != null && CharacterCheck.PlayerController.CurrentHealth > 0.0f)
							{
								// The player version of CDamageUnit carries the element type. The
								// enemy version below does not.
								CDamageUnit DamageData = new CDamageUnit(null, _DamageTeam, _DamageTeam, _DamageAmount, _DamageType, _DamageArmorPenetration, StunDuration, _ElementType);
								CharacterCheck.PlayerController.DoDamage(DamageData);
								// ShieldStrength is read after DoDamage, so knockback applies only
								// if the shield is empty once this hit has landed.
								if (CharacterCheck.PlayerController.ShieldStrength <= 0.0f)
								{
									//// do knockback. ////
									if (CharacterCheck.PlayerController.GameObject.CenterWorld.X > _GameObject.CenterWorld.X)
									{
										// Knockback is added to the current velocity rather than
										// replacing it. A hazard that stays on therefore adds
										// KnockbackVector again on every frame of overlap.
										CharacterCheck.PlayerController.GameObject.Velocity.X += _KnockbackVector.X;
										if (CharacterCheck.OnGround)
											CharacterCheck.PlayerController.GameObject.Velocity.Y += _KnockbackVector.Y;
									}
									else
									{
										CharacterCheck.PlayerController.GameObject.Velocity.X -= _KnockbackVector.X;
										if (CharacterCheck.OnGround)
											CharacterCheck.PlayerController.GameObject.Velocity.Y += _KnockbackVector.Y;
									}

									_CollidingWithPlayer = true;
								}
								else
								{
									_CollidingWithPlayer = false;
								}
							}
							else if (CharacterCheck.EnemyController != null)
							{
								// Enemies always receive knockback, with no shield check.
								CDamageUnit DamageData = new CDamageUnit(null, _DamageTeam, _DamageTeam, _DamageAmount, _DamageType, _DamageArmorPenetration, StunDuration);
								CharacterCheck.EnemyController.DoDamage(DamageData);

								// do knockback. //
								if (CharacterCheck.EnemyController.GameObject.CenterWorld.X > _GameObject.CenterWorld.X)
								{
									CharacterCheck.EnemyController.GameObject.Velocity.X += _KnockbackVector.X;
									if (CharacterCheck.OnGround)
										CharacterCheck.EnemyController.GameObject.Velocity.Y += _KnockbackVector.Y;
								}
								else
								{
									CharacterCheck.EnemyController.GameObject.Velocity.X -= _KnockbackVector.X;
									if (CharacterCheck.OnGround)
										CharacterCheck.EnemyController.GameObject.Velocity.Y += _KnockbackVector.Y;
								}

								// Poison is applied only when both damage and duration are
								// positive. Neither path gives poison to players.
								if (_PoisonDamage > 0.0f && _PoisonDuration > 0.0f)
								{
									CharacterCheck.EnemyController.PoisonCharacter(_PoisonDamage, _PoisonDuration);
								}

								// The counter is overwritten, not added to, so repeated frames
								// hold it at ConfuseTime.
								if (_ConfuseTime > 0.0f)
									CharacterCheck.ConfusedCounter = ConfuseTime;
							}

						}
					}
				}

				c++;

			}
		}

		/// <summary>
		/// The hazard draws nothing itself.
		/// </summary>
		public override void Draw()
		{

		}

		public override void Save(CPropertyStream PropertyStream)
		{
            PropertyStream.Save_String("DamageTeam", _DamageTeam);
            PropertyStream.Save_Float32("DamageAmount", _DamageAmount);
            // Enums are stored as their underlying integer values and cast back in Load.
            PropertyStream.Save_SInt32("DamageType", (int)_DamageType);
            PropertyStream.Save_SInt32("ElementType", (int)_ElementType);
            PropertyStream.Save_Float32("DamageArmorPenetration", _DamageArmorPenetration);
            PropertyStream.Save_Float32("StunDuration", _StunDuration);
			// The off time is stored under "OffDuration" even though the property is named
			// CycleDuration. Load must use the same key.
			PropertyStream.Save_Float32("OffDuration", _OffDuration);
			PropertyStream.Save_Float32("OnDuration", _OnDuration);
			PropertyStream.Save_Float32("PoisonDamage", _PoisonDamage);
			PropertyStream.Save_Float32("PoisonDuration", _PoisonDuration);
			PropertyStream.Save_Float32("ConfuseTime", _ConfuseTime);
            PropertyStream.Save_Float32x2("KnockbackVector", new float2(_KnockbackVector.X, _KnockbackVector.Y));
            // Save_Done follows the last property written.
            PropertyStream.Save_Done();
        }

		public override void Load(CPropertyStream PropertyStream)
		{
            // Each Load call reads one property, and Check matches both its name and its type.
            // Properties that are missing or unrecognised leave the field at its current value, so
            // fields start from the initializers above. The saved order does not matter.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("DamageTeam", PropertyType.String)) _DamageTeam = PropertyStream.Value_String;
                else if (PropertyStream.Check("DamageAmount", PropertyType.Float32)) _DamageAmount = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DamageType", PropertyType.SInt32)) _DamageType = (EDamageType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ElementType", PropertyType.SInt32)) _ElementType = (EElementType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("DamageArmorPenetration", PropertyType.Float32)) _DamageArmorPenetration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("StunDuration", PropertyType.Float32)) _StunDuration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("OffDuration", PropertyType.Float32)) _OffDuration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("OnDuration", PropertyType.Float32)) _OnDuration = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("PoisonDamage", PropertyType.Float32)) _PoisonDamage = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("PoisonDuration", PropertyType.Float32)) _PoisonDuration = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("ConfuseTime", PropertyType.Float32)) _ConfuseTime = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("KnockbackVector", PropertyType.Float32x2)) _KnockbackVector = PropertyStream.Value_Float32x2.AsVector2();

            }
        }

		/// <summary>
		/// Tests every behavior on the object against both emitter types and adds each match to the
		/// matching list.
		/// </summary>
		private void GatherEmitters(CGameObject GObject)
		{
			foreach (var item in GObject.BehaviorList)
			{
				var IntoBeam = item as BEBeamEmitter;
				if (IntoBeam != null)
					_BeamEmitters.Add(IntoBeam);

				var IntoParticle = item as BEParticle;
				if (IntoParticle != null)
					_ParticleEmitters.Add(IntoParticle);
			}
		}
	}
}
