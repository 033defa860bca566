/*
 * Turns its game object into an obstructing collider. When CanHavePassengers is set, it also drags
 * attached characters along by the object's per-frame velocity. Characters must be registered with
 * AddAttachedCharacter again every frame before Update runs, because Update applies the movement
 * and then empties the list. Both settings are saved and loaded as 32-bit integers.
 */
using Wellalor.Data;
using Wellalor.Game.Behavior;

using System;
using System.Collections.Generic;
using System.ComponentModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

using Wellalor.Graphics;


namespace Wellalor.Game.Behavior
{
    // Makes the object a solid obstructor that can optionally carry characters standing on it.
    public class BEObstructing : IBehavior
    {
        public static readonly string TypeCode = "BEObstructing";

        private List<BECharacter> _AttachedCharacters;

        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region Behavior Parameters

        [Description("Set this to true if this platform will carry passengers, such as if it will function as an elevator.")]
		public bool CanHavePassengers { get { return _CanHavePassengers; } set { _CanHavePassengers = value; } } private bool _CanHavePassengers = false;
		/// <summary>
		/// Amount trimmed from the top of the collision box in Start; the bottom edge stays where
		/// it was.
		/// </summary>
		public int HeightOffset {get{return _HeightOffset;} set{_HeightOffset = value;}} private int _HeightOffset = 0;

        #endregion

        // Actual Implementation
        public BEObstructing(CGameObject tempObj)
            : base(tempObj)
        {
         }

        public override void Start()
        {
            // Example: Y 100, Height 50 and HeightOffset 10 give Y 110 and Height 40, with the
            // bottom still at 150. A negative offset raises the top instead.
            _GameObject.CollisionType = ECollisionType.Obstructor;
			_GameObject.CollisionBox.Y += _HeightOffset;
			_GameObject.CollisionBox.Height -= _HeightOffset;
        }

        public override void Update(GameTime gameTime)
        {
            // Velocity is a one-frame displacement: it is added to Location once and then zeroed.
            // Whatever moves the platform must set it again each frame.
            if (_GameObject.Velocity != Vector2.Zero)
            {
                _GameObject.Location += _GameObject.Velocity;

                if (_AttachedCharacters != null)
                {
                    for (int i = 0; i < _AttachedCharacters.Count; i++)
                    {
                        // Passengers receive the same displacement as the platform. A character
                        // added twice in one frame is moved twice, since the list keeps
                        // duplicates.
                        _AttachedCharacters[i].GameObject.Location += _GameObject.Velocity;
                    }
                }
                
                _GameObject.Velocity = Vector2.Zero;
            }

            if (_AttachedCharacters!= null)
            {
               // Cleared every frame whether or not anything moved, so a character that is not
               // added again is no longer carried.
               _AttachedCharacters.Clear();
            }

            _GameObject.Velocity = Vector2.Zero;
        }

        public void AddAttachedCharacter(BECharacter CharacterBehavior)
        {
            // Ignored when passengers are off. The list is created on the first accepted
            // character.
            if (!CanHavePassengers) 
                return;

            if (_AttachedCharacters == null)
            {
                _AttachedCharacters = new List<BECharacter>();
            }

            _AttachedCharacters.Add(CharacterBehavior);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            // The bool is stored as 1 or 0, and Load treats any nonzero value as true.
            PropertyStream.Save_SInt32("CanHavePassengers", _CanHavePassengers ? 1 : 0);
            PropertyStream.Save_SInt32("HeightOffset", _HeightOffset);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Entries with other names or types fall through both checks and are skipped.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("CanHavePassengers", PropertyType.SInt32))
                    _CanHavePassengers = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("HeightOffset", PropertyType.SInt32))
                    _HeightOffset = PropertyStream.Value_SInt32;
            }
        }
    }
}
