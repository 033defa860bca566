/*
 * Moves a shot, settles what it hits and ends it. Each Update steers the velocity by a tracking
 * module's heading and by gravity, moves the object through the scene and counts the distance
 * against Range. Collisions met during that move arrive at OnCollide, which damages characters of
 * other teams and ends the shot on walls and enemies, while a player's DoDamage may turn the shot
 * with Reflect. Every ending goes through Deactivate, and its _Done flag makes later Update,
 * OnCollide and Deactivate calls return at once. _HitCharacters, filled by OnCollide, keeps
 * characters hit directly out of the splash.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using Wellalor.Data;
using Wellalor.Game.Weapon;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A shot in flight. It moves its object by its velocity each frame, turns with a tracking
    /// module when one is attached, and on hitting a character of another team or a wall it deals
    /// its damage, splashes within SplashRadius and removes its object.
    /// </summary>
    public class BEProjectile : IBehavior
    {
        public static readonly string TypeCode = "BEProjectile";
        public override string GetInstanceTypeCode() { return TypeCode; }

        /// <summary>
        /// Until DamageUnit is replaced or Load fills it, the shot carries no owning character, an
        /// empty Team and AllyTeam, and zero damage.
        /// </summary>
        private CDamageUnit _DamageUnit = new CDamageUnit(null, "", "", 0f, EDamageType.Ballistic, 0f, 0f);
        /// <summary>
        /// Compared with _DistanceTravelled, which grows by the velocity's length each Update.
        /// Reflect resets that count but leaves Range as it is.
        /// </summary>
        private float _Range = 1000f;
        /// <summary>
        /// Side of the square collision box centred on the object, applied in Start.
        /// </summary>
        private int _Size = 10;
        private float _SplashDamage = 0f;
        private float _SplashRadius = 0f;
        /// <summary>
        /// Prefab name spawned on detonation; an empty name spawns nothing.
        /// </summary>
        private string _DetenationSpawn = "";
        private bool _GravityEnabled = false;
        /// <summary>
        /// Only read while GravityEnabled is set.
        /// </summary>
        private float _GravityRate = 1f;
        private float _ConfuseTime = 0f;
        /// <summary>
        /// Only matters with a positive ConfuseTime and an enemy hit; the three Parasite flags
        /// below take effect only through it.
        /// </summary>
        private bool _IsParasiteCore = false;
        private bool _ParasiteDrain = false;
        private bool _ParasiteShield = false;
        private bool _ParasiteDetonates = false;

        private SoundEffect _HitEffect;
        /// <summary>
        /// Sum of the velocity lengths over each Update since the shot started or was last
        /// reflected.
        /// </summary>
        private float _DistanceTravelled = 0f;
        /// <summary>
        /// Set once by Deactivate and never cleared, so a shot ends at most once even if several
        /// collisions arrive in one move.
        /// </summary>
        private bool _Done = false;

        /// <summary>
        /// Characters already hit by this shot; the splash skips them.
        /// </summary>
        private List<BECharacter> _HitCharacters = new List<BECharacter>();

        public CDamageUnit DamageUnit { get { return _DamageUnit; } set { _DamageUnit = value; } }

        [System.ComponentModel.Description("How far the shot flies in pixels before it disappears.")]
        public float Range { get { return _Range; } set { _Range = value; } }

        [System.ComponentModel.Description("Width and height of the shot's collision box in pixels.")]
        public int Size { get { return _Size; } set { _Size = value; } }

        /// <summary>
        /// If either SplashDamage or SplashRadius is zero, Deactivate does no splash.
        /// </summary>
        public float SplashDamage { get { return _SplashDamage; } set { _SplashDamage = value; } }

        [System.ComponentModel.Description("Radius in pixels around the point of impact that takes splash damage.")]
        public float SplashRadius { get { return _SplashRadius; } set { _SplashRadius = value; } }

        [System.ComponentModel.Description("The prefab to spawn when the shot detonates.")]
        public string DetenationSpawn { get { return _DetenationSpawn; } set { _DetenationSpawn = value; } }

        public bool GravityEnabled { get { return _GravityEnabled; } set { _GravityEnabled = value; } }

        [System.ComponentModel.Description("Share of the level gravity added to the shot's fall each frame.")]
        public float GravityRate { get { return _GravityRate; } set { _GravityRate = value; } }

        [System.ComponentModel.Description("Milliseconds an enemy hit by this shot stays confused.")]
        public float ConfuseTime { get { return _ConfuseTime; } set { _ConfuseTime = value; } }

        public bool IsParasiteCore { get { return _IsParasiteCore; } set { _IsParasiteCore = value; } }
        public bool ParasiteDrain { get { return _ParasiteDrain; } set { _ParasiteDrain = value; } }
        public bool ParasiteShield { get { return _ParasiteShield; } set { _ParasiteShield = value; } }
        public bool ParasiteDetonates { get { return _ParasiteDetonates; } set { _ParasiteDetonates = value; } }

        /// <summary>
        /// Heading of the shot, taken from its velocity.
        /// </summary>
        public float RotationRadians
        {
            // Atan2 of the velocity: (3, 4) gives about 0.927 rad. A zero velocity gives 0, so a
            // stopped shot faces along positive X.
            get { return (float)Math.Atan2(_GameObject.Velocity.Y, _GameObject.Velocity.X); }
        }

        public BEProjectile(CGameObject GameObject)
            : base(GameObject)
        {
        }

        /// <summary>
        /// The sound played when the shot hits; null plays nothing.
        /// </summary>
        public void SetHitEffect(SoundEffect HitEffect)
        {
            _HitEffect = HitEffect;
        }

        /// <summary>
        /// Runs after the sprite's Start, so the Size box replaces the box the sprite set.
        /// </summary>
        public override void Start()
        {
            // Integer halves keep the box centred. Size 10 gives (-5, -5, 10, 10); an odd Size 7
            // gives (-3, -3, 7, 7), one pixel more on the right and bottom.
            _GameObject.CollisionBox = new Rectangle(-_Size / 2, -_Size / 2, _Size, _Size);
            // Faces the object along its starting velocity before the first Update.
            _GameObject.RotationRadians = RotationRadians;
        }

        public override void Update(GameTime gameTime)
        {
            if (_Done)
                return;

            // Measured before gravity is added, so a tracking turn keeps the speed the shot had
            // when this update began.
            float Speed = _GameObject.Velocity.Length();

            // A tracking module that has a target works out the new heading; the speed is kept.
            BETrackingModule TrackingModule = _GameObject.FindBehavior(BETrackingModule.TypeCode) as BETrackingModule;
            // Without a sensor target the velocity is left unchanged here, and only gravity can
            // bend the path.
            if (TrackingModule != null && TrackingModule.Sensors != null && TrackingModule.Sensors.CurrentTarget != null)
            {
                // Unit vector of CurrentRotation scaled by the old speed: speed 12 and rotation 0
                // give (12, 0).
                _GameObject.Velocity = new Vector2((float)Math.Cos(TrackingModule.CurrentRotation), (float)Math.Sin(TrackingModule.CurrentRotation)) * Speed;
            }

            if (_GravityEnabled)
            {
                // Added once per Update and not scaled by frame time. With LevelGravity 0.5 and
                // GravityRate 2, the fall speeds up by 1 each update.
                _GameObject.Velocity.Y += _GameObject.Scene.LevelGravity * _GravityRate;
            }

            // Set after the turn and gravity, so the drawn rotation matches the velocity used for
            // this move.
            _GameObject.RotationRadians = RotationRadians;

            // Collisions found on the way call OnCollide.
            _GameObject.Scene.ExecuteMove_Projectile(_GameObject);

            // At the end of its range the shot just disappears.
            _DistanceTravelled += _GameObject.Velocity.Length();
            // At a steady speed of 20, Range 1000 ends the shot after 50 updates. If a collision
            // already ended the shot during the move, Deactivate returns at once.
            if (_DistanceTravelled >= _Range)
            {
                Deactivate(false);
            }
        }

        public override void OnCollide(CGameObject collisionObject)
        {
            // Collisions reported after the shot has ended are ignored, for example later ones
            // from the same move.
            if (_Done)
                return;

            // A collision with itself means the shot left the room.
            if (collisionObject == _GameObject)
            {
                Deactivate(false);
                return;
            }

            // Walls end the shot with a full detonation.
            if (collisionObject.CollisionType == ECollisionType.Obstructor)
            {
                Deactivate(true);
                return;
            }

            // Anything that is neither an obstructor nor a character lets the shot fly on.
            if (collisionObject.CollisionType != ECollisionType.Character)
                return;

            BECharacter Character = collisionObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            // A character-type object without a BECharacter is passed through as well.
            if (Character == null)
                return;

            // Shots pass through their own side.
            if (Character.Team == _DamageUnit.Team || Character.Team == _DamageUnit.AllyTeam)
                return;

            // Set before DoDamage so the receiving controller can reach this shot.
            _DamageUnit.ProjectileBehavior = this;

            if (Character.PlayerController != null)
            {
                // A dead character, with health at or below zero, neither takes damage nor stops
                // the shot.
                if (Character.PlayerController.CurrentHealth <= 0f)
                    return;

                // The player's DoDamage either reflects the shot or deactivates it.
                _HitCharacters.Add(Character);
                // The player is added to _HitCharacters first, so a detonation set off inside
                // DoDamage already leaves this player out of the splash.
                Character.PlayerController.DoDamage(_DamageUnit);
            }
            else if (Character.EnemyController != null)
            {
                if (Character.EnemyController.CurrentHealth <= 0f)
                    return;

                _HitCharacters.Add(Character);
                Character.EnemyController.DoDamage(_DamageUnit);

                // Only a positive ConfuseTime confuses. The counter is overwritten, not added to,
                // so a 500 ms shot on an enemy with 2000 ms left sets it to 500.
                if (_ConfuseTime > 0f)
                {
                    Character.ConfusedCounter = _ConfuseTime;
                    // The parasite takes hold only when the character reports CurrentConfused
                    // after the counter is set.
                    if (_IsParasiteCore && Character.CurrentConfused)
                    {
                        _TakeHold(Character);
                    }
                }

                // Every live enemy that is hit detonates the shot. A character with neither
                // controller is passed through.
                Deactivate(true);
            }
        }

        /// <summary>
        /// The parasite core's upgrades, applied to the enemy it took hold of.
        /// </summary>
        private void _TakeHold(BECharacter Character)
        {
            // Assigned whatever the flag holds, so a core without the drain upgrade clears
            // ConfuseDrain on its host.
            Character.ConfuseDrain = _ParasiteDrain;

            // The shield upgrade tops up the shooter's shield when the core takes hold.
            if (_ParasiteShield && _DamageUnit.Character != null && _DamageUnit.Character.PlayerController != null)
            {
                // Sets the shield to the full ShieldStrength value rather than adding to it, and
                // only when the shooter is a player.
                _DamageUnit.Character.PlayerController.ShieldHealth = Globals.PlayerState.GetStat(EStat.ShieldStrength).Value;
            }

            // The detonation upgrade bursts around the host with the shield burst's radius and damage.
            if (_ParasiteDetonates)
            {
                // The burst gets a new object at the host's centre, not the shot's object, which
                // Deactivate switches off right after.
                CGameObject BurstObject = new CGameObject(_GameObject.Scene);
                BurstObject.Location = Character.GameObject.CenterWorld;
                BEExplosion Burst = new BEExplosion(BurstObject);
                // Takes the shot's teams, so the burst spares the same sides the shot did. Its
                // timing comes from the base grenade detonation time.
                Burst.Initialize(Globals.BasePlayerStats.GrenadeDetTime, Globals.BasePlayerStats.ShieldBurstRadius,
                    _DamageUnit.Team, _DamageUnit.AllyTeam, Globals.BasePlayerStats.ShieldBurstDamage,
                    EDamageType.Explosive, 0f, 0f);
                BurstObject.Start();
            }
        }

        /// <summary>
        /// Sends the shot back along Direction for the reflecting team, scaling its damage by
        /// DamageMod; it keeps its speed and gets its full range again.
        /// </summary>
        public void Reflect(Vector2 Direction, string Team, float DamageMod)
        {
            // Direction should be a unit vector, because its length multiplies the kept speed:
            // (0.6, 0.8) keeps speed 10 at 10, while (3, 4) would make it 50.
            float Speed = _GameObject.Velocity.Length();
            _GameObject.Velocity = Direction * Speed;
            _GameObject.RotationRadians = RotationRadians;

            // Team and AllyTeam both become the reflecting team, so the shot now passes through
            // that side only and can hit the shooter's former side.
            _DamageUnit.Team = Team;
            _DamageUnit.AllyTeam = Team;
            // The factor stacks over repeated reflections: damage 10 with DamageMod 0.5 becomes 5,
            // then 2.5.
            _DamageUnit.Amount *= DamageMod;
            _DistanceTravelled = 0f;

            BETrackingModule TrackingModule = _GameObject.FindBehavior(BETrackingModule.TypeCode) as BETrackingModule;
            if (TrackingModule != null)
            {
                // The tracking module gets the same teams as the damage unit.
                TrackingModule.Team = Team;
                TrackingModule.AllyTeam = Team;
            }
        }

        /// <summary>
        /// Ends the shot and removes its object. Detonate plays the hit sound and impact, splashes
        /// and spawns DetenationSpawn; without it the shot just disappears.
        /// </summary>
        public void Deactivate(bool Detonate)
        {
            // A repeat call does nothing, so Update, OnCollide and a player's DoDamage can all
            // call this without a double detonation.
            if (_Done)
                return;
            _Done = true;

            if (Detonate)
            {
                // Read before the object is switched off; it centres the impact, the splash and
                // the spawn.
                Vector2 Location = _GameObject.LocationWorld;

                if (_HitEffect != null)
                    _HitEffect.Play();

                // Points back along the flight path. A zero velocity stays the zero vector rather
                // than being normalized.
                Vector2 Normal = -_GameObject.Velocity;
                if (Normal.LengthSquared() > 0f)
                    Normal.Normalize();
                CWeapon.SpawnImpact(_GameObject.Scene, Location, Normal, _DamageUnit.Team);

                // Splash reaches only characters within SplashRadius that the shot did not hit
                // directly.
                if (_SplashDamage > 0f && _SplashRadius > 0f)
                {
                    // A fresh unit with the shot's owner, teams, type, armor penetration and stun
                    // time, but with SplashDamage as its amount; the direct hit's Amount is not
                    // used.
                    CDamageUnit SplashUnit = new CDamageUnit(_DamageUnit.Character, _DamageUnit.Team, _DamageUnit.AllyTeam,
                        _SplashDamage, _DamageUnit.Type, _DamageUnit.ArmorPenetrationPercent, _DamageUnit.StunTime);
                    _GameObject.Scene.ProcessExplosion(SplashUnit, Location, _SplashRadius, _HitCharacters);
                }

                // Spawned at the impact point only when a prefab name is set.
                if (!string.IsNullOrEmpty(_DetenationSpawn)) _GameObject.Scene.SpawnPrefab(_DetenationSpawn, false, "", "", Location);
            }

            // Reached on both paths, whether the shot detonates or not.
            _GameObject.Active = false;
        }

        /// <summary>
        /// Writes this behaviour's settings and flight progress; the object's velocity is not
        /// written here. Booleans go out as SInt32 1 or 0, and DamageType as its integer value,
        /// matching Load.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("Team", _DamageUnit.Team);
            PropertyStream.Save_String("AllyTeam", _DamageUnit.AllyTeam);
            PropertyStream.Save_Float32("Damage", _DamageUnit.Amount);
            PropertyStream.Save_SInt32("DamageType", (int)_DamageUnit.Type);
            PropertyStream.Save_Float32("ArmorPenetration", _DamageUnit.ArmorPenetrationPercent);
            PropertyStream.Save_Float32("StunTime", _DamageUnit.StunTime);
            PropertyStream.Save_Float32("Range", _Range);
            // Stored so a reloaded shot resumes with the distance it had left, not a fresh Range.
            PropertyStream.Save_Float32("DistanceTravelled", _DistanceTravelled);
            PropertyStream.Save_SInt32("Size", _Size);
            PropertyStream.Save_Float32("SplashDamage", _SplashDamage);
            PropertyStream.Save_Float32("SplashRadius", _SplashRadius);
            PropertyStream.Save_String("DetenationSpawn", _DetenationSpawn);
            PropertyStream.Save_SInt32("GravityEnabled", _GravityEnabled ? 1 : 0);
            PropertyStream.Save_Float32("GravityRate", _GravityRate);
            PropertyStream.Save_Float32("ConfuseTime", _ConfuseTime);
            PropertyStream.Save_SInt32("IsParasiteCore", _IsParasiteCore ? 1 : 0);
            PropertyStream.Save_SInt32("ParasiteDrain", _ParasiteDrain ? 1 : 0);
            PropertyStream.Save_SInt32("ParasiteShield", _ParasiteShield ? 1 : 0);
            PropertyStream.Save_SInt32("ParasiteDetonates", _ParasiteDetonates ? 1 : 0);
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Reads keys in any order. A key that is absent keeps its current value, and entries with
        /// another name or type match no branch and are skipped.
        /// </summary>
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Team", PropertyType.String)) _DamageUnit.Team = PropertyStream.Value_String;
                else if (PropertyStream.Check("AllyTeam", PropertyType.String)) _DamageUnit.AllyTeam = PropertyStream.Value_String;
                else if (PropertyStream.Check("Damage", PropertyType.Float32)) _DamageUnit.Amount = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DamageType", PropertyType.SInt32)) _DamageUnit.Type = (EDamageType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ArmorPenetration", PropertyType.Float32)) _DamageUnit.ArmorPenetrationPercent = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("StunTime", PropertyType.Float32)) _DamageUnit.StunTime = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Range", PropertyType.Float32)) _Range = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DistanceTravelled", PropertyType.Float32)) _DistanceTravelled = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Size", PropertyType.SInt32)) _Size = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("SplashDamage", PropertyType.Float32)) _SplashDamage = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("SplashRadius", PropertyType.Float32)) _SplashRadius = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DetenationSpawn", PropertyType.String)) _DetenationSpawn = PropertyStream.Value_String;
                else if (PropertyStream.Check("GravityEnabled", PropertyType.SInt32)) _GravityEnabled = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("GravityRate", PropertyType.Float32)) _GravityRate = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ConfuseTime", PropertyType.Float32)) _ConfuseTime = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("IsParasiteCore", PropertyType.SInt32)) _IsParasiteCore = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("ParasiteDrain", PropertyType.SInt32)) _ParasiteDrain = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("ParasiteShield", PropertyType.SInt32)) _ParasiteShield = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("ParasiteDetonates", PropertyType.SInt32)) _ParasiteDetonates = (PropertyStream.Value_SInt32 != 0);
            }
        }
    }
}
