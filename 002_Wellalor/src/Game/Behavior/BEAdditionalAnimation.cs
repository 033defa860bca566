/*
 * Assigning CharacterEntryID fills the sprite with that entry's sequences. Each Update then reads
 * the followed character's animation and frame and looks it up in the remap. Only when the sprite
 * really switches does Update record the ID that Draw checks. The followed character and the remap
 * are not saved, so whoever owns this layer sets them; Load restores the entry, depth and cloak.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Game.Database;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// An extra animation layer over a character. While the character plays an animation listed in
    /// AnimationRemapDictionary, this layer shows the mapped animation of its own character entry
    /// at the same frame; otherwise it shows nothing.
    /// </summary>
    public class BEAdditionalAnimation : IBehavior
    {
        public static readonly string TypeCode = "BEAdditionalAnimation";
        public override string GetInstanceTypeCode() { return TypeCode; }

        private Dictionary<string, string> _AnimationRemapDictionary = new Dictionary<string, string>();
        private BECharacter _CharacterBehavior = null;
        private string _CharacterEntryID = null;
        private FXSprite _Sprite = new FXSprite();
        /// <summary>
        /// Null means nothing is drawn; Update clears it at the start of every frame.
        /// </summary>
        private string _CurrentAnimationID = null;
        /// <summary>
        /// Stored from 0 to 1; the Depth property maps it to -1000 to 1000.
        /// </summary>
        private float _Depth = 0.5f;
        private float _CloakFactor = 0f;

        /// <summary>
        /// Character animation ID to the ID this layer plays with it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Dictionary<string, string> AnimationRemapDictionary
        {
            get { return _AnimationRemapDictionary; }
        }

        /// <summary>
        /// The character whose animation this layer follows.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public BECharacter CharacterBehavior
        {
            get { return _CharacterBehavior; }
            set { _CharacterBehavior = value; }
        }

        [System.ComponentModel.Description("The character entry that holds this layer's animation sequences.")]
        public string CharacterEntryID
        {
            get { return _CharacterEntryID; }
            set
            {
                _CharacterEntryID = value;
                // Dropping the old sprite and ID keeps the sequences of a previous entry from
                // showing.
                _CurrentAnimationID = null;
                _Sprite = new FXSprite();

                // An ID the database does not find leaves the sprite without sequences.
                CCharacterEntry CharacterEntry = Globals.CharacterDatabase.FindCharacterEntry(_CharacterEntryID);
                if (CharacterEntry != null)
                {
                    foreach (CAnimationSequence anim in CharacterEntry.AnimationSequenceList)
                    {
                        // Sequences are keyed by their IDs, and those IDs are the values the remap
                        // dictionary must hold.
                        _Sprite.AddSequence(anim.ID, anim.TextureSource, anim.X, anim.Y, anim.Width, anim.Height, anim.FrameCount, anim.FrameRate, anim.OffsetX, anim.OffsetY);
                    }
                }
            }
        }

        [System.ComponentModel.Description("Supply a value in the range -1000 (foreground) to 1000 (background) to determine what order this layer is drawn in.")]
        public int Depth
        {
            // Maps the stored 0..1 back to -1000..1000, so 0.5 reads 0 and 0.25 reads -500.
            // Setting 250 stores 1250 / 2000 = 0.625, while setting 5000 is clamped to 1000 and
            // stores 1.
            get { return (int)((decimal)_Depth * 2000.0m - 1000.0m); }
            set { _Depth = (float)((1000 + MathHelper.Clamp(value, -1000, 1000)) / 2000.0m); }
        }

        public float CloakFactor
        {
            get { return _CloakFactor; }
            set { _CloakFactor = value; }
        }

        public BEAdditionalAnimation(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Update(GameTime gameTime)
        {
            _CurrentAnimationID = null;
            if (_CharacterBehavior == null)
                return;

            string CharacterAnimationID = _CharacterBehavior.GetCurrentlyPlayingAnimationID();
            string MappedAnimationID;
            // The null test matters because a Dictionary throws on a null key.
            if (CharacterAnimationID != null && _AnimationRemapDictionary.TryGetValue(CharacterAnimationID, out MappedAnimationID))
            {
                // Shows the mapped sequence at the character's frame number, so both layers stay
                // in step.
                _Sprite.PlaySequenceFrame(MappedAnimationID, _CharacterBehavior.GetCurrentlyPlayingAnimationFrame());
                // Checks that the sprite now plays the mapped sequence before the ID is recorded
                // for Draw.
                if (_Sprite.GetCurrentSequence() != null && _Sprite.GetCurrentSequence().Name == MappedAnimationID)
                {
                    // A zero step only pulls a frame past the end of a shorter sequence back onto
                    // its last frame.
                    _Sprite.Update(0f);
                    _CurrentAnimationID = MappedAnimationID;
                }
            }
        }

        public override void Draw()
        {
            if (_CurrentAnimationID == null || _Sprite.GetCurrentFrame() == null)
                return;

            _Sprite.Depth = _Depth;
            // White lets the sprite apply the object's flash and the cloak itself.
            _Sprite.Color = Color.White;
            _Sprite.CloakFactor = _CloakFactor;
            _Sprite.Position = _GameObject.LocationWorld;
            // An origin at the frame's centre centres the layer on the object's world location.
            _Sprite.Origin = new Vector2(_Sprite.GetCurrentFrame().SizeX * 0.5f, _Sprite.GetCurrentFrame().SizeY * 0.5f);
            _Sprite.Draw(_GameObject);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("CharacterEntryID", _CharacterEntryID);
            // Depth is saved as the stored 0..1 value, not as the -1000..1000 the property shows.
            PropertyStream.Save_Float32("Depth", _Depth);
            PropertyStream.Save_Float32("CloakFactor", _CloakFactor);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // The entry ID is held until all records are read and then set once through the
            // property, which rebuilds the sprite. A file without the key sets the ID to null and
            // leaves an empty sprite.
            string EntryID = null;
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("CharacterEntryID", PropertyType.String)) EntryID = PropertyStream.Value_String;
                else if (PropertyStream.Check("Depth", PropertyType.Float32)) _Depth = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("CloakFactor", PropertyType.Float32)) _CloakFactor = PropertyStream.Value_Float32;
            }

            CharacterEntryID = EntryID;
        }
    }
}
