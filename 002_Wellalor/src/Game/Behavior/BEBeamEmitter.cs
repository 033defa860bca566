/*
 * Start builds one CBeamCastInfo from the width, colours, penetration and stun. Each Update then
 * aims it from the object's world location and rotation, gives it a new damage unit, hands it to
 * the scene's ProcessBeam and updates it. In the editor it is only aimed and updated, never cast.
 * Start must run before Update or Draw can show anything, and width, colours and penetration reach
 * the beam only there.
 */
using System;

using Microsoft.Xna.Framework;

using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A fixed beam cast from its object along the object's rotation, like a laser weapon's beam:
    /// it stops at the first wall and damages the characters of other teams it crosses every
    /// frame.
    /// </summary>
    public class BEBeamEmitter : IBehavior
    {
        public static readonly string TypeCode = "BEBeamEmitter";
        public override string GetInstanceTypeCode() { return TypeCode; }

        /// <summary>
        /// Passed in two argument places of each frame's damage unit, which names no character.
        /// </summary>
        private string _DamageTeam = "";
        private float _DamageAmount = 1f;
        private EDamageType _DamageType = EDamageType.Energetic;
        private float _DamageArmorPenetration = 0f;
        private float _StunDuration = 0f;
        /// <summary>
        /// Length of the ray: with rotation 0 and Range 500 the ray is (500, 0).
        /// </summary>
        private float _Range = 500f;
        private float _BeamWidth = 10f;
        private int _PenetrationCount = 1;
        private Color _ColorPrimary = Color.Red;
        private Color _ColorSecondary = Color.Orange;

        /// <summary>
        /// Null until Start. Update relies on Start having run, while Draw and UpdateEditMode check
        /// for null.
        /// </summary>
        private CBeamCastInfo _BeamCastInfo;

        public BEBeamEmitter(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            _BeamCastInfo = new CBeamCastInfo(_BeamWidth, _ColorPrimary, _ColorSecondary);
            _BeamCastInfo.RayPenetrationCount = _PenetrationCount;
            // StunDuration is used twice: here for the cast info, and again in every frame's
            // damage unit.
            _BeamCastInfo.StunTime = _StunDuration;
        }

        public override void Update(GameTime gameTime)
        {
            _Aim();

            // A new damage unit each frame, since the scene halves it for every character pierced.
            _BeamCastInfo.DamageUnit = new CDamageUnit(null, _DamageTeam, _DamageTeam, _DamageAmount, _DamageType, _DamageArmorPenetration, _StunDuration);
            // ProcessBeam runs on the freshly aimed ray, before the cast info's own Update.
            _GameObject.Scene.ProcessBeam(_BeamCastInfo);
            _BeamCastInfo.Update();
        }

        public override void UpdateEditMode()
        {
            // Before Start there is no beam to show.
            if (_BeamCastInfo == null)
                return;

            // The editor shows the full beam without casting it.
            _Aim();
            _BeamCastInfo.Update();
        }

        private void _Aim()
        {
            // RotationWorld is taken in radians, so an angle of pi/2 with Range 500 gives the ray
            // (0, 500).
            float Angle = _GameObject.RotationWorld;
            _BeamCastInfo.RayLocation = _GameObject.LocationWorld;
            _BeamCastInfo.RayDirectionAndLength = new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle)) * _Range;
        }

        public override void Draw()
        {
            if (_BeamCastInfo != null)
                _BeamCastInfo.Draw();
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("DamageTeam", _DamageTeam);
            PropertyStream.Save_Float32("DamageAmount", _DamageAmount);
            // The damage type and both colours are stored as integers, the colours as ARGB values,
            // and Load converts them back.
            PropertyStream.Save_SInt32("DamageType", (int)_DamageType);
            PropertyStream.Save_Float32("DamageArmorPenetration", _DamageArmorPenetration);
            PropertyStream.Save_Float32("StunDuration", _StunDuration);
            PropertyStream.Save_Float32("Range", _Range);
            PropertyStream.Save_Float32("BeamWidth", _BeamWidth);
            PropertyStream.Save_SInt32("PenetrationCount", _PenetrationCount);
            PropertyStream.Save_UInt32("ColorPrimary", MathHelper.ColorToARGB(_ColorPrimary));
            PropertyStream.Save_UInt32("ColorSecondary", MathHelper.ColorToARGB(_ColorSecondary));
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Keys not found keep their defaults. The cast info is not rebuilt here, so Start must
        /// follow Load before width, colours, penetration and stun apply.
        /// </summary>
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("DamageTeam", PropertyType.String)) _DamageTeam = PropertyStream.Value_String;
                else if (PropertyStream.Check("DamageAmount", PropertyType.Float32)) _DamageAmount = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("DamageType", PropertyType.SInt32)) _DamageType = (EDamageType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("DamageArmorPenetration", PropertyType.Float32)) _DamageArmorPenetration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("StunDuration", PropertyType.Float32)) _StunDuration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Range", PropertyType.Float32)) _Range = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("BeamWidth", PropertyType.Float32)) _BeamWidth = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("PenetrationCount", PropertyType.SInt32)) _PenetrationCount = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ColorPrimary", PropertyType.UInt32)) _ColorPrimary = MathHelper.ARGBToColor(PropertyStream.Value_UInt32);
                else if (PropertyStream.Check("ColorSecondary", PropertyType.UInt32)) _ColorSecondary = MathHelper.ARGBToColor(PropertyStream.Value_UInt32);
            }
        }
    }
}
