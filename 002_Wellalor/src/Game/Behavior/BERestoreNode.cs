using System;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A restore station. While the player overlaps it, a "Restore" prompt fades in, and the
    /// action button brings health, armor and shield back to full.
    /// </summary>
    public class BERestoreNode : IStation
    {
        public static readonly string TypeCode = "BERestoreNode";
        public override string GetInstanceTypeCode() { return TypeCode; }

        public BERestoreNode(CGameObject GameObject)
            : base(GameObject, "Restore")
        {
        }

        protected override void _Activate()
        {
            Globals.PlayerControllerBehavior.MaxHealthAndArmor();
            Globals.PlayerControllerBehavior.ShieldHealth = Globals.PlayerState.GetStat(EStat.ShieldStrength).Value;
        }
    }
}
