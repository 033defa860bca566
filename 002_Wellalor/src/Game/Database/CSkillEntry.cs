/*
 * Holds one skill definition: player-facing text, an icon, a stat modifier, shield-counter and
 * ability flags, and a point cost. Save writes each field as a named, typed property through
 * CPropertyStream, and Load reads them back by matching both name and type, so a key or type
 * changed in one method must change in the other. The icon texture is kept out of serialization
 * and is loaded only when IconSource is set through its property.
 */
using System;
using System.IO;
using System.ComponentModel;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Data;
using Microsoft.Xna.Framework.Input;

namespace Wellalor.Game.Database
{
    [Serializable]
    public class CSkillEntry
    {
        /// <summary>
        /// Stays "[NewSkill]" until renamed; ToString returns this value.
        /// </summary>
        private string          _ID                     = "[NewSkill]";
        private string          _Name                   = "";
        private string          _Description            = "";
        private string          _IconSource             = "";
        [NonSerialized]
        private Texture2D       _Icon                   = null;
        /// <summary>
        /// A new entry costs 1 until changed.
        /// </summary>
        private int             _Cost                   = 1;
        private EStat           _ModifyStat;
        private float           _ModifyOffset;
        private float           _ModifyPercent;
        private bool            _IsShieldCounter        = false;
        private string          _ShieldCounterType      = "";
        private bool            _IsAbility              = false;
        
        [Description("Unique identifier to reference this skill by.")]
        public string           ID                      { get { return _ID; } set { _ID=value; } }
        [Description("Name to show the player.")]
        public string           Name                    { get { return _Name; } set { _Name=value; } }
        [Description("Description to show the player.")]
        public string           Description             { get { return _Description; } set { _Description=value; } }
        [Description("Icon texture file source.")]
        public string           IconSource              { get { return _IconSource; } set { _IconSource=value; _Icon=null; try { try { _Icon = Globals.ResourceManager.LoadTexture2D(_IconSource); } catch {} } finally { } } }
        public EStat            ModifyStat              { get { return _ModifyStat; } set { _ModifyStat=value; } }
        public float            ModifyOffset            { get { return _ModifyOffset; } set { _ModifyOffset=value; } }
        public float            ModifyPercent           { get { return _ModifyPercent; } set { _ModifyPercent=value; } }
        public bool             IsShieldCounter         { get { return _IsShieldCounter; } set { _IsShieldCounter=value; } }
        public string           ShieldCounterType       { get { return _ShieldCounterType; } set { _ShieldCounterType=value; } }
        public bool             IsAbility               { get { return _IsAbility; } set { _IsAbility=value; } }
        public int              Cost                    { get { return _Cost; } set { _Cost=value; } }

        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);
            
            PropertyStream.Save_String   ("ID",                    _ID);
            PropertyStream.Save_String   ("Name",                  _Name);
            PropertyStream.Save_String   ("Description",           _Description);
            PropertyStream.Save_String   ("IconSource",            _IconSource);
            PropertyStream.Save_SInt32   ("Cost",                  _Cost);
            // The enum is stored as its integer value and cast back in Load, so reordering EStat
            // members changes what saved files mean.
            PropertyStream.Save_SInt32   ("ModifyStat",            (int)_ModifyStat);
            PropertyStream.Save_Float32  ("ModifyOffset",          _ModifyOffset);
            PropertyStream.Save_Float32  ("ModifyPercent",         _ModifyPercent);
            // Booleans are written as SInt32 1 or 0; Load treats any nonzero value as true, so a
            // stored 5 also reads as true.
            PropertyStream.Save_SInt32   ("IsShieldCounter",       _IsShieldCounter?1:0);
            PropertyStream.Save_String   ("ShieldCounterType",     _ShieldCounterType);
            PropertyStream.Save_SInt32   ("IsAbility",             _IsAbility?1:0);
            
            // Called after the last property has been written.
            PropertyStream.Save_Done();
        }
        public void Load(Stream StreamIn)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            // Each call reads the next property until it returns false. A property whose name or
            // type matches no Check is skipped, and fields with no matching property keep their
            // current values (on a new entry, the initializers, such as Cost 1).
            while (PropertyStream.Load())
            {
                if      (PropertyStream.Check("ID",                    PropertyType.String))   _ID                    = PropertyStream.Value_String;
                else if (PropertyStream.Check("Name",                  PropertyType.String))   _Name                  = PropertyStream.Value_String;
                else if (PropertyStream.Check("Description",           PropertyType.String))   _Description           = PropertyStream.Value_String;
                else if (PropertyStream.Check("IconSource",            PropertyType.String))   _IconSource            = PropertyStream.Value_String;
                else if (PropertyStream.Check("Cost",                  PropertyType.SInt32))   _Cost                  = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ModifyStat",            PropertyType.SInt32))   _ModifyStat            = (EStat)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ModifyOffset",          PropertyType.Float32))  _ModifyOffset          = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ModifyPercent",         PropertyType.Float32))  _ModifyPercent         = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("IsShieldCounter",       PropertyType.SInt32))   _IsShieldCounter       = PropertyStream.Value_SInt32 != 0;
                else if (PropertyStream.Check("ShieldCounterType",     PropertyType.String))   _ShieldCounterType     = PropertyStream.Value_String;
                else if (PropertyStream.Check("IsAbility",             PropertyType.SInt32))   _IsAbility             = PropertyStream.Value_SInt32 != 0;
            }
        }

        /// <summary>
        /// Returns the identifier, so anything that shows the entry through ToString displays its
        /// ID rather than its Name.
        /// </summary>
        public override string ToString() { return _ID; }
    }
}
