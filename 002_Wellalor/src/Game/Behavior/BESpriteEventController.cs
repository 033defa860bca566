using System;

using Microsoft.Xna.Framework;

using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Plays a one-shot animation on the sprite sheet of its object when an AI module calls for
    /// it: columns 0 to FrameCount - 1 of Row. In between it holds the sheet on the row's first
    /// frame.
    /// </summary>
    public class BESpriteEventController : IBehavior
    {
        public static readonly string TypeCode = "BESpriteEventController";
        public override string GetInstanceTypeCode() { return TypeCode; }

        private int _Row = 0;
        private int _FrameCount = 1;

        private BESprite _Sprite;

        public BESpriteEventController(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            _Sprite = _GameObject.FindBehavior(BESprite.TypeCode) as BESprite;
        }

        public override void Update(GameTime gameTime)
        {
            if (_Sprite != null && !_Sprite.PlayingSequence && !_Sprite.NewSeq)
            {
                _Sprite.NextFrame = new int2(0, _Row);
            }
        }

        /// <summary>
        /// Starts the animation from its first frame.
        /// </summary>
        public void CallForAnimation()
        {
            if (_Sprite == null)
                return;

            int[] Frames = new int[_FrameCount];
            for (int i = 0; i < _FrameCount; i++)
                Frames[i] = i;
            _Sprite.StartSequence(_Row, Frames);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("Row", _Row);
            PropertyStream.Save_SInt32("FrameCount", _FrameCount);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Row", PropertyType.SInt32)) _Row = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("FrameCount", PropertyType.SInt32)) _FrameCount = PropertyStream.Value_SInt32;
            }
        }
    }
}
