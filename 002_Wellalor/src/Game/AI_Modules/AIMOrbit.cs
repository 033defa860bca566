using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Wellalor.Graphics;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.AI_Modules
{
    /// <summary>
    /// Moves the bot in a circle around a target object.
    /// The bot can be sent to a target angle, where it stays locked for a while before orbiting on.
    /// </summary>
    class AIMOrbit : IAIModule
    {
        #region Static Properties

        /// <summary>
        /// Returns the type-code of AIMOrbit, which is "AIMOrbit".
        /// </summary>
        public static readonly string TypeCode = "AIMOrbit";

        #endregion

        #region Instance Properties
        private Vector2 Position;
        public CGameObject _OrbitTarget;
        private float Radius = 150;
        private float Velocity = 0.05f;
        private float Angle = 0.0f;

        private float TargetAngle = -100;
        private float LockDuration = 2500; //Two And A Half Seconds
        private float LockTimer;
        private bool Clockwise = true;

        /*
         * IInstance Members
         */

        #region IInstance Members

        /// <summary>
        /// Returns the type-code of AIMOrbit, which is "AIMOrbit".
        /// </summary>
        public override string GetInstanceTypeCode() { return TypeCode; }


        #endregion

        /*
         * IPersist Members
         */

        #region IPersist Members

        /// <summary>
        /// The save method to be used for saving objects that contain this module.
        /// </summary>
        public override void Save(Wellalor.Data.CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("Radius", Radius);
            PropertyStream.Save_Float32("Velocity", Velocity);
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// The load method to be used for loading objects that contain this module.
        /// </summary>
        public override void Load(Wellalor.Data.CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                // Both keys are tested on every property, not as else-if. Missing keys keep the
                // defaults of radius 150 and step 0.05 radians.
                if (PropertyStream.Check("Radius", Wellalor.Data.PropertyType.Float32)) Radius = PropertyStream.Value_Float32;
                if (PropertyStream.Check("Velocity", Wellalor.Data.PropertyType.Float32)) Velocity = PropertyStream.Value_Float32;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Constructs an orbit module with the default radius and velocity.
        /// </summary>
        public AIMOrbit()
        {
            activeType = false;
        }

        /// <summary>
        /// The update method, moving the bot along its orbit around the target.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="tController">The controller running it.</param>
        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            //Audio
            if (tController.CharacterBehavior.RunningSEffect != null)
            {
                // Restarts the looping move sound whenever it has stopped, so it plays the whole
                // time the bot is updating.
                if (tController.CharacterBehavior.RunningSEffect.SoundEffectInstance.State != Microsoft.Xna.Framework.Audio.SoundState.Playing)
                    tController.CharacterBehavior.PlayRunningSEffect();
            }

            // A fresh module has LockTimer at 0, so it waits one update before moving.
            if (LockTimer >= 0)
            {
                // LockTimer is counted in milliseconds of game time, so 2500 is two and a half
                // seconds. The orbit resumes only once it goes below zero.
                LockTimer -= gameTime.ElapsedGameTime.Milliseconds;
            }
            else
            {
                Position = new Vector2((float)(Math.Cos(Angle) * Radius), (float)(Math.Sin(Angle) * Radius));
                // The offset is measured from the target's world location, so Radius is the
                // distance from the target.
                Position += _OrbitTarget.LocationWorld;
                if (Clockwise)
                {
                    // -100 marks "no target angle", so the check only snaps once a target is set
                    // and a fast step of Velocity * 10 would reach or pass it. A target outside
                    // (-PI, PI] is never matched and the bot keeps circling at ten times speed.
                    if (Angle < TargetAngle && (Angle + (Velocity * 10)) >= TargetAngle && TargetAngle != -100)
                    {
                        // Snapping to the exact target and starting the lock ends the fast
                        // approach and holds the bot still for LockDuration.
                        Angle = TargetAngle;
                        TargetAngle = -100;
                        LockTimer = LockDuration;
                    }
                    else
                    {
                        float tempfloat;
                        if (TargetAngle == -100)
                            Angle += Velocity;
                        else
                            Angle += (Velocity * 10);

                        // Wraps the angle back into (-PI, PI] so the target comparison keeps
                        // working; at 3.2 it becomes 3.2 - 2PI, about -3.08.
                        if (Angle > Math.PI)
                        {
                            tempfloat = (float)(Angle - Math.PI);
                            Angle = (float)(-(Math.PI) + tempfloat);
                        }
                    }
                }
                else
                {
                    // Same snap test as the clockwise branch, with the inequalities reversed for a
                    // falling angle.
                    if (Angle > TargetAngle && (Angle - (Velocity * 10)) <= TargetAngle && TargetAngle != -100)
                    {
                        Angle = TargetAngle;
                        TargetAngle = -100;
                        LockTimer = LockDuration;
                    }
                    else
                    {
                        float tempfloat;
                        if (TargetAngle == -100)
                            Angle -= Velocity;
                        else
                            Angle -= (Velocity * 10);

                        // Mirror wrap for the anticlockwise case: -3.2 becomes 3.2 - 2PI + 2PI -
                        // 0.2... that is, -3.2 + 2PI, about 3.08.
                        if (Angle < -(Math.PI))
                        {
                            tempfloat = (float)(-(Angle - (Math.PI)));
                            Angle = (float)(Math.PI + tempfloat);
                        }
                    }
                }
            }
            // The position is recomputed after any change to the angle and also while locked, so
            // the bot keeps following a moving target.
            Position = new Vector2((float)(Math.Cos(Angle) * Radius), (float)(Math.Sin(Angle) * Radius));
            Position += _OrbitTarget.LocationWorld;
            tController.GameObject.Location = Position;
        }

        /// <summary>
        /// The update method for NPC controllers, which does nothing.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="tController">The controller running it.</param>
        public override void Update(GameTime gameTime, BENPCController tController)
        {
        }
        private void TriggerAnimation(BEEnemyController tController)
        {
            string _TempString = tController.GetCurrentAnimationID();
            // Only idle or run animations are switched, so other animations already playing are
            // left to finish.
            if (tController.MovementVector.X < 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR"))
            { tController.PlayAnimation("RunL",0); }
            if (tController.MovementVector.X > 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR"))
            { tController.PlayAnimation("RunR",0); }
        }
        private void TriggerAnimation(BENPCController tController)
        {
            string _TempString = tController.GetCurrentAnimationID();
            if (tController.MovementVector.X < 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR"))
            { tController.PlayAnimation("RunL",0); }
            if (tController.MovementVector.X > 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR"))
            { tController.PlayAnimation("RunR",0); }
        }

        //INTERSCENE HANDLING CODE
        #region Interscene Handling Code
        public void SetTargetAngle(float tempTargetAngle)
        {
            TargetAngle = tempTargetAngle;
            // Clearing the timer lets the bot leave an active lock at once, one update later, to
            // chase the new target.
            LockTimer = 0;
        }
        #endregion
        #region Inputs

        #endregion
        #region Outputs

        #endregion
    }
}
