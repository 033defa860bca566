using System;
using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Game.Weapon;
using Wellalor.Game.Behavior;
using Wellalor.Manager;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.AI_Modules
{
    /// <summary>
    /// AI Module for Static Ranged Attack
    /// </summary>
    class AIMStaticRanged : IAIModule
    {
        //Firing Distance
        private float _FiringDistance;          
        //Firing Delay
        private float _FiringDelayTimer;        //firing delay timer
        private float _FiringDelayTimeLimit;    //firing delay time limit

        //Reloading time
        private float _ReloadTimer;
        private float _ReloadLimit;
        //Vertical range
        private float _VerticalRange;
        private float _TotalDuration = 1000f;
        private float _DurationCounter;
        private CGameObject _TargetObj;

        private Vector2 _FiringVector;          //Vector that specifies firing

        //Temporary Storage
        private Vector2 _TempVector;

        //Status Flag
        private bool _IsStaticFiring;           //If Ranged attack is underway,set this to true
        private bool _DoesStun;                 //If attack will stun the attacker after the attack
        private bool _MoveWhileFiring;          //Can the AI still move and attack at the same time?
        private bool _HasFired;                 //If the AI has finished firing
        private bool _FireWeapon;


        //Create Weapon for AI to use
        private CWeapon _AIWeapon;
        private string _WeaponType;

        #region InstanceCode
        public static readonly string TypeCode = "AIMStaticRanged";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }
        #endregion

        #region CPropertyStream
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("FiringDistance", _FiringDistance);
            PropertyStream.Save_Float32x2("FiringVector", new float2(_FiringVector));
            PropertyStream.Save_Float32("FiringDelayTime", _FiringDelayTimeLimit);
            PropertyStream.Save_Float32("ReloadLimit", _ReloadLimit);
            PropertyStream.Save_Float32("VerticalRange", _VerticalRange);
            PropertyStream.Save_Float32("TotalDuration", _TotalDuration);
            PropertyStream.Save_SInt32("DoesStun", _DoesStun == true ? 1 : 0);
            PropertyStream.Save_SInt32("MoveWhileFiring", _MoveWhileFiring == true ? 1 : 0);

            PropertyStream.Save_String("Weapon Type", _WeaponType);

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("FiringDistance", PropertyType.Float32)) { _FiringDistance = PropertyStream.Value_Float32; }
                else if (PropertyStream.Check("FiringDelayTime", PropertyType.Float32)) { _FiringDelayTimeLimit = PropertyStream.Value_Float32; }
                else if (PropertyStream.Check("ReloadLimit", PropertyType.Float32)) { _ReloadLimit = PropertyStream.Value_Float32; }
                else if (PropertyStream.Check("TotalDuration", PropertyType.Float32)) { _TotalDuration = PropertyStream.Value_Float32; }
                else if (PropertyStream.Check("VerticalRange", PropertyType.Float32)) { _VerticalRange = PropertyStream.Value_Float32; }
                else if (PropertyStream.Check("FiringVector", PropertyType.Float32x2)) { _FiringVector = PropertyStream.Value_Float32x2.AsVector2(); }
                else if (PropertyStream.Check("DoesStun", PropertyType.SInt32)) { _DoesStun = PropertyStream.Value_SInt32 == 0 ? false : true; }
                else if (PropertyStream.Check("MoveWhileFiring", PropertyType.SInt32)) { _MoveWhileFiring = PropertyStream.Value_SInt32 == 0 ? false : true; }
                else if (PropertyStream.Check("Weapon Type", PropertyType.String)) { _WeaponType = PropertyStream.Value_String; }
            }
        }
        #endregion

        
        public AIMStaticRanged():base()
        {
            activeType = true;
            
            _TempVector = new Vector2();
            _IsStaticFiring = false;
        }

        #region Setters and Getters

        public float FiringDistance
        {
            get { return _FiringDistance; }
            set { _FiringDistance = value; }
        }

        public Vector2 FiringVector
        {
            get { return _FiringVector; }
            set { _FiringVector = value; }
        }

        public float FiringDelayTime
        {
            get { return _FiringDelayTimeLimit; }
            set { _FiringDelayTimeLimit = value; }
        }

        public float ReloadLimit
        {
            get { return _ReloadLimit; }
            set { _ReloadLimit = value; }
        }

        public bool DoesStun
        {
            get { return _DoesStun; }
            set { _DoesStun = value; }
        }

        public bool MoveWhileFiring
        {
            get { return _MoveWhileFiring; }
            set { _MoveWhileFiring = value; }
        }

        public float TotalDuration
        {
            get { return _TotalDuration; }
            set { _TotalDuration = value; }
        }

        public string WeaponType
        {
            get { return _WeaponType; }
            set 
            { 
                _WeaponType = value;
                InitializeWeapon();
            }
        }

        public void InitializeWeapon()
        {
            _AIWeapon = new CWeapon();
            BECharacter CharBehavior = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            _AIWeapon.Initialize(CharBehavior, _WeaponType);
        }

        #endregion

        public override void Start()
        {
            _ReloadTimer = _ReloadLimit;
            InitializeWeapon();
        }

        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            float tPlayerDistance;
            
            // While firing, the reload timer is not advanced and no new target is picked; the
            // module waits for the delay, the duration or a changed animation.
            if (_IsStaticFiring) //Play the animation and wait for firing delay
            {
                //If enemy is not supposed to move while firing, override the movement
                if (!_MoveWhileFiring)
                {
                    tController.MovementVector = Vector2.Zero;
                    tController.MoveOverride = true;
                }
                // If another module or the controller switches the animation away from the firing
                // pair, the shot is abandoned through StopFiring.
                if (tController.GetCurrentAnimationID() != "StaticFiringL" && tController.GetCurrentAnimationID() != "StaticFiringR")
                    StopFiring(tController);


                _FiringDelayTimer += gameTime.ElapsedGameTime.Milliseconds;
                // The shot is released once per firing cycle; _HasFired keeps it from being
                // re-triggered until a new cycle resets it. Beam and non-beam weapons take the
                // same path here.
                if (_FiringDelayTimer >= _FiringDelayTimeLimit && !_HasFired)
                {
                    if (_AIWeapon.WeaponEntry.IsBeam)
                    {
                        _HasFired = true;
                        _FireWeapon = true;
                    }
                    else
                    {
                        _HasFired = true;
                        _FireWeapon = true;
                    }
                }
                // The counter starts at TotalDuration, 1000 ms by default, so firing ends at that
                // point even when the delay is longer and the shot never fired.
                _DurationCounter -= gameTime.ElapsedGameTime.Milliseconds;
                if (_DurationCounter <= 0)
                    StopFiring(tController);
                
            }
            else if (tController.Active == activeType) //Wait for player's target
            {
                //We only want to let the enemy to fire again when reload counter is done.
                if (_ReloadTimer < _ReloadLimit)
                {
                    _ReloadTimer += gameTime.ElapsedGameTime.Milliseconds;
                }
                else
                {
                    _TargetObj = tController.SensorModule.CurrentTarget;
                    // A positive value means the target is to the left of this enemy. Only the
                    // side the enemy faces is checked, so a target behind it is ignored.
                    tPlayerDistance = tController.GameObject.CenterWorld.X - _TargetObj.CenterWorld.X;
                    // Vertical range is saved and loaded but plays no part in this check.
                    if (tPlayerDistance > 0 && tPlayerDistance < _FiringDistance && tController.LeftFacing)
                    {
                        //start animation
                        _IsStaticFiring = true;
                        //If enemy is not supposed to move while firing, override the movement
                        if (!_MoveWhileFiring)
                            tController.MoveOverride = true;
                        tController.IsShooting = true; //waaaaay too vague name

                        tController.PlayAnimation("StaticFiringL", 1);
                        // Facing left, the X of FiringVector is subtracted and its Y added, so one
                        // stored vector aims mirrored on both sides. Example: origin (100, 50)
                        // with FiringVector (40, -10) aims at (60, 40).
                        _TempVector = GetFiringSolution(tController.GetFiringOrigin(),new Vector2(tController.GetFiringOrigin().X - _FiringVector.X, tController.GetFiringOrigin().Y + _FiringVector.Y));
                        _FiringDelayTimer = 0f;
                        _HasFired = false;
                        _DurationCounter = _TotalDuration;
                    }
                    else if (tPlayerDistance < 0 && tPlayerDistance > -_FiringDistance && tController.LeftFacing == false)
                    {
                        //start animation
                        _IsStaticFiring = true;
                        //If enemy is not supposed to move while firing, override the movement
                        if (!_MoveWhileFiring)
                            tController.MoveOverride = true;
                        tController.IsShooting = true; //waaaaay too vague name

                        tController.PlayAnimation("StaticFiringR", 1);              
                        _TempVector = GetFiringSolution(tController.GetFiringOrigin(), new Vector2(tController.GetFiringOrigin().X + _FiringVector.X, tController.GetFiringOrigin().Y + _FiringVector.Y));
                        _FiringDelayTimer = 0f;
                        _HasFired = false;
                        _DurationCounter = _TotalDuration;
                    }
                }
            }


            //Update the weapon each turn to perform all the calculations(physics)
            _AIWeapon.IsFiring = _FireWeapon;
            _AIWeapon.Update(tController.GetFiringOrigin(), _TempVector, gameTime);
        }

        /// <summary>
        /// Stops the cycle, restarts the reload, may stun for 1000 ms, and returns to the idle
        /// animation for the current facing.
        /// </summary>
        public void StopFiring(BEEnemyController tController)
        {
            _IsStaticFiring = false;
            _FireWeapon = false;
            tController.IsShooting = false;
                        
            if (_DoesStun)
                tController.StunEnemy(1000);
          
            _FiringDelayTimer = 0;
            _ReloadTimer = 0;
            //If enemy wasn't supposed to move while firing, clear velocity
            if (!_MoveWhileFiring)
            {
                tController.MovementVector = Vector2.Zero;
                tController.GameObject.Velocity = Vector2.Zero;
            }
            if (tController.LeftFacing)
                tController.PlayAnimation("IdleL",0);
            else
                tController.PlayAnimation("IdleR",0);
        }

        private Vector2 GetFiringSolution(Vector2 originLoc, Vector2 destLoc)
        {
            Vector2 retVal = Vector2.Zero;
            Vector2 diffVec = new Vector2(0, 0);
            diffVec = destLoc - originLoc;

            if (_AIWeapon.WeaponEntry.IsArtillery)
            {

                // Note: fY = height(0) - g * time(Abs(destLoc.X-originLoc.X))^2 + Vinitial(projectile velocity) * time(destLoc.X-originLoc.X);
                // we want to make the g = 1f so that the trajectory will make nice normalized triangle
                // assuming velocity of the projectile.X = 1 ; 1 is the time
                // so the formula will become, fY = 0 - 1 * (destLoc.X-originLoc.X) ^2 + 1(projectile velocity) * time(destLoc.X-originLoc.X);
                // if we substitute tV = 1 in the original, we get fY = 0 - (destLoc.X - originLoc.X) ^2 + Vinitial(destLoc.X- originLoc.X)
                // so if we use the normalized triangle, hypotenuse will become, horizontalDistance ^ 2 + (-horizontalDistance ^2 +  1 * horizontalDistance ) ^2

                //This is called 2nd derivative of postion in physics

                float xDist;
                float timeCalc;
                float yPos;
                float distCalc; //sqrt(Horizontal * Horizontal + Vertical * Vertical)
                float normX;
                float normY;
                //Flightpath normalization using the technique above to make a nice triangle


                xDist = Math.Abs(diffVec.X);
                // Time of flight is the horizontal distance over the weapon speed. Example: 300
                // units at speed 10 gives 30, so the aim rises by 30 * 15 = 450.
                timeCalc = xDist / _AIWeapon.WeaponEntry.Speed;

                // Note, 'g' is Gravity * time(m/s), should be 9.8 but give some room by 15 to ease the variable change on player's side
                yPos = diffVec.Y - timeCalc * 15f;

                //use above to get the distance of the vector
                distCalc = (float)Math.Sqrt(xDist * xDist + yPos * yPos);

                //Normalize using the formula from above
                normX = Math.Abs(xDist) / distCalc;
                normY = Math.Abs(yPos) / distCalc;

                retVal.X = normX;
                retVal.Y = normY;

                //Check for Direction
                if (diffVec.X < 0)
                    retVal.X *= -1;
                if (yPos < 0)
                    retVal.Y *= -1;

                //y value should not be positive or else the enemy will shoot down through the ground.
                if (retVal.Y > 0)
                    retVal.Y = 0;
            }
            else
            {

                //the final result for the direction should be a point in a unit circle 
                //the formula for finding this is assuming x = other.x, and y = other.y
                //then sqrt(x^2 + y ^2)  * (x/ sqrt(x^2 + y ^2), y / sqrt(x^2 + y ^2) ) 
                //unit y = y / sqrt(x^2+y^2) and unit x = x / sqrt(x^2+y^2)
                float dist;
                float normX;
                float normY;

                dist = diffVec.X * diffVec.X + diffVec.Y * diffVec.Y;
                // When origin and destination are the same, dist is zero and both parts become
                // NaN.
                dist = (float)Math.Sqrt(dist);
                Vector2 absVec = new Vector2(0, 0);

                if (diffVec.X < 0)
                    absVec.X = diffVec.X * -1;
                else
                    absVec.X = diffVec.X;

                if (diffVec.Y < 0)
                    absVec.Y = diffVec.Y * -1;
                else
                    absVec.Y = diffVec.Y;


                // Taking absolute values and then restoring the sign gives the same result as
                // dividing diffVec by its length. Example: (3, -4) gives (0.6, -0.8).
                normX = absVec.X / dist;
                normY = absVec.Y / dist;

                retVal.X = normX;
                retVal.Y = normY;


                if (diffVec.X < 0)
                    retVal.X *= -1;
                if (diffVec.Y < 0)
                    retVal.Y *= -1;
            }
            return retVal;
        }

        public override void Draw(BEEnemyController tController)
        {
                _AIWeapon.Draw();
        }
    }
}
