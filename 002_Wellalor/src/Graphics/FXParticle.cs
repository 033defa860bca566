/*
 * Runs a particle emitter for sprite effects and turns each counted particle into a textured,
 * tinted quad for drawing. Start sizes a ring buffer of particles and a matching vertex array from
 * SpawnRate × LifeSpan, and it loads the texture. Update is called each frame with the emitter
 * position and time. It spawns new particles into the ring, advances each counted particle's life,
 * motion, rotation and animation frame, and rewrites four vertices per particle. Several property
 * setters and Load call Start, so changing those properties discards the live particles. Save and
 * Load store the settings by key through a property stream, with the ribbon settings nested as a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using Wellalor.Data;

namespace Wellalor.Graphics
{
  /// <summary>
  /// Editable settings are properties with Description and Browsable attributes so a property grid
  /// can show them. ExpandableObjectConverter lets the emitter appear as an expandable node when it
  /// is a property of another object.
  /// </summary>
  [TypeConverterAttribute( typeof( ExpandableObjectConverter ) )]
  public class FXParticle
  {
      /// <summary>
      /// Per-particle state held in the ring buffer. Slots are reused, so a new spawn overwrites
      /// whatever particle last held that slot.
      /// </summary>
      public class CParticle
      {
          /// <summary>
          /// Fraction of the lifespan used so far, saturated by Update. It drives size, color and
          /// fade.
          /// </summary>
          public float LifePercent;
          /// <summary>
          /// Units per second. Drag and drift change it on each update.
          /// </summary>
          public Vector2 LinearVelocity;
          /// <summary>
          /// World space when FreeFloat is true at spawn time. Otherwise it is an offset that
          /// Update adds to the emitter position when building vertices.
          /// </summary>
          public Vector2 LinearPosition;
          public float AngularVelocity;
          /// <summary>
          /// Radians. AngularVelocity advances it on each update, and it rotates the quad corners.
          /// </summary>
          public float AngularPosition;
          public float Size;
          public Color Color;
          /// <summary>
          /// Index of the animation frame along the texture's U axis. It wraps at TextureRowCount.
          /// </summary>
          public int CurrentFrame;
          /// <summary>
          /// Seconds gathered toward the next frame step.
          /// </summary>
          public float CurrentFrameTime;
      }
      Texture2D _Texture;
      Vector2 _Position;
      Vector2 _CurrentPosition;
      Vector2 _WorldVelocity;
      bool _ForceUpdate = false;
      EBlendMode _BlendMode = EBlendMode.Add;
      /// <summary>
      /// Stored in 0..1 and written as the Z of every vertex. The Depth property maps it to
      /// -1000..1000.
      /// </summary>
      float _Depth = 0.5f;
      string _TextureSource = "Textures/BlueGemMarker";
      int _TextureRowCount = 1;
      /// <summary>
      /// At zero, frames never advance, because the frame interval 1/0 becomes infinity in Update.
      /// </summary>
      int _TextureFrameRate = 0;
      bool _OneShot = false;
      float _LifeSpan = 1.00f;
      bool _KillGameObjectWhenDone = false;
      /// <summary>
      /// Also fixes the ring buffer size in Start and, for OneShot, the burst size.
      /// </summary>
      float _SpawnRate = 10.0f;
      Vector2 _SpawnVelocity = Vector2.Zero;
      /// <summary>
      /// Relative to the initial speed, not an absolute speed; see the spawn code in Update.
      /// </summary>
      float _SpawnVelocityVariation = 0;
      /// <summary>
      /// Multiplies the emitter's movement this frame when seeding spawn velocity.
      /// </summary>
      float _SpawnVelocityInherit = 0;
      float _InitialAngle = 0.0f;
      float _AngleVariation = 0.0f;
      Color _ColorA = Color.White;
      Color _ColorB = Color.White;
      float _AlphaPower = 1.0f;
      float _SizeA = 50.0f;
      float _SizeB = 50.0f;
      float _Drag = 0.00f;
      Vector2 _Drift = Vector2.Zero;
      float _Twist = 0.0f; // radians per second
      float _TwistVariation = 0.0f; // radians per second
      /// <summary>
      /// The three Morph values shape a sine wobble added to positions in Update. Space scale
      /// multiplies the other axis's coordinate, time scale multiplies TotalTime, and strength sets
      /// the amplitude per second. A strength of zero turns the wobble off.
      /// </summary>
      float _MorphSpaceScale = 0.1f;
      float _MorphTimeScale = 0.1f;
      float _MorphStrength = 0.0f;
      bool _RibbonEnable = false;
      bool _StaticPosition = false;
      /// <summary>
      /// Ribbon settings, saved and loaded as a nested list.
      /// </summary>
      FXRibbon _RibbonParameters = new FXRibbon();
      /// <summary>
      /// Full width and height of the box around the spawn point in which particles start.
      /// </summary>
      Vector2 _SpawnOffsetRange = new Vector2( 0, 0 );


      [Description("If set to true, particles will update during Draw() instead of during Update().")]
      public bool ForceUpdate
      {
          get { return _ForceUpdate; }
          set { _ForceUpdate = value; }
      }

      [Description("How to composite this element into the scene.")]
      public EBlendMode BlendMode
      {
          get { return _BlendMode; }
          set { _BlendMode = value; }
      }


      
      [Description("Supply a value in the range -1000 (foreground) to 1000 (background) to determine what order this sprite is drawn in.")]
      public int Depth
      {
          // Maps the stored 0..1 depth to -1000..1000 using decimal arithmetic, then truncates
          // toward zero. For example, 0.5 gives 0 and 0.75 gives 500.
          get { return (int) ( ( (decimal) _Depth * (decimal) 2000 ) - (decimal) 1000 ); }
          // Clamps to -1000..1000 and maps back to 0..1. Setting 500 stores (500 + 1000) / 2000 =
          // 0.75, and 5000 is clamped to 1000 and stores 1.0.
          set { _Depth = (float) ( ( (decimal) ( MathHelper.Clamp( value, -1000, 1000 ) + 1000 ) / (decimal) 2000 ) ); }
      }

      [Browsable( false )]
      public float DepthFloat
      {
          get { return _Depth; }
          set { _Depth = value; }
      }







      [Browsable( false )]
      public Texture2D Texture 
      {
          get { return _Texture; }
          set { _Texture = value; }
      }

      [Description("Source texture file.")]
      public string TextureSource
      {
          get { return _TextureSource; }
          set 
          { 
              _TextureSource = value;
              // Restarting reloads the texture and reallocates the particle and vertex arrays, so
              // all live particles are dropped.
              Start( _Position );
          }
      }

      [Description("Number of rows in the texture, for animated textures.")]
      public int TextureRowCount
      {
          get { return _TextureRowCount; }
          // A lower bound of 1 keeps the frame width 1/rows, computed in Start, finite.
          set { _TextureRowCount = MathHelper.Clamp( value, 1, 64 ); }
      }

      [Description("Frames per second to animate animated texture at.")]
      public int TextureFrameRate
      {
          get { return _TextureFrameRate; }
          set { _TextureFrameRate = MathHelper.Clamp( value, 0, 60 ); }
      }




      
      [Description("All particles will be spawned once at the same time.")]
      public bool OneShot
      {
          get { return _OneShot; }
          set { _OneShot = value; }
      }

      [Description("Life span of each particle in seconds.")]
      public float LifeSpan
      {
          get { return _LifeSpan; }
          set
          {
              _LifeSpan = value;
              // Restarts because LifeSpan, together with SpawnRate, sets how many particle slots
              // Start allocates.
              Start( _Position );
          }
      }

      
      [Description("If this particle emitter is set to OneShot and this is set to true, then the game object will be destroyed when the particle emitter is done.")]
      public bool KillGameObjectWhenDone
      {
          get { return _KillGameObjectWhenDone; }
          set { _KillGameObjectWhenDone = value; }
      }

      [Description("Number of particles to spawn per second.")]
      public float SpawnRate
      {
          get { return _SpawnRate; }
          set
          {
              // The lower bound keeps 1/SpawnRate in Update finite. At 2000 per second with a 1 s
              // lifespan, Start allocates 2001 particles and 8004 vertices.
              _SpawnRate = MathHelper.Clamp( value, 0.00001f, 2000.0f );
              Start( _Position );
          }
      }

      [Description("Initial velocity to spawn particles with.")]
      public Vector2 SpawnVelocity
      {
          get { return _SpawnVelocity; }
          set { _SpawnVelocity = value; }
      }

      [Description("Initial variation on spawn velocity velocity.")]
      public float SpawnVelocityVariation
      {
          get { return _SpawnVelocityVariation; }
          set { _SpawnVelocityVariation = value; }
      }

      [Description("Spawned particles inherit their velocity from the particle emmitter.")]
      public float SpawnVelocityInherit
      {
          get { return _SpawnVelocityInherit; }
          set { _SpawnVelocityInherit = value; }
      }
      
      [Description("The initial rotation of the particls in the system.")]
      public float InitialAngle
      {
          get { return _InitialAngle; }
          set { _InitialAngle = value; }
      }

      [Description("Randomizes the initial rotation of the particles for the system.")]
      public float AngleVariation
      {
          get { return _AngleVariation; }
          set { _AngleVariation = value; }
      }

      [Description("Color of particles at start of life.")]
      public Color ColorA
      {
          get { return _ColorA; }
          set { _ColorA = value; }
      }

     
      [Description("Color of particles at end of life.")]
      public Color ColorB
      {
          get { return _ColorB; }
          set { _ColorB = value; }
      }

      [Description("How fast to fade away into nothing.")]
      public float AlphaPower
      {
          get { return _AlphaPower; }
          // Exponent of the fade (1 - LifePercent)^AlphaPower in Update. Values above 1 fade
          // sooner, and values below 1 hold opacity longer.
          set { _AlphaPower = MathHelper.Clamp( value, 0.01f, 100.0f ); }
      }

      [Description("Size in pixels of particles at start of life.")]
      public float SizeA
      {
          get { return _SizeA; }
          set { _SizeA = value; }
      }

      [Description("Size in pixels of particles at end of life.")]
      public float SizeB
      {
          get { return _SizeB; }
          set { _SizeB = value; }
      }
      
      [Description("Rate that particles loose their velocity.")]
      public float Drag
      {
          get { return _Drag; }
          set { _Drag = value; }
      }

      [Description("Constant linear force to apply to all particles in the system.")]
      public Vector2 Drift
      {
          get { return _Drift; }
          set { _Drift = value; }
      }

      [Description("Constant angular to apply to all particles in the system.")]
      public float Twist
      {
          get { return _Twist; }
          set { _Twist = value; }
      }

      [Description("Randmoization range applied to the twist value")]
      public float TwistVariation
      {
          get { return _TwistVariation; }
          set { _TwistVariation = value; }
      }

      public float MorphSpaceScale
      {
          get { return _MorphSpaceScale; }
          set { _MorphSpaceScale = value; }
      }
      public float MorphTimeScale
      {
          get { return _MorphTimeScale; }
          set { _MorphTimeScale = value; }
      }
      public float MorphStrength
      {
          get { return _MorphStrength; }
          set { _MorphStrength = value; }
      }




      [Description("Set to true to enable ribbons.")]
      public bool RibbonEnable
      {
          get { return _RibbonEnable; }
          set 
          {
              _RibbonEnable = value;
              Start( _Position );
          }
      }


      /// <summary>
      /// When true, Update sets every particle to the position passed in that frame instead of
      /// moving it by its velocity.
      /// </summary>
      public bool StaticPosition
      {
          get { return _StaticPosition; }
          set { _StaticPosition = value; }
      }

      [Description("Ribbon parameters.")]
      public FXRibbon RibbonParameters
      {
          // Read-only reference, so callers edit the returned FXRibbon in place.
          get { return _RibbonParameters; }
      }

      public Vector2 SpawnOffsetRange
      {
          get { return _SpawnOffsetRange; }
          set { _SpawnOffsetRange = value; }
      }

      /// <summary>
      /// Chooses the coordinate space. When true, each particle takes the emitter position once at
      /// spawn and then moves on its own. When false, particles stay relative to the emitter and
      /// follow it as it moves.
      /// </summary>
      public bool FreeFloat = true;



      /// <summary>
      /// Writes the settings under string keys that Load matches, with booleans stored as 1 or 0.
      /// The ribbon settings go inside a nested list that Load unwraps with HandleListBegin and
      /// HandleListEnd.
      /// </summary>
      public void Save( CPropertyStream PropertyStream )
      {
          PropertyStream.Save_SInt32( "ForceUpdate", _ForceUpdate ? 1 : 0 );
          PropertyStream.Save_SInt32( "BlendMode", (int) _BlendMode );
          PropertyStream.Save_Float32( "Depth", _Depth );
	
          PropertyStream.Save_String( "TextureSource", _TextureSource );
          PropertyStream.Save_SInt32( "TextureRowCount", _TextureRowCount );
          PropertyStream.Save_SInt32( "TextureFrameRate", _TextureFrameRate );
   
          PropertyStream.Save_SInt32( "OneShot", _OneShot ? 1 : 0 );
          // KillGameObjectWhenDone is stored under the key KillOnFinish, which Load also reads.
          PropertyStream.Save_SInt32( "KillOnFinish", _KillGameObjectWhenDone ? 1 : 0 );

          PropertyStream.Save_Float32( "LifeSpan", _LifeSpan );
          PropertyStream.Save_Float32( "SpawnRate", _SpawnRate );
          PropertyStream.Save_Float32x2( "SpawnVelocity", new float2( _SpawnVelocity ) );
          PropertyStream.Save_Float32( "SpawnVelocityVariation", _SpawnVelocityVariation );
          PropertyStream.Save_Float32( "SpawnVelocityInherit", _SpawnVelocityInherit );

          // Each color is written as one packed 32-bit value, which Load splits back into bytes.
          PropertyStream.Save_UInt32( "ColorA", _ColorA.PackedValue );
          PropertyStream.Save_UInt32( "ColorB", _ColorB.PackedValue );
          PropertyStream.Save_Float32( "AlphaPower", _AlphaPower );
          PropertyStream.Save_Float32( "SizeA", _SizeA );
          PropertyStream.Save_Float32( "SizeB", _SizeB );
          PropertyStream.Save_Float32( "Drag", _Drag );
          PropertyStream.Save_Float32x2( "Drift", new float2( _Drift ) );
          PropertyStream.Save_Float32( "AngleVariation", _AngleVariation );
          PropertyStream.Save_Float32( "InitialAngle", _InitialAngle );
          PropertyStream.Save_Float32( "Twist", _Twist );
          PropertyStream.Save_Float32( "TwistVariation", _TwistVariation );
          
          PropertyStream.Save_Float32( "MorphTimeScale", _MorphTimeScale );
          PropertyStream.Save_Float32( "MorphSpaceScale", _MorphSpaceScale );
          PropertyStream.Save_Float32( "MorphStrength", _MorphStrength );

          PropertyStream.Save_SInt32( "RibbonEnable", _RibbonEnable ? 1 : 0 );
          PropertyStream.Save_SInt32( "FreeFloat", FreeFloat ? 1 : 0 );
          PropertyStream.Save_Float32x2( "SpawnOffsetRange", 
              new float2( _SpawnOffsetRange.X, _SpawnOffsetRange.Y ) );

          PropertyStream.Save_List( "RibbonParameters", 0 );
          _RibbonParameters.Save( PropertyStream );
          PropertyStream.Save_List_Done();
          PropertyStream.Save_Done();
      }

      /// <summary>
      /// Reads entries until the stream reports none left and assigns each recognised key straight
      /// to its field. Keys with no branch change nothing, and missing keys keep their current
      /// values. The clamps in the property setters are not applied here, and any non-zero integer
      /// counts as true.
      /// </summary>
      public void Load( CPropertyStream PropertyStream )
      {
          while ( PropertyStream.Load() )
          {
              if ( PropertyStream.Check( "ForceUpdate", PropertyType.SInt32 ) )
                  _ForceUpdate = !( PropertyStream.Value_SInt32 == 0 );

              else if ( PropertyStream.Check( "BlendMode", PropertyType.SInt32 ) )
                  _BlendMode = (EBlendMode) PropertyStream.Value_SInt32;

              else if ( PropertyStream.Check( "Depth", PropertyType.Float32 ) )
                  _Depth = PropertyStream.Value_Float32;


              
              else if ( PropertyStream.Check( "TextureSource", PropertyType.String ) )
                  _TextureSource = PropertyStream.Value_String;

              else if ( PropertyStream.Check( "TextureRowCount", PropertyType.SInt32 ) )
                  _TextureRowCount = PropertyStream.Value_SInt32;

              else if ( PropertyStream.Check( "TextureFrameRate", PropertyType.SInt32 ) )
                  _TextureFrameRate = PropertyStream.Value_SInt32;



              else if ( PropertyStream.Check( "OneShot", PropertyType.SInt32 ) )
                  _OneShot = !( PropertyStream.Value_SInt32 == 0 );

              else if ( PropertyStream.Check( "FreeFloat", PropertyType.SInt32 ) )
                  FreeFloat = !( PropertyStream.Value_SInt32 == 0 );

              else if ( PropertyStream.Check( "KillOnFinish", PropertyType.SInt32 ) )
                  _KillGameObjectWhenDone = !( PropertyStream.Value_SInt32 == 0 );



              else if ( PropertyStream.Check( "LifeSpan", PropertyType.Float32 ) )
                  _LifeSpan = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "SpawnRate", PropertyType.Float32 ) )
                  _SpawnRate = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "SpawnVelocity", PropertyType.Float32x2 ) )
                  _SpawnVelocity = PropertyStream.Value_Float32x2.AsVector2();

              else if ( PropertyStream.Check( "SpawnVelocityVariation", PropertyType.Float32 ) )
                  _SpawnVelocityVariation = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "SpawnVelocityInherit", PropertyType.Float32 ) )
                  _SpawnVelocityInherit = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "SpawnVelocityVariation", PropertyType.Float32 ) )
                  _SpawnVelocityVariation = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "SpawnOffsetRange", PropertyType.Float32x2 ) )
                  _SpawnOffsetRange = PropertyStream.Value_Float32x2.AsVector2();


              else if( PropertyStream.Check( "ColorA", PropertyType.UInt32 ) )
              {
                  // Unpacks with R in the lowest byte and A in the highest, which is the byte
                  // order of the PackedValue that Save writes.
                  UInt32 Packed = PropertyStream.Value_UInt32;
                  _ColorA.R = (byte) ( ( Packed ) );
                  _ColorA.G = (byte) ( ( Packed ) >> 8 );
                  _ColorA.B = (byte) ( ( Packed ) >> 16 );
                  _ColorA.A = (byte) ( ( Packed ) >> 24 );
              }

              else if ( PropertyStream.Check( "ColorB", PropertyType.UInt32 ) )
              {
                  UInt32 Packed = PropertyStream.Value_UInt32;
                  _ColorB.R = (byte) ( ( Packed ) );
                  _ColorB.G = (byte) ( ( Packed ) >> 8 );
                  _ColorB.B = (byte) ( ( Packed ) >> 16 );
                  _ColorB.A = (byte) ( ( Packed ) >> 24 );
              }
              
              else if ( PropertyStream.Check( "AlphaPower", PropertyType.Float32 ) )
                  _AlphaPower = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "SizeA", PropertyType.Float32 ) )
                  _SizeA = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "SizeB", PropertyType.Float32 ) )
                  _SizeB = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "Drag", PropertyType.Float32 ) )
                  _Drag = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "Drift", PropertyType.Float32x2 ) )
                  _Drift = PropertyStream.Value_Float32x2.AsVector2();

              else if ( PropertyStream.Check( "AngleVariation", PropertyType.Float32 ) )
                  _AngleVariation = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "InitialAngle", PropertyType.Float32 ) )
                  _InitialAngle = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "Twist", PropertyType.Float32 ) )
                  _Twist = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "TwistVariation", PropertyType.Float32 ) )
                  _TwistVariation = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "MorphSpaceScale", PropertyType.Float32 ) )
                  _MorphSpaceScale = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "MorphTimeScale", PropertyType.Float32 ) )
                  _MorphTimeScale = PropertyStream.Value_Float32;

              else if ( PropertyStream.Check( "MorphStrength", PropertyType.Float32 ) )
                  _MorphStrength = PropertyStream.Value_Float32;


              else if ( PropertyStream.Check( "RibbonEnable", PropertyType.SInt32 ) )
                  _RibbonEnable = !( PropertyStream.Value_SInt32 == 0 );

              else if ( PropertyStream.Check( "RibbonParameters", PropertyType.List ) )
              {
                  // The ribbon block sits between list markers, and the ribbon reads its own
                  // entries in between.
                  PropertyStream.HandleListBegin();
                  _RibbonParameters.Load( PropertyStream );
                  PropertyStream.HandleListEnd();
              }
          
          }
          // Assigning through the property calls Start, so a load ends with the texture loaded and
          // the emitter restarted at its current position with no particles.
          TextureSource = _TextureSource;
      }


      
      /// <summary>
      /// Ring buffer sized by Start. Only the first ParticleCount slots are updated and drawn.
      /// </summary>
      CParticle[] _ParticleArray;
      
      [Browsable( false )]
      public CParticle[] ParticleArray
      {
          get { return _ParticleArray; }
      }
      /// <summary>
      /// Next slot to overwrite when spawning. It wraps to 0 at the end of the array.
      /// </summary>
      int _CurrentLastParticle = 0;
      
      /// <summary>
      /// Grows with each spawn and is capped at the array length. Once the ring has wrapped, every
      /// slot is processed each frame, including particles whose life has ended.
      /// </summary>
      int _CurrentParticleCount = 0;
      [Browsable( false )]
      public int ParticleCount 
      {
          get { return _CurrentParticleCount; }
      }
      /// <summary>
      /// For continuous emitters, holds the leftover time below one spawn interval. For OneShot,
      /// holds the total time since Start, which GetIsDone compares with LifeSpan.
      /// </summary>
      float _CurrentSpawnTime = 0.0f;

      /// <summary>
      /// Four vertices per slot, rebuilt by Update in slot order.
      /// </summary>
      VertexPositionColorTexture[] _VertexArray;
      [Browsable( false )]
      public VertexPositionColorTexture[] VertexArray
      {
          get { return _VertexArray; }
      }
     
      [Browsable( false )]
      public int VertexCount
      {
          // Matches the number of vertices Update wrote this frame.
          get { return ( _CurrentParticleCount * 4 ); }
      }



      /// <summary>
      /// Width of one animation frame in texture U, equal to 1 / TextureRowCount.
      /// </summary>
      float _TextureFrameSize = 1.0f;
    
      public FXParticle ()
      {
      }

      /// <summary>
      /// Resets the emitter at Position and allocates fresh storage. It must run before Update,
      /// which indexes both arrays, and it also runs from several setters and from Load.
      /// </summary>
      public void Start( Vector2 Position )
      {
          _Position = Position;
          _CurrentPosition = _Position;
          _WorldVelocity = Vector2.Zero;
          _CurrentLastParticle = 0;
          _CurrentParticleCount = 0;
          _CurrentSpawnTime = 0.0f;

          // Allocates one lifespan's worth of particles plus one. SpawnRate 10 with LifeSpan 1.5
          // gives 15 + 1 = 16 slots, so a continuous emitter has room for about one lifespan of
          // spawns before the ring wraps.
          int Count = (int) ( _SpawnRate * _LifeSpan ) + 1;

          // allocate enough CParticles for the duration of the particle system
          _ParticleArray = new CParticle[Count];

          for ( int i = 0; i < Count; i++ )
          {
              _ParticleArray[i] = new CParticle();
          }
          
          // allocate enough vertices for all CParticles
          _VertexArray = new VertexPositionColorTexture[Count * 4];

          // create texture
          _Texture = Globals.ResourceManager.LoadTexture2D( _TextureSource );
          // With 4 rows this gives 0.25, so frame 2 samples U from 0.5 to 0.75.
          _TextureFrameSize = 1.0f / _TextureRowCount;
      }

      /// <summary>
      /// Advances the emitter by ElapsedTime seconds. It works out how many particles to spawn,
      /// spawns them at the new position, then updates each counted particle and rewrites its quad
      /// in VertexArray. TotalTime only feeds the morph wobble.
      /// </summary>
      public void Update( Vector2 NewPosition, float ElapsedTime, float TotalTime )
      {
	      int Spawn = 0;

          // A OneShot burst of (int)SpawnRate particles fires only while the spawn clock is still
          // zero. That is the first Update after Start when ElapsedTime is positive; after that
          // the clock only grows.
          if ( _OneShot && _CurrentSpawnTime == 0 )
          {
              Spawn = (int) _SpawnRate;
          }

          // Seconds between spawns; a rate of 10 gives 0.1.
          float Cycle = 1.0f / _SpawnRate;
          _CurrentSpawnTime = _CurrentSpawnTime + ElapsedTime;

          if ( !_OneShot && _CurrentSpawnTime > Cycle )
          {
            // Spawns one particle per whole interval that has passed and keeps the remainder. With
            // a 0.1 interval and 0.25 accumulated, Spawn is 2 and 0.05 carries into the next
            // frame.
            Spawn = (int) ( _CurrentSpawnTime / Cycle );
            _CurrentSpawnTime = _CurrentSpawnTime - ( Cycle * Spawn );
          }

          Vector2 PreviousPosition = _Position;
          // Lerp with weight 1 yields NewPosition, so the emitter jumps straight to the new
          // position.
          _Position = Vector2.Lerp( _Position, NewPosition, 1.0f );


          // spawn a few particles
          if ( Spawn > 0 )
          {
              // The inherited term uses the emitter position from before it was updated above.
              Vector2 InitialVelocity = _SpawnVelocity + ( ( NewPosition - PreviousPosition ) * ElapsedTime * _SpawnVelocityInherit );
              for ( int i = 0; i < Spawn; i++ )
              {
                  // Takes the oldest slot in ring order and overwrites its particle even if it is
                  // still alive.
                  CParticle CurrentParticle = _ParticleArray[_CurrentLastParticle];

                  // empty it
                  CurrentParticle.LifePercent = 0.0f;
                  // AngleVariation scales a random angle in [0, 2π). A value of 0 gives every
                  // particle InitialAngle, and 1 gives a fully random start rotation.
                  CurrentParticle.AngularPosition = _InitialAngle + (float) ( Globals.Random.NextDouble() * System.Math.PI * 2.0 ) * _AngleVariation;
                  CurrentParticle.AngularVelocity = _Twist;
                  CurrentParticle.LinearPosition = Vector2.Zero;

                  // Random start offset inside SpawnOffsetRange, shifted by half the range so it
                  // is centred on the spawn point.
                  Vector2 RandomOffsets = new Vector2(
                      (float) Globals.Random.Next( (int) _SpawnOffsetRange.X ) - _SpawnOffsetRange.X / 2,
                      (float) Globals.Random.Next( (int) _SpawnOffsetRange.Y ) - _SpawnOffsetRange.Y / 2 );

                  CurrentParticle.LinearPosition += RandomOffsets;

                  Vector2 SpawnOffsetVelocity;
                  // Picks a random direction from a point in the square [-1, 1]², normalises it,
                  // then gives it a random length below 1.
                  SpawnOffsetVelocity.X = ( (float) Globals.Random.NextDouble() * 2.0f ) - 1.0f;
                  SpawnOffsetVelocity.Y = ( (float) Globals.Random.NextDouble() * 2.0f ) - 1.0f;
                  SpawnOffsetVelocity.Normalize();
                  SpawnOffsetVelocity *= (float) Globals.Random.NextDouble();

                  // Variation is relative to speed. SpawnVelocity (100, 0) with variation 0.5
                  // deviates by up to 50 units per second in a random direction, and a zero
                  // initial velocity gets no variation at all.
                  CurrentParticle.LinearVelocity = InitialVelocity + ( SpawnOffsetVelocity * InitialVelocity.Length() *
                      _SpawnVelocityVariation );

                  _CurrentParticleCount++;

                  _CurrentLastParticle++;
                  if ( _CurrentLastParticle >= _ParticleArray.Length )
                  {
                      _CurrentLastParticle = 0;
                  }

                  // FreeFloat particles add the emitter position once here, after the random
                  // offset, to become world positions.
                  if ( FreeFloat )
                  {
                      CurrentParticle.LinearPosition += _Position;
                  }
              }
          }
          // A burst larger than the ring wraps and overwrites earlier particles, for example
          // OneShot with rate 20 and lifespan 0.5, which has 11 slots. The cap here keeps the loop
          // below inside the array.
          if( _CurrentParticleCount > _ParticleArray.Length )
          {
              _CurrentParticleCount = _ParticleArray.Length;
          }


          // update particles
          float ElapsedPercent = ElapsedTime / _LifeSpan;
          // Drag removes that fraction of the velocity each step; drag 2 at 1/60 s keeps about
          // 96.7% per frame. If drag × time exceeds 1, the velocity reverses.
          float ElapsedDrag = _Drag * ElapsedTime;
          Vector2 ElapsedDrift = _Drift * ElapsedTime;

          int iv = 0;
          // Walks the slots from index 0 rather than in spawn order, so vertex order follows slot
          // order, not age.
          for ( int i = 0; i < _CurrentParticleCount; i++ )
          {
              CParticle CurrentParticle = _ParticleArray[i];
              // The fade uses LifePercent from before this frame's advance. A particle whose life
              // saturates at 1 therefore reaches alpha 0 one frame later.
              float CurrentAlpha = (float) System.Math.Pow( ( 1.0f - CurrentParticle.LifePercent ), _AlphaPower );

              // update particle life time
              CurrentParticle.LifePercent = MathHelper.Saturate( CurrentParticle.LifePercent + ElapsedPercent );

              // update size
              CurrentParticle.Size = Microsoft.Xna.Framework.MathHelper.Lerp( _SizeA, _SizeB, CurrentParticle.LifePercent );

              // update color
              CurrentParticle.Color = Color.Lerp( _ColorA, _ColorB, CurrentParticle.LifePercent ) * CurrentAlpha;

              // update drag
              CurrentParticle.LinearVelocity -= ( CurrentParticle.LinearVelocity * ElapsedDrag );

              // update drift
              CurrentParticle.LinearVelocity += ElapsedDrift;

              // update twist
              CurrentParticle.AngularPosition += CurrentParticle.AngularVelocity * ElapsedTime;

              // update position
              if ( _StaticPosition )
                  CurrentParticle.LinearPosition = NewPosition;
              else
              {
                  // Moves the particle by its velocity, then adds the sine wobble and the drift
                  // directly to the position. This comes on top of the drift already added to the
                  // velocity above.
                  Vector2 NextPosition = CurrentParticle.LinearPosition + ( CurrentParticle.LinearVelocity * ElapsedTime );

                  NextPosition.X += (float) ( System.Math.Sin( (double) ( NextPosition.Y * _MorphSpaceScale + 
                      TotalTime * _MorphTimeScale ) ) * _MorphStrength * ElapsedTime ) +
                  ( _Drift.X * ElapsedTime );
                  // Uses the X that was just changed, so the X step must come first to keep the
                  // current result.
                  NextPosition.Y += (float) ( System.Math.Sin( (double) ( NextPosition.X * _MorphSpaceScale + 
                      TotalTime * _MorphTimeScale ) ) * _MorphStrength * ElapsedTime ) +
                  ( _Drift.Y * ElapsedTime );

                  CurrentParticle.LinearPosition = NextPosition + _WorldVelocity;
              }

              
              
              // update animation
              if ( _TextureRowCount > 1 )
              {
                  // Only animated textures advance frames, and each particle keeps its own frame
                  // clock.
                  CurrentParticle.CurrentFrameTime += ElapsedTime;

                  // The frame interval is 1/TextureFrameRate, so 10 fps steps every 0.1 s.
                  // Leftover time is dropped on reset, not carried over.
                  if ( CurrentParticle.CurrentFrameTime >= ( 1.0f / _TextureFrameRate ) )
                  {
                      CurrentParticle.CurrentFrameTime = 0;

                      CurrentParticle.CurrentFrame++;
                      if ( CurrentParticle.CurrentFrame >= _TextureRowCount )
                          CurrentParticle.CurrentFrame = 0;
                  }
              }

              // create particlej quad
              float HalfSize = CurrentParticle.Size * 0.5f;
              // FreeFloat particles already hold world positions, so only the rotated corner
              // offsets are added. The else branch also adds the emitter position.
              if ( FreeFloat )
              {
                  VertexPositionColorTexture v = new VertexPositionColorTexture();

                  // Corners go top-left, top-right, bottom-left, bottom-right. U spans frame ×
                  // size to frame × size + size, and V is 0 or 1. Each corner passes through
                  // RotatePoint with the particle angle before the particle position is added.
                  v.Position = MathHelper.RotatePoint( new Vector3( -HalfSize, -HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = _TextureFrameSize * CurrentParticle.CurrentFrame;
                  v.TextureCoordinate.Y = 0;
                  _VertexArray[iv++] = v;

                  v.Position = MathHelper.RotatePoint( new Vector3( HalfSize, -HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = ( _TextureFrameSize * CurrentParticle.CurrentFrame ) + _TextureFrameSize;
                  v.TextureCoordinate.Y = 0;
                  _VertexArray[iv++] = v;

                  v.Position = MathHelper.RotatePoint( new Vector3( -HalfSize, HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = _TextureFrameSize * CurrentParticle.CurrentFrame;
                  v.TextureCoordinate.Y = 1;
                  _VertexArray[iv++] = v;

                  v.Position = MathHelper.RotatePoint( new Vector3( HalfSize, HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = ( _TextureFrameSize * CurrentParticle.CurrentFrame ) + _TextureFrameSize;
                  v.TextureCoordinate.Y = 1;
                  _VertexArray[iv++] = v;
              }
              else
              {
                  VertexPositionColorTexture v = new VertexPositionColorTexture();

                  v.Position = MathHelper.RotatePoint( new Vector3( -HalfSize, -HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  // Adds the emitter position and then the particle's relative position, so these
                  // particles follow the emitter as it moves.
                  v.Position.X = v.Position.X + _Position.X;
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + _Position.Y;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = _TextureFrameSize * CurrentParticle.CurrentFrame;
                  v.TextureCoordinate.Y = 0;
                  _VertexArray[iv++] = v;

                  v.Position = MathHelper.RotatePoint( new Vector3( HalfSize, -HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  v.Position.X = v.Position.X + _Position.X;
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + _Position.Y;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = ( _TextureFrameSize * CurrentParticle.CurrentFrame ) + _TextureFrameSize;
                  v.TextureCoordinate.Y = 0;
                  _VertexArray[iv++] = v;

                  v.Position = MathHelper.RotatePoint( new Vector3( -HalfSize, HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  v.Position.X = v.Position.X + _Position.X;
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + _Position.Y;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = _TextureFrameSize * CurrentParticle.CurrentFrame;
                  v.TextureCoordinate.Y = 1;
                  _VertexArray[iv++] = v;

                  v.Position = MathHelper.RotatePoint( new Vector3( HalfSize, HalfSize, _Depth ), CurrentParticle.AngularPosition );
                  v.Position.X = v.Position.X + _Position.X;
                  v.Position.X = v.Position.X + CurrentParticle.LinearPosition.X;
                  v.Position.Y = v.Position.Y + _Position.Y;
                  v.Position.Y = v.Position.Y + CurrentParticle.LinearPosition.Y;
                  v.Color = CurrentParticle.Color;
                  v.TextureCoordinate.X = ( _TextureFrameSize * CurrentParticle.CurrentFrame ) + _TextureFrameSize;
                  v.TextureCoordinate.Y = 1;
                  _VertexArray[iv++] = v;
              }
          }
      }

      /// <summary>
      /// True only for OneShot emitters once LifeSpan seconds have passed since Start. Continuous
      /// emitters never report done.
      /// </summary>
      public bool GetIsDone()
      {
          // The burst fires on the first update, so by this point each burst particle has used its
          // whole lifespan.
          if ( _OneShot && _CurrentSpawnTime >= _LifeSpan )
          {
              return true;
          }

          return false;
      }
  }
}
