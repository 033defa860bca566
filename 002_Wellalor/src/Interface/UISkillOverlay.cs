using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Game.Database;
using Wellalor.Graphics;

namespace Wellalor.Interface
{
    /// <summary>
    /// Skill selector shown while the skill button is held. The first four ability skills of the
    /// skill database sit up, right, down and left; the one picked becomes the only enabled
    /// ability and the active skill.
    /// </summary>
    public class UISkillOverlay : UIWheelOverlay
    {
        private static readonly string[] _Directions = { "Up", "Right", "Down", "Left" };

        private Texture2D _WheelTexture;

        /// <summary>
        /// Picks the skill in the given direction if it is unlocked. Picking the active skill again
        /// changes nothing, so this can be called every frame while a direction is held.
        /// </summary>
        public void EquipSkill(string Direction)
        {
            CSkillEntry SkillEntry = _GetSkillEntry(Array.IndexOf(_Directions, Direction));
            if (SkillEntry == null)
            {
                return;
            }

            CPlayerState.CSkillUnlock SkillUnlock = Globals.PlayerState.GetSkillUnlock(SkillEntry.ID);
            if (SkillUnlock == null)
            {
                return;
            }

            if (SkillUnlock.Enabled && Globals.PlayerControllerBehavior.ActiveSkillID == SkillEntry.ID)
            {
                return;
            }

            EnableSkill(SkillUnlock);
            if (Globals.HUDUpgradeScroll != null) Globals.HUDUpgradeScroll.Play();
        }

        /// <summary>
        /// Enables the skill, disables every other ability skill, and makes it the active skill of
        /// the player controller and of the player state (which is saved).
        /// </summary>
        public void EnableSkill(CPlayerState.CSkillUnlock SkillUnlock)
        {
            foreach (CSkillEntry Entry in Globals.SkillDatabase.SkillEntryList)
            {
                if (Entry.IsAbility && Entry.ID != SkillUnlock.SkillID)
                {
                    CPlayerState.CSkillUnlock Other = Globals.PlayerState.GetSkillUnlock(Entry.ID);
                    if (Other != null)
                    {
                        Other.Enabled = false;
                    }
                }
            }

            SkillUnlock.Enabled = true;
            Globals.PlayerControllerBehavior.ActiveSkillID = SkillUnlock.SkillID;
            Globals.PlayerState.ActiveSkillID = SkillUnlock.SkillID;
        }

        /// <summary>
        /// The ability skill for a slot, counting ability skills in database order; null when the
        /// database has fewer.
        /// </summary>
        private CSkillEntry _GetSkillEntry(int Slot)
        {
            if (Slot < 0)
            {
                return null;
            }

            int Index = 0;
            foreach (CSkillEntry Entry in Globals.SkillDatabase.SkillEntryList)
            {
                if (!Entry.IsAbility)
                {
                    continue;
                }
                if (Index == Slot)
                {
                    return Entry;
                }
                Index++;
            }
            return null;
        }

        /// <summary>
        /// Draw function
        /// </summary>
        /// <param name="SpriteBatch">XNA sprite batch.</param>
        public void Draw(SpriteBatch SpriteBatch)
        {
            if (_Opacity <= 0)
            {
                return;
            }

            // The ring is built once, on the first draw, and reused.
            if (_WheelTexture == null)
            {
                _WheelTexture = InterfaceDrawer.CreateCircle(150);
            }

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            InterfaceDrawer.Draw(SpriteBatch, _WheelTexture, _Position, null, Color.Cyan * 0.5f * _Opacity, 0.0f,
                new Vector2(_WheelTexture.Width * 0.5f, _WheelTexture.Height * 0.5f), 1.0f, SpriteEffects.None, 0.0f);

            float Scale = 0.75f;
            for (int i = 0; i < _Directions.Length; i++)
            {
                CSkillEntry SkillEntry = _GetSkillEntry(i);
                if (SkillEntry == null)
                {
                    continue;
                }

                // Up, right, down, left: a quarter turn apart, on an ellipse 220 wide and 150 tall.
                float s = (float)i / (float)_Directions.Length * (float)(Math.PI * 2);
                Vector2 Offset = new Vector2((float)Math.Sin(s) * 220, -(float)Math.Cos(s) * 150);

                // The active skill is white on cyan, other unlocked skills cyan, locked ones gray.
                CPlayerState.CSkillUnlock SkillUnlock = Globals.PlayerState.GetSkillUnlock(SkillEntry.ID);
                Color ForegroundColor = Color.Gray * 0.5f;
                Color BackgroundColor = Color.Black * 0.25f;
                if (SkillUnlock != null)
                {
                    if (SkillUnlock.Enabled && Globals.PlayerControllerBehavior.ActiveSkillID == SkillEntry.ID)
                    {
                        ForegroundColor = Color.White;
                        BackgroundColor = Color.Cyan * 0.5f;
                    }
                    else
                    {
                        ForegroundColor = Color.Cyan * 0.75f;
                    }
                }

                Texture2D Icon = Globals.ResourceManager.LoadTexture2D(SkillEntry.IconSource);

                InterfaceDrawer.DrawSkillBlock(SpriteBatch, _Position + Offset, Scale, i, SkillEntry.Name, -1, Icon,
                    ForegroundColor * _Opacity, BackgroundColor * _Opacity);
            }

            SpriteBatch.End();
        }
    }
}
