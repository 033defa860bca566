using System;

namespace Wellalor.Game.Database
{
    /// <summary>
    /// One animation of a character entry: a strip of FrameCount frames of Width by Height
    /// pixels starting at X, Y in TextureSource, played at FrameRate, drawn shifted by OffsetX,
    /// OffsetY. MoveSpeedX and MoveSpeedY are the movement speed the animation is made for.
    /// </summary>
    [Serializable]
    public class CAnimationSequence
    {
        public string ID { get { return _ID; } set { _ID = value; } }
        public string TextureSource { get { return _TextureSource; } set { _TextureSource = value; } }
        public int X { get { return _X; } set { _X = value; } }
        public int Y { get { return _Y; } set { _Y = value; } }
        public int Width { get { return _Width; } set { _Width = value; } }
        public int Height { get { return _Height; } set { _Height = value; } }
        public int FrameCount { get { return _FrameCount; } set { _FrameCount = value; } }
        public float FrameRate { get { return _FrameRate; } set { _FrameRate = value; } }
        public int OffsetX { get { return _OffsetX; } set { _OffsetX = value; } }
        public int OffsetY { get { return _OffsetY; } set { _OffsetY = value; } }
        public float MoveSpeedX { get { return _MoveSpeedX; } set { _MoveSpeedX = value; } }
        public float MoveSpeedY { get { return _MoveSpeedY; } set { _MoveSpeedY = value; } }

        private string _ID = "";
        private string _TextureSource = "";
        private int _X = 0;
        private int _Y = 0;
        private int _Width = 0;
        private int _Height = 0;
        private int _FrameCount = 1;
        private float _FrameRate = 0;
        private int _OffsetX = 0;
        private int _OffsetY = 0;
        private float _MoveSpeedX = 0;
        private float _MoveSpeedY = 0;
    }
}
