using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Game.AI_Modules;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Drives a non-hostile character's BECharacter from its AI modules: they fill in the
    /// movement for the frame and the controller applies it and picks idle animations.
    /// </summary>
    public class BENPCController : IBehavior
    {
        public static readonly string TypeCode = "BENPCController";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region Members

        private BECharacter _CharacterBehavior;
        private List<IAIModule> _AIModuleList = new List<IAIModule>();
        private AIMSensor _SensorModule;
        private Rectangle[] _CollisionBoxes = new Rectangle[2];

        private Vector2 _MovementVector = Vector2.Zero;
        private float _MoveSpeed = 5.0f;

        private bool _Active = false;
        private bool _LeftFacing = true;
        private bool _MoveOverride = false;
        private bool _IsAssaulting = false;

        #endregion

        public BENPCController(CGameObject GameObject)
            : base(GameObject)
        {
        }

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public BECharacter CharacterBehavior { get { return _CharacterBehavior; } }

        [System.ComponentModel.Browsable(false)]
        public List<IAIModule> AIModuleList { get { return _AIModuleList; } }

        /// <summary>
        /// The first AIMSensor in the module list; it is updated before the other modules.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public AIMSensor SensorModule { get { return _SensorModule; } }

        /// <summary>
        /// [0] is the collision box the character started with, [1] the working box that
        /// modules widen and restore.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Rectangle[] CollisionBoxes { get { return _CollisionBoxes; } }

        /// <summary>
        /// Set by the sensor each frame: true while the player is within sensor range.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Active { get { return _Active; } set { _Active = value; } }

        /// <summary>
        /// Cleared at the start of every update; the modules add to it and the controller turns
        /// it into velocity once they have all run.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Vector2 MovementVector { get { return _MovementVector; } set { _MovementVector = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool MoveOverride { get { return _MoveOverride; } set { _MoveOverride = value; } }

        [System.ComponentModel.Browsable(false)]
        public float MoveSpeed { get { return _MoveSpeed; } set { _MoveSpeed = value; } }

        [System.ComponentModel.Description("The direction the character faces when it starts.")]
        public bool LeftFacing { get { return _LeftFacing; } set { _LeftFacing = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool IsAssaulting { get { return _IsAssaulting; } set { _IsAssaulting = value; } }

        #endregion

        #region Behavior Methods

        public override void Start()
        {
            _CharacterBehavior = _GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            _CharacterBehavior.NPCController = this;

            if (_CharacterBehavior.CharacterEntry != null)
            {
                _MoveSpeed = _CharacterBehavior.CharacterEntry.MoveSpeed;
            }

            _CollisionBoxes[0] = _GameObject.CollisionBox;
            _CollisionBoxes[1] = _GameObject.CollisionBox;

            _FindSensorModule();
            foreach (IAIModule Module in _AIModuleList)
            {
                Module.Start();
            }

            if (_LeftFacing) _CharacterBehavior.PlayAnimation("IdleL", 0);
            else _CharacterBehavior.PlayAnimation("IdleR", 0);
        }

        public override void Update(GameTime gameTime)
        {
            _MovementVector = Vector2.Zero;
            _MoveOverride = false;
            _CharacterBehavior.TryToDrop = false;
            _CharacterBehavior.TryToMountStairs = false;

            if (_SensorModule != null)
            {
                _SensorModule.Update(gameTime, this);
            }
            for (int i = 0; i < _AIModuleList.Count; i++)
            {
                if (_AIModuleList[i] != _SensorModule)
                {
                    _AIModuleList[i].Update(gameTime, this);
                }
            }

            // X always comes from the modules; Y only when one asked for it, since flying
            // modules set the vertical velocity themselves.
            _GameObject.Velocity.X = _MovementVector.X;
            if (_MovementVector.Y != 0.0f)
            {
                _GameObject.Velocity.Y = _MovementVector.Y;
            }

            if (_MovementVector.X < 0.0f) _LeftFacing = true;
            else if (_MovementVector.X > 0.0f) _LeftFacing = false;

            string CurrentAnimation = GetCurrentAnimationID();
            if (_MovementVector.X == 0.0f &&
                (CurrentAnimation == "IdleL" || CurrentAnimation == "IdleR" ||
                CurrentAnimation == "RunL" || CurrentAnimation == "RunR" ||
                CurrentAnimation == null))
            {
                PlayAnimation(_LeftFacing ? "IdleL" : "IdleR", 0);
            }
        }

        public override void Draw()
        {
            foreach (IAIModule Module in _AIModuleList)
            {
                Module.Draw(this);
            }
        }

        public override void OnCollide(CGameObject collisionObject)
        {
            for (int i = 0; i < _AIModuleList.Count; i++)
            {
                _AIModuleList[i].OnCollide(collisionObject, this);
            }
        }

        #endregion

        #region Animation and Movement

        public void PlayAnimation(string AnimationID, int LoopCount)
        {
            _CharacterBehavior.PlayAnimation(AnimationID, LoopCount);
        }

        public string GetCurrentAnimationID()
        {
            return _CharacterBehavior.GetCurrentlyPlayingAnimationID();
        }

        /// <summary>
        /// Lets the character step up onto stairs this frame.
        /// </summary>
        public void SetUpwardsMove()
        {
            _CharacterBehavior.TryToMountStairs = true;
        }

        private void _FindSensorModule()
        {
            _SensorModule = null;
            foreach (IAIModule Module in _AIModuleList)
            {
                _SensorModule = Module as AIMSensor;
                if (_SensorModule != null) return;
            }
        }

        #endregion

        #region Save/Load

        /// <summary>
        /// Same layout as BEEnemyController: each module in a list of its own that starts with
        /// its type code.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("LeftFacing", _LeftFacing ? 1 : 0);

            PropertyStream.Save_List("AIModuleList", _AIModuleList.Count);
            for (int i = 0; i < _AIModuleList.Count; i++)
            {
                PropertyStream.Save_List("AIModule", 0);
                PropertyStream.Save_String("TypeCode", _AIModuleList[i].GetInstanceTypeCode());
                _AIModuleList[i].Save(PropertyStream);
                PropertyStream.Save_List_Done();
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("LeftFacing", PropertyType.SInt32)) _LeftFacing = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("AIModuleList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    _AIModuleList.Clear();

                    uint Count = PropertyStream.GetListCount();
                    for (uint i = 0; i < Count; i++)
                    {
                        PropertyStream.Load();
                        PropertyStream.HandleListBegin();

                        // An unknown type code is skipped whole.
                        if (PropertyStream.Load() && PropertyStream.Check("TypeCode", PropertyType.String))
                        {
                            IAIModule Module = IAIModule.New(PropertyStream.Value_String, this);
                            if (Module != null)
                            {
                                Module.Load(PropertyStream);
                                _AIModuleList.Add(Module);
                            }
                        }

                        PropertyStream.HandleListEnd();
                    }

                    PropertyStream.HandleListEnd();
                }
            }

            _FindSensorModule();
        }

        #endregion
    }
}
