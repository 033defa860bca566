using System;
using System.IO;

namespace EffectPacker
{
    /// <summary>
    /// Packs every *.effect description in a folder, with the GLSL files it names, into an .xnb
    /// that MonoGame's ContentManager.Load&lt;Effect&gt; reads on the OpenGL (DesktopGL) platform.
    /// Usage: EffectPacker SOURCE_FOLDER OUTPUT_FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(string[] Args)
        {
            if (Args.Length != 2)
            {
                Console.Error.WriteLine("usage: EffectPacker SOURCE_FOLDER OUTPUT_FOLDER");
                return 2;
            }

            string SourceFolder = Args[0];
            string OutputFolder = Args[1];
            Directory.CreateDirectory(OutputFolder);

            string[] Files = Directory.GetFiles(SourceFolder, "*.effect");
            Array.Sort(Files, StringComparer.Ordinal);
            foreach (string File in Files)
            {
                try
                {
                    EffectDescription Description = EffectDescription.Load(File);
                    string Output = Path.Combine(OutputFolder, Description.Name + ".xnb");
                    System.IO.File.WriteAllBytes(Output, EffectWriter.WriteXnb(Description));
                    Console.WriteLine("EffectPacker: " + File + " -> " + Output);
                }
                catch (FormatException Exception)
                {
                    Console.Error.WriteLine(Exception.Message);
                    return 1;
                }
            }
            return 0;
        }
    }
}
