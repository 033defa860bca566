using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A blast that damages every character of another team within Size of its centre, each at
    /// most once, for Duration milliseconds, then removes its object. It carries no visuals; the
    /// caller spawns those.
    /// </summary>
    public class BEExplosion : IBehavior
    {
        public static readonly string TypeCode = "BEExplosion";
        public override string GetInstanceTypeCode() { return TypeCode; }

        private float _Duration = 0f;
        private float _Size = 0f;
        private float _TimeElapsed = 0f;
        private CDamageUnit _DamageUnit = new CDamageUnit(null, "", "", 0f, EDamageType.Explosive, 0f, 0f);
        private CGameObject _FollowTarget = null;

        /// <summary>
        /// Shared across every frame of the blast, so a character is damaged only once.
        /// </summary>
        private List<BECharacter> _HitCharacters = new List<BECharacter>();

        /// <summary>
        /// While set, the blast is centred on this object instead of its own.
        /// </summary>
        public CGameObject FollowTarget
        {
            get { return _FollowTarget; }
            set { _FollowTarget = value; }
        }

        public BEExplosion(CGameObject GameObject)
            : base(GameObject)
        {
        }

        /// <summary>
        /// Sets the blast up and lets it go off at once; Update keeps it going for the rest of
        /// Duration (milliseconds). Size is the radius in pixels.
        /// </summary>
        public void Initialize(float Duration, float Size, string Team, string AllyTeam, float Damage, EDamageType DamageType, float ArmorPenetrationPercent, float StunTime)
        {
            _Duration = Duration;
            _Size = Size;
            _TimeElapsed = 0f;
            _DamageUnit = new CDamageUnit(null, Team, AllyTeam, Damage, DamageType, ArmorPenetrationPercent, StunTime);
            _HitCharacters.Clear();

            _Blast();
        }

        public override void Update(GameTime gameTime)
        {
            _Blast();

            _TimeElapsed += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (_TimeElapsed >= _Duration)
            {
                _GameObject.Active = false;
            }
        }

        private void _Blast()
        {
            Vector2 Centre = _GameObject.LocationWorld;
            if (_FollowTarget != null)
            {
                Centre = _FollowTarget.CenterWorld;
                _GameObject.Location = Centre;
            }

            _GameObject.Scene.ProcessExplosion(_DamageUnit, Centre, _Size, _HitCharacters);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("Duration", _Duration);
            PropertyStream.Save_Float32("Size", _Size);
            PropertyStream.Save_Float32("TimeElapsed", _TimeElapsed);
            PropertyStream.Save_String("Team", _DamageUnit.Team);
            PropertyStream.Save_String("AllyTeam", _DamageUnit.AllyTeam);
            PropertyStream.Save_Float32("Damage", _DamageUnit.Amount);
            PropertyStream.Save_SInt32("DamageType", (int)_DamageUnit.Type);
            PropertyStream.Save_Float32("ArmorPenetration", _DamageUnit.ArmorPenetrationPercent);
            PropertyStream.Save_Float32("StunTime", _DamageUnit.StunTime);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Duration", PropertyType.Float32)) _Duration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Size", PropertyType.Float32)) _Size = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("TimeElapsed", PropertyType.Float32)) _TimeElapsed = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Team", PropertyType.String)) _DamageUnit.Team = PropertyStream.Value_String;
                else if (PropertyStream.Check("AllyTeam", PropertyType.String)) _DamageUnit.AllyTeam = PropertyStream.Value_String;
                else if (PropertyStream.Check("Damage", PropertyType.Float32)) _DamageUnit.Amount = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DamageType", PropertyType.SInt32)) _DamageUnit.Type = (EDamageType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ArmorPenetration", PropertyType.Float32)) _DamageUnit.ArmorPenetrationPercent = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("StunTime", PropertyType.Float32)) _DamageUnit.StunTime = PropertyStream.Value_Float32;
            }
        }
    }
}
