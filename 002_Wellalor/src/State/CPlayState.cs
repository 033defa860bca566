/*
 * Runs the play session: it owns the menu and in-game interface layers plus the scene, and each
 * frame routes Update and Draw either to the main menu or to gameplay. During gameplay the scene
 * and character dialog advance only while there is no game over screen, the pause screen is fully
 * transparent and no hacking puzzle is open, while player state, HUD and overlays keep updating.
 * Hacking puzzles and the game over screen are nullable fields that exist only while active. The
 * constructor starts music and can set up a play-test session from its arguments, and prefab files
 * are cached as in-memory streams in a global dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using Wellalor;
using Wellalor.Game;
using Wellalor.Game.Database;
using Wellalor.Data;
using Wellalor.Interface;
using Wellalor.Interface.Hacking;

using Wellalor.Game.Behavior;

namespace Wellalor.State
{
    // A playing state is one of the standard game states. The owner "Game1.cs"
    // can swap between these states as necessary.
    public class CPlayState : IGameState
    {
        private UIConfirmationBox   _ConfirmationBox;
        private UIMessageOverlay    _CharacterDialog;
        private UIMainMenuScreen    _MainMenuScreen;
        private UIPauseScreen       _PauseMenuScreen;
        private UIGameOverScreen    _GameOverScreen;
        private CHackingInterface   _HackingInterface;
        private UIHUDOverlay        _HudOverlay;
        private UIHotKeyOverlay     _HotKeyOverlay;
        private UIWeaponOverlay     _WeaponOverlay;
        private UISkillOverlay      _SkillOverlay;
        private CScene              _Scene;
        /// <summary>
        /// Resource path of the music loaded by the constructor; the setter only stores the value
        /// and does not switch the playing song.
        /// </summary>
        private string _CurrentSong = "Songs/L V";
        
        public UIConfirmationBox ConfirmationBox
        {
            get { return _ConfirmationBox; }
        }

        public UIMessageOverlay CharacterDialog { get { return _CharacterDialog; } }

        public UIPauseScreen PauseScreen { get { return _PauseMenuScreen; } }

        public CHackingInterface HackingInterface { get { return _HackingInterface; } }
        public UIHUDOverlay HudOverlay { get { return _HudOverlay; } }
        public UIHotKeyOverlay HotKeyOverlay { get { return _HotKeyOverlay; } }
        public UIWeaponOverlay WeaponOverlay { get { return _WeaponOverlay; } }
        public UISkillOverlay SkillOverlay { get { return _SkillOverlay; } }
        /// <summary>
        /// True only while the confirmation box is showing; pause and hacking screens do not count.
        /// </summary>
        public bool HasInputFocus { get { return _ConfirmationBox.Showing; } }
        public CScene Scene { get { return _Scene; } }
        public string CurrentSong { get { return _CurrentSong;  } set { _CurrentSong = value;  } }

        /// <summary>
        /// Parses the map network starting from EntryRoom's PlayerSpawn point, then starts the HUD;
        /// the play-test setup calls this before choosing the first room.
        /// </summary>
        public void BuildMapNetwork( string EntryRoom )
        {
            _PauseMenuScreen.MapScreen.ParseMapNetwork(EntryRoom, "PlayerSpawn");
            _HudOverlay.Start();
        }
        
        public void GoToMainScreen( )
        {
            _MainMenuScreen.GoToMainScreen();
        }

        public void GoToFileSelectScreen()
        {
            _MainMenuScreen.GoToFileSelectScreen();
        }

        /// <summary>
        /// Update's ReadyToClose path also stops the hacking background sound and restores the
        /// reticle; this method only clears the field, which lets the scene update again.
        /// </summary>
        public void ClearHackingInterface()
        {
            _HackingInterface = null;
        }

        /// <summary>
        /// With args[0] equal to PlayTestRoom and a room name in args[1], a full play-test session
        /// is built; otherwise only the music and the scene are started.
        /// </summary>
        public CPlayState(string[] args)
        {
            _ConfirmationBox     = new UIConfirmationBox();
            _CharacterDialog     = new UIMessageOverlay();
            _MainMenuScreen      = new UIMainMenuScreen();
            _PauseMenuScreen     = new UIPauseScreen(this);
            _HudOverlay          = new UIHUDOverlay(this);
            _HotKeyOverlay       = new UIHotKeyOverlay();
            _SkillOverlay        = new UISkillOverlay();
            _WeaponOverlay       = new UIWeaponOverlay();

            // Startup music
            CurrentSong = CurrentSong;
            // Any song already playing is stopped first; if the load returns null, nothing plays.
            MediaPlayer.Stop();
            Song TempSong = Globals.ResourceManager.LoadSong(CurrentSong);
            if (TempSong != null)
            {
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Play(TempSong);
            }

            _Scene           = new CScene();

            if (args != null)
            {
                if (args.Length > 0)
                {
                    if (args[0] == "PlayTestRoom" && args.Length > 1)
                    {
                        // Player state is reset before the loadout is granted, so the grants below
                        // start from the state New leaves.
                        Globals.PlayerState.New();

                        // Build default Character
                        CWeaponEntry TempEntry;
                        CItemEntry TempItem;
                        List<CWeaponEntry> WeaponList = new List<CWeaponEntry>();
                        // Each of the six weapons is looked up by name, unlocked, given a full
                        // stack of its ammo item when that item exists, and appended to
                        // WeaponList; a missing weapon only logs a red console error and is
                        // skipped.
                        TempEntry = Globals.WeaponDatabase.FindWeaponEntry("Blaster");
                        if (TempEntry != null)
                        {
                            Globals.PlayerState.UnlockWeapon(TempEntry.ID);
                            TempItem = Globals.ItemDatabase.FindItemEntry(TempEntry.AmmoItemEntryID);
                            if (TempItem != null)
                            {
                                Globals.PlayerState.AddItem(TempItem.ID, TempItem.MaxStack, true);
                            }
                            WeaponList.Add(TempEntry);
                        }
                        else
                            Globals.Console.Print("Error: Could not load Blaster.", Color.Red);

                        TempEntry = Globals.WeaponDatabase.FindWeaponEntry("MachineGun");
                        if (TempEntry != null)
                        {
                            Globals.PlayerState.UnlockWeapon(TempEntry.ID);
                            TempItem = Globals.ItemDatabase.FindItemEntry(TempEntry.AmmoItemEntryID);
                            if (TempItem != null)
                            {
                                Globals.PlayerState.AddItem(TempItem.ID, TempItem.MaxStack, true);
                            }
                            WeaponList.Add(TempEntry);
                        }
                        else
                            Globals.Console.Print("Error: Could not load MachineGun.", Color.Red);

                        TempEntry = Globals.WeaponDatabase.FindWeaponEntry("LaserBeam");
                        if (TempEntry != null)
                        {
                            Globals.PlayerState.UnlockWeapon(TempEntry.ID);
                            TempItem = Globals.ItemDatabase.FindItemEntry(TempEntry.AmmoItemEntryID);
                            if (TempItem != null)
                            {
                                Globals.PlayerState.AddItem(TempItem.ID, TempItem.MaxStack, true);
                            }
                            WeaponList.Add(TempEntry);
                        }
                        else
                            Globals.Console.Print("Error: Could not load LaserBeam.", Color.Red);

                        TempEntry = Globals.WeaponDatabase.FindWeaponEntry("LightningGun");
                        if (TempEntry != null)
                        {
                            Globals.PlayerState.UnlockWeapon(TempEntry.ID);
                            TempItem = Globals.ItemDatabase.FindItemEntry(TempEntry.AmmoItemEntryID);
                            if (TempItem != null)
                            {
                                Globals.PlayerState.AddItem(TempItem.ID, TempItem.MaxStack, true);
                            }
                            WeaponList.Add(TempEntry);
                        }
                        else
                            Globals.Console.Print("Error: Could not load LightningGun.", Color.Red);
  
                        TempEntry = Globals.WeaponDatabase.FindWeaponEntry("Shotgun");
                        if (TempEntry != null)
                        {
                            Globals.PlayerState.UnlockWeapon(TempEntry.ID);
                            TempItem = Globals.ItemDatabase.FindItemEntry(TempEntry.AmmoItemEntryID);
                            if (TempItem != null)
                            {
                                Globals.PlayerState.AddItem(TempItem.ID, TempItem.MaxStack, true);
                            }
                            WeaponList.Add(TempEntry);
                        }
                        else
                            Globals.Console.Print("Error: Could not load Shotgun.", Color.Red);

                        TempEntry = Globals.WeaponDatabase.FindWeaponEntry("RocketLauncher");
                        if (TempEntry != null)
                        {
                            Globals.PlayerState.UnlockWeapon(TempEntry.ID);
                            TempItem = Globals.ItemDatabase.FindItemEntry(TempEntry.AmmoItemEntryID);
                            if (TempItem != null)
                            {
                                Globals.PlayerState.AddItem(TempItem.ID, TempItem.MaxStack, true);
                            }
                            WeaponList.Add(TempEntry);
                        }
                        else
                            Globals.Console.Print("Error: Could not load RocketLauncher.", Color.Red);

                        // Hotkeys 0 to 3 go to the first four weapons found, in list order; with
                        // all six present Shotgun and RocketLauncher stay unbound, and if Blaster
                        // is missing slot 0 gets MachineGun and Shotgun takes slot 3.
                        int MaxCount = 4;
                        if (WeaponList.Count < MaxCount)
                            MaxCount = WeaponList.Count;
                        for (int a = 0; a < MaxCount; a++)
                        {
                            Globals.PlayerState.BindHotKeyToWeapon(a, WeaponList[a].ID);
                        }

                        // Unlock grenades
                        for (int a = 0; a < Globals.GrenadeModDatabase.GrenadeModEntryList.Count; a++)
                        {
                            // Every grenade mod in the database is unlocked, each list entry being
                            // cast to CGrenadeModEntry.
                            CGrenadeModEntry GrenadeMod = (CGrenadeModEntry)Globals.GrenadeModDatabase.GrenadeModEntryList[a];
                            Globals.PlayerState.UnlockGrenadeMod(GrenadeMod.ID);
                        }
                        // Grenades are stocked at one full stack when the item exists.
                        TempItem = Globals.ItemDatabase.FindItemEntry("Grenade");
                        if (TempItem != null)
                        {
                            Globals.PlayerState.AddItem(TempItem.ID, TempItem.MaxStack, true);
                        }

                        // The room from args[1] is both the map root and the first room, entered
                        // at its PlayerSpawn point; hiding the main menu makes Update and Draw
                        // take the gameplay branch.
                        BuildMapNetwork(args[1]);
                        _Scene.SetNextRoom(args[1], "PlayerSpawn", Vector2.Zero, Vector2.Zero, false);
                        _MainMenuScreen.Showing = false;

                        // Health and armor are filled to their max stats once the loadout is set
                        // up.
                        Globals.PlayerState.Health = Globals.PlayerState.GetStat(EStat.HealthMax).Value;
                        Globals.PlayerState.ArmorIntegrity = Globals.PlayerState.GetStat(EStat.ArmorIntegrityMax).Value;
                    }
                }
            }

            // Runs in every case, with or without a play-test room.
            _Scene.Start(false);
        }

        public override void Update(GameTime GameTime)
        {
            // Facilitate gameTime
            Globals.TimeManager = GameTime;
            Globals.Console.Update(GameTime);

            // The flag is reset at the start of each frame, before the scene or interfaces can set
            // it.
            Globals.ThePlayerActivatedSomethingThisFrame = false;

            // While the main menu shows, only it and the confirmation box update; player state,
            // scene and overlays stay frozen.
            if (_MainMenuScreen.Showing)
            {
                _MainMenuScreen.Update();
                _ConfirmationBox.Update();
            }
            else
            {
                // Player state, the confirmation box, HUD and overlays update on every gameplay
                // frame, paused or not.
                Globals.PlayerState.Update();

                // Interfaces
                _ConfirmationBox.Update();
                _HudOverlay.Update();
                _HotKeyOverlay.Update();
                _SkillOverlay.Update();
                _WeaponOverlay.Update();

                // The null check makes one game over screen per fade: once it reaches Opacity 0 it
                // is cleared, and if the player object is still inactive a new one is made on the
                // next frame.
                if (!Globals.PlayerGameObject.Active && _GameOverScreen == null)
                {
                    _GameOverScreen = new UIGameOverScreen(this);
                }

                // Gameplay advances only with no game over screen, the pause screen fully faded
                // out and no puzzle open; a partly faded pause screen still freezes the scene.
                if (_GameOverScreen == null && _PauseMenuScreen.Opacity == 0.0f && _HackingInterface == null && _GameOverScreen == null)
                {
                    _Scene.Update();
                    _CharacterDialog.Update();
                }

                // Runs after the scene step, so the scene check above used the pause opacity from
                // the previous frame.
                _PauseMenuScreen.Update();

                // Handle Hacking interface
                if (_HackingInterface != null)
                {
                    // The reticle is hidden on every frame a puzzle exists.
                    _HudOverlay.HideReticle = true;
                    if (_HackingInterface.ReadyToClose)
                    {
                        // Closing stops the hacking background sound when one is loaded, drops the
                        // interface and brings the reticle back.
                        if (Globals.HackingBackgroundSFX != null) Globals.HackingBackgroundSFX.Stop();
                        _HackingInterface = null;
                        _HudOverlay.HideReticle = false;
                    }
                    else if (_PauseMenuScreen.Opacity == 0.0f)
                    {
                        // The puzzle pauses along with the pause screen, using the opacity just
                        // updated above.
                        _HackingInterface.Update(GameTime);
                    }
                }

                // Handle game over screen
                if (_GameOverScreen != null)
                {
                    _GameOverScreen.Update();
                    // Exactly zero opacity marks the screen as finished, so it can be dropped.
                    if (_GameOverScreen.Opacity == 0.0f)
                    {
                        _GameOverScreen = null;
                    }
                }

                // Make sure mouse is correct
                if (!_PauseMenuScreen.Showing && !_ConfirmationBox.Showing)
                {
                    // The mouse is hidden unless the pause screen or confirmation box is showing;
                    // in those cases it is left unchanged here.
                    Globals.ControlManager.ShowMouse = false;
                }
            }
        }

        /// <summary>
        /// Draws back to front, so later calls appear on top: the confirmation box and game over
        /// screen cover the gameplay layers, and the console, when enabled, covers everything in
        /// either branch.
        /// </summary>
        public override void Draw(SpriteBatch SpriteBatch)
        {
            if (_MainMenuScreen.Showing)
            {
                Globals.GraphicsDevice.Clear(Color.Black);
                _MainMenuScreen.Draw( SpriteBatch );
                _ConfirmationBox.Draw(SpriteBatch);
            }
            else
            {
                _Scene.Draw();

                if (_HackingInterface != null) _HackingInterface.Draw( SpriteBatch );
                // Character dialog is hidden while the pause screen shows, and the HUD until the
                // pause screen has fully faded.
                if (!_PauseMenuScreen.Showing)
                {
                    _CharacterDialog.Draw(SpriteBatch);
                }
                _PauseMenuScreen.Draw(SpriteBatch);
                if (_PauseMenuScreen.Opacity == 0.0f)
                {
                    _HudOverlay.Draw(SpriteBatch);
                }

                // Overlays
                _HotKeyOverlay.Draw(SpriteBatch);
                _SkillOverlay.Draw(SpriteBatch);
                _WeaponOverlay.Draw(SpriteBatch);

                _ConfirmationBox.Draw(SpriteBatch);

                if (_GameOverScreen != null)
                {
                    _GameOverScreen.Draw(SpriteBatch);
                }
            }

            if (Globals.DrawConsole)
            {
                Globals.Console.Draw(SpriteBatch);
            }
        }

        public void LoadGlobalPrefabs()
        {
            // Every configured global prefab is cached and preloaded up front; the returned
            // streams are not kept here because the global dictionary holds them.
            for (int i = 0; i < Globals.Configuration.GlobalPrefabList.Count; i++)
            {
                CachePrefab(Globals.Configuration.GlobalPrefabList[i].Value);
            }
        }

        public MemoryStream CachePrefab(string PrefabSource)
        {
            MemoryStream PrefabMemoryStream = null;
            // Keys are lower-cased, use forward slashes and end in .prefab, so Enemies\Drone and
            // enemies/drone.prefab share the key enemies/drone.prefab and the file
            // Prefabs/enemies/drone.prefab.
            string Source = PrefabSource.ToLower().Replace('\\', '/');
            if (Source.EndsWith(".prefab") == false)
            {
                Source += ".prefab";
            }

            // A cache hit returns the cached stream itself, shared with every other caller; its
            // position is not reset here.
            if (Globals.GlobalCachedPrefabDictionary.ContainsKey(Source))
            {
                PrefabMemoryStream = Globals.GlobalCachedPrefabDictionary[Source];
            }
            else
            {
                // A missing file logs a message, returns null and caches nothing, so a later call
                // tries the file again.
                Stream ObjectFile = Globals.FileManager.OpenFile("Prefabs/" + Source);
                if (ObjectFile != null)
                {
                    // Copy file to a memory stream, then close the file
                    PrefabMemoryStream = new MemoryStream();
                    // The whole file is copied into memory so the file can be closed and later
                    // requests need no file access.
                    byte[] tempBytes = new byte[ObjectFile.Length];
                    ObjectFile.Read(tempBytes, 0, (int)ObjectFile.Length);
                    PrefabMemoryStream.Write(tempBytes, 0, tempBytes.Length);

                    // Now close the file and save off the MemoryStream
                    ObjectFile.Close();
                    Globals.GlobalCachedPrefabDictionary[Source] = PrefabMemoryStream;

                    // Execute a preload on this prefab
                    CGameObject GameObject = new CGameObject(null);
                    PrefabMemoryStream.Seek(0, SeekOrigin.Begin);
                    GameObject.Load(PrefabMemoryStream, null);
                    GameObject.Preload();
                    Globals.Console.Print("Preloaded Prefab: " + Source);
                }
                else
                    Globals.Console.Print("Unable to load prefab: " + Source);
            }
            return PrefabMemoryStream;
        }

        public void ClearPrefabCache()
        {
            // Drops every cached stream; the next CachePrefab for a key reopens the file and
            // preloads it again.
            Globals.GlobalCachedPrefabDictionary.Clear();

        }

        public void CreateNewHackingPuzzle( int difficulty, BEDoor doorBehavior, string miscText = "" )
        {
            // Any open puzzle is replaced; guard count and type come from the door, and once the
            // field is set Update stops advancing the scene until the puzzle closes.
            _HackingInterface = new CHackingInterface();
            _HackingInterface.GenerateNewRandomSet(difficulty, doorBehavior.NumberOfGuards, doorBehavior.GuardType);
            _HackingInterface.SetTargetDoor(doorBehavior);
            _HackingInterface.SetMiscInfo(miscText);
            if (Globals.HackingOpen != null) Globals.HackingOpen.Play();
        }

        public void CreateNewHackingPuzzle(int difficulty, BEModConsole consoleBehavior, string miscText = "")
        {
            // Same setup as the door overload, but targets a mod console.
            _HackingInterface = new CHackingInterface();
            _HackingInterface.GenerateNewRandomSet(difficulty, consoleBehavior.NumberOfGuards, consoleBehavior.GuardType);
            _HackingInterface.SetTargetConsole(consoleBehavior);
            _HackingInterface.SetMiscInfo(miscText);
            if (Globals.HackingOpen != null) Globals.HackingOpen.Play();
        }

        public void CreateNewHackingPuzzle(int difficulty, BEHackable consoleBehavior, string miscText = "")
        {
            // Same setup for any hackable object, passed to SetTargetConsole.
            _HackingInterface = new CHackingInterface();
            _HackingInterface.GenerateNewRandomSet(difficulty, consoleBehavior.NumberOfGuards, consoleBehavior.GuardType);
            _HackingInterface.SetTargetConsole(consoleBehavior);
            _HackingInterface.SetMiscInfo(miscText);
            if (Globals.HackingOpen != null) Globals.HackingOpen.Play();
        }


    }
}
