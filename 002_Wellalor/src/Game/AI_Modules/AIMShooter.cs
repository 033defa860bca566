using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Wellalor.Data;
using Wellalor.Game.Behavior;
using Wellalor.Game.Weapon;

namespace Wellalor.Game.AI_Modules
{
    /// <summary>
    /// Shooting module for enemy AI. Each update runs one state in priority order: shooting,
    /// reloading, charging, then seeking a target, with script firing as the fallback. Timers count
    /// in milliseconds of game time.
    /// </summary>
    public class AIMShooter : IAIModule
    {

        //
        // Constants
        //
        public static readonly string TypeCode = "AIMShooter";


        /// <summary>
        /// Starts idle with every timer at zero, so the first update goes straight to seeking a
        /// target.
        /// </summary>
        public AIMShooter()
        {
            // Seeking only runs while the controller's Active flag equals this value, so a module
            // set to false seeks only when the controller is inactive.
            activeType = true;
            _IsShooting = false;
            _IsReloading = false;
            _CurrentShots = 0;
            _ReloadTimer = 0f;
            _PulseTimer = 0f;
        }

        //
        // Save/Load methods
        //
        public override string GetInstanceTypeCode()
        {
            return AIMShooter.TypeCode;
        }
        /// <summary>
        /// Field names here must match the names Load checks for. "Weapon Type" keeps its space on
        /// both sides.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("ShotLimit", _ShotLimit);
            // The bool is stored as an integer. Load treats any nonzero value as true.
            PropertyStream.Save_SInt32("FlipCharge", _FlipCharge ? 1 : 0);
            PropertyStream.Save_Float32("ShootingDistance", _ShootingDistance);
            PropertyStream.Save_Float32("ReloadLimit", _ReloadLimit);
            PropertyStream.Save_Float32("PulseLimit", _PulseLimit);
            PropertyStream.Save_Float32("BulletSpeed", _BulletSpeed);
            PropertyStream.Save_Float32("ChargeEffectTime", _ChargeEffectTime);
            PropertyStream.Save_Float32x2("ChargeVector", new float2(_ChargeVector));
            PropertyStream.Save_String("Weapon Type", _WeaponType);
            PropertyStream.Save_String("ChargeEffect", _ChargeEffect);
            PropertyStream.Save_Done();
        }
        /// <summary>
        /// Keys may come in any order. Unknown keys or mismatched types are skipped and leave the
        /// field unchanged, so a missing key keeps its field initializer, for example FlipCharge
        /// stays true.
        /// </summary>
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("ShotLimit", PropertyType.SInt32))
                    _ShotLimit = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("FlipCharge", PropertyType.SInt32))
                    _FlipCharge = !(PropertyStream.Value_SInt32 == 0);
                else if (PropertyStream.Check("ShootingDistance", PropertyType.Float32))
                    _ShootingDistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ReloadLimit", PropertyType.Float32))
                    _ReloadLimit = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PulseLimit", PropertyType.Float32))
                    _PulseLimit = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("BulletSpeed", PropertyType.Float32))
                    _BulletSpeed = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ChargeEffectTime", PropertyType.Float32))
                    _ChargeEffectTime = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ChargeVector", PropertyType.Float32x2))
                    _ChargeVector = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("Weapon Type", PropertyType.String))
                    _WeaponType = PropertyStream.Value_String;
                else if (PropertyStream.Check("ChargeEffect", PropertyType.String))
                    _ChargeEffect = PropertyStream.Value_String;
            }
        }

        //
        // Properties
        //
        public float ShootingDistance
        {
            get { return _ShootingDistance;  }
            set { _ShootingDistance = value; }
        }
        public void SetPlayer(CGameObject tObj)
        {
            _PlayerObj = tObj;
        }
        public int ShotLimit
        {
            get { return _ShotLimit; }
            set { _ShotLimit = value; }
        }
        public float ReloadLimit
        {
            get { return _ReloadLimit; }
            set { _ReloadLimit = value; }
        }
        public float PulseLimit
        {
            get { return _PulseLimit; }
            set { _PulseLimit = value; }
        }
        public float BulletSpeed
        {
            get { return _BulletSpeed; }
            set { _BulletSpeed = value; }
        }
        public string WeaponType
        {
            get { return _WeaponType; }
            // Setting the type rebuilds the weapon at once, so a change made after Start still
            // takes effect.
            set { _WeaponType = value; InitializeWeapon(); }
        }
        public CWeapon Weapon 
        {
            get { return _AIWeapon; }
        }
        public bool FlipCharge
        {
            get { return _FlipCharge; }
            set { _FlipCharge = value; }
        }
        public float ChargeEffectTime
        {
            get { return _ChargeEffectTime; }
            set { _ChargeEffectTime = value; }
        }
        public string ChargeEffect
        {
            get { return _ChargeEffect; }
            set { _ChargeEffect = value; }
        }
        public Vector2 ChargeVector
        {
            get { return _ChargeVector; }
            set { _ChargeVector = value; }
        }
        /// <summary>
        /// Each call replaces the weapon, so any firing state on the old weapon object is dropped.
        /// A BECharacter is looked up on the owning object.
        /// </summary>
        public void InitializeWeapon()
        {
            _AIWeapon = new CWeapon();
            BECharacter tCharacter = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;

            _AIWeapon.Initialize(tCharacter, _WeaponType);
        }
        public override void Start()
        {
            // The weapon exists only after Start. Update uses it without a null check, so Start
            // must run first. Draw does check for null.
            InitializeWeapon();
        }
        /// <summary>
        /// Runs while the controller is active and not assaulting. Script firing overrides both
        /// conditions, since &amp;&amp; binds tighter than ||.
        /// </summary>
        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if (tController.Active && !tController.IsAssaulting || _AIWeapon.ScriptFiring)
            {
		
                    double tDistance;
                    if(_IsShooting)
                    {
                        // Beam weapons are handled differently because they don't "pulse" the firing line. 
                        // Beams are burst and then there is a cooldown period between furings.
                        if(_AIWeapon.WeaponEntry.IsBeam)
                        {
                            // Placeholder distance for scripted beams. While _ShootingDistance is
                            // above 5, the range check passes without a target.
                            tDistance = 5;
                            // Distance to the target that was cached when seeking. A null
                            // _PlayerObj here would throw.
                            if (!_AIWeapon.ScriptFiring)
                                tDistance = Math.Sqrt(((tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X) * (tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X)) + ((tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y) * (tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y)));

                            // Beam weapon firing machine.
                            if (_PulseTimer <= _PulseLimit && tDistance < _ShootingDistance)
                            {
                                _PulseTimer += gameTime.ElapsedGameTime.Milliseconds;

                                tController.FiringVector = firingVector;

                                // The facing is only ever turned left here, never back to the
                                // right.
                                if (firingVector.X < -0.1f)
                                {
                                    tController.LeftFacing = true;
                                }
                            }
                            else
                            {
                                _PulseTimer = 0;

                                _IsShooting = false;
                                tController.IsShooting = false;
                                _IsReloading = true;
                                _CurrentShots = 0;

                            }

                        }
                        else
                        {
                            // Firing Pulse
                            if (_PulseTimer >= _PulseLimit)
                            {
                                _PulseTimer = 0;
                                _CurrentShots++;

                                // Shooting limit reached!
                                if (_CurrentShots >= _ShotLimit)
                                {
                                    _IsShooting = false;
                                    tController.IsShooting = false;
                                    _IsReloading = true;
                                    _CurrentShots = 0;
                                }
                            }
                            else
                            {
                                _PulseTimer += gameTime.ElapsedGameTime.Milliseconds;
                            }
                        }

                        // The enemy is held still for as long as it shoots.
                        tController.MovementVector = Vector2.Zero;
                        tController.MoveOverride = true;

                    }
                    
                    // Reloading
                    else if (_IsReloading)
                    {
                        // Reloading takes at least one extra frame past ReloadLimit, because the
                        // check happens before the timer is added to.
                        if (_ReloadTimer >= _ReloadLimit)
                        {
                            _IsReloading = false;
                            _ReloadTimer = 0;
                        }
                        else
                            _ReloadTimer += gameTime.ElapsedGameTime.Milliseconds;
                    }

                    // For charged weapons, don't start firing immediately upon recognition of the player. Firing will occur after the
                    // charge timer has elapsed, which counts from the moment the target is seen to the moment the weapons fires.
                    else if (_ChargeTimer > 0.0f)
                    {
                        // The charge counts down, unlike the other timers, which count up. Moving
                        // out of range does not cancel it.
                        _ChargeTimer -= gameTime.ElapsedGameTime.Milliseconds;

                        if (_ChargeTimer <= 0.0f)
                        {
                            _ChargeTimer = 0.0f;

                            // The charge effect is detached and hidden instead of destroyed. A new
                            // one is spawned on every charge.
                            ChargePrefab.SetParent(null);
                            ChargePrefab.Active = false;
                            // Begin to shoot for reals. That is, if player hasn't gone away or quit being targetable!
                            _IsShooting = true;
                            tController.IsShooting = true;
                            // The aim uses the target's position at the end of the charge, not
                            // when it was first seen.
                            firingVector = GetFiringSolution(tController.GetFiringOrigin(), _PlayerObj.CenterWorld);
                            tController.FiringVector = firingVector;

                            // The dead zone of ±0.1 keeps the current facing for near-vertical
                            // shots.
                            if (firingVector.X < -0.1f)
                            {
                                tController.LeftFacing = true;
                            }
                            else if (firingVector.X > 0.1f)
                            {
                                tController.LeftFacing = false;
                            }


                            // PulseTimer is preset to the limit so the first non-beam pulse fires
                            // on the next update.
                            _PulseTimer = _PulseLimit;

                            // 9/27/2011: For beam weapons, all shots need to be "reset" like
                            // they are being reloaded. This is to support instantaeous firing.
                            // After some shots, beam weapons are reset so commands like stop fire
                            // will not function if not done this way.
                            // WARNING: This was tested on controller based AI entities,
                            // more testing may need to be done on turret based enemies to see if
                            // this applies!
                            if(_AIWeapon.WeaponEntry.IsBeam)
                            {
                                _PulseTimer = 0;
                            }
                        }

                    }

                    
                    
                        // Not currently shooting - still looking for player
                    else if (tController.Active == activeType)
                    {
                        // Seek out the player! 
                        if(tController.SensorModule != null)
                        {
                            // The current target is taken every time seeking runs. If the sensor
                            // has no target yet, _PlayerObj is null and the distance call throws.
                            _PlayerObj = tController.SensorModule.CurrentTarget;
                            
                            tDistance = Math.Sqrt(((tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X) * (tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X)) + ((tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y) * (tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y)));
                            // A panicked enemy does not start firing, but a burst already under
                            // way continues.
                            if (tDistance < _ShootingDistance && !tController.Panicked)
                            {
                                // Does this weapon charge?
                                if(_ChargeEffectTime > 0.0f)
                                {
                                    // Positive duration, use local gameObjects to manage their own timer.
                                    _ChargeTimer = _ChargeEffectTime;
                                    // The charge offset is given for a left-facing enemy. With
                                    // FlipCharge set, it is mirrored for a right-facing one.
                                    Vector2 add = _ChargeVector;
                                    if (!tController.LeftFacing && _FlipCharge)
                                        add.X = -add.X;
                                    // The effect is parented to the enemy so it follows it while
                                    // charging.
                                    ChargePrefab = tController.GameObject.Scene.SpawnPrefab(_ChargeEffect, false, "", "", add);
                                    ChargePrefab.SetParent(tController.GameObject);

                                }
                                else
                                {
                                
                                    // Begin to shoot for reals.
                                    _IsShooting = true;
                                    tController.IsShooting = true;
                                    firingVector = GetFiringSolution(tController.GetFiringOrigin(), _PlayerObj.CenterWorld);
                                    tController.FiringVector = firingVector;

                                    if (firingVector.X < -0.1f)
                                    {
                                        tController.LeftFacing = true;
                                    }
                                    else if (firingVector.X > 0.1f)
                                    {
                                        tController.LeftFacing = false;
                                    }
                                    _PulseTimer = _PulseLimit;

                                    // 9/27/2011: For beam weapons, all shots need to be "reset" like
                                    // they are being reloaded. This is to support instantaeous firing.
                                    // After some shots, beam weapons are reset so commands like stop fire
                                    // will not function if not done this way.
                                    // WARNING: This was tested on controller based AI entities,
                                    // more testing may need to be done on turret based enemies to see if
                                    // this applies!
                                    if (_AIWeapon.WeaponEntry.IsBeam)
                                    {
                                        _PulseTimer = 0;
                                    }
                                }

                            }
                            else
                            {
                                // Out of range: stays idle and checks again next frame.
                                _IsShooting = false;
                            }
                        }
                    }
                    else if(_AIWeapon.ScriptFiring)
                    {
                        //StartFiring
                        _IsShooting = true;
                            tController.IsShooting = true;
                            tController.FiringVector = firingVector;
                            if (firingVector.X < -0.1f)
                            {
                                tController.LeftFacing = true;
                            }
                            else if (firingVector.X > 0.1f)
                            {
                                tController.LeftFacing = false;
                            }
                            _PulseTimer = _PulseLimit;

                            // 9/27/2011: For beam weapons, all shots need to be "reset" like
                            // they are being reloaded. This is to support instantaeous firing.
                            // After some shots, beam weapons are reset so commands like stop fire
                            // will not function if not done this way.
                            // WARNING: This was tested on controller based AI entities,
                            // more testing may need to be done on turret based enemies to see if
                            // this applies!
                            if (_AIWeapon.WeaponEntry.IsBeam)
                            {
                                _PulseTimer = 0;
                            }
                        
                    }

                    // The weapon is updated every frame, even while reloading or idle. IsFiring
                    // tells it whether to emit.
                    _AIWeapon.IsFiring = _IsShooting;
                    _AIWeapon.Update(tController.GetFiringOrigin(), firingVector, gameTime);
                }
            }
        

        // Second update method for BETurret controllers
        public override void Update(GameTime gameTime, BEEnemyRotationTurret tController)
        {
            if (tController.Active || _AIWeapon.ScriptFiring)
            {
                double tDistance;
                if (_IsShooting)
                {
                    // Beam weapons are handled differently because they don't "pulse" the firing line. 
                    // Beams are burst and then there is a cooldown period between furings.
                    if (_AIWeapon.WeaponEntry.IsBeam)
                    {
                        // Placeholder distance for scripted beams, as in the controller version.
                        tDistance = 5;
                        if (!_AIWeapon.ScriptFiring)
                            tDistance = Math.Sqrt(((tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X) * (tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X)) + ((tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y) * (tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y)));

                        // Beam weapon firing machine.
                        if (_PulseTimer <= _PulseLimit && tDistance < _ShootingDistance)
                        {
                            _PulseTimer += gameTime.ElapsedGameTime.Milliseconds;

                            tController.FiringVector = firingVector;
                        }
                        else
                        {
                            _PulseTimer = 0;

                            _IsShooting = false;
                            tController.IsShooting = false;
                            _IsReloading = true;
                            _CurrentShots = 0;

                        }

                    }
                    else
                    {
                        // Firing Pulse
                        if (_PulseTimer >= _PulseLimit)
                        {
                            _PulseTimer = 0;
                            _CurrentShots++;

                            // Shooting limit reached!
                            if (_CurrentShots >= _ShotLimit)
                            {
                                _IsShooting = false;
                                tController.IsShooting = false;
                                _IsReloading = true;
                                _CurrentShots = 0;
                            }
                        }
                        else
                        {
                            _PulseTimer += gameTime.ElapsedGameTime.Milliseconds;
                        }
                    }

                }

                // Reloading
                else if (_IsReloading)
                {
                    if (_ReloadTimer >= _ReloadLimit)
                    {
                        _IsReloading = false;
                        _ReloadTimer = 0;
                    }
                    else
                        _ReloadTimer += gameTime.ElapsedGameTime.Milliseconds;
                }

                // For charged weapons, don't start firing immediately upon recognition of the player. Firing will occur after the
                // charge timer has elapsed, which counts from the moment the target is seen to the moment the weapons fires.
                else if (_ChargeTimer > 0.0f)
                {
                    _ChargeTimer -= gameTime.ElapsedGameTime.Milliseconds;

                    if (_ChargeTimer <= 0.0f)
                    {
                        _ChargeTimer = 0.0f;

                        ChargePrefab.SetParent(null);
                        ChargePrefab.Active = false;
                        // Begin to shoot for reals. That is, if player hasn't gone away or quit being targetable!
                        _IsShooting = true;
                        tController.IsShooting = true;
                        firingVector = GetFiringSolution(tController.GetFiringOrigin(), _PlayerObj.CenterWorld);
                        tController.FiringVector = firingVector;

                        

                        _PulseTimer = _PulseLimit;

                        // 9/27/2011: For beam weapons, all shots need to be "reset" like
                        // they are being reloaded. This is to support instantaeous firing.
                        // After some shots, beam weapons are reset so commands like stop fire
                        // will not function if not done this way.
                        // WARNING: This was tested on controller based AI entities,
                        // more testing may need to be done on turret based enemies to see if
                        // this applies!
                        if (_AIWeapon.WeaponEntry.IsBeam)
                        {
                            _PulseTimer = 0;
                        }
                    }

                }


                // Not currently shooting - still looking for player
                else if (tController.Active == activeType)
                {
                    // Seek out the player! 
                    if (tController.AISensors!= null)
                    {
                        _PlayerObj = tController.AISensors.CurrentTarget;

                        tDistance = Math.Sqrt(((tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X) * (tController.GameObject.LocationWorld.X - _PlayerObj.LocationWorld.X)) + ((tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y) * (tController.GameObject.LocationWorld.Y - _PlayerObj.LocationWorld.Y)));
                        // Unlike the controller version, a turret has no panic check.
                        if (tDistance < _ShootingDistance)
                        {
                            // Does this weapon charge?
                            if (_ChargeEffectTime > 0.0f)
                            {
                                // Positive duration, use local gameObjects to manage their own timer.
                                _ChargeTimer = _ChargeEffectTime;
                                Vector2 add = _ChargeVector;
                                // The charge offset is used as given. FlipCharge has no effect on
                                // turrets.
                                ChargePrefab = tController.GameObject.Scene.SpawnPrefab(_ChargeEffect, false, "", "", add);
                                ChargePrefab.SetParent(tController.GameObject);

                            }
                            else
                            {

                                // Begin to shoot for reals.
                                _IsShooting = true;
                                tController.IsShooting = true;
                                firingVector = GetFiringSolution(tController.GetFiringOrigin(), _PlayerObj.CenterWorld);
                                tController.FiringVector = firingVector;

                                

                                _PulseTimer = _PulseLimit;

                                // 9/27/2011: For beam weapons, all shots need to be "reset" like
                                // they are being reloaded. This is to support instantaeous firing.
                                // After some shots, beam weapons are reset so commands like stop fire
                                // will not function if not done this way.
                                // WARNING: This was tested on controller based AI entities,
                                // more testing may need to be done on turret based enemies to see if
                                // this applies!
                                if (_AIWeapon.WeaponEntry.IsBeam)
                                {
                                    _PulseTimer = 0;
                                }
                            }

                        }
                        else
                        {
                            _IsShooting = false;
                        }
                    }
                }
                else if (_AIWeapon.ScriptFiring)
                {
                    //StartFiring
                    _IsShooting = true;
                    tController.IsShooting = true;
                    tController.FiringVector = firingVector;
                    

                    _PulseTimer = _PulseLimit;

                    // 9/27/2011: For beam weapons, all shots need to be "reset" like
                    // they are being reloaded. This is to support instantaeous firing.
                    // After some shots, beam weapons are reset so commands like stop fire
                    // will not function if not done this way.
                    // WARNING: This was tested on controller based AI entities,
                    // more testing may need to be done on turret based enemies to see if
                    // this applies!
                    if (_AIWeapon.WeaponEntry.IsBeam)
                    {
                        _PulseTimer = 0;
                    }

                }

                _AIWeapon.IsFiring = _IsShooting;
                _AIWeapon.Update(tController.GetFiringOrigin(), firingVector, gameTime);
            }
        }

        // Supports artillery-style weapons
        private Vector2 GetFiringSolution(Vector2 originLoc, Vector2 destLoc)
        {

            if (_AIWeapon.ScriptFiring)
                return firingVector;

            Vector2 rtnVector = Vector2.Zero;
            Vector2 locationDelta = new Vector2(0.0f, 0.0f);

            locationDelta = destLoc - originLoc;

            // Normal projecting.
            if (!_AIWeapon.WeaponEntry.IsArtillery)
            {
                float distance, rayX, rayY;

                // Normalizes the delta to unit length. For example, a delta of (-3, 4) gives
                // (-0.6, 0.8). If the two points coincide, this divides by zero and gives NaN.
                distance = (locationDelta.X * locationDelta.X) + (locationDelta.Y * locationDelta.Y);

                distance = (float)Math.Sqrt(distance);


                Vector2 absDelta = new Vector2(0.0f, 0.0f);

                if (locationDelta.X < 0)
                    absDelta.X = locationDelta.X * -1.0f;
                else
                    absDelta.X = locationDelta.X;

                if (locationDelta.Y < 0)
                    absDelta.Y = locationDelta.Y * -1.0f;
                else
                    absDelta.Y = locationDelta.Y;

                rayX = absDelta.X / distance;
                rayY = absDelta.Y / distance;

                rtnVector.X = rayX;
                rtnVector.Y = rayY;

                if (locationDelta.X < 0)
                    rtnVector.X = rtnVector.X * -1;


                if (locationDelta.Y < 0)
                    rtnVector.Y = rtnVector.Y * -1;

            }

            // Artillery based projecting. Force weapon shot to fly upwards to a minimal arc until it lands somewhere near the target.
            else
            {

                // Aims above the target to allow for the drop, scaled to unit length.
                float distance, distanceY, distanceSq, rayX, rayY, arc;
                distance = Math.Abs(locationDelta.X);

                // Time, in secs, it will take for the projectile to reach the X location of the target
                float timeX = distance / _AIWeapon.WeaponEntry.Speed;

                // Arc portion.
                distanceY = locationDelta.Y - timeX * (16f - 1f);

                distanceSq = (distance * distance) + (distanceY * distanceY);

                arc = Math.Abs(distanceY);

                rayX = distance / (float)Math.Sqrt(distanceSq);
                rayY = arc / (float)Math.Sqrt(distanceSq);

                rtnVector.X = rayX;
                rtnVector.Y = rayY;

                if (locationDelta.X < 0)
                    rtnVector.X = rtnVector.X * -1;
                if (distanceY < 0)
                    rtnVector.Y = rtnVector.Y * -1;

                // Capping rtnVector Y to a max of 0.
                if (rtnVector.Y > 0)
                    rtnVector.Y = 0.0f;
            }

            return rtnVector;

        }
        public override void Draw(BEEnemyController tController)
        {
            if(_AIWeapon != null)
                _AIWeapon.Draw();
        }
        public override void Draw(BEEnemyRotationTurret tController)
        {
            if (_AIWeapon != null)
                _AIWeapon.Draw();
        }
        /// <summary>
        /// Stores the scripted aim so that Update and later calls to GetFiringSolution reuse it
        /// while ScriptFiring is set. The aim is computed before the weapon enters script mode.
        /// </summary>
        public void FireOnScript(Vector2 sourceLoc, Vector2 targetLoc, float Duration)
        {
            Vector2 rtnVector = GetFiringSolution(sourceLoc, targetLoc);
            firingVector = rtnVector;
            _AIWeapon.FireOnScript(sourceLoc, rtnVector, Duration);
        }


        //
        // Locals
        //
        private float _ShootingDistance;
        private CGameObject _PlayerObj;
        private bool _IsShooting;
        private bool _IsReloading;
        private int _CurrentShots;
        private int _ShotLimit;
        private float _ReloadTimer;
        private float _ReloadLimit;
        private float _PulseTimer;
        private float _PulseLimit;
        private float _BulletSpeed;
        private Vector2 firingVector;

        private float _ChargeTimer = 0.0f;
        private float _ChargeEffectTime;
        private Vector2 _ChargeVector;

        // Cheap way to do this, but it gets the job done.
        private CWeapon _AIWeapon;
        private string _WeaponType;

        private bool _FlipCharge = true;

        // Charge Effect
        private string _ChargeEffect;
        private CGameObject ChargePrefab;
    }
}
