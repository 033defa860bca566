/*
 * Draws a texture, optionally tiled in a grid, at its game object's world position, shifted by a
 * parallax offset that follows the camera, and saves and loads its settings through a property
 * stream. Start reloads the texture from TextureSource and, when no depth has been stored, derives
 * the draw depth from ParallaxScaleX. The parallax setters call Start again so the depth follows
 * them while it is still unset. Load writes the fields directly without running any setter, so the
 * texture is only loaded once Start runs afterwards. Draw queues one sprite per tile with
 * SceneDrawer and does nothing while no texture is loaded.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Wellalor;
using Wellalor.Data;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    public class BEBackground : IBehavior
    {
        public override string GetInstanceTypeCode() { return TypeCode; }
        public static readonly string TypeCode = "BEBackground";

        private string _TextureSource;
        /// <summary>
        /// Holds what the resource manager returned for TextureSource; Draw skips all work while it
        /// is null.
        /// </summary>
        private Texture2D _Texture;

        private float _ParallaxScaleX = 0.0f;
        private float _ParallaxScaleY = 0.0f;
        private int _TileX = 1;
        private int _TileY = 1;
        private float _Scale = 1.0f;
        /// <summary>
        /// Sprite layer depth kept in 0..1; the value 0 means unset, and Start then replaces it
        /// with a depth derived from the horizontal parallax.
        /// </summary>
        private float _Depth;
        private bool _FlipHorizontally = false;
        private bool _FlipVertically = false;
        private Vector2 _Position = Vector2.Zero;
        private Color _Color = Color.White;

        public float Scale
        {
            get { return _Scale; }
            set { _Scale = value; }
        }
        public bool FlipHorizontally
        {
            get { return _FlipHorizontally; }
            set { _FlipHorizontally = value; }
        }
        public bool FlipVertically
        {
            get { return _FlipVertically; }
            set { _FlipVertically = value; }
        }
        public Vector2 Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
        [System.ComponentModel.Description("Color of particles at start of life.")]
        public Color Color
        {
            get { return _Color; }
            set { _Color = value; }
        }
        public string TextureSource
        {
            get { return _TextureSource; }
            set
            {
                _TextureSource = value;
                // Each assignment loads the texture again, including the reassignment made by
                // Start.
                _Texture = Globals.ResourceManager.LoadTexture2D(_TextureSource);
            }
        }

        [System.ComponentModel.Description("Parallax scrolling factor. Set to 0 to fix background to map, set to greater than 0 to put object in background, set to less than 0 to put object in foreground.")]
        public float ParallaxScaleX
        {
            get { return _ParallaxScaleX; }
            // Calling Start here reloads the texture and re-derives the depth, but the depth only
            // changes while _Depth is still 0.
            set { _ParallaxScaleX = value; Start(); }
        }
        [System.ComponentModel.Description("Parallax scrolling factor. Set to 0 to fix background to map, set to greater than 0 to put object in background, set to less than 0 to put object in foreground.")]
        public float ParallaxScaleY
        {
            get { return _ParallaxScaleY; }
            set { _ParallaxScaleY = value; Start(); }
        }
        public int Depth
        {
            // Maps the stored 0..1 depth to -1000..1000, so 0.75 reads back as 0.75 * 2000 - 1000
            // = 500.
            get { return (int)((decimal)_Depth * 2000M - 1000M); }
            // Clamps to -1000..1000 and maps onto 0..1, so 500 becomes 1500 / 2000 = 0.75. Setting
            // -1000 stores 0, which Start treats as unset and replaces.
            set { _Depth = (float)(((decimal)(MathHelper.Clamp(value, -1000, 1000) + 1000)) / 2000.0M); }
        }
        [System.ComponentModel.Description("Number of times to repeat in the X direction.")]
        public int TileX
        {
            get { return _TileX; }
            // Clamped to 1..1000 so a value set here draws at least one tile; Load assigns the
            // field directly and skips this clamp.
            set { _TileX = MathHelper.Clamp(value, 1, 1000); }
        }
        [System.ComponentModel.Description("Number of times to repeat in the Y direction.")]
        public int TileY
        {
            get { return _TileY; }
            set { _TileY = MathHelper.Clamp(value, 1, 1000); }
        }

        public BEBackground(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            // Re-runs the TextureSource setter to load the texture from the stored path, which
            // Load sets without loading.
            TextureSource = _TextureSource;

            // Derives depth only when none was stored. Non-negative parallax lands in 0.9..1.0 and
            // negative parallax in 0.0..0.1: parallax 5 gives 0.9 + 0.05 = 0.95, parallax 20
            // clamps to 1.0, and parallax -3 gives 0.1 - 0.03 = 0.07.
            if (_Depth == 0.0f)
            {
                float depth = _ParallaxScaleX;
                if (depth >= 0.0f)
                    depth = 0.9f + MathHelper.Clamp(depth * 0.01f, 0.0f, 0.1f);
                else
                    depth = 0.1f - MathHelper.Clamp(-depth * 0.01f, 0.0f, 0.1f);
                _Depth = depth;
            }
        }
        public override void Draw()
        {
            if (_Texture == null) return;

            Color color = _Color;
            // White counts as no override; any other object color replaces the background's own
            // color.
            if (_GameObject.ColorOverride != Color.White)
            {
                color = _GameObject.ColorOverride;
            }

            float depth = _Depth;

            for (int j = 0; j < _TileY; j++)
            {
                for (int i = 0; i < _TileX; i++)
                {
                    // Tiles are laid out from the top-left in texture-sized steps scaled by Scale;
                    // with a 256-wide texture and Scale 0.5, tile i = 2 starts 256 units to the
                    // right.
                    Vector2 offset = new Vector2(i * _Texture.Width * Scale, j * _Texture.Height * Scale);

                    // Shifts every tile by a fraction of the camera's distance from the object.
                    // With camera X 100, object X 0 and ParallaxScaleX 0.5, the tiles move 50 to
                    // the right, so on screen they scroll at half the camera's speed.
                    Vector2 parallax = new Vector2(
                        ((GameObject.Scene.Camera.GameObject.LocationWorld.X - GameObject.LocationWorld.X) * _ParallaxScaleX),
                        ((GameObject.Scene.Camera.GameObject.LocationWorld.Y - GameObject.LocationWorld.Y) * _ParallaxScaleY));

                    Vector2 position = GameObject.LocationWorld + parallax + offset + Position;

                    SpriteEffects effect = SpriteEffects.None;
                    // Only one flip is applied; when both flags are set, the horizontal flip wins.
                    if (_FlipHorizontally) effect = SpriteEffects.FlipHorizontally;
                    else if (_FlipVertically) effect = SpriteEffects.FlipVertically;

                    // The origin is Vector2.Zero, so the combined camera and object rotation turns
                    // each tile about its own top-left corner.
                    SceneDrawer.AddSprite(EBlendMode.Mix, _Texture, position, null, color, _GameObject.Scene.Camera.RotationRadians + _GameObject.RotationWorld, Vector2.Zero, _Scale, effect, depth);
                }
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            // The "Depth" key carries ParallaxScaleX and "RealDepth" carries the 0..1 layer depth.
            // Load reads the same keys, so both sides must change together.
            PropertyStream.Save_String("TextureSource", _TextureSource);
            PropertyStream.Save_Float32("Depth", _ParallaxScaleX);
            PropertyStream.Save_Float32("ParallaxY", _ParallaxScaleY);
            PropertyStream.Save_Float32("RealDepth", _Depth);
            PropertyStream.Save_SInt32("TileX", _TileX);
            PropertyStream.Save_SInt32("TileY", _TileY);
            PropertyStream.Save_Float32("Scale", _Scale);
            // Color is written as its packed 32-bit value and unpacked byte by byte in Load.
            PropertyStream.Save_UInt32("Color", _Color.PackedValue);
            PropertyStream.Save_SInt32("FlipHorizontally", _FlipHorizontally ? 1 : 0);
            PropertyStream.Save_SInt32("FlipVertically", _FlipVertically ? 1 : 0);
            PropertyStream.Save_Float32x2("Position", new float2(_Position));
            PropertyStream.Save_Done();
        }
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("TextureSource", PropertyType.String)) _TextureSource = PropertyStream.Value_String;
                else if (PropertyStream.Check("Depth", PropertyType.Float32)) _ParallaxScaleX = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ParallaxY", PropertyType.Float32)) _ParallaxScaleY = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("RealDepth", PropertyType.Float32)) _Depth = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("TileX", PropertyType.SInt32)) _TileX = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("TileY", PropertyType.SInt32)) _TileY = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("Scale", PropertyType.Float32)) _Scale = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Color", PropertyType.UInt32))
                {
                    uint color = PropertyStream.Value_UInt32;
                    // Unpacks with R in the lowest byte and A in the highest, matching the layout
                    // of the PackedValue written by Save.
                    _Color.R = (byte)color;
                    _Color.G = (byte)(color >> 8);
                    _Color.B = (byte)(color >> 16);
                    _Color.A = (byte)(color >> 24);
                }
                else if (PropertyStream.Check("FlipHorizontally", PropertyType.SInt32)) _FlipHorizontally = (PropertyStream.Value_SInt32 == 0) == false;
                else if (PropertyStream.Check("FlipVertically", PropertyType.SInt32)) _FlipVertically = (PropertyStream.Value_SInt32 == 0) == false;
                else if (PropertyStream.Check("Position", PropertyType.Float32x2)) _Position = PropertyStream.Value_Float32x2.AsVector2();
            }
        }
    }
}
