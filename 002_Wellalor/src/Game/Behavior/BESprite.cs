/*
 * Animates and draws one frame of a grid sprite sheet. _Animate runs from Update with real elapsed
 * time and from UpdateEditMode with a fixed 1/60 s. It advances at most one frame per call and, in
 * free play, keeps _CurrentFrame, the frame Draw shows, one step behind _NextFrame. StartSequence
 * only arms a sequence; the next frame step starts it and, once it ends, hands back to free play.
 * Save and Load use the same keys, and Load reloads the texture.
 */
using System;
using System.ComponentModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Data;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A sprite sheet of equal frames in columns and rows. At FrameRate it shows NextFrame and
    /// moves NextFrame one column on, wrapping at the sheet's width; StartSequence plays a list of
    /// columns on one row instead, once.
    /// </summary>
    public class BESprite : IBehavior
    {
        public static readonly string TypeCode = "BESprite";
        public override string GetInstanceTypeCode() { return TypeCode; }

        string _TextureSource = "";
        Texture2D _Texture = null;
        /// <summary>
        /// Pixel size of one cell; columns run along X and rows along Y.
        /// </summary>
        int2 _FrameSize = new int2(64, 64);
        /// <summary>
        /// Frames per second; zero or below falls back to 15.
        /// </summary>
        float _FrameRate = 15f;
        float _Depth = 0.5f;
        Vector2 _Position = Vector2.Zero;
        float _Scale = 1f;
        Color _Color = Color.White;
        /// <summary>
        /// At 0 the sprite draws normally. Above 0, Draw switches to the cloak blend and lowers the
        /// alpha.
        /// </summary>
        float _CloakFactor = 0f;

        int2 _CurrentFrame = new int2(0, 0);
        int2 _NextFrame = new int2(0, 0);
        /// <summary>
        /// Time carried over between frame steps.
        /// </summary>
        float _FrameTime = 0f;

        int _SequenceRow = 0;
        /// <summary>
        /// Column numbers played on _SequenceRow. StartSequence stores the caller's array itself,
        /// not a copy.
        /// </summary>
        int[] _Sequence = null;
        int _SequenceIndex = 0;
        bool _NewSeq = false;
        bool _PlayingSequence = false;

        [Description("Source texture of the sheet.")]
        public string TextureSource
        {
            get { return _TextureSource; }
            // Each set reloads the texture through the resource manager, which is why Start and
            // Load assign the property to itself.
            set
            {
                _TextureSource = value;
                _Texture = Globals.ResourceManager.LoadTexture2D(_TextureSource);
            }
        }

        public float CloakFactor
        {
            get { return _CloakFactor; }
            set { _CloakFactor = value; }
        }

        /// <summary>
        /// Column (X) and row (Y) of the frame shown at the next frame step.
        /// </summary>
        [Browsable(false)]
        public int2 NextFrame
        {
            get { return _NextFrame; }
            // Setting it moves free play. While a sequence plays, the value is replaced when the
            // sequence ends.
            set { _NextFrame = value; }
        }

        /// <summary>
        /// True from StartSequence until the sequence's first frame is shown.
        /// </summary>
        [Browsable(false)]
        public bool NewSeq
        {
            get { return _NewSeq; }
        }

        [Browsable(false)]
        public bool PlayingSequence
        {
            get { return _PlayingSequence; }
        }

        public BESprite(CGameObject GameObject)
            : base(GameObject)
        {
        }

        /// <summary>
        /// Plays the given columns of Row once, starting at the next frame step.
        /// </summary>
        public void StartSequence(int Row, int[] Frames)
        {
            _SequenceRow = Row;
            _Sequence = Frames;
            // Only arms the sequence, so a second call before the next frame step replaces the
            // first.
            _NewSeq = true;
        }

        public override void Start()
        {
            TextureSource = _TextureSource;
        }

        public override void Update(GameTime gameTime)
        {
            _Animate((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public override void UpdateEditMode()
        {
            // A fixed 1/60 s step, so in the editor sheets animate at FrameRate as if running at
            // 60 updates per second.
            _Animate(1f / 60f);
        }

        private void _Animate(float ElapsedTime)
        {
            // FrameRate 15 gives a period of about 0.067 s.
            float FramePeriod = 1f / ((_FrameRate <= 0f) ? 15f : _FrameRate);

            _FrameTime += ElapsedTime;
            // At most one step per call. Leftover time stays in _FrameTime, so a 0.2 s call at 15
            // fps steps once and keeps about 0.133 s for the next calls.
            if (_FrameTime < FramePeriod)
                return;
            _FrameTime -= FramePeriod;

            if (_NewSeq)
            {
                _NewSeq = false;
                _PlayingSequence = true;
                _SequenceIndex = 0;
            }

            if (_PlayingSequence)
            {
                // An empty Frames array shows no new frame and ends the sequence at once.
                if (_SequenceIndex < _Sequence.Length)
                {
                    _CurrentFrame = new int2(_Sequence[_SequenceIndex], _SequenceRow);
                    _SequenceIndex++;
                }
                // The last frame stays up and free play goes on from the column after it.
                if (_SequenceIndex >= _Sequence.Length)
                {
                    _PlayingSequence = false;
                    // Frames {2, 3, 4} on row 1 show (2,1), (3,1) and (4,1) over three steps. The
                    // third step also ends the sequence and sets NextFrame to (5, 1).
                    _NextFrame = new int2(_CurrentFrame.X + 1, _CurrentFrame.Y);
                }
            }
            else
            {
                _CurrentFrame = _NextFrame;
                _NextFrame = new int2(_NextFrame.X + 1, _NextFrame.Y);
            }

            // Wraps to column 0 and keeps the row. A 256-pixel-wide sheet of 64-pixel frames has
            // columns 0 to 3, so column 4 wraps. Without a texture, or with a zero frame width,
            // the column is not wrapped.
            if (_Texture != null && _FrameSize.X > 0 && _NextFrame.X * _FrameSize.X >= _Texture.Width)
            {
                _NextFrame = new int2(0, _NextFrame.Y);
            }
        }

        public override void Draw()
        {
            if (_Texture == null) return;

            // Frame (2, 1) at 64 by 64 reads the rectangle (128, 64, 64, 64).
            Rectangle Source = new Rectangle(_CurrentFrame.X * _FrameSize.X, _CurrentFrame.Y * _FrameSize.Y, _FrameSize.X, _FrameSize.Y);

            // With CloakFactor 0.25 the alpha becomes 191, replacing the colour's own alpha; at 0
            // the stored alpha is kept.
            Color color = _Color;
            // A cloaked sheet is drawn fading out with the cloak blend mode.
            color.A = _CloakFactor == 0.0f ? color.A : (byte)((1 - _CloakFactor) * 255);

            // The origin is the frame's centre, so rotation (camera plus object) and Scale act
            // around LocationWorld plus Position.
            SceneDrawer.AddSprite(
                _CloakFactor == 0.0f ? EBlendMode.Normal : EBlendMode.Cloak,
                _Texture,
                _GameObject.LocationWorld + _Position,
                Source,
                color,
                _GameObject.Scene.Camera.RotationRadians + _GameObject.RotationWorld,
                new Vector2(_FrameSize.X * 0.5f, _FrameSize.Y * 0.5f),
                _Scale,
                SpriteEffects.None,
                _Depth);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("TextureSource", _TextureSource);
            PropertyStream.Save_SInt32x2("FrameSize", _FrameSize);
            PropertyStream.Save_Float32("FrameRate", _FrameRate);
            // Depth is written in its stored 0..1 form.
            PropertyStream.Save_Float32("DepthBias", _Depth);
            PropertyStream.Save_Float32x2("Position", new float2(_Position));
            PropertyStream.Save_Float32("Scale", _Scale);
            // The colour is packed into one unsigned integer, which ARGBToColor unpacks in Load.
            PropertyStream.Save_UInt32("Color", MathHelper.ColorToARGB(_Color));
            PropertyStream.Save_Float32("CloakFactor", _CloakFactor);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("TextureSource", PropertyType.String)) _TextureSource = PropertyStream.Value_String;
                else if (PropertyStream.Check("FrameSize", PropertyType.SInt32x2)) _FrameSize = PropertyStream.Value_SInt32x2;
                else if (PropertyStream.Check("FrameRate", PropertyType.Float32)) _FrameRate = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DepthBias", PropertyType.Float32)) _Depth = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Position", PropertyType.Float32x2)) _Position = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("Scale", PropertyType.Float32)) _Scale = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Color", PropertyType.UInt32)) _Color = MathHelper.ARGBToColor(PropertyStream.Value_UInt32);
                else if (PropertyStream.Check("CloakFactor", PropertyType.Float32)) _CloakFactor = PropertyStream.Value_Float32;
            }

            // Loads the texture named by the loaded source.
            TextureSource = _TextureSource;
        }
    }
}
