using System;
using Microsoft.Xna.Framework;
using Wellalor.Data;

namespace Wellalor.Game.Animator
{
    /// <summary>
    /// Does nothing for Duration seconds, so the animators queued after it on the same object
    /// start later.
    /// </summary>
    class ANWait : IAnimator
    {
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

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

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("Duration", Duration);
            PropertyStream.Save_Float32("DurationCounter", DurationCounter);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Duration", PropertyType.Float32)) Duration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DurationCounter", PropertyType.Float32)) DurationCounter = PropertyStream.Value_Float32;
            }
        }

        public static readonly string TypeCode = "ANWait";
    }
}
