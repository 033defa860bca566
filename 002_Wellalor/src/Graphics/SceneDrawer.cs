/*
 * Batches a frame of 2D drawing into depth-sorted draw calls and renders them through a lit,
 * refracting, post-processed pipeline. Initialize must run once first. Each frame then calls
 * BeginScene, which fixes the size, camera, culling rectangle and transition progress, followed by
 * any number of Add calls that append SDrawCall records and vertices to shared static lists, and
 * finally EndScene. EndScene uploads the queued sprite vertices into one growing vertex buffer and
 * sorts both call lists. It then draws either straight to the back buffer for user-interface
 * scenes or through the light, diffuse, copy, refraction, mask, HUD and post-process passes,
 * overlays debug lines, and empties every per-frame list.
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
using Wellalor.Manager;                    

namespace Wellalor.Graphics
{
   /// <summary>
   /// All state is static, so one scene is built at a time and every caller shares the same lists,
   /// render targets and camera.
   /// </summary>
   public static class SceneDrawer
   {
       /// <summary>
       /// Taken from the loaded scene effect in Initialize; every later draw goes through this
       /// device.
       /// </summary>
       static private GraphicsDevice _GraphicsDevice;
       /// <summary>
       /// Its techniques (Sprite, SpriteRefract, PointLight, SpotLight) and camera parameters are
       /// chosen and set per pass in _DrawDrawList and EndScene.
       /// </summary>
       static private Effect _SceneEffect;                                   // The "Master" effect
       /// <summary>
       /// Holds every Sprite and NinePatch vertex of the frame; EndScene grows it by doubling and
       /// never shrinks it, and draw calls reach their quads through VertexStart.
       /// </summary>
       static private VertexBuffer _VertexBuffer;                            // The "Master" Vertex Buffer
       /// <summary>
       /// Bound to sampler 0 while mask triangles are drawn.
       /// </summary>
       static private Texture2D _Pixel;                                      // 1x1 White Texture2D
       /// <summary>
       /// Draws the AddLine and AddRectangle segments after the scene, with its own orthographic
       /// projection instead of the scene effect.
       /// </summary>
       static private BasicEffect _LineEffect;                               // BasicEffect for debug lines and rectangles

       // Post Processing stuff
       static private Effect _PostProcessEffect;                             // The "Post Processing" effect
       /// <summary>
       /// Each string draw begins and ends its own immediate batch, which replaces device state
       /// that _DrawDrawList then sets up again.
       /// </summary>
       static private SpriteBatch _SpriteBatch;                              // Used exclusively for strings
       /// <summary>
       /// The only render target created with a depth buffer; all scene, refraction, mask and HUD
       /// passes of the non-interface path draw into it, and it is the input of the final
       /// post-process.
       /// </summary>
       static private RenderTarget2D _RT1;                                   // Diffuse Composite
       /// <summary>
       /// Receives a copy of _RT1 and is bound to sampler 1 while refracting calls are drawn back
       /// into _RT1.
       /// </summary>
       static private RenderTarget2D _RT2;                                   // Normal Composite
       /// <summary>
       /// Cleared to black each non-interface frame, filled additively by the lights, then bound to
       /// sampler 2 while the scene is drawn.
       /// </summary>
       static private RenderTarget2D _RTLight;                               // The light buffer
       /// <summary>
       /// Written once after each BeginTransition with the post-processed frame and bound to
       /// sampler 3 in the final pass, so the transition works from this captured image.
       /// </summary>
       static private RenderTarget2D _TransitionSource;                      // The Source for transition effects
       
       /// <summary>
       /// Clamped to 64..2048 by BeginScene; sizes every render target and the viewports in
       /// EndScene.
       /// </summary>
       static private int _Width;                                            // Width of our scene
       /// <summary>
       /// Same clamp as the width; half of it becomes the vertical center offset.
       /// </summary>
       static private int _Height;                                           // Height of our scene

       // Camera Stuff
       static private Vector2 _CameraPosition;                               // The Position of our camera
       /// <summary>
       /// Screen pixels per world unit: the transforms multiply by it and BeginScene divides by it
       /// to size the culling rectangle.
       /// </summary>
       static private float _CameraScale;                                    // The Zoom ("scale") of our camera
       /// <summary>
       /// Used by the shaders and the CPU transforms; the culling rectangle does not account for
       /// it.
       /// </summary>
       static private float _CameraRotation;                                 // The "Roll" of our camera                          
       /// <summary>
       /// Half the clamped width and height, so the camera position maps to the middle of the
       /// target.
       /// </summary>
       static private Vector2 _CenterOffset;                                 // The "center" of our scene.
       /// <summary>
       /// World-space rectangle of width/scale by height/scale around the camera, built without
       /// rotation; AddSprite culls against it, so it reflects the most recent BeginScene.
       /// </summary>
       static private Rectangle _CameraFrustum;                              // What is -actually- on-screen given the current matrix.

       // Depth State Stuff
        static private DepthStencilState _DepthStencilState_LessEqual;           // Default: Strict <=.  Normal depth-pass mode
        /// <summary>
        /// Used for Mix and Add blending, so translucent layers are tested against depth already
        /// written but do not hide what is drawn after them.
        /// </summary>
        static private DepthStencilState _DepthStencilState_LessEqual_WriteDisabled; // Draw passes, but doesn't write to Z-Buffer.  

        // This is the function to sort the normal DrawCall list by each call's Z Depth (and X Position)        
       static private int CompareByDepth(SDrawCall A, SDrawCall B)
        {
            // The X term breaks ties between equal depths: depth 0.5 at X 100 gives 0.4999, at X
            // 200 gives 0.4998. Because _DrawDrawList walks the sorted list backwards, the larger
            // key is drawn first, so at equal depth the call further left draws first. An X of
            // 10000 shifts the key by 0.01, which can outweigh small depth differences.
            double valA = A.Depth - (A.Position.X * 0.000001);
            double valB = B.Depth - (B.Position.X * 0.000001);        

            // Sorts ascending; List.Sort is not stable, so calls with exactly equal keys may come
            // out in any order.
            if (valA > valB) return 1;
            if (valA < valB) return -1;
            return 0;
        }
       
        /// <summary>
        /// True only in the first half of an active transition; with StartPercent 0 and a Duration
        /// of 1 it turns false once about 30 BeginScene calls have raised the percent to 0.5.
        /// </summary>
        static public bool IsTransitioning
       {
           // The type check matters because an idle scene keeps the percent at 1, and a transition
           // resets the type to None when it completes.
           get { return _TransitionType != ETransition.None && _TransitionPercent < 0.5f; }
       }
       
       /// <summary>
       /// Non-HUD draw calls, sorted by CompareByDepth in EndScene and drawn in several passes that
       /// each pick blend modes.
       /// </summary>
       static private List<SDrawCall> _DrawCallList = new List<SDrawCall>();
       /// <summary>
       /// Calls added with EBlendMode.Hud; only the non-interface path draws them, into _RT1 after
       /// the masks.
       /// </summary>
       static private List<SDrawCall> _DrawCallListHud = new List<SDrawCall>();
       /// <summary>
       /// Set per frame by BeginScene; when true, EndScene skips lights, refraction, masks, the HUD
       /// list and post-processing.
       /// </summary>
       static private bool _UserInterface = false;

       // This takes a "raw" world vector2 and transforms it by the Scene Matrix
       static private Vector2 _TransformPointFromWorldToCamera(Vector2 Point)
       {                
            // Worked example with camera (500,300), rotation 0, scale 2 and a 1280x720 scene:
            // (600,350) becomes (100,50), then (200,100), then (840,460) after adding the center
            // offset (640,360).
            Vector2 P = Point - _CameraPosition;
            P = MathHelper.RotatePoint(P, _CameraRotation);
            P *= _CameraScale;
            P += _CenterOffset;
            return P;
       }

       /// <summary>
       /// Same steps as the Vector2 version, but Z is carried through the rotation and then
       /// multiplied by the scale along with X and Y, so a debug line vertex at Z 1 ends at Z equal
       /// to the camera scale.
       /// </summary>
       static private Vector3 _TransformPointFromWorldToCamera(Vector3 Point)
       {
           Vector3 P = new Vector3(Point.X - _CameraPosition.X, Point.Y - _CameraPosition.Y, Point.Z);
           P = MathHelper.RotatePoint(P, _CameraRotation);
           P *= _CameraScale;
           P.X += _CenterOffset.X;
           P.Y += _CenterOffset.Y;

           return P;
       }

       /// <summary>
       /// Per-frame sprite and nine-patch vertices; a call's VertexStart is this list's count when
       /// it was added, which lines up with the vertex buffer because EndScene uploads the list
       /// from index 0 in the same order.
       /// </summary>
       static private List<VertexPositionColorTexture> _VertexList = new List<VertexPositionColorTexture>();
       /// <summary>
       /// Lights for this frame, drawn into _RTLight on the non-interface path and emptied by
       /// ClearDrawLists.
       /// </summary>
       static private List<FXLight> _LightList = new List<FXLight>();
       static private List<FXLight> _SceneLightList = new List<FXLight>();

       /// <summary>
       /// Every three entries form one triangle, drawn opaquely into _RT1 before the HUD list.
       /// </summary>
       static private List<VertexPositionColorTexture> _MaskTriangleList = new List<VertexPositionColorTexture>();
       /// <summary>
       /// Consecutive pairs form line segments in world coordinates, moved to screen space on the
       /// CPU in EndScene.
       /// </summary>
       static private List<VertexPositionColor> _LineVertexList = new List<VertexPositionColor>();

       // Post Processing Stuff
       static private float _PostContrast = 1.0f;
       /// <summary>
       /// These post-process values are copied from the BeginScene arguments and sent to the
       /// post-process effect both for the transition capture and for the final pass.
       /// </summary>
       static private float _PostBrightness = 0;
       static private float _PostPower = 1.0f;
       static private Vector4 _PostHighlights = Vector4.Zero;
       static private Vector4 _PostShadows = Vector4.Zero;
       static private Vector4 _PostTone = Vector4.Zero;

       // Scene transition stuff
       static private bool _RenderTransitionSource = false;
       /// <summary>
       /// Progress from 0 to 1, advanced in BeginScene and sent to the final pass as
       /// TransitionWeight; it rests at 1 when no transition runs.
       /// </summary>
       static private float _TransitionPercent = 1.0f;
       /// <summary>
       /// Added to _TransitionPercent on each BeginScene; BeginTransition sets it to
       /// (1/60)/Duration.
       /// </summary>
       static private float _TransitionIncrement = 1.0f;
       /// <summary>
       /// Picks the final post-process technique in EndScene; reset to None once the percent
       /// reaches 1.
       /// </summary>
       static private ETransition _TransitionType = ETransition.None;

       // Misc GDI
       static private VertexPositionColorTexture[] _Quad = new VertexPositionColorTexture[4];

       // This struct defines a "draw call" in our system.  We use the same general technique used in most modern
       // gpu driven 2D systems where we keep all textured vertices in one list, and simply make "calls" to draw
       // them in order, with a material sort, identifying the state -just- before drawing.  
       // NOTE: Instances that are vertex based should ALWAYS manage their own vertex memory!!  This is for stuff
       // like ribbons, particles, what-have-you.
       public struct SDrawCall
        {
            /// <summary>
            /// Selects the draw branch in _DrawDrawList: sprites and nine-patches read
            /// _VertexBuffer, strings go through SpriteBatch, particles and ribbons draw from their
            /// own vertex arrays.
            /// </summary>
            public enum EType
            {
                Sprite,             // renders a source quad at a target rotated/scaled/positioned quad
                NinePatch,          // renders a source quad at a target quad, with "interior" scaling based on defined inner rectangle defined relative to the source quad     
                String,             // Just a string.    
                Particle,
                Ribbon,
            };

            /// <summary>
            /// Sort key, with Position.X as tie-break; for sprites and nine-patches it is also the
            /// Z written into every vertex, and strings pass it as the SpriteBatch layer depth.
            /// </summary>
            public float Depth;
            /// <summary>
            /// Decides which list the call joins and which _DrawDrawList pass draws it; particles
            /// and ribbons take their device blend state from their own BlendMode instead.
            /// </summary>
            public EBlendMode BlendMode;
            public EType Type;            
            public Texture2D Texture;           // For Sprite or NinePatch
            public SpriteFont Font;             // For String
            /// <summary>
            /// Strings keep their text here as well, read back with an as-string cast when drawn.
            /// </summary>
            public object Instance;             // Used for things like Particles / Ribbons, etc.            
            /// <summary>
            /// Meaningful for Sprite and NinePatch only; particles and ribbons record it but draw
            /// from their own arrays, and strings set it to 0.
            /// </summary>
            public int VertexStart;             // The Starting location in our vertex buffer
            /// <summary>
            /// In practice counted in vertices: 4 per sprite quad, 4 per non-empty nine-patch cell,
            /// 4 per particle, the ribbon's own vertex count, and 0 for strings.
            /// </summary>
            public int VertexCount;             // The number of primitives to draw
            /// <summary>
            /// Only strings are placed from this at draw time; every type also feeds its X into the
            /// sort key.
            /// </summary>
            public Vector2 Position;            // The "upper left" position of our item in the world
            public Vector2 Origin;              // X and Y will always define the local "origin" within our quad in the "world" to be centered/offset.
            /// <summary>
            /// Only strings use Rotation and Scale; the quad-based adders bake them into the
            /// vertices and store 0.
            /// </summary>
            public float Rotation;              
            public float Scale;            
            public Color Color;
        }

        /// <summary>
        /// Must run before any other member: it loads both effects and the pixel texture through
        /// Globals.ResourceManager, takes the device from the scene effect, and builds the two
        /// LessEqual depth states, which differ only in whether they write depth.
        /// </summary>
        static public void Initialize()
        {
            _SceneEffect = Globals.ResourceManager.LoadEffect("SceneEffect");
            _GraphicsDevice = _SceneEffect.GraphicsDevice;

            _PostProcessEffect = Globals.ResourceManager.LoadEffect("PostProcessEffect");
            _LineEffect = new BasicEffect(_GraphicsDevice);
            _Pixel = Globals.ResourceManager.LoadTexture2D("Interface/Pixel");
            _SpriteBatch = new SpriteBatch(_GraphicsDevice);

            // Writes depth; used for Set and Refract calls, the user-interface path and the
            // refraction pass.
            _DepthStencilState_LessEqual = new DepthStencilState()
                {
                    DepthBufferEnable = true,
                    DepthBufferWriteEnable = true,
                    DepthBufferFunction = CompareFunction.LessEqual,
                    StencilEnable = false,
                };

                // Tests depth but leaves the buffer unchanged; used for Mix and Add calls.
                _DepthStencilState_LessEqual_WriteDisabled = new DepthStencilState()
                {
                    DepthBufferEnable = true,
                    DepthBufferWriteEnable = false,
                    DepthBufferFunction = CompareFunction.LessEqual,
                    StencilEnable = false,
                };

        }

        /// <summary>
        /// With Duration 2 the increment is (1/60)/2 = 1/120, so 120 BeginScene calls complete it
        /// from 0; a Duration of zero or less keeps the increment at 1, finishing on the next
        /// BeginScene. Setting _RenderTransitionSource makes the next non-interface EndScene store
        /// its post-processed image as the frame the transition starts from.
        /// </summary>
        static public void BeginTransition(ETransition Transition, float Duration, float StartPercent = 0f)
        {
            _TransitionPercent = StartPercent;
            _TransitionIncrement = 1.0f;
            if (Duration > 0)
            {
                _TransitionIncrement = (1.0f / 60.0f) / Duration;
            }
            _TransitionType = Transition;
            _RenderTransitionSource = true;
        }

        /// <summary>
        /// Must be called before the frame's Add calls, because AddSprite culls against the camera
        /// rectangle computed here, and it also advances any running transition by one step.
        /// </summary>
        static public void BeginScene(bool UserInterface, int Width, int Height, Vector2 CameraPosition, float CameraScale, float CameraRotation, float PostContrast, float PostBrightness, float PostPower, Vector4 PostHighlights, Vector4 PostShadows, Vector4 PostTone)
        {
            // Clamp example: a width of 32 becomes 64 and 4000 becomes 2048; the clamped values
            // are what size the targets and viewports.
            if (Width < 64) Width = 64;
            else if (Width > 2048) Width = 2048;

            if (Height < 64) Height = 64;
            else if (Height > 2048) Height = 2048;

            _Width = Width;
            _Height = Height;
            
            _UserInterface = UserInterface;

            _CenterOffset.X = _Width * 0.5f;
            _CenterOffset.Y = _Height * 0.5f;

            _CameraPosition = CameraPosition;
            _CameraRotation = CameraRotation;
            _CameraScale = CameraScale;
            // With camera (500,300), scale 2 and a 1280x720 scene this gives X = 500-320 = 180, Y
            // = 300-180 = 120, width 640 and height 360 world units; rotation is not included and
            // the int casts truncate.
            _CameraFrustum.X = (int)(_CameraPosition.X - (_CenterOffset.X / _CameraScale));
            _CameraFrustum.Y = (int)(_CameraPosition.Y - (_CenterOffset.Y / _CameraScale));
            _CameraFrustum.Width = (int)(_Width / _CameraScale);
            _CameraFrustum.Height = (int)(_Height / _CameraScale);

            _PostContrast = PostContrast;
            _PostBrightness = PostBrightness;
            _PostPower = PostPower;
            _PostHighlights = PostHighlights;
            _PostShadows = PostShadows;
            _PostTone = PostTone;

            // If we're changing our resolution, re-create our offscreen buffers.
            bool BuildRT = false;
            // The four targets are always created and disposed together, so checking _RT1 alone
            // decides for all of them.
            if (_RT1 == null)
            {
                BuildRT = true;
            }
            else if (_RT1.Width != _Width || _RT1.Height != _Height)
            {
                BuildRT = true;
            }

            if (BuildRT)
            {
                if (_RT1 != null)
                {
                    // The old targets are released before the new size is allocated.
                    _RT1.Dispose();
                    _RT2.Dispose();
                    _RTLight.Dispose();
                    _TransitionSource.Dispose();
                }

                // Only the diffuse composite has depth
                _RT1 = new RenderTarget2D(_GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
                // PreserveContents keeps each target's pixels when EndScene switches away and
                // back, which the later refraction, mask and HUD passes into _RT1 depend on.
                _RT2 = new RenderTarget2D(_GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
                _RTLight = new RenderTarget2D(_GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
                _TransitionSource = new RenderTarget2D(_GraphicsDevice, Width, Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);                
            }

            // Update our quad, used for post processing.
            VertexPositionColorTexture V = new VertexPositionColorTexture();

            // Full-screen quad in strip order top-left, top-right, bottom-left, bottom-right,
            // sized from the device's current viewport rather than the clamped scene size, with
            // texture coordinates spanning 0 to 1.
            V.Position.X = 0; V.Position.Y = 0; V.Position.Z = 0; V.Color = Color.White; V.TextureCoordinate.X = 0; V.TextureCoordinate.Y = 0;
            _Quad[0] = V;
            V.Position.X = _GraphicsDevice.Viewport.Width; V.Position.Y = 0; V.Position.Z = 0; V.Color = Color.White; V.TextureCoordinate.X = 1; V.TextureCoordinate.Y = 0;
            _Quad[1] = V;
            V.Position.X = 0; V.Position.Y = _GraphicsDevice.Viewport.Height; V.Position.Z = 0; V.Color = Color.White; V.TextureCoordinate.X = 0; V.TextureCoordinate.Y = 1;
            _Quad[2] = V;
            V.Position.X = _GraphicsDevice.Viewport.Width; V.Position.Y = _GraphicsDevice.Viewport.Height; V.Position.Z = 0; V.Color = Color.White; V.TextureCoordinate.X = 1; V.TextureCoordinate.Y = 1;
            _Quad[3] = V;

            // Update Transition stuff
            if (_TransitionType != ETransition.None)
            {
                // Advancing here ties transition speed to BeginScene calls, not elapsed time; at 1
                // the percent is clamped and the type returns to None, so the final pass falls
                // back to the plain PostProcess technique.
                _TransitionPercent += _TransitionIncrement;
                if (_TransitionPercent >= 1.0f)
                {
                    _TransitionPercent = 1.0f;
                    _TransitionType = ETransition.None;
                }

            }                                    
        }

        /// <summary>
        /// Shows a texture icon when one applies, otherwise a bracketed label, centered on
        /// Position. Nothing is queued when no map entry matches the input, or when the mapped
        /// gamepad button has no case below.
        /// </summary>
        static public void AddInput(EBlendMode BlendMode, CControlManager.EInput Input, Vector2 Position, float Rotation, float Scale, Color Color)
        {
            string Key = null;
            Texture2D Texture = null;

            // Menu select and back skip the input map and always show the mouse buttons or gamepad
            // A/B, depending on KeyboardHasInputPriority.
            if (Input == CControlManager.EInput.MenuSelect)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    Key = "[LMB]";
                }
                else
                {
                    Texture = Globals.IconGamepadButtonA;
                }
            }
            else if (Input == CControlManager.EInput.MenuBack)
            {
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    Key = "[RMB]";
                }
                else
                {
                    Texture = Globals.IconGamepadButtonB;
                }
            }

            if (Key == null && Texture == null)
            {
                // Only the first map entry for this input is used; the break below ends the search
                // even if that entry yielded neither label nor icon.
                foreach (CControlManager.SInputMap Map in Globals.ControlManager.InputMapList)
                {
                    if (Map.Input == Input)
                    {
                        if (Globals.ControlManager.KeyboardHasInputPriority)
                        {
                            // A KeyboardButton of 0 means no key is mapped, so the mouse button's
                            // enum name is shown instead.
                            if (Map.KeyboardButton != 0)
                                Key = "[" + Map.KeyboardButton.ToString() + "]";
                            else
                                Key = "[" + Map.MouseButton.ToString() + "]";
                        }
                        else
                        {
                            // Face buttons use icon textures, shoulders, triggers, back and the
                            // thumbstick entry use text labels, and any other button leaves both
                            // empty.
                            switch (Map.GamepadButton)
                            {
                                case Buttons.A:
                                    Texture = Globals.IconGamepadButtonA;
                                    break;

                                case Buttons.B:                             
                                    Texture = Globals.IconGamepadButtonB;
                                    break;

                                case Buttons.X:                             
                                    Texture = Globals.IconGamepadButtonX;
                                    break;

                                case Buttons.Y:                             
                                    Texture = Globals.IconGamepadButtonY;
                                    break;

                                case Buttons.RightShoulder:
                                    Key = "[RB]";
                                    break;

                                case Buttons.LeftShoulder:
                                    Key = "[LB]";
                                    break;

                                case Buttons.RightTrigger:
                                    Key = "[RT]";
                                    break;

                                case Buttons.LeftTrigger:
                                    Key = "[LT]";
                                    break;

                                case Buttons.Back:                          // Back button is "<"
                                    Key = "[<]";
                                    break;

                                case Buttons.LeftThumbstickDown:
                                    Key = "[L3]";
                                    break;


                            }
                        }
                        break;
                    }
                }
            }

            if (Texture != null)
            {
                // Icons are centered by using half the texture size as origin, with rotation and
                // depth 0.
                AddSprite(BlendMode, Texture, Position, null, Color, 0, new Vector2(Texture.Width * 0.5f, Texture.Height * 0.5f), Scale, SpriteEffects.None, 0);
            }
            else if (Key != null)
            {
                // Labels are centered by half their measured size and drawn at twice the requested
                // scale, with depth 0.
                Vector2 MeasureResult = Globals.FontBoldOutline.MeasureString(Key);
                AddString(BlendMode, Globals.FontBoldOutline, Key, Position, Color, 0, MeasureResult * 0.5f, 2.0f * Scale, 0);
            }
        }

        /// <summary>
        /// Stretches the whole texture over Area with no rotation, origin offset, flip or depth.
        /// </summary>
        static public void AddSprite(EBlendMode BlendMode, Texture2D Texture, Rectangle Area, Color Color)
        {
            AddSprite(BlendMode, Texture, Area, null, Color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }

        /// <summary>
        /// As above, but samples only SourceArea when one is given.
        /// </summary>
        static public void AddSprite(EBlendMode BlendMode, Texture2D Texture, Rectangle Area, Rectangle? SourceArea, Color Color)
        {
            AddSprite(BlendMode, Texture, Area, SourceArea, Color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }


        /// <summary>
        /// Area gives the destination position and size, and the whole texture or SourceArea is
        /// stretched across it. Origin is in destination pixels, not texture pixels.
        /// </summary>
        static public void AddSprite(EBlendMode BlendMode, Texture2D Texture, Rectangle Area, Rectangle? SourceArea, Color Color, float Rotation, Vector2 Origin, SpriteEffects SpriteEffects, float Depth)
        {
            // A null texture queues nothing.
            if (Texture == null) return;

            float SizeX = Area.Width;
            float SizeY = Area.Height;
        
            // Corners relative to the anchor: with Area 100x50 and Origin (50,25) they span
            // -50..50 and -25..25, so without rotation the Origin point lands on (Area.X, Area.Y).
            float MinX = -Origin.X;
            float MinY = -Origin.Y;
            float MaxX = MinX + SizeX;
            float MaxY = MinY + SizeY;
        
            bool FlipX = (SpriteEffects & SpriteEffects.FlipHorizontally) != 0;
            bool FlipY = (SpriteEffects & SpriteEffects.FlipVertically) != 0;

            float OffsetX = Area.X;
            float OffsetY = Area.Y;

            // These are the AABB for our item in -relative- coordinates (relative to the object, but not including rotation)

            // This is the "world aabb" for culling uses.
            if (
                MinX + OffsetX > (_CameraFrustum.Right + Math.Abs(_CameraFrustum.Right) * 0.25) ||
                MaxX + OffsetX < (_CameraFrustum.Left - Math.Abs(_CameraFrustum.Left) * 0.25) ||
                MinY + OffsetY > (_CameraFrustum.Bottom + Math.Abs(_CameraFrustum.Bottom) * 0.25) ||
                MaxY + OffsetY < (_CameraFrustum.Top - Math.Abs(_CameraFrustum.Top) * 0.25)                
            )
            {
                // Culled calls add neither a draw call nor vertices. The margin is a quarter of
                // each edge's absolute coordinate, so a Right edge at 1000 admits up to 1250 while
                // an edge at 0 gets no margin; this overload does not widen the test for rotation.
                return;
            }

            SDrawCall DrawCall = new SDrawCall();            
            DrawCall.Depth = Depth;
            DrawCall.BlendMode = BlendMode;
            DrawCall.Type = SDrawCall.EType.Sprite;
            DrawCall.Texture = Texture;
            DrawCall.Font = null;
            DrawCall.Instance = null;
            DrawCall.Position = new Vector2(Area.X, Area.Y);
            DrawCall.Origin = Origin;
            // Rotation and scale are baked into the vertices below, so the call itself carries
            // zeros.
            DrawCall.Rotation = 0; 
            DrawCall.Scale = 0; 
            DrawCall.Color = Color;
            // Recorded before the four vertices are appended, so it indexes the first of them.
            DrawCall.VertexStart = _VertexList.Count;
            DrawCall.VertexCount = 4;   // (TRIANGLE_STRIP)
            

            // Hud calls go to their own list, drawn after the masks; every other mode joins the
            // main list.
            if (BlendMode != EBlendMode.Hud)
                _DrawCallList.Add(DrawCall);
            else
                _DrawCallListHud.Add(DrawCall);

            float U1 = 0, V1 = 0;
            float U2 = 1, V2 = 1;

            if (SourceArea != null)
            {
                // Example: a 256-pixel-wide texture with SourceArea Left 64 and Right 128 gives U1
                // 0.25 and U2 0.5.
                U1 = SourceArea.Value.Left / (float)Texture.Width;
                V1 = SourceArea.Value.Top / (float)Texture.Height;
                U2 = SourceArea.Value.Right / (float)Texture.Width;
                V2 = SourceArea.Value.Bottom / (float)Texture.Height;
            }

            VertexPositionColorTexture Vertex = new VertexPositionColorTexture();
           
            // Corner order top-left, top-right, bottom-left, bottom-right forms a two-triangle
            // strip; flipping swaps U1/U2 or V1/V2 rather than moving corners, and each corner is
            // rotated before the Area offset is added.
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MinX, MinY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U2 : U1; Vertex.TextureCoordinate.Y = FlipY ? V2 : V1; _VertexList.Add(Vertex);
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MaxX, MinY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U1 : U2; Vertex.TextureCoordinate.Y = FlipY ? V2 : V1; _VertexList.Add(Vertex);
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MinX, MaxY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U2 : U1; Vertex.TextureCoordinate.Y = FlipY ? V1 : V2; _VertexList.Add(Vertex);
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MaxX, MaxY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U1 : U2; Vertex.TextureCoordinate.Y = FlipY ? V1 : V2; _VertexList.Add(Vertex);
            
        }

        /// <summary>
        /// Draws the whole texture unscaled with its top-left corner at Position.
        /// </summary>
        static public void AddSprite(EBlendMode BlendMode, Texture2D Texture, Vector2 Position, Color Color)
        {
            AddSprite(BlendMode, Texture, Position, null, Color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
        }

        /// <summary>
        /// As above, limited to SourceArea when it is given.
        /// </summary>
        static public void AddSprite(EBlendMode BlendMode, Texture2D Texture, Vector2 Position, Rectangle? SourceArea, Color Color)
        {
            AddSprite(BlendMode, Texture, Position, SourceArea, Color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);
        }
        
        /// <summary>
        /// Uniform-scale form that forwards to the Vector2-scale overload.
        /// </summary>
        static public void AddSprite(EBlendMode BlendMode, Texture2D Texture, Vector2 Position, Rectangle? SourceArea, Color Color, float Rotation, Vector2 Origin, float Scale, SpriteEffects SpriteEffects, float Depth)
        {
            AddSprite(BlendMode, Texture, Position, SourceArea, Color, Rotation, Origin, new Vector2(Scale, Scale), SpriteEffects, Depth); 
        }

        /// <summary>
        /// Builds a four-vertex sprite in world space around Position, where the Origin point (in
        /// source pixels, before scaling) is placed; culls it against the camera rectangle and
        /// queues it unless culled.
        /// </summary>
        static public void AddSprite(EBlendMode BlendMode, Texture2D Texture, Vector2 Position, Rectangle? SourceArea, Color Color, float Rotation, Vector2 Origin, Vector2 Scale, SpriteEffects SpriteEffects, float Depth)
        {           
            if (Texture == null) return;


            float U1 = 0, V1 = 0;
            float U2 = 1, V2 = 1;
            float W = Texture.Width;
            float H = Texture.Height;

            if (SourceArea != null)
            {
                U1 = SourceArea.Value.Left / W;
                V1 = SourceArea.Value.Top / H;
                U2 = SourceArea.Value.Right / W;
                V2 = SourceArea.Value.Bottom / H;
                // From here W and H are the source rectangle's size, which sizes the quad and the
                // rotation margin below.
                W = SourceArea.Value.Width;
                H = SourceArea.Value.Height;
            }
        
            // Example: a 64x32 source with Origin (32,16) and Scale 2 spans -64..64 horizontally
            // and -32..32 vertically.
            float MinX = -Origin.X * Scale.X;
            float MinY = -Origin.Y * Scale.Y;
            float MaxX = MinX + (W * Scale.X);
            float MaxY = MinY + (H * Scale.Y);

            bool FlipX = (SpriteEffects & SpriteEffects.FlipHorizontally) != 0;
            bool FlipY = (SpriteEffects & SpriteEffects.FlipVertically) != 0;

            float OffsetX = Position.X;
            float OffsetY = Position.Y;

            // These are the AABB for our item in -relative- coordinates (relative to the object, but not including rotation)

            float R;

            // This is the "world aabb" for culling uses.
            if (
                MinX + OffsetX > (_CameraFrustum.Right + Math.Abs(_CameraFrustum.Right) * 0.25) ||
                MaxX + OffsetX < (_CameraFrustum.Left - Math.Abs(_CameraFrustum.Left) * 0.25) ||
                MinY + OffsetY > (_CameraFrustum.Bottom + Math.Abs(_CameraFrustum.Bottom) * 0.25) ||
                MaxY + OffsetY < (_CameraFrustum.Top - Math.Abs(_CameraFrustum.Top) * 0.25)
            )
            {
                // We might be rotating, in which case we need to error on the side of caution and check the max circular radius.
                // We could solve for this, but it's probably better to be conservative here rather than eager at a potential performance
                // cost.  The critical fix would be to step the "world space" frustum by the max "potential" AABB accounting for rotation, while
                // leaving the AABB as it currently stands, but the bound would be based on object geometry and we don't want to be bouncing around
                // all over the place because our mech is spinning.
                
                if (Rotation != 0)
                {
                    // For a rotating sprite the test is repeated with every bound widened by the
                    // larger unscaled source side; a 64x32 source widens each edge by 64 world
                    // units before the sprite is dropped.
                    R = Math.Max(W, H);

                    if (
                        MinX + OffsetX - R > (_CameraFrustum.Right + Math.Abs(_CameraFrustum.Right) * 0.25) ||
                        MaxX + OffsetX + R < (_CameraFrustum.Left - Math.Abs(_CameraFrustum.Left) * 0.25) ||
                        MinY + OffsetY - R > (_CameraFrustum.Bottom + Math.Abs(_CameraFrustum.Bottom) * 0.25) ||
                        MaxY + OffsetY + R < (_CameraFrustum.Top - Math.Abs(_CameraFrustum.Top) * 0.25)
                     )                   
                    {
                        return;
                    }

                }
                else
                {
                    // Unrotated sprites outside the widened rectangle are dropped outright.
                    return;
                }
            }

            SDrawCall DrawCall = new SDrawCall();            
            DrawCall.Depth = Depth;
            DrawCall.BlendMode = BlendMode;
            DrawCall.Type = SDrawCall.EType.Sprite;
            DrawCall.Texture = Texture;
            DrawCall.Font = null;
            DrawCall.Instance = null;
            DrawCall.Position = Position;
            DrawCall.Origin = Origin;
            DrawCall.Rotation = 0; 
            DrawCall.Scale = 0; 
            DrawCall.Color = Color;
            // Set before appending, so it points at this sprite's first vertex.
            DrawCall.VertexStart = _VertexList.Count;
            DrawCall.VertexCount = 4;   // (TRIANGLE_STRIP)

            if (BlendMode != EBlendMode.Hud)
                _DrawCallList.Add(DrawCall);
            else
                _DrawCallListHud.Add(DrawCall);
            
            VertexPositionColorTexture Vertex = new VertexPositionColorTexture();
           
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MinX, MinY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U2 : U1; Vertex.TextureCoordinate.Y = FlipY ? V2 : V1; _VertexList.Add(Vertex);
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MaxX, MinY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U1 : U2; Vertex.TextureCoordinate.Y = FlipY ? V2 : V1; _VertexList.Add(Vertex);
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MinX, MaxY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U2 : U1; Vertex.TextureCoordinate.Y = FlipY ? V1 : V2; _VertexList.Add(Vertex);
            Vertex.Position = MathHelper.RotatePoint(new Vector3(MaxX, MaxY, Depth), Rotation);
            Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; Vertex.Color = Color; Vertex.TextureCoordinate.X = FlipX ? U1 : U2; Vertex.TextureCoordinate.Y = FlipY ? V1 : V2; _VertexList.Add(Vertex);
            
        }

        /// <summary>
        /// Queues a caller-shaped quad: each of the first four vertices is moved so Origin is the
        /// pivot, scaled, given Depth as Z, rotated, then moved back and offset by Position; colors
        /// are replaced by Color, texture coordinates are kept. The vertices must be in
        /// triangle-strip order, and nothing is culled.
        /// </summary>
        static public void AddQuad(EBlendMode BlendMode, Texture2D Texture, VertexPositionColorTexture[] Vertices, Vector2 Position, Color Color, float Rotation, Vector2 Origin, float Scale, float Depth)
        {
            if (Texture == null) return;

            SDrawCall DrawCall = new SDrawCall();
            DrawCall.Depth = Depth;
            DrawCall.BlendMode = BlendMode;
            DrawCall.Type = SDrawCall.EType.Sprite;
            DrawCall.Texture = Texture;
            DrawCall.Font = null;
            DrawCall.Instance = null;
            DrawCall.Position = Position;
            DrawCall.Origin = Origin;
            DrawCall.Rotation = 0;
            DrawCall.Scale = 0;
            DrawCall.Color = Color;
            DrawCall.VertexStart = _VertexList.Count;
            DrawCall.VertexCount = 4;   // (TRIANGLE_STRIP)

            if (BlendMode != EBlendMode.Hud)
                _DrawCallList.Add(DrawCall);
            else
                _DrawCallListHud.Add(DrawCall);
            
            VertexPositionColorTexture Vertex = Vertices[0];
            // Example with rotation 0: vertex (10,0), Origin (5,0), Scale 2 and Position (100,50)
            // gives (10-5)*2 = 10, then 10+100+5 = 115, so the vertex lands at (115,50).
            // Multiplying the whole position by Scale also scales Z, which Depth then overwrites.
            Vertex.Position.X -= Origin.X; Vertex.Position.Y -= Origin.Y; Vertex.Position = Vertex.Position * Scale; Vertex.Position.Z = Depth; Vertex.Position = MathHelper.RotatePoint(Vertex.Position, Rotation); Vertex.Position.X += Position.X + Origin.X; Vertex.Position.Y += Position.Y + Origin.Y; Vertex.Color = Color; _VertexList.Add(Vertex);            
            Vertex = Vertices[1];
            Vertex.Position.X -= Origin.X; Vertex.Position.Y -= Origin.Y; Vertex.Position = Vertex.Position * Scale; Vertex.Position.Z = Depth; Vertex.Position = MathHelper.RotatePoint(Vertex.Position, Rotation); Vertex.Position.X += Position.X + Origin.X; Vertex.Position.Y += Position.Y + Origin.Y; Vertex.Color = Color; _VertexList.Add(Vertex);            
            Vertex = Vertices[2];
            Vertex.Position.X -= Origin.X; Vertex.Position.Y -= Origin.Y; Vertex.Position = Vertex.Position * Scale; Vertex.Position.Z = Depth; Vertex.Position = MathHelper.RotatePoint(Vertex.Position, Rotation); Vertex.Position.X += Position.X + Origin.X; Vertex.Position.Y += Position.Y + Origin.Y; Vertex.Color = Color; _VertexList.Add(Vertex);            
            Vertex = Vertices[3];
            Vertex.Position.X -= Origin.X; Vertex.Position.Y -= Origin.Y; Vertex.Position = Vertex.Position * Scale; Vertex.Position.Z = Depth; Vertex.Position = MathHelper.RotatePoint(Vertex.Position, Rotation); Vertex.Position.X += Position.X + Origin.X; Vertex.Position.Y += Position.Y + Origin.Y; Vertex.Color = Color; _VertexList.Add(Vertex);            
        }


        /// <summary>
        /// Splits Area into a 3x3 grid so corners keep their size while edges and center stretch.
        /// Edges is read as four border widths in texture pixels: X left, Width right, Y top,
        /// Height bottom. EdgeScale sizes them on screen but not in texture space, and nothing is
        /// culled.
        /// </summary>
        static public void AddNinePatch(EBlendMode BlendMode, Texture2D Texture, Rectangle Area, Rectangle Edges, Color Color, float Rotation, Vector2 Origin, float EdgeScale, float Depth)
        {           
            if (Texture == null) return;

            SDrawCall DrawCall = new SDrawCall();
            DrawCall.Depth = Depth;
            DrawCall.BlendMode = BlendMode;
            DrawCall.Type = SDrawCall.EType.NinePatch;
            DrawCall.Texture = Texture;
            DrawCall.Font = null;
            DrawCall.Instance = null;
            DrawCall.Position = new Vector2(Area.X, Area.Y);
            DrawCall.Origin = Origin;
            DrawCall.Rotation = 0;
            DrawCall.Scale = 0;
            DrawCall.Color = Color;
            DrawCall.VertexStart = _VertexList.Count;
            // The loop below adds 4 for each non-empty cell, up to 36.
            DrawCall.VertexCount = 0;   // Built during frame.

            float OffsetX = Area.X;
            float OffsetY = Area.Y;

            // Outer bounds at 0 and 3, inner edges at 1 and 2.
            float[] XI = new float[4];
            XI[0] = -Origin.X; XI[3] = Area.Width - Origin.X;
            // Example: Area 200x100, Origin zero, Edges (8,8,8,8) and EdgeScale 2 give XI 0, 16,
            // 184, 200 and YI 0, 16, 84, 100.
            XI[1] = XI[0] + (Edges.X * EdgeScale); XI[2] = XI[3] - (Edges.Width * EdgeScale);

            float[] YI = new float[4];
            YI[0] = -Origin.Y; YI[3] = Area.Height - Origin.Y;
            YI[1] = YI[0] + (Edges.Y * EdgeScale); YI[2] = YI[3] - (Edges.Height * EdgeScale);

            float[] XU = new float[4];
            XU[0] = 0; XU[3] = 1;
            // For a 32x32 texture the same edges give XU and YU of 0, 0.25, 0.75, 1, so the border
            // texels map onto the scaled borders.
            XU[1] = XU[0] + (Edges.X / (float)Texture.Width); XU[2] = XU[3] - (Edges.Width / (float)Texture.Width);

            float[] YU = new float[4];
            YU[0] = 0; YU[3] = 1;
            YU[1] = YU[0] + (Edges.Y / (float)Texture.Height); YU[2] = YU[3] - (Edges.Height / (float)Texture.Height);            
            
            VertexPositionColorTexture Vertex = new VertexPositionColorTexture();
            
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    // Cells with zero or negative width or height are skipped, as when the borders
                    // meet or cross in a small Area; VertexCount then stays below 36.
                    if (XI[x + 1] > XI[x] && YI[y + 1] > YI[y])
                    {
                        DrawCall.VertexCount += 4;

                        // Corner order per cell is top-left, bottom-left, top-right, bottom-right,
                        // which _DrawDrawList draws as its own two-triangle strip.
                        Vertex.Position = MathHelper.RotatePoint(new Vector3(XI[x], YI[y], Depth), Rotation);
                        Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY; 
                        Vertex.Color = Color; 
                        Vertex.TextureCoordinate.X = XU[x]; Vertex.TextureCoordinate.Y = YU[y]; 
                        _VertexList.Add(Vertex);

                        Vertex.Position = MathHelper.RotatePoint(new Vector3(XI[x], YI[y + 1], Depth), Rotation);
                        Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY;
                        Vertex.Color = Color; 
                        Vertex.TextureCoordinate.X = XU[x]; Vertex.TextureCoordinate.Y = YU[y + 1];
                        _VertexList.Add(Vertex);

                        Vertex.Position = MathHelper.RotatePoint(new Vector3(XI[x + 1], YI[y], Depth), Rotation);
                        Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY;
                        Vertex.Color = Color; 
                        Vertex.TextureCoordinate.X = XU[x + 1]; Vertex.TextureCoordinate.Y = YU[y];
                        _VertexList.Add(Vertex);

                        Vertex.Position = MathHelper.RotatePoint(new Vector3(XI[x + 1], YI[y + 1], Depth), Rotation);
                        Vertex.Position.X += OffsetX; Vertex.Position.Y += OffsetY;
                        Vertex.Color = Color; 
                        Vertex.TextureCoordinate.X = XU[x + 1]; Vertex.TextureCoordinate.Y = YU[y + 1];
                        _VertexList.Add(Vertex);
                    }

                }
            }



            // Added only after the loop because SDrawCall is a struct: the list stores a copy, so
            // adding it earlier would keep a VertexCount of 0.
            if (BlendMode != EBlendMode.Hud)
                _DrawCallList.Add(DrawCall);
            else
                _DrawCallListHud.Add(DrawCall);
        }
       
        /// <summary>
        /// Queues text without vertices: the string rides in Instance, and Position, Rotation,
        /// Origin and Scale are applied at draw time by SpriteBatch after the world-to-screen
        /// transform. Strings are never culled.
        /// </summary>
        static public void AddString(EBlendMode BlendMode, SpriteFont Font, string String, Vector2 Position, Color Color, float Rotation, Vector2 Origin, float Scale, float Depth)
        {            
            SDrawCall DrawCall = new SDrawCall();            
            DrawCall.Depth = Depth;
            DrawCall.BlendMode = BlendMode;
            DrawCall.Type = SDrawCall.EType.String;
            DrawCall.Texture = null;
            DrawCall.Font = Font;
            DrawCall.Instance = String;          
            DrawCall.Position = Position;
            DrawCall.Origin = Origin;
            DrawCall.Rotation = Rotation;
            DrawCall.Scale = Scale;
            DrawCall.Color = Color;
            DrawCall.VertexStart = 0;
            DrawCall.VertexCount = 0;   

            if (BlendMode != EBlendMode.Hud)
                _DrawCallList.Add(DrawCall);
            else
                _DrawCallListHud.Add(DrawCall);
        }

        /// <summary>
        /// Queues a particle system drawn from its own VertexArray, four vertices per particle;
        /// VertexStart is recorded but nothing is added to _VertexList. Depth comes from
        /// DepthFloat, and the BlendMode argument only picks the list and pass.
        /// </summary>
        static public void AddParticle(EBlendMode BlendMode, FXParticle Particle)
        {
            if (Particle.VertexArray == null) return;

            SDrawCall DrawCall = new SDrawCall();
            DrawCall.Depth = Particle.DepthFloat;
            DrawCall.BlendMode = BlendMode;
            DrawCall.Type = SDrawCall.EType.Particle;
            DrawCall.Texture = null;
            DrawCall.Font = null;
            DrawCall.Instance = Particle;
            DrawCall.Position = Vector2.Zero;
            DrawCall.Origin = Vector2.Zero;
            DrawCall.Rotation = 0;
            DrawCall.Scale = 0;
            DrawCall.Color = Color.White;
            DrawCall.VertexStart = _VertexList.Count;
            DrawCall.VertexCount = Particle.ParticleCount * 4;   

            if (BlendMode != EBlendMode.Hud)
                _DrawCallList.Add(DrawCall);
            else
                _DrawCallListHud.Add(DrawCall);
        }

        /// <summary>
        /// Queues a ribbon drawn from its own array as one strip; ribbons with fewer than four
        /// vertices are ignored, and drawing starts at the ribbon's own VertexStart.
        /// </summary>
        static public void AddRibbon(EBlendMode BlendMode, FXRibbon Ribbon)
        {            
            if (Ribbon.VertexCount < 4) return;

            SDrawCall DrawCall = new SDrawCall();
            DrawCall.Depth = Ribbon.DepthFloat;
            DrawCall.BlendMode = BlendMode;
            DrawCall.Type = SDrawCall.EType.Ribbon;
            DrawCall.Texture = null;
            DrawCall.Font = null;
            DrawCall.Instance = Ribbon;
            DrawCall.Position = Vector2.Zero;
            DrawCall.Origin = Vector2.Zero;
            DrawCall.Rotation = 0;
            DrawCall.Scale = 0;
            DrawCall.Color = Color.White;
            DrawCall.VertexStart = _VertexList.Count;
            DrawCall.VertexCount = Ribbon.VertexCount;   

            if (BlendMode != EBlendMode.Hud)
                _DrawCallList.Add(DrawCall);
            else
                _DrawCallListHud.Add(DrawCall);
        }

        /// <summary>
        /// Lights last only until ClearDrawLists and are not drawn in user-interface scenes.
        /// </summary>
        static public void AddLight(FXLight Light)
        {                                    
            _LightList.Add(Light);
        }

        /// <summary>
        /// Endpoints are world positions at Z 1; EndScene moves them to screen space.
        /// </summary>
        static public void AddLine(Vector2 A, Vector2 B, Color Color)
        {            
            _LineVertexList.Add(new VertexPositionColor(new Vector3(A.X, A.Y, 1), Color));
            _LineVertexList.Add(new VertexPositionColor(new Vector3(B.X, B.Y, 1), Color));
        }

        /// <summary>
        /// The color runs from ColorA at A to ColorB at B along the segment.
        /// </summary>
        static public void AddLine(Vector2 A, Vector2 B, Color ColorA, Color ColorB)
        {
            _LineVertexList.Add(new VertexPositionColor(new Vector3(A.X, A.Y, 1), ColorA));
            _LineVertexList.Add(new VertexPositionColor(new Vector3(B.X, B.Y, 1), ColorB));
        }

        /// <summary>
        /// Four separate segments, eight vertices, outlining the rectangle in world space.
        /// </summary>
        static public void AddRectangle(Rectangle Rectangle, Color Color)
        {
            AddLine(new Vector2(Rectangle.Left, Rectangle.Top), new Vector2(Rectangle.Right, Rectangle.Top), Color);
            AddLine(new Vector2(Rectangle.Left, Rectangle.Bottom), new Vector2(Rectangle.Right, Rectangle.Bottom), Color);
            AddLine(new Vector2(Rectangle.Left, Rectangle.Top), new Vector2(Rectangle.Left, Rectangle.Bottom), Color);
            AddLine(new Vector2(Rectangle.Right, Rectangle.Top), new Vector2(Rectangle.Right, Rectangle.Bottom), Color);
        }

        /// <summary>
        /// All three vertices share Color, Z 0 and texture coordinate (0,0), since masks are drawn
        /// with the one-pixel texture.
        /// </summary>
        static public void AddMaskTriangle(Vector2 A, Vector2 B, Vector2 C, Color Color)
        {
            VertexPositionColorTexture V = new VertexPositionColorTexture();
            V.Position.X = A.X; V.Position.Y = A.Y; V.Position.Z = 0; V.Color = Color; V.TextureCoordinate.X = 0; V.TextureCoordinate.Y = 0;
            _MaskTriangleList.Add(V);
            V.Position.X = B.X; V.Position.Y = B.Y;
            _MaskTriangleList.Add(V);
            V.Position.X = C.X; V.Position.Y = C.Y;
            _MaskTriangleList.Add(V);
        }


        /// <summary>
        /// Two triangles, TL-BL-TR and BL-TR-BR, cover the box.
        /// </summary>
        static public void AddMaskBox(Rectangle Area, Color Color)
        {
            Vector2 TL, BL, TR, BR;
            TL.X = Area.Left; TL.Y = Area.Top;
            BL.X = Area.Left; BL.Y = Area.Bottom;
            TR.X = Area.Right; TR.Y = Area.Top;
            BR.X = Area.Right; BR.Y = Area.Bottom;

            AddMaskTriangle(TL, BL, TR, Color);
            AddMaskTriangle(BL, TR, BR, Color);                        
        }

        // This is used as an entry point for going through our lists.
        static private void _DrawDrawList(List<SDrawCall> DrawCallList, bool DoSet, bool DoMix, bool DoAdd, bool DoRefract)
        {

            // Recomputed from the clamped scene size for the shader parameters set below.
            Vector2 ScreenResolutionInverse = new Vector2(1.0f / _Width, 1.0f / _Height);
            Vector2 HalfPixel = ScreenResolutionInverse * 0.5f;
                                            
            // State starts as alpha blending with the default depth state, replacing whatever
            // depth state the caller set; _SetBlendMode changes both when a call's mode differs.
            EBlendMode LastBlendMode = EBlendMode.Mix;
            _GraphicsDevice.BlendState = BlendState.AlphaBlend;
            _GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                       
            Texture2D LastTexture = null;           
            // Starting as true forces the effect setup below on the first non-string call, and the
            // flag is raised again after every string, because SpriteBatch replaces the effect and
            // render states.
            bool LastStreamWasText = true;

            // Walks the ascending sort from the end, so the largest depth key is drawn first and
            // the smallest last.
            for (int i = DrawCallList.Count - 1; i >= 0; i--)
            {
                SDrawCall DrawCall = DrawCallList[i];
                
                // Mix and Hud share the DoMix flag, while Set, Add and Refract each have their
                // own.
                if (((DrawCall.BlendMode == EBlendMode.Mix || DrawCall.BlendMode == EBlendMode.Hud) && !DoMix) || (DrawCall.BlendMode == EBlendMode.Set && !DoSet) || (DrawCall.BlendMode == EBlendMode.Add && !DoAdd) || (DrawCall.BlendMode == EBlendMode.Refract && !DoRefract))
                {
                    continue;
                }
            
               
                if (DrawCall.BlendMode == EBlendMode.Refract)  
                {
                    // Color2 carries the call's color to the refraction shader.
                    _SceneEffect.Parameters["Color2"].SetValue(DrawCall.Color.ToVector4());                    
                }
                
                // Using custom serialization, we only need to manage state transitions relative to our execution.                
                if (LastStreamWasText == true && DrawCall.Type != SDrawCall.EType.String)
                {
                    LastStreamWasText = false;                                                       
                                        
                    _GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    LastBlendMode = EBlendMode.Mix;
                    LastTexture = null;                    
                    _GraphicsDevice.Textures[0] =  null;

                    // The refraction pass uses SpriteRefract; every other pass uses Sprite.
                    _SceneEffect.CurrentTechnique = _SceneEffect.Techniques[!DoRefract ? "Sprite" : "SpriteRefract"];
                    
                    _SceneEffect.Parameters["CameraPosition"].SetValue(_CameraPosition);
                    _SceneEffect.Parameters["CameraRotation"].SetValue(_CameraRotation);
                    _SceneEffect.Parameters["CameraScale"].SetValue(_CameraScale);
                    _SceneEffect.Parameters["ScreenResolutionInverse"].SetValue(ScreenResolutionInverse);
                    _SceneEffect.Parameters["HalfPixel"].SetValue(HalfPixel);

                    _SceneEffect.CurrentTechnique.Passes[0].Apply();

                    // Rebound here because SpriteBatch draws from its own vertices, not from
                    // _VertexBuffer.
                    _GraphicsDevice.SetVertexBuffer(_VertexBuffer);
                }

                // Effect parameter changes take hold only when a pass is applied, so Apply follows
                // each Color2 change.
                if (DrawCall.BlendMode == EBlendMode.Refract)   // Always Reset per-draw call.
                {
                    _SceneEffect.Parameters["Color2"].SetValue(DrawCall.Color.ToVector4());     
                    _SceneEffect.CurrentTechnique.Passes[0].Apply();
                }

                if (DrawCall.Type == SDrawCall.EType.Sprite)
                {
                    _GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

                    // Blend state and texture change only when they differ from the previous call,
                    // so neighbouring calls sharing both draw with no state change.
                    if (DrawCall.BlendMode != LastBlendMode)
                    {
                        LastBlendMode = DrawCall.BlendMode;                        
                        _SetBlendMode(LastBlendMode);                        
                    }                                                                        
                    
                    if (DrawCall.Texture != LastTexture)
                    {
                        LastTexture = DrawCall.Texture;                       
                        _GraphicsDevice.Textures[0] = LastTexture;
                    }
                    
                    // VertexCount 4 gives 2 triangles starting at this call's first vertex in
                    // _VertexBuffer.
                    _GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, DrawCall.VertexStart, DrawCall.VertexCount - 2);                              
                }
                else if (DrawCall.Type == SDrawCall.EType.String)
                {
                    _GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

                    // String blending maps Add to additive and Set to opaque; any other mode uses
                    // alpha blending.
                    BlendState State = BlendState.AlphaBlend;
                    if (DrawCall.BlendMode == EBlendMode.Add)
                    {
                        State = BlendState.Additive;
                    }
                    else if (DrawCall.BlendMode == EBlendMode.Set)
                    {
                        State = BlendState.Opaque;
                    }
                    
                    // Recorded for the following calls; once LastStreamWasText is true the setup
                    // branch resets both anyway.
                    LastBlendMode = DrawCall.BlendMode;
                    LastTexture = null;                   
                   
                    // Text is placed on the CPU: screen position from the camera transform,
                    // rotation plus camera roll, scale times camera zoom.
                    Vector2 Position = _TransformPointFromWorldToCamera(DrawCall.Position);
                    float Rotation = DrawCall.Rotation + _CameraRotation;
                    float Scale = DrawCall.Scale * _CameraScale;

                    // Immediate mode with Begin and End around each string draws it at its own
                    // point in the depth order.
                    _SpriteBatch.Begin(SpriteSortMode.Immediate, State);
                    _SpriteBatch.DrawString(DrawCall.Font, DrawCall.Instance as string, Position, DrawCall.Color, Rotation, DrawCall.Origin, Scale, SpriteEffects.None, DrawCall.Depth);
                    _SpriteBatch.End();

                    // SpriteBatch sets its own rasterizer state, so culling is turned off again
                    // for the quads that follow.
                    _GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                    LastStreamWasText = true;
                }                
                else if (DrawCall.Type == SDrawCall.EType.Particle)
                {
                    _GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

                    FXParticle Particle = (FXParticle)DrawCall.Instance;

                    if (Particle.BlendMode != LastBlendMode)
                    {
                        LastBlendMode = Particle.BlendMode;                        
                        _SetBlendMode(LastBlendMode);
                    }
                    
                    if (Particle.Texture != LastTexture)
                    {
                        LastTexture = Particle.Texture;                       
                        _GraphicsDevice.Textures[0] = LastTexture;
                    }

                    // Each particle is drawn as its own four-vertex strip, so separate particles
                    // are not joined by extra triangles.
                    for (int p = 0; p < Particle.ParticleCount; p++)
                    {
                        _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, Particle.VertexArray, p * 4, 2);
                    }

                    // Restore vertex buffer in line with draw calls above.
                    _GraphicsDevice.SetVertexBuffer(_VertexBuffer);
                }
                else if (DrawCall.Type == SDrawCall.EType.Ribbon)
                {
                    // Wrap addressing lets ribbon texture coordinates run past 1 and repeat.
                    _GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

                    FXRibbon Ribbon = (FXRibbon)DrawCall.Instance;

                    if (Ribbon.BlendMode != LastBlendMode)
                    {
                        LastBlendMode = Ribbon.BlendMode;                        
                        _SetBlendMode(LastBlendMode);
                    }

                    if (Ribbon.Texture != LastTexture)
                    {
                        LastTexture = Ribbon.Texture;
                        _GraphicsDevice.Textures[0] = LastTexture;
                    }

                    // Draws VertexCount-2 triangles from the ribbon's own VertexStart, not the one
                    // recorded in the draw call.
                    _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, Ribbon.VertexArray, Ribbon.VertexStart, Ribbon.VertexCount - 2);

                    // Restore vertex buffer in line with draw calls above.
                    _GraphicsDevice.SetVertexBuffer(_VertexBuffer);
                }
                
                else if (DrawCall.Type == SDrawCall.EType.NinePatch)
                {
                    _GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

                    if (DrawCall.BlendMode != LastBlendMode)
                    {
                        LastBlendMode = DrawCall.BlendMode;                        
                        _SetBlendMode(LastBlendMode);                        
                    }

                    if (DrawCall.Texture != LastTexture)
                    {
                        LastTexture = DrawCall.Texture;
                        _GraphicsDevice.Textures[0] = LastTexture;
                    }

                    // Each cell is drawn as a separate strip: a full nine-cell patch makes 9 calls
                    // of 2 triangles.
                    int Count = DrawCall.VertexCount / 4;
                    for (int t = 0; t < Count; t++)
                    {
                        _GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, DrawCall.VertexStart + (t * 4), 2);
                    }
                }
            }            

            // Unbinds slot 0 before the caller switches render targets.
            _GraphicsDevice.Textures[0] = null;
        }

        /// <summary>
        /// Renders everything queued since BeginScene and ends by clearing the lists, so it is
        /// called once per BeginScene.
        /// </summary>
        static public void EndScene()
        {
            // Write all Vertices to GPU
            if (_VertexList.Count > 0)
            {
                // Example: 3000 vertices with no buffer yet start at 1024 and double to 2048, then
                // 4096.
                int Size = 1024;    // Default starting size.

                // Grow VB as needed, don't shrink.
                if (_VertexBuffer != null)
                {
                    Size = _VertexBuffer.VertexCount;
                }
                // The buffer is recreated only when too small, so a large frame leaves a large
                // buffer for later ones.
                if (Size < _VertexList.Count || _VertexBuffer == null)
                {
                    while (Size < _VertexList.Count)
                    {
                        Size *= 2;
                    }
                    
                    if (_VertexBuffer != null)
                    {
                        _VertexBuffer.Dispose();
                    }
                    _VertexBuffer = new VertexBuffer(_GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, Size, BufferUsage.WriteOnly);
                }
                // Uploads from index 0, matching the VertexStart values taken from
                // _VertexList.Count; with no vertices the upload is skipped.
                _VertexBuffer.SetData(_VertexList.ToArray(), 0, _VertexList.Count);
            }

            // Sort draw lists.                       
            _DrawCallList.Sort(CompareByDepth);
            _DrawCallListHud.Sort(CompareByDepth);
                        
            // The same values _DrawDrawList computes, needed here for the light, mask and
            // post-process passes.
            Vector2 ScreenResolutionInverse = new Vector2(1.0f / _Width, 1.0f / _Height);
            Vector2 HalfPixel = ScreenResolutionInverse * 0.5f;

            // Sampler 0 reads the call's texture, 1 the scene copy for refraction, 2 the light
            // buffer with point sampling.
            _GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            _GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
            _GraphicsDevice.SamplerStates[2] = SamplerState.PointClamp;

            // Culling is off so quads draw regardless of winding after rotation or flipping.
            _GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // User interface does not render to an offsurface, does not accept light or post effects           
            if (_UserInterface)
            {
                // Full white ambient light, since no light buffer is built on this path.
                _SceneEffect.Parameters["AmbientLight"].SetValue(new Vector3(1, 1, 1));
                _GraphicsDevice.SetRenderTarget(null);
                // The back buffer keeps its depth between frames, so it is cleared for the depth test.
                _GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
                _GraphicsDevice.DepthStencilState = _DepthStencilState_LessEqual;
                // Only the main list is drawn, with Set, Mix and Add; refraction, masks, lights
                // and Hud-list calls queued for this frame are dropped by ClearDrawLists.
                _DrawDrawList(_DrawCallList, true, true, true, false);

            }
            else
            {
                                                              
                // Step one: accumulate the lights into _RTLight additively, with depth testing
                // off.
                _GraphicsDevice.SetRenderTarget(_RTLight);
                _GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1, 0);

                _GraphicsDevice.BlendState = BlendState.Additive;
                _GraphicsDevice.DepthStencilState = DepthStencilState.None;
                
                _SceneEffect.Parameters["CameraPosition"].SetValue(_CameraPosition);
                _SceneEffect.Parameters["CameraRotation"].SetValue(_CameraRotation);
                _SceneEffect.Parameters["CameraScale"].SetValue(_CameraScale);
                _SceneEffect.Parameters["HalfPixel"].SetValue(HalfPixel);                
                
                for(int l = 0; l < _LightList.Count; l++)
                {
                    FXLight Light = _LightList[l];
                    
                    // Packs RGB with the current energy in W; the second vector carries hardness
                    // and current range in Z and W, with X and Y left 0.
                    Vector4 LightColorEnergy = new Vector4(Light.Color.X, Light.Color.Y, Light.Color.Z, Light.CurrentEnergy);
                    Vector4 LightPositionRange = new Vector4(0, 0, Light.Hardness, Light.CurrentRange);

                    // Lights of any type other than Point or Spot are skipped; each drawn light
                    // uses the first two triangles of its own vertex array.
                    if (Light.Type == ELightType.Point)
                    {
                        _SceneEffect.CurrentTechnique = _SceneEffect.Techniques["PointLight"];
                        _SceneEffect.Parameters["ScreenResolutionInverse"].SetValue(ScreenResolutionInverse);                        
                        _SceneEffect.Parameters["LightColorEnergy"].SetValue(LightColorEnergy);
                        _SceneEffect.Parameters["LightPositionRange"].SetValue(LightPositionRange);

                        _SceneEffect.CurrentTechnique.Passes[0].Apply();
                        _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, Light.VertexArray, 0, 2);                        
                    }
                    else if (Light.Type == ELightType.Spot)
                    {
                        _SceneEffect.CurrentTechnique = _SceneEffect.Techniques["SpotLight"];
                        _SceneEffect.Parameters["ScreenResolutionInverse"].SetValue(ScreenResolutionInverse);
                        _SceneEffect.Parameters["LightColorEnergy"].SetValue(LightColorEnergy);
                        _SceneEffect.Parameters["LightPositionRange"].SetValue(LightPositionRange);

                        _SceneEffect.CurrentTechnique.Passes[0].Apply();
                        _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, Light.VertexArray, 0, 2);
                    }
                }

                _SceneEffect.Parameters["AmbientLight"].SetValue(new Vector3(1, 1, 1));
                
                // Step two: draw Set, Mix and Add calls into _RT1 after clearing color and depth,
                // with the light buffer readable from slot 2.
                _GraphicsDevice.SetRenderTarget(_RT1);
                _GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.FromNonPremultiplied(40, 40, 40, 255), 1, 0);
                _GraphicsDevice.Viewport = new Viewport(0, 0, _Width, _Height);
                _GraphicsDevice.DepthStencilState = DepthStencilState.Default;                
                _GraphicsDevice.Textures[2] = _RTLight;

                _DrawDrawList(_DrawCallList, true, true, true, false);
                
                _GraphicsDevice.Textures[2] = null;
                // Step three: copy _RT1 into _RT2 so refracting calls can sample the scene drawn
                // so far while drawing back into _RT1.
                _GraphicsDevice.SetRenderTarget(_RT2);
                _GraphicsDevice.Viewport = new Viewport(0, 0, _Width, _Height);                
                _GraphicsDevice.DepthStencilState = DepthStencilState.None;
                _GraphicsDevice.BlendState = BlendState.Opaque;

                // Seed the diffuse copy over the destination normal color.
                _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["Copy"];
                _PostProcessEffect.CurrentTechnique.Passes[0].Apply();
                _GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                _GraphicsDevice.Textures[0] = _RT1;
                _GraphicsDevice.Textures[2] = _RTLight;
                _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _Quad, 0, 2);
                _GraphicsDevice.Textures[0] = null;                
                _GraphicsDevice.Textures[2] = null;
                
                // Step four: return to _RT1, which kept its contents through PreserveContents, and
                // draw only Refract calls with the scene copy in slot 1 and the lights in slot 2.
                _GraphicsDevice.SetRenderTarget(_RT1);
                _GraphicsDevice.Viewport = new Viewport(0, 0, _Width, _Height);                
                _GraphicsDevice.DepthStencilState = _DepthStencilState_LessEqual;
                        
                _GraphicsDevice.Textures[1] = _RT2;
                _GraphicsDevice.Textures[2] = _RTLight;
                _DrawDrawList(_DrawCallList, false, false, false, true);
                _GraphicsDevice.Textures[1] = null;
                _GraphicsDevice.Textures[2] = null;

                _GraphicsDevice.BlendState = BlendState.Opaque;

                // We render our masks here to the "Front" buffer (scene buffer)
                if (_MaskTriangleList.Count > 0)
                {
                    // Step five: masks use the Sprite technique with the camera parameters, so
                    // their vertices are world coordinates.
                    _SceneEffect.CurrentTechnique = _SceneEffect.Techniques["Sprite"];
                    _SceneEffect.Parameters["CameraPosition"].SetValue(_CameraPosition);
                    _SceneEffect.Parameters["CameraRotation"].SetValue(_CameraRotation);
                    _SceneEffect.Parameters["CameraScale"].SetValue(_CameraScale);
                    _SceneEffect.Parameters["ScreenResolutionInverse"].SetValue(ScreenResolutionInverse);

                    _SceneEffect.CurrentTechnique.Passes[0].Apply();
                    _GraphicsDevice.Textures[0] = _Pixel;
                    
                    VertexPositionColorTexture[] Array = _MaskTriangleList.ToArray();
                    // A triangle list: the six entries from one AddMaskBox give 2 triangles.
                    _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, Array, 0, Array.Length / 3);
                    _GraphicsDevice.Textures[0] = null;
                }
                
                // Step six: the HUD list is drawn last into _RT1; calls in Hud mode get no depth
                // test through _SetBlendMode.
                _DrawDrawList(_DrawCallListHud, true, true, true, false);                

                // Step seven: copy the finished _RT1 into _RT2, this time with linear sampling.
                _GraphicsDevice.SetRenderTarget(_RT2);
                _GraphicsDevice.Viewport = new Viewport(0, 0, _Width, _Height);         
                _GraphicsDevice.DepthStencilState = DepthStencilState.None;
                _GraphicsDevice.BlendState = BlendState.Opaque;

                // Seed the diffuse copy over the destination normal color.
                _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["Copy"];
                _PostProcessEffect.CurrentTechnique.Passes[0].Apply();
                _GraphicsDevice.Textures[0] = _RT1;
                _GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _Quad, 0, 2);
                _GraphicsDevice.Textures[0] = null;

                // Used to capture our "before" image for transition fx.
                if (_RenderTransitionSource)
                {
                    // Cleared first so the capture runs only on the first non-interface frame
                    // after BeginTransition.
                    _RenderTransitionSource = false;
                    
                    _GraphicsDevice.SetRenderTarget(_TransitionSource);
                    _GraphicsDevice.Viewport = new Viewport(0, 0, _Width, _Height);
                    _GraphicsDevice.BlendState = BlendState.Opaque;
                    _GraphicsDevice.DepthStencilState = DepthStencilState.None;
                    _PostProcessEffect.Parameters["Contrast"].SetValue(_PostContrast);
                    _PostProcessEffect.Parameters["Brightness"].SetValue(_PostBrightness);
                    _PostProcessEffect.Parameters["Power"].SetValue(_PostPower);
                    _PostProcessEffect.Parameters["Highlights"].SetValue(_PostHighlights);
                    _PostProcessEffect.Parameters["Shadows"].SetValue(_PostShadows);
                    _PostProcessEffect.Parameters["Tone"].SetValue(_PostTone);
                    // The capture always uses the plain PostProcess technique with weight 1,
                    // whatever transition is pending.
                    _PostProcessEffect.Parameters["TransitionWeight"].SetValue(1f);
                    _PostProcessEffect.Parameters["ScreenResolutionInverse"].SetValue(ScreenResolutionInverse);
                    _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["PostProcess"];
                    _PostProcessEffect.CurrentTechnique.Passes[0].Apply();
                    _GraphicsDevice.Textures[0] = _RT1;
                    _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _Quad, 0, 2);
                    _GraphicsDevice.Textures[0] = null;                                        
                }

                // Step eight: post-process _RT1 onto the back buffer, with _TransitionPercent as
                // the weight and the captured source in slot 3.
                _GraphicsDevice.SetRenderTarget(null);
                _GraphicsDevice.Viewport = new Viewport(0, 0, _Width, _Height);                
                _GraphicsDevice.BlendState = BlendState.Opaque;
                _GraphicsDevice.DepthStencilState = DepthStencilState.None;
                _PostProcessEffect.Parameters["Contrast"].SetValue(_PostContrast);
                _PostProcessEffect.Parameters["Brightness"].SetValue(_PostBrightness);
                _PostProcessEffect.Parameters["Power"].SetValue(_PostPower);
                _PostProcessEffect.Parameters["Highlights"].SetValue(_PostHighlights);
                _PostProcessEffect.Parameters["Shadows"].SetValue(_PostShadows);
                _PostProcessEffect.Parameters["Tone"].SetValue(_PostTone);
                _PostProcessEffect.Parameters["TransitionWeight"].SetValue(_TransitionPercent);
                _PostProcessEffect.Parameters["ScreenResolutionInverse"].SetValue(ScreenResolutionInverse);

                // An ETransition value with no case here leaves whichever technique was last
                // current.
                switch (_TransitionType)
                {
                    case ETransition.None:
                         _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["PostProcess"];
                        break;

                    case ETransition.CrossFade:
                        _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["PostProcess_CrossFade"];
                        break;

                    case ETransition.Fade:
                        _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["PostProcess_Fade"];
                        break;

                    case ETransition.WipeLtoR:
                        _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["PostProcess_WipeLtoR"];
                        break;

                    case ETransition.WipeRtoL:
                        _PostProcessEffect.CurrentTechnique = _PostProcessEffect.Techniques["PostProcess_WipeRtoL"];
                        break;
                }
                
                _PostProcessEffect.CurrentTechnique.Passes[0].Apply();
                _GraphicsDevice.Textures[0] = _RT1;
                _GraphicsDevice.Textures[3] = _TransitionSource;
                _GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                _GraphicsDevice.SamplerStates[3] = SamplerState.PointClamp;
                _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _Quad, 0, 2);
                _GraphicsDevice.Textures[0] = null;
                _GraphicsDevice.Textures[3] = null;
            }

            // Debug lines draw last, onto the back buffer, on both paths.
            if (_LineVertexList.Count > 0)
            {
                _LineEffect.World = Matrix.Identity;
                // Looking from Z -5 toward the origin with Y up gives a view that mirrors X (M11
                // is -1); setting M11 to 1 undoes that and leaves Y unchanged.
                Matrix View = Matrix.CreateLookAt(new Vector3(0, 0, -5f), Vector3.Zero, Vector3.Up);
                View.M11 = 1;
                _LineEffect.View = View;
                // Top 0 and bottom at the screen height make Y grow downward in pixels over
                // Globals.ScreenResolution rather than the clamped scene size; a vertex at Z 1
                // with camera scale 1 sits 6 units in front of the camera, inside the 0.1 to 100
                // range.
                _LineEffect.Projection = Matrix.CreateOrthographicOffCenter(0, Globals.ScreenResolution.X, Globals.ScreenResolution.Y, 0, 0.1f, 100f);
                _LineEffect.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                _LineEffect.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                _LineEffect.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                _LineEffect.VertexColorEnabled = true;
                _LineEffect.CurrentTechnique.Passes[0].Apply();
                VertexPositionColor[] Array = _LineVertexList.ToArray();

                for (int i = 0; i < Array.Length; i++)
                {
                    // Transformed on the CPU because this effect knows nothing of the scene
                    // camera; the Z is multiplied by the camera scale too.
                    Array[i].Position = _TransformPointFromWorldToCamera(Array[i].Position);
                }

                _LineEffect.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, Array, 0, Array.Length / 2);
            }
            
            
            // Empties the per-frame lists; render targets, the vertex buffer and transition state
            // carry over to the next frame.
            ClearDrawLists();
        }

        /// <summary>
        /// Discards every queued draw call, vertex, light, line and mask triangle; EndScene calls
        /// it, and calling it alone drops a frame's queue without drawing anything.
        /// </summary>
        static public void ClearDrawLists()
        {             
            _LightList.Clear();
            _VertexList.Clear();
            _DrawCallList.Clear();
            _DrawCallListHud.Clear();
            _LineVertexList.Clear();
            _MaskTriangleList.Clear();         
        }
            
        /// <summary>
        /// Maps a blend mode to device state: Mix and Add blend while testing depth without
        /// writing, Set and Refract draw opaque and write depth, and Hud alpha-blends with no depth
        /// test. Any other value leaves the state unchanged.
        /// </summary>
        static private void _SetBlendMode(EBlendMode BlendMode)
        {            
            if (BlendMode == EBlendMode.Mix)
            {
                _GraphicsDevice.BlendState = BlendState.AlphaBlend;
                _GraphicsDevice.DepthStencilState = _DepthStencilState_LessEqual_WriteDisabled;
            }
            else if (BlendMode == EBlendMode.Add)
            {
                _GraphicsDevice.BlendState = BlendState.Additive;
                _GraphicsDevice.DepthStencilState = _DepthStencilState_LessEqual_WriteDisabled;
            }
            else if (BlendMode == EBlendMode.Set || BlendMode == EBlendMode.Refract)
            {
                _GraphicsDevice.BlendState = BlendState.Opaque;
                _GraphicsDevice.DepthStencilState = _DepthStencilState_LessEqual;
            }
            else if (BlendMode == EBlendMode.Hud)
            {
                _GraphicsDevice.BlendState = BlendState.AlphaBlend;
                _GraphicsDevice.DepthStencilState = DepthStencilState.None;
            }
        }

        /// <summary>
        /// Draws a full-texture quad at once, at Z 0, using whatever effect and states are already
        /// applied on the device, with no culling or queuing.
        /// </summary>
        static private void _DrawBox(Texture2D Texture, Rectangle Area, Color Color)
        {                                    
            if (Texture == null) return;
            
            float MinX = Area.Left;
            float MinY = Area.Top;
            float MaxX = Area.Right;
            float MaxY = Area.Bottom;
           
            VertexPositionColorTexture[] Quad = new VertexPositionColorTexture[4];
            VertexPositionColorTexture Vertex = new VertexPositionColorTexture();
            
            Vertex.Position = new Vector3(MinX, MinY, 0); Vertex.Color = Color; Vertex.TextureCoordinate.X = 0; Vertex.TextureCoordinate.Y = 0; Quad[0] = Vertex;
            Vertex.Position = new Vector3(MaxX, MinY, 0); Vertex.Color = Color; Vertex.TextureCoordinate.X = 1; Vertex.TextureCoordinate.Y = 0; Quad[1] = Vertex;
            Vertex.Position = new Vector3(MinX, MaxY, 0); Vertex.Color = Color; Vertex.TextureCoordinate.X = 0; Vertex.TextureCoordinate.Y = 1; Quad[2] = Vertex;
            Vertex.Position = new Vector3(MaxX, MaxY, 0); Vertex.Color = Color; Vertex.TextureCoordinate.X = 1; Vertex.TextureCoordinate.Y = 1; Quad[3] = Vertex;
           
            _GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, Quad, 0, 2);

        }
   }
}
