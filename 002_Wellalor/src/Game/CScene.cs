/*
 * Holds one room's game objects and runs its per-frame simulation, collision queries, room
 * changes, music, post-processing, menu selection and serialization. Live objects sit in a linked
 * list, and objects added mid-frame wait in a pending list that is merged at the next Start or
 * Update. A quad tree indexes objects by collision box; the PhysicsGather methods read candidates
 * from it, and the move, sweep, clip, beam and ground tests check those candidates exactly. Update
 * handles a queued room change first (end scripts, save, Clear, Load, Start, player placement),
 * then updates objects, or only scripts and animators while scripts run or the room is paused, and
 * then culls inactive objects. Draw passes the camera, post-process and fade values to SceneDrawer
 * and draws the objects, selector, debug shapes and void masks. Save and Load write and read room
 * properties and storable objects through CPropertyStream, filtered by object layer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Wellalor.Data;
using Wellalor.Game.Behavior;
using Wellalor.Game.Script;
using Wellalor.Game.Weapon;
using Wellalor.Graphics;
using Wellalor.Manager;
using Wellalor.State;

namespace Wellalor.Game
{
    public class CScene
    {
        /// <summary>
        /// Pixels trimmed from each end of a platform's box before the horizontal overlap tests in
        /// TestForGround and checkForPlatformCollision. At 0 the whole platform width counts.
        /// Because the field is static, every scene shares one value.
        /// </summary>
        static int _PlatformEdgeBias = 0;
        /// <summary>
        /// Beam origin that ProcessBeam stores just before sorting its targets. _TargetListSorter
        /// is static and receives only the two characters, so it reads the origin from here. This
        /// value is shared by all scenes and is valid only during that sort.
        /// </summary>
        static Vector2 _RayLocation;

        /// <summary>
        /// Height limit in pixels that ExecuteMove_Character compares against the depth of a
        /// character's bottom below a plain obstructor's top while moving sideways. Depths from 1
        /// to this value take a vertical correction. Larger depths are resolved by stepping the
        /// horizontal move back.
        /// </summary>
        int _StepUpOffset = 30;

        /// <summary>
        /// Polyline of map points. ProcessBeam and the void masks treat it as an upper boundary
        /// line, plus a second copy shifted down by _MapHeight as a lower line. Null means the room
        /// has no such lines. Save writes MapHeight and the node list only when this is non-null.
        /// </summary>
        Vector2[] _MapNodeList;
        /// <summary>
        /// Vertical distance between the upper map line and its lower copy. ProcessBeam and the
        /// void masks add it unchanged. The debug drawing in Draw substitutes the level height when
        /// it is 0.
        /// </summary>
        float _MapHeight = 0;

        /// <summary>
        /// Path of the room file loaded by the last transition in Update, or null after Clear. When
        /// it is non-null, the next transition first saves the scene into the save slot under this
        /// name.
        /// </summary>
        string _CurrentRoom = null;

        /// <summary>
        /// Live objects. Update, Draw and Save walk this list front to back, so insertion order is
        /// also update and draw order.
        /// </summary>
        LinkedList<CGameObject> _GameObjectList = new LinkedList<CGameObject>();
        /// <summary>
        /// Objects queued by AddGameObject, Load and CachePrefab. They join _GameObjectList at
        /// Start, at the next Update, or in Draw while in editor mode. The finder methods search
        /// this list before the live list, so a freshly spawned object can already be found by name
        /// or tag.
        /// </summary>
        List<CGameObject> _AddGameObjectList = new List<CGameObject>();
        /// <summary>
        /// Spatial index of objects by CollisionBoxWorld. Start sizes it to the level and Clear
        /// resets it to a default square. Update's culling removes inactive objects from it, and
        /// UpdateScrollQuadTree reinserts moved objects.
        /// </summary>
        CQuadTree _GameObjectQuadTree = new CQuadTree();

        /// <summary>
        /// Camera used for screen-to-world picking and for the view passed to SceneDrawer. Clear
        /// sets it to null. A room transition takes it from Globals.PlayerCameraGameObject, and
        /// Draw builds a temporary one if it is still null.
        /// </summary>
        BECamera _Camera;
        
        /// <summary>
        /// Copied into the camera's Scale and ScaleDefault by Start, except in editor mode, and
        /// into the camera controller after a room transition.
        /// </summary>
        float _Zoom = 1.0f;
        string _Zone = "None";

        /// <summary>
        /// Offset added to the Location of every root object on each normally updated frame. While
        /// it is nonzero, each of those objects and its children are reinserted into the quad tree
        /// after their update.
        /// </summary>
        Vector2 _SceneVelocity = Vector2.Zero;

        /// <summary>
        /// Multiplies the selector nine-patch colour and alpha in Draw.
        /// </summary>
        float _Opacity = 1; //not in saveables

        /// <summary>
        /// When true, Update moves the highlight from mouse and menu input and calls OnInput on the
        /// highlighted control, and Draw draws the selector. The flag is also passed to
        /// SceneDrawer.BeginScene.
        /// </summary>
        bool _UserInterface;
        /// <summary>
        /// Name of the control that Start highlights. The setter resolves it at once through
        /// FindGameObjectWithName.
        /// </summary>
        string _InitialHighlight = "";
        bool _DrawSelector = false;
        /// <summary>
        /// _SelectorAreaTarget is the goal set by SetSelectorAreaTarget. _SelectorAreaFloats eases
        /// toward it on each _UpdateSelectorArea call, and _SelectorArea is the rounded rectangle
        /// that Draw uses.
        /// </summary>
        Rectangle _SelectorAreaTarget;
        Vector4 _SelectorAreaFloats;
        Rectangle _SelectorArea;
        /// <summary>
        /// Nine-patch texture and its edge rectangle. Start loads both when a ResourceManager
        /// exists.
        /// </summary>
        Texture2D _Texture_ItemSelector;
        Rectangle _Texture_ItemSelector_Edges;
        /// <summary>
        /// The one control whose Highlighted flag the scene has set. The InitialHighlight and
        /// HighlightedUserInterfaceControl setters both clear the old control's flag before setting
        /// the new one.
        /// </summary>
        CGameObject _HighlightedUserInterfaceControl = null;

        /// <summary>
        /// Stored as an integer by Save. Load also accepts it under the key "Direction".
        /// </summary>
        EDirection _LevelDirection = EDirection.East;
        /// <summary>
        /// When true, Draw covers everything outside _LevelSize, and outside the map lines, with
        /// mask shapes.
        /// </summary>
        bool _DrawVoidEnable = false;
        bool _DrawFrustumEnable = false;

        // these need to go in expanded info
        bool _PostEnable = false;
        /// <summary>
        /// These values go to SceneDrawer.BeginScene on every Draw, with contrast multiplied by
        /// _Fade. SetPostProcess animates them through the source and destination fields below.
        /// </summary>
        float _PostContrast = 1;
        float _PostBrightness = 0;
        float _PostPower = 1;
        Vector4 _PostHighlights = Vector4.Zero;
        Vector4 _PostShadows = Vector4.Zero;
        Vector4 _PostTone = Vector4.Zero;

        /// <summary>
        /// Animation state for SetPostProcess. _PostAnimation counts elapsed seconds up to
        /// _PostAnimationDuration. Each Source field holds the value at the call, and each
        /// Destination field holds the requested value.
        /// </summary>
        bool _PostAnimating;
        float _PostAnimation;
        float _PostAnimationDuration;
        float _PostContrastSource;
        float _PostContrastDestination;
        float _PostBrightnessSource;
        float _PostBrightnessDestination;
        float _PostPowerSource;
        float _PostPowerDestination;
        Vector4 _PostHighlightsSource;
        Vector4 _PostHighlightsDestination;
        Vector4 _PostShadowsSource;
        Vector4 _PostShadowsDestination;
        Vector4 _PostToneSource;
        Vector4 _PostToneDestination;

        /// <summary>
        /// Room post brightness before Start adds the player's brightness option.
        /// ForceUpdateBrightness rebuilds _PostBrightness from this value so the option offset is
        /// not added twice.
        /// </summary>
        float _OldPostBrightness = 0f;
             

        /// <summary>
        /// _Fade moves toward _FadeTarget by _FadeSpeed on every Update and scales the contrast
        /// passed to the drawer. SetFade pauses the room until the two values meet.
        /// </summary>
        float _Fade = 1;
        float _FadeTarget = 1;
        float _FadeSpeed = .1f;

        /// <summary>
        /// Running scripts. While this list is not empty, Update skips normal object updates and
        /// runs only these scripts, the animators and the camera.
        /// </summary>
        List<C2Script> _ActiveScriptList = new List<C2Script>();
        /// <summary>
        /// Objects that are still updated while scripts run or the room is paused.
        /// </summary>
        List<CGameObject> _AnimatorList = new List<CGameObject>();

        /// <summary>
        /// A pending room change set by SetNextRoom. Update consumes these values at its start and
        /// resets them after the new room is running.
        /// </summary>
        string _NextRoom = null;
        string _NextSpawnName = null;
        Vector2 _NextSpawnLocation;
        Vector2 _NextSpawnVelocity;
        bool _RebuildMapNetwork = false;
         
        string _LevelName;
        /// <summary>
        /// Room bounds in pixels. They clamp character moves, end ray and beam tests, size the quad
        /// tree and frame the void masks. Both the field initializer and Clear set 0,0,1000,1000.
        /// </summary>
        Rectangle _LevelSize = new Rectangle(0, 0, 1000, 1000);
        float _LevelGravity = 1.5F;
        float _LevelResistance = 1;
        float _LevelAirResistance = 1;
        bool _DoNotPathThrough = false;
        bool _CreditsRoom = false;

        /// <summary>
        /// _CurrentSong plays or fades under _UpdateSong. A non-null _NextSong means a fade-out of
        /// the current song and a switch to the next one is pending.
        /// </summary>
        string _CurrentSong = "";
        float _CurrentSongVolume = 1f;
        float _CurrentSongFadeDuration = 0f;
        string _NextSong = null;
        float _NextSongVolume = 1f;
        float _NextSongFadeDuration = 0.5f;
        /// <summary>
        /// Actual volume last given to MediaPlayer, eased toward the target volume each Update.
        /// </summary>
        float _SongVolume = 0f;   //not in saveables

        /// <summary>
        /// Effects added through AddSoundEffect. They are updated each frame and removed once
        /// IsDone reports true.
        /// </summary>
        List<CSoundEffect> _SoundEffectList = new List<CSoundEffect>();



        /// <summary>
        /// The loaded video and its player. LoadVideo creates the player, and Update starts and
        /// finishes playback by watching its state.
        /// </summary>
        Video MyVideo;
        VideoPlayer MyPlayer;
        Texture2D VideoTexture;

        /// <summary>
        /// While true, Draw draws only the current video frame and skips the scene objects.
        /// </summary>
        [Browsable(false)]
        bool _PlayingVideo = false;
        [Browsable(false)]
        bool _FinishedPlayback = false;

        /// <summary>
        /// Saved and loaded flag. This class only stores it and does not read it.
        /// </summary>
        bool _HideWellalorAndHUD = false;

        /// <summary>
        /// Prefab paths that Start loads into the cache before objects start. Load appends to this
        /// list rather than replacing it.
        /// </summary>
        List<CStringWrapper> _PreloadPrefabList = new List<CStringWrapper>();
        /// <summary>
        /// Raw prefab file bytes keyed by the normalized path from CachePrefab. Each spawn rewinds
        /// the shared stream before loading from it.
        /// </summary>
        Dictionary<string, MemoryStream> _CachedPrefabDictionary = new Dictionary<string, MemoryStream>();
        
        /// <summary>
        /// Appends every object stored in the quad tree cells that Gather returns for the area.
        /// These are candidates, not confirmed overlaps, so callers still test boxes themselves.
        /// Result is not cleared first.
        /// </summary>
        public void PhysicsGatherGameObjects(Rectangle Area, List<CGameObject> Result)
        {
            List<CQuadTree.CCell> ResultCellList = new List<CQuadTree.CCell>();
            _GameObjectQuadTree.Gather(Area, ResultCellList);
            for (int i = 0; i < ResultCellList.Count; i++)
            {
                CQuadTree.CCell Cell = ResultCellList[i];
                for (int j = 0; j < Cell.ValueList.Count; j++)
                {
                    Result.Add((CGameObject)Cell.ValueList[j]);
                }
            }
        }
        /// <summary>
        /// Ray form of the gather. It collects objects from the cells Gather returns for the ray
        /// and appends them to Result without any exact hit test.
        /// </summary>
        public void PhysicsGatherGameObjects(Vector2 RayOrigin, Vector2 RayAxis, List<CGameObject> Result)
        {
            List<CQuadTree.CCell> ResultCellList = new List<CQuadTree.CCell>();
            _GameObjectQuadTree.Gather(RayOrigin, RayAxis, ResultCellList);
            for (int i = 0; i < ResultCellList.Count; i++)
            {
                CQuadTree.CCell Cell = ResultCellList[i];
                for (int j = 0; j < Cell.ValueList.Count; j++)
                {
                    Result.Add((CGameObject)Cell.ValueList[j]);
                }
            }
        }
        /// <summary>
        /// Cone form of the gather. Cells are chosen by the quad tree's cone Gather, and their
        /// objects are appended unchanged.
        /// </summary>
        public void PhysicsGatherGameObjects(Vector2 ConeOrigin, Vector2 ConeAxis, float ConeAngle, List<CGameObject> Result)
        {
            List<CQuadTree.CCell> ResultCellList = new List<CQuadTree.CCell>();
            _GameObjectQuadTree.Gather(ConeOrigin, ConeAxis, ConeAngle, ResultCellList);
            for (int i = 0; i < ResultCellList.Count; i++)
            {
                CQuadTree.CCell Cell = ResultCellList[i];
                for (int j = 0; j < Cell.ValueList.Count; j++)
                {
                    Result.Add((CGameObject)Cell.ValueList[j]);
                }
            }
        }
        /// <summary>
        /// Returns true when the rectangle leaves the level bounds or overlaps the box of any
        /// obstructor. Platforms, characters and non-colliding objects never cause a clip here.
        /// </summary>
        public bool TestForClip(Rectangle Rectangle)
        {
            if (Globals.DrawDebug)
            {
                SceneDrawer.AddRectangle(Rectangle, Color.Aqua);
            }

            // Bounds come first and are inclusive at the edges. With a level right edge of 1000, a
            // rectangle whose Right is 1000 passes and one whose Right is 1001 clips.
            if (Rectangle.Left < _LevelSize.Left ||
                Rectangle.Top < _LevelSize.Top ||
                Rectangle.Right > _LevelSize.Right ||
                Rectangle.Bottom > _LevelSize.Bottom)
            {
                return (true);
            }

            List<CGameObject> ResultList = new List<CGameObject>();
            PhysicsGatherGameObjects(Rectangle, ResultList);
            for (int i = 0; i < ResultList.Count; i++)
            {
                if (ResultList[i].CollisionType == ECollisionType.Obstructor)
                {
                    Rectangle BoxB = ResultList[i].CollisionBoxWorld;
                    // Strict comparisons, so a rectangle that only touches an obstructor's edge
                    // does not clip.
                    if (Rectangle.Right > BoxB.Left &&
                        Rectangle.Bottom > BoxB.Top &&
                        Rectangle.Left < BoxB.Right &&
                        Rectangle.Top < BoxB.Bottom)
                    {
                        return (true);
                    }
                }
            }

            return (false);
        }
        /// <summary>
        /// Returns the distance from CollisionBoxA.Top down to the highest ground surface found
        /// inside the box, or -1 when none is found. For a box starting at a character's feet, that
        /// is the gap to the ground: feet at 200, box 200..210 and a platform surface at 205 give
        /// 5. GroundObject is written when a plain obstructor or a platform qualifies, and is set
        /// to null when the box reaches the level floor.
        /// </summary>
        public float TestForGround(Rectangle CollisionBoxA, bool TryingToDrop, ref CGameObject GroundObject)
        {
            float MinY = -1;

            // A box whose bottom is at or below the level floor treats the floor as ground. With
            // top 200, bottom 210 and floor 205, MinY starts at 5, and any object found later can
            // only lower it.
            if (!(CollisionBoxA.Bottom < _LevelSize.Bottom))
            {
                GroundObject = null;
                MinY = _LevelSize.Bottom - CollisionBoxA.Top;
            }

            if (Globals.DrawDebug)
            {
                //draw collision detection area.
                SceneDrawer.AddRectangle(CollisionBoxA, Color.Cyan);
                SceneDrawer.AddLine(new Vector2(CollisionBoxA.Center.X, CollisionBoxA.Top), new Vector2(CollisionBoxA.Center.X, CollisionBoxA.Bottom), Color.Cyan);
            }

            List<CGameObject> ResultList = new List<CGameObject>();
            PhysicsGatherGameObjects(CollisionBoxA, ResultList);
            for (int i = 0; i < ResultList.Count; i++)
            {
                Rectangle BoxB = ResultList[i].CollisionBoxWorld;
                if (ResultList[i].CollisionType == ECollisionType.None)
                {
                    continue;
                }

                //check for normal types taking into consideration collider
                if (ResultList[i].CollisionType == ECollisionType.Obstructor)
                {
                    if (CollisionBoxA.Right > BoxB.Left && CollisionBoxA.Left < BoxB.Right)
                    {
                        // Vertical overlap is inclusive, so a box whose bottom sits exactly on an
                        // obstructor's top still finds it.
                        if (CollisionBoxA.Bottom >= BoxB.Top && CollisionBoxA.Top <= BoxB.Bottom)
                        {
                            BEPolygonCollider PolygonCollider = ResultList[i].FindBehavior(BEPolygonCollider.TypeCode) as BEPolygonCollider;
                            if (PolygonCollider != null)
                            {
                                CPolygonCollisionResult PolygonCollisionResult = new CPolygonCollisionResult();

                                Vector2 PP;
                                // The probe is one pixel below the middle of the box bottom. Its Y
                                // only matters for the inside test, while UpperBound gives the
                                // surface height at that X.
                                PP.X = (CollisionBoxA.Left + CollisionBoxA.Right) * 0.5f;
                                PP.Y = CollisionBoxA.Bottom + 1;

                                if (PolygonalCollisionDetection(PolygonCollider.ContactPoints, ResultList[i].Location, PP, PolygonCollisionResult))
                                {
                                    // UpperBound is the y of the polygon's topmost edge at the
                                    // probe's X, so this is the distance from the box top to the
                                    // sloped surface. GroundObject is left unchanged on this path.
                                    float NewMinY = PolygonCollisionResult.UpperBound - CollisionBoxA.Top;
                                    if (MinY == -1 || NewMinY < MinY)
                                    {
                                        MinY = NewMinY;
                                    }
                                }
                            }
                            else
                            {
                                GroundObject = ResultList[i];
                                // For a plain obstructor, the ground is its box top.
                                float NewMinY = BoxB.Top - CollisionBoxA.Top;
                                if (MinY == -1 || NewMinY < MinY)
                                {
                                    MinY = NewMinY;
                                }
                            }

                        }
                    }
                }
                else if (ResultList[i].CollisionType == ECollisionType.Platform)
                {
                    if (MathHelper.HasOverlap(CollisionBoxA, BoxB))
                    {
                        BEPlatform Platform = ResultList[i].FindBehavior(BEPlatform.TypeCode) as BEPlatform;

                        float PlatformHeight = Platform.GetHeight(CollisionBoxA.Center.X);
                        // A soft platform is ignored while the character is trying to drop
                        // through. A hard platform counts even then.
                        if (Platform.Hard || !TryingToDrop)
                        {
                            if (Platform.SlopeValue == 0)
                            {
                                // A flat platform needs the box to overlap its width, less the
                                // edge bias on each side.
                                if (CollisionBoxA.Left < BoxB.Right - _PlatformEdgeBias && 
                                    CollisionBoxA.Right > BoxB.Left + _PlatformEdgeBias)
                                {
                                    // The surface height, sampled at the box's centre X, must lie
                                    // within the box's vertical span, inclusive at both ends.
                                    if (CollisionBoxA.Top <= PlatformHeight && CollisionBoxA.Bottom >= PlatformHeight)
                                    {
                                        GroundObject = ResultList[i];
                                        float NewMinY = PlatformHeight - CollisionBoxA.Top;
                                        if (MinY == -1 || NewMinY < MinY)
                                        {
                                            MinY = NewMinY;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A sloped platform counts only when the box centre is within its
                                // width, matching the X where GetHeight was sampled.
                                if (CollisionBoxA.Center.X >= BoxB.Left &&
                                    CollisionBoxA.Center.X <= BoxB.Right)
                                {
                                    if (CollisionBoxA.Top <= PlatformHeight && CollisionBoxA.Bottom >= PlatformHeight)
                                    {
                                        GroundObject = ResultList[i];
                                        float NewMinY = PlatformHeight - CollisionBoxA.Top;
                                        if (MinY == -1 || NewMinY < MinY)
                                        {
                                            MinY = NewMinY;
                                        }
                                    }
                                }
                            }
                        }   
                    }
                }
            }

            return (MinY);
        }
        /// <summary>
        /// Checks below game object for a floor it's close to
        /// If floor it's close, move object to ground
        /// StickDistance is how close (pixels) the ground has to be before it sticks
        /// </summary>
        public bool StickToGround(CGameObject tObject, float StickDistance)
        {
            // Objects with a Parent are never moved by this method. For a root object, the test
            // box starts at the current bottom, is inset one pixel on each side, and is
            // StickDistance tall. For example, a box at left 100, width 20, bottom 300 with
            // StickDistance 5 gives (101, 300, 18, 5).
            if (tObject.Parent != null)
                return false;

            CGameObject GroundObject = null;

            Rectangle TestBox = new Rectangle(
                tObject.CollisionBoxWorld.Left + 1,
                tObject.CollisionBoxWorld.Bottom,
                tObject.CollisionBoxWorld.Width - 2,
                (int)StickDistance);

            // Passing TryToDrop through lets a character that is dropping fall through soft
            // platforms instead of snapping onto them.
            bool TryingToDrop = false;
            BECharacter Character = tObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            if (Character != null)
            {
                TryingToDrop = Character.TryToDrop;
            }

            float MinY = TestForGround(TestBox, TryingToDrop, ref GroundObject);

            // MinY of -1 (nothing found) and 0 (already resting on the ground) both return false
            // without touching OnGround. Ground at y 303 under feet at y 300 gives MinY 3, so the
            // object moves down 3 pixels and OnGround becomes true.
            if (MinY > 0 && MinY <= StickDistance)
            {
                tObject.Location = new Vector2(tObject.Location.X, tObject.Location.Y + MinY);

                if (Character != null)
                {
                    Character.OnGround = true;
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Tries to update location of passed game object
        /// </summary>
        public void ExecuteMove_Character(CGameObject GameObject, bool IgnoreObstructors = false)
        {
            //predefine some stuff
            Vector2 Accel = GameObject.Velocity;
            // Accel is the object's velocity, and AccelMod collects the corrections from
            // obstructors, platforms and bounds. The final displacement is Accel + AccelMod, and
            // GameObject.Velocity itself is never changed here.
            Vector2 AccelMod = Vector2.Zero;
            Rectangle CollisionBoxA = GameObject.CollisionBoxWorld;
            BECharacter Character = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            // Read before any movement, so the stick distance at the end reflects the ground state
            // at the start of the frame.
            Boolean WasOnGround = false;
            Boolean RoomBoundsCollisionEnabled = true;

            //This character script will set this value to off if they can't even begin to possibly collide with any other object
            if (Character != null)
            {
                // Without a character behaviour, the object keeps bounds clamping on and counts as
                // not on ground.
                WasOnGround = Character.OnGround;
                Character.UpdateStairFlag();
                RoomBoundsCollisionEnabled = Character.RoomBoundsCollisionEnabled;
            }

            //Assign the new collision box

            Rectangle ExtrudedCollisionBox = GameObject.GetExtrudedCollisionBox(1, Accel);

            //grab all the possible objects we need to check
            List<CGameObject> ResultList = new List<CGameObject>();
            // Candidates come from the box returned by GetExtrudedCollisionBox(1, Accel). Each one
            // is then tested exactly with checkForCollision at the moved offset.
            PhysicsGatherGameObjects(ExtrudedCollisionBox, ResultList);

            if (Globals.DrawDebug)
            {
                SceneDrawer.AddRectangle(ExtrudedCollisionBox, Color.Yellow * 0.5F);
            }

            //List of colliding objects
            List<CGameObject> CollidedList = new List<CGameObject>();


            //NOTE: For some reason, you cannot check for collision on both platforms and obstructors in the same foreach
            //even though only one of these two has their collision check successful

            //dowork for obstructors
            if (!IgnoreObstructors)
            {
                //check all game objects to resolve their collision
                foreach (CGameObject B in ResultList)
                {

                    //don't check for non colliders
                    if (B.CollisionType != ECollisionType.Platform &&
                        B.CollisionType != ECollisionType.Obstructor &&
                        B.CollisionType != ECollisionType.Character)
                    {
                        continue;
                    }
                    if (GameObject == B)
                    {
                        continue;
                    }

                    Rectangle CollisionBoxB = B.CollisionBoxWorld;

                    #region Obstructor
                    // The test uses the raw Accel without AccelMod. Any character, platform or
                    // obstructor that overlaps at that offset is recorded and later receives
                    // OnCollision, but only obstructors change the move.
                    if (checkForCollision(GameObject, B, Accel))
                    {
                        CollidedList.Add(B);

                        if (B.CollisionType == ECollisionType.Obstructor)
                        {
                            if (GameObject.Velocity.X + AccelMod.X > 0)
                            {
                                BEPolygonCollider Collider = B.FindBehavior(BEPolygonCollider.TypeCode) as BEPolygonCollider;

                                // A plain box obstructor is resolved against the box. One with a
                                // BEPolygonCollider is resolved against its polygon surface
                                // instead.
                                if (Collider == null)
                                {
                                    if (CollisionBoxA.Top < CollisionBoxB.Bottom && CollisionBoxA.Bottom > CollisionBoxB.Top)
                                    {
                                        if (CollisionBoxA.Bottom - CollisionBoxB.Top <= _StepUpOffset && CollisionBoxA.Bottom - CollisionBoxB.Top > 0)
                                            AccelMod.Y += (CollisionBoxA.Bottom - CollisionBoxB.Top);
                                        else
                                        {
                                            // Steps the horizontal correction back one pixel at a
                                            // time until the moved box no longer overlaps or the
                                            // net X move drops below zero. With Accel.X 6 and a
                                            // wall 3 pixels ahead, the offsets tried are 6, 5, 4
                                            // and 3; touching is not an overlap, so the loop stops
                                            // with a net move of 3.
                                            Vector2 AccelMod2 = AccelMod;
                                            while (checkForCollision(GameObject, B, Accel + AccelMod2) && Accel.X + AccelMod2.X >= 0)
                                            {
                                                AccelMod2.X -= 1;
                                            }
                                            AccelMod = AccelMod2;
                                        }
                                    }

                                }
                                else
                                {
                                    CPolygonCollisionResult PolygonCollisionResult = new CPolygonCollisionResult();

                                    Vector2 PP;
                                    // The probe X includes the horizontal correction made so far,
                                    // so the polygon is sampled where the character will actually
                                    // stand.
                                    PP.X = (CollisionBoxA.Left + CollisionBoxA.Right) * 0.5f + AccelMod.X;
                                    PP.Y = CollisionBoxA.Bottom;

                                    if(PolygonalCollisionDetection(Collider.ContactPoints, B.LocationWorld, PP, PolygonCollisionResult))
                                    {
                                        AccelMod.Y += PP.Y - PolygonCollisionResult.UpperBound;
                                    }
                                }
                            }

                            // The same resolution mirrored for leftward motion. The loop adds one
                            // pixel at a time and stops once the net X move rises above zero.
                            if (GameObject.Velocity.X + AccelMod.X < 0)
                            {
                                BEPolygonCollider Collider = B.FindBehavior(BEPolygonCollider.TypeCode) as BEPolygonCollider;

                                if (Collider == null)
                                {
                                    if (CollisionBoxA.Top < CollisionBoxB.Bottom && CollisionBoxA.Bottom > CollisionBoxB.Top)
                                    {
                                        if (CollisionBoxA.Bottom - CollisionBoxB.Top <= _StepUpOffset && CollisionBoxA.Bottom - CollisionBoxB.Top > 0)
                                            AccelMod.Y += (CollisionBoxA.Bottom - CollisionBoxB.Top);
                                        else
                                        {
                                            Vector2 AccelMod2 = AccelMod;
                                            while (checkForCollision(GameObject, B, Accel + AccelMod2) && Accel.X + AccelMod2.X <= 0)
                                            {
                                                AccelMod2.X += 1;
                                            }
                                            AccelMod = AccelMod2;
                                        }
                                    }

                                }
                                else
                                {
                                    CPolygonCollisionResult PolygonCollisionResult = new CPolygonCollisionResult();

                                    Vector2 PP;
                                    PP.X = (CollisionBoxA.Left + CollisionBoxA.Right) * 0.5f + AccelMod.X;
                                    PP.Y = CollisionBoxA.Bottom;

                                    if (PolygonalCollisionDetection(Collider.ContactPoints, B.LocationWorld, PP, PolygonCollisionResult))
                                    {
                                        AccelMod.Y += PP.Y - PolygonCollisionResult.UpperBound;
                                    }
                                }
                            }

                            // Vertical resolution runs after the horizontal checks for this
                            // obstructor and uses the combined velocity and correction to pick a
                            // direction. Moving up, it adds one pixel at a time while the box
                            // still overlaps and the net Y is at most 5. For example, Accel.Y -8
                            // with a ceiling 3 pixels above ends with a net move of -3.
                            if (GameObject.Velocity.Y + AccelMod.Y < 0)  //moving upwards
                            {
                                Vector2 AccelMod2 = AccelMod;
                                while (checkForCollision(GameObject, B, Accel + AccelMod2) && Accel.Y + AccelMod2.Y <= 5)
                                {
                                    AccelMod2.Y += 1;
                                }
                                AccelMod = AccelMod2;
                            }
                            else if (GameObject.Velocity.Y + AccelMod.Y > 0)   //moving downwards
                            {
                                // Moving down, it removes one pixel at a time while the box
                                // overlaps and the net Y is at least -5. For example, Accel.Y 10
                                // with a floor 4 pixels below ends with a net move of 4.
                                Vector2 AccelMod2 = AccelMod;
                                while (checkForCollision(GameObject, B, Accel + AccelMod2) && Accel.Y + AccelMod2.Y >= -5)
                                {
                                    AccelMod2.Y -= 1;
                                }
                                AccelMod = AccelMod2;
                            }
                        }
                    }
                    #endregion
                }    //end foreach (CGameObject B in ResultList)

                //begin on platform colliders
                foreach (CGameObject B in ResultList)
                {
                    //don't check for non colliders
                    if (B.CollisionType != ECollisionType.Platform || B == GameObject)
                    {
                        continue;
                    }

                    #region Platform
                    // Platforms run in a second pass, after every obstructor. While
                    // checkForPlatformCollision reports contact, AccelMod.Y drops by one pixel,
                    // lifting the move. Feet at 100 falling 7 onto a flat surface at 104 test 7,
                    // 6, 5 and 4 as contacts and stop at 3, one pixel above the surface;
                    // StickToGround below closes that pixel.
                    BEPlatform Platform = B.FindBehavior(BEPlatform.TypeCode) as BEPlatform;
                    while (checkForPlatformCollision(GameObject, B, Accel + AccelMod)) AccelMod.Y -= 1;
                    #endregion
                }
            }  //end dowork obstructors

            // Set when the bounds clamp changes the move, and reported afterwards as the object
            // colliding with itself.
            Boolean RoomCameraChange = false;
            // Each side adds exactly the overshoot, so the box ends flush with the level edge. A
            // box left edge at 5 with Accel.X -8 and a level left of 0 overshoots by 3, and
            // AccelMod.X gains 3.
            if (RoomBoundsCollisionEnabled)
            {
                if(CollisionBoxA.Left +  Accel.X+AccelMod.X < _LevelSize.Left)
                {
                    AccelMod.X += _LevelSize.Left - (CollisionBoxA.Left + Accel.X + AccelMod.X);
                    RoomCameraChange = true;
                }
                if(CollisionBoxA.Right + Accel.X + AccelMod.X > _LevelSize.Right)
                {
                    AccelMod.X += _LevelSize.Right - (CollisionBoxA.Right + Accel.X + AccelMod.X);
                    RoomCameraChange = true;
                }
                if(CollisionBoxA.Top + Accel.Y + AccelMod.Y < _LevelSize.Top)
                {
                    AccelMod.Y += _LevelSize.Top - (CollisionBoxA.Top + Accel.Y + AccelMod.Y);
                    RoomCameraChange = true;
                }
                if(CollisionBoxA.Bottom + Accel.Y + AccelMod.Y > _LevelSize.Bottom)
                {
                    AccelMod.Y += _LevelSize.Bottom - (CollisionBoxA.Bottom + Accel.Y + AccelMod.Y);
                    RoomCameraChange = true;
                }
            }

            Vector2 LocationA = GameObject.Location + Accel + AccelMod;
            // Casting to int truncates toward zero, so 10.7 becomes 10 and -2.5 becomes -2.
            // Positions therefore stay on whole pixels after each character move.
            LocationA.X = (int)LocationA.X;
            LocationA.Y = (int)LocationA.Y;
            GameObject.Location = LocationA;


            // Snapping is skipped while moving upward, so jumps are not pulled back down onto
            // nearby ground.
            if (GameObject.Velocity.Y >= 0)
            {
                // A character that started on the ground may snap down by its horizontal speed
                // plus 2 pixels. At Velocity.X -6 that is 8 pixels; airborne objects get 2.
                float StickDistance = WasOnGround ? Math.Abs(GameObject.Velocity.X) + 2.0F : 2.0F;
                StickToGround(GameObject, StickDistance);
            }

            //we done moving the object, now add any collisions
            int i;
            // Collisions are reported to both objects only after the position is committed, so
            // handlers see the final location.
            for (i = 0; i < CollidedList.Count; i++)
            {
                GameObject.OnCollision(CollidedList[i]);
                CollidedList[i].OnCollision(GameObject);
            }

            if (RoomCameraChange)
            {
                GameObject.OnCollision(GameObject);
            }

        }
        /// <summary>
        /// Updates the location of game object, but not checking collision against blocks
        /// </summary>
        public void ExecuteMove_Projectile(CGameObject GameObject)
        {
            //predefine some stuff
            Vector2 Accel = GameObject.Velocity;
            // Projectiles are not pushed back or clamped. Characters and obstructors overlapping
            // the full move are recorded, the object moves by its whole velocity without rounding,
            // and then both sides receive OnCollision.
            Rectangle CollisionBoxA = GameObject.CollisionBoxWorld;

            //Assign the new collision box

            Rectangle ExtrudedCollisionBox = GameObject.GetExtrudedCollisionBox(1, Accel);

            //grab all the possible objects we need to check
            List<CGameObject> ResultList = new List<CGameObject>();
            PhysicsGatherGameObjects(ExtrudedCollisionBox, ResultList);

            //List of colliding objects
            List<CGameObject> CollidedList = new List<CGameObject>();


            //check all game objects to resolve their collision
            foreach (CGameObject B in ResultList)
            {

                //don't check for non colliders
                if (B.CollisionType != ECollisionType.Character &&
                    B.CollisionType != ECollisionType.Obstructor)
                {
                    continue;
                }
                if (GameObject == B)
                {
                    continue;
                }

                Rectangle CollisionBoxB = B.CollisionBoxWorld;

                if (checkForCollision(GameObject, B, Accel))
                {
                    CollidedList.Add(B);
                }
            }    //end foreach (CGameObject B in ResultList)

            Boolean RoomCameraChange = false;

            // Leaving the bounds here only triggers the self-collision report; the position is not
            // corrected.
            if (CollisionBoxA.Left + Accel.X < _LevelSize.Left)
            {
                RoomCameraChange = true;
            }
            if (CollisionBoxA.Right + Accel.X > _LevelSize.Right)
            {
                RoomCameraChange = true;
            }
            if (CollisionBoxA.Top + Accel.Y < _LevelSize.Top)
            {
                RoomCameraChange = true;
            }
            if (CollisionBoxA.Bottom + Accel.Y  > _LevelSize.Bottom)
            {
                RoomCameraChange = true;
            }

            Vector2 LocationA = GameObject.Location + Accel;
            GameObject.Location = LocationA;

            
            //sort for collisions
            int i;
            for (i = 0; i < CollidedList.Count; i++)
            {
                GameObject.OnCollision(CollidedList[i]);
                CollidedList[i].OnCollision(GameObject);
            }

            if (RoomCameraChange)
            {
                GameObject.OnCollision(GameObject);
            }
            
        }
        
        /// <summary>
        /// Tests tObject's box, shifted by the offset, against sObject's box with strict overlap on
        /// both axes. When they overlap and sObject has a polygon collider, the answer comes from
        /// the polygon instead. For example, A spanning 0..10 with offset 2.5 against B starting at
        /// 12 overlaps, because 12.5 &gt; 12.
        /// </summary>
        private bool checkForCollision(CGameObject tObject, CGameObject sObject, Vector2 CollisionBoxAOffset)
        {
            Rectangle CollisionBoxA = tObject.CollisionBoxWorld;
            Rectangle CollisionBoxB = sObject.CollisionBoxWorld;

            bool Result = false;
            if (CollisionBoxA.Left + CollisionBoxAOffset.X < CollisionBoxB.Right &&
                CollisionBoxA.Right + CollisionBoxAOffset.X > CollisionBoxB.Left)
            {
                if (CollisionBoxA.Top + CollisionBoxAOffset.Y < CollisionBoxB.Bottom &&
                    CollisionBoxA.Bottom + CollisionBoxAOffset.Y > CollisionBoxB.Top)
                {
                    Result = true;
                }
            }

            if (Result && sObject.FindBehavior(BEPolygonCollider.TypeCode) != null)
            {
                BEPolygonCollider PolygonCollider = sObject.FindBehavior(BEPolygonCollider.TypeCode) as BEPolygonCollider;
                Vector2[] ContactPoints = PolygonCollider.ContactPoints;

                Rectangle OffsetBoxA = CollisionBoxA;
                // Rectangle.Offset takes integers, so the polygon test truncates the offset while
                // the box test above used the float values.
                OffsetBoxA.Offset((int)CollisionBoxAOffset.X, (int)CollisionBoxAOffset.Y);
                if (PolygonalCollisionDetection(ContactPoints, sObject.Location, OffsetBoxA))

                    return (true);
                else
                    return (false);
            }
            else
                return Result;
             
        }
        /// <summary>
        /// Decides whether moving the character by modAccel puts its feet on or past a platform
        /// surface. Both objects must carry their behaviours, because neither lookup is
        /// null-checked. A character dropping through a soft platform is marked OnGround here and
        /// passes through.
        /// </summary>
        private static Boolean checkForPlatformCollision(CGameObject Character, CGameObject Platform, Vector2 modAccel)
        {
            BECharacter CharacterBehavior = Character.FindBehavior(BECharacter.TypeCode) as BECharacter;
            BEPlatform PlatformBehavior = Platform.FindBehavior(BEPlatform.TypeCode) as BEPlatform;

            if (CharacterBehavior.TryToDrop && !PlatformBehavior.Hard)
            {
                //stops gravity resolve.
                CharacterBehavior.OnGround = true;
                return false;
            }

            //temp stored collision box for Character, Platform
            Rectangle RealSpaceCollidedCharacter = Character.CollisionBoxWorld;
            Rectangle RealSpaceCollidedPlatform = Platform.CollisionBoxWorld;

            float PlatformCenter = PlatformBehavior.GetHeight(RealSpaceCollidedCharacter.Center.X);
            float PlatformHeight = PlatformBehavior.GetHeight(RealSpaceCollidedCharacter.Center.X + modAccel.X);

            // The feet must start at or above the surface under the current centre, so a character
            // rising from below passes up through the platform.
            if (RealSpaceCollidedCharacter.Bottom <= PlatformCenter)
            {
                // After the move, the feet must reach the platform box top and the surface height
                // sampled at the moved centre X.
                if (RealSpaceCollidedCharacter.Bottom + modAccel.Y >= RealSpaceCollidedPlatform.Top && RealSpaceCollidedCharacter.Bottom + modAccel.Y >= PlatformHeight)
                {
                    if (RealSpaceCollidedCharacter.Left < RealSpaceCollidedPlatform.Right - _PlatformEdgeBias &&
                        RealSpaceCollidedCharacter.Right > RealSpaceCollidedPlatform.Left + _PlatformEdgeBias)
                    {
                        // Flat platforms block as soon as the horizontal overlap holds.
                        if (PlatformBehavior.SlopeValue == 0)
                        {
                            return true;
                        }
                        // A sloped platform blocks only when the character is on, was on, or is
                        // trying to mount stairs, is airborne, or the platform is hard. A grounded
                        // character walking past a soft slope without stair input is not caught.
                        // When it does block, SetOnStairs records the platform.
                        if (CharacterBehavior.OnStairs || CharacterBehavior.WasOnStairs || CharacterBehavior.TryToMountStairs || PlatformBehavior.Hard || CharacterBehavior.OnGround == false)
                        {
                            CharacterBehavior.SetOnStairs(PlatformBehavior);
                            return true;
                        }
                        else return false;
                    }
                }
            }
            return false;
        }
        


        /// <summary>
        /// Applies radial damage to characters whose LocationWorld is within ExplosionRange. The
        /// scene's object list is scanned directly rather than the quad tree. A non-null
        /// HitCharacters list ensures each character is damaged at most once across calls that
        /// share it.
        /// </summary>
        public void ProcessExplosion(CDamageUnit DamageUnit, Vector2 ExplosionLocation, float ExplosionRange, List<BECharacter> HitCharacters)
        {
            if (Globals.DrawDebug)
            {
                // The debug outline is a 16-segment polygon approximating the blast circle.
                int CircleSegments = 16;
                float SegmentAngle = Microsoft.Xna.Framework.MathHelper.Pi * 2 / CircleSegments;

                for (int i = 0; i < CircleSegments; i++)
                {
                    float CurrentAngle1 = SegmentAngle * i;
                    float CurrentAngle2 = SegmentAngle * (i + 1);

                    Vector2 CurrentPoint1 = ExplosionLocation + new Vector2((float)Math.Cos(CurrentAngle1), (float)Math.Sin(CurrentAngle1)) * ExplosionRange;
                    Vector2 CurrentPoint2 = ExplosionLocation + new Vector2((float)Math.Cos(CurrentAngle2), (float)Math.Sin(CurrentAngle2)) * ExplosionRange;

                    SceneDrawer.AddLine(CurrentPoint1, CurrentPoint2, Color.DarkOrange);
                }
            }


            foreach (CGameObject ToDamage in GameObjectList)
            {
                if (ToDamage.CollisionType == ECollisionType.Character)
                {
                    BECharacter Character = ToDamage.FindBehavior(BECharacter.TypeCode) as BECharacter;
                    if (Character != null)
                    {
                        if (MathHelper.CalculateDistanceBetweenTwoPoints(ToDamage.LocationWorld, ExplosionLocation) < ExplosionRange)
                        {

                            // Players are skipped when they share the damage's Team or AllyTeam.
                            if (Character.PlayerController != null)
                            {
                                if (Character.Team != DamageUnit.Team && Character.Team != DamageUnit.AllyTeam)
                                {
                                    bool AddToHitList = true;

                                    if (HitCharacters != null)
                                    {
                                        AddToHitList = !HitCharacters.Contains(Character);
                                        if (AddToHitList)
                                        {
                                            HitCharacters.Add(Character);
                                        }
                                    }
                                    if (AddToHitList)
                                    {
                                        // The range test uses LocationWorld, but this distance
                                        // uses CenterWorld. A player whose centre lies beyond the
                                        // range therefore gets a scale of 0 and takes no damage.
                                        float Distance = Vector2.Distance(Character.GameObject.CenterWorld, ExplosionLocation);
                                        // The player's damage scales with one minus distance
                                        // divided by range, clamped to 0..1. Example: range 100 at
                                        // distance 25 deals 75% of Amount, so a closer player
                                        // takes more damage.
                                        float DamageScale = 1.0f - MathHelper.Saturate(Distance / ExplosionRange);
                                        
                                        // A new damage unit carries the scaled amount, so the
                                        // caller's DamageUnit keeps its original Amount.
                                        CDamageUnit DamageUnitToPush = new CDamageUnit(DamageUnit.Character, DamageUnit.Team, DamageUnit.AllyTeam, DamageUnit.Amount * DamageScale, DamageUnit.Type, DamageUnit.ArmorPenetrationPercent, DamageUnit.StunTime);
                                        Character.PlayerController.DoDamage(DamageUnitToPush);
                                    }
                                }
                            }

                            // Enemies on the damage's AllyTeam or Team are skipped.
                            if (Character.EnemyController != null && Character.Team != DamageUnit.AllyTeam)
                            {
                                if (Character.Team != DamageUnit.Team)
                                {
                                    bool AddToHitList = true;

                                    if (HitCharacters != null)
                                    {
                                        AddToHitList = !HitCharacters.Contains(Character);
                                        if (AddToHitList)
                                        {
                                            HitCharacters.Add(Character);
                                        }
                                    }
                                    if (AddToHitList)
                                    {
                                        float Distance = Vector2.Distance(Character.GameObject.CenterWorld, ExplosionLocation);
                                        // Enemies take the full Amount at any distance inside the
                                        // range.
                                        float DamageScale = 1.0f;

                                        CDamageUnit DamageUnitToPush = new CDamageUnit(DamageUnit.Character, DamageUnit.Team, DamageUnit.AllyTeam, DamageUnit.Amount * DamageScale, DamageUnit.Type, DamageUnit.ArmorPenetrationPercent, DamageUnit.StunTime);
                                        Character.EnemyController.DoDamage(DamageUnitToPush);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Casts RayAxis from RayOrigin and returns true when an obstructor box or the level
        /// rectangle stops it before its full length. HitPercent is the stopping fraction of
        /// RayAxis, clamped at 0.
        /// </summary>
        public bool TestForClip(Vector2 RayOrigin, Vector2 RayAxis, ref float HitPercent)
        {
            List<CGameObject> ResultList = new List<CGameObject>();
            PhysicsGatherGameObjects(RayOrigin, RayAxis, ResultList);

            float iT1 = 0;
            float iT2 = 0;
            float T = 1;

            for (int i = 0; i < ResultList.Count; i++)
            {
                CGameObject GameObject = ResultList[i];

                if (GameObject.CollisionType != ECollisionType.Obstructor)
                {
                    continue;
                }

                // For obstructors, the first value that IntersectRayVsRectangle fills (iT1) is the
                // candidate. If a wall gives iT1 0.4 on an axis of (100, 0), the ray stops 40
                // pixels out.
                if (MathHelper.IntersectRayVsRectangle(RayOrigin, RayAxis, GameObject.CollisionBoxWorld, ref iT1, ref iT2))
                {
                    if (iT1 < T)
                    {
                        T = iT1;
                    }
                }
            }

            // For the level rectangle, the second value (iT2) is compared.
            MathHelper.IntersectRayVsRectangle(RayOrigin, RayAxis, _LevelSize, ref iT1, ref iT2);
            if (iT2 < T)
            {
                T = iT2;
            }

            if (T < 0)
            {
                T = 0;
            }

            HitPercent = T;
            // Nothing closer than the full length leaves T at 1 and returns false.
            return (T < 1);
        }
        /// <summary>
        /// Casts a beam of BeamCastInfo.BeamWidth and shortens it at the first obstructor, map line
        /// or level edge. It then damages living characters not on the beam's team, nearest first,
        /// up to RayPenetrationCount. RayDirectionAndLength and DamageUnit.Amount are changed in
        /// place, and a reflection beam is processed afterwards by recursion.
        /// </summary>
        public void ProcessBeam(CBeamCastInfo BeamCastInfo)
        {
            // Rotating the direction as (y, -x) gives a perpendicular. After normalizing, half the
            // width is applied to each side to place the two edge rays.
            Vector2 RayAxis = new Vector2(BeamCastInfo.RayDirectionAndLength.Y, -BeamCastInfo.RayDirectionAndLength.X);
            RayAxis.Normalize();

            Vector2 RayOrigin1 = BeamCastInfo.RayLocation + RayAxis * (BeamCastInfo.BeamWidth * 0.5f);
            Vector2 RayOrigin2 = BeamCastInfo.RayLocation - RayAxis * (BeamCastInfo.BeamWidth * 0.5f);
            List<CGameObject> ResultList = new List<CGameObject>();
            // Candidates are gathered along the centre ray only. The edge rays are tested only
            // against those candidates.
            PhysicsGatherGameObjects(BeamCastInfo.RayLocation, BeamCastInfo.RayDirectionAndLength, ResultList);

            if (Globals.DrawDebug)
            {
                Vector2 RayOriginA = BeamCastInfo.RayLocation;
                Vector2 RayOriginB = BeamCastInfo.RayLocation + BeamCastInfo.RayDirectionAndLength;
                SceneDrawer.AddLine(RayOriginA, RayOriginB, Color.Red);

                Vector2 RayOrigin1A = RayOrigin1;
                Vector2 RayOrigin1B = BeamCastInfo.RayLocation + BeamCastInfo.RayDirectionAndLength;
                SceneDrawer.AddLine(RayOrigin1A, RayOrigin1B, Color.Red);

                Vector2 RayOrigin2A = RayOrigin2;
                Vector2 RayOrigin2B = BeamCastInfo.RayLocation + BeamCastInfo.RayDirectionAndLength;
                SceneDrawer.AddLine(RayOrigin2A, RayOrigin2B, Color.Red);
            }

            float iT1 = 0;
            float iT2 = 0;
            float T = 1;

            for (int i = 0; i < ResultList.Count; i++)
            {
                CGameObject GameObject = ResultList[i];

                if (GameObject.CollisionType != ECollisionType.Obstructor)
                {
                    continue;
                }

                // Both intersection values are compared, so the nearer of entry and exit becomes T
                // for each obstructor.
                if (MathHelper.IntersectRayVsRectangle(BeamCastInfo.RayLocation, BeamCastInfo.RayDirectionAndLength, GameObject.CollisionBoxWorld, ref iT1, ref iT2))
                {
                    if (iT1 < T)
                    {
                        T = iT1;
                    }
                    if (iT2 < T)
                    {
                        T = iT2;
                    }
                }
            }

            // Each map segment is tested twice: once as the upper line and once shifted down by
            // _MapHeight as the lower line. A crossing at a nonnegative fraction shortens T.
            if (_MapNodeList != null)
            {
                float NodeAT = 0;
                float NodeBT = 1;

                for (int i = 0; i < _MapNodeList.Length - 1; i++)
                {
                    Vector2 NodeA = _MapNodeList[i];
                    Vector2 NodeB = _MapNodeList[i + 1];

                    if (MathHelper.IntersectRayVsSegment(BeamCastInfo.RayLocation, BeamCastInfo.RayDirectionAndLength, NodeA, NodeB, ref NodeBT, ref NodeAT))
                    {
                        if (NodeBT >= 0 && NodeBT < T)
                        {
                            T = NodeBT;
                        }
                    }
                    // If the origin's X lies within the segment and its Y is at or above the
                    // line's height there (found by linear interpolation), the beam starts outside
                    // the map band and is cut to zero length.
                    if (BeamCastInfo.RayLocation.X >= NodeA.X && BeamCastInfo.RayLocation.X <= NodeB.X)
                    {
                        float s = (BeamCastInfo.RayLocation.X - NodeA.X) / (NodeB.X - NodeA.X);
                        float y = Microsoft.Xna.Framework.MathHelper.Lerp(NodeA.Y, NodeB.Y, s);

                        if (BeamCastInfo.RayLocation.Y <= y)
                        {
                            T = 0;
                            break;
                        }
                    }
                    NodeA.Y += _MapHeight;
                    NodeB.Y += _MapHeight;

                    if (MathHelper.IntersectRayVsSegment(BeamCastInfo.RayLocation, BeamCastInfo.RayDirectionAndLength, NodeA, NodeB, ref NodeBT, ref NodeAT))
                    {
                        if (NodeBT >= 0 && NodeBT < T)
                        {
                            T = NodeBT;
                        }
                    }
                    // The same check against the lower line cuts the beam when the origin is at or
                    // below it.
                    if (BeamCastInfo.RayLocation.X >= NodeA.X && BeamCastInfo.RayLocation.X <= NodeB.X)
                    {
                        float s = (BeamCastInfo.RayLocation.X - NodeA.X) / (NodeB.X - NodeA.X);
                        float y = Microsoft.Xna.Framework.MathHelper.Lerp(NodeA.Y, NodeB.Y, s);

                        if (BeamCastInfo.RayLocation.Y >= y)
                        {
                            T = 0;
                            break;
                        }
                    }
                }
            }
            
            MathHelper.IntersectRayVsRectangle(BeamCastInfo.RayLocation, BeamCastInfo.RayDirectionAndLength, _LevelSize, ref iT1, ref iT2);
            if (iT2 < T)
            {
                T = iT2;
            }

            if (T < 0)
            {
                T = 0;
            }

            // From here on, RayDirectionAndLength is the shortened beam, which is also the reach
            // used for the character tests.
            BeamCastInfo.RayDirectionAndLength *= T;

            List<BECharacter> TargetList = new List<BECharacter>();

            for (int i = 0; i < ResultList.Count; i++)
            {
                CGameObject GameObject = ResultList[i];

                if (GameObject.CollisionType != ECollisionType.Character)
                {
                    continue;
                }

                BECharacter HitCharacter = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;

                if (HitCharacter != null && HitCharacter.Team == BeamCastInfo.DamageUnit.Team)
                {
                    continue;
                }

                // A character counts when the centre ray or either edge ray crosses its box within
                // the shortened length.
                if (MathHelper.IntersectRayVsRectangle(BeamCastInfo.RayLocation, BeamCastInfo.RayDirectionAndLength, GameObject.CollisionBoxWorld, ref iT1, ref iT2) ||
                    MathHelper.IntersectRayVsRectangle(RayOrigin1, BeamCastInfo.RayDirectionAndLength, GameObject.CollisionBoxWorld, ref iT1, ref iT2) || 
                    MathHelper.IntersectRayVsRectangle(RayOrigin2, BeamCastInfo.RayDirectionAndLength, GameObject.CollisionBoxWorld, ref iT1, ref iT2))
                {
                    if (HitCharacter.EnemyController != null && HitCharacter.EnemyController.CurrentHealth > 0)
                    {
                        TargetList.Add(HitCharacter);
                    }
                    if (HitCharacter.PlayerController != null && HitCharacter.PlayerController.CurrentHealth > 0)
                    {
                        TargetList.Add(HitCharacter);
                    }
                }
            }

            // Must be set before Sort, because the comparison reads the origin from this static
            // field.
            _RayLocation = BeamCastInfo.RayLocation;
            TargetList.Sort(_TargetListSorter);

            float Distance = -1;
            // Hits are limited to RayPenetrationCount, nearest first.
            int Count = MathHelper.Min(TargetList.Count, BeamCastInfo.RayPenetrationCount);
            for (int i = 0; i < Count; i++)
            {
                BECharacter HitCharacter = TargetList[i];
                if (HitCharacter.EnemyController != null)
                {
                    HitCharacter.EnemyController.DoDamage(BeamCastInfo.DamageUnit);
                    // Each hit halves the shared DamageUnit.Amount for the next target. With
                    // Amount 40 and three penetrations, the damage is 40, 20 and 10, and
                    // BeamCastInfo ends holding 5.
                    BeamCastInfo.DamageUnit.Amount *= 0.5f; // Force Power Penetration
                }
                else if (HitCharacter.PlayerController != null)
                {
                    HitCharacter.PlayerController.DoDamage(BeamCastInfo.DamageUnit);
                    BeamCastInfo.DamageUnit.Amount *= 0.5f; // Force Power Penetration

                    

                    // A player hit spawns the reflection's ghost and clears the reflection, so the
                    // recursive call at the end is skipped.
                    if (BeamCastInfo.Reflection != null)
                    {
                        BeamCastInfo.Reflection.SpawnGhost(this);
                        BeamCastInfo.Reflection = null;
                    }
                }

                Vector2 NegRay = -BeamCastInfo.RayDirectionAndLength;
                NegRay.Normalize();
                CWeapon.SpawnImpact(this, HitCharacter.GameObject.CenterWorld, NegRay, BeamCastInfo.DamageUnit.Team);

                // Distance is set only when the loop reaches the last permitted penetration. With
                // fewer targets than RayPenetrationCount it stays -1, and the beam keeps its
                // obstacle length.
                if (i + 1 == BeamCastInfo.RayPenetrationCount)
                {
                    Distance = (HitCharacter.GameObject.CenterWorld - _RayLocation).Length();
                }
            }

            if (TargetList.Count > 0)
            {
                object ToTest = TargetList[0];

                BEEnemyController Enemy = ToTest as BEEnemyController;
                BEPlayerController Player = ToTest as BEPlayerController;

                CGameObject GameObject = null;


                if (Enemy != null)
                {
                    GameObject = Enemy.GameObject;

                }
                if (Player != null)
                {
                    GameObject = Player.GameObject;

                }

            }

            // When the penetration limit was used up, the beam is cut to the distance from the
            // origin to the last target's centre.
            if (Distance != -1)
            {
                BeamCastInfo.RayDirectionAndLength.Normalize();
                BeamCastInfo.RayDirectionAndLength *= Distance;
            }
            else if (T < 1)
            {
                // Otherwise, a beam that was stopped short (T < 1) spawns an impact at its end
                // point, facing back along the beam.
                Vector2 Location = BeamCastInfo.RayLocation + BeamCastInfo.RayDirectionAndLength;

                Vector2 NegRay = -BeamCastInfo.RayDirectionAndLength;
                NegRay.Normalize();
                CWeapon.SpawnImpact(this, Location, NegRay, BeamCastInfo.DamageUnit.Team);
            }

            if (BeamCastInfo.Reflection != null)
                ProcessBeam(BeamCastInfo.Reflection);


        }
        /// <summary>
        /// Orders characters by squared distance of CenterWorld from _RayLocation, nearest first.
        /// Squared lengths keep the same order without a square root.
        /// </summary>
        static int _TargetListSorter(BECharacter A, BECharacter B)
        {
            float AS = (A.GameObject.CenterWorld - _RayLocation).LengthSquared();
            float BS = (B.GameObject.CenterWorld - _RayLocation).LengthSquared();

            if (AS < BS)
            {
                return (-1);
            }
            else if (AS > BS)
            {
                return (1);
            }
            else
            {
                return (0);
            }
        }

        /// <summary>
        /// Reports a hit when any of three box points is inside the polygon: the top-left corner,
        /// the top-right corner, or the middle of the bottom edge.
        /// </summary>
        private Boolean PolygonalCollisionDetection(Vector2[] PolygonLineList, Vector2 PolygonLocation, Rectangle collidingBox)
        {
            Vector2[] Temp = { new Vector2(collidingBox.Left, collidingBox.Top),
                              new Vector2(collidingBox.Right,collidingBox.Top),
                              new Vector2((collidingBox.Left + collidingBox.Right) * 0.5f, collidingBox.Bottom)
                            };

            foreach (Vector2 P in Temp)
                if (PolygonalCollisionDetection(PolygonLineList, PolygonLocation, P, null))
                    return (true);
            return (false);
        }

        /// <summary>
        /// Filled by the point test only on a hit. UpperBound and LowerBound are the y values of
        /// the topmost and bottommost polygon edges above and below the tested X. The slopes are
        /// those edges' dy/dx.
        /// </summary>
        public class CPolygonCollisionResult
        {
            public float X;
            public bool Collision = false;
            public float UpperBound = 1;
            public float LowerBound = 0;
            public float UpperSlope = 0;
            public float LowerSlope = 0;
        }

        /// <summary>
        /// Walks every edge, wrapping from the last vertex to the first, and for edges spanning the
        /// point's X computes the edge's y at that X. The smallest y becomes the upper bound and
        /// the largest the lower bound; the point is inside when its Y lies between them. For a
        /// 10x10 square at (100, 50), the point (105, 55) finds y 50 and 60, so it is inside.
        /// </summary>
        private Boolean PolygonalCollisionDetection(Vector2[] PolygonLineList, Vector2 PolygonLocation, Vector2 Point, CPolygonCollisionResult Result)
        {

            Vector2 P1;
            Vector2 P2;

            float UpperBound = 1;
            float LowerBound = 0;

            float UpperSlope = 0;
            float LowerSlope = 0;
            
            for (int i = 0; i < PolygonLineList.Length; i++)
            {
                int j = i + 1;
                if (j >= PolygonLineList.Length)
                    j = 0;

                // Ordering the endpoints by X lets one range test handle edges wound in either
                // direction.
                if (PolygonLineList[i].X <= PolygonLineList[j].X)
                {
                    P1 = PolygonLineList[i] + PolygonLocation;
                    P2 = PolygonLineList[j] + PolygonLocation;
                }
                else
                {
                    P2 = PolygonLineList[i] + PolygonLocation;
                    P1 = PolygonLineList[j] + PolygonLocation;
                }

                //We need to test whether this point is on the properly projected line.

                if (Point.X >= P1.X && Point.X <= P2.X)
                {
                    //calculate the Y intercept
                    float YIntercept = (P2.Y - P1.Y) / (P2.X - P1.X);
                    //then we can find our special slope that helps calculate intercepts
                    float Slope = Point.X - P1.X;

                    //we can get the expected y value of our point
                    float Y = P1.Y + YIntercept * Slope;

                    //testing conditions aren't exactly verfy optimal and some may be redundant.
                    //I did this because anything that needs to turn false, instead of true will cause a lot of calculations for
                    //floating point errors at first, so this optimizations help make sure that it only needs to turn true once.
                    if (UpperBound > LowerBound)
                    {
                        // The starting pair (UpperBound 1, LowerBound 0) cannot survive a hit, so
                        // the first spanning edge sets both bounds. After that, upper is at most
                        // lower, and later edges only widen the span.
                        UpperBound = (int)Y;
                        UpperSlope = YIntercept;
                        LowerBound = (int)Y;
                        LowerSlope = YIntercept;
                    }
                    else if (Y <= UpperBound)
                    {
                        UpperBound = (int)Y;
                        UpperSlope = YIntercept;
                    }
                    else if (Y >= LowerBound)
                    {
                        LowerBound = (int)Y;
                        LowerSlope = YIntercept;
                    }
                }
            }

            // With no spanning edge, the starting values (1 over 0) fail the first condition, so
            // the point is reported outside.
            if (UpperBound <= LowerBound && Point.Y >= UpperBound && Point.Y <= LowerBound)
            {
                if (Globals.DrawDebug)
                {
                    SceneDrawer.AddLine(new Vector2(Point.X, UpperBound), new Vector2(Point.X, LowerBound), Color.Green);
                    SceneDrawer.AddLine(Point + new Vector2(0, -10), Point + new Vector2(0, 10), Color.Red);
                    SceneDrawer.AddLine(Point + new Vector2(-10, 0), Point + new Vector2(10, 0), Color.Red);
                }
                if (Result != null)
                {
                    Result.Collision = true;
                    Result.X = Point.X;
                    Result.UpperBound = UpperBound;
                    Result.LowerBound = LowerBound;
                    Result.UpperSlope = UpperSlope;
                    Result.LowerSlope = LowerSlope;
                }
                return (true);
            }
            else
                return (false);
        }
        private float GetCollidedLineSlope(CGameObject tObject, CGameObject sObject, Vector2 CollisionBoxAOffset)
        {
            BEPolygonCollider PolygonCollider = sObject.FindBehavior(BEPolygonCollider.TypeCode) as BEPolygonCollider;
            Vector2[] PolygonLineList = PolygonCollider.ContactPoints;
            Vector2 PolygonLocation = sObject.Location;
            Vector3 U = Vector3.Zero;
            Vector3 L = Vector3.Zero;

            Vector2[] Temp = {
                             new Vector2(tObject.CollisionBoxWorld.Left, tObject.CollisionBoxWorld.Top),
                             new Vector2(tObject.CollisionBoxWorld.Right,tObject.CollisionBoxWorld.Top),
                             new Vector2(tObject.CollisionBoxWorld.Left - (tObject.CollisionBoxWorld.Right - tObject.CollisionBoxWorld.Left)/2, tObject.CollisionBoxWorld.Bottom)
                            };
            foreach (Vector2 P in Temp)
            {
                Vector2 P1;
                Vector2 P2;

                for (int i = 0; i < PolygonLineList.Length; i++)
                {
                    int j = i + 1;
                    if (j >= PolygonLineList.Length)
                        j = 0;

                    if (PolygonLineList[i].X <= PolygonLineList[j].X)
                    {
                        P1 = PolygonLineList[i];
                        P2 = PolygonLineList[j];
                    }
                    else
                    {
                        P2 = PolygonLineList[i];
                        P1 = PolygonLineList[j];
                    }

                    if (P.X - PolygonLocation.X >= P1.X && P.X - PolygonLocation.X <= P2.X)
                    {
                        //calculate the Y intercept
                        float YIntercept = (P2.Y - P1.Y) / (P2.X - P1.X) * (P.X - PolygonLocation.X) + 
                                            (P1.Y - (P2.Y - P1.Y) / (P2.X - P1.X) * P1.X);

                        if (U == Vector3.Zero)
                        {
                            U.X = P.X - PolygonLocation.X;
                            U.Y = YIntercept;
                            U.Z = (P2.Y - P1.Y) / (P2.X - P1.X);
                        }
                        else if (P.Y <= U.Y)
                        {
                            U.X = P.X - PolygonLocation.X;
                            U.Y = YIntercept;
                            U.Z = (P2.Y - P1.Y) / (P2.X - P1.X);
                        }
                        if (L == Vector3.Zero)
                        {
                            L.X = P.X - PolygonLocation.X;
                            L.Y = YIntercept;
                            L.Z = (P2.Y - P1.Y) / (P2.X - P1.X);
                        }
                        else if (P.Y >= L.Y)
                        {
                            L.X = P.X - PolygonLocation.X;
                            L.Y = YIntercept;
                            L.Z = (P2.Y - P1.Y) / (P2.X - P1.X);
                        }
                    }
                }
                if (P.Y >= (U.Y + PolygonLocation.Y) && P.Y <= (L.Y + PolygonLocation.Y))
                {
                    if (Math.Abs(P.Y - (U.Y + PolygonLocation.Y)) <= Math.Abs(P.Y - (L.Y + PolygonLocation.Y)))
                        return (U.Z);
                    else
                        return (L.Z);
                }
            }
            return -99;
        }
        float GetPolygonYIntercept(Vector2[] vertexLocations, Vector2 PolygonLocation, float XLoc)
        {
            Vector2 PR = Vector2.Zero;
            //A point to return, on the YIntercept.
            //We must cycle through all of the points in vertecLocations
            //in order to test for all the polygon's points.
            for (int i = 0; i < vertexLocations.Length; i++)
            {
                //It should be noted that i isn't exactly the best way to cycle through
                //the vertex locations when attempting to calcuate a slope
                //this is because we need to find both vertexLocation[i] and vertexLocation[i+1]
                //in our test.
                Vector2 P1;
                Vector2 P2;

                //We need to cycle back to the first point in vertexLocations
                //once we've reached the bottom, in order to ensure that we are testing
                //every single point

                if (vertexLocations[i].X <= vertexLocations[i + 1 >= vertexLocations.Length ? 0 : i + 1].X)
                {
                    P1 = vertexLocations[i];
                    P2 = vertexLocations[i + 1 >= vertexLocations.Length ? 0 : i + 1];
                }
                else
                {
                    P2 = vertexLocations[i];
                    P1 = vertexLocations[i + 1 >= vertexLocations.Length ? 0 : i + 1];
                }

                //We need to test whether this point is on the properly projected line.


                if (XLoc - PolygonLocation.X >= P1.X && XLoc - PolygonLocation.X <= P2.X)
                {
                    //calculate the Y intercept
                    float YIntercept = (P2.Y - P1.Y) / (P2.X - P1.X) * (XLoc - PolygonLocation.X) + (P1.Y - (P2.Y - P1.Y) / (P2.X - P1.X) * P1.X);

                    if (PR == Vector2.Zero)
                    {
                        PR.X = XLoc - PolygonLocation.X;
                        PR.Y = YIntercept;
                    }
                    else if (YIntercept <= PR.Y)
                    {
                        PR.X = XLoc - PolygonLocation.X;
                        PR.Y = YIntercept;
                    }
                }
            }
            return (PR.Y);
        }

        public Vector2[] MapNodeList { get { return (_MapNodeList); } set { _MapNodeList = value; } }
        /// <summary>
        /// The setter clamps to 0..1000000.
        /// </summary>
        [Description("Height of room in map, or set to 0 to take actual height of room.")]
        public float MapHeight { get { return _MapHeight; } set { _MapHeight = MathHelper.Clamp(value, 0, 1000000); } }

        /// <summary>
        /// The current game state as CPlayState. The `as` cast yields null when another state is
        /// active.
        /// </summary>
        [Browsable(false)]
        public CPlayState PlayState
        {
            get
            {
                return (Globals.StateManager.State as CPlayState);
            }
        }
        [Browsable(false)]
        public string CurrentRoom
        {
            get
            {
                return (_CurrentRoom);
            }
        }

        [Browsable(false)]
        public LinkedList<CGameObject> GameObjectList
        {
            get
            {
                return (_GameObjectList);
            }
        }
        [Browsable(false)]
        public List<CGameObject> AddGameObjectList
        {
            get
            {
                return (_AddGameObjectList);
            }
        }
        [Browsable(false)]
        public CQuadTree GameObjectQuadTree
        {
            get
            {
                return (_GameObjectQuadTree);
            }
        }

        [Browsable(false)]
        public BECamera Camera
        {
            get { return _Camera; }
            set { _Camera = value; }
        }
        [Description("Camera zoom level. 1.0 is 100%. Smaller values zoom out. Larger values zoom in.")]
        public float Zoom
        {
            get
            {
                return (_Zoom);
            }
            set
            {
                _Zoom = value;
            }
        }

        [Browsable(true)]
        public string Zone
        {
            get
            {
                return (_Zone);
            }
            set
            {
                _Zone = value;
            }
        }


        public Vector2 SceneVelocity
        {
            get
            {
                return (_SceneVelocity);
            }
            set
            {
                _SceneVelocity = value;
            }
        }
        [Browsable(false)]
        public float Opacity
        {
            get
            {
                return (_Opacity);
            }
            set
            {
                _Opacity = value;
            }
        }

        [Description("Set to true if this scene contains user interface objects that are to be interacted with like a user interface.")]
        public bool UserInterface
        {
            get
            {
                return (_UserInterface);
            }
            set
            {
                _UserInterface = value;
            }
        }
        /// <summary>
        /// Setting the name moves the highlight at once: the old control's flag is cleared, and the
        /// control found by name is highlighted. If no object has that name, nothing stays
        /// highlighted.
        /// </summary>
        [Description("Name of game object UI control that will recieve highlight when scene is started.")]
        public string InitialHighlight
        {
            get
            {
                return (_InitialHighlight);
            }
            set
            {
                _InitialHighlight = value;
                if (_HighlightedUserInterfaceControl != null)
                {
                    _HighlightedUserInterfaceControl.Highlighted = false;
                }
                _HighlightedUserInterfaceControl = FindGameObjectWithName(_InitialHighlight);
                if (_HighlightedUserInterfaceControl != null)
                {
                    _HighlightedUserInterfaceControl.Highlighted = true;
                }
            }
        }

        [Browsable(false)]
        public bool DrawSelector
        {
            get
            {
                return (_DrawSelector);
            }
            set
            {
                _DrawSelector = value;
            }
        }
        /// <summary>
        /// Grows the rectangle by Margin on every side. For example, (100, 50, 40, 20) with margin
        /// 4 becomes (96, 46, 48, 28).
        /// </summary>
        public void SetSelectorAreaTarget(Rectangle value, int Margin)
        {
            _SelectorAreaTarget.X = value.X - Margin;
            _SelectorAreaTarget.Y = value.Y - Margin;
            _SelectorAreaTarget.Width = value.Width + Margin * 2;
            _SelectorAreaTarget.Height = value.Height + Margin * 2;
        }
        /// <summary>
        /// Each call covers 85% of the remaining gap. Adding 0.5 before the int cast rounds
        /// positive values to the nearest pixel. For X going from 0 to 100, the drawn values are
        /// 85, 98, 100.
        /// </summary>
        void _UpdateSelectorArea()
        {
            _SelectorAreaFloats.X = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.X, _SelectorAreaTarget.X, 0.85f);
            _SelectorAreaFloats.Y = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Y, _SelectorAreaTarget.Y, 0.85f);
            _SelectorAreaFloats.Z = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Z, _SelectorAreaTarget.Width, 0.85f);
            _SelectorAreaFloats.W = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.W, _SelectorAreaTarget.Height, 0.85f);

            _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
            _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
            _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
            _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
        }
        /// <summary>
        /// Returns the nearest UI control, other than IgnoreMe, whose direction from Point is
        /// within the threshold of Direction, or null. A dot of 0.5 allows up to 60 degrees
        /// off-axis. With Direction (1, 0), an offset of (10, 15) scores about 0.55 and qualifies,
        /// while (5, 15) scores about 0.32 and is rejected.
        /// </summary>
        public CGameObject PickUserInterfaceControl(Vector2 Point, Vector2 Direction, CGameObject IgnoreMe)
        {
            CGameObject Result = null;

            float DotThreshold = 0.5f; //maybe move this to editor-modifyable parameter
            float BestDistance = float.MaxValue;

            
            LinkedListNode<CGameObject> Node = _GameObjectList.First;
            while (Node != null)
            {
                CGameObject Value = Node.Value;
                if (!Value.UserInterfaceControl)
                {
                    Node = Node.Next;
                    continue;
                }

                Vector2 Offset = Value.CenterWorld - Point;
                Offset.Normalize();

                float Dot = Vector2.Dot(Direction, Offset);
                float Distance = Vector2.Distance(Point, Value.CenterWorld);

                if (Value != IgnoreMe && Dot >= DotThreshold && Distance < BestDistance)
                {
                    BestDistance = Distance;
                    Result = Value;
                }

                Node = Node.Next;
            }

            // The menu select sound plays only when a control was found.
            if(Result != null)
            {
                if (Globals.MenuItemSelect != null)
                    Globals.MenuItemSelect.Play();
            }
            
            return (Result);
        }
        /// <summary>
        /// Maps the screen point to world space through the camera, truncates it to whole pixels,
        /// and returns the first UI control, in list order, whose box contains it.
        /// </summary>
        public CGameObject PickUserInterfaceControl(Vector2 ScreenPoint)
        {
            Vector2 WorldPoint = _Camera.TransformPointFromScreenToWorld(ScreenPoint);
            Point IntegerPoint = new Point((int)WorldPoint.X, (int)WorldPoint.Y);
            LinkedListNode<CGameObject> Node = _GameObjectList.First;
            while (Node != null)
            {
                CGameObject Value = Node.Value;
                if (!Value.UserInterfaceControl)
                {
                    Node = Node.Next;

                    if (Globals.MenuItemSelect != null)
                        Globals.MenuItemSelect.Play();

                    continue;
                }

                if (Value.CollisionBoxWorld.Contains(IntegerPoint))
                {
                    if (Globals.MenuItemSelect != null)
                        Globals.MenuItemSelect.Play();

                    return (Value);
                }

                Node = Node.Next;
            }

            return (null);
        }
        /// <summary>
        /// The setter acts only on a real change. It clears the old control's flag, then sets the
        /// new one; assigning null removes the highlight.
        /// </summary>
        [Browsable(false)]
        public CGameObject HighlightedUserInterfaceControl
        {
            get
            {
                return (_HighlightedUserInterfaceControl);
            }
            set
            {
                if (_HighlightedUserInterfaceControl != value)
                {
                    if (_HighlightedUserInterfaceControl != null)
                    {
                        _HighlightedUserInterfaceControl.Highlighted = false;
                    }
                    _HighlightedUserInterfaceControl = value;
                    if (_HighlightedUserInterfaceControl != null)
                    {
                        _HighlightedUserInterfaceControl.Highlighted = true;
                    }
                }
            }
        }

        [Description("The direction of this room's left-to-right, used to construct the 3D map.")]
        public EDirection LevelDirection
        {
            get
            {
                return (_LevelDirection);
            }
            set
            {
                _LevelDirection = value;
            }
        }
        [Description("Set to true to draw black border around level bounds.")]
        public bool DrawVoidEnable
        {
            get
            {
                return (_DrawVoidEnable);
            }
            set
            {
                _DrawVoidEnable = value;
            }
        }
        [Browsable(false)]
        public bool DrawFrustumEnable
        {
            get
            {
                return (_DrawFrustumEnable);
            }
            set
            {
                _DrawFrustumEnable = value;
            }
        }
        
        public bool PostEnable
        {
            get
            {
                return (_PostEnable);
            }
            set
            {
                _PostEnable = value;
            }
        }
        [Description("Post process contrast.")]
        public float PostContrast
        {
            get
            {
                return (_PostContrast);
            }
            set
            {
                _PostContrast = value;
            }
        }
        [Description("Post process brightness.")]
        public float PostBrightness
        {
            get
            {
                return (_PostBrightness);
            }
            set
            {
                _PostBrightness = value;
            }
        }
        /// <summary>
        /// The setter clamps to 0.1..100. SetPostProcess and its animation write the field directly
        /// and bypass that clamp.
        /// </summary>
        [Description("Post process power.")]
        public float PostPower
        {
            get
            {
                return (_PostPower);
            }
            set
            {
                _PostPower = MathHelper.Clamp(value, 0.1f, 100);
            }
        }
        [Description("Post process color balance for highlights, RGB color, A intensity.")]
        public Vector4 PostHighlights
        {
            get
            {
                return (_PostHighlights);
            }
            set
            {
                _PostHighlights = value;
            }
        }
        [Description("Post process color balance for shadows, RGB color, A intensity.")]
        public Vector4 PostShadows
        {
            get
            {
                return (_PostShadows);
            }
            set
            {
                _PostShadows = value;
            }
        }
        [Description("Post process color balance overall, RGB color, A intensity.")]
        public Vector4 PostTone
        {
            get
            {
                return (_PostTone);
            }
            set
            {
                _PostTone = value;
            }
        }

        /// <summary>
        /// The current values become the animation start points, so a new call made mid-animation
        /// continues from the blended values instead of jumping back.
        /// </summary>
        public void SetPostProcess(float Duration, float Contrast, float Brightness, float Power, Vector4 Highlights, Vector4 Shadows, Vector4 Tone)
        {
            _PostAnimating = true;
            _PostAnimation = 0;
            _PostAnimationDuration = Duration;

            _PostContrastSource = _PostContrast;
            _PostContrastDestination = Contrast;

            _PostBrightnessSource = _PostBrightness;
            _PostBrightnessDestination = Brightness;

            _PostPowerSource = _PostPower;
            _PostPowerDestination = Power;

            _PostHighlightsSource = _PostHighlights;
            _PostHighlightsDestination = Highlights;

            _PostShadowsSource = _PostShadows;
            _PostShadowsDestination = Shadows;

            _PostToneSource = _PostTone;
            _PostToneDestination = Tone;
        }
        /// <summary>
        /// Percent is the elapsed time over the duration, so at 0.5 seconds into a 2-second change
        /// the values are a quarter of the way there. Once elapsed time reaches the duration the
        /// values land exactly on their targets and animation stops. A duration of 0 finishes on
        /// the first call.
        /// </summary>
        void _UpdatePostProcess()
        {
            if (!_PostAnimating)
                return;

            float Percent = 0;
            _PostAnimation += (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
            if (_PostAnimation >= _PostAnimationDuration)
            {
                Percent = 1;
                _PostAnimating = false;
            }
            else
            {
                Percent = _PostAnimation / _PostAnimationDuration;
            }

            _PostContrast = Microsoft.Xna.Framework.MathHelper.Lerp(_PostContrastSource, _PostContrastDestination, Percent);
            _PostBrightness = Microsoft.Xna.Framework.MathHelper.Lerp(_PostBrightnessSource, _PostBrightnessDestination, Percent);
            _PostPower = Microsoft.Xna.Framework.MathHelper.Lerp(_PostPowerSource, _PostPowerDestination, Percent);
            _PostHighlights = Vector4.Lerp(_PostHighlightsSource, _PostHighlightsDestination, Percent);
            _PostShadows = Vector4.Lerp(_PostShadowsSource, _PostShadowsDestination, Percent);
            _PostTone = Vector4.Lerp(_PostToneSource, _PostToneDestination, Percent);
        }

        
        /// <summary>
        /// Fade for this scene only, doesn't influence the whole game
        /// </summary>
        public void SetFade(float Fade, float Duration)
        {
            // Globals.PauseRoom stays true until _UpdateFade sees the fade reach its target. The
            // speed is per Update, spreading the fade over Duration seconds at 60 updates per
            // second. For example, Duration 0.5 steps by 1/30 per Update.
            Globals.PauseRoom = true;
            _FadeTarget = Fade;
            if (Duration == 0)
            {
                _FadeSpeed = 1;
                _Fade = _FadeTarget;
            }
            else
            {
                _FadeSpeed = 1f / Duration / 60.0F;
            }
        }
        /// <summary>
        /// Steps toward the target without overshooting. Because PauseRoom is cleared on every call
        /// in which _Fade already equals _FadeTarget, any pause set elsewhere also ends at the next
        /// Update while no fade is running.
        /// </summary>
        void _UpdateFade()
        {
            if (_Fade < _FadeTarget)
            {
                _Fade += _FadeSpeed;
                if (_Fade > _FadeTarget)
                {
                    _Fade = _FadeTarget;
                }
            }
            else if (_Fade > _FadeTarget)
            {
                _Fade -= _FadeSpeed;
                if (_Fade < _FadeTarget)
                {
                    _Fade = _FadeTarget;
                }
            }

            if (_Fade == _FadeTarget)
                Globals.PauseRoom = false;
                
            
        }

        [Browsable(false)]
        public List<C2Script> ActiveScriptList
        {
            get
            {
                return (_ActiveScriptList);
            }
        }
        [Browsable(false)]
        public List<CGameObject> AnimatorList
        {
            get
            {
                return (_AnimatorList);
            }
        }

        /// <summary>
        /// Only records the request; Update performs the change at its next start. An empty spawn
        /// name becomes null. OrNextSpawnLocation is used when no spawn object is named or none
        /// with that name exists.
        /// </summary>
        public void SetNextRoom(string NextRoom, string NextSpawnName, Vector2 OrNextSpawnLocation, Vector2 NextSpawnVelocity, bool RebuildMapNetwork)
        {
            _NextRoom = NextRoom;
            _NextSpawnName = NextSpawnName;
            if (_NextSpawnName == "")
            {
                _NextSpawnName = null;
            }
            _NextSpawnLocation = OrNextSpawnLocation;
            _NextSpawnVelocity = NextSpawnVelocity;
            _RebuildMapNetwork = RebuildMapNetwork;
        }

        [Description("Friendly name of this room to show to the player.")]
        public string LevelName
        {
            get { return _LevelName; }
            set { _LevelName = value; }
        }
        [Description("Size of this room in pixels.")]
        public Rectangle LevelSize
        {
            get { return _LevelSize; }
            set { _LevelSize = value; }
        }
        [Description("Downward acceleration due to gravity in pixels per frame.")]
        public float LevelGravity
        {
            get { return _LevelGravity; }
            set { _LevelGravity = value; }
        }
        [Description("Horizontal movement resistance. The smaller the number, the greater the resistance.")]
        public float LevelResistance
        {
            get { return _LevelResistance; }
            set { _LevelResistance = value; }
        }
        [Description("Horizontal air movement resistance. The smaller the number, the greater the resistance.")]
        public float LevelAirResistance
        {
            get { return _LevelAirResistance; }
            set { _LevelAirResistance = value; }
        }
        [Description("When set to true, room will not be accounted for in pathfinding")]
        public bool DoNotPathThrough
        {
            get { return _DoNotPathThrough; }
            set { _DoNotPathThrough = value; }
        }
        public bool CreditsRoom
        {
            get { return _CreditsRoom; }
            set { _CreditsRoom = value; }
        }


        /// <summary>
        /// The object is owned by this scene from now on, but it joins the live list only at the
        /// next merge.
        /// </summary>
        public void AddGameObject(CGameObject GameObject)
        {
            GameObject.Scene = this;
            _AddGameObjectList.Add(GameObject);
        }
        /// <summary>
        /// Puts the object straight into the live list and takes it out of the pending list, so it
        /// is not added twice at the next merge.
        /// </summary>
        public void AddGameObjectRightNow(CGameObject GameObject)
        {
            GameObject.Scene = this;
            _AddGameObjectList.Remove(GameObject);
            _GameObjectList.AddLast(GameObject);
        }
        /// <summary>
        /// Removes the object from both lists.
        /// </summary>
        public void RemoveGameObject(CGameObject GameObject)
        {
            _GameObjectList.Remove(GameObject);
            _AddGameObjectList.Remove(GameObject);
        }
        /// <summary>
        /// Searches pending objects, then live ones, and looks only one level into Children. Deeper
        /// descendants are not found by this variant.
        /// </summary>
        public CGameObject FindGameObjectWithNameC(string Name)
        {
            CGameObject GameObject;
            CGameObject ChildGameObject;

            foreach (CGameObject BBB in _AddGameObjectList)
            {
                GameObject = BBB;

                if (GameObject.Name == Name)
                {
                    return (GameObject);
                }
                if (GameObject.Children != null)
                {
                    foreach (CGameObject AAA in GameObject.Children)
                    {
                        ChildGameObject = AAA;
                        if (ChildGameObject.Name == Name)
                        {
                            return (ChildGameObject);
                        }
                    }
                }
            }

            foreach (CGameObject SomeObject in _GameObjectList)
            {
                GameObject = SomeObject;

                if (GameObject.Name == Name)
                {
                    return (GameObject);
                }

                if (GameObject.Children != null)
                {
                    foreach (CGameObject CGO in GameObject.Children)
                    {
                        ChildGameObject = CGO;
                        if (ChildGameObject.Name == Name)
                        {
                            return (ChildGameObject);
                        }
                    }
                }
            }

            return (null);
        }
        /// <summary>
        /// Same search order as FindGameObjectWithNameC, but each object's whole subtree is
        /// searched depth first. The first match wins.
        /// </summary>
        public CGameObject FindGameObjectWithName(string Name)
        {
            CGameObject GameObject;
            CGameObject ChildResult;

            foreach (CGameObject BBB in _AddGameObjectList)
            {
                GameObject = BBB;
                ChildResult = CheckForGameObjectName(GameObject, Name);
                if (ChildResult != null)
                    return (ChildResult);
            }

            foreach (CGameObject SomeObject in _GameObjectList)
            {
                GameObject = SomeObject;
                ChildResult = CheckForGameObjectName(GameObject, Name);
                if (ChildResult != null)
                    return (ChildResult);
            }

            return (null);
        }
        /// <summary>
        /// Pre-order search: the object itself, then each child's subtree in order.
        /// </summary>
        CGameObject CheckForGameObjectName(CGameObject GameObject, string Name)
        {
            if (GameObject.Name == Name)
                return (GameObject);

            if (GameObject.Children != null)
            {
                foreach (CGameObject ChildGameObject in GameObject.Children)
                {
                    CGameObject ChildResult = CheckForGameObjectName(ChildGameObject, Name);
                    if (ChildResult != null)
                        return (ChildResult);
                }
            }

            return (null);
        }
        /// <summary>
        /// Collects at most one match per top-level object, because CheckForGameObjectName stops at
        /// the first hit in a subtree. A root and its child both named "Door" yield only the root.
        /// </summary>
        public CGameObject[] FindGameObjectsWithName(string Name)
        {
            List<CGameObject> Result = new List<CGameObject>();
            CGameObject GameObject;
            CGameObject ChildResult;

            foreach (CGameObject BBB in _AddGameObjectList)
            {
                GameObject = BBB;
                ChildResult = CheckForGameObjectName(GameObject, Name);
                if (ChildResult != null)
                    Result.Add(ChildResult);
            }

            foreach (CGameObject SomeObject in _GameObjectList)
            {
                GameObject = SomeObject;
                ChildResult = CheckForGameObjectName(GameObject, Name);
                if (ChildResult != null)
                    Result.Add(ChildResult);
            }

            return (Result.ToArray());
        }
        /// <summary>
        /// Only top-level objects are checked, pending ones first, using their Tags.Contains.
        /// </summary>
        public CGameObject FindGameObjectWithTag(string Tag)
        {
            CGameObject GameObject;

            foreach (CGameObject CGO1 in _AddGameObjectList)
            {
                GameObject = CGO1;
                if (GameObject.Tags.Contains(Tag))
                {
                    return (GameObject);
                }
            }

            foreach (CGameObject SomeObject in _GameObjectList)
            {
                GameObject = SomeObject;
                if (GameObject.Tags.Contains(Tag))
                {
                    return (GameObject);
                }
            }

            return (null);
        }
        public CGameObject[] FindGameObjectsWithTag(string Tag)
        {
            List<CGameObject> Result = new List<CGameObject>();

            CGameObject GameObject;

            foreach (CGameObject CGO2 in _AddGameObjectList)
            {
                GameObject = CGO2;
                if (GameObject.Tags.Contains(Tag))
                {
                    Result.Add(GameObject);
                }
            }

            foreach (CGameObject SomeObject in _GameObjectList)
            {
                GameObject = SomeObject;
                if (GameObject.Tags.Contains(Tag))
                {
                    Result.Add(GameObject);
                }
            }

            return (Result.ToArray());
        }

        /// <summary>
        /// Searches live objects and all their descendants. Edges are inclusive, so a point exactly
        /// on a box border counts.
        /// </summary>
        public CGameObject[] FindGameObjects(Vector2 Point)
        {
            List<CGameObject> ResultList = new List<CGameObject>();

            foreach (CGameObject GameObject in _GameObjectList)
            {
                _FindGameObjects(GameObject, Point, ResultList);
            }

            return (ResultList.ToArray());
        }
        void _FindGameObjects(CGameObject GameObject, Vector2 Point, List<CGameObject> ResultList)
        {
            Rectangle CollisionBox = GameObject.CollisionBoxWorld;
            if (Point.X >= CollisionBox.Left &&
                Point.X <= CollisionBox.Right &&
                Point.Y >= CollisionBox.Top &&
                Point.Y <= CollisionBox.Bottom)
            {
                ResultList.Add(GameObject);
            }

            if (GameObject.Children != null)
            {
                for (int i = 0; i < GameObject.Children.Count; i++)
                {
                    _FindGameObjects(GameObject.Children[i], Point, ResultList);
                }
            }
        }

        /// <summary>
        /// A negative width or height is flipped so the rectangle can be given from any corner. X
        /// 100 with width -30 becomes X 70, width 30.
        /// </summary>
        public CGameObject[] FindGameObjects(Rectangle Rectangle)
        {
            if (Rectangle.Width < 0)
            {
                Rectangle.Width = -Rectangle.Width;
                Rectangle.X = Rectangle.X - Rectangle.Width;
            }
            if (Rectangle.Height < 0)
            {
                Rectangle.Height = -Rectangle.Height;
                Rectangle.Y = Rectangle.Y - Rectangle.Height;
            }

            List<CGameObject> ResultList = new List<CGameObject>();

            foreach (CGameObject GameObject in _GameObjectList)
            {
                _FindGameObjects(GameObject, Rectangle, ResultList);
            }

            return (ResultList.ToArray());
        }
        /// <summary>
        /// An object matches only when its box lies fully inside the rectangle, edges inclusive.
        /// Children are tested on their own, whether or not the parent matched.
        /// </summary>
        public void _FindGameObjects(CGameObject GameObject, Rectangle Rectangle, List<CGameObject> ResultList)
        {
            Rectangle CollisionBox = GameObject.CollisionBoxWorld;
            if (Rectangle.Right >= CollisionBox.Right && 
                Rectangle.Left <= CollisionBox.Left && 
                Rectangle.Bottom >= CollisionBox.Bottom && 
                Rectangle.Top <= CollisionBox.Top)
            {
                ResultList.Add(GameObject);
            }

            if (GameObject.Children != null)
            {
                for (int i = 0; i < GameObject.Children.Count; i++)
                {
                    _FindGameObjects(GameObject.Children[i], Rectangle, ResultList);
                }
            }
        }

        [Description("The name of the song to play in this room. Leave blank to keep playing the song that was playing from the last room.")]
        public string CurrentSong
        {
            get { return _CurrentSong; }
            set { _CurrentSong = value; }
        }
        [Description("The volume of the song to play in this room. 1.0 is 100% volume. Set to less than zero to keep the volume that was playing from the last room.")]
        public float CurrentSongVolume
        {
            get { return _CurrentSongVolume; }
            set { _CurrentSongVolume = value; }
        }
        [Description("Time in seconds for volume transition to take.")]
        public float CurrentSongFadeDuration
        {
            get { return _CurrentSongFadeDuration; }
            set { _CurrentSongFadeDuration = value; }
        }
        [Browsable (false)]
        public string NextSong
        {
            get { return _NextSong; }
            set { _NextSong = value; }
        }
        [Browsable(false)]
        public float NextSongVolume
        {
            get { return _NextSongVolume; }
            set { _NextSongVolume = value; }
        }
        [Browsable(false)]
        public float NextSongFadeDuration
        {
            get { return _NextSongFadeDuration; }
            set { _NextSongFadeDuration = value; }
        }

        /// <summary>
        /// Runs in one of two modes. Without a pending song, it starts this room's song when it
        /// differs from what the play state is playing, then eases the volume toward the song
        /// volume times the music setting. With a pending song, it fades to 0, switches, and adopts
        /// the new song's volume and fade duration. Without a play state, nothing is started and a
        /// pending song stays pending.
        /// </summary>
        public void _UpdateSong()
        {
            #region If not changing songs
            if (_NextSong == null)
            {
                // Comparing against PlayState.CurrentSong means a room using the song that is
                // already playing does not restart it. An empty or null song name leaves the old
                // song running.
                if (PlayState != null && PlayState.CurrentSong != _CurrentSong)
                {
                    if ((_CurrentSong != null) && (_CurrentSong != ""))
                    {
                        MediaPlayer.IsRepeating = true;
                        // Playback starts at volume 0, and the easing below raises it to the
                        // target.
                        MediaPlayer.Volume = 0;
                        Song SongData = Globals.ResourceManager.LoadSong(_CurrentSong);
                        if (SongData != null)
                        {
                            MediaPlayer.Play(SongData);
                        }

                        PlayState.CurrentSong = _CurrentSong;
                    }
                }

                _SongVolume = MathHelper.Traverse(_SongVolume, _CurrentSongVolume * Globals.Configuration.MusicVolume, _CurrentSongFadeDuration * (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds);
                MediaPlayer.Volume = _SongVolume;
            }
            #endregion
            #region If changing songs
            else
            {
                // When the play state already plays the next song, the second branch only adopts
                // its volume settings and clears the request, without a fade.
                if (PlayState != null && PlayState.CurrentSong != _NextSong)
                {
                    #region Decrease Volume
                    _SongVolume = MathHelper.Traverse(_SongVolume, 0, _NextSongFadeDuration * (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds);
                    MediaPlayer.Volume = _SongVolume;
                    #endregion
                    #region When Finished
                    // The new song starts only after the old one has faded fully to zero. The
                    // current song then takes over the next song's volume and fade duration.
                    if (_SongVolume == 0)
                    {
                        _CurrentSong = _NextSong;
                        _CurrentSongVolume = _NextSongVolume;
                        _CurrentSongFadeDuration = _NextSongFadeDuration;
                        _NextSong = null;
                        PlayState.CurrentSong = _CurrentSong;
                        Song SongData = Globals.ResourceManager.LoadSong(_CurrentSong);
                        if (SongData != null)
                        {
                            MediaPlayer.Play(SongData);
                        }
                    }
                    #endregion
                }
                else if (PlayState != null)
                {
                    _CurrentSongVolume = _NextSongVolume;
                    _CurrentSongFadeDuration = _NextSongFadeDuration;
                    _NextSong = null;
                }
            }
            #endregion
        }
        /// <summary>
        /// Only queues the change; _UpdateSong performs the fade-out and the switch.
        /// </summary>
        public void SetNextSong(string Song, float Volume, float FadeDuration)
        {
            _NextSong = Song;
            _NextSongVolume = Volume;
            _NextSongFadeDuration = FadeDuration;
        }
        /// <summary>
        /// Changes the target volume; _UpdateSong eases toward it using FadeDuration.
        /// </summary>
        public void SetSongVolume(float Volume, float FadeDuration)
        {
            _CurrentSongVolume = Volume;
            _CurrentSongFadeDuration = FadeDuration;
        }

        public void AddSoundEffect(CSoundEffect SoundEffect)
        {
            _SoundEffectList.Add(SoundEffect);
        }
        /// <summary>
        /// Finished effects are removed in place, and i is decremented so the element that slid
        /// into the slot is not skipped.
        /// </summary>
        void _UpdateSoundEffects()
        {
            for (int i = 0; i != _SoundEffectList.Count; i++)
            {
                CSoundEffect SoundEffect = _SoundEffectList[i];
                if (SoundEffect.IsDone)
                {
                    _SoundEffectList.RemoveAt(i);
                    i--;
                    continue;
                }
                SoundEffect.Update();
            }
        }

        public bool PlayingVideo
        {
            get
            {
                return (_PlayingVideo);
            }
            set
            {
                _PlayingVideo = value;
            }
        }
        public bool FinishedPlayback
        {
            get
            {
                return (_FinishedPlayback);
            }
            set
            {
                _FinishedPlayback = value;
            }
        }

        public bool HideWellalorAndHUD
        {
            get
            {
                return (_HideWellalorAndHUD);
            }
            set
            {
                _HideWellalorAndHUD = value;
            }
        }

        [Description("List all of the prefabs that you expect this room will need to load.")]
        public List<CStringWrapper> PreloadPrefabList
        {
            get
            {
                return (_PreloadPrefabList);
            } 
            set
            {
                _PreloadPrefabList = value;
            }
        }

        public void ClearPrefabCache()
        {
            _CachedPrefabDictionary.Clear();
        }
        /// <summary>
        /// Returns the prefab file's bytes, or null when the file can't be opened. The path is
        /// lowercased, backslashes become slashes, and ".prefab" is appended if missing:
        /// "Enemies\\Drone" becomes "enemies/drone.prefab". The global cache is checked first and
        /// wins without being copied into this scene's cache. The stream's position is left
        /// wherever the last reader stopped, so callers must Seek before reading.
        /// </summary>
        public MemoryStream CachePrefab(string PrefabSource)
        {
            MemoryStream Result = null;

            string FixedPrefabSource = PrefabSource.ToLower().Replace('\\', '/');
            if (!FixedPrefabSource.EndsWith(".prefab"))
            {
                FixedPrefabSource += ".prefab";
            }

            if (Globals.GlobalCachedPrefabDictionary.ContainsKey(FixedPrefabSource))
            {
                Result = Globals.GlobalCachedPrefabDictionary[FixedPrefabSource];
                return (Result);
            }
            if (_CachedPrefabDictionary.ContainsKey(FixedPrefabSource))
            {
                Result = _CachedPrefabDictionary[FixedPrefabSource];
            }
            else
            {
                Stream FileStream = Globals.FileManager.OpenFile("Prefabs/" + FixedPrefabSource);
            
                if (FileStream != null)
                {
                    Result = new MemoryStream();
                    // The whole file is copied into memory so later spawns can read it without
                    // reopening the file.
                    byte[] DataBuffer = new byte[FileStream.Length];
                    FileStream.Read(DataBuffer, 0, (int)FileStream.Length);
                    Result.Write(DataBuffer, 0, DataBuffer.Length);
                    FileStream.Close();

                    _CachedPrefabDictionary[FixedPrefabSource] = Result;

                    // A throwaway object is loaded and Preloaded, then removed from the pending
                    // list, so the prefab's resources are prepared without the object joining the
                    // scene.
                    CGameObject PrefabGameObject = new CGameObject(this);
                    Result.Seek(0, SeekOrigin.Begin);
                    PrefabGameObject.Load(Result, null);
                    PrefabGameObject.Preload();

                    _AddGameObjectList.Remove(PrefabGameObject);

                    Globals.Console.Print("Preloaded Prefab: " + FixedPrefabSource);
                }
                else
                    Globals.Console.Print("Unable to load prefab: " + FixedPrefabSource);
            }
            
            return (Result);
        }
        /// <summary>
        /// Builds a new object from the cached prefab at Location. Name and Tags override the
        /// prefab's values only when non-null. The object is started at once, and its OnRoomStart
        /// triggers also run immediately. An empty source returns null.
        /// </summary>
        public CGameObject SpawnPrefab(string PrefabSource, bool Storable, string Name, string Tags, Vector2 Location)
        {
            if (PrefabSource == "")
                return (null);

            MemoryStream MemoryData = CachePrefab(PrefabSource);

            if (MemoryData != null)
            {
                // The cached stream is shared, so it is rewound before every load.
                MemoryData.Seek(0, SeekOrigin.Begin);

                CGameObject NewParticle = new CGameObject(this);
                NewParticle.Load(MemoryData, null);
                if(Name != null)
                    NewParticle.Name = Name;
                if (Tags != null)
                    NewParticle.Tags = Tags;
                NewParticle.Location = Location;
                NewParticle.Storable = Storable;
                NewParticle.Start();
                    
                IBehavior[] ScriptTriggerBehaviorList = NewParticle.FindBehaviors(BEScriptTrigger.TypeCode);
                for (int i = 0; i < ScriptTriggerBehaviorList.Length; i++)
                {
                    BEScriptTrigger D = ScriptTriggerBehaviorList[i] as BEScriptTrigger;
                    if (D.Trigger == BEScriptTrigger.ETrigger.OnRoomStart)
                    {
                        D.Execute();
                    }
                }

                return (NewParticle);
            }

            return (null);
        }


        /// <summary>
        /// Clear supplies the defaults; it checks the globals it uses for null.
        /// </summary>
        public CScene()
        {
            Clear();
        }
        /// <summary>
        /// Merges pending objects, sizes the quad tree, and starts every object. In editor mode the
        /// camera zoom is left alone, and the OnRoomStart triggers run only when Globals.EditorMode
        /// is false. Update calls this after loading each new room.
        /// </summary>
        public void Start(bool EditorMode = false)
        {
            // A credits room resets the player state through PlayerState.New.
            if (CreditsRoom)
            {
                Globals.PlayerState.New();
            }

            // reset brightness offset 
            if (Globals.PlayerState != null && Globals.PlayerState.GlobalPostBrightness != 0)
                _PostBrightness = Globals.PlayerState.GlobalPostBrightness;
            // A nonzero global brightness replaces the room's value just before this. The result
            // is stored before the option offset is added, so ForceUpdateBrightness can rebuild
            // the total later.
            _OldPostBrightness = _PostBrightness;
            // Only a positive option adds brightness here. Option 5 adds 0.1.
            if (Globals.Configuration != null && Globals.Configuration.OptionBrightness > 0)
            {
                _PostBrightness += ConvertBrightnessValue(Globals.Configuration.OptionBrightness);
            }


            if(Globals.ResourceManager != null)
            {
                _Texture_ItemSelector = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
                _Texture_ItemSelector_Edges = new Rectangle(90, 90, 90, 90);
            }

            //set the screen to the correct values
            if (_Camera != null &&
                !EditorMode)
            {
                _Camera.Scale = _Zoom;
                _Camera.ScaleDefault = _Zoom;
            }

            // Prefabs are cached before objects start, so objects that spawn them during Start
            // read from memory.
            for (int i = 0; i < _PreloadPrefabList.Count; i++)
            {
                CachePrefab(_PreloadPrefabList[i].Value);
            }

            for (int i = 0; i < _AddGameObjectList.Count; i++)
            {
                _GameObjectList.AddLast(_AddGameObjectList[i]);
            }
            _AddGameObjectList.Clear();

            //set quad tree to fit all game objects in room
            int tileSize = 500;
            // The quad tree is a square centred on the level, built from 500-pixel tiles, with one
            // tile more than the larger dimension needs. A 1200x700 level gives x 3, y 2, r 3, and
            // a 1500x1500 area at (-150, -400) relative to the level's origin.
            int x = _LevelSize.Width / tileSize + 1;
            int y = _LevelSize.Height / tileSize + 1;
            int r = MathHelper.Max(x, y);
            Rectangle QuadTreeArea = new Rectangle();
            QuadTreeArea.Width = r * tileSize;
            QuadTreeArea.Height = r * tileSize;
            QuadTreeArea.X = (int)((QuadTreeArea.Width - _LevelSize.Width) * -0.5f) + _LevelSize.X;
            QuadTreeArea.Y = (int)((QuadTreeArea.Height - _LevelSize.Height) * -0.5f) + _LevelSize.Y;
            // The second argument is the integer square root of the tile count: 1 for r 3, and 2
            // for r 4 to 8.
            _GameObjectQuadTree.Initialize(QuadTreeArea, (int)Math.Sqrt(r));

            //start up game objects
            LinkedListNode<CGameObject> GameObjectNode = _GameObjectList.First;
            while (GameObjectNode != null)
            {
                GameObjectNode.Value.Start();

                GameObjectNode = GameObjectNode.Next;
            }
            // set initial highlight after collision detection as been prepared
            if(_InitialHighlight != null && _InitialHighlight != "")
                HighlightedUserInterfaceControl = FindGameObjectWithName(_InitialHighlight);

            // The OnRoomStart triggers run only after every object has started, so their scripts
            // can find and use any object in the room.
            if (!Globals.EditorMode)
            {
                GameObjectNode = _GameObjectList.First;
                while (GameObjectNode != null)
                {
                    IBehavior[] ScriptTriggerBehaviorList = GameObjectNode.Value.FindBehaviors(BEScriptTrigger.TypeCode);
                    for (int i = 0; i < ScriptTriggerBehaviorList.Length; i++)
                    {
                        BEScriptTrigger D = ScriptTriggerBehaviorList[i] as BEScriptTrigger;
                        if (D.Trigger == BEScriptTrigger.ETrigger.OnRoomStart)
                        {
                            D.Execute();
                        }
                    }

                    GameObjectNode = GameObjectNode.Next;
                }
            }
        }
        /// <summary>
        /// Runs one frame: the video state, any pending room change, merging of new objects, the
        /// object update or script-only update, music, sound, post-process, fade, menu input, and
        /// finally removal of inactive objects.
        /// </summary>
        public void Update()
        {
            //video
            if (MyPlayer != null)
                if (MyPlayer.State == MediaState.Stopped)
                {
                    // A stopped player with PlayingVideo set means playback has ended, so the
                    // player is dropped and FinishedPlayback is raised. A stopped player without
                    // the flag is a newly loaded video, and it starts playing here.
                    if (PlayingVideo)
                    {
                        MyPlayer = null;
                        PlayingVideo = false;
                        FinishedPlayback = true;
                    }
                    else
                    {
                        MyPlayer.IsLooped = false;
                        MyPlayer.Play(MyVideo);
                        PlayingVideo = true;
                        FinishedPlayback = false;
                    }
                }

            //clear out draw loop for next frame
            SceneDrawer.ClearDrawLists();

            LinkedListNode<CGameObject> GameObjectNode;

            Globals.CurrentActivity = "ClearDrawLists";
        
            //load next room if needed
            if (_NextRoom != null)
            {
                // The room change happens entirely inside this frame. It opens the new file, runs
                // OnRoomEnd scripts to completion, saves the current room, clears the scene,
                // re-adds the player objects, loads the room and any checkpoint, starts the room,
                // places the player, and resets the camera.
                Globals.CurrentActivity = "Loading Next Room";
                
                Stream CurrentFile = Globals.FileManager.OpenFile(_NextRoom);
                // If the file cannot be opened, the request is dropped and the rest of this Update
                // is skipped.
                if (CurrentFile == null)
                {
                    Globals.Console.Print("Error, can't open room: \"" + _NextRoom + "\"", Color.Red);
                    _NextRoom = null;
                    return;
                }

                if(!Globals.EditorMode)
                {
                    // Triggers that fired OnRoomEnd are collected so their scripts can be driven
                    // to completion below.
                    List<BEScriptTrigger> ScriptTriggerList = new List<BEScriptTrigger>();
                    GameObjectNode = _GameObjectList.First;
                    while (GameObjectNode != null)
                    {
                        IBehavior[] ScriptTriggerBehaviorList = GameObjectNode.Value.FindBehaviors(BEScriptTrigger.TypeCode);
                        foreach (IBehavior B in ScriptTriggerBehaviorList)
                        {
                            BEScriptTrigger D = B as BEScriptTrigger;
                            if (D.Trigger == BEScriptTrigger.ETrigger.OnRoomEnd)
                            {
                                D.Execute();
                                ScriptTriggerList.Add(D);
                            }
                        }

                        GameObjectNode = GameObjectNode.Next;
                    }

                    // The scripts are updated in a loop until none reports IsScriptRunning. This
                    // all happens within this one frame, before the room is saved and cleared.
                    bool StillRecursive = true;
                    while (StillRecursive)
                    {
                        StillRecursive = false;


                        for (int i = 0; i < ScriptTriggerList.Count; i++)
                        {
                            if (ScriptTriggerList[i].IsScriptRunning)
                            {
                                ScriptTriggerList[i].Update(Globals.TimeManager);

                                if (ScriptTriggerList[i].IsScriptRunning)
                                {
                                    StillRecursive = true;
                                }
                            }
                        }
                    }
                }

                

                
                // Saves only the game object layer (the level layer is skipped) into the save slot
                // under the current room's name. Loading the same room later restores this state
                // as its checkpoint.
                if (_CurrentRoom != null)
                {
                    Stream SaveSlotFile = Globals.SaveManager.OpenSaveSlotFileForSave(CurrentRoom);
                    if (SaveSlotFile != null)
                    {
                        Save(SaveSlotFile, true, false);
                        SaveSlotFile.Close();
                    }
                }

                // The aim vector is copied out before Clear so it carries over to the new room.
                BEPlayerController PreviousPlayerController = (BEPlayerController)Globals.PlayerGameObject.FindBehavior(BEPlayerController.TypeCode);
                Globals.LastAimVector = PreviousPlayerController.TargetingSystem.RealAimVector;

                // Clear empties both object lists, so the player's camera, the player and any
                // companion core are queued again to persist into the new room.
                Clear();
                AddGameObject(Globals.PlayerCameraGameObject);
                AddGameObject(Globals.PlayerGameObject);


                BEPlayerController PlayerCompanionCore = Globals.PlayerGameObject.FindBehavior(PreviousPlayerController.GetInstanceTypeCode()) as BEPlayerController;
                if (PlayerCompanionCore != null)
                {
                    if (PlayerCompanionCore.CompanionCore != null)
                        AddGameObject(PlayerCompanionCore.CompanionCore);
                }



                Globals.PlayerGameObject.ChangeScene(); // this changes the scne of the player invader with the current one
                Stream CheckPointFile = Globals.SaveManager.OpenSaveSlotFileForLoad(_NextRoom);
                // With a checkpoint file present, the room file's default-layer objects are
                // skipped, and the checkpoint supplies them instead. The checkpoint is loaded
                // without its level layer, so room properties come from the room file.
                Load(CurrentFile, true, true, (CheckPointFile == null), true);
                CurrentFile.Close();

                if (CheckPointFile != null)
                {
                    Load(CheckPointFile, true, false, true, false);
                    CheckPointFile.Close();
                }

                // The camera comes from the persistent player camera object, not from the loaded
                // room.
                _Camera = Globals.PlayerCameraGameObject.FindBehavior(BECamera.TypeCode) as BECamera;

                _CurrentRoom = _NextRoom;
                // Start merges the re-added player objects, starts every object, and runs
                // OnRoomStart, all before the player is placed below.
                Start();

                // Velocity is set after Start. A named spawn point found below resets it to zero.
                Globals.PlayerGameObject.Velocity = _NextSpawnVelocity;// moved this to fix _NextSpawnName's velocity too soon

                if (_NextSpawnName != null && _NextSpawnName != "")
                {
                    CGameObject NextSpawnGameObject = FindGameObjectWithName(_NextSpawnName);
                    if (NextSpawnGameObject != null)
                    {
                        // Places the player so its centre lands on the spawn object's centre. A
                        // spawn centre of (500, 300) with a player centre offset of (10, -20)
                        // gives a location of (490, 320).
                        _NextSpawnLocation = NextSpawnGameObject.CenterWorld - (Globals.PlayerGameObject.CenterWorld - Globals.PlayerGameObject.LocationWorld);
                        Globals.PlayerGameObject.Velocity = Vector2.Zero;
                    }
                }
                Globals.PlayerGameObject.Location = _NextSpawnLocation;

                // Snaps the player onto any ground up to 200 pixels below the spawn point.
                StickToGround(Globals.PlayerGameObject, 200);

                //reposition camera to fix odd transitions between rooms
                BECameraController CameraControllerBehavior = Globals.PlayerCameraGameObject.FindBehavior(BECameraController.TypeCode) as BECameraController;
                // Moving the camera object and controller onto the player and updating it once
                // starts the new room's view at the player.
                if(CameraControllerBehavior != null)
                {
                    Globals.PlayerCameraGameObject.Location = Globals.PlayerGameObject.LocationWorld;
                    CameraControllerBehavior.Location = Globals.PlayerGameObject.LocationWorld;

                    CameraControllerBehavior.Scale = _Zoom;
                    CameraControllerBehavior.ScaleDefault = _Zoom;

                    _Camera.GameObject.Update(Globals.TimeManager);
                }

                // The request is cleared only after the new room is fully set up.
                _NextRoom = null;
                _NextSpawnName = null;
                _NextSpawnLocation = Vector2.Zero;
                _NextSpawnVelocity = Vector2.Zero;
                // The map network is rebuilt only when requested, and only if a play state exists.
                if (_RebuildMapNetwork)
                {
                    _RebuildMapNetwork = false;
                    if (PlayState != null)
                    {
                        PlayState.BuildMapNetwork(_CurrentRoom);
                    }

                }
                PlayState.PauseScreen.MapScreen.ParseNewWayPointList(false);

                // unload memory from textures
                Globals.ResourceManager.ReleaseTextures();
            }

            // Objects queued during the previous frame, or during the transition, join the live
            // list before this frame's update.
            Globals.CurrentActivity = "Adding new game objects";

            //sort out all objects that have been added last frame
            foreach (CGameObject TestObject in _AddGameObjectList)
            {
                _GameObjectList.AddLast(TestObject);
            }
            _AddGameObjectList.Clear();

            //update game scene
            if (_ActiveScriptList.Count == 0 && !Globals.PauseRoom)
            {
                // Normal updates run only when no script is active and the room isn't paused. Only
                // objects without a Parent are updated here, each after the scene velocity is
                // added to its location.
                Globals.CurrentActivity = "Ready to update game objects";

                if (SceneDrawer.IsTransitioning == false)
                {
                    GameObjectNode = _GameObjectList.First;
                    while (GameObjectNode != null)
                    {
                        if (GameObjectNode.Value.Parent == null)
                        {
                            GameObjectNode.Value.Location += _SceneVelocity;
                            GameObjectNode.Value.Update(Globals.TimeManager);

                            if (_SceneVelocity != Vector2.Zero)
                            {
                                UpdateScrollQuadTree(GameObjectNode.Value);
                            }
                        }

                        GameObjectNode = GameObjectNode.Next;
                    }
                }

                Globals.CurrentActivity = "Done with update game objects";
            }
            else
            {
                // While scripts run or the room is paused, the player's sounds are stopped and
                // only the scripts, animators and camera update.
                Globals.PlayerControllerBehavior.StopWellalorSounds();
                
                Globals.CurrentActivity = "Running scripts";
                
                #region Run active scripts
                // Iterating over a copy lets scripts add to or remove from the list during their
                // own Update.
                foreach (C2Script S in _ActiveScriptList.ToArray())
                    S.Update();
                #endregion

                #region Run all animators
                // The camera still needs one update per frame. If it is not among the animators,
                // it is updated separately below.
                bool CameraObjectFound = false;
                foreach (CGameObject AnimatorGameObject in _AnimatorList.ToArray())
                {
                    AnimatorGameObject.Update(Globals.TimeManager);

                    // _Camera may be unset here, so a match only counts when a camera exists.
                    CameraObjectFound |= _Camera != null && AnimatorGameObject == _Camera.GameObject;
                }
                #endregion

                #region Update camera if it's not been animated to prevent un-updated cameras
                if (!CameraObjectFound && _Camera != null)
                {
                    _Camera.GameObject.Update(Globals.TimeManager);
                }
                
                #endregion
            }

            //update music
            Globals.CurrentActivity = "Updating Song";
            // Music, sounds, post-process and fade advance every frame, even while scripts run or
            // the room is paused.
            _UpdateSong();
            Globals.CurrentActivity = "Updating Sound effects";
            _UpdateSoundEffects();

            Globals.CurrentActivity = "Updating Post Process";
            _UpdatePostProcess();

            Globals.CurrentActivity = "Updating Fade";
            _UpdateFade();

            if (_UserInterface)
            {
                Globals.CurrentActivity = "Updating UI";
                // While the confirmation box is showing, menu input is ignored, but the selector
                // keeps easing.
                if (!PlayState.ConfirmationBox.Showing)
                {
                    //pick user interface object from mouse position
                    if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                    {
                        // A left mouse press picks by position. Otherwise one direction is read
                        // from the menu inputs, with left, right, up and down checked in that
                        // order.
                        CGameObject PickedUserInterfaceControl = PickUserInterfaceControl(new Vector2(Globals.ControlManager.MousePosition.X, Globals.ControlManager.MousePosition.Y));
                        if (PickedUserInterfaceControl != null)
                        {
                            HighlightedUserInterfaceControl = PickedUserInterfaceControl;
                        }
                    }
                    else
                    {
                        //pick user interface object from directional buttons
                        Vector2 Start = Vector2.Zero;
                        // Directional search starts from the highlighted control's centre, or from
                        // the origin when nothing is highlighted.
                        if (_HighlightedUserInterfaceControl != null)
                        {
                            Start = _HighlightedUserInterfaceControl.CenterWorld;
                        }
                        Vector2 Direction = Vector2.Zero;
                        if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
                        {
                            Direction.X = -1;
                            Direction.Y = 0;
                        }
                        else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
                        {
                            Direction.X = 1;
                            Direction.Y = 0;
                        }
                        else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                        {
                            Direction.X = 0;
                            Direction.Y = -1;
                        }
                        else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                        {
                            Direction.X = 0;
                            Direction.Y = 1;
                        }
                        if (Direction.LengthSquared() > 0)
                        {
                            CGameObject PickedUserInterfaceControl =
                                PickUserInterfaceControl(Start, Direction, _HighlightedUserInterfaceControl);
                            if (PickedUserInterfaceControl != null)
                            {
                                HighlightedUserInterfaceControl = PickedUserInterfaceControl;
                            }
                        }
                    }

                    //call on input behavior of highlighted user interface control
                    if (_HighlightedUserInterfaceControl != null)
                    {
                        // The highlighted control receives OnInput on every frame that the UI is
                        // active.
                        _HighlightedUserInterfaceControl.OnInput();
                    }
                }

                _UpdateSelectorArea();
                Globals.CurrentActivity = "End Update UI";
            }

            //clean out objects that need removed
            Globals.CurrentActivity = "Begin Object Culling";
            
            // The next node is saved first, so removing the current node does not break the walk.
            GameObjectNode = _GameObjectList.First;
            while (GameObjectNode != null)
            {
                LinkedListNode<CGameObject> NextNode = GameObjectNode.Next;

                if (!GameObjectNode.Value.Active)
                {
                    // Removed objects are detached from their parent and taken out of the quad
                    // tree using their current box before leaving the list.
                    if (GameObjectNode.Value.Parent != null)
                    {
                        GameObjectNode.Value.Parent = null;
                    }
                    _GameObjectQuadTree.Remove(GameObjectNode.Value.CollisionBoxWorld, (object)GameObjectNode.Value);
                    _GameObjectList.Remove(GameObjectNode);
                }

                GameObjectNode = NextNode;
            }

            Globals.CurrentActivity = "End Object Culling";
        }
        /// <summary>
        /// Updates editor objects when Globals.EditorMode is set, then builds the frame: BeginScene
        /// with the camera and post values, then either the video frame alone or the objects,
        /// selector, debug shapes and void masks, then EndScene.
        /// </summary>
        public void Draw()
        {
            // Without a camera, a detached object at the centre of the screen resolution carries a
            // temporary camera.
            if (_Camera == null)
            {
                Globals.CurrentActivity = "Creating a new camera";
                CGameObject Temp = new CGameObject(null);
                Temp.Location = new Vector2(Globals.ScreenResolution.X * 0.5f, Globals.ScreenResolution.Y * 0.5f);
                _Camera = new BECamera(Temp);
            }
        
            //draw everything for this frame

            LinkedListNode<CGameObject> GameObjectNode;

            // In the editor, object edit updates, culling and pending merges happen here. Unlike
            // Update's culling, this path does not detach objects from their parents.
            if (Globals.EditorMode)
            {
                Globals.CurrentActivity = "Updating Editor Objects";
                //update editor objects

                _UpdateSelectorArea();


                GameObjectNode = _GameObjectList.First;
                while (GameObjectNode != null)
                {
                    GameObjectNode.Value.UpdateEditMode();

                    GameObjectNode = GameObjectNode.Next;
                }

                GameObjectNode = _GameObjectList.First;
                while (GameObjectNode != null)
                {
                    LinkedListNode<CGameObject> NextNode = GameObjectNode.Next;

                    if (!GameObjectNode.Value.Active)
                    {
                        _GameObjectQuadTree.Remove(GameObjectNode.Value.CollisionBoxWorld, (object)GameObjectNode.Value);
                        _GameObjectList.Remove(GameObjectNode);
                    }

                    GameObjectNode = NextNode;

                }

                foreach (CGameObject TestObject in _AddGameObjectList)
                {
                    _GameObjectList.AddLast(TestObject);
                }
                _AddGameObjectList.Clear();
            }


            // Camera shake is added to the view position, and the camera scale is multiplied by
            // the interface scale. Contrast is multiplied by _Fade, so a fade of 0 passes contrast
            // 0.
            Globals.CurrentActivity = "Begin Drawing Scene";

            //begin drawing a new scene
            SceneDrawer.BeginScene
                (
                    _UserInterface,
                    Globals.ScreenResolution.X,
                    Globals.ScreenResolution.Y,
                    _Camera.GameObject.LocationWorld + _Camera.ShakeOffset,
                    _Camera.Scale * Globals.InterfaceScaleNonTitleSafe,
                    _Camera.RotationRadians,
                    _PostContrast * _Fade,
                    _PostBrightness, 
                    _PostPower,
                    _PostHighlights,
                    _PostShadows,
                    _PostTone
                );

            if (PlayingVideo)	// draw the video over everything else
            {
                if (PlayingVideo)
                {
                    SpriteBatch SB = new SpriteBatch(Globals.GraphicsDevice);
                    if (MyPlayer != null && MyPlayer.State != MediaState.Stopped)
                    {
                        VideoTexture = MyPlayer.GetTexture();
                    }

                    // The video's top-left is placed at the world position of the viewport's
                    // top-left, drawn at the texture's own size with additive blending.
                    Vector2 TL = _Camera.TransformPointFromScreenToWorld(new Vector2(Globals.GraphicsDevice.Viewport.X, Globals.GraphicsDevice.Viewport.Y));
                    Rectangle RR = new Rectangle((int)TL.X, (int)TL.Y, VideoTexture.Width, VideoTexture.Height);

                    if (VideoTexture != null)
                    {
                        SceneDrawer.AddSprite(EBlendMode.Add, VideoTexture, RR, Color.White);
                    }
                }
            }
            else //else making it so nothing else gets drawn
            {
                // Objects draw in list order.
                GameObjectNode = _GameObjectList.First;
                while (GameObjectNode != null)
                {
                    //draw all valid positions
                    GameObjectNode.Value.Draw();

                    GameObjectNode = GameObjectNode.Next;
                }

                if (_UserInterface)
                {
                    // The selector is drawn at its eased rectangle, with colour and alpha scaled
                    // by Opacity.
                    SceneDrawer.AddNinePatch(EBlendMode.Mix, _Texture_ItemSelector, _SelectorArea, _Texture_ItemSelector_Edges, Color.White * Opacity, 0.0F, Vector2.Zero, Opacity, 0);
                }

                if (Globals.DrawDebug && !Globals.EditorMode)
                {
                    Globals.CurrentActivity = "Draw F1 Debug";
                    //draw F1 debug stuff
                    _GameObjectQuadTree.Draw();
                    SceneDrawer.AddRectangle(_LevelSize, Color.Yellow);

                    _DrawQuadTreePopulation(_GameObjectQuadTree.Root);
                }
                if (Globals.DrawDebug)
                {
                    Globals.CurrentActivity = "Draw Additional F1 Debug";
                    SceneDrawer.AddRectangle(_LevelSize, Color.Red);

                    if (_MapNodeList != null)
                    {
                        // The lower line is drawn _MapHeight below the upper one, or a full level
                        // height below when _MapHeight is 0.
                        Vector2 HeightOffset = new Vector2(0, _MapHeight > 0 ? _MapHeight : _LevelSize.Height);

                        int ListLength = _MapNodeList.Length - 1;
                        for (int i = 0; i < ListLength; i++)
                        {
                            SceneDrawer.AddLine(_MapNodeList[i], _MapNodeList[i + 1], Color.Red);
                            SceneDrawer.AddLine(_MapNodeList[i] + HeightOffset, _MapNodeList[i + 1] + HeightOffset, Color.Red);
                        }
                    }
                }
                if (_DrawVoidEnable)
                {
                    Globals.CurrentActivity = "Draw Void Enabled";
                    Color VoidColor = Color.Black;

                    if (Globals.EditorMode)
                    {
                        VoidColor = Color.Lerp(Color.Peru, Color.Black, 0.75f) * 0.65f;
                    }


                    // Four 2000-pixel strips cover above, below, left and right of the level. The
                    // top and bottom strips extend past both sides to cover the corners. For a (0,
                    // 0, 1000, 800) level, the top strip is (-2000, -2000, 5000, 2000).
                    int OutOfBounds = 2000;
                    SceneDrawer.AddMaskBox(new Rectangle(_LevelSize.Left - OutOfBounds, _LevelSize.Top - OutOfBounds, (_LevelSize.Width + OutOfBounds * 2), OutOfBounds), VoidColor);
                    SceneDrawer.AddMaskBox(new Rectangle(_LevelSize.Left - OutOfBounds, _LevelSize.Bottom, (_LevelSize.Width + OutOfBounds * 2), OutOfBounds), VoidColor);
                    SceneDrawer.AddMaskBox(new Rectangle(_LevelSize.Left - OutOfBounds, _LevelSize.Top, OutOfBounds, _LevelSize.Height), VoidColor);
                    SceneDrawer.AddMaskBox(new Rectangle(_LevelSize.Right, _LevelSize.Top, OutOfBounds, _LevelSize.Height), VoidColor);

                    // Each map segment masks the area between the level top and the upper line
                    // with two triangles. It then masks the area between the lower line and the
                    // level bottom.
                    if (_MapNodeList != null)
                    {
                        for (int i = 0; i < _MapNodeList.Length - 1; i++)
                        {
                            Vector2 A = _MapNodeList[i];
                            Vector2 B = _MapNodeList[i + 1];

                            Vector2 TopA = new Vector2(A.X, _LevelSize.Top);
                            Vector2 TopB = new Vector2(B.X, _LevelSize.Top);

                            SceneDrawer.AddMaskTriangle(TopA, A, TopB, VoidColor);
                            SceneDrawer.AddMaskTriangle(A, TopB, B, VoidColor);

                            A.Y += _MapHeight;
                            B.Y += _MapHeight;

                            TopA.Y = _LevelSize.Bottom;
                            TopB.Y = _LevelSize.Bottom;

                            SceneDrawer.AddMaskTriangle(TopA, A, TopB, VoidColor);
                            SceneDrawer.AddMaskTriangle(A, TopB, B, VoidColor);
                        }
                    }
                }
            }
            Globals.CurrentActivity = "Begin Scene End Draw";
            //end drawing the scene, output this frame to screen
            SceneDrawer.EndScene();
            Globals.CurrentActivity = "End Scene End Draw";
        }

        /// <summary>
        /// Empties the scene and resets most room state to defaults. Zoom, zone, gravity,
        /// resistances, _UserInterface and song settings are not reset here; they keep their values
        /// until a later Load overwrites them.
        /// </summary>
        public void Clear()
        {
            //stop all enemies from contuing their sounds
            foreach (CGameObject GameObject in _GameObjectList)
            {
                // Enemy and turret sounds are stopped while their objects are still reachable
                // through the list.
                BEEnemyController Enemy = GameObject.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;

                if (Enemy != null)
                {
                    Enemy.StopAllSounds();
                }

                BEEnemyRotationTurret Turrent = GameObject.FindBehavior(BEEnemyRotationTurret.TypeCode) as BEEnemyRotationTurret;

                if (Turrent != null)
                {
                    Turrent.StopAllSounds();
                }
            }

            _Camera = null;
            _AddGameObjectList.Clear();
            _GameObjectList.Clear();

            // Looped instances are stopped explicitly. The whole effect list is cleared just
            // after, so no effect is updated again.
            for (int i = 0; i < _SoundEffectList.Count; i++)
            {
                CSoundEffect SoundEffect = _SoundEffectList[i];

                if (SoundEffect.SoundEffectInstance != null &&
                    SoundEffect.SoundEffectInstance.IsLooped)
                {
                    SoundEffect.SoundEffectInstance.Stop();
                }
            }

            // The quad tree returns to a 1000x1000 area; Start resizes it to the real level.
            _GameObjectQuadTree.Initialize(new Rectangle(0, 0, 1000, 1000), 1);
            _SoundEffectList.Clear();

            _CurrentRoom = null;

            _LevelSize.X = 0;
            _LevelSize.Y = 0;
            _LevelSize.Width = 1000;
            _LevelSize.Height = 1000;

            _PostEnable = false;
            _PostContrast = 1;
            _PostBrightness = 0;
            _PostPower = 1;
            _PostHighlights = Vector4.Zero;
            _PostShadows = Vector4.Zero;
            _PostTone = Vector4.Zero;

            _PostAnimating = false;

            _MapHeight = 0;
            _MapNodeList = null;

            _PreloadPrefabList.Clear();
            _CachedPrefabDictionary.Clear();

            _ActiveScriptList.Clear();
            _AnimatorList.Clear();
            SceneDrawer.ClearDrawLists();

            _PlayingVideo = false;
            _FinishedPlayback = false;
            MyPlayer = null;
            MyVideo = null;

            if (Globals.StateManager != null && PlayState != null)
            {
                PlayState.ClearHackingInterface();
            }

            if(Globals.PlayerControllerBehavior != null)
                Globals.PlayerControllerBehavior.StopWellalorSounds();

           _CreditsRoom = false;

        }
        /// <summary>
        /// Writes room properties in a fixed order. Game objects are written only when
        /// SaveGameObjectLayer is true. Load accepts keys in any order, because it checks each
        /// property by key and type.
        /// </summary>
        public void Save(Stream StreamOut, bool SaveGameObjectLayer, bool SaveLevelObjectLayer)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            //object group
            PropertyStream.Save_String("LevelName", _LevelName);
            PropertyStream.Save_SInt32x4("LevelSize", new int4(_LevelSize.X, _LevelSize.Y, _LevelSize.Width, _LevelSize.Height));
            PropertyStream.Save_Float32("LevelGravity", _LevelGravity);
            PropertyStream.Save_Float32x2("SceneVelocity", new float2(_SceneVelocity.X, _SceneVelocity.Y));
            PropertyStream.Save_SInt32("LevelDirection", (int)_LevelDirection);

            if (SaveGameObjectLayer)
            {
                // Objects are counted in a first pass because the list header needs the number of
                // entries. The count must use the same filter as the writing pass that follows.
                int GameObjectCount = 0;
                LinkedListNode<CGameObject> GameObjectNode;
                GameObjectNode = _GameObjectList.First;
                while (GameObjectNode != null)
                {
                    CGameObject GameObject = GameObjectNode.Value;
                    if (!GameObject.Storable)
                    {
                        GameObjectNode = GameObjectNode.Next;
                        continue;
                    }

                    // Objects on the Default or Level layer are counted only when that layer is
                    // saved. Objects on any other layer are always counted and written.
                    if (!((GameObject.Layer == ELayer.Default && !SaveGameObjectLayer) ||
                        (GameObject.Layer == ELayer.Level && !SaveLevelObjectLayer)))
                    {
                        // This test is the exact inverse of the skip test in the writing loop,
                        // which keeps the count equal to the number written.
                        GameObjectCount++;
                    }

                    GameObjectNode = GameObjectNode.Next;
                }

                PropertyStream.Save_List("GameObjectList", GameObjectCount);
                GameObjectNode = _GameObjectList.First;
                while (GameObjectNode != null)
                {
                    CGameObject GameObject = GameObjectNode.Value;
                    if (!GameObject.Storable)
                    {
                        GameObjectNode = GameObjectNode.Next;
                        continue;
                    }

                    if ((GameObject.Layer == ELayer.Default && !SaveGameObjectLayer) ||
                        (GameObject.Layer == ELayer.Level && !SaveLevelObjectLayer))
                    {
                        GameObjectNode = GameObjectNode.Next;
                        continue;
                    }

                    // Each object is wrapped in its own "GameObject" list entry, which Load
                    // asserts by key and type before reading it.
                    PropertyStream.Save_List("GameObject", 0);
                    GameObject.Save(StreamOut);
                    PropertyStream.Save_List_Done();

                    GameObjectNode = GameObjectNode.Next;
                }
                PropertyStream.Save_List_Done();
            }
            PropertyStream.Save_UInt32("UserInterface", (uint)(_UserInterface ? 1 : 0));
            PropertyStream.Save_String("InitialHighlight", _InitialHighlight);
            PropertyStream.Save_SInt32("DrawVoidEnable", _DrawVoidEnable ? 1 : 0);
            PropertyStream.Save_Float32("Zoom", _Zoom);
            PropertyStream.Save_String("Zone", _Zone);

            // save post processing
            PropertyStream.Save_SInt32("PostEnable", _PostEnable ? 1 : 0);
            PropertyStream.Save_Float32("PostContrast", _PostContrast);
            PropertyStream.Save_Float32("PostBrightness", _PostBrightness);
            PropertyStream.Save_Float32("PostPower", _PostPower);
            PropertyStream.Save_Float32x4("PostHighlights", new float4(_PostHighlights));
            PropertyStream.Save_Float32x4("PostShadows", new float4(_PostShadows));
            PropertyStream.Save_Float32x4("PostTone", new float4(_PostTone));

            PropertyStream.Save_SInt32("PostAnimating", _PostAnimating ? 1 : 0);
            PropertyStream.Save_Float32("PostAnimation", _PostAnimation);
            PropertyStream.Save_Float32("PostAnimationDuration", _PostAnimationDuration);

            PropertyStream.Save_Float32("PostContrastSource", _PostContrastSource);
            PropertyStream.Save_Float32("PostContrastDestination", _PostContrastDestination);

            PropertyStream.Save_Float32("PostBrightnessSource", _PostBrightnessSource);
            PropertyStream.Save_Float32("PostBrightnessDestination", _PostBrightnessDestination);

            PropertyStream.Save_Float32("PostPowerSource", _PostPowerSource);
            PropertyStream.Save_Float32("PostPowerDestination", _PostPowerDestination);

            PropertyStream.Save_Float32x4("PostHighlightsSource", new float4(_PostHighlightsSource));
            PropertyStream.Save_Float32x4("PostHighlightsDestination", new float4(_PostHighlightsDestination));

            PropertyStream.Save_Float32x4("PostShadowsSource", new float4(_PostShadowsSource));
            PropertyStream.Save_Float32x4("PostShadowsDestination", new float4(_PostShadowsDestination));

            PropertyStream.Save_Float32x4("PostToneSource", new float4(_PostToneSource));
            PropertyStream.Save_Float32x4("PostToneDestination", new float4(_PostToneDestination));
            

            // Prefab names are written raw with BinaryWriter.Write(string), which Load reads back
            // with ReadString.
            PropertyStream.Save_List("PreloadPrefabList", _PreloadPrefabList.Count);
            for (int i = 0; i < _PreloadPrefabList.Count; i++)
            {
                PropertyStream.BaseBinaryWriter.Write(_PreloadPrefabList[i].Value);
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_String("CurrentSong", _CurrentSong);
            PropertyStream.Save_Float32("CurrentSongVolume", _CurrentSongVolume);
            PropertyStream.Save_Float32("CurrentSongFadeDuration", _CurrentSongFadeDuration);

            PropertyStream.Save_Float32("LevelResistance", _LevelResistance);
            PropertyStream.Save_Float32("LevelAirResistance", _LevelAirResistance);

            // Each node is written as two floats, X then Y. The map data is omitted entirely when
            // there are no nodes.
            if (_MapNodeList != null)
            {
                PropertyStream.Save_Float32("MapHeight", _MapHeight);

                PropertyStream.Save_List("MapNodeList", _MapNodeList.Length);
                for (int i = 0; i < _MapNodeList.Length; i++)
                {
                    PropertyStream.BaseBinaryWriter.Write(_MapNodeList[i].X);
                    PropertyStream.BaseBinaryWriter.Write(_MapNodeList[i].Y);
                }
                PropertyStream.Save_List_Done();
            }
            PropertyStream.Save_SInt32("HideWellalorAndHUD", _HideWellalorAndHUD ? 1 : 0);

            PropertyStream.Save_SInt32("DoNotPathThrough", _DoNotPathThrough ? 1 : 0);
            PropertyStream.Save_SInt32("CreditsRoom", _CreditsRoom ? 1 : 0);

            PropertyStream.Save_Done();
        }
        /// <summary>
        /// Sorts live objects by their door, platform, obstructor and character behaviours; an
        /// object with several of these lands in several lists. It writes name, an empty
        /// description, zone, float bounds, and then only the door list.
        /// </summary>
        public void Save_UpgradedFormat(Stream Stream)
        {
            CPropertyStream PropertyStream = new CPropertyStream(Stream);

            List<CGameObject> DoorList = new List<CGameObject>();
            List<CGameObject> PlatformList = new List<CGameObject>();
            List<CGameObject> ObstructorList = new List<CGameObject>();
            List<CGameObject> CharacterList = new List<CGameObject>();
            List<CGameObject> OtherList = new List<CGameObject>();

            LinkedListNode<CGameObject> GameObjectNode = _GameObjectList.First;
            while (GameObjectNode != null)
            {
                CGameObject GameObject = GameObjectNode.Value;

                BEDoor Door = GameObject.FindBehavior(BEDoor.TypeCode) as BEDoor;
                if (Door != null)
                {
                    DoorList.Add(GameObject);
                }

                BEPlatform Platform = GameObject.FindBehavior(BEPlatform.TypeCode) as BEPlatform;
                if (Platform != null)
                {
                    PlatformList.Add(GameObject);
                }

                BEObstructing Obstructor = GameObject.FindBehavior(BEObstructing.TypeCode) as BEObstructing;
                if (Obstructor != null)
                {
                    ObstructorList.Add(GameObject);
                }

                BECharacter Character = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
                if (Character != null)
                {
                    CharacterList.Add(GameObject);
                }

                if (Door == null &&
                    Platform == null &&
                    Obstructor == null &&
                    Character == null)
                {
                    OtherList.Add(GameObject);
                }

                GameObjectNode = GameObjectNode.Next;
            }

            PropertyStream.Save_String("Name", _LevelName);
            PropertyStream.Save_String("Description", "");
            PropertyStream.Save_String("Zone", _Zone);
            PropertyStream.Save_Float32x4("Bounds", new float4(_LevelSize.X, _LevelSize.Y, _LevelSize.Width, _LevelSize.Height));
            
            PropertyStream.Save_List("DoorList", DoorList.Count);
            for (int i = 0; i < DoorList.Count; i++)
            {
                DoorList[i].Save(Stream);
            }
            PropertyStream.Save_List_Done();
            
        }
        public void Load(Stream StreamIn, bool LoadVariables, bool LoadScripts, bool LoadGameObjectLayer, bool LoadLevelObjectLayer)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
                    
            // Reads properties until the stream ends and matches each by key and type. Most
            // room-level properties apply only when LoadLevelObjectLayer is true. Zoom, zone, the
            // post-animation state, song volume and fade, and the flags near the end apply in
            // every case.
            while (PropertyStream.Load())
            {
                //object group
                if (PropertyStream.Check("LevelName", PropertyType.String) && LoadLevelObjectLayer)
                    _LevelName = PropertyStream.Value_String;
                else if (PropertyStream.Check("LevelSize", PropertyType.SInt32x4) && LoadLevelObjectLayer)
                    _LevelSize = new Rectangle(PropertyStream.Value_SInt32x4.X, PropertyStream.Value_SInt32x4.Y, PropertyStream.Value_SInt32x4.Z, PropertyStream.Value_SInt32x4.W);
                else if (PropertyStream.Check("LevelGravity", PropertyType.Float32) && LoadLevelObjectLayer)
                    _LevelGravity = PropertyStream.Value_Float32;
                if (_LevelGravity == 0)
                    _LevelGravity = 1.5f;
                else if (PropertyStream.Check("SceneVelocity", PropertyType.Float32x2) && LoadLevelObjectLayer)
                    _SceneVelocity = PropertyStream.Value_Float32x2.AsVector2();
                else if ((PropertyStream.Check("LevelDirection", PropertyType.SInt32) ||
                    PropertyStream.Check("Direction", PropertyType.SInt32)) && LoadLevelObjectLayer)
                {
                    // The older key "Direction" is accepted for the same value.
                    _LevelDirection = (EDirection)PropertyStream.Value_SInt32;
                }
                else if (PropertyStream.Check("GameObjectList", PropertyType.List))
                {
                    // Every listed object is read, even when its layer is filtered, so the stream
                    // advances past it.
                    PropertyStream.HandleListBegin();
                    uint Count = PropertyStream.GetListCount();
                    for (int i = 0; i < Count; i++)
                    {
                        bool ListLoaded = PropertyStream.Load();
                        System.Diagnostics.Debug.Assert(ListLoaded);
                        System.Diagnostics.Debug.Assert(PropertyStream.GetPropertyKey() == "GameObject");
                        System.Diagnostics.Debug.Assert(PropertyStream.GetPropertyType() == PropertyType.List);

                        PropertyStream.HandleListBegin();
                        // Objects built with this scene as owner end up in the pending list, since
                        // filtered ones are removed from it just below. They join the live list at
                        // the next Start or Update.
                        CGameObject GameObject = new CGameObject(this);
                        GameObject.Load(StreamIn, null);
                        // An object on a layer that this call should skip is dropped from the
                        // pending list right after reading.
                        if ((GameObject.Layer == ELayer.Default && !LoadGameObjectLayer) ||
                            (GameObject.Layer == ELayer.Level && !LoadLevelObjectLayer))
                        {
                            _AddGameObjectList.Remove(GameObject);
                        }
                        PropertyStream.HandleListEnd();

                    }
                    PropertyStream.HandleListEnd();
                }
                else if (PropertyStream.Check("UserInterface", PropertyType.UInt32) && LoadLevelObjectLayer)
                {
                    _UserInterface = (PropertyStream.Value_UInt32 != 0);
                }
                else if (PropertyStream.Check("InitialHighlight", PropertyType.String) && LoadLevelObjectLayer)
                {
                    _InitialHighlight = PropertyStream.Value_String;
                }
                else if (PropertyStream.Check("DrawVoidEnable", PropertyType.SInt32) && LoadLevelObjectLayer)
                {
                    _DrawVoidEnable = (PropertyStream.Value_SInt32 != 0);
                }
                else if (PropertyStream.Check("Zoom", PropertyType.Float32))
                    _Zoom = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Zone", PropertyType.String))
                    _Zone = PropertyStream.Value_String;

                // post processing
                else if (PropertyStream.Check("PostEnable", PropertyType.UInt32) && LoadLevelObjectLayer)
                {
                    // PostEnable is accepted as UInt32 or SInt32; Save writes SInt32.
                    _PostEnable = (PropertyStream.Value_UInt32 != 0);
                }
                else if (PropertyStream.Check("PostEnable", PropertyType.SInt32) && LoadLevelObjectLayer)
                {
                    _PostEnable = (PropertyStream.Value_SInt32 != 0);
                }
                else if (PropertyStream.Check("PostShadows", PropertyType.Float32x4) && LoadLevelObjectLayer)
                {
                    _PostShadows = PropertyStream.Value_Float32x4.AsVector4();
                }
                else if (PropertyStream.Check("PostContrast", PropertyType.Float32) && LoadLevelObjectLayer)
                {
                    _PostContrast = PropertyStream.Value_Float32;
                }
                else if (PropertyStream.Check("PostBrightness", PropertyType.Float32) && LoadLevelObjectLayer)
                {
                    _PostBrightness = PropertyStream.Value_Float32;
                }
                else if (PropertyStream.Check("PostPower", PropertyType.Float32) && LoadLevelObjectLayer)
                {
                    _PostPower = PropertyStream.Value_Float32;
                }
                else if (PropertyStream.Check("PostHighlights", PropertyType.Float32x4) && LoadLevelObjectLayer)
                {
                    _PostHighlights = PropertyStream.Value_Float32x4.AsVector4();
                }
                else if (PropertyStream.Check("PostShadows", PropertyType.Float32x4) && LoadLevelObjectLayer)
                {
                    _PostShadows = PropertyStream.Value_Float32x4.AsVector4();
                }
                else if (PropertyStream.Check("PostTone", PropertyType.Float32x4) && LoadLevelObjectLayer)
                {
                    _PostTone = PropertyStream.Value_Float32x4.AsVector4();
                }

                else if (PropertyStream.Check("PostAnimating", PropertyType.SInt32))
                    _PostAnimating = PropertyStream.Value_SInt32 != 0;
                else if (PropertyStream.Check("PostAnimation", PropertyType.Float32))
                    _PostAnimation = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PostAnimationDuration", PropertyType.Float32))
                    _PostAnimationDuration = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("PostContrastSource", PropertyType.Float32))
                    _PostContrastSource = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PostContrastDestination", PropertyType.Float32))
                    _PostContrastDestination = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("PostBrightnessSource", PropertyType.Float32))
                    _PostBrightnessSource = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PostBrightnessDestination", PropertyType.Float32))
                    _PostBrightnessDestination = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("PostPowerSource", PropertyType.Float32))
                    _PostPowerSource = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PostPowerDestination", PropertyType.Float32))
                    _PostPowerDestination = PropertyStream.Value_Float32;

                else if (PropertyStream.Check("PostHighlightsSource", PropertyType.Float32x4))
                    _PostHighlightsSource = PropertyStream.Value_Float32x4.AsVector4();
                else if (PropertyStream.Check("PostHighlightsDestination", PropertyType.Float32x4))
                    _PostHighlightsDestination = PropertyStream.Value_Float32x4.AsVector4();

                else if (PropertyStream.Check("PostShadowsSource", PropertyType.Float32x4))
                    _PostShadowsSource = PropertyStream.Value_Float32x4.AsVector4();
                else if (PropertyStream.Check("PostShadowsDestination", PropertyType.Float32x4))
                    _PostShadowsDestination = PropertyStream.Value_Float32x4.AsVector4();

                else if (PropertyStream.Check("PostToneSource", PropertyType.Float32x4))
                    _PostToneSource = PropertyStream.Value_Float32x4.AsVector4();
                else if (PropertyStream.Check("PostToneDestination", PropertyType.Float32x4))
                    _PostToneDestination = PropertyStream.Value_Float32x4.AsVector4();
                
                else if (PropertyStream.Check("PreloadPrefabList", PropertyType.List))
                {
                    // Names are appended to the existing list. Loading a room and its checkpoint
                    // can list a prefab twice, and the second entry is answered from the cache.
                    PropertyStream.HandleListBegin();
                    uint Count = PropertyStream.GetListCount();
                    for (uint i = 0; i < Count; i++)
                    {
                        CStringWrapper SW = new CStringWrapper();
                        SW.Value = PropertyStream.BaseBinaryReader.ReadString();
                        _PreloadPrefabList.Add(SW);
                    }
                    PropertyStream.HandleListEnd();
                }
                else if (PropertyStream.Check("CurrentSong", PropertyType.String) && LoadLevelObjectLayer)
                {
                    _CurrentSong = PropertyStream.Value_String;
                }
                else if (PropertyStream.Check("CurrentSongVolume", PropertyType.Float32))
                {
                    _CurrentSongVolume = PropertyStream.Value_Float32;
                }
                else if (PropertyStream.Check("CurrentSongFadeDuration", PropertyType.Float32))
                {
                    _CurrentSongFadeDuration = PropertyStream.Value_Float32;
                }
                else if (PropertyStream.Check("LevelResistance", PropertyType.Float32) && LoadLevelObjectLayer)
                    _LevelResistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("LevelAirResistance", PropertyType.Float32) && LoadLevelObjectLayer)
                    _LevelAirResistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("MapHeight", PropertyType.Float32) && LoadLevelObjectLayer)
                    _MapHeight = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("MapNodeList", PropertyType.List) && LoadLevelObjectLayer)
                {
                    PropertyStream.HandleListBegin();
                    {
                        uint Count = PropertyStream.GetListCount();
                        // The node list is replaced, not appended, and sized by the stored count.
                        _MapNodeList = new Vector2[Count];
                        for (uint i = 0; i < Count; i++)
                        {
                            _MapNodeList[i].X = PropertyStream.BaseBinaryReader.ReadSingle();
                            _MapNodeList[i].Y = PropertyStream.BaseBinaryReader.ReadSingle();
                        }
                    }
                    PropertyStream.HandleListEnd();
                }
                else if (PropertyStream.Check("HideWellalorAndHUD", PropertyType.SInt32))
                {
                    _HideWellalorAndHUD = (PropertyStream.Value_SInt32 != 0);
                }
                else if (PropertyStream.Check("DoNotPathThrough", PropertyType.SInt32))
                {
                    _DoNotPathThrough = (PropertyStream.Value_SInt32 != 0);
                }
                else if (PropertyStream.Check("CreditsRoom", PropertyType.SInt32))
                {
                    _CreditsRoom = (PropertyStream.Value_SInt32 != 0);
                }
            }
        }
        /// <summary>
        /// Returns the first LevelName property in the stream, or null if none exists. The stream
        /// is left just after that property.
        /// </summary>
        public static string LoadRoomName(Stream StreamIn)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

            while (PropertyStream.Load())
            {
                //object group
                if (PropertyStream.Check("LevelName", PropertyType.String))
                    return PropertyStream.Value_String;
            }
            return null;
        }

        // use this to clean up the list when the game changes scenes or during the in game system
        private void CleanObjectList()
        {
            // erase dead game objects out of the tree
            List<CGameObject> cleanedupObjectList = new List<CGameObject>();

            foreach (CGameObject o in GameObjectList)
            {
                if (o.Active)
                    cleanedupObjectList.Add(o);
            }

            GameObjectList.Clear();

            // add back
            foreach (CGameObject o in cleanedupObjectList)
            {
                GameObjectList.AddLast(o);
            }
        }

        // call this if you need to reset the quad tree positions after a drastic change of the scene
        private void RebuildQuadTree()
        {
            //set quad tree to fit all game objects in room
            int tileSize = 500;
            int x = _LevelSize.Width / tileSize + 1;
            int y = _LevelSize.Height / tileSize + 1;
            int r = MathHelper.Max(x, y);
            Rectangle QuadTreeArea = new Rectangle();
            QuadTreeArea.Width = r * tileSize;
            QuadTreeArea.Height = r * tileSize;
            QuadTreeArea.X = (int)((QuadTreeArea.Width - _LevelSize.Width) * -0.5f) + _LevelSize.X;
            QuadTreeArea.Y = (int)((QuadTreeArea.Height - _LevelSize.Height) * -0.5f) + _LevelSize.Y;
            _GameObjectQuadTree.Initialize(QuadTreeArea, (int)Math.Sqrt(r));
        }

        /// <summary>
        /// Draws every object's box in every cell, recursing through all child cells. Objects with
        /// a collision type are orange and those without are grey.
        /// </summary>
        void _DrawQuadTreePopulation(CQuadTree.CCell Cell)
        {
            if (Cell == null)
                return;

            foreach (Object O in Cell.ValueList)
            {
                CGameObject GameObject = O as CGameObject;

                if (GameObject != null)
                {
                    SceneDrawer.AddRectangle(GameObject.CollisionBoxWorld, GameObject.CollisionType != ECollisionType.None ? Color.Orange : Color.Gray);
                }
            }

            for (int i = 0; i < Cell.Children.Length; i++)
                _DrawQuadTreePopulation(Cell.Children[i]);
        }

        /// <summary>
        /// Loads through the content manager and creates a player. The next Update sees that player
        /// stopped, with PlayingVideo still false, and starts playback. Any exception prints a
        /// message and returns false.
        /// </summary>
        public bool LoadVideo(string videopath)
        {
            try
            {
                MyVideo = Globals._ContentManager.Load<Video>(videopath);
                if (MyVideo != null)
                {
                    MyPlayer = new VideoPlayer();
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception)
            {
                Globals.Console.Print("Video Not Found!");
                return false;
            }
        }
        /// <summary>
        /// Marks playback finished and releases the player and video. Draw then returns to drawing
        /// the scene.
        /// </summary>
        public void StopVideo()
        {
            PlayingVideo = false;
            _FinishedPlayback = true;

            if (MyPlayer != null)
            {
                MyPlayer.Stop();
                MyPlayer = null;
                MyVideo = null;
            }
        }

        /// <summary>
        /// The option value times 0.02. Option 10 gives 0.2 and a negative option gives a negative
        /// offset; the zero branch gives the same result as the formula.
        /// </summary>
        public float ConvertBrightnessValue(float value)
        {
            float result = 0;
            if (value == 0.0f)
                result = 0.0f;
            else
                result = ((value) * 0.02f);

            return result;
        }

        /// <summary>
        /// Rebuilds brightness from the stored base. Repeated calls therefore give the same result
        /// rather than stacking: a base of 0.1 with option 5 always gives 0.2. Unlike Start, a
        /// negative option value is applied here too.
        /// </summary>
        public void ForceUpdateBrightness()
        {
            if (Globals.Configuration != null)
            {
                _PostBrightness = _OldPostBrightness + ConvertBrightnessValue(Globals.Configuration.OptionBrightness);
            }
        }
        
        // stop type of enemies in scene - Sabotage Script
        public void KillAllEnemiesWithTag(string tag)
        {
            // Every tagged object with an enemy controller receives damage one more than its
            // current health, with the fixed teams and damage type shown and no armour
            // penetration.
            CGameObject[] enemies = FindGameObjectsWithTag(tag);

            if (enemies != null && enemies.Length > 0)
            {
                foreach (CGameObject enemy in enemies)
                {
                    BEEnemyController controller = enemy.FindBehavior("BEEnemyController") as BEEnemyController;

                    if(controller != null)
                    {
                        float damage = controller.CurrentHealth;
                        CDamageUnit damageUnit = new CDamageUnit(null, "Wellalor", "Rebels", damage + 1, EDamageType.Ballistic, 0.0f, 0.0f);
                        controller.DoDamage(damageUnit);
                    }
                }
            }
        }

        /// <summary>
        /// Reinserts the object under its current box, then does the same for every descendant.
        /// Update calls this while scene velocity is moving objects.
        /// </summary>
        public void UpdateScrollQuadTree(CGameObject ObjectToUpdate)
        {
            _GameObjectQuadTree.Remove(ObjectToUpdate);
            _GameObjectQuadTree.Insert(ObjectToUpdate.CollisionBoxWorld, ObjectToUpdate);

            if (ObjectToUpdate.Children != null)
            {
                foreach (CGameObject Child in ObjectToUpdate.Children)
                {
                    UpdateScrollQuadTree(Child);
                }
            }
        }
        
        /// <summary>
        /// Moves a character by its velocity using sweep tests. Velocity itself is never changed,
        /// and a zero velocity returns at once.
        /// </summary>
        public void MoveCharacter(CGameObject GameObject)
        {
            if (GameObject.Velocity == Vector2.Zero)
            {
                return;
            }

            BECharacter Character = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;

            if(Character.OnGround)
            {
                //try to move up slopes.
                Vector2 OriginalMove = GameObject.Velocity;

                Vector2 Temp;

                Temp.X = 0;
                Temp.Y =  - 30;

                // On ground, the character rises up to 30 pixels and moves horizontally at that
                // height, then comes down up to 30 pixels. A further downward sweep of 30 is
                // applied only when it is blocked, so the character follows the ground without
                // falling.
                float DownCheckX = SweepCharacter(GameObject, Temp);
                GameObject.Location += Temp * DownCheckX;

                Temp.X = OriginalMove.X;
                Temp.Y = 0;

                float StepDownCheckX = SweepCharacter(GameObject, Temp);
                GameObject.Location += Temp * StepDownCheckX;

                Temp.X = 0;
                Temp.Y = 30;

                float DownCheckY = SweepCharacter(GameObject, Temp);
                GameObject.Location += Temp * DownCheckY;

                
                Temp.X = 0;
                Temp.Y = 30;

                float OtherDownY = SweepCharacter(GameObject, Temp);

                if (OtherDownY < 1)
                {
                    GameObject.Location += Temp * OtherDownY;
                }

            }
            else
            {
                Vector2 OriginalMove = GameObject.Velocity;
                Vector2 Move = OriginalMove;

                // In the air, the full move is swept first. If blocked, the remainder is scaled by
                // (1 - T) and retried as separate X and Y sweeps for up to two rounds, letting the
                // character slide along surfaces. For example, velocity (10, 10) blocked at T 0.4
                // moves (4, 4) and leaves (6, 6) for the axis sweeps.
                float ToIntersect = SweepCharacter(GameObject, Move);

                GameObject.Location += Move * ToIntersect;

                if (ToIntersect < 1)
                {
                    OriginalMove -= ToIntersect * OriginalMove;

                    for (int i = 0; i < 2; i++)
                    {
                        if (OriginalMove.X != 0)
                        {
                            Move.X = OriginalMove.X;
                            Move.Y = 0;

                            ToIntersect = SweepCharacter(GameObject, Move);

                            GameObject.Location += Move * ToIntersect;

                            OriginalMove -= ToIntersect * OriginalMove;
                        }

                        if (OriginalMove.Y != 0)
                        {
                            Move.X = 0;
                            Move.Y = OriginalMove.Y;

                            ToIntersect = SweepCharacter(GameObject, Move);

                            GameObject.Location += Move * ToIntersect;

                            OriginalMove -= ToIntersect * OriginalMove;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the fraction of Delta, from 0 to 1, that the character can move before reaching
        /// an obstructor box or a level edge. The scan stops early once the fraction reaches 0.
        /// </summary>
        public float SweepCharacter(CGameObject GameObject, Vector2 Delta)
        {
            
            Rectangle ExtrudedCollisionBox = GameObject.GetExtrudedCollisionBox(1, Delta);

            
            //grab all the possible objects we need to check
            List<CGameObject> ResultList = new List<CGameObject>();
            PhysicsGatherGameObjects(ExtrudedCollisionBox, ResultList);

            if (Globals.DrawDebug)
            {
                SceneDrawer.AddRectangle(ExtrudedCollisionBox, Color.Yellow);
            }

            float T = 1;


            //List of colliding objects
            List<CGameObject> CollidedList = new List<CGameObject>();

            for (int i = 0; i < ResultList.Count; i++)
            {
                if (T == 0)
                    break;

                CGameObject OtherObject = ResultList[i];

                if(OtherObject.CollisionType == ECollisionType.None ||
                   OtherObject == GameObject)
                {
                    continue;
                }

                if (OtherObject.CollisionType == ECollisionType.Obstructor)
                {
                    T = MathHelper.Min(PhysicsSweepTest_Box_vs_Box(GameObject.CollisionBoxWorld, Delta, OtherObject.CollisionBoxWorld), T);
                }
                else if (OtherObject.CollisionType == ECollisionType.Platform)
                {
                    BEPlatform Platform = OtherObject.FindBehavior(BEPlatform.TypeCode) as BEPlatform;


                    if (Platform.SlopeValue != 0)
                    {
                        Vector2 PlatformNormal = new Vector2((float)Math.Cos(Platform.SlopeValue), (float)Math.Sin(Platform.SlopeValue));

                        if (Globals.DrawDebug)
                        {
                            float PlatformHeight = Platform.GetHeight(OtherObject.CollisionBoxWorld.Center.X);
                            Vector2 S;
                            S.X = OtherObject.CenterWorld.X;
                            S.Y = OtherObject.CenterWorld.Y;

                            Vector2 E = S + PlatformNormal * 100;

                            SceneDrawer.AddLine(S, E, Color.Yellow);
                        }

                        float DeltaDotNormal = Vector2.Dot(Delta, PlatformNormal);
                    }
                }
            }
            
            T = MathHelper.Min(PhysicsSweepTest_Box_vs_Level(GameObject.CollisionBoxWorld, Delta), T);
            
            
            return (T);
        }

        /// <summary>
        /// Returns the fraction of Delta that brings the box's leading edge to the level edge on
        /// each axis, taking the smaller and clamping to 0..1. A box left edge of 50 moving by -100
        /// toward a level left of 0 gives 0.5. A box already outside on an axis is not limited on
        /// that axis.
        /// </summary>
        public float PhysicsSweepTest_Box_vs_Level(Rectangle A, Vector2 Delta)
        {
            float TX = 1;
            float TY = 1;

            if(_LevelSize.Left <= A.Left && Delta.X < 0)
            {
                TX = (_LevelSize.Left - A.Left) / Delta.X;
            }
            else if(A.Right <= _LevelSize.Right && Delta.X > 0)
            {
                TX = (_LevelSize.Right - A.Right) / Delta.X;
            }

            if (_LevelSize.Top <= A.Top && Delta.Y < 0)
            {
                TY = (_LevelSize.Top - A.Top) / Delta.Y;
            }
            else if (A.Bottom <= _LevelSize.Bottom && Delta.Y > 0)
            {
                TY = (_LevelSize.Bottom - A.Bottom) / Delta.Y;
            }

            return MathHelper.Saturate(MathHelper.Min(TX, TY));
        }
        /// <summary>
        /// For example, A.Right 90 with B.Left 100 and Delta (20, 0) gives TX 0.5. That value
        /// stands only if the boxes also overlap vertically once A has moved halfway.
        /// </summary>
        public float PhysicsSweepTest_Box_vs_Box(Rectangle A, Vector2 Delta, Rectangle B)
        {
            float TX = 1;
            float TY = 1;

            // Only a gap that is shrinking on an axis limits T, and only if the boxes overlap on
            // the other axis at that fraction. The result is the earliest such contact fraction,
            // clamped to 0..1. Boxes that already overlap return 1.
            if (B.Right < A.Left && Delta.X < 0)
            {
                TX = (B.Right - A.Left) / Delta.X;
            }
            else if (A.Right < B.Left && Delta.X > 0)
            {
                TX = (B.Left - A.Right) / Delta.X;
            }
            if (TX < 1 && !(A.Top + Delta.Y * TX < B.Bottom && A.Bottom + Delta.Y * TX > B.Top))
            {
                TX = 1;
            }

            if (B.Bottom < A.Top && Delta.Y < 0)
            {
                TY = (B.Bottom - A.Top) / Delta.Y;
            }
            else if (A.Bottom < B.Top && Delta.Y > 0)
            {
                TY = (B.Top - A.Bottom) / Delta.Y;
            }
            if (TY < 1 && !(A.Left + Delta.X * TY < B.Right && A.Right + Delta.X * TY > B.Left))
            {
                TY = 1;
            }

            return MathHelper.Saturate(MathHelper.Min(TX, TY));
        }

        /// <summary>
        /// Returns B, the fraction along line A where the two infinite lines cross, found from the
        /// cross product of the two directions. It is not clamped, and line B's range is not
        /// checked. A from (0,0) to (10,0) and B from (5,-5) to (5,5) give 0.5. Parallel lines
        /// return 1.
        /// </summary>
        public float PhysicsSweepTest_LineSegment_vs_LineSegment(Vector2 LineAPointA, Vector2 LineAPointB, Vector2 LineBPointA, Vector2 LineBPointB)
        {

            float A, B, C;

            Vector2 LineADelta = LineAPointB - LineAPointA;
            Vector2 LineBDelta = LineBPointB - LineBPointA;
            
            if(LineADelta.Y / LineADelta.X != LineBDelta.Y / LineBDelta.X)
            {
                A = LineADelta.X * LineBDelta.Y - LineADelta.Y * LineBDelta.X;

                if(A != 0)
                {
                    Vector2 AminusC = LineAPointA - LineBPointA;
                    B = (AminusC.Y * LineBDelta.X - AminusC.X * LineBDelta.Y) / A;
                    C = (AminusC.Y * LineADelta.X - AminusC.X * LineADelta.Y) / A;
                    return (B);
                }                
            }
            return 1;
        }

        

        /// <summary>
        /// Works on the relative motion DeltaB - DeltaA, and each axis check runs only when its
        /// flag is set. Boxes that already overlap set T to 0.
        /// </summary>
        public void PhysicsSweepTest2(Rectangle A, Vector2 DeltaA, Rectangle B, Vector2 DeltaB, ref float T, bool DoXCheck, bool DoYCheck)
        {
            Vector2 Delta = DeltaB - DeltaA;

            float TX = 1;
            float TY = 1;

            if (MathHelper.HasOverlap(A, B))
            {
                T = 0;
            }
            else
            {
                if (DoXCheck)
                {
                    if (A.Right < B.Left && Delta.X < 0)
                    {
                        TX = (A.Right - B.Left) / Delta.X;
                    }
                    else if (B.Right < A.Left && Delta.X > 0)
                    {
                        TX = (A.Left - B.Right) / Delta.X;
                    }
                }

                if (DoYCheck)
                {
                    if (A.Bottom < B.Top && Delta.Y < 0)
                    {
                        TY = (A.Bottom - B.Top) / Delta.Y;
                    }
                    else if (B.Bottom < A.Top && Delta.Y > 0)
                    {
                        TY = (A.Top - B.Bottom) / Delta.Y;
                    }
                }

                T = MathHelper.Max(TX, TY);
            }
        }
    }
}
