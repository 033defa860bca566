/*
 * The owning enemy controller or turret calls Start once and then one of the two Update overloads
 * each frame. Both overloads share one reload timer: once it is full and the target is near
 * enough, they aim the owner and call Fire. Start builds the weapon from the loaded WeaponType, so
 * Load has to run first. Save and Load keep only the five settings.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Data;
using Wellalor.Game.Behavior;
using Wellalor.Game.Weapon;

namespace Wellalor.Game.AI_Modules
{
    /// <summary>
    /// Fires a burst: when the target comes within BurstDistance, BurstCount projectiles of the
    /// weapon leave at once, spread evenly over BurstAngle degrees around the direction of the
    /// target (360 makes a ring). Then it reloads for ReloadLimit milliseconds.
    /// </summary>
    public class AIMBurst : IAIModule
    {
        public static readonly string TypeCode = "AIMBurst";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        private string _WeaponType;
        private CWeapon _AIWeapon;
        /// <summary>
        /// Update uses a strict less-than test, so with the default 0 no target is ever close
        /// enough and the module never fires until Load sets a positive distance.
        /// </summary>
        private float _BurstDistance = 0f;
        /// <summary>
        /// A count of 0 spawns no projectile, yet the shoot sound still plays and the reload starts
        /// again.
        /// </summary>
        private int _BurstCount = 8;
        private float _BurstAngle = 360f;
        private float _ReloadLimit = 1000f;
        private float _ReloadTimer = 0f;

        public AIMBurst()
        {
            // Update acts only while the owner's Active equals this value, so the module fires
            // only while its owner is active.
            activeType = true;
        }

        #region Save/Load

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("WeaponType", _WeaponType);
            PropertyStream.Save_Float32("BurstDistance", _BurstDistance);
            PropertyStream.Save_SInt32("BurstCount", _BurstCount);
            PropertyStream.Save_Float32("BurstAngle", _BurstAngle);
            PropertyStream.Save_Float32("ReloadLimit", _ReloadLimit);
            // Ends the record list with the None terminator that stops the loop in Load.
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("WeaponType", PropertyType.String)) _WeaponType = PropertyStream.Value_String;
                else if (PropertyStream.Check("BurstDistance", PropertyType.Float32)) _BurstDistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("BurstCount", PropertyType.SInt32)) _BurstCount = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("BurstAngle", PropertyType.Float32)) _BurstAngle = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ReloadLimit", PropertyType.Float32)) _ReloadLimit = PropertyStream.Value_Float32;
            }
        }

        #endregion

        /// <summary>
        /// Creates a fresh CWeapon on each call and binds it to the BECharacter of the same object;
        /// if the object has none, null is passed on.
        /// </summary>
        public void InitializeWeapon()
        {
            _AIWeapon = new CWeapon();
            BECharacter tCharacter = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            _AIWeapon.Initialize(tCharacter, _WeaponType);
        }

        /// <summary>
        /// Starts loaded, so the first burst goes as soon as a target is in range.
        /// </summary>
        public override void Start()
        {
            InitializeWeapon();
            _ReloadTimer = _ReloadLimit;
        }

        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            // A panicked or charging enemy does not start a burst.
            if (tController.Active == activeType && !tController.Panicked && !tController.IsAssaulting)
            {
                // The timer adds the whole milliseconds of each frame. With ReloadLimit 1000 and
                // 16 ms frames it passes the limit after 63 frames (1008 ms), and only the frame
                // after that can fire. While the target stays out of range the timer stays full,
                // so the burst goes on the first frame the target comes in range.
                if (_ReloadTimer < _ReloadLimit)
                {
                    _ReloadTimer += gameTime.ElapsedGameTime.Milliseconds;
                }
                else
                {
                    CGameObject Target = tController.SensorModule.CurrentTarget;
                    Vector2 Origin = tController.GetFiringOrigin();
                    if (Vector2.Distance(Origin, Target.CenterWorld) < _BurstDistance)
                    {
                        Vector2 Aim = Target.CenterWorld - Origin;
                        // The owner keeps the unit vector, while Fire gets the raw Aim, of which
                        // only the angle counts.
                        tController.FiringVector = Vector2.Normalize(Aim);
                        if (Aim.X < 0f) tController.LeftFacing = true;
                        else if (Aim.X > 0f) tController.LeftFacing = false;

                        Fire(Origin, Aim);
                        _ReloadTimer = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Same cycle for a turret, but with no panic or charge check and no facing change; the
        /// target comes from AISensors.
        /// </summary>
        public override void Update(GameTime gameTime, BEEnemyRotationTurret tController)
        {
            if (tController.Active == activeType)
            {
                if (_ReloadTimer < _ReloadLimit)
                {
                    _ReloadTimer += gameTime.ElapsedGameTime.Milliseconds;
                }
                else
                {
                    CGameObject Target = tController.AISensors.CurrentTarget;
                    Vector2 Origin = tController.GetFiringOrigin();
                    if (Vector2.Distance(Origin, Target.CenterWorld) < _BurstDistance)
                    {
                        Vector2 Aim = Target.CenterWorld - Origin;
                        tController.FiringVector = Vector2.Normalize(Aim);

                        Fire(Origin, Aim);
                        _ReloadTimer = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Spawns the whole burst around Aim. Below 360 degrees the first and last shots lie on
        /// the edges of the arc; a full ring spaces them evenly from the aim.
        /// </summary>
        private void Fire(Vector2 Origin, Vector2 Aim)
        {
            float CenterAngle = (float)Math.Atan2(Aim.Y, Aim.X);
            float Arc = _BurstAngle * MathHelper.DegreesToRadians;
            // Stays 0 when a partial arc holds a single shot, which then flies straight along the
            // aim.
            float Step = 0f;
            float FirstAngle = CenterAngle;

            // A full ring divides by the count so the last shot does not land on the first: 8
            // shots step 45 degrees, from the aim round to aim plus 315. A 90 degree arc with 3
            // shots also steps 45, from aim minus 45 to aim plus 45.
            if (_BurstAngle >= 360f)
            {
                Step = Arc / _BurstCount;
            }
            else if (_BurstCount > 1)
            {
                Step = Arc / (_BurstCount - 1);
                FirstAngle = CenterAngle - Arc * 0.5f;
            }

            for (int i = 0; i < _BurstCount; i++)
            {
                float Angle = FirstAngle + Step * i;
                Vector2 Direction = new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle));

                // Every projectile carries the weapon entry's full damage, penetration, splash and
                // range.
                _AIWeapon.SpawnProjectile(
                    Origin,
                    Direction,
                    _AIWeapon.WeaponEntry.Damage,
                    _AIWeapon.WeaponEntry.ArmorPenetrationPercent,
                    _AIWeapon.WeaponEntry.SplashDamage,
                    _AIWeapon.WeaponEntry.SplashRadius,
                    _AIWeapon.WeaponEntry.Range);
            }

            // One shoot sound plays per burst, however many projectiles leave.
            if (_AIWeapon.SoundEffectShoot != null) _AIWeapon.SoundEffectShoot.Play();
        }
    }
}
