using System;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.Animator
{
    /// <summary>
    /// Does nothing for Duration seconds, so the animators queued after it on the same object
    /// start later.
    /// </summary>
    class ANWait : IAnimator
    {
        public float Duration = 0f;
        public float DurationCounter = 0f;

        public ANWait(CGameObject GameObject, float Duration) : base(GameObject)
        {
            this.Duration = Duration;
            this.DurationCounter = 0f;
        }

        public override bool Update(GameTime GameTime)
        {
            DurationCounter += (float)(GameTime.ElapsedGameTime.TotalSeconds);
            return DurationCounter >= Duration;
        }
    }
}
