using System;
using System.IO;
using System.ComponentModel;
using Wellalor.Data;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// One codex entry; the player state unlocks entries by ID.
    /// </summary>
    [Serializable]
    public class CCodexEntry
    {
        private string          _ID                     = "[NewCodexEntry]";

        [Description("Unique identifier to reference this codex entry by.")]
        public string           ID                      { get { return _ID; } set { _ID=value; } }

        public void Load(Stream StreamIn)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            // Unknown or mistyped properties are skipped; fields not found keep their current values.
            while (PropertyStream.Load())
            {
                if      (PropertyStream.Check("ID",                    PropertyType.String))   _ID                    = PropertyStream.Value_String;
            }
        }
    }
}
