/*
 * Loads effects, fonts, textures, sounds, songs and scripts, and caches every type but scripts in
 * one dictionary keyed by a lowercase, forward-slash form of the source path. Each loader returns
 * null for a null or empty source, returns a cached entry when the key exists, and otherwise tries
 * to load. Textures and sound effects first try a raw file through Globals.FileManager and fall
 * back to the content manager; the others use the content manager only. Exceptions are swallowed,
 * and a failure is printed in orange and left uncached, so the next call tries again.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using System.IO;
using Wellalor.Game.Script;
using Wellalor.Game.Weapon;

namespace Wellalor.Manager
{
    public class CResourceManager
    {
        /// <summary>Current total GPU memory in usage.</summary>
        public int GPUTotalMemory { get { return _GPUTotalMemory; } }

        // Private Function : Format path to use '/' but convert '\\'
        private static string FormatPathGeneric(string Path)
        {
            // Builds the cache key; for example "Textures\\Hero" and "textures/hero" both become
            // "textures/hero" and share one entry.
            return Path.ToLower().Replace('\\', '/');
        }
        // Private Function : Format path to use '\\' but convert '/'
        private static string FormatPathOSFS(string Path)
        {
            // Gives the lowercase backslash form that is handed to Globals.FileManager, to which
            // an extension is then added.
            return Path.ToLower().Replace('/', '\\');
        }

        // Internal
        private int _GPUTotalMemory = 0;
        /// <summary>
        /// A single map for all resource types, so a path loaded as one type occupies that key for
        /// every other type.
        /// </summary>
        private Dictionary<string, object> _ResourceCache = new Dictionary<string, object>();

        // Constructured Field
        public CResourceManager()
        {
        }

        // Effect : Load from File
        public Effect LoadEffect(string Source)
        {
            if (Source == null || Source == "")
                return null;

            Effect normObj = null;
            string normSource = FormatPathGeneric(Source);

            if (_ResourceCache.ContainsKey(normSource))
            {
                // The as-cast returns null when this key already holds a different type, and in
                // that case no load is attempted.
                return _ResourceCache[normSource] as Effect;
            }

            // Attempt to Load
            try
            {
                // The content manager receives Source exactly as given; only the cache key is
                // normalized.
                normObj = Globals._ContentManager.Load<Effect>(Source);
            }
            catch { }

            // Store Result in Resource Cache
            if (normObj != null)
            {
                _ResourceCache[normSource] = normObj;
            }
            else
            {
                Globals.Console.Print("ResourceManager: LoadEffect(\"" + normSource + "\") Failed", Color.Orange);
            }

            return normObj;
        }

        // SpriteFont : Load from File
        public SpriteFont LoadSpriteFont(string Source)
        {
            if (Source == null || Source == "")
                return null;

            SpriteFont normObj = null;
            string normSource = FormatPathGeneric(Source);

            if (_ResourceCache.ContainsKey(normSource))
            {
                return _ResourceCache[normSource] as SpriteFont;
            }

            // Attempt to Load
            try
            {
                normObj = Globals._ContentManager.Load<SpriteFont>(Source);
            }
            catch { }

            // Store Result in Resource Cache
            if (normObj != null)
            {
                _ResourceCache[normSource] = normObj;
            }
            else
            {
                Globals.Console.Print("ResourceManager: LoadSpriteFont(\"" + normSource + "\") Failed", Color.Orange);
            }

            return normObj;
        }

        // Texture2D : Load from File
        public Texture2D LoadTexture2D(string Source)
        {
            if (Source == null || Source == "")
                return null;

            Texture2D normObj = null;
            string normSource = FormatPathGeneric(Source);

            if (_ResourceCache.ContainsKey(normSource))
            {
                return _ResourceCache[normSource] as Texture2D;
            }

            // Attempt to Load
            try
            {
                // Attempt to Load using native file system
                {
                    string sourceFS = FormatPathOSFS(Source);
                    // A .png file is tried first and a .jpg only when the .png cannot be opened.
                    Stream stream = Globals.FileManager.OpenFile(sourceFS + ".png");

                    if (stream == null) // Cannot find png variant, load as jpg
                    {
                        stream = Globals.FileManager.OpenFile(sourceFS + ".jpg");
                    }

                    if (stream != null) // Found
                    {
                        normObj = Texture2D.FromStream(Globals.GraphicsDevice, stream);
                        stream.Close();

                        // Only Color-format textures are converted, with each pixel's three colour
                        // bytes scaled by its alpha byte so that the pixels are stored
                        // pre-multiplied.
                        if (normObj.Format == SurfaceFormat.Color) // UNORM = Implicit Pre-Multiply when Process in Sprite Batch (Unless effect say otherwise ?)
                        {
                            // convert texture to actually use UNORM to RGB Pre-Multiplication
                            NormalizedByte4[] rawData = new NormalizedByte4[normObj.Width * normObj.Height];
                            normObj.GetData<NormalizedByte4>(rawData);

                            // Loading 32 bits Texture
                            for (int i = 0; i < rawData.Length; i++)
                            {
                                uint A = (rawData[i].PackedValue & 0xFF000000U) >> 24;
                                uint R = (rawData[i].PackedValue & 0x00FF0000U) >> 16;
                                uint G = (rawData[i].PackedValue & 0x0000FF00U) >> 8;
                                uint B = (rawData[i].PackedValue & 0x000000FFU);

                                // Pre-Multiply RGB by Alpha
                                R = R * A / 255;
                                // Integer math truncates; for example, A = 128 and R = 255 give
                                // 255 * 128 / 255 = 128, and A = 0 turns every colour byte into 0.
                                G = G * A / 255;
                                B = B * A / 255;

                                // Write Back
                                rawData[i].PackedValue = (A << 24) | (R << 16) | (G << 8) | (B);
                            }
                            // The pre-multiplied pixels replace the texture's contents, so later
                            // draws use the converted data.
                            normObj.SetData<NormalizedByte4>(rawData);
                        }
                    }
                }

                // Reached when neither image file was found; the content manager then loads the
                // same Source.
                if (normObj == null)
                {
                    normObj = Globals._ContentManager.Load<Texture2D>(Source);
                }
            }
            catch { }

            // Store Result in Resource Cache
            if (normObj != null)
            {
                _ResourceCache[normSource] = normObj;
                // The size estimate is added only on a fresh load, never on a cache hit.
                _GPUTotalMemory += EstimateTextureSize(normObj);
            }
            else
            {
                Globals.Console.Print("ResourceManager: LoadTexture2D(\"" + normSource + "\") Failed", Color.Orange);
            }

            return normObj;
        }

        // Release All Textures
        public void ReleaseTextures()
        {
        }

        // Release All Textures from Cache, Manaully it's kind of hack
        public void ReleaseTexturesManually()
        {
            // Manually Trace all Textures
            string[] keys = new string[_ResourceCache.Keys.Count];
            // The keys are copied first because removing entries from a Dictionary while
            // enumerating its Keys throws an exception.
            this._ResourceCache.Keys.CopyTo(keys, 0);
            foreach (string key in keys)
            {
                // Matches a substring of the normalized key, so a texture path that contains
                // neither folder name anywhere stays cached.
                if (key.Contains("textures/") || key.Contains("characters/"))
                {
                    object res = _ResourceCache[key];
                    // The type check is exact, so entries of a type derived from Texture2D are
                    // kept.
                    if (res.GetType() == typeof(Texture2D))
                    {
                        Texture2D res2D = (Texture2D)res;

                        // Only the cache entry is dropped; GPUTotalMemory keeps its value here.
                        _ResourceCache.Remove(key); // Fully Erased
                    }
                }
            }
        }

        // Estimate memory used by a Texture
        public static int EstimateTextureSize(Texture2D Texture2D)
        {
            // Power of Two is Required by hardware and padded to rounded up
            int size = MathHelper.PowerOfTwoRoundUp(Texture2D.Width) * MathHelper.PowerOfTwoRoundUp(Texture2D.Height);
            // Each dimension is first rounded up to a power of two; for example, a 100x60 texture
            // counts as 128x64 = 8192 pixels, and the Color format then gives 32768 bytes.
            switch (Texture2D.Format)
            {
                case SurfaceFormat.Vector4: size *= 16; break;          // Bytes Per Pixel = 16
                case SurfaceFormat.Rgba64:
                case SurfaceFormat.Vector2:
                case SurfaceFormat.HalfVector4:                         // Bytes Per Pixel = 8
                    size *= 8;
                    break;
                case SurfaceFormat.Color:
                case SurfaceFormat.Bgra5551:
                case SurfaceFormat.Bgra4444:
                case SurfaceFormat.NormalizedByte4:
                case SurfaceFormat.Rgba1010102:
                case SurfaceFormat.Single:
                case SurfaceFormat.HalfVector2:                         // Bytes Per Pixel = 4
                    size *= 4;
                    break;
                case SurfaceFormat.Bgr565:
                case SurfaceFormat.NormalizedByte2:
                case SurfaceFormat.HalfSingle:                          // Bytes Per Pixel = 2
                    size *= 2;
                    break;
                case SurfaceFormat.Dxt1:                                // Bytes Per Pixel = 4/8
                    // Half a byte per pixel; for example, 8192 padded pixels become 8192 * 4 / 8 =
                    // 4096 bytes.
                    size = (size * 4) / 8;
                    break;
                case SurfaceFormat.Dxt3:                                // Bytes Per Pixel = 4/4
                case SurfaceFormat.Dxt5:
                    size = (size * 4) / 4;
                    break;
            }
            // Formats not listed in the switch keep the plain padded pixel count, which is one
            // byte per pixel.
            return size;
        }

        // SoundEffect : Load from File
        public SoundEffect LoadSoundEffect(string Source)
        {
            if (Source == null || Source == "")
                return null;

            SoundEffect normObj = null;
            string normSource = FormatPathGeneric(Source);

            if (_ResourceCache.ContainsKey(normSource))
            {
                return _ResourceCache[normSource] as SoundEffect;
            }

            // Attempt to Load
            try
            {
                // Attempt to Load using native file system
                {
                    string sourceFS = FormatPathOSFS(Source);
                    // Only a .wav file is tried on the file system before the content-manager
                    // fallback.
                    Stream stream = Globals.FileManager.OpenFile(sourceFS + ".wav");
                    if (stream != null)
                    {
                        normObj = SoundEffect.FromStream(stream);
                        stream.Close();
                    }
                }

                if (normObj == null)
                {
                    // Also reached when the .wav could not be opened; an exception in the
                    // file-system step skips this fallback and ends as a failure.
                    normObj = Globals._ContentManager.Load<SoundEffect>(Source);
                }
            }
            catch { }

            // Store Result in Resource Cache
            if (normObj != null)
            {
                _ResourceCache[normSource] = normObj;
            }
            else
            {
                Globals.Console.Print("ResourceManager: LoadSoundEffect(\"" + normSource + "\") Failed", Color.Orange);
            }

            return normObj;
        }

        // Song : Load from File
        public Song LoadSong(string Source)
        {
            if (Source == null || Source == "")
                return null;

            Song normObj = null;
            string normSource = FormatPathGeneric(Source);

            if (_ResourceCache.ContainsKey(normSource))
            {
                return _ResourceCache[normSource] as Song;
            }

            // Attempt to Load
            try
            {
                normObj = Globals._ContentManager.Load<Song>(Source);
            }
            catch { }

            // Store Result in Resource Cache
            if (normObj != null)
            {
                _ResourceCache[normSource] = normObj;
            }
            else
            {
                Globals.Console.Print("ResourceManager: LoadSong(\"" + normSource + "\") Failed", Color.Orange);
            }

            return normObj;
        }

        // C2Script : Load from File
        public C2Script LoadScript(string Source)
        {
            if (Source == null || Source == "")
                return null;

            C2Script normObj = null;
            // Scripts are never cached; the key only appears in the failure message, so each call
            // reads and parses the file again and returns a new C2Script.
            string normSource = FormatPathGeneric(Source);

            // Attempt to Load
            try
            {
                string sourceFS = FormatPathOSFS(Source);
                string scriptSource = sourceFS + ".script";

                Stream stream = Globals.FileManager.OpenFile(scriptSource);
                if (stream != null)
                {
                    normObj = new C2Script();
                    // The script receives the backslash path with its ".script" extension as its
                    // source name.
                    normObj.Load(stream, scriptSource);
                    stream.Close();
                }
            }
            catch { }

            //EXTERNAL LIBRARIES CURRENTLY CANNOT BE PERMANENTLY SHARED WITHIN THE SCRIPTS! CAUTION!
            if (normObj == null)
            {
                Globals.Console.Print("ResourceManager: LoadScript(\"" + normSource + "\") Failed", Color.Orange);
            }

            return normObj;
        }

        
    }
}
