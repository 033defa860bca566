/*
 * Runs a continuous beam weapon for a CWeapon and keeps one CBeamCastInfo per beam. While the
 * weapon fires, each Update spawns or repositions a muzzle flash and one muzzle particle per beam,
 * grows the beam range toward the weapon's Range, and places one to three beams side by side at
 * the barrel tip. For each beam it then sets a fresh damage unit and ray, casts it through the
 * scene and updates it. When firing stops, the muzzle objects are deactivated and dropped, so the
 * next burst spawns new ones. Update returns true once every _FramePeriod firing frames, and on
 * the other firing frames it picks one of three sound sets at random.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.Weapon
{
    public class CWeapon_Laser
    {
        private CWeapon                 _Weapon;
        /// <summary>
        /// One entry per beam, rebuilt from the weapon entry by InitializeBeams whenever the beam
        /// count changes.
        /// </summary>
        private List<CBeamCastInfo>	    _BeamCastInfo;

        #region Properties
        private int                     _MaxTargets         = 1;
        public int MaxTargets                   
        { 
            get {return _MaxTargets; }
            set { _MaxTargets = value; }
          
        }

        private int                     _NumberOfBeams      = 1;
        public int NumberOfBeams
        {
            get { return _NumberOfBeams; }
            // Setting the count rebuilds the beam list at once and discards the previous beams'
            // state.
            set { _NumberOfBeams = value; InitializeBeams(); }
        }

        public CWeapon		            Weapon                  { get { return _Weapon; } }

        private float                   _CurrentRange       = 0f;
        public float                    CurrentRange		    { get { return _CurrentRange; } set { _CurrentRange = value; } }

        /// <summary>
        /// When set, each beam's damage is multiplied by the weapon entry's ChargeDamageBonus; for
        /// example, Damage 10 with a bonus of 1.5 deals 15.
        /// </summary>
        private bool                    _OverDriveOn        = false;
        public bool                     OverDriverOn        { get { return _OverDriveOn; } set { _OverDriveOn = value; } }
        
        #endregion

        #region Sounds Added for Laser
        CSoundEffect Intro;
        CSoundEffect Sustained;
        CSoundEffect Outro;
        CSoundEffect Intro1;
        CSoundEffect Sustained1;
        CSoundEffect Outro1;
        CSoundEffect Intro2;
        CSoundEffect Sustained2;
        CSoundEffect Outro2;

        /// <summary>
        /// The sound set chosen by Update; StopAllSounds acts only on these three.
        /// </summary>
        CSoundEffect CurrentIntro;
        CSoundEffect CurrentSustained;
        CSoundEffect CurrentOutro;

        bool IntroPlayed = false;
        /// <summary>
        /// Last random pick from Globals.Random.Next(0, 3), so 0, 1 or 2.
        /// </summary>
        int NewLoopNum = -1;

        #endregion

        #region Laser Muzzle Effect
        private CGameObject MuzzleFlash;
        private CGameObject[] MuzzleParticles;
        #endregion

        #region Rendering and Update Vars
        /// <summary>
        /// How much the range grows per firing frame; set once at construction to one twelfth of
        /// the weapon's Range.
        /// </summary>
        private float               _Speed              = 1f;

        private int                 _FramePeriod        = 5;		    // Every x number of frames, when given the choice, the emitter will update.
        private int                 _FrameCounter       = 0;		    // Keeps track of what frame the emitter is currently on.
        #endregion

        // Initialization and constructor code (to setup vars)
        public CWeapon_Laser(CWeapon Weapon)
        {
            // _Weapon is assigned first because the range, beam and sound setup below all read it,
            // and the list is created before InitializeBeams, which clears it. Example: Range 600
            // gives a starting range and growth step of 50, reaching 600 after 11 firing frames.
            _Weapon = Weapon;
            
            // Start at a twelfth of the range, and let our update code handle increasing it as needed
            _CurrentRange = _Weapon.WeaponEntry.Range / 12f;
            _Speed = _CurrentRange;

            // Create our segment managers
            _BeamCastInfo = new List<CBeamCastInfo>();

            // Weapon laser sounds

            InitializeBeams();

            // Each of the nine sound wrappers is built from the matching clip on the weapon, and
            // its instance, if any, is stopped right after creation; sets 1 and 2 follow the same
            // pattern.
            Intro = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectIntro, 1.0f, false);
            if (Intro != null && Intro.SoundEffectInstance != null)
            Intro.SoundEffectInstance.Stop();

            Sustained = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectSustain, 1.0f, false);
            if (Sustained != null && Sustained.SoundEffectInstance != null)
            Sustained.SoundEffectInstance.Stop();

            Outro = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectOutro, 1.0f, false);
            if (Outro != null && Outro.SoundEffectInstance != null)
            Outro.SoundEffectInstance.Stop();

            //Second set
            
            Intro1 = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectIntro1, 1.0f, false);
            if (Intro1 != null && Intro1.SoundEffectInstance != null)
            Intro1.SoundEffectInstance.Stop();

            Sustained1 = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectSustain1, 1.0f, false);
            if (Sustained1 != null && Sustained1.SoundEffectInstance != null)
            Sustained1.SoundEffectInstance.Stop();

            Outro1 = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectOutro1, 1.0f, false);
            if (Outro1 != null && Outro1.SoundEffectInstance != null)
            Outro1.SoundEffectInstance.Stop();

            //Third set
            
            Intro2 = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectIntro2, 1.0f, false);
            if (Intro2 != null && Intro2.SoundEffectInstance != null)
            Intro2.SoundEffectInstance.Stop();

            Sustained2 = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectSustain2, 1.0f, false);
            if (Sustained2 != null && Sustained2.SoundEffectInstance != null)
            Sustained2.SoundEffectInstance.Stop();

            Outro2 = new CSoundEffect(_Weapon.CharacterBehavior.GameObject, _Weapon.SoundEffectOutro2, 1.0f, false);
            if (Outro2 != null && Outro2.SoundEffectInstance != null)
            Outro2.SoundEffectInstance.Stop();
        }

        public bool Update()
        {
            // Either IsFiring or ScriptFiring counts as firing for beam casting, muzzle effects
            // and the frame counter.
            if (_Weapon.IsFiring || _Weapon.ScriptFiring)
            {
                // Spawn Our Muzzle Flash.
                if (MuzzleFlash == null)
                {
                    // Spawned once per burst at the barrel tip, Location + Direction *
                    // BarrelLength; later frames only move it.
                    MuzzleFlash = _Weapon.CharacterBehavior.GameObject.Scene.SpawnPrefab(_Weapon.WeaponEntry.MuzzleFlashPrefab, false, "BarrelFlash", "", _Weapon.Location + _Weapon.Direction * _Weapon.WeaponEntry.BarrelLength);
                }

                if (MuzzleParticles == null)
                {
                    // Sized by the beam count at spawn time; each particle is matched by index to
                    // a beam's ray origin further down.
                    MuzzleParticles = new CGameObject[_NumberOfBeams];
                    for (int i = 0; i < _NumberOfBeams; i++)
                    {
                        MuzzleParticles[i] = _Weapon.CharacterBehavior.GameObject.Scene.SpawnPrefab(_Weapon.WeaponEntry.MuzzleParticlePrefab, false, "LaserParticle", "", _Weapon.Location + _Weapon.Direction * _Weapon.WeaponEntry.BarrelLength);
                    }
                }

                if (MuzzleFlash != null)
                {
                    MuzzleFlash.Location = _Weapon.Location + _Weapon.Direction * _Weapon.WeaponEntry.BarrelLength;
                    Vector2 TempDirection;
                    TempDirection = (_Weapon.Direction) * _Weapon.WeaponEntry.Speed;
                    // This is Atan2 of the direction scaled by Speed, which for a positive Speed
                    // is simply the direction's own angle; every particle behavior on the flash
                    // takes it as its initial angle.
                    float TempRotation = (float)Math.Atan2(TempDirection.Y, TempDirection.X);

                    foreach (IBehavior IB in MuzzleFlash.BehaviorList)
                    {
                        if (IB as BEParticle != null)
                            (IB as BEParticle).Particle.InitialAngle = TempRotation;
                    }
                }

                // While firing, get our range to be equal to drawable length
                // Also, add all hit targets to our behavior array
                if (_CurrentRange < _Weapon.WeaponEntry.Range)
                {
                    // Update only ever raises the range, clamped to the weapon's Range; the
                    // not-firing branch does not lower it.
                    _CurrentRange += _Speed;
                    if (_CurrentRange > _Weapon.WeaponEntry.Range)
                        _CurrentRange = _Weapon.WeaponEntry.Range;
                }
                
                // Calculate a left vector (Directioncomponent is actually the up vector)
                Vector2 DirectionLeft = new Vector2(_Weapon.Direction.Y * _Weapon.WeaponEntry.BarrelLength, -_Weapon.Direction.X * _Weapon.WeaponEntry.BarrelLength);
                // The perpendicular (Y, -X) of the direction, normalized so the BarrelLength
                // factor cancels out; Direction (1, 0) gives (0, -1).
                DirectionLeft.Normalize();

                Vector2 LaserOffset;
                Vector2 LaserLocation;
                Vector2 LaserLocation2;
                
                switch (_NumberOfBeams)
                {
                    // Two beams start at the barrel tip, offset to either side by 1.5 beam widths;
                    // LaserLocation2 subtracts the mirrored offset, which works out to the tip
                    // minus the side offset. Example: Location (0, 0), Direction (1, 0),
                    // BarrelLength 20 and BeamWidth 4 give (20, -6) and (20, 6).
                    case 2:
                        // Vertical Offset

                        LaserOffset = new Vector2(_Weapon.Direction.X * _Weapon.WeaponEntry.BarrelLength, _Weapon.Direction.Y * _Weapon.WeaponEntry.BarrelLength) + (DirectionLeft * (_BeamCastInfo[0].BeamWidth * 1.5f));
                        LaserLocation = _Weapon.Location + LaserOffset;

                        LaserOffset = new Vector2(_Weapon.Direction.X * -_Weapon.WeaponEntry.BarrelLength, _Weapon.Direction.Y * -_Weapon.WeaponEntry.BarrelLength) + (DirectionLeft * (_BeamCastInfo[0].BeamWidth * 1.5f));
                        LaserLocation2 = _Weapon.Location - LaserOffset;

                        // Each frame builds a new damage unit from the character's teams and the
                        // weapon's damage, type and armor penetration. The ray is set before
                        // ProcessBeam, so the scene casts this frame's origin and the direction
                        // scaled by the current range, and the beam's own Update runs after the
                        // cast.
                        _BeamCastInfo[0].DamageUnit = new CDamageUnit(_Weapon.CharacterBehavior, _Weapon.CharacterBehavior.Team, _Weapon.CharacterBehavior.AllyTeam, OverDriverOn ? _Weapon.WeaponEntry.Damage * _Weapon.WeaponEntry.ChargeDamageBonus : _Weapon.WeaponEntry.Damage, _Weapon.WeaponEntry.DamageType, _Weapon.WeaponEntry.ArmorPenetrationPercent, 0f);
                        _BeamCastInfo[0].RayLocation = LaserLocation;
                        _BeamCastInfo[0].RayDirectionAndLength = _Weapon.Direction * _CurrentRange;

                        _Weapon.CharacterBehavior.GameObject.Scene.ProcessBeam(_BeamCastInfo[0]);
                        _BeamCastInfo[0].Update();

                        _BeamCastInfo[1].DamageUnit = new CDamageUnit(_Weapon.CharacterBehavior, _Weapon.CharacterBehavior.Team, _Weapon.CharacterBehavior.AllyTeam, OverDriverOn ? _Weapon.WeaponEntry.Damage * _Weapon.WeaponEntry.ChargeDamageBonus : _Weapon.WeaponEntry.Damage, _Weapon.WeaponEntry.DamageType, _Weapon.WeaponEntry.ArmorPenetrationPercent, 0f);
                        _BeamCastInfo[1].RayLocation = LaserLocation2;
                        _BeamCastInfo[1].RayDirectionAndLength = _Weapon.Direction * _CurrentRange;

                        _Weapon.CharacterBehavior.GameObject.Scene.ProcessBeam(_BeamCastInfo[1]);
                        _BeamCastInfo[1].Update();    

                        break;
                    // Three beams: beam 0 sits at the barrel tip, and beams 1 and 2 sit 2.5 beam
                    // widths to either side, so BeamWidth 4 puts them ±10 from the tip.
                    case 3:
                        // Vertical Offset
                        LaserOffset = new Vector2(_Weapon.Direction.X * _Weapon.WeaponEntry.BarrelLength, _Weapon.Direction.Y * _Weapon.WeaponEntry.BarrelLength) + (DirectionLeft * (_BeamCastInfo[0].BeamWidth * 2.5f));
                        LaserLocation = _Weapon.Location + LaserOffset;
                        
                        LaserOffset = new Vector2(_Weapon.Direction.X * -_Weapon.WeaponEntry.BarrelLength, _Weapon.Direction.Y * -_Weapon.WeaponEntry.BarrelLength) + (DirectionLeft * (_BeamCastInfo[0].BeamWidth * 2.5f));
                        LaserLocation2 = _Weapon.Location - LaserOffset;

                        _BeamCastInfo[0].DamageUnit = new CDamageUnit(_Weapon.CharacterBehavior, _Weapon.CharacterBehavior.Team, _Weapon.CharacterBehavior.AllyTeam, OverDriverOn ? _Weapon.WeaponEntry.Damage * _Weapon.WeaponEntry.ChargeDamageBonus : _Weapon.WeaponEntry.Damage, _Weapon.WeaponEntry.DamageType, _Weapon.WeaponEntry.ArmorPenetrationPercent, 0f);
                        _BeamCastInfo[0].RayLocation = _Weapon.Location + new Vector2(_Weapon.Direction.X * _Weapon.WeaponEntry.BarrelLength, _Weapon.Direction.Y * _Weapon.WeaponEntry.BarrelLength);
                        _BeamCastInfo[0].RayDirectionAndLength = _Weapon.Direction * _CurrentRange;

                        _Weapon.CharacterBehavior.GameObject.Scene.ProcessBeam(_BeamCastInfo[0]);
                        _BeamCastInfo[0].Update();

                        _BeamCastInfo[1].DamageUnit = new CDamageUnit(_Weapon.CharacterBehavior, _Weapon.CharacterBehavior.Team, _Weapon.CharacterBehavior.AllyTeam, OverDriverOn ? _Weapon.WeaponEntry.Damage * _Weapon.WeaponEntry.ChargeDamageBonus : _Weapon.WeaponEntry.Damage, _Weapon.WeaponEntry.DamageType, _Weapon.WeaponEntry.ArmorPenetrationPercent, 0f);
                        _BeamCastInfo[1].RayLocation = LaserLocation;
                        _BeamCastInfo[1].RayDirectionAndLength = _Weapon.Direction * _CurrentRange;

                        _Weapon.CharacterBehavior.GameObject.Scene.ProcessBeam(_BeamCastInfo[1]);
                        _BeamCastInfo[1].Update();

                        _BeamCastInfo[2].DamageUnit = new CDamageUnit(_Weapon.CharacterBehavior, _Weapon.CharacterBehavior.Team, _Weapon.CharacterBehavior.AllyTeam, OverDriverOn ? _Weapon.WeaponEntry.Damage * _Weapon.WeaponEntry.ChargeDamageBonus : _Weapon.WeaponEntry.Damage, _Weapon.WeaponEntry.DamageType, _Weapon.WeaponEntry.ArmorPenetrationPercent, 0f);
                        _BeamCastInfo[2].RayLocation = LaserLocation2;
                        _BeamCastInfo[2].RayDirectionAndLength = _Weapon.Direction * _CurrentRange;

                        _Weapon.CharacterBehavior.GameObject.Scene.ProcessBeam(_BeamCastInfo[2]);
                        _BeamCastInfo[2].Update();    

                        break;
                    // Covers one beam and any count other than 2 or 3 by casting only the first
                    // entry, so _BeamCastInfo must hold at least one beam here.
                    default:

                        _BeamCastInfo[0].DamageUnit = new CDamageUnit(_Weapon.CharacterBehavior, _Weapon.CharacterBehavior.Team, _Weapon.CharacterBehavior.AllyTeam, OverDriverOn ? _Weapon.WeaponEntry.Damage * _Weapon.WeaponEntry.ChargeDamageBonus : _Weapon.WeaponEntry.Damage, _Weapon.WeaponEntry.DamageType, _Weapon.WeaponEntry.ArmorPenetrationPercent, 0f);
                        _BeamCastInfo[0].RayLocation = _Weapon.Location + new Vector2(_Weapon.Direction.X * _Weapon.WeaponEntry.BarrelLength, _Weapon.Direction.Y * _Weapon.WeaponEntry.BarrelLength);
                        _BeamCastInfo[0].RayDirectionAndLength = _Weapon.Direction * _CurrentRange;

                        _Weapon.CharacterBehavior.GameObject.Scene.ProcessBeam(_BeamCastInfo[0]);
                        _BeamCastInfo[0].Update();
                        
                        break;
                }

                // Each muzzle particle follows the ray origin of the beam with the same index and
                // takes the same angle as the flash.
                if (MuzzleParticles != null)
                {
                    for (int i = 0; i < MuzzleParticles.Length; i++)
                    {
                        CGameObject GO = MuzzleParticles[i] as CGameObject;
                        {
                            if (GO != null)
                            {
                                GO.Location = _BeamCastInfo[i].RayLocation;
                                Vector2 TempDirection;
                                TempDirection = (_Weapon.Direction) * _Weapon.WeaponEntry.Speed;
                                float TempRotation = (float)Math.Atan2(TempDirection.Y, TempDirection.X);

                                foreach (IBehavior IB in GO.BehaviorList)
                                {
                                    if (IB as BEParticle != null)
                                        (IB as BEParticle).Particle.InitialAngle = TempRotation;
                                }
                            }
                        }
                    }
                }

                // Increment our frame counter
                _FrameCounter++;
                // With the default period of 5, the counter goes from 1 to 4 returning false, then
                // reaches 5, resets to 0 and returns true, so every fifth firing frame returns
                // true.
                if (_FrameCounter >= _FramePeriod)
                {
                    _FrameCounter = 0;
                    return true;
                }
                else 
                {
                    // On frames that return false, while IntroPlayed is false, a sound set is
                    // chosen. A pick of 2 or 1 selects that set when all three of its clips exist;
                    // otherwise the first set is used if complete, and if none is complete the
                    // current selection stays as it was.
                    if (!IntroPlayed)
                    {
                        NewLoopNum = Globals.Random.Next(0, 3);

                        if (NewLoopNum == 2 && Intro2 != null && Sustained2 != null && Outro2 != null)
                        {
                            CurrentIntro = Intro2;
                            CurrentSustained = Sustained2;
                            CurrentOutro = Outro2;
                        }
                        else if (NewLoopNum == 1 && Intro1 != null && Sustained1 != null && Outro1 != null)
                        {
                            CurrentIntro = Intro1;
                            CurrentSustained = Sustained1;
                            CurrentOutro = Outro1;
                        }
                        else if (Intro != null && Sustained != null && Outro != null)
                        {
                            CurrentIntro = Intro;
                            CurrentSustained = Sustained;
                            CurrentOutro = Outro;
                        }
                    }
                    return false; 
                }
            }
            else
            {
                // Cleanup runs only while the range is above zero. References are set to null
                // after deactivation, so the next burst spawns fresh muzzle objects.
                if (_CurrentRange > 0f)
                {
                    // Remove the muzzle flash and particles by making them inactive.
                    if (MuzzleFlash != null)
                    {
                        MuzzleFlash.Active = false;
                        MuzzleFlash = null;
                    }
                    if (MuzzleParticles != null)
                    {
                        foreach(CGameObject GO in MuzzleParticles)
                        {
                            if (GO != null)
                                GO.Active = false;
                        }
                        MuzzleParticles = null;
                    }
                }
                return false;
            }
        }

        public void Draw()
        {
            if (_Weapon.IsFiring)
            {
                foreach (CBeamCastInfo BI in _BeamCastInfo)
                {
                    BI.Draw();
                }
            }
        }

        public void ProcessSkillUnlocks()
        {
            // The beam count comes from the LaserWidthModifier stat, truncated to int. The field
            // is written directly and the list rebuilt here, with the same effect as the
            // NumberOfBeams setter.
            _NumberOfBeams = (int)Globals.PlayerState.GetStat(EStat.LaserWidthModifier).Value;
            InitializeBeams();
            foreach (CBeamCastInfo BCI in _BeamCastInfo)
            {
                // Replaces the TargetPenetrationCount that InitializeBeams gave each beam with the
                // LaserContacts stat, then rebuilds that beam's ribbon array after the count is
                // set.
                BCI.RayPenetrationCount = (int)Globals.PlayerState.GetStat(EStat.LaserContacts).Value;
                BCI.InitializeRibbonArray();
            }
        }

        private void InitializeBeams()
        {
            // Old beams are discarded, and each new beam takes the entry's BeamWidth, both primary
            // colors and TargetPenetrationCount. With a count of zero the list is left empty.
            _BeamCastInfo.Clear();
            for (int i = 0; i < _NumberOfBeams; i++)
            {
                CBeamCastInfo TempBeam = new CBeamCastInfo(this.Weapon.WeaponEntry.BeamWidth, this.Weapon.WeaponEntry.ColorPrimaryA, this.Weapon.WeaponEntry.ColorPrimaryB);
                TempBeam.RayPenetrationCount = _Weapon.WeaponEntry.TargetPenetrationCount;
                _BeamCastInfo.Add(TempBeam);
            }
        }

        public void StopAllSounds()
        {
            // Stops only the currently selected set; until Update has chosen one, all three are
            // null and nothing happens.
            if (CurrentIntro != null && CurrentIntro.SoundEffectInstance != null)
                CurrentIntro.SoundEffectInstance.Stop();
            if (CurrentOutro != null && CurrentOutro.SoundEffectInstance != null)
                CurrentOutro.SoundEffectInstance.Stop();
            if (CurrentSustained != null && CurrentSustained.SoundEffectInstance != null)
                CurrentSustained.SoundEffectInstance.Stop();
        }

        public void ClearParticles()
        {
            if (MuzzleParticles != null)
            {
                foreach (CGameObject GO in MuzzleParticles)
                {
                    if (GO != null)
                        GO.Active = false;
                }
                MuzzleParticles = null;
            }
            // Going through the setter empties the beam list via InitializeBeams; MuzzleFlash is
            // left as it is.
            this.NumberOfBeams = 0;
            MuzzleParticles = null;
        }
    }
}
