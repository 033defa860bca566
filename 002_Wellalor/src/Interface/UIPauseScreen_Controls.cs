/*
 * Shows the controls page of the pause menu: a table with one row per ControlManager input map,
 * showing the action name, its gamepad button and its keyboard key or mouse button. Update moves
 * the selection with the mouse or menu inputs and enters remap mode on select. It then waits
 * briefly before capturing the next press as the new binding, and on back saves the control map
 * and hides the parent. A nine-patch selector frame slides toward the selected row, with
 * SetSelectorAreaTarget setting its goal and UpdateSelectorArea easing toward it each frame. Draw
 * renders the table, the selector, the remap prompt, the selected action's description and the
 * button hints, all faded by this screen's opacity times the parent's.
 */
using System;
using System.Linq;

using Wellalor;
using Wellalor.Game;
using Wellalor.Graphics;
using Wellalor.Manager;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Wellalor.Interface
{
	//=============================================================
	public class UIPauseScreen_Controls : IUserInterface
	{
        /// <summary>
        /// Nine-patch frame drawn around the selected row; _SelectorTextureEdges gives its 90-pixel
        /// borders.
        /// </summary>
        Texture2D                           _SelectorTexture;
        Rectangle                           _SelectorTextureEdges = new Rectangle( 90, 90, 90, 90 );

        /// <summary>
        /// Layout is in interface coordinates. The table's left edge is at -600, and rows begin 90
        /// below the top value.
        /// </summary>
        Vector2                             _TableLayoutOrigin = new Vector2( -600.0f, -340.0f );
        float                               _TableWidth = 1180.0f;
        float                               _TableRowHeight = 40.0f;
        /// <summary>
        /// Three stages of the selector: the padded target rectangle, the smoothed float state (X,
        /// Y, width, height in X, Y, Z, W), and the rounded rectangle that is drawn.
        /// </summary>
        Rectangle                           _SelectorAreaTarget;
        Vector4                             _SelectorAreaFloats;
        Rectangle                           _SelectorArea;
        /// <summary>
        /// Index into both _ItemArray and ControlManager.InputMapList, which share an order.
        /// </summary>
        int                                 _SelectedItemIndex = 0;

        float                               _TableColumnAOffset;
        float                               _TableColumnBOffset;
        /// <summary>
        /// One hit and layout rectangle per input map, built once in the constructor.
        /// </summary>
        CItem[]                             _ItemArray;

        Texture2D                           _SeparatorLineTexture;
        Texture2D                           _GenericFrameTexture;
        Rectangle                           _GenericFrameTextureEdges;

        public void SetSelectorAreaTarget( Rectangle value )
        {
            // Pads the row by 70 on each side. A row at (-600, -250, 1180, 40) gives a target of
            // (-670, -320, 1320, 180).
            int _Clearance = 70;
            _SelectorAreaTarget.X = value.X - _Clearance;
            _SelectorAreaTarget.Y = value.Y - _Clearance;
            _SelectorAreaTarget.Width = value.Width + ( _Clearance * 2 );
            _SelectorAreaTarget.Height = value.Height + ( _Clearance * 2 );
        }

        public void UpdateSelectorArea()
        {
            // Each call moves 85% of the remaining distance. Going from 0 to 100 gives 85, then
            // 97.75, then about 99.66, so the frame settles within a few frames.
            _SelectorAreaFloats.X = Microsoft.Xna.Framework.MathHelper.Lerp( _SelectorAreaFloats.X, _SelectorAreaTarget.X, 0.85f );
            _SelectorAreaFloats.Y = Microsoft.Xna.Framework.MathHelper.Lerp( _SelectorAreaFloats.Y, _SelectorAreaTarget.Y, 0.85f );
            _SelectorAreaFloats.Z = Microsoft.Xna.Framework.MathHelper.Lerp( _SelectorAreaFloats.Z, _SelectorAreaTarget.Width, 0.85f );
            _SelectorAreaFloats.W = Microsoft.Xna.Framework.MathHelper.Lerp( _SelectorAreaFloats.W, _SelectorAreaTarget.Height, 0.85f );

            // Here we take the floats and add 0.5 to the value because when we cast to Int32 (which is truncating)
            // We would like proper rounding instead.. I think XNA's rounding should've produced the same result 
            // but those where having inconsistencies..
            _SelectorArea.X = (int)( _SelectorAreaFloats.X + 0.5f );
            _SelectorArea.Y = (int)( _SelectorAreaFloats.Y + 0.5f );
            _SelectorArea.Width = (int)( _SelectorAreaFloats.Z + 0.5f );
            _SelectorArea.Height = (int)( _SelectorAreaFloats.W + 0.5f );
        }
        
        /// <summary>
        /// Holds the screen rectangle of one table row, used for hover and click tests and as the
        /// selector target.
        /// </summary>
        public class CItem
        {
            public Rectangle                Area;
        }


        bool                                _Remapping = false;
        public bool                         Remapping
        {
            get { return _Remapping; }
            set 
            { 
                _Remapping = value;
                // Mirrored into Globals.Remapping, so code outside this screen can tell a binding
                // is being captured.
                Globals.Remapping = value;
            }
        }
        /// <summary>
        /// After remap mode starts, _RemapWait (0.2 seconds) must pass before any press is
        /// captured. Until then, presses made in the frames right after selecting are not taken as
        /// the new binding. _BeginRemap marks that the countdown is running.
        /// </summary>
        float                               _RemapTimer = 0.0f;
        float                               _RemapWait = 0.2f;
        bool                                _BeginRemap = false;

		public UIPauseScreen_Controls( IUserInterface Parent )
		{
			_Parent = Parent;

            // Columns A and B start at one third and two thirds of the 1180 width, about 393.3 and
            // 786.7.
            _TableColumnAOffset = _TableWidth / 3.0f * 1.0f;
            _TableColumnBOffset = _TableWidth / 3.0f * 2.0f;

            Vector2 _TableLayoutRow = _TableLayoutOrigin;
            // The first row is at -340 + 90 = -250, and each later row is 40 lower, so row i sits
            // at Y = -250 + 40i.
            _TableLayoutRow.Y += 90.0f;

            int index = 0;
            // The array is sized from the input map list. The selector setup below reads element
            // 0, so an empty list throws here.
            _ItemArray = new CItem[ Globals.ControlManager.InputMapList.Length ];
            foreach( CControlManager.SInputMap inputMap in Globals.ControlManager.InputMapList )
            {
                CItem item = new CItem();
                item.Area = new Rectangle( (int)_TableLayoutRow.X, (int)_TableLayoutRow.Y, (int)_TableWidth, (int)_TableRowHeight );

                _ItemArray[ index ] = item;
                _TableLayoutRow.Y += 40.0f;
                index++;
            }

            _SelectorTexture = Globals.ResourceManager.LoadTexture2D( "Interface/ItemSelect" );

            _SeparatorLineTexture = Globals.ResourceManager.LoadTexture2D( "Interface/SeparatorLine" );

            _GenericFrameTexture = Globals.ResourceManager.LoadTexture2D( "Interface/GenericFrame" );
            _GenericFrameTextureEdges = new Rectangle( 30, 30, 30, 30 );
            
            // The selector starts aimed at the first row. The float state starts at zero, so the
            // frame slides in from there.
            SetSelectorAreaTarget( _ItemArray[ 0 ].Area );
        }
        //---------------------------------------------------------
		public override void Update()
		{
            // Fades 10 units per second toward 1 while showing and toward 0 while hidden, a full
            // fade in 0.1 seconds. This runs before the early returns, so fading out still happens
            // after the screen is hidden.
            _Opacity = MathHelper.Saturate( _Opacity
                                          + ( (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * ( _Showing ? 10.0f : -10.0f ) ) );

            if( ! _Showing ) return;
            if( ! _Parent.Showing ) return;

            Point mousePos = new Point( (int)Globals.ControlManager.MousePositionInterface.X, 
                                        (int)Globals.ControlManager.MousePositionInterface.Y );

            //-----------------------------------------------------
            if( Remapping )
            {
                // Counts down while the wait is running. When the timer reaches zero, _BeginRemap
                // is cleared, and capture starts on the next frame.
                if( _RemapTimer > 0.0f && _BeginRemap )
                {
                    _RemapTimer -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
                    if( _RemapTimer <= 0.0f ) _BeginRemap = false;
                }
                else
                {
                    // Gamepad path: the first input map whose action reports a press supplies the
                    // new button, and Remap trades bindings with the selected row. Remap mode ends
                    // even if Remap refuses the change.
                    if( ! Globals.ControlManager.KeyboardHasInputPriority )
                    {
                        int index = 0;
                        for( ; index < Globals.ControlManager.InputMapList.Length; index++ )
                        {
                            CControlManager.SInputMap inputMap = Globals.ControlManager.InputMapList[ index ];

                            if( Globals.ControlManager.GetInputPressed( inputMap.Input ) )
                            {
                                Remap( inputMap, index );

                                Remapping = false;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Keyboard path: the control manager captures for the selected row
                        // directly, trying the keyboard before the mouse, and remap mode ends when
                        // either call reports success.
                        if( Globals.ControlManager.RemapKeyboard( _SelectedItemIndex ) )
                        {
                            Remapping = false;
                        }
                        else if( Globals.ControlManager.RemapMouse( _SelectedItemIndex ) )
                        {
                            Remapping = false;
                        }
                    }
                }
            }
            else
            {
                //-----------------------------------------------------
                if( ! Remapping )
                {
                    if( Globals.ControlManager.MouseMoved )
                    {
                        // While the mouse moves, the selection follows the first row under the
                        // cursor. If no row is under it, the selection stays where it is.
                        for( int index = 0; index < _ItemArray.Length; index++ )
                        {
                            if( _ItemArray[ index ].Area.Contains( mousePos ) )
                            {
                                _SelectedItemIndex = index;
                                SetSelectorAreaTarget( _ItemArray[ _SelectedItemIndex ].Area );
                                break;
                            }
                        }
                    }
                    else
                    {
                        if( Globals.ControlManager.GetInputPressed( CControlManager.EInput.MenuUp ) )
                        {
                            // Menu up and down wrap around: up from row 0 goes to the last row,
                            // and down from the last row goes to row 0.
                            _SelectedItemIndex--;
                            if( _SelectedItemIndex < 0 )
                            {
                                _SelectedItemIndex = _ItemArray.Length - 1;
                            }

                            SetSelectorAreaTarget( _ItemArray[ _SelectedItemIndex ].Area );
                        }
                        else if( Globals.ControlManager.GetInputPressed( CControlManager.EInput.MenuDown ) )
                        {
                            _SelectedItemIndex++;
                            if( _SelectedItemIndex >= _ItemArray.Length )
                            {
                                _SelectedItemIndex = 0;
                            }

                            SetSelectorAreaTarget( _ItemArray[ _SelectedItemIndex ].Area );
                        }
                    }
                }
                //-----------------------------------------------------
                if( Globals.ControlManager.GetInputPressed( CControlManager.EInput.MenuBack ) )
                {
                    if( Remapping )
                    {
                        Remapping = false;
                    }
                    else
                    {
                        // Leaving saves the current bindings to the control map file, hides the
                        // parent, and resets the selection to the first row for the next visit.
                        Globals.ControlManager.SaveControlMapFile();

                        _Parent.Showing = false;
                        _SelectedItemIndex = 0;
                        SetSelectorAreaTarget( _ItemArray[ 0 ].Area );
                        if( Globals.MenuItemReject != null ) Globals.MenuItemReject.Play();
                    }
                }
                else if( Globals.ControlManager.GetInputPressed( CControlManager.EInput.MenuSelect ) )
                {
                    Remapping = true;
                }
                else if( Globals.ControlManager.GetMousePressed( MouseButtons.Left ) )
                {
                    // A click only starts remapping when it lands on the selected row. Hovering
                    // has normally already moved the selection to the row under the cursor.
                    if( _ItemArray[ _SelectedItemIndex ].Area.Contains( mousePos ) )
                    {
                        Remapping = true;
                    }
                }
                //-----------------------------------------------------
                if( Remapping && ( ! _BeginRemap ) && _RemapTimer <= 0.0f )
                {
                    _BeginRemap = true;
                    _RemapTimer = _RemapWait;
                }

                if( ! Remapping )
                {
                    // Restore Defaults is accepted only when remap mode was not entered this
                    // frame.
                    if( Globals.ControlManager.GetInputPressed( CControlManager.EInput.MenuExit ) )
                    {
                        ResetDefaults();
                    }
                }

                // The selector only animates outside remap mode, so it stays still while a binding
                // is being captured.
                UpdateSelectorArea();
            }
        }
        //---------------------------------------------------------
        public void Remap( CControlManager.SInputMap InputMap, int SwapIndex )
        {
            // Presses whose entry is one of the four move actions are ignored as a source, and
            // rows with an index below 4 cannot be changed here.
            if( InputMap.Input == CControlManager.EInput.MoveLeft ||
                InputMap.Input == CControlManager.EInput.MoveRight ||
                InputMap.Input == CControlManager.EInput.MoveUp ||
                InputMap.Input == CControlManager.EInput.MoveDown )
            {
                return;
            }

            if( _SelectedItemIndex < 4 ) return;


            // swapMap is read from the selected row before that row is overwritten, and its button
            // is then written to the entry at SwapIndex. If SwapIndex equals the selected index,
            // the row ends up unchanged.
            CControlManager.SInputMap swapMap;
            if( Globals.ControlManager.KeyboardHasInputPriority )
            {
                // With keyboard priority, a source entry that has a mouse button trades mouse
                // buttons; otherwise it trades keyboard keys.
                if( ! ( InputMap.MouseButton == MouseButtons.None ) )
                {
                    swapMap = Globals.ControlManager.InputMapList[ _SelectedItemIndex ];
                    
                    Globals.ControlManager.InputMapList[ _SelectedItemIndex ].MouseButton = InputMap.MouseButton;
                    Globals.ControlManager.InputMapList[ SwapIndex ].MouseButton = swapMap.MouseButton;
                }
                else
                {
                    swapMap = Globals.ControlManager.InputMapList[ _SelectedItemIndex ];

                    Globals.ControlManager.InputMapList[ _SelectedItemIndex ].KeyboardButton = InputMap.KeyboardButton;
                    Globals.ControlManager.InputMapList[ SwapIndex ].KeyboardButton = swapMap.KeyboardButton;
                }
                
            }
            else
            {
                swapMap = Globals.ControlManager.InputMapList[ _SelectedItemIndex ];

                // Without keyboard priority, only gamepad buttons are traded.
                Globals.ControlManager.InputMapList[ _SelectedItemIndex ].GamepadButton = InputMap.GamepadButton;
                Globals.ControlManager.InputMapList[ SwapIndex ].GamepadButton = swapMap.GamepadButton;
            }            
        }
        //---------------------------------------------------------
		public void ResetDefaults()
		{
            Globals.ControlManager.ResetDefaults();
		}
        //---------------------------------------------------------
        public override void Draw( SpriteBatch SpriteBatch )
        {
            // Combines this screen's fade with the parent's. Nothing is drawn once either one is
            // fully faded out.
            float opacity = _Opacity * _Parent.Opacity;
            if( opacity == 0.0f ) return;

            SpriteBatch.Begin( SpriteSortMode.Immediate, BlendState.AlphaBlend );

            //-------------------------------
            Vector2 tableLayout = _TableLayoutOrigin;

            Color layoutFlareColor = Color.White * opacity;
            layoutFlareColor = Color.Cyan * opacity;
            // The top separator sits 75 below the layout origin, 15 above the first row at -250.
            InterfaceDrawer.Draw( SpriteBatch, _SeparatorLineTexture, 
                new Rectangle( (int)_TableLayoutOrigin.X, (int)_TableLayoutOrigin.Y + 75, (int)_TableWidth, _SeparatorLineTexture.Height ),
                layoutFlareColor );
            //-------------------------------
            float itemScale = 0.8f;
            
            int index = 0;
            foreach( CControlManager.SInputMap inputMap in Globals.ControlManager.InputMapList )
            {
                // The selected row is white and the others are cyan. During remapping, the other
                // rows drop to 15% strength, so only the row being bound stands out.
                Color fontColor = ( ( index != _SelectedItemIndex ) ? Color.Cyan : Color.White ) * opacity;
                if( _Remapping && index != _SelectedItemIndex )
                {
                    fontColor = fontColor * 0.15f;
                }

                // Text is drawn 7 pixels above the row rectangle. The button columns add 10 back,
                // leaving them 3 pixels above the row top.
                tableLayout = new Vector2( _ItemArray[ index ].Area.X, _ItemArray[ index ].Area.Y - 7.0f );
                
                InterfaceDrawer.DrawString( SpriteBatch, Globals.FontBoldGlow, CControlManager.GetInputName( inputMap.Input ), 
                    tableLayout, fontColor, 0.0f, Vector2.Zero, itemScale );

                // An action with no gamepad button shows an empty cell.
                InterfaceDrawer.DrawString( SpriteBatch, Globals.FontNormal, ( inputMap.GamepadButton != Buttons.None ? inputMap.GamepadButton.ToString() : "" ),
                    tableLayout + new Vector2( _TableColumnAOffset, 10.0f ), fontColor, 0.0f, Vector2.Zero, itemScale );

                if( inputMap.KeyboardButton != Keys.None )
                {
                    InterfaceDrawer.DrawString( SpriteBatch, Globals.FontNormal, inputMap.KeyboardButton.ToString(), 
                        tableLayout + new Vector2( _TableColumnBOffset, 10.0f ), fontColor, 0.0f, Vector2.Zero, itemScale );
                }
                else
                {
                    // The keyboard column falls back to the mouse button, with "Mouse" appended,
                    // and stays empty when neither is bound.
                    InterfaceDrawer.DrawString( SpriteBatch, Globals.FontNormal, (int)inputMap.MouseButton != 0 ? inputMap.MouseButton.ToString() + "Mouse" : "",
                        tableLayout + new Vector2( _TableColumnBOffset, 10.0f ), fontColor, 0.0f, Vector2.Zero, itemScale );
                }
                index++;
            }

            layoutFlareColor = Color.Cyan * opacity;

            // The bottom separator is placed from the row count. With 12 rows it lands at -340 +
            // 480 + 102 = 242, which is 12 pixels below where the last row ends at 230.
            InterfaceDrawer.Draw( SpriteBatch, _SeparatorLineTexture, 
                new Rectangle( (int)_TableLayoutOrigin.X, (int)_TableLayoutOrigin.Y + ( _ItemArray.Length * 40 ) + 102, (int)_TableWidth, _SeparatorLineTexture.Height ),
                layoutFlareColor );
            //-------------------------------
            if( _Remapping )
            {
                InterfaceDrawer.DrawNinePatch( SpriteBatch, _SelectorTexture, _SelectorArea, 
                Color.Cyan * opacity, _SelectorTextureEdges, 1.0f );

                // During remapping, a white copy pulses over the cyan frame. Its strength is sin(t
                // * 20) * 0.5 + 0.5, which stays in 0..1 and repeats about every 0.31 seconds.
                InterfaceDrawer.DrawNinePatch( SpriteBatch, _SelectorTexture, _SelectorArea, 
                    Color.White * opacity * ( (float)Math.Sin( Globals.TimeManager.TotalGameTime.TotalSeconds * 20.0f ) * 0.5f + 0.5f ),
                    _SelectorTextureEdges, 1.0f );
            }
            else
            {
                InterfaceDrawer.DrawNinePatch( SpriteBatch, _SelectorTexture, _SelectorArea, 
                Color.White * opacity, _SelectorTextureEdges, 1.0f );
            }
            //-------------------------------
            float textScale = 0.8f;
            string topString = null;
            Vector2 topStringSize;

            if( _Remapping )
            {
                topString = "Press the button that you want to bind to this action";
            }
            
            if( topString != null )
            {
                topStringSize = Globals.FontBold.MeasureString( topString );
                
                // The prompt is centred horizontally at the scaled text width. It sits at Y 180
                // for the first 11 rows and moves up to 40 for later rows.
                if ( _SelectedItemIndex < 11 )
                    tableLayout = new Vector2( topStringSize.X * -0.5f * textScale, 180 );
                else
                    tableLayout = new Vector2(topStringSize.X * -0.5f * textScale, 40);

                // The black backing frame extends 10 pixels left and right and 5 above and below
                // the scaled text.
                InterfaceDrawer.DrawNinePatch( SpriteBatch, _GenericFrameTexture, 
                    new Rectangle( (int)tableLayout.X - 10, (int)tableLayout.Y - 5, (int)(topStringSize.X * textScale) + 20, (int)(topStringSize.Y * textScale) + 10 ), 
                    Color.Black * opacity, _GenericFrameTextureEdges, 1.0f );

                InterfaceDrawer.DrawString( SpriteBatch, Globals.FontBold, topString, 
                    tableLayout, Color.White * opacity, 0.0f, Vector2.Zero, textScale );
            }

            // The button hints use only the parent's opacity, not this screen's fade.
            if( Showing ) {
                InterfaceDrawer.DrawInput( SpriteBatch, new Vector2( -680, 200 ),
                    Color.White * _Parent.Opacity, 0.35f,
                    CControlManager.EInput.MenuBack,
                    Vector2.Zero,
                    "Back" );

                InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(470, 200),
                    Color.White * _Parent.Opacity, 0.35f,
                    CControlManager.EInput.MenuSelect,
                    Vector2.Zero,
                    "Map Input");

                InterfaceDrawer.DrawInput( SpriteBatch, new Vector2( 470, 250 ), 
                    Color.White * _Parent.Opacity, 0.35f,
                    CControlManager.EInput.MenuExit,
                    Vector2.Zero,
                    "Restore Defaults" );
            }

            // The selected action's description is skipped when it is empty. For rows below index
            // 10 it is centred vertically around Y 265; for later rows it sits at -220.
            string comment = CControlManager.GetInputComment(
                Globals.ControlManager.InputMapList[ _SelectedItemIndex ].Input);

            if( comment != "" ) {
                Vector2 commentSize = Globals.FontBold.MeasureString( comment );

                if ( _SelectedItemIndex < 10 )
                    tableLayout = new Vector2( ( commentSize.X / 2.0f ) * -textScale, ( 530.0f / 2.0f ) - ( commentSize.Y / 2.0f ) * textScale );
                else
                    tableLayout = new Vector2(commentSize.X * -0.5f * textScale, -220);

                InterfaceDrawer.DrawNinePatch( SpriteBatch, _GenericFrameTexture, 
                    new Rectangle((int)tableLayout.X - 10, (int)tableLayout.Y - 5, (int)(commentSize.X * textScale) + 20, (int)(commentSize.Y * textScale) + 10 ), 
                    Color.Black * opacity, _GenericFrameTextureEdges, 1.0f );

                InterfaceDrawer.DrawString( SpriteBatch, Globals.FontBold, comment,
                    tableLayout, Color.White * opacity, 0.0f, Vector2.Zero, textScale );
            }
            //-------------------------------
            SpriteBatch.End();
        }
	}
	//=============================================================
}
