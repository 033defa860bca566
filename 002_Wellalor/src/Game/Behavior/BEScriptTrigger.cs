/*
 * Runs a C2Script attached to a game object when a chosen condition occurs. The conditions are
 * player overlap, an action-button press nearby, the same press after a successful hack, a
 * collision with a named object, the player standing on its platform, or the scene finishing
 * playback. Update checks the condition, counts activations against ActivationCountMax and
 * advances the running script each frame, and OnCollide only raises a flag for the next Update.
 * Setting ScriptSource loads and binds the script, which is why Load reassigns it through the
 * property. Draw shows a fading prompt for the button-press triggers.
 */
using System;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Game.Script;
using Wellalor.Graphics;
using Wellalor.Manager;
using Wellalor.State;
using System.ComponentModel;
using Microsoft.Xna.Framework.Audio;

namespace Wellalor.Game.Behavior
{
    public class BEScriptTrigger : IBehavior
    {
        /// <summary>
        /// Values are saved as integers, so the numbering must stay fixed. This class's Update and
        /// OnCollide act only on OnPlayerTouch, OnPlayerActivate, OnHackSuccessful, OnCollision,
        /// StandingOnPlatform and OnFinishPlayback.
        /// </summary>
        public enum ETrigger : int
        {
            OnRoomStart = 0,
            OnPlayerTouch = 1,
            OnPlayerActivate = 2,
            OnCollision = 3,
            OnDeath = 4,
            OnRoomEnd = 5,
            OnHackSuccessful = 6,
            StandingOnPlatform = 7,
            OnFinishPlayback = 8,
            OnHackFailure = 9,
            None = 10,
        }

        public static readonly string TypeCode = "BEScriptTrigger";
        
        ETrigger _Trigger = ETrigger.OnPlayerTouch;

        int _ActivationCount = 0;
        /// <summary>
        /// A negative maximum means unlimited and zero blocks every activation path; a maximum of 2
        /// allows activations at counts 0 and 1 only.
        /// </summary>
        int _ActivationCountMax = -1;

        string _ScriptSource = "";
        string _TriggerObjectName = "";

        string _ActivateSFX = "";
        SoundEffect ActivateSound;

        /// <summary>
        /// Null until ScriptSource is assigned; without a script CanActivate is false, so no Update
        /// or collision trigger fires.
        /// </summary>
        C2Script _Script;

        /// <summary>
        /// Set by OnCollide and consumed by the next Update, so collision-triggered scripts start
        /// from Update rather than inside the collision callback.
        /// </summary>
        bool _OnCollideActivate = false;
        bool _PlayerTouching = false;
        /// <summary>
        /// Edge flags: touch and standing triggers fire once on entry and re-arm only after the
        /// player leaves or the platform stops reporting a stand.
        /// </summary>
        bool _PlayerStanding = false;

        /// <summary>
        /// Prompt opacity from 0 to 1, changed by 10 per second, so a full fade takes 0.1 s.
        /// </summary>
        float _Opacity = 0f;

        string _ActivationText = "Activate";

        int _TextXOffset = 0;
        int _TextYOffset = 0;

        bool _DeactivateOnCompletion = false;

        bool _FadingOut = false;

        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        public BEScriptTrigger(CGameObject GameObject)
            : base(GameObject)
        {
            // Do nothing.
        }

        [Description("How this script trigger can be triggered.")]
        public ETrigger Trigger
        {
            get { return _Trigger; }
            set { _Trigger = value; }
        }
        
        /// <summary>
        /// Hidden from the property editor but still saved, so progress toward the maximum survives
        /// a save and load.
        /// </summary>
        [Browsable(false)]
        public int ActivationCount
        {
            get { return _ActivationCount; }
            set { _ActivationCount = value; }
        }

        [Description("Maximum number of times that this trigger can activate before it will stop.")]
        public int ActivationCountMax
        {
            get { return _ActivationCountMax; }
            set { _ActivationCountMax = value; }
        }

        [Description("The script to execute when this trigger is activated.")]
        public string ScriptSource
        {
            get { return _ScriptSource; }
            set 
            { 
                _ScriptSource = value;

                // Every assignment reloads the script and rebinds it to this object.
                _Script = Globals.ResourceManager.LoadScript(_ScriptSource);

                if (_Script != null)
                {
                    _Script.GameObject = _GameObject;
                }
            }
        }

        //Trigger this script when this object trigger from a collision with a particular object.
        public string TriggerObjectName
        {
            get { return _TriggerObjectName; }
            set { _TriggerObjectName = value; }
        }

        public string ActivateSFX
        {
            get { return _ActivateSFX; }
            set { _ActivateSFX = value; }
        }

        /// <summary>
        /// False while the script runs, so no trigger in Update or OnCollide can restart a script
        /// that has not finished.
        /// </summary>
        public bool CanActivate
        {
            get 
            {
                if (_Script != null)
                {
                    return !_Script.IsRunning;
                }

                return false;
            }
        }

        [Browsable(false)]
        public bool IsScriptRunning
        {
            get 
            {
                if (_Script != null)
                {
                    return _Script.IsRunning;
                }

                return false;
            }
        }

        public string ActivationText
        {
            get { return _ActivationText; }
            set { _ActivationText = value; }
        }

        public int TextXOffset
        {
            get { return _TextXOffset; }
            set { _TextXOffset = value; }
        }

        public int TextYOffset
        {
            get { return _TextYOffset; }
            set { _TextYOffset = value; }
        }

        [Browsable(false)]
        [Description("This game object will delete itself when the script finishes running.")]
        public bool DeactivateOnCompletion
        {
            get { return _DeactivateOnCompletion; }
            set { _DeactivateOnCompletion = value; }
        }

        /// <summary>
        /// Checks only the activation limit, not CanActivate, and plays no activation sound.
        /// </summary>
        public void Execute()
        {
            if (_Script != null && (_ActivationCount < _ActivationCountMax || _ActivationCountMax < 0))
            {
                _Script.Execute(_GameObject.Properties);
                _ActivationCount++;
            }
        }

        public override void Start()
        {
            // The sound path is read here, so Load must run before Start for a saved ActivateSFX
            // to load; a failed load leaves ActivateSound null, which every play site checks.
            if (_ActivateSFX != "")
            {
                try
                {
                    ActivateSound = Globals.ResourceManager.LoadSoundEffect(_ActivateSFX);
                }
                catch
                {
                    // Do nothing.
                }
            }

            base.Start();
        }

        public override void Update(GameTime gameTime)
        {
            // While the player is dead nothing runs, including the step of a script already
            // running, and the prompt opacity stays where it was.
            if (Globals.PlayerState.Health <= 0)
            {
                // Do nothing.
            }
            else
            {
                // The overlap test below uses strict inequalities, so boxes that only share an
                // edge do not count as touching.
                Rectangle ourBox = GameObject.CollisionBoxWorld;
                Rectangle playerBox = Globals.PlayerGameObject.CollisionBoxWorld;

                // Same gate as OnCollide; when it fails, the outer else fades the prompt and
                // clears the touch flag.
                if (this.CanActivate && (_ActivationCountMax < 0 || (_ActivationCountMax > 0 && _ActivationCount < _ActivationCountMax)))
                {
                    if (_Trigger == ETrigger.OnFinishPlayback)
                    {
                        
                        // The current state must be a CPlayState, since the cast result is used
                        // directly. Clearing FinishedPlayback consumes the event, so only the
                        // first such trigger updated after playback finishes sees it.
                        CPlayState playState = Globals.StateManager.State as CPlayState;

                        if (playState.Scene.FinishedPlayback)
                        {
                            if (_Script != null)
                            {
                                _Script.Execute(_GameObject.Properties);
                            
                            }
                            _ActivationCount++;
                            playState.Scene.FinishedPlayback = false;
                        }

                        
                    }

                    if (_Trigger == ETrigger.StandingOnPlatform)
                    {
                        BEPlatform platform = _GameObject.FindBehavior(BEPlatform.TypeCode) as BEPlatform;

                        if (platform != null)
                        {
                            // Fires once when the platform's PlayerStandTrigger turns true;
                            // _PlayerStanding stays set until it turns false again.
                            if (!_PlayerStanding)
                            {
                                if (platform.PlayerStandTrigger)
                                {
                                    if(ActivateSound != null)
                                        ActivateSound.Play();
                                    if (_Script != null)
                                    {
                                        _Script.Execute(_GameObject.Properties);
                                    }
                                    _ActivationCount++;
                                    _PlayerStanding = true;
                                }
                            }
                            else
                            {
                                if (!platform.PlayerStandTrigger)
                                {
                                    _PlayerStanding = false;
                                }
                            }
                        }
                    }

                    // A pending collision takes precedence, and in that frame the whole overlap
                    // branch, including the fading, is skipped.
                    if (_OnCollideActivate)
                    {
                        if (_Script != null)
                        {
                            _Script.Execute(_GameObject.Properties);
                        }
                        _ActivationCount++;
                        _OnCollideActivate = false;
                    }
                    else if (ourBox.Right > playerBox.Left && ourBox.Left < playerBox.Right && ourBox.Bottom > playerBox.Top && ourBox.Top < playerBox.Bottom)
                    {
                        // Fires only on the frame the overlap begins; the else branch below clears
                        // _PlayerTouching when the player leaves.
                        if (_Trigger == ETrigger.OnPlayerTouch && !_PlayerTouching)
                        {
                            _PlayerTouching = true;
                            _ActivationCount++;

                            if (_Script != null)
                            {
                                _Script.Execute(_GameObject.Properties);
                            }
                        }
                        else if (_Trigger == ETrigger.OnPlayerActivate)
                        {
                            _FadingOut = false;
                            // At 60 frames per second each frame adds about 0.17, so the prompt is
                            // fully shown after six frames of overlap.
                            _Opacity = MathHelper.Saturate(_Opacity + (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);

                            // The shared per-frame flag stops one press from activating several
                            // overlapping triggers; the first trigger updated in that frame takes
                            // it.
                            if (!Globals.ThePlayerActivatedSomethingThisFrame && Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction))
                            {
                                if (ActivateSound != null)
                                    ActivateSound.Play();
                                Globals.ThePlayerActivatedSomethingThisFrame = true;

                                // Hides the prompt at once; while the script runs CanActivate is
                                // false, so the outer else keeps it faded.
                                _Opacity = 0f;

                                _PlayerTouching = true;
                                _ActivationCount++;

                                if (_Script != null)
                                {
                                    _Script.Execute(_GameObject.Properties);
                                }
                            }
                        }
                        else if (_Trigger == ETrigger.OnHackSuccessful)
                        {
                            // Same prompt and press handling as OnPlayerActivate, but only once
                            // the BEHackable on this object reports Hacked, and without the
                            // activation sound.
                            BEHackable hack = GameObject.FindBehavior(BEHackable.TypeCode) as BEHackable;

                            if (hack != null && hack.Hacked)
                            {
                                _FadingOut = false;
                                _Opacity = MathHelper.Saturate(_Opacity + (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);

                                if (!Globals.ThePlayerActivatedSomethingThisFrame && Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction))
                                {
                                    Globals.ThePlayerActivatedSomethingThisFrame = true;
                                    _Opacity = 0f;

                                    _PlayerTouching = true;
                                    _ActivationCount++;

                                    if (_Script != null)
                                    {
                                        _Script.Execute(_GameObject.Properties);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Player not overlapping: fade the prompt and re-arm the touch trigger.
                        _FadingOut = true;
                        _Opacity = MathHelper.Saturate(_Opacity - (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);
                        _PlayerTouching = false;
                    }
                }
                else
                {
                    _Opacity = MathHelper.Saturate(_Opacity - (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);
                    _PlayerTouching = false;
                }

                // The script is stepped once per frame here, after any trigger this frame has
                // started it.
                if (_Script != null && _Script.IsRunning)
                {
                    _Script.Update();
                }

                // Runs after the step, so whenever the script is not running at this point,
                // including the frame it finishes, the object is deactivated.
                if (_DeactivateOnCompletion && _Script != null && !_Script.IsRunning)
                {
                    _GameObject.Active = false;
                }
            }
        }

        public override void Draw()
        {
            if (_Opacity > 0f)
            {
                Vector2 location = new Vector2(_GameObject.CenterWorld.X, _GameObject.CollisionBoxWorld.Top);

                // At full opacity the text sits 100 above the top of the collision box and slides
                // down as it fades: 75 above at opacity 0.5, 62.5 above at 0.25, before the
                // offsets.
                location.Y = location.Y + 50f * (1f - _Opacity);

                location.Y -= 100f;

                Color tint = Color.White * _Opacity;

                Vector2 dimensions = Globals.FontBoldOutline.MeasureString(_ActivationText);
                // Using half the measured size as the origin centers the text on location.
                Vector2 origin = dimensions * 0.5f;

                bool textLoc_LEFT = false;
                bool textLoc_RIGHT = false;

                location.X += TextXOffset;
                location.Y += TextYOffset;

                SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, _ActivationText, location, tint, 0f, origin, 1f, 0f);

                // The button icon is drawn 50 below the text at scale 0.4 with the same tint, so
                // both fade together.
                location.Y += 50f;
                if(textLoc_LEFT)
                    location.X -= dimensions.X / 2;
                else if(textLoc_RIGHT)
                    location.X += dimensions.X / 2;

                SceneDrawer.AddInput(EBlendMode.Hud, CControlManager.EInput.ButtonAction, location, 0f, 0.4f, tint);
            }
        }

        /// <summary>
        /// Only records the hit; the script runs on the next Update, which checks the gate again.
        /// </summary>
        public override void OnCollide(CGameObject collisionObject)
        {
            if (this.CanActivate && (_ActivationCountMax < 0 || (_ActivationCountMax > 0 && _ActivationCount < _ActivationCountMax)))
            {
                if (_Trigger == ETrigger.OnCollision)
                {
                    // An empty TriggerObjectName accepts any colliding object.
                    if (_TriggerObjectName == "" || collisionObject.Name == _TriggerObjectName)
                    {
                        _OnCollideActivate = true;
                    }
                }
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("Trigger", (int)_Trigger);
            PropertyStream.Save_SInt32("ActivationCount", _ActivationCount);
            PropertyStream.Save_SInt32("ActivationCountMax", _ActivationCountMax);
            PropertyStream.Save_String("ScriptSource", _ScriptSource);
            PropertyStream.Save_String("TriggerObjectName", _TriggerObjectName);
            PropertyStream.Save_String("ActivationText", _ActivationText);
            // Stored as 1 or 0; Load treats any nonzero value as true.
            PropertyStream.Save_SInt32("DeactivateOnCompletion", _DeactivateOnCompletion ? 1 : 0);
            PropertyStream.Save_SInt32("TextXOffset", _TextXOffset);
            PropertyStream.Save_SInt32("TextYOffset", _TextYOffset);
            PropertyStream.Save_String("ActivateSFX", _ActivateSFX);

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Cleared first, so a stream without ScriptSource leaves the path empty rather than
            // keeping an earlier one.
            _ScriptSource = "";

            while (PropertyStream.Load())
            {
                if(PropertyStream.Check("Trigger", PropertyType.SInt32)) _Trigger = (ETrigger)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ActivationCount", PropertyType.SInt32)) _ActivationCount = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ActivationCountMax", PropertyType.SInt32)) _ActivationCountMax = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ScriptSource", PropertyType.String)) _ScriptSource = PropertyStream.Value_String;
                else if (PropertyStream.Check("TriggerObjectName", PropertyType.String)) _TriggerObjectName = PropertyStream.Value_String;
                else if (PropertyStream.Check("ActivationText", PropertyType.String)) _ActivationText = PropertyStream.Value_String;
                else if (PropertyStream.Check("DeactivateOnCompletion", PropertyType.SInt32)) _DeactivateOnCompletion = !(PropertyStream.Value_SInt32 == 0);
                else if (PropertyStream.Check("TextXOffset", PropertyType.SInt32)) _TextXOffset = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("TextYOffset", PropertyType.SInt32)) _TextYOffset = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ActivateSFX", PropertyType.String)) _ActivateSFX = PropertyStream.Value_String;
            }

            // Assigning through the property loads the script and binds it to this object, which
            // writing the field inside the loop does not do.
            ScriptSource = _ScriptSource;
        }
    }
}
