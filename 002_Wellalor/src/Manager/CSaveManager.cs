/*
 * Keeps ten save slots in a storage container, each a directory "saveN" holding a property-format
 * info file, a player state file and room files. Refresh must run first: it picks the storage
 * device, opens the container, creates the slot directories and loads each slot's info into
 * SaveGameInfoArray, where a null entry marks an empty slot. Writes to the open slot go to
 * in-memory staged files, and reads see those first. _CommitStagedSaveSlotFiles copies the staged
 * files to storage, while CloseGame and RevertCurrentGameState drop them. A _CurrentSaveGameSlot
 * of -1 means no slot is open, and the slot-file methods then log and return.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;
using Wellalor.State;
using Wellalor.Data;

namespace Wellalor.Manager
	{
	/// <summary>
	/// Every storage method below dereferences _StorageContainer, so Refresh has to have run before
	/// any of them is called.
	/// </summary>
	public class CSaveManager
		{
		// SaveGame Encapsulation

		public class CSaveGameInfo
			{
			/// <summary>
			/// Per-slot metadata stored in SaveGameInfoFileName. Refresh reads it to fill the slot
			/// list, and LoadCurrentGameState uses Room, the spawn fields and Time to restart play.
			/// A field keeps its default here when the file lacks its property.
			/// </summary>
			public string Description = "I Need a Description!";
			/// <summary>
			/// Play time in whole seconds, copied from PlayerState.Time on save and back into it on
			/// load.
			/// </summary>
			public uint Time;
			public string Room;
			public string SpawnName = "PlayerSpawn";
			public Vector2 SpawnLocation;
			public Vector2 SpawnVelocity;

			/// <summary>
			/// Four hot key slots mirrored from PlayerState.HotKeyArray entries 0 to 3, each stored
			/// as an entry id and a count.
			/// </summary>
			public string HotKey0;
			public int HotKey0Count;
			public string HotKey1;
			public int HotKey1Count;
			public string HotKey2;
			public int HotKey2Count;
			public string HotKey3;
			public int HotKey3Count;

			public string TimeString
				{
				get
					{
					// Splits the seconds into hours, minutes and seconds by subtracting each part
					// in turn. For example, 3725 gives 1 hour, leaving 125, which gives 2 minutes
					// and 5 seconds, so the result is "01:02:05". The "00" format pads to two
					// digits but does not cap them, so 100 hours prints three digits.
					uint TimeValue = Time;

					uint Hours = TimeValue / 3600;
					TimeValue -= Hours * 3600;

					uint Minute = TimeValue / 60;
					TimeValue -= Minute * 60;

					uint Seconds = TimeValue;

					string TimeString = Hours.ToString("00") + ":" + Minute.ToString("00") + ":" + Seconds.ToString("00");
					return TimeString;
					}
				}

			/// <summary>
			/// Writes each field as a named, typed property and finishes with Save_Done; the
			/// callers close the stream after this returns.
			/// </summary>
			public void Save( Stream StreamOut )
				{
				Wellalor.Data.CPropertyStream PropertyStream = new Wellalor.Data.CPropertyStream( StreamOut );

				PropertyStream.Save_String( "Description", Description );
				PropertyStream.Save_UInt32( "Time", Time );
				PropertyStream.Save_String( "Room", Room );
				PropertyStream.Save_String( "SpawnName", SpawnName );

				// The Vector2 is wrapped in a float2 for the property stream, and Load turns it
				// back with AsVector2.
				PropertyStream.Save_Float32x2( "SpawnLocation", new float2( SpawnLocation ) );

				PropertyStream.Save_String( "HotKey0", HotKey0 );
				PropertyStream.Save_SInt32( "HotKey0Count", HotKey0Count );
				PropertyStream.Save_String( "HotKey1", HotKey1 );
				PropertyStream.Save_SInt32( "HotKey1Count", HotKey1Count );
				PropertyStream.Save_String( "HotKey2", HotKey2 );
				PropertyStream.Save_SInt32( "HotKey2Count", HotKey2Count );
				PropertyStream.Save_String( "HotKey3", HotKey3 );
				PropertyStream.Save_SInt32( "HotKey3Count", HotKey3Count );

				PropertyStream.Save_Done();
				}

			public void Load( Stream StreamIn )
				{
				Wellalor.Data.CPropertyStream PropertyStream = new Wellalor.Data.CPropertyStream( StreamIn );

				// Reads properties one at a time until Load returns false. Each is matched by both
				// name and type, so a property that is missing, renamed or stored with another
				// type is skipped and its field keeps its previous value. The order of properties
				// in the file does not matter.
				while (PropertyStream.Load())
					{
					if (PropertyStream.Check( "Description", Wellalor.Data.PropertyType.String ))
						Description = PropertyStream.Value_String;
					else if (PropertyStream.Check( "Time", Wellalor.Data.PropertyType.UInt32 ))
						Time = PropertyStream.Value_UInt32;
					else if (PropertyStream.Check( "Room", Wellalor.Data.PropertyType.String ))
						Room = PropertyStream.Value_String;
					else if (PropertyStream.Check( "SpawnName", Wellalor.Data.PropertyType.String ))
						SpawnName = PropertyStream.Value_String;
					else if (PropertyStream.Check( "SpawnLocation", Wellalor.Data.PropertyType.Float32x2 ))
						SpawnLocation = PropertyStream.Value_Float32x2.AsVector2();
					else if (PropertyStream.Check( "HotKey0", Wellalor.Data.PropertyType.String ))
						HotKey0 = PropertyStream.Value_String;
					else if (PropertyStream.Check( "HotKey0Count", Wellalor.Data.PropertyType.SInt32 ))
						HotKey0Count = PropertyStream.Value_SInt32;
					else if (PropertyStream.Check( "HotKey1", Wellalor.Data.PropertyType.String ))
						HotKey1 = PropertyStream.Value_String;
					else if (PropertyStream.Check( "HotKey1Count", Wellalor.Data.PropertyType.SInt32 ))
						HotKey1Count = PropertyStream.Value_SInt32;
					else if (PropertyStream.Check( "HotKey2", Wellalor.Data.PropertyType.String ))
						HotKey2 = PropertyStream.Value_String;
					else if (PropertyStream.Check( "HotKey2Count", Wellalor.Data.PropertyType.SInt32 ))
						HotKey2Count = PropertyStream.Value_SInt32;
					else if (PropertyStream.Check( "HotKey3", Wellalor.Data.PropertyType.String ))
						HotKey3 = PropertyStream.Value_String;
					else if (PropertyStream.Check( "HotKey3Count", Wellalor.Data.PropertyType.SInt32 ))
						HotKey3Count = PropertyStream.Value_SInt32;
					}
				}
			}

		// END SaveGame Encapsulation

		// Save & Load Data

		CSaveGameInfo[] _SaveGameInfoArray = new CSaveGameInfo[SaveGameSlotCount];

		/// <summary>
		/// Index into _SaveGameInfoArray of the open slot, or -1 when no slot is open;
		/// OpenGameAtSlot sets it and CloseGame resets it.
		/// </summary>
		int _CurrentSaveGameSlot = -1;
		/// <summary>
		/// Also sizes _SaveGameInfoArray, since the static value is set before any instance field
		/// initializer runs. Slot directories therefore run from save0 to save9.
		/// </summary>
		public static readonly int SaveGameSlotCount = 10;

		/// <summary>
		/// A staged file held in memory under its normalized, slot-relative name. Close does
		/// nothing, so callers can close it after writing, as with any stream, while the data stays
		/// staged for a commit or a later read. ForceClose releases it once it has been committed.
		/// </summary>
		class	CMemoryFile		:	MemoryStream
			{
			public string	FileName;

			public override void Close()
				{
				// Do nothing
				}

			public void ForceClose()
				{
				base.Close();
				}
			}

		/// <summary>
		/// Files written to the open slot but not yet committed, at most one per normalized name.
		/// The list is cleared on commit, on CloseGame, on revert and when the credits load.
		/// </summary>
		List< CMemoryFile > _StagedFilesForSaving = new List< CMemoryFile >();

		/// <summary>
		/// Both names are relative to the slot directory, so slot 2's info file is
		/// "save2\SaveGameInfo.prop".
		/// </summary>
		public static readonly string SaveGameInfoFileName = "SaveGameInfo.prop";
		public static readonly string PlayerCharacterStateFileName = "PlayerCharacterState.prop";

		// END Save & Load Data

		// Begin Public Interfaces

		public CSaveGameInfo[] SaveGameInfoArray
			{
			get
				{
				return _SaveGameInfoArray;
				}
			}

		public CSaveGameInfo CurrentSaveGameInfo
			{
			get
				{
				// Returns null when no slot is open, so callers must check before use.
				if (_CurrentSaveGameSlot < 0)
					return null;

				return _SaveGameInfoArray[_CurrentSaveGameSlot];
				}
			}

		// END Public interface

		private StorageDevice _StorageDevice;
		private StorageContainer _StorageContainer;


		public void Refresh()
			{
			Globals.Console.Print("SaveManager: Refresh().", Color.Yellow);
			// Select A Storage Device

			IAsyncResult Result = StorageDevice.BeginShowSelector( null, null );
			// Each asynchronous begin is waited on at once, so Refresh blocks until the user picks
			// a device and the container opens.
			Result.AsyncWaitHandle.WaitOne();
			_StorageDevice = StorageDevice.EndShowSelector( Result );
			Result.AsyncWaitHandle.Close();

			// Open a StorageContainer Container

			Result = _StorageDevice.BeginOpenContainer( "The Sun At Night", null, null );
			Result.AsyncWaitHandle.WaitOne();
			_StorageContainer = _StorageDevice.EndOpenContainer( Result );
			Result.AsyncWaitHandle.Close();

			// Enumerate the save games

			// Refresh the infomation cached in the save game infos

			for (int CurrentSaveSlot = 0; CurrentSaveSlot < _SaveGameInfoArray.Length; CurrentSaveSlot++)
				{
				// The entry is cleared first, so a slot without an info file ends up null and
				// shows as empty.
				_SaveGameInfoArray[CurrentSaveSlot] = null;

				string SaveGameSlotDirectoryName = _GetSaveGameSlotDirectoryName( CurrentSaveSlot );

				// If the directores do not exist, create them.

				if (!_StorageContainer.DirectoryExists( SaveGameSlotDirectoryName ))
					{
					_StorageContainer.CreateDirectory( SaveGameSlotDirectoryName );
					}

				// Checked again after creating the directory; the rooms subdirectory is made
				// inside the slot directory.
				if (_StorageContainer.DirectoryExists( SaveGameSlotDirectoryName ))
					{
					if (!_StorageContainer.DirectoryExists( SaveGameSlotDirectoryName + "\\rooms" ))
						{
						_StorageContainer.CreateDirectory( SaveGameSlotDirectoryName + "\\rooms" );
						}

					// If the SaveGameInfo file exists, load it.

					string SaveGameInfoFilePath = Path.Combine( SaveGameSlotDirectoryName, SaveGameInfoFileName );
					// The info object is stored in the array before loading, so a file with
					// missing properties leaves the defaults in place.
					if (_StorageContainer.FileExists( SaveGameInfoFilePath ))
						{
						CSaveGameInfo SaveGameInfo = new CSaveGameInfo();
						_SaveGameInfoArray[CurrentSaveSlot] = SaveGameInfo;

						Stream StreamIn = _StorageContainer.OpenFile( SaveGameInfoFilePath, FileMode.Open, FileAccess.Read );
						SaveGameInfo.Load( StreamIn );
						StreamIn.Close();
						}
					}
				}

			Globals.Console.Print("  Done.", Color.Yellow);
			}

		public void LoadCreditsRoom()
			{
			// The credits play outside any slot, so an open slot is closed first, which drops its
			// staged files.
			if (_CurrentSaveGameSlot != -1)
				{
				Globals.Console.Print("  A save game slot [" + _CurrentSaveGameSlot.ToString() + "] is already open, we'll close it for you.", Color.Orange);
				CloseGame();
				}

			string RoomSourceFileName = Globals.Configuration.CreditrsRoomSource;

			// The extension check ignores case: "credits" becomes "credits.room", while
			// "Credits.ROOM" is kept as it is.
			if (!RoomSourceFileName.ToLower().EndsWith( ".room" ))
				RoomSourceFileName += ".room";

			// Staged files and player state are reset, so nothing from earlier play carries into
			// the credits.
			_StagedFilesForSaving.Clear();
			Globals.PlayerState.New();

			CPlayState PlayState = Globals.StateManager.State as CPlayState;

			if (PlayState != null)
				{
				Globals.PlayerGameObject.ClearAnimators();
				Globals.PlayerCameraGameObject.ClearAnimators();
				Globals.PlayerControllerBehavior.Frozen = false;
				// Unlike LoadCurrentGameState, the HUD stays hidden and the spawn is a fixed
				// position of (100,100) with zero velocity.
				Globals.DrawHud = false;

				MediaPlayer.Volume = Globals.Configuration.MusicVolume;

				PlayState.CharacterDialog.HideEverything();

				PlayState.Scene.Clear();
				PlayState.Scene.SetNextRoom( RoomSourceFileName, "PlayerSpawn", new Vector2( 100.0f, 100.0f ), Vector2.Zero, false );
				PlayState.Scene.SetFade( 0.0f, 0.0f );
				PlayState.Scene.SetFade( 1.0f, 1.0f );
				}
			}

		public void OpenGameAtSlot( int Slot )
			{
			Globals.Console.Print("SaveManager: OpenSaveGameAtSlot(" + Slot.ToString() + ")", Color.Yellow);
			// Slot must be from 0 to SaveGameSlotCount - 1; the index is not checked here.
			if (_CurrentSaveGameSlot != -1)
				{
				Globals.Console.Print("  A save game slot [" + _CurrentSaveGameSlot.ToString() + "] is already open, we'll close it for you.", Color.Orange);
				CloseGame();
				}

			_CurrentSaveGameSlot = Slot;

			// An empty slot becomes a new game that is written to storage at once. An existing
			// slot is only marked open, and LoadCurrentGameState must then be called to play it.
			if (_SaveGameInfoArray[_CurrentSaveGameSlot] == null)
				{
				// NEW GAME >>>

				Globals.Console.Print("  Save game does not exist at this slot yet, creating a new game", Color.Yellow);
				string RoomSourceFileName = Globals.Configuration.FirstRoomSource;

				// When FileManager can open Config.txt, its first line overrides the configured
				// first room.
				Stream StreamIn = Globals.FileManager.OpenFile( "Config.txt" );
				if (StreamIn != null)
					{
					StreamReader StreamReader = new StreamReader( StreamIn );
					RoomSourceFileName = StreamReader.ReadLine();
					StreamIn.Close();
					}
				
				if (!RoomSourceFileName.ToLower().EndsWith( ".room" ))
					RoomSourceFileName += ".room";

				// Properties

				CSaveGameInfo SaveGameInfo = new CSaveGameInfo();
				_SaveGameInfoArray[_CurrentSaveGameSlot] = SaveGameInfo;

				SaveGameInfo.Description = "New Game";
				SaveGameInfo.Room = RoomSourceFileName;

				// Both files go through staging, so they exist only in memory until the commit
				// below.
				Stream SaveGameInfoStream = OpenSaveSlotFileForSave( SaveGameInfoFileName );
				SaveGameInfo.Save( SaveGameInfoStream );
				SaveGameInfoStream.Close();

				// Player Character State >>>
				Globals.PlayerState.New();

				Stream PlayerCharacterStateStream = OpenSaveSlotFileForSave( PlayerCharacterStateFileName );
				Globals.PlayerState.Save( PlayerCharacterStateStream );
				PlayerCharacterStateStream.Close();

				// The commit creates the slot directory if it is missing, which matters after
				// DeleteGameAtSlot has removed it.
				_CommitStagedSaveSlotFiles();
				}
			
			Globals.Console.Print("  Done.", Color.Yellow);
			}

		public void DeleteGameAtSlot( int Slot )
			{
			Globals.Console.Print("SaveManager: DeleteGameAtSlot(" + Slot.ToString() + ")", Color.Yellow);
			// Only the matching open slot is closed; deleting a different slot leaves the open
			// game and its staged files alone.
			if (_CurrentSaveGameSlot == Slot)
				{
				Globals.Console.Print("  We are deleting a save game at the same slot as the currently opened save game. We'll close the current save game for you, and then we'll DELETE it (for you, because that's what you wanted).", Color.Orange);
				CloseGame();
				}

			string SaveGameSlotDirectoryName = _GetSaveGameSlotDirectoryName( Slot );

			// Removes the slot directory together with its rooms subdirectory; the next Refresh
			// recreates them empty.
			_DeleteFolderRecursively( _StorageContainer, SaveGameSlotDirectoryName );

			// Refresh the save game list

			_SaveGameInfoArray[Slot] = null;

			Globals.Console.Print("  Done.", Color.Yellow);
			}

		public void _DeleteFolderRecursively( StorageContainer StorageContainer, string DirectoryName )
			{
			// Deletes subdirectories first, then files, then the directory itself, so each
			// directory is empty by the time it is deleted. The recursion uses the names exactly
			// as GetDirectoryNames returns them.
			string[] FileName = _StorageContainer.GetFileNames( DirectoryName + "\\*" );
			string[] DirectoryNames = _StorageContainer.GetDirectoryNames( DirectoryName + "\\*" );

			for (int i = 0; i < DirectoryNames.Length; i++)
				_DeleteFolderRecursively( _StorageContainer, DirectoryNames[i] );

			for (int i = 0; i < FileName.Length; i++)
				_StorageContainer.DeleteFile( FileName[i] );

			_StorageContainer.DeleteDirectory( DirectoryName );

			Globals.Console.Print("  Deleted directory: \"" + DirectoryName + "\"");
			}

		public void LoadCurrentGameState()
			{
			Globals.Console.Print("SaveManager: LoadCurrentGameState() for slot [" + _CurrentSaveGameSlot.ToString() + "]", Color.Yellow);
			// Reads go through OpenSaveSlotFileForLoad, so staged, uncommitted files take priority
			// over stored ones.
			if (_CurrentSaveGameSlot == -1)
				{
				Globals.Console.Print("  Failed, a save slot is not currently open. You need to call OpenSaveGameAtSlot() to open a save slot.", Color.Red);
				return;
				}

			// Player Character State
			Stream PlayerCharacterStateStream = OpenSaveSlotFileForLoad( PlayerCharacterStateFileName );
			if (PlayerCharacterStateStream == null)
				{
				Globals.Console.Print("  Could not load game state, could not open stream.", Color.Red);
				return;
				}

			Globals.PlayerState.Load( PlayerCharacterStateStream );
			PlayerCharacterStateStream.Close();

			// Play time comes from the slot info rather than the player state file, so the clock
			// matches what the slot list shows.
			Globals.PlayerState.Time = _SaveGameInfoArray[_CurrentSaveGameSlot].Time;

			// The script globals Skip and Choice are reset to 0 so their values do not carry over
			// from a previous session.
			Wellalor.Game.Script.C2Script.GlobalProperties["Skip"] = new Wellalor.Game.Script.C2ScriptVariable( 0 );
			Wellalor.Game.Script.C2Script.GlobalProperties["Choice"] = new Wellalor.Game.Script.C2ScriptVariable( 0 );

			// Current Room

			CPlayState PlayState = Globals.StateManager.State as CPlayState;

			if (PlayState != null)
				{
				Globals.PlayerGameObject.ClearAnimators();
				Globals.PlayerCameraGameObject.ClearAnimators();
				Globals.PlayerControllerBehavior.Frozen = false;
				Globals.DrawHud = true;

				MediaPlayer.Volume = Globals.Configuration.MusicVolume;

				PlayState.CharacterDialog.HideEverything();

				PlayState.Scene.Clear();
				// The map network is built from the saved room before SetNextRoom queues that room
				// with the saved spawn name, location and velocity.
				PlayState.BuildMapNetwork( Globals.SaveManager.CurrentSaveGameInfo.Room );
				PlayState.Scene.SetNextRoom( Globals.SaveManager.CurrentSaveGameInfo.Room, Globals.SaveManager.CurrentSaveGameInfo.SpawnName, Globals.SaveManager.CurrentSaveGameInfo.SpawnLocation, Globals.SaveManager.CurrentSaveGameInfo.SpawnVelocity, false );
				PlayState.Scene.SetFade( 0.0f, 0.0f );
				PlayState.Scene.SetFade( 1.0f, 1.0f );
				}

			Debug.WriteLine( "  Done.", Color.Yellow );
			}

		public void SaveCurrentGameState( string Description, string Room, string SpawnName, Vector2 SpawnLocation, Vector2 SpawnVelocity )
			{
			Globals.Console.Print("SaveManager: SaveCurrentGameState() for slot [" + _CurrentSaveGameSlot.ToString() + "]", Color.Yellow);
			if (_CurrentSaveGameSlot == -1)
				{
				Globals.Console.Print("  Failed, a save slot is not currently open. You need to call OpenSaveGameAtSlot() to open a save slot.", Microsoft.Xna.Framework.Color.Red);
				return;
				}

			// Requires HotKeyArray to hold at least four entries. The values are copied into the
			// open slot's own info object, so SaveGameInfoArray shows the new description at once.
			CSaveGameInfo SaveGameInfo = CurrentSaveGameInfo;
			SaveGameInfo.Time = Globals.PlayerState.Time;
			SaveGameInfo.Description = Description;
			SaveGameInfo.Room = Room;
			SaveGameInfo.SpawnName = SpawnName;
			SaveGameInfo.SpawnLocation = SpawnLocation;
			SaveGameInfo.SpawnVelocity = SpawnVelocity;
			SaveGameInfo.HotKey0 = Globals.PlayerState.HotKeyArray[0].EntryID;
			SaveGameInfo.HotKey0Count = Globals.PlayerState.HotKeyArray[0].Count;
			SaveGameInfo.HotKey1 = Globals.PlayerState.HotKeyArray[1].EntryID;
			SaveGameInfo.HotKey1Count = Globals.PlayerState.HotKeyArray[1].Count;
			SaveGameInfo.HotKey2 = Globals.PlayerState.HotKeyArray[2].EntryID;
			SaveGameInfo.HotKey2Count = Globals.PlayerState.HotKeyArray[2].Count;
			SaveGameInfo.HotKey3 = Globals.PlayerState.HotKeyArray[3].EntryID;
			SaveGameInfo.HotKey3Count = Globals.PlayerState.HotKeyArray[3].Count;

			Stream SaveGameInfoStream = OpenSaveSlotFileForSave( SaveGameInfoFileName );
			SaveGameInfo.Save( SaveGameInfoStream );
			SaveGameInfoStream.Close();

			// Player Character State >>>

			Stream PlayerCharacterStateStream = OpenSaveSlotFileForSave( PlayerCharacterStateFileName );
			Globals.PlayerState.Save( PlayerCharacterStateStream );
			PlayerCharacterStateStream.Close();

			// Current Room

			CPlayState PlayState = Globals.StateManager.State as CPlayState;
			if (PlayState != null)
				{
				// The current room is staged under its own room path, next to any room files
				// staged earlier through OpenSaveSlotFileForSave, and all of them reach storage in
				// one commit.
				Stream StreamOut = OpenSaveSlotFileForSave( PlayState.Scene.CurrentRoom );
				PlayState.Scene.Save( StreamOut, true, false );
				StreamOut.Close();
				}

			// Writes every staged file, not only the three staged above.
			_CommitStagedSaveSlotFiles();

			Globals.Console.Print("  Done.", Microsoft.Xna.Framework.Color.Yellow);
			}

		public void RevertCurrentGameState()
			{
				try
				{
			// Dropping the staged files first makes the reload read only committed files, which
			// undoes everything since the last save or new game.
			_StagedFilesForSaving.Clear();
			LoadCurrentGameState();

				}
				catch( Exception E )
				{
					// If the reload throws, the error is logged and, when in the play state, the
					// player is sent to the file select screen.
					Globals.Console.Print("Failed to load: " + E.ToString() );

					CPlayState PlayState = Globals.StateManager.State as CPlayState;
					if (PlayState != null)
						PlayState.GoToFileSelectScreen();
				}
			}

		public void CloseGame()
			{
			Globals.Console.Print("SaveManager: CloseGame() for slot [" + _CurrentSaveGameSlot.ToString() + "]", Color.Yellow);
			if (_CurrentSaveGameSlot == -1)
				{
				Globals.Console.Print("  Failed, a save slot is not currently open. You need to call OpenSaveGameAtSlot() to open a save slot.", Color.Red);
				return;
				}

			// Uncommitted changes are discarded; files that were already committed stay in
			// storage.
			_StagedFilesForSaving.Clear();

			_CurrentSaveGameSlot = -1;

			Globals.Console.Print("  Done.", Color.Yellow);
			}

		private string _GetSaveGameSlotDirectoryName( int Slot )
			{
			// Slot 3 gives "save3", the same names that Refresh creates.
			return "save" + Slot.ToString();
			}

		void _CommitStagedSaveSlotFiles()
			{
			Globals.Console.Print("SaveManager: _CommitStagedFiles()", Color.Yellow);
			if (_CurrentSaveGameSlot == -1)
				{
				Globals.Console.Print("  Failed, a save slot is not currently open. You need to call OpenSaveGameAtSlot() to open a save slot.", Color.Red);
				return;
				}

			foreach (CMemoryFile MemoryStream in _StagedFilesForSaving)
				{
				// A staged FileName of "rooms\a.room" in slot 3 gives the path
				// "save3\rooms\a.room" and the directory "save3\rooms".
				string FilePath = Path.Combine( _GetSaveGameSlotDirectoryName( _CurrentSaveGameSlot ), MemoryStream.FileName  );

				string DirectoryPath = Path.GetDirectoryName( FilePath );
				if (!_StorageContainer.DirectoryExists( DirectoryPath ))
					{
					_StorageContainer.CreateDirectory( DirectoryPath );
					}

				// FileMode.Create replaces any existing file, so each commit writes the full
				// staged content.
				Stream StreamOut = _StorageContainer.OpenFile( FilePath, FileMode.Create, FileAccess.Write );

				// The rewind is needed because the position sits at the end after writing; the
				// whole length is then read into one buffer and written out.
				MemoryStream.Position = 0;
				byte[] Buffer = new byte[MemoryStream.Length];
				MemoryStream.Read( Buffer, 0, Buffer.Length );
				StreamOut.Write( Buffer, 0, Buffer.Length );

				StreamOut.Close();
				MemoryStream.ForceClose();
				}

			_StagedFilesForSaving.Clear();

			Globals.Console.Print("  Done", Color.Yellow);
			}

		public Stream OpenSaveSlotFileForLoad( string File )
			{
			Globals.Console.Print("SaveManager: OpenFileForLoad(\"" + File.Replace('\\', '/') + "\")", Color.Yellow);
			if (_CurrentSaveGameSlot == -1)
				{
				Globals.Console.Print("  Failed, a save slot is not currently open. You need to call OpenSaveGameAtSlot() to open a save slot.", Color.Red);
				return null;
				}

			// Names are normalized to lower case with backslashes, the same key
			// OpenSaveSlotFileForSave stores, so "Rooms/A.room" finds "rooms\a.room".
			File = File.ToLower().Replace( '/', '\\' );
			foreach (CMemoryFile MemoryStream in _StagedFilesForSaving)
				{
				if (MemoryStream.FileName.ToLower() == File)
					{
					Globals.Console.Print("  Done, found existing staged file.", Color.Yellow);
					// The staged stream is returned rewound, and because its Close does nothing,
					// reading it does not remove it from staging.
					MemoryStream.Position = 0;
					return MemoryStream;
					}
				}

			string FilePath = Path.Combine( _GetSaveGameSlotDirectoryName( _CurrentSaveGameSlot ), File  );

			// Any failure to open, including a missing file, is swallowed and gives null.
			try
				{
				Stream Stream = _StorageContainer.OpenFile( FilePath, FileMode.Open, FileAccess.Read );
				Globals.Console.Print("  Done, found existing permanent file.", Color.Yellow);
				return Stream;
				}
			catch
				{
				}

			Globals.Console.Print("  Done, could not find the requested file.", Color.Orange);
			return null;
			}

		public Stream OpenSaveSlotFileForSave( string File )
			{
			Globals.Console.Print("SaveManager: OpenFileForSave(\"" + File.Replace('\\', '/') + "\")", Color.Yellow);
			if (_CurrentSaveGameSlot == -1)
				{
				Globals.Console.Print("  Failed, a save slot is not currently open. You need to call OpenSaveGameAtSlot() to open a save slot.", Color.Red);
				return null;
				}

			File = File.ToLower().Replace( '/', '\\' );
			// Reuses the staged entry with the same normalized name, so each name appears only
			// once and the caller writes its full new content.
			foreach (CMemoryFile MemoryStream in _StagedFilesForSaving)
				{
				if (MemoryStream.FileName.ToLower() == File)
					{
					Globals.Console.Print("  Done, found an existing staged file.", Color.Yellow);
					// The existing contents are discarded and the position is reset.
					MemoryStream.SetLength( 0 );
					MemoryStream.Position = 0;
					return MemoryStream;
					}
				}

			Globals.Console.Print("  Done, created a new staged file.", Color.Yellow);

			// Creates a new staged file; nothing reaches storage until the next commit.
			CMemoryFile MemoryFile = new CMemoryFile();
			MemoryFile.FileName = File;

			_StagedFilesForSaving.Add( MemoryFile );
			return MemoryFile;
			}

		/// <summary>
		/// User files live at the container root, outside the slot directories. They bypass
		/// staging, touch storage directly and need no open slot.
		/// </summary>
		public Stream OpenUserFileForLoad( string FileName )
			{
			if (_StorageContainer.FileExists( FileName ))
				{
				return _StorageContainer.OpenFile( FileName, FileMode.Open, FileAccess.Read );
				}
			// A missing file gives null rather than an exception.
			return null;
			}

		public Stream OpenUserFileForSave( string FileName )
			{
			// FileMode.Create truncates an existing file before writing.
			return _StorageContainer.OpenFile( FileName, FileMode.Create, FileAccess.Write );
			}

		public void DeleteUserFile( string FileName )
			{
			// Deleting a file that does not exist does nothing.
			if (_StorageContainer.FileExists( FileName ))
				{
				_StorageContainer.DeleteFile( FileName );
				}
			}
		}
	}
