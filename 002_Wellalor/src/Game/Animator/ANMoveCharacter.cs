using System;
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;
using Wellalor.Game.Database;

namespace Wellalor.Game.Animator
{
    class ANMoveCharacter : IAnimator
    {
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region Behaviors_To_Cache
        BECharacter _CharacterBehavior = null;
        BEAdditionalAnimation _AdditionalAnimationBehavior = null; 
        BETargetingSystem _TargetingSystemBehavior = null;
        BEPlayerController _PlayerControllerBehavior = null;
        #endregion

        public float DestinationX = 0f;
        public float MoveSpeed = 5f;
        public string AnimationName = "";
        public bool TryToMountStairs = false;

        bool _Start = true;
        float _Direction = 0f;

        #region Constructors
        public ANMoveCharacter(CGameObject GameObject) : base(GameObject)
        {
#if DEBUG
            System.Diagnostics.Debug.Assert(false, "You should use the next constructor for move character.");
#endif
        }

        public ANMoveCharacter(CGameObject GameObject, float DestinationX, string AnimationName, bool TryToMountStairs, float MoveSpeed)
            : base(GameObject)
        {
            _CharacterBehavior = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            _AdditionalAnimationBehavior = GameObject.FindBehavior(BEAdditionalAnimation.TypeCode) as BEAdditionalAnimation;
            _TargetingSystemBehavior = GameObject.FindBehavior(BETargetingSystem.TypeCode) as BETargetingSystem;
            _PlayerControllerBehavior = GameObject.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;

            if (MoveSpeed <= 0.01f)
            {
                MoveSpeed = 5f;
            }

            this.DestinationX = DestinationX;
            this.MoveSpeed = MoveSpeed;
            this.AnimationName = AnimationName;
            this.TryToMountStairs = TryToMountStairs;
            _Direction = 0f;
        }
        #endregion

        public override bool Update(GameTime GameTime)
        {
            if (_CharacterBehavior == null) return true;

            if (_Start)
            {
                _Start = false;
                if (GameObject.LocationWorld.X == DestinationX)
                {
                    return true;
                }
                else if (GameObject.LocationWorld.X < DestinationX)
                {
                    AnimationName = AnimationName.Replace('*', 'R');

                    if (_TargetingSystemBehavior != null)
                    {
                        _TargetingSystemBehavior.LeftFacing = false;
                    }

                    if (_PlayerControllerBehavior != null)
                    {
                        _PlayerControllerBehavior.LeftFacing = false;
                    }

                    _Direction = 1f;
                }
                else if (GameObject.LocationWorld.X > DestinationX)
                {
                    AnimationName = AnimationName.Replace('*', 'L');

                    if (_TargetingSystemBehavior != null)
                    {
                        _TargetingSystemBehavior.LeftFacing = true;
                    }

                    if (_PlayerControllerBehavior != null)
                    {
                        _PlayerControllerBehavior.LeftFacing = true;
                    }

                    _Direction = -1f;
                }

                if (MoveSpeed < 0f)
                {
                    if (_CharacterBehavior.CharacterEntry != null)
                    {
                        CAnimationSequence AnimationSequence = _CharacterBehavior.CharacterEntry.FindAnimationWithID(AnimationName);
                        if (AnimationSequence != null)
                        {
                            MoveSpeed = AnimationSequence.MoveSpeedX;

                            if (MoveSpeed <= 0f)
                            {
                                MoveSpeed = 5f;
                            }
                        }
                    }
                }
            }
            
            GameObject.Velocity.X = MoveSpeed * _Direction;
            _CharacterBehavior.PlayAnimationSolo(AnimationName, 0);
            _CharacterBehavior.Update(GameTime);

            if (_AdditionalAnimationBehavior != null)
            {
                _AdditionalAnimationBehavior.Update(GameTime);
            }

            if (_Direction < 0f && GameObject.LocationWorld.X <= DestinationX)
            {
                GameObject.Velocity.X = 0f;
                return true;
            }
            else if (_Direction > 0f && GameObject.LocationWorld.X >= DestinationX)
            {
                GameObject.Velocity.X = 0f;
                return true;
            }

            return false;
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("DestinationX", DestinationX);
            PropertyStream.Save_Float32("MoveSpeed", MoveSpeed);
            PropertyStream.Save_String("AnimationName", AnimationName);
            PropertyStream.Save_SInt32("TryToMountStairs", TryToMountStairs ? 1 : 0);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("DestinationX", PropertyType.Float32)) DestinationX = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("MoveSpeed", PropertyType.Float32)) MoveSpeed = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("AnimationName", PropertyType.String)) AnimationName = PropertyStream.Value_String;
                else if (PropertyStream.Check("TryToMountStairs", PropertyType.SInt32)) TryToMountStairs = PropertyStream.Value_SInt32 != 0;
            }
        }

        public static readonly string TypeCode = "ANMoveCharacter";
    }
}
