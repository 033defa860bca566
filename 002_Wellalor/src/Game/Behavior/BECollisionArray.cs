/*
 * Keeps an array of rectangles addressed by index and persists it as a property-stream list of
 * four-integer values. Initialize or Load must supply the array before getCollisionBox or Save is
 * used.
 */
using System;
using System.Collections.Generic;
using Wellalor.Data;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// This component is designed to store an array of rectangles inside it that can be accessed by 
    /// index. It is intended that objects that have multiple collision boxes such as wellalor will be able 
    /// to switch between the boxes by index number very fast.
    /// </summary>
    class BECollisionArray : IBehavior
    {
        public static readonly string TypeCode = "BECollisionArray";
        private Rectangle[] collisionBoxes;

        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        /// <summary>
        /// Any index outside 0 to Length - 1 yields Rectangle.Empty instead of throwing; with three
        /// boxes, both -1 and 3 return Empty.
        /// </summary>
        public Rectangle getCollisionBox(int currentBox)
        {
            if ((currentBox > -1) && (currentBox < collisionBoxes.Length))
                return collisionBoxes[currentBox];
            else
                return Rectangle.Empty;
        }

        public BECollisionArray(CGameObject tempObj)
            : base(tempObj)
        {
        }

        public void Initialize(Rectangle[] tempArray)
        {
            collisionBoxes = tempArray;
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_List("CollisionBoxList", collisionBoxes.Length);
            for (int i = 0; i < collisionBoxes.Length; i++)
            {
                // Each box is written as X, Y, Width, Height in that order, which Load reads back
                // as X, Y, Z, W.
                PropertyStream.Save_SInt32x4("CollisionBox", new int4(collisionBoxes[i].X, collisionBoxes[i].Y, collisionBoxes[i].Width, collisionBoxes[i].Height));
            }
            PropertyStream.Save_List_Done();
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Properties other than the box list are read and skipped.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("CollisionBoxList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    // The array is rebuilt at the stored count, so a second box list in the stream
                    // would replace the first.
                    uint tempCount = PropertyStream.GetListCount();
                    collisionBoxes = new Rectangle[tempCount];
                    for (uint i = 0; i < tempCount; i++)
                    {
                        // Each element must follow directly as a SInt32x4 property; the asserts
                        // check this only in debug builds.
                        bool loaded = PropertyStream.Load();
                        System.Diagnostics.Debug.Assert(loaded);
                        System.Diagnostics.Debug.Assert(PropertyStream.GetPropertyType() == PropertyType.SInt32x4);
                        collisionBoxes[i] = new Rectangle(PropertyStream.Value_SInt32x4.X, PropertyStream.Value_SInt32x4.Y, PropertyStream.Value_SInt32x4.Z, PropertyStream.Value_SInt32x4.W);
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }
    }
}
