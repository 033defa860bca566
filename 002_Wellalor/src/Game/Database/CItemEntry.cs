/*
 * Defines one item record and fills it from a CPropertyStream, with no Save method here.
 * CItemDatabase creates a fresh CItemEntry for each list element, calls Load on it, and then files
 * the entry under its ID, so ID is the only field the database itself depends on. Load reads
 * string and SInt32 properties, and UseCondition arrives as a plain integer that is cast to the
 * enum. The defaults give a one-unit stack, no fabrication, no use script and no use condition,
 * and an item keeps each default until its key shows up in the stream.
 */
using System;
using System.IO;
using System.ComponentModel;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// One item definition, read from a CPropertyStream with every field under its own key.
    /// </summary>
    [Serializable]
    public class CItemEntry
    {
        /// <summary>
        /// What must hold for the player to use the item. None always allows use.
        /// Stored as the enum's number, so the order is part of the file format.
        /// </summary>
        public enum UseConditions
        {
            None = 0,
            NotAtFullHealth = 1,
            /// <summary>
            /// Load casts the stored integer without a range check, so a stored 5 becomes a
            /// UseConditions value that has no named member.
            /// </summary>
            NotAtFullShield = 2,
        }

        /// <summary>
        /// CItemDatabase keys entries by ID, so two items loaded without an "ID" property both end
        /// up as "[NewItem]", and the second replaces the first.
        /// </summary>
        private string          _ID                     = "[NewItem]";
        private string          _Name                   = "";
        private string          _Description            = "";
        private string          _IconSource             = "";
        private string          _PickupSoundFX          = "";
        private string          _KeyCode                = "";
        /// <summary>
        /// Starts at 1, so an item whose data lacks MaxStack can be carried one at a time.
        /// </summary>
        private int             _MaxStack               = 1;
        private int             _NanoGenCost            = 0;
        /// <summary>
        /// With the default of 0 an item can't be fabricated or reduced until its data sets a
        /// positive count. For example, cost 10 and count 5 means 10 nano fluid for a batch of 5
        /// units.
        /// </summary>
        private int             _NanoGenCount           = 0;
        /// <summary>
        /// An empty source by default means an item loaded without this key can't be used.
        /// </summary>
        private string          _OnUseScriptSource      = "";
        /// <summary>
        /// None is 0 and always allows use, so an item with no "UseCondition" key has no condition
        /// to meet.
        /// </summary>
        private UseConditions   _UseCondition           = UseConditions.None;

        [Description("Unique identifier to reference this item by.")]
        public string           ID                      { get { return _ID; } set { _ID=value; } }
        [Description("Name to show the player.")]
        public string           Name                    { get { return _Name; } set { _Name=value; } }
        [Description("Description to show the player.")]
        public string           Description             { get { return _Description; } set { _Description=value; } }
        [Description("Icon texture file source.")]
        public string           IconSource              { get { return _IconSource; } set { _IconSource=value; } }
        [Description("Sound effect played when the item is picked up.")]
        public string           PickupSoundFX           { get { return _PickupSoundFX; } set { _PickupSoundFX=value; } }
        [Description("Empty for a regular item; anything else makes it a key item, matched against door key codes.")]
        public string           KeyCode                 { get { return _KeyCode; } set { _KeyCode=value; } }
        [Description("Most units the player can carry.")]
        public int              MaxStack                { get { return _MaxStack; } set { _MaxStack=value; } }
        [Description("Nano fluid it costs to fabricate one batch.")]
        public int              NanoGenCost             { get { return _NanoGenCost; } set { _NanoGenCost=value; } }
        [Description("Units in one fabricated or reduced batch; 0 or less means it can't be fabricated or reduced.")]
        public int              NanoGenCount            { get { return _NanoGenCount; } set { _NanoGenCount=value; } }
        [Description("Script run when the item is used; empty means it can't be used.")]
        public string           OnUseScriptSource       { get { return _OnUseScriptSource; } set { _OnUseScriptSource=value; } }
        [Description("Condition that must hold for the item to be used.")]
        public UseConditions    UseCondition            { get { return _UseCondition; } set { _UseCondition=value; } }

        /// <summary>
        /// Reads properties until PropertyStream.Load returns false. Each property is checked
        /// against the else-if chain, so the first branch whose key and type both match takes the
        /// value.
        /// </summary>
        public void Load(Stream StreamIn)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            // Unknown or mistyped properties are skipped; fields not found keep their current values.
            while (PropertyStream.Load())
            {
                // Both the name and the type must match. A "MaxStack" written as a String passes
                // no branch and is skipped, so MaxStack stays 1.
                if      (PropertyStream.Check("ID",                    PropertyType.String))   _ID                    = PropertyStream.Value_String;
                else if (PropertyStream.Check("Name",                  PropertyType.String))   _Name                  = PropertyStream.Value_String;
                else if (PropertyStream.Check("Description",           PropertyType.String))   _Description           = PropertyStream.Value_String;
                else if (PropertyStream.Check("IconSource",            PropertyType.String))   _IconSource            = PropertyStream.Value_String;
                else if (PropertyStream.Check("PickupSoundFX",         PropertyType.String))   _PickupSoundFX         = PropertyStream.Value_String;
                else if (PropertyStream.Check("KeyCode",               PropertyType.String))   _KeyCode               = PropertyStream.Value_String;
                else if (PropertyStream.Check("MaxStack",              PropertyType.SInt32))   _MaxStack              = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("NanoGenCost",           PropertyType.SInt32))   _NanoGenCost           = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("NanoGenCount",          PropertyType.SInt32))   _NanoGenCount          = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("OnUseScriptSource",     PropertyType.String))   _OnUseScriptSource     = PropertyStream.Value_String;
                else if (PropertyStream.Check("UseCondition",          PropertyType.SInt32))   _UseCondition          = (UseConditions)PropertyStream.Value_SInt32;
            }
        }
    }
}
