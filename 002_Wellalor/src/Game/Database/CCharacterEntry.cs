/*
 * Describes one kind of character: its ID, collision size, combat and movement values, sound
 * effect names, a parasite attach offset and a list of animation sequences. Save writes each value
 * as a named, typed property, followed by an animation list whose items are flat property blocks.
 * Load accepts those properties in any order and ignores any it does not recognise. The database
 * file calls Save and Load for each entry on a shared stream, and uses ID as the dictionary key.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;

using Microsoft.Xna.Framework;

using Wellalor.Data;


namespace Wellalor.Game.Database
{
    /// <summary>
    /// The initial field values below are what a new entry starts with. Load only overwrites fields
    /// whose names it finds, so they are also what a new instance keeps when the stream lacks a
    /// property.
    /// </summary>
    [Serializable]
    public class CCharacterEntry
    {
        /// <summary>
        /// Nothing here enforces uniqueness. CCharacterDatabase lets a later entry with the same ID
        /// replace an earlier one in its dictionary.
        /// </summary>
        [Description("Unique ID used by the game to reference this character entry."),]
        public string ID { get { return _ID; } set { _ID = value; } }
        [Description("Size in pixels of the character's collision box. The character's collision box will center itself around the game object's location."),]
        public Vector2 CollisionSize { get { return _CollisionSize; } set { _CollisionSize = value; } }
		[Description("The Characters starting and max health when loaded")]
		public float MaxHealth { get { return _MaxHealth; } set { _MaxHealth = value; } }
		/// <summary>
		/// Neither the setter nor Load clamps this value, so any float read from the stream is kept
		/// as it is.
		/// </summary>
		[Description("The Characters armor precentage 0-1")]
		public float BaseArmor { get { return _BaseArmor; } set { _BaseArmor = value; } }
		[Description("The spawn origin of projectiles from the character")]
		public Vector2 FiringOrigin { get { return _FiringOrigin; } set { _FiringOrigin = value; } }
		[Description("The amount of damage it does during melee")]
		public float MeleeDamage { get { return _MeleeDamage; } set { _MeleeDamage = value; } }
		[Description("The Characters movement speed")]
		public float MoveSpeed { get { return _MoveSpeed; } set { _MoveSpeed = value; } }
		/// <summary>
		/// Stored as a signed 32-bit 1 or 0; on load any nonzero value reads as true.
		/// </summary>
		public bool CanBePoisoned { get { return _CanBePoisoned; } set { _CanBePoisoned = value; } }
		public float PostDeathFadeOut { get { return _PostDeathFadeOut; } set { _PostDeathFadeOut = value; } }
		/// <summary>
		/// Sound names come in triples, a base name plus variants 1 and 2, except IdleSFX and
		/// ExistSFX, which have one each. All of them start as null.
		/// </summary>
		public string RunningSFX { get { return _RunningSFX; } set { _RunningSFX = value; } }
		public string RunningSFX1 { get { return _RunningSFX1; } set { _RunningSFX1 = value; } }
		public string RunningSFX2 { get { return _RunningSFX2; } set { _RunningSFX2 = value; } }
		public string JumpingSFX { get { return _JumpingSFX; } set { _JumpingSFX = value; } }
		
		public string JumpingSFX1 { get { return _JumpingSFX1; } set { _JumpingSFX1 = value; } }
		public string JumpingSFX2 { get { return _JumpingSFX2; } set { _JumpingSFX2 = value; } }
        public string DamageReactSFX { get { return _DamageReactSFX; } set { _DamageReactSFX = value; } }
        public string DamageReactSFX1 { get { return _DamageReactSFX1; } set { _DamageReactSFX1 = value; } }
        public string DamageReactSFX2 { get { return _DamageReactSFX2; } set { _DamageReactSFX2 = value; } }
		public string DeathSFX { get { return _DeathSFX; } set { _DeathSFX = value; } }
		/// <summary>
		/// The Alt properties are saved under the keys "DeathSFX1" and "DeathSFX2". Save and Load
		/// must keep using the same keys, or these values will not survive a round trip.
		/// </summary>
		public string DeathSFXAlt1 { get { return _DeathSFXAlt1; } set { _DeathSFXAlt1 = value; } }
		public string DeathSFXAlt2 { get { return _DeathSFXAlt2; } set { _DeathSFXAlt2 = value; } }
		public string DeploySFX { get { return _DeploySFX; } set { _DeploySFX = value; } }
		public string DeploySFX1 { get { return _DeploySFX1; } set { _DeploySFX1 = value; } }
		public string DeploySFX2 { get { return _DeploySFX2; } set { _DeploySFX2 = value; } }
		public string AlertSFX { get { return _AlertSFX; } set { _AlertSFX = value; } }
		public string AlertSFX1 { get { return _AlertSFX1; } set { _AlertSFX1 = value; } }
		public string AlertSFX2 { get { return _AlertSFX2; } set { _AlertSFX2 = value; } }
		public string IdleSFX { get { return _IdleSFX; } set { _IdleSFX = value; } }
		public string AssaultSFX { get { return _AssaultSFX; } set { _AssaultSFX = value; } }
		public string AssaultSFX1 { get { return _AssaultSFX1; } set { _AssaultSFX1 = value; } }
		public string AssaultSFX2 { get { return _AssaultSFX2; } set { _AssaultSFX2 = value; } }
		public string ExistSFX { get { return _ExistSFX; } set { _ExistSFX = value; } }
		/// <summary>
		/// Saved and loaded under the key "ParasiteOffset", not the property name.
		/// </summary>
		public Vector2 ParasiteAttacheOffset { get { return _ParasiteAttacheOffset; } set { _ParasiteAttacheOffset = value; } }


        /// <summary>
        /// Get-only, so callers change the list in place. Load clears it before reading the saved
        /// sequences.
        /// </summary>
        [Description("List of animations for this character."),]
        public List<CAnimationSequence> AnimationSequenceList { get { return _AnimationSequenceList; } }


        private string _ID = "[New Character]";
        private Vector2 _CollisionSize = new Vector2(100.0f, 100.0f);
        private List<CAnimationSequence> _AnimationSequenceList = new List<CAnimationSequence>();

        private float _MaxHealth = 20.0f;
        private float _BaseArmor = 0.0f;
        private Vector2 _FiringOrigin = Vector2.Zero;
		private float _MeleeDamage = 1.0f;
		private float _MoveSpeed = 5.0f;
		private float _PostDeathFadeOut = 1000.0f;
		private bool _CanBePoisoned = true;

		private string _RunningSFX = null;
		private string _JumpingSFX = null;
		private string _DamageReactSFX = null;
        private string _DamageReactSFX1 = null;
        private string _DamageReactSFX2 = null;
		private string _DeathSFX = null;
		private string _DeploySFX = null;
		private string _AlertSFX = null;
		private string _IdleSFX = null;
		private string _AssaultSFX = null;
		private string _DeathSFXAlt1 = null;
		private string _DeathSFXAlt2 = null;
		private string _RunningSFX1 = null;
		private string _RunningSFX2 = null;
		private string _AlertSFX1 = null;
		private string _AlertSFX2 = null;
		private string _AssaultSFX1 = null;
		private string _AssaultSFX2 = null;
		private string _DeploySFX1 = null;
		private string _DeploySFX2 = null;
		private string _JumpingSFX1 = null;
		private string _JumpingSFX2 = null;
		private string _ExistSFX = null;

		private Vector2 _ParasiteAttacheOffset = Vector2.Zero;


        /// <summary>
        /// Scans the list in order, so with duplicate IDs the first match wins, and null means no
        /// match. The string == compares by value, and a null AnimationID matches a sequence whose
        /// ID is also null.
        /// </summary>
        public CAnimationSequence FindAnimationWithID(string AnimationID)
        {
            for (int i = 0; i < _AnimationSequenceList.Count; i++)
            {
                if (_AnimationSequenceList[i].ID == AnimationID)
                    return _AnimationSequenceList[i];
            }
                                
            return null;
        }


        /// <summary>
        /// Writes the scalar values first, then the animation list. Save_Done at the end closes
        /// this entry's block within the shared stream.
        /// </summary>
        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            PropertyStream.Save_String("ID", _ID);
            // Vector2 values are wrapped in float2 for the stream, and Load turns them back with
            // AsVector2.
            PropertyStream.Save_Float32x2("CollisionSize", new float2(_CollisionSize));
			PropertyStream.Save_Float32x2("FiringOrigin", new float2(_FiringOrigin));
			PropertyStream.Save_Float32x2("ParasiteOffset", new float2(_ParasiteAttacheOffset));
			PropertyStream.Save_Float32("MaxHealth", _MaxHealth);
			PropertyStream.Save_Float32("BaseArmor", _BaseArmor);
			PropertyStream.Save_Float32("MoveSpeed", _MoveSpeed);
            PropertyStream.Save_Float32("MeleeDamage", _MeleeDamage);
            PropertyStream.Save_Float32("PostDeathFadeOut", _PostDeathFadeOut);
			// The bool is written as 1 or 0 because it is stored as an integer property.
			PropertyStream.Save_SInt32("CanBePoisoned", _CanBePoisoned ? 1 : 0);

			PropertyStream.Save_String("RunningSFX", _RunningSFX);
			PropertyStream.Save_String("RunningSFX1", _RunningSFX1);
			PropertyStream.Save_String("RunningSFX2", _RunningSFX2);
			PropertyStream.Save_String("JumpingSFX", _JumpingSFX);
			PropertyStream.Save_String("JumpingSFX1", _JumpingSFX1);
			PropertyStream.Save_String("JumpingSFX2", _JumpingSFX2);
			PropertyStream.Save_String("DamageReactSFX", _DamageReactSFX);
			PropertyStream.Save_String("DamageReactSFX1", _DamageReactSFX1);
			PropertyStream.Save_String("DamageReactSFX2", _DamageReactSFX2);
			PropertyStream.Save_String("DeathSFX", _DeathSFX);
			PropertyStream.Save_String("DeathSFX1", _DeathSFXAlt1);
			PropertyStream.Save_String("DeathSFX2", _DeathSFXAlt2);
			PropertyStream.Save_String("DeploySFX", _DeploySFX);
			PropertyStream.Save_String("DeploySFX1", _DeploySFX1);
			PropertyStream.Save_String("DeploySFX2", _DeploySFX2);
			PropertyStream.Save_String("AlertSFX", _AlertSFX);
			PropertyStream.Save_String("AlertSFX1", _AlertSFX1);
			PropertyStream.Save_String("AlertSFX2", _AlertSFX2);
			PropertyStream.Save_String("IdleSFX", _IdleSFX);
			PropertyStream.Save_String("AssaultSFX", _AssaultSFX);
			PropertyStream.Save_String("AssaultSFX1", _AssaultSFX1);
			PropertyStream.Save_String("AssaultSFX2", _AssaultSFX2);
			PropertyStream.Save_String("ExistSFX", _ExistSFX);

            // The count written here tells Load how many item blocks to read.
            PropertyStream.Save_List("AnimationList", _AnimationSequenceList.Count);

            for (int i = 0; i < _AnimationSequenceList.Count; i++)
            {
                CAnimationSequence AnimationSequence = _AnimationSequenceList[i];

                // These item keys must match the inner checks in Load. The item-level "ID" belongs
                // to the sequence, not to the character.
                PropertyStream.Save_String("ID", AnimationSequence.ID);
                PropertyStream.Save_String("TextureSource", AnimationSequence.TextureSource);
                PropertyStream.Save_SInt32("X", AnimationSequence.X);
                PropertyStream.Save_SInt32("Y", AnimationSequence.Y);
                PropertyStream.Save_SInt32("Width", AnimationSequence.Width);
                PropertyStream.Save_SInt32("Height", AnimationSequence.Height);
                PropertyStream.Save_SInt32("FrameCount", AnimationSequence.FrameCount);
                PropertyStream.Save_Float32("FrameRate", AnimationSequence.FrameRate);
                PropertyStream.Save_SInt32("OffsetX", AnimationSequence.OffsetX);
                PropertyStream.Save_SInt32("OffsetY", AnimationSequence.OffsetY);
                PropertyStream.Save_Float32("MoveSpeedX", AnimationSequence.MoveSpeedX);
                PropertyStream.Save_Float32("MoveSpeedY", AnimationSequence.MoveSpeedY);
                // Closes one sequence's block; Load's inner read loop is paired with this per-item
                // end.
                PropertyStream.Save_Done();
            }

            // Closes the list, then the entry as a whole.
            PropertyStream.Save_List_Done();
            PropertyStream.Save_Done();
        }

        public void Load(Stream StreamIn)
        {
            // Only the animation list is reset. Scalar fields keep their previous values when the
            // stream lacks them, so loading into a reused instance can mix old and new data.
            _AnimationSequenceList.Clear();

            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

            // Each branch matches on both name and type. A known name stored with a different type
            // falls through every branch and is ignored, just like an unknown name.
            while (PropertyStream.Load() == true)
            {
                if (PropertyStream.Check("ID", PropertyType.String)) _ID = PropertyStream.Value_String;
                else if (PropertyStream.Check("CollisionSize", PropertyType.Float32x2)) _CollisionSize = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("FiringOrigin", PropertyType.Float32x2)) _FiringOrigin = PropertyStream.Value_Float32x2.AsVector2();
				else if (PropertyStream.Check("ParasiteOffset", PropertyType.Float32x2)) _ParasiteAttacheOffset = PropertyStream.Value_Float32x2.AsVector2();
				else if (PropertyStream.Check("MaxHealth", PropertyType.Float32)) _MaxHealth = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("BaseArmor", PropertyType.Float32)) _BaseArmor = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("MoveSpeed", PropertyType.Float32)) _MoveSpeed = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("MeleeDamage", PropertyType.Float32)) _MeleeDamage = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("PostDeathFadeOut", PropertyType.Float32)) _PostDeathFadeOut = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("CanBePoisoned", PropertyType.SInt32)) _CanBePoisoned = PropertyStream.Value_SInt32 != 0;
				
				else if (PropertyStream.Check("RunningSFX", PropertyType.String)) _RunningSFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("RunningSFX1", PropertyType.String)) _RunningSFX1 = PropertyStream.Value_String;
				else if (PropertyStream.Check("RunningSFX2", PropertyType.String)) _RunningSFX2 = PropertyStream.Value_String;
				else if (PropertyStream.Check("JumpingSFX", PropertyType.String)) _JumpingSFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("JumpingSFX1", PropertyType.String)) _JumpingSFX1 = PropertyStream.Value_String;
				else if (PropertyStream.Check("JumpingSFX2", PropertyType.String)) _JumpingSFX2 = PropertyStream.Value_String;
				else if (PropertyStream.Check("DamageReactSFX", PropertyType.String)) _DamageReactSFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("DamageReactSFX1", PropertyType.String)) _DamageReactSFX1 = PropertyStream.Value_String;
				else if (PropertyStream.Check("DamageReactSFX2", PropertyType.String)) _DamageReactSFX2 = PropertyStream.Value_String;
				else if (PropertyStream.Check("DeathSFX", PropertyType.String)) _DeathSFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("DeathSFX1", PropertyType.String)) _DeathSFXAlt1 = PropertyStream.Value_String;
				else if (PropertyStream.Check("DeathSFX2", PropertyType.String)) _DeathSFXAlt2 = PropertyStream.Value_String;
				else if (PropertyStream.Check("DeploySFX", PropertyType.String)) _DeploySFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("DeploySFX1", PropertyType.String)) _DeploySFX1 = PropertyStream.Value_String;
				else if (PropertyStream.Check("DeploySFX2", PropertyType.String)) _DeploySFX2 = PropertyStream.Value_String;
				else if (PropertyStream.Check("AlertSFX", PropertyType.String)) _AlertSFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("AlertSFX1", PropertyType.String)) _AlertSFX1 = PropertyStream.Value_String;
				else if (PropertyStream.Check("AlertSFX2", PropertyType.String)) _AlertSFX2 = PropertyStream.Value_String;
				else if (PropertyStream.Check("IdleSFX", PropertyType.String)) _IdleSFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("AssaultSFX", PropertyType.String)) _AssaultSFX = PropertyStream.Value_String;
				else if (PropertyStream.Check("AssaultSFX1", PropertyType.String)) _AssaultSFX1 = PropertyStream.Value_String;
				else if (PropertyStream.Check("AssaultSFX2", PropertyType.String)) _AssaultSFX2 = PropertyStream.Value_String;
				else if (PropertyStream.Check("ExistSFX", PropertyType.String)) _ExistSFX = PropertyStream.Value_String;

                else if (PropertyStream.Check("AnimationList", PropertyType.List))
                {
                    // HandleListBegin and HandleListEnd bracket the item reads, and the count from
                    // the list header decides how many item blocks are read between them.
                    PropertyStream.HandleListBegin();

                    uint AnimationSequenceListCount = PropertyStream.GetListCount();

                    for (uint AnimationSequenceListIndex = 0; AnimationSequenceListIndex < AnimationSequenceListCount; AnimationSequenceListIndex++)
                    {
                        // Each sequence starts from CAnimationSequence's own initial values, so
                        // keys missing from its block leave those values in place.
                        CAnimationSequence AnimationSequence = new CAnimationSequence();

                        // Reads one sequence's properties until Load returns false, which pairs
                        // with the Save_Done written after each item.
                        while (PropertyStream.Load() == true)
                        {
                            if (PropertyStream.Check("ID", PropertyType.String)) AnimationSequence.ID = PropertyStream.Value_String;
                            else if (PropertyStream.Check("TextureSource", PropertyType.String)) AnimationSequence.TextureSource = PropertyStream.Value_String;
                            else if (PropertyStream.Check("X", PropertyType.SInt32)) AnimationSequence.X = PropertyStream.Value_SInt32;
                            else if (PropertyStream.Check("Y", PropertyType.SInt32)) AnimationSequence.Y = PropertyStream.Value_SInt32;
                            else if (PropertyStream.Check("Width", PropertyType.SInt32)) AnimationSequence.Width = PropertyStream.Value_SInt32;
                            else if (PropertyStream.Check("Height", PropertyType.SInt32)) AnimationSequence.Height = PropertyStream.Value_SInt32;
                            else if (PropertyStream.Check("FrameCount", PropertyType.SInt32)) AnimationSequence.FrameCount = PropertyStream.Value_SInt32;
                            else if (PropertyStream.Check("FrameRate", PropertyType.Float32)) AnimationSequence.FrameRate = PropertyStream.Value_Float32;
                            else if (PropertyStream.Check("OffsetX", PropertyType.SInt32)) AnimationSequence.OffsetX = PropertyStream.Value_SInt32;
                            else if (PropertyStream.Check("OffsetY", PropertyType.SInt32)) AnimationSequence.OffsetY = PropertyStream.Value_SInt32;
                            else if (PropertyStream.Check("MoveSpeedX", PropertyType.Float32)) AnimationSequence.MoveSpeedX = PropertyStream.Value_Float32;
                            else if (PropertyStream.Check("MoveSpeedY", PropertyType.Float32)) AnimationSequence.MoveSpeedY = PropertyStream.Value_Float32;
                        }

                        // Sequences are added in stream order, so list positions match the order
                        // they were saved in.
                        _AnimationSequenceList.Add(AnimationSequence);
                    }

                    PropertyStream.HandleListEnd();
                }
            }
        }


        /// <summary>
        /// Returns the ID, so anything that shows the entry as text shows its ID, or null if ID was
        /// set to null.
        /// </summary>
        public override string ToString()
        {
            return _ID;
        }
    }
}
