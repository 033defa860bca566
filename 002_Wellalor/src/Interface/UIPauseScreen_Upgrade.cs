/*
 * Turns the skill database into a scrolling table that shows at most eleven rows at a time, and
 * lets the player buy skills with "UpgradeNode" items. OnShowingChanged rebuilds the row list each
 * time the tab opens. _LayoutItems runs after every change of selection: it moves the scroll
 * window, recomputes the row rectangles and retargets the selector, which UpdateSelectorArea then
 * eases toward each frame. Buying spans several frames: _TryUnlock shows the play state's shared
 * confirmation box and records the row, and a later Update reads the box's answer, spends the
 * items and unlocks the skill on Okay. Draw renders the visible rows and a side panel using the
 * text Update wraps, and DrawMore adds the item count to the tab bar.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Game;
using Wellalor.Game.Database;
using Wellalor.Graphics;
using Wellalor.Manager;
using Wellalor.State;

namespace Wellalor.Interface
{
    /// <summary>
    /// Upgrades tab of the pause screen: lists every skill of the skill database and spends the
    /// player's "UpgradeNode" items (nano batteries) to unlock them, after a confirmation as in
    /// BESkillNode.
    /// </summary>
    public class UIPauseScreen_Upgrade : IUserInterface
    {
        private Texture2D _SelectorTexture;
        private Rectangle _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);
        /// <summary>
        /// Frame drawn as a nine-patch around the selected skill's icon in the side panel, with
        /// 20-pixel edges.
        /// </summary>
        private Texture2D _ItemFrameTexture;
        private Rectangle _ItemFrameTextureEdges = new Rectangle(20, 20, 20, 20);
        private Texture2D _SeparatorLineTexture;

        /// <summary>
        /// Interface coordinates of the table. The headers sit at the origin, the upper separator
        /// 75 pixels below it, and the first visible row 90 pixels below it.
        /// </summary>
        private Vector2 _TableLayoutOrigin = new Vector2(-600.0f, -340.0f);
        private float _TableWidth = 640.0f;
        private float _TableRowHeight = 40.0f;
        /// <summary>
        /// The Cost column starts 460 pixels right of the table's left edge, inside the 640-pixel
        /// table width.
        /// </summary>
        private float _TableColumnAOffset = 460.0f;
        /// <summary>
        /// Number of rows drawn at once. It also fixes where the lower separator sits, whatever the
        /// list length.
        /// </summary>
        private int _NumVisibleRows = 11;

        private Rectangle _SelectorAreaTarget;
        /// <summary>
        /// The eased selector rectangle is kept as floats (X, Y, width, height) so fractional
        /// progress carries over between frames; _SelectorArea is its rounded copy used for
        /// drawing. Both start at zero, so on the first opening the selector slides in from the
        /// origin.
        /// </summary>
        private Vector4 _SelectorAreaFloats;
        private Rectangle _SelectorArea;

        private List<CItem> _ItemList = new List<CItem>();
        /// <summary>
        /// _SelectedItemIndex indexes the whole list, not the visible window; _ScrollOffsetRow is
        /// the list index of the top visible row. Both keep their values when the tab closes.
        /// </summary>
        private int _SelectedItemIndex = 0;
        private int _ScrollOffsetRow = 0;

        // The skill waiting on the confirmation box, as in BESkillNode.
        private bool _WaitingForDialog = false;
        private CItem _DialogItem = null;

        // Name and description of the selected skill, word-wrapped for the side panel.
        private float _NameFontScale = 0.75f;
        private float _DescriptionFontScale = 0.6f;
        /// <summary>
        /// A value of -1 matches no row, so the next Update wraps the selected skill's text again.
        /// </summary>
        private int _WrappedItemIndex = -1;
        private string _Name;
        private int _NameLineCount;
        private string _Description;
        private int _DescriptionLineCount;

        /// <summary>
        /// One table row. Area is recomputed by _LayoutItems for every row, including rows scrolled
        /// out of the window.
        /// </summary>
        private class CItem
        {
            public Rectangle Area;
            public Texture2D Icon;
            public CSkillEntry SkillEntry;
        }

        public UIPauseScreen_Upgrade(IUserInterface Parent)
        {
            _Parent = Parent;

            _SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
            _ItemFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrameLight");
            _SeparatorLineTexture = Globals.ResourceManager.LoadTexture2D("Interface/SeparatorLine");
        }

        public void SetSelectorAreaTarget(Rectangle value)
        {
            // Grows the target 70 pixels on every side so the nine-patch border sits outside the
            // row.
            int TestPadding = 70;

            _SelectorAreaTarget.X = value.X - TestPadding;
            _SelectorAreaTarget.Y = value.Y - TestPadding;
            _SelectorAreaTarget.Width = value.Width + TestPadding * 2;
            _SelectorAreaTarget.Height = value.Height + TestPadding * 2;
        }

        public void UpdateSelectorArea()
        {
            // Moves each edge 85% of the remaining distance per call.
            _SelectorAreaFloats.X = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.X, _SelectorAreaTarget.X, 0.85f);
            _SelectorAreaFloats.Y = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Y, _SelectorAreaTarget.Y, 0.85f);
            _SelectorAreaFloats.Z = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Z, _SelectorAreaTarget.Width, 0.85f);
            _SelectorAreaFloats.W = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.W, _SelectorAreaTarget.Height, 0.85f);

            _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
            _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
            _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
            _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
        }

        /// <summary>
        /// The list is rebuilt from the skill database each time the tab opens.
        /// </summary>
        public override void OnShowingChanged()
        {
            // Only opening rebuilds the list; closing leaves it as it was. Each icon is requested
            // from the resource manager again on every opening.
            if (_Showing)
            {
                _ItemList.Clear();

                foreach (CSkillEntry Entry in Globals.SkillDatabase.SkillEntryList)
                {
                    CItem Item = new CItem();
                    Item.SkillEntry = Entry;
                    Item.Icon = Globals.ResourceManager.LoadTexture2D(Entry.IconSource);
                    _ItemList.Add(Item);
                }

                // The selection survives reopening unless the list got shorter than it. For
                // example, a remembered index of 14 with 10 skills resets both the selection and
                // the scroll to the top.
                if (_SelectedItemIndex >= _ItemList.Count)
                {
                    _SelectedItemIndex = 0;
                    _ScrollOffsetRow = 0;
                }
                _WrappedItemIndex = -1;
                _LayoutItems();
            }
        }

        /// <summary>
        /// Places the rows, keeping the selected one inside the visible window.
        /// </summary>
        private void _LayoutItems()
        {
            // Scrolls just far enough to show the selection. With 11 visible rows and offset 0,
            // selecting index 11 gives offset 11 - 11 + 1 = 1, showing rows 1 to 11. Wrapping up
            // from row 0 to the last of 20 rows gives offset 9.
            if (_SelectedItemIndex < _ScrollOffsetRow)
            {
                _ScrollOffsetRow = _SelectedItemIndex;
            }
            else if (_SelectedItemIndex >= _ScrollOffsetRow + _NumVisibleRows)
            {
                _ScrollOffsetRow = _SelectedItemIndex - _NumVisibleRows + 1;
            }

            for (int i = 0; i < _ItemList.Count; i++)
            {
                // Rows above the window get a negative (i - offset) and land above the table; rows
                // below land past its end. Neither is drawn.
                _ItemList[i].Area = new Rectangle((int)_TableLayoutOrigin.X,
                    (int)(_TableLayoutOrigin.Y + 90 + (i - _ScrollOffsetRow) * _TableRowHeight),
                    (int)_TableWidth, (int)_TableRowHeight);
            }

            // Guards an empty database, which would otherwise index out of range; the selector
            // target then keeps its old value.
            if (_ItemList.Count > 0)
            {
                SetSelectorAreaTarget(_ItemList[_SelectedItemIndex].Area);
            }
        }

        private bool _IsRowVisible(int Index)
        {
            return Index >= _ScrollOffsetRow && Index < _ScrollOffsetRow + _NumVisibleRows;
        }

        private bool _IsUnlocked(CItem Item)
        {
            // Ownership is read from the player state on every call rather than cached, so a
            // purchase shows in the next drawn frame.
            return Globals.PlayerState.GetSkillUnlock(Item.SkillEntry.ID) != null;
        }

        /// <summary>
        /// Asks to buy the skill, or explains why it cannot be bought, as BESkillNode.OnInput does.
        /// </summary>
        private void _TryUnlock(CItem Item)
        {
            // Selecting a skill already owned does nothing: no dialog opens and no sound plays.
            if (_IsUnlocked(Item)) return;

            CPlayState PlayState = Globals.StateManager.State as CPlayState;
            // The stock is checked when the player asks. Having exactly the cost is enough.
            if (Globals.PlayerState.GetItemCount("UpgradeNode") >= Item.SkillEntry.Cost)
            {
                PlayState.ConfirmationBox.Show("Unlock", Item.SkillEntry.Name, "Are you sure you want to make this upgrade?", UIConfirmationBox.EButtons.OkayCancel, null);
            }
            else
            {
                PlayState.ConfirmationBox.Show("Unlock", "Error", "Not enough nano nodes.", UIConfirmationBox.EButtons.Cancel, null);
            }
            // The tab waits on either dialog. The error dialog offers only Cancel, so answering it
            // takes the reject branch in Update.
            _WaitingForDialog = true;
            _DialogItem = Item;
            if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
        }

        public override void Update()
        {
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * (_Showing ? 10.0f : -10.0f));

            // The confirmation box is shared, so only a dialog this tab opened is answered here.
            // The frame that answers it reads no other input, so the answering key press is not
            // taken as tab input.
            if (_WaitingForDialog)
            {
                CPlayState PlayState = Globals.StateManager.State as CPlayState;
                // While the box still reports None, the code falls through to the normal input
                // handling below.
                if (PlayState.ConfirmationBox.GetResult() != UIConfirmationBox.EResult.None)
                {
                    // Okay can only come from the OkayCancel dialog, shown only after the cost was
                    // checked.
                    if (PlayState.ConfirmationBox.GetResult() == UIConfirmationBox.EResult.Okay)
                    {
                        // The cost and ID come from _DialogItem, the row recorded when asking, not
                        // from the current selection.
                        Globals.PlayerState.RemoveItem("UpgradeNode", _DialogItem.SkillEntry.Cost);
                        Globals.PlayerState.UnlockSkill(_DialogItem.SkillEntry.ID);
                        if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
                    }
                    else
                    {
                        if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
                    }

                    // Clearing the result and the waiting fields ends the wait, so the next frame
                    // handles tab input again.
                    PlayState.ConfirmationBox.ClearResult();
                    _WaitingForDialog = false;
                    _DialogItem = null;
                    return;
                }
            }

            // This check runs after the dialog handling, so an answer still waiting is taken even
            // when the tab or pause screen is hidden.
            if (!_Showing || !_Parent.Showing)
            {
                return;
            }

            // Back or the menu button closes the whole pause screen. The selection and scroll are
            // kept for the next opening.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack) ||
                Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu))
            {
                _Parent.Showing = false;
                if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
                return;
            }

            // With no skills only closing works, since every step below reads
            // _ItemList[_SelectedItemIndex].
            if (_ItemList.Count == 0) return;

            Point MousePosAsPoint = new Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);

            // Moving up and down through the list; the mouse selects the visible row under it.
            if (Globals.ControlManager.MouseMoved)
            {
                for (int i = 0; i < _ItemList.Count; i++)
                {
                    // Rows outside the window still hold rectangles above or below the table, so
                    // without the visibility check they would react to the mouse there.
                    if (_IsRowVisible(i) && _ItemList[i].Area.Contains(MousePosAsPoint))
                    {
                        _SelectedItemIndex = i;
                        _LayoutItems();
                        break;
                    }
                }
            }
            else
            {
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                {
                    // Moving up from the first row wraps to the last, and moving down from the
                    // last wraps to the first. The scroll sound plays only for key moves, not for
                    // mouse hovering.
                    _SelectedItemIndex--;
                    if (_SelectedItemIndex < 0)
                    {
                        _SelectedItemIndex = _ItemList.Count - 1;
                    }
                    _LayoutItems();
                    if (Globals.HUDUpgradeScroll != null) Globals.HUDUpgradeScroll.Play();
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                {
                    _SelectedItemIndex++;
                    if (_SelectedItemIndex >= _ItemList.Count)
                    {
                        _SelectedItemIndex = 0;
                    }
                    _LayoutItems();
                    if (Globals.HUDUpgradeScroll != null) Globals.HUDUpgradeScroll.Play();
                }
            }

            // Read after navigation, so the unlock input below applies to the row selected this
            // frame.
            CItem Item = _ItemList[_SelectedItemIndex];

            // A click only buys the row that is already selected, so hovering selects first.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
            {
                _TryUnlock(Item);
            }
            else if (Globals.ControlManager.GetMousePressed(MouseButtons.Left) && Item.Area.Contains(MousePosAsPoint))
            {
                _TryUnlock(Item);
            }

            // The side panel text is only re-wrapped when the selection changes.
            if (_WrappedItemIndex != _SelectedItemIndex)
            {
                _WrappedItemIndex = _SelectedItemIndex;
                // The name wraps at 360 pixels and scale 0.75, the description at 460 pixels and
                // scale 0.6. The line counts are returned through ref.
                _Name = InterfaceDrawer.DoWordWrap(Item.SkillEntry.Name, 360, Globals.FontBoldGlow, _NameFontScale, ref _NameLineCount);
                _Description = InterfaceDrawer.DoWordWrap(Item.SkillEntry.Description, 460, Globals.FontNormal, _DescriptionFontScale, ref _DescriptionLineCount);
            }

            UpdateSelectorArea();
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            // Fades along with the pause screen that holds it.
            float Opacity = _Opacity * _Parent.Opacity;

            if (Opacity == 0)
            {
                return;
            }

            // Immediate mode draws in call order, so the selector, drawn after the rows, appears
            // over them.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            //draw the table headers
            Vector2 TextPos = _TableLayoutOrigin;
            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Upgrades",
                TextPos, Color.White * Opacity, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Cost",
                TextPos + new Vector2(_TableColumnAOffset, 0), Color.White * Opacity, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            InterfaceDrawer.Draw(SpriteBatch, _SeparatorLineTexture, new Rectangle((int)_TableLayoutOrigin.X, (int)_TableLayoutOrigin.Y + 75, (int)_TableWidth, _SeparatorLineTexture.Height), Color.Cyan * Opacity);

            //draw the visible rows
            float TextSize = 0.8f;
            // Read once per frame and shared by the row colors and the side panel's stock line.
            int UpgradeCount = Globals.PlayerState.GetItemCount("UpgradeNode");

            for (int i = 0; i < _ItemList.Count; i++)
            {
                if (!_IsRowVisible(i)) continue;

                CItem Item = _ItemList[i];
                bool Unlocked = _IsUnlocked(Item);

                // Owned skills are green, affordable ones cyan, the rest dimmed; the selected row
                // is white.
                Color TextColor = Unlocked ? Color.Green : (UpgradeCount >= Item.SkillEntry.Cost ? Color.Cyan : Color.Cyan * 0.5f);
                if (i == _SelectedItemIndex) TextColor = Color.White;
                TextColor *= Opacity;

                TextPos = new Vector2(Item.Area.X, Item.Area.Y - 7);
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, Item.SkillEntry.Name,
                    TextPos, TextColor, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);

                // The Cost column shows "Unlocked" for owned skills, otherwise the cost with an x,
                // such as "3x".
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, Unlocked ? "Unlocked" : Item.SkillEntry.Cost.ToString() + "x",
                    TextPos + new Vector2(_TableColumnAOffset, 10), TextColor, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);
            }

            // Placed from _NumVisibleRows, not the list length, so the line stays at Y = -340 + 11
            // × 40 + 102 = 202 for any number of skills.
            InterfaceDrawer.Draw(SpriteBatch, _SeparatorLineTexture, new Rectangle((int)_TableLayoutOrigin.X, (int)(_TableLayoutOrigin.Y + _NumVisibleRows * _TableRowHeight + 102), (int)_TableWidth, _SeparatorLineTexture.Height), Color.Cyan * Opacity);

            // The selector and side panel need a selected row, so they are skipped for an empty
            // list.
            if (_ItemList.Count > 0)
            {
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * Opacity, _SelectorTextureEdges, 1.0f);

                //draw the side panel for the selected skill
                CItem Item = _ItemList[_SelectedItemIndex];
                Vector2 PanelPos = new Vector2(100, -250);

                // A 100 × 100 frame; the icon is inset 15 pixels to 70 × 70 and tinted grey until
                // the skill is owned.
                Rectangle IconFrame = new Rectangle((int)PanelPos.X, (int)PanelPos.Y, 100, 100);
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _ItemFrameTexture, IconFrame, Color.DarkCyan * 0.8f * Opacity, _ItemFrameTextureEdges, 1);
                if (Item.Icon != null)
                {
                    InterfaceDrawer.Draw(SpriteBatch, Item.Icon, new Rectangle(IconFrame.X + 15, IconFrame.Y + 15, 70, 70),
                        (_IsUnlocked(Item) ? Color.White : Color.Gray) * Opacity);
                }

                // _Name stays null until Update has wrapped a selection, and Draw can run before
                // that.
                if (_Name != null)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Name, PanelPos + new Vector2(120, 0),
                        Color.White * Opacity, 0.0f, Vector2.Zero, _NameFontScale, SpriteEffects.None, 0.0f);
                }

                // Cost and stock, worded as on the skill nodes; the stock is red when short.
                TextPos = PanelPos + new Vector2(0, 120);
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, "Costs " + Item.SkillEntry.Cost.ToString() + "x Nano Batteries.",
                    TextPos, Color.Cyan * Opacity, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                TextPos.Y += 30;
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, "Current: " + UpgradeCount.ToString() + "x Nano Batteries.",
                    TextPos, (UpgradeCount < Item.SkillEntry.Cost ? Color.Red : Color.Cyan) * Opacity, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                TextPos.Y += 50;

                if (_Description != null)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, _Description, TextPos,
                        Color.Cyan * Opacity, 0.0f, Vector2.Zero, _DescriptionFontScale, SpriteEffects.None, 0.0f);
                }
            }

            if (Showing)
            {
                // The button prompts use only the pause screen's opacity and appear only while
                // this tab is showing.
                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-680, 260), Color.White * _Parent.Opacity, 0.35f,
                    CControlManager.EInput.MenuBack, Vector2.Zero, "Back");
                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(500, 260), Color.White * _Parent.Opacity, 0.35f,
                    CControlManager.EInput.MenuSelect, Vector2.Zero, "Unlock");
            }

            SpriteBatch.End();
        }

        /// <summary>
        /// Called by ITabCollection inside its tab-bar batch, after the bars are drawn: shows the
        /// player's nano batteries on top of the top bar.
        /// </summary>
        public void DrawMore(SpriteBatch SpriteBatch)
        {
            float Opacity = _Opacity * _Parent.Opacity;

            if (Opacity == 0)
            {
                return;
            }

            // Read live on each call, so the count changes in the same frame a purchase removes
            // items.
            string Text = "Nano Batteries: " + Globals.PlayerState.GetItemCount("UpgradeNode").ToString();
            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, Text, new Vector2(220, -340),
                Color.White * Opacity, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
        }
    }
}
