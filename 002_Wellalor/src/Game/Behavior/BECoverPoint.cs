/*
 * Marks a game object as a cover point with two flags, LeftCover and RightCover. On Start it sets
 * the owning object's collision type to Character. Save writes the flags to a property stream and
 * Load reads them back.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Data;
using Wellalor.Graphics;


namespace Wellalor.Game.Behavior
{
    class BECoverPoint : IBehavior
    {
        public override string GetInstanceTypeCode() { return TypeCode; }
        


		public bool LeftCover { get { return _LeftCover; } set { _LeftCover = value; } }
		public bool RightCover { get { return _RightCover; } set { _RightCover = value; } }

        public static readonly string TypeCode = "BECoverPoint";

        private bool _LeftCover = false;
        private bool _RightCover = false;



        public BECoverPoint(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            _GameObject.CollisionType = ECollisionType.Character;
        }

        public override void Save(CPropertyStream PropertyStream)
        {
			// Each flag is stored as a signed 32-bit 1 or 0, and Save_Done then closes this
			// behavior's property block.
			PropertyStream.Save_SInt32("LeftCover", _LeftCover ? 1 : 0);
			PropertyStream.Save_SInt32("RightCover", _RightCover ? 1 : 0);
			PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load() == true)
            {
                // Any nonzero value reads as true. A property whose name or type doesn't match is
                // skipped, and a flag missing from the stream keeps its current value, which is
                // false on a new instance.
                if (PropertyStream.Check("LeftCover", PropertyType.SInt32)) _LeftCover = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("RightCover", PropertyType.SInt32)) _RightCover = (PropertyStream.Value_SInt32 != 0);
            }
        }
    }
}
