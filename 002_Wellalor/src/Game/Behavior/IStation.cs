/*
 * Shows a prompt and an action-button icon at the object while the player's collision box overlaps
 * it, fading them in or out at 10 opacity units per second. An action press during the overlap
 * calls _Activate. The global flag set on that press keeps stations updated later in the same
 * frame from also taking that press.
 */
using System;

using Microsoft.Xna.Framework;

using Wellalor.Graphics;
using Wellalor.Manager;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Base of the stations the player uses with the action button: while the player overlaps
    /// the object the prompt fades in, and a press calls _Activate.
    /// </summary>
    public class IStation : IBehavior
    {
        private string _PromptText;
        private float _Opacity = 0.0f;

        public IStation(CGameObject GameObject, string PromptText)
            : base(GameObject)
        {
            _PromptText = PromptText;
        }

        public override void Update(GameTime gameTime)
        {
            Rectangle A = Globals.PlayerGameObject.CollisionBoxWorld;
            Rectangle B = GameObject.CollisionBoxWorld;

            // The comparisons are strict, so boxes that only share an edge do not count as
            // overlapping. At 60 frames per second, opacity moves by about 0.17 per frame and
            // reaches full in six frames.
            if (A.Right > B.Left && A.Left < B.Right && A.Bottom > B.Top && A.Top < B.Bottom)
            {
                _Opacity = MathHelper.Saturate(_Opacity + ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));

                if (Globals.ThePlayerActivatedSomethingThisFrame == false && Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction) == true)
                {
                    Globals.ThePlayerActivatedSomethingThisFrame = true;
                    _Activate();
                }
            }
            else
            {
                _Opacity = MathHelper.Saturate(_Opacity - ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));
            }
        }

        /// <summary>
        /// What the station does on the action press.
        /// </summary>
        protected virtual void _Activate()
        {
        }

        public override void Draw()
        {
            if (_Opacity <= 0.0f) { return; }

            Vector2 P = _GameObject.CenterWorld;
            // The prompt slides up as it appears. At opacity 0.5 it sits 5 units below the centre,
            // and at full opacity it sits on the centre.
            P.Y += (10.0f * (1.0f - _Opacity));

            Color C = Color.White * _Opacity;

            Vector2 Size = Globals.FontBoldOutline.MeasureString(_PromptText);
            // An origin of half the measured size centres the text on P. The input icon is drawn
            // 50 units lower, at scale 0.4.
            SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, _PromptText, P, C, 0.0f, Size * 0.5f, 1.0f, 0.0f);
            P.Y += 50.0f;
            SceneDrawer.AddInput(EBlendMode.Hud, CControlManager.EInput.ButtonAction, P, 0.0f, 0.4f, C);
        }
    }
}
