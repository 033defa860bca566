/*
 * Holds player option values that persist to a file in a project folder, and rewrites the whole
 * file after every property change. When given a folder, the constructor loads the file if it
 * exists or creates it from the defaults. Save and Load hand the stream to PropertySerializer.
 * Load switches the automatic save off while values are read in.
 */
using System.ComponentModel;
using System.IO;

using Wellalor;
using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Game.Behavior;

using Microsoft.Xna.Framework;

namespace Wellalor.Game.Database
{
	//================================================
    public class CBasePlayerOptions
    {
        string                          _ProjectFolder;

		float		                    _SoftAimMod = 1.0f;
		[Description( "Exapnds the soft aim angle" )]
		public float                    SoftAimMod
		{
							get { return _SoftAimMod; }
							set 
							{ 
								// Each assignment rewrites the file at once. AutoSave returns
								// early when there is no folder or while a load is running.
								_SoftAimMod = value;
								AutoSave();
							}
						}

		float		                    _OptionB = 1.0f;
		[Description( "B value" )]
		public float                    OptionB
		{
							get { return _OptionB; }
							set 
							{ 
								_OptionB = value;
								AutoSave();
							}
						}

		// disables saving to disk while the options are being loaded
		bool                            _EnableAutoSave = true;
        /// <summary>
        /// With a null folder nothing is loaded, and AutoSave never writes.
        /// </summary>
        public CBasePlayerOptions( string ProjectFolder )
        {
            _ProjectFolder = ProjectFolder;
            if ( _ProjectFolder != null ) 
            {
                AutoLoad();
            }
        }
        /// <summary>
        /// Leaves the folder null, so AutoSave does nothing. Reading File throws, because
        /// Path.Combine rejects a null path.
        /// </summary>
        public CBasePlayerOptions() { }
        //-------------------------------------------------------------
        [Browsable(false)]
        public string File
        {
            // The file name comes from Globals._BasePlayerStatsFile, joined to the project folder.
            get { return System.IO.Path.Combine( _ProjectFolder, Globals._BasePlayerStatsFile ); }
        }
        //-------------------------------------------------------------
        public void AutoLoad()
        {
            if ( System.IO.File.Exists( File ) )
            {
                Stream streamIn = System.IO.File.Open( File, FileMode.Open, FileAccess.Read );
                Load( streamIn );
                streamIn.Close();
            }
            else
            {
                // When the file is missing, the current default values are written so that the
                // file exists afterwards.
                AutoSave();
            }
        }
        //-------------------------------------------------------------
        public void AutoSave()
        {
            if ( ! _EnableAutoSave ) return; // saving is temporarily disabled
            if ( _ProjectFolder == null ) return; // no project folder, so no file to save to
            // FileMode.Create replaces any existing file instead of appending to it.
            Stream streamOut = System.IO.File.Open( File, FileMode.Create, FileAccess.Write );
            Save( streamOut );
            streamOut.Close();
        }
        //-------------------------------------------------------------
        public void Save( Stream StreamOut )
        {
            PropertySerializer.Serialize( StreamOut, this );
        }
        //-------------------------------------------------------------
        public void Load( Stream StreamIn )
        {
            // Any AutoSave triggered while Deserialize runs returns early on this flag. The flag
            // is turned back on once the read finishes.
            _EnableAutoSave = false;
            PropertySerializer.Deserialize( StreamIn, this );
            _EnableAutoSave = true;
        }
    }
	//================================================
}
