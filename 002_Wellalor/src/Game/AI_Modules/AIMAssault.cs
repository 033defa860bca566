/*
 * Makes an enemy lunge at its sensor's current target, hit it once and then wait before it can
 * lunge again. Update works in three phases, checked in order: while the recharge timer is
 * positive it only counts down; while an assault runs it applies the stored movement, waits out a
 * delay, widens the collision boxes once and ends through StopAssault when the attack animation
 * has finished; otherwise it tests the target's position to start a left or right assault.
 * OnCollide deals melee damage only during the struck phase of an assault. Save and Load persist
 * the tuning values by name.
 */
using System;
using System.Collections.Generic;
using Wellalor.Data;
using Wellalor.Game.Behavior;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.AI_Modules
{
	public class AIMAssault : IAIModule
	{
		/// <summary>
		/// Returned by GetInstanceTypeCode to identify this module's type.
		/// </summary>
		public static readonly string TypeCode = "AIMAssault";

		/// <summary>
		/// Largest horizontal gap between the two centers at which an assault can begin, on either
		/// side.
		/// </summary>
		private float _AssaultDistance = 0f;

		/// <summary>
		/// Milliseconds since the assault began; box widening and damage wait until this exceeds
		/// the limit.
		/// </summary>
		private float _AssaultDelayTimer = 0f;

		private float _AssaultDelayTimeLimit = 0f;

		private float _StunTime = 0f;

		private float _StrikeReach = 0f;

		/// <summary>
		/// The target's world Y must be at least this object's Y minus this value, 150 unless
		/// loaded otherwise.
		/// </summary>
		private float _AssaultReach = 150f;

		/// <summary>
		/// StopAssault copies the limit into the timer, and Update does nothing else while the
		/// timer is positive.
		/// </summary>
		private float _AssaultRechargeLimit = 0f;

		private float _AssaultRechargeTimer = 0f;

		private CGameObject _TargetObj;

		private List<CGameObject> _HitList;

		/// <summary>
		/// Configured assault movement; a right assault uses it as is, a left assault negates X.
		/// </summary>
		private Vector2 _AssaultVector;

		/// <summary>
		/// Movement used by the running assault, applied to the controller every frame.
		/// </summary>
		private Vector2 _TempVector;

		/// <summary>
		/// A Vector2 used as a pair: X holds the collision box X and Y holds its width.
		/// </summary>
		private Vector2 _OriginalCollisionXAndWidth;

		private bool _IsAssualting = false;

		private bool _DoesStun = false;

		private bool _GroundBased = true;

		/// <summary>
		/// Set once the strike widening is applied, so it happens once per assault; StopAssault
		/// clears it.
		/// </summary>
		private bool AdjustBoxes = false;

		public AIMAssault()
		{
			// Update starts an assault only when the controller's Active equals this value.
			activeType = true;
			_TempVector = Vector2.Zero;
			_IsAssualting = false;
			_AssaultRechargeTimer = 0f;
			_HitList = new List<CGameObject>();
		}

		public override string GetInstanceTypeCode()
		{
			return TypeCode;
		}

		public float AssualtDistance
		{
			get
			{
				return _AssaultDistance;
			}
			set
			{
				_AssaultDistance = value;
			}
		}

		public Vector2 AssaultVector
		{
			get
			{
				return _AssaultVector;
			}
			set
			{
				_AssaultVector = value;
			}
		}

		public float AssaultDelayTime
		{
			get
			{
				return _AssaultDelayTimeLimit;
			}
			set
			{
				_AssaultDelayTimeLimit = value;
			}
		}

		public float AssaultRechargeTime
		{
			get
			{
				return _AssaultRechargeLimit;
			}
			set
			{
				_AssaultRechargeLimit = value;
			}
		}

		public bool DoesStun
		{
			get
			{
				return _DoesStun;
			}
			set
			{
				_DoesStun = value;
			}
		}

		public float StunTime
		{
			get
			{
				return _StunTime;
			}
			set
			{
				_StunTime = value;
			}
		}

		public bool GroundBased
		{
			get
			{
				return _GroundBased;
			}
			set
			{
				_GroundBased = value;
			}
		}

		public float AssaultReach
		{
			get
			{
				return _AssaultReach;
			}
			set
			{
				_AssaultReach = value;
			}
		}

		public float StrikeReach
		{
			get
			{
				return _StrikeReach;
			}
			set
			{
				_StrikeReach = value;
			}
		}

		/// <summary>
		/// Booleans are written as SInt32 1 or 0, and Save_Done closes the list.
		/// </summary>
		public override void Save(CPropertyStream PropertyStream)
		{
			PropertyStream.Save_Float32("AssaultDistance", _AssaultDistance);
			PropertyStream.Save_Float32x2("AssaultVector", new float2(_AssaultVector));
			PropertyStream.Save_Float32("AssaultDelayTime", _AssaultDelayTimeLimit);
			PropertyStream.Save_Float32("AssaultReach", _AssaultReach);
			PropertyStream.Save_Float32("StrikeReach", _StrikeReach);
			PropertyStream.Save_Float32("StunTime", _StunTime);
			PropertyStream.Save_Float32("AssaultRechargeLimit", _AssaultRechargeLimit);
			PropertyStream.Save_SInt32("DoesStun", _DoesStun ? 1 : 0);
			PropertyStream.Save_SInt32("GroundBased", _GroundBased ? 1 : 0);
			PropertyStream.Save_Done();
		}

		public override void Load(CPropertyStream PropertyStream)
		{
			// Each record is matched by both name and type; unmatched records are skipped and
			// missing ones leave the current values.
			while (PropertyStream.Load())
			{
				if (PropertyStream.Check("AssaultDistance", PropertyType.Float32))
				{
					_AssaultDistance = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("AssaultDelayTime", PropertyType.Float32))
				{
					_AssaultDelayTimeLimit = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("AssaultReach", PropertyType.Float32))
				{
					_AssaultReach = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("StrikeReach", PropertyType.Float32))
				{
					_StrikeReach = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("StunTime", PropertyType.Float32))
				{
					_StunTime = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("AssaultRechargeLimit", PropertyType.Float32))
				{
					_AssaultRechargeLimit = PropertyStream.Value_Float32;
				}
				else if (PropertyStream.Check("AssaultVector", PropertyType.Float32x2))
				{
					_AssaultVector = PropertyStream.Value_Float32x2.AsVector2();
				}
				else if (PropertyStream.Check("DoesStun", PropertyType.SInt32))
				{
					_DoesStun = (PropertyStream.Value_SInt32 != 0);
				}
				else if (PropertyStream.Check("GroundBased", PropertyType.SInt32))
				{
					_GroundBased = (PropertyStream.Value_SInt32 != 0);
				}
			}
		}

		/// <summary>
		/// Recharge is checked first, so a recharging enemy neither starts nor continues an assault
		/// that frame.
		/// </summary>
		public override void Update(GameTime gameTime, BEEnemyController tController)
		{
			if (_AssaultRechargeTimer > 0f)
			{
				// Uses the whole-millisecond part of the frame time, so recharge, set by
				// StopAssault, ends once these add up past the limit.
				_AssaultRechargeTimer -= (float)gameTime.ElapsedGameTime.Milliseconds;
			}
			else if (_IsAssualting)
			{
				// Reapplied every frame so the lunge keeps its speed until StopAssault sets
				// movement to zero.
				tController.MovementVector = _TempVector;
				_AssaultDelayTimer += (float)gameTime.ElapsedGameTime.Milliseconds;
				if (_AssaultDelayTimer > _AssaultDelayTimeLimit)
				{
					if (!AdjustBoxes)
					{
						AdjustBoxes = true;
						// A left attack grows the box leftward, for example X 100 and width 40
						// with reach 20 become X 80 and width 60; a right attack grows only the
						// width.
						if (tController.GetCurrentAnimationID() == "AttackL")
						{
							tController.GameObject.CollisionBox.Width += (int)_StrikeReach;
							tController.GameObject.CollisionBox.X -= (int)_StrikeReach;
							tController.CollisionBoxes[1].Width += (int)_StrikeReach;
							tController.CollisionBoxes[1].X -= (int)_StrikeReach;
						}
						else
						{
							tController.GameObject.CollisionBox.Width += (int)_StrikeReach;
							tController.CollisionBoxes[1].Width += (int)_StrikeReach;
						}
					}
					// The assault ends once the animation is no longer AttackL or AttackR.
					if (tController.GetCurrentAnimationID() != "AttackL" && tController.GetCurrentAnimationID() != "AttackR")
					{
						StopAssault(tController);
					}
				}
			}
			else if (tController.Active == activeType && ((_GroundBased && tController.CharacterBehavior.OnGround) || !_GroundBased) && !tController.IsShooting)
			{
				_TargetObj = tController.SensorModule.CurrentTarget;
				// Positive means the target lies to the left: own center 500 and target 420 give
				// 80, which starts a left assault when the distance is above 80.
				float num = tController.GameObject.CenterWorld.X - _TargetObj.CenterWorld.X;
				if (num > 0f && num < _AssaultDistance && _TargetObj.LocationWorld.Y >= tController.GameObject.LocationWorld.Y - _AssaultReach)
				{
					// With a non-negative vector Y the target's center Y must exceed this object's
					// by at least 200; with a non-positive Y it may exceed it by at most 200; a
					// zero Y passes if either holds.
					if ((_AssaultVector.Y >= 0f && _TargetObj.CenterWorld.Y - 200f - tController.GameObject.CenterWorld.Y >= 0f) || (_AssaultVector.Y <= 0f && _TargetObj.CenterWorld.Y - tController.GameObject.CenterWorld.Y <= 200f))
					{
						_TempVector.X = -_AssaultVector.X;
						_TempVector.Y = _AssaultVector.Y;
						_IsAssualting = true;
						tController.IsAssaulting = true;
						tController.PlayAssaultAnimation();
						tController.PlayAnimation("AttackL", 1);
						_HitList.Clear();
						tController.CharacterBehavior.PlayAssaultSEffect();
						// The box X and Width are stored here so StopAssault can restore them.
						_OriginalCollisionXAndWidth.X = tController.GameObject.CollisionBox.X;
						_OriginalCollisionXAndWidth.Y = tController.GameObject.CollisionBox.Width;
					}
				}
				else if (num < 0f && num > -_AssaultDistance && _TargetObj.LocationWorld.Y >= tController.GameObject.LocationWorld.Y - _AssaultReach && ((_AssaultVector.Y >= 0f && _TargetObj.CenterWorld.Y - 200f - tController.GameObject.CenterWorld.Y >= 0f) || (_AssaultVector.Y <= 0f && _TargetObj.CenterWorld.Y - tController.GameObject.CenterWorld.Y <= 200f)))
				{
					_TempVector.X = _AssaultVector.X;
					_TempVector.Y = _AssaultVector.Y;
					_IsAssualting = true;
					tController.IsAssaulting = true;
					tController.PlayAssaultAnimation();
					tController.PlayAnimation("AttackR", 1);
					_HitList.Clear();
					tController.CharacterBehavior.PlayAssaultSEffect();
					_OriginalCollisionXAndWidth.X = tController.GameObject.CollisionBox.X;
					_OriginalCollisionXAndWidth.Y = tController.GameObject.CollisionBox.Width;
				}
			}
		}

		public override void OnCollide(CGameObject collideObject, BEEnemyController tController)
		{
			BECharacter character = collideObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
			BEPlayerController player = collideObject.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
			BEEnemyController tCon = collideObject.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
			// Carries the controller's melee damage and StunTime, with the attacker's team and
			// ally team.
			CDamageUnit damage = new CDamageUnit(tController.CharacterBehavior, tController.CharacterBehavior.Team, tController.CharacterBehavior.AllyTeam, tController.MeleeDamage, EDamageType.Melee, 0f, StunTime);
			if (character != null)
			{
				// Hits only while alive, assaulting and past the delay, only objects of another
				// team, and each object at most once per assault because the start of an assault
				// clears the list.
				if (!tController.IsDying && _IsAssualting && !_HitList.Contains(collideObject) && _AssaultDelayTimer > _AssaultDelayTimeLimit && character.Team != tController.CharacterBehavior.Team)
				{
					if (player != null)
					{
						player.DoDamage(damage);
						_HitList.Add(collideObject);
					}
					if (tCon != null)
					{
						tCon.DoDamage(damage);
						_HitList.Add(collideObject);
					}
				}
			}
		}

		public void StopAssault(BEEnemyController tController)
		{
			_IsAssualting = false;
			tController.IsAssaulting = false;
			// The self-stun lasts a fixed 1000, while StunTime is only carried in the damage
			// dealt.
			if (_DoesStun)
			{
				tController.StunEnemy(1000f);
			}
			_AssaultDelayTimer = 0f;
			// Starts the recharge that blocks the next assault.
			_AssaultRechargeTimer = _AssaultRechargeLimit;
			tController.MovementVector = Vector2.Zero;
			tController.GameObject.Velocity = Vector2.Zero;
			// The secondary box is shrunk by subtracting the reach, and for left facing moved
			// back, while the main box takes the X and width saved at the start.
			if (tController.LeftFacing)
			{
				tController.PlayAnimation("IdleL", 0);
				tController.CollisionBoxes[1].Width -= (int)_StrikeReach;
				tController.CollisionBoxes[1].X += (int)_StrikeReach;
				tController.GameObject.CollisionBox.X = (int)_OriginalCollisionXAndWidth.X;
				tController.GameObject.CollisionBox.Width = (int)_OriginalCollisionXAndWidth.Y;
			}
			else
			{
				tController.PlayAnimation("IdleR", 0);
				tController.CollisionBoxes[1].Width -= (int)_StrikeReach;
				tController.GameObject.CollisionBox.X = (int)_OriginalCollisionXAndWidth.X;
				tController.GameObject.CollisionBox.Width = (int)_OriginalCollisionXAndWidth.Y;
			}
			AdjustBoxes = false;
		}

		/// <summary>
		/// Version for an NPC controller: it does not stun, and it shrinks boxes 0 and 1, moving
		/// their Y back when facing left.
		/// </summary>
		public void StopAssault(BENPCController tController)
		{
			_IsAssualting = false;
			tController.IsAssaulting = false;
			_AssaultRechargeTimer = _AssaultRechargeLimit;
			_AssaultDelayTimer = 0f;
			tController.MovementVector = Vector2.Zero;
			tController.GameObject.Velocity = Vector2.Zero;
			if (tController.LeftFacing)
			{
				tController.PlayAnimation("IdleL", 0);
				tController.CollisionBoxes[0].Width -= (int)_StrikeReach;
				tController.CollisionBoxes[0].Y += (int)_StrikeReach;
				tController.CollisionBoxes[1].Width -= (int)_StrikeReach;
				tController.CollisionBoxes[1].Y += (int)_StrikeReach;
			}
			else
			{
				tController.PlayAnimation("IdleR", 0);
				tController.CollisionBoxes[0].Width -= (int)_StrikeReach;
				tController.CollisionBoxes[1].Width -= (int)_StrikeReach;
			}
			AdjustBoxes = false;
		}

		public void GetOriginalBox(BEEnemyController tController)
		{
		}
	}
}
