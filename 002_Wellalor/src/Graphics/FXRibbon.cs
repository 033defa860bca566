/*
 * Keeps a ribbon of 2D points that trails a moving position, is pulled between two points, or is
 * laid out along a straight line, and turns it each frame into colored, textured vertices. Its
 * settings are edited through the annotated properties and stored with Save and Load through a
 * CPropertyStream. Start resets the runtime state and allocates a control point array of Length
 * entries and a vertex array of twice that. Update then moves the points according to Type and
 * rewrites two vertices per live point, which callers read through VertexArray, VertexStart and
 * VertexCount. Start or CloneFrom must run before Update, because Update indexes both arrays
 * without allocating them.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Data;

namespace Wellalor.Graphics {
	/// <summary>
	/// The expandable converter lets a property grid open the ribbon's properties inline;
	/// Description supplies the grid text and Browsable(false) hides runtime-only members from it.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class FXRibbon {
		public FXRibbon() { }

		/// <summary>
		/// Copies settings and live trail state from Other, then sets _Cloned so that later Start
		/// calls leave this copy as it is. ForceUpdate, Freeze and _Opacity are not copied.
		/// </summary>
		public void CloneFrom(FXRibbon Other) {
			_Cloned = true;

			_BlendMode = Other._BlendMode;
			_Depth = Other._Depth;
			_Type = Other._Type;
			_WaveLength = Other._WaveLength;

			_TextureSource = Other._TextureSource;
			_Texture = Other._Texture;
			_TextureRowCount = Other._TextureRowCount;
			_TextureFrameRate = Other._TextureFrameRate;
			_TextureScrollRate = Other._TextureScrollRate;
			_TextureMapCount = Other._TextureMapCount;

			_Length = Other._Length;
			_SizeA = Other._SizeA;
			_SizeB = Other._SizeB;

			_MorphTimeScale = Other._MorphTimeScale;
			_MorphSpaceScale = Other._MorphSpaceScale;
			_MorphStrength = Other._MorphStrength;

			_ColorA = Other._ColorA;
			_ColorB = Other._ColorB;
			_AlphaPower = Other._AlphaPower;

			_Drift = Other._Drift;
			_EndPoint = Other._EndPoint;
			_Pull = Other._Pull;

			_Position = Other._Position;
			_CurrentFirstPoint = Other._CurrentFirstPoint;
			_CurrentLength = Other._CurrentLength;
			_CurrentTextureRow = Other._CurrentTextureRow;
			_CurrentTextureRowTime = Other._CurrentTextureRowTime;
			_CurrentTextureScrollOffset = Other._CurrentTextureScrollOffset;
			_Texture = Other._Texture;
			_TotalTimeRandomOffset = Other._TotalTimeRandomOffset;

			// Control points are copied element by element into a new array, so moving the points
			// of one ribbon does not move the other's.
			if (Other._ControlPointArray != null) {
				_ControlPointArray = new Vector2[Other._ControlPointArray.Length];
				for (int i = 0; i < _ControlPointArray.Length; i++) {
					_ControlPointArray[i] = Other._ControlPointArray[i];
				}
			} else {
				// Without source points the array is sized from the copied Length and holds
				// Vector2.Zero in every slot.
				_ControlPointArray = new Vector2[_Length];
			}

			// The vertex array is always freshly allocated here; Update rewrites it before it is
			// read.
			_VertexArray = new VertexPositionColorTexture[_Length * 2];
			_VertexStart = Other._VertexStart;
		}

		[Description("If set to true, particles will update during Draw() instead of during Update().")]
		public bool ForceUpdate {
			get { return _ForceUpdate; }
			set { _ForceUpdate = value; }
		}
		private bool _ForceUpdate = false;

		[Description("How to composite this element into the scene.")]
		public EBlendMode BlendMode {
			get { return _BlendMode; }
			set { _BlendMode = value; }
		}
		private EBlendMode _BlendMode = EBlendMode.Add;

		[Description("Supply a value in the range -1000 (foreground) to 1000 (background) to determine what order this sprite is drawn in.")]
		public int Depth {
			// Maps the stored 0..1 value back to -1000..1000: 0.75 * 2000 - 1000 gives 500.
			get { return (int)((decimal)_Depth * 2000 - 1000); }
			// Clamps to -1000..1000, then maps to 0..1: 500 becomes (500 + 1000) / 2000 = 0.75.
			set { _Depth = (float)((decimal)(MathHelper.Clamp(value, -1000, 1000) + 1000) / 2000.0m); }
		}
		private float _Depth = .5f;

		/// <summary>
		/// The raw 0..1 depth, read and written without any conversion or clamping.
		/// </summary>
		[Browsable(false)]
		public float DepthFloat {
			get { return _Depth;  }
			set { _Depth = value; }
		}

		public enum EType { Normal, Tether, Laser }
		[Description("What type of behavior to express.")]
		public EType Type {
			get { return _Type; }
			set { _Type = value; }
		}
		private EType _Type = EType.Normal;

		[Description("For Laser type ribbons, this determines the minimum space between each control point along the path of the ribbon.")]
		public float WaveLength {
			get { return _WaveLength; }
			set { _WaveLength = value; }
		}
		private float _WaveLength = 50f;

		private Texture2D _Texture = null;
		[Browsable(false)]
		public Texture2D Texture {
			get { return _Texture; }
			set { _Texture = value; }
		}

		[Description("Source texture file.")]
		public string TextureSource {
			get { return _TextureSource; }
			set {
				_TextureSource = value;
				// Assigning a path loads the texture at once through the global resource manager.
				_Texture = Globals.ResourceManager.LoadTexture2D(_TextureSource);
			}
		}
		private string _TextureSource = "Textures/Effects/Lightning";

		[Description("Number of rows in the texture, for animated textures.")]
		public int TextureRowCount {
			get { return _TextureRowCount; }
			// At least one row keeps the row height 1 / TextureRowCount finite in Update.
			set { _TextureRowCount = MathHelper.Clamp(value, 1, 64); }
		}
		private int _TextureRowCount = 1;

		[Description("Frames per second to animate animated texture at.")]
		public int TextureFrameRate {
			get { return _TextureFrameRate; }
			// Zero turns off row animation, because Update only advances rows when the rate is
			// above zero.
			set { _TextureFrameRate = MathHelper.Clamp(value, 0, 60); }
		}
		private int _TextureFrameRate = 0;

		[Description("Rate that texture scrolls across length of ribbon.")]
		public float TextureScrollRate {
			get { return _TextureScrollRate; }
			set { _TextureScrollRate = MathHelper.Clamp(value, -1000f, 1000f); }
		}
		private float _TextureScrollRate = 0;

		[Description("How many times the texture maps to the length of the ribbon.")]
		public float TextureMapCount {
			get { return _TextureMapCount; }
			set { _TextureMapCount = value; }
		}
		private float _TextureMapCount = 1f;

		[Description("Length in points of this ribbon. Each update frame extends the length of the ribbon by one point, to a maximum of Length.")]
		public int Length {
			get { return _Length; }
			// Clamps to 2..2000 and then calls Start at the current position, so the arrays are
			// reallocated and the existing trail is discarded. _Cloned is cleared for that one
			// call so that Start runs even on a cloned ribbon, then restored.
			set {
				_Length = MathHelper.Clamp(value, 2, 2000);
				bool WasCloned = _Cloned;
				_Cloned = false;
				Start(_Position);
				_Cloned = WasCloned;
			}
		}
		private int _Length = 10;

		[Description("Width in pixels of the head of the ribbon.")]
		public float SizeA {
			get { return _SizeA; }
			set { _SizeA = MathHelper.Clamp(value, 1f, 10000f); }
		}
		private float _SizeA = 50f;

		[Description("Width in pixels of the tail of the ribbon.")]
		public float SizeB {
			get { return _SizeB; }
			set { _SizeB = MathHelper.Clamp(value, 1f, 10000f); }
		}
		private float _SizeB = 50f;

		[Description("Time based frequency.")]
		public float MorphTimeScale {
			get { return _MorphTimeScale; }
			set { _MorphTimeScale = value; }
		}
		private float _MorphTimeScale = 1f;

		[Description("Space based frequency.")]
		public float MorphSpaceScale {
			get { return _MorphSpaceScale; }
			set { _MorphSpaceScale = value; }
		}
		private float _MorphSpaceScale = 1f;

		[Description("Strength of morph.")]
		public float MorphStrength {
			get { return _MorphStrength; }
			set { _MorphStrength = value; }
		}
		private float _MorphStrength = 0f;

		[Description("Color at the head of the ribbon.")]
		public Color ColorA {
			get { return _ColorA; }
			set { _ColorA = value; }
		}
		private Color _ColorA = Color.White;

		[Description("Color at the tail of the ribbon.")]
		public Color ColorB {
			get { return _ColorB; }
			set { _ColorB = value; }
		}
		private Color _ColorB = Color.White;

		[Description("How fast to fade away into nothing.")]
		public float AlphaPower {
			get { return _AlphaPower; }
			// This is the exponent of the fade along the ribbon; the lower bound keeps it above
			// zero.
			set { _AlphaPower = MathHelper.Clamp(value, .01f, 100f); }
		}
		private float _AlphaPower = 1f;

		[Description("Rate of drift.")]
		public Vector2 Drift {
			get { return _Drift; }
			set { _Drift = value; }
		}
		private Vector2 _Drift = Vector2.Zero;

		[Description("End point for A to B mode.")]
		public Vector2 EndPoint {
			get { return _EndPoint; }
			set { _EndPoint = value; }
		}
		private Vector2 _EndPoint;

		[Description(".")]
		public float Pull {
			get { return _Pull; }
			set { _Pull = value; }
		}
		private float _Pull = .5f;

		/// <summary>
		/// Writes every setting under its own name and type and closes the record with Save_Done.
		/// Runtime state such as points, Position and Freeze is not stored.
		/// </summary>
		public void Save(CPropertyStream PropertyStream) {
			PropertyStream.Save_SInt32("ForceUpdate", _ForceUpdate ? 1 : 0);
			PropertyStream.Save_SInt32("BlendMode", (int)_BlendMode);
			PropertyStream.Save_Float32("Depth", _Depth);
			PropertyStream.Save_SInt32("Type", (int)_Type);
			PropertyStream.Save_Float32("WaveLength", _WaveLength);
			PropertyStream.Save_String("TextureSource", _TextureSource);
			PropertyStream.Save_SInt32("TextureRowCount", _TextureRowCount);
			PropertyStream.Save_SInt32("TextureFrameRate", _TextureFrameRate);
			PropertyStream.Save_Float32("TextureScrollRate", _TextureScrollRate);
			PropertyStream.Save_Float32("TextureMapCount", _TextureMapCount);
			PropertyStream.Save_SInt32("Length", _Length);
			PropertyStream.Save_Float32("SizeA", _SizeA);
			PropertyStream.Save_Float32("SizeB", _SizeB);
			PropertyStream.Save_Float32("MorphTimeScale", _MorphTimeScale);
			PropertyStream.Save_Float32("MorphSpaceScale", _MorphSpaceScale);
			PropertyStream.Save_Float32("MorphStrength", _MorphStrength);
			PropertyStream.Save_UInt32("ColorA", _ColorA.PackedValue);
			PropertyStream.Save_UInt32("ColorB", _ColorB.PackedValue);
			PropertyStream.Save_Float32("AlphaPower", _AlphaPower);
			PropertyStream.Save_Float32x2("Drift", new float2(_Drift));
			PropertyStream.Save_Float32x2("EndPoint", new float2(_EndPoint));
			PropertyStream.Save_Float32("Pull", _Pull);
			PropertyStream.Save_Done();
		}

		/// <summary>
		/// Reads entries until the stream ends; each one is matched by both name and type, and
		/// entries that match none are skipped. Values go straight into the fields, so the setters'
		/// clamps and Start are not run here.
		/// </summary>
		public void Load(CPropertyStream PropertyStream) {
			while (PropertyStream.Load()) {
				if (PropertyStream.Check("ForceUpdate", PropertyType.SInt32)) _ForceUpdate = (PropertyStream.Value_SInt32 != 0);
				else if (PropertyStream.Check("BlendMode", PropertyType.SInt32)) _BlendMode = (EBlendMode)PropertyStream.Value_SInt32;
				else if (PropertyStream.Check("Depth", PropertyType.Float32)) _Depth = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("Type", PropertyType.SInt32)) _Type = (EType)PropertyStream.Value_SInt32;
				else if (PropertyStream.Check("WaveLength", PropertyType.Float32)) _WaveLength = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("TextureSource", PropertyType.String)) _TextureSource = PropertyStream.Value_String;
				else if (PropertyStream.Check("TextureRowCount", PropertyType.SInt32)) _TextureRowCount = PropertyStream.Value_SInt32;
				else if (PropertyStream.Check("TextureFrameRate", PropertyType.SInt32)) _TextureFrameRate = PropertyStream.Value_SInt32;
				else if (PropertyStream.Check("TextureScrollRate", PropertyType.Float32)) _TextureScrollRate = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("TextureMapCount", PropertyType.Float32)) _TextureMapCount = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("Length", PropertyType.SInt32)) _Length = PropertyStream.Value_SInt32;
				else if (PropertyStream.Check("SizeA", PropertyType.Float32)) _SizeA = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("SizeB", PropertyType.Float32)) _SizeB = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("MorphTimeScale", PropertyType.Float32)) _MorphTimeScale = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("MorphSpaceScale", PropertyType.Float32)) _MorphSpaceScale = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("MorphStrength", PropertyType.Float32)) _MorphStrength = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("ColorA", PropertyType.UInt32)) {
					// Unpacks in the byte order of Color.PackedValue, which Save wrote: R in the
					// lowest byte, then G, B and A in the highest.
					uint v = PropertyStream.Value_UInt32;
					_ColorA.R = (byte)v; _ColorA.G = (byte)(v >> 8); _ColorA.B = (byte)(v >> 16); _ColorA.A = (byte)(v >> 24);
				}
				else if (PropertyStream.Check("ColorB", PropertyType.UInt32)) {
					uint v = PropertyStream.Value_UInt32;
					_ColorB.R = (byte)v; _ColorB.G = (byte)(v >> 8); _ColorB.B = (byte)(v >> 16); _ColorB.A = (byte)(v >> 24);
				}
				else if (PropertyStream.Check("AlphaPower", PropertyType.Float32)) _AlphaPower = PropertyStream.Value_Float32;
				else if (PropertyStream.Check("Drift", PropertyType.Float32x2)) _Drift = PropertyStream.Value_Float32x2.AsVector2();
				else if (PropertyStream.Check("EndPoint", PropertyType.Float32x2)) _EndPoint = PropertyStream.Value_Float32x2.AsVector2();
				else if (PropertyStream.Check("Pull", PropertyType.Float32)) _Pull = PropertyStream.Value_Float32;
			}
			// Goes through the setter so that the texture for the loaded path is loaded.
			TextureSource = _TextureSource;
		}

		private Vector2 _Position;
		/// <summary>
		/// Set by Start and by every Update call; for Normal ribbons only while Freeze is zero.
		/// </summary>
		public Vector2 Position { get { return _Position; } }

		/// <summary>
		/// A nonzero value fades _Opacity by Freeze per second and, for Normal ribbons, stops new
		/// points from being added.
		/// </summary>
		[Browsable(false)]
		public float Freeze {
			get { return _Freeze; }
			set { _Freeze = value; }
		}
		private float _Freeze = 0f;

		#region Points, Vertexes
		/// <summary>
		/// For Normal ribbons this is a ring buffer: the newest point is at _CurrentFirstPoint, and
		/// older points follow at lower indices, wrapping to the end.
		/// </summary>
		private Vector2[] _ControlPointArray;
		[Browsable(false)]
		public Vector2[] ControlPointArray { get { return _ControlPointArray; } }

		[Browsable(false)]
		public int CurrentFirstPoint { get { return _CurrentFirstPoint; } }
		/// <summary>
		/// Index where the vertex walk in Update starts; it steps downward from here, wrapping
		/// around.
		/// </summary>
		private int _CurrentFirstPoint = 0;
		[Browsable(false)]
		public int CurrentLength { get { return _CurrentLength; } }
		private int _CurrentLength = 0;
		private int _CurrentTextureRow = 0;
		private float _CurrentTextureRowTime = 0f;
		private float _CurrentTextureScrollOffset = 0f;

		private VertexPositionColorTexture[] _VertexArray;
		[Browsable(false)]
		public VertexPositionColorTexture[] VertexArray { get { return _VertexArray; } }
		/// <summary>
		/// Offset in VertexArray where Update writes its first vertex; Start sets it to 0.
		/// </summary>
		private int _VertexStart = 0;
		[Browsable(false)]
		public int VertexStart { get { return _VertexStart; } }
		/// <summary>
		/// Two vertices per live point, matching what Update writes.
		/// </summary>
		[Browsable(false)]
		public int VertexCount { get { return _CurrentLength * 2; } }
		#endregion

		/// <summary>
		/// Overall opacity multiplier for every vertex except the first one, which always has zero
		/// opacity.
		/// </summary>
		public float _Opacity = 1f;

		private float _TotalTimeRandomOffset = 0f;
		/// <summary>
		/// Set by CloneFrom; while true, Start returns at once.
		/// </summary>
		private bool _Cloned = false;

		public void Start(Vector2 Position) {
			// A ribbon filled by CloneFrom keeps the copied state; Start, except the one the
			// Length setter calls, then does nothing.
			if (_Cloned) return;

			_Position = Position;
			_CurrentFirstPoint = 0;
			_CurrentLength = 0;
			_CurrentTextureRow = 0;
			_CurrentTextureRowTime = 0f;
			_CurrentTextureScrollOffset = 0f;
			// A random value in 0..1000 is stored for each Start.
			_TotalTimeRandomOffset = (float)((double)Globals.Random.NextDouble() * 1000);
			_Texture = Globals.ResourceManager.LoadTexture2D(_TextureSource);
			// A nonpositive Length leaves both arrays null, and Update then returns at once
			// because of its _Length check.
			if (_Length > 0) {
				_ControlPointArray = new Vector2[_Length];
				for (int i = 0; i < _ControlPointArray.Length; i++) {
					_ControlPointArray[i] = Position;
				}
				_VertexArray = new VertexPositionColorTexture[_Length * 2];
				_VertexStart = 0;
			} else {
				_ControlPointArray = null;
				_VertexArray = null;
			}
		}

		/// <summary>
		/// Moves the points for the current Type, then rebuilds the vertices from the live points.
		/// TotalTime drives the sine morph and ElapsedTime scales every per-second rate.
		/// </summary>
		public void Update(Vector2 NewPosition, float ElapsedTime, float TotalTime) {
			if (_Length == 0) return;
			// Example: Freeze 2 and ElapsedTime 0.1 take _Opacity from 1 to 0.8; Saturate keeps it
			// in 0..1.
			if (_Freeze != 0f) {
				_Opacity = MathHelper.Saturate(_Opacity - ElapsedTime * _Freeze);
			}
			int i, j;
			Vector2 v;
			float k, l;
			Vector2 a, b, c;
			float p, d;
			int r, m;
			if (_Type == EType.Normal) {
				// While frozen, no point is added, but the loop below still applies morph and
				// drift to all points.
				if (_Freeze == 0f) {
					if (_CurrentLength < _Length) {
						_CurrentLength++;
					}
					// Advance the head first and write after it: with Length 3, a head at 2 wraps
					// to 0 and the oldest point there is overwritten.
					if (++_CurrentFirstPoint >= _ControlPointArray.Length) {
						_CurrentFirstPoint -= _ControlPointArray.Length;
					}
					_ControlPointArray[_CurrentFirstPoint] = NewPosition;
					_CurrentTextureScrollOffset += _TextureScrollRate * ElapsedTime;
					_Position = NewPosition;
				}
				// Every slot is moved, not only the live ones, each by a sine offset that depends
				// on its other coordinate, plus the drift.
				i = _CurrentFirstPoint;
				for (j = 0; j < _ControlPointArray.Length; j++) {
					v = _ControlPointArray[i];
					k = 1f;
					v.X += ((float)(System.Math.Sin((double)(v.Y * _MorphSpaceScale + TotalTime * _MorphTimeScale)) * _MorphStrength * ElapsedTime) + _Drift.X * ElapsedTime) * k;
					v.Y += ((float)(System.Math.Sin((double)(v.X * _MorphSpaceScale + TotalTime * _MorphTimeScale)) * _MorphStrength * ElapsedTime) + _Drift.Y * ElapsedTime) * k;
					_ControlPointArray[i] = v;
					if (++i >= _ControlPointArray.Length) {
						i -= _ControlPointArray.Length;
					}
				}
			} else if (_Type == EType.Tether) {
				// Tether: every slot is live and the walk starts at the last index, so the head of
				// the ribbon is the EndPoint end.
				_Position = NewPosition;
				_CurrentFirstPoint = _ControlPointArray.Length - 1;
				_CurrentLength = _ControlPointArray.Length;
				_CurrentTextureScrollOffset -= _TextureScrollRate * ElapsedTime;
				for (j = _CurrentLength - 1; j >= 0; j--) {
					// Slot j aims at its share of the line: with Length 10, slot 9 aims at
					// EndPoint and slot 0 at Position.
					l = (float)j / (_ControlPointArray.Length - 1);
					v = _ControlPointArray[j];
					a = Vector2.Lerp(_Position, _EndPoint, l);
					// Eases toward the target; with Pull 0.5 and ElapsedTime 0.1, each point
					// covers 5% of the gap per update.
					v = Vector2.Lerp(v, a, _Pull * ElapsedTime);
					v.X += (float)(System.Math.Sin((double)((v.Y + TotalTime * _MorphTimeScale) * _MorphSpaceScale)) * _MorphStrength * ElapsedTime) + _Drift.X * ElapsedTime;
					v.Y += (float)(System.Math.Sin((double)((v.X + TotalTime * _MorphTimeScale) * _MorphSpaceScale)) * _MorphStrength * ElapsedTime) + _Drift.Y * ElapsedTime;
					_ControlPointArray[j] = v;
				}
				// The first slot is pinned to the current position after easing.
				_ControlPointArray[0] = _Position;
				// Smoothing, first pass: odd slots become midpoints of their even neighbours (1
				// from 0 and 2, 3 from 2 and 4, and so on).
				for (j = 0; j < _ControlPointArray.Length - 2; j += 2) {
					b = _ControlPointArray[j];
					c = _ControlPointArray[j + 2];
					_ControlPointArray[j + 1] = Vector2.Lerp(b, c, .5f);
				}
				// Second pass: even slots from 2 up become midpoints of the updated odd slots;
				// slot 0 and the last slot are not changed.
				for (j = 1; j < _ControlPointArray.Length - 2; j += 2) {
					b = _ControlPointArray[j];
					c = _ControlPointArray[j + 2];
					_ControlPointArray[j + 1] = Vector2.Lerp(b, c, .5f);
				}
			} else if (_Type == EType.Laser) {
				// Laser: points are rebuilt on the straight line from Position to EndPoint on each
				// call, one every 50 pixels.
				_Position = NewPosition;
				_CurrentFirstPoint = _ControlPointArray.Length - 1;
				_CurrentLength = _ControlPointArray.Length;
				_CurrentTextureScrollOffset -= _TextureScrollRate * ElapsedTime;
				p = 50f;
				d = Vector2.Distance(_Position, _EndPoint);
				// Example: a distance of 230 gives r = 4, so with Length 10 only 4 points are
				// used; fewer than 2 is raised to 2, which also keeps the division by
				// _CurrentLength - 1 below nonzero.
				r = (int)(d / p);
				if (r < _CurrentLength) {
					_CurrentLength = r;
					if (_CurrentLength < 2) {
						_CurrentLength = 2;
					}
				}
				// Fills from the last slot downward, so the walk from _CurrentFirstPoint reads
				// exactly these points, starting at Position.
				m = _ControlPointArray.Length - 1;
				for (j = 0; j < _CurrentLength; j++) {
					l = (float)j / (_CurrentLength - 1);
					a = Vector2.Lerp(_Position, _EndPoint, l);
					v = a;
					v.X += (float)(System.Math.Sin((double)((v.Y + TotalTime * _MorphTimeScale) * _MorphSpaceScale)) * _MorphStrength * ElapsedTime) + _Drift.X * ElapsedTime;
					v.Y += (float)(System.Math.Sin((double)((v.X + TotalTime * _MorphTimeScale) * _MorphSpaceScale)) * _MorphStrength * ElapsedTime) + _Drift.Y * ElapsedTime;
					_ControlPointArray[m--] = v;
				}
			}
			// Vertex build: walks _CurrentLength points from the head toward older slots and
			// writes two vertices for each, starting at _VertexStart.
			i = _CurrentFirstPoint;
			j = _VertexStart;
			float UVU = _CurrentTextureScrollOffset;
			// U step per point: TextureMapCount 2 with Length 10 gives 0.2, so the texture repeats
			// about twice over a full-length ribbon.
			float UVUStep = (float)_TextureMapCount / _Length;
			float w;
			// Example: rate 10 gives w = 0.1 seconds; once the accumulated time passes that, the
			// row advances and wraps to 0 at TextureRowCount, and the timer restarts at 0.
			if (_TextureFrameRate > 0) {
				_CurrentTextureRowTime += ElapsedTime;
				w = 1f / _TextureFrameRate;
				if (_CurrentTextureRowTime > w) {
					_CurrentTextureRowTime = 0f;
					if (++_CurrentTextureRow >= _TextureRowCount) {
						_CurrentTextureRow = 0;
					}
				}
			}
			// The texture is split into horizontal rows: with 4 rows, row 2 spans V 0.5 to 0.75.
			float RowHeight = 1f / _TextureRowCount;
			float TopV = _CurrentTextureRow * RowHeight;
			float BottomV = TopV + RowHeight;
			// The head's direction is taken toward the slot before it in the ring; if both points
			// coincide, straight down (0, 1) is used instead.
			Vector2 P1 = _ControlPointArray[_CurrentFirstPoint];
			int k2 = _CurrentFirstPoint - 1; if (k2 < 0) k2 = _ControlPointArray.Length - 1;
			Vector2 Plast = _ControlPointArray[k2] - _ControlPointArray[_CurrentFirstPoint];
			if (Plast != Vector2.Zero) {
				Plast.Normalize();
			} else {
				Plast = new Vector2(0f, 1f);
			}
			Vector2 Perp = Plast;
			VertexPositionColorTexture OutputVertex = new VertexPositionColorTexture();
			for (k = 0; k < _CurrentLength; k++) {
				v = _ControlPointArray[i];
				int i2 = i - 1;
				if (i2 < 0) {
					i2 = _ControlPointArray.Length - 1;
				}
				l = (float)k / _CurrentLength;
				// Fades with distance from the head: AlphaPower 2 at k 5 of 10 gives (0.5)^2 =
				// 0.25, times _Opacity; the head vertex is always transparent.
				float Opacity = (float)System.Math.Pow((double)(1f - l), _AlphaPower) * ((k != 0) ? _Opacity : 0f);
				float Size = Microsoft.Xna.Framework.MathHelper.Lerp(_SizeA, _SizeB, l) * 0.5f;

				Color Color = Color.Lerp(_ColorA, _ColorB, l);
				Vector2 TempPerp;
				if (k == 0) {
					TempPerp = Perp;
				} else {
					// Direction from the previously walked point to this one; when they coincide,
					// the last direction is reused so that normalizing never sees a zero vector.
					TempPerp = v - P1; if (TempPerp == Vector2.Zero) {
						TempPerp = Perp;
					} else {
						TempPerp.Normalize();
					}
				}
				Perp = TempPerp;
				P1 = v;
				Vector3 Cross;
				// Rotates the direction 90 degrees and scales it by half the width interpolated
				// from SizeA to SizeB.
				Cross.X = -TempPerp.Y;
				Cross.Y = TempPerp.X;
				Cross.Z = 0f;
				Cross *= Size;
				OutputVertex.Position.X = v.X + Cross.X;
				OutputVertex.Position.Y = v.Y + Cross.Y;
				OutputVertex.Position.Z = 0f;
				OutputVertex.Color = Color * Opacity;
				OutputVertex.TextureCoordinate.X = UVU;
				OutputVertex.TextureCoordinate.Y = TopV;
				// One vertex on each side of the point: the first uses the row's top V, the second
				// the row's bottom V.
				_VertexArray[j++] = OutputVertex;
				OutputVertex.Position.X = v.X - Cross.X;
				OutputVertex.Position.Y = v.Y - Cross.Y;
				OutputVertex.Position.Z = 0f;
				OutputVertex.Color = Color * Opacity;
				OutputVertex.TextureCoordinate.X = UVU;
				OutputVertex.TextureCoordinate.Y = BottomV;
				_VertexArray[j++] = OutputVertex;
				// U falls by one step per point, starting from the scroll offset, so the texture
				// runs backward from the head.
				UVU -= UVUStep;
				i = i2;
			}
		}
	}
}
