/*
 * Plays a configured animation on the owning enemy whenever the enemy collides with an object that
 * carries a projectile behavior. The animation name is the module's only persisted state and goes
 * through the property stream.
 */
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.AI_Modules
{
    class AIMReactionAnimation : IAIModule
    {
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        private string _AnimationName = "";

        public string AnimationName
        {
            get { return _AnimationName; }
            set { _AnimationName = value; }
        }


        public AIMReactionAnimation()
        {
            this.activeType = false;
        }

        public override void Save(Data.CPropertyStream PropertyStream)
        {
            // As in the other modules, a Save_Done marker is written after the single property.
            PropertyStream.Save_String("AnimationName", _AnimationName);
            PropertyStream.Save_Done();
        }

        public override void Load(Data.CPropertyStream PropertyStream)
        {
            // Reads properties until the stream has none left. Any property whose name and type do
            // not match leaves the name unchanged.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("AnimationName", Data.PropertyType.String)) _AnimationName = PropertyStream.Value_String;
            }
        }
        
        public override void OnCollide(CGameObject collideObject, BEEnemyController tController)
        {
            IBehavior behv = collideObject.FindBehavior(BEProjectile.TypeCode);
            BEProjectile projectileBehv = behv as BEProjectile;
            
            // Collisions with objects that have no projectile behavior are ignored. Each
            // projectile hit restarts the animation through the controller.
            if (projectileBehv != null)
            {
                tController.PlayAnimation(this._AnimationName, 1);
            }
        }


        public static readonly string TypeCode = "AIMReactionAnimation";
    }
}
