/*
 * Runs the controls options page: a table with one row per entry of the control manager's input
 * map list, each showing an action's gamepad and keyboard/mouse binding, with an animated selector
 * box over the chosen row. Update fades the page, moves the selection by mouse hover or menu
 * up/down, and enters remap mode on select or click. After a 0.2 second delay it waits for a press
 * and writes the new binding into the shared list. Back leaves the page after saving the control
 * map. Draw renders the table, selector and help boxes from the same state.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

using Wellalor.Game;
using Wellalor.Manager;
using Wellalor.Graphics;


namespace Wellalor.Interface
{
    class UIOptionsScreen_Controls : IUserInterface
    {
        private Texture2D _SelectorTexture;
        private Rectangle _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);

        /// <summary>
        /// Interface-space origin of the table header; rows start 90 below it, at Y -280, and step
        /// down 40 each.
        /// </summary>
        private Vector2 _TableLayoutOrigin = new Vector2(-600.0f, -370.0f);
        private float _TableWidth = 1180.0f;
        private float _TableRowHeight = 40.0f;
        private float _TableColumnAOffset;
        private float _TableColumnBOffset;

        /// <summary>
        /// The selector keeps three rectangles: a target, a float rectangle eased toward that
        /// target each frame, and the rounded rectangle that is drawn.
        /// </summary>
        private Rectangle _SelectorAreaTarget;
        private Vector4 _SelectorAreaFloats;
        private Rectangle _SelectorArea;

        private int _SelectedItemIndex = 0;

        private bool _Remapping = false;

        /// <summary>
        /// Remap delay state: entering remap mode sets _BeginRemap and loads _RemapTimer with
        /// _RemapWait, and input is only read once the timer has run out.
        /// </summary>
        private float _RemapTimer = 0;
        private float _RemapWait = 0.2f;
        private bool _BeginRemap = false;

        private CItem[] _ItemArray;
        private Texture2D _SeparatorLineTexture;

        private Texture2D _GenericFrameTexture;
        private Rectangle _GenericFrameTextureEdges;

        /// <summary>
        /// One table row; Area is both the hit box for mouse hover and clicks and the anchor for
        /// drawing the row and the selector.
        /// </summary>
        public class CItem
        {
            public Rectangle Area;
        }

        /// <summary>
        /// Pads the row by 70 on every side; a row at (-600, -280, 1180, 40) gives a target of
        /// (-670, -350, 1320, 180).
        /// </summary>
        public void SetSelectorAreaTarget(Rectangle value)
        {
            int TestPadding = 70;

            _SelectorAreaTarget.X = value.X - TestPadding;
            _SelectorAreaTarget.Y = value.Y - TestPadding;
            _SelectorAreaTarget.Width = value.Width + TestPadding * 2;
            _SelectorAreaTarget.Height = value.Height + TestPadding * 2;
        }

        /// <summary>
        /// Each call moves every component 85% of the remaining way; going from 0 to 100 gives 85,
        /// then 97.75, so the box settles within a few frames.
        /// </summary>
        public void UpdateSelectorArea()
        {
            _SelectorAreaFloats.X = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.X, _SelectorAreaTarget.X, 0.85f);
            _SelectorAreaFloats.Y = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Y, _SelectorAreaTarget.Y, 0.85f);
            _SelectorAreaFloats.Z = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.Z, _SelectorAreaTarget.Width, 0.85f);
            _SelectorAreaFloats.W = Microsoft.Xna.Framework.MathHelper.Lerp(_SelectorAreaFloats.W, _SelectorAreaTarget.Height, 0.85f);

            // Adding 0.5 before the int cast, which truncates toward zero, rounds the eased floats
            // into the drawn rectangle.
            _SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
            _SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
            _SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
            _SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
        }

        /// <summary>
        /// The setter mirrors the flag into Globals.Remapping, so code outside this page can see
        /// when a rebind is in progress.
        /// </summary>
        public bool Remapping
        {
            get { return _Remapping; }
            set
            {
                _Remapping = value;
                Globals.Remapping = value;
            }
        }

        public UIOptionsScreen_Controls(IUserInterface Parent)
        {
            _Parent = Parent;

            // Columns sit at one third and two thirds of 1180, about 393 and 787 from the row
            // start.
            _TableColumnAOffset = _TableWidth / 3.0f * 1;
            _TableColumnBOffset = _TableWidth / 3.0f * 2;

            Vector2 TextPos = _TableLayoutOrigin;
            TextPos.Y += 90;

            int i = 0;

            // One item per input map, in list order, so item i, input map i and _SelectedItemIndex
            // share indexes; rows are 40 apart, matching _TableRowHeight.
            _ItemArray = new CItem[Globals.ControlManager.InputMapList.Length];

            foreach (CControlManager.SInputMap IM in Globals.ControlManager.InputMapList)
            {
                CItem NewItem = new CItem();

                NewItem.Area = new Rectangle((int)TextPos.X, (int)TextPos.Y, (int)_TableWidth, (int)_TableRowHeight);
                _ItemArray[i] = NewItem;

                TextPos.Y += 40.0f;
                i++;
            }

            _SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");

            _SeparatorLineTexture = Globals.ResourceManager.LoadTexture2D("Interface/SeparatorLine");

            _GenericFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrame");
            _GenericFrameTextureEdges = new Rectangle(30, 30, 30, 30);

            // With an empty input map list this index throws; otherwise the selector starts on the
            // first row.
            SetSelectorAreaTarget(_ItemArray[0].Area);
        }

        public override void Update()
        {
            // Opacity moves 10 per second toward 1 when showing and toward 0 when hidden, a 0.1
            // second fade. It runs before the early return so that fading out still completes.
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * (_Showing ? 10.0f : -10.0f));

            if (!_Showing || !_Parent.Showing)
            {
                return;
            }

            Point MousePosAsPoint = new Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);

            // While remapping, none of the navigation, back or selector-easing code below runs.
            if (Remapping)
            {
                //Delay the beginning of an update while remapping
                //to make sure the player sees the old bind go away
                if (_RemapTimer > 0 && _BeginRemap)
                {
                    // Counts down the delay armed on the frame remap mode was entered; once it
                    // reaches zero, _BeginRemap clears and later frames fall through to reading
                    // input.
                    _RemapTimer -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;

                    //if finished, prepare to begin waiting for input
                    if (_RemapTimer <= 0)
                        _BeginRemap = false;
                }

                //alternatively, we can begin updating at normal capacity
                else
                {
                    // Without keyboard priority, the gamepad path runs. The first input map whose
                    // own input is pressed this frame is passed to Remap with its index, and remap
                    // mode ends even if Remap ignores the press.
                    if (!Globals.ControlManager.KeyboardHasInputPriority)
                    {
                        //scan through possible input maps
                        for (int InputMapIndex = 0; InputMapIndex < Globals.ControlManager.InputMapList.Length; InputMapIndex++)
                        {
                            CControlManager.SInputMap InputMap = Globals.ControlManager.InputMapList[InputMapIndex];

                            //if mouse/gamepad is being pressed
                            if (Globals.ControlManager.GetInputPressed(InputMap.Input))
                            {
                                Remap(InputMap, InputMapIndex);

                                Remapping = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With keyboard priority, the control manager rebinds the selected row
                        // itself, trying a key first and then a mouse button; remap mode ends when
                        // either reports success.
                        if (Globals.ControlManager.RemapKeyboard(_SelectedItemIndex))
                        {
                            Remapping = false;
                        }
                        else if (Globals.ControlManager.RemapMouse(_SelectedItemIndex))
                        {
                            Remapping = false;
                        }
                    }
                }
            }

            else
            {
                if (!Remapping)
                {
                    //moving up and down through the options
                    if (Globals.ControlManager.MouseMoved)
                    {
                        // Hovering picks the first row whose area holds the mouse; if none does,
                        // the selection is unchanged.
                        for (int i = 0; i < _ItemArray.Length; i++)
                        {
                            if (_ItemArray[i].Area.Contains(MousePosAsPoint))
                            {
                                _SelectedItemIndex = i;
                                SetSelectorAreaTarget(_ItemArray[_SelectedItemIndex].Area);
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                        {
                            // Up and down wrap: up from row 0 goes to the last row, and down from
                            // the last row goes to row 0.
                            _SelectedItemIndex--;

                            if (_SelectedItemIndex < 0)
                            {
                                _SelectedItemIndex = _ItemArray.Length - 1;
                            }

                            SetSelectorAreaTarget(_ItemArray[_SelectedItemIndex].Area);
                        }
                        else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                        {
                            _SelectedItemIndex++;

                            if (_SelectedItemIndex >= _ItemArray.Length)
                            {
                                _SelectedItemIndex = 0;
                            }

                            SetSelectorAreaTarget(_ItemArray[_SelectedItemIndex].Area);
                        }
                    }
                }

                //selecting, exiting back out or resetting all controls to default
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
                {
                    if (Remapping)
                    {
                        Remapping = false;
                    }
                    else
                    {
                        // Leaving the page saves the bindings, hides the parent and resets the
                        // selection to row 0 for the next visit.
                        Globals.ControlManager.SaveControlMapFile();

                        _Parent.Showing = false;

                        _SelectedItemIndex = 0;
                        SetSelectorAreaTarget(_ItemArray[0].Area);
                    }
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
                {
                    Remapping = true;
                }
                else if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                {
                    // A left click starts remapping only when it lands inside the selected row.
                    if (_ItemArray[_SelectedItemIndex].Area.Contains(MousePosAsPoint))
                    {
                        Remapping = true;
                    }
                }

                // Arms the delay once per remap: _BeginRemap and the timer are set only when no
                // countdown is already running.
                if(Remapping && !_BeginRemap && _RemapTimer <= 0)
                {
                    _BeginRemap = true;
                    _RemapTimer = _RemapWait;
                }

                // MenuExit restores the default bindings, but never while a rebind is waiting.
                if (!Remapping && Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuExit))
                    ResetDefaults();


                //update the selector area for animated moving/resizing
                UpdateSelectorArea();
            }
        }

        /// <summary>
        /// Swaps bindings between the selected row and the row at SwapIndex for the device that
        /// made the press. MoveLeft, MoveRight, MoveUp and MoveDown inputs are left unchanged, and
        /// so are selected rows 0 to 3.
        /// </summary>
        public void Remap(CControlManager.SInputMap InputMap, int SwapIndex)
        {
            //ignore stick movements, we dont allow rebinds there
            if (InputMap.Input == CControlManager.EInput.MoveLeft ||
                InputMap.Input == CControlManager.EInput.MoveRight ||
                InputMap.Input == CControlManager.EInput.MoveUp ||
                InputMap.Input == CControlManager.EInput.MoveDown)
                return;
            if (_SelectedItemIndex < 4)
                return;

            // MemMap is read from the selected entry before that entry is overwritten, and its
            // button is then written to the entry at SwapIndex.
            CControlManager.SInputMap MemMap;

            // With keyboard priority, the pressed map's MouseButton decides whether mouse buttons
            // or keyboard keys are swapped; without it, only gamepad buttons are swapped.
            if (Globals.ControlManager.KeyboardHasInputPriority)
            {
                //mouse button remap
                if (InputMap.MouseButton != MouseButtons.None)
                {
                    MemMap = Globals.ControlManager.InputMapList[_SelectedItemIndex];

                    Globals.ControlManager.InputMapList[_SelectedItemIndex].MouseButton = InputMap.MouseButton;
                    Globals.ControlManager.InputMapList[SwapIndex].MouseButton = MemMap.MouseButton;
                }
                //keyboard button remap
                else
                {
                    MemMap = Globals.ControlManager.InputMapList[_SelectedItemIndex];

                    Globals.ControlManager.InputMapList[_SelectedItemIndex].KeyboardButton = InputMap.KeyboardButton;
                    Globals.ControlManager.InputMapList[SwapIndex].KeyboardButton = MemMap.KeyboardButton;
                }
            }
            else //gamepad remap
            {
                MemMap = Globals.ControlManager.InputMapList[_SelectedItemIndex];

                Globals.ControlManager.InputMapList[_SelectedItemIndex].GamepadButton = InputMap.GamepadButton;
                Globals.ControlManager.InputMapList[SwapIndex].GamepadButton = MemMap.GamepadButton;
            }
        }

        public void ResetDefaults()
        {
            Globals.ControlManager.ResetDefaults();
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            // Page opacity is scaled by the parent's, and drawing stops only at exactly zero.
            float Opacity = _Opacity * _Parent.Opacity;

            if (Opacity == 0)
            {
                return;
            }

            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            //draw the table headers
            Vector2 TextPos = _TableLayoutOrigin;

            Color TextColorA = Color.White * Opacity;

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Action",
                        TextPos, TextColorA, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Gamepad",
                        TextPos + new Vector2(_TableColumnAOffset, 0), TextColorA, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Keyboard/Mouse",
                        TextPos + new Vector2(_TableColumnBOffset, 0), TextColorA, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            //Draw the seperator line below the headers
            TextColorA = Color.Cyan * Opacity;
            // The header separator is 75 below the origin, at Y -295, between the headers and the
            // first row at -280.
            InterfaceDrawer.Draw(SpriteBatch, _SeparatorLineTexture, new Rectangle((int)_TableLayoutOrigin.X, (int)_TableLayoutOrigin.Y + 75, (int)_TableWidth, _SeparatorLineTexture.Height), TextColorA);

            //draw the option strings

            float TextSize = 0.8f;

            int Index = 0;
            foreach (CControlManager.SInputMap IM in Globals.ControlManager.InputMapList)
            {
                // The selected row is white and the others cyan; during a rebind every other row
                // drops to 15% so the target stands out.
                TextColorA = (Index == _SelectedItemIndex ? Color.White : Color.Cyan) * Opacity;

                if (_Remapping && Index != _SelectedItemIndex)
                {
                    TextColorA *= 0.15f;
                }

                // The action name sits 7 above the row's top, and the binding columns sit 3 below
                // it, 10 below the name.
                TextPos = new Vector2(_ItemArray[Index].Area.X, _ItemArray[Index].Area.Y - 7);

                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, CControlManager.GetInputName(IM.Input),
                        TextPos, TextColorA, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);

                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, IM.GamepadButton != Buttons.None ? IM.GamepadButton.ToString() : "",
                        TextPos + new Vector2(_TableColumnAOffset, 10), TextColorA, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);

                // The keyboard/mouse column shows the key if one is bound, else the mouse button
                // name with Mouse appended, such as LeftMouse, else nothing.
                if (IM.KeyboardButton != Keys.None)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, IM.KeyboardButton.ToString(),
                        TextPos + new Vector2(_TableColumnBOffset, 10), TextColorA, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);
                }
                else
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, IM.MouseButton != MouseButtons.None ? IM.MouseButton.ToString() + "Mouse" : "",
                        TextPos + new Vector2(_TableColumnBOffset, 10), TextColorA, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);
                }

                Index++;
            }

            TextColorA = Color.Cyan * Opacity;
            InterfaceDrawer.Draw(SpriteBatch, _SeparatorLineTexture, new Rectangle((int)_TableLayoutOrigin.X, (int)(_TableLayoutOrigin.Y + _ItemArray.Length*40 + 102), (int)_TableWidth, _SeparatorLineTexture.Height), TextColorA);

            //draw the selection area last

            if (_Remapping)
            {
                // While remapping, a cyan box is overlaid by a white one whose alpha follows
                // sin(20t) scaled to 0..1, a pulse of about 0.31 seconds.
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.Cyan * Opacity, _SelectorTextureEdges, 1.0f);

                InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * Opacity * ((float)Math.Sin(Globals.TimeManager.TotalGameTime.TotalSeconds * 20.0f) * 0.5f + 0.5f), _SelectorTextureEdges, 1.0f);
            }
            else
            {
                InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * Opacity, _SelectorTextureEdges, 1.0f);
            }

            //let the player know whats going on beneath
            float MessageScale = 0.8f;
            string Message = null;

            if (_Remapping)
                Message = "Press the button that you want to bind to this action";
            else
                Message = "Choose an action to bind a button to. Press Y/Backspace to restore defaults";

            Vector2 MessageSize = Globals.FontBold.MeasureString(Message);
            // Centers the scaled text horizontally at Y -400; for a measured width of 500 the text
            // starts at X -200, and its frame, padded 10 sideways and 5 vertically, is 420 wide.
            TextPos = new Vector2(MessageSize.X * -0.5f * MessageScale, -400.0f);

            InterfaceDrawer.DrawNinePatch(SpriteBatch, _GenericFrameTexture,
                new Rectangle(
                    (int)TextPos.X - 10, (int)TextPos.Y - 5, (int)(MessageSize.X * MessageScale) + 20, (int)(MessageSize.Y * MessageScale) + 10),
                    Color.Black * Opacity, _GenericFrameTextureEdges, 1.0f);

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, Message,
                TextPos, Color.White * Opacity, 0.0f, Vector2.Zero, MessageScale, SpriteEffects.None, 0.0f);

            //let the player know whats going on above
            string SelectedControlComment = CControlManager.GetInputComment(Globals.ControlManager.InputMapList[_SelectedItemIndex].Input);
            // Only actions whose comment text is non-empty get the second box.
            if (SelectedControlComment != "")
            {
                Vector2 CommentSize = Globals.FontBold.MeasureString(SelectedControlComment);

                // Rows 0 to 9 lie at Y -280 to 80, so their comment goes below at 220; row 10
                // onward starts at Y 120, so the comment moves above at -220.
                if(_SelectedItemIndex < 10)
                    TextPos = new Vector2(CommentSize.X * -0.5f * MessageScale, 220.0f);
                else
                    TextPos = new Vector2(CommentSize.X * -0.5f * MessageScale, -220.0f);

                InterfaceDrawer.DrawNinePatch(SpriteBatch, _GenericFrameTexture,
                    new Rectangle(
                        (int)TextPos.X - 10, (int)TextPos.Y - 5, (int)(CommentSize.X * MessageScale) + 20, (int)(CommentSize.Y * MessageScale) + 10),
                        Color.Black * Opacity, _GenericFrameTextureEdges, 1.0f);

                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, SelectedControlComment,
                    TextPos, Color.White * Opacity, 0.0f, Vector2.Zero, MessageScale, SpriteEffects.None, 0.0f);
            }

            SpriteBatch.End();
        }
    }
}
