/*
 * Builds and runs a pause-screen overlay that shows the shield counter skills from the skill
 * database as a grid of toggle cards. OnShowingChanged rebuilds the card list from the database
 * and the player's unlocks, and _LayoutItems then gives each card its screen rectangle. Each
 * Update moves the selection by mouse or menu input, toggles the selected card on select or click,
 * and eases a selector frame toward it. Draw renders the row labels, the cards, the selected
 * skill's text and the selector. Toggling writes straight into the player's skill unlocks, and
 * unless a type is mastered only one counter per type stays enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Manager;
using Wellalor.Graphics;
using Wellalor.Interface;

namespace Wellalor.Interface
{
    public class UIPauseScreen_Inventory_ShieldCounterOverlay : IUserInterface
    {
        /// <summary>
        /// One grid card holds its layout rectangle, icon and skill entry. Available means the
        /// player held an unlock when the list was built; Enabled is a local copy of that unlock's
        /// flag, updated in place on toggle.
        /// </summary>
        private class CItem
        {
            public Rectangle Area;
            public Texture2D Icon;
            public Game.Database.CSkillEntry ShieldCounterEntry;
            public bool Available;
            public bool Enabled;
        };

        private Texture2D _ItemFrameTexture;
        private Rectangle _ItemFrameTextureEdges;
        private string _Name;
        private int _NameLineCount;
        private string _Description;
        private int _DescriptionLineCount;
        private Texture2D _SelectorTexture;
        private Rectangle _SelectorTextureEdges;
        /// <summary>
        /// _SelectorAreaTarget is the padded rectangle the selector moves toward.
        /// _SelectorAreaFloats keeps the eased X, Y, Width and Height in X, Y, Z and W so sub-pixel
        /// progress survives between frames, and _SelectorArea is its rounded form used for
        /// drawing.
        /// </summary>
        private Rectangle _SelectorAreaTarget;
        private Vector4 _SelectorAreaFloats;
        private Rectangle _SelectorArea;

        private List<CItem> _ItemList = new List<CItem>();
        private int _ItemWidth;
        private int _ItemHeight;
        /// <summary>
        /// _ItemX and _ItemY are the grid origin before per-card offsets, and _ItemBottom is the
        /// bottom of the five-row band; Update and Draw treat _ItemY to _ItemBottom as the visible
        /// band.
        /// </summary>
        private int _ItemX;
        private int _ItemY;
        private int _ItemBottom;

        private bool _FirstRun = true;
        private float _NameFontScale = 1.0f;
        private float _DescriptionFontScale = 0.6f;

        //These variables are used to determine scrolling of the menu.
        private int _ScrollOffsetRow = 0;
        /// <summary>
        /// _ScrollOffset is the scroll row in pixels (row times minus the item height);
        /// _ScrollOffsetCurrent is the value _LayoutItems adds to each card's Y.
        /// </summary>
        private int _ScrollOffset = 0;
        private int _ScrollOffsetCurrent = 0;

        private int _SelectedItemIndex = 0;

        /// <summary>
        /// The layout, the keyboard moves and the row labels all assume three cards per row and
        /// five rows.
        /// </summary>
        private int _NumRows = 5;
        private int _NumColumns = 3;

        public UIPauseScreen_Inventory_ShieldCounterOverlay(UIPauseScreen_Inventory Parent)
        {
            _Parent = Parent;

            _SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
            // Nine-patch border sizes: each side of the selector texture keeps 90 pixels unscaled
            // when it is stretched.
            _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);

            _ItemFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrameLight");
            _ItemFrameTextureEdges = new Rectangle(20, 20, 20, 20);
        }

        public override void OnShowingChanged()
        {
            if (_Showing)
            {
                // The list is rebuilt on every show, so availability and enabled flags match the
                // player's current unlocks.
                _ItemList.Clear();

                CItem Item;

                foreach (var SkillEntry in Globals.SkillDatabase.SkillEntryList)
                {
                    Item = new CItem();
                    // Entries whose name contains "Master" are left out of the grid; Draw looks
                    // them up separately to print the MASTERED tag.
                    if (SkillEntry.IsShieldCounter && !SkillEntry.Name.Contains("Master"))
                    {
                        Item.ShieldCounterEntry = SkillEntry;
                        Item.Icon = Globals.ResourceManager.LoadTexture2D(SkillEntry.IconSource);

                        var SkillUnlock = Globals.PlayerState.GetSkillUnlock(SkillEntry.ID);
                        // With no unlock, Available and Enabled stay false, so the card is drawn
                        // grayed and cannot be toggled.
                        if (SkillUnlock != null)
                        {
                            Item.Available = true;
                            Item.Enabled = SkillUnlock.Enabled;
                        }

                        _ItemList.Add(Item);
                        Globals.Console.Print("item count: " + _ItemList.Count);
                    }
                }

                _LayoutItems();
            }
        }

        public void SetNameAndDescription(string Name, string Description)
        {
            // Both strings are wrapped at 420 pixels, and the line counts come back through ref;
            // Draw uses _NameLineCount to place the description below the name.
            _Name = InterfaceDrawer.DoWordWrap(Name, 420, Globals.FontBoldGlow, _NameFontScale, ref _NameLineCount);
            _Description = InterfaceDrawer.DoWordWrap(Description, 420, Globals.FontBoldGlow, _DescriptionFontScale, ref _DescriptionLineCount);
        }

        public void SetSelectorAreaTarget(Rectangle value)
        {
            // Grows the card rectangle by 70 pixels on every side. For example, a 200x110 card at
            // (-450, -250) gives a target at (-520, -320) sized 340x250, so the selector's border
            // surrounds the card.
            int padding = 70;

            _SelectorAreaTarget.X = value.X - padding;
            _SelectorAreaTarget.Y = value.Y - padding;
            _SelectorAreaTarget.Width = value.Width + padding * 2;
            _SelectorAreaTarget.Height = value.Height + padding * 2;
        }

        public void UpdateSelectorArea()
        {
            // Each call closes 85 percent of the remaining gap, so two calls cover about 98
            // percent of a jump; the rate is per call, not per second.
            _SelectorAreaFloats.X = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.X, _SelectorAreaTarget.X, 0.85f);
            _SelectorAreaFloats.Y = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Y, _SelectorAreaTarget.Y, 0.85f);
            _SelectorAreaFloats.Z = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Z, _SelectorAreaTarget.Width, 0.85f);
            _SelectorAreaFloats.W = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.W, _SelectorAreaTarget.Height, 0.85f);

            // Adds 0.5 before the int cast truncates, which rounds positive values to the nearest
            // pixel.
            _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
            _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
            _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
            _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
        }

        public int GetItemCount()
        {
            return _ItemList.Count;
        }

        private CItem GetItemAtIndex(int Index)
        {
            return _ItemList[Index];
        }

        private void _LayoutItems()
        {
            _ItemWidth = 200;
            _ItemHeight = 110;
            // The origin works out to X -600 and Y -250, and with five 110-pixel rows the band
            // ends at _ItemBottom 300.
            _ItemX = -(_ItemWidth * 2) - 200;
            _ItemY = -(_ItemHeight * 2) - 30;
            _ItemBottom = _ItemY + _ItemHeight * _NumRows;

            int x = 0;
            int y = 0;
            int count = GetItemCount();
            CItem Item;

            for (int i = 0; i < count; i++)
            {
                Item = GetItemAtIndex(i);
                // Columns land at X -450, -250 and -50, and rows at Y -250, -140, -30, 80 and 190,
                // each plus _ScrollOffsetCurrent.
                Item.Area.X = _ItemX + x * _ItemWidth + 150;
                Item.Area.Y = _ItemY + y * _ItemHeight + _ScrollOffsetCurrent;
                Item.Area.Width = _ItemWidth;
                Item.Area.Height = _ItemHeight;

                x++;
                // Wraps after every third card while i is below count minus 3. With 15 cards the
                // last wrap follows index 11, so indices 12 to 14 fill row 4 and no new row is
                // started after index 14.
                if (x >= _NumColumns && i < count - 3)
                {
                    x = 0;
                    y++;
                }
            }

            // Clamps the scroll row to 0..3 (five rows minus two) and converts it to pixels; for
            // example, row 2 gives _ScrollOffset -220.
            int rows = _NumRows;

            //Check if the offset goes out of bounds of the menu
            if (_ScrollOffsetRow < 0)
                _ScrollOffsetRow = 0;
            else if (_ScrollOffsetRow > rows - 2)
                _ScrollOffsetRow = rows - 2;

            _ScrollOffset = _ScrollOffsetRow * -_ItemHeight;

        }

        public override void Update()
        {
            // This runs before the _Showing check so the fade-out keeps going after the overlay is
            // hidden; the step is elapsed seconds times 10.
            _Opacity = MathHelper.Traverse(_Opacity, Showing ? 1.0f : 0.0f, (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10.0f);

            if (!_Showing)
                return;

            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
            {
                Showing = false;
            }
            else
            {
                var MousePosition = new Microsoft.Xna.Framework.Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);

                int count = GetItemCount();
                int prev = _SelectedItemIndex;
                CItem CurrentSelectedItem = null;

                // Mouse selection applies only while the pointer is vertically inside the card
                // band and the mouse has moved or been clicked; otherwise the menu inputs drive
                // selection. The first card whose rectangle contains the pointer is selected.
                if (MousePosition.Y > _ItemY && MousePosition.Y < _ItemBottom
                    && (Globals.ControlManager.MouseMoved || Globals.ControlManager.GetMousePressed(MouseButtons.Left) || Globals.ControlManager.GetMousePressed(MouseButtons.Right)))
                {
                    for (int i = 0; i < count; i++)
                    {
                        CurrentSelectedItem = GetItemAtIndex(i);

                        if (CurrentSelectedItem.Area.Contains(MousePosition))
                        {
                            _SelectedItemIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
                    {
                        // Holds the column (index modulo 3). Left stops at column 0, except that
                        // the last two indices always step back by one.
                        int PreviousRow = _SelectedItemIndex % _NumColumns;

                        if (PreviousRow != 0 || _SelectedItemIndex == count - 1 || _SelectedItemIndex == count - 2)
                        {
                            _SelectedItemIndex--;
                        }
                    }

                    if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
                    {
                        int PreviousRow = _SelectedItemIndex % _NumColumns;

                        if (PreviousRow != _NumRows)
                        {
                            _SelectedItemIndex++;
                            // Clamps at the last card so Right never goes past the end of the
                            // list.
                            if (!(_SelectedItemIndex < GetItemCount()))
                            {
                                _SelectedItemIndex = GetItemCount() - 1;
                            }
                        }
                    }

                    if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                    {
                        // Up moves back a row only from row 1 or below, and the scroll row then
                        // follows so it is never below the selected row.
                        if (_SelectedItemIndex >= _NumColumns)
                        {
                            _SelectedItemIndex -= _NumColumns;
                        }

                        int NewRow = _SelectedItemIndex / 3;

                        if (NewRow < _ScrollOffsetRow)
                        {
                            _ScrollOffsetRow = NewRow;
                            if (_ScrollOffsetRow < 0)
                                _ScrollOffsetRow = 0;
                        }
                    }

                    if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                    {
                        // Down moves only if a card exists three places further on. The scroll row
                        // keeps the selection inside a three-row window; for example, selecting
                        // index 12 (row 4) with scroll row 0 sets the scroll row to 2.
                        if (_SelectedItemIndex + _NumColumns < count)
                        {
                            _SelectedItemIndex += _NumColumns;
                        }

                        int NewRow = _SelectedItemIndex / 3;
                        if (NewRow > _ScrollOffsetRow + 2)
                        {
                            _ScrollOffsetRow = NewRow - 2;
                            if (_ScrollOffsetRow < 0)
                                _ScrollOffsetRow = 0;
                        }
                    }
                }

                // The text refreshes only when the index changes, so after a show _Name and
                // _Description stay null until the first move, and Draw skips them while they are
                // null.
                if (_SelectedItemIndex != prev)
                {
                    CurrentSelectedItem = GetItemAtIndex(_SelectedItemIndex);
                    SetNameAndDescription(CurrentSelectedItem.ShieldCounterEntry.Name, CurrentSelectedItem.ShieldCounterEntry.Description);
                }

                if (_SelectedItemIndex >= 0 && _SelectedItemIndex < _ItemList.Count)
                {
                    if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
                    {
                        CurrentSelectedItem = GetItemAtIndex(_SelectedItemIndex);

                        // The card's flag is flipped first, and then EnableShieldCounter flips the
                        // player's unlock based on the unlock's own state; both start equal, so
                        // they stay in step.
                        if (CurrentSelectedItem.Available)
                        {
                            CurrentSelectedItem.Enabled = !CurrentSelectedItem.Enabled;
                            EnableShieldCounter(Globals.PlayerState.GetSkillUnlock(CurrentSelectedItem.ShieldCounterEntry.ID));
                        }

                    }
                    else if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                    {
                        CurrentSelectedItem = GetItemAtIndex(_SelectedItemIndex);

                        // A left click toggles only when it lands on the selected card, which the
                        // mouse branch above has just picked.
                        if (CurrentSelectedItem.Area.Contains(MousePosition))
                        {
                            if (CurrentSelectedItem.Available)
                            {
                                CurrentSelectedItem.Enabled = !CurrentSelectedItem.Enabled;
                                EnableShieldCounter(Globals.PlayerState.GetSkillUnlock(CurrentSelectedItem.ShieldCounterEntry.ID));
                            }
                        }
                    }

                    // Retargets and eases the selector every frame, so it keeps following the
                    // selected card.
                    SetSelectorAreaTarget(GetItemAtIndex(_SelectedItemIndex).Area);
                    UpdateSelectorArea();
                }
            }
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            if (_Opacity == 0.0f)
                return;

            // Immediate mode draws each call in order, so the selector, drawn last, sits over the
            // cards and text.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, "Shield Counters", new Vector2(-200, -340), Color.White);

            //Draws the shield counter type of each row and whether it is mastered.
            for (int i = 0; i < _NumRows; ++i)
            {
                // Reads the first and last card of each of the five rows, so the list must hold at
                // least 15 cards. The row label is the first card's counter type, drawn 225 pixels
                // to its left.
                var Item = GetItemAtIndex(i * _NumColumns);
                var MasteredName = Item.ShieldCounterEntry.ShieldCounterType;
                float X = Item.Area.X - 225;
                float Y = Item.Area.Y;

                Vector2 SkillDrawPosition = new Vector2(X, Y);

                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, MasteredName, SkillDrawPosition, Color.White * Opacity, 0.0f, Vector2.Zero, 1.0f);

                Item = GetItemAtIndex(i * _NumColumns + _NumColumns - 1);
                X = Item.Area.X + 200;
                Y = Item.Area.Y + _ItemHeight / 4;
                SkillDrawPosition = new Vector2(X, Y);

                // A row is tagged MASTERED when the player has an unlock whose ID is the type name
                // followed by "Master".
                if (Globals.PlayerState.GetSkillUnlock(MasteredName + "Master") != null)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "MASTERED", SkillDrawPosition, Color.White * Opacity, 0, Vector2.Zero, 0.7f);
                }
            }

            int count = GetItemCount();

            for (int i = 0; i < count; ++i)
            {
                var Item = GetItemAtIndex(i);

                float ItemOpacity = Item.Available ? 1.0f : 0.5f;

                var ItemArea = Item.Area;
                // Insets the card by 5 pixels on every side, giving a 190x100 frame.
                ItemArea.X += 5;
                ItemArea.Y += 5;
                ItemArea.Width -= 10;
                ItemArea.Height -= 10;

                // Cards outside the band are drawn at one tenth of their opacity instead of being
                // clipped.
                if (ItemArea.Top < _ItemY || ItemArea.Bottom > _ItemBottom)
                {
                    ItemOpacity *= 0.1f;
                }

                Color FrameColor;
                if (!Item.Available)
                {
                    FrameColor = Color.Gray;
                }
                else if (Item.Enabled)
                {
                    FrameColor = Color.Green;
                }
                else
                {
                    FrameColor = Color.DarkCyan;
                }

                // The frame color shows the card's state: gray for unavailable, green for enabled,
                // dark cyan for disabled, each scaled by 0.8 and both opacities.
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _ItemFrameTexture, ItemArea, FrameColor * 0.8f * Opacity * ItemOpacity, _ItemFrameTextureEdges, 1.0f);

                Rectangle IconArea;
                IconArea.X = ItemArea.X + 15;
                IconArea.Y = ItemArea.Y + 15;
                IconArea.Width = 70;
                IconArea.Height = 70;
                if (Item.Icon != null)
                    InterfaceDrawer.Draw(SpriteBatch, Item.Icon, IconArea, (Item.Available ? Color.White : Color.Gray) * Opacity * ItemOpacity);

                var StringPosition = new Vector2(ItemArea.X + 80, ItemArea.Y + 6);

                // The status text ends up 80 pixels right of and 56 pixels below the frame's
                // corner, to the right of the 70x70 icon.
                StringPosition.Y += 50;

                if (!Item.Available)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Unavailable", StringPosition, Color.Gray * Opacity * ItemOpacity, 0.0f, Vector2.Zero, 0.5f);
                }
                else if (Item.Enabled)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Enabled", StringPosition, Color.Green * Opacity * ItemOpacity, 0.0f, Vector2.Zero, 0.5f);
                }
                else
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Disabled", StringPosition, Color.Cyan * Opacity * ItemOpacity, 0.0f, Vector2.Zero, 0.5f);
                }
            }

            Vector2 StringPosition2 = new Vector2(350, -180);
            float XOffset = 0.0f;

            if (_Name != null)
            {
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Name, StringPosition2, Color.White * Opacity, 0.0f, Vector2.Zero, _NameFontScale);
                // Moves down past the wrapped name by its line count times the scaled line
                // spacing, plus 20 pixels; the description is then drawn indented by 20.
                StringPosition2.Y += Globals.FontBoldGlow.LineSpacing * _NameFontScale * _NameLineCount;
                StringPosition2.Y += 20;
            }

            if (_Description != null)
            {
                StringPosition2.X += 20.0f;
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, _Description, new Vector2(StringPosition2.X + XOffset, StringPosition2.Y), Color.Cyan * Opacity, 0.0f, Vector2.Zero, _DescriptionFontScale);
            }

            InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * Opacity, _SelectorTextureEdges, Opacity);

            SpriteBatch.End();
        }


        /// <summary>
        /// Disabling an unlock only clears its flag. Enabling first disables every unlock of the
        /// same counter type unless the player holds that type's Master unlock, so without mastery
        /// at most one counter per type is on. ShieldSkill must be non-null because its SkillID is
        /// read at once.
        /// </summary>
        public void EnableShieldCounter(CPlayerState.CSkillUnlock ShieldSkill)
        {
            string ShieldCounterType = Globals.SkillDatabase.FindSkillEntry(ShieldSkill.SkillID).ShieldCounterType;
            string MasterName = ShieldCounterType + "Master";

            if (ShieldSkill.Enabled)
            {
                ShieldSkill.Enabled = false;
            }
            else
            {
                var SkillEntry = Globals.SkillDatabase.FindSkillEntry(ShieldSkill.SkillID);

                if (Globals.PlayerState.GetSkillUnlock(MasterName) == null)
                {
                    // This also clears ShieldSkill itself, because its entry has the same type;
                    // the next line sets it back to true.
                    DeactivateAllOfType(SkillEntry);
                }

                ShieldSkill.Enabled = true;
            }
        }

        /// <summary>
        /// Clears the enabled flag on every unlocked shield counter of the entry's type, and on the
        /// matching cards except the entry's own card, whose flag the caller has already set.
        /// </summary>
        public void DeactivateAllOfType(Game.Database.CSkillEntry SkillEntry)
        {
            string ShieldCounterType = SkillEntry.ShieldCounterType;

            foreach (var CacheSkillEntry in Globals.SkillDatabase.SkillEntryList)
            {
                if (CacheSkillEntry.IsShieldCounter && CacheSkillEntry.ShieldCounterType == ShieldCounterType)
                {
                    var SkillUnlock = Globals.PlayerState.GetSkillUnlock(CacheSkillEntry.ID);
                    if (SkillUnlock != null)
                        SkillUnlock.Enabled = false;

                    foreach (var Item in _ItemList)
                    {
                        if (Item.ShieldCounterEntry.ID == CacheSkillEntry.ID && Item.ShieldCounterEntry.ID != SkillEntry.ID)
                        {
                            Item.Enabled = false;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Works like DeactivateAllOfType but sets every unlock of the entry's type, and every
        /// other matching card, to enabled.
        /// </summary>
        public void ActivateAllOfType(Game.Database.CSkillEntry SkillEntry)
        {
            string ShieldCounterType = SkillEntry.ShieldCounterType;

            foreach (var CacheSkillEntry in Globals.SkillDatabase.SkillEntryList)
            {
                if (CacheSkillEntry.IsShieldCounter && CacheSkillEntry.ShieldCounterType == ShieldCounterType)
                {
                    var SkillUnlock = Globals.PlayerState.GetSkillUnlock(CacheSkillEntry.ID);
                    if (SkillUnlock != null)
                        SkillUnlock.Enabled = true;

                    foreach (var Item in _ItemList)
                    {
                        if (Item.ShieldCounterEntry.ID == CacheSkillEntry.ID && Item.ShieldCounterEntry.ID != SkillEntry.ID)
                        {
                            Item.Enabled = true;
                        }
                    }
                }
            }
        }

    }
}
