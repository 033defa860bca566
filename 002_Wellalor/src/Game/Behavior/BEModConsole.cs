/*
 * Each frame, while the player is alive, tests whether the player's collision box overlaps the
 * console's and fades the prompt opacity in or out accordingly. An action press during overlap
 * asks the play state for a hacking puzzle, passing this console, its difficulty and its misc
 * text. UnlockConsole clears the hackable flag and then applies one selection. Draw shows the
 * prompt only while opacity is above zero and the console is still hackable. Save and Load keep
 * the settings and the hackable flag under fixed keys.
 */
using System;
using Microsoft.Xna.Framework;

using Wellalor.Graphics;
using Wellalor.Data;
using Wellalor.Manager;
using Wellalor.State;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A mod console: shows a prompt while the player overlaps it and starts the hacking puzzle on
    /// the action press. A successful hack offers a save point, a nano refill or intel on the
    /// rooms this room's doors lead to.
    /// </summary>
    public class BEModConsole : IBehavior
    {
        public static readonly string TypeCode = "BEModConsole";
        public override string GetInstanceTypeCode() { return TypeCode; }

        /// <summary>
        /// Handed to CreateNewHackingPuzzle and saved under the key "HackDiff".
        /// </summary>
        private int _HackDifficulty = 1;

        public int NumberOfGuards
        {
            get { return _NumberOfGuards; }
            set { _NumberOfGuards = value; }
        }

        /// <summary>
        /// This class only stores and saves the guard count; GuardType and EnemySpawnLimit are the
        /// same.
        /// </summary>
        private int _NumberOfGuards = 0;

        private string _GuardType;

        public string GuardType
        {
            get { return _GuardType; }
            set { _GuardType = value; }
        }

        /// <summary>
        /// Cleared by UnlockConsole and saved, so an unlocked console stays unlocked after loading.
        /// </summary>
        private bool _Hackable = true;

        /// <summary>
        /// Passed unchanged to the hacking puzzle; it stays null unless Load sets it.
        /// </summary>
        private string _MiscText;

        private int _EnemySpawnLimit = 5;
        [System.ComponentModel.Description("Enemy spawn limit for hacking.")]
        public int EnemySpawnLimit
        {
            get { return _EnemySpawnLimit; }
            set { _EnemySpawnLimit = value; }
        }

        /// <summary>
        /// This class never changes it; it only gates the action press and goes to DrawPrompt.
        /// </summary>
        private int _HackAttemptLimit = 3;
        public int HackAttemptLimit
        {
            get { return _HackAttemptLimit; }
            set { _HackAttemptLimit = value; }
        }

        /// <summary>
        /// Description given to the save file when selection 0 is picked.
        /// </summary>
        private string _FileDescription = "I Need a Description!";

        private string _SpawnName;

        /// <summary>
        /// Prompt fade, kept between 0 and 1.
        /// </summary>
        private float _Opacity = 0f;

        public BEModConsole(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            // Scripts find the console under this name by default.
            if (_GameObject.Name == "") _GameObject.Name = "ModConsole";
        }

        public override void Update(GameTime gameTime)
        {
            // While the player is dead, neither the fade nor the input runs, so the opacity keeps
            // its last value.
            if (Globals.PlayerState.Health <= 0)
                return;

            Rectangle rectUser = Globals.PlayerGameObject.CollisionBoxWorld;
            Rectangle rect = GameObject.CollisionBoxWorld;

            // The strict comparisons mean boxes that only share an edge do not count;
            // rectUser.Right == rect.Left gives no overlap.
            if (rectUser.Right > rect.Left && rectUser.Left < rect.Right && rectUser.Bottom > rect.Top && rectUser.Top < rect.Bottom)
            {
                // At 10 per second a full fade takes 0.1 s, about six frames at 60 fps, each
                // adding about 0.167.
                _Opacity = MathHelper.Saturate(_Opacity + (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);

                // A HackAttemptLimit of 0 locks the console out.
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction)
                    && _HackAttemptLimit != 0)
                {
                    if (_Hackable) _GameObject.Scene.PlayState.CreateNewHackingPuzzle(_HackDifficulty, this, _MiscText);
                }
            }
            else
            {
                _Opacity = MathHelper.Saturate(_Opacity - (float)gameTime.ElapsedGameTime.TotalSeconds * 10f);
            }
        }

        /// <summary>
        /// Grants the option picked after a successful hack: 0 "Save Point", 1 "Nano Supply",
        /// 2 "Intel". The console can not be hacked again afterwards.
        /// </summary>
        public void UnlockConsole(int Selection)
        {
            // Cleared before the selection is checked, so any value, even one outside 0 to 2, ends
            // hacking.
            _Hackable = false;

            if (Selection == 0)
            {
                Globals.SaveManager.SaveCurrentGameState(_FileDescription, GameObject.Scene.CurrentRoom, _SpawnName, Globals.PlayerGameObject.Location, Globals.PlayerGameObject.Velocity);

                // The save itself always happens; the message needs the current state to be a
                // CPlayState with a HUD overlay.
                CPlayState S = Globals.StateManager.State as CPlayState;
                if (S != null) if (S.HudOverlay != null) S.HudOverlay.ShowSaveMessage("Progress Logged!");
            }
            else if (Selection == 1)
            {
                Globals.PlayerState.NanoVolume = Globals.PlayerState.NanoVolumeMax;
            }
            else if (Selection == 2)
            {
                // Every room a door here leads to shows on the map.
                foreach (CGameObject SceneObject in _GameObject.Scene.GameObjectList)
                {
                    BEDoor Door = SceneObject.FindBehavior(BEDoor.TypeCode) as BEDoor;
                    // Doors with a null or empty ConnectedRoom are skipped.
                    if (Door != null && Door.ConnectedRoom != null && Door.ConnectedRoom != "")
                    {
                        // Only Invisible rooms are raised to Discovered; any other state is left
                        // as it is.
                        if (Globals.PlayerState.GetRoomExploreState(Door.ConnectedRoom) == ERoomExploreState.Invisible)
                        {
                            Globals.PlayerState.SetRoomExploreState(Door.ConnectedRoom, ERoomExploreState.Discovered);
                        }
                    }
                }
            }
        }

        public override void Draw()
        {
            // Once unlocked, the prompt stays hidden even while the player stands on the console.
            if (_Opacity > 0 && _Hackable)
            {
                BEHackable.DrawPrompt(_GameObject, _Opacity, _HackAttemptLimit);
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("HackDiff", _HackDifficulty);
            PropertyStream.Save_SInt32("NumberOfGuards", _NumberOfGuards);
            PropertyStream.Save_String("GuardType", _GuardType);
            // The flag is stored as 1 or 0, and Load treats any nonzero value as true.
            PropertyStream.Save_SInt32("Hackable", _Hackable ? 1 : 0);
            PropertyStream.Save_String("MiscText", _MiscText);
            PropertyStream.Save_SInt32("EnemySpawnLimit", _EnemySpawnLimit);
            PropertyStream.Save_SInt32("HackAttemptLimit", _HackAttemptLimit);
            PropertyStream.Save_String("FileDescription", _FileDescription);
            PropertyStream.Save_String("SpawnName", _SpawnName);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Unknown keys are skipped; fields without a key keep their current values.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("HackDiff", PropertyType.SInt32)) _HackDifficulty = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("NumberOfGuards", PropertyType.SInt32)) _NumberOfGuards = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("GuardType", PropertyType.String)) _GuardType = PropertyStream.Value_String;
                else if (PropertyStream.Check("Hackable", PropertyType.SInt32)) _Hackable = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("MiscText", PropertyType.String)) _MiscText = PropertyStream.Value_String;
                else if (PropertyStream.Check("EnemySpawnLimit", PropertyType.SInt32)) _EnemySpawnLimit = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("HackAttemptLimit", PropertyType.SInt32)) _HackAttemptLimit = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("FileDescription", PropertyType.String)) _FileDescription = PropertyStream.Value_String;
                else if (PropertyStream.Check("SpawnName", PropertyType.String)) _SpawnName = PropertyStream.Value_String;
            }
        }
    }
}
