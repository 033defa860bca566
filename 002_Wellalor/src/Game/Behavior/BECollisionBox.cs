/*
 * Editor-settable behavior that gives its game object a fixed collision rectangle. The rectangle
 * is stored locally, copied onto the object's CollisionBox both when edited and at Start, and
 * persisted as four integers.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    class BECollisionBox : IBehavior
    {
        public static readonly string TypeCode = "BECollisionBox";
        public override string GetInstanceTypeCode() { return TypeCode; }


        #region Editor Code


        Rectangle _Area;

        [Description("Collision box for this game object.")]
        public Rectangle Area
        {
            get { return _Area; }
            // Editing the area updates the game object's collision box immediately, not just the
            // stored field.
            set
            {
                _Area = value;
                _GameObject.CollisionBox = _Area;
            }
        }

        #endregion Editor Code



        public BECollisionBox(CGameObject GameObject)
            : base(GameObject)
        {
        }

        /// <summary>
        /// Load fills only _Area, so Start copies it to the game object.
        /// </summary>
        public override void Start()
        {
            _GameObject.CollisionBox = _Area;
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            // Stored as X, Y, Width, Height in one SInt32x4; Load reads Z back as Width and W as
            // Height.
            PropertyStream.Save_SInt32x4("Area", new int4(_Area.X, _Area.Y, _Area.Width, _Area.Height));
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load() == true)
            {
                if (PropertyStream.Check("Area", PropertyType.SInt32x4)) { _Area = new Rectangle(PropertyStream.Value_SInt32x4.X, PropertyStream.Value_SInt32x4.Y, PropertyStream.Value_SInt32x4.Z, PropertyStream.Value_SInt32x4.W); }
            }
        }
    }
}
