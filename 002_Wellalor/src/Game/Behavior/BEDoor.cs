/*
 * Runs a door on a game object: when the player's collision box overlaps it, a label fades in, and
 * pressing the action button either unlocks it or starts a room change. Start resolves the arrow
 * textures, the connected room's display name and the door sound, and it must run before Update
 * and Draw use them. Update moves the fade value, handles key and hacking unlocks, and through
 * CheckDestination marks whether this door leads to the map's next room. Draw reads that flag and
 * the fade value to place a ping marker, the label, a direction arrow and an input prompt. Save
 * and Load store the editable settings as keyed properties.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Game;
using Wellalor.Manager;
using Wellalor.Graphics;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    public class BEDoor : IBehavior
    {
        /// <summary>
        /// Returns the shared static code, so the behavior kind can be read from an instance as
        /// well as from the type.
        /// </summary>
        public override string GetInstanceTypeCode() { return TypeCode; }
        public static readonly string TypeCode = "BEDoor";
        #region Acessors 
        private string _ConnectedRoom;
        private string _ConnectedSpawnPoint;
        private string _ConnectedRoomName;
        private Texture2D _DirectionTexture;
        private Texture2D _PingArrowMarker;
        private SoundEffect _SoundFX;
        private bool _HideConnectedRoomName = false;
        /// <summary>
        /// The same path is opened in Start to read the room's name, passed to SetNextRoom on
        /// activation, and used as the key for explore-state lookups in Draw.
        /// </summary>
        [System.ComponentModel.Description("File path of the next room.")] public string ConnectedRoom { get { return _ConnectedRoom; } set { _ConnectedRoom = value; } }
        [System.ComponentModel.Description("The name of the game object in the next room to spawn the player at.")] public string ConnectedSpawnPoint { get { return _ConnectedSpawnPoint; } set { _ConnectedSpawnPoint = value; } }
        [System.ComponentModel.Description("If set to true, the door will display \"???\" as the connected room name when the door leads to an unexplored room. Otherwise, the name of the connected room will show.")] public bool HideConnectedRoomName { get { return _HideConnectedRoomName; } set { _HideConnectedRoomName = value; } }
        private int _EnemySpawnLimit = 5;
        [System.ComponentModel.Description("Enemy spawn limit for hacking.")] public int EnemySpawnLimit { get { return _EnemySpawnLimit; } set { _EnemySpawnLimit = value; } }
        /// <summary>
        /// Lower-case, forward-slash form of ConnectedRoom, for comparing against the map's next
        /// room source. It stays empty if Start ran while ConnectedRoom was null.
        /// </summary>
        private string _ConnectedRoomSourceFormatted = "";
        /// <summary>
        /// Set by CheckDestination and read by Draw. It keeps its last value while CheckDestination
        /// is not being called.
        /// </summary>
        private bool IsNextDestination = false;
        public enum EDirection { Forward, Backward, Right, Left }; private EDirection _Direction = EDirection.Forward;
        /// <summary>
        /// The setter calls Start, so changing the direction reloads the arrow texture, the room
        /// name and the sound. Load assigns the field directly and does not trigger this.
        /// </summary>
        [System.ComponentModel.Description("What direction this door leads in.")] public EDirection Direction { get { return _Direction; } set { _Direction = value; Start(); } }
        private ETransition _TransitionType = ETransition.Fade;
        [System.ComponentModel.Description("Transition effect to use when the player goes through this door.")] public ETransition TransitionType { get { return _TransitionType; } set { _TransitionType = value; } }
        private float _TransitionTime = 1f;
        [System.ComponentModel.Description("Duration of transition effect.")] public float TransitionTime { get { return _TransitionTime; } set { _TransitionTime = value; } }
        private bool _DoorLocked = false;
        [System.ComponentModel.Description("If set, this door will be locked until the player unlocks it.")] public bool DoorLocked { get { return _DoorLocked; } set { _DoorLocked = value; } }
        private bool _Hackable = false;
        [System.ComponentModel.Description("If set, this door will be unlockable via hacking.")] public bool Hackable { get { return _Hackable; } set { _Hackable = value; } }
        private int _HackDifficulty = 1;
        [System.ComponentModel.Description("Determines the difficulty of a hcakable door")] public int HackDifficulty { get { return _HackDifficulty; } set { _HackDifficulty = value; } }
        private string _KeyCode = ""; // empty KeyCode = not required
        [System.ComponentModel.Description("If set, this door will be unlockable via a key, this door will require a key with this KeyCode to unlock.")] public string KeyCode { get { return _KeyCode; } set { _KeyCode = value; } }
        /// <summary>
        /// True only for a non-null, non-empty KeyCode. Browsable(false) keeps this derived value
        /// out of property grids.
        /// </summary>
        [System.ComponentModel.Browsable(false)] public bool KeyRequired { get { return (_KeyCode != null && _KeyCode != ""); } }
        private int _NumberOfGuards = 0;
        public int NumberOfGuards { get { return _NumberOfGuards; } set { _NumberOfGuards = value; } }
        private string _GuardType = "";
        public string GuardType { get { return _GuardType; } set { _GuardType = value; } }
        private string _LockedText = "Locked";
        public string LockedText { get { return _LockedText; } set { _LockedText = value; } }
        private bool _DoorHidden = false;
        public bool DoorHidden { get { return _DoorHidden; } set { _DoorHidden = value; } }
        private int _HackAttemptLimit = 3;
        public int HackAttemptLimit { get { return _HackAttemptLimit; } set { _HackAttemptLimit = value; } }

        /// <summary>
        /// Label fade value kept in the range 0 to 1 by MathHelper.Saturate in Update. Draw skips
        /// the label entirely at 0.
        /// </summary>
        private float _Opacity = 0;
        private string _SoundFXFile = Globals.BasePlayerStats.DoorOpenFX;
        public string SoundEffect { get { return _SoundFXFile; } set { _SoundFXFile = value; } }
        private string _SoundFXOverwrite = "";
        /// <summary>
        /// An override of "//" makes Start skip loading any sound. Any other non-empty value
        /// replaces the default door-open sound.
        /// </summary>
        public string SoundFXOverwrite { get { return _SoundFXOverwrite; } set { _SoundFXOverwrite = value; } }
        #endregion


        public BEDoor(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            // Fallback path, used if _Direction holds a value outside the four enum members, for
            // example an integer cast in Load.
            string TexturePath = "Textures/Oops";
            if (_Direction == EDirection.Forward) TexturePath = "Interface/DoorArrowForward";
            else if (_Direction == EDirection.Backward) TexturePath = "Interface/DoorArrowBackward";
            else if (_Direction == EDirection.Left) TexturePath = "Interface/DoorArrowLeft";
            else if (_Direction == EDirection.Right) TexturePath = "Interface/DoorArrowRight";
            _DirectionTexture = Globals.ResourceManager.LoadTexture2D(TexturePath);
            // The ping marker uses the backward arrow whatever this door's direction is.
            _PingArrowMarker = Globals.ResourceManager.LoadTexture2D("Interface/DoorArrowBackward");

            // For example, "Rooms\Hall" becomes "rooms/hall", so that CheckDestination's string
            // comparison ignores case and slash style.
            if (_ConnectedRoom != null) _ConnectedRoomSourceFormatted = _ConnectedRoom.ToLower().Replace('\\', '/');
            _ConnectedRoomName = null;
            // In editor mode the room file is not opened, so the name stays null and Draw shows
            // "[Unnamed room]". A null stream from OpenFile has the same result.
            if (!Wellalor.Globals.EditorMode)
            {
                Stream RoomFile = Wellalor.Globals.FileManager.OpenFile(_ConnectedRoom);
                if (RoomFile != null)
                {
                    _ConnectedRoomName = CScene.LoadRoomName(RoomFile);
                }
            }

            // The default is reassigned on every Start, so any SoundFX value read by Load is
            // replaced here.
            _SoundFXFile = Globals.BasePlayerStats.DoorOpenFX;
            if (_SoundFXOverwrite != "")
            {
                _SoundFXFile = _SoundFXOverwrite;
            }
            if (_SoundFXOverwrite != "//")
            {
                // A failed load is swallowed. _SoundFX then keeps its earlier value and the door
                // may open silently.
                try
                {
                    _SoundFX = Globals.ResourceManager.LoadSoundEffect(_SoundFXFile);
                }
                catch
                {
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (DoorHidden)
            {
            }
            else
            {
                // A dead player cannot use doors. This return also freezes the label fade and the
                // nav-target updates.
                if (Wellalor.Globals.PlayerState.Health <= 0) return;

                bool Activated = false;
                Rectangle PlayerRect = Globals.PlayerGameObject.CollisionBoxWorld;

                Rectangle DoorRect = GameObject.CollisionBoxWorld;
                // An axis-aligned overlap test with strict comparisons, so boxes that only touch
                // at an edge do not count.
                if (PlayerRect.Right > DoorRect.Left && PlayerRect.Left < DoorRect.Right &&
                    PlayerRect.Bottom > DoorRect.Top && PlayerRect.Top < DoorRect.Bottom)
                {
                    // Fades at 10 per second, about 0.1 s from hidden to full. At 60 fps, one
                    // frame adds about 0.167.
                    _Opacity = MathHelper.Saturate(_Opacity + (float)gameTime.ElapsedGameTime.TotalSeconds * 10);

                    // The shared flag lets only one object answer a single press in a frame. It is
                    // set even when the door stays locked, so the press is consumed either way.
                    if (!Wellalor.Globals.ThePlayerActivatedSomethingThisFrame && Wellalor.Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction))
                    {
                        Wellalor.Globals.ThePlayerActivatedSomethingThisFrame = true;

                        if (_DoorLocked)
                        {
                            // A key is tried before hacking. A successful unlock uses up one key
                            // item and opens the door on the same press.
                            if (KeyRequired && Wellalor.Globals.PlayerState.GetItemCount(_KeyCode) > 0)
                            {
                                _DoorLocked = false;
                                Wellalor.Globals.PlayerState.RemoveItem(_KeyCode, 1);
                                Activated = true;
                            }
                            else if (_Hackable && _HackAttemptLimit != 0)
                            {
                                // Try breaching the door
                                GameObject.Scene.PlayState.CreateNewHackingPuzzle(_HackDifficulty, this, "");
                            }
                        }
                        else
                        {
                            Activated = true;
                        }
                    }
                }
                else
                {
                    _Opacity = MathHelper.Saturate(_Opacity - (float)gameTime.ElapsedGameTime.TotalSeconds * 10);
                }


                // Update Nav Target in the HUD
                if ((Globals.PlayerControllerBehavior.IsPinging || Globals.Configuration.NavModeAlwaysOn) &&
                    Globals.PlayerState.AssignedObjectiveNum != -1)
                {
                    CheckDestination();
                }

                // Begins the screen transition and queues the next room with the chosen spawn
                // point. The sound plays only if one was loaded.
                if (Activated)
                {
                    SceneDrawer.BeginTransition(_TransitionType, _TransitionTime, 0f);
                    GameObject.Scene.SetNextRoom(_ConnectedRoom, _ConnectedSpawnPoint, Vector2.Zero, Vector2.Zero, false);
                    if (_SoundFX != null) _SoundFX.Play();
                }
            }
        }

        public override void Draw()
        {
            if (DoorHidden) return;

            // Draw also checks IsPinging, so a stale IsNextDestination shows nothing once pinging
            // ends.
            if (IsNextDestination && Globals.PlayerControllerBehavior.IsPinging)
            {
                float AlphaMul = 1;

                float Time = Globals.PlayerControllerBehavior.PingTimer;
                float Duration = Globals.PlayerControllerBehavior.PingDuration;

                // The marker fades in over the first half of the ping and then stays fully
                // visible. For example, with duration 2 and timer 0.5 the multiplier is 0.5/2 × 2
                // = 0.5.
                if (Globals.PlayerControllerBehavior.PingTimer < Globals.PlayerControllerBehavior.PingDuration / 2)
                {
                    AlphaMul = (float)(Time / Duration) * 2;
                }


                Vector2 MarkerPos = new Vector2(_GameObject.CenterWorld.X, _GameObject.LocationWorld.Y);

                SceneDrawer.AddSprite(EBlendMode.Hud, _PingArrowMarker, MarkerPos, null,
                    Color.White * AlphaMul, 0f, new Vector2(_PingArrowMarker.Width * 0.5f, _PingArrowMarker.Height * 0.5f),
                    0.3f, SpriteEffects.None, 0);

            }

            if (_Opacity > 0)
            {
                Color StringColor = Microsoft.Xna.Framework.Color.White * _Opacity;
                Color Color = Color.White * _Opacity;
                Vector2 Location = _GameObject.CenterWorld;
                // At opacity 0 the label sits 50 units lower and rises into place as it fades in.
                // At opacity 0.5 the offset is 25.
                Location.Y += 50 * (1 - _Opacity);

                // Later rules override earlier ones: the loaded room name, then "???" for a hidden
                // unexplored room, then the locked text, which hides the room name completely.
                string DisplayName = "[Unnamed room]";
                if (_ConnectedRoomName != null && _ConnectedRoomName != "")
                {
                    DisplayName = _ConnectedRoomName;
                }

                if (_HideConnectedRoomName && Globals.PlayerState.GetRoomExploreState(_ConnectedRoom) == ERoomExploreState.Invisible)
                {
                    DisplayName = "???";
                }

                if (DoorLocked)
                {
                    DisplayName = _LockedText;

                    if (Hackable)
                    {
                        if (_HackAttemptLimit != 0)
                        {
                            DisplayName += ": Hack";
                        }
                        else
                        {
                            DisplayName += ": Locked Out";
                        }
                    }
                }

                // Explored destinations are tinted light gray. A hackable door with no attempts
                // left is tinted gray instead, because that check runs second.
                if (Globals.PlayerState.GetRoomExploreState(_ConnectedRoom) == ERoomExploreState.Explored)
                {
                    Color = Color.LightGray * _Opacity;
                }
                if (_Hackable && _DoorLocked && _HackAttemptLimit == 0)
                {
                    Color = Color.Gray * _Opacity;
                }


                Vector2 TextSize = Wellalor.Globals.FontBoldOutline.MeasureString(DisplayName);
                // Pos is the label, 60 above Location. Pos2, used for the arrow, is back at
                // Location's height, which is the object centre plus the fade slide.
                Location.Y -= 60;

                float DirectionSize = 1;
                float ScaleAdjust = 1f;
                Vector2 Pos = Location;
                Vector2 Pos2 = Location;
                Pos2.Y += 60;

                // Don't go off screen.
                if (Pos.X - TextSize.X * 0.5f * ScaleAdjust < _GameObject.Scene.LevelSize.Left)
                {
                    Pos.X = _GameObject.Scene.LevelSize.Left + TextSize.X * 0.5f * ScaleAdjust;
                    Pos2.X = Pos.X;
                }
                else if (Pos.X + TextSize.X * 0.5f * ScaleAdjust > _GameObject.Scene.LevelSize.Right)
                {
                    Pos.X = _GameObject.Scene.LevelSize.Right - TextSize.X * 0.5f * ScaleAdjust;
                    Pos2.X = _GameObject.Scene.LevelSize.Right - 140;
                }
                // The prompt starts at the clamped arrow position, before the direction offsets
                // below.
                Vector2 InputLocation = Pos2;

                SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, DisplayName, Pos, Color, 0, TextSize * 0.5f, ScaleAdjust, 0);



                // Draw the direction indicator
                if (_DirectionTexture != null)
                {
                    // Left and Right move the arrow 60 units sideways. Backward moves the arrow 50
                    // units down. Forward leaves the arrow in place and moves the prompt 50 units
                    // down, below the arrow.
                    if (_Direction == EDirection.Left)
                    {
                        Pos2.X -= 60;
                    }
                    else if (_Direction == EDirection.Right)
                    {
                        Pos2.X += 60;
                    }
                    else if (_Direction == EDirection.Forward)
                    {
                        InputLocation.Y += 50;
                    }
                    else if (_Direction == EDirection.Backward)
                    {
                        Pos2.Y += 50;
                    }

                    // The arrow uses the untinted white fade colour, so the explored and
                    // locked-out grays apply only to the label and the prompt.
                    SceneDrawer.AddSprite(EBlendMode.Hud, _DirectionTexture, Pos2, null,
                        StringColor, 0f, new Vector2(_DirectionTexture.Width * 0.5f, _DirectionTexture.Height * 0.5f),
                        0.3f, SpriteEffects.None, 0f);
                }

                SceneDrawer.AddInput(EBlendMode.Hud, CControlManager.EInput.ButtonAction, InputLocation, 0, 0.4f, Color);
            }

        }

        /// <summary>
        /// Called from Update only while the player is pinging or nav mode is always on, and an
        /// objective is assigned. A match also sends this door's top-centre point to the HUD as the
        /// nav target.
        /// </summary>
        public void CheckDestination()
        {
            if (_ConnectedRoomSourceFormatted == _GameObject.Scene.PlayState.PauseScreen.MapScreen.NextRoomSource)
            {
                
                IsNextDestination = true;
                Globals.PlayerGameObject.Scene.PlayState.HudOverlay.SetNavTarget(new Vector2(_GameObject.CenterWorld.X, _GameObject.LocationWorld.Y));
            }
            else
            {
                IsNextDestination = false;
            }
        }

        /// <summary>
        /// Booleans are written as 1 or 0. DoorHidden uses a signed type while the other flags use
        /// unsigned, and Load checks the same types. Save_Done closes the record list.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("ConnectedRoom", _ConnectedRoom);
            PropertyStream.Save_String("ConnectedSpawnPoint", _ConnectedSpawnPoint);
            PropertyStream.Save_String("DoorKeyCode", _KeyCode);
            PropertyStream.Save_String("SoundFX", _SoundFXFile);
            PropertyStream.Save_SInt32("Direction", (int)_Direction);
            PropertyStream.Save_UInt32("DoorLocked", _DoorLocked ? (uint)1 : (uint)0);
            PropertyStream.Save_UInt32("DoorHackable", _Hackable ? (uint)1 : (uint)0);
            PropertyStream.Save_SInt32("HackDiff", _HackDifficulty);
            PropertyStream.Save_SInt32("NumberOfGuards", _NumberOfGuards);
            PropertyStream.Save_String("GuardType", _GuardType);
            PropertyStream.Save_SInt32("TransitionType", (int)_TransitionType);
            PropertyStream.Save_Float32("TransitionTime", _TransitionTime);
            PropertyStream.Save_String("LockedText", _LockedText);
            PropertyStream.Save_SInt32("DoorHidden", _DoorHidden ? 1 : 0);
            PropertyStream.Save_SInt32("EnemySpawnLimit", _EnemySpawnLimit);
            PropertyStream.Save_SInt32("HackAttemptLimit", _HackAttemptLimit);
            PropertyStream.Save_String("SoundFXOverwrite", _SoundFXOverwrite);

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Reads records until the stream runs out. A record is used only when both its key and
            // its type match. Unknown records are ignored, and missing ones leave the field
            // defaults.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("ConnectedRoom", PropertyType.String)) _ConnectedRoom = PropertyStream.Value_String;
                else if (PropertyStream.Check("ConnectedSpawnPoint", PropertyType.String)) _ConnectedSpawnPoint = PropertyStream.Value_String;
                else if (PropertyStream.Check("SoundFX", PropertyType.String)) _SoundFXFile = PropertyStream.Value_String;
                else if (PropertyStream.Check("Direction", PropertyType.SInt32)) _Direction = (EDirection)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("DoorLocked", PropertyType.UInt32)) _DoorLocked = PropertyStream.Value_UInt32 != 0;
                else if (PropertyStream.Check("DoorHackable", PropertyType.UInt32)) _Hackable = PropertyStream.Value_UInt32 != 0;
                else if (PropertyStream.Check("HackDiff", PropertyType.SInt32)) _HackDifficulty = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("DoorKeyCode", PropertyType.String)) _KeyCode = PropertyStream.Value_String;
                else if (PropertyStream.Check("NumberOfGuards", PropertyType.SInt32)) _NumberOfGuards = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("GuardType", PropertyType.String)) _GuardType = PropertyStream.Value_String;
                else if (PropertyStream.Check("TransitionType", PropertyType.SInt32)) _TransitionType = (ETransition)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("TransitionTime", PropertyType.Float32)) _TransitionTime = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("LockedText", PropertyType.String)) _LockedText = PropertyStream.Value_String;
                else if (PropertyStream.Check("DoorHidden", PropertyType.SInt32)) _DoorHidden = PropertyStream.Value_SInt32 != 0;
                else if (PropertyStream.Check("EnemySpawnLimit", PropertyType.SInt32)) _EnemySpawnLimit = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("HackAttemptLimit", PropertyType.SInt32)) _HackAttemptLimit = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("SoundFXOverwrite", PropertyType.String)) _SoundFXOverwrite = PropertyStream.Value_String;
            }
        }
    }
}
