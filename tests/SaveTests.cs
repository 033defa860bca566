using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Wellalor.Game;
using Wellalor.Game.Behavior;
using Wellalor.Graphics;
using Wellalor.Interface;
using Wellalor.Manager;
using Wellalor.State;
using Xunit;

namespace Wellalor.Tests
{
    [Collection("Engine")]
    public class SaveTests
    {
        EngineFixture _Engine;

        public SaveTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        static CPlayState PlayState { get { return Globals.StateManager.State as CPlayState; } }

        static IUserInterface MainMenu
        {
            get { return (IUserInterface)typeof(CPlayState).GetField("_MainMenuScreen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(PlayState); }
        }

        /// <summary>
        /// Hides the main menu as its last step does, then runs the game until the queued room
        /// has loaded and faded in.
        /// </summary>
        void Play()
        {
            MainMenu.Showing = false;
            _Engine.Game.RunOneFrame();
            for (int i = 0; i < 120 && Globals.PauseRoom; i++) _Engine.Game.RunOneFrame();
        }

        /// <summary>
        /// What the pause screen's "Quit" does, after the room's transition has run out.
        /// </summary>
        void QuitToTitle()
        {
            for (int i = 0; i < 120 && SceneDrawer.IsTransitioning; i++) _Engine.Game.RunOneFrame();
            PlayState.Scene.Clear();
            PlayState.GoToMainScreen();
        }

        static T FindBehaviorInRoom<T>(string TypeCode, System.Predicate<T> Match = null) where T : IBehavior
        {
            foreach (CGameObject GameObject in PlayState.Scene.GameObjectList)
                if (GameObject.FindBehavior(TypeCode) is T Behavior && (Match == null || Match(Behavior)))
                    return Behavior;
            return null;
        }

        /// <summary>
        /// Puts the player's centre on the object and presses Interact for one frame.
        /// </summary>
        void InteractWith(CGameObject GameObject)
        {
            Globals.PlayerGameObject.Location += GameObject.CenterWorld - Globals.PlayerGameObject.CenterWorld;
            Globals.PlayerGameObject.Velocity = Vector2.Zero;
            _Engine.PressKeys(Keys.E);
        }

        static bool PlayerStandsOn(CGameObject GameObject)
        {
            return Globals.PlayerGameObject.CollisionBoxWorld.Intersects(GameObject.CollisionBoxWorld);
        }

        [Fact]
        public void NewGameSavedAtTheSavePointResumesThereAfterARestart()
        {
            int Slot = CSaveManager.SaveGameSlotCount - 2;
            if (Globals.SaveManager.SaveGameInfoArray[Slot] != null)
                Globals.SaveManager.DeleteGameAtSlot(Slot);
            try
            {
                // "Start New Game" on an empty slot: the first room, at PlayerSpawn.
                Globals.SaveManager.OpenGameAtSlot(Slot);
                Globals.SaveManager.RevertCurrentGameState();
                Play();
                string Room = PlayState.Scene.CurrentRoom;
                Assert.Equal(Globals.Configuration.FirstRoomSource, Room);
                Assert.True(PlayerStandsOn(PlayState.Scene.FindGameObjectWithName("PlayerSpawn")));

                // Interact at the save point. Its description, changed here, is kept in the slot
                // and in the slot's copy of the room.
                BESavePoint SavePoint = FindBehaviorInRoom<BESavePoint>(BESavePoint.TypeCode);
                SavePoint.FileDescription = "Before the door";
                Globals.PlayerState.Time = 3725;
                InteractWith(SavePoint.GameObject);
                uint SavedTime = Globals.SaveManager.CurrentSaveGameInfo.Time;
                Assert.InRange(SavedTime, 3725u, 3726u);

                // Quit from the pause screen (Esc, Backspace for "Quit?", Enter), then a restart:
                // nothing but the slot's stored files is left.
                _Engine.PressKeys(Keys.Escape);
                _Engine.PressKeys(Keys.Back);
                _Engine.PressKeys(Keys.Enter);
                Assert.True(MainMenu.Showing);
                Assert.Null(PlayState.Scene.CurrentRoom);
                Globals.SaveManager.CloseGame();
                Globals.PlayerState.New();
                Globals.PlayerState.Time = 0;
                Globals.SaveManager.Refresh();
                CSaveManager.CSaveGameInfo Info = Globals.SaveManager.SaveGameInfoArray[Slot];
                Assert.Equal("Before the door", Info.Description);
                Assert.Equal(SavedTime, Info.Time);
                Assert.Equal(Room, Info.Room);

                // "Resume Game": play time and explored rooms come back, then the saved room with
                // the player at the save point.
                Globals.SaveManager.OpenGameAtSlot(Slot);
                Globals.SaveManager.RevertCurrentGameState();
                Assert.Equal(SavedTime, Globals.PlayerState.Time);
                Assert.Equal(ERoomExploreState.Explored, Globals.PlayerState.GetRoomExploreState(Room));
                Play();
                Assert.Equal(Room, PlayState.Scene.CurrentRoom);
                Assert.True(PlayerStandsOn(FindBehaviorInRoom<BESavePoint>(BESavePoint.TypeCode).GameObject));
                Assert.Equal("Before the door", FindBehaviorInRoom<BESavePoint>(BESavePoint.TypeCode).FileDescription);
            }
            finally
            {
                QuitToTitle();
                Globals.SaveManager.DeleteGameAtSlot(Slot);
            }
        }

        [Fact]
        public void DoorTakesThePlayerToTheConnectedRoomAtItsSpawnPoint()
        {
            Globals.PlayerState.New();
            PlayState.Scene.SetNextRoom(Globals.Configuration.FirstRoomSource, "PlayerSpawn", Vector2.Zero, Vector2.Zero, false);
            try
            {
                Play();
                BEDoor Door = FindBehaviorInRoom<BEDoor>(BEDoor.TypeCode, D => !D.DoorLocked && !D.DoorHidden);
                InteractWith(Door.GameObject);

                Assert.Equal(Door.ConnectedRoom, PlayState.Scene.CurrentRoom);
                Assert.True(PlayerStandsOn(PlayState.Scene.FindGameObjectWithName(Door.ConnectedSpawnPoint)));
                Assert.Equal(ERoomExploreState.Explored, Globals.PlayerState.GetRoomExploreState(Door.ConnectedRoom));
            }
            finally
            {
                QuitToTitle();
            }
        }
    }
}
