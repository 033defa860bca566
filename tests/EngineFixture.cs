using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using WellalorBelievesAlpha;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wellalor.Tests
{
    /// <summary>
    /// Starts the program once for all tests that need the engine: Game1 with a real GraphicsDevice
    /// (under Xvfb), over a copy of the shipped Data folder and an empty save storage, so tests
    /// write nothing into the repository or the user's home.
    /// </summary>
    public class EngineFixture : IDisposable
    {
        public Game1 Game;
        public string Folder;

        public EngineFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "wellalor-tests-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(RepositoryFolder(), "001_WellalorBelievesAlpha", "Data"), Path.Combine(Folder, "Data"));
            StorageDevice.RootDirectory = Path.Combine(Folder, "Storage");
            Directory.SetCurrentDirectory(Folder);

            Game = new Game1(new string[0]);
            Game.RunOneFrame();
        }

        /// <summary>
        /// Holds the given keys down for one frame, as the window's keyboard would, then releases
        /// them for one frame.
        /// </summary>
        public void PressKeys(params Keys[] KeyList)
        {
            MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
            SetKeys.Invoke(null, new object[] { new List<Keys>(KeyList) });
            Game.RunOneFrame();
            SetKeys.Invoke(null, new object[] { new List<Keys>() });
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
            Directory.Delete(Folder, true);
        }

        public static string RepositoryFolder()
        {
            string Folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(Folder, "Wellalor.sln")))
                Folder = Path.GetDirectoryName(Folder);
            return Folder;
        }

        static void CopyFolder(string From, string To)
        {
            Directory.CreateDirectory(To);
            foreach (string F in Directory.GetFiles(From))
                File.Copy(F, Path.Combine(To, Path.GetFileName(F)));
            foreach (string D in Directory.GetDirectories(From))
                CopyFolder(D, Path.Combine(To, Path.GetFileName(D)));
        }
    }

    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture> { }
}
