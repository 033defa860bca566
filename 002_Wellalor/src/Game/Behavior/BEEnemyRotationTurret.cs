using System;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Game.AI_Modules;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A turret fixed in place that turns towards what its sensor finds and fires through its AI
    /// modules. Its team comes from the BECharacter on the same object.
    /// </summary>
    public class BEEnemyRotationTurret : IAIController
    {
        public static readonly string TypeCode = "BEEnemyRotationTurret";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region Members

        private Vector2 _FiringVector = Vector2.Zero;
        private Vector2 _FiringOrigin = Vector2.Zero;
        private float _RotationRate = 0.1f;

        private bool _IsShooting = false;

        #endregion

        public BEEnemyRotationTurret(CGameObject GameObject)
            : base(GameObject)
        {
        }

        #region Properties

        /// <summary>
        /// The first AIMSensor in the module list; it is updated before the other modules.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public AIMSensor AISensors { get { return _SensorModule; } }

        [System.ComponentModel.Browsable(false)]
        public bool IsShooting { get { return _IsShooting; } set { _IsShooting = value; } }

        [System.ComponentModel.Browsable(false)]
        public Vector2 FiringVector { get { return _FiringVector; } set { _FiringVector = value; } }

        #endregion

        #region Behavior Methods

        public override void Start()
        {
            _StartAIModules();
        }

        public override void Update(GameTime gameTime)
        {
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

            // Aim along the shot while firing, otherwise at the target; with neither the turret
            // holds its angle.
            Vector2 Aim = Vector2.Zero;
            if (_IsShooting) Aim = _FiringVector;
            else if (_Active && _SensorModule != null && _SensorModule.CurrentTarget != null) Aim = _SensorModule.CurrentTarget.CenterWorld - _GameObject.LocationWorld;

            if (Aim != Vector2.Zero)
            {
                // The wanted angle is in world space, so a parent's rotation is taken off.
                float ParentRotation = _GameObject.RotationWorld - _GameObject.RotationRadians;
                float Difference = (float)Math.Atan2(Aim.Y, Aim.X) - ParentRotation - _GameObject.RotationRadians;

                // Turn the short way round.
                while (Difference > (float)Math.PI) Difference -= (float)(2 * Math.PI);
                while (Difference < -(float)Math.PI) Difference += (float)(2 * Math.PI);

                _GameObject.RotationRadians += MathHelper.Clamp(Difference, -_RotationRate, _RotationRate);
            }
        }

        public override void Draw()
        {
            foreach (IAIModule Module in _AIModuleList)
            {
                Module.Draw(this);
            }
        }

        #endregion

        #region Firing

        public Vector2 GetFiringOrigin()
        {
            return _GameObject.LocationWorld + MathHelper.RotatePoint(_FiringOrigin, _GameObject.RotationWorld);
        }

        /// <summary>
        /// Fires the named weapon at the object's centre for Duration milliseconds, whether or
        /// not the turret has a target.
        /// </summary>
        public void FireWeaponAtGameObject(string WeaponID, CGameObject Target, float Duration)
        {
            _GetScriptShooter(WeaponID).FireOnScript(GetFiringOrigin(), Target.CenterWorld, Duration);
        }

        public void FireWeaponAtLocation(string WeaponID, Vector2 Location, float Duration)
        {
            _GetScriptShooter(WeaponID).FireOnScript(GetFiringOrigin(), Location, Duration);
        }

        public void StopAllSounds()
        {
            _StopWeaponSounds();
        }

        #endregion

        #region Save/Load

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32x2("FiringOrigin", new float2(_FiringOrigin));
            PropertyStream.Save_Float32("RotationRate", _RotationRate);

            _SaveAIModuleList(PropertyStream);

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("FiringOrigin", PropertyType.Float32x2)) _FiringOrigin = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("RotationRate", PropertyType.Float32)) _RotationRate = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("AIModuleList", PropertyType.List)) _LoadAIModuleList(PropertyStream);
            }

            _FindSensorModule();
        }

        #endregion
    }
}
