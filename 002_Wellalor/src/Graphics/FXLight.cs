/*
 * Describes a 2D light that can be edited in a property grid and persisted through a property
 * stream. Start seeds the current energy and range from their base values. Each Update then pulses
 * them back and forth toward the pulse values and rebuilds four vertices: a square quad for point
 * lights or a cone fan for spot lights. Those vertices are offset by position, depth and parallax.
 * Start must run before the first Update, since the current values otherwise begin at zero.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Data;

namespace Wellalor.Graphics
{
    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid show this object's properties as an expandable
    /// nested entry.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FXLight
    {
        // Depth, Type, Origin

        private Int32 _Depth = 0;

        [Description("Depth of this element within the scene.")]
        public Int32 Depth
        {
            get { return _Depth; }
            // Setting 1500 stores 1000 and setting -2000 stores -1000; Load writes the field
            // directly, so stored values do not pass through this clamp.
            set { _Depth = MathHelper.Clamp(value, -1000, 1000); }
        }

        private ELightType _Type = ELightType.Point;

        [Description("What kind of light this is.")]
        public ELightType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        private Vector2 _Origin = Vector2.Zero;

        [Description("Location for light relative to game object location.")]
        public Vector2 Origin
        {
            get { return _Origin; }
            set { _Origin = value; }
        }

        // Parallax X, Parallax Y

        private Single _ParallaxScaleX = 0.0f;

        [Description("Parallax x scrolling factor. Set to 0 to fix background to map, set to greater than 0 to put object in background, set to less than 0 to put object in foreground.")]
        public Single ParallaxScaleX
        {
            get { return _ParallaxScaleX; }
            set { _ParallaxScaleX = value; }
        }

        private Single _ParallaxScaleY = 0.0f;

        [Description("Parallax y scrolling factor. Set to 0 to fix background to map, set to greater than 0 to put object in background, set to less than 0 to put object in foreground.")]
        public Single ParallaxScaleY
        {
            get { return _ParallaxScaleY; }
            set { _ParallaxScaleY = value; }
        }

        // Range, Hardness, Color, Energy

        private Single _Range = 100;

        [Description("How far this light shines in pixels.")]
        public Single Range
        {
            get { return _Range; }
            set { _Range = value; }
        }

        private Single _Hardness = 1;

        [Description("Falloff power, for giving the light a hard or soft edge.")]
        public Single Hardness
        {
            get { return _Hardness; }
            set { _Hardness = value; }
        }

        private Vector3 _Color = Vector3.One;

        [Description("Color of the light.")]
        public Vector3 Color
        {
            get { return _Color; }
            set { _Color = value; }
        }

        private Single _Energy = 1.0f;

        [Description("Intensity of the light.")]
        public Single Energy
        {
            get { return _Energy; }
            set { _Energy = value; }
        }

        private Single _SpotDirectionAngle = 0.0f;

        [Description("Direction the spot light faces in degrees.")]
        public Single SpotDirectionAngle
        {
            get { return _SpotDirectionAngle; }
            set { _SpotDirectionAngle = value; }
        }

        private Single _SpotConeAngle = 30.0f;

        [Description("Spot light cone angle in degrees.")]
        public Single SpotConeAngle
        {
            get { return _SpotConeAngle; }
            set { _SpotConeAngle = value; }
        }

        // Pulse Energy, Pulse Range, Pulse Time

        private Single _EnergyPulse = 1;

        [Description("Intensity of the light if it pulses.")]
        public Single EnergyPulse
        {
            get { return _EnergyPulse; }
            set { _EnergyPulse = value; }
        }

        private Single _RangePulse = 100;

        [Description("Range of the light if it pulses.")]
        public Single RangePulse
        {
            get { return _RangePulse; }
            set { _RangePulse = value; }
        }

        private Single _PulseTime = 0;

        [Description("Time for a pulse, 0 is no pulse.")]
        public Single PulseTime
        {
            get { return _PulseTime; }
            set { _PulseTime = value; }
        }

        /// <summary>
        /// True while the current values step from the base values toward the pulse values, and
        /// false while they step back.
        /// </summary>
        private Boolean _PulseDirection = true;
        /// <summary>
        /// Current range and energy are the animated values Update uses for geometry; they are
        /// seeded only by Start.
        /// </summary>
        private Single _CurrentRange;
        private Single _CurrentEnergy;

        public Single CurrentEnergy
        {
            get { return _CurrentEnergy; }
        }

        public Single CurrentRange
        {
            get { return _CurrentRange; }
        }

        public void Save(CPropertyStream PropertyStream)
        {
            // Depth, Type, Origin
            PropertyStream.Save_SInt32("Depth", _Depth);
            // The enum is saved as its integer value and cast back in Load.
            PropertyStream.Save_SInt32("Type", (Int32)_Type);
            PropertyStream.Save_Float32x2("Origin", new float2(_Origin));

            // Parallax X, ParallaxY
            PropertyStream.Save_SInt32("Depth", _Depth);
            PropertyStream.Save_Float32("ParallaxScaleX", _ParallaxScaleX);
            PropertyStream.Save_Float32("ParallaxScaleY", _ParallaxScaleY);

            // Range, Hardness, Color, Energy
            PropertyStream.Save_Float32("Range", _Range);
            PropertyStream.Save_Float32("Hardness", _Hardness);
            PropertyStream.Save_Float32x3("Color", new float3(_Color));
            PropertyStream.Save_Float32("Energy", _Energy);
            PropertyStream.Save_Float32("SpotDirectionAngle", _SpotDirectionAngle);
            PropertyStream.Save_Float32("SpotConeAngle", _SpotConeAngle);

            // Pulse Range, Pulse Energy, Pulse Time
            PropertyStream.Save_Float32("PulseRange", _RangePulse);
            PropertyStream.Save_Float32("PulseEnergy", _EnergyPulse);
            PropertyStream.Save_Float32("PulseTime", _PulseTime);

            // Done!
            PropertyStream.Save_Done();
        }

        public void Load(CPropertyStream PropertyStream)
        {
            // Each pass handles one stored entry by key and type; unknown entries are ignored, and
            // keys absent from the stream leave the current field values unchanged. Current energy
            // and range are not touched, so Start is needed after loading.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Depth", PropertyType.SInt32)) _Depth = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("Type", PropertyType.SInt32)) _Type = (ELightType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("Origin", PropertyType.Float32x2)) _Origin = PropertyStream.Value_Float32x2.AsVector2();

                else if (PropertyStream.Check("Depth", PropertyType.SInt32)) _Depth = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ParallaxScaleX", PropertyType.Float32)) _ParallaxScaleX = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ParallaxScaleY", PropertyType.Float32)) _ParallaxScaleY = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("Range", PropertyType.Float32)) Range = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Hardness", PropertyType.Float32)) _Hardness = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Color", PropertyType.Float32x3)) _Color = PropertyStream.Value_Float32x3.AsVector3();
                else if (PropertyStream.Check("Energy", PropertyType.Float32)) Energy = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("SpotDirectionAngle", PropertyType.Float32)) _SpotDirectionAngle = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("SpotConeAngle", PropertyType.Float32)) _SpotConeAngle = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("PulseRange", PropertyType.Float32)) _RangePulse = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PulseEnergy", PropertyType.Float32)) _EnergyPulse = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PulseTime", PropertyType.Float32)) _PulseTime = PropertyStream.Value_Float32;
            }
        }

        /// <summary>
        /// Overwritten in place by every Update; the getter hands out this same array, so holders
        /// of it see each new frame's vertices.
        /// </summary>
        private VertexPositionColorTexture[] _VertexArray = new VertexPositionColorTexture[4];

        /// <summary>
        /// Hidden from the property grid because it is runtime geometry, not a setting.
        /// </summary>
        [Browsable(false)]
        public VertexPositionColorTexture[] VertexArray { get { return _VertexArray; } }

        /// <summary>
        /// Resets the animated values to their base values but leaves _PulseDirection as it was.
        /// </summary>
        public void Start()
        {
            _CurrentEnergy = _Energy;
            _CurrentRange = _Range;
        }

        /// <summary>
        /// gameTime is the step since the previous call, in the same units as PulseTime, because
        /// each step covers gameTime / PulseTime of the full base-to-pulse span.
        /// </summary>
        public void Update(Single gameTime, Vector2 Position, Vector2 CameraPosition)
        {
            if (_PulseTime > 0)
            {
                // For Energy 1, EnergyPulse 2, PulseTime 2 and gameTime 0.5, DiffEnergy is 0.25,
                // so four steps carry the energy from 1 to 2.
                Single DiffEnergy = (_EnergyPulse - _Energy) * (gameTime / _PulseTime);
                Single DiffRange = (_RangePulse - _Range) * (gameTime / _PulseTime);

                if (_PulseDirection)
                {
                    _CurrentEnergy += DiffEnergy;
                    _CurrentRange += DiffRange;


                    // The product is positive only once the value has passed the pulse value in
                    // its direction of travel. At 2.25 with pulse 2 and step 0.25, it is 0.25 ×
                    // 0.25 > 0, so the direction flips; landing exactly on 2 gives 0 and takes one
                    // more step. Values are not clamped, and a crossing by either energy or range
                    // flips both.
                    if ((_CurrentEnergy - _EnergyPulse) * DiffEnergy > 0 || (_CurrentRange - _RangePulse) * DiffRange > 0)
                        _PulseDirection = !_PulseDirection;
                }
                else
                {
                    _CurrentEnergy -= DiffEnergy;
                    _CurrentRange -= DiffRange;

                    // On the way back, the product goes negative once the value drops below its
                    // base. At 0.75 with base 1 and step 0.25, it is -0.25 × 0.25 < 0, so the
                    // direction flips; if base and pulse are equal, the step is 0 and neither test
                    // fires.
                    if ((_CurrentEnergy - _Energy) * DiffEnergy < 0 || (_CurrentRange - _Range) * DiffRange < 0)
                        _PulseDirection = !_PulseDirection;
                }
            }

            // A single struct is filled and copied into each array slot; its fields are not reset
            // between vertices, so later spot vertices keep the White color set on the first.
            VertexPositionColorTexture VertexData = new VertexPositionColorTexture();

            if (_Type == ELightType.Point)
            {
                // The quad is centred on Position with sides of CurrentRange, so a range of 100
                // puts the corners 50 pixels out on each axis.
                Single hRange = _CurrentRange * 0.5f;

                // The offset is the camera-to-light distance times the scale. A scale of 0 gives
                // none; with 0.5 and the camera 200 pixels right of the light, the quad shifts 100
                // pixels right.
                Vector2 ParallaxOffset = new Vector2((CameraPosition.X - Position.X) * _ParallaxScaleX, (CameraPosition.Y - Position.Y) * _ParallaxScaleY);

                VertexData.Position.X = Position.X - hRange + ParallaxOffset.X;
                VertexData.Position.Y = Position.Y - hRange + ParallaxOffset.Y;
                // Depth rides in Z so the renderer can order lights along with other scene
                // elements.
                VertexData.Position.Z = _Depth;
                VertexData.Color = Microsoft.Xna.Framework.Color.White;
                // Texture coordinates span -1 to 1 across the quad, so the light's centre maps to
                // (0, 0); the corner order is (-,-), (+,-), (-,+), (+,+).
                VertexData.TextureCoordinate.X = -1;
                VertexData.TextureCoordinate.Y = -1;
                _VertexArray[0] = VertexData;

                VertexData.Position.X = Position.X + hRange + ParallaxOffset.X;
                VertexData.Position.Y = Position.Y - hRange + ParallaxOffset.Y;
                VertexData.Position.Z = _Depth;
                VertexData.Color = Microsoft.Xna.Framework.Color.White;
                VertexData.TextureCoordinate.X = 1;
                VertexData.TextureCoordinate.Y = -1;
                _VertexArray[1] = VertexData;

                VertexData.Position.X = Position.X - hRange + ParallaxOffset.X;
                VertexData.Position.Y = Position.Y + hRange + ParallaxOffset.Y;
                VertexData.Position.Z = _Depth;
                VertexData.Color = Microsoft.Xna.Framework.Color.White;
                VertexData.TextureCoordinate.X = -1;
                VertexData.TextureCoordinate.Y = 1;
                _VertexArray[2] = VertexData;

                VertexData.Position.X = Position.X + hRange + ParallaxOffset.X;
                VertexData.Position.Y = Position.Y + hRange + ParallaxOffset.Y;
                VertexData.Position.Z = _Depth;
                VertexData.Color = Microsoft.Xna.Framework.Color.White;
                VertexData.TextureCoordinate.X = 1;
                VertexData.TextureCoordinate.Y = 1;
                _VertexArray[3] = VertexData;
            }
            else if (_Type == ELightType.Spot)
            {
                Vector2 radius;
                // Half the cone angle gives the edge direction. A 30-degree cone uses 15 degrees,
                // so sin ≈ 0.259 and cos ≈ 0.966, and with range 100 the first edge vertex sits at
                // about (25.9, 96.6).
                radius.X = (Single)Math.Sin((Single)(_SpotConeAngle * MathHelper.DegreesToRadians * 0.5f));
                radius.Y = (Single)Math.Cos((Single)(_SpotConeAngle * MathHelper.DegreesToRadians * 0.5f));
                Vector2 ParallaxOffset = new Vector2((CameraPosition.X - Position.X) * _ParallaxScaleX, (CameraPosition.Y - Position.Y) * _ParallaxScaleY);

                // The fan is built around the origin pointing along +Y: vertex 0 is one cone edge,
                // 1 the apex, 2 the point on the axis and 3 the other edge. The apex uses texture
                // (1, 0), the axis point (1, 1) and the edges (0, 1).
                VertexData.Position.X = radius.X * _CurrentRange;
                VertexData.Position.Y = radius.Y * _CurrentRange;
                // Z stays 0 here, because depth is added only after the rotation below.
                VertexData.Position.Z = 0;
                VertexData.Color = Microsoft.Xna.Framework.Color.White;
                VertexData.TextureCoordinate.X = 0;
                VertexData.TextureCoordinate.Y = 1;
                _VertexArray[0] = VertexData;

                VertexData.Position.X = 0;
                VertexData.Position.Y = 0;
                VertexData.Position.Z = 0;
                VertexData.TextureCoordinate.X = 1;
                VertexData.TextureCoordinate.Y = 0;
                _VertexArray[1] = VertexData;

                VertexData.Position.X = 0;
                VertexData.Position.Y = radius.Y * _CurrentRange;
                VertexData.Position.Z = 0;
                VertexData.TextureCoordinate.X = 1;
                VertexData.TextureCoordinate.Y = 1;
                _VertexArray[2] = VertexData;

                VertexData.Position.X = -radius.X * _CurrentRange;
                VertexData.Position.Y = radius.Y * _CurrentRange;
                VertexData.Position.Z = 0;
                VertexData.TextureCoordinate.X = 0;
                VertexData.TextureCoordinate.Y = 1;
                _VertexArray[3] = VertexData;

                // Each vertex is rotated about the apex by SpotDirectionAngle converted to
                // radians, then moved to Position, Depth and the parallax offset. A Type other
                // than Point or Spot leaves the previous frame's vertices in the array.
                for (Int32 i = 0; i < 4; i++)
                {
                    _VertexArray[i].Position = MathHelper.RotatePoint(_VertexArray[i].Position, (_SpotDirectionAngle) * MathHelper.DegreesToRadians);
                    _VertexArray[i].Position = _VertexArray[i].Position + new Vector3(Position.X, Position.Y, _Depth) + new Vector3(ParallaxOffset.X, ParallaxOffset.Y, 0);
                }
            }
        }
    }
}
