/*
 * Runs a lightning weapon frame by frame. While the owning CWeapon fires, Update keeps a muzzle
 * flash object and a muzzle particle object placed and angled along the aim. On each firing frame
 * it spawns an arc game object plus a short light flash and returns true. Arcs carry a BEArc and
 * ribbon behaviors: _SpawnFirstArc picks its target along the aim ray, _SpawnArc picks the nearest
 * unvisited opposing character, and both record targets in a TargetHistory list that is handed to
 * the arc. Both selectors set the static _SortOrigin just before sorting with SortFromNearToFar.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Wellalor;
using Wellalor.Data;
using Wellalor.Game.Behavior;

using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

namespace Wellalor.Game.Weapon
{
	public class CWeapon_Lightning
	{
		private CWeapon _Weapon = null;
		public CWeapon Weapon
		{
			get { return _Weapon; }
		}

        public bool DoTarget
        {
            get { return _DoTarget; }
            set { _DoTarget = value; }
        }
        /// <summary>
        /// Read each time an arc is spawned. Update passes it as the DoTarget argument of
        /// _SpawnFirstArc, and both spawn methods hand this field, not their DoTarget argument, to
        /// BEArc.Initialize.
        /// </summary>
        private bool _DoTarget = true;

        /// <summary>
        /// Fire cadence: _FrameCounter cycles from 0 to _FramePeriod-1 and a shot happens only on
        /// 0. Holding fire from counter 0 therefore shoots on updates 1, 6, 11 and so on, one in
        /// every five.
        /// </summary>
        private int _FramePeriod = 5;
        private int _FrameCounter = 0;

        public CWeapon_Lightning( CWeapon Weapon )
        {
            _Weapon = Weapon;
        }

        private CGameObject MuzzleFlash = null;
        private CGameObject MuzzleParticle = null;

        public bool Update()
        {
            bool fire_bullet = false;
            if ( (_Weapon.IsFiring) || (_Weapon.ScriptFiring) )
            {
                // Effect objects are spawned once per burst of firing and reused each frame until
                // firing stops. The particle spawns at BarrelLength along the aim, but the block
                // below moves it to the flash's 35-unit offset in the same update.
                if ( this.MuzzleFlash == null )
                {
                    this.MuzzleFlash = _Weapon.CharacterBehavior.GameObject.Scene.SpawnPrefab( _Weapon.WeaponEntry.MuzzleFlashPrefab, false, "BarrelFlash", "", _Weapon.Location + (_Weapon.Direction * 35) );
                }

				if ( this.MuzzleParticle == null )
				{
					this.MuzzleParticle = _Weapon.CharacterBehavior.GameObject.Scene.SpawnPrefab( _Weapon.WeaponEntry.MuzzleParticlePrefab, false, "LaserParticle", "", _Weapon.Location + (_Weapon.Direction * _Weapon.WeaponEntry.BarrelLength) );
				}

				if ( MuzzleFlash != null )
				{
					MuzzleFlash.Location = _Weapon.Location + (_Weapon.Direction * 35);

					// particle angle
					Vector2 new_dir = _Weapon.Direction * _Weapon.WeaponEntry.Speed;
					// Atan2 gives the aim angle in radians. Scaling by a positive Speed keeps the
					// angle, so Direction (0,1) gives π/2 whatever the speed; a negative Speed
					// turns it by π.
					float new_angle = (float)Math.Atan2( new_dir.Y, new_dir.X );

					foreach ( IBehavior behavior in MuzzleFlash.BehaviorList )
					{
						BEParticle bep = behavior as BEParticle;
						if ( bep != null )
						{
							bep.Particle.InitialAngle = new_angle;
						}
					}
				}
				if ( MuzzleParticle != null )
				{
					MuzzleParticle.Location = _Weapon.Location + (_Weapon.Direction * 35);

					// particle angle
					Vector2 new_dir = _Weapon.Direction * _Weapon.WeaponEntry.Speed;
					float new_angle = (float)Math.Atan2( new_dir.Y, new_dir.X );

					foreach ( IBehavior behavior in MuzzleParticle.BehaviorList )
					{
						BEParticle bep = behavior as BEParticle;
						if ( bep != null )
						{
							bep.Particle.InitialAngle = new_angle;
						}
					}
				}

                // Only the zero slot of the cycle fires, and the counter advances afterwards, so
                // the return value is true on exactly that update.
                if ( _FrameCounter == 0 )
                {
                    // With zero bounces or zero splits, no arc or light is spawned, yet
                    // fire_bullet is still set below, so the caller still sees a shot.
                    if ( (_Weapon.WeaponEntry.LightningBounceCount > 0) && (_Weapon.WeaponEntry.LightningSplitCount > 0) )
                    {
                        // Range is the entry's Range plus the LightningRangeBonus stat, and the
                        // same sum places FixedTarget at the far end of the aim line. Fractures is
                        // 10 when the LightningLimitless skill is unlocked; otherwise it is the
                        // split count plus the fracture bonus truncated by the int cast, so 2 +
                        // 1.7 gives 3. A null history and null ribbons start a fresh chain with
                        // the default ribbon.
                        _SpawnFirstArc( _Weapon.Location, _Weapon.Direction, _Weapon.WeaponEntry.Damage, _Weapon.WeaponEntry.Speed, _Weapon.WeaponEntry.Range + Globals.PlayerState.GetStat(EStat.LightningRangeBonus).Value, _Weapon.WeaponEntry.LightningBounceCount, Globals.PlayerState.GetSkillUnlock("LightningLimitless") != null ? 10 : _Weapon.WeaponEntry.LightningSplitCount + (int)Globals.PlayerState.GetStat(EStat.LightningFractureBonus).Value, null, _DoTarget, _Weapon.Location + (_Weapon.Direction * (_Weapon.WeaponEntry.Range + Globals.PlayerState.GetStat(EStat.LightningRangeBonus).Value)), null );

                        // A separate light object gets a flash behavior with a LifeSpan of 0.05
                        // and KillGameObjectWhenDone set. Start is called only after both
                        // behaviors are attached and configured.
                        CGameObject light_game_object = new CGameObject( _Weapon.CharacterBehavior.GameObject.Scene );
                        light_game_object.Location = _Weapon.Location;
                        BELight be_light = new BELight( light_game_object );

                        BEFlashEffect flash_effect = new BEFlashEffect( light_game_object );
                        flash_effect.KillGameObjectWhenDone = true;
                        flash_effect.LifeSpan = 0.05f;
                        flash_effect.LightBehavior = be_light;
                        flash_effect.LightRangeA = 500;
                        flash_effect.LightRangeB = 1000;
                        flash_effect.LightColorA = Color.Blue;
                        flash_effect.LightColorB = Color.Violet;
                        flash_effect.LightEnergy = 2;

                        light_game_object.Start();
                    }

                    fire_bullet = true;
                }

                _FrameCounter++;
                if ( _FrameCounter >= _FramePeriod )
                    _FrameCounter = 0;
            }
            else
            {
                // The counter keeps running while not firing until it wraps to 0, so tapping fire
                // cannot beat the period. Releasing at counter 2 steps 3, 4, 0; pressing again at
                // 3 continues 4, 0 before the next shot.
                if ( _FrameCounter != 0 )
                {
                    _FrameCounter++;
                    if ( _FrameCounter >= _FramePeriod )
                        _FrameCounter = 0;
                }

                // Dropping the references makes the next firing spawn new effect objects instead
                // of reusing deactivated ones.
                if ( this.MuzzleFlash != null )
                {
                    this.MuzzleFlash.Active = false;
                    this.MuzzleFlash = null;
                }

				if ( this.MuzzleParticle != null )
				{
					this.MuzzleParticle.Active = false;
					this.MuzzleParticle = null;
				}
            }

            return fire_bullet;
        }

        /// <summary>
        /// Deactivates only the muzzle particle. The muzzle flash is left to Update, which releases
        /// it when firing stops.
        /// </summary>
        public void ClearParticles()
        {
			if ( this.MuzzleParticle != null )
			{
				this.MuzzleParticle.Active = false;
				this.MuzzleParticle = null;
			}
        }

        public void Draw()
        {
        }

        /// <summary>
        /// Static, so shared by every instance. It is the distance origin for SortFromNearToFar and
        /// is meaningful only between a selector setting it and that selector's Sort call.
        /// </summary>
        private static Vector2 _SortOrigin = new Vector2();

        /// <summary>
        /// Orders candidates ascending by squared distance from _SortOrigin, which ranks them the
        /// same as true distance without a square root. Equal distances and the same object compare
        /// as 0.
        /// </summary>
        public static int SortFromNearToFar( CGameObject A, CGameObject B )
        {
            if ( A == B )
                return 0;

            float l1 = (A.LocationWorld - _SortOrigin).LengthSquared();
            float l2 = (B.LocationWorld - _SortOrigin).LengthSquared();
            if ( l1 < l2 )
                return -1;
            else
            if ( l1 > l2 )
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Spawns the first arc of a chain. A null TargetHistory becomes a new list shared by the
        /// selector and the arc, so targets chosen later in that chain can be skipped. The target
        /// is null when DoTarget is false or when nothing qualifies.
        /// </summary>
        public void _SpawnFirstArc( Vector2 Location, Vector2 Direction, float Damage, float Speed, float Range, int Bounces, int Fractures, List<CGameObject> TargetHistory, bool DoTarget, Vector2? FixedTarget, List<BERibbon> CloneRibbons )
        {
            if ( TargetHistory == null )
            {
                TargetHistory = new List<CGameObject>();
            }
            
            CGameObject target = null;
            if ( DoTarget )
                target = _SelectFirstTarget( Location, Range, Direction, 0.15f, TargetHistory );

            CGameObject arc_game_object = new CGameObject( _Weapon.CharacterBehavior.GameObject.Scene );
            arc_game_object.Location = Location;
            BEArc be_arc = new BEArc( arc_game_object );
            // Speed is randomised to between 0.5 and just under 1.5 times the given value, since
            // NextDouble returns [0, 1); a Speed of 400 yields 200 to just under 600.
            be_arc.Initialize( this, target, FixedTarget, Location, Direction, this._DoTarget, Damage, Speed * ((float)Globals.Random.NextDouble() + 0.5f), Range, Bounces, Fractures, TargetHistory );

            // Without CloneRibbons, the arc gets one ribbon with fixed defaults. With them, it
            // gets one cloned ribbon per entry, so an empty list gives no ribbon.
            if ( CloneRibbons == null )
            {
                BERibbon ribbon = new BERibbon( arc_game_object );
                ribbon.Ribbon.Depth = -100;
                ribbon.Ribbon.AlphaPower = 1;
                ribbon.Ribbon.Length = 12;
                ribbon.Ribbon.MorphStrength = 20;
                ribbon.Ribbon.MorphSpaceScale = 1;
                ribbon.Ribbon.MorphTimeScale = 0;
                ribbon.Ribbon.SizeA = 20;
                ribbon.Ribbon.SizeB = 20;
                ribbon.Ribbon.ColorA = Color.White;
                ribbon.Ribbon.ColorB = Color.Cyan;
                ribbon.Ribbon.Drift = new Vector2( 0, -10 );
            }
            else
            {
                for ( int j = 0; j < CloneRibbons.Count; j++ )
                {
                    BERibbon ribbon = new BERibbon( arc_game_object );
                    ribbon.CloneFrom( CloneRibbons[j].Ribbon );
                }
            }

            // Start comes last so the object starts with its arc and ribbon behaviors already
            // attached.
            arc_game_object.Start();
        }

        /// <summary>
        /// Same as _SpawnFirstArc, except the target comes from _SelectNextTarget, which takes the
        /// nearest qualifying character in range with no aim-ray test.
        /// </summary>
        public void _SpawnArc( Vector2 Location, Vector2 Direction, float Damage, float Speed, float Range, int Bounces, int Fractures, List<CGameObject> TargetHistory, bool DoTarget, Vector2? FixedTarget, List<BERibbon> CloneRibbons )
        {
            if ( TargetHistory == null )
            {
                TargetHistory = new List<CGameObject>();
            }
            
            CGameObject target = null;
            if ( DoTarget )
                target = _SelectNextTarget( Location, Range, Direction, 0.15f, TargetHistory );

            CGameObject arc_game_object = new CGameObject( _Weapon.CharacterBehavior.GameObject.Scene );
            arc_game_object.Location = Location;
            BEArc be_arc = new BEArc( arc_game_object );
            be_arc.Initialize( this, target, FixedTarget, Location, Direction, this._DoTarget, Damage, Speed * ((float)Globals.Random.NextDouble() + 0.5f), Range, Bounces, Fractures, TargetHistory );

            if ( CloneRibbons == null )
            {
                BERibbon ribbon = new BERibbon( arc_game_object );
                ribbon.Ribbon.Depth = -100;
                ribbon.Ribbon.AlphaPower = 1;
                ribbon.Ribbon.Length = 12;
                ribbon.Ribbon.MorphStrength = 20;
                ribbon.Ribbon.MorphSpaceScale = 1;
                ribbon.Ribbon.MorphTimeScale = 0;
                ribbon.Ribbon.SizeA = 20;
                ribbon.Ribbon.SizeB = 20;
                ribbon.Ribbon.ColorA = Color.White;
                ribbon.Ribbon.ColorB = Color.Cyan;
                ribbon.Ribbon.Drift = new Vector2( 0, -10 );
            }
            else
            {
                for ( int j = 0; j < CloneRibbons.Count; j++ )
                {
                    BERibbon ribbon = new BERibbon( arc_game_object );
                    ribbon.CloneFrom( CloneRibbons[j].Ribbon );
                }
            }

            arc_game_object.Start();
        }

        /// <summary>
        /// Gathers objects in the square around Position, sorts them nearest first, and returns the
        /// first one that passes every check. It must be a character with a player or enemy
        /// controller, not on the shooter's side, within Range and not yet in TargetHistory. The
        /// winner is added to the history, and the method returns null when none qualifies.
        /// </summary>
        private CGameObject _SelectNextTarget( Vector2 Position, float Range, Vector2 Direction, float ConeAngle, List<CGameObject> TargetHistory )
        {
            // get nearby objects
            _SortOrigin = Position;
            Rectangle search_rect = new Rectangle();
            // The search square has side 2 Range centred on Position, so it covers the whole
            // circle of radius Range tested below.
            search_rect.X = (int)(Position.X - Range);
            search_rect.Y = (int)(Position.Y - Range);
            search_rect.Width = (int)(Range * 2);
            search_rect.Height = (int)(Range * 2);

            List<CGameObject> nearby = new List<CGameObject>();
            _Weapon.CharacterBehavior.GameObject.Scene.PhysicsGatherGameObjects( search_rect, nearby );
            nearby.Sort( SortFromNearToFar );

            for ( int i = 0; i < nearby.Count; i++ )
            {
                // only character
                if ( nearby[i].CollisionType != ECollisionType.Character )
                    continue;

                BEPlayerController player_behavior = nearby[i].FindBehavior( BEPlayerController.TypeCode ) as BEPlayerController;
                BEEnemyController enemy_behavior = nearby[i].FindBehavior( BEEnemyController.TypeCode ) as BEEnemyController;
                if ( (player_behavior == null) && (enemy_behavior == null) )
                    continue;

                // no same teams
                if ( (enemy_behavior != null) && (_Weapon.CharacterBehavior.Team=="Enemy") )
                    continue;
                // With the check above, an enemy-controlled character is skipped when the
                // shooter's Team is "Enemy", and a player-controlled one when it is "Wellalor";
                // any other team string skips neither.
                if ( (player_behavior != null) && (_Weapon.CharacterBehavior.Team=="Wellalor") )
                    continue;

                // no far targets
                if ( (nearby[i].LocationWorld - Position).LengthSquared() > (Range * Range) )
                {
                    // Break rather than continue: the list is sorted nearest first, so once one
                    // candidate lies outside the circle every later one does too. This also drops
                    // objects in the square's corners.
                    break;
                }

                // no history
                bool new_entry = true;
                // Linear search of the history. A candidate already hit earlier in the chain is
                // passed over in favour of the next nearest.
                for ( int j = 0; j < TargetHistory.Count; j++ )
                {
                    if ( nearby[i] == TargetHistory[j] )
                    {
                        new_entry = false;
                        break;
                    }
                }

                // target!
                if ( new_entry )
                {
                    // Recording the target here, in the shared list, is what keeps later picks in
                    // the chain from choosing this object again.
                    TargetHistory.Add( nearby[i] );
                    return nearby[i];
                }
            }

            // no luck
            return null;
        }

        /// <summary>
        /// Like _SelectNextTarget, but a candidate must also be crossed by the ray from Position
        /// along Direction * Range. The first arc therefore goes to the nearest character on the
        /// aim line rather than the nearest in any direction.
        /// </summary>
        private CGameObject _SelectFirstTarget( Vector2 Position, float Range, Vector2 Direction, float ConeAngle, List<CGameObject> TargetHistory )
        {
            // get nearby objects
            _SortOrigin = Position;
            Rectangle search_rect = new Rectangle();
            search_rect.X = (int)(Position.X - Range);
            search_rect.Y = (int)(Position.Y - Range);
            search_rect.Width = (int)(Range * 2);
            search_rect.Height = (int)(Range * 2);

            List<CGameObject> nearby = new List<CGameObject>();
            _Weapon.CharacterBehavior.GameObject.Scene.PhysicsGatherGameObjects( search_rect, nearby );
            nearby.Sort( SortFromNearToFar );

            for ( int i = 0; i < nearby.Count; i++ )
            {
                // only character
                if ( nearby[i].CollisionType != ECollisionType.Character )
                    continue;

                BEPlayerController player_behavior = nearby[i].FindBehavior( BEPlayerController.TypeCode ) as BEPlayerController;
                BEEnemyController enemy_behavior = nearby[i].FindBehavior( BEEnemyController.TypeCode ) as BEEnemyController;
                if ( (player_behavior == null) && (enemy_behavior == null) )
                    continue;

                // no same teams
                if ( (enemy_behavior != null) && (_Weapon.CharacterBehavior.Team=="Enemy") )
                    continue;
                if ( (player_behavior != null) && (_Weapon.CharacterBehavior.Team=="Wellalor") )
                    continue;

                // no far targets
                if ( (nearby[i].LocationWorld - Position).LengthSquared() > (Range * Range) )
                {
                    break;
                }

                // hit test
                float t1 = 0, t2 = 0;
                // Tested against the candidate's world collision box. A miss moves on to the next
                // nearest candidate rather than ending the search.
                if ( MathHelper.IntersectRayVsRectangle( Position, Direction * Range, nearby[i].CollisionBoxWorld, ref t1, ref t2 ) )
                {
                    // no history
                    bool new_entry = true;
                    for ( int j = 0; j < TargetHistory.Count; j++ )
                    {
                        if ( nearby[i] == TargetHistory[j] )
                        {
                            new_entry = false;
                            break;
                        }
                    }

                    // target!
                    if ( new_entry )
                    {
                        TargetHistory.Add( nearby[i] );
                        return nearby[i];
                    }
                }
            }

            // no luck
            return null;
        }
	}
}
