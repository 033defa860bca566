using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Wellalor.Manager;
using Wellalor.Game;
using Wellalor.Game.Behavior;
using Wellalor.Graphics;
using Wellalor.State;

#if DEBUG
#endif

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Wellalor.Interface
{
    public class UIPauseScreen_Map : IUserInterface
    {
        Matrix _CameraMatrixViewBasis;
        Matrix _CameraMatrixView;
        Matrix _CameraMatrixProjection;
        Matrix _CameraMatrixViewProjection;

        Vector3 _BoundsMin;
        Vector3 _BoundsMax;

        VertexPositionTexture[] _QuadVertexArray;
        VertexPositionTexture[] _ObjectiveVertexArray;
        VertexPositionTexture[] _ObjectiveBoxVertexArray;

        Texture2D _ObjectiveTexture;
        Texture2D _ObjectiveTextureFlipped;
        Effect _MapEffect;
        Texture2D _IconPlayer, _IconDoor, _IconQuest, _IconUpgrade, _IconSave, _IconHack;

        Texture2D _CompassTexture;
        Texture2D _CompassArrow;
        Texture2D _CompassEast;
        Texture2D _CompassWest;
        Texture2D _CompassNorth;
        Texture2D _CompassSouth;

        public string NextRoomSource { get { return _NextRoomSource; } }
        public class CRoom
        {
            public Rectangle ItemArea;
            public Vector3[] DoorMarkers;
            public ERoomExploreState RoomExploreState
            {
                get { return Globals.PlayerState.GetRoomExploreState(Source); }
                set { Globals.PlayerState.SetRoomExploreState(Source, value); }
            }
            public string Source = "";
            public string Name = "";
            public string Zone = "";
            public bool DoNotPath = false;
            public VertexPositionTexture[] VertexArray = null;
            public Matrix MatrixWorld = Matrix.Identity;
            public EDirection Direction = EDirection.East;
            public List<string> _ConnectedRooms = new List<string>();
            public List<CPlayerState.CMapMarker> MapMarkerList = new List<CPlayerState.CMapMarker>();
        }
        List<CRoom> _RoomList = new List<CRoom>();
        Dictionary<string, CRoom> _RoomDictionary = new Dictionary<string, CRoom>();
        List<CRoom> _WaypointList = new List<CRoom>();
        string _NextRoomSource = "";

        Vector3 _CameraPosition = Vector3.Zero;
        float _CameraRotation = (float)(Math.PI * 5.0 / 4.0);
        float _CameraFieldOfView = 15.0f;
        bool _Flipped = false;
        string _TempObjectiveText = "";
        double _LowRotation = 1.57f;
        double _HighRotation = 4.71f;

        double _EWLowRotation = 1.57f;
        double _EWHighRotation = 4.71f;

        double _NSLowRotation = 0.0f;
        double _NSHighRotation = 3.14f;

        bool _MarkerEW = true;
        bool _ZoneFilter = false;
        bool _ShowAllOfTheRooms = false;
        bool _SnapToPlayer = false;

        Color _DoorIconColor = Color.Cyan;
        Color _RoomPlaneColor = Color.RoyalBlue;

        float _BlinkDuration = 1.0f;
        float _DoorBlinkTimer = 1.0f;

        public UIPauseScreen_Map(IUserInterface Parent)
        {
            _Parent = Parent;
            _Showing = false;

            #region Quad vertex array, used for drawing icon map markers
            _QuadVertexArray = new VertexPositionTexture[4];
            _QuadVertexArray[0].Position = new Vector3(-1.0f, -1.0f, 0.0f);
            _QuadVertexArray[0].TextureCoordinate = new Vector2(0.0f, 0.0f);
            _QuadVertexArray[1].Position = new Vector3(1.0f, -1.0f, 0.0f);
            _QuadVertexArray[1].TextureCoordinate = new Vector2(1.0f, 0.0f);
            _QuadVertexArray[2].Position = new Vector3(-1.0f, 1.0f, 0.0f);
            _QuadVertexArray[2].TextureCoordinate = new Vector2(0.0f, 1.0f);
            _QuadVertexArray[3].Position = new Vector3(1.0f, 1.0f, 0.0f);
            _QuadVertexArray[3].TextureCoordinate = new Vector2(1.0f, 1.0f);
            #endregion

            //Load class resources

            _MapEffect = Globals.ResourceManager.LoadEffect("MapEffect");
            _IconPlayer = Globals.ResourceManager.LoadTexture2D("Interface/MapPlayerArrow");
            _IconDoor = Globals.ResourceManager.LoadTexture2D("Interface/MapDoor");
            _IconQuest = Globals.ResourceManager.LoadTexture2D("Interface/MapQuest");
            _IconUpgrade = Globals.ResourceManager.LoadTexture2D("Interface/UpgradeIcon");
            _IconSave = Globals.ResourceManager.LoadTexture2D("Interface/MapSave");
            _IconHack = Globals.ResourceManager.LoadTexture2D("Interface/MapHack");

            _CompassArrow = Globals.ResourceManager.LoadTexture2D("Interface/Rotary_Compass_StationaryArrow");
            _CompassEast = Globals.ResourceManager.LoadTexture2D("Interface/Rotary_Compass_E");
            _CompassWest = Globals.ResourceManager.LoadTexture2D("Interface/Rotary_Compass_W");
            _CompassNorth = Globals.ResourceManager.LoadTexture2D("Interface/Rotary_Compass_N");
            _CompassSouth = Globals.ResourceManager.LoadTexture2D("Interface/Rotary_Compass_S");

            _CompassTexture = _CompassEast;

            #region Objective vertex array, used for drawing the objective
            _ObjectiveVertexArray = new VertexPositionTexture[4];

            _ObjectiveVertexArray[0].Position = new Vector3(0, 0, 0);
            _ObjectiveVertexArray[0].TextureCoordinate = new Vector2(0.0f, 0.0f);

            _ObjectiveVertexArray[1].Position = new Vector3(0.2f, 0,0);
            _ObjectiveVertexArray[1].TextureCoordinate = new Vector2(1.0f, 0.0f);

            _ObjectiveVertexArray[2].Position = new Vector3(0, -5, 0);
            _ObjectiveVertexArray[2].TextureCoordinate = new Vector2(0.0f, 1.0f);

            _ObjectiveVertexArray[3].Position = new Vector3(0.2f, -5, 0);
            _ObjectiveVertexArray[3].TextureCoordinate = new Vector2(1.0f, 1.0f);
            #endregion

            #region Objective vertex array, used for drawing the objective
            _ObjectiveBoxVertexArray = new VertexPositionTexture[4];

            _ObjectiveBoxVertexArray[0].Position = new Vector3(-5, -8, 0);
            _ObjectiveBoxVertexArray[0].TextureCoordinate = new Vector2(0.0f, 0.0f);

            _ObjectiveBoxVertexArray[1].Position = new Vector3(5, -8, 0);
            _ObjectiveBoxVertexArray[1].TextureCoordinate = new Vector2(1.0f, 0.0f);

            _ObjectiveBoxVertexArray[2].Position = new Vector3(-5, -5, 0);
            _ObjectiveBoxVertexArray[2].TextureCoordinate = new Vector2(0.0f, 1.0f);

            _ObjectiveBoxVertexArray[3].Position = new Vector3(5, -5, 0);
            _ObjectiveBoxVertexArray[3].TextureCoordinate = new Vector2(1.0f, 1.0f);
            #endregion
        }

        private void _ParseMapNetwork(string EntryRoom, string EntrySpawn, Vector3 EntryPointPosition)
        {
            //Fetch format fix
            EntryRoom = EntryRoom.ToLower().Replace('\\', '/');

            //Stop at rooms already added to the map
            if (_RoomDictionary.ContainsKey(EntryRoom))
                return;

            Stream _File = Globals.FileManager.OpenFile(EntryRoom);

            if (_File == null)
            {
                Debug.WriteLine("WARNING: Map maker failed to load: \"" + EntryRoom + "\"");
                return;
            }

            //Open a new scene, parse it for a levelsize convex polygon
            CScene _Scene = new CScene();
            _Scene.Load(_File, false, false, true, true);

            //Find the entry spawn
            CGameObject _EntrySpawn = _Scene.FindGameObjectWithName(EntrySpawn);
            Vector3 _EntrySpawnPosition = Vector3.Zero;
            if (_EntrySpawn == null)
                _EntrySpawn = _Scene.FindGameObjectWithName("PlayerSpawn");
            if (_EntrySpawn != null)
            {
                _EntrySpawnPosition = new Vector3(_EntrySpawn.Location.X + _EntrySpawn.CollisionBox.Width / 2, _EntrySpawn.Location.Y + _EntrySpawn.CollisionBox.Height / 2, 0.0f);
                BEDoor _DoorBehavior = _EntrySpawn.FindBehavior(BEDoor.TypeCode) as BEDoor;
                if (_DoorBehavior != null)
                {
                    if (_DoorBehavior.Direction == BEDoor.EDirection.Left)
                        _EntrySpawnPosition.X = _EntrySpawn.Location.X + _EntrySpawn.CollisionBox.Left;
                    else if (_DoorBehavior.Direction == BEDoor.EDirection.Right)
                        _EntrySpawnPosition.X = _EntrySpawn.Location.X + _EntrySpawn.CollisionBox.Right;
                }
            }

            _File.Close();

            CRoom _Room = new CRoom();
            _Room.Source = EntryRoom;
            _Room.Name = (_Scene.LevelName != "" ? _Scene.LevelName : "[Unnamed room]");
            _Room.Zone = _Scene.Zone;
            _Room.DoNotPath = _Scene.DoNotPathThrough;

            //Create the map node graph, for simply drawing the outline
            if (_Scene.MapNodeList != null && _Scene.MapNodeList.Length >= 2)
            {
                _Room.VertexArray = new VertexPositionTexture[_Scene.MapNodeList.Length * 2];

                int j = 0;
                for (int i = 0; i < _Scene.MapNodeList.Length; i++)
                {
                    Vector2 _Location = _Scene.MapNodeList[i];
                    _Room.VertexArray[j].Position = new Vector3(_Location.X, _Location.Y, 0.0f);
                    _Room.VertexArray[j].TextureCoordinate = new Vector2(0.0f, 0.0f);
                    j++;
                    _Room.VertexArray[j].Position = new Vector3(_Location.X, _Location.Y + _Scene.MapHeight, 0.0f);
                    _Room.VertexArray[j].TextureCoordinate = new Vector2(0.0f, 0.0f);
                    j++;
                }
            }
            //Default to the convex polygon boundaries level size as the map graph
            else
            {
                _Room.VertexArray = new VertexPositionTexture[4];

                _Room.VertexArray[0].Position = new Vector3(_Scene.LevelSize.Left, _Scene.LevelSize.Top, 0.0f);
                _Room.VertexArray[0].TextureCoordinate = new Vector2(0.0f, 0.0f);

                _Room.VertexArray[1].Position = new Vector3(_Scene.LevelSize.Right, _Scene.LevelSize.Top, 0.0f);
                _Room.VertexArray[1].TextureCoordinate = new Vector2(1.0f, 0.0f);

                _Room.VertexArray[2].Position = new Vector3(_Scene.LevelSize.Left, _Scene.LevelSize.Bottom, 0.0f);
                _Room.VertexArray[2].TextureCoordinate = new Vector2(0.0f, 1.0f);

                _Room.VertexArray[3].Position = new Vector3(_Scene.LevelSize.Right, _Scene.LevelSize.Bottom, 0.0f);
                _Room.VertexArray[3].TextureCoordinate = new Vector2(1.0f, 1.0f);
            }

            _Room.Direction = _Scene.LevelDirection;
            _Room.MatrixWorld = Matrix.Identity;

            //Prepare a world matrix to offset the room quad and transform the map graph into world space
            _Room.MatrixWorld.Up = new Vector3(0.0f, 1.0f, 0.0f); //Purely aesthetic, plane is only 2D, direction covered by back/right
            if (_Room.Direction == EDirection.North)
                _Room.MatrixWorld.Right = new Vector3(0.0f, 0.0f, 1.0f);
            else if (_Room.Direction == EDirection.South)
                _Room.MatrixWorld.Right = new Vector3(0.0f, 0.0f, -1.0f);
            else if (_Room.Direction == EDirection.East)
                _Room.MatrixWorld.Right = new Vector3(1.0f, 0.0f, 0.0f);
            else if (_Room.Direction == EDirection.West)
                _Room.MatrixWorld.Right = new Vector3(-1.0f, 0.0f, 0.0f);
            _Room.MatrixWorld.Backward = Vector3.Cross(_Room.MatrixWorld.Right, _Room.MatrixWorld.Up);
            _Room.MatrixWorld.Translation = EntryPointPosition - Vector3.TransformNormal(_EntrySpawnPosition, _Room.MatrixWorld);

            _RoomList.Add(_Room);
            _RoomDictionary[EntryRoom] = _Room;

            //Calculate new world boundaries, will be used to determine the camera bounds
            for (int i = 0; i < _Room.VertexArray.Length; i++)
            {
                //Minimum
                if (_Room.VertexArray[i].Position.X < _BoundsMin.X)
                    _BoundsMin.X = _Room.VertexArray[i].Position.X;
                if (_Room.VertexArray[i].Position.Y < _BoundsMin.Z)
                    _BoundsMin.Z = _Room.VertexArray[i].Position.Y;
                if (_Room.VertexArray[i].Position.Z < _BoundsMin.Y)
                    _BoundsMin.Y = _Room.VertexArray[i].Position.Z;

                //Maximum
                if (_Room.VertexArray[i].Position.X > _BoundsMax.X)
                    _BoundsMax.X = _Room.VertexArray[i].Position.X;
                if (_Room.VertexArray[i].Position.Y > _BoundsMax.Z)
                    _BoundsMax.Z = _Room.VertexArray[i].Position.Y;
                if (_Room.VertexArray[i].Position.Z > _BoundsMax.Y)
                    _BoundsMax.Y = _Room.VertexArray[i].Position.Z;
            }

            List<Vector3> _DoorMarkerList = new List<Vector3>();

            //Parse the scene for door behaviors pointing to an unparsed scene
            foreach (CGameObject _GameObject in _Scene.AddGameObjectList)
            {
                //Ensure that the gameobject on associated with a door behavior
                BEDoor _DoorBehavior = _GameObject.FindBehavior(BEDoor.TypeCode) as BEDoor;
                if (_DoorBehavior != null)
                {
                    string _ConnectedRoom = _DoorBehavior.ConnectedRoom.ToLower().Replace('\\', '/');

                    //Keep track of the door exits
                    _Room._ConnectedRooms.Add(_ConnectedRoom);

                    Vector3 _DoorPosition = new Vector3(_GameObject.Location.X + _GameObject.CollisionBox.Width / 2, _GameObject.Location.Y + _GameObject.CollisionBox.Height / 2, 0.0f);
                    if (_DoorBehavior.Direction == BEDoor.EDirection.Left)
                        _DoorPosition.X = _GameObject.Location.X + _GameObject.CollisionBox.Left;
                    else if (_DoorBehavior.Direction == BEDoor.EDirection.Right)
                        _DoorPosition.X = _GameObject.Location.X + _GameObject.CollisionBox.Right;

                    _DoorMarkerList.Add(_DoorPosition);

                    //Convert from room space into world space
                    _DoorPosition = _Room.MatrixWorld.Translation + Vector3.TransformNormal(_DoorPosition, _Room.MatrixWorld);

                    //Call our recursive parse
                    _ParseMapNetwork(_ConnectedRoom, _DoorBehavior.ConnectedSpawnPoint, _DoorPosition);
                }
            }

            if (_DoorMarkerList.Count > 0)
                _Room.DoorMarkers = _DoorMarkerList.ToArray();
        }

        public void ParseMapNetwork(string EntryRoom, string EntrySpawn)
        {
            _RoomList.Clear();
            _RoomDictionary.Clear();
            _BoundsMin = Vector3.Zero;
            _BoundsMax = Vector3.Zero;

            _ParseMapNetwork(EntryRoom, EntrySpawn, Vector3.Zero);

            //Add all recorded markers to the map
            for (int i = 0; i < Globals.PlayerState.MapMarkerList.Count; i++)
            {
                AddMapMarker(Globals.PlayerState.MapMarkerList[i]);
            }

            //Pad out the boundaries a bit. Prevent camera from hitting the end of the map, etc.
            float _Padding = 1000.0f;
            _BoundsMin.X -= _Padding;
            _BoundsMin.Y -= _Padding;
            _BoundsMin.Z -= _Padding;
            _BoundsMax.X += _Padding;
            _BoundsMax.Y += _Padding;
            _BoundsMax.Z += _Padding;
        }

        public override void OnShowingChanged()
        {
            //Fetch all room explore state from player state
            for (int i = 0; i < _RoomList.Count; i++)
            {
                CRoom _Room = _RoomList[i];
                _Room.RoomExploreState = Globals.PlayerState.GetRoomExploreState(_Room.Source);
            }

            CenterOnPlayer();
            _SnapToPlayer = false;
        }

        public void CenterOnPlayer()
        {
            //Center on player
            CPlayState _PlayState = Globals.StateManager.State as CPlayState;
            string _PlayerRoom = _PlayState.Scene.CurrentRoom.ToLower().Replace('\\', '/');
            if (_RoomDictionary.ContainsKey(_PlayerRoom))
            {
                CRoom _Room = _RoomDictionary[_PlayerRoom];
                Vector3 _RoomSpacePosition = new Vector3(Globals.PlayerGameObject.LocationWorld.X, Globals.PlayerGameObject.LocationWorld.Y, 0.0f);
                Vector3 _WorldSpacePosition = Vector3.Transform(_RoomSpacePosition, _Room.MatrixWorld);
                _CameraPosition = _WorldSpacePosition;
            }
        }

        public void CenterOnObjective()
        {
            CPlayState _PlayState = Globals.StateManager.State as CPlayState;
            if (Globals.PlayerState.AssignedObjectiveNum >= Globals.PlayerState.QuestObjectiveList.Count || Globals.PlayerState.AssignedObjectiveNum == -1)
            {
                return;
            }
 
            if (Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker == null)
            {
                return;
            }

            string _ObjectivePosition = Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker.RoomSource.ToLower().Replace('\\', '/');
            if (_RoomDictionary.ContainsKey(_ObjectivePosition))
            {
                CRoom _Room = _RoomDictionary[_ObjectivePosition];
                if (Globals.PlayerState.QuestObjectiveList.Count > 0 && Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum] != null &&
                    Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker != null)
                {
                    Vector2 _TargetObjectivePosition = Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker.Location;
                    Vector3 _RoomSpacePosition = new Vector3(_TargetObjectivePosition.X, _TargetObjectivePosition.Y, 0.0f);
                    Vector3 _WorldSpacePosition = Vector3.Transform(_RoomSpacePosition, _Room.MatrixWorld);
                    _CameraPosition = _WorldSpacePosition;
                }
            }
        }
        public override void Update()
        {
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10.0f * (_Showing ? 1.0f : -1.0f));

            if (!_Showing || !_Parent.Showing) return;

            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack) || Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu))
            {
                _Parent.Showing = false;
                if (Globals.MenuItemReject != null)
                    Globals.MenuItemReject.Play();
            }

            //Toggle between the zone filter and showing full map
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction))
            {
                if (!_ZoneFilter)
                    _ZoneFilter = true;
                else
                {
                    _ZoneFilter = false;
                    _ShowAllOfTheRooms = false;
                }
                if (Globals.MenuItemSelect != null)
                    Globals.MenuItemSelect.Play();
            }

            GamePadState _State = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.IndependentAxes);

            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
            {
                if (_SnapToPlayer || Globals.PlayerState.QuestObjectiveList.Count == 0)
                    CenterOnPlayer();
                else
                    CenterOnObjective();
                _SnapToPlayer = !_SnapToPlayer;
                if (Globals.MenuItemSelect != null)
                    Globals.MenuItemSelect.Play();
            }

            _CameraMatrixViewBasis = Matrix.Identity;

            //Prepare horizontal camera direction
            _CameraMatrixViewBasis.Right = new Vector3((float)Math.Cos(_CameraRotation), 0, (float)Math.Sin(_CameraRotation));
            _CameraMatrixViewBasis.Up = new Vector3(0, 1, 0);
            _CameraMatrixViewBasis.Backward = Vector3.Cross(_CameraMatrixViewBasis.Right, _CameraMatrixViewBasis.Up);

            float _Zoom = (Globals.ControlManager.MouseWheel - _State.ThumbSticks.Right.Y) * (_CameraFieldOfView / 15.0f);
            _CameraFieldOfView = MathHelper.Clamp(_CameraFieldOfView + _Zoom, 1.5f, 30.0f);


            Vector3 _CameraMove = Vector3.Zero;

            //Mouse support
            if (Globals.ControlManager.GetMouseHeld(MouseButtons.Left))
            {
                _CameraMove.X += Globals.ControlManager.MouseDeltaInterface.X * -7.0f;
                _CameraMove.Y += Globals.ControlManager.MouseDeltaInterface.Y * 7.0f;
            }

            //Keyboard
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MenuLeft))
            {
                _CameraMove.X += 100;
            }
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MenuRight))
            {
                _CameraMove.X -= 100;
            }
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MenuUp))
            {
                _CameraMove.Y -= 100;
            }
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MenuDown))
            {
                _CameraMove.Y += 100;
            }

            //Basic lateral movement
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.PanDown))
            {
                _CameraMove.Z -= 100;
            }
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.PanUp))
            {
                _CameraMove.Z += 100;
            }


            //Apply zoom
            _CameraMove *= _CameraFieldOfView / 15.0f;

            _CameraPosition += Vector3.TransformNormal(new Vector3(1.0f, 0.0f, 0.0f) * _CameraMove.X, _CameraMatrixViewBasis);
            _CameraPosition += Vector3.TransformNormal(new Vector3(0.0f, 0.0f, 1.0f) * _CameraMove.Y, _CameraMatrixViewBasis);
            _CameraPosition += Vector3.TransformNormal(new Vector3(0.0f, 1.0f, 0.0f) * _CameraMove.Z, _CameraMatrixViewBasis);

            float _Orbit = _State.ThumbSticks.Right.X * 0.05f;

            //Mouse support
            if (Globals.ControlManager.GetMouseHeld(MouseButtons.Right))
            {
                _Orbit += Globals.ControlManager.MouseDeltaInterface.X * 0.003f;
            }

            _CameraRotation += _Orbit;

            //Snap to nearest 45 degrees
            if (_Orbit == 0 && !Globals.ControlManager.GetMouseHeld(MouseButtons.Right))
            {
                float _Nearest90 = MathHelper.FindNearestMultiple(_CameraRotation, 45.0f * MathHelper.DegreesToRadians);
                if (Math.Abs(_Nearest90 - _CameraRotation) < 15.0f * MathHelper.DegreesToRadians)
                {
                    _CameraRotation = MathHelper.Traverse(_CameraRotation, _Nearest90, 0.05f);
                }
            }

            if (_CameraMove != Vector3.Zero || _Orbit != 0.0f)
            {
                if (Globals.MapMovementSFX != null)
                    if (Globals.MapMovementSFX.State != SoundState.Playing)
                        Globals.MapMovementSFX.Play();
            }
            else
            {
                if (Globals.MapMovementSFX != null)
                    if (Globals.MapMovementSFX.State == SoundState.Playing)
                        Globals.MapMovementSFX.Stop();
            }

            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ToggleLevelAim))
            {
                CenterOnPlayer();
            }

            //Create room item sizes
            Rectangle _TableEntryArea = new Rectangle(-660, -200, 320, 400);
            Point _TableEntry = new Point(_TableEntryArea.X, _TableEntryArea.Y);
            for (int i = 0; i < _RoomList.Count; i++)
            {
                CRoom _Room = _RoomList[i];

                //Parse selection area
                _Room.ItemArea = new Rectangle(_TableEntry.X, _TableEntry.Y, 300, 30);
                _TableEntry.Y += 30;
            }
             if (Globals.PlayerState.QuestObjectiveList.Count > 0 &&(_ObjectiveTexture == null || _TempObjectiveText != Globals.PlayerState.AssignedObjectiveName))
             {
                 if (Globals.PlayerState.AssignedObjectiveNum != -1 &&  Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum] != null)
                 {
                     string text = Globals.PlayerState.AssignedObjectiveName;
                     _TempObjectiveText = text;
                     float scale = 1.0f;
                     Color color = Color.White;
                     Vector2 size = Globals.FontBold.MeasureString(text) * scale;
                     int width = 500;
                     int height = 100;
                     if (size.X > width)
                         width = (int)size.X + 10;
                     else if (size.Y > height)
                         height = (int)size.Y + 10;
                     _ObjectiveTexture = DrawStringAsTexture(text, Color.White, width, height);
                     _ObjectiveTextureFlipped = DrawStringAsTexture(text, color, width, height, scale, true);
                 }
            }

             if (_CameraRotation > _HighRotation)
             {
                 _HighRotation += Math.PI;
                 _LowRotation += Math.PI;
                 _Flipped = !_Flipped;
             }
             else if (_CameraRotation < _LowRotation)
             {
                 _LowRotation -= Math.PI;
                 _HighRotation -= Math.PI;
                 _Flipped = !_Flipped;
             }
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            float _Opacity = MathHelper.Min(this._Opacity, _Parent.Opacity);

            if (_Opacity == 0.0f)
                return;

            CPlayState _PlayState = Globals.StateManager.State as CPlayState;

            //Prepare 3D camera view and projection, based on camera position and field of view
            _CameraMatrixView = Matrix.CreateLookAt(_CameraPosition - new Vector3(_CameraMatrixViewBasis.Forward.X,1,_CameraMatrixViewBasis.Forward.Z) * 15000.0f, _CameraPosition, -Vector3.UnitY);
            _CameraMatrixProjection = Matrix.CreatePerspectiveFieldOfView(_CameraFieldOfView * MathHelper.DegreesToRadians, (float)Globals.ScreenResolution.X / (float)Globals.ScreenResolution.Y, 10.0f, 100000.0f);
            _CameraMatrixViewProjection = _CameraMatrixView * _CameraMatrixProjection;

            //Draw our alpha blended scene
            _MapEffect.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            _MapEffect.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            _MapEffect.GraphicsDevice.BlendState = BlendState.Additive;

            _MapEffect.Parameters["MatrixViewProjection"].SetValue(_CameraMatrixViewProjection);
            _MapEffect.Parameters["CameraPosition"].SetValue(_CameraPosition);

            #region Rooms
            //Display every room
            for (int i = 0; i < _RoomList.Count; i++)
            {
                CRoom _Room = _RoomList[i];

                Color _RoomColor = _RoomPlaneColor * _Opacity;
                if (_Room.RoomExploreState == ERoomExploreState.Discovered)
                {
                    _RoomColor = Color.Gray * _Opacity;
                }

                if (_WaypointList.Contains(_Room))
                {
                    _RoomColor = Color.YellowGreen* _Opacity;
                }

                //Darken rooms that the player is not in right now
                if (_PlayState != null)
                {
                    if (_PlayState.Scene.CurrentRoom.ToLower().Replace('\\', '/') != _Room.Source)
                    {
                        _RoomColor *= 0.5f;
                    }
                }
                else
                {
                    _RoomColor *= 0.25f;
                }

                Matrix _RoomMatrix = _Room.MatrixWorld;

                //Only draw explored rooms, filtered by zone if the filter is active
                if ((_Room.RoomExploreState != ERoomExploreState.Unexplored && (_Room.Zone == _PlayState.Scene.Zone || _ZoneFilter == false)) || _ShowAllOfTheRooms)
                {
                    Vector3 _RoomHeightDrop = _Room.MatrixWorld.Backward * ((1.0f - _Opacity) * 5000.0f);
                    _RoomMatrix.Translation += _RoomHeightDrop;
                    _MapEffect.Parameters["MatrixWorld"].SetValue(_RoomMatrix);
                    _MapEffect.Parameters["Color"].SetValue(_RoomColor.ToVector4());
                    _MapEffect.CurrentTechnique.Passes[0].Apply();
                    _MapEffect.GraphicsDevice.Textures[0] = Globals.Pixel;
                    Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _Room.VertexArray, 0, _Room.VertexArray.Length - 2);

                    //Draw player icon if the player is in this scene
                    if (_PlayState != null)
                    {
                        if (_PlayState.Scene.CurrentRoom.ToLower().Replace('\\', '/') == _Room.Source)
                        {
                            //Orient to face the direction the player is facing
                            _RoomMatrix = _Room.MatrixWorld;
                            _RoomMatrix.Translation += Vector3.TransformNormal(new Vector3(Globals.PlayerGameObject.CenterWorld.X, Globals.PlayerGameObject.CenterWorld.Y, -10.0f - (1.0f - _Opacity) * 500.0f), _RoomMatrix);
                            _RoomMatrix.Up *= 200.0f;
                            _RoomMatrix.Right *= 200.0f;

                            if (Globals.PlayerControllerBehavior.LeftFacing)
                            {
                                _RoomMatrix.Right = -_RoomMatrix.Right;
                            }

                            _RoomMatrix.Backward *= 200.0f;

                            //Make an after image effect for the player
                            for (int j = 0; j < 30; j++)
                            {
                                _MapEffect.Parameters["MatrixWorld"].SetValue(_RoomMatrix);
                                Color _Color = Color.Red * ((1.0f - ((float)j / 30.0f)) * 0.75f);
                                _MapEffect.Parameters["Color"].SetValue(_Color.ToVector4() * _Opacity);
                                _MapEffect.CurrentTechnique.Passes[0].Apply();
                                _MapEffect.GraphicsDevice.Textures[0] = _IconPlayer;
                                Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _QuadVertexArray, 0, _QuadVertexArray.Length - 2);
                                float _Blink = (float)Math.Sin(Globals.TimeManager.TotalGameTime.TotalSeconds * 20.0 + ((float)j * 0.5f)) * 0.5f + 0.5f;
                                _RoomMatrix.Translation -= _RoomMatrix.Backward * _Blink * 0.1f;
                            }
                        }
                    }

                    //Render doors
                    if (_Room.DoorMarkers != null)
                    {
                        for (int j = 0; j < _Room.DoorMarkers.Length; j++)
                        {
                            Vector3 _Marker = _Room.DoorMarkers[j];

                            //Prepare world matrix, use room matrix to push the 2D marker into world space, then shift by opacity
                            _RoomMatrix = _Room.MatrixWorld;
                            _RoomMatrix.Translation += Vector3.TransformNormal(new Vector3(_Marker.X, _Marker.Y, 0.0f - (1.0f - _Opacity) * 500.0f), _RoomMatrix);

                            //Orient to face upwards and overhead
                            _RoomMatrix.Up *= 100.0f;
                            _RoomMatrix.Right *= 100.0f;
                            _RoomMatrix.Backward *= 100.0f;

                            Color _Color = _DoorIconColor;
                            bool displayed = false;

                            //In the player's room, highlight the doors that lead along the waypoint path
                            if (_PlayState.Scene.CurrentRoom.ToLower().Replace('\\', '/') == _Room.Source)
                            {
                                string teleportersource = _Room._ConnectedRooms[j];

                                foreach (var _WayPoint in _WaypointList)
                                {
                                    if (_WayPoint.Source == teleportersource)
                                    {
                                        displayed = true;
                                        for (int k = 0; k < 30; k++)
                                        {
                                            _MapEffect.Parameters["MatrixWorld"].SetValue(_RoomMatrix);
                                            Color _ColorOndulation = Color.Red * ((1.0f - ((float)k / 30.0f)) * 0.75f);
                                            _MapEffect.Parameters["Color"].SetValue(_ColorOndulation.ToVector4() * _Opacity);
                                            _MapEffect.CurrentTechnique.Passes[0].Apply();
                                            _MapEffect.GraphicsDevice.Textures[0] = _IconDoor;
                                            Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _QuadVertexArray, 0, _QuadVertexArray.Length - 2);
                                            float _Blink = (float)Math.Sin(Globals.TimeManager.TotalGameTime.TotalSeconds * 20.0 + ((float)k * 0.5f)) * 0.5f + 0.5f;
                                            _RoomMatrix.Translation -= _RoomMatrix.Backward * _Blink * 0.1f;
                                        }
                                    }
                                }
                            }

                            if (!displayed)
                            { 
                                _MapEffect.Parameters["MatrixWorld"].SetValue(_RoomMatrix);
                                _MapEffect.Parameters["Color"].SetValue(_Color.ToVector4() * _Opacity);
                                _MapEffect.CurrentTechnique.Passes[0].Apply();
                                _MapEffect.GraphicsDevice.Textures[0] = _IconDoor;
                            }


                            Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _QuadVertexArray, 0, _QuadVertexArray.Length - 2);
                        }
                    }
                }

                //Render map markers
                for (int j = 0; j < _Room.MapMarkerList.Count; j++)
                {
                    Vector3 _Marker = new Vector3(_Room.MapMarkerList[j].Location.X, _Room.MapMarkerList[j].Location.Y, 0.0f);

                    //Prepare world matrix, use room matrix to push the 2D marker into world space, then shift by opacity
                    _RoomMatrix = _Room.MatrixWorld;
                    _RoomMatrix.Translation += Vector3.TransformNormal(new Vector3(_Marker.X, _Marker.Y, 0.0f - (1.0f - _Opacity) * 500.0f), _RoomMatrix);

                    //Orient to face upwards and overhead
                    _RoomMatrix.Up *= 100.0f;
                    _RoomMatrix.Right *= 100.0f;
                    _RoomMatrix.Backward *= 100.0f;

                    _MapEffect.Parameters["MatrixWorld"].SetValue(_RoomMatrix);

                    if (_Room.MapMarkerList[j].Type == CPlayerState.CMapMarker.EType.QuestObjective)
                    {
                        for (int k = 0; k < Globals.PlayerState.QuestObjectiveList.Count; k++)
                        {
                            if (Globals.PlayerState.QuestObjectiveList[k].MarkerID != "")
                            {
                                if (_Room.MapMarkerList[j].ID == Globals.PlayerState.QuestObjectiveList[k].MarkerID && Globals.PlayerState.QuestObjectiveList[k].ID == Globals.PlayerState.AssignedObjectiveID)
                                {
                                    if (_Room.Direction == EDirection.East || _Room.Direction == EDirection.West)
                                    {
                                        if (_MarkerEW != true)
                                        {
                                            _LowRotation += 1.57f;
                                            _HighRotation += 1.57f;
                                            _MarkerEW = true;
                                            _Flipped = !_Flipped;
                                        }
                                    }
                                    else if (_Room.Direction == EDirection.North || _Room.Direction == EDirection.South)
                                    {
                                        if (_MarkerEW != false)
                                        {
                                            _LowRotation -= 1.57f;
                                            _HighRotation -= 1.57f;
                                            _MarkerEW = false;
                                            _Flipped = !_Flipped;
                                        }
                                    }

                                    _MapEffect.Parameters["Color"].SetValue(Color.Red.ToVector4() * _Opacity);
                                    _MapEffect.CurrentTechnique.Passes[0].Apply();
                                    _MapEffect.GraphicsDevice.Textures[0] = Globals.Pixel;
                                    Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _ObjectiveVertexArray, 0, 2);
                                    Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _ObjectiveBoxVertexArray, 0, 2);
                                    _MapEffect.Parameters["Color"].SetValue(_Opacity);

                                    if (_Flipped)
                                        _MapEffect.GraphicsDevice.Textures[0] = _ObjectiveTextureFlipped;
                                    else
                                        _MapEffect.GraphicsDevice.Textures[0] = _ObjectiveTexture;
                                    _MapEffect.CurrentTechnique.Passes[0].Apply();
                                    Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _ObjectiveBoxVertexArray, 0, 2);

                                    //Make an after image effect for the icon to make it more alive
                                    for (int j2 = 0; j2 < 30; j2++)
                                    {
                                        _MapEffect.Parameters["MatrixWorld"].SetValue(_RoomMatrix);
                                        Color _Color = Color.Yellow * ((1.0f - ((float)j2 / 30.0f)) * 0.75f);
                                        _MapEffect.Parameters["Color"].SetValue(_Color.ToVector4() * _Opacity);
                                        _MapEffect.CurrentTechnique.Passes[0].Apply();
                                        _MapEffect.GraphicsDevice.Textures[0] = _IconQuest;
                                        Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _QuadVertexArray, 0, _QuadVertexArray.Length - 2);
                                        float _Blink = (float)Math.Sin(Globals.TimeManager.TotalGameTime.TotalSeconds * 20.0 + ((float)j2 * 0.5f)) * 0.5f + 0.5f;
                                        _RoomMatrix.Translation -= _RoomMatrix.Backward * _Blink * 0.1f;
                                    }
                                }
                            }
                        }
                    }
                    else if (_Room.MapMarkerList[j].Type == CPlayerState.CMapMarker.EType.Upgrade)
                    {
                        _MapEffect.Parameters["Color"].SetValue(Color.Green.ToVector4() * _Opacity);
                        _MapEffect.CurrentTechnique.Passes[0].Apply();
                        _MapEffect.GraphicsDevice.Textures[0] = _IconUpgrade;
                        Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _QuadVertexArray, 0, _QuadVertexArray.Length -2);
                    }
                    else if (_Room.MapMarkerList[j].Type == CPlayerState.CMapMarker.EType.SavePoint)
                    {
                        _MapEffect.Parameters["Color"].SetValue(Color.Orange.ToVector4() * _Opacity);
                        _MapEffect.CurrentTechnique.Passes[0].Apply();
                        _MapEffect.GraphicsDevice.Textures[0] = _IconSave;
                        Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _QuadVertexArray, 0, _QuadVertexArray.Length - 2);
                    }
                    else if (_Room.MapMarkerList[j].Type == CPlayerState.CMapMarker.EType.HackPoint)
                    {
                        _MapEffect.Parameters["Color"].SetValue(Color.Purple.ToVector4() * _Opacity);
                        _MapEffect.CurrentTechnique.Passes[0].Apply();
                        _MapEffect.GraphicsDevice.Textures[0] = _IconHack;
                        Globals.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _QuadVertexArray, 0, _QuadVertexArray.Length - 2);
                    }
                }
            }
            #endregion

            #region Draw Map Overlay
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            #endregion

            #region Map Legend
            if (_Showing)
            {
                InterfaceDrawer.DrawIcon(SpriteBatch, new Vector2(-680, -220), Color.Red * _Parent.Opacity, 0.65f, _IconPlayer, "Player", 0.35f);
                InterfaceDrawer.DrawIcon(SpriteBatch, new Vector2(-680, -190), _DoorIconColor * _Parent.Opacity, 0.65f, _IconDoor, "Door", 0.35f);
                InterfaceDrawer.DrawIcon(SpriteBatch, new Vector2(-680, -160), Color.Yellow * _Parent.Opacity, 0.65f, _IconQuest, "Objective", 0.35f);
                InterfaceDrawer.DrawIcon(SpriteBatch, new Vector2(-680, -130), Color.Orange * _Parent.Opacity, 0.65f, _IconSave, "Save", 0.35f);
                InterfaceDrawer.DrawIcon(SpriteBatch, new Vector2(-680, -100), Color.Purple * _Parent.Opacity, 0.65f, _IconHack, "Hack", 0.35f);

                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-680.0f, 260.0f), Color.White * _Parent.Opacity, 0.35f, CControlManager.EInput.MenuBack, Vector2.Zero, "Back");

                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, "[Q],[Z]: Up/Down", new Vector2(485, 230-35), Color.White * _Parent.Opacity, 0f, Vector2.Zero, 0.525f, SpriteEffects.None, 1f);
                }
                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, "[RMB]: Rotate", new Vector2(-700f, 220f), Color.White * _Parent.Opacity, 0f, Vector2.Zero, 0.525f, SpriteEffects.None, 1f);
                }
                else
                {
                    InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-680, 230), Color.White * _Parent.Opacity, 0.35f, CControlManager.EInput.PanDown, new Vector2(-20, -15), "Up");
                }

                string _Type = "Find Player";

                if (_SnapToPlayer || Globals.PlayerState.QuestObjectiveList.Count == 0)
                    _Type = "Find Player";
                else
                    _Type = "Find Objective";

                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(500.0f, 260.0f), Color.White * _Parent.Opacity, 0.35f, CControlManager.EInput.MenuSelect, Vector2.Zero, _Type);

                if (Globals.ControlManager.KeyboardHasInputPriority)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, "[LMB]: Pan", new Vector2(485, 255 - 35), Color.White * _Parent.Opacity, 0f, Vector2.Zero, 0.525f, SpriteEffects.None, 1f);
                }
                else
                {
                    InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(500, 230), Color.White * _Parent.Opacity, 0.35f, CControlManager.EInput.PanUp, new Vector2(-5, -15), "Down");
                }

                float _OffsetY = 180.0f;
                if (!Globals.ControlManager.KeyboardHasInputPriority)
                    _OffsetY = _OffsetY + 10.0f;

                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(500, _OffsetY), Color.White * _Parent.Opacity, 0.35f, CControlManager.EInput.ButtonAction, new Vector2(-5, -15), "Filter");

                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, "Current Filter", new Vector2(550, -230), Color.White * _Parent.Opacity, 0.0f, Vector2.Zero, 0.45f, SpriteEffects.None, 0f);
                if (_ZoneFilter)
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, "Zone", new Vector2(550, -215), Color.White * _Parent.Opacity, 0.0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
                else
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, "Full", new Vector2(550, -215), Color.White * _Parent.Opacity, 0.0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f);
            }
            #endregion

            //Compass
            EDirection newdir = Globals.PlayerGameObject.Scene.LevelDirection;

            if (newdir == EDirection.East)
            {
                if (Globals.PlayerControllerBehavior.LeftFacing)
                    _CompassTexture = _CompassWest;
                else
                    _CompassTexture = _CompassEast;
            }
            else if (newdir == EDirection.North)
            {
                if (Globals.PlayerControllerBehavior.LeftFacing)
                    _CompassTexture = _CompassSouth;
                else
                    _CompassTexture = _CompassNorth;
            }

            //Render compass
            Rectangle _CompassDestination = new Rectangle(-580, 80, _CompassTexture.Width, _CompassTexture.Height);
            Rectangle _CompassSource = new Rectangle(0, 0, _CompassTexture.Width, _CompassTexture.Height);
            Vector2 _CompassOrigin = new Vector2(_CompassTexture.Width / 2, _CompassTexture.Height / 2);
            float _CompassRotation = _CameraRotation+(float)Math.PI;
            InterfaceDrawer.Draw(SpriteBatch, _CompassTexture, _CompassDestination, _CompassSource, Color.White * 0.7f, _CompassRotation, _CompassOrigin, SpriteEffects.None, 1.0f);
            InterfaceDrawer.Draw(SpriteBatch, _CompassArrow, _CompassDestination, _CompassSource, Color.White, 0.0f, _CompassOrigin, SpriteEffects.None, 1.0f);

            SpriteBatch.End();
        }

        private Texture2D DrawStringAsTexture(string text, Color color, int height = 500, int width = 100, float scale = 1f, bool flip = false)
        {
            string line = text;

            SpriteBatch batch = new SpriteBatch(Globals.GraphicsDevice);
            PresentationParameters pp = Globals.GraphicsDevice.PresentationParameters;

            RenderTarget2D renderTarget = new RenderTarget2D(Globals.GraphicsDevice, height, width);
            Globals.GraphicsDevice.SetRenderTarget(renderTarget);
            Globals.GraphicsDevice.Clear(Color.Black);


            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            if (flip)
                batch.DrawString(Globals.FontBold, line, new Vector2(0, 0), color, 0, new Vector2(0f, 0f), scale, SpriteEffects.FlipVertically, 0);
            else
                batch.DrawString(Globals.FontBold, line, new Vector2(0, 0), color, 0, new Vector2(0f, 0f), scale, SpriteEffects.None, 0);
            batch.End();

            Globals.GraphicsDevice.SetRenderTarget(null);
            Globals.GraphicsDevice.Clear(Color.Black);
            return renderTarget;
        }

        private CRoom GetRoom(string RoomSource)
        {
            RoomSource = RoomSource.ToLower().Replace('\\', '/');
            foreach (CRoom _CurrentRoom in _RoomList)
            {
                if (_CurrentRoom.Source == RoomSource)
                {
                    return _CurrentRoom;
                }
            }
            return null;
        }

        public void DiscoverAllInZone()
        {
            foreach (CRoom _CurrentRoom in _RoomList)
            {
                if (Globals.PlayerGameObject != null)
                {
                if (_CurrentRoom.Zone == Globals.PlayerGameObject.Scene.Zone)
                {
                    if (_CurrentRoom.RoomExploreState != ERoomExploreState.Explored)
                        _CurrentRoom.RoomExploreState = ERoomExploreState.Discovered;
                }
                }
            }
        }

        public void DiscoverRoom(string RoomSource)
        {
            CRoom _Room = GetRoom(RoomSource);

            if (_Room != null)
            {
                if (_Room.RoomExploreState != ERoomExploreState.Explored)
                {
                    _Room.RoomExploreState = ERoomExploreState.Discovered;
                }
            }
        }
        
        public void SetRoomNoPath(string RoomSource, bool setvalue)
        {
            CRoom _Room = GetRoom(RoomSource);

            if (_Room != null)
            {
                _Room.DoNotPath = setvalue;
            }
        }

        public void AddMapMarker(CPlayerState.CMapMarker MapMarker)
        {
            CRoom _Room = GetRoom(MapMarker.RoomSource);
            if (_Room != null)
            {
                _Room.MapMarkerList.Add(MapMarker);
            }
        }
        public void DeleteMapMarker(CPlayerState.CMapMarker MapMarker)
        {
            CRoom _Room = GetRoom(MapMarker.RoomSource);
            if (_Room != null)
            {
                _Room.MapMarkerList.Remove(MapMarker);
            }
        }

        public void ParseNewWayPointList(bool ForceUpdate = false)
        {
            if (Globals.Configuration.HidePathfinding)
                return;

            List<CRoom> _CurrentPath = new List<CRoom>();
            List<CRoom> _FinalPath = new List<CRoom>();
            List<CRoom> _ExaminedList = new List<CRoom>();

            CRoom _StartingPoint = null;
            CRoom _TargetRoom = null;

            CPlayState _PlayState = Globals.StateManager.State as CPlayState;

            if (_PlayState.Scene.CurrentRoom == null) return;

            string _PlayerPosition = _PlayState.Scene.CurrentRoom.ToLower().Replace('\\', '/');
            if (_RoomDictionary.ContainsKey(_PlayerPosition))
            {
                _StartingPoint = _RoomDictionary[_PlayerPosition];
            }

            if (Globals.PlayerState.AssignedObjectiveNum >= 0 && Globals.PlayerState.QuestObjectiveList.Count >0)
            {
                if (Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum] == null || Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker == null)
                {
                    ClearWaypointList();
                    return;
                }
            }
            else
            {
                ClearWaypointList();
                return;
            }

             _PlayerPosition = Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker.RoomSource.ToLower().Replace('\\', '/');
            if (_RoomDictionary.ContainsKey(_PlayerPosition))
            {
                CRoom _TargetCRoom = _RoomDictionary[_PlayerPosition];
                if (Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum] != null && Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker != null)
                {
                    _TargetRoom = _TargetCRoom;
                }
            }     

            //Basic caching, see if we're close enough to the target to skip searching all the paths.
            if (ForceUpdate == false)
            {
                if (_WaypointList.Count > 0 && _WaypointList[0] != null)
                {
                    if (_StartingPoint != _WaypointList[0])
                    {
                        bool contains = false;
                        foreach (var step in _WaypointList)
                        {
                            _CurrentPath.Add(step);
                            if (step == _StartingPoint)
                            {
                                contains = true;
                                break;
                            }
                        }

                        if (contains)
                        {
                            _WaypointList = _CurrentPath;
                            if (_WaypointList.Count > 1)
                                _NextRoomSource = _WaypointList[_WaypointList.Count - 2].Source;
                            else
                                _NextRoomSource = "";
                            return;
                        }
                    }
                }
            }

            _WaypointList.Clear();

            //Depth limited search away from the current room, increasing the depth until a path hits our target.
            int BranchDepth = 1;
            for (; BranchDepth < _RoomList.Count; BranchDepth++)
            {
                _CurrentPath.Clear();
                _ExaminedList.Clear();

                int currentsearchdepth = 0;

                if (SearchMapForTargetRoom(_StartingPoint, _TargetRoom, _CurrentPath, _ExaminedList, BranchDepth, currentsearchdepth))
                {
                    _FinalPath = _CurrentPath;
                    break;
                }
            }

            _WaypointList = _FinalPath;
            if (_WaypointList.Count > 1)
                _NextRoomSource = _WaypointList[_WaypointList.Count - 2].Source;
            else
            {
                _NextRoomSource = "";
            }
        }

        private bool SearchMapForTargetRoom(CRoom CurrentRoom, CRoom TargetRoom, List<CRoom> _CurrentPath, List<CRoom> _ExaminedList, int MaxSearchLength, int CurrentSearchLength)
        {
            bool success = false;

            if (CurrentRoom == null || TargetRoom == null)
                return false;

            _ExaminedList.Add(CurrentRoom);

            //Early failure for rooms the player does not want to path through, so saferooms, etc.
            if (CurrentRoom.DoNotPath)
                return false;
               

            //Parse the rooms to our current portals
            foreach (string portalroom in CurrentRoom._ConnectedRooms)
            {
                //On loop,dont' reexamine paths.
                CRoom _PortalRoom;
                if (!_RoomDictionary.TryGetValue(portalroom, out _PortalRoom))
                    continue;

                if (_ExaminedList.Contains(_PortalRoom))
                    continue;
            
                //Stop one room early
                if (portalroom == TargetRoom.Source)
                {
                    _CurrentPath.Add(TargetRoom); 
                    _CurrentPath.Add(CurrentRoom);
                    success = true;
                    break;
                }
                else //Recurvively search all the available paths
                {
                    CurrentSearchLength++;

                    if (CurrentSearchLength < MaxSearchLength)
                    {
                        if(SearchMapForTargetRoom(_PortalRoom, TargetRoom, _CurrentPath, _ExaminedList, MaxSearchLength, CurrentSearchLength))
                        {
                            //If a room eventually gets us there, add it to the path and tell the previous room it exists.
                            _CurrentPath.Add(CurrentRoom);
                            success = true;
                            break;
                        }
                        else //Decrement search length
                        {
                            CurrentSearchLength--;
                        }
                    }
                }
            }
                    
            //If no more rooms or paths exist,return false.
            return success;
        }

        public void ClearWaypointList()
        {
           _WaypointList.Clear();
        }
    }
}
