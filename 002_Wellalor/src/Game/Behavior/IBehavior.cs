/*
 * Base class for game object behaviors, plus the registry that maps type code strings to behavior
 * classes. There are two tables, each built on first request and sorted alphabetically by code: a
 * full one that New uses to create behaviors from a code, and a subset listed for editing.
 * Creating a behavior with a non-null game object registers it on that object through AddBehavior.
 * The virtual hooks for start, update, edit-mode update, drawing, input, collision, scene change,
 * deactivation and serialization are left to subclasses. The base versions do nothing, write no
 * properties, or skip every stored property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel; 

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    // Base BEhavior Class, all behaviors will inherit from here.
    public class IBehavior
    {
        #region "Static Functions"

        /// <summary>
        /// Pairs a behavior class with its registry code. The code is taken from the class's static
        /// TypeCode field, not from GetInstanceTypeCode.
        /// </summary>
        public class CTypeContainer
		{
			public Type Type;
			public string TypeCode;

            public CTypeContainer(Type Type, string TypeCode)
			{
				this.Type = Type;
				this.TypeCode = TypeCode;
			}

			public static int Comparer(CTypeContainer A, CTypeContainer B)
			{
				// Orders by TypeCode with a case-sensitive, culture-aware string.Compare, which
				// puts both tables in alphabetical order.
				return string.Compare(A.TypeCode, B.TypeCode, false);
			}

		}

        /// <summary>
        /// Each table is cached on first request and never rebuilt, so the lists below are the only
        /// places where behaviors are registered.
        /// </summary>
        private static CTypeContainer[] _EditableBehaviorTypeArray;
        private static CTypeContainer[] _BehaviorTypeArray;

        // Get a list of the Editor Visable Behaviors...
        public static CTypeContainer[] GetEditableBehaviorTypeArray()
		{
			// The editor table is a subset of the full table. It leaves out BECamera,
			// BECameraController, BECollisionArray, BEExplosion, BEGrenade, BEPlayerController,
			// BETargetingSystem, BERestoreNode and BEResupplyNode. A behavior added here but not
			// to GetBehaviorTypeArray would appear in this list, yet New would return null for its
			// code.
			if(_EditableBehaviorTypeArray == null)
			{
                List<CTypeContainer> typeList = new List<CTypeContainer>();
                
                typeList.Add(new CTypeContainer(typeof(BEBackground), BEBackground.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECollisionBox), BECollisionBox.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECharacter), BECharacter.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEDoor), BEDoor.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEEnemyController), BEEnemyController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEItem), BEItem.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BELight), BELight.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEObstructing), BEObstructing.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEParticle), BEParticle.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEPlatform), BEPlatform.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEProjectile), BEProjectile.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BERibbon), BERibbon.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESavePoint), BESavePoint.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEScriptTrigger), BEScriptTrigger.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESkillNode), BESkillNode.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESoundEffect), BESoundEffect.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESprite), BESprite.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEStaticSprite), BEStaticSprite.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BETimer), BETimer.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEWeaponUnlock), BEWeaponUnlock.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEEviroHazard), BEEviroHazard.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEEnemyRotationTurret), BEEnemyRotationTurret.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEModConsole), BEModConsole.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEPolygonCollider), BEPolygonCollider.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BENPCController), BENPCController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECoverPoint), BECoverPoint.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEBeamEmitter), BEBeamEmitter.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESpriteEventController), BESpriteEventController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BETrackingModule), BETrackingModule.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEGrenadeUnlock), BEGrenadeUnlock.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEHackable), BEHackable.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESparkle), BESparkle.TypeCode));

                // Sorting happens once, before caching, so callers receive entries ordered by code
                // rather than in the order they were added.
                typeList.Sort(CTypeContainer.Comparer);
                _EditableBehaviorTypeArray = typeList.ToArray();
			}
			
			return _EditableBehaviorTypeArray;
		}

        // Get a list of all available behaviors..
		public static CTypeContainer[] GetBehaviorTypeArray()
		{
			// New searches only this table, so every behavior that must be creatable from its code
			// has to be added here.
			if(_BehaviorTypeArray == null)
			{
                List<CTypeContainer> typeList = new List<CTypeContainer>();
                
                typeList.Add(new CTypeContainer(typeof(BEBackground), BEBackground.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECamera), BECamera.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECameraController), BECameraController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECharacter), BECharacter.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECollisionArray), BECollisionArray.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECollisionBox), BECollisionBox.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEDoor), BEDoor.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEEnemyController), BEEnemyController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEExplosion), BEExplosion.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEGrenade), BEGrenade.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEItem), BEItem.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BELight), BELight.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEObstructing), BEObstructing.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEParticle), BEParticle.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEPlatform), BEPlatform.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEPlayerController), BEPlayerController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEProjectile), BEProjectile.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BERibbon), BERibbon.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESavePoint), BESavePoint.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEScriptTrigger), BEScriptTrigger.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESkillNode), BESkillNode.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESoundEffect), BESoundEffect.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESprite), BESprite.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEStaticSprite), BEStaticSprite.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BETargetingSystem), BETargetingSystem.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BETimer), BETimer.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEWeaponUnlock), BEWeaponUnlock.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEEviroHazard), BEEviroHazard.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEEnemyRotationTurret), BEEnemyRotationTurret.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEModConsole), BEModConsole.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BERestoreNode), BERestoreNode.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEResupplyNode), BEResupplyNode.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEPolygonCollider), BEPolygonCollider.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BENPCController), BENPCController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BECoverPoint), BECoverPoint.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEBeamEmitter), BEBeamEmitter.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESpriteEventController), BESpriteEventController.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BETrackingModule), BETrackingModule.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEGrenadeUnlock), BEGrenadeUnlock.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BEHackable), BEHackable.TypeCode));
                typeList.Add(new CTypeContainer(typeof(BESparkle), BESparkle.TypeCode));

                typeList.Sort(CTypeContainer.Comparer);
                _BehaviorTypeArray = typeList.ToArray();
			}
			
			return _BehaviorTypeArray;
		}

        //  Create a new behavior and return it.
        public static IBehavior New(string TypeCode, CGameObject GameObject)
        {
            // Called only to make sure the full table exists; its return value is unused because
            // the static field is read directly.
            GetBehaviorTypeArray();

            for (int i= 0;i<_BehaviorTypeArray.Length; i++)
            {
                // Exact, case-sensitive match on the registry code. With no match the loop ends
                // and null is returned.
                if (_BehaviorTypeArray[i].TypeCode == TypeCode)
                {
                    // The class needs a public constructor taking a single CGameObject. A
                    // constructor that calls base(GameObject), as BEObstructing's does, also
                    // attaches the new behavior to that object.
                    return Activator.CreateInstance(_BehaviorTypeArray[i].Type, new object[] {GameObject}) as IBehavior;
                }
            }

            return null;
        }

        #endregion 

        /***********************************************************
            Class Members
        ***********************************************************/

        protected CGameObject _GameObject;

        /***********************************************************
            Virtual Class Methods
        ***********************************************************/
        public IBehavior(CGameObject GameObject)
        {
            // With a null object the behavior is created detached. Setting GameObject later only
            // stores the reference and does not call AddBehavior.
            if (GameObject != null)
            {
                _GameObject = GameObject;
                // This runs in the base constructor, before any subclass constructor body. The
                // object therefore holds the behavior before the subclass constructor has
                // finished.
                _GameObject.AddBehavior(this);
            }
        }

        // Returns the type code used for this behavior instance, 
        // this is different from TypeCode, as a single behavior may have multiple different behavior types that alter behaviors.
        public virtual string GetInstanceTypeCode()
        {
            // The base returns null. Concrete behaviors override this to return their code, as
            // BEObstructing returns its TypeCode.
            return null;
        }

        /// <summary>
        /// Hidden from property grids, while parameters such as BEObstructing's CanHavePassengers
        /// stay visible with their Description text.
        /// </summary>
        [Browsable(false)]
        public CGameObject GameObject
        {
            get { return _GameObject; }
            set { _GameObject = value; }
        }


        /// <summary>
        /// Empty in the base. BEObstructing uses it to configure its collision once the behavior is
        /// attached.
        /// </summary>
        public virtual void Start()
        {
        }

        // Standard game logic update 
        public virtual void Update(GameTime gameTime)
        {
        }

        // Updates used in the LevelEditors update loop instead of Update
        public virtual void UpdateEditMode()
        {
        }

        // Draws using non-batched drawing tools like extensions
        public virtual void Draw()
        {
        }

        public virtual void OnInput()
        {
        }

        public virtual void OnCollide(CGameObject collisionObject)
        {
        }

        // Used by the programming system, happens when changing scenes
        public virtual void ChangeScene()
        {

        }

        public virtual void Deactivate()
        {

        }

        /// <summary>
        /// Writes only the end marker. Overrides write their own properties first and then call
        /// Save_Done.
        /// </summary>
        public virtual void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Calls Load until it returns false without matching any entry, so every stored property
        /// is read and dropped.
        /// </summary>
        public virtual void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load()) ;
        }

    }
}
