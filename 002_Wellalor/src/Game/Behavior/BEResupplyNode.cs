using System;

using Wellalor.Game.Database;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A supply station. While the player overlaps it, a "Resupply" prompt fades in, and the
    /// action button fills the ammo of every unlocked weapon and the grenades up to their stack
    /// limits.
    /// </summary>
    public class BEResupplyNode : IStation
    {
        public static readonly string TypeCode = "BEResupplyNode";
        public override string GetInstanceTypeCode() { return TypeCode; }

        public BEResupplyNode(CGameObject GameObject)
            : base(GameObject, "Resupply")
        {
        }

        protected override void _Activate()
        {
            foreach (CPlayerState.CWeaponUnlock WeaponUnlock in Globals.PlayerState.WeaponUnlockList)
            {
                CWeaponEntry WeaponEntry = Globals.WeaponDatabase.FindWeaponEntry(WeaponUnlock.WeaponID);
                if (WeaponEntry != null && WeaponEntry.AmmoItemEntryID != "")
                {
                    _FillItem(WeaponEntry.AmmoItemEntryID);
                }
            }
            _FillItem("Grenade");
        }

        /// <summary>
        /// Tops an item stack up to its entry's MaxStack; unknown items are left alone.
        /// </summary>
        private void _FillItem(string ItemEntryID)
        {
            CItemEntry ItemEntry = Globals.ItemDatabase.FindItemEntry(ItemEntryID);
            if (ItemEntry == null)
                return;

            int Missing = ItemEntry.MaxStack - Globals.PlayerState.GetItemCount(ItemEntryID);
            if (Missing > 0)
            {
                Globals.PlayerState.AddItem(ItemEntryID, Missing, false);
            }
        }
    }
}
