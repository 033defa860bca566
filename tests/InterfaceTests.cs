using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Wellalor.Game;
using Wellalor.Game.Database;
using Wellalor.Interface;
using Wellalor.State;
using Xunit;

namespace Wellalor.Tests
{
    [Collection("Engine")]
    public class InterfaceTests
    {
        EngineFixture _Engine;

        public InterfaceTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        [Fact]
        public void ItemDatabaseSavedAndLoadedFindsItsEntriesById()
        {
            CItemDatabase Database = new CItemDatabase();
            CItemEntry HealthPack = new CItemEntry();
            HealthPack.ID = "HealthPack";
            HealthPack.MaxStack = 5;
            HealthPack.OnUseScriptSource = "Scripts/HealthPack";
            HealthPack.UseCondition = CItemEntry.UseConditions.NotAtFullHealth;
            CItemEntry Keycard = new CItemEntry();
            Keycard.ID = "RedKeycard";
            Keycard.KeyCode = "Red";
            Database.ItemEntryList.Add(HealthPack);
            Database.ItemEntryList.Add(Keycard);

            MemoryStream Stream = new MemoryStream();
            Database.Save(Stream);
            CItemDatabase Loaded = new CItemDatabase();
            Loaded.Load(new MemoryStream(Stream.ToArray(), false));

            Assert.Equal(2, Loaded.ItemEntryList.Count);
            Assert.Equal(5, Loaded.FindItemEntry("HealthPack").MaxStack);
            Assert.Equal("Scripts/HealthPack", Loaded.FindItemEntry("HealthPack").OnUseScriptSource);
            Assert.Equal(CItemEntry.UseConditions.NotAtFullHealth, Loaded.FindItemEntry("HealthPack").UseCondition);
            Assert.Equal("Red", Loaded.FindItemEntry("RedKeycard").KeyCode);
            Assert.Null(Loaded.FindItemEntry("BlueKeycard"));
        }

        [Fact]
        public void ItemUsableBelowFullHealthIsRefusedAtFullHealthAndRunsBelowIt()
        {
            Directory.CreateDirectory(Path.Combine(_Engine.Folder, "Data", "Scripts"));
            File.WriteAllText(Path.Combine(_Engine.Folder, "Data", "Scripts", "TestMedkit.script"), "SetPlayerHealth(1000.0);\n");
            CItemEntry Medkit = new CItemEntry();
            Medkit.ID = "TestMedkit";
            Medkit.MaxStack = 5;
            Medkit.OnUseScriptSource = "Scripts/TestMedkit";
            Medkit.UseCondition = CItemEntry.UseConditions.NotAtFullHealth;
            Globals.ItemDatabase.ItemEntryList.Add(Medkit);
            Globals.ItemDatabase.RebuildDictionary();

            Globals.PlayerState.New();
            float HealthMax = Globals.PlayerState.GetStat(EStat.HealthMax).Value;
            Globals.PlayerState.AddItem("TestMedkit", 2, false);

            Globals.PlayerState.UseItem("TestMedkit");
            Assert.Equal(2, Globals.PlayerState.GetItemCount("TestMedkit"));

            Globals.PlayerState.Health = HealthMax - 30;
            Globals.PlayerState.UseItem("TestMedkit");
            Assert.Equal(1, Globals.PlayerState.GetItemCount("TestMedkit"));
            Assert.Equal(HealthMax, Globals.PlayerState.Health);

            Globals.PlayerState.RemoveItem("TestMedkit", 1);
            Globals.ItemDatabase.ItemEntryList.Remove(Medkit);
            Globals.ItemDatabase.RebuildDictionary();
        }

        /// <summary>
        /// Holds the key down for one read of the controls and one update of the screen.
        /// </summary>
        static void PressKey(IUserInterface Screen, Keys Key)
        {
            MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
            SetKeys.Invoke(null, new object[] { new List<Keys> { Key } });
            Globals.ControlManager.Update();
            Screen.Update();
            SetKeys.Invoke(null, new object[] { new List<Keys>() });
            Globals.ControlManager.Update();
        }

        [Fact]
        public void AudioTabStepsSoundEffectVolumeIntoConfigurationAndMasterVolume()
        {
            float Volume = Globals.Configuration.SFXVolume;
            float Music = Globals.Configuration.MusicVolume;
            Globals.Configuration.SFXVolume = 0.5f;

            // The tab reads the configuration when shown; its first row is the sound effects.
            UIOptionsScreen Options = new UIOptionsScreen(Globals.StateManager.State as CPlayState);
            UIOptionsScreen_Audio Audio = new UIOptionsScreen_Audio(Options);
            Options.Showing = true;
            Audio.Showing = true;
            PressKey(Audio, Keys.Left);
            Assert.Equal(0.4f, Globals.Configuration.SFXVolume, 4);
            Assert.Equal(Globals.Configuration.SFXVolume, SoundEffect.MasterVolume);
            Assert.Equal(Music, Globals.Configuration.MusicVolume);

            Globals.Configuration.SFXVolume = SoundEffect.MasterVolume = Volume;
        }
    }
}
