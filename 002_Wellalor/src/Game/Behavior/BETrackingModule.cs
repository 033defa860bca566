/*
 * Steers a projectile toward a target chosen by an AIMSensor. Start finds the projectile behavior
 * on the same object and creates the sensor with the stored range, so Start must run before
 * Update. Each Update copies the projectile's current rotation, lets the sensor pick a target, and
 * turns toward it by at most RotationRate radians in the shorter direction, wrapping the angle
 * back into about [-π, π]. The result is only exposed through CurrentRotation; this class does not
 * write it to the projectile.
 */
using System;
using Wellalor.Game.AI_Modules;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.Behavior
{
    public class BETrackingModule : IBehavior
    {
        public static readonly string TypeCode = "BETrackingModule";
        public override string GetInstanceTypeCode() { return TypeCode; }
        
        private BEProjectile _Projectile;
        private AIMSensor _Sensors = null;
        /// <summary>
        /// Range given to the sensor at Start; SetSensorRange updates it, and also updates the
        /// sensor once Start has created one.
        /// </summary>
        private float SensorRange = 250;

        public AIMSensor Sensors
        {
            get { return _Sensors; }
        }

        private string _Team = "Wellalor";
        public string Team
        {
            get { return _Team; }
            set { _Team = value; }
        }
        private string _AllyTeam = "None";
        public string AllyTeam
        {
            get { return _AllyTeam; }
            set { _AllyTeam = value; }
        }
        
        /// <summary>
        /// Largest turn in radians per Update call; it is not scaled by elapsed time.
        /// </summary>
        private float _RotationRate = 0.1f;
        public float RotationRate
        {
            get { return _RotationRate; }
            set { _RotationRate = value; }
        }

        private float _CurrentRotation;
        public float CurrentRotation
        {
            get { return _CurrentRotation; }
        }
        

        public BETrackingModule(CGameObject GameObj)
            : base(GameObj)
        {
        }

        public override void Start()
        {
            _Projectile = _GameObject.FindBehavior(BEProjectile.TypeCode) as BEProjectile;
            _Sensors = new AIMSensor();
            _Sensors.SensorRange = SensorRange;
        }

        public override void Update(GameTime gameTime)
        {
            _CurrentRotation = _Projectile.RotationRadians;
            //-------------
            //  SENSORS
            //-------------
            _Sensors.Update(gameTime, this);
            if (_Sensors.CurrentTarget != null)
            {
                float ProjectileRelativeRotation = (float)Math.Atan2(_Sensors.CurrentTarget.CenterWorld.Y - _GameObject.CenterWorld.Y, _Sensors.CurrentTarget.CenterWorld.X - _GameObject.CenterWorld.X);

                // Difference between the target's angle (from Atan2, in [-π, π]) and the current
                // heading. A difference of exactly 0 or exactly ±π matches none of the branches
                // below and leaves the heading unchanged.
                float RelativeRotations = ProjectileRelativeRotation - _CurrentRotation;
                float NewRotation = 0f;

                // Three checks now.
                // 1) Is it facing the correct way, but does it need to rotate towards the way it's going (In which case just the difference is added)
                // 2) Is it facing the correct way, but does it need to go all the way around (if the target went behind the shuttle), in which case add 360 - diff to get it to move in the correct way
                // 3) Is it facing seriously the wrong way, opposite of what they want
                if (RelativeRotations > 0 && Math.Abs(RelativeRotations) < Math.PI)
                {
                    // The target is within half a turn in the positive direction: turn by
                    // RotationRate, or by the remaining difference if that is smaller, so the
                    // heading does not overshoot.
                    NewRotation = RotationRate;
                    if (RelativeRotations < NewRotation)
                        NewRotation = RelativeRotations;
                }
                else if (RelativeRotations > 0 && Math.Abs(RelativeRotations) > Math.PI)
                {
                    NewRotation = -RotationRate;
                    if (-(2 * Math.PI - Math.Abs(RelativeRotations)) > -NewRotation)
                        NewRotation = (float)(-(2 * Math.PI - Math.Abs(RelativeRotations)));
                }
                else if (RelativeRotations < 0 && Math.Abs(RelativeRotations) < Math.PI)
                {
                    NewRotation = -RotationRate;
                    if (RelativeRotations > NewRotation)
                        NewRotation = RelativeRotations;
                }
                else if (RelativeRotations < 0 && Math.Abs(RelativeRotations) > Math.PI)
                {
                    // Going positive is the shorter way here, capped at 2π - |difference|.
                    // Example: heading 3.0 and target -3.0 give -6.0; 2π - 6.0 ≈ 0.28, so the turn
                    // is +0.1 to 3.1. On the next frame 3.2 exceeds π and wraps to about -3.08.
                    NewRotation = RotationRate;
                    if ((2 * Math.PI) - Math.Abs(RelativeRotations) < NewRotation)
                        NewRotation = (float)((2 * Math.PI) - Math.Abs(RelativeRotations));
                }

                _CurrentRotation += NewRotation;

                if (_CurrentRotation > (float)Math.PI)
                    _CurrentRotation -= (float)(2 * Math.PI);
                if (_CurrentRotation < -(float)Math.PI)
                    _CurrentRotation += (float)(2 * Math.PI);
            }
        }
        
        public void SetSensorRange(float NewRange)
        {
            SensorRange = NewRange;
            if (Sensors != null)
                Sensors.SensorRange = SensorRange;
        }
    }
}
