using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Game.Database;
using Wellalor.Graphics;

namespace Wellalor.Interface
{
    /// <summary>
    /// Radial weapon selector shown while the weapon switch button is held. Its six slots hold the
    /// first six unlocked weapons in unlock order, clockwise from the top.
    /// </summary>
    public class UIWeaponOverlay : UIWheelOverlay
    {
        /// <summary>
        /// Slot order: slot 0 is at the top (N) and the rest follow clockwise, a sixth of a turn apart.
        /// </summary>
        private static readonly string[] _Directions = { "N", "NE", "SE", "S", "SW", "NW" };

        public void EquipDirection(string Direction)
        {
            _EquipWeapon(Array.IndexOf(_Directions, Direction));
        }

        /// <summary>
        /// A weapon select key: uses the item bound to the hot key of that number, or else equips
        /// the weapon in that slot.
        /// </summary>
        public void EquipNumber(int Index)
        {
            if (Index < Globals.PlayerState.HotKeyArray.Length && Globals.PlayerState.HotKeyArray[Index].Type == CPlayerState.CHotKey.EType.Item)
            {
                Globals.PlayerState.InvokeHotKey(Index);
                return;
            }

            _EquipWeapon(Index);
        }

        /// <summary>
        /// Equips the weapon in the given slot. An empty slot, or the weapon already equipped,
        /// changes nothing, so this can be called every frame while a direction is held.
        /// </summary>
        private void _EquipWeapon(int Index)
        {
            if (Index < 0 || Index >= _Directions.Length || Index >= Globals.PlayerState.WeaponUnlockList.Count)
            {
                return;
            }

            string WeaponID = Globals.PlayerState.WeaponUnlockList[Index].WeaponID;
            if (WeaponID != Globals.PlayerState.EquippedWeaponID)
            {
                Globals.PlayerControllerBehavior.SetEquippedWeapon(WeaponID);
            }
        }

        /// <summary>
        /// Equips the weapon in the slot after the equipped one, wrapping round to the first slot.
        /// </summary>
        public void EquipNext()
        {
            int Count = Math.Min(Globals.PlayerState.WeaponUnlockList.Count, _Directions.Length);
            int Index = _FindEquippedIndex() + 1;
            if (Index >= Count)
            {
                Index = 0;
            }
            _EquipWeapon(Index);
        }

        /// <summary>
        /// Index of the equipped weapon in the unlock list, or -1 when none of them is equipped.
        /// </summary>
        private int _FindEquippedIndex()
        {
            for (int i = 0; i < Globals.PlayerState.WeaponUnlockList.Count; i++)
            {
                if (Globals.PlayerState.WeaponUnlockList[i].WeaponID == Globals.PlayerState.EquippedWeaponID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Draw function
        /// </summary>
        /// <param name="SpriteBatch">XNA sprite batch.</param>
        public void Draw(SpriteBatch SpriteBatch)
        {
            if (_Opacity <= 0)
            {
                return;
            }

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            float Scale = 0.75f;
            int Count = Math.Min(Globals.PlayerState.WeaponUnlockList.Count, _Directions.Length);
            for (int i = 0; i < _Directions.Length; i++)
            {
                // The slots sit on an ellipse 220 wide and 160 tall around the centre.
                float s = (float)i / (float)_Directions.Length * (float)(Math.PI * 2);
                Vector2 Offset = new Vector2((float)Math.Sin(s) * 220, -(float)Math.Cos(s) * 160);

                CWeaponEntry Entry = null;
                if (i < Count)
                {
                    Entry = Globals.WeaponDatabase.FindWeaponEntry(Globals.PlayerState.WeaponUnlockList[i].WeaponID);
                }

                // Empty slots show as a faint frame.
                if (Entry == null)
                {
                    InterfaceDrawer.DrawWeaponBlock(SpriteBatch, _Position + Offset, Scale, -1, "", -1, null,
                        Color.Gray * 0.5f * _Opacity, Color.Black * 0.25f * _Opacity);
                    continue;
                }

                // The equipped weapon is white on cyan, the others cyan on a dim frame.
                bool Equipped = Entry.ID == Globals.PlayerState.EquippedWeaponID;
                Color ForegroundColor = Equipped ? Color.White : Color.Cyan * 0.75f;
                Color BackgroundColor = Equipped ? Color.Cyan * 0.5f : Color.Black * 0.25f;

                int AmmoCount = -1;
                if (Entry.AmmoItemEntryID != null && Entry.AmmoItemEntryID != "")
                {
                    AmmoCount = Globals.PlayerState.GetItemCount(Entry.AmmoItemEntryID);
                }

                Texture2D Icon = Globals.ResourceManager.LoadTexture2D(Entry.TextureSourceHUD);

                InterfaceDrawer.DrawWeaponBlock(SpriteBatch, _Position + Offset, Scale, i + 1, Entry.Name, AmmoCount, Icon,
                    ForegroundColor * _Opacity, BackgroundColor * _Opacity);
            }

            SpriteBatch.End();
        }
    }
}
