/*
 * Describes one cast beam: its ray, its damage and a stack of five ribbon effects that render it.
 * The constructor builds the ribbons from the beam width and two colors. Each frame, Update
 * stretches every ribbon from RayLocation to RayLocation + RayDirectionAndLength, and Draw queues
 * the ribbons with SceneDrawer. A beam can chain to a Reflection built by NewReflection, and both
 * Update and Draw recurse down that chain. SpawnGhost copies the current ribbons into a standalone
 * scene object.
 */
using System;
using Microsoft.Xna.Framework;

using Wellalor.Graphics;
using Wellalor.Game.Behavior;

namespace Wellalor.Game
{
    public class CBeamCastInfo
    {
        public CDamageUnit DamageUnit;
        public Vector2 RayLocation;
        public Vector2 RayDirectionAndLength;
        public float RayWidth;
        public int RayPenetrationCount;

        /// <summary>
        /// Next link of a reflection chain, or null; Update and Draw recurse into it.
        /// </summary>
        public CBeamCastInfo Reflection;

        private float _BeamWidth;
        private float _StunTime;

        private Color _ColorPrimary;
        private Color _ColorSecondary;

        private FXRibbon[] _RibbonArray;

        public float BeamWidth
        {
            get{ return _BeamWidth; }
            set { _BeamWidth = value; }
        }

        public float StunTime
        {
            get { return _StunTime; }
            set { _StunTime = value; }
        }

        /// <summary>
        /// StunTime is not set here and stays 0 until assigned.
        /// </summary>
        public CBeamCastInfo(float BeamWidth, Color ColorPrimary, Color ColorSecondary)
        {
            _BeamWidth = BeamWidth;

            _ColorPrimary = ColorPrimary;
            _ColorSecondary = ColorSecondary;

            InitializeRibbonArray();
        }

        public void InitializeRibbonArray()
        {
            // Slot 0 becomes the solid core and slots 1 to 4 the lightning overlays.
            _RibbonArray = new FXRibbon[5];

            for (int i = 0; i < _RibbonArray.Length; i++)
            {
                _RibbonArray[i] = new FXRibbon();
                _RibbonArray[i].Type = FXRibbon.EType.Laser;
                _RibbonArray[i].Length = 40;
                _RibbonArray[i].AlphaPower = 0.1f;

                // Core: flat pixel texture in the primary color, Mix blend and no morphing, so it
                // stays a steady band.
                if (i == 0)
                {
                    _RibbonArray[i].BlendMode = EBlendMode.Mix;
                    _RibbonArray[i].Depth = -100;

                    _RibbonArray[i].ColorA = _ColorPrimary;
                    _RibbonArray[i].ColorB = _ColorPrimary;
                    _RibbonArray[i].AlphaPower = 0.25f;

                    _RibbonArray[i].TextureSource = "Interface/Pixel";

                    _RibbonArray[i].SizeA = _BeamWidth;
                    _RibbonArray[i].SizeB = _BeamWidth;
                    _RibbonArray[i].MorphStrength = 0;
                    _RibbonArray[i].MorphSpaceScale = 0.1f;
                    _RibbonArray[i].MorphTimeScale = 0.01f;

                    _RibbonArray[i].TextureScrollRate = 0;
                    _RibbonArray[i].WaveLength = 50;
                }
                else
                {
                    // Overlays fade from the secondary color to black under additive blending, so
                    // the black end adds nothing; MorphStrength 200 makes them distort around the
                    // core.
                    _RibbonArray[i].BlendMode = EBlendMode.Add;
                    _RibbonArray[i].Depth = -100;

                    _RibbonArray[i].ColorA = _ColorSecondary;
                    _RibbonArray[i].ColorB = Color.Black;
                    _RibbonArray[i].AlphaPower = 0.25f;

                    _RibbonArray[i].TextureSource = "Textures/Effects/Lightning";

                    _RibbonArray[i].SizeA = _BeamWidth;
                    _RibbonArray[i].SizeB = _BeamWidth;
                    _RibbonArray[i].MorphStrength = 200;
                    _RibbonArray[i].MorphSpaceScale = 0.1f;
                    _RibbonArray[i].MorphTimeScale = 5;

                    _RibbonArray[i].TextureScrollRate = -0.25f;
                    _RibbonArray[i].WaveLength = 50;
                }

                _RibbonArray[i].Start(Vector2.Zero);
            }
        }

        public void Update()
        {
            for (int i = 0; i < _RibbonArray.Length; i++)
            {
                //update length & pos
                _RibbonArray[i].EndPoint = RayLocation + RayDirectionAndLength;
                _RibbonArray[i].Update(RayLocation, (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds, (float)Globals.TimeManager.TotalGameTime.TotalSeconds);
            }

            if (Reflection != null)
            {
                Reflection.Update();
            }
        }

        public void Draw()
        {
            for (int i = 0; i < _RibbonArray.Length; i++)
            {
                // Each ribbon is queued under its own blend mode, so the Mix core and the Add
                // overlays are submitted separately.
                SceneDrawer.AddRibbon(_RibbonArray[i].BlendMode, _RibbonArray[i]);
            }

            if (Reflection != null)
            {
                Reflection.Draw();
            }
        }

        public CBeamCastInfo NewReflection(BECharacter ReflectingCharacter)
        {
            // Width and colors carry over, but the new beam's ray location, direction and width
            // start at their defaults.
            CBeamCastInfo BCIR = new CBeamCastInfo(_BeamWidth, _ColorPrimary, _ColorSecondary);

            // Amount, type and armor penetration come from this beam, while the owner and both
            // team values come from the reflecting character; this beam's DamageUnit must be
            // non-null here.
            BCIR.DamageUnit = new CDamageUnit(ReflectingCharacter, ReflectingCharacter.Team, ReflectingCharacter.AllyTeam, DamageUnit.Amount, DamageUnit.Type, DamageUnit.ArmorPenetrationPercent, StunTime);
            BCIR.RayPenetrationCount = RayPenetrationCount;
            BCIR.StunTime = StunTime;

            return BCIR;
        }

        public void SpawnGhost(CScene Scene)
        {
            CGameObject Spawned = new CGameObject(Scene, true);

            for (int RibbonIndex = 0; RibbonIndex < _RibbonArray.Length; RibbonIndex++)
            {
                Spawned.Location = _RibbonArray[RibbonIndex].Position;
                BERibbon Ribbon = new BERibbon(Spawned);
                Ribbon.CloneFrom(_RibbonArray[RibbonIndex]);
                Ribbon.Ribbon.Type = FXRibbon.EType.Normal;

                // The clone becomes a Normal ribbon; the core freezes for 5 and the overlays for
                // 1, and overlay morph drops from 200 to 25.
                Ribbon.Ribbon.Freeze = RibbonIndex == 0 ? 5 : 1;
                Ribbon.Ribbon.MorphStrength = RibbonIndex == 0 ? 0 : 25;
            }

            Spawned.Start();
        }
    }
}
