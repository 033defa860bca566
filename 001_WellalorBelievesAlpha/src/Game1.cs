/*
 * Runs the game loop as the host class that the engine hooks into. The constructor sets a
 * fixed-step 1280x720 window, and Initialize finds the data folder, starts the engine through
 * Globals, builds the player and camera objects, registers them in Globals and installs the play
 * state. Each Update stops early while focus is lost, handles full-screen switching from F11 or a
 * Globals request, and can thin updates for slow motion before passing the frame to the state
 * manager. Draw also defers to the state manager, and the activation handlers set the shared
 * Globals.LostFocus flag that Update checks.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Wellalor;
using Wellalor.Game;
using Wellalor.Game.Behavior;
using Wellalor.State;
using Wellalor.Data;



namespace WellalorBelievesAlpha
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        [DllImport("user32.dll")]
        static extern void ClipCursor(ref Rectangle rect);

        bool GatherTimeData = true;
        bool SwitchOff = false;

        /// <summary>
        /// With slow motion on, the state advances on one tick in SlowMotionRatio. With a ratio of
        /// 6 the count runs 1 to 5, then hits 6 and resets to 0, so only every sixth tick updates
        /// the game.
        /// </summary>
        private bool SlowMotion = false;
        private int SlowMotionRatio = 6;
        private int SlowMotionCount = 0;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        private string[] _args;

        public Game1(string[] args)
        {
            // The arguments are kept for Initialize, which checks for test-room mode and passes
            // them to CPlayState.
            _args = args;
            Window.Title = "The Sun At Night";
            Content.RootDirectory = "Content";
            graphics = new GraphicsDeviceManager(this);

            // This windowed size is the same one the F11 handler goes back to when it leaves full
            // screen.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.IsFullScreen = false;
            IsFixedTimeStep = true;
            IsMouseVisible = false;
            Window.AllowUserResizing = false;
            // Globals.ScreenResolution follows the client size whenever the window changes.
            Window.ClientSizeChanged += new
                EventHandler<EventArgs>(Window_ClientSizeChanged);
        }

        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            Globals.ScreenResolution = new int2(Window.ClientBounds.Width, Window.ClientBounds.Height);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            bool playingTestRoom = false;

            // Looks for "Data/" under the working directory first and falls back to a folder five
            // levels up.
            string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data/");
            if (!Directory.Exists(dataPath))
            {
                dataPath = Path.Combine(Directory.GetCurrentDirectory(), "../../../../../Data/");
            }

            // In "PlayTestRoom" mode the data path comes from the third argument, so the command
            // line must then have at least three entries.
            if (_args.Length > 0)
            {
                if (_args[0] == "PlayTestRoom")
                {
                    dataPath = _args[2];
                    playingTestRoom = true;
                }
            }


            // The engine is started with the resolved path, graphics device and content manager
            // before any game object is built.
            Globals.StartTheEngine(dataPath, graphics.GraphicsDevice, Content, false);

            // The player and camera get fixed names and Storable set to false, and each behavior
            // is built with the object it belongs to.
            CGameObject oPlayer = new CGameObject(null);
            oPlayer.Storable = false;
            oPlayer.Name = "Player";



            BECharacter oCharacter = new BECharacter(oPlayer);
            oCharacter.Team = "Wellalor";
            oCharacter.AllyTeam = "Rebels";

            BEPlayerController oPlayerController = new BEPlayerController(oPlayer);

            BEAdditionalAnimation sFXAnimator = new BEAdditionalAnimation(oPlayer);

            CGameObject oCamera = new CGameObject(null);
            oCamera.Storable = false;
            oCamera.Name = "Camera";

            BECameraController oCameraController = new BECameraController(oCamera);
            BECamera oCameraProperties = new BECamera(oCamera);
            oCameraProperties.ConstrainToLevelBoundaries = true;

            // These objects are registered in Globals so other code can reach the player, the
            // camera and their controllers.
            Globals.PlayerGameObject = oPlayer;
            Globals.PlayerControllerBehavior = oPlayerController;
            Globals.PlayerCameraGameObject = oCamera;
            Globals.PlayerCameraControllerBehavior = oCameraController;

            // The play state is installed only after the player and camera are registered, and it
            // receives the command-line arguments.
            Globals.StateManager.State = new CPlayState(_args);

            // Playtest items are added after the play state exists.
            if (playingTestRoom)
                Globals.PlayerState.AddItemsForPlaytesting();

            base.Initialize();
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // While focus is lost this returns before everything, including base.Update, so the
            // game freezes until OnActivated clears the flag.
            if (Globals.LostFocus) return;

            // Exit only requests shutdown, so the rest of this tick still runs.
            if (!Globals.Running) Exit();
            Globals.TimeManager = gameTime;
            Globals.Active = IsActive;
            KeyboardState oCurrentKeyboardState = Keyboard.GetState();

            // F11Toggle stays true while the key is held, so one press switches the mode once, and
            // releasing the key clears it.
            if (oCurrentKeyboardState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F11))
            {
                if (!F11Toggle)
                {
                    // The back buffer size is set before ToggleFullScreen so the new mode uses it.
                    // Leaving full screen gives 1280x720, and entering it gives 1920x1080.
                    // Configuration.FullScreenMode records the mode being switched to.
                    if (graphics.IsFullScreen)
                    {
                        graphics.PreferredBackBufferWidth = 1280;
                        graphics.PreferredBackBufferHeight = 720;
                        Globals.Configuration.FullScreenMode = false;
                    }
                    else
                    {
                        graphics.PreferredBackBufferWidth = 1920;
                        graphics.PreferredBackBufferHeight = 1080;
                        Globals.Configuration.FullScreenMode = true;
                    }
                    graphics.ToggleFullScreen();
                    F11Toggle = true;
                }
            }
            else
            {
                F11Toggle = false;
            }

            // This one-shot request is cleared first and then does the same switch as F11, but it
            // leaves Configuration.FullScreenMode unchanged.
            if (Globals.TogglingScreenResize)
            {
                Globals.TogglingScreenResize = false;
                if (graphics.IsFullScreen)
                {
                    graphics.PreferredBackBufferWidth = 1280;
                    graphics.PreferredBackBufferHeight = 720;
                }
                else
                {
                    graphics.PreferredBackBufferWidth = 1920;
                    graphics.PreferredBackBufferHeight = 1080;
                }
                graphics.ToggleFullScreen();

            }

            if (SlowMotion)
            {
                SlowMotionCount++;
                if (SlowMotionCount >= SlowMotionRatio)
                {
                    SlowMotionCount = 0;
                }

            }
            else
            {
                SlowMotionCount = 0;
            }
            // On ticks that are not skipped, the state manager advances and mouse visibility
            // follows ControlManager.ShowMouse.
            if (SlowMotionCount == 0)
            {
                Globals.StateManager.Update(gameTime);
                IsMouseVisible = Globals.ControlManager.ShowMouse;

            }

            if (GatherTimeData)
            {
                if (SwitchOff)
                    GatherTimeData = false;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The base draw runs first, and then the current state draws with the sprite batch
            // created in LoadContent.
            base.Draw(gameTime);

            Globals.StateManager.Draw(spriteBatch);
        }

        private bool F1Toggle = false;
        private bool F2Toggle = false;

        private bool F11Toggle = false;
        private bool F12Toggle = false;

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            // This debug output is printed only when a console exists and the player is in a
            // scene.
            if (Globals.Console != null && Globals.PlayerGameObject.Scene != null)
            {
                Globals.Console.Print("zoom: " + Globals.PlayerGameObject.Scene.Zoom);
                Globals.Console.Print("Pause!");
                Globals.Console.Print("The current game state is: " + Globals.CurrentActivity);
            }

            SwitchOff = true;
            base.OnDeactivated(sender, args);

            // Setting LostFocus makes Update return early until the window is activated again.
            Globals.LostFocus = true;
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
            if (Globals.Console != null)
                Globals.Console.Print("Unpause");

            // Clearing LostFocus lets Update resume on the next tick.
            Globals.LostFocus = false;
        }
    }
}
