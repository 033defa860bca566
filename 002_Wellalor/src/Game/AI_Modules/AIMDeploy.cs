/*
 * Holds an enemy in place until a deployment sequence ends, optionally waiting for ground contact
 * and/or a target before starting it. Each Update checks the start conditions while not yet
 * deploying. Once they hold, it plays the facing-matched idle and deployment animations and the
 * deploy sound effect. Until EndDeployment is called, it zeroes the controller's movement and
 * clears Active every frame. DeployTrigger starts the same sequence without checking conditions.
 */
using Wellalor.Data;
using Wellalor.Game.Behavior;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.AI_Modules
{
    class AIMDeploy : IAIModule
    {
        public static readonly string TypeCode = "AIMDeploy";

        /// <summary>
        /// Set when the sequence starts, by Update or DeployTrigger, and never cleared, so it runs
        /// at most once per instance.
        /// </summary>
        private bool _Deploying = false;
        /// <summary>
        /// Only EndDeployment sets this, and neither state flag is saved, so a loaded module always
        /// starts undeployed.
        /// </summary>
        private bool _DeploymentComplete = false;

        private bool _DeployOnGround;
        private bool _DeployOnTarget;

        public override string GetInstanceTypeCode() { return TypeCode; }

        #region Property

        public bool DeployOnGround
        {
            get { return _DeployOnGround; }
            set { _DeployOnGround = value; }
        }

        public bool DeployOnTarget
        {
            get { return _DeployOnTarget; }
            set { _DeployOnTarget = value; }
        }

        public bool DeploymentComplete
        {
            get { return _DeploymentComplete; }
        }

        #endregion

        /// <summary>
        /// Both options are written as SInt32 1 or 0, matching the `!= 0` tests in Load.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("DeployOnGround", _DeployOnGround ? 1 : 0);
            PropertyStream.Save_SInt32("DeployOnTarget", _DeployOnTarget ? 1 : 0);

            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Check requires both key and type to match, so an unknown name or a type mismatch leaves
        /// the option unchanged.
        /// </summary>
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("DeployOnGround", PropertyType.SInt32)) _DeployOnGround = PropertyStream.Value_SInt32 != 0;
                else if (PropertyStream.Check("DeployOnTarget", PropertyType.SInt32)) _DeployOnTarget = PropertyStream.Value_SInt32 != 0;
            }
        }

        public AIMDeploy()
        {
            activeType = false;
        }

        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if(!_Deploying)
            {
                // A disabled condition counts as met, so with both options false deployment starts
                // on the first Update. With only DeployOnTarget set, it waits until SensorModule
                // reports a target.
                if((_DeployOnGround && tController.CharacterBehavior.OnGround || !DeployOnGround)
                    && (_DeployOnTarget && tController.SensorModule.CurrentTarget!=null || !_DeployOnTarget))
                {
                    _Deploying = true;
                    if (tController.LeftFacing)
                    {
                        tController.PlayAnimation("IdleL", 0);
                        tController.PlayAnimation("DeploymentL", 1);
                        tController.CharacterBehavior.PlayDeploySEffect();
                    }
                    else
                    {
                        tController.PlayAnimation("IdleR", 0);
                        tController.PlayAnimation("DeploymentR", 1);
                        tController.CharacterBehavior.PlayDeploySEffect();
                    }
                }
                else
                {
                    // While waiting, the Deployment clip for the current facing is replayed each
                    // frame with all range arguments at zero.
                    if (tController.LeftFacing) tController.PlayAnimationRange("DeploymentL", 0, 0, 0);
                    else tController.PlayAnimationRange("DeploymentR", 0, 0, 0);
                }
            }

            // This holds even before deployment starts, so the enemy stays still and inactive from
            // its first Update until EndDeployment is called.
            if(!_DeploymentComplete)
            {
                tController.MoveOverride = true;
                tController.MovementVector = Vector2.Zero;

                tController.Active = false;
            }
        }

        public void EndDeployment()
        {
            _DeploymentComplete = true;
        }

        /// <summary>
        /// Unlike Update, this skips the ground and target checks and ignores _Deploying, so
        /// calling it again replays the animations and sound.
        /// </summary>
        public void DeployTrigger(BEEnemyController tController)
        {
            _Deploying = true;
            if (tController.LeftFacing)
            {
                tController.PlayAnimation("IdleL", 0);
                tController.PlayAnimation("DeploymentL", 1);
                tController.CharacterBehavior.PlayDeploySEffect();
            }
            else
            {
                tController.PlayAnimation("IdleR", 0);
                tController.PlayAnimation("DeploymentR", 1);
                tController.CharacterBehavior.PlayDeploySEffect();
            }
        }
    }
}
