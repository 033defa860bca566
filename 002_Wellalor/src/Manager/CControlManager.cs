/*
 * Turns raw keyboard, mouse and gamepad state into per-frame logical game and menu inputs, tracks
 * mouse position and aim direction, and keeps the rebindable control map that is saved to and
 * loaded from a user file. Update must run once per frame before any query. It moves the current
 * input flags into the previous array, rebuilds the current flags from the device states and the
 * map rows, then adds auto-repeat for menu directions. GetInputPressed, GetInputHeld and
 * GetInputReleased compare those two arrays. MapControlToInput, the Remap methods, ResetDefaults
 * and the load path all change the same _InputMapList that Update reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Wellalor;

namespace Wellalor.Manager
{
    public class CControlManager
    {
        /// <summary>
        /// Each value's position doubles as its index into the input state arrays and is written to
        /// the control map file as a uint. Reordering or inserting values therefore changes what
        /// existing saved files mean. With the 36 values here the state arrays hold 36 flags.
        /// </summary>
        public enum EInput
        {
            /// <summary>
            /// Update sets Running whenever a mapped key is down and Left Shift is not held, or
            /// when the left stick leaves the 0.33 band sideways, so holding Shift on keyboard
            /// gives the slower state.
            /// </summary>
            Running,
            MoveLeft,
            MoveRight,
            MoveUp,
            MoveDown,
            ButtonAction,
            ButtonFire,
            ButtonJump,
            ButtonShield,
            ButtonWeaponSwitch,
            ButtonEnergyRelease,
            ButtonGrenade,
            ButtonMenu,
            ButtonCloak,
            MenuSelect,
            MenuBack,
            MenuLeft,
            MenuRight,
            MenuUp,
            MenuDown,
            MenuExit,
            MenuTabLeft,
            MenuTabRight,
            WeaponSelect0,
            WeaponSelect1,
            WeaponSelect2,
            WeaponSelect3,
            WeaponSelect4,
            WeaponSelect5,
            QuickUseHealth,
            QuickUseShield,
            ButtonMap,
            ButtonPing,
            PanUp,
            PanDown,
            ToggleLevelAim
        }
        
        /// <summary>
        /// One row of the control map binds one logical input to at most one gamepad button, one
        /// key and one mouse button; a None value in a field means that device has no binding on
        /// the row.
        /// </summary>
        public struct SInputMap
        {
            public EInput Input;
            public Buttons GamepadButton;
            public Keys KeyboardButton;
            public MouseButtons MouseButton;
        }
        
        /// <summary>
        /// Gives display labels only for the inputs that have rows in the default map; menu,
        /// weapon-select, pan and other fixed inputs fall through to "[None]".
        /// </summary>
        public static string GetInputName(EInput Input)
        {
            switch(Input)
            {
            case EInput.MoveLeft:           return "Move Left";
            case EInput.MoveRight:          return "Move Right";
            case EInput.MoveUp:             return "Move Up";
            case EInput.MoveDown:           return "Move Down";
            case EInput.ButtonAction:       return "Interact";
            case EInput.ButtonFire:         return "Shoot";
            case EInput.ButtonJump:         return "Jump";
            case EInput.ButtonShield:       return "Shield";
            case EInput.ButtonWeaponSwitch: return "Cycle Weapon";
            case EInput.ButtonEnergyRelease:return "Release Energy";
            case EInput.ButtonGrenade:      return "Throw Grenade";
            case EInput.ButtonCloak:        return "Activate Skill";
            case EInput.ButtonMap:          return "View Map";
            case EInput.ButtonPing:         return "Ping Nav";
            }

            return "[None]";
        }
        
        /// <summary>
        /// Gives help text for the same set of remappable inputs as GetInputName; any other input
        /// gets "[NoComment]".
        /// </summary>
        public static string GetInputComment(EInput Input)
        {
            switch (Input)
            {
            case EInput.MoveLeft:           return "Move Wellalor (Left) / Navigate Menus";
            case EInput.MoveRight:          return "Move Wellalor (Right)/ Navigate Menus";
            case EInput.MoveUp:             return "Move Wellalor / Navigate Menus" + Environment.NewLine + "Hold Up and Left/Right to move up stairs";
            case EInput.MoveDown:           return "Move Wellalor / Navigate Menus" + Environment.NewLine + "Hold down to crouch. Jump while crouching to fall through platforms.";
            case EInput.ButtonAction:       return "Interact with objects and characters in the environment.";
            case EInput.ButtonFire:         return "Fire Wellalor's equipped weapon.";
            case EInput.ButtonJump:         return "Jump.";
            case EInput.ButtonShield:       return "Hold to bring up Wellalor's shiled, preventing her from damage." +Environment.NewLine+ "Careful, your shield is limited and can break!";
            case EInput.ButtonWeaponSwitch: return "Press to cycle equipped weapons." + Environment.NewLine + "Hold to bring up Weapon Wheel and equip a weapon with control stick.";
            case EInput.ButtonEnergyRelease:return "Release your stored energy that was captured by absorbing damage with your shields.";
            case EInput.ButtonGrenade:      return "Press to throw a grenade." +Environment.NewLine+ "Or, Hold to charge the power and adjust the angle; release to throw.";
            case EInput.ButtonCloak:        return "Press to activate equipped skill." + Environment.NewLine + "Hold to bring up Skill Wheel and equip skill with control stick or mouse.";
            case EInput.ButtonPing:         return "Press to briefly display navigation arrow pointing to selected objective." + Environment.NewLine + "This can also be turned on permanently from the gameplay options menu.";
            case EInput.ButtonMap:          return "View the map.";
            }
            return "[NoComment]";
        }
        
        /// <summary>
        /// Gives readable names for gamepad buttons, e.g. Buttons.DPadUp becomes "D-Pad Up".
        /// </summary>
        public static string GetGamepadButtonName(Buttons GamepadButton)
        {
            switch(GamepadButton)
            {
            case Buttons.A:             return "A";
            case Buttons.B:             return "B";
            case Buttons.Back:          return "Back";
            case Buttons.BigButton:     return "Big Button";
            case Buttons.DPadDown:      return "D-Pad Down";
            case Buttons.DPadLeft:      return "D-Pad Left";
            case Buttons.DPadRight:     return "D-Pad Right";
            case Buttons.DPadUp:        return "D-Pad Up";
            case Buttons.LeftShoulder:  return "Left Shoulder";
            case Buttons.LeftStick:     return "Left Stick";
            case Buttons.LeftThumbstickDown: return "Left Thumbstick Down";
            case Buttons.LeftThumbstickLeft: return "Left Thumbstick Left";
            case Buttons.LeftThumbstickRight: return "Left Thumbstick Right";
            case Buttons.LeftThumbstickUp: return "Left Thumbstick Up";
            case Buttons.LeftTrigger:   return "Left Trigger";
            case Buttons.RightShoulder: return "Right Shoulder";
            case Buttons.RightStick:    return "Right Stick";
            case Buttons.RightThumbstickDown: return "Right Thumbstick Down";
            case Buttons.RightThumbstickLeft: return "Right Thumbstick Left";
            case Buttons.RightThumbstickRight: return "Right Thumbstick Right";
            case Buttons.RightThumbstickUp: return "Right Thumbstick Up";
            case Buttons.RightTrigger:  return "Right Trigger";
            case Buttons.Start:         return "Start";
            case Buttons.X:             return "X";
            case Buttons.Y:             return "Y";
            }
            return "[None]"; // Other buttons can't be assigned
        }
        
        /// <summary>
        /// Keys.None shows as "[None]"; every other key uses its enum name, so Keys.Space gives
        /// "Space" and Keys.D1 gives "D1".
        /// </summary>
        public static string GetKeyboardButtonName(Keys KeyboardButton)
        {
            if (KeyboardButton == Keys.None) return "[None]";
            return KeyboardButton.ToString();
        }
        
        /// <summary>
        /// Covers the three mouse buttons this class reads; None and any other value give "[None]".
        /// </summary>
        public static string GetMouseButtonName(MouseButtons MouseButton)
        {
            switch (MouseButton)
            {
            case MouseButtons.Left:     return "Left Mouse Button";
            case MouseButtons.Right:    return "Right Mouse Button";
            case MouseButtons.Middle:   return "Middle Mouse Button";
            default:                    return "[None]";
            }
        }

        /// <summary>
        /// Holds the flags from the previous Update, indexed by (int)EInput. The auto-repeat code
        /// clears single entries here so a held menu direction reads as newly pressed again.
        /// </summary>
        private bool[] _InputStatePrevious;
        /// <summary>
        /// Rebuilt from all-false on each Update, so a flag is true only if some device drove it
        /// during the latest call.
        /// </summary>
        private bool[] _InputStateCurrent;

        /// <summary>
        /// Read in Update to decide whether the right stick's Y is negated, and by
        /// AimVectorNonInverted to undo that choice.
        /// </summary>
        public bool InvertYAxis;
        /// <summary>
        /// Stores the flag only when the value changes; it starts as true through _ShowMouse.
        /// </summary>
        public bool ShowMouse
        {
            get { return _ShowMouse; }
            set
            {
                if(_ShowMouse!=value)
                {
                    _ShowMouse = value;

                    if (_ShowMouse)
                    {
                    }
                    else
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Written by Update only while the mouse lacks aim priority. It is then the right stick
        /// direction scaled to length 1, or zero when the stick is centred. While the mouse has
        /// priority it keeps its last stick value.
        /// </summary>
        public Vector2 AimVector;
        /// <summary>
        /// Gives the stick direction with screen-style Y whatever InvertYAxis says. Stick pushed up
        /// gives raw (0,1). With InvertYAxis false, Update stores (0,-1) and this returns it
        /// unchanged. With InvertYAxis true, Update stores (0,1) and this flips it to (0,-1).
        /// </summary>
        public Vector2 AimVectorNonInverted {
            get {
                if (InvertYAxis)
                    return new Vector2(AimVector.X, -AimVector.Y);
                else
                    return AimVector;
            }
        }
        /// <summary>
        /// True after the cursor moves on any Update but the first; false again as soon as the
        /// right stick leaves zero.
        /// </summary>
        public bool MouseHasAimPriority {
            get { return _MouseHasAimPriority; }
        }
        /// <summary>
        /// Shows which kind of device fed an input most recently: keyboard and mouse set it true,
        /// gamepad sets it false. It is never reset, so it keeps its value while nothing is
        /// pressed.
        /// </summary>
        public bool KeyboardHasInputPriority {
            get { return _KeyboardHasInputPriority; }
        }
        
        private bool _ShowMouse = true;
        private bool _MouseHasAimPriority     = false;
        /// <summary>
        /// Within one Update the last source checked wins. The fixed keyboard keys are checked
        /// after all gamepad checks, so a key held in the same frame as a pad button leaves this
        /// true.
        /// </summary>
        private bool _KeyboardHasInputPriority = false;
        /// <summary>
        /// True only for the Update in which the cursor position changed, including the very first
        /// one.
        /// </summary>
        private bool _MouseMoved = false;
        
        private Vector2 _MousePosition;
        public Vector2 MousePosition {
            get { return _MousePosition; }
        }
        private Vector2 _MousePositionLast;
        /// <summary>
        /// Last minus current, so the sign runs opposite to the motion. A cursor going from
        /// (100,50) to (110,50) gives (-10,0).
        /// </summary>
        public Vector2 MouseDelta {
            get { return _MousePositionLast - _MousePosition; }
        }
        /// <summary>
        /// Cursor offset from the screen centre divided by the interface scale. With
        /// half-resolution (640,360) and scale 2, a cursor at (700,360) gives (30,0).
        /// </summary>
        public Vector2 MousePositionInterface {
            get { return new Vector2((_MousePosition.X - Globals.ScreenResolutionHalf.X) / Globals.InterfaceScale, (_MousePosition.Y - Globals.ScreenResolutionHalf.Y) / Globals.InterfaceScale); }
        }
        /// <summary>
        /// Same last-minus-current sign as MouseDelta, only divided by the interface scale.
        /// </summary>
        public Vector2 MouseDeltaInterface {
            get { Vector2 v = MouseDelta; return new Vector2(v.X / Globals.InterfaceScale, v.Y / Globals.InterfaceScale); }
        }
        public bool MouseMoved {
            get { return _MouseMoved; }
        }
        
        /// <summary>
        /// Raw button states for this Update and the one before. Update copies each current value
        /// into its Last field before reading the new state, and the mouse query methods below
        /// compare these pairs.
        /// </summary>
        public bool MouseLMBLast = false;
        public bool MouseLMB = false;
        public bool MouseRMBLast = false;
        public bool MouseRMB = false;
        public bool MouseMMBLast = false;
        public bool MouseMMB = false;
        
        /// <summary>
        /// Raw accumulated scroll value from the last Update, kept so the next call can take a
        /// difference.
        /// </summary>
        private int _MouseWheelCurrent = 0;
        /// <summary>
        /// Whole wheel notches since the previous Update, at 120 units per notch, positive when the
        /// raw value fell.
        /// </summary>
        public int MouseWheel = 0;
        
        /// <summary>
        /// True only on the Update in which the button went from up to down. Any MouseButtons value
        /// other than Left, Right or Middle gives false.
        /// </summary>
        public bool GetMousePressed(MouseButtons Button)
        {
            if(Button == MouseButtons.Left)
            {
                return MouseLMB && !MouseLMBLast;
            }
            else if(Button == MouseButtons.Right)
            {
                return MouseRMB && !MouseRMBLast;
            }
            else if(Button == MouseButtons.Middle)
            {
                return MouseMMB && !MouseMMBLast;
            }
            return false;
        }
        
        /// <summary>
        /// True on every Update in which the button is down.
        /// </summary>
        public bool GetMouseHeld(MouseButtons Button)
        {
            if(Button == MouseButtons.Left)
            {
                return MouseLMB;
            }
            else if(Button == MouseButtons.Right)
            {
                return MouseRMB;
            }
            else if(Button == MouseButtons.Middle)
            {
                return MouseMMB;
            }
            return false;
        }
        
        /// <summary>
        /// True only on the Update in which the button went from down to up.
        /// </summary>
        public bool GetMouseReleased(MouseButtons Button)
        {
            if(Button == MouseButtons.Left)
            {
                return !MouseLMB && MouseLMBLast;
            }
            else if(Button == MouseButtons.Right)
            {
                return !MouseRMB && MouseRMBLast;
            }
            else if(Button == MouseButtons.Middle)
            {
                return !MouseMMB && MouseMMBLast;
            }
            return false;
        }
        
        /// <summary>
        /// Stops the first cursor reading, taken against the zero start position, from counting as
        /// mouse movement for aim priority.
        /// </summary>
        private bool _FirstUpdate = true;

        /// <summary>
        /// Both times are in seconds. Update advances the repeat timers by a fixed 1/60 s per call,
        /// not by measured frame time.
        /// </summary>
        private float _AutoRepeatThreshold = 0.25f;
        private float _AutoRepeatPeriod = 0.1f;
        /// <summary>
        /// Each menu direction keeps its own timer, so holding two directions repeats each one
        /// independently.
        /// </summary>
        private float _AutoRepeatTime_MenuUp = 0f;
        private float _AutoRepeatTime_MenuDown = 0f;
        private float _AutoRepeatTime_MenuLeft = 0f;
        private float _AutoRepeatTime_MenuRight = 0f;

        /// <summary>
        /// The live map that Update scans each frame. The constructor and ResetDefaults give it 14
        /// rows, but after LoadControlMapFile its length is whatever the file held.
        /// </summary>
        private SInputMap[] _InputMapList;
        private SInputMap[] _InputMapListDefault;
        public SInputMap[] InputMapList { 
            get { return _InputMapList; }
        }
        public SInputMap[] InputMapListDefault {
            get { return _InputMapListDefault; }
        }
        /// <summary>
        /// Binds one device control to the row at InputIndex, which must be a valid row index. A
        /// caller passes exactly one non-None control. If another row already uses that control,
        /// that row takes over the target row's old binding, so the two bindings swap places.
        /// Gamepad bindings are handled separately from the key/mouse pair. A key or a mouse button
        /// replaces the other on the target row, because each row holds one of the two.
        /// </summary>
        public void MapControlToInput(int InputIndex, Buttons Button, Keys Key, MouseButtons Mouse)
        {
            // First wipe out this control from any other input
            int DuplicateInputIndex = -1;
            
            // Stops at the first row holding any of the non-None controls passed in; rows after it
            // are not checked.
            for(int i=0; i<_InputMapList.Length; i++)
            {
                if(
                    (Button != Buttons.None && _InputMapList[i].GamepadButton==Button)
                    ||
                    (Key != Keys.None && _InputMapList[i].KeyboardButton==Key)
                    ||
                    (Mouse != MouseButtons.None && _InputMapList[i].MouseButton==Mouse)
                )
                {
                    DuplicateInputIndex = i;
                    break;
                }
            }
            
            // Example: giving Buttons.A to ButtonAction (row 4, X) finds ButtonJump (row 6, A).
            // Row 6 gets X and row 4 gets A.
            if(Button != Buttons.None)
            {
                if(DuplicateInputIndex!=-1)
                {
                    if(DuplicateInputIndex>=0 && DuplicateInputIndex!=InputIndex)
                    {
                        // Swap the button
                        _InputMapList[DuplicateInputIndex].GamepadButton = _InputMapList[InputIndex].GamepadButton;
                    }
                }

                // Also runs when no duplicate exists or the duplicate is the target row itself,
                // which leaves the button unchanged.
                _InputMapList[InputIndex].GamepadButton = Button;
            }
            else if(Key != Keys.None)
            {
                if(DuplicateInputIndex!=-1)
                {
                    // Example: giving Space to MoveLeft (row 0, key A) finds ButtonJump (row 6,
                    // Space). Row 6's mouse binding is cleared, then row 6 takes key A and row 0's
                    // mouse value (None). Finally row 0 becomes Space with no mouse button.
                    _InputMapList[DuplicateInputIndex].MouseButton = MouseButtons.None;
                    
                    if (DuplicateInputIndex >= 0 && DuplicateInputIndex != InputIndex)
                    {
                        // Swap the key/mouse button
                        _InputMapList[DuplicateInputIndex].KeyboardButton = _InputMapList[InputIndex].KeyboardButton;
                        _InputMapList[DuplicateInputIndex].MouseButton = _InputMapList[InputIndex].MouseButton;
                    }
                }

                // The target row ends up keyboard-only; its gamepad binding is left as it was.
                _InputMapList[InputIndex].KeyboardButton = Key;
                _InputMapList[InputIndex].MouseButton = MouseButtons.None;
            }
            else if(Mouse!=MouseButtons.None)
            {
                // Mirrors the key branch. Example: giving Left mouse to ButtonShield (row 7, Right
                // mouse) finds ButtonFire (row 5, Left). Row 5 gets Right mouse and no key, and
                // row 7 gets Left.
                if(DuplicateInputIndex!=-1)
                {
                    _InputMapList[DuplicateInputIndex].KeyboardButton = Keys.None;
                    
                    if (DuplicateInputIndex >= 0 && DuplicateInputIndex != InputIndex)
                    {
                        // Swap the key/mouse button
                        _InputMapList[DuplicateInputIndex].MouseButton = _InputMapList[InputIndex].MouseButton;
                        _InputMapList[DuplicateInputIndex].KeyboardButton = _InputMapList[InputIndex].KeyboardButton;
                    }
                }
                
                // The target row ends up mouse-only for the key/mouse pair; its gamepad binding is
                // left as it was.
                _InputMapList[InputIndex].MouseButton = Mouse;
                _InputMapList[InputIndex].KeyboardButton = Keys.None;
            }
        }
        
        /// <summary>
        /// Sizes both state arrays to the number of EInput values, so any enum value can index
        /// them. It then builds the default 14-row map.
        /// </summary>
        public CControlManager()
        {
            Array InputArray = Enum.GetValues(typeof(EInput));
            _InputStatePrevious = new bool[InputArray.Length];
            _InputStateCurrent = new bool[InputArray.Length];
            for (int i = 0; i < InputArray.Length; i++)
            {
                _InputStatePrevious[i] = false;
                _InputStateCurrent[i] = false;
            }

            // SetInputMap writes rows 0 to 13, so this length must stay at least 14 or SetInputMap
            // throws.
            _InputMapList = new SInputMap[14];
            SetInputMap();
        }
        
        /// <summary>
        /// Overwrites rows 0 to 13 of the existing array without allocating. Any rows beyond 13 are
        /// left untouched, and an array shorter than 14 throws, which is why ResetDefaults
        /// allocates first.
        /// </summary>
        public void SetInputMap()
        {
            _InputMapList[0].Input = EInput.MoveLeft;
            _InputMapList[0].GamepadButton = Buttons.None;
            _InputMapList[0].KeyboardButton = Keys.A;
            _InputMapList[0].MouseButton = MouseButtons.None;
            
            _InputMapList[1].Input = EInput.MoveRight;
            _InputMapList[1].GamepadButton = Buttons.None;
            _InputMapList[1].KeyboardButton = Keys.D;
            _InputMapList[1].MouseButton = MouseButtons.None;
            
            _InputMapList[2].Input = EInput.MoveUp;
            _InputMapList[2].GamepadButton = Buttons.None;
            _InputMapList[2].KeyboardButton = Keys.W;
            _InputMapList[2].MouseButton = MouseButtons.None;
            
            _InputMapList[3].Input = EInput.MoveDown;
            _InputMapList[3].GamepadButton = Buttons.None;
            _InputMapList[3].KeyboardButton = Keys.S;
            _InputMapList[3].MouseButton = MouseButtons.None;
            
            _InputMapList[4].Input = EInput.ButtonAction;
            _InputMapList[4].GamepadButton = Buttons.X;
            _InputMapList[4].KeyboardButton = Keys.E;
            _InputMapList[4].MouseButton = MouseButtons.None;
            
            _InputMapList[5].Input = EInput.ButtonFire;
            _InputMapList[5].GamepadButton = Buttons.RightTrigger;
            _InputMapList[5].KeyboardButton = Keys.None;
            _InputMapList[5].MouseButton = MouseButtons.Left;
            
            _InputMapList[6].Input = EInput.ButtonJump;
            _InputMapList[6].GamepadButton = Buttons.A;
            _InputMapList[6].KeyboardButton = Keys.Space;
            _InputMapList[6].MouseButton = MouseButtons.None;
            
            _InputMapList[7].Input = EInput.ButtonShield;
            _InputMapList[7].GamepadButton = Buttons.LeftTrigger;
            _InputMapList[7].KeyboardButton = Keys.None;
            _InputMapList[7].MouseButton = MouseButtons.Right;
            
            _InputMapList[8].Input = EInput.ButtonWeaponSwitch;
            _InputMapList[8].GamepadButton = Buttons.Y;
            _InputMapList[8].KeyboardButton = Keys.Tab;
            _InputMapList[8].MouseButton = MouseButtons.None;
            
            _InputMapList[9].Input = EInput.ButtonGrenade;
            _InputMapList[9].GamepadButton = Buttons.RightShoulder;
            _InputMapList[9].KeyboardButton = Keys.F;
            _InputMapList[9].MouseButton = MouseButtons.None;
            
            // Rows 10 and 11 both feed ButtonCloak, so B, C, Left Shoulder and the middle mouse
            // button all trigger it.
            _InputMapList[10].Input = EInput.ButtonCloak;
            _InputMapList[10].GamepadButton = Buttons.B;
            _InputMapList[10].KeyboardButton = Keys.C;
            _InputMapList[10].MouseButton = MouseButtons.None;
            
            _InputMapList[11].Input = EInput.ButtonCloak;
            _InputMapList[11].GamepadButton = Buttons.LeftShoulder;
            _InputMapList[11].KeyboardButton = Keys.None;
            _InputMapList[11].MouseButton = MouseButtons.Middle;
            
            _InputMapList[12].Input = EInput.ButtonMap;
            _InputMapList[12].GamepadButton = Buttons.Back;
            _InputMapList[12].KeyboardButton = Keys.M;
            _InputMapList[12].MouseButton = MouseButtons.None;
            
            // Update reports Buttons.LeftThumbstickDown as held when the left stick is clicked,
            // not when it is tilted. Q is also read as PanDown in Update, so pressing it fires
            // both inputs.
            _InputMapList[13].Input = EInput.ButtonPing;
            _InputMapList[13].GamepadButton = Buttons.LeftThumbstickDown;
            _InputMapList[13].KeyboardButton = Keys.Q;
            _InputMapList[13].MouseButton = MouseButtons.None;
        }

        /// <summary>
        /// Call once per frame before any GetInput query. Press and release detection depends on
        /// exactly one state shift per frame, and the auto-repeat timers count calls as 1/60 s
        /// each.
        /// </summary>
        public void Update()
        {
            // Cleared each call so MouseMoved reflects only this Update.
            _MouseMoved = false;
            
            // Save previous input state
            for (int i = 0; i < _InputStateCurrent.Length; i++)
            {
                _InputStatePrevious[i] = _InputStateCurrent[i];
                // Clearing runs before the Globals.Active early return. While that flag is false,
                // held inputs read as released on the first such call and as up after that. Mouse,
                // wheel and aim values keep their last readings.
                _InputStateCurrent[i] = false;
            }

            // Cannot check input while a dialog box is up
            if (!Globals.Active) return;
            
            // Check control input
            KeyboardState ks = Keyboard.GetState();
            // Mouse state is read here, but the cursor position is only compared after all button
            // processing, near the end of Update.
            MouseState ms = Mouse.GetState();
            // Independent-axes dead zone applies to the left stick used for movement and menus.
            // All button and trigger reads come from this state too.
            GamePadState gs = GamePad.GetState(PlayerIndex.One,GamePadDeadZone.IndependentAxes); // Use control stick dead zone
            // The circular dead zone state is used only for the right stick aim and for taking aim
            // priority back.
            GamePadState gs2 = GamePad.GetState(PlayerIndex.One,GamePadDeadZone.Circular); // Use right control stick

            // The Last fields are copied before the new reading replaces the current one; swapping
            // these pairs would make both fields equal and break the edge queries.
            MouseLMBLast = MouseLMB;
            MouseLMB = ms.LeftButton==ButtonState.Pressed;
            MouseRMBLast = MouseRMB;
            MouseRMB = ms.RightButton==ButtonState.Pressed;
            MouseMMBLast = MouseMMB;
            MouseMMB = ms.MiddleButton==ButtonState.Pressed;
            // Raising the raw value by one notch of 120 gives -1. Integer division drops partial
            // notches, and _MouseWheelCurrent is updated anyway, so a move of 60 is lost rather
            // than carried over.
            MouseWheel = (_MouseWheelCurrent - ms.ScrollWheelValue) / 120;
            _MouseWheelCurrent = ms.ScrollWheelValue;

            // Several rows can share one input and one row can be triggered by several devices;
            // every match only ever sets flags to true, so they combine as OR.
            for(int i=0; i<_InputMapList.Length; i++)
            {
                SInputMap IM = _InputMapList[i];
                if(IM.KeyboardButton!=Keys.None && ks.IsKeyDown(IM.KeyboardButton))
                {
                    _InputStateCurrent[(int)IM.Input] = true;

                    // Written again for each mapped key found down, so the last key processed
                    // decides the value. Without Shift any mapped key, even Jump, sets Running.
                    _InputStateCurrent[(int)EInput.Running] = !ks.IsKeyDown(Keys.LeftShift); // Require shift key

                    // Movement keys also drive the matching menu direction, so WASD navigates
                    // menus as well as moving.
                    if(IM.Input == EInput.MoveLeft)
                    {
                        _KeyboardHasInputPriority = true;
                        _InputStateCurrent[(int)EInput.MenuLeft] = true;
                    }
                    else if(IM.Input == EInput.MoveRight)
                    {
                        _KeyboardHasInputPriority = true;
                        _InputStateCurrent[(int)EInput.MenuRight] = true;
                    }
                    else if(IM.Input == EInput.MoveUp)
                    {
                        _KeyboardHasInputPriority = true;
                        _InputStateCurrent[(int)EInput.MenuUp] = true;
                    }
                    else if(IM.Input == EInput.MoveDown)
                    {
                        _KeyboardHasInputPriority = true;
                        _InputStateCurrent[(int)EInput.MenuDown] = true;
                    }
                }
                
                // Only the device button named in the row is checked, and a mouse press counts as
                // keyboard-side input for priority.
                if(IM.MouseButton != MouseButtons.None)
                {
                    if(ms.LeftButton==ButtonState.Pressed && IM.MouseButton==MouseButtons.Left)
                    {
                        _KeyboardHasInputPriority = true;
                        _InputStateCurrent[(int)IM.Input] = true;
                    }
                    else if(ms.RightButton==ButtonState.Pressed && IM.MouseButton==MouseButtons.Right)
                    {
                        _KeyboardHasInputPriority = true;
                        _InputStateCurrent[(int)IM.Input] = true;
                    }
                    else if(ms.MiddleButton==ButtonState.Pressed && IM.MouseButton==MouseButtons.Middle)
                    {
                        _KeyboardHasInputPriority = true;
                        _InputStateCurrent[(int)IM.Input] = true;
                    }
                }
                
                // The else-if chain matches at most one branch per row. Each row holds one gamepad
                // button, so at most one condition can match anyway.
                if(gs.Buttons.A==ButtonState.Pressed && IM.GamepadButton==Buttons.A)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.B==ButtonState.Pressed && IM.GamepadButton==Buttons.B)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.X==ButtonState.Pressed && IM.GamepadButton==Buttons.X)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.Y==ButtonState.Pressed && IM.GamepadButton==Buttons.Y)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.Back==ButtonState.Pressed && IM.GamepadButton==Buttons.Back)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.LeftShoulder==ButtonState.Pressed && IM.GamepadButton==Buttons.LeftShoulder)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.LeftStick==ButtonState.Pressed && IM.GamepadButton==Buttons.LeftStick)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.RightShoulder==ButtonState.Pressed && IM.GamepadButton==Buttons.RightShoulder)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.RightStick==ButtonState.Pressed && IM.GamepadButton==Buttons.RightStick)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Triggers.Left>.33f && IM.GamepadButton==Buttons.LeftTrigger)
                {
                    // Triggers count as pressed only past 0.33 for mapped actions; the pan checks
                    // further down use any value above zero.
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Triggers.Right>.33f && IM.GamepadButton==Buttons.RightTrigger)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.LeftShoulder==ButtonState.Pressed && IM.GamepadButton==Buttons.LeftShoulder)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.Back==ButtonState.Pressed && IM.GamepadButton==Buttons.Back)
                {
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
                else if(gs.Buttons.LeftStick==ButtonState.Pressed && IM.GamepadButton==Buttons.LeftThumbstickDown)
                {
                    // A row bound to LeftThumbstickDown fires on a left stick click, as the
                    // default ButtonPing row does.
                    _KeyboardHasInputPriority = false;
                    _InputStateCurrent[(int)IM.Input] = true;
                }
            }

            // Arrows are always reserved for directional input
            if(gs.DPad.Left==ButtonState.Pressed)
            {
                // The D-pad never drives movement. Left and right quick-use items and drive menu
                // navigation only.
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.QuickUseHealth] = true;
                _InputStateCurrent[(int)EInput.MenuLeft] = true;
            }
            // Any left-stick X past the dead zone moves. Beyond 0.33 it also sets Running and the
            // menu direction: X = -0.2 moves left at the slower state, and X = -0.5 runs and
            // navigates left.
            if(gs.ThumbSticks.Left.X<0)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MoveLeft] = true;
                
                if(gs.ThumbSticks.Left.X < -.33)
                {
                    _InputStateCurrent[(int)EInput.Running] = true;
                    _InputStateCurrent[(int)EInput.MenuLeft] = true;
                }
            }
            
            if(gs.DPad.Right==ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.QuickUseShield] = true;
                _InputStateCurrent[(int)EInput.MenuRight] = true;
            }
            if(gs.ThumbSticks.Left.X>0)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MoveRight] = true;

                if(gs.ThumbSticks.Left.X > .33)
                {
                    _InputStateCurrent[(int)EInput.Running] = true;
                    _InputStateCurrent[(int)EInput.MenuRight] = true;
                }
            }
            
            if(gs.DPad.Up==ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuUp] = true;
            }
            // Stick Y is positive when pushed up. Any upward push sets MoveUp, and past 0.33 it
            // also sets MenuUp.
            if(gs.ThumbSticks.Left.Y>0)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MoveUp] = true;
                if(gs.ThumbSticks.Left.Y > .33)
                {
                    _InputStateCurrent[(int)EInput.MenuUp] = true;
                }
            }
            
            if(gs.DPad.Down==ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuDown] = true;
            }
            // MoveDown needs more tilt than MenuDown. Y = -0.5 navigates a menu down but does not
            // set MoveDown, while Y = -0.7 sets both.
            if(gs.ThumbSticks.Left.Y<-.66f)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MoveDown] = true;
            }
            if(gs.ThumbSticks.Left.Y<-.33f)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuDown] = true;
            }

            // A right stick click sets ToggleLevelAim regardless of any map row that uses
            // Buttons.RightStick.
            if (gs.Buttons.RightStick == ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.ToggleLevelAim] = true;
            }

            if(gs.Buttons.Start==ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.ButtonMenu] = true;
            }

            // Back and B both mean MenuBack in menus, independent of their gameplay map rows.
            if (gs.Buttons.Back == ButtonState.Pressed || gs.Buttons.B == ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuBack] = true;
            }

            if (gs.Buttons.A == ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuSelect] = true;
            }

            if (gs.Buttons.Y == ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuExit] = true;
            }

            if(gs.Buttons.LeftShoulder==ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuTabLeft] = true;
            }

            if(gs.Buttons.RightShoulder==ButtonState.Pressed)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.MenuTabRight] = true;
            }

            // Any trigger travel pans. A right trigger at 0.2 sets PanUp but does not fire,
            // because the mapped Fire check needs more than 0.33.
            if (gs.Triggers.Left > 0)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.PanDown] = true;
            }
            if (gs.Triggers.Right > 0)
            {
                _KeyboardHasInputPriority = false;
                _InputStateCurrent[(int)EInput.PanUp] = true;
            }

            // OK, now intercept keyboard input
            if (ks.IsKeyDown(Keys.Space) || ks.IsKeyDown(Keys.Enter))
            {
                // These fixed keys are read after every gamepad check, so the keyboard takes input
                // priority whenever one of them is held in the same frame.
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.MenuSelect] = true;
            }

            // Escape raises both the pause-menu input and MenuBack in the same frame.
            if (ks.IsKeyDown(Keys.Escape))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.ButtonMenu] = true;
                _InputStateCurrent[(int)EInput.MenuBack] = true;
            }

            if (ks.IsKeyDown(Keys.Left))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.MenuLeft] = true;
            }

            if (ks.IsKeyDown(Keys.Right))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.MenuRight] = true;
            }

            if (ks.IsKeyDown(Keys.Up))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.MenuUp] = true;
            }

            if (ks.IsKeyDown(Keys.Down))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.MenuDown] = true;
            }

            // Keys.Back is the Backspace key, mapped to MenuExit just as the Y button is.
            if (ks.IsKeyDown(Keys.Back))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.MenuExit] = true;
            }

            // The number keys 1 to 6 select weapons 0 to 5; these are not part of the rebindable
            // map.
            if (ks.IsKeyDown(Keys.D1))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.WeaponSelect0] = true;
            }

            if (ks.IsKeyDown(Keys.D2))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.WeaponSelect1] = true;
            }

            if (ks.IsKeyDown(Keys.D3))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.WeaponSelect2] = true;
            }

            if (ks.IsKeyDown(Keys.D4))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.WeaponSelect3] = true;
            }

            if (ks.IsKeyDown(Keys.D5))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.WeaponSelect4] = true;
            }

            if (ks.IsKeyDown(Keys.D6))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.WeaponSelect5] = true;
            }
            
            if (ks.IsKeyDown(Keys.T))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.QuickUseHealth] = true;
            }
            if (ks.IsKeyDown(Keys.G))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.QuickUseShield] = true;
            }
            
            // Q is also the default ButtonPing key, so with defaults one press raises both PanDown
            // and ButtonPing.
            if(ks.IsKeyDown(Keys.Q))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.PanDown] = true;
            }
            if(ks.IsKeyDown(Keys.Z))
            {
                _KeyboardHasInputPriority = true;
                _InputStateCurrent[(int)EInput.PanUp] = true;
            }

            #region SetRepeatingMenuInput
            /*
             * These auto-repeating menu input states are provided to allow scrolling through menu options by simply
             * holding down directional input vs just tapping. The intent is that menu options under _AutoRepeatThreshold
             * will stay selected, after _AutoRepeatThreshold the input state for that control will be faked for one frame,
             * then it's removed.
             */
            if (_InputStateCurrent[(int)EInput.MenuUp])
            {
                // Trace of a held direction: the first frame reports pressed normally. The timer
                // passes 0.25 after about 15 or 16 calls and drops back by 0.1. Clearing the
                // previous flag makes GetInputPressed true once more. After that, about every 6
                // calls (0.1 s) produces another repeat.
                _AutoRepeatTime_MenuUp += 0.016666668f;
                if (_AutoRepeatTime_MenuUp > _AutoRepeatThreshold)
                {
                    _AutoRepeatTime_MenuUp -= _AutoRepeatPeriod;
                    _InputStatePrevious[(int)EInput.MenuUp] = false;
                }
            }
            else
            {
                // Releasing resets the timer, so the next hold waits the full threshold before
                // repeating again.
                _AutoRepeatTime_MenuUp = 0f;
            }

            if (_InputStateCurrent[(int)EInput.MenuDown])
            {
                _AutoRepeatTime_MenuDown += 0.016666668f;
                if (_AutoRepeatTime_MenuDown > _AutoRepeatThreshold)
                {
                    _AutoRepeatTime_MenuDown -= _AutoRepeatPeriod;
                    _InputStatePrevious[(int)EInput.MenuDown] = false;
                }
            }
            else
            {
                _AutoRepeatTime_MenuDown = 0f;
            }

            if (_InputStateCurrent[(int)EInput.MenuLeft])
            {
                _AutoRepeatTime_MenuLeft += 0.016666668f;
                if (_AutoRepeatTime_MenuLeft > _AutoRepeatThreshold)
                {
                    _AutoRepeatTime_MenuLeft -= _AutoRepeatPeriod;
                    _InputStatePrevious[(int)EInput.MenuLeft] = false;
                }
            }
            else
            {
                _AutoRepeatTime_MenuLeft = 0f;
            }

            if (_InputStateCurrent[(int)EInput.MenuRight])
            {
                _AutoRepeatTime_MenuRight += 0.016666668f;
                if (_AutoRepeatTime_MenuRight > _AutoRepeatThreshold)
                {
                    _AutoRepeatTime_MenuRight -= _AutoRepeatPeriod;
                    _InputStatePrevious[(int)EInput.MenuRight] = false;
                }
            }
            else
            {
                _AutoRepeatTime_MenuRight = 0f;
            }
            #endregion

            // Saved before the new position is written so MouseDelta covers exactly this Update.
            _MousePositionLast = _MousePosition;
            if (_MousePosition.X != ms.X || _MousePosition.Y != ms.Y)
            {
                // On the first call the cursor moves from the zero start position to its real
                // spot. That call sets MouseMoved but does not take aim priority.
                if (!_FirstUpdate) _MouseHasAimPriority = true;
                _MousePosition.X = ms.X;
                _MousePosition.Y = ms.Y;
                _MouseMoved = true;
            }

            if (!_MouseHasAimPriority) // Right thumbstick aim
            {
                AimVector = Vector2.Zero;
                // The assignment of Vector2.Zero on the line above is replaced at once by the
                // stick reading.
                AimVector = gs2.ThumbSticks.Right;
                if (!InvertYAxis)
                {
                    // The stick's Y is negated by default, turning stick-up into the negative Y
                    // direction used on screen; InvertYAxis keeps the raw sign.
                    AimVector.Y = -AimVector.Y;
                }
                if (AimVector != Vector2.Zero)
                {
                    // Normalizing a zero vector would divide by zero, so a centred stick leaves
                    // AimVector at zero.
                    AimVector.Normalize();
                }
            }

            // Moving the right thumbstick takes aim priority back from the mouse
            if (gs2.ThumbSticks.Right != Vector2.Zero)
            {
                // This runs after AimVector was computed, so on the first frame the stick takes
                // priority back, AimVector still holds the mouse-era value. The stick direction
                // only appears on the next Update.
                _MouseHasAimPriority = false;
            }

            // Cleared at the end so the whole first call, including the cursor check, sees it as
            // true.
            _FirstUpdate = false;
        }
        
        /// <summary>
        /// Allocates a fresh 14-row array before SetInputMap. This also discards any loaded map of
        /// another length, so the defaults can be written safely.
        /// </summary>
        public void ResetDefaults()
        {
            _InputMapList = new SInputMap[14];
            SetInputMap();
        }
        
    #region GetInput
        /// <summary>
        /// True only for the Update in which the input became active, or on an auto-repeat frame
        /// for the menu directions. Input must be a defined EInput value or the array index throws.
        /// </summary>
        public bool GetInputPressed(EInput Input)
        {
            return _InputStateCurrent[(int)Input] && !_InputStatePrevious[(int)Input];
        }
        
        /// <summary>
        /// True for every Update in which any device drives the input.
        /// </summary>
        public bool GetInputHeld(EInput Input)
        {
            return _InputStateCurrent[(int)Input];
        }
        
        /// <summary>
        /// True only for the Update after the input was last active. This includes the call where
        /// Globals.Active turns false while the input was held.
        /// </summary>
        public bool GetInputReleased(EInput Input)
        {
            return !_InputStateCurrent[(int)Input] && _InputStatePrevious[(int)Input];
        }
    #endregion

    #region Remapping
        /// <summary>
        /// Reads the keyboard directly rather than the state from Update, so it can be polled from
        /// a rebinding screen. It binds the first key in the pressed-keys array and returns whether
        /// a binding was made.
        /// </summary>
        public bool RemapKeyboard(int InputMapIndex)
        {
            bool Remapped = false;
            KeyboardState ks = Keyboard.GetState();
            if (ks.GetPressedKeys().Length > 0)
            {
                // Only the first entry is used when several keys are down.
                Keys KeyPressed = ks.GetPressedKeys()[0];
                if (KeyPressed != Keys.None)
                {
                    MapControlToInput(InputMapIndex, Buttons.None, KeyPressed, MouseButtons.None);
                    Remapped = true;
                }
            }
            return Remapped;
        }

        /// <summary>
        /// Left takes precedence over Right, and Right over Middle, when more than one button is
        /// down. It returns false only when none of the three is pressed.
        /// </summary>
        public bool RemapMouse(int InputMapIndex)
        {
            bool Remapped = true;
            MouseState ms = Mouse.GetState();

            if (ms.LeftButton == ButtonState.Pressed)
            {
                MapControlToInput(InputMapIndex, Buttons.None, Keys.None, MouseButtons.Left);
            }
            else if (ms.RightButton == ButtonState.Pressed)
                MapControlToInput(InputMapIndex, Buttons.None, Keys.None, MouseButtons.Right);

            else if (ms.MiddleButton == ButtonState.Pressed)
                MapControlToInput(InputMapIndex, Buttons.None, Keys.None, MouseButtons.Middle);
            else
                Remapped = false;

            return Remapped;
        }
        
        public void SaveControlMapFile()
        {
            // The file is rewritten as a list whose count comes first. Each row is stored as four
            // numeric properties holding the enum values, so the file stays valid only while the
            // EInput, Buttons, Keys and MouseButtons numbering is unchanged.
            Stream fileStream = Globals.SaveManager.OpenUserFileForSave("ControlMap.prop");

            Data.CPropertyStream PS = new Data.CPropertyStream(fileStream);
            PS.Save_List("InputMapList", _InputMapList.Length);

            for (int i = 0; i < _InputMapList.Length; i++)
            {
                PS.Save_UInt32("Input", (uint)_InputMapList[i].Input);
                PS.Save_UInt32("GamepadButton", (uint)_InputMapList[i].GamepadButton);
                PS.Save_UInt32("KeyboardButton", (uint)_InputMapList[i].KeyboardButton);
                PS.Save_UInt32("MouseButton", (uint)_InputMapList[i].MouseButton);
                // Closes the group for one row; the loader's inner read loop depends on this
                // boundary to know where a row ends.
                PS.Save_Done();
            }

            // Closes the outer list written by Save_List.
            PS.Save_Done();
            fileStream.Close();
        }

        /// <summary>
        /// Replaces the live map with the rows stored in the file. When no file can be opened, it
        /// writes the current map out and keeps it.
        /// </summary>
        public void LoadControlMapFile()
        {
            Stream fileStream = Globals.SaveManager.OpenUserFileForLoad("ControlMap.prop");
            if (fileStream == null)
            {
                // A missing file leaves the map untouched, normally the defaults, and creates the
                // file so the next load finds it.
                SaveControlMapFile();
                return;
            }

            Data.CPropertyStream PS = new Data.CPropertyStream(fileStream);
            List<SInputMap> tempInputMapList = new List<SInputMap>();

            // Properties other than InputMapList are skipped, so the map stays empty if the file
            // lacks that list.
            while (PS.Load())
            {
                if (PS.Check("InputMapList", Data.PropertyType.List))
                {
                    PS.HandleListBegin();
                    uint Count = PS.GetListCount();
                    // Reads as many rows as the stored count, so the resulting map can have any
                    // length, not only 14.
                    for (uint i = 0; i < Count; i++)
                    {
                        SInputMap MPItem = new SInputMap();

                        // Load item members
                        while (PS.Load())
                        {
                            // Properties arrive by name, so their order within a row does not
                            // matter. Unknown names are ignored, and a missing property leaves
                            // that field at its default value.
                            if (PS.Check("Input", Data.PropertyType.UInt32)) MPItem.Input = (EInput)PS.Value_UInt32;
                            else if (PS.Check("GamepadButton", Data.PropertyType.UInt32)) MPItem.GamepadButton = (Buttons)PS.Value_UInt32;
                            else if (PS.Check("KeyboardButton", Data.PropertyType.UInt32)) MPItem.KeyboardButton = (Keys)PS.Value_UInt32;
                            else if (PS.Check("MouseButton", Data.PropertyType.UInt32)) MPItem.MouseButton = (MouseButtons)PS.Value_UInt32;
                        }

                        tempInputMapList.Add(MPItem);
                    }
                    PS.HandleListEnd();
                }
            }
            // The array is replaced even when the file held no rows, leaving an empty map that
            // Update scans without matching anything.
            _InputMapList = tempInputMapList.ToArray();
            fileStream.Close();
        }
    #endregion
    }
}
