/*
 * An AI module that moves an enemy sideways at a constant rate. Each update adds the controller's
 * MoveSpeed to its movement vector, to the left while LeftOnly is set and to the right otherwise,
 * then switches to the matching run animation. LeftOnly is the only persisted setting and
 * round-trips through the property stream as an integer.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;

namespace Wellalor.Game.AI_Modules
{
    class AIMPersistentMove : IAIModule
    {
        public static readonly string TypeCode = "AIMPersistentMove";
        public override string GetInstanceTypeCode() { return TypeCode; }

        /// <summary>
        /// Defaults to true, so a module loaded from a stream with no "LeftOnly" entry moves left.
        /// </summary>
        private Boolean _LeftOnly = true;

        public Boolean LeftOnly
        {
            get { return _LeftOnly; }
            set { _LeftOnly = value; }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            // Stored as 1 or 0; Load treats any nonzero value as true.
            PropertyStream.Save_SInt32("LeftOnly", (_LeftOnly ? 1 : 0));
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Reads entries until the stream reports none are left; entries with other keys or
            // types are skipped.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("LeftOnly", PropertyType.SInt32)) _LeftOnly = (PropertyStream.Value_SInt32 != 0);
            }
        }

        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if(_LeftOnly)
            {
                Vector2 tMoveVector = new Vector2(-tController.MoveSpeed, 0);
                // Adds to the vector rather than replacing it. For example, MoveSpeed 3 on a
                // vector of (0, 0) gives (-3, 0), and an X of 1 becomes -2.
                tController.MovementVector += tMoveVector;
                TriggerAnimation(tController);
            }
            else
            {
                Vector2 tMoveVector = new Vector2(tController.MoveSpeed, 0);
                tController.MovementVector += tMoveVector;
                TriggerAnimation(tController);
            }
        }

        private void TriggerAnimation(BEEnemyController tController)
        {
            string tAnimID = tController.GetCurrentAnimationID();

            // Tests the sign of the whole accumulated X, not just this module's push, and only
            // replaces Idle, Run or no animation, so any other animation ID keeps playing; at X
            // exactly 0 neither branch fires.
            if (tController.MovementVector.X < 0 && (tController.GetCurrentAnimationID() == "IdleL" ||
                                                    tController.GetCurrentAnimationID() == "IdleR" ||
                                                    tController.GetCurrentAnimationID() == "RunL" ||
                                                    tController.GetCurrentAnimationID() == "RunR" ||
                                                    tController.GetCurrentAnimationID() == null))
            {
                tController.PlayAnimation("RunL",0);
            }
            if (tController.MovementVector.X > 0 && (tController.GetCurrentAnimationID() == "IdleL" ||
                                                    tController.GetCurrentAnimationID() == "IdleR" ||
                                                    tController.GetCurrentAnimationID() == "RunL" ||
                                                    tController.GetCurrentAnimationID() == "RunR" ||
                                                    tController.GetCurrentAnimationID() == null))
            {
                tController.PlayAnimation("RunR", 0);
            }
        }
    }
}
