/*
 * Draws one texture as a behavior attached to a game object, optionally repeated in a grid of
 * TileX by TileY copies, and keeps the object's collision box sized to that grid. Assigning
 * TextureSource loads the texture through the resource manager and resizes the collision box.
 * Start and Load both reassign TextureSource to its own value, so the load happens after the other
 * fields are filled in. Draw queues one sprite per tile with SceneDrawer.AddSprite, using the
 * object's world location and its rotation plus the camera's. Save and Load use the same property
 * keys, and Load accepts them in any order.
 */
using System;
using System.ComponentModel;


using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Wellalor.Game.Behavior
{
	public class BEStaticSprite : IBehavior
	{
		/// <summary>
		/// Returns the static TypeCode, so every instance reports the same code.
		/// </summary>
		public override string GetInstanceTypeCode() { return TypeCode; }

		string                      _TextureSource = "";
		[Description( "Source texture file." )]
		public string               TextureSource
		{
			get { return _TextureSource; }
			set 
			{ 
				_TextureSource = value;

				 // The texture is reloaded on every assignment, even when the path is unchanged.
				 // The collision box is written only when a texture comes back, so if the load
				 // returns null the box keeps its earlier size and Draw draws nothing.
				 _Texture = Globals.ResourceManager.LoadTexture2D( _TextureSource );
				if( _Texture != null ) {
                    // The box starts at Position minus Origin and covers the whole tile grid. For
                    // example, a 32x16 texture with TileX 3 and TileY 2 gives a 96x32 box.
                    GameObject.CollisionBox.X = (int)( -_Origin.X + _Position.X );
                    GameObject.CollisionBox.Y = (int)( -_Origin.Y + _Position.Y );
					GameObject.CollisionBox.Width = _Texture.Width * _TileX;
					GameObject.CollisionBox.Height = _Texture.Height * _TileY;
				}
			}
		}

		Texture2D                   _Texture = null;
		public Texture2D            Texture 
		{ 
			get { return _Texture; } 
		}

		/// <summary>
		/// Width and Height give the size of one tile, not of the tiled area, and are 0 while no
		/// texture is loaded.
		/// </summary>
		public int                  Width
		{
			get { if( _Texture != null ) return _Texture.Width; else return 0; }
		}
		public int                  Height
		{
			get { if( _Texture != null ) return _Texture.Height; else return 0; }
		}

		/// <summary>
		/// Holds the layer depth in the 0..1 form passed to AddSprite, while Depth shows it on a
		/// -1000..1000 scale.
		/// </summary>
		float                       _Depth = 0.5f;
		[Description( "Supply a value in the range -1000 (foreground) to 1000 (background) to determine what order this sprite is drawn in." )]
		public int                  Depth 
		{ 
			// Example: setting 250 stores (250 + 1000) / 2000 = 0.625, and reading gives 0.625 *
			// 2000 - 1000 = 250. A value such as 5000 is clamped to 1000 and stored as 1.0.
			get { return (int)((((decimal)_Depth) * 2000.0m) - 1000.0m); } 
			set { _Depth = (float)( (decimal)( MathHelper.Clamp( value, -1000, 1000 ) + 1000 ) / 2000.0m ); }
		}

		/// <summary>
		/// While nonzero, Draw turns the colour black, sets its alpha to (1 - CloakFactor) * 255
		/// and uses the Color blend mode. At 0 the sprite draws normally.
		/// </summary>
		float                       _CloakFactor = 0.0f;
		public float                CloakFactor
		{
			get { return _CloakFactor; }
			set { _CloakFactor = value; }
		}

		EBlendMode                  _BlendMode = EBlendMode.Mix;
		public EBlendMode           BlendMode
		{
			get { return _BlendMode; }
			set { _BlendMode = value; }
		}

		float                       _Scale = 1.0f;
		public float                Scale
		{
			get { return _Scale; }
			set { _Scale = value; }
		}

		Vector2                     _Origin = Vector2.Zero;
		[Description( "The point within the sprite that rotation will be applied around." )]
		public Vector2              Origin 
		{ 
			get { return _Origin; }
			set { _Origin = value; }
		}

		Vector2                     _Position = Vector2.Zero;
		[Description( "Position offset that the sprite will be drawn at." )]
		public Vector2              Position 
		{ 
			get { return _Position; }
			set { _Position = value; }
		}

		Rectangle                   _CollisionEdgeOffsets;
		[Description( "Edge offsets for collision box created by this sprite, X is Left, Y is Top, Width is Right, Height is Bottom." )]
		public Rectangle            CollisionEdgeOffsets 
		{ 
			get { return _CollisionEdgeOffsets; }
			set { _CollisionEdgeOffsets = value; }
		}

		int                         _TileX = 1;
		[Description( "Number of times to repeat in the X direction." )]
		public int                  TileX
		{
			get { return _TileX; }
			set 
			{ 
				// Tile counts are clamped to 1..1000; the size is updated only once a texture is
				// loaded, since its size is read here.
				_TileX = MathHelper.Clamp( value, 1, 1000 ); 
				if( _Texture != null ) GameObject.CollisionBox.Width = _Texture.Width * _TileX;
			}
		}

		int                         _TileY = 1;
		[Description( "Number of times to repeat in the Y direction." )]
		public int                  TileY 
		{
			get { return _TileY; }
			set
			{ 
				// Same clamp and texture check as TileX, applied to the height.
				_TileY = MathHelper.Clamp( value, 1, 1000 ); 
				if( _Texture != null ) GameObject.CollisionBox.Height = _Texture.Height * _TileY;
			}
		}

		Color                       _Color = Color.White;
		[Description( "Color of this sprite." )]
		public Color                Color
		{
			get { return _Color; }
			set { _Color = value; }
		}

		/// <summary>
		/// Gates both flip flags in Draw. When false, neither flip is applied.
		/// </summary>
		bool                        _Flippable = true;
		public bool                 Flippable
		{
			get { return _Flippable; }
			set { _Flippable = value; }
		}

		bool                        _FlipHorizontal = false;
		public bool                 FlipHorizontal
		{
			get { return _FlipHorizontal; }
			set { _FlipHorizontal = value; }
		}

		bool                        _FlipVertical = false;
		public bool                 FlipVertical
		{
			get { return _FlipVertical; }
			set { _FlipVertical = value; }
		}

		public BEStaticSprite( CGameObject GameObject ) : base( GameObject ) { }
		//---------------------------------------------------------
		public override void Start()
		{
			// Running the setter here loads the texture and sizes the collision box from the
			// serialized or edited path.
			TextureSource = _TextureSource;
		}

		//---------------------------------------------------------
		public override void Draw()
		{
			// Without a texture nothing is queued.
			if( _Texture == null ) return;

			// Any ColorOverride other than white replaces the sprite colour completely, including
			// its alpha.
			Color color = _Color;
			if( _GameObject.ColorOverride != Color.White ) {
				color = _GameObject.ColorOverride;
			}
			// Example: a CloakFactor of 0.25 gives (0.75 * 255) = 191.25, truncated to an alpha of
			// 191. At 0, the alpha of the chosen colour is kept.
			color.A = _CloakFactor == 0.0f ? color.A : (byte)( ( 1 - _CloakFactor ) * 255 );

			// The world position is computed once. Each tile is then offset by whole unscaled
			// texture sizes, so tile (2,1) of a 32x16 texture sits at (64,16).
			Vector2 position = _GameObject.LocationWorld + _Position;
			for( int y = 0; y < _TileY; y++ ) 
			{
				for( int x = 0; x < _TileX; x++ ) 
				{
					Vector2 tilePositionOffset = new Vector2( x * _Texture.Width, y * _Texture.Height );

					// When both flip flags are set, only FlipVertically takes effect, because it
					// is assigned second.
					SpriteEffects spriteEffects = SpriteEffects.None;
					
					if( _Flippable ) {
						if( _FlipHorizontal ) spriteEffects = SpriteEffects.FlipHorizontally;
						if( _FlipVertical )	spriteEffects = SpriteEffects.FlipVertically;
					}

					if( _CloakFactor != 0 )
					{
						color.R = 0;
						color.G = 0;
						color.B = 0;
					}

					// Origin is added to the position because AddSprite places the origin point at
					// the given position. This puts the tile's top-left at position plus offset
					// before rotation and scale. A cloaked sprite uses EBlendMode.Color instead of
					// BlendMode.
					SceneDrawer.AddSprite( 
						_CloakFactor == 0 ? _BlendMode : EBlendMode.Color,
						_Texture, 
						position + tilePositionOffset + _Origin,
						null,
						color,
						_GameObject.Scene.Camera.RotationRadians + _GameObject.RotationWorld,
						_Origin, 
						_Scale,
						spriteEffects,
						_Depth );
				}
			}
		}

		/// <summary>
		/// The value returned by GetInstanceTypeCode.
		/// </summary>
		public static string TypeCode = "BEStaticSprite";

		//---------------------------------------------------------
		public override void Save( CPropertyStream PropertyStream )
		{
			// Depth is saved in its internal 0..1 form under "DepthBias". Booleans are saved as 0
			// or 1 and the colour as a packed ARGB value. Save_Done closes the property list.
			PropertyStream.Save_String( "TextureSource", _TextureSource );
			PropertyStream.Save_Float32( "DepthBias", _Depth );
			PropertyStream.Save_Float32( "CloakFactor", _CloakFactor );
			PropertyStream.Save_SInt32( "BlendMode", (int)_BlendMode );
			PropertyStream.Save_Float32x2( "Origin", new float2( _Origin ) );
			PropertyStream.Save_Float32x2( "Position", new float2( _Position ) );
			PropertyStream.Save_SInt32( "TileX", _TileX );
			PropertyStream.Save_SInt32( "TileY", _TileY );
			PropertyStream.Save_Float32( "Scale", _Scale );
			PropertyStream.Save_UInt32( "Color", MathHelper.ColorToARGB( _Color ) );
			PropertyStream.Save_SInt32( "Flippable", _Flippable ? 1 : 0 );
			PropertyStream.Save_SInt32( "FlipHor", _FlipHorizontal ? 1 : 0 );
			PropertyStream.Save_SInt32( "FlipVert", _FlipVertical ? 1 : 0 );
			PropertyStream.Save_Done();
		}
		//---------------------------------------------------------
		public override void Load( CPropertyStream PropertyStream )
		{
			// Reads properties until the stream reports none are left. A key missing from the
			// stream leaves the current value. Values go straight into the fields, so TileX and
			// TileY skip the 1..1000 clamp that their setters apply.
			while( PropertyStream.Load() )
			{
				if( PropertyStream.Check( "TextureSource", PropertyType.String ) ) _TextureSource = PropertyStream.Value_String;
				else if( PropertyStream.Check( "DepthBias", PropertyType.Float32 ) ) _Depth = PropertyStream.Value_Float32;
				else if( PropertyStream.Check( "CloakFactor", PropertyType.Float32 ) ) _CloakFactor = PropertyStream.Value_Float32;
				else if( PropertyStream.Check( "BlendMode", PropertyType.SInt32 ) ) _BlendMode = (EBlendMode)PropertyStream.Value_SInt32;
				else if( PropertyStream.Check( "Origin", PropertyType.Float32x2 ) ) _Origin = PropertyStream.Value_Float32x2.AsVector2();
				else if( PropertyStream.Check( "Position", PropertyType.Float32x2 ) ) _Position = PropertyStream.Value_Float32x2.AsVector2();
				else if( PropertyStream.Check( "TileX", PropertyType.SInt32 ) ) _TileX = PropertyStream.Value_SInt32;
				else if( PropertyStream.Check( "TileY", PropertyType.SInt32 ) ) _TileY = PropertyStream.Value_SInt32;
				else if( PropertyStream.Check( "Scale", PropertyType.Float32 ) ) _Scale = PropertyStream.Value_Float32;
				else if( PropertyStream.Check( "Flippable", PropertyType.SInt32 ) ) _Flippable = ( PropertyStream.Value_SInt32 != 0 );
				else if( PropertyStream.Check( "FlipHor", PropertyType.SInt32 ) ) _FlipHorizontal = ( PropertyStream.Value_SInt32 != 0 );
				else if( PropertyStream.Check( "FlipVert", PropertyType.SInt32 ) ) _FlipVertical = ( PropertyStream.Value_SInt32 != 0 );
				else if( PropertyStream.Check( "Color", PropertyType.UInt32 ) ) _Color = MathHelper.ARGBToColor( PropertyStream.Value_UInt32 );
			}

			// Loads the texture for the path just read and sizes the collision box from the loaded
			// position, origin and tile counts.
			TextureSource = _TextureSource;
		}
	}
}
