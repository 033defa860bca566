/*
 * Shows the player's quests and their objectives as a scrollable checklist inside a parent menu.
 * The player moves a selection with up and down and can assign an uncompleted objective. Update
 * first handles input against the objective positions kept from the previous frame, then rebuilds
 * _ObjectivePos by repeating the vertical spacing that Draw uses, so the selector and the scroll
 * checks line up with the drawn text. Scrolling only changes _ScrollDistance, which both the
 * layout and Draw add to their starting Y. The selection is one flat index across all objectives
 * of all quests in QuestList order, and the same index is passed to the player state's objective
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Wellalor;
using Wellalor.Manager;
using Wellalor.Interface;
using Wellalor.Game;
using Wellalor.State;
using Wellalor.Graphics;
namespace Wellalor.Interface
{
    public class UIPauseScreen_Objectives : IUserInterface
    {
        private Texture2D _Texture_CheckBoxUnchecked; 
        private Texture2D _Texture_CheckBoxChecked;
        private Texture2D _Texture_CheckBoxSelected;
        private Texture2D _SelectorTexture;
        private Rectangle _SelectorTextureEdges;
        private Rectangle _SelectorAreaTarget;
        private Vector4 _SelectorAreaFloats;
        private Rectangle _SelectorArea;
        /// <summary>
        /// Flat index over the objectives of every quest, in list order.
        /// </summary>
        private int _CurrentObjectiveSelection = 0;
        /// <summary>
        /// Offset added to the starting Y of both the layout and the drawing; negative values move
        /// the list up.
        /// </summary>
        private int _ScrollDistance = 0;
        /// <summary>
        /// An objective is scrolled into view when its Y goes above -165 or its estimated bottom
        /// goes below 270.
        /// </summary>
        private int _ScrollUpLimit = -165;
        private int _ScrollDownLimit = 270;
        /// <summary>
        /// Quest count seen on the last frame; a change resets the scroll.
        /// </summary>
        private int _LastObjectiveCount = 0;
        /// <summary>
        /// Top-left of each objective's checkbox row as laid out in Update, one entry per
        /// objective.
        /// </summary>
        private List<Vector2> _ObjectivePos;

        /// <summary>
        /// Starts hidden. The parent's Showing and Opacity gate both Update and Draw.
        /// </summary>
        public UIPauseScreen_Objectives(IUserInterface Parent)
            : base()
        {
            _Parent = Parent;
            _Showing = false;
            _Texture_CheckBoxUnchecked = Globals.ResourceManager.LoadTexture2D("Interface/CheckBoxUnchecked");
            _Texture_CheckBoxChecked = Globals.ResourceManager.LoadTexture2D("Interface/CheckBoxChecked");
            _Texture_CheckBoxSelected = Globals.ResourceManager.LoadTexture2D("Interface/CheckBoxX");
            _SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
            _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);
            _ObjectivePos = new List<Vector2>();
        }
        /// <summary>
        /// Turns a zero-size point into a 140-pixel square that starts 25 pixels left of and 70
        /// pixels above the point; e.g. an objective at (-196, 0) gives (-221, -70, 140, 140).
        /// </summary>
        public void SetSelectorAreaTarget(Rectangle value)
        {
            int margin = 70;
            _SelectorAreaTarget.X = value.X - margin + 45;
            _SelectorAreaTarget.Y = value.Y - margin;
            _SelectorAreaTarget.Width = value.Width + margin * 2;
            _SelectorAreaTarget.Height = value.Height + margin * 2;
        }
        /// <summary>
        /// Uses the same 85%-per-call easing as the tab selector, rounded by adding 0.5 and
        /// truncating.
        /// </summary>
        public void UpdateSelectorArea()
        {
            _SelectorAreaFloats.X = MathHelper.Lerp(_SelectorAreaFloats.X, (float)_SelectorAreaTarget.X, 0.85f);
            _SelectorAreaFloats.Y = MathHelper.Lerp(_SelectorAreaFloats.Y, (float)_SelectorAreaTarget.Y, 0.85f);
            _SelectorAreaFloats.Z = MathHelper.Lerp(_SelectorAreaFloats.Z, (float)_SelectorAreaTarget.Width, 0.85f);
            _SelectorAreaFloats.W = MathHelper.Lerp(_SelectorAreaFloats.W, (float)_SelectorAreaTarget.Height, 0.85f);
            _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
            _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
            _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
            _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
        }
        /// <summary>
        /// Moves the list down so the selected objective's Y returns to the limit, plus a height
        /// estimate built with the quest-header factors 0.85, 30 and 0.8; e.g. Y -200 against limit
        /// -165 adds 35 plus that estimate.
        /// </summary>
        public void ScrollUp(int pos, int limit, int additional)
        {
            CPlayerState.CQuestObjective objective = Globals.PlayerState.GetObjectiveByNum(_CurrentObjectiveSelection);

            float tmp = 0f;
            tmp += (Globals.FontBoldGlow.LineSpacing * objective.NameLineCount) * 0.85f;
            tmp += 30f;
            tmp += (Globals.FontNormal.LineSpacing * objective.DescriptionLineCount) * 0.8f;

            _ScrollDistance += (limit - pos) + (int)(1 * tmp);
        }
        /// <summary>
        /// Moves the list up by how far the objective's bottom (pos) lies past the limit, plus the
        /// additional height; e.g. bottom 310, limit 270 and additional 60 subtract 100.
        /// </summary>
        public void ScrollDown(int pos, int limit, int additional)
        {
            float tmp = 0f;
            tmp = additional;

            _ScrollDistance -= (pos - limit) +  (int)(1 * tmp);
        }
        public void ResetScroll()
        {
            _ScrollDistance = 0;
        }
        /// <summary>
        /// Only a visible screen resets. The positions are rebuilt on the next layout pass in
        /// Update.
        /// </summary>
        public void OnReload()
        {
            if (Showing)
            {
                _CurrentObjectiveSelection = 0;
                _ScrollDistance = 0;
                _ObjectivePos.Clear();
            }
        }
        public override void Update()
        {
            // Fades at 10 per second, clamped to 0..1, before the visibility check so that a
            // hidden screen still fades out.
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10f * (_Showing ? 1 : -1));
            // No input or layout runs while this screen or its parent is hidden.
            if (!_Showing || !_Parent.Showing) return;

            // Clearing the flag makes the reset happen once per load here, sending the selection
            // and scroll back to the top.
            if (Globals.LoadGame)
            {
                OnReload();
                Globals.LoadGame = false;
            }

            if (Globals.PlayerState.QuestList.Count > 0)
            {
                // A changed quest count resets the scroll, since old offsets no longer match the
                // list.
                if (_LastObjectiveCount != Globals.PlayerState.QuestList.Count)
                    ResetScroll();
                _LastObjectiveCount = Globals.PlayerState.QuestList.Count;


                // Update the selection
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                {                  
                    // The sound plays even when the selection is already at the top and the
                    // decrement is undone.
                    _CurrentObjectiveSelection--;
                    if (Globals.MenuItemSelect != null)
                        Globals.MenuItemSelect.Play();
                    // _ObjectivePos still holds last frame's layout here. A Y above the upper
                    // limit means the newly selected objective sits off the top.
                    if (_CurrentObjectiveSelection < 0)
                    {
                        _CurrentObjectiveSelection++;
                    }
                    else if (_ObjectivePos[_CurrentObjectiveSelection].Y < _ScrollUpLimit)
                    {
                        Globals.Console.Print("Scrolling down");
                        ScrollUp((int)_ObjectivePos[_CurrentObjectiveSelection].Y, _ScrollUpLimit, 0);
                    }
                }
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                {
                    _CurrentObjectiveSelection++;
                    if (Globals.MenuItemSelect != null)
                        Globals.MenuItemSelect.Play();
                    // At the last objective the move is undone, though the sound has already
                    // played.
                    if (_CurrentObjectiveSelection >= Globals.PlayerState.QuestObjectiveList.Count)
                    {
                        _CurrentObjectiveSelection--;
                    }
                    else
                    {
                        // Estimates the objective's height with the same 0.55, 20 and 0.7 factors
                        // that Draw uses for objectives, without the trailing 6-pixel gap.
                        CPlayerState.CQuestObjective objective = Globals.PlayerState.GetObjectiveByNum(_CurrentObjectiveSelection);
                        float tmp = 0f;
                        tmp += (Globals.FontBoldGlow.LineSpacing * objective.NameLineCount) * 0.55f;
                        tmp += 20;
                        tmp += (Globals.FontNormal.LineSpacing * objective.DescriptionLineCount) * 0.7f;


                        Globals.Console.Print("Extra: " + tmp + " Pos: " + _ObjectivePos[_CurrentObjectiveSelection].Y);
                        // Scrolls when that estimated bottom passes 270; e.g. Y 250 with a height
                        // of 60 gives 310 and a scroll of 100.
                        if (_ObjectivePos[_CurrentObjectiveSelection].Y + tmp > _ScrollDownLimit)
                        {
                            Globals.Console.Print("Scrolling down");
                            ScrollDown((int)_ObjectivePos[_CurrentObjectiveSelection].Y + (int)tmp, _ScrollDownLimit, (int)tmp);

                        }
                    }
                }

                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
                {
                    // Completed objectives cannot be assigned. The flat index and the ID found at
                    // that index in QuestObjectiveList are both passed on.
                    if (Globals.PlayerState.QuestObjectiveList.Count > 0 && !Globals.PlayerState.GetObjectiveByNum(_CurrentObjectiveSelection).Completed)
                    {
                        Globals.PlayerState.SetCurrentSelectedQuestObjective(_CurrentObjectiveSelection, Globals.PlayerState.QuestObjectiveList[_CurrentObjectiveSelection].ID);
                        if (Globals.MenuItemConfirm != null)
                            Globals.MenuItemConfirm.Play();
                    }
                }


                // The layout is rebuilt every frame from the current quests and scroll offset.
                _ObjectivePos.Clear();
                CPlayerState.CQuestObjective prevObjective = null;
                int totalObj = 0;
                // Starts at X -226 and Y -210 plus the scroll; the header step then moves the
                // first objective 30 pixels further right.
                Vector2 cur_pos = new Vector2(-230 + 4, -210 + _ScrollDistance);

                foreach (CPlayerState.CQuest curQuest in Globals.PlayerState.QuestList)
                {
                    int index = 0;

                    foreach (CPlayerState.CQuestObjective objective in curQuest.QuestObjectives)
                    {
                        // The first objective of a quest must also step past the quest's name and
                        // description.
                        if (index == 0)
                        {
                            // For each quest after the first, the previous objective's row height
                            // and 6-pixel gap are added, and X moves back 30 before the header,
                            // matching Draw's per-quest indent reset.
                            if (totalObj != 0)
                            {
                                cur_pos = _ObjectivePos[totalObj - 1];
                                cur_pos.Y += (Globals.FontBoldGlow.LineSpacing * prevObjective.NameLineCount) * 0.55f;
                                cur_pos.Y += 20;
                                cur_pos.Y += (Globals.FontNormal.LineSpacing * prevObjective.DescriptionLineCount) * 0.7f;
                                cur_pos.Y += 6;
                                cur_pos.X -= 30;
                            }
                            // Header height is name lines at scale 0.85 plus 30, then description
                            // lines at 0.8 plus 20, followed by a 30-pixel indent for the
                            // objectives.
                            cur_pos.Y += (Globals.FontBoldGlow.LineSpacing * curQuest.QuestNameLineCount) * 0.85f;
                            cur_pos.Y += 30;
                            cur_pos.Y += Globals.FontNormal.LineSpacing * curQuest.QuestDescriptionLineCount * 0.8f;
                            cur_pos.Y += 20;
                            cur_pos.X += 30.0f;

                            _ObjectivePos.Add(new Vector2(cur_pos.X, cur_pos.Y));

                        }
                        else
                        {
                            
                            // Each later objective sits one previous-row height below the prior
                            // entry: name lines at 0.55 plus 20, then description lines at 0.7
                            // plus 6.
                            cur_pos = _ObjectivePos[totalObj - 1];
                            cur_pos.Y += (Globals.FontBoldGlow.LineSpacing * prevObjective.NameLineCount) * 0.55f;
                            cur_pos.Y += 20;
                            cur_pos.Y += (Globals.FontNormal.LineSpacing * prevObjective.DescriptionLineCount) * 0.7f;
                            cur_pos.Y += 6;
                            _ObjectivePos.Add(new Vector2(cur_pos.X, cur_pos.Y));
                        }

                        index++;
                        totalObj++;
                        // Kept so the next step knows the height of the row just placed.
                        prevObjective = objective;
                    }
                }

                // Sends the selection back to the top if objectives were removed and it now points
                // past the list.
                if (_CurrentObjectiveSelection >= _ObjectivePos.Count)
                    _CurrentObjectiveSelection = 0;

                // With no objectives the target keeps its last value, but the selector still eases
                // toward it.
                if (_ObjectivePos.Count > 0)
                    SetSelectorAreaTarget(new Rectangle((int)_ObjectivePos[_CurrentObjectiveSelection].X, (int)_ObjectivePos[_CurrentObjectiveSelection].Y, 0, 0));
                UpdateSelectorArea();
            }
            // While the screen is showing, this adds a second 10-per-second step to the one at the
            // top of Update.
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * (_Showing ? 10 : -10));

            if (!_Showing || !_Parent.Showing) return;

            // Back or the menu button closes the whole parent menu, not just this tab.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack) ||
                Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu))
            {
                _Parent.Showing = false;
                if (Globals.MenuItemReject != null)
                    Globals.MenuItemReject.Play();
            }
        }


        public override void Draw(SpriteBatch SpriteBatch)
        {
            // Uses the smaller of this screen's and the parent's opacity, so the list fades out
            // with either.
            float opacity = MathHelper.Min(_Opacity, _Parent.Opacity);
            if (opacity == 0) return;

            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            Vector2 position = new Vector2(-200, -230 + _ScrollDistance);

            // The placeholder appears only when there is neither a quest name nor any quest in the
            // list.
            if ((Globals.PlayerState.QuestName == null ||
                Globals.PlayerState.QuestName == "") &&
                Globals.PlayerState.QuestList.Count == 0)
            {
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow,
                    "No objectives", position, Color.Yellow * opacity, 0, Vector2.Zero,
                    0.85f, SpriteEffects.None, 0);
            }
            else
            {
                foreach (CPlayerState.CQuest curQuest in Globals.PlayerState.QuestList)
                {
                    // The wrapped name and description are drawn only when present, but their line
                    // counts still advance the position.
                    if (curQuest.QuestNameWordWrapped != null)
                        InterfaceDrawer.DrawStringWithColorCoding(SpriteBatch, Globals.FontBoldGlow,
                            curQuest.QuestNameWordWrapped, curQuest.QuestNameWordWrapped.Length,
                            position, Color.White * opacity, 0f, 
                            0.85f);

                    position.Y += Globals.FontBoldGlow.LineSpacing * curQuest.QuestNameLineCount * 0.85f;
                    position.Y += 30;

                    if (curQuest.QuestDescriptionWordWrapped != null)
                        InterfaceDrawer.DrawStringWithColorCoding(SpriteBatch, Globals.FontNormal,
                            curQuest.QuestDescriptionWordWrapped, curQuest.QuestDescriptionWordWrapped.Length,
                            position + new Vector2(30, 0), Color.Cyan * opacity, 0f, 
                            0.8f);

                    position.Y += Globals.FontNormal.LineSpacing * curQuest.QuestDescriptionLineCount * 0.8f;
                    position.Y += 20;
                    // Objectives are indented 30 pixels, and the indent is undone after the
                    // quest's objectives.
                    position.X += 30;

                    for (int objNum = 0; objNum < curQuest.QuestObjectives.Count; objNum++)
                    {
                        CPlayerState.CQuestObjective curObj = curQuest.QuestObjectives[objNum];
                        // A completed objective shows a green checked box, the assigned one shows
                        // the selected-box texture, and the rest show an unchecked box.
                        if (curObj.Completed)
                            InterfaceDrawer.Draw(SpriteBatch, _Texture_CheckBoxChecked,
                                new Rectangle((int)position.X, (int)position.Y, 40, 40),
                                (curObj.Completed ? Color.LimeGreen : Color.White) * opacity);
                        else if (Globals.PlayerState.AssignedObjectiveID == curQuest.QuestObjectives[objNum].ID)
                            InterfaceDrawer.Draw(SpriteBatch, _Texture_CheckBoxSelected,
                                new Rectangle((int)position.X, (int)position.Y, 40, 40),
                                (curObj.Completed ? Color.Yellow : Color.White) * opacity);
                        else
                            InterfaceDrawer.Draw(SpriteBatch, _Texture_CheckBoxUnchecked,
                                new Rectangle((int)position.X, (int)position.Y, 40, 40),
                                (curObj.Completed ? Color.White : Color.White) * opacity);

                        Color tmp;
                        tmp = curObj.Completed ? Color.LimeGreen : Color.White;
                        InterfaceDrawer.DrawStringWithColorCoding(SpriteBatch, Globals.FontBoldGlow, curObj.NameWordWrapped,
                            curObj.NameWordWrapped.Length, position + new Vector2(75, 0), tmp * opacity, 0f, 
                            0.55f);

                        // The warning appears when the objective has neither a marker object nor a
                        // marker ID.
                        if (curObj.Marker == null && curObj.MarkerID == "")
                        {
                            tmp = Color.MediumVioletRed;
                            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow,
                                                "[No Nav Data]", position + new Vector2(350, 0), tmp, 0, Vector2.Zero,
                                                0.55f, SpriteEffects.None, 0);
                        }
                        // These steps must stay equal to the layout steps in Update, or the
                        // selector and the scroll checks drift away from the drawn rows.
                        position.Y += Globals.FontBoldGlow.LineSpacing * curObj.NameLineCount * 0.55f;
                        position.Y += 20;

                        tmp = curObj.Completed ? Color.LimeGreen : Color.Cyan;
                        InterfaceDrawer.DrawStringWithColorCoding(SpriteBatch, Globals.FontNormal, curObj.DescriptionWordWrapped,
                            curObj.DescriptionWordWrapped.Length, position + new Vector2(75, 0), tmp * opacity, 0f, 
                            0.7f);

                        position.Y += Globals.FontNormal.LineSpacing * curObj.DescriptionLineCount * 0.7f;
                        position.Y += 6;
                    }
                    position.X -= 30;
                }

                Color selectColor = Color.Transparent;
                // The selector is drawn after the rows, and the opacity is also passed to the
                // nine-patch drawer.
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * opacity, _SelectorTextureEdges, opacity);
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, selectColor * opacity, _SelectorTextureEdges, opacity);
            }

            // Input hints appear only while this tab is the current one, faded with the parent
            // menu.
            if (Showing)
            {
                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-680, 260), Color.White * _Parent.Opacity, 0.35f, CControlManager.EInput.MenuBack, Vector2.Zero, "Back");
                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(500, 260), Color.White * _Parent.Opacity, 0.35f, CControlManager.EInput.MenuSelect, Vector2.Zero, "Assign Quest");
            }

            SpriteBatch.End();
        }
    }
}
