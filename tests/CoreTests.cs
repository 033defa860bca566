/*
 * Tests run against the one engine started by the fixture of the "Engine" collection. They cover
 * four things: a game object with a child and two behaviours saved to a prefab file and loaded
 * back through the prefab cache; a game state's view of a key pressed during a frame; a save slot
 * created, found by Refresh and deleted; and the configuration read from a hand-written
 * Config.prop, with defaults written when the file is missing. All tests share Globals and the
 * fixture's temporary folder. The tests that swap the current state or overwrite Config.prop
 * restore them in finally blocks.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Game.Behavior;
using Wellalor.Manager;
using Wellalor.State;
using Xunit;

namespace Wellalor.Tests
{
    /// <summary>
    /// xUnit passes this collection's single EngineFixture to the constructor, so every test here
    /// uses the same running game.
    /// </summary>
    [Collection("Engine")]
    public class CoreTests
    {
        EngineFixture _Engine;

        public CoreTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        /// <summary>
        /// A behaviour whose type code no build registers, as in a room made by a newer editor.
        /// </summary>
        class BENotInThisBuild : IBehavior
        {
            public BENotInThisBuild(CGameObject GameObject) : base(GameObject) { }
            public override string GetInstanceTypeCode() { return "BENotInThisBuild"; }
            public override void Save(CPropertyStream PropertyStream)
            {
                // This uses the same property name as the door with a different value, so a load
                // that failed to skip this behaviour could hand "rooms/wrong.room" to the door,
                // which the ConnectedRoom check would catch.
                PropertyStream.Save_String("ConnectedRoom", "rooms/wrong.room");
                PropertyStream.Save_Done();
            }
        }

        class CRecordingState : IGameState
        {
            /// <summary>
            /// Gets one entry per Update in call order, so index 0 is the first frame after this
            /// state is installed.
            /// </summary>
            public List<bool> MenuSelectPressed = new List<bool>();
            public override void Update(GameTime gameTime)
            {
                // The test relies on Enter driving MenuSelect in the default control map.
                MenuSelectPressed.Add(Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect));
            }
        }

        [Fact]
        public void PrefabWithChildAndBehaviourLoadsBackThroughThePrefabCache()
        {
            // The object belongs to no scene; it exists only to be serialised.
            CGameObject Crate = new CGameObject((CScene)null);
            Crate.Name = "Crate";
            Crate.Location = new Vector2(10, 20);
            Crate.CollisionBox = new Rectangle(-8, -16, 16, 32);
            // Created before the door, so its data comes first in the prefab and must be stepped
            // over to reach the door's.
            new BENotInThisBuild(Crate);
            BEDoor Door = new BEDoor(Crate);
            Door.ConnectedRoom = "rooms/room_b.room";
            Door.ConnectedSpawnPoint = "West";
            Door.DoorLocked = true;
            CGameObject Lid = new CGameObject((CScene)null);
            Lid.Name = "Lid";
            Lid.Location = new Vector2(0, -16);
            // Setting Parent makes Lid a child that is saved inside Crate, with Location taken
            // relative to Crate.
            Lid.Parent = Crate;

            string PrefabFolder = Path.Combine(_Engine.Folder, "Data", "Prefabs", "Tests");
            Directory.CreateDirectory(PrefabFolder);
            // Disposing the stream closes the file before CachePrefab reads it.
            using (Stream StreamOut = File.Create(Path.Combine(PrefabFolder, "Crate.prefab")))
                Crate.Save(StreamOut);

            // As CScene.SpawnPrefab does: the cached stream, rewound, loaded into a new object.
            MemoryStream Cached = Globals.CachePrefab("Tests\\Crate");
            Cached.Seek(0, SeekOrigin.Begin);
            CGameObject Loaded = new CGameObject((CScene)null);
            Loaded.Load(Cached, null);

            Assert.Equal("Crate", Loaded.Name);
            Assert.Equal(new Vector2(10, 20), Loaded.Location);
            Assert.Equal(new Rectangle(-8, -16, 16, 32), Loaded.CollisionBox);
            // The unknown behaviour is skipped whole; the door after it reads its own properties.
            BEDoor LoadedDoor = Assert.IsType<BEDoor>(Assert.Single(Loaded.BehaviorList));
            Assert.Equal("rooms/room_b.room", LoadedDoor.ConnectedRoom);
            Assert.Equal("West", LoadedDoor.ConnectedSpawnPoint);
            Assert.True(LoadedDoor.DoorLocked);
            CGameObject LoadedLid = Assert.Single(Loaded.Children);
            Assert.Equal("Lid", LoadedLid.Name);
            // Reference equality: the child must point at the loaded object itself.
            Assert.Same(Loaded, LoadedLid.Parent);
            // (10, 20) + (0, -16) = (10, 4), so the child's relative offset survived the round
            // trip.
            Assert.Equal(new Vector2(10, 4), LoadedLid.LocationWorld);
        }

        [Fact]
        public void StateSeesAKeyPressedInTheSameFrame()
        {
            // The shared engine must get its own state back for later tests.
            IGameState Previous = Globals.StateManager.State;
            CRecordingState Recorder = new CRecordingState();
            Globals.StateManager.State = Recorder;
            try
            {
                // PressKeys runs one frame with Enter down and one with it released, and the
                // recorder is updated in each.
                _Engine.PressKeys(Keys.Enter);
            }
            finally
            {
                Globals.StateManager.State = Previous;
            }

            // The first update with the key down sees it pressed; later ones (held, released) don't.
            Assert.True(Recorder.MenuSelectPressed[0]);
            // Exactly one true entry across all recorded updates.
            Assert.Single(Recorder.MenuSelectPressed, Pressed => Pressed);
        }

        [Fact]
        public void NewGameSlotIsFoundByRefreshAndDeletedWhole()
        {
            // Slots run from 0 to SaveGameSlotCount - 1, so this is the highest valid slot.
            int Slot = CSaveManager.SaveGameSlotCount - 1;
            // Opening and then closing a slot leaves a new game's files in its folder.
            Globals.SaveManager.OpenGameAtSlot(Slot);
            Globals.SaveManager.CloseGame();

            // The slot files are staged under lower-cased names, while Refresh asks for
            // "SaveGameInfo.prop".
            string Container = Directory.GetDirectories(StorageDevice.RootDirectory)[0];
            // On a case-sensitive file system, this together with the next check shows Refresh
            // finds the file despite the case difference.
            Assert.True(File.Exists(Path.Combine(Container, "save" + Slot, "savegameinfo.prop")));
            Globals.SaveManager.Refresh();
            Assert.Equal("New Game", Globals.SaveManager.SaveGameInfoArray[Slot].Description);

            // Deleting lists the slot folder with "saveN\*" patterns and removes it, rooms folder included.
            Globals.SaveManager.DeleteGameAtSlot(Slot);
            // The whole slot folder is gone, not only its files.
            Assert.False(Directory.Exists(Path.Combine(Container, "save" + Slot)));
            Globals.SaveManager.Refresh();
            // Refresh leaves null for a slot with no save.
            Assert.Null(Globals.SaveManager.SaveGameInfoArray[Slot]);
        }

        [Fact]
        public void ConfigurationReadsConfigPropAndWritesDefaultsWhenMissing()
        {
            string DataFolder = Path.Combine(_Engine.Folder, "Data");
            string ConfigPath = Path.Combine(DataFolder, "Config.prop");
            // The shipped bytes are kept so the finally block can put the file back for other
            // tests in the shared folder.
            byte[] Shipped = File.ReadAllBytes(ConfigPath);
            try
            {
                using (Stream StreamOut = File.Create(ConfigPath))
                {
                    CPropertyStream Writer = new CPropertyStream(StreamOut);
                    Writer.Save_String("FirstRoomSource", "rooms/room_b");
                    // CConfiguration doesn't know this key, so reading must step over it and go on
                    // to the keys after it.
                    Writer.Save_String("NotAnOption", "skipped");
                    Writer.Save_List("GlobalPrefabList", 2);
                    // BinaryWriter.Write(string) writes a length prefix and then the characters,
                    // giving the two entries announced by Save_List.
                    Writer.BaseBinaryWriter.Write("Effects/Spark");
                    Writer.BaseBinaryWriter.Write("Enemies\\Drone");
                    Writer.Save_List_Done();
                    // A valid volume of 0, written as an integer, so the 1.0 checked later proves
                    // it was not read.
                    Writer.Save_SInt32("MusicVolume", 0);
                    Writer.Save_Float32("SFXVolume", 0.25f);
                    // An integer 1 is read as true for this flag.
                    Writer.Save_SInt32("HideReticule", 1);
                    Writer.Save_Done();
                }

                CConfiguration Configuration = new CConfiguration(DataFolder);
                Assert.Equal("rooms/room_b", Configuration.FirstRoomSource);
                Assert.Equal(new[] { "Effects/Spark", "Enemies\\Drone" }, Configuration.GlobalPrefabList.ConvertAll(P => P.Value));
                Assert.Equal(0.25f, Configuration.SFXVolume);
                // A key of the wrong type is skipped and keeps its default.
                Assert.Equal(1.0f, Configuration.MusicVolume);
                Assert.True(Configuration.HideReticule);

                // A missing file leaves the defaults and makes the constructor write a new
                // Config.prop.
                File.Delete(ConfigPath);
                Configuration = new CConfiguration(DataFolder);
                Assert.Equal("", Configuration.FirstRoomSource);
                Assert.False(Configuration.HideReticule);
                Assert.True(File.Exists(ConfigPath));
            }
            finally
            {
                // Restores the shipped file even when an assertion fails.
                File.WriteAllBytes(ConfigPath, Shipped);
            }
        }
    }
}
