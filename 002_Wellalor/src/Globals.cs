/*
 * Holds process-wide game state that does not belong to any one object: flags, manager instances,
 * loaded databases, fonts, textures, sound effects and screen-derived interface scales.
 * StartTheEngine has to run before the managers, fonts and sounds are used, since they start as
 * null. It builds the console and managers in order and sets the resolution from the viewport. It
 * then preloads fonts and icons, reads the configuration and base stats, loads each database file
 * that opens, loads the sounds named in BasePlayerStats, applies volumes and finally caches the
 * configured global prefabs. CachePrefab keeps each prefab's bytes in a shared dictionary, so
 * later requests for the same normalized name reuse one MemoryStream.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

using Wellalor;
using Wellalor.Game;
using Wellalor.Game.Script;
using Wellalor.Game.Database;
using Wellalor.Game.Behavior;
using Wellalor.Manager;
using Wellalor.Interface;
using Wellalor.Graphics;
using Wellalor.Data;

namespace Wellalor
{
    /*
     * Static class - Globals
     * 
     * Purpose
     * Global shared space for objects which do not fit into any specific game object
     */
    public static class Globals
    {
        public static Vector2 LastAimVector;

        /// <summary>
        /// Divisor for turning millisecond timings into seconds, e.g. 500 ms / 1000 = 0.5 s.
        /// </summary>
        public const float MillisecondsPerSecond = 1000.0f;
        /// <summary>
        /// StartTheEngine sets this when Configuration.FullScreenMode is on; nothing in this class
        /// clears it.
        /// </summary>
        public static bool TogglingScreenResize = false;
        public static bool ChangingRooms = false;
        /// <summary>
        /// Copied from the RunningInEditor argument of StartTheEngine.
        /// </summary>
        public static bool EditorMode = false;
        public static bool Remapping = false;

        /// <summary>
        /// Five tiered multipliers rising in steps of 0.1 from 1.1 to 1.5; they are public mutable
        /// fields, not constants.
        /// </summary>
        public static float NanoEfficiency1 = 1.1f;
        public static float NanoEfficiency2 = 1.2f;
        public static float NanoEfficiency3 = 1.3f;
        public static float NanoEfficiency4 = 1.4f;
        public static float NanoEfficiency5 = 1.5f;

        /// <summary>
        /// Five tiered factors falling in steps of 0.1 from 0.9 to 0.5, also mutable.
        /// </summary>
        public static float NanoBreadownReduction1 = 0.9f;
        public static float NanoBreakdownReduction2 = 0.8f;
        public static float NanoBreakdownReduction3 = 0.7f;
        public static float NanoBreakdownReduction4 = 0.6f;
        public static float NanoBreakdownReduction5 = 0.5f;

        public static bool PauseRoom = false;
        public static bool LoadGame = false;
        public static bool LostFocus = false;

        /// <summary>
        /// Stays null until StartTheEngine builds it from the assembly version's revision number,
        /// e.g. revision 42 gives "rev42".
        /// </summary>
        public static string VersionString = null;

        public static bool Running = true;
        public static bool Active = true;

        public static bool DrawDebug = false;
        public static bool DrawConsole = false;
        public static bool DrawHud = true;
        public static bool HideHud = false;

        public static bool ThePlayerActivatedSomethingThisFrame = false;

        public static string CurrentActivity = "";

        /// <summary>
        /// One shared generator for the whole game; System.Random is not thread-safe, so concurrent
        /// use from several threads is not supported.
        /// </summary>
        public static Random Random = new Random();

        #region Static Variables

        /* Content Manager */
        public static ContentManager _ContentManager = null;

        /* Player Character */
        public static CGameObject PlayerGameObject = null;
        public static BEPlayerController PlayerControllerBehavior = null;
        public static CGameObject PlayerCameraGameObject = null;
        public static BECameraController PlayerCameraControllerBehavior = null;

        /* Player State */
        public static CPlayerState PlayerState = new CPlayerState();

        /* Time Variables */
        public static GameTime TimeManager = null;

        /* File Manager */
        public static CFileManager FileManager = null;

        /// <summary>
        /// Created in StartTheEngine and used there for every texture, font and sound load.
        /// </summary>
        public static CResourceManager ResourceManager = null;

        /// <summary>
        /// Refreshed immediately after construction in StartTheEngine.
        /// </summary>
        public static CSaveManager SaveManager = null;

        /// <summary>
        /// Loads its control map file right after construction.
        /// </summary>
        public static CControlManager ControlManager = null;

        public static CStateManager StateManager = null;

        /// <summary>
        /// Created first in StartTheEngine so later steps, including CachePrefab, can print to it.
        /// </summary>
        public static UIConsoleOverlay Console = null;

        public static readonly string _ConfigurationFile = "Config.prop";
        /// <summary>
        /// Null until StartTheEngine reads it; LoadGlobalPrefabs depends on it.
        /// </summary>
        public static CConfiguration Configuration = null;

        public static readonly string _BasePlayerStatsFile = "BasePlayerStats.prop";
        public static CBasePlayerStats BasePlayerStats = null;

        public static readonly string _BasePlayerOptionsFile = "BasePlayerOptions.prop";
        public static CBasePlayerOptions BasePlayerOptions = null;

        /// <summary>
        /// Each database field already holds a constructed instance, so it is non-null even when
        /// its file does not open and StartTheEngine skips Load.
        /// </summary>
        public static readonly string _CharacterDatabaseFile = "CharacterDatabase.prop";
        public static CCharacterDatabase CharacterDatabase = new CCharacterDatabase();

        public static readonly string _CodexDatabaseFile = "CodexDatabase.prop";
        public static CCodexDatabase CodexDatabase = new CCodexDatabase();

        public static readonly string _GrenadeModDatabaseFile = "GrenadeModDatabase.prop";
        public static CGrenadeModDatabase GrenadeModDatabase = new CGrenadeModDatabase();

        public static readonly string _ItemDatabaseFile = "ItemDatabase.prop";
        public static CItemDatabase ItemDatabase = new CItemDatabase();

        public static readonly string _SkillDatabaseFile = "SkillDatabase.prop";
        public static CSkillDatabase SkillDatabase = new CSkillDatabase();

        public static readonly string _WeaponDatabaseFile = "WeaponDatabase.prop";
        public static CWeaponDatabase WeaponDatabase = new CWeaponDatabase();

        /// <summary>
        /// Assigned in StartTheEngine just after ScreenResolution is set from this device's
        /// viewport.
        /// </summary>
        public static GraphicsDevice GraphicsDevice = null;
        /// <summary>
        /// These backing fields are written only through the ScreenResolution setter; until it runs
        /// they stay at zero.
        /// </summary>
        private static int2 _ScreenResolution = new int2(0, 0);
        private static int2 _ScreenResolutionHalf = new int2(0, 0);

        /// <summary>
        /// Both scales default to 0 until ScreenResolution is first assigned.
        /// </summary>
        private static float _InterfaceScaleNonTitleSafe;
        private static float _InterfaceScale;

        public static SpriteFont FontNormal = null;
        public static SpriteFont FontNormalOutline = null;
        public static SpriteFont FontNormalGlow = null;
        public static SpriteFont FontBold = null;
        public static SpriteFont FontBoldOutline = null;
        public static SpriteFont FontBoldGlow = null;
        public static SpriteFont FontHacking = null;

        /// <summary>
        /// Loaded from "Interface/Pixel" during StartTheEngine.
        /// </summary>
        public static Texture2D Pixel = null;

        public static Texture2D IconGamepadButtonA = null;
        public static Texture2D IconGamepadButtonB = null;
        public static Texture2D IconGamepadButtonX = null;
        public static Texture2D IconGamepadButtonY = null;

        /// <summary>
        /// Fields typed SoundEffectInstance are looped, individually controlled instances; plain
        /// SoundEffect fields hold the loaded effect. Any of them stays null if its load throws or
        /// returns null.
        /// </summary>
        public static SoundEffectInstance MessageDisplaySoundFX = null;
        public static SoundEffect MenuTabSwitch = null;
        public static SoundEffect MenuItemSelect = null;
        public static SoundEffect MenuItemConfirm = null;
        public static SoundEffect MenuItemReject = null;
        public static SoundEffect NanoReduce = null;
        public static SoundEffect NanoFabricate = null;
        public static SoundEffect HackingSuccess = null;
        public static SoundEffect HackingFailure = null;
        public static SoundEffect MapMovementEffect = null;
        public static SoundEffect HackingOpen = null;
        public static SoundEffect HackingCancel = null;
        public static SoundEffect HackingStart = null;
        public static SoundEffect HackingSelect = null;
        public static SoundEffect HackingConfirm = null;
        public static SoundEffect MenuSliderMove = null;
        public static SoundEffect OpenMenu = null;
        public static SoundEffect CloseMenu = null;
        public static SoundEffect HUDUpgradeScroll = null;

        public static SoundEffectInstance HackingBackgroundSFX = null;
        public static SoundEffectInstance MapMovementSFX = null;

        #endregion

        #region Variable Accessors

        /// <summary>
        /// The setter derives the half resolution and both interface scales, so assigning the whole
        /// value is the only way these stay in step.
        /// </summary>
        public static int2 ScreenResolution
        {
            get
            {
                return _ScreenResolution;
            }
            set
            {
                _ScreenResolution = value;
                // Integer division truncates, e.g. a width of 1366 gives 683 and a height of 767
                // gives 383.
                _ScreenResolutionHalf.X = _ScreenResolution.X / 2;
                _ScreenResolutionHalf.Y = _ScreenResolution.Y / 2;

                // The interface scales to fit the limiting axis against a 1280x720 reference. For
                // 1280x1024, aspect 1.25 is below 16/9, so the scale is 1280/1280 = 1.0 and
                // InterfaceScale is 0.9. For 1920x1080 the aspect equals 16/9, so the Y branch
                // gives 1080/720 = 1.5 and InterfaceScale is 1.35. A height of 0 gives an infinite
                // or NaN aspect, the comparison is false, and the Y branch yields 0.
                float Aspect = (float)_ScreenResolution.X / (float)_ScreenResolution.Y;
                if (Aspect < (16f / 9f))
                {
                    _InterfaceScaleNonTitleSafe = _ScreenResolution.X / 1280.0f;
                    // InterfaceScale is always the non-title-safe scale reduced by 10%.
                    _InterfaceScale = _InterfaceScaleNonTitleSafe * 0.9f;
                }
                else
                {
                    _InterfaceScaleNonTitleSafe = _ScreenResolution.Y / 720.0f;
                    _InterfaceScale = _InterfaceScaleNonTitleSafe * 0.9f;
                }
            }
        }

        /// <summary>
        /// Read-only view, refreshed only by the ScreenResolution setter.
        /// </summary>
        public static int2 ScreenResolutionHalf
        {
            get
            {
                return _ScreenResolutionHalf;
            }
        }

        public static float InterfaceScaleNonTitleSafe
        {
            get
            {
                return _InterfaceScaleNonTitleSafe;
            }
        }

        public static float InterfaceScale
        {
            get
            {
                return _InterfaceScale;
            }
        }

        #endregion

        public static int SoftAimValue = 5;
        public static float OptionBrightness = 0;
        public static int OptionBrightnessIndex = 0;

        /*
         * StartTheEngine
         * 
         * Purpose
         * Startup the engine, pay before use
         */
        public static void StartTheEngine(string ProjectFolder, GraphicsDevice GraphicsDeviceIn, ContentManager ContentManagerIn, bool RunningInEditor)
        {
            // Revision is the fourth component of the executing assembly's version.
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            VersionString = "rev" + version.Revision.ToString();

            EditorMode = RunningInEditor;

            Console = new UIConsoleOverlay();
            C2ScriptFunctions.Initialize();

            _ContentManager = ContentManagerIn;

            //Load Managers
            FileManager = new CFileManager();
            // With a null ProjectFolder no data folder is added, and null is also passed on to
            // CConfiguration and CBasePlayerStats below.
            if (ProjectFolder != null)
            {
                FileManager.AddDataFolder(ProjectFolder);
            }

            // Has to exist before the texture, font and sound loads that follow.
            ResourceManager = new CResourceManager();

            SaveManager = new CSaveManager();
            SaveManager.Refresh();

            ControlManager = new CControlManager();
            ControlManager.LoadControlMapFile();

            StateManager = new CStateManager();

            //Configure Quick Access Items
            ScreenResolution = new int2(GraphicsDeviceIn.Viewport.Width, GraphicsDeviceIn.Viewport.Height);
            // Assigned after ScreenResolution, so the setter never depends on this field.
            GraphicsDevice = GraphicsDeviceIn;

            //Pre-load Resources            
            Pixel = ResourceManager.LoadTexture2D("Interface/Pixel");

            // These adjustments change the loaded SpriteFont objects in place, so every user sees
            // the tighter layout: normal, bold and outline fonts lose 4 from character spacing and
            // gain 8 of line spacing.
            FontNormal = ResourceManager.LoadSpriteFont("FontNormal");
            FontNormal.Spacing -= 4;
            FontNormal.LineSpacing += 8;
            FontNormalOutline = ResourceManager.LoadSpriteFont("FontNormalOutline");
            FontNormalOutline.Spacing -= 4;
            FontNormalOutline.LineSpacing += 8;
            FontNormalGlow = ResourceManager.LoadSpriteFont("FontNormalGlow");
            // Glow fonts are tightened much more, losing 32 from spacing and 16 from line spacing.
            FontNormalGlow.Spacing -= 32;
            FontNormalGlow.LineSpacing -= 16;
            FontBold = ResourceManager.LoadSpriteFont("FontBold");
            FontBold.Spacing -= 4;
            FontBold.LineSpacing += 8;
            FontBoldOutline = ResourceManager.LoadSpriteFont("FontBoldOutline");
            FontBoldOutline.Spacing -= 4;
            FontBoldOutline.LineSpacing += 8;
            FontBoldGlow = ResourceManager.LoadSpriteFont("FontBoldGlow");
            FontBoldGlow.Spacing -= 32;
            FontBoldGlow.LineSpacing -= 16;

            //Hack
            IconGamepadButtonA = ResourceManager.LoadTexture2D("Interface/GamepadButtonA");
            IconGamepadButtonB = ResourceManager.LoadTexture2D("Interface/GamepadButtonB");
            IconGamepadButtonX = ResourceManager.LoadTexture2D("Interface/GamepadButtonX");
            IconGamepadButtonY = ResourceManager.LoadTexture2D("Interface/GamepadButtonY");

            // Runs only after the device, resolution, pixel texture, fonts and gamepad icons are
            // set.
            SceneDrawer.Initialize();

            // Configuration is read here, after the managers, so its volumes and prefab list are
            // available for the steps at the end.
            Configuration = new CConfiguration(ProjectFolder);
            if (Configuration.FullScreenMode) TogglingScreenResize = true;

            // Has to load before the sound section, since every sound file name below comes from
            // BasePlayerStats.
            BasePlayerStats = new CBasePlayerStats(ProjectFolder);
            BasePlayerOptions = new CBasePlayerOptions();

            // Each database follows the same pattern: a null stream from OpenFile skips Load and
            // leaves that database as constructed; otherwise the stream is closed after Load
            // returns.
            Stream StreamDatabase = FileManager.OpenFile(_CharacterDatabaseFile);
            if (StreamDatabase != null)
            {
                CharacterDatabase.Load(StreamDatabase);
                StreamDatabase.Close();
            }

            StreamDatabase = FileManager.OpenFile(_CodexDatabaseFile);
            if (StreamDatabase != null)
            {
                CodexDatabase.Load(StreamDatabase);
                StreamDatabase.Close();
            }

            StreamDatabase = FileManager.OpenFile(_GrenadeModDatabaseFile);
            if (StreamDatabase != null)
            {
                GrenadeModDatabase.Load(StreamDatabase);
                StreamDatabase.Close();
            }

            StreamDatabase = FileManager.OpenFile(_ItemDatabaseFile);
            if (StreamDatabase != null)
            {
                ItemDatabase.Load(StreamDatabase);
                StreamDatabase.Close();
            }

            StreamDatabase = FileManager.OpenFile(_SkillDatabaseFile);
            if (StreamDatabase != null)
            {
                SkillDatabase.Load(StreamDatabase);
                StreamDatabase.Close();
            }

            StreamDatabase = FileManager.OpenFile(_WeaponDatabaseFile);
            if (StreamDatabase != null)
            {
                WeaponDatabase.Load(StreamDatabase);
                StreamDatabase.Close();
            }

            // Every sound loads inside its own empty catch, so a missing or bad entry leaves only
            // that field null and startup continues with the rest.
            try
            {
                SoundEffect MessageDisplayFX = ResourceManager.LoadSoundEffect(BasePlayerStats.MessageDisplaySoundFX);
                if (MessageDisplayFX != null)
                {
                    // XNA only lets IsLooped change before an instance first plays, so it is set
                    // right after CreateInstance.
                    MessageDisplaySoundFX = MessageDisplayFX.CreateInstance();
                    MessageDisplaySoundFX.IsLooped = true;
                }
            }
            catch { }

            try
            {
                MenuTabSwitch = ResourceManager.LoadSoundEffect(BasePlayerStats.UITabSoundFX);
            }
            catch { }
            try
            {
                MenuItemSelect = ResourceManager.LoadSoundEffect(BasePlayerStats.UIItemSelectSoundFX);
            }
            catch { }
            try
            {
                MenuItemConfirm = ResourceManager.LoadSoundEffect(BasePlayerStats.UIIteConfirmSoundFX);
            }
            catch { }
            try
            {
                MenuItemReject = ResourceManager.LoadSoundEffect(BasePlayerStats.UIIteRejectSoundFX);
            }
            catch { }

            try
            {
                NanoReduce = ResourceManager.LoadSoundEffect(BasePlayerStats.ReduceToNanoFX);
            }
            catch { }

            try
            {
                NanoFabricate = ResourceManager.LoadSoundEffect(BasePlayerStats.FabricateFromNanoFX);
            }
            catch { }

            try
            {
                HackingSuccess = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingSuccessSoundFX);
            }
            catch { }
            try
            {
                HackingFailure = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingFailureSoundFX);
            }
            catch { }
            try
            {
                HackingOpen = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingOpenSoundFX);
            }
            catch { }
            try
            {
                HackingCancel = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingCancelSoundFX);
            }
            catch { }
            try
            {
                HackingStart = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingStartSoundFX);
            }
            catch { }
            try
            {
                HackingSelect = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingSelectSoundFX);
            }
            catch { }
            try
            {
                HackingConfirm = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingConfirmSoundFX);
            }
            catch { }

            try
            {
                SoundEffect HackingBackground = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHackingActiveSoundFX);
                if (HackingBackground != null)
                {
                    HackingBackgroundSFX = HackingBackground.CreateInstance();
                    HackingBackgroundSFX.IsLooped = true;
                    // The instance is left stopped until something calls Play on it.
                    HackingBackgroundSFX.Stop();
                }
            }
            catch { }
            try
            {
                // This local shares the static field's name and hides it, so the field has to be
                // written through Globals.MapMovementSFX.
                SoundEffect MapMovementSFX = ResourceManager.LoadSoundEffect(BasePlayerStats.UIMapMovementSoundFX);
                if (MapMovementSFX != null)
                {
                    Globals.MapMovementSFX = MapMovementSFX.CreateInstance();
                    Globals.MapMovementSFX.IsLooped = true;
                }
            }
            catch { }

            try
            {
                MenuSliderMove = ResourceManager.LoadSoundEffect(BasePlayerStats.UISliderFX);
            }
            catch { }

            try
            {
                OpenMenu = ResourceManager.LoadSoundEffect(BasePlayerStats.UIOpenMenu);
            }
            catch { }
            try
            {
                CloseMenu = ResourceManager.LoadSoundEffect(BasePlayerStats.UICloseMenu);
            }
            catch { }
            try
            {
                HUDUpgradeScroll = ResourceManager.LoadSoundEffect(BasePlayerStats.UIHUDUpgradeScroll);
            }
            catch { }

            // MasterVolume scales every SoundEffect played, while MediaPlayer.Volume controls
            // music separately.
            SoundEffect.MasterVolume = Configuration.SFXVolume;

            MediaPlayer.Volume = Configuration.MusicVolume;

            // Runs last because prefab caching needs Configuration, FileManager and Console, all
            // set up above.
            LoadGlobalPrefabs();
        }

        /// <summary>
        /// Caches the Value of every entry in Configuration.GlobalPrefabList in order; a duplicate
        /// entry just hits the cache.
        /// </summary>
        public static void LoadGlobalPrefabs()
        {
            for (int i = 0; i < Configuration.GlobalPrefabList.Count; i++)
            {
                CachePrefab(Configuration.GlobalPrefabList[i].Value);
            }
        }

        /// <summary>
        /// Keys are normalized names (lowercase, forward slashes, ".prefab" suffix). Entries are
        /// removed only by ClearPrefabCache.
        /// </summary>
        public static Dictionary<string, MemoryStream> GlobalCachedPrefabDictionary = new Dictionary<string, MemoryStream>();

        /// <summary>
        /// Returns the shared cached stream, or null when the file does not open. Callers get the
        /// same MemoryStream object each time, with its position wherever the last reader left it,
        /// so they need to seek before reading.
        /// </summary>
        public static MemoryStream CachePrefab(string PrefabSource)
        {
            MemoryStream CachedPrefab = null;

            // Example: "Enemies\Drone" becomes "enemies/drone.prefab" and is opened as
            // "Prefabs/enemies/drone.prefab"; a name already ending in ".prefab" is not given a
            // second suffix. A null source throws here.
            string PrefabName = PrefabSource.ToLower().Replace('\\', '/');
            if (!PrefabName.EndsWith(".prefab"))
            {
                PrefabName = PrefabName + ".prefab";
            }

            if (GlobalCachedPrefabDictionary.ContainsKey(PrefabName))
            {
                CachedPrefab = GlobalCachedPrefabDictionary[PrefabName];
            }
            else
            {
                // A failed open caches nothing, so a later call with the same name tries the file
                // again.
                Stream PrefabStream = Globals.FileManager.OpenFile("Prefabs/" + PrefabName);

                if (PrefabStream != null)
                {
                    CachedPrefab = new MemoryStream();
                    // The whole file is copied into memory, sized from the source stream's Length.
                    byte[] Data = new byte[PrefabStream.Length];
                    PrefabStream.Read(Data, 0, (int)PrefabStream.Length);
                    CachedPrefab.Write(Data, 0, Data.Length);
                    PrefabStream.Close();

                    // Stored before the preload runs, so the entry exists even if the preload
                    // below throws.
                    GlobalCachedPrefabDictionary[PrefabName] = CachedPrefab;

                    {
                        // A scene-less temporary object loads the prefab and calls Preload; the
                        // object is dropped after this block, so only the effects of Preload
                        // remain.
                        CGameObject PreGameObject = new CGameObject((CScene)null);
                        // Writing left the position at the end of the data, so the stream is
                        // rewound before Load reads it.
                        CachedPrefab.Seek(0, SeekOrigin.Begin);
                        PreGameObject.Load(CachedPrefab, null);
                        PreGameObject.Preload();
                    }

                    Globals.Console.Print("Preloaded Prefab: " + PrefabName);
                }
                else
                    Globals.Console.Print("Unable to load prefab: " + PrefabName);
            }

            return CachedPrefab;
        }

        /// <summary>
        /// After clearing, the next CachePrefab for any name reads the file again and repeats the
        /// preload.
        /// </summary>
        public static void ClearPrefabCache()
        {
            GlobalCachedPrefabDictionary.Clear();
        }
    }
}
