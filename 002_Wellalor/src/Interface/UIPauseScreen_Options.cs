using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using Wellalor.Game;
using Wellalor.Manager;
using Wellalor.Graphics;
using Wellalor.State;


namespace Wellalor.Interface
{
    /// <summary>
    /// Options tab of the pause screen: the video, audio and gameplay settings of the options
    /// screen in one table (controls have their own tab).
    /// </summary>
    public class UIPauseScreen_Options : IUserInterface
    {
        private Texture2D _SelectorTexture;
        private Rectangle _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);

        private Vector2 _TableLayoutOrigin = new Vector2(-600.0f, -340.0f);
        private float _TableWidth = 1180.0f;
        private float _TableRowHeight = 40.0f;
        private float _TableColumnAOffset;

        private Rectangle _SelectorAreaTarget;
        private Vector4 _SelectorAreaFloats;
        private Rectangle _SelectorArea;

        private int _SelectedItemIndex = 0;

        private CItem[] _ItemArray;
        private Texture2D _SeparatorLineTexture;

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

        public UIPauseScreen_Options(IUserInterface Parent)
        {
            _Parent = Parent;

            // The value column starts halfway across the table.
            _TableColumnAOffset = _TableWidth / 2.0f;

            string[] Names = { "Full Screen", "Brightness", "Sound Effects Volume", "Music Volume", "Soft Aim", "Hide Reticule", "Hide Map Pathfinding", "Navigation Always On", "Color Blind Mode" };
            int[] MaxValues = { 1, 10, 10, 10, 10, 1, 1, 1, 1 };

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
        /// Reloads the displayed values from the configuration, so changes made elsewhere (such as
        /// F11 or the main menu's options) show. The soft aim step is the inverse of the mapping in
        /// _Apply.
        /// </summary>
        public override void OnShowingChanged()
        {
            float SoftAimMod = Globals.Configuration.SoftAimMod;
            _ItemArray[0].Value = Globals.Configuration.FullScreenMode ? 1 : 0;
            _ItemArray[1].Value = MathHelper.Clamp((int)(Globals.Configuration.OptionBrightness + 0.5f), 0, _ItemArray[1].MaxValue);
            _ItemArray[2].Value = (int)(Globals.Configuration.SFXVolume * 10.0f + 0.5f);
            _ItemArray[3].Value = (int)(Globals.Configuration.MusicVolume * 10.0f + 0.5f);
            _ItemArray[4].Value = MathHelper.Clamp(SoftAimMod >= 1.0f ? (int)(SoftAimMod + 4.5f) : (int)(SoftAimMod * 5.0f + 0.5f), 0, _ItemArray[4].MaxValue);
            _ItemArray[5].Value = Globals.Configuration.HideReticule ? 1 : 0;
            _ItemArray[6].Value = Globals.Configuration.HidePathfinding ? 1 : 0;
            _ItemArray[7].Value = Globals.Configuration.NavModeAlwaysOn ? 1 : 0;
            _ItemArray[8].Value = Globals.Configuration.ColorBlindMode ? 1 : 0;
        }

        /// <summary>
        /// Writes a row's value to the configuration and applies it as the options screen's Video,
        /// Audio and Gameplay tabs do.
        /// </summary>
        private void _Apply(int Index)
        {
            int Value = _ItemArray[Index].Value;
            switch (Index)
            {
                case 0:
                    Globals.Configuration.FullScreenMode = Value == 1;
                    Globals.TogglingScreenResize = true;
                    break;
                case 1:
                    Globals.Configuration.OptionBrightness = Value;
                    (Globals.StateManager.State as CPlayState).Scene.ForceUpdateBrightness();
                    break;
                case 2:
                    Globals.Configuration.SFXVolume = Value / 10.0f;
                    SoundEffect.MasterVolume = Globals.Configuration.SFXVolume;
                    break;
                case 3:
                    Globals.Configuration.MusicVolume = Value / 10.0f;
                    MediaPlayer.Volume = Globals.Configuration.MusicVolume;
                    break;
                case 4:
                    // Step 5 is 1, higher steps are the step minus 4, lower ones the step divided
                    // by 5, as in BEPlayerController.SetSoftAimMod.
                    Globals.Configuration.SoftAimMod = Value == 5 ? 1.0f : (Value > 5 ? Value - 4.0f : Value / 5.0f);
                    Globals.PlayerControllerBehavior.SetSoftAimMod(Value);
                    break;
                case 5:
                    Globals.Configuration.HideReticule = Value == 1;
                    break;
                case 6:
                    Globals.Configuration.HidePathfinding = Value == 1;
                    break;
                case 7:
                    Globals.Configuration.NavModeAlwaysOn = Value == 1;
                    break;
                case 8:
                    Globals.Configuration.ColorBlindMode = Value == 1;
                    break;
            }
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
            _Apply(Index);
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

            // Back or the menu button closes the pause screen; left and right step the value; a
            // click on the bar sets it.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack) ||
                Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu))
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
            // Fades along with the pause screen that holds it.
            float Opacity = _Opacity * _Parent.Opacity;

            if (Opacity == 0)
            {
                return;
            }

            SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            //draw the table headers
            Vector2 TextPos = _TableLayoutOrigin;
            Color TextColorA = Color.White * Opacity;

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Options",
                        TextPos, TextColorA, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Setting",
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
