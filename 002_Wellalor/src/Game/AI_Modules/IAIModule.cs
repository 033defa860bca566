/*
 * Base class and registry for AI modules that drive enemy, turret and NPC controllers. A fixed
 * list of module types is turned, on first use, into two parallel arrays: the types, and the code
 * each one reports from a throwaway instance made with its default constructor. New looks a code
 * up in those arrays, builds the module and binds it to one parent controller, whose game object
 * it then reaches through GameObject. Subclasses override the per-controller Update, Draw and
 * OnCollide overloads they need, plus Save and Load for their settings. The base versions do
 * nothing, or write and read no properties.
 */
using Microsoft.Xna.Framework;

using System;
using System.Collections.Generic;
using System.Linq;

using Wellalor.Data;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.AI_Modules
{
    public class IAIModule
    {
        public static readonly string TypeCode = "IAIModule";
        /// <summary>
        /// Both static arrays are filled together and stay index-aligned: entry i of the code array
        /// is the code reported by type i.
        /// </summary>
        private static Type[] _AIModuleTypeArray = null;
        private static string[] _AIModuleTypeCodeArray = null;

        protected bool activeType = false;

        protected BEEnemyController _EnemyController = null;
        protected BEEnemyRotationTurret _EnemyRotationTurrentController = null;
        protected BENPCController _NPCController = null;

        public virtual string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region Static Functions

        public static Type[] GetAIModuleTypeArray()
        {
            if (_AIModuleTypeArray == null)
            {
                // Every type listed here needs a public parameterless constructor, because
                // Activator.CreateInstance is called on it with no arguments, both here and in
                // New.
                _AIModuleTypeArray = (new List<Type>()
                {   typeof(AIMAdvance),
                    typeof(AIMAssault),
                    typeof(AIMJump),
                    typeof(AIMPatrol),
                    typeof(AIMSensor),
                    typeof(AIMShooter),
                    typeof(AIMFlee),
                    typeof(AIMSpawner),
                    typeof(AIMFlyer),
                    typeof(AIMCover),
                    typeof(AIMStaticRanged),
                    typeof(AIMDeploy),
                    typeof(AIMReactionAnimation),
                    typeof(AIMStrafe),
                    typeof(AIMBurst),
                    typeof(AIMProject),
                    typeof(AIMThrow),
                    typeof(AIMShield),
                    typeof(AIMOrbit),
                    typeof(AIMPersistentMove)
                }).ToArray();
                _AIModuleTypeCodeArray = new string[_AIModuleTypeArray.Length];
                for (int i = 0; i < _AIModuleTypeArray.Length; i++)
                {
                    // Codes come from instances rather than from static TypeCode fields, so each
                    // type's GetInstanceTypeCode override decides its registry code.
                    IAIModule temp = Activator.CreateInstance(_AIModuleTypeArray[i]) as IAIModule;
                    _AIModuleTypeCodeArray[i] = temp.GetInstanceTypeCode();
                }
            }

            return _AIModuleTypeArray;
        }

        // Get a list of all available AI module type codes..
        public static string[] GetAIModuleTypeCodeArray()
        {
            // The code array is only filled inside GetAIModuleTypeArray, so that method must run
            // first.
            if (_AIModuleTypeCodeArray == null)
            {
                GetAIModuleTypeArray();
            }

            return _AIModuleTypeCodeArray;
        }

        //  Create a new AI module and return it.
        public static IAIModule New(string TypeCode, object ParentController)
        {
            GetAIModuleTypeArray();

            // Matching is an exact, case-sensitive string comparison, and an unknown code returns
            // null.
            for (int i = 0; i < _AIModuleTypeArray.Length; i++)
            {
                if (_AIModuleTypeCodeArray[i] == TypeCode)
                {
                    IAIModule ret = Activator.CreateInstance(_AIModuleTypeArray[i]) as IAIModule;
                    if (ParentController != null)
                    {
                        // The parent is matched by exact runtime type. A subclass of one of the
                        // three controllers, or any other object, leaves the module with no
                        // parent, and GameObject then returns null.
                        if (ParentController.GetType() == typeof(BEEnemyController))
                        {
                            ret.EnemyController = (BEEnemyController)ParentController;
                        }
                        else if (ParentController.GetType() == typeof(BEEnemyRotationTurret))
                        {
                            ret.EnemyRotationTurrentController = (BEEnemyRotationTurret)ParentController;
                        }
                        else if (ParentController.GetType() == typeof(BENPCController))
                        {
                            ret.NPCController = (BENPCController)ParentController;
                        }
                    }
                    return ret;
                }
            }

            return null;
        }

        #endregion

        #region Convenience Functions

        /// <summary>
        /// Each setter clears the other two fields, so at most one parent is set. GameObject checks
        /// them in the order enemy, turret, NPC.
        /// </summary>
        public BEEnemyController EnemyController { get { return _EnemyController; } set { _EnemyController = value; _EnemyRotationTurrentController = null; _NPCController = null; } }
        public BEEnemyRotationTurret EnemyRotationTurrentController { get { return _EnemyRotationTurrentController; } set { _EnemyRotationTurrentController = value; _EnemyController = null; _NPCController = null; } }
        public BENPCController NPCController { get { return _NPCController; } set { _NPCController = value; _EnemyController = null; _EnemyRotationTurrentController = null; } }

        public CGameObject GameObject
        {
            get
            {
                if (_EnemyController != null) { return _EnemyController.GameObject; }
                else if (_EnemyRotationTurrentController != null) { return _EnemyRotationTurrentController.GameObject; }
                else if (_NPCController != null) { return _NPCController.GameObject; }
                else return null;

            }
        }

        #endregion

        public virtual void Start()
        {
        }

        public virtual void Update(GameTime gameTime, BEEnemyController tController)
        {
        }

        public virtual void Update(GameTime gameTime, BEEnemyRotationTurret tTurret)
        {
        }

        public virtual void Update(GameTime gameTime, BENPCController tController)
        {
        }

        /// <summary>
        /// No parent field corresponds to BETrackingModule, so this overload reaches its module
        /// only through the argument.
        /// </summary>
        public virtual void Update(GameTime gameTime, BETrackingModule tModule)
        {
        }

        public virtual void Draw(BEEnemyController tController)
        {
        }

        public virtual void Draw(BEEnemyRotationTurret tController)
        {
        }

        public virtual void Draw(BENPCController tController)
        {
        }

        public virtual void OnCollide(CGameObject collideObject, BEEnemyController tController)
        {
        }

        public virtual void OnCollide(CGameObject collideObject, BENPCController tController)
        {
        }

        /// <summary>
        /// Writes no properties, only the end marker from Save_Done. Overrides that add properties
        /// still finish with Save_Done, as BEObstructing does.
        /// </summary>
        public virtual void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Calls Load until it returns false without examining any entry, so every stored property
        /// is ignored.
        /// </summary>
        public virtual void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load()) ;
        }

        public override string ToString()
        {
            // Printing a module shows its instance type code.
            return GetInstanceTypeCode();
        }
    }

}
