using Wellalor;

namespace WellalorBelievesAlpha
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Disposing the game on exit releases the graphics device and content manager it owns.
            using (Game1 game = new Game1(args))
            {
                game.Run();
            }
        }
    }
}
