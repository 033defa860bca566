using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Data;

namespace Wellalor.Graphics
{
    /// <summary>
    /// This class is an animated 2D sprite that belongs to a CGameObject.  Note that it does not
    /// have a rotation property, since it is expected that CGameObject will handle that.
    /// </summary>
    public class FXSprite
    {
        /// <summary>
        /// Semi-private class to be used as the WorkingData, essentially a union of the
        /// settings that would be required when working with a sprite.
        /// </summary>
        public class CFrame
        {
            #region Save-able members
            /// <summary>
            /// Source texture as time of import in the resource pipeline.
            /// </summary>
            public string _TextureSource = "";
            [System.ComponentModel.Description("Source texture file.")]
            public string TextureSource { get { return _TextureSource; } set { _TextureSource = value; if (Globals.ResourceManager != null) { _Texture = Globals.ResourceManager.LoadTexture2D(_TextureSource); } } }
            /// <summary>
            /// Position offset.
            /// </summary>
            public int2 _Position = new int2(0, 0);
            [System.ComponentModel.Description("X offset in pixels from left edge of texture to where this sprite's image begins.")]
            public int PositionX { get { return _Position.X; } set { _Position.X = value; } }
            [System.ComponentModel.Description("Y offset in pixels from top edge of texture to where this sprite's image begins.")]
            public int PositionY { get { return _Position.Y; } set { _Position.Y = value; } }
            /// <summary>
            /// Size of the image, in pixels.
            /// </summary>
            public int2 _Size = new int2(0, 0);
            [System.ComponentModel.Description("Width in pixels of this sprite's image.")]
            public int SizeX { get { return _Size.X; } set { _Size.X = value; } }
            [System.ComponentModel.Description("Height in pixels of this sprite's image.")]
            public int SizeY { get { return _Size.Y; } set { _Size.Y = value; } }
            /// <summary>
            /// Origin of an image.
            /// </summary>
            public int2 _Origin = new int2(0, 0);
            [System.ComponentModel.Description("X offset in pixels to position this image relative to sprite's origin (which is by default the top left corner).")]
            public int OriginX { get { return _Origin.X; } set { _Origin.X = value; } }
            [System.ComponentModel.Description("Y offset in pixels to position this image relative to sprite's origin (which is by default the top left corner).")]
            public int OriginY { get { return _Origin.Y; } set { _Origin.Y = value; } }
            /// <summary>
            /// Duration.
            /// </summary>
            public Single _Duration = 1.0f / 15.0f;
            [System.ComponentModel.Description("Duration in seconds that this frame should be displayed.")]
            public Single Duration { get { return _Duration; } set { _Duration = MathHelper.Clamp(value, 0.0f, 3600.0f); } }
            // Sprite effects
            [System.ComponentModel.Description("Set to true to flip this sprite's image horizontally.")]
            public Boolean FlipX { get { return _FlipX; } set { _FlipX = value; } }
            [System.ComponentModel.Description("Set to true to flip this sprite's image vertically.")]
            public Boolean FlipY { get { return _FlipY; } set { _FlipY = value; } }
            public Boolean _FlipX = false;
            public Boolean _FlipY = false;
            /// <summary>
            /// Gets the sprite flags, used when saving.
            /// </summary>
            /// <returns></returns>
            public UInt32 GetFlags()
            {
                UInt32 f = 0;
                // Bit 0 is horizontal flip and bit 1 is vertical flip, so FlipX and FlipY both set
                // gives 3. SetFlags must read the same bits.
                if (_FlipX) f |= (1 << 0);
                if (_FlipY) f |= (1 << 1);
                return f;
            }
            /// <summary>
            /// Sets the sprite flags, used when loading.
            /// </summary>
            /// <param name="value"></param>
            public void SetFlags(UInt32 value)
            {
                // Both flags are cleared first so that a stored value of 0 fully resets them.
                _FlipX = _FlipY = false;
                if ((value & (1 << 0)) != 0)
                {
                    _FlipX = true;
                }
                if ((value & (1 << 1)) != 0)
                {
                    _FlipY = true;
                }
            }
            #endregion
            #region Additional members
            /// <summary>
            /// XNA texture.
            /// </summary>
            private Texture2D _Texture;
            public Texture2D Texture { get { return _Texture; } }
            #endregion
            /// <summary>
            /// Gets source rectangle.
            /// </summary>
            /// <returns></returns>
            public Rectangle GetSourceArea()
            {
                return new Rectangle(this.PositionX, this.PositionY, this.SizeX, this.SizeY);
            }
            /// <summary>
            /// Gets destination rectangle, offset from a position vector.
            /// </summary>
            /// <param name="Position">Position to offset destination rectangle from.</param>
            /// <returns></returns>
            public Rectangle GetDestinationArea(Vector2 Position,float Scale)
            {
                // Scale is not applied; the rectangle is the frame's size shifted by the position
                // minus the origin.
                return new Rectangle(
                    (this.PositionX - this.OriginX) + (int)(Position.X),
                    (this.PositionY - this.OriginY) + (int)(Position.Y),
                    this.SizeX,
                    this.SizeY);
            }
            /// <summary>
            /// Returns sprite effects constructed from the flags.
            /// </summary>
            /// <returns></returns>
            public SpriteEffects GetSpriteEffects()
            {
                SpriteEffects se = SpriteEffects.None;
                if (this.FlipX) se |= SpriteEffects.FlipHorizontally;
                if (this.FlipY) se |= SpriteEffects.FlipVertically;
                return se;
            }
            /// <summary>
            /// Saves the properties of this frame.
            /// </summary>
            /// <param name="PropertyStream"></param>
            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("TextureSource", _TextureSource);
                PropertyStream.Save_SInt32x2("Position", _Position);
                PropertyStream.Save_SInt32x2("Size", _Size);
                PropertyStream.Save_SInt32x2("Origin", _Origin);
                PropertyStream.Save_Float32("Duration", _Duration);
                PropertyStream.Save_UInt32("Flags", this.GetFlags());
                PropertyStream.Save_Done();
            }
            /// <summary>
            /// Loads the properties of this frame.
            /// </summary>
            /// <param name="PropertyStream"></param>
            public void Load(CPropertyStream PropertyStream)
            {
                // Unknown property names are skipped, and fields that are absent keep their
                // defaults.
                while (PropertyStream.Load())
                {
                    if (PropertyStream.Check("TextureSource", PropertyType.String)) TextureSource = PropertyStream.Value_String;
                    else if (PropertyStream.Check("Position", PropertyType.SInt32x2)) _Position = PropertyStream.Value_SInt32x2;
                    else if (PropertyStream.Check("Size", PropertyType.SInt32x2)) _Size = PropertyStream.Value_SInt32x2;
                    else if (PropertyStream.Check("Origin", PropertyType.SInt32x2)) _Origin = PropertyStream.Value_SInt32x2;
                    else if (PropertyStream.Check("Duration", PropertyType.Float32)) _Duration = PropertyStream.Value_Float32;
                    else if (PropertyStream.Check("Flags", PropertyType.UInt32)) this.SetFlags(PropertyStream.Value_UInt32);
                }
            }
        }
        /// <summary>
        /// A sequence is a series of frames.  Used primarily for animation.
        /// </summary>
        public class CSequence
        {
            private string _Name;

            /// <summary>
            /// Name of this sequence.
            /// </summary>
            [System.ComponentModel.Description("Name of this animation sequence.")]
            public string Name { get { return _Name; } set { _Name = value; } }

            private Rectangle _CollisionBox = new Rectangle();

            /// <summary>
            /// A simple setter for this sequence's collision box.
            /// </summary>
            [System.ComponentModel.Description("Collision box for this animation sequence")]
            public Rectangle CollisionBox { get { return _CollisionBox; } set { _CollisionBox = value; } }

            /// <summary>
            /// support to be able to set the collision box in the properties window.
            /// </summary>

            [System.ComponentModel.Browsable(false)] // set this to false to hide this property from the property browser.
            public int CollisionBoxPositionX { get { return _CollisionBox.X; } set { _CollisionBox.X = value; } }
            [System.ComponentModel.Browsable(false)] // set this to false to hide this property from the property browser.
            public int CollisionBoxPositionY { get { return _CollisionBox.Y; } set { _CollisionBox.Y = value; } }
            [System.ComponentModel.Browsable(false)] // set this to false to hide this property from the property browser.
            public int CollisionBoxSizeX { get { return _CollisionBox.Width; } set { _CollisionBox.Width = value; } }
            [System.ComponentModel.Browsable(false)] // set this to false to hide this property from the property browser.
            public int CollisionBoxSizeY { get { return _CollisionBox.Height; } set { _CollisionBox.Height = value; } }

            // --------------------------------------------------------
            private List<CFrame> _FrameList = new List<CFrame>();

            /// <summary>
            /// This sequences FrameList
            /// </summary>
            [System.ComponentModel.Browsable(false)] // set this to false to hide this property from the property browser.
            public List<CFrame> FrameList { get { return _FrameList; } }

            // --------------------------------------------------------
            /// <summary>
            /// Save function
            /// </summary>
            /// <param name="PropertyStream">Property stream</param>
            public void Save(CPropertyStream PropertyStream)
            {
                PropertyStream.Save_String("Name", _Name);
                // The box is packed as X, Y, Width, Height into the int4, and Load unpacks it in
                // that same order.
                PropertyStream.Save_SInt32x4("CollisionBox", new int4(_CollisionBox.X, _CollisionBox.Y, _CollisionBox.Width, _CollisionBox.Height));
                // The list count written here is the number of frame records Load will read back.
                PropertyStream.Save_List("FrameList", _FrameList.Count);
                for (int i = 0; i < _FrameList.Count; i++)
                {
                    _FrameList[i].Save(PropertyStream);
                }
                PropertyStream.Save_List_Done();
                PropertyStream.Save_Done();
            }
            /// <summary>
            /// Load function
            /// </summary>
            /// <param name="PropertyStream">Property stream</param>
            public void Load(CPropertyStream PropertyStream)
            {
                while (PropertyStream.Load())
                {
                    if (PropertyStream.Check("Name", PropertyType.String))
                        _Name = PropertyStream.Value_String;
                    else if (PropertyStream.Check("CollisionBox", PropertyType.SInt32x4))
                        _CollisionBox = new Rectangle(PropertyStream.Value_SInt32x4.X, PropertyStream.Value_SInt32x4.Y, PropertyStream.Value_SInt32x4.Z, PropertyStream.Value_SInt32x4.W);
                    else if (PropertyStream.Check("FrameList", PropertyType.List))
                    {
                        // Frames are appended to the existing list, so loading into a used
                        // sequence adds to its frames.
                        PropertyStream.HandleListBegin();
                        uint c = PropertyStream.GetListCount();
                        for (uint i = 0; i < c; i++)
                        {
                            CFrame fr = new CFrame();
                            fr.Load(PropertyStream);
                            _FrameList.Add(fr);
                        }
                        PropertyStream.HandleListEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Animation sequence list
        /// </summary>
        private List<CSequence> _SequenceList = new List<CSequence>();
        /// <summary>
        /// The sequence we are currently displaying.
        /// </summary>
        private CSequence _CurrentSequence = null;
        /// <summary>
        /// The frame we are currently displaying.
        /// </summary>
        private Int32 _CurrentFrameIndex = -1;
        /// <summary>
        /// Amount of time since last frame change.
        /// </summary>
        private Single _CurrentFrameTime = 0.0f;
        /// <summary>
        /// Playback frame in
        /// </summary>
        private Int32 _CurrentFrameIn = 0;
        /// <summary>
        /// Playback frame out
        /// </summary>
        private Int32 _CurrentFrameOut = 0;
        /// <summary>
        /// Current loop count
        /// </summary>
        private Int32 _CurrentLoopCount = 1;
        /// <summary>
        /// Target loop count
        /// </summary>
        private Int32 _TargetLoopCount = 0;
        /// <summary>
        /// Sorting bias on the Z-buffer.  Larger values means a front draw.
        /// </summary>
        private Single _Depth = 0.5f;
        /// <summary>
        /// Origin offset in 2D.
        /// </summary>
        private Vector2 _Origin = Vector2.Zero;
        /// <summary>
        /// Position in 2D
        /// </summary>
        private Vector2 _Position = Vector2.Zero;
        /// <summary>
        /// Scale value
        /// </summary>
        private Single _Scale = 1.0f;
        /// <summary>
        /// Color value
        /// </summary>
        private Color _Color = Color.White;
        /// <summary>
        /// Amount of cloak., 0=not cloaked
        /// </summary>
        private Single _CloakFactor = 0.0f;
        /// <summary>
        /// If true, the animation is paused
        /// </summary>
        private Boolean _Paused = false;
        /// <summary>
        /// Is a sequence playing?
        /// </summary>
        private Boolean _IsPlayingAnimation = false;
        /// <summary>
        /// Returns the sequence list
        /// </summary>
        public List<CSequence> SequenceList { get { return _SequenceList; } }
        /// <summary>
        /// Returns the current loop count
        /// </summary>
        public Int32 CurrentLoopCount { get { return _CurrentLoopCount; } }
        /// <summary>
        /// Returns the target loop count
        /// </summary>
        public Int32 TargetLoopCount { get { return _TargetLoopCount; } }
        /// <summary>
        /// Gets or sets the Z-Order, where larger values mean the sprite is in front.  Please keep
        /// this value between 0.0 and 1.0 for predictable results, larger values will probably
        /// make the sprite disappear.
        /// </summary>
        public Single Depth
        {
            get { return _Depth; }
            set { _Depth = value; }
        }
        /// <summary>
        /// Gets or sets the origin of the sprite.
        /// </summary>
        public Vector2 Origin
        {
            get { return _Origin; }
            set { _Origin = value; }
        }
        /// <summary>
        /// Gets or sets the position of the sprite.
        /// </summary>
        public Vector2 Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
        /// <summary>
        /// Gets or sets the scale of the sprite.
        /// </summary>
        public Single Scale
        {
            get { return _Scale; }
            set { _Scale = value; }
        }
        /// <summary>
        /// Gets or sets the AARRGGBB tint value of the sprite.
        /// </summary>
        public Color Color
        {
            get { return _Color; }
            set { _Color = value; }
        }
        /// <summary>
        /// Gets or sets the cloak factor, where 0.0 means not cloaked, and 1.0 means cloaked.
        /// This will have an effect on the color and blend mode.
        /// </summary>
        public Single CloakFactor
        {
            get { return _CloakFactor; }
            set { _CloakFactor = value; }
        }
        /// <summary>
        /// If true, the animation is paused
        /// </summary>
        public Boolean Paused
        {
            get { return _Paused; }
            set { _Paused = value; }
        }

        #region Functions
        /// <summary>
        /// Update function
        /// </summary>
        /// <param name="DeltaTime">Delta time.</param>
        public void Update(Single DeltaTime)
        {
            // Advance the frame
            if (_CurrentSequence != null && !_Paused)
            {
                // This clamps an index that a shorter sequence or a range past the end would leave
                // invalid. An empty sequence gives -1, which stops playback.
                if (_CurrentFrameIndex >= _CurrentSequence.FrameList.Count) _CurrentFrameIndex = _CurrentSequence.FrameList.Count - 1;
                if (_CurrentFrameIndex >= 0)
                {
                    _CurrentFrameTime += DeltaTime;
                    // Leftover time carries over so the frame rate stays steady. Only one frame
                    // advances per update, even when DeltaTime covers several frames.
                    if (_CurrentFrameTime > _CurrentSequence.FrameList[_CurrentFrameIndex].Duration)
                    {
                        _CurrentFrameTime -= _CurrentSequence.FrameList[_CurrentFrameIndex].Duration;
                        _CurrentFrameIndex++;
                        if (_CurrentFrameIndex > _CurrentFrameOut)
                        {
                            // A target of 0 loops forever. Otherwise the range plays
                            // _TargetLoopCount times in all, since _CurrentLoopCount starts at 1.
                            if (_TargetLoopCount == 0 || (_TargetLoopCount != 0 && _CurrentLoopCount < _TargetLoopCount))
                            {
                                _CurrentLoopCount++;
                                _CurrentFrameIndex = _CurrentFrameIn;
                            }
                            else
                            {
                                // After the final loop it holds on the last frame of the range and
                                // stops reporting a playing sequence.
                                _CurrentFrameIndex = _CurrentFrameOut;
                                _IsPlayingAnimation = false;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draw function
        /// </summary>
        /// <param name="GameObject">Game object to draw on.</param>
        public void Draw(CGameObject GameObject)
        {
            if (_CurrentSequence != null && _CurrentFrameIndex != -1)
            {
                CFrame frame = _CurrentSequence.FrameList[_CurrentFrameIndex];

                // The tint is only worked out while the colour is exactly white. The code then
                // writes into _Color, so after the first draw that changes it, later draws keep
                // the altered colour.
                if (_Color == Color.White)
                {
                    // A cloak factor of 0.25 gives an alpha of 191. Blue and green drop as the
                    // flash timer rises, which leaves a red tint; at FlashTimer equal to FlashMax
                    // they are 0.
                    _Color.A = (byte)(((float)(1 - _CloakFactor)) * 255.0f);
                    _Color.B = (byte)((1 - (GameObject.FlashTimer / GameObject.FlashMax)) * 255);
                    _Color.G = (byte)((1 - (GameObject.FlashTimer / GameObject.FlashMax)) * 255);
					
					if (GameObject.Poisoned)
					{
						_Color.B = (byte)0;
						_Color.R = (byte)0;
						_Color.G = (byte)255;
					}
                }

                // The draw origin is the sprite origin plus the frame origin. AddSequence stores
                // the frame origin as the negated offset.
                Vector2 pos = Origin;
                pos += new Vector2(frame.OriginX, frame.OriginY);

                // Draw the sprite!
                SceneDrawer.AddSprite(_CloakFactor == 0.0f ? EBlendMode.Normal : EBlendMode.Cloak,
                    frame.Texture,
                    this.Position,
                    frame.GetSourceArea(),
                    _Color,
                    GameObject.Scene.Camera.RotationRadians + GameObject.RotationWorld,
                    pos,
                    this.Scale,
                    frame.GetSpriteEffects(),
                    this.Depth);
            }
        }
        /// <summary>
        /// Adds a sequence to this FXSprite.
        /// </summary>
        /// <param name="Name">Name of sequence to add</param>
        /// <param name="TextureSource">Source texture path, including file extension</param>
        /// <param name="X">X starting coordinate in 2D pixels</param>
        /// <param name="Y">Y starting coordinate in 2D pixels</param>
        /// <param name="Width">Frame width in pixels</param>
        /// <param name="Height">Frame height</param>
        /// <param name="FrameCount">Frame count for this sequence</param>
        /// <param name="FrameRate">Frame rate</param>
        /// <param name="OffsetX">Sprite origin offset in X</param>
        /// <param name="OffsetY">Sprite origin offset in Y</param>
        public void AddSequence(string Name, string TextureSource, Int32 X, Int32 Y, Int32 Width, Int32 Height, Int32 FrameCount, Single FrameRate, Int32 OffsetX, Int32 OffsetY)
        {
            CSequence sequence = new CSequence();
            sequence.Name = Name;
            // A frame rate of zero or less falls back to 15 fps, which gives each frame 1/15 of a
            // second.
            Single _frameRateToFrame = 1.0f / ((FrameRate <= 0.0f) ? 15.0f : FrameRate);
            Int32 xx = X, yy = Y;

            // Pre-load this texture to speed things up a bit.
            Globals.ResourceManager.LoadTexture2D(TextureSource);

            // Add frames
            for (Int32 i = 0; i < FrameCount; i++)
            {
                CFrame frame = new CFrame();
                frame.TextureSource = TextureSource;
                frame._Origin.X = -OffsetX;
                frame._Origin.Y = -OffsetY;
                frame._Position.X = xx;
                frame._Position.Y = yy;
                frame._Size.X = Width;
                frame._Size.Y = Height;
                frame._Duration = _frameRateToFrame;
                // Frames are read left to right across a sprite sheet and wrap to the next row
                // once they reach the texture width. Without a texture they run on in a single
                // row.
                xx += Width;
                if (frame.Texture != null)
                {
                    if (xx >= frame.Texture.Width)
                    {
                        xx = X;
                        yy += Height;
                    }
                }
                sequence.FrameList.Add(frame);
            }

            _SequenceList.Add(sequence);
        }
        /// <summary>
        /// Plays a sequence by name
        /// </summary>
        /// <param name="SequenceName">Sequence name to play</param>
        /// <param name="LoopCount">Number of times to play, or 0 to play forever.</param>
        public void PlaySequence(string SequenceName, Int32 LoopCount)
        {
            for (Int32 i = 0; i < _SequenceList.Count; i++)
            {
                // Only the first sequence with a matching name is played. With no match, the
                // current playback is left unchanged.
                if (_SequenceList[i].Name == SequenceName)
                {
                    _IsPlayingAnimation = true;
                    _CurrentSequence = _SequenceList[i];
                    _CurrentFrameIn = 0;
                    _CurrentFrameOut = _CurrentSequence.FrameList.Count - 1;
                    _CurrentFrameIndex = _CurrentFrameIn;
                    _CurrentFrameTime = 0.0f;
                    _CurrentLoopCount = 1;
                    _TargetLoopCount = LoopCount;
                    return;
                }
            }
        }
        /// <summary>
        /// Shows a single frame of a sequence by name
        /// </summary>
        /// <param name="SequenceName">Sequence name to play</param>
        /// <param name="Frame">Frame to show</param>
        public void PlaySequenceFrame(string SequenceName, Int32 Frame)
        {
            for (Int32 i = 0; i < _SequenceList.Count; i++)
            {
                if (_SequenceList[i].Name == SequenceName)
                {
                    _IsPlayingAnimation = true;
                    _CurrentSequence = _SequenceList[i];
                    // A single frame with a target of 0 loops on itself forever, so the sprite
                    // stays still on that frame. The frame number is not range checked.
                    _CurrentFrameIn = Frame;
                    _CurrentFrameOut = Frame;
                    _CurrentFrameIndex = Frame;
                    _CurrentFrameTime = 0.0f;
                    _CurrentLoopCount = 1;
                    _TargetLoopCount = 0;
                    return;
                }
            }
        }

        public void PlaySequenceRange(string SequenceName, Int32 FrameIn, Int32 FrameOut, Int32 LoopCount)
        {
            for (Int32 i = 0; i < _SequenceList.Count; i++)
            {
                if (_SequenceList[i].Name == SequenceName)
                {
                    _IsPlayingAnimation = true;
                    _CurrentSequence = _SequenceList[i];
                    // FrameIn and FrameOut are not checked. Update only lowers indexes that run
                    // past the end of the list.
                    _CurrentFrameIn = FrameIn;
                    _CurrentFrameOut = FrameOut;
                    _CurrentFrameIndex = _CurrentFrameIn;
                    _CurrentFrameTime = 0.0f;
                    _CurrentLoopCount = 1;
                    _TargetLoopCount = LoopCount;
                    return;
                }
            }
        }

        /// <summary>
        /// Gets the current sequence.
        /// </summary>
        /// <returns>Sequence, or null if none was running.</returns>
        public CSequence GetCurrentSequence()
        {
            return _CurrentSequence;
        }
        /// <summary>
        /// Gets the current frame.
        /// </summary>
        /// <returns>Frame, or null if none was running.</returns>
        public CFrame GetCurrentFrame()
        {
            // This throws if the index is -1 while a sequence is set, as happens with an empty
            // sequence.
            return (_CurrentSequence != null) ? _CurrentSequence.FrameList[_CurrentFrameIndex] : null;
        }
        /// <summary>
        /// Gets the name of the currently playing sequence.
        /// </summary>
        /// <returns>Name, or null if none was running.</returns>
        public string GetCurrentSequenceName()
        {
            if (_CurrentSequence == null)
            {
                return null;
            }
            else
                if (!_IsPlayingAnimation)
                {
                    return null;
                }

            return _CurrentSequence.Name;
        }
        /// <summary>
        /// Gets the frame index of this sprite, or -1 if none was running
        /// </summary>
        /// <returns></returns>
        public Int32 GetCurrentFrameIndex()
        {
            return _CurrentFrameIndex;
        }
        /// <summary>
        /// Saves all frames and sequences of this sprite
        /// </summary>
        /// <param name="PropertyStream">Property stream</param>
        public void Save( CPropertyStream PropertyStream)
        {
            PropertyStream.Save_List("SequenceList", _SequenceList.Count);
            for (int i = 0; i < _SequenceList.Count; i++)
            {
                _SequenceList[i].Save(PropertyStream);
            }
            PropertyStream.Save_List_Done();
            // End of stream
            PropertyStream.Save_Done();
        }
        /// <summary>
        /// Loads all frames and sequences of this sprite
        /// </summary>
        /// <param name="PropertyStream">Property stream</param>
        public void Load( CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("SequenceList", PropertyType.List))
                {
                    // Loaded sequences are appended after any added earlier.
                    PropertyStream.HandleListBegin();
                    uint count = PropertyStream.GetListCount();
                    for (uint i = 0; i < count; i++)
                    {
                        // Add a new sequence
                        CSequence sequence = new CSequence();
                        sequence.Load(PropertyStream);
                        _SequenceList.Add(sequence);
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }
        #endregion
    }
}
