using System;

using Microsoft.Xna.Framework;

using Wellalor.Game.Database;
using Wellalor.Graphics;
using Wellalor.Manager;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A supply station. While the player overlaps it, a "Resupply" prompt fades in, and the
    /// action button fills the ammo of every unlocked weapon and the grenades up to their stack
    /// limits.
    /// </summary>
    public class BEResupplyNode : IBehavior
    {
        public static readonly string TypeCode = "BEResupplyNode";
        public override string GetInstanceTypeCode() { return TypeCode; }

        float _Opacity = 0.0f;

        public BEResupplyNode(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Rectangle A = Globals.PlayerGameObject.CollisionBoxWorld;
            Rectangle B = GameObject.CollisionBoxWorld;

            if (A.Right > B.Left && A.Left < B.Right && A.Bottom > B.Top && A.Top < B.Bottom)
            {
                _Opacity = MathHelper.Saturate(_Opacity + ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));

                if (Globals.ThePlayerActivatedSomethingThisFrame == false && Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction) == true)
                {
                    Globals.ThePlayerActivatedSomethingThisFrame = true;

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
            }
            else
            {
                _Opacity = MathHelper.Saturate(_Opacity - ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));
            }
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

        public override void Draw()
        {
            if (_Opacity <= 0.0f) { return; }

            Vector2 P = _GameObject.CenterWorld;
            // The prompt slides up 10 px while it fades in.
            P.Y += (10.0f * (1.0f - _Opacity));

            Color C = Color.White * _Opacity;

            Vector2 Size = Globals.FontBoldOutline.MeasureString("Resupply");
            SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, "Resupply", P, C, 0.0f, Size * 0.5f, 1.0f, 0.0f);
            P.Y += 50.0f;
            SceneDrawer.AddInput(EBlendMode.Hud, CControlManager.EInput.ButtonAction, P, 0.0f, 0.4f, C);
        }
    }
}
