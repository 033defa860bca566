using System;
using Wellalor.Data;
using Wellalor.Game.Behavior;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.AI_Modules
{
    public class AIMFlee : IAIModule
    {
        public static readonly string TypeCode = "AIMFlee";
        
        private float _FleeFromDistance; //aggro radius in which the enemy will notice and start running away.

        

        private CGameObject _Target; //who the enemy fears
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }
        private bool _IsFleeing;
        private Vector2 fleeVector;
        private double fleeCounter;
        private double fleeLimit; //Counter to make the enemy every ahile to make the enemy be scared for a while after the running.



        public AIMFlee():base()
        {
            activeType = true;

            _IsFleeing = false;
            fleeCounter = 0;
            fleeLimit = 1000;
        }

        public float FleeFromDistance
        {
            get { return _FleeFromDistance; }
            set { _FleeFromDistance = value; }
        }


        #region CPropertyStream

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("FleeDistance", FleeFromDistance);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("FleeDistance", PropertyType.Float32)) FleeFromDistance = PropertyStream.Value_Float32;
            }
        }

        #endregion
      

        

        #region Override Methods

        //call to update the position
        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            // The player is the fallback target, and a target reported by the sensor always takes
            // its place. If both are null, the distance below throws.
            if (_Target == null)
                _Target = Globals.PlayerGameObject;
            if (tController.SensorModule.CurrentTarget != null)
                _Target = tController.SensorModule.CurrentTarget;
            
            if (tController.Active == activeType)
            {

                // Distance is measured between LocationWorld points, not centres, in both axes.
                double DistToTarget = Math.Sqrt((tController.GameObject.LocationWorld.X - _Target.LocationWorld.X) * (tController.GameObject.LocationWorld.X - _Target.LocationWorld.X) + (tController.GameObject.LocationWorld.Y - _Target.LocationWorld.Y) * (tController.GameObject.LocationWorld.Y - _Target.LocationWorld.Y));


                if (DistToTarget < _FleeFromDistance)
                {
                    // Flight is away from the target on X at twice the move speed, added to the
                    // current movement. At exactly the same X no flight starts.
                    if (tController.GameObject.LocationWorld.X > _Target.LocationWorld.X)
                    {
                        Vector2 tVec = tController.MovementVector;
                        
                        tVec.X += tController.MoveSpeed * 2f; ;
                        fleeVector = tVec; //just for rememberances
                        _IsFleeing = true;
                        tController.Panicked = true;
                    }

                    else if (tController.GameObject.LocationWorld.X < _Target.LocationWorld.X)
                    {

                        Vector2 tVec = tController.MovementVector;
                        tVec.X -= tController.MoveSpeed * 2f;
                        fleeVector = tVec; //just for rememberances
                        _IsFleeing = true;
                        tController.Panicked = true;
                    }
                    
                }
            }
            // A flight already under way keeps going for fleeLimit (1000 ms) even after the target
            // leaves the radius or the controller turns inactive. A new trigger inside the radius
            // restarts nothing, so the counter still runs out.
            if (_IsFleeing)
            {
                // Only X is overridden; vertical movement such as gravity or jumping is taken from
                // the controller each frame.
                fleeVector.Y = tController.MovementVector.Y;
                tController.MovementVector = fleeVector; //override movement

                tController.MoveOverride = true;
                fleeCounter += gameTime.ElapsedGameTime.TotalMilliseconds;

                
                PlayAnimation((fleeVector.X < 0), tController);

                if (fleeCounter >= fleeLimit)
                {
                    _IsFleeing = false;
                    fleeCounter = 0;
                    fleeVector = Vector2.Zero;
                    tController.Panicked = false;
                }
            }
        }

        //if we are fleeing, we need to update the animation when it is facing ( left / right )

        private void PlayAnimation(bool LeftFacing, BEEnemyController tController)
        {
            string tCurAnimID = tController.CharacterBehavior.GetCurrentlyPlayingAnimationID();

            // Run animations are not restarted each frame; a run already playing in the wrong
            // direction is switched and facing is updated.
            if (tCurAnimID != (LeftFacing ? "RunL" : "RunR")) //if it is running this way, skip, otherwise change the animation
            {
                if (LeftFacing)
                {
                    tController.LeftFacing = true;
                    tController.PlayAnimation("RunL", 0);
                }

                else
                {
                    tController.LeftFacing = false;
                    tController.PlayAnimation("RunR", 0);
                }
            }
        }

        #endregion
    }
}
