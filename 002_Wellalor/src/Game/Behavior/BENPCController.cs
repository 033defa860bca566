using System;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Game.AI_Modules;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Drives a non-hostile character's BECharacter from its AI modules: they fill in the
    /// movement for the frame and the controller applies it and picks idle animations.
    /// </summary>
    public class BENPCController : IAICharacterController
    {
        public static readonly string TypeCode = "BENPCController";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        public BENPCController(CGameObject GameObject)
            : base(GameObject)
        {
        }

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

            _StartAIModules();

            if (_LeftFacing) _CharacterBehavior.PlayAnimation("IdleL", 0);
            else _CharacterBehavior.PlayAnimation("IdleR", 0);
        }

        public override void Update(GameTime gameTime)
        {
            _ClearMovement();

            // The sensor decides Active (the player within sensor range) before any module
            // reads it.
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

            // Y only when a module asked for it, since flying modules set the vertical velocity
            // themselves.
            _ApplyMovement(false);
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

        #region Save/Load

        /// <summary>
        /// Same layout as BEEnemyController, without the health bar flag.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("LeftFacing", _LeftFacing ? 1 : 0);

            _SaveAIModuleList(PropertyStream);

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("LeftFacing", PropertyType.SInt32)) _LeftFacing = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("AIModuleList", PropertyType.List)) _LoadAIModuleList(PropertyStream);
            }

            _FindSensorModule();
        }

        #endregion
    }
}
