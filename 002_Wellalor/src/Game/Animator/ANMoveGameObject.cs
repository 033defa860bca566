/*
 * Slides a game object in a straight line, over a fixed duration, from where it stood at
 * construction to a destination, optionally spinning it as it goes. Characters attached to the
 * object's platform move by the same per-frame offset. Update is called once per frame and returns
 * true once the duration has passed and the object has been snapped to the destination. Save and
 * Load carry only the timing and the two endpoints.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Data;

namespace Wellalor.Game.Animator
{
    class ANMoveGameObject : IAnimator
    {
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        public float Duration = 0f;
        public float DurationCounter = 0f;

        public Vector2 Source = Vector2.Zero;
        public Vector2 Destination = Vector2.Zero;

        public float RadiansPerSecond = 0f;
        public float RotationTarget = 0f;
        public float InitialRotation = 0f;

        /// <summary>
        /// This constructor leaves the duration and both endpoints at zero, so Load has to supply
        /// them before Update runs.
        /// </summary>
        public ANMoveGameObject(CGameObject GameObject) : base(GameObject)
        {            
        }

        public ANMoveGameObject(CGameObject GameObject, Vector2 Destination, float Duration) : base(GameObject)
        {
            this.GameObject = GameObject;
            this.Duration = Duration;
            // Source is taken from Location rather than the world location, so the interpolation
            // below works in the same space it writes back to.
            Source = GameObject.Location;
            this.Destination = Destination;
            this.DurationCounter = 0f;
        }

        public ANMoveGameObject(CGameObject GameObject, Vector2 Destination, float Duration, float rotationtarget)
            : base(GameObject)
        {
            this.GameObject = GameObject;
            this.Duration = Duration;
            Source = GameObject.Location;
            this.Destination = Destination;
            this.DurationCounter = 0f;

            RotationTarget = rotationtarget;
            // Spreads the total turn evenly over the duration: a target of π over 2 seconds turns
            // at π/2 radians per second, added a frame at a time below.
            RadiansPerSecond = RotationTarget / Duration;
            InitialRotation = GameObject.RotationRadians;
        }

        public override bool Update(Microsoft.Xna.Framework.GameTime GameTime)
        {
            bool AnOk = false;

            Vector2 pastLoc = this.GameObject.Location;

            DurationCounter += (float)(GameTime.ElapsedGameTime.TotalSeconds);

            // The test is strict, so the frame where the counter exactly equals the duration still
            // interpolates, with a factor of 1.
            if (DurationCounter > Duration)
            {
                GameObject.Location = Destination;
                AnOk = true;

                RotationTarget = 0f;
            }

            if (!AnOk)
            {
                // The fraction of the path covered so far: a counter of 0.5 with a duration of 2
                // gives 0.25, a quarter of the way from Source to Destination.
                float Factor = DurationCounter / Duration;
                pastLoc = this.GameObject.Location;
                GameObject.Location = Vector2.Lerp(Source, Destination, Factor);
                if (this.RadiansPerSecond != 0f)
                {
                    float amount = (float)(GameTime.ElapsedGameTime.TotalSeconds * this.RadiansPerSecond);
                    this.GameObject.RotationRadians += amount;
                }
            }

            Vector2 newLoc = this.GameObject.Location;

            Behavior.BEPlatform platform = (this.GameObject.FindBehavior(Behavior.BEPlatform.TypeCode) as Behavior.BEPlatform);
            
            if (platform != null && platform.AttachedCharacters != null)
            {
                // pastLoc was captured before any move this frame, so the offset also covers the
                // final snap to the destination.
                Vector2 offset = newLoc - pastLoc;

                foreach (Behavior.BECharacter character in platform.AttachedCharacters)
                {
                    character.GameObject.Location += offset;
                }

                // The list is emptied after every move, so characters stay carried only while
                // something attaches them again each frame.
                platform.AttachedCharacters.Clear();
            }

            return AnOk;
        }

        public override void Save(Data.CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("Duration", Duration);
            PropertyStream.Save_Float32("DurationCounter", DurationCounter);
            PropertyStream.Save_Float32x2("Source", new float2(Source));
            PropertyStream.Save_Float32x2("Destination", new float2(Destination));
            PropertyStream.Save_Done();
        }

        public override void Load(Data.CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Duration", Data.PropertyType.Float32)) Duration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DurationCounter", Data.PropertyType.Float32)) DurationCounter = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Source", Data.PropertyType.Float32x2)) Source = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("Destination", Data.PropertyType.Float32x2)) Destination = PropertyStream.Value_Float32x2.AsVector2();
            }
        }

        public static readonly string TypeCode = "ANMoveGameObject";
    }
}
