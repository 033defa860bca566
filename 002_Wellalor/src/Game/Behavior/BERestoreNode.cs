using System;

using Microsoft.Xna.Framework;

using Wellalor.Graphics;
using Wellalor.Manager;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A restore station. While the player overlaps it, a "Restore" prompt fades in, and the
    /// action button brings health, armor and shield back to full.
    /// </summary>
    public class BERestoreNode : IBehavior
    {
        public static readonly string TypeCode = "BERestoreNode";
        public override string GetInstanceTypeCode() { return TypeCode; }

        float _Opacity = 0.0f;

        public BERestoreNode(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Update(GameTime gameTime)
        {
            Rectangle A = Globals.PlayerGameObject.CollisionBoxWorld;
            Rectangle B = GameObject.CollisionBoxWorld;

            if (A.Right > B.Left && A.Left < B.Right && A.Bottom > B.Top && A.Top < B.Bottom)
            {
                _Opacity = MathHelper.Saturate(_Opacity + ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));

                if (Globals.ThePlayerActivatedSomethingThisFrame == false && Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonAction) == true)
                {
                    Globals.ThePlayerActivatedSomethingThisFrame = true;

                    Globals.PlayerState.Health = Globals.PlayerState.GetStat(EStat.HealthMax).Value;
                    Globals.PlayerState.ArmorIntegrity = Globals.PlayerState.GetStat(EStat.ArmorIntegrityMax).Value;
                    Globals.PlayerControllerBehavior.ShieldHealth = Globals.PlayerState.GetStat(EStat.ShieldStrength).Value;
                }
            }
            else
            {
                _Opacity = MathHelper.Saturate(_Opacity - ((float)gameTime.ElapsedGameTime.TotalSeconds * 10.0f));
            }
        }

        public override void Draw()
        {
            if (_Opacity <= 0.0f) { return; }

            Vector2 P = _GameObject.CenterWorld;
            // The prompt slides up 10 px while it fades in.
            P.Y += (10.0f * (1.0f - _Opacity));

            Color C = Color.White * _Opacity;

            Vector2 Size = Globals.FontBoldOutline.MeasureString("Restore");
            SceneDrawer.AddString(EBlendMode.Hud, Globals.FontBoldOutline, "Restore", P, C, 0.0f, Size * 0.5f, 1.0f, 0.0f);
            P.Y += 50.0f;
            SceneDrawer.AddInput(EBlendMode.Hud, CControlManager.EInput.ButtonAction, P, 0.0f, 0.4f, C);
        }
    }
}
