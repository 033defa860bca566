/*
 * Gives animators a shared base and a factory: New turns a stored type code into one of three
 * subclasses, and each constructor attaches the new animator to its game object.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Data;
using Wellalor.Game;

namespace Wellalor.Game.Animator
{
    public class IAnimator
    {
        /// <summary>
        /// A code that matches none of the three subclass codes yields null.
        /// </summary>
        public static IAnimator New(string TypeCode, CGameObject GameObject)
        {
            if (TypeCode == ANAnimateCharacter.TypeCode) return new ANAnimateCharacter(GameObject);
            else if (TypeCode == ANMoveCharacter.TypeCode) return new ANMoveCharacter(GameObject);
            else if (TypeCode == ANMoveGameObject.TypeCode) return new ANMoveGameObject(GameObject);
            else return null;
        }

        public CGameObject GameObject;

        public virtual string GetInstanceTypeCode()
        {
            return null;
        }

        /// <summary>
        /// This base constructor runs first, so the animator is registered with its object before
        /// any subclass constructor body executes.
        /// </summary>
        public IAnimator(CGameObject GameObject)
        {
            this.GameObject = GameObject;
            this.GameObject.AddAnimator(this);
        }

        public virtual bool Update(GameTime GameTime)
        {
            return true;
        }

        public virtual void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Done();
        }

        public virtual void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
            }
        }
    }
}
