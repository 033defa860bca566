/*
 * Lets the player browse every grenade mod in the database on a three-column, three-row-high
 * scrolling grid, and switch unlocked mods on or off. Showing the overlay rebuilds the item list
 * from the database and the player's unlock records, then lays it out. Each Update fades opacity,
 * handles back, mouse hover or directional movement, and tracks the top visible row. It then lays
 * the items out again, refreshes the name and description when the selection changes, and writes
 * any toggle back to the unlock record. Finally it eases the selector frame toward the selected
 * item. Draw paints the items, then the name and description, then the selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Wellalor.Manager;
using Wellalor.Graphics;
using Wellalor.Game.Database;

namespace Wellalor.Interface
{
    public class UIPauseScreen_Inventory_GrenadeModOverlay : IUserInterface
    {
        // Graphics
        private Texture2D _ItemFrameTexture;
        /// <summary>
        /// Edge sizes handed to DrawNinePatch so that the frame corners keep their size while the
        /// middle stretches.
        /// </summary>
        private Rectangle _ItemFrameTextureEdges;

        // Information
        private string _Name;
        /// <summary>
        /// DoWordWrap fills this through ref, and Draw uses it to measure how tall the wrapped name
        /// is.
        /// </summary>
        private int    _NameLineCount;
        private string _Description;
        private int    _DescriptionLineCount;
        private float  _NameFontScale        = 1.0f;
        private float  _DescriptionFontScale = 0.6f;

        // Selector
        private Texture2D _SelectorTexture;
        private Rectangle _SelectorTextureEdges;
        /// <summary>
        /// This is the selected item's area grown by 70 on every side. The drawn selector eases
        /// toward it.
        /// </summary>
        private Rectangle _SelectorAreaTarget;

        /// <summary>
        /// A float copy of the selector rectangle, kept so easing can keep sub-pixel progress. X
        /// and Y are position, Z is width and W is height.
        /// </summary>
        private Vector4   _SelectorAreaFloats;
        private Rectangle _SelectorArea;

        // Items
        private List<CItem> _ItemList = new List<CItem>();  // Every item that can be provided to this UI element
        /// <summary>
        /// Available is true only when the player state held an unlock record for the entry when
        /// the list was built. Enabled copies that record's flag.
        /// </summary>
        private class CItem
        {
            public Rectangle            Area;
            public Texture2D            Icon;
            public CGrenadeModEntry     GrenadeModEntry;
            public bool                 Available;
            public bool                 Enabled;
        }

        /// <summary>
        /// _LayoutItems sets these each time it runs. The visible band runs from _ItemY down to
        /// _ItemBottom, three item heights tall.
        /// </summary>
        private int _ItemWidth;
        private int _ItemHeight;
        private int _ItemX;
        private int _ItemY;
        private int _ItemBottom;            // The very bottom edge of what it means for an item to be in view

        // Scrolling
        private int _ScrollOffsetRow        = 0;    // Which row will be the top-most row
        /// <summary>
        /// This is the top visible row times the negative item height. For example, row 1 gives
        /// -110 and moves every item up by one row.
        /// </summary>
        private int _ScrollOffset           = 0;    // Offset to move all of the rows by
        /// <summary>
        /// Only this value moves items in _LayoutItems; _ScrollOffset is computed there and Update
        /// copies it across.
        /// </summary>
        private int _ScrollOffsetCurrent    = 0;    // Actual value sent to LayoutItems, because lerps are cool

        // Choosing
        private int _SelectedItemIndex = 0;

        /// <summary>
        /// Only the parent and textures are set up here. The item list stays empty until the
        /// overlay is shown.
        /// </summary>
        public UIPauseScreen_Inventory_GrenadeModOverlay(UIPauseScreen_Inventory Parent)
            : base()
        {
            _Parent                 = Parent;
            _SelectorTexture        = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
            _SelectorTextureEdges   = new Rectangle(90, 90, 90, 90);

            _ItemFrameTexture       = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrameLight");
            _ItemFrameTextureEdges  = new Rectangle(20, 20, 20, 20);
        }

        /// <summary>
        /// Runs on a change of visibility. Only the change to shown rebuilds the list, so a hidden
        /// overlay keeps its stale items.
        /// </summary>
        public override void OnShowingChanged()
        {
            if (_Showing)
            {
                // Refresh our losts
                _ItemList.Clear();
                foreach (CGrenadeModEntry Entry in Globals.GrenadeModDatabase.GrenadeModEntryList)
                {
                    // Entries with no unlock record keep the CItem defaults, so Available and
                    // Enabled are both false.
                    CItem NewItem = new CItem();
                    NewItem.GrenadeModEntry = Entry;
                    NewItem.Icon = Globals.ResourceManager.LoadTexture2D(Entry.IconSource);

                    // Check player state
                    Wellalor.Game.CPlayerState.CGrenadeModUnlock GrenadeModUnlock = Globals.PlayerState.GetGrenadeModUnlock(Entry.ID);
                    if (GrenadeModUnlock != null)
                    {
                        NewItem.Available = true;
                        NewItem.Enabled = GrenadeModUnlock.Enabled;
                    }

                    _ItemList.Add(NewItem);
                }
                // _ScrollOffsetRow and _SelectedItemIndex are not reset on showing, so they carry
                // over from the last time. _LayoutItems clamps only the scroll row.
                _LayoutItems();
            }
        }

        public void SetNameAndDescription(string Name, string Description)
        {
            // Both texts are wrapped to 420 units at their own font scale, and the line counts are
            // written back for Draw.
            _Name = InterfaceDrawer.DoWordWrap(Name, 420.0f, Globals.FontBoldGlow, _NameFontScale, ref _NameLineCount);
            _Description = InterfaceDrawer.DoWordWrap(Description, 420.0f, Globals.FontBoldGlow, _DescriptionFontScale, ref _DescriptionLineCount);
        }

        public void SetSelectorAreaTarget(Rectangle value)
        {
            // For an item area of (-650, -195, 300, 110), the target becomes (-720, -265, 440,
            // 250).
            int Offset = 70;

            _SelectorAreaTarget.X = value.X - Offset;
            _SelectorAreaTarget.Y = value.Y - Offset;
            _SelectorAreaTarget.Width = value.Width + (Offset * 2);
            _SelectorAreaTarget.Height = value.Height + (Offset * 2);
        }

        public void UpdateSelectorArea()
        {
            // Each call covers 85% of the remaining distance. Going from 0 to 100 gives 85, then
            // 97.75, then 99.66. Update calls this once per frame, so the speed depends on frame
            // rate.
            _SelectorAreaFloats.X = MathHelper.Lerp(_SelectorAreaFloats.X, _SelectorAreaTarget.X, 0.85f);
            _SelectorAreaFloats.Y = MathHelper.Lerp(_SelectorAreaFloats.Y, _SelectorAreaTarget.Y, 0.85f);
            _SelectorAreaFloats.Z = MathHelper.Lerp(_SelectorAreaFloats.Z, _SelectorAreaTarget.Width, 0.85f);
            _SelectorAreaFloats.W = MathHelper.Lerp(_SelectorAreaFloats.W, _SelectorAreaTarget.Height, 0.85f);

            // Adding 0.5 before the int cast rounds non-negative values to the nearest whole
            // number. For negative values the cast truncates toward zero, so -2.7 becomes -2.
            _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
            _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
            _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
            _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
        }

        public int GetItemCount() { return _ItemList.Count; }
        private CItem GetItemAtIndex(int Index) { return _ItemList[Index]; }

        private void _LayoutItems()
        {
            // Setup variables
            _ItemWidth  = 300;
            _ItemHeight = 110;
            // With these sizes, _ItemX = -(900 / 2) - 200 = -650, _ItemY = -(330 / 2) - 30 = -195,
            // and _ItemBottom = -195 + 330 = 135.
            _ItemX      = -((_ItemWidth * 3) / 2) - 200;
            _ItemY      = -((_ItemHeight * 3) / 2) - 30;
            _ItemBottom = _ItemY + (_ItemHeight * 3);

            int ColumnIndex = 0;
            int RowIndex = 0;

            // Distribute and size items into their grid space
            int
                ItemCount = GetItemCount();

            for (int i = 0; i < ItemCount; i++)
            {
                CItem iItem = GetItemAtIndex(i);
                // Item i goes to column i % 3 and row i / 3. For example, item 4 lands at column
                // 1, row 1, at X -350 and Y -85, plus _ScrollOffsetCurrent. Positions use the
                // offset as it stands on entry, not the one computed below.
                iItem.Area.X = _ItemX + (ColumnIndex * _ItemWidth);
                iItem.Area.Y = _ItemY + (RowIndex * _ItemHeight) + _ScrollOffsetCurrent;
                iItem.Area.Width = _ItemWidth;
                iItem.Area.Height = _ItemHeight;

                // We use column indicies, ScrollOffset uses row indices!
                ColumnIndex++;
                if (ColumnIndex >= 3)
                {
                    ColumnIndex = 0;
                    RowIndex++;
                }
            }

            // Clamp scroll offset
            int RowCount = (GetItemCount() / 3);

            // Integer division drops a partial last row, so 7 items give RowCount 2. With fewer
            // than 6 items the upper bound falls below zero, and the lower bound then raises the
            // row back to zero.
            if (_ScrollOffsetRow > (RowCount - 2)) _ScrollOffsetRow = (RowCount - 2);
            if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;

            // With 9 items RowCount is 3 and the highest allowed row is 1, so the offset is at
            // most -110.
            _ScrollOffset = _ScrollOffsetRow * -_ItemHeight;
        }

        public override void Update()
        {
            // Update opacity stuff
            _Opacity = MathHelper.Traverse(_Opacity, (_Showing ? 1.0f : 0.0f), (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10.0f);

            // The fade step above runs even while hidden, so the fade-out finishes before this
            // early return.
            if (!_Showing) return;

            // Check input
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
            {
                // Returning here skips the navigation and toggling for the rest of the frame in
                // which the overlay closes.
                Showing = false;
                if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
                return;
            }

            // Get some important points up in here
            Point MousePoint = new Point(
                (int)Globals.ControlManager.MousePositionInterface.X,
                (int)Globals.ControlManager.MousePositionInterface.Y);

            // Update items
            int ItemCount = GetItemCount();
            // The old index is kept so that the name and description are rebuilt only when the
            // selection actually changes.
            int OldSelectedItemIndex = _SelectedItemIndex;

            CItem iItem = null;

            // The mouse path runs only when the cursor is strictly inside the visible band and the
            // mouse moved or a button was pressed. In that frame the directional inputs are
            // ignored. Items scrolled outside the band cannot be hovered.
            if (MousePoint.Y > _ItemY && MousePoint.Y < _ItemBottom && (Globals.ControlManager.MouseMoved || Globals.ControlManager.GetMousePressed(MouseButtons.Left) || Globals.ControlManager.GetMousePressed(MouseButtons.Right)))
            {

                // Check for new selections
                for (int i = 0; i < ItemCount; i++)
                {
                    iItem = GetItemAtIndex(i);

                    if (iItem.Area.Contains(MousePoint))
                    {
                        // The select sound plays only when hovering moves the selection to a
                        // different item.
                        if (_SelectedItemIndex != i) if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                        _SelectedItemIndex = i;
                        break;
                    }
                }
            }
            else
            {
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
                {
                    if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                    // Left moves back one unless the selection is in column 0. The sound plays
                    // even when the move is blocked.
                    int ColumnIndex = _SelectedItemIndex % 3;
                    if (ColumnIndex != 0) // Not the first column
                    {
                        _SelectedItemIndex -= 1;
                    }
                }

                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
                {
                    if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                    int ColumnIndex = _SelectedItemIndex % 3;
                    if (ColumnIndex != 2) // Not the last column
                    {
                        _SelectedItemIndex += 1;
                        // Right is clamped to the last item. With 7 items, index 6 would become 7,
                        // which is at least 7, so it returns to 6.
                        if (_SelectedItemIndex >= GetItemCount())
                        {
                            _SelectedItemIndex = GetItemCount() - 1;
                        }
                    }
                }

                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                {
                    if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                    if (_SelectedItemIndex >= 3) // Not in first row
                    {
                        _SelectedItemIndex -= 3;
                    }

                    // Find our current row and if we go out of view
                    int CurrentRow = _SelectedItemIndex / 3;
                    // When the selection moves above the top visible row, that row becomes the new
                    // top row.
                    if (CurrentRow < _ScrollOffsetRow)
                    {
                        _ScrollOffsetRow = CurrentRow;
                        if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
                    }
                }

                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                {
                    if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
                    // Down moves only when an item exists three places ahead. With 8 items, index
                    // 4 moves to 7, but index 5 stays because 8 is not less than 8.
                    if (_SelectedItemIndex + 3 < ItemCount) // Not in last row
                    {
                        _SelectedItemIndex += 3;
                    }

                    // Find our current row and if we go out of view
                    int CurrentRow = _SelectedItemIndex / 3;
                    // Rows from the scroll row to scroll row + 2 are visible. Reaching row 3 while
                    // the scroll row is 0 sets it to 1.
                    if (CurrentRow > _ScrollOffsetRow + 2)
                    {
                        _ScrollOffsetRow = CurrentRow - 2;
                        if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
                    }
                }
            }

            // Apply the current scroll row to the item positions
            _LayoutItems();
            // The first layout pass clamps the row and computes _ScrollOffset. Copying that value
            // and laying out again makes the areas match the new scroll before hit tests and
            // selector targeting use them.
            _ScrollOffsetCurrent = _ScrollOffset;
            _LayoutItems();

            // Update our stuff based on our current selection
            if (_SelectedItemIndex != OldSelectedItemIndex)
            {
                // Until the selection first changes, _Name and _Description keep their earlier
                // values, null on first use, and Draw skips whatever is null.
                iItem = GetItemAtIndex(_SelectedItemIndex);
                SetNameAndDescription(iItem.GrenadeModEntry.Name, iItem.GrenadeModEntry.Description);
            }

            // Selecting items!
            if (_SelectedItemIndex >= 0 && _SelectedItemIndex < _ItemList.Count)
            {
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
                {
                    iItem = GetItemAtIndex(_SelectedItemIndex);
                    // Only available items toggle. Available means an unlock record was found when
                    // the list was built, so the record looked up below is the one that receives
                    // the new flag.
                    if (iItem.Available)
                    {
                        iItem.Enabled = !iItem.Enabled;
                        Globals.PlayerState.GetGrenadeModUnlock(iItem.GrenadeModEntry.ID).Enabled = iItem.Enabled;
                        if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                    }
                }
                else if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                {
                    iItem = GetItemAtIndex(_SelectedItemIndex);
                    if (iItem.Area.Contains(MousePoint))
                    {
                        if (iItem.Available)
                        {
                            if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                            iItem.Enabled = !iItem.Enabled;
                            Globals.PlayerState.GetGrenadeModUnlock(iItem.GrenadeModEntry.ID).Enabled = iItem.Enabled;
                        }
                    }
                }

                // Update selector
                SetSelectorAreaTarget(GetItemAtIndex(_SelectedItemIndex).Area);

                // The selector targets the area laid out this frame and then takes one easing step
                // toward it.
                UpdateSelectorArea();
            }
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            // Drawing stops entirely once the fade reaches zero.
            if (_Opacity == 0.0f) return;

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // Draw grenade mods
            int ItemCount = GetItemCount();
            for (int i = 0; i < ItemCount; i++)
            {
                CItem iItem = GetItemAtIndex(i);
                // Unavailable items are drawn at half strength, because every colour below is
                // multiplied by this value.
                float ScaleModifer = (iItem.Available ? 1.0f : 0.5f);

                Rectangle FrameArea = iItem.Area;
                // A 5-unit inset on each side turns a 300 × 110 cell into a 290 × 100 frame.
                FrameArea.X += 5; FrameArea.Y += 5; FrameArea.Width -= 10; FrameArea.Height -= 10;

                // Check for overflow
                if (FrameArea.Top < _ItemY || FrameArea.Bottom > _ItemBottom)
                {
                    // Items that stick out of the band are faded to 10% instead of hidden, so an
                    // unavailable item that sticks out ends up at 5%.
                    ScaleModifer *= 0.1f;
                }

                // Draw the frame
                Color FrameModifier;
                // Gray means unavailable, green means enabled and dark cyan means available but
                // disabled. The status text below follows the same three cases.
                if (!iItem.Available)
                {
                    FrameModifier = Color.Gray;
                }
                else if (iItem.Enabled)
                {
                    FrameModifier = Color.Green;
                }
                else
                {
                    FrameModifier = Color.DarkCyan;
                }
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _ItemFrameTexture, FrameArea, FrameModifier * 0.8f * Opacity * ScaleModifer, _ItemFrameTextureEdges, 1.0f);

                // Draw icon, assuming we have one
                Rectangle IconArea = new Rectangle(FrameArea.X + 15, FrameArea.Y + 15, 70, 70);
                // The icon is 70 × 70, inset 15 from the frame, and is drawn only when loading it
                // gave a texture.
                if (iItem.Icon != null)
                {
                    InterfaceDrawer.Draw(SpriteBatch, iItem.Icon, IconArea, (iItem.Available ? Color.White : Color.Gray) * Opacity * ScaleModifer);
                }

                // Title, position
                Vector2 TextPosition = new Vector2(FrameArea.X + 95, FrameArea.Y + 6);

                // An X offset of 95 places the name just past the icon, which ends at X offset 85.
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, iItem.GrenadeModEntry.Name, TextPosition, (iItem.Available ? Color.White : Color.Gray) * Opacity * ScaleModifer, 0.0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0.0f);
                // The status line sits 20 to the right of the name and 50 below it.
                TextPosition.X += 20; TextPosition.Y += 50;

                if (!iItem.Available)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Unavailable", TextPosition, Color.Gray * Opacity * ScaleModifer, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                }
                else if (iItem.Enabled)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Enabled", TextPosition, Color.Green * Opacity * ScaleModifer, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                }
                else
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Disabled", TextPosition, Color.Cyan * Opacity * ScaleModifer, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                }
            }

            // Draw name and description
            Vector2 NamePosition = new Vector2(0.0f + 280.0f, 0 - 180.0f);

            if (_Name != null)
            {
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Name, NamePosition, Color.White * Opacity, 0.0f, Vector2.Zero, _NameFontScale, SpriteEffects.None, 0.0f);

                // This advances by the wrapped name's height, which is line spacing × scale × line
                // count, plus a 20-unit gap.
                NamePosition.Y += (Globals.FontBoldGlow.LineSpacing * _NameFontScale) * _NameLineCount;
                NamePosition.Y += 20.0f;
            }
            
            if (_Description != null)
            {
                NamePosition.X += 20.0f;
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, _Description, new Vector2(0.0f + 300.0f, 0 - 110.0f), Color.Cyan * Opacity, 0.0f, Vector2.Zero, _DescriptionFontScale, SpriteEffects.None, 0.0f);
            }

            // Draw selector
            InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * Opacity, _SelectorTextureEdges, Opacity);

            // With immediate sorting, sprites appear in call order, so the selector drawn just
            // above sits over the items and text.
            SpriteBatch.End();
        }
    }
}
