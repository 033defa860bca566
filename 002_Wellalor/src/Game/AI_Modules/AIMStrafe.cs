/*
 * Moves an active enemy back and forth past the target chosen by its sensor module, reversing once
 * it is StrafeRange beyond the target on either side. On each pass it may stop once for PauseLimit
 * milliseconds, when its offset from the target comes within 10 units of PauseDistance on the side
 * it is approaching from. Direction, pause state and the last seen target live in this module
 * between updates, so one instance holds one strafing state. Without a target the module does
 * nothing. Only the three tuning values are saved and loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;

namespace Wellalor.Game.AI_Modules
{
    class AIMStrafe : IAIModule
    {
        public static readonly string TypeCode = "AIMStrafe";
        public override string GetInstanceTypeCode() { return TypeCode; }

        public override void Save(CPropertyStream PropertyStream)
        {
            // Only the three tuning values are stored; the pause timer, direction and pause flag
            // start from their defaults after a load.
            PropertyStream.Save_Float32("StrafeRange", _StrafeRange);
            PropertyStream.Save_Float32("PauseDistance", _PauseDistance); ;
            PropertyStream.Save_Float32("PauseLimit", _PauseLimit);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("StrafeRange", PropertyType.Float32)) _StrafeRange = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PauseDistance", PropertyType.Float32)) _PauseDistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PauseLimit", PropertyType.Float32)) _PauseLimit = PropertyStream.Value_Float32;
            }
        }

        /// <summary>
        /// Distance past the target, on either side, at which the strafe reverses.
        /// </summary>
        private float _StrafeRange;
        /// <summary>
        /// Offset from the target at which the single pause of a pass is taken, with a tolerance of
        /// 10 units either way.
        /// </summary>
        private float _PauseDistance;
        /// <summary>
        /// Remaining pause in milliseconds, counted down by ElapsedGameTime.Milliseconds.
        /// </summary>
        private float _PauseTimer;
        private float _PauseLimit;
        private bool _StrafeLeft;
        /// <summary>
        /// Set when a pause starts and cleared on each change of direction, so at most one pause
        /// happens per pass.
        /// </summary>
        private bool _HasPaused = false;

        /// <summary>
        /// Last target read from the sensor module, kept so a change of target can be detected.
        /// </summary>
        private CGameObject _CurrentTarget;

        public AIMStrafe()
        {
            // With activeType true, Update does work only while the controller is Active.
            activeType = true;
        }

        public float StrafeRange
        {
            get { return _StrafeRange; }
            set { _StrafeRange = value; }
        }

        public float PauseDistance
        {
            get { return _PauseDistance; }
            set { _PauseDistance = value; }
        }

        public float PauseLimit
        {
            get { return _PauseLimit; }
            set { _PauseLimit = value; }
        }

        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if (tController.Active == activeType)
            {
                // Direction is recomputed only when the stored and new targets are both non-null
                // and differ; on first acquisition the stored target is null, so _StrafeLeft keeps
                // its current value.
                if (_CurrentTarget != tController.SensorModule.CurrentTarget && _CurrentTarget != null && tController.SensorModule.CurrentTarget != null) // If our target has changed, make sure we strafe the right way
                {
                    _CurrentTarget = tController.SensorModule.CurrentTarget;
                    // Strafes toward the side the new target stands on and faces that way.
                    if (_CurrentTarget.LocationWorld.X < tController.GameObject.LocationWorld.X)
                    {
                        _StrafeLeft = true;
                        tController.LeftFacing = true;
                    }
                    else
                    {
                        _StrafeLeft = false;
                        tController.LeftFacing = false;
                    }
                }

                _CurrentTarget = tController.SensorModule.CurrentTarget;
                if (_CurrentTarget == null) return; // If we don't have a target, we don't want to strafe (or crash)

                // This countdown sits after the no-target return, so the timer holds still while
                // there is no target; movement resumes on the first update where it is at or below
                // zero.
                if (_PauseTimer > 0.0f) _PauseTimer -= gameTime.ElapsedGameTime.Milliseconds;
                else
                {
                    if (_StrafeLeft)
                    {
                        if (!_HasPaused && _PauseLimit > 0.0f) // Check if we can pause. Also if our pause limit is 0, we don't want to pause at all
                        {
                            // Pause window when heading left: the walker is to the right of the
                            // target by PauseDistance ± 10. Example: PauseDistance 50 pauses
                            // anywhere from 40 to 60 units right of the target.
                            if (tController.GameObject.LocationWorld.X - _CurrentTarget.LocationWorld.X >= _PauseDistance - 10.0f &&
                                tController.GameObject.LocationWorld.X - _CurrentTarget.LocationWorld.X <= _PauseDistance + 10.0f)
                            {
                                _PauseTimer = _PauseLimit;
                                _HasPaused = true;
                                return; // So we pause for the duration of pauselimit
                            }
                        }

                        if (tController.GameObject.LocationWorld.X <= _CurrentTarget.LocationWorld.X - _StrafeRange) // If we've strafed far enough, change the direction we're strafing
                        {
                            tController.LeftFacing = !tController.LeftFacing;
                            // Clearing _HasPaused allows one pause on the pass back; no step is
                            // taken on the update that reverses.
                            _StrafeLeft = false;
                            _HasPaused = false;
                        }
                        else
                        {
                            Vector2 t = tController.MovementVector; // Otherwise, keep moving in the strafe direction
                            // The step is added to the controller's current MovementVector.X.
                            t.X -= tController.MoveSpeed;
                            tController.MovementVector = t;
                            TriggerAnimation(tController);
                        }
                    }
                    else
                    {
                        if (!_HasPaused && _PauseLimit > 0.0f) // Check if we can pause. Also if our pause limit is 0, we don't want to pause at all
                        {
                            // Mirror of the left case: the walker is to the left of the target by
                            // PauseDistance ± 10.
                            if (tController.GameObject.LocationWorld.X - _CurrentTarget.LocationWorld.X <= -(_PauseDistance - 10.0f) &&
                                tController.GameObject.LocationWorld.X - _CurrentTarget.LocationWorld.X >= -(_PauseDistance + 10.0f))
                            {
                                _PauseTimer = _PauseLimit;
                                _HasPaused = true;
                                return; // So we pause for the duration of pauselimit
                            }
                        }

                        if (tController.GameObject.LocationWorld.X >= _CurrentTarget.LocationWorld.X + _StrafeRange) // Check if we've strafed far enough, then switch directions
                        {
                            tController.LeftFacing = !tController.LeftFacing;
                            _StrafeLeft = true;
                            _HasPaused = false;
                        }
                        else
                        {
                            Vector2 t = tController.MovementVector;
                            t.X += tController.MoveSpeed;
                            tController.MovementVector = t;
                            TriggerAnimation(tController);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as the patrol module: RunL or RunR by the sign of movement, replacing only
        /// idle or run animations.
        /// </summary>
        private void TriggerAnimation(BEEnemyController tController)
        {
            string temp = tController.GetCurrentAnimationID();
            if (tController.MovementVector.X < 0.0f && (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" || tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR"))
            {
                tController.PlayAnimation("RunL", 0);
            }
            if (tController.MovementVector.X > 0.0f && (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" || tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR"))
            {
                tController.PlayAnimation("RunR", 0);
            }
        }
    }
}
