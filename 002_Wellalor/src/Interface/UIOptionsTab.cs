using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Game;
using Wellalor.Manager;
using Wellalor.Graphics;


namespace Wellalor.Interface
{
    /// <summary>
    /// Base of the settings tabs of the options and pause screens: a table of on/off and slider
    /// rows with the selector, input and drawing. A tab names its rows, loads their values in
    /// OnShowingChanged and applies a changed row in Apply.
    /// </summary>
    public abstract class UIOptionsTab : IUserInterface
    {
        private Texture2D _SelectorTexture;
        private Rectangle _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);

        private Vector2 _TableLayoutOrigin;
        private float _TableWidth = 1180.0f;
        private float _TableRowHeight = 40.0f;
        private float _TableColumnAOffset;

        private Rectangle _SelectorAreaTarget;
        private Vector4 _SelectorAreaFloats;
        private Rectangle _SelectorArea;

        private int _SelectedItemIndex = 0;

        protected CItem[] _ItemArray;
        private Texture2D _SeparatorLineTexture;

        private string _Title;
        private string _ValueTitle;

        /// <summary>
        /// One setting row. Value runs from 0 to MaxValue; a MaxValue of 1 is an on/off setting,
        /// anything larger a slider of that many steps.
        /// </summary>
        public class CItem
        {
            public string Name;
            public Rectangle Area;
            public int Value;
            public int MaxValue;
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
        /// Lays out one row per name under the Title and ValueTitle headers, whose top edge is at
        /// TableTop.
        /// </summary>
        protected UIOptionsTab(IUserInterface Parent, string Title, string ValueTitle, float TableTop, string[] Names, int[] MaxValues)
        {
            _Parent = Parent;
            _Title = Title;
            _ValueTitle = ValueTitle;
            _TableLayoutOrigin = new Vector2(-600.0f, TableTop);

            // The value column starts halfway across the table.
            _TableColumnAOffset = _TableWidth / 2.0f;

            Vector2 TextPos = _TableLayoutOrigin;
            // Rows start 90 below the header origin, under the separator line drawn at +75.
            TextPos.Y += 90;

            _ItemArray = new CItem[Names.Length];
            for (int i = 0; i < Names.Length; i++)
            {
                CItem NewItem = new CItem();
                NewItem.Name = Names[i];
                NewItem.MaxValue = MaxValues[i];
                NewItem.Area = new Rectangle((int)TextPos.X, (int)TextPos.Y, (int)_TableWidth, (int)_TableRowHeight);
                _ItemArray[i] = NewItem;

                TextPos.Y += _TableRowHeight;
            }

            _SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");
            _SeparatorLineTexture = Globals.ResourceManager.LoadTexture2D("Interface/SeparatorLine");

            SetSelectorAreaTarget(_ItemArray[0].Area);
        }

        /// <summary>
        /// Writes the new value of row Index to the configuration and applies it.
        /// </summary>
        protected abstract void Apply(int Index);

        /// <summary>
        /// True when the input that leaves the tab was pressed: Back here.
        /// </summary>
        protected virtual bool BackPressed()
        {
            return Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack);
        }

        private void _SetValue(int Index, int Value)
        {
            CItem Item = _ItemArray[Index];
            Value = MathHelper.Clamp(Value, 0, Item.MaxValue);
            if (Value == Item.Value)
            {
                return;
            }

            Item.Value = Value;
            Apply(Index);
            if (Item.MaxValue == 1)
            {
                if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
            }
            else
            {
                if (Globals.MenuSliderMove != null) Globals.MenuSliderMove.Play();
            }
        }

        /// <summary>
        /// The slider bar of a row, in interface coordinates.
        /// </summary>
        private Rectangle _GetBarArea(CItem Item)
        {
            return new Rectangle((int)(Item.Area.X + _TableColumnAOffset), Item.Area.Y + 5, Item.MaxValue * 40, (int)_TableRowHeight - 10);
        }

        public override void Update()
        {
            _Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * (_Showing ? 10.0f : -10.0f));

            if (!_Showing || !_Parent.Showing)
            {
                return;
            }

            Point MousePosAsPoint = new Point((int)Globals.ControlManager.MousePositionInterface.X, (int)Globals.ControlManager.MousePositionInterface.Y);

            // Moving up and down through the options; the mouse selects the row under it.
            if (Globals.ControlManager.MouseMoved)
            {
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

            CItem Item = _ItemArray[_SelectedItemIndex];

            // Back closes the screen that holds the tab; left and right step the value; select or
            // a click flips a switch, and a click on a bar sets the slider.
            if (BackPressed())
            {
                _Parent.Showing = false;

                _SelectedItemIndex = 0;
                SetSelectorAreaTarget(_ItemArray[0].Area);
                if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
            }
            else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
            {
                _SetValue(_SelectedItemIndex, Item.Value - 1);
            }
            else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
            {
                _SetValue(_SelectedItemIndex, Item.Value + 1);
            }
            else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect))
            {
                if (Item.MaxValue == 1)
                {
                    _SetValue(_SelectedItemIndex, 1 - Item.Value);
                }
            }
            else if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
            {
                if (Item.Area.Contains(MousePosAsPoint))
                {
                    if (Item.MaxValue == 1)
                    {
                        _SetValue(_SelectedItemIndex, 1 - Item.Value);
                    }
                    else
                    {
                        Rectangle Bar = _GetBarArea(Item);
                        if (MousePosAsPoint.X >= Bar.X - 20)
                        {
                            // Lights up to the clicked segment; just left of the first segment
                            // gives 0.
                            _SetValue(_SelectedItemIndex, MousePosAsPoint.X < Bar.X ? 0 : (MousePosAsPoint.X - Bar.X) / 40 + 1);
                        }
                    }
                }
            }

            UpdateSelectorArea();
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            // Fades along with the screen that holds it.
            float Opacity = _Opacity * _Parent.Opacity;

            if (Opacity == 0)
            {
                return;
            }

            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            //draw the table headers
            Vector2 TextPos = _TableLayoutOrigin;
            Color TextColorA = Color.White * Opacity;

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Title,
                        TextPos, TextColorA, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _ValueTitle,
                        TextPos + new Vector2(_TableColumnAOffset, 0), TextColorA, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            TextColorA = Color.Cyan * Opacity;
            InterfaceDrawer.Draw(SpriteBatch, _SeparatorLineTexture, new Rectangle((int)_TableLayoutOrigin.X, (int)_TableLayoutOrigin.Y + 75, (int)_TableWidth, _SeparatorLineTexture.Height), TextColorA);

            //draw the option rows
            float TextSize = 0.8f;

            for (int Index = 0; Index < _ItemArray.Length; Index++)
            {
                CItem Item = _ItemArray[Index];
                TextColorA = (Index == _SelectedItemIndex ? Color.White : Color.Cyan) * Opacity;

                TextPos = new Vector2(Item.Area.X, Item.Area.Y - 7);
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, Item.Name,
                        TextPos, TextColorA, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);

                if (Item.MaxValue == 1)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, Item.Value == 1 ? "On" : "Off",
                        TextPos + new Vector2(_TableColumnAOffset, 10), TextColorA, 0.0f, Vector2.Zero, TextSize, SpriteEffects.None, 0.0f);
                }
                else
                {
                    // One segment per step, lit up to the current value.
                    Rectangle Bar = _GetBarArea(Item);
                    for (int Step = 0; Step < Item.MaxValue; Step++)
                    {
                        Rectangle Segment = new Rectangle(Bar.X + Step * 40, Bar.Y, 34, Bar.Height);
                        InterfaceDrawer.Draw(SpriteBatch, Globals.Pixel, Segment, Step < Item.Value ? TextColorA : TextColorA * 0.2f);
                    }
                }
            }

            TextColorA = Color.Cyan * Opacity;
            InterfaceDrawer.Draw(SpriteBatch, _SeparatorLineTexture, new Rectangle((int)_TableLayoutOrigin.X, (int)(_TableLayoutOrigin.Y + _ItemArray.Length * _TableRowHeight + 102), (int)_TableWidth, _SeparatorLineTexture.Height), TextColorA);

            //draw the selection area last
            InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture, _SelectorArea, Color.White * Opacity, _SelectorTextureEdges, 1.0f);

            if (Showing)
            {
                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-680, 200), Color.White * Opacity, 0.35f,
                    CControlManager.EInput.MenuBack, Vector2.Zero, "Back");

                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(470, 200), Color.White * Opacity, 0.35f,
                    CControlManager.EInput.MenuRight, Vector2.Zero, "Change");
            }

            SpriteBatch.End();
        }
    }
}
