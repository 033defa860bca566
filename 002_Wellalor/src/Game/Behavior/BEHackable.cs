/*
 * Turns its game object into a hack point. While the living player's collision box overlaps the
 * object, a prompt fades in, and pressing the action button opens a hacking puzzle through the
 * scene's PlayState, passing this behavior along. Start collects the object's success and failure
 * script triggers. UnlockConsole runs the success script and marks the point hacked, and FailHack
 * runs the failure script. Once unlocked, or while Hackable is false, the prompt is hidden and no
 * puzzle opens. The tuning values and the two flags are persisted.
 */
using System;
using Microsoft.Xna.Framework;

using Wellalor.Graphics;
using Wellalor.Data;
using Wellalor.Manager;

namespace Wellalor.Game.Behavior
{
    public class BEHackable : IBehavior
    {
        public static readonly string TypeCode = "BEHackable";
        public override string GetInstanceTypeCode() { return TypeCode; }

        [System.ComponentModel.Description("Determines the difficulty of a hcakable door")]
        public int HackDifficulty
        {
            get { return _HackDifficulty; }
            set { _HackDifficulty = value; }
        }

        /// <summary>
        /// Passed to the hacking puzzle as its difficulty.
        /// </summary>
        private int _HackDifficulty = 1;

        public int NumberOfGuards
        {
            get { return _NumberOfGuards; }
            set { _NumberOfGuards = value; }
        }

        private int _NumberOfGuards = 0;

        private string _GuardType;

        public string GuardType
        {
            get { return _GuardType; }
            set { _GuardType = value; }
        }

        private bool _Hackable = true;
        public bool Hackable
        {
            get { return _Hackable; }
            set { _Hackable = value; }
        }

        private string _ScriptTrigger;
        public string ScriptTrigger
        {
            get { return _ScriptTrigger; }
            set { _ScriptTrigger = value; }
        }

        private string _MiscText;
        public string MiscText
        {
            get { return _MiscText; }
            set { _MiscText = value; }
        }

        private int _EnemySpawnLimit = 5;
        [System.ComponentModel.Description("Enemy spawn limit for hacking.")]
        public int EnemySpawnLimit
        {
            get { return _EnemySpawnLimit; }
            set { _EnemySpawnLimit = value; }
        }

        /// <summary>
        /// Attempts remaining: 0 blocks new puzzles and turns the prompt into Locked Out, while any
        /// nonzero value, negative included, allows one.
        /// </summary>
        private int _HackAttemptLimit = 3;
        public int HackAttemptLimit
        {
            get { return _HackAttemptLimit; }
            set { _HackAttemptLimit = value; }
        }

        /// <summary>
        /// Prompt fade level from 0 to 1, raised while the player overlaps and lowered otherwise.
        /// </summary>
        private float _Opacity = 0f;

        private bool _Hacked = false;
        public bool Hacked
        {
            get { return _Hacked; }
        }

        /// <summary>
        /// Filled by Start from the object's BEScriptTrigger behaviors: the OnHackSuccessful and
        /// OnHackFailure triggers.
        /// </summary>
        private BEScriptTrigger _AttachedScript;
        private BEScriptTrigger _FailScript;

        public BEHackable(CGameObject GameObject)
            : base(GameObject)
        {

        }

        public override void Start()
        {
            IBehavior[] ScriptTriggerBehaviors = _GameObject.FindBehaviors(Wellalor.Game.Behavior.BEScriptTrigger.TypeCode);
            // If several triggers share the same trigger type, the last one found is kept.
            foreach (IBehavior Behavior in ScriptTriggerBehaviors)
            {
                Wellalor.Game.Behavior.BEScriptTrigger ScriptTrigger = (Wellalor.Game.Behavior.BEScriptTrigger)Behavior;

                if (ScriptTrigger != null)
                {
                    if (ScriptTrigger.Trigger == BEScriptTrigger.ETrigger.OnHackSuccessful)
                    {
                        _AttachedScript = ScriptTrigger;
                    }
                    else if (ScriptTrigger.Trigger == BEScriptTrigger.ETrigger.OnHackFailure)
                    {
                        _FailScript = ScriptTrigger;
                    }
                    

                }
            }

            // default to this
            if (_GameObject.Name == "") _GameObject.Name = "HackPoint";
        }

        public override void Update(GameTime gameTime)
        {
			// No interaction while the player's health is at or below zero, or once this point has
			// been hacked.
			if(Globals.PlayerState.Health <= 0)
				return;
            if (Hacked) return;

            Rectangle rectUser = Globals.PlayerGameObject.CollisionBoxWorld;
            Rectangle rect = GameObject.CollisionBoxWorld;

            // The inequalities are strict, so boxes that only touch at an edge do not count as
            // overlapping.
            if (rectUser.Right > rect.Left && rectUser.Left < rect.Right && rectUser.Bottom > rect.Top && rectUser.Top < rect.Bottom)
            {
                // At a rate of 10 per second, the prompt fades fully in or out in 0.1 s.
                _Opacity = MathHelper.Saturate(_Opacity + (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);

                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction)
                    && _HackAttemptLimit != 0)
                {
                    // When _Hackable is false, the press does nothing.
                    if (_Hackable) _GameObject.Scene.PlayState.CreateNewHackingPuzzle(_HackDifficulty, this, _MiscText);
                }
            }
            else
            {
                _Opacity = MathHelper.Saturate(_Opacity - (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);
            }
        }

        /// <summary>
        /// Any call clears _Hackable, which hides the prompt and blocks further puzzles. Only
        /// Selection 0 with a success script marks the point hacked and runs that script, and the
        /// result is false on every path.
        /// </summary>
        public bool UnlockConsole(int Selection)
        {
            _Hackable = false;

            if (Selection == 0)
            {
                if (_AttachedScript != null)
                {
                    _Hacked = true;
                    _AttachedScript.Execute();
                }
            }
            else
            {

            }

            return false;
        }

        public void FailHack()
        {
            // Runs the failure script if Start found one, without changing attempts or
            // hackability.
            if (_FailScript != null)
            {
                _FailScript.Execute();
            }
        }

        public override void Draw()
        {
            // Hidden once _Hackable is cleared, even while the player still overlaps.
            if (_Opacity > 0 && _Hackable)
            {
                DrawPrompt(_GameObject, _Opacity, _HackAttemptLimit);
            }
        }

        /// <summary>
        /// The "Hack" prompt over a hackable object, or "Locked Out" once no attempts are left.
        /// BEModConsole shows the same prompt.
        /// </summary>
        public static void DrawPrompt(CGameObject HackedObject, float Opacity, int HackAttemptLimit)
        {
            Vector2 PulledPosition = HackedObject.CenterWorld;
            // The prompt rises into place as it fades in: at opacity 0.5 it sits 5 units below the
            // center, and at 1 it sits on it.
            PulledPosition.Y += 10 * (1f - Opacity);

            Color Tint = Color.White * Opacity;

            if (HackAttemptLimit != 0)
            {
                Vector2 StringMeasurement = Globals.FontBoldOutline.MeasureString("Hack");
                // An origin at half the measured size centers the text on the position.
                SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, "Hack", PulledPosition, Tint,
                                 0f, StringMeasurement * 0.5f, 1f, 0f);

                // The action-button icon sits 50 units below the text, at scale 0.4.
                PulledPosition.Y += 50;
                SceneDrawer.AddInput(EBlendMode.Hud, CControlManager.EInput.ButtonAction, PulledPosition, 0f, 0.4f, Tint);
            }
            else
            {
                Tint = Color.Gray * Opacity;
                Vector2 StringMeasurement = Globals.FontBoldOutline.MeasureString("Locked Out");
                SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, "Locked Out", PulledPosition, Tint,
                                 0f, StringMeasurement * 0.5f, 1f, 0f);
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("HackDiff", _HackDifficulty);
            PropertyStream.Save_SInt32("NumberOfGuards", _NumberOfGuards);
            PropertyStream.Save_String("GuardType", _GuardType);
            // Hackable is stored as UInt32 and Hacked as SInt32, and Load checks those exact
            // types, so changing the type on only one side stops the value from loading.
            PropertyStream.Save_UInt32("Hackable", (uint)(_Hackable ? 1 : 0));
            PropertyStream.Save_SInt32("Hacked", (_Hacked ? 1 : 0));
            PropertyStream.Save_String("MiscText", _MiscText);
            PropertyStream.Save_SInt32("EnemySpawnLimit", _EnemySpawnLimit);
            PropertyStream.Save_SInt32("HackAttemptLimit", _HackAttemptLimit);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                // Any nonzero stored flag reads as true; ScriptTrigger and _Opacity are not saved
                // and keep their current values.
                if (PropertyStream.Check("HackDiff", PropertyType.SInt32)) _HackDifficulty = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("NumberOfGuards", PropertyType.SInt32))
                    _NumberOfGuards = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("GuardType", PropertyType.String))
                    _GuardType = PropertyStream.Value_String;
                else if (PropertyStream.Check("Hackable", PropertyType.UInt32)) _Hackable = (PropertyStream.Value_UInt32 == 0) ? false : true;
                else if (PropertyStream.Check("Hacked", PropertyType.SInt32)) _Hacked = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("MiscText", PropertyType.String)) _MiscText = PropertyStream.Value_String;
                else if (PropertyStream.Check("EnemySpawnLimit", PropertyType.SInt32)) _EnemySpawnLimit = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("HackAttemptLimit", PropertyType.SInt32)) _HackAttemptLimit = PropertyStream.Value_SInt32;
                
            }
        }
    }
}
