/*
 * Pause-menu overlay that lets the player switch ability skills on and off in a three-column grid.
 * Each time it is shown, it rebuilds its items from the skill database's ability entries and marks
 * a skill available when the player has an unlock for it. Update fades opacity, closes on
 * MenuBack, and picks the selected item by mouse hover or arrow keys. A select or a click toggles
 * the item, and EnableSkill then leaves at most one listed ability enabled. A selector frame eases
 * toward the selected item, and Draw renders the grid, the selected skill's name and description,
 * and that frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Game.Database;
using Wellalor.Graphics;
using Wellalor.Manager;

namespace Wellalor.Interface
{
public class UIPauseScreen_Inventory_SkillOverlay : IUserInterface
{
    // Layout

    private bool _FirstRun = true;
    private Texture2D _ItemFrameTexture;
    private Rectangle _ItemFrameTextureEdges;
    private string _Name;
    /// <summary>
    /// Filled by DoWordWrap through ref; Draw uses it to place the description below the name.
    /// </summary>
    private int _NameLineCount;
    private string _Description;
    private int _DescriptionLineCount;

    // Logic globals

    private int _NumSkills = 4;

    private Texture2D _SelectorTexture;
    private Rectangle _SelectorTextureEdges;
    /// <summary>
    /// Target rectangle, the float state eased toward it, and the rounded rectangle that is drawn.
    /// </summary>
    private Rectangle _SelectorAreaTarget;
    private Vector4 _SelectorAreaFloats;
    private Rectangle _SelectorArea;
    private int _ItemWidth;
    private int _ItemHeight;
    private int _ItemX;
    private int _ItemY;
    private int _ItemBottom;

    private float _NameFontScale = 1.0f;
    private float _DescriptionFontScale = 0.6f;

    /// <summary>
    /// Clamped in _LayoutItems and moved by Up and Down so the selected row stays in a three-row
    /// window.
    /// </summary>
    private int _ScrollOffsetRow = 0;
    private int _ScrollOffset = 0;
    private int _ScrollOffsetCurrent = 0;

    // Logic

    private int _SelectedItemIndex = 0;
    /// <summary>
    /// Rebuilt on each show; indices into it are the grid positions.
    /// </summary>
    private List<CItem> _ItemList = new List<CItem>();
    private int _NumRows = 3;
    private int _NumColumns = 3;

    // Initialize

    public UIPauseScreen_Inventory_SkillOverlay(UIPauseScreen_Inventory Parent)
        : base()
    {
        _Parent = Parent;
        _SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
        _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);
        _ItemFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrameLight");
        _ItemFrameTextureEdges = new Rectangle(20, 20, 20, 20);
    }

    // Utility Methods

    public override void OnShowingChanged()
    {
        // Runs only when becoming shown; hiding leaves the list as it was.
        if (_Showing)
        {
            // Cleared first so repeated shows do not duplicate items.
            _ItemList.Clear();

            foreach (CSkillEntry entry in Globals.SkillDatabase.SkillEntryList)
            {
                if (entry.IsAbility)
                {
                    CItem item = new CItem();
                    item.SkillEntry = entry;
                    item.Icon = Globals.ResourceManager.LoadTexture2D(entry.IconSource);

                    // Without an unlock, Available and Enabled keep their false defaults and the
                    // item shows as Unavailable.
                    CPlayerState.CSkillUnlock skillUnlock = Globals.PlayerState.GetSkillUnlock(entry.ID);

                    if (skillUnlock != null)
                    {
                        item.Available = true;
                        item.Enabled = skillUnlock.Enabled;
                    }

                    _ItemList.Add(item);
                }
            }
            _LayoutItems();
        }
    }

    public void SetNameAndDescription(string Name, string Description)
    {
        // Both texts wrap at 420 wide, and each line count is returned by ref.
        _Name = Graphics.InterfaceDrawer.DoWordWrap(Name, 420, Globals.FontBoldGlow, _NameFontScale, ref _NameLineCount);
        _Description = Graphics.InterfaceDrawer.DoWordWrap(Description, 420, Globals.FontBoldGlow, _DescriptionFontScale, ref _DescriptionLineCount);
    }

    public void SetSelectorAreaTarget(Rectangle value)
    {
        // Grows the rectangle 70 on every side. Area (-450, -250, 200, 110) gives target (-520,
        // -320, 340, 250).
        int offset = 70;
        _SelectorAreaTarget.X = value.X - offset;
        _SelectorAreaTarget.Y = value.Y - offset;
        _SelectorAreaTarget.Width = value.Width + (offset * 2);
        _SelectorAreaTarget.Height = value.Height + (offset * 2);
    }

    public void UpdateSelectorArea()
    {
        // Each call covers 85% of the remaining gap. From 0 toward 100: 85, 97.75, 99.66.
        _SelectorAreaFloats.X = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.X, (float)_SelectorAreaTarget.X, 0.85f);
        _SelectorAreaFloats.Y = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Y, (float)_SelectorAreaTarget.Y, 0.85f);
        _SelectorAreaFloats.Z = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Z, (float)_SelectorAreaTarget.Width, 0.85f);
        _SelectorAreaFloats.W = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.W, (float)_SelectorAreaTarget.Height, 0.85f);

        // Adding 0.5 before the cast rounds non-negative values to the nearest integer, e.g. 97.75
        // becomes 98.
        _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
        _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
        _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
        _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
    }

    public int GetItemCount() { return _ItemList.Count; }

    /// <summary>
    /// Unchecked index; callers keep it within 0..Count-1.
    /// </summary>
    private CItem GetItemAtIndex(int Index)
    {
        return _ItemList[Index];
    }

    private class CItem
    {
        public Rectangle Area;
        public Texture2D Icon;
        public CSkillEntry SkillEntry;
        public bool Available;
        public bool Enabled;
        public CItem() { }
    }

    private void _LayoutItems()
    {
        _ItemWidth = 200;
        _ItemHeight = 110;
        // Grid left edge -600 and top -250. The +150 below puts columns at X -450, -250 and -50,
        // and rows at Y -250, -140, -30 and so on.
        _ItemX = -(_ItemWidth *2) - 200;
        _ItemY = -(_ItemHeight *2) - 30;
        // -250 + 3 × 110 = 80. Rows from the fourth on start at or below this, so they are dimmed
        // and outside the mouse band in Update.
        _ItemBottom = _ItemY + (_ItemHeight * _NumRows);
        int Row = 0;
        int Column = 0;

        int Count = GetItemCount();
        for (int i = 0; i < Count; i++)
        {
            CItem item = GetItemAtIndex(i);
            item.Area.X = _ItemX + (Column * _ItemWidth) + 150;
            item.Area.Y = _ItemY + (Row * _ItemHeight) + _ScrollOffsetCurrent;
            item.Area.Width = _ItemWidth;
            item.Area.Height = _ItemHeight;
            Column++;
            if (Column >= _NumColumns)
            {
                Column = 0;
                Row++;
            }
        }

        // With three rows, the clamp limits the scroll row to 0..1, and _ScrollOffset becomes 0 or
        // -110.
        int totRows = _NumRows;
        if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
        else if (_ScrollOffsetRow > (totRows - 2)) _ScrollOffsetRow = totRows - 2;
        _ScrollOffset = _ScrollOffsetRow * -(_ItemHeight);

    }

    // Update

    public override void Update()
    {
        // Runs before the showing check, so the fade-out continues after the overlay is hidden.
        _Opacity = MathHelper.Traverse(_Opacity, _Showing ? 1.0f : 0.0f, (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10.0f);
        if (!_Showing) return;

        // Global

        if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
        {
            Showing = false;
        }
        else
        {
            // Verify item count

            if (_ItemList.Count == 0) return;

            // Logic

            Point MousePoint = new Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);
            int Count = GetItemCount();
            int PreviousSelectedItemIndex = _SelectedItemIndex;
            CItem item = null;
            // The mouse path is taken only inside the grid's vertical band and only when the mouse
            // moved or was clicked; in that frame, arrow keys are ignored.
            if (MousePoint.Y > _ItemY && MousePoint.Y < _ItemBottom
                && (Globals.ControlManager.MouseMoved
                 || Globals.ControlManager.GetMousePressed(MouseButtons.Left)
                 || Globals.ControlManager.GetMousePressed(MouseButtons.Right)))
            {
                // If mouse, Check collision with item areas

                for (int i = 0; i < Count; i++)
                {
                    item = GetItemAtIndex(i);
                    // First item under the pointer wins; if none, the selection stays.
                    if (item.Area.Contains(MousePoint))
                    {
                        _SelectedItemIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // If keyboard,
                // Handle Input
                // Move area

                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
                {
                    int column = ( _SelectedItemIndex % _NumColumns);
                    // Moves back unless in the first column, except for the last two items. With 7
                    // items, index 6 moves to 5 and index 3 stays.
                    if (column != 0 || _SelectedItemIndex == Count - 1 || _SelectedItemIndex == Count - 2)
                    {
                        _SelectedItemIndex--;
                        if (_SelectedItemIndex < 0)
                        {
                            _SelectedItemIndex = 0;
                        }
                    }

                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
                {
                    int column = (_SelectedItemIndex % _NumColumns);
                    // With three columns, column is 0..2 and _NumRows is 3, so Right always
                    // increments. From a row's end it reaches the next row's start, clamped at the
                    // last item.
                    if (column == _NumRows)
                    {
                        // Do Nothing, Items not swapped
                    }
                    else
                    {
                        _SelectedItemIndex++;
                        if (_SelectedItemIndex >= GetItemCount())
                        {
                            _SelectedItemIndex = GetItemCount() - 1;
                        }
                    }
                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                {
                    // Up one row
                    if (_SelectedItemIndex >= _NumColumns)
                    {
                        // Stays put in the first row.
                        _SelectedItemIndex -= _NumColumns;
                    }
                    // The literal 3 matches the column count; the scroll row is lowered so the
                    // selected row is not above the window.
                    int row = _SelectedItemIndex / 3;
                    if (row < _ScrollOffsetRow)
                    {
                        _ScrollOffsetRow = row;
                        if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
                    }
                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                {
                    // Down one row
                    if (_SelectedItemIndex + _NumColumns < Count)
                    {
                        // Moves only if an item exists a full row below. With 7 items, index 4
                        // stays because 7 is not below 7.
                        _SelectedItemIndex += _NumColumns;
                    }
                    int row = _SelectedItemIndex / 3;
                    // Raises the scroll row so the selected row is at most two rows below it.
                    if (row > _ScrollOffsetRow + 2)
                    {
                        _ScrollOffsetRow = row - 2;
                        if (_ScrollOffsetRow < 0) _ScrollOffsetRow = 0;
                    }
                }
            }

            // Update name and description only call for difference

            if (_SelectedItemIndex != PreviousSelectedItemIndex)
            {
                // Text changes only when the selection changes. The index starts at 0, so no name
                // appears until the selection first moves.
                item = GetItemAtIndex(_SelectedItemIndex);
                SetNameAndDescription(item.SkillEntry.Name, item.SkillEntry.Description);
            }

            // Handle Input

            if (_SelectedItemIndex >= 0 && _SelectedItemIndex < _ItemList.Count)
            {
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
                {
                    // toggle skill

                    item = GetItemAtIndex(_SelectedItemIndex);
                    // Available implies an unlock exists, so EnableSkill gets a non-null unlock.
                    if (item.Available)
                    {
                        // Local flag flipped for drawing. EnableSkill may also clear other items'
                        // flags through DisableAllExcept.
                        item.Enabled = !item.Enabled;
                        EnableSkill(Globals.PlayerState.GetSkillUnlock(item.SkillEntry.ID));
                    }
                }
                else if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                {
                    item = GetItemAtIndex(_SelectedItemIndex);
                    // A click toggles only if the pointer is on the selected item; the mouse path
                    // above selected it this frame, so one click selects and toggles.
                    if (item.Area.Contains(MousePoint))
                    {
                        if (item.Available)
                        {
                            item.Enabled = !item.Enabled;
                            EnableSkill(Globals.PlayerState.GetSkillUnlock(item.SkillEntry.ID));
                        }
                    }
                }

                // Move area
                 
                SetSelectorAreaTarget(GetItemAtIndex(_SelectedItemIndex).Area);
                // Called every frame, so the frame keeps easing toward its target.
                UpdateSelectorArea();
            }
        }
    }

    // Draw

    public override void Draw(SpriteBatch SpriteBatch)
    {
        // verify opacity

        if (_Opacity == 0.0f) return;

        // verify items

        if (_ItemList.Count == 0) return;

        SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

        // Menu labels

        InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, "Skill Abilities", new Vector2(-200, -340), Color.White);

        // Draw item borders

        int Count = GetItemCount();
        for (int i = 0; i < Count; i++)
        {
            CItem item = GetItemAtIndex(i);

            // Unavailable items draw at half strength.
            float alpha = item.Available ? 1.0f : 0.5f;
            Rectangle itemArea = item.Area;
            // Inset 5 on each side, so neighbouring frames leave a 10-pixel gap.
            itemArea.X += 5;
            itemArea.Y += 5;
            itemArea.Width -= 10;
            itemArea.Height -= 10;
            // Items outside the band drop to 10%, so an unavailable one ends at 0.05.
            if (itemArea.Top < _ItemY || itemArea.Bottom > _ItemBottom)
            {
                alpha *= 0.1f;
            }
            Color borderColor;
            if (!item.Available) borderColor = Color.Gray;
            else if (item.Enabled) borderColor = Color.Green;
            else borderColor = Color.DarkCyan;
            InterfaceDrawer.DrawNinePatch(
                SpriteBatch,
                _ItemFrameTexture,
                itemArea,
                borderColor * 0.8f * Opacity * alpha,
                _ItemFrameTextureEdges,
                1);

            // Draw item icon

            Rectangle iconRect = new Rectangle();
            // A 70×70 icon placed 15 pixels inside the frame.
            iconRect.X = itemArea.X + 15;
            iconRect.Y = itemArea.Y + 15;
            iconRect.Width = 70;
            iconRect.Height = 70;

            if (item.Icon != null)
            {
                InterfaceDrawer.Draw(SpriteBatch, item.Icon, iconRect,
                    (item.Available ? Color.White : Color.Gray) * Opacity * alpha);
            }

            // Draw item status

            Vector2 textPos = new Vector2(itemArea.X + 80, itemArea.Y + 6);
            // Status text sits 56 below the frame top, beside the icon.
            textPos.Y += 50;
            if (!item.Available) InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Unavailable", textPos, Color.Gray * Opacity * alpha, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            else if (item.Enabled) InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Enabled", textPos, Color.Green * Opacity * alpha, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            else InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Disabled", textPos, Color.Cyan * Opacity * alpha, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
        }

        // Draw interface area

        Vector2 statsPosition = new Vector2(350, -180);

        // Draw item name

        if (_Name != null)
        {
            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Name, statsPosition, Color.White * Opacity, 0, Vector2.Zero, _NameFontScale, SpriteEffects.None, 0);
            // Advances past the name's wrapped lines plus 20 pixels, so the description starts
            // below it.
            statsPosition.Y += Globals.FontBoldGlow.LineSpacing * _NameFontScale * _NameLineCount;
            statsPosition.Y += 20;
        }

        // Draw item description

        if (_Description != null)
        {
            statsPosition.X += 20;
            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, _Description, new Vector2(statsPosition.X, statsPosition.Y), Color.Cyan * Opacity, 0, Vector2.Zero, _DescriptionFontScale, SpriteEffects.None, 0);
        }

        // Draw Item Selector Frame

        InterfaceDrawer.DrawNinePatch(
            SpriteBatch,
            _SelectorTexture,
            _SelectorArea,
            Color.White * Opacity,
            _SelectorTextureEdges,
            Opacity);

        SpriteBatch.End();
    }

    /// <summary>
    /// Turns an enabled unlock off. Otherwise it first clears every other listed ability, then
    /// enables this one, so at most one listed ability stays enabled. The unlock must not be null,
    /// since it is read straight away.
    /// </summary>
    public void EnableSkill(CPlayerState.CSkillUnlock SkillUnlock)
    {
        // is skill unlock enabled, toggle off
        if (SkillUnlock.Enabled)
        {
            SkillUnlock.Enabled = false;
        }

        // Multi
        else
        {
            // disable other skills
            DisableAllExcept(SkillUnlock.SkillID);

            // enable skill
            SkillUnlock.Enabled = true;
        }
    }

    /// <summary>
    /// Covers only items in _ItemList, i.e. ability entries; it clears both the item flag and the
    /// player's unlock.
    /// </summary>
    public void DisableAllExcept(string ExceptID)
    {
        CPlayerState.CSkillUnlock skillUnlock;
        foreach ( CItem item in _ItemList )
        {
            if (item.SkillEntry.ID != ExceptID)
            {
                item.Enabled = false;
                skillUnlock = Globals.PlayerState.GetSkillUnlock(item.SkillEntry.ID);
                // Skills without an unlock have only their item flag cleared.
                if (skillUnlock != null)
                {
                    skillUnlock.Enabled = false;
                }
            }
        }
    }
} // class
} // namespace
