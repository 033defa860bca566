/*
 * Defines one grenade mod record made of five strings that goes to and from a CPropertyStream.
 * Save writes each field as a named string property, and Load walks the properties until
 * PropertyStream.Load returns false, assigning each key it recognises. The two methods share only
 * these fields, and Load matches by name, so the order Save writes in does not have to match the
 * order Load checks in. A new instance starts with a placeholder ID and empty strings, and any key
 * missing from the stream leaves those values in place.
 */
using System;
using System.IO;
using System.ComponentModel;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// One grenade mod definition. Save and Load write and read every field under its own key in a
    /// CPropertyStream.
    /// </summary>
    [Serializable]
    public class CGrenadeModEntry
    {
        /// <summary>
        /// A new entry keeps this placeholder ID until Load reads an "ID" property or the setter
        /// changes it.
        /// </summary>
        private string          _ID                     = "[NewGrenadeMod]";
        private string          _Name                   = "";
        private string          _Description            = "";
        private string          _IconSource             = "";
        private string          _ExplosionSource        = "";

        [Description("Unique identifier to reference this grenade mod by.")]
        public string           ID                      { get { return _ID; } set { _ID=value; } }
        [Description("Name to show the player.")]
        public string           Name                    { get { return _Name; } set { _Name=value; } }
        [Description("Description to show the player.")]
        public string           Description             { get { return _Description; } set { _Description=value; } }
        [Description("Icon texture file source.")]
        public string           IconSource              { get { return _IconSource; } set { _IconSource=value; } }
        [Description("Prefab spawned when the modded grenade explodes; empty uses the default explosion.")]
        public string           ExplosionSource         { get { return _ExplosionSource; } set { _ExplosionSource=value; } }

        /// <summary>
        /// Writes five properties, one for each field; adding a field means adding a Save_String
        /// call here and a matching Check in Load.
        /// </summary>
        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            // These names must match the ones checked in Load, or the value is dropped when read back.
            PropertyStream.Save_String   ("ID",                    _ID);
            PropertyStream.Save_String   ("Name",                  _Name);
            PropertyStream.Save_String   ("Description",           _Description);
            PropertyStream.Save_String   ("IconSource",            _IconSource);
            PropertyStream.Save_String   ("ExplosionSource",       _ExplosionSource);

            // Comes after the last field, so any new Save_String call belongs above it.
            PropertyStream.Save_Done();
        }
        /// <summary>
        /// Fields are not reset before reading, so calling Load on a used instance overlays it: a
        /// stream holding only ID and Name leaves the other three fields as they were.
        /// </summary>
        public void Load(Stream StreamIn)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            // Unknown or mistyped properties are skipped; fields not found keep their current values.
            while (PropertyStream.Load())
            {
                // Each match simply assigns, so if a key appears twice in the stream, the later
                // value is the one kept.
                if      (PropertyStream.Check("ID",                    PropertyType.String))   _ID                    = PropertyStream.Value_String;
                else if (PropertyStream.Check("Name",                  PropertyType.String))   _Name                  = PropertyStream.Value_String;
                else if (PropertyStream.Check("Description",           PropertyType.String))   _Description           = PropertyStream.Value_String;
                else if (PropertyStream.Check("IconSource",            PropertyType.String))   _IconSource            = PropertyStream.Value_String;
                else if (PropertyStream.Check("ExplosionSource",       PropertyType.String))   _ExplosionSource       = PropertyStream.Value_String;
            }
        }
    }
}
