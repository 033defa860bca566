using System;
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;
using Wellalor.Data;

namespace Wellalor.Game.Animator
{
    /// <summary>
    /// Plays AnimationName on a character. With SpecialAnimationType 0 it plays once and the
    /// animator ends when it ends, holding the last frame; any other value starts it looping and
    /// ends the animator at once.
    /// </summary>
    class ANAnimateCharacter : IAnimator
    {
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        BECharacter _CharacterBehavior = null;
        BEAdditionalAnimation _AdditionalAnimationBehavior = null;

        public string AnimationName = "";
        public int SpecialAnimationType = 0;

        bool _Start = true;

        public ANAnimateCharacter(CGameObject GameObject) : base(GameObject)
        {
        }

        public ANAnimateCharacter(CGameObject GameObject, string AnimationName, int SpecialAnimationType)
            : base(GameObject)
        {
            this.AnimationName = AnimationName;
            this.SpecialAnimationType = SpecialAnimationType;
        }

        public override bool Update(GameTime GameTime)
        {
            if (_Start)
            {
                _Start = false;
                _CharacterBehavior = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
                _AdditionalAnimationBehavior = GameObject.FindBehavior(BEAdditionalAnimation.TypeCode) as BEAdditionalAnimation;
                if (_CharacterBehavior == null) return true;

                // A loop count of 1 plays once, 0 loops. PlayAnimationSolo leaves an animation that
                // is already current as it is, so the sprite is restarted as well.
                int LoopCount = (SpecialAnimationType == 0) ? 1 : 0;
                _CharacterBehavior.PlayAnimationSolo(AnimationName, LoopCount);
                _CharacterBehavior.Sprite.PlaySequence(AnimationName, LoopCount);

                if (SpecialAnimationType != 0) return true;
            }
            if (_CharacterBehavior == null) return true;

            _CharacterBehavior.Update(GameTime);

            if (_AdditionalAnimationBehavior != null)
            {
                _AdditionalAnimationBehavior.Update(GameTime);
            }

            // The sprite reports no sequence once the last loop ends, and keeps its old one when
            // the character has no such animation.
            return _CharacterBehavior.GetCurrentlyPlayingAnimationID() != AnimationName;
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("AnimationName", AnimationName);
            PropertyStream.Save_SInt32("SpecialAnimationType", SpecialAnimationType);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("AnimationName", PropertyType.String)) AnimationName = PropertyStream.Value_String;
                else if (PropertyStream.Check("SpecialAnimationType", PropertyType.SInt32)) SpecialAnimationType = PropertyStream.Value_SInt32;
            }
        }

        public static readonly string TypeCode = "ANAnimateCharacter";
    }
}
