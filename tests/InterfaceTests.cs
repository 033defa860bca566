/*
 * These tests cover three things: looking up entries in an item database loaded from the shipped
 * ItemDatabase.prop, the player state honouring a health pack's use condition and cap, and the
 * options screen's audio tab lowering the sound effect volume. They run on the shared engine and
 * change Globals directly. Each test undoes its changes at its end, either with PlayerState.New or
 * by restoring the saved volumes.
 */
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
        public void ShippedItemDatabaseFindsItsEntriesById()
        {
            // A fresh database read from the fixture's copy of the file, separate from
            // Globals.ItemDatabase.
            CItemDatabase Database = new CItemDatabase();
            using (Stream Data = File.OpenRead(Path.Combine(_Engine.Folder, "Data", "ItemDatabase.prop")))
                Database.Load(Data);

            Assert.Equal(5, Database.FindItemEntry("HealthPack").MaxStack);
            Assert.Equal("Scripts/healthpack", Database.FindItemEntry("HealthPack").OnUseScriptSource);
            Assert.Equal(CItemEntry.UseConditions.NotAtFullHealth, Database.FindItemEntry("HealthPack").UseCondition);
            // An ID absent from the file gives null, and so does a null ID.
            Assert.Null(Database.FindItemEntry("BlueKeycard"));
            Assert.Null(Database.FindItemEntry(null));
        }

        [Fact]
        public void ItemUsableBelowFullHealthIsRefusedAtFullHealthAndRunsBelowIt()
        {
            // Resets the player so item counts and health start from known values.
            Globals.PlayerState.New();
            float HealthMax = Globals.PlayerState.GetStat(EStat.HealthMax).Value;
            Globals.PlayerState.AddItem("HealthPack", 2, false);

            // New leaves health at its maximum, so NotAtFullHealth refuses the use and the count
            // stays 2.
            Globals.PlayerState.UseItem("HealthPack");
            Assert.Equal(2, Globals.PlayerState.GetItemCount("HealthPack"));

            // The shipped health pack gives 40, capped at the maximum.
            Globals.PlayerState.Health = HealthMax - 30;
            Globals.PlayerState.UseItem("HealthPack");
            Assert.Equal(1, Globals.PlayerState.GetItemCount("HealthPack"));
            // (HealthMax - 30) + 40 = HealthMax + 10, which is capped to HealthMax, and one pack
            // is spent (2 to 1).
            Assert.Equal(HealthMax, Globals.PlayerState.Health);

            Globals.PlayerState.New();
        }

        /// <summary>
        /// Holds the key down for one read of the controls and one update of the screen.
        /// </summary>
        static void PressKey(IUserInterface Screen, Keys Key)
        {
            // A non-public static method of MonoGame's Keyboard, reached by reflection, sets the
            // keys the next read sees as held.
            MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
            SetKeys.Invoke(null, new object[] { new List<Keys> { Key } });
            Globals.ControlManager.Update();
            Screen.Update();
            // The release is read as well, so a later press counts as new rather than held.
            SetKeys.Invoke(null, new object[] { new List<Keys>() });
            Globals.ControlManager.Update();
        }

        [Fact]
        public void AudioTabStepsSoundEffectVolumeIntoConfigurationAndMasterVolume()
        {
            float Volume = Globals.Configuration.SFXVolume;
            float Music = Globals.Configuration.MusicVolume;
            // A known start, so one step left should give 0.4, compared to four decimal places to
            // absorb float rounding.
            Globals.Configuration.SFXVolume = 0.5f;

            // The tab reads the configuration when shown; its first row is the sound effects.
            UIOptionsScreen Options = new UIOptionsScreen(Globals.StateManager.State as CPlayState);
            UIOptionsScreen_Audio Audio = new UIOptionsScreen_Audio(Options);
            Options.Showing = true;
            Audio.Showing = true;
            PressKey(Audio, Keys.Left);
            Assert.Equal(0.4f, Globals.Configuration.SFXVolume, 4);
            // The tab also applies the new value to MonoGame's master sound effect volume.
            Assert.Equal(Globals.Configuration.SFXVolume, SoundEffect.MasterVolume);
            Assert.Equal(Music, Globals.Configuration.MusicVolume);

            // Restores both the configuration and the master volume, since other tests share them.
            Globals.Configuration.SFXVolume = SoundEffect.MasterVolume = Volume;
        }
    }
}
