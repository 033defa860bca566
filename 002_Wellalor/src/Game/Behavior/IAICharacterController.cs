using System;

using Microsoft.Xna.Framework;

using Wellalor.Game.AI_Modules;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Base of the AI controllers that drive a BECharacter: the modules fill in the movement for
    /// the frame, and the controller turns it into velocity, facing and idle animations.
    /// </summary>
    public class IAICharacterController : IAIController
    {
        #region Members

        protected BECharacter _CharacterBehavior;
        protected Rectangle[] _CollisionBoxes = new Rectangle[2];

        protected Vector2 _MovementVector = Vector2.Zero;
        protected float _MoveSpeed = 5.0f;

        protected bool _LeftFacing = true;
        protected bool _MoveOverride = false;
        protected bool _IsAssaulting = false;

        #endregion

        public IAICharacterController(CGameObject GameObject)
            : base(GameObject)
        {
        }

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public BECharacter CharacterBehavior { get { return _CharacterBehavior; } }

        /// <summary>
        /// The first AIMSensor in the module list; it is updated before the other modules.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public AIMSensor SensorModule { get { return _SensorModule; } }

        /// <summary>
        /// [0] is the collision box the character started with, [1] the working box that melee
        /// modules widen and restore.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Rectangle[] CollisionBoxes { get { return _CollisionBoxes; } }

        /// <summary>
        /// Cleared at the start of every update; the modules add to it and the controller turns
        /// it into velocity once they have all run.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Vector2 MovementVector { get { return _MovementVector; } set { _MovementVector = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool MoveOverride { get { return _MoveOverride; } set { _MoveOverride = value; } }

        [System.ComponentModel.Browsable(false)]
        public float MoveSpeed { get { return _MoveSpeed; } set { _MoveSpeed = value; } }

        [System.ComponentModel.Description("The direction the character faces when it starts.")]
        public bool LeftFacing { get { return _LeftFacing; } set { _LeftFacing = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool IsAssaulting { get { return _IsAssaulting; } set { _IsAssaulting = value; } }

        #endregion

        #region Animation and Movement

        public void PlayAnimation(string AnimationID, int LoopCount)
        {
            _CharacterBehavior.PlayAnimation(AnimationID, LoopCount);
        }

        public string GetCurrentAnimationID()
        {
            return _CharacterBehavior.GetCurrentlyPlayingAnimationID();
        }

        /// <summary>
        /// Lets the character step up onto stairs this frame.
        /// </summary>
        public void SetUpwardsMove()
        {
            _CharacterBehavior.TryToMountStairs = true;
        }

        /// <summary>
        /// Clears what the modules fill in each frame, before they run.
        /// </summary>
        protected void _ClearMovement()
        {
            _MovementVector = Vector2.Zero;
            _MoveOverride = false;
            _CharacterBehavior.TryToDrop = false;
            _CharacterBehavior.TryToMountStairs = false;
        }

        /// <summary>
        /// Once the modules have run: X velocity always comes from them, Y only when one asked
        /// for it or when AlwaysSetY holds. Idle then only replaces idle, run or no animation, so
        /// attacks and jumps play out.
        /// </summary>
        protected void _ApplyMovement(bool AlwaysSetY)
        {
            _GameObject.Velocity.X = _MovementVector.X;
            if (_MovementVector.Y != 0.0f || AlwaysSetY)
            {
                _GameObject.Velocity.Y = _MovementVector.Y;
            }

            if (_MovementVector.X < 0.0f) _LeftFacing = true;
            else if (_MovementVector.X > 0.0f) _LeftFacing = false;

            string CurrentAnimation = GetCurrentAnimationID();
            if (_MovementVector.X == 0.0f &&
                (CurrentAnimation == "IdleL" || CurrentAnimation == "IdleR" ||
                CurrentAnimation == "RunL" || CurrentAnimation == "RunR" ||
                CurrentAnimation == null))
            {
                PlayAnimation(_LeftFacing ? "IdleL" : "IdleR", 0);
            }
        }

        #endregion
    }
}
