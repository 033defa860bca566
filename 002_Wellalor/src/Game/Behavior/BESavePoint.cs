/*
 * Save station behavior. While the player's collision box overlaps this object's, a Save prompt
 * fades in, and pressing the action button writes the current game state with the configured
 * description and spawn name, then shows a HUD message. Update drives the fade through _Opacity,
 * which Draw reads to position and tint the prompt; leaving the area fades it back out. Only the
 * description and spawn name are persisted.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Wellalor.Data;
using Wellalor.Graphics;
using System.ComponentModel;
using Wellalor.Manager;
using Wellalor.State;

namespace Wellalor.Game.Behavior
{
    public class BESavePoint : IBehavior
    {
        #region Editor Members

        [Description("Enter a description for this save file which the player will see on the file select screen.")]
        public string FileDescription
        {
            get { return _FileDescription; }
            set { _FileDescription = value; }
        }


        [Description("Enter the name of an optional spawn point (the name of a game object within the room) that you want the player to spawn at upon resuming the saved game. Or leave this field empty to resume from exactly where the player left off.")]
        public string SpawnName
        {
            get { return _SpawnName; }
            set { _SpawnName = value; }
        }


        #endregion
        #region Variables

        public static readonly string TypeCode = "BESavePoint";
        public override string GetInstanceTypeCode() { return TypeCode; }


        /// <summary>
        /// Fade level of the prompt, raised and lowered in Update and used by Draw for tint and
        /// vertical offset; Draw skips the prompt at 0 or below.
        /// </summary>
        float _Opacity = 0.0f;
        string _SpawnName;
        string _FileDescription = "I Need a Description!";
        
        bool _FadingOut = false;

        #endregion


        public BESavePoint(CGameObject GameObject)
            : base(GameObject)
        {
        }


        public override void Update(GameTime gameTime)
        {
            Rectangle A = Globals.PlayerGameObject.CollisionBoxWorld;
            Rectangle B = GameObject.CollisionBoxWorld;

            // Strict comparisons, so boxes that only touch at an edge don't count as overlapping.
            if (A.Right > B.Left && A.Left < B.Right && A.Bottom > B.Top && A.Top < B.Bottom)
            {
                _FadingOut = false;
                // The fade moves 10 units per second, so a full fade takes 0.1 s, about six frames
                // at 60 fps.
                _Opacity = MathHelper.Saturate(_Opacity + ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));

                // The shared ThePlayerActivatedSomethingThisFrame flag lets only one object act on
                // a single button press; it is set before saving so later objects this frame skip
                // it.
                if (Globals.ThePlayerActivatedSomethingThisFrame == false && Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction) == true)
                {
                    Globals.ThePlayerActivatedSomethingThisFrame = true;
                    // The current room, the spawn name, and the player's location and velocity are
                    // all passed to the save.
                    Globals.SaveManager.SaveCurrentGameState(_FileDescription, GameObject.Scene.CurrentRoom, _SpawnName, Globals.PlayerGameObject.Location, Globals.PlayerGameObject.Velocity);

                    // The HUD message is shown only when the current state has a HUD overlay.
                    CPlayState S = (CPlayState)Globals.StateManager.State;
                    if (S != null) if(S.HudOverlay != null) S.HudOverlay.ShowSaveMessage("Progress Logged!");
                }
            }
            else
            {
                _FadingOut = true;
                _Opacity = MathHelper.Saturate(_Opacity - ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));
            }
        }

        public override void Draw()
        {
            if (_Opacity <= 0.0f) { return; }

            Vector2 P = _GameObject.CenterWorld;
            // The prompt sits 10 units low when transparent and rises to its resting spot as
            // opacity reaches 1; for example, it is 5 units low at opacity 0.5.
            P.Y += (10.0f * (1.0f - _Opacity));

            Color C = Color.White * _Opacity;

            Vector2 Size = Globals.FontBoldOutline.MeasureString("Save");
            // Using half the text size as the origin centres the word on the object; the button
            // icon is drawn 50 units below, at scale 0.4.
            SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, "Save", P, C, 0.0f, Size*0.5f, 1.0f, 0.0f);
            P.Y += 50.0f;
            SceneDrawer.AddInput(EBlendMode.Hud, CControlManager.EInput.ButtonAction, P, 0.0f, 0.4f, C);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("FileDescription", _FileDescription);
            PropertyStream.Save_String("SpawnName", _SpawnName);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load() == true)
            {
                if (PropertyStream.Check("FileDescription", PropertyType.String)) { _FileDescription = PropertyStream.Value_String; }
                else if (PropertyStream.Check("SpawnName", PropertyType.String)) { _SpawnName = PropertyStream.Value_String; }
            }
        }
    }
}
