/*
 * Makes a game object act as a single-line platform surface. Start tags the object with the
 * Platform collision type, and GetHeight evaluates the line y = SlopeValue * (x - (worldX +
 * PlatformXOffset)) + worldY + PlatformHeight. Riders are collected through AddAttachedCharacter,
 * but only when CanHavePassengers is set. Update moves the object by its velocity, shifts every
 * collected character by the same amount, records whether the player's character was among them,
 * and then empties the list, so characters must be added again before each Update to keep riding.
 * Save and Load persist the six editable settings, storing booleans as 0 or 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    public class BEPlatform : IBehavior
    {
        public static readonly string TypeCode = "BEPlatform";
        public override string GetInstanceTypeCode() { return TypeCode; }

        #region Private Properties
        private bool _CanHavePassengers = false;
        private bool _Hard = false;
        /// <summary>
        /// When false, Update zeroes the velocity after applying it once, so a velocity set from
        /// outside produces one step rather than continuous motion.
        /// </summary>
        private bool _Moving = false;
        /// <summary>
        /// Holds whether the player's character was in the passenger list at the most recent
        /// Update; it is neither saved nor loaded.
        /// </summary>
        private bool _PlayStandTrigger = false;
        private short _PlatformHeight;          //Height of platform from the object's origin  
        private short _PlatformXOffset;         //Horizontal offset on platform start point from object's origin
        private float _SlopeValue;              //y = mx + b, and b = _PlatformHeight. _SlopeValue = m.
        /// <summary>
        /// Null until the first passenger is added; after that Update clears it rather than
        /// discarding it, so it stays non-null.
        /// </summary>
        private List<BECharacter> _AttachedCharacters;
        #endregion

        #region Public Properties
        [System.ComponentModel.Description("")]
        public short PlatformHeight
        {
            get { return _PlatformHeight; }
            set { _PlatformHeight = value; }
        }

        [System.ComponentModel.Description("")]
        public short PlatformXOffset
        {
            get { return _PlatformXOffset; }
            set { _PlatformXOffset = value; }
        }

        [System.ComponentModel.Description("")]
        public float SlopeValue
        {
            get { return _SlopeValue; }
            set { _SlopeValue = value; }
        }

        [System.ComponentModel.Description("Set this to true if this platform will carry passengers, such as if it will function as an elevator.")]
        public bool CanHavePassengers
        {
            get { return _CanHavePassengers; }
            set { _CanHavePassengers = value; }
        }

        [System.ComponentModel.Description("Set this to true if the platform cannot be dropped through. Used for sloped surfaces only!")]
        public bool Hard
        {
            get { return _Hard; }
            set { _Hard = value; }
        }

        [System.ComponentModel.Description("Set this to true if this platform is supposed to be moving. Note you'll still have to use SetGameObjectVelocity in scripting")]
        public bool Moving
        {
            get { return _Moving; }
            set { _Moving = value; }
        }

        public bool PlayerStandTrigger
        {
            get { return _PlayStandTrigger; }
        }

        public List<BECharacter> AttachedCharacters
        {
            get { return _AttachedCharacters; }
        }
        #endregion

        public BEPlatform(CGameObject GameObject) : base (GameObject)
        {
        }

        public override void Start()
        {
            _GameObject.CollisionType = ECollisionType.Platform;
        }

        /// <summary>
        /// Evaluates the surface line at xLoc and truncates toward zero through the int cast.
        /// Example: slope 0.5, world location (100, 200), PlatformXOffset 10, PlatformHeight -20
        /// and xLoc 130 give 0.5 * (130 - 110) + (-20 + 200) = 190.
        /// </summary>
        public float GetHeight(float xLoc)
        {
            return (int)((_SlopeValue * (xLoc - (_GameObject.LocationWorld.X + _PlatformXOffset))) + (_PlatformHeight + _GameObject.LocationWorld.Y));
        }

        public override void Update(GameTime gameTime)
        {
            // Location is stepped by the velocity once per Update call, not scaled by elapsed
            // time; each passenger gets the same step so it keeps its offset from the platform.
            if (_GameObject.Velocity != Vector2.Zero)
            {
                _GameObject.Location += _GameObject.Velocity;
                if (_AttachedCharacters != null)
                {
                    for (int i = 0; i < _AttachedCharacters.Count; i++)
                    {
                        _AttachedCharacters[i].GameObject.Location += _GameObject.Velocity;
                    }
                }
                if (!_Moving)
                    _GameObject.Velocity = Vector2.Zero;
            }

            if (_AttachedCharacters != null)
            {
                // The player's character behavior is looked up every frame and checked against
                // this frame's passengers to set the stand flag.
                BECharacter Player = Globals.PlayerGameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
                
                if (!_AttachedCharacters.Contains(Player))
                {
                    _PlayStandTrigger = false;
                }
                else
                {
                    _PlayStandTrigger = true;
                }
                // Passengers are kept for one Update only: a character not re-added before the
                // next Update is neither carried nor counted for the flag.
                _AttachedCharacters.Clear();
            }
            else
            {
                _PlayStandTrigger = false;
            }
        }

        public override void Draw()
        {
            Rectangle Rect;
            Vector2 LeftPoint = new Vector2();
            Vector2 RightPoint = new Vector2();

            // Debug drawing only: the line runs across the collision box, from the surface height
            // at the box's left edge to its height at the right edge.
            if (Globals.DrawDebug)
            {
                Rect = this.GameObject.CollisionBoxWorld;
                LeftPoint.X = Rect.Left;
                LeftPoint.Y = GetHeight(LeftPoint.X);

                RightPoint.X = Rect.Right;
                RightPoint.Y = GetHeight(RightPoint.X);
                
                //Slope height adjust

                if (_SlopeValue != 0)
                {
                    // On a sloped line, an endpoint whose height lies above the box top or below
                    // its bottom has its Y clamped to that edge and its X shifted by the clamped
                    // distance times SlopeValue; flat lines are drawn unclamped.
                    if (LeftPoint.Y < Rect.Top)
                    {
                        LeftPoint.X += (Rect.Top - LeftPoint.Y) * _SlopeValue;
                        LeftPoint.Y = Rect.Top;
                    }
                    else if (LeftPoint.Y > Rect.Bottom)
                    {
                        LeftPoint.X += (Rect.Bottom - LeftPoint.Y) * _SlopeValue;
                        LeftPoint.Y = Rect.Bottom;
                    }
                    
                    if (RightPoint.Y < Rect.Top)
                    {
                        RightPoint.X += (Rect.Top - RightPoint.Y) * _SlopeValue;
                        RightPoint.Y = Rect.Top;
                    }
                    else if (RightPoint.Y > Rect.Bottom)
                    {
                        RightPoint.X += (Rect.Bottom - RightPoint.Y) * _SlopeValue;
                        RightPoint.Y = Rect.Bottom;
                    }
                }

                SceneDrawer.AddLine(LeftPoint, RightPoint, Color.Orange * 0.75f);
            }
        }

        /// <summary>
        /// Registers a rider for the next Update. It is ignored when CanHavePassengers is false,
        /// and there is no duplicate check, so a character added twice is moved twice.
        /// </summary>
        public void AddAttachedCharacter(BECharacter CharacterBehavior)
        {
            if (CanHavePassengers == false)
                return;

            if (_AttachedCharacters == null)
            {
                _AttachedCharacters = new List<BECharacter>();
            }
            _AttachedCharacters.Add(CharacterBehavior);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            // Height and offset are shorts widened to SInt32 here, and Load casts them back to
            // short; booleans are written as 1 or 0.
            PropertyStream.Save_SInt32("PlatformHeight", _PlatformHeight);
            PropertyStream.Save_Float32("SlopeValue", _SlopeValue);
            PropertyStream.Save_SInt32("PlatformXOffset", _PlatformXOffset);
            PropertyStream.Save_SInt32("CanHavePassengers", _CanHavePassengers == true ? 1 : 0);
            PropertyStream.Save_SInt32("Hard", _Hard == true ? 1 : 0);
            PropertyStream.Save_SInt32("Moving", _Moving == true ? 1 : 0);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Reads entries until the stream reports none left. Keys that match no known name and
            // type are ignored, and any setting that is absent keeps its current value.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("PlatformHeight", PropertyType.SInt32))
                    _PlatformHeight = (short)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("SlopeValue", PropertyType.Float32))
                    _SlopeValue = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PlatformXOffset", PropertyType.SInt32))
                    _PlatformXOffset = (short)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("CanHavePassengers", PropertyType.SInt32))
                    _CanHavePassengers = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("Hard", PropertyType.SInt32))
                    _Hard = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("Moving", PropertyType.SInt32))
                    _Moving = (PropertyStream.Value_SInt32 != 0);
            }
        }
    }
}
