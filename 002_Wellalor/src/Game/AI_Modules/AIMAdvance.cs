/*
 * Drives an enemy or NPC controller sideways toward a target until it is within a set horizontal
 * gap, then holds it there. Each Update chooses the target, adds MoveSpeed to the controller's
 * MovementVector unless a teammate already stands near the stopping spot, and starts a run
 * animation. For enemies, Update also asks the character to drop when the target is well below.
 * When the target is well above, it picks an object named "AdvanceUpPoint" to walk to, and that
 * choice persists in _CurrentDestination across frames. OnCollide feeds into the next Update
 * through PushVector and by clearing the destination, and the tuning values round-trip through
 * Save and Load.
 */
using System;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.AI_Modules
{
    public class AIMAdvance : IAIModule
    {
        public static readonly string TypeCode = "AIMAdvance";

        /// <summary>
        /// Horizontal gap in world units the module tries to keep from the target. Advancing stops
        /// once the absolute X difference is at most this value, and the drop and climb checks in
        /// the enemy Update apply only strictly inside it.
        /// </summary>
        private float _AdvanceToDistance = 0f;
        /// <summary>
        /// Chosen in each Update: the sensor's current target wins, and the player object is used
        /// only when nothing was set before. It is kept across frames, so the last sensor target
        /// remains after the sensor reports none.
        /// </summary>
        private CGameObject _Target = null;
        /// <summary>
        /// An "AdvanceUpPoint" object being walked to. While it is non-null, the enemy Update only
        /// steers toward its X. It is cleared when the target is no longer far enough above, or by
        /// OnCollide.
        /// </summary>
        private CGameObject _CurrentDestination = null;

        /// <summary>
        /// Sideways shove gathered in OnCollide from teammates touching a standing enemy. The next
        /// Update replaces MovementVector with it and resets it to zero, and while it is non-zero
        /// the advance branches are skipped.
        /// </summary>
        private Vector2 PushVector;
        /// <summary>
        /// How far the target's Y must exceed this character's Y before a drop is tried. For
        /// example, with own Y 200, target Y 350 and a value of 100, 350 − 100 ≥ 200, so a drop is
        /// tried.
        /// </summary>
        private float _YDropDistance = 100;
        /// <summary>
        /// Milliseconds left before a new drop may start. It is counted down on every enemy Update
        /// and set to DropLimit + 50 when a drop starts.
        /// </summary>
        private float _DropTimer = 0;
        /// <summary>
        /// Pause in milliseconds between drop windows; the extra 50 added to the timer makes each
        /// window short (see the drop step in the enemy Update).
        /// </summary>
        private float _DropLimit = 500f;

        /// <summary>
        /// Vertical gap that counts as "target above". Seeking an AdvanceUpPoint starts when target
        /// Y ≤ own Y − this value, and only points whose Y lies within this distance at or below
        /// own Y's upper bound are candidates. The same test ends the walk to a point.
        /// </summary>
        private float _YReachLimit = 100;

        /// <summary>
        /// When true, the enemy Update skips its rightward advance branch; the NPC Update ignores
        /// this flag.
        /// </summary>
        private bool _LeftOnly = false;
        /// <summary>
        /// When true, the enemy Update skips its leftward advance branch; the NPC Update ignores
        /// this flag.
        /// </summary>
        private bool _RightOnly = false;

        public AIMAdvance()
        {
            // Both Update overloads run their movement logic only while the controller's Active
            // flag equals this value, so this module acts while the controller is active.
            activeType = true;
        }

        #region Accessors

        public float AdvanceToDistance
        {
            get { return _AdvanceToDistance; }
            set { _AdvanceToDistance = value; }
        }

        public float YDropDistance
        {
            get { return _YDropDistance; }
            set { _YDropDistance = value; }
        }

        public float YReachLimit
        {
            get { return _YReachLimit; }
            set { _YReachLimit = value; }
        }

        public float DropLimit
        {
            get { return _DropLimit; }
            set { _DropLimit = value; }
        }

        public bool LeftOnly
        {
            get { return _LeftOnly; }
            set { _LeftOnly = value; }
        }

        public bool RightOnly
        {
            get { return _RightOnly; }
            set { _RightOnly = value; }
        }
        #endregion

        #region Interface
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        /// <summary>
        /// Writes the six tuning values. Booleans are stored as SInt32 1 or 0, and Load maps any
        /// non-zero value back to true. The target, destination, push vector and drop timer are not
        /// written.
        /// </summary>
        public override void Save(Wellalor.Data.CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("AdvanceToDistance", _AdvanceToDistance);
            PropertyStream.Save_Float32("YDropDistance", _YDropDistance);
            PropertyStream.Save_Float32("YReachLimit", _YReachLimit);
            PropertyStream.Save_Float32("DropLimit", _DropLimit);
            PropertyStream.Save_SInt32("LeftOnly", _LeftOnly ? 1 : 0);
            PropertyStream.Save_SInt32("RightOnly", _RightOnly ? 1 : 0);
            PropertyStream.Save_Done();
        }

        public override void Load(Wellalor.Data.CPropertyStream PropertyStream)
        {
            // Reads properties until the stream reports none left. Each property is matched by
            // name and type, unmatched ones are skipped, and any property absent from the stream
            // keeps its current value.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("AdvanceToDistance", Wellalor.Data.PropertyType.Float32))
                    _AdvanceToDistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("YDropDistance", Wellalor.Data.PropertyType.Float32))
                    _YDropDistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("YReachLimit", Wellalor.Data.PropertyType.Float32))
                    _YReachLimit = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DropLimit", Wellalor.Data.PropertyType.Float32))
                    _DropLimit = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("LeftOnly", Wellalor.Data.PropertyType.SInt32))
                    _LeftOnly = PropertyStream.Value_SInt32 != 0;
                else if (PropertyStream.Check("RightOnly", Wellalor.Data.PropertyType.SInt32))
                    _RightOnly = PropertyStream.Value_SInt32 != 0;
            }
        }

        /// <summary>
        /// Per-frame step for an enemy. The drop timer counts down even while the controller is
        /// inactive or panicked; everything after that needs an active, non-panicked controller.
        /// </summary>
        public override void Update(GameTime gameTime, Wellalor.Game.Behavior.BEEnemyController tController)
        {
            if (_Target == null) _Target = Globals.PlayerGameObject;
            if (tController.SensorModule.CurrentTarget != null) _Target = tController.SensorModule.CurrentTarget;

            // ElapsedGameTime.Milliseconds is the millisecond part of the frame time, so at 60
            // frames per second about 16 is subtracted on each call.
            if (_DropTimer > 0f)
                _DropTimer -= gameTime.ElapsedGameTime.Milliseconds;

            if (tController.Active == activeType && !tController.Panicked)
            {  
                
                // Destination mode: no push, jump or drop is handled here until the destination is
                // cleared.
                if(_CurrentDestination != null)
                {
                    // If I have a current point i'm trying to reach and I've climbed far enough, reset.
                    if (_Target.LocationWorld.Y >= tController.GameObject.LocationWorld.Y - _YReachLimit)
                    {
                        // The target is no longer at least YReachLimit above, so normal advancing
                        // resumes on the next frame.
                        _CurrentDestination = null;
                    }
                    else
                    {                      
                        // Advance towards my next destination point
                        if (_CurrentDestination.LocationWorld.X < tController.GameObject.LocationWorld.X)
                        {
                            // MoveSpeed is added onto whatever MovementVector already holds rather
                            // than replacing it. When the X values are equal, nothing is added.
                            Vector2 temp = new Vector2(-tController.MoveSpeed, 0);
                            tController.MovementVector += temp;
                            TriggerAnimation(tController);
                        }
                        else if (_CurrentDestination.LocationWorld.X > tController.GameObject.LocationWorld.X)
                        {
                            Vector2 temp = new Vector2(tController.MoveSpeed, 0);
                            tController.MovementVector += temp;
                            TriggerAnimation(tController);
                        }
                    }
                }
                else
                {
                    // I'm under my target, move towards it.
                    float distanceFromTarget = tController.GameObject.LocationWorld.X - _Target.LocationWorld.X;
                    // A positive distance means the target lies to the left, so the move is
                    // leftward. At exactly zero, neither branch runs.
                    if (distanceFromTarget > 0)
                    {
                        // Moves only when farther than AdvanceToDistance, no override is moving
                        // the character, no push is pending, and RightOnly is off.
                        if (distanceFromTarget > _AdvanceToDistance && !tController.MoveOverride && PushVector == Vector2.Zero && !_RightOnly)
                        {
                            // X of the spot where this advance would stop, which is
                            // AdvanceToDistance to the right of the target.
                            float possibleX = _Target.LocationWorld.X + _AdvanceToDistance;
                            // Copy of MovementVector with one step added. Its X is used below as
                            // the displacement to the next position, and it becomes MovementVector
                            // only if nothing blocks.
                            Vector2 checkVector = tController.MovementVector;
                            checkVector.X -= tController.MoveSpeed;

                            bool checkMove = true;

                            // Blocking test against every other enemy on the same team, comparing
                            // X spans only. The step is cancelled when that teammate overlaps the
                            // stop spot widened by 100 on each side, and also overlaps where this
                            // enemy would be after the step. For example, target X 1000 and
                            // AdvanceToDistance 200 give possibleX 1200. With both boxes spanning
                            // −20..20, a teammate at 1250 covers 1230..1270, which falls inside
                            // 1080..1320, so the step is cancelled once this enemy's next box
                            // would reach 1230.
                            foreach (CGameObject gOb in tController.GameObject.Scene.GameObjectList)
                            {
                                Behavior.BEEnemyController bs = gOb.FindBehavior(Behavior.BEEnemyController.TypeCode) as Behavior.BEEnemyController;
                                if (bs != null)
                                {
                                    // The inequality excludes this controller itself from the
                                    // scan.
                                    if (tController.CharacterBehavior.Team == bs.CharacterBehavior.Team && tController != bs)
                                    {
                                        // Wide test: the teammate is near the stop spot, using
                                        // this enemy's box with a 100-unit margin on each side.
                                        if (possibleX + tController.GameObject.CollisionBox.Right + 100 >= gOb.CollisionBox.Left + gOb.LocationWorld.X && possibleX + tController.GameObject.CollisionBox.Left - 100 <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                        {
                                            // Narrow test: the teammate overlaps this enemy's box
                                            // shifted by the whole movement X of the next step.
                                            if (tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Right + checkVector.X >= gOb.CollisionBox.Left + gOb.LocationWorld.X && tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Left + checkVector.X <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                            {
                                                checkMove = false;
                                            }
                                        }
                                    }
                                }
                            }

                            if (checkMove)
                            {
                                tController.MovementVector = checkVector;
                                TriggerAnimation(tController);
                            }

                        }
                    }
                    else if (distanceFromTarget < 0)
                    {
                        // Mirror of the leftward case: the target lies to the right, the stop spot
                        // is AdvanceToDistance left of it, and LeftOnly disables this branch.
                        if (distanceFromTarget < -_AdvanceToDistance && !tController.MoveOverride && PushVector == Vector2.Zero && !_LeftOnly)
                        {
                            float possibleX = _Target.LocationWorld.X - _AdvanceToDistance;
                            Vector2 checkVector = tController.MovementVector;
                            checkVector.X += tController.MoveSpeed;

                            bool checkMove = true;

                            foreach (CGameObject gOb in tController.GameObject.Scene.GameObjectList)
                            {
                                Behavior.BEEnemyController bs = gOb.FindBehavior(Behavior.BEEnemyController.TypeCode) as Behavior.BEEnemyController;
                                if (bs != null)
                                {
                                    if (tController.CharacterBehavior.Team == bs.CharacterBehavior.Team && tController != bs)
                                    {
                                        if (possibleX + tController.GameObject.CollisionBox.Right + 100 >= gOb.CollisionBox.Left + gOb.LocationWorld.X && possibleX + tController.GameObject.CollisionBox.Left - 100 <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                        {
                                            if (tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Right + checkVector.X >= gOb.CollisionBox.Left + gOb.LocationWorld.X && tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Left + checkVector.X <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                            {
                                                checkMove = false;
                                            }
                                        }
                                    }
                                }
                            }

                            if (checkMove)
                            {
                                tController.MovementVector = checkVector;
                                TriggerAnimation(tController);
                            }
                        }
                    }

                    // A pending push overrides any advance chosen above. It is then cleared, so it
                    // lasts one frame unless OnCollide adds more.
                    if(PushVector != Vector2.Zero)
                    {
                        tController.MovementVector = PushVector;
                        TriggerAnimation(tController);
                    }
                    
                    PushVector = Vector2.Zero;

                    // Jump up if under platform
                    if (tController.GameObject.LocationWorld.Y > _Target.LocationWorld.Y - 100f)
                    {
                        tController.SetUpwardsMove();
                    }

                    // If I'm close enough horizontally but too far above my target,
                    // drop down towards it.
                    if ( _Target.LocationWorld.Y - _YDropDistance >= tController.GameObject.LocationWorld.Y &&
                        ((distanceFromTarget > 0 && distanceFromTarget < _AdvanceToDistance) || (distanceFromTarget < 0 && distanceFromTarget > -_AdvanceToDistance)) )
                    {
                        // Drop window: a timer at or below 0 starts a drop and is set to DropLimit
                        // + 50. Drops then repeat while the timer stays above DropLimit, and stop
                        // until it counts down to zero. With DropLimit 500 and 16 ms frames, drops
                        // happen at 550, 534, 518 and 502, then wait from 486 down to 0.
                        if(_DropTimer <= 0 || _DropTimer > _DropLimit)
                        {
                            tController.CharacterBehavior.TryToDrop = true;
                            // The timer is reset only when it is below DropLimit, so an open
                            // window is not extended.
                            if (_DropTimer < _DropLimit)
                                _DropTimer = _DropLimit + 50f;
                        }
                    }

                    // If I'm close enough horizontally but my target is above me,
                    // and there is an AdvanceUpPoint within YReachLimit
                    // go towards it.
                    if (_Target.LocationWorld.Y <= tController.GameObject.LocationWorld.Y - _YReachLimit &&
                        ((distanceFromTarget > 0 && distanceFromTarget < _AdvanceToDistance) || (distanceFromTarget < 0 && distanceFromTarget > -_AdvanceToDistance)) )
                    {
                        // Among objects named "AdvanceUpPoint" whose Y lies between own Y −
                        // YReachLimit and own Y, this picks the one nearest in X to this enemy; on
                        // a tie, the earlier one stays. For example, with own X 500, candidates at
                        // X 420 and 560 are 80 and 60 away, so 560 is chosen.
                        foreach (CGameObject g in tController.GameObject.Scene.GameObjectList)
                        {
                            if (g.Name == "AdvanceUpPoint")
                            {
                                if (g.LocationWorld.Y <= tController.GameObject.LocationWorld.Y && g.LocationWorld.Y >= tController.GameObject.LocationWorld.Y - _YReachLimit)
                                {
                                    if (_CurrentDestination != null)
                                    {
                                        float destDist = tController.GameObject.LocationWorld.X - _CurrentDestination.LocationWorld.X;
                                        float newDist = tController.GameObject.LocationWorld.X - g.LocationWorld.X;
                                        if (Math.Abs(newDist) < Math.Abs(destDist))
                                            _CurrentDestination = g;
                                    }
                                    else _CurrentDestination = g;
                                }
                                
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NPC version of the step. It uses the same target choice and blocked advance, checked
        /// against same-team NPC controllers. It has no panic check, no LeftOnly or RightOnly, no
        /// drop timer and no AdvanceUpPoint search.
        /// </summary>
        public override void Update(GameTime gameTime, Wellalor.Game.Behavior.BENPCController tController)
        {
            if (_Target == null) _Target = Globals.PlayerGameObject;
            if (tController.SensorModule.CurrentTarget != null) _Target = tController.SensorModule.CurrentTarget;

            if (tController.Active == activeType)
            {
                // I'm under my target, move towards it.
                float distanceFromTarget = tController.GameObject.LocationWorld.X - _Target.LocationWorld.X;
                if (distanceFromTarget > 0)
                {
                    if (distanceFromTarget > _AdvanceToDistance && !tController.MoveOverride && PushVector == Vector2.Zero)
                    {
                        float possibleX = _Target.LocationWorld.X + _AdvanceToDistance;
                        Vector2 checkVector = tController.MovementVector;
                        checkVector.X -= tController.MoveSpeed;

                        bool checkMove = true;

                        foreach (CGameObject gOb in tController.GameObject.Scene.GameObjectList)
                        {
                            Behavior.BENPCController bs = gOb.FindBehavior(Behavior.BENPCController.TypeCode) as Behavior.BENPCController;
                            if (bs != null)
                            {
                                if (tController.CharacterBehavior.Team == bs.CharacterBehavior.Team && tController != bs)
                                {
                                    if (possibleX + tController.GameObject.CollisionBox.Right + 100 >= gOb.CollisionBox.Left + gOb.LocationWorld.X && possibleX + tController.GameObject.CollisionBox.Left - 100 <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                    {
                                        if (tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Right + checkVector.X >= gOb.CollisionBox.Left + gOb.LocationWorld.X && tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Left + checkVector.X <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                        {
                                            checkMove = false;
                                        }
                                    }
                                }
                            }
                        }

                        if (checkMove)
                        {
                            tController.MovementVector = checkVector;
                            TriggerAnimation(tController);
                        }

                    }
                }
                else if (distanceFromTarget < 0)
                {
                    if (distanceFromTarget < -_AdvanceToDistance && !tController.MoveOverride && PushVector == Vector2.Zero)
                    {
                        float possibleX = _Target.LocationWorld.X - _AdvanceToDistance;
                        Vector2 checkVector = tController.MovementVector;
                        checkVector.X += tController.MoveSpeed;

                        bool checkMove = true;

                        foreach (CGameObject gOb in tController.GameObject.Scene.GameObjectList)
                        {
                            Behavior.BENPCController bs = gOb.FindBehavior(Behavior.BENPCController.TypeCode) as Behavior.BENPCController;
                            if (bs != null)
                            {
                                if (tController.CharacterBehavior.Team == bs.CharacterBehavior.Team && tController != bs)
                                {
                                    if (possibleX + tController.GameObject.CollisionBox.Right + 100 >= gOb.CollisionBox.Left + gOb.LocationWorld.X && possibleX + tController.GameObject.CollisionBox.Left - 100 <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                    {
                                        if (tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Right + checkVector.X >= gOb.CollisionBox.Left + gOb.LocationWorld.X && tController.GameObject.LocationWorld.X + tController.GameObject.CollisionBox.Left + checkVector.X <= gOb.CollisionBox.Right + gOb.LocationWorld.X)
                                        {
                                            checkMove = false;
                                        }
                                    }
                                }
                            }
                        }

                        if (checkMove)
                        {
                            tController.MovementVector = checkVector;
                            TriggerAnimation(tController);
                        }
                    }
                }

               if(PushVector != Vector2.Zero)
               {
                   tController.MovementVector = PushVector;
                   TriggerAnimation(tController);
               }

               PushVector = Vector2.Zero;

                // Jump up if under platform
                if (tController.GameObject.LocationWorld.Y > _Target.LocationWorld.Y - 100f)
                {
                    tController.SetUpwardsMove();
                }
            }
        }

        /// <summary>
        /// Called for each collision. A same-team character touching this enemy while it stands
        /// still (MovementVector zero) pushes it MoveSpeed away from that character's side, and
        /// several such contacts in one frame add up. The enemy's own object and its children are
        /// ignored.
        /// </summary>
        public override void OnCollide(CGameObject collideObject, Wellalor.Game.Behavior.BEEnemyController tController)
        {
            if (!tController.Active) return;

            Behavior.BECharacter bChar = collideObject.FindBehavior(Behavior.BECharacter.TypeCode) as Behavior.BECharacter;
            if (bChar != null)
            {
                if (collideObject != tController.GameObject && !tController.GameObject.ContainsChild(collideObject))
                {
                    if (bChar.Team == tController.CharacterBehavior.Team && tController.MovementVector == Vector2.Zero)
                    {
                        if (collideObject.LocationWorld.X < tController.GameObject.LocationWorld.X)
                        {
                            PushVector.X += tController.MoveSpeed;
                        }
                        else
                        {
                            PushVector.X -= tController.MoveSpeed;
                        }
                    }
                }
            }

            // Touching the destination ends the walk to it. Touching an obstructing object also
            // ends it when that object's top is at most own bottom − 10. For example, with own
            // bottom 300, a top of 295 keeps the destination and a top of 250 clears it.
            if (_CurrentDestination != null)
            {
                if (collideObject == _CurrentDestination)
                    _CurrentDestination = null;
                Behavior.BEObstructing bO = collideObject.FindBehavior(Behavior.BEObstructing.TypeCode) as Behavior.BEObstructing;
                if (bO != null) 
                {
                    if (!(collideObject.CollisionBoxWorld.Top > (tController.GameObject.CollisionBoxWorld.Bottom - 10)))
                        _CurrentDestination = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Switches to RunL or RunR by the sign of MovementVector.X, but only when the current
        /// animation is an idle or run one, or none. Other animations are left playing, and an X of
        /// zero changes nothing.
        /// </summary>
        private void TriggerAnimation(Behavior.BEEnemyController tController)
        {
            if (tController.MovementVector.X < 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR" ||
                tController.GetCurrentAnimationID() == null))
            {
                tController.PlayAnimation("RunL", 0);
            }

            if (tController.MovementVector.X > 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR" ||
                tController.GetCurrentAnimationID() == null))
            {
                tController.PlayAnimation("RunR", 0);
            }
        }

        /// <summary>
        /// Same as the enemy version, except that a null current animation does not start a run.
        /// </summary>
        private void TriggerAnimation(Behavior.BENPCController tController)
        {
            if (tController.MovementVector.X < 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR" ))
            {
                tController.PlayAnimation("RunL", 0);
            }

            if (tController.MovementVector.X > 0 &&
                (tController.GetCurrentAnimationID() == "IdleL" || tController.GetCurrentAnimationID() == "IdleR" ||
                tController.GetCurrentAnimationID() == "RunL" || tController.GetCurrentAnimationID() == "RunR" ))
            {
                tController.PlayAnimation("RunR", 0);
            }
        }

        private void SearchForNextMapPoint(CGameObject currentPoint)
        {
        }


    }
}
