using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor;
using Wellalor.State;

namespace EditorHost
{
    /// <summary>
    /// The part a level editor plays in hosting the engine, and no more: its own window starts
    /// the engine in editor mode from the program's Data folder, sets the edit state with the
    /// console on, and runs the state every frame.
    /// </summary>
    public class EditorHost : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager _Graphics;
        SpriteBatch _SpriteBatch;
        string _DataFolder;

        public EditorHost(string DataFolder)
        {
            _DataFolder = DataFolder;
            Content.RootDirectory = "Content";
            _Graphics = new GraphicsDeviceManager(this);
            _Graphics.PreferredBackBufferWidth = 1280;
            _Graphics.PreferredBackBufferHeight = 720;
            IsMouseVisible = true;
        }

        protected override void Initialize()
        {
            Globals.StartTheEngine(_DataFolder, GraphicsDevice, Content, true);
            Globals.StateManager.State = new CEditState();
            Globals.DrawConsole = true;
            Globals.Console.Print("Editor host ready");

            base.Initialize();
        }

        protected override void LoadContent()
        {
            _SpriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void Update(GameTime GameTime)
        {
            if (!Globals.Running) Exit();
            Globals.TimeManager = GameTime;
            Globals.StateManager.Update(GameTime);

            base.Update(GameTime);
        }

        protected override void Draw(GameTime GameTime)
        {
            base.Draw(GameTime);

            Globals.StateManager.Draw(_SpriteBatch);
        }
    }

    static class Program
    {
        /// <summary>
        /// The data folder is the first argument, else Data in the working folder, as for the
        /// program.
        /// </summary>
        static void Main(string[] args)
        {
            string DataFolder = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "Data/");

            using (EditorHost Host = new EditorHost(DataFolder))
            {
                Host.Run();
            }
        }
    }
}
