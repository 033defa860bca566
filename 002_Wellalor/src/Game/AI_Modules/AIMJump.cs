/*
 * Runs an enemy jump as a per-frame vertical velocity ramp. OnCollide starts a jump when the enemy
 * touches an object named "EnemyJump" and the cooldown has run out. Update then drives the
 * controller's vertical movement until the jump ends. In pursuit mode a jump needs the player to
 * be well above and horizontally close; otherwise it needs the controller to be panicked. Save and
 * Load persist only the tunable settings, not the jump in progress.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;

namespace Wellalor.Game.AI_Modules
{
    public class AIMJump : IAIModule
    {
        public static readonly string TypeCode = 
            "AIMJump";
        public override string GetInstanceTypeCode()
        { return TypeCode; }

        /// <summary>
        /// True from a jump's start until its velocity passes zero; while set, OnCollide starts no
        /// new jump.
        /// </summary>
        private bool _IsJumping; 
        private bool _ReadyToJump;
        private bool _PursuitJump;
        private bool _BackFlipJump;
        
        private float _JumpDelay;
        private Vector2 _JumpVector;
        /// <summary>
        /// Current vertical velocity of a jump: copied from _JumpVector at start, then raised by 1
        /// each Update.
        /// </summary>
        private Vector2 _TempVector;
        
        public override void Save(CPropertyStream PropertyStream)
        {
            // Booleans are written as 1 or 0; _IsJumping, _TempVector and _JumpTimer are not
            // saved, so a loaded module starts idle.
            PropertyStream.Save_Float32x2("JumpVector", new float2(_JumpVector.X, _JumpVector.Y));
            PropertyStream.Save_Float32("JumpDelay", _JumpDelay);

            PropertyStream.Save_Float32("JumpRange", _JumpRange);
            PropertyStream.Save_Float32("JumpHeight", _JumpHeight);

            PropertyStream.Save_SInt32("PursuitJump", _PursuitJump ? 1 : 0);
            PropertyStream.Save_SInt32("BackFlipJump", _BackFlipJump ? 1 : 0);

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Each property is matched by both name and type; anything unmatched is skipped, and
            // absent properties keep their current values. Any nonzero SInt32 reads as true.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("JumpVector", PropertyType.Float32x2))
                    _JumpVector = PropertyStream.Value_Float32x2.AsVector2();

                else if (PropertyStream.Check("JumpDelay", PropertyType.Float32))
                    _JumpDelay = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("JumpRange", PropertyType.Float32))
                    _JumpRange = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("JumpHeight", PropertyType.Float32))
                    _JumpHeight = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("PursuitJump", PropertyType.SInt32))
                    _PursuitJump = PropertyStream.Value_SInt32 == 0 ? false : true;

                else if (PropertyStream.Check("BackFlipJump", PropertyType.SInt32))
                    _BackFlipJump = PropertyStream.Value_SInt32 == 0 ? false : true;
            }
        }

        /// <summary>
        /// Cooldown in milliseconds, set to _JumpDelay when a jump starts; a new jump needs it at
        /// zero or below.
        /// </summary>
        private float _JumpTimer = 0.0f;
        /* Contructors */
        public AIMJump()
        {
            // OnCollide only acts when the controller's Active flag equals this value.
            activeType = true;
            _TempVector = Vector2.Zero;
            _IsJumping = false;
        }

        /* Accessors */
        public Vector2 JumpVector
        {
            get { return _JumpVector; }
            set { _JumpVector = value; }
        }

        public bool PursuitJump
        {
            get { return _PursuitJump; }
            set { _PursuitJump = value; }
        }

        public bool BackFlipJump
        {
            get { return _BackFlipJump; }
            set { _BackFlipJump = value; }
        }

        public float JumpDelay
        {
            get { return _JumpDelay; }
            set { _JumpDelay = value; }
        }

        private float _JumpRange = 200f;
        private float _JumpHeight = 150f;

        public float JumpRange
        {
            get { return _JumpRange; }
            set { _JumpRange = value; }
        }

        public float JumpHeight
        {
            get { return _JumpHeight; }
            set { _JumpHeight = value; }
        }
        
        /* Methods */
        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if (_IsJumping)
            {
                Vector2 temp = tController.MovementVector;
                // Only Y is replaced, so the controller's horizontal movement carries on through
                // the jump.
                temp.Y = _TempVector.Y;
                tController.MovementVector = temp;
                // The step is 1 per Update whatever the frame time. With a JumpVector.Y of -10,
                // movement Y goes -10, -9, … 0, and the jump ends on the 11th Update.
                _TempVector.Y += 1f;

                if (_BackFlipJump)
                {
                    // Spins by a fixed step per Update, e.g. -36 degrees when JumpVector.Y is -10.
                    tController.GameObject.Rotation += 360f / _JumpVector.Y;
                }

                // A zero or positive starting Y ends the jump on its first Update.
                if (_TempVector.Y > 0)
                {
                    _IsJumping = false;
                    tController.Jumping = false;

                    if (_BackFlipJump)
                    {
                        // Landing clears the spin and turns the enemy to face the other way.
                        tController.GameObject.Rotation = 0;
                        tController.LeftFacing = (!tController.LeftFacing);
                    }
                }
            }
            // ElapsedGameTime.Milliseconds is the milliseconds part of the frame's TimeSpan.
            if (_JumpTimer > 0)
                _JumpTimer -= gameTime.ElapsedGameTime.Milliseconds;
        }

        public override void OnCollide(CGameObject collideObject, BEEnemyController tController)
        {
            // Requires a matching Active flag, no jump already running, an "EnemyJump" trigger and
            // an expired cooldown.
            if (tController.Active == activeType && _IsJumping == false
                && collideObject.Name == "EnemyJump" && _JumpTimer <= 0f)
            {
                if (_PursuitJump)
                {
                    // A smaller Y counts as higher. With the enemy at Y 500 and JumpHeight 150,
                    // the player must be above Y 350 and less than JumpRange away in X.
                    if (Globals.PlayerGameObject.LocationWorld.Y < tController.GameObject.LocationWorld.Y - JumpHeight 
                        && Math.Abs(Globals.PlayerGameObject.LocationWorld.X - tController.GameObject.LocationWorld.X)
                        < _JumpRange)
                    {
                        _IsJumping = true;
                        _TempVector = _JumpVector;
                        tController.Jumping = true;
                        if (tController.LeftFacing)
                            tController.PlayAnimation("JumpL", 1);
                        else
                            tController.PlayAnimation("JumpR", 1);
                        _JumpTimer = _JumpDelay;
                        tController.CharacterBehavior.PlayJumpingSEffect();
                    }
                }
                else if (tController.Panicked)
                {
                    // Without pursuit mode, the trigger only makes a panicked enemy jump.
                    _IsJumping = true;
                    _TempVector = _JumpVector;
                    tController.Jumping = true;
                    if (tController.LeftFacing)
                        tController.PlayAnimation("JumpL", 1);
                    else
                        tController.PlayAnimation("JumpR", 1);
                    _JumpTimer = _JumpDelay;
                    tController.CharacterBehavior.PlayJumpingSEffect();
                }
            }
        }
    }
}
