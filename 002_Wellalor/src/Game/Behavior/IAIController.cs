using System;
using System.Collections.Generic;

using Wellalor.Data;
using Wellalor.Game.AI_Modules;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Base of the behaviours run by AI modules: it keeps the module list and its sensor, and
    /// saves and loads the list. The modules themselves are updated, drawn and collided by the
    /// controller, since each module call takes the controller's own type.
    /// </summary>
    public class IAIController : IBehavior
    {
        #region Members

        protected List<IAIModule> _AIModuleList = new List<IAIModule>();
        protected AIMSensor _SensorModule;

        protected bool _Active = false;

        #endregion

        public IAIController(CGameObject GameObject)
            : base(GameObject)
        {
        }

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public List<IAIModule> AIModuleList { get { return _AIModuleList; } }

        /// <summary>
        /// Set by the sensor each frame: true while the controller has a target.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool Active { get { return _Active; } set { _Active = value; } }

        #endregion

        #region Modules

        /// <summary>
        /// Finds the sensor, then starts every module.
        /// </summary>
        protected void _StartAIModules()
        {
            _FindSensorModule();
            foreach (IAIModule Module in _AIModuleList)
            {
                Module.Start();
            }
        }

        /// <summary>
        /// The first AIMSensor in the module list; the controller updates it before the other
        /// modules.
        /// </summary>
        protected void _FindSensorModule()
        {
            _SensorModule = null;
            foreach (IAIModule Module in _AIModuleList)
            {
                _SensorModule = Module as AIMSensor;
                if (_SensorModule != null) return;
            }
        }

        /// <summary>
        /// The shooter module carrying the weapon; a weapon the controller does not carry is given
        /// to it in a new shooter module, which only ever fires on script.
        /// </summary>
        protected AIMShooter _GetScriptShooter(string WeaponID)
        {
            foreach (IAIModule Module in _AIModuleList)
            {
                AIMShooter Shooter = Module as AIMShooter;
                if (Shooter != null && Shooter.WeaponType == WeaponID) return Shooter;
            }

            AIMShooter NewShooter = IAIModule.New(AIMShooter.TypeCode, this) as AIMShooter;
            NewShooter.WeaponType = WeaponID;
            _AIModuleList.Add(NewShooter);
            return NewShooter;
        }

        protected void _StopWeaponSounds()
        {
            foreach (IAIModule Module in _AIModuleList)
            {
                AIMShooter Shooter = Module as AIMShooter;
                if (Shooter != null && Shooter.Weapon != null) Shooter.Weapon.StopAllSounds();
            }
        }

        #endregion

        #region Save/Load

        /// <summary>
        /// Each module is kept in a list of its own that starts with its type code, as
        /// CGameObject keeps its behaviours, so a module that reads too far cannot take the next
        /// one's data with it.
        /// </summary>
        protected void _SaveAIModuleList(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_List("AIModuleList", _AIModuleList.Count);
            for (int i = 0; i < _AIModuleList.Count; i++)
            {
                PropertyStream.Save_List("AIModule", 0);
                PropertyStream.Save_String("TypeCode", _AIModuleList[i].GetInstanceTypeCode());
                _AIModuleList[i].Save(PropertyStream);
                PropertyStream.Save_List_Done();
            }
            PropertyStream.Save_List_Done();
        }

        /// <summary>
        /// Reads the list written by _SaveAIModuleList, once its "AIModuleList" key has been
        /// checked.
        /// </summary>
        protected void _LoadAIModuleList(CPropertyStream PropertyStream)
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

        #endregion
    }
}
