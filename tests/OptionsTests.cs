using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Wellalor.Game;
using Wellalor.Interface;
using Wellalor.Manager;
using Wellalor.State;
using Xunit;

namespace Wellalor.Tests
{
    [Collection("Engine")]
    public class OptionsTests
    {
        EngineFixture _Engine;

        public OptionsTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        /// <summary>
        /// One frame of a screen shown outside the game loop: the keys are held for one read of
        /// the controls and one update of the screen.
        /// </summary>
        static void Frame(IUserInterface Screen, params Keys[] KeyList)
        {
            MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
            SetKeys.Invoke(null, new object[] { new List<Keys>(KeyList) });
            Globals.ControlManager.Update();
            Screen.Update();
            SetKeys.Invoke(null, new object[] { new List<Keys>() });
        }

        static void Press(IUserInterface Screen, Keys Key)
        {
            Frame(Screen, Key);
            Frame(Screen);
        }

        [Fact]
        public void RemappedControlLeavesNoDuplicateAndIsBackAfterTheMapIsSavedAndLoaded()
        {
            const int Interact = 4, Shoot = 5, Jump = 6;
            GameTime Previous = Globals.TimeManager;
            Globals.TimeManager = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));
            Globals.ControlManager.ResetDefaults();
            // The main menu builds its options screen while no state is set, so without a play state.
            UIOptionsScreen Options = new UIOptionsScreen(null);
            Options.Showing = true;
            try
            {
                // Controls tab: down to Jump, select, wait out the short delay, then press E,
                // Interact's key: the two swap keys.
                for (int i = 0; i < Jump; i++) Press(Options, Keys.Down);
                Press(Options, Keys.Enter);
                for (int i = 0; i < 15; i++) Frame(Options);
                Press(Options, Keys.E);
                CControlManager.SInputMap[] Map = Globals.ControlManager.InputMapList;
                Assert.Equal(Keys.E, Map[Jump].KeyboardButton);
                Assert.Equal(Keys.Space, Map[Interact].KeyboardButton);

                // A mouse button is bound the way RemapMouse binds it (MonoGame reads the buttons
                // from SDL's global mouse state, which a test can't set): Shoot's left button
                // moves to Jump, and Shoot gets Jump's key.
                Globals.ControlManager.MapControlToInput(Jump, Buttons.None, Keys.None, MouseButtons.Left);
                Assert.Equal(MouseButtons.Left, Map[Jump].MouseButton);
                Assert.Equal(Keys.None, Map[Jump].KeyboardButton);
                Assert.Equal(Keys.E, Map[Shoot].KeyboardButton);
                Assert.Equal(MouseButtons.None, Map[Shoot].MouseButton);

                // Leaving the tab saves ControlMap.prop; a restarted engine loads it.
                Press(Options, Keys.Escape);
                Assert.False(Options.Showing);
                CControlManager Restarted = new CControlManager();
                Restarted.LoadControlMapFile();
                Assert.Equal(Map, Restarted.InputMapList);
                Assert.Single(Restarted.InputMapList, M => M.MouseButton == MouseButtons.Left);
                Assert.Single(Restarted.InputMapList, M => M.KeyboardButton == Keys.E);

                // Backspace restores the defaults, and leaving saves them.
                Options.Showing = true;
                Press(Options, Keys.Back);
                Assert.Equal(Keys.Space, Globals.ControlManager.InputMapList[Jump].KeyboardButton);
                Press(Options, Keys.Escape);
                Restarted.LoadControlMapFile();
                Assert.Equal(Globals.ControlManager.InputMapList, Restarted.InputMapList);
                Assert.Equal(MouseButtons.Left, Restarted.InputMapList[Shoot].MouseButton);

                // A map file cut short (here to nothing) loads as it is; the defaults still come back.
                Globals.SaveManager.OpenUserFileForSave("ControlMap.prop").Close();
                Restarted.LoadControlMapFile();
                Assert.Empty(Restarted.InputMapList);
                Restarted.ResetDefaults();
                Assert.Equal(Globals.ControlManager.InputMapList, Restarted.InputMapList);
            }
            finally
            {
                Globals.ControlManager.ResetDefaults();
                Globals.ControlManager.SaveControlMapFile();
                Globals.TimeManager = Previous;
            }
        }

        /// <summary>
        /// Starts the play state as Game1.Initialize does for "PlayTestRoom room dataFolder", then
        /// adds the play-test items. (A second Game1 can't be made in this process: its platform
        /// shares SDL with the fixture's and quits it when disposed.) The room is named as the
        /// code names rooms, with backslashes. Returns the state it replaced.
        /// </summary>
        IGameState StartPlayTest(string Room)
        {
            IGameState Previous = Globals.StateManager.State;
            Globals.StateManager.State = new CPlayState(new[] { "PlayTestRoom", Room, Path.Combine(_Engine.Folder, "Data") });
            Globals.PlayerState.AddItemsForPlaytesting();
            _Engine.Game.RunOneFrame();
            return Previous;
        }

        [Fact]
        public void PlayTestLaunchStartsInTheNamedRoomAtPlayerSpawnWithTheTestItems()
        {
            IGameState Previous = StartPlayTest("rooms\\room_a.room");
            try
            {
                // The room loads only while the main menu is hidden.
                CScene Scene = (Globals.StateManager.State as CPlayState).Scene;
                Assert.Equal("rooms\\room_a.room", Scene.CurrentRoom);
                Assert.Same(Scene, Globals.PlayerGameObject.Scene);
                Assert.InRange(Globals.PlayerGameObject.CenterWorld.X - Scene.FindGameObjectWithName("PlayerSpawn").CenterWorld.X, -16, 16);

                Assert.Equal(Math.Min(100, Globals.ItemDatabase.FindItemEntry("RawNano").MaxStack), Globals.PlayerState.NanoVolume);
                Assert.Equal(Math.Min(100, Globals.ItemDatabase.FindItemEntry("UpgradeNode").MaxStack), Globals.PlayerState.GetItemCount("UpgradeNode"));
                Assert.Equal(Globals.ItemDatabase.FindItemEntry("Grenade").MaxStack, Globals.PlayerState.GetItemCount("Grenade"));
                Assert.Equal("Blaster", Globals.PlayerState.HotKeyArray[0].EntryID);
                Assert.Equal("MachineGun", Globals.PlayerState.HotKeyArray[1].EntryID);
                Assert.Equal(Globals.PlayerState.GetStat(EStat.HealthMax).Value, Globals.PlayerState.Health);
            }
            finally
            {
                Globals.StateManager.State = Previous;
            }
        }

        [Fact]
        public void PlayTestLaunchOfTheLabDrawsItsSceneWhateverDepthTheWindowHolds()
        {
            IGameState Previous = StartPlayTest("rooms\\upgrade_lab.room");
            try
            {
                // The back buffer is left at depth 0, as a new window may hold it (every LessEqual
                // test fails there), and in a colour that is not the scene's. It is drawn, not
                // cleared: once DesktopGL clears to a depth other than 1, its later clears go wrong.
                GraphicsDevice Device = _Engine.Game.GraphicsDevice;
                int Width = Device.PresentationParameters.BackBufferWidth, Height = Device.PresentationParameters.BackBufferHeight;
                Texture2D Pixel = new Texture2D(Device, 1, 1);
                Pixel.SetData(new[] { Color.Magenta });
                SpriteBatch SpriteBatch = new SpriteBatch(Device);
                SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, new DepthStencilState { DepthBufferFunction = CompareFunction.Always }, null);
                SpriteBatch.Draw(Pixel, new Rectangle(0, 0, Width, Height), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
                SpriteBatch.End();

                // One frame of the game, as Game1 runs it.
                Globals.StateManager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0)));
                Globals.StateManager.Draw(SpriteBatch);
                Color[] Screen = new Color[Width * Height];
                Device.GetBackBufferData(Screen);
                Assert.Equal(new Color(28, 32, 44), Screen[Screen.Length / 2 + Width / 2]);
            }
            finally
            {
                Globals.StateManager.State = Previous;
            }
        }

        /// <summary>
        /// Pause, move the objectives tab's selection, assign, close and let the pause fade out.
        /// </summary>
        void AssignOnObjectivesTab(Keys Move)
        {
            _Engine.PressKeys(Keys.Escape);
            _Engine.PressKeys(Move);
            _Engine.PressKeys(Keys.Enter);
            _Engine.PressKeys(Keys.Escape);
            for (int i = 0; i < 10; i++) _Engine.Game.RunOneFrame();
        }

        Vector2 PingedNavTarget(CPlayState PlayState)
        {
            _Engine.PressKeys(Keys.Q);
            return (Vector2)typeof(UIHUDOverlay).GetField("_NavTargetLocation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PlayState.HudOverlay);
        }

        [Fact]
        public void ObjectiveAssignedOnTheObjectivesTabIsWhereThePingedNavigationPoints()
        {
            // Room A's start gives the shipped quest: the technician's tip here, then the hack
            // panel in room B.
            IGameState Previous = StartPlayTest("rooms\\room_a.room");
            try
            {
                CPlayState PlayState = Globals.StateManager.State as CPlayState;
                CPlayerState Player = Globals.PlayerState;
                Assert.Equal("QuestTip", Player.AssignedObjectiveID);

                // An objective in another room: the nav points at the door that leads there.
                AssignOnObjectivesTab(Keys.Down);
                Assert.Equal("QuestHack", Player.AssignedObjectiveID);
                Assert.Equal(0, PlayState.PauseScreen.Opacity);
                CGameObject Door = PlayState.Scene.FindGameObjectWithName("DoorToB");
                Assert.Equal(new Vector2(Door.CenterWorld.X, Door.LocationWorld.Y), PingedNavTarget(PlayState));

                // An objective in this room: the nav points at its marker.
                AssignOnObjectivesTab(Keys.Up);
                Assert.Equal("QuestTip", Player.AssignedObjectiveID);
                Assert.Equal(Player.GetMapMarker("QuestTipMarker").Location, PingedNavTarget(PlayState));
            }
            finally
            {
                Globals.PlayerState.New();
                Globals.StateManager.State = Previous;
            }
        }

        [Fact]
        public void EditorHostGetsAnEditStateThatDrawsItsEmptySceneAndTheConsole()
        {
            // Restarting the engine replaces everything in Globals; it is all put back afterwards.
            List<KeyValuePair<FieldInfo, object>> Saved = new List<KeyValuePair<FieldInfo, object>>();
            foreach (FieldInfo Field in typeof(Globals).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                if (!Field.IsInitOnly && !Field.IsLiteral)
                    Saved.Add(new KeyValuePair<FieldInfo, object>(Field, Field.GetValue(null)));
            try
            {
                // The editor's part, as the README shows it. The editor has no player, and a
                // ContentManager of its own (the fixture's has already shrunk the fonts once).
                Globals.PlayerGameObject = Globals.PlayerCameraGameObject = null;
                Globals.PlayerControllerBehavior = null;
                Globals.PlayerCameraControllerBehavior = null;
                GraphicsDevice Device = _Engine.Game.GraphicsDevice;
                Globals.StartTheEngine(Path.Combine(_Engine.Folder, "Data"), Device, new ContentManager(_Engine.Game.Services, "Content"), true);
                Globals.StateManager.State = new CEditState();
                Globals.DrawConsole = true;
                Globals.Console.Print("Editor ready");

                SpriteBatch SpriteBatch = new SpriteBatch(Device);
                // Whatever the game drew last must not pass for the scene.
                Device.Clear(Color.Magenta);
                for (int i = 0; i < 30; i++)
                {
                    Globals.StateManager.Update(new GameTime(TimeSpan.FromSeconds(i / 60.0), TimeSpan.FromSeconds(1.0 / 60.0)));
                    Globals.StateManager.Draw(SpriteBatch);
                }

                int Width = Device.PresentationParameters.BackBufferWidth;
                Color[] Screen = new Color[Width * Device.PresentationParameters.BackBufferHeight];
                Device.GetBackBufferData(Screen);
                Color Background = Screen[Screen.Length / 2 + Width / 2];
                Assert.True(Background.R > 0 && Background.R == Background.G && Background.G == Background.B, "empty scene drawn: " + Background);
                // The newest console line sits at the lower left, the version at the lower right.
                Assert.Contains(Screen, C => C.R > 200 && C.G > 200 && C.B < 80);
                Assert.Contains(Screen, C => C.R < 80 && C.G > 200 && C.B > 200);
            }
            finally
            {
                foreach (KeyValuePair<FieldInfo, object> Field in Saved)
                    Field.Key.SetValue(null, Field.Value);
            }
        }
    }
}
