/*
 * Walks an enemy or NPC back and forth along the X axis between two world positions held in
 * PatrolRange, where X is the left bound and Y the right. Each update either turns the walker
 * around at a bound or adds one MoveSpeed step to its MovementVector. After a step, it switches to
 * a run animation facing the way it moves. The module acts only while the controller's Active flag
 * matches activeType, which is false here. Save and Load persist the range as one two-float
 * property.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;

namespace Wellalor.Game.AI_Modules
{
    public class AIMPatrol : IAIModule
    {
        public static readonly string TypeCode = "AIMPatrol";
        public override string GetInstanceTypeCode() { return TypeCode; }

        public override void Save(CPropertyStream PropertyStream)
        {
            // The range is written as a two-float property named PatrolRange; Load reads the same
            // name and type, so both sides must change together.
            PropertyStream.Save_Float32x2("PatrolRange", new float2(_PatrolRange));
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Each Load call moves to the next stored property; one whose name or type does not
            // match assigns nothing, leaving _PatrolRange as it was.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("PatrolRange", PropertyType.Float32x2)) _PatrolRange = PropertyStream.Value_Float32x2.AsVector2();
            }
        }

        /// <summary>
        /// X is the left world bound and Y the right; the walker turns when its world X reaches or
        /// passes the bound it is facing.
        /// </summary>
        private Vector2 _PatrolRange;

        public AIMPatrol()
        {
            // With activeType false, Update does work only while the controller's Active flag is
            // false.
            activeType = false;
        }

        public Vector2 PatrolRange
        {
            get { return _PatrolRange; }
            set { _PatrolRange = value; }
        }

        /// <summary>
        /// Each call either turns or steps, never both: at or past the bound it faces, it only
        /// flips LeftFacing, and the step the other way comes on the next update. Example: range
        /// (100, 400), facing left at X 90, flips; on the next call it faces right, 90 &lt; 400, so
        /// it adds MoveSpeed to MovementVector.X.
        /// </summary>
        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if (tController.Active == activeType)
            {
                if (tController.LeftFacing)
                {
                    if (tController.GameObject.LocationWorld.X <= _PatrolRange.X)
                    {
                        tController.LeftFacing = !tController.LeftFacing;
                    }
                    else
                    {
                        // The step is added to whatever X the controller's MovementVector already
                        // holds rather than replacing it.
                        Vector2 t = tController.MovementVector;
                        t.X -= tController.MoveSpeed;
                        tController.MovementVector = t;

                        TriggerAnimation(tController);
                    }
                }
                else
                {
                    if (tController.GameObject.LocationWorld.X >= _PatrolRange.Y)
                    {
                        tController.LeftFacing = !tController.LeftFacing;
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

        /// <summary>
        /// Same patrol rule as the enemy overload, applied to an NPC controller.
        /// </summary>
        public override void Update(GameTime gameTime, BENPCController tController)
        {
            if (tController.Active == activeType)
            {
                if (tController.LeftFacing)
                {
                    if (tController.GameObject.LocationWorld.X <= _PatrolRange.X)
                    {
                        tController.LeftFacing = !tController.LeftFacing;
                    }
                    else
                    {
                        Vector2 t = tController.MovementVector;
                        t.X -= tController.MoveSpeed;
                        tController.MovementVector = t;

                        TriggerAnimation(tController);
                    }
                }
                else
                {
                    if (tController.GameObject.LocationWorld.X >= _PatrolRange.Y)
                    {
                        tController.LeftFacing = !tController.LeftFacing;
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

        /// <summary>
        /// Picks RunL or RunR by the sign of MovementVector.X, but only when the current animation
        /// is one of the idle or run IDs, so any other animation keeps playing; an X of exactly
        /// zero changes nothing.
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

        /// <summary>
        /// NPC counterpart of the method above, with the same animation rule.
        /// </summary>
        private void TriggerAnimation(BENPCController tController)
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
