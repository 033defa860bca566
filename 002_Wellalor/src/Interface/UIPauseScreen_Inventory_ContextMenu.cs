/*
 * Shows a small three-row action menu for one pause-screen inventory item, fading in and out, and
 * runs the chosen action on that item. Open copies the item's permissions, builds the
 * Use/Reduce/Fabricate rows and lays them out from a screen point. Update then moves the selection
 * by mouse or menu keys and runs the confirmed action, and Draw paints the panel scaled by
 * Opacity. The parent's shared name/description display shows whichever row is highlighted and is
 * set back to the item's own text when the menu closes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor;
using Wellalor.Manager;
using Wellalor.Graphics;
using Wellalor.State;

namespace Wellalor.Interface
{
    class UIPauseScreen_Inventory_ContextMenu
    {
        #region Variables

        /// <summary>
        /// Owning inventory screen; it receives title/description text, list refreshes and the
        /// grenade overlay request.
        /// </summary>
        UIPauseScreen_Inventory _Parent;

        /// <summary>
        /// Background panel rectangle: ItemArea grown by 10 px on every side.
        /// </summary>
        public Rectangle BorderArea;
        /// <summary>
        /// Rectangle covering all rows stacked vertically; clicks outside it close the menu,
        /// including clicks on the 10 px border strip.
        /// </summary>
        public Rectangle ItemArea;

        public UIPauseScreen_Inventory.CInventoryItem InventoryItem;

        public CMenuItem[] MenuItemArray;

        /// <summary>
        /// Set directly by Open and Update; the property below adds a side effect when it turns
        /// false.
        /// </summary>
        private bool _Showing = false;
        public bool Showing {
            get { return _Showing; }
            set
            {
                _Showing = value;

                // Any close (click outside, back input, a completed action) passes through here,
                // so the parent stops showing the last highlighted row's text.
                if (!_Showing)
                {
                    // Reset our title text when we stop showing.
                    if (InventoryItem != null)
                    {
                        _Parent.SetNameAndDescription(InventoryItem.Name, InventoryItem.Description);
                    }
                }
            }
        }

        /// <summary>
        /// Runs from 0 (hidden) to 1 (fully shown); Draw skips everything at exactly 0, so Update
        /// and Draw stay safe before the first Open.
        /// </summary>
        public float Opacity = 0;

        public int SelectedItemIndex = 0;
        /// <summary>
        /// Snapshot of the item's permissions taken in Open; the Use flag can be forced on for
        /// grenades.
        /// </summary>
        private bool _CanUse = false;
        private bool _CanReduce = false;
        private bool _CanFabricate = false;
        private bool _CanHotKey = false;
        #endregion Variables

        public UIPauseScreen_Inventory_ContextMenu(UIPauseScreen_Inventory Parent)
        {
            _Parent = Parent;
        }

        public void Open(int X, int Y, UIPauseScreen_Inventory.CInventoryItem InventoryItem)
        {
            this.InventoryItem = InventoryItem;
            // Copied before the grenade check below, which may then override _CanUse.
            _CanUse = InventoryItem.CanUse;
            _CanReduce = InventoryItem.CanReduce;
            _CanFabricate = InventoryItem.CanFabricate;
            _CanHotKey = InventoryItem.CanHotKey;

            MenuItemArray = new CMenuItem[3];

            string UseText = "Use";
            string UseDescription = "Use this item";
            if (InventoryItem.PermanentWeaponEntry != null)
            {
                UseText = "Equip";
                UseDescription = "Equip this weapon.";
            }
            // Checked after the weapon test, so if both entries are set the grenade wording wins.
            if (InventoryItem.PermanentItemEntry != null && InventoryItem.PermanentItemEntry.ID == "Grenade")
            {
                UseText = "Modify";
                UseDescription = "Modify the effects of this item.";
                _CanUse = true;
            }
            
            MenuItemArray[0] = new CMenuItem(UseText, UseDescription, _CanUse);
            MenuItemArray[1] = new CMenuItem("Reduce", "Reduce this item to nano.", _CanReduce);
            MenuItemArray[2] = new CMenuItem("Fabricate", "Fabricate this item from nano.", _CanFabricate);

            SelectedItemIndex = 0;
            // Open always starts on row 0, so the parent shows that row's text at once rather than
            // the item's.
            _Parent.SetNameAndDescription(MenuItemArray[SelectedItemIndex].Text, MenuItemArray[SelectedItemIndex].Description);

            int ItemHeight = 40;
            int ItemWidth = 240;
            // Example: Open(100, 200, item) gives ItemArea (100, 200, 240, 120) and BorderArea
            // (90, 190, 260, 140).
            ItemArea.X = X;
            ItemArea.Y = Y;
            ItemArea.Width = ItemWidth;
            ItemArea.Height = ItemHeight * MenuItemArray.Length;

            int BorderRadius = 10;
            BorderArea.X = ItemArea.X - BorderRadius;
            BorderArea.Y = ItemArea.Y - BorderRadius;
            BorderArea.Width = ItemArea.Width + BorderRadius + BorderRadius;
            BorderArea.Height = ItemArea.Height + BorderRadius + BorderRadius;


            // Each row is 40 px tall, stacked from the top; with Y = 200, rows start at 200, 240
            // and 280.
            for (int I = 0; I < MenuItemArray.Length; I++)
            {
                MenuItemArray[I].Area.X = ItemArea.X;
                MenuItemArray[I].Area.Y = ItemArea.Y + ItemHeight * I;
                MenuItemArray[I].Area.Width = ItemWidth;
                MenuItemArray[I].Area.Height = ItemHeight;
            }

            // Reset so every Open fades in from fully transparent.
            Opacity = 0;
            Showing = true;
        }

        public void Update()
        {
            // Opacity moves toward 1 while shown and toward 0 while hidden, using elapsed seconds
            // times 10 as the step; at 1/60 s per frame that step is about 0.167. It runs before
            // the early return so the fade-out keeps playing after closing.
            Opacity = MathHelper.Traverse(Opacity, Showing ? 1f : 0, (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10f);

            if (!Showing) return;

            Point MousePoint = new Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);

            // Mouse movement or a click lets the pointer position drive the selection; menu keys
            // are only read on frames without mouse activity.
            if (Globals.ControlManager.MouseMoved || Globals.ControlManager.GetMousePressed(MouseButtons.Left) || Globals.ControlManager.GetMousePressed(MouseButtons.Right))
            {
                for (int I = 0; I < MenuItemArray.Length; I++)
                {
                    if (MenuItemArray[I].Area.Contains(MousePoint))
                    {
                        // The parent text and sound change only when the hovered row differs from
                        // the current one, so moving within a row stays quiet.
                        if (SelectedItemIndex != I)
                        {
                            _Parent.SetNameAndDescription(MenuItemArray[I].Text, MenuItemArray[I].Description);
                            if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                        }
                        SelectedItemIndex = I;
                        break;
                    }
                }
            }
            else
            {
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                {
                    // Both directions wrap: Down from row 2 goes to row 0, Up from row 0 goes to
                    // row 2.
                    SelectedItemIndex++;
                    if (SelectedItemIndex >= MenuItemArray.Length)
                    {
                        SelectedItemIndex = 0;
                    }
                    _Parent.SetNameAndDescription(MenuItemArray[SelectedItemIndex].Text, MenuItemArray[SelectedItemIndex].Description);
                    if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                {
                    SelectedItemIndex--;
                    if (SelectedItemIndex < 0)
                    {
                        SelectedItemIndex = MenuItemArray.Length - 1;
                    }
                    _Parent.SetNameAndDescription(MenuItemArray[SelectedItemIndex].Text, MenuItemArray[SelectedItemIndex].Description);
                    if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                }
            }

            bool SelectItem = false;
            if (Globals.ControlManager.GetMousePressed(MouseButtons.Left) || Globals.ControlManager.GetMousePressed(MouseButtons.Right))
            {
                // Either button outside the rows closes the menu and ends the frame, so no action
                // runs.
                if (ItemArea.Contains(MousePoint) == false)
                {
                    Showing = false;
                    if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
                    return;
                }
                // Inside the rows only a left click confirms; a right click just moves the
                // highlight through the hover loop above.
                if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                {
                    SelectItem = true;
                    if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                }
            }
            else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
            {
                SelectItem = true;
                if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
            }

            // The back input is checked even on a frame that also confirmed, so it sets Showing
            // false before the action code below runs.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
            {
                Showing = false;
                if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
            }

            CPlayState State;

            if (SelectItem)
            {
                // A confirmed row whose flag is off does nothing and leaves the menu open.
                if (SelectedItemIndex == 0)
                {
                    // Use
                    if (_CanUse)
                    {
                        // The row's text is the only way grenades are told apart here: "Modify"
                        // opens the parent's grenade overlay instead of consuming the item.
                        if (MenuItemArray[SelectedItemIndex].Text == "Modify")
                        {
                            _Parent.GrenadeModeOverlay.Showing = true;
                            if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                            Showing = false;
                        }
                        else
                        {
                            // The item acts first, then the menu closes and the parent rebuilds
                            // its list so counts and permissions reflect the change.
                            InventoryItem.Use();
                            Showing = false;
                            _Parent.RefreshItemList();
                            if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                        }
                    }
                }
                else if (SelectedItemIndex == 1)
                {
                    // Reduce
                    if (_CanReduce)
                    {
                        // Same close-and-refresh order as Use, after turning the item into nano.
                        InventoryItem.Reduce();
                        Showing = false;
                        _Parent.RefreshItemList();
                        if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                    }
                }
                else if (SelectedItemIndex == 2)
                {
                    // Fabricate
                    if (_CanFabricate)
                    {
                        // Same close-and-refresh order as Use, after building the item from nano.
                        InventoryItem.Fabricate();
                        Showing = false;
                        _Parent.RefreshItemList();
                        if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                    }
                }
                else if (SelectedItemIndex == 3)
                {
                    // HotKey
                    if (_CanHotKey)
                    {
                        State = Globals.StateManager.State as CPlayState;
                        if (State != null)
                        {
                            if (InventoryItem.PermanentWeaponEntry != null)
                            {
                                // The weapon entry is tried first, then the item entry, then the
                                // loose item's entry ID.
                                _Parent.HotKeyOverlay.BindWeapon(InventoryItem.PermanentWeaponEntry.ID, -1);
                            }
                            else if (InventoryItem.PermanentItemEntry != null)
                            {
                                _Parent.HotKeyOverlay.BindItem(InventoryItem.PermanentItemEntry.ID, -1);
                            }
                            else if (InventoryItem.Item != null)
                            {
                                _Parent.HotKeyOverlay.BindItem(InventoryItem.Item.ItemEntryID, -1);
                            }
                        }
                        Showing = false;
                        // Opacity is zeroed here so the menu disappears at once instead of fading
                        // out.
                        Opacity = 0;

                        if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                    }
                }
            }
        }

        public void Draw(SpriteBatch SpriteBatch)
        {
            // An exact zero test works because the fade settles on 0 after hiding and Open resets
            // it to 0.
            if (Opacity == 0) return;

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // Only the panel height scales with Opacity, so the background unrolls downward: at
            // 0.5 a 140 px panel is drawn 70 px tall.
            InterfaceDrawer.Draw(SpriteBatch, Globals.Pixel, new Rectangle(BorderArea.X, BorderArea.Y, BorderArea.Width, (int)(BorderArea.Height * Opacity)), Color.Black * 0.98f * Opacity);

            for (int I = 0; I < MenuItemArray.Length; I++)
            {
                CMenuItem MenuItem = MenuItemArray[I];

                if (I == SelectedItemIndex)
                {
                    // Draw white background
                    InterfaceDrawer.Draw(SpriteBatch, Globals.Pixel, MenuItem.Area, Color.White * Opacity);
                }

                // Selected rows draw black text on a white bar and others cyan; a disabled row is
                // gray even when selected.
                Color HighlightColor = I == SelectedItemIndex ? Color.Black : Color.Cyan;
                if (!MenuItem.Enabled)
                {
                    HighlightColor = Color.Gray;
                }
                // Text is drawn at half scale, 2 px below the row's top edge, and fades with the
                // panel.
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, MenuItem.Text, new Vector2(MenuItem.Area.X, MenuItem.Area.Y + 2), HighlightColor * Opacity, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
            }

            SpriteBatch.End();
        }

        #region Inner Classes

        /// <summary>
        /// One menu row; Area is left empty by the constructor and is filled by Open's layout loop.
        /// </summary>
        public class CMenuItem
        {
            public CMenuItem(string Text, string Description, bool Enabled)
            {
                this.Text = Text;
                this.Description = Description;
                this.Enabled = Enabled;
            }

            public string Text;
            public string Description;
            /// <summary>
            /// Only changes the text colour in Draw; whether an action runs is decided by the
            /// context menu's own _Can flags.
            /// </summary>
            public bool Enabled;
            public Rectangle Area;
        }

        #endregion Inner Classes
    }
}
