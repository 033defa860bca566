/*
 * Moves its game object along a jittering path from a start point to either a target object or a
 * randomized end point, with progress _T rising from 0 to 1 at _Speed per second. Initialize must
 * run before Update, since it picks the trajectory, the end point and every tuning value. When _T
 * reaches 1, Update snaps to the end point, damages a target through its player or enemy
 * controller, spawns a short flash, asks the lightning weapon for fracture arcs that share
 * _TargetHistory and this object's ribbons, freezes those ribbons and removes itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Wellalor;
using Wellalor.Data;
using Wellalor.Game.Weapon;

namespace Wellalor.Game.Behavior
{
    public class BEArc : IBehavior
    {
        /// <summary>
        /// Supplies damage stats and fracture spawning when set; it stays null after the
        /// beam-emitter overload of Initialize.
        /// </summary>
        private CWeapon_Lightning _Lightning;
        private BEBeamEmitter     _BeamEmitter;

        private Vector2 _InitialPosition;
        private Vector2 _InitialDirection;
        private Vector2 _TargetPosition;
        private Vector2 _Trajectory;
        private Vector2 _Position;

        private CGameObject _Target         = null;
        /// <summary>
        /// Normalized flight progress; with _Speed 2.5 it reaches 1 after 1 / 2.5 = 0.4 seconds of
        /// game time.
        /// </summary>
        private float       _T              = 0.0f;
        private float       _Damage         = 0.0f;
        private float       _Speed          = 2.5f;
        private float       _Range          = 100.0f;
        /// <summary>
        /// Passed as the stun time of every hit; nothing in this class changes it from 0.
        /// </summary>
        private float       _StunTime       = 0.0f;
        /// <summary>
        /// An arc fractures only while _Bounces is above 1, and each fracture gets one less, so a
        /// value of 2 allows exactly one more generation.
        /// </summary>
        private int         _Bounces        = 2;
        private int         _Fractures      = 1;

        /// <summary>
        /// Handed by reference to every fracture arc, so all arcs of one chain share the same list.
        /// </summary>
        private List<CGameObject> _TargetHistory;
        /// <summary>
        /// Not read here except to forward it to fracture arcs.
        /// </summary>
        private bool              DoTarget;

        public BEArc(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public void Initialize(CWeapon_Lightning ArcBeam, CGameObject Target, Vector2? FixedTarget, Vector2 InitialPosition, Vector2 GeneralDirection, bool tDoTarget, float Damage, float Speed, float Range, int Bounces, int Fractures, List<CGameObject> TargetHistory)
        {
            _Lightning = ArcBeam;
            _Target = Target;
            _InitialPosition = InitialPosition;
            _InitialDirection = GeneralDirection;
            DoTarget = tDoTarget;

            // Random direction for the sideways drift of the path's start; each component is drawn
            // from [-0.5, 0.5) before normalizing.
            _Trajectory.X = (float)(Globals.Random.NextDouble() - 0.5);
            _Trajectory.Y = (float)(Globals.Random.NextDouble() - 0.5);
            _Trajectory.Normalize();

            if (FixedTarget.HasValue)
            {
                // After scaling by 50 each offset component falls in [-25, 25), so the arc lands
                // in a 50 by 50 box centred on the fixed point.
                _TargetPosition.X = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition.Y = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition = (_TargetPosition*50.0f) + FixedTarget.Value;
            }
            else
            {
                _TargetPosition.X = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition.Y = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition.Normalize();
                // Weights the general direction 0.75 and the random unit vector 0.25; direction
                // (1, 0) and random (0, 1) give (0.75, 0.25), which is not unit length.
                _TargetPosition = Vector2.Lerp(GeneralDirection, _TargetPosition, 0.25f);
                float S = (float)(Globals.Random.NextDouble() + 0.5);
                // The scale S * Range / 2 lies in [Range / 4, 3 * Range / 4); Range 100, S 1 and
                // (0.75, 0.25) put the end point 37.5 right and 12.5 down from the start.
                _TargetPosition = (_TargetPosition * S * Range * 0.5f) + _InitialPosition;
            }

            _Damage = Damage;
            _Speed = Speed;
            _Range = Range;
            _Bounces = Bounces;
            _Fractures = Fractures;
            _TargetHistory = TargetHistory;
        }

        /// <summary>
        /// Same setup as the CWeapon_Lightning overload, but it stores a beam emitter instead.
        /// With no _Lightning, a target that is hit takes _Damage and no fracture spawns.
        /// </summary>
        public void Initialize(BEBeamEmitter ArcBeam, CGameObject Target, Vector2? FixedTarget, Vector2 InitialPosition, Vector2 GeneralDirection, bool tDoTarget, float Damage, float Speed, float Range, int Bounces, int Fractures, List<CGameObject> TargetHistory)
        {
            _BeamEmitter = ArcBeam;
            _Target = Target;
            _InitialPosition = InitialPosition;
            _InitialDirection = GeneralDirection;
            DoTarget = tDoTarget;

            _Trajectory.X = (float)(Globals.Random.NextDouble() - 0.5);
            _Trajectory.Y = (float)(Globals.Random.NextDouble() - 0.5);
            _Trajectory.Normalize();

            if (FixedTarget.HasValue)
            {
                _TargetPosition.X = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition.Y = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition = (_TargetPosition * 50.0f) + FixedTarget.Value;
            }
            else
            {
                _TargetPosition.X = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition.Y = (float)(Globals.Random.NextDouble() - 0.5);
                _TargetPosition.Normalize();
                _TargetPosition = Vector2.Lerp(GeneralDirection, _TargetPosition, 0.25f);
                float S = (float)(Globals.Random.NextDouble() + 0.5);
                _TargetPosition = (_TargetPosition * S * Range * 0.5f) + _InitialPosition;
            }

            _Damage     = Damage;
            _Speed      = Speed;
            _Range      = Range;
            _Bounces    = Bounces;
            _Fractures  = Fractures;
            _TargetHistory = TargetHistory;
        }

        public override void Update(GameTime gameTime)
        {
            float Elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Progress advances by elapsed seconds times _Speed, so a longer frame covers more of
            // the path.
            _T += Elapsed*_Speed;

            // Arrival: this branch runs once, because the behavior removes itself at its end.
            if (_T >= 1.0f)
            {
                // Update Position
                if (_Target != null)
                    _Position = _Target.CenterWorld;
                else
                    _Position = _TargetPosition;
                _GameObject.Location = _Position;

                //
                // Test for collision against target
                //
                if (_Target != null)
                {
                    // Each lookup returns null when the target lacks that behavior, which the
                    // controller checks below rely on.
                    BECharacter CharacterBehavior = _Target.FindBehavior(BECharacter.TypeCode) as BECharacter;
                    BEPlayerController PlayerController = _Target.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                    BEEnemyController EnemyController = _Target.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;

                    // A lightning arc's damage comes from the weapon entry, not from _Damage, so
                    // halving _Damage for branches does not change the hit.
                    CDamageUnit DamageUnit = _Lightning == null ? new CDamageUnit(null, "", "", _Damage, EDamageType.Energetic, 0.0f, _StunTime) : new CDamageUnit(_Lightning.Weapon.CharacterBehavior, _Lightning.Weapon.CharacterBehavior.Team, _Lightning.Weapon.CharacterBehavior.AllyTeam, _Lightning.Weapon.WeaponEntry.Damage, EDamageType.Energetic, _Lightning.Weapon.WeaponEntry.ArmorPenetrationPercent, _StunTime);

                    // The player controller is checked first. A target with neither controller
                    // takes no damage but still gets the flash, and a lightning arc can still fracture.
                    if (PlayerController != null)
                        PlayerController.DoDamage(DamageUnit);
                    else if (EnemyController != null)
                        EnemyController.DoDamage(DamageUnit);
                }

                // Create flash effects
                CGameObject FlashObject = new CGameObject(_GameObject.Scene);
                // The flash object owns its light and destroys itself after its 0.05 second life.
                FlashObject.Location = _Position;
                BELight LightBehavior = new BELight(FlashObject);
                BEFlashEffect FlashEffect = new BEFlashEffect(FlashObject);
                FlashEffect.KillGameObjectWhenDone = true;
                FlashEffect.LifeSpan = 0.05f;
                FlashEffect.LightBehavior = LightBehavior;
                FlashEffect.LightRangeA = 500.0f;
                FlashEffect.LightRangeB = 1000.0f;
                FlashEffect.LightColorA = Color.Blue;
                FlashEffect.LightColorB = Color.Violet;
                FlashEffect.LightEnergy = 1.0f;
                FlashObject.Start();

                // Find all ribbon behaviors and freeze them
                List<BERibbon> RibbonList = new List<BERibbon>();
                // Ribbons are gathered before the fracture step so the same list can be handed to
                // each fracture arc, then frozen afterwards.
                for( int a=0; a<_GameObject.BehaviorList.Count; a++ )
                {
                    if (_GameObject.BehaviorList[a].GetInstanceTypeCode() == BERibbon.TypeCode)
                    {
                        RibbonList.Add( _GameObject.BehaviorList[a] as BERibbon );
                    }
                }
                
                // Fractures
                if (_Target != null && _Lightning != null)
                {
                    // Remaining reach is Range minus the distance from the start to the target;
                    // Range 100 and a target 30 units away leave 70.
                    float NewRange = _Range - MathHelper.CalculateDistanceBetweenTwoPoints(_InitialPosition, _Target.CenterWorld);
                    // Fracturing stops once bounces drop to 1, when no fractures are requested, or
                    // when the reach is used up.
                    if (_Bounces > 1 && _Fractures > 0 && NewRange > 0.0f)
                    {
                        for (int a = 0; a < _Fractures; a++)
                        {
                            // Each child starts at this point with half the damage, double the
                            // speed and the same fracture count, and aims at a point NewRange
                            // along the original direction; with _Bounces 3 the children are
                            // passed 2.
                            _Lightning._SpawnArc(
                                _Position,
                                _InitialDirection,
                                _Damage * 0.5f,
                                _Speed*2.0f,
                                NewRange,
                                _Bounces - 1,
                                _Fractures,
                                _TargetHistory,
                                DoTarget,
                                _Position + _InitialDirection*NewRange,
                                RibbonList);
                        }
                    }
                }

                // Freeze ribbons
                for (int a = 0; a < RibbonList.Count; a++)
                {
                    // Every ribbon on this object gets Freeze 4.0, whether or not fractures
                    // spawned.
                    RibbonList[a].Ribbon.Freeze = 4.0f;
                }
                
                // Remove myself
                _GameObject.RemoveBehavior(this);
            }
            else
            {
                // Jitter range Max and drift XMax both grow with _T; at _T 0.5 the start lies 25
                // units along _Trajectory plus up to 37.5 either way on each axis.
                float Max = 150.0f * _T;
                float XMax = 50.0f * _T;
                Vector2 Start = _InitialPosition + (_Trajectory * XMax);
                // The jitter is redrawn every frame, so the path changes from frame to frame
                // instead of following a fixed curve.
                Start.X += ((float)(Globals.Random.NextDouble() - 0.5) * Max);
                Start.Y += ((float)(Globals.Random.NextDouble() - 0.5) * Max);

                // Lerping by _T scales the start's offset by (1 - _T), so the visible jitter peaks
                // mid-flight and fades to zero at the end point; a moving target is followed each
                // frame.
                if (_Target != null)
                    _Position = Vector2.Lerp( Start, _Target.CenterWorld, _T);
                else
                    _Position = Vector2.Lerp(Start, _TargetPosition, _T);
                _GameObject.Location = _Position;
            }
        }
        
    }
}
