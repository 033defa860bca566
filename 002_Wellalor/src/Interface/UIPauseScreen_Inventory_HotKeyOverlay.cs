/*
 * A pause-screen overlay for assigning an item or weapon to one of four hotkey slots placed around
 * a centre box. BindItem or BindWeapon opens it with a pending hotkey and a chosen slot. Each
 * Update fades the overlay, lays out the centre box and slot boxes around the origin, and glides
 * the pending frame toward the chosen slot. Update also reads mouse and keys to change the choice,
 * cancel, or commit into Globals.PlayerState.HotKeyArray. Draw renders the wheel, the slots and
 * the pending hotkey on top. Update should run once before binding, since binding copies the
 * centre box computed there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Graphics;
using Wellalor.Manager;
using static Wellalor.Game.CPlayerState;

namespace Wellalor.Interface
{
    public class UIPauseScreen_Inventory_HotKeyOverlay : IUserInterface
    {
        /// <summary>
        /// Widths of the frame texture's fixed border on each side, passed to the nine-patch
        /// drawer.
        /// </summary>
        private Rectangle _ItemFrameTextureEdges = new Rectangle(20, 20, 20, 20);
        /// <summary>
        /// Reset to (0, 0) every Update, so all layout coordinates are relative to the interface
        /// origin.
        /// </summary>
        private Vector2 _Position;
        private Texture2D _BlackoutTexture;
        private Texture2D _HotKeyWheelTexture;
        private Texture2D _ItemFrameTexture;
        private CHotKey _HotKeyToBind;
        private Rectangle _HotKeyAreaMiddle;
        /// <summary>
        /// The pending frame's animated rectangle as X, Y, width and height, kept in floats so it
        /// can move by fractions of a pixel between frames.
        /// </summary>
        private Vector4 _HotKeyToBindArea;
        /// <summary>
        /// -1 selects the centre box (no slot); 0 to 3 select a slot.
        /// </summary>
        private int _CurrentBindIndex = -1;

        /// <summary>
        /// Recomputed every Update; Draw indexes these by hotkey slot number.
        /// </summary>
        private Rectangle[] _HotKeyAreaArray = new Rectangle[4];

        public UIPauseScreen_Inventory_HotKeyOverlay(UIPauseScreen_Inventory Parent)
        {
            // Textures are loaded once here and reused by every Draw.
            _Parent = Parent;

            _BlackoutTexture = Globals.ResourceManager.LoadTexture2D("Interface/Blackout");
            _HotKeyWheelTexture = Globals.ResourceManager.LoadTexture2D("Interface/HotKeyWheel");
            _ItemFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrameLight");
        }

        /// <summary>
        /// Opens the overlay and selects Index. The pending hotkey is rebuilt only when the entry
        /// ID differs, so calling again with the same ID keeps the frame where it is and only
        /// changes the selection; a new one starts on the centre box.
        /// </summary>
        public void BindItem(string ItemEntryID, Int32 Index)
        {
            _Showing = true;
            _CurrentBindIndex = Index;

            if (_HotKeyToBind == null || _HotKeyToBind.EntryID != ItemEntryID)
            {
                _HotKeyToBind = new CHotKey();
                _HotKeyToBind.BindItem(ItemEntryID);
                _HotKeyToBindArea = new Vector4(_HotKeyAreaMiddle.X, _HotKeyAreaMiddle.Y, _HotKeyAreaMiddle.Width, _HotKeyAreaMiddle.Height);
            }
        }

        /// <summary>
        /// Same flow as BindItem, with the pending hotkey bound through BindWeapon.
        /// </summary>
        public void BindWeapon(string WeaponEntryID, Int32 Index)
        {
            _Showing = true;
            _CurrentBindIndex = Index;

            if (_HotKeyToBind == null || _HotKeyToBind.EntryID != WeaponEntryID)
            {
                _HotKeyToBind = new CHotKey();
                _HotKeyToBind.BindWeapon(WeaponEntryID);
                _HotKeyToBindArea = new Vector4(_HotKeyAreaMiddle.X, _HotKeyAreaMiddle.Y, _HotKeyAreaMiddle.Width, _HotKeyAreaMiddle.Height);
            }
        }

        public override void Update()
        {
            // Opacity moves 10 per second toward 1 while showing and toward 0 otherwise, clamped
            // to 0..1. At 60 frames per second that is about 0.167 per frame, so a full fade takes
            // six frames.
            _Opacity = MathHelper.Saturate(_Opacity + (Single)Globals.TimeManager.ElapsedGameTime.TotalSeconds * (_Showing ? 10 : -10));
            _Position = new Vector2(0, 0);

            // Create the available hotkey areas
            Single Scale = 1;
            // The centre box is 300 by 110 centred on the origin, giving X = -150 and Y = -55.
            Single Width = 300 * Scale, Height = 110 * Scale;
            _HotKeyAreaMiddle.X = (Int32)(_Position.X - Width * 0.5f);
            _HotKeyAreaMiddle.Y = (Int32)(_Position.Y - Height * 0.5f);
            _HotKeyAreaMiddle.Width = (Int32)Width;
            _HotKeyAreaMiddle.Height = (Int32)Height;

            for (Int32 i = 0; i < 4; i++)
            {
                // With four hotkeys the angles are 0, 90, 180 and 270 degrees. The offsets sin·320
                // and -cos·120 put slot 0 above at (0, -120), slot 1 right at (320, 0), slot 2
                // below and slot 3 left. Slot 0's box is therefore at X -150, Y -175.
                Single Angle = (Single)i / Globals.PlayerState.HotKeyArray.Length; Angle *= 2.0f * MathHelper.PI;
                Vector2 RadiusOffset = new Vector2((Single)Math.Sin(Angle) * 320, -(Single)Math.Cos(Angle) * 120);
                RadiusOffset *= Scale;

                _HotKeyAreaArray[i].X = (Int32)(_Position.X + RadiusOffset.X - Width * 0.5f);
                _HotKeyAreaArray[i].Y = (Int32)(_Position.Y + RadiusOffset.Y - Height * 0.5f);
                _HotKeyAreaArray[i].Width = (Int32)Width;
                _HotKeyAreaArray[i].Height = (Int32)Height;
            }

            // Move the hot key to bind so it slowly shifts between the available bind areas
            Vector4 AreaDest;
            // Defaults to the centre box and is replaced below when a slot is selected.
            AreaDest.X = _HotKeyAreaMiddle.X;
            AreaDest.Y = _HotKeyAreaMiddle.Y;
            AreaDest.Z = _HotKeyAreaMiddle.Width;
            AreaDest.W = _HotKeyAreaMiddle.Height;

            {
                Int32 i = _CurrentBindIndex;
                if (i >= 0)
                {
                    AreaDest.X = _HotKeyAreaArray[i].X;
                    AreaDest.Y = _HotKeyAreaArray[i].Y;
                    AreaDest.Z = _HotKeyAreaArray[i].Width;
                    AreaDest.W = _HotKeyAreaArray[i].Height;
                }
            }

            // X and width use rate 60 and Y and height use rate 30, so the frame moves toward the
            // destination over several frames instead of jumping.
            _HotKeyToBindArea.X = MathHelper.Traverse(_HotKeyToBindArea.X, AreaDest.X, 60);
            _HotKeyToBindArea.Y = MathHelper.Traverse(_HotKeyToBindArea.Y, AreaDest.Y, 30);
            _HotKeyToBindArea.Z = MathHelper.Traverse(_HotKeyToBindArea.Z, AreaDest.Z, 60);
            _HotKeyToBindArea.W = MathHelper.Traverse(_HotKeyToBindArea.W, AreaDest.W, 30);

            // The cursor position is truncated to whole pixels so it can be tested against the
            // integer rectangles.
            Point CursorPosition = new Point((Int32)Globals.ControlManager.MousePositionInterface.X, (Int32)Globals.ControlManager.MousePositionInterface.Y);

            // Input is read only while showing; once hidden, Update keeps fading and moving the
            // frame but ignores input.
            if (_Showing)
            {
                bool Bool_Accept = false;

                // The mouse counts only when it moved or was clicked, so a resting cursor does not
                // undo keyboard choices. Hovering the centre selects -1, hovering a slot selects
                // it, and a left click on either also accepts.
                if (Globals.ControlManager.MouseMoved || Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                {
                    if (_HotKeyAreaMiddle.Contains(CursorPosition))
                    {
                        _CurrentBindIndex = -1;

                        if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                        {
                            Bool_Accept = true;
                        }
                    }
                    else
                    {
                        for (Int32 i = 0; i < _HotKeyAreaArray.Length; i++)
                        {
                            if (_HotKeyAreaArray[i].Contains(CursorPosition))
                            {
                                _CurrentBindIndex = i;

                                if (Globals.ControlManager.GetMousePressed(MouseButtons.Left))
                                {
                                    Bool_Accept = true;
                                }

                                break;
                            }
                        }
                    }
                }

                // Because this is an else-if chain, at most one of these inputs acts per frame, in
                // this order; the number inputs select a slot directly.
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect0))
                {
                    _CurrentBindIndex = 0;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect1))
                {
                    _CurrentBindIndex = 1;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect2))
                {
                    _CurrentBindIndex = 2;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect3))
                {
                    _CurrentBindIndex = 3;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
                {
                    // A direction toward the opposite slot returns to the centre; otherwise it
                    // jumps to the slot on that side. For example, Up from slot 2 (below) gives
                    // -1, and Up from the centre or any other slot gives 0.
                    if (_CurrentBindIndex == 2) _CurrentBindIndex = -1;
                    else _CurrentBindIndex = 0;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
                {
                    if (_CurrentBindIndex == 3) _CurrentBindIndex = -1;
                    else _CurrentBindIndex = 1;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
                {
                    if (_CurrentBindIndex == 0) _CurrentBindIndex = -1;
                    else _CurrentBindIndex = 2;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
                {
                    if (_CurrentBindIndex == 1) _CurrentBindIndex = -1;
                    else _CurrentBindIndex = 3;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
                {
                    // Closing this way binds nothing and keeps the pending hotkey.
                    _Showing = false;
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect) || Bool_Accept)
                {
                    // Accepting with the centre selected only closes the overlay.
                    _Showing = false;

                    if (_CurrentBindIndex >= 0)
                    {
                        // Every slot already holding the same entry ID is cleared first, so an
                        // entry ends up in at most one slot; cleared slots keep their objects.
                        for (Int32 i = 0; i < Globals.PlayerState.HotKeyArray.Length; i++)
                        {
                            if (Globals.PlayerState.HotKeyArray[i] != null)
                            {
                                if (Globals.PlayerState.HotKeyArray[i].EntryID == _HotKeyToBind.EntryID)
                                {
                                    Globals.PlayerState.HotKeyArray[i].Clear();
                                }
                            }
                        }

                        // The pending object itself goes into the slot, and a fresh empty hotkey
                        // takes its place, so the next bind cannot alter the one just stored.
                        Globals.PlayerState.HotKeyArray[_CurrentBindIndex] = _HotKeyToBind; _HotKeyToBind = new CHotKey();
                    }
                }
            }
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            // Nothing is drawn once the fade reaches zero.
            if (_Opacity == 0) { return; }

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            InterfaceDrawer.Draw(SpriteBatch, _HotKeyWheelTexture, _Position, null, Color.Cyan * _Opacity, 0.0f, new Vector2(_HotKeyWheelTexture.Width * 0.5f, _HotKeyWheelTexture.Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f);

            // Draw reads _HotKeyToBind and each HotKeyArray entry without null checks. It indexes
            // the four slot boxes, so there must be at most four hotkeys.
            for (Int32 i = 0; i < Globals.PlayerState.HotKeyArray.Length; i++)
            {
                CHotKey Temp_HotKey = Globals.PlayerState.HotKeyArray[i];

                // The frame is inset 5 pixels on each side, turning a 300 by 110 box into 290 by
                // 100.
                Rectangle ItemArea = _HotKeyAreaArray[i];
                ItemArea.X += 5;
                ItemArea.Y += 5;
                ItemArea.Width -= 10;
                ItemArea.Height -= 10;

                float Opacity = 1.0f;

                // The selected slot is shifted 20 pixels up and left and dimmed to a quarter, so
                // the pending frame gliding into it stands out.
                if (i == _CurrentBindIndex)
                {
                    ItemArea.X -= 20;
                    ItemArea.Y -= 20;
                    Opacity = 0.25f;
                }

                InterfaceDrawer.DrawNinePatch(SpriteBatch, _ItemFrameTexture, ItemArea, Color.DarkCyan * _Opacity * Opacity, _ItemFrameTextureEdges, 1.0f);

                // A slot holding the same entry as the pending hotkey shows only its frame and
                // number, so the entry is not drawn twice.
                if (Temp_HotKey.EntryID != _HotKeyToBind.EntryID)
                {
                    // The icon is a 70-pixel square inset 15 pixels; the name starts 95 pixels in,
                    // to its right.
                    Rectangle IconArea = ItemArea;
                    IconArea.X += 15;
                    IconArea.Y += 15;
                    IconArea.Width = 70;
                    IconArea.Height = 70;

                    if (Temp_HotKey.Texture != null)
                    {
                        InterfaceDrawer.Draw(SpriteBatch, Temp_HotKey.Texture, IconArea, Color.White * _Opacity * Opacity);
                    }

                    Vector2 NamePosition = new Vector2(ItemArea.X + 95, ItemArea.Y + 6);
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, Temp_HotKey.Name, NamePosition, Color.Cyan * _Opacity * Opacity, 0.0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0.0f);

                    NamePosition.X += 20;
                    NamePosition.Y += 50;

                    // A negative Count hides the count text.
                    if (Temp_HotKey.Count >= 0)
                    {
                        InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, Temp_HotKey.Count.ToString() + "/" + Temp_HotKey.MaxCount.ToString(), NamePosition, Color.Cyan * _Opacity * Opacity, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    }
                }

                // The 1-based slot number is drawn even when the slot's content is skipped.
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, (i + 1).ToString(), new Vector2(ItemArea.X + 12, ItemArea.Y + 12), Color.Cyan * _Opacity * Opacity, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
            }

            // The pending frame is drawn last so it sits over the slots, faded only by the overlay
            // opacity and never dimmed by selection.
            Rectangle ToBindArea = new Rectangle((Int32)_HotKeyToBindArea.X, (Int32)_HotKeyToBindArea.Y, (Int32)_HotKeyToBindArea.Z, (Int32)_HotKeyToBindArea.W);
            InterfaceDrawer.DrawNinePatch(SpriteBatch, _ItemFrameTexture, ToBindArea, Color.Cyan * _Opacity, _ItemFrameTextureEdges, 1.0f);

            {
                Rectangle IconArea = ToBindArea;
                IconArea.X += 15;
                IconArea.Y += 15;
                IconArea.Width = 70;
                IconArea.Height = 70;

                if (_HotKeyToBind.Texture != null)
                {
                    InterfaceDrawer.Draw(SpriteBatch, _HotKeyToBind.Texture, IconArea, Color.White * _Opacity);
                }

                Vector2 NamePosition = new Vector2(ToBindArea.X + 95, ToBindArea.Y + 6);
                // The name scale is 0.50 here against 0.55 in the slots.
                InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _HotKeyToBind.Name, NamePosition, Color.Cyan * _Opacity, 0.0f, Vector2.Zero, 0.50f, SpriteEffects.None, 0.0f);

                NamePosition.X += 20;
                NamePosition.Y += 50;

                if (_HotKeyToBind.Count >= 0)
                {
                    InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, _HotKeyToBind.Count.ToString() + "/" + _HotKeyToBind.MaxCount.ToString(), NamePosition, Color.Cyan * _Opacity, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                }
            }

            SpriteBatch.End();
        }
    }
}
