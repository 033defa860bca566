/*
 * Drives the player character each frame: it reads input from Globals.ControlManager and turns it
 * into movement, crouching, jumping, wall clinging, hovering, skills, weapons, grenades and a
 * timed shield, then picks the animation to show. State is split between this behavior's own
 * timers, flags and spawned effect objects and Globals.PlayerState, whose stats and skill unlocks
 * are read again on every Update. The constructor loads assets, Start links the sibling
 * BECharacter, BESprite and BEAdditionalAnimation behaviors, and Update and Draw rely on those
 * links. DoDamage handles incoming hits through reflection, shield, armor and health, and starts
 * the death sequence that Update finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Wellalor.Game;
using Wellalor.Game.AI_Modules;
using Wellalor.Game.Behavior;
using Wellalor.Game.Database;
using Wellalor.Game.Script;
using Wellalor.Game.Weapon;

using Wellalor.Manager;

using Wellalor.Graphics;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Player behavior that keeps no physics of its own; it steers the BECharacter found in Start
    /// by writing that behavior's flags (TryToDrop, TryToMountStairs, OnGround) and the owning
    /// object's Velocity, and reads back OnGround, wall contact and animation state to decide what
    /// to do next.
    /// </summary>
    public class BEPlayerController : IBehavior
    {
        /// <summary>
        /// Key returned by GetInstanceTypeCode; other behaviors in this code are located with
        /// FindBehavior and their own TypeCode in the same way.
        /// </summary>
        public static readonly string TypeCode = "BEPlayerController";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region internal data structures/variables

        /// <summary>
        /// Sibling character behavior looked up in Start. Update and Draw dereference it without
        /// checking for null, so Start has to run before either of them.
        /// </summary>
        private BECharacter _CharacterBehavior;
        /// <summary>
        /// Second animated layer on the same object; when the suited character is used, Start makes
        /// it play shoulder animations in place of the body's right-facing IDs.
        /// </summary>
        private BEAdditionalAnimation _AdditionalAnimation;
        /// <summary>
        /// Created in the constructor for the same game object. Update feeds it the muzzle position
        /// each frame and reads AimVector back for shots, grenades, the parasite core and reflected
        /// projectiles.
        /// </summary>
        private BETargetingSystem _TargetingSystem;
        /// <summary>
        /// Every BESprite on the game object, gathered in Start in BehaviorList order; the
        /// sprite-sheet fallback in Update drives index 0 and copies its frame to the rest.
        /// </summary>
        private List<BESprite> _AnimationSheetList;
        private Texture2D _GunStalk;
        private Texture2D _GunSprite;
        private Texture2D _JumpJetsLeftTexture;
        private Texture2D _JumpJetsRightTexture;
        /// <summary>
        /// Cloak amount from 0 (fully visible) up to 0.9 while cloaked; Draw copies it to every
        /// sprite layer and turns it into gun and jet alpha as 255 × (1 − factor).
        /// </summary>
        private float _CloakFactor = 0.0f;
        /// <summary>
        /// Milliseconds since the radiant burst began; −1 means no burst is running. Update keeps
        /// processing the burst until it reaches _RadiantBurstTimeLimit (3000 ms).
        /// </summary>
        private float _RadiantBurstTimer = -1.0f;
        private float _RadiantBurstTimeLimit = 3000f;
        /// <summary>
        /// Seconds left in which holding toward a wall keeps the character clinging; armed with
        /// _WallJumpStickTime (0.5 s) on first wall contact during a fall and cleared by landing or
        /// jumping.
        /// </summary>
        private float _WallJumpStickTimer = 0.0f;
        private float _WallJumpStickTime = 0.5f;
        /// <summary>
        /// True from first wall contact during a fall until landing or a jump press, so the stick
        /// timer is armed once per contact rather than every frame.
        /// </summary>
        private bool _StickingToWall = false;

        //The interval until the player can jump again.
        private float postJumpCounter;
        private float jumpCounter;
        private float jumpSlowThreshold;
        private float fireCounter;
        private float _HitTimer;
        private float _HitThreshold;
        /// <summary>
        /// Milliseconds the grenade button has been held, capped at throwLimit (1000 ms); on
        /// release the toss speed scales with throwTimer / throwLimit and the timer goes back to 0.
        /// </summary>
        private float throwTimer;
        private float throwLimit;
        private float throwPower;
        private float throwMinPower;
        /// <summary>
        /// Hover budget counter: set to 1 in Start and on landing, increased by frame milliseconds
        /// while hovering, and hover is allowed while it stays at or below the HoverDuration stat.
        /// </summary>
        private float currentHoverDuration;
        /// <summary>
        /// Milliseconds the current cloak has lasted; the cloak ends when this reaches the
        /// MaxCloakingTimer stat, and any shot also resets it.
        /// </summary>
        private float cloakingTimer;
        private float cloakingLimit;
        /// <summary>
        /// Both in milliseconds: StunPlayer sets the limit and zeroes the timer, and Update counts
        /// the timer up by frame milliseconds until it reaches the limit.
        /// </summary>
        private float _StunLimit;
        private float _StunTimer;
        /// <summary>
        /// Milliseconds of dash left. While above zero, Update overwrites horizontal velocity with
        /// BoostVolume in the facing direction after normal steering has run.
        /// </summary>
        private float _BoostTimer;
        private float _BoostCooldown;
        /// <summary>
        /// Milliseconds of 1.5× weapon damage for ballistic, energetic and explosive weapons, set
        /// to _ShieldWeaponDmgBoostLimit (3000 ms) by shield absorb skills in DoDamage; Update
        /// subtracts frame time from them with no floor and tests them against zero.
        /// </summary>
        private float _BallisticBoost;
        private float _EnergyBoost;
        private float _ExplosiveBoost;
        /// <summary>
        /// Milliseconds during which Update keeps the shield duration full after a melee hit
        /// absorbed with IronDog enabled.
        /// </summary>
        private float _IronDogTimer;
        private float _ShieldWeaponDmgBoostLimit;
        private float _SoftAimModifier = 1f;
        /// <summary>
        /// Seconds after a wall jump during which left and right input cannot change velocity, so
        /// the push off the wall is not cancelled by holding toward it; a wall jump sets it to
        /// _WallJumpTimerSet (0.1 s).
        /// </summary>
        private float _WallJumpTimer = 0.0f;
        private float _WallJumpTimerSet = 0.1f;
        /// <summary>
        /// Elemental immunity timers in milliseconds, set to 600000 (ten minutes) by EnviroProofing
        /// on a reflected hit; while one is above zero, DoDamage discards hits of that element
        /// before any shield or health change.
        /// </summary>
        private float _FireImmunityTimer;
        private float _ElectricityImmunityTimer;
        private float _PoisonImmunityTimer;
        /// <summary>
        /// Hit points of the health-based shield. DoDamage subtracts each absorbed hit's full
        /// amount, Update refills it toward the ShieldStrength stat, and reaching zero breaks the
        /// shield.
        /// </summary>
        private float _ShieldHealth;
        private float _ShieldRechargeRate;
        /// <summary>
        /// Skill cooldowns in milliseconds, counted down in the Cooldown Updates block of Update
        /// and reported by GetCooldown.
        /// </summary>
        private float _CloakCooldown;
        private float _CCloudCooldown;
        private float _CBurstCooldown;
        /// <summary>
        /// Jumps used since last touching ground; _JumpCountMax is reset to 1 every Update and
        /// raised to 2 when the DoubleJump unlock exists.
        /// </summary>
        private int _JumpCount = 0;
        private int _JumpCountMax = 1;
        
        /// <summary>
        /// Set on every frame the jump button stays held, so holding it cannot start another ground
        /// jump; cleared as soon as the button is released.
        /// </summary>
        private bool _JumpInputCatcher = false;
        /// <summary>
        /// True after a ground or double jump until the jump button is released; while it is set,
        /// the sustained-jump boost applies and no further jump can start.
        /// </summary>
        private bool postJump;
        private bool jumping;
        private bool doubleJumpOn;
        private bool wallJumpOn;
        /// <summary>
        /// Persists across frames: set by down input on the ground or by a blocked standing box,
        /// and cleared only when the character wants to stand and the standing box is free.
        /// </summary>
        private bool crouching;
        private bool _LeftFacing;
        private bool okayToFire;
        private bool justHit;
        /// <summary>
        /// While true, Update ignores movement, jump and fire input, but timers, cooldowns and
        /// animation selection keep running.
        /// </summary>
        private bool _Frozen = false;
        /// <summary>
        /// Set by DoDamage when health reaches zero. Update then skips all input handling and
        /// deactivates the object once the death animation stops playing.
        /// </summary>
        private bool _IsDying;
        private bool _IsStunned;
        /// <summary>
        /// Chooses between the parry-style timing shield and the health-based shield; Update flips
        /// it while F7 is down.
        /// </summary>
        private bool _TimingBasedShield = false;
        private bool _ShieldBroken = false;

        /// <summary>
        /// These flags are rewritten every Update from the skill unlocks in Globals.PlayerState, so
        /// a value set from outside lasts at most until the next Update.
        /// </summary>
        private bool _DashEnabled            = false;
        private bool _CloakEnabled           = false;
        private bool _CBurstEnabled          = false;
        private bool _CCloudEnabled          = false;
        /// <summary>
        /// "NA" stands for no skill and no weapon; Start and SetEquippedWeapon compare against it.
        /// </summary>
        private string _ActiveSkillID        = "NA";
        private string _EquippedWeaponID     = "NA";

        /// <summary>
        /// Ping state: a ping press sets IsPinging and fills the timer with _PingDuration (5 s),
        /// and Update counts it down in seconds and clears IsPinging at zero.
        /// </summary>
        private bool _IsPinging              = false;
        private float _PingTimer             = 0.0f;
        private float _PingDuration          = 5.0f;

        /// <summary>
        /// Seconds the skill button (_BTimer) and weapon-switch button (_YTimer) have been held;
        /// once past _HoldTime (0.75 s) or _HoldTimeY (0.1 s) the matching overlay opens.
        /// </summary>
        private float _BTimer                = 0.0f;
        private float _YTimer                = 0.0f;
        private float _HoldTime              = 0.75f;
        private float _HoldTimeY             = 0.1f;
        /// <summary>
        /// True while an overlay is open; movement, jumping, firing, grenades and skills check it
        /// so held directions go to the overlay instead of the character.
        /// </summary>
        private bool  _InSkillSelection      = false;

        /// <summary>
        /// Skill activation is edge-based: _PressedSkillButton latches on press, and
        /// _ReleasedSkillButton is true for the single Update in which the button is let go after
        /// such a press.
        /// </summary>
        private bool _PressedSkillButton      = false;
        private bool _ReleasedSkillButton     = false;

        /// <summary>
        /// Muzzle offset from the object's world location, chosen by facing and crouch in the
        /// Shooting block of Update.
        /// </summary>
        private Vector2 bulletSpawnLoc;

        private CWeapon _EquippedWeapon = null;
        private float _BlasterIntervalTimer = 0.0f;
        private bool _BlasterCanFire = true;
        private bool _HideWeapon = false;

        /// <summary>
        /// Index 0 is the standing box and index 1 the crouching box, both relative to the object
        /// location.
        /// </summary>
        private Rectangle[] _CollisionBoxes;

        //Sound Effects
        private SoundEffect _JumpingEffect;
        /// <summary>
        /// Plain SoundEffect fields are played directly as one-shots; each base effect with its 1
        /// and 2 variants forms a set of three from which the Play...SFX helpers pick one at
        /// random.
        /// </summary>
        private SoundEffect _LandingEffect;
        private SoundEffect _ShieldActivateEffect;
        private SoundEffect _ShieldBreakingEffect;
        private SoundEffect _ShieldReflectEffect;
        private SoundEffect _JumpJetsEffect;
        private SoundEffect _DashFX;
        private SoundEffect _StealthFX;
        private SoundEffect _CompanionCoreSpawnSFX;
        private SoundEffect _CompanionCoreSpawnSFX1;
        private SoundEffect _CompanionCoreSpawnSFX2;
        private SoundEffect _ParasiteCoreSpawnSFX;
        private SoundEffect _DeathSoundEffect;
        private SoundEffect _JumpingEffect1;
        private SoundEffect _JumpingEffect2;
        private SoundEffect _LandingEffect1;
        private SoundEffect _LandingEffect2;
        private SoundEffect _DeathSoundEffect1;
        private SoundEffect _DeathSoundEffect2;
        private SoundEffect _DashFX1;
        private SoundEffect _DashFX2;
        private SoundEffect _ShieldBreakingEffect1;
        private SoundEffect _ShieldBreakingEffect2;
        private SoundEffect _ShieldReflectEffect1;
        private SoundEffect _ShieldReflectEffect2;
        private SoundEffect _StealthFX1;
        private SoundEffect _StealthFX2;

        private SoundEffect _GrenadeThrowSFX;
        private SoundEffect _GrenadeThrowSFX1;

        private SoundEffect _GrenadeThrowSFX2;

        private SoundEffect _GrenadeExplodeSFX;
        private SoundEffect _GrenadeExplodeSFX1;
        private SoundEffect _GrenadeExplodeSFX2;
        private SoundEffect _GrenadeBounceSFX;
        private SoundEffect _GrenadeBounceSFX1;
        private SoundEffect _GrenadeBounceSFX2;
        private SoundEffect _GrenadeVortexSFX;

        private SoundEffect _JumpJetsStartEffect;
        private SoundEffect _JumpJetsStopEffect;

        private SoundEffect _LowHealthAlert;

        /// <summary>
        /// CSoundEffect wrappers expose a SoundEffectInstance whose State can be queried; the hurt,
        /// running and walking sets use that to avoid starting a new sound while one is still
        /// playing.
        /// </summary>
        private CSoundEffect DamagedSEffect;
        private CSoundEffect DamagedSEffect1, DamagedSEffect2;
        private CSoundEffect RunningSoundEffect;
        private CSoundEffect WalkingSoundEffect;

        private CSoundEffect JumpJetsEffect;
        private CSoundEffect RunningSoundEffect1,RunningSoundEffect2;
        private CSoundEffect WalkingSoundEffect1, WalkingSoundEffect2;

        private CSoundEffect LowHealtAlert;

        /// <summary>
        /// Damage unit processed every frame while the radiant burst runs; created in DoDamage with
        /// half the absorbed damage.
        /// </summary>
        private CDamageUnit _RadiantDamageUnit;

        /// <summary>
        /// Characters passed to ProcessExplosion on each frame of a radiant burst; the list is
        /// cleared when the burst ends.
        /// </summary>
        private List<BECharacter> ExplosionHitCharacters;
        private CGameObject RadiantAnimation;

        private CGameObject DashAnimation;

        /// <summary>
        /// Particle emitter spawned while wall-sliding and moved to the character's lower corner
        /// each frame; when the slide ends it is told to finish as a one-shot and the reference is
        /// dropped.
        /// </summary>
        private CGameObject WallSlideEmmiter;

        /// <summary>
        /// Spawned companion core, or null when none exists. A new core can only spawn while this
        /// is null, its cooldown only counts down while it is null, and Update nulls it once the
        /// object goes inactive.
        /// </summary>
        public CGameObject CompanionCore;
        /// <summary>
        /// Jump-jet object spawned when hovering starts and parented to the player; landing
        /// unparents, deactivates and forgets it.
        /// </summary>
        private CGameObject JumpJets;

        private AIMOrbit CompanionCoreOrbit;

        /// <summary>
        /// Grenade charge particle shown while the grenade button is held; deactivated and
        /// forgotten when the grenade is thrown.
        /// </summary>
        private BEParticle GrenadeThrowAnimation;
        private CGameObject DeathParticles;
        /// <summary>
        /// Element and remaining count for EnvironmentalMimic shield bursts; a reflected elemental
        /// hit stores three, and each shield press spends one.
        /// </summary>
        private EElementType _BurstElementType;
        private int _ShieldBurstsRemaining;

        private Texture2D _PingArrow;

        /// <summary>
        /// Elemental shield particle for the current mimic element; Update spawns, moves and kills
        /// it, and CheckMimicCollision tests enemies against its box.
        /// </summary>
        private CGameObject _EnviroShieldParticle;
        /// <summary>
        /// Angle of the last shield ping, written by DoDamage.
        /// </summary>
        private float _ShieldAbsorbAngle;
        #endregion

        /// <summary>
        /// Construct a player controller.
        /// </summary>
        /// <param name="GameObject">The game object that owns the behavior.</param>
        /// <returns>The player controller.</returns>
        public BEPlayerController(CGameObject GameObject)
            : base(GameObject)
        {
            // If being constructed with a null game object, just return before initializing.
            // It means the behavior is being deserialized.
            if (GameObject == null)
                return;

            // Initialize lists.
            _AnimationSheetList = new List<BESprite>();

            // Initialize collision boxes for the avatar's two positions.
            _CollisionBoxes = new Rectangle[2];
            // Both boxes share X, width and bottom edge (−8 + 55 = 5 + 42 = 47), so switching to
            // the crouching box only lowers the top by 13 units and the feet stay in place.
            _CollisionBoxes[0] = new Rectangle(-50, -8, 115, 55); // standing position
            _CollisionBoxes[1] = new Rectangle(-50, 5, 115, 42); // crouching position
            _TargetingSystem = new BETargetingSystem(GameObject);
            // Textures loaded here are used by Draw; _GunSprite is replaced with the equipped
            // weapon's world texture on each Draw, so the loaded one shows only when no weapon is
            // equipped.
            _GunStalk = Globals.ResourceManager.LoadTexture2D("Textures\\WellalorGunStalk");
            _GunSprite = Globals.ResourceManager.LoadTexture2D("Textures\\WellalorGun");
            _JumpJetsLeftTexture = Globals.ResourceManager.LoadTexture2D(Globals.BasePlayerStats.JumpJetsLeftTextureFX);
            _JumpJetsRightTexture = Globals.ResourceManager.LoadTexture2D(Globals.BasePlayerStats.JumpJetsRightTextureFX);
            _PingArrow    = Globals.ResourceManager.LoadTexture2D("Interface/DoorArrowBackward");
            GameObject.CollisionBox = _CollisionBoxes[0];
            jumpSlowThreshold = 120f;
            _HitTimer = 0f;
            _HitThreshold = 500f; // .5 second delay on being able play hit sound after being hit
            justHit = false;
            throwTimer = 0f;
            throwLimit = 1000f; // 1 second throw with full power
            // throwMinPower (25) and throwPower (40) are used by the grenade charge and throw
            // formulas in Update.
            throwMinPower = 25f;
            throwPower = 40f;
            currentHoverDuration = 0f;
            _ShieldWeaponDmgBoostLimit = 3000f;
            bulletSpawnLoc = new Vector2(0, 0);
            _LeftFacing = false;
            ExplosionHitCharacters = new List<BECharacter>();

            // Each asset load sits in its own try block so a missing sound only leaves its own
            // field null; every later use of these fields checks for null before playing.
            try
            {
                _JumpingEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DidJumpEffect);
            }
            catch
            {
                Globals.Console.Print("unable to Load JumpingEffect");
            }
            try
            {
                _JumpingEffect1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DidJumpEffect1);
            }
            catch
            {
                Globals.Console.Print("unable to Load JumpingEffect1");
            }
            try
            {
                _JumpingEffect2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DidJumpEffect2);
            }
            catch
            {
                Globals.Console.Print("unable to Load JumpingEffect2");
            }

            try
            {
                _LandingEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.LandedEffect);
            }
            catch
            {
                Globals.Console.Print("unable to Load LandingEffect");
            }
            try
            {
                _LandingEffect1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.LandedEffect1);
            }
            catch
            {
                Globals.Console.Print("unable to Load LandingEffect1");
            }
            try
            {
                _LandingEffect2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.LandedEffect2);
            }
            catch
            {
                Globals.Console.Print("unable to Load LandingEffect2");
            }

            // A failed load here, and in several blocks below, prints nothing; the field just
            // stays null and its sound never plays.
            try
            {
                _ShieldActivateEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ShieldActivateSoundFX);
            }
            catch
            {
            }

            try
            {
                _ShieldBreakingEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ShieldBreakSoundFX);
            }
            catch
            {
                Globals.Console.Print("unable to Load ShieldBreakSFX");
            }
            try
            {
                _ShieldBreakingEffect1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ShieldBreakSoundFX);
            }
            catch
            {
                Globals.Console.Print("unable to Load ShieldBreakSFX1");
            }
            try
            {
                _ShieldBreakingEffect2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ShieldBreakSoundFX1);
            }
            catch
            {
                Globals.Console.Print("unable to Load ShieldBreakSFX2");
            }

            try
            {
                _ShieldReflectEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ShieldDeflectSoundFX);
            }
            catch
            {
                Globals.Console.Print("unable to Load ShieldReflectSFX");
            }
            try
            {
                _ShieldReflectEffect1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ShieldDeflectSoundFX1);
            }
            catch
            {
                Globals.Console.Print("unable to Load ShieldReflectSFX1");
            }
            try
            {
                _ShieldReflectEffect2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ShieldDeflectSoundFX2);
            }
            catch
            {
                Globals.Console.Print("unable to Load ShieldReflectSFX2");
            }

            try
            {
                _JumpJetsEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.JumpJetsFX);
            }
            catch
            {
                
            }
            try
            {
                _JumpJetsStartEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.JumpJetsStartFX);
            }
            catch
            {

            }
            try
            {
                _JumpJetsStopEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.JumpJetsStopFX);
            }
            catch
            {

            }

            try
            {
                _DashFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DashFX);
            }
            catch
            {
                Globals.Console.Print("unable to Load Dash Effect");
            }
            try
            {
                _DashFX1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DashFX1);
            }
            catch
            {
                Globals.Console.Print("unable to Load Dash Effect1");
            }
            try
            {
                _DashFX2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DashFX2);
            }
            catch
            {
                Globals.Console.Print("unable to Load Dash Effect2");
            }

            try
            {
                _StealthFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.StealthFX);
            }
            catch
            {

            }
            try
            {
                _StealthFX1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.StealthFX1);
            }
            catch
            {

            }
            try
            {
                _StealthFX2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.StealthFX2);
            }
            catch
            {

            }

            try
            {
                _CompanionCoreSpawnSFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.CompanionCoreDeployFX);
            }
            catch
            {

            }
            try
            {
                _CompanionCoreSpawnSFX1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.CompanionCoreDeployFX1);
            }
            catch
            {

            }
            try
            {
                _CompanionCoreSpawnSFX2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.CompanionCoreDeployFX2);
            }
            catch
            {

            }

            try
            {
                _ParasiteCoreSpawnSFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ParasiteCoreDeployFX);
            }
            catch
            {

            }

            try
            {
                _DeathSoundEffect = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DeathSoundFX);
            }
            catch
            {

            }
            try
            {
                _DeathSoundEffect1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DeathSoundFX1);
            }
            catch
            {

            }
            try
            {
                _DeathSoundEffect2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.DeathSoundFX2);
            }
            catch
            {

            }

            try
            {
                _GrenadeThrowSFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeThrowFX);
            }
            catch
            {

            }
            try
            {
                _GrenadeThrowSFX1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeThrowFX1);
            }
            catch
            {

            }
            try
            {
                _GrenadeThrowSFX2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeThrowFX2);
            }
            catch
            {

            }

            try
            {
                _GrenadeExplodeSFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeExplodeFX);
            }
            catch
            {

            }
            try
            {
                _GrenadeExplodeSFX1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeExplodeFX1);
            }
            catch
            {

            }
            try
            {
                _GrenadeExplodeSFX2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeExplodeFX2);
            }
            catch
            {

            }

            try
            {
                _GrenadeBounceSFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeBounceFX);
            }
            catch
            {

            }
            try
            {
                _GrenadeBounceSFX1 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeBounceFX1);
            }
            catch
            {

            }
            try
            {
                _GrenadeBounceSFX2 = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeBounceFX2);
            }
            catch
            {

            }

            try
            {
                _GrenadeVortexSFX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.GrenadeVortexFX);
            }
            catch
            {

            }
            try
            {
                _LowHealthAlert = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.LowHealthAlert);
            }
            catch
            {

            }
            

            // The jump-jet sound is wrapped once and its instance stopped right away; Update
            // starts that same instance when hovering begins and stops it on landing.
            if (_JumpJetsEffect != null)
            {
                JumpJetsEffect = new CSoundEffect(_GameObject, _JumpJetsEffect, 1f, true);
                JumpJetsEffect.SoundEffectInstance.Stop();
            }

            // jj is reused as a scratch variable for each CSoundEffect source below; a null result
            // leaves the matching wrapper null.
            SoundEffect jj;

            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.WasHitEffect);
                if (jj != null)
                {
                    DamagedSEffect = new CSoundEffect(_GameObject, jj, 1f, false);
                }
            }
            catch
            {
                Globals.Console.Print("unable to Load WasHitEffect");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.WasHitEffect1);
                if (jj != null) DamagedSEffect1 = new CSoundEffect(_GameObject, jj, 1f, false);
            }
            catch
            {
                Globals.Console.Print("unable to Load WasHitEffect1");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.WasHitEffect2);
                if (jj != null) DamagedSEffect2 = new CSoundEffect(_GameObject, jj, 1f, false);
            }
            catch
            {
                Globals.Console.Print("unable to Load WasHitEffect2");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.RunningSoundFX);
                if (jj != null) RunningSoundEffect = new CSoundEffect(_GameObject, jj, 1f, false);
            }
            catch
            {
                Globals.Console.Print("unable to Load Running Sound Effect");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.RunningSoundFX1);
                if (jj != null) RunningSoundEffect1 = new CSoundEffect(_GameObject, jj, 1f, false);
            }
            catch
            {
                Globals.Console.Print("unable to Load Running Sound Effect 1");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.RunningSoundFX2); 
                if (jj != null) RunningSoundEffect2 = new CSoundEffect(_GameObject, jj, 1f, false); 
            }
            catch
            {
                Globals.Console.Print("unable to Load Running Sound Effect 2");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.WalkingSoundFX);
                if (jj != null) WalkingSoundEffect = new CSoundEffect(_GameObject, jj, 1f, false);
            }
            catch
            {
                Globals.Console.Print("unable to Load Walking Sound Effect");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.WalkingSoundFX1);
                if (jj != null) WalkingSoundEffect1 = new CSoundEffect(_GameObject, jj, 1f, false);
            }
            catch
            {
                Globals.Console.Print("unable to Load Walking Sound Effect 1");
            }
            try
            {
                jj = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.WalkingSoundFX2);
                if (jj != null) WalkingSoundEffect2 = new CSoundEffect(_GameObject, jj, 1f, false);
            }
            catch
            {
                Globals.Console.Print("unable to Load Walking Sound Effect 2");
            }
            // Wraps the low-health sound loaded above; Update plays it while health is under a
            // quarter of the base maximum and stops it otherwise.
            try
            {
                if (_LowHealthAlert != null)
                {
                    LowHealtAlert = new CSoundEffect(_GameObject, _LowHealthAlert, .75f, true);
                    
                }
            }

            catch
            {
                Globals.Console.Print("unable to Load Low Health Alert SFX");
            }
            okayToFire = true;

        }
        #region Properties
        /// <summary>
        /// The setter stores the value as given; Draw copies it to every sprite layer and uses 1 −
        /// value as the alpha of the gun and jets.
        /// </summary>
        public float CloakFactor
        {
            get { return _CloakFactor; }
            set
            {
                _CloakFactor = value;
            }
        }

        public BECharacter CharacterBehavior
        {
            get { return _CharacterBehavior; }
        }
        public BETargetingSystem TargetingSystem
        {
            get { return _TargetingSystem; }
        }

        /// <summary>
        /// Other code can set this to lock the player's controls without stopping Update.
        /// </summary>
        public bool Frozen
        {
            get { return _Frozen; }
            set { _Frozen = value; }
        }

        public bool IsPinging //returns if look ahead ping is active
        {
            get { return _IsPinging; }
        }
        public float PingTimer //returns how much time is left for the ping
        {
            get { return _PingTimer; }
        }
        public float PingDuration //returns how long a ping ability should be active when turned on
        {
            get { return _PingDuration; }
        }

        private EElementType _ShieldMimicEType = EElementType.None;
        public EElementType ShieldMimicEType
        {
            get { return _ShieldMimicEType; }
        }

        private EDamageType _ShieldMimicType = EDamageType.Melee;
        public EDamageType ShieldMimicType
        {
            get { return _ShieldMimicType; }
        }

        private float _ShieldMimicDamage = 0f;
        public float ShieldMimicDamage
        {
            get { return _ShieldMimicDamage; }
        }

        /// <summary>
        /// True while a dash is running, i.e. _BoostTimer has milliseconds left.
        /// </summary>
        public bool GetBoosState()
        {
            return _BoostTimer > 0f;
        }

        public bool DashEnabled
        {
            get { return _DashEnabled; }
            set { _DashEnabled = value; }
        }
        public bool CloakEnabled
        {
            get { return _CloakEnabled; }
            set { _CloakEnabled = value; }
        }
        public bool CBurstEnabled
        {
            get { return _CBurstEnabled; }
            set { _CBurstEnabled = value; }
        }
        public bool CCloudEnabled
        {
            get { return _CCloudEnabled; }
            set { _CCloudEnabled = value; }
        }

        public string ActiveSkillID
        {
            get { return _ActiveSkillID; }
            set { _ActiveSkillID = value; }
        }
        public string EquippedWeaponID
        {
            get { return _EquippedWeaponID; }
            set { _EquippedWeaponID = value; }
        }

        public float BTimer
        {
            get { return _BTimer; }
        }

        public CWeapon EquippedWeapon
        {
            get { return _EquippedWeapon; }
        }

        /// <summary>
        /// Health, armor and jump values are not stored in this behavior; these properties read
        /// Globals.PlayerState on every access.
        /// </summary>
        public float CurrentHealth
        {
            get { return Globals.PlayerState.Health; }
        }

        public float ArmorStrength
        {
            get { return Globals.PlayerState.GetStat(EStat.ArmorStrength).Value; }
        }

        public float JumpImpulseStrength
        {
            get { return Globals.PlayerState.GetStat(EStat.JumpImpulseStrength).Value; }
        }

        public float JumpSustainedTime
        {
            get { return Globals.PlayerState.GetStat(EStat.JumpSustainedTime).Value; }
        }

        public float JumpSustainedStrength
        {
            get { return Globals.PlayerState.GetStat(EStat.JumpSustainedStrength).Value; }
        }

        public bool LeftFacing
        {
            get { return _LeftFacing; }
            set { _LeftFacing = value; }
        }

        /// <summary>
        /// Aim values come from the targeting system, which Update refreshes near its start.
        /// </summary>
        public Vector2 AimLocation
        {
            get { return _TargetingSystem.AimLocation; }
        }

        public Vector2 AimVector
        {
            get { return _TargetingSystem.AimVector; }
        }

        public float ReloadPercent
        {
            get { return _TargetingSystem.ReloadPercent; }
        }
        
        /// <summary>
        /// Update does not touch the blaster timer or flag; they are kept here for other code to
        /// read and write, and Clear resets them.
        /// </summary>
        public float BlasterIntervalTimer
        {
            get { return _BlasterIntervalTimer; }
            set { _BlasterIntervalTimer = value; }
        }

        public bool BlasterCanFire
        {
            get { return _BlasterCanFire; }
            set { _BlasterCanFire = value; }
        }

        public bool HideWeapon
        {
            get { return _HideWeapon; }
            set { _HideWeapon = value; }
        }


        /// <summary>
        /// Ratio of remaining shield time to the full 0.5 s duration, computed in Update and handed
        /// to the shield visual as its Strength.
        /// </summary>
        private float _ShieldPercent;
        /// <summary>
        /// 1 during the perfect window (reflecting), 0.75 for the rest of the active duration, and
        /// 0 once the duration has run out.
        /// </summary>
        private float _ShieldStrength;
        public float ShieldStrength
        {
            get { return _ShieldStrength; }
        }

        /// <summary>
        /// Shield timing in seconds: a press sets the current duration to 0.5, and while more than
        /// 0.5 − 0.125 = 0.375 remains the shield is at full strength and reflects.
        /// </summary>
        private float _ShieldDuration       = 0.5f;
        private float _ShieldDurationCurrent = 0f;
        private float _ShieldPerfectWindow   = 0.125f;
        #endregion
        /// <summary>
        /// Opacity of the shield ping, set to 1 by DoDamage on a hit and faded back toward 0 in
        /// Update.
        /// </summary>
        private float _ShieldAbsorbOpacity = 0f;



        #region BehaviorMethods
        /// <summary>
        /// Method called on a game object upon being added to a scene.
        /// </summary>
        public override void Start()
        {
            _GameObject.CollisionType = ECollisionType.Character;
            // Shield visual: its Strength follows _ShieldPercent every Update, DoDamage pings it
            // from the attacker's direction, and Draw renders it each frame.
            _ShieldRenderable = new FXShield(9, 450);
            _ShieldRenderable.Texture = Globals.ResourceManager.LoadTexture2D("Textures/ShieldCell");
            _ShieldRenderable.Color = Color.Cyan;

            // Starts with the same hover budget value that landing restores.
            currentHoverDuration = 1.0f;
            _ShieldRechargeRate = Globals.PlayerState.GetStat(EStat.ShieldChargeGatherRate).Value;

            // Sprite behaviors are collected in BehaviorList order; the sprite-sheet fallback
            // treats the first one as the master sheet whose playback state decides when a new
            // frame is chosen.
            foreach (IBehavior behavior in _GameObject.BehaviorList)
            {
                BESprite sheetBehavior = behavior as BESprite;
                if (sheetBehavior != null)
                {
                    _AnimationSheetList.Add(sheetBehavior);
                }
            }
            // The character behavior gets a back reference to this controller; the credits room
            // uses the suitless character entry instead of the suited one.
            _CharacterBehavior = GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            if (_CharacterBehavior != null)
            {
                _CharacterBehavior.PlayerController = this;

                if (!_GameObject.Scene.CreditsRoom) // if the credits scene is loaded, load WellalorNoSuit
                    _CharacterBehavior.CharacterEntryID = "Wellalor";
                else 
                    _CharacterBehavior.CharacterEntryID = "WellalorNoSuit";
            }
            
            // With the suited character, the additional layer is placed at depth −1 and remaps
            // each right-facing body animation to its shoulder counterpart; any other character
            // empties the remap table so the layer has nothing extra to play.
            _AdditionalAnimation = GameObject.FindBehavior(BEAdditionalAnimation.TypeCode) as BEAdditionalAnimation;
            if (_AdditionalAnimation != null)
            {
                if (_CharacterBehavior.CharacterEntryID == "Wellalor")
                {
                    _AdditionalAnimation.Depth = -1;
                    _AdditionalAnimation.CharacterBehavior = _CharacterBehavior;
                    _AdditionalAnimation.CharacterEntryID = "Wellalor";
                    _AdditionalAnimation.AnimationRemapDictionary.Clear();
                    _AdditionalAnimation.AnimationRemapDictionary.Add("IdleR", "IdleShoulder");
                    _AdditionalAnimation.AnimationRemapDictionary.Add("TrotR", "TrotShoulder");
                    _AdditionalAnimation.AnimationRemapDictionary.Add("RunR", "RunShoulder");
                    _AdditionalAnimation.AnimationRemapDictionary.Add("CrawlR", "CrawlShoulder");
                    _AdditionalAnimation.AnimationRemapDictionary.Add("JumpR", "JumpShoulder");
                    _AdditionalAnimation.AnimationRemapDictionary.Add("StunR", "StunShoulder");
                    _AdditionalAnimation.AnimationRemapDictionary.Add("WallClingR", "WallClingShoulder");
                }
                else
                {
                    _AdditionalAnimation.AnimationRemapDictionary.Clear();
                }
            }
            // Initial idle pose follows whatever facing was set before Start ran.
            if (_LeftFacing)
            {
                _CharacterBehavior.PlayAnimation("IdleL", 0);
            }
            else 
            {
                _CharacterBehavior.PlayAnimation("IdleR", 0);
            }

            // Hold timers and selection mode are reset and both overlays closed at once, so
            // nothing from a previous scene stays open.
            _BTimer = 0f;
            _YTimer = 0f;
            _InSkillSelection = false;

            GameObject.Scene.PlayState.SkillOverlay.DeActivateNow();
            GameObject.Scene.PlayState.WeaponOverlay.DeActivateNow();
            
            // Skill ID, mimic element and damage, and the equipped weapon are restored from
            // Globals.PlayerState; an "NA" weapon ID leaves no weapon equipped.
            _ActiveSkillID = Globals.PlayerState.ActiveSkillID;
            _ShieldMimicEType = Globals.PlayerState.ShieldMimicEType;
            _ShieldMimicDamage = Globals.PlayerState.ShieldMimicDamage;

            if (Globals.PlayerState.EquippedWeaponID != "NA")
            {
                SetEquippedWeapon(Globals.PlayerState.EquippedWeaponID);
            }
            else
            {
                _EquippedWeapon = null;
            }

            // Starting in this scene marks its room as explored in the player state.
            Globals.PlayerState.SetRoomExploreState(_GameObject.Scene.CurrentRoom, ERoomExploreState.Explored);
        }

        /// <summary>
        /// Sets the equipped weapon to the graphics and behavior specified by the supplied weapon entry ID
        /// </summary>
        /// <param name="WeaponEntryID"></param>
        public void SetEquippedWeapon(string WeaponEntryID)
        {
            // Switching to a different weapon ID clears the old weapon's particles, stops its
            // firing, drops it and resets the equipped hotkey index before the new weapon is
            // built.
            if (_EquippedWeapon != null)
            {
                if (_EquippedWeapon.WeaponEntry.ID != WeaponEntryID)
                {
                    
                    Globals.PlayerControllerBehavior.EquippedWeapon.ClearParticles();
                    _EquippedWeapon.IsFiring = false;
                    _EquippedWeapon = null;
                    Globals.PlayerState.EquippedHotKeyIndex = -1;
                }              
                
            }

            // An ID with no database entry leaves _EquippedWeapon as the block above left it: null
            // after a switch, or unchanged for the same ID.
            CWeaponEntry entry = Globals.WeaponDatabase.FindWeaponEntry(WeaponEntryID);

            if (entry != null)
            {
                _EquippedWeapon = new CWeapon();
                _EquippedWeapon.Initialize(_CharacterBehavior, WeaponEntryID);

                // Reuses a hotkey already bound to this weapon; failing that, binds the first
                // empty hotkey, and if none is free the equipped hotkey index stays −1.
                Globals.PlayerState.EquippedHotKeyIndex = Globals.PlayerState.FindIndexOfWeaponHotKey(WeaponEntryID);
                if (Globals.PlayerState.EquippedHotKeyIndex == -1)
                {
                    int emptyHK = Globals.PlayerState.FindIndexOfNextEmptyHotKey();
                    if (emptyHK >= 0)
                    {
                        Globals.PlayerState.BindHotKeyToWeapon(emptyHK, WeaponEntryID);
                        Globals.PlayerState.EquippedHotKeyIndex = emptyHK;
                    }
                }
            }

            // Calls into _EquippedWeapon after the block above. An unknown ID with no weapon
            // equipped leaves it null, so the call is skipped then.
            if (_EquippedWeapon != null) _EquippedWeapon.EvaluatePlayerSkillUnlocks();
            
            // The ID is saved to the player state even when no weapon entry was found for it.
            Globals.PlayerState.EquippedWeaponID = WeaponEntryID;
        }

        /// <summary>
        /// Update behavior.
        /// </summary>
        /// <param name="gameTime">The time elapsed since the last update.</param>
        public override void Update(GameTime gameTime)
        {
            // When ReadSkillTutorial is false, the skill tutorial script runs; the flag is set
            // before the script starts so later Updates do not start it again.
            if (!Globals.PlayerState.ReadSkillTutorial)
            {
                Globals.PlayerState.ReadSkillTutorial = true;
                C2Script script = Globals.ResourceManager.LoadScript("Scripts/SkillScript");
                if (script != null)
                {
                    script.GameObject = _GameObject;
                    script.ExecuteNow();
                }
            }

            // The toggle and the reset two lines below bracket UpdateTargetSystem, so level aim
            // affects the targeting pass of the frame in which the toggle key is pressed.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ToggleLevelAim))
                Globals.PlayerState.LevelAim = !Globals.PlayerState.LevelAim;
            // Soft-aim half angle comes from the weapon entry in degrees, is scaled by the
            // configured SoftAimMod and converted to radians; e.g. 10° × 1.5 = 15° ≈ 0.262 rad.
            // With no weapon, soft aim is 0.
            _TargetingSystem.SoftAimAngle = _EquippedWeapon != null ? _EquippedWeapon.WeaponEntry.SoftAimHalfAngle * Globals.Configuration.SoftAimMod * MathHelper.DegreesToRadians : 0f;
            // Targeting uses the muzzle offset computed in the Shooting block of the previous
            // Update, since bulletSpawnLoc is set further down; on the very first Update it is (0,
            // 0).
            _TargetingSystem.UpdateTargetSystem(_GameObject.LocationWorld + bulletSpawnLoc);
            Globals.PlayerState.LevelAim = false;
            
            //time before falling off wall, also effects the wall jumps
            _WallJumpTimer -= (float)(gameTime.ElapsedGameTime.TotalSeconds);
            // _WallJumpTimer above keeps decreasing below zero and movement tests it with <= 0;
            // the stick timer stops at or just below zero.
            if (_WallJumpStickTimer > 0.0f)
            {
                _WallJumpStickTimer -= (float)(gameTime.ElapsedGameTime.TotalSeconds);
            }

            // Jump limits and wall jump are rebuilt from the skill unlocks on every Update.
            _JumpCountMax = 1;
            if (Globals.PlayerState.GetSkillUnlock("DoubleJump") != null)
            {
                doubleJumpOn = true;
                _JumpCountMax = 2;
            }
            
            wallJumpOn = false;
            if (Globals.PlayerState.GetSkillUnlock("WallJump") != null)
            {
                wallJumpOn = true;
            }

            // The landing sound plays on each Update in which the character behavior reports
            // Landed.
            if (_CharacterBehavior.Landed) PlayLandingSFX(); 

            // Low-health alert: below 25% of the base maximum, e.g. under 25 for a maximum of 100,
            // Play is called on every frame the condition holds; otherwise the instance is
            // stopped. A hidden HUD also stops it.
            if (CurrentHealth < Globals.BasePlayerStats.HealthMax * .25 &&
                CurrentHealth >= 0f && !_GameObject.Scene.HideWellalorAndHUD)
            {
                if (LowHealtAlert != null) 
                { 
                    LowHealtAlert.SoundEffectInstance.Play();
                }
            }
            else
            {
                if (LowHealtAlert != null)
                {
                    LowHealtAlert.SoundEffectInstance.Stop();
                }
            }
                    
            
            // Each skill flag is cleared and set again only if its unlock exists and is Enabled,
            // so disabling a skill in the player state turns it off on the next Update.
            CloakEnabled = false;
            CPlayerState.CSkillUnlock skill = Globals.PlayerState.GetSkillUnlock("Stealth1");

            if (skill != null && skill.Enabled) CloakEnabled = true;

            DashEnabled = false;

            skill = Globals.PlayerState.GetSkillUnlock("Dash1");

            if (skill != null && skill.Enabled) DashEnabled = true;

            CBurstEnabled = false;

            skill = Globals.PlayerState.GetSkillUnlock("CompanionCore");

            if (skill != null && skill.Enabled) CBurstEnabled = true;

            CCloudEnabled = false;

            skill = Globals.PlayerState.GetSkillUnlock("ParasiteCore");

            if (skill != null && skill.Enabled) CCloudEnabled = true;

            // Stun counts up by frame milliseconds and ends once it reaches the limit StunPlayer
            // set.
            if (_IsStunned)
            {
                _StunTimer += gameTime.ElapsedGameTime.Milliseconds;
                if (_StunTimer >= _StunLimit)
                {
                    _IsStunned = false;
                    _StunTimer = 0f;
                }
            }


            #region Crouching Logic

            // If the standing box at the current position overlaps level geometry, the character
            // is forced into a crouch, e.g. after sliding under a low ceiling; such a forced
            // crouch also blocks jumping.
            Rectangle r = _CollisionBoxes[0];
            r.X += (int)_GameObject.LocationWorld.X;
            r.Y += (int)_GameObject.LocationWorld.Y;
            if (_GameObject.Scene.TestForClip(r))
            {
                crouching = true;
            }

            // TryToDrop and standingUp are recomputed every frame; holding down sets standingUp to
            // false, which keeps an existing crouch.
            _CharacterBehavior.TryToDrop = false;
            bool standingUp = true;

          // All input handling from here to the end of the grenade block is skipped while dying;
          // the timing shield test, animations, shield visual and boost logic after it still run.
          if (!_IsDying)
          {
            // Down with jump asks the character behavior to drop through a platform; down alone
            // crouches when grounded. Down is ignored during selection, while frozen and in the
            // credits room.
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveDown)
                && !_InSkillSelection
                && !_Frozen
                && !_GameObject.Scene.CreditsRoom)
            {
                if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonJump))
                {
                    _CharacterBehavior.TryToDrop = true;
                }
                else if (_CharacterBehavior.OnGround)
                {
                    crouching = true;
                }
                standingUp = false;
            }

            // In the air the character always counts as wanting to stand, so a crouch ends mid-air
            // once there is room for the standing box.
            if (!_CharacterBehavior.OnGround)
            {
                standingUp = true;
            }

            // Holding up asks the character behavior to mount stairs.
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveUp) && !_InSkillSelection)
                _CharacterBehavior.TryToMountStairs = true;
            else
                _CharacterBehavior.TryToMountStairs = false;

            #endregion

            // Touching ground resets the jump cycle and the hover budget, and removes the jump
            // jets, stopping their sound and playing the stop sound.
            if (_CharacterBehavior.OnGround)
            {
                //this allows the player to 'reset' jump when he hits the ground
                jumping = false;
                postJump = false;
                _JumpCount = 0;
                currentHoverDuration = 1.0f;

                if (JumpJets != null)
                {
                    JumpJets.Parent = null;
                    JumpJets.Active = false;
                    JumpJets = null;
                    if (JumpJetsEffect != null && JumpJetsEffect.SoundEffectInstance != null) JumpJetsEffect.SoundEffectInstance.Stop();
                    if (_JumpJetsStopEffect != null) _JumpJetsStopEffect.Play();
                }
            }

            #region Wall-sliding, Wall-jumping
            // Landing disarms wall sticking so the next wall contact arms the stick timer again.
            if (_CharacterBehavior.OnGround)
            {
                _StickingToWall = false;
                _WallJumpStickTimer = 0.0f;
            }
            // Wall sliding needs the WallJump unlock, no ground contact and downward motion
            // (positive Y is down).
            if (wallJumpOn && !_CharacterBehavior.OnGround && _GameObject.Velocity.Y > 0)
            {
                // On first contact the stick timer is armed. Holding toward the wall while it runs
                // caps fall speed at 0.2, resets the falling timer, shows the cling pose and keeps
                // the slide emitter at the lower-left corner of the collision box.
                if (_CharacterBehavior.OnWallLeft)
                {
                    if (!_StickingToWall)
                    {
                        _StickingToWall = true;
                        _WallJumpStickTimer = _WallJumpStickTime;
                    }
                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft)
                        && _WallJumpStickTimer > 0.0f)
                    {
                        if (_GameObject.Velocity.Y > 0.2f)
                        {
                            GameObject.Velocity.Y = .2f;
                        }
                        _CharacterBehavior.FallingTimer = 0f;
                        _CharacterBehavior.PlayAnimation("WallClingL", 0);
                        if (WallSlideEmmiter == null)
                            WallSlideEmmiter = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                                Globals.BasePlayerStats.WallSlideParticleEffect, 
                                false,
                                "Wall Slide Particle Emitter",
                                "",
                                (new Vector2(_GameObject.CollisionBoxWorld.Left,
                                                _GameObject.CollisionBoxWorld.Bottom)));
                        else
                            WallSlideEmmiter.Location = new Vector2(_GameObject.CollisionBoxWorld.Left,
                                                                    _GameObject.CollisionBoxWorld.Bottom);
                    }
                }
                else if (_CharacterBehavior.OnWallRight)
                {
                    // Mirror of the left-wall case, with the emitter at the lower-right corner.
                    if (!_StickingToWall)
                    {
                        _StickingToWall = true;
                        _WallJumpStickTimer = _WallJumpStickTime;
                    }
                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight)
                        && _WallJumpStickTimer > 0.0f)
                    {
                        if (_GameObject.Velocity.Y > 0.2f)
                        {
                            GameObject.Velocity.Y = .2f;
                        }
                        _CharacterBehavior.FallingTimer = 0f;
                        _CharacterBehavior.PlayAnimation("WallClingR", 0);

                        if (WallSlideEmmiter == null)
                            WallSlideEmmiter = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                                Globals.BasePlayerStats.WallSlideParticleEffect,
                                false,
                                "Wall Slide Particle Emitter",
                                "",
                                (new Vector2(_GameObject.CollisionBoxWorld.Right,
                                                _GameObject.CollisionBoxWorld.Bottom)));
                        else
                            WallSlideEmmiter.Location = new Vector2(_GameObject.CollisionBoxWorld.Right,
                                                                    _GameObject.CollisionBoxWorld.Bottom);
                    }
                }
                else if (WallSlideEmmiter != null)
                {
                    // Leaving the wall sets the emitter to one-shot with kill-when-done, so it
                    // finishes its particles and then removes its object; the reference is dropped
                    // at once so the next slide spawns a fresh emitter.
                    BEParticle bep = WallSlideEmmiter.FindBehavior(BEParticle.TypeCode) as BEParticle;

                    if (bep != null)
                    {
                        bep.Particle.OneShot = true;
                        bep.KillGameObjectWhenDone = true;                                
                    }

                    WallSlideEmmiter = null;
                }
            }
            else if (WallSlideEmmiter != null)
            {
                // The same release applies when sliding is not possible at all, e.g. on the
                // ground, while rising or without the unlock.
                BEParticle bep = WallSlideEmmiter.FindBehavior(BEParticle.TypeCode) as BEParticle;

                if (bep != null)
                {
                    bep.Particle.OneShot = true;
                    bep.KillGameObjectWhenDone = true;
                }

                WallSlideEmmiter = null;
            }
            #endregion

            #region Jumping Logic
            // Jump handling needs jump held without down, and is blocked by stun, freeze and
            // selection mode; letting go of jump takes the else branch at the end.
            if (!_IsStunned
                && !_Frozen
                && !_InSkillSelection
                && Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonJump)
                && !Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveDown))
            {
                // Enters unless a blocker applies (button already held, crouch, or an active
                // post-jump) and no air jump is possible. E.g. holding jump after a ground jump:
                // postJump is true, so the air exception fails and the else-if below applies the
                // sustained boost.
                if(!((_JumpInputCatcher || crouching || postJump) 
                && !((doubleJumpOn && !postJump && !_CharacterBehavior.OnGround) 
                       || (wallJumpOn && !postJump && !_CharacterBehavior.OnGround))))
                {
                    // A jump needs a fresh press on this frame; holding the button never starts
                    // one.
                    if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonJump)) 
                    {
                        _StickingToWall = false;
                        _WallJumpStickTimer = 0.0f;
                        // Parsed as (grounded and no jumps used) or debug drawing, so debug mode
                        // lets every press act as a ground jump.
                        if (_CharacterBehavior.OnGround && _JumpCount == 0 || Globals.DrawDebug)
                        {
                            _JumpCount++;
                            // Upward impulse is negative Y; e.g. a JumpImpulseStrength of 10 sets
                            // Velocity.Y to −10.
                            _GameObject.Velocity.Y = -Globals.PlayerState.GetStat(EStat.JumpImpulseStrength).Value;
                            // OnGround is cleared at once so the hover, movement and animation
                            // code later in this Update treat the character as airborne.
                            _CharacterBehavior.OnGround = false;
                            postJump = true;
                            jumping = true;
                            postJumpCounter = 0f;
                            PlayJumpingSFX();
                            if (_CharacterBehavior.CharacterEntry != null)
                            {
                                if (_LeftFacing)
                                {
                                    // Plays frames 0 to 9 of the jump animation; frame 7 is reused
                                    // as the hover pose, and in the Animations block a frame past
                                    // 9 zeroes the velocity.
                                    _CharacterBehavior.PlayAnimationRange("JumpL", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpR", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                // Jump dust spawns at the bottom centre of the collision box; the
                                // returned object is not kept.
                                CGameObject prefab = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                                 Globals.BasePlayerStats.JumpParticleEffect,
                                 false,
                                 "Jump Particle",
                                 "",
                                 (new Vector2(_GameObject.CollisionBoxWorld.Center.X,
                                              _GameObject.CollisionBoxWorld.Bottom)));
                            }
                        }
                        else if (wallJumpOn && _CharacterBehavior.OnWallLeft)
                        {
                            // Pushes away from the wall at 1.25× run speed and 1.25× jump impulse,
                            // e.g. run 8 and impulse 10 give (10, −12.5), and starts the 0.1 s
                            // steering lock.
                            _GameObject.Velocity.X = Globals.PlayerState.GetStat(EStat.SpeedRun).Value * 1.25f;
                            _GameObject.Velocity.Y = -Globals.PlayerState.GetStat(EStat.JumpImpulseStrength).Value * 1.25f;
                            _WallJumpTimer = _WallJumpTimerSet;
                            // Wall contact is cleared so later code does not see it until the
                            // character behavior reports it again.
                            _CharacterBehavior.OnWallLeft = false;

                            // Facing turns away from the wall before the animation choice below,
                            // so the jump plays facing the direction of travel.
                            _LeftFacing = false;
                            PlayJumpingSFX();
                            if (_CharacterBehavior.CharacterEntry != null)
                            {
                                if (_LeftFacing)
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpL", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpR", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                CGameObject prefab = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                                 Globals.BasePlayerStats.JumpParticleEffect,
                                 false,
                                 "Jump Particle",
                                 "",
                                 (new Vector2(_GameObject.CollisionBoxWorld.Center.X,
                                              _GameObject.CollisionBoxWorld.Bottom)));
                            }
                            // A wall jump counts as the first jump, so a double jump is still
                            // available afterwards.
                            _JumpCount = 1;
                        }
                        else if (wallJumpOn && _CharacterBehavior.OnWallRight)
                        {
                            // Mirror of the left wall jump: pushes left, faces left and leaves one
                            // jump used.
                            _GameObject.Velocity.X = -Globals.PlayerState.GetStat(EStat.SpeedRun).Value * 1.25f;
                            _GameObject.Velocity.Y = -Globals.PlayerState.GetStat(EStat.JumpImpulseStrength).Value * 1.25f;
                            _WallJumpTimer = _WallJumpTimerSet;
                            _CharacterBehavior.OnWallRight = false;

                            _LeftFacing = true;
                           
                            PlayJumpingSFX();
                            if (_CharacterBehavior.CharacterEntry != null)
                            {
                                if (_LeftFacing)
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpL", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpR", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                CGameObject prefab = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                                 Globals.BasePlayerStats.JumpParticleEffect,
                                 false,
                                 "Jump Particle",
                                 "",
                                 (new Vector2(_GameObject.CollisionBoxWorld.Center.X,
                                              _GameObject.CollisionBoxWorld.Bottom)));
                            }
                            _JumpCount = 1;
                        }
                        else if (doubleJumpOn && _JumpCount > 0 && _JumpCount < _JumpCountMax)
                        {
                            // Air jump: needs at least one jump used and fewer than _JumpCountMax;
                            // with DoubleJump (max 2) after a ground jump the count goes 1 → 2 and
                            // no further jump is possible until landing.
                            _JumpCount++;
                            _GameObject.Velocity.Y = -Globals.PlayerState.GetStat(EStat.JumpImpulseStrength).Value;
                            _CharacterBehavior.OnGround = false;
                            postJump = true;
                            jumping = true;
                            postJumpCounter = 0f;
                            PlayJumpingSFX();
                            if (_CharacterBehavior.CharacterEntry != null)
                            {
                                if (_LeftFacing)
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpL", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpR", 0, 9, 1);
                                    _CharacterBehavior.UnpauseAnimation();
                                }
                                CGameObject prefab = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                                 Globals.BasePlayerStats.JumpParticleEffect,
                                 false,
                                 "Jump Particle",
                                 "",
                                 (new Vector2(_GameObject.CollisionBoxWorld.Center.X,
                                              _GameObject.CollisionBoxWorld.Bottom)));
                            }
                        }
                    }
                }
                else if (postJump)
                {
                    // Sustained jump: while the button stays held after a jump, upward velocity
                    // grows by JumpSustainedStrength each frame for JumpSustainedTime seconds;
                    // e.g. 0.3 s at 60 frames per second adds it about 18 times.
                    postJumpCounter += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    float gravTime = Globals.PlayerState.GetStat(EStat.JumpSustainedTime).Value;
                    if (postJumpCounter < gravTime)
                    {
                        _GameObject.Velocity.Y -= Globals.PlayerState.GetStat(EStat.JumpSustainedStrength).Value;
                    }

                }
                // Hover: while jump is held in the air and budget remains, any downward velocity
                // is zeroed and the frame's milliseconds are charged to the budget; rising frames
                // are not charged.
                if (!_CharacterBehavior.OnGround
                    && currentHoverDuration <= Globals.PlayerState.GetStat(EStat.HoverDuration).Value)
                {
                    if(_GameObject.Velocity.Y > 0f) //0f would stop "inverted" fall stuff... but would turn "off" wing jet a tad after release
                    {
                        _GameObject.Velocity.Y = 0f;
                        currentHoverDuration += gameTime.ElapsedGameTime.Milliseconds;
                    }
                    // The hover pose replaces the jump animation on every hovering frame,
                    // including rising ones.
                    if (_LeftFacing)
                    {
                        _CharacterBehavior.PlayAnimationFrame("JumpL", 7); //frame7 is "hover" frame
                        _CharacterBehavior.UnpauseAnimation();
                    }
                    else
                    {
                        _CharacterBehavior.PlayAnimationFrame("JumpR", 7); //frame7 is "hover" frame
                        _CharacterBehavior.UnpauseAnimation();
                    }
                    // Jump jets spawn once per airborne period, offset 10 units up and parented to
                    // the player, and both the start sound and the jet loop instance begin
                    // playing.
                    if (JumpJets == null)
                    {
                         JumpJets = _GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.JumpJetsPrefab, false, "", "", new Vector2(0,-10f));
                        JumpJets.SetParent(_GameObject);
                        if (_JumpJetsStartEffect != null) _JumpJetsStartEffect.Play();
                        if (JumpJetsEffect != null && JumpJetsEffect.SoundEffectInstance != null) JumpJetsEffect.SoundEffectInstance.Play();
                    }
                }

                // Marks the button as held, so the next frame does not treat it as a new press for
                // a ground jump.
                _JumpInputCatcher = true;
            }
            else
            {
                // Releasing jump ends the sustained boost and allows an air jump on the next
                // press.
                postJump = false;
                _JumpInputCatcher = false;
            }
            #endregion

            #region Collision Box Adjustment
            
            // The crouch ends only when nothing asks to keep it and the standing box is free at
            // the current position.
            if (crouching && standingUp)
            {
                r = _CollisionBoxes[0];
                r.X += (int)_GameObject.LocationWorld.X;
                r.Y += (int)_GameObject.LocationWorld.Y;
                if (!_GameObject.Scene.TestForClip(r))
                {
                    crouching = false;
                }
            }

            // The chosen box is written to the object on every frame.
            if (crouching)
            {
                _GameObject.CollisionBox = _CollisionBoxes[1];
            }
            else
            {
                _GameObject.CollisionBox = _CollisionBoxes[0];
            }
            #endregion

            #region Running/Walking Logic
            // On the ground horizontal velocity starts from zero each frame, so the character
            // stops at once when no direction is held; in the air momentum carries over.
            if (_CharacterBehavior.OnGround)
                _GameObject.Velocity.X = 0;

            float speed = Globals.PlayerState.GetStat(EStat.SpeedRun).Value;

            // While the pause screen is shown, movement sounds are stopped and the sound choice
            // below is skipped; steering further down is not gated by the pause.
            bool isPaused = false;
            if (Globals.PlayerGameObject.Scene.PlayState.PauseScreen.Showing)
            {
                StopWellalorSounds();
                isPaused = true;
            }

            

            if (!isPaused 
                && !_Frozen
                && !_InSkillSelection)
            {
                // Crouching uses crawl speed and stops footsteps; a direction without Running
                // walks (the credits room keeps run speed); a direction with Running runs; no
                // direction, or being in the air, stops both footstep sets.
                if (crouching)
                {
                    speed = Globals.PlayerState.GetStat(EStat.SpeedCrawl).Value;

                    StopWalkingSFX();
                    StopRunningSFX();
                }
                else if (!Globals.ControlManager.GetInputHeld(CControlManager.EInput.Running)
                    && (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft)
                        || Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight)))
                {
                    // so that 'walk' can be disabled when needed
                    if (!_GameObject.Scene.CreditsRoom) speed = Globals.PlayerState.GetStat(EStat.SpeedWalk).Value;
                    StopRunningSFX();
                    PlayWalkingSFX();
                }
                else if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.Running)
                && (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft)
                    || Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight)))
                {
                    StopWalkingSFX();
                    PlayRunningSFX();
                }

                else
                {
                    StopWalkingSFX();
                    StopRunningSFX();
                }
                if (!_CharacterBehavior.OnGround)
                {
                    StopWalkingSFX();
                    StopRunningSFX();
                }
            }

                if (!_IsStunned
                    && !_Frozen
                    && !_InSkillSelection)
                {
                    // Left only counts when right is not also held and the wall-jump lock has
                    // expired. On the ground speed is set directly; in the air each frame adds a
                    // tenth of speed up to the cap, e.g. speed 8 reaches −8 after 10 frames from
                    // rest.
                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft)
                    && !Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight)
                    && _WallJumpTimer <= 0)
                    {
                        if (_CharacterBehavior.OnGround)
                            _GameObject.Velocity.X = -speed;
                        else
                        {
                            _GameObject.Velocity.X -= speed / 10;
                            if (_GameObject.Velocity.X < -speed)
                                _GameObject.Velocity.X = -speed;
                        }

                        _LeftFacing = true;
                        _TargetingSystem.LeftFacing = true;

                        // The jet sprite is flipped to match facing; left facing uses it
                        // unflipped.
                        if (JumpJets != null) 
                        {
                            BEStaticSprite sp = JumpJets.FindBehavior(BEStaticSprite.TypeCode) as BEStaticSprite;
                            if (sp != null)
                            {
                                sp.FlipHorizontal = false;
                            }
                        }
                    }
                    // Mirror of the left case for right input.
                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight)
                        && !Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft)
                        && _WallJumpTimer <= 0)
                    {
                        if (_CharacterBehavior.OnGround)
                            _GameObject.Velocity.X = speed;
                        else
                        {
                            _GameObject.Velocity.X += speed / 10;
                            if (_GameObject.Velocity.X > speed)
                                _GameObject.Velocity.X = speed;
                        }

                        _LeftFacing = false;
                        _TargetingSystem.LeftFacing = false;

                        if (JumpJets != null)
                        {
                            BEStaticSprite sp = JumpJets.FindBehavior(BEStaticSprite.TypeCode) as BEStaticSprite;
                            if (sp != null)
                            {
                                sp.FlipHorizontal = true;
                            }
                        }
                    }
                }

                // In the air with no direction held, horizontal velocity goes through Traverse
                // toward 0 with a step of 0.5 so drift dies down.
                if (!_CharacterBehavior.OnGround
                    && !Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft)
                    && !Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight))
                {
                    _GameObject.Velocity.X = MathHelper.Traverse(_GameObject.Velocity.X, 0f, 0.5f);
                }
            #endregion

            #region Shooting
            // Muzzle offset: +20 when facing right or −10 when facing left, at −10 standing or +15
            // crouching. Weapon, grenade and Draw use it this frame and targeting on the next.
            if (!crouching)
            {
                if (_LeftFacing)
                {
                    bulletSpawnLoc.X = -10;
                    bulletSpawnLoc.Y = -10;
                }
                else
                {
                    bulletSpawnLoc.X = 20;
                    bulletSpawnLoc.Y = -10;
                }
            }
            else
            {
                if (_LeftFacing)
                {
                    bulletSpawnLoc.X = -10;
                    bulletSpawnLoc.Y = 15;
                }
                else
                {
                    bulletSpawnLoc.X = 20;
                    bulletSpawnLoc.Y = 15;
                }
            }
            #endregion

            
            #region Skills
            // _ReleasedSkillButton is cleared first so it is true for one Update only.
            _ReleasedSkillButton = false;
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonCloak))
            {
                _PressedSkillButton = true;
            }
            else if (Globals.ControlManager.GetInputReleased(CControlManager.EInput.ButtonCloak))
            {
                if (_PressedSkillButton)
                {
                    _ReleasedSkillButton = true;
                    _PressedSkillButton = false;
                }
            }


            // Holding the skill button past 0.75 s opens the skill overlay and enters selection
            // mode; while the overlay is open, each held direction equips the skill in that slot.
            if(Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonCloak)
                && !_GameObject.Scene.HideWellalorAndHUD)
            {
                _BTimer += (float)(gameTime.ElapsedGameTime.TotalSeconds);
                if (_BTimer > _HoldTime)
                {
                    //Opens Skill Overlay
                    GameObject.Scene.PlayState.SkillOverlay.Activate();
                    _InSkillSelection = true;
                }

                if (GameObject.Scene.PlayState.SkillOverlay.Active)
                {
                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveUp))
                    {
                        GameObject.Scene.PlayState.SkillOverlay.EquipSkill("Up");
                    }

                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight))
                    {
                        GameObject.Scene.PlayState.SkillOverlay.EquipSkill("Right");
                    }

                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveDown))
                    {
                        GameObject.Scene.PlayState.SkillOverlay.EquipSkill("Down");
                    }

                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft))
                    {
                        GameObject.Scene.PlayState.SkillOverlay.EquipSkill("Left");
                    }


                }
            }






            //Updates Cloak duration
            if (CloakFactor > 0f)
            {
                // Cloak expires after MaxCloakingTimer milliseconds of being active.
                cloakingTimer += (float)(gameTime.ElapsedGameTime.Milliseconds);
                if (cloakingTimer >= Globals.PlayerState.GetStat(EStat.MaxCloakingTimer).Value)
                {
                    cloakingTimer = 0;
                    CloakFactor = 0f;
                }
            }

            //Handle skills that are ONLY extended!
            //Cloak
            if ((Globals.PlayerState.GetStat(EStat.MaxCloakingTimer).Value > 0f) && CloakEnabled
                && !_InSkillSelection)
            {
                // On a short press and release: an active cloak is dropped at once; otherwise
                // cloak starts at 0.9, its cooldown is set, a facing-specific particle spawns at
                // the box centre and the stealth sound plays. The cooldown counts down only after
                // the cloak ends.
                if (_ReleasedSkillButton && _CloakCooldown <= 0f)
                {
                    if (CloakFactor > 0f)
                    {
                        cloakingTimer = 0;
                        CloakFactor = 0f;
                    }
                    else
                    {
                        CloakFactor = 0.9f;

                        _CloakCooldown = Globals.PlayerState.GetStat(EStat.CloakCooldownTime).Value;

                        if (_LeftFacing) _CharacterBehavior.GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.LeftCloakParticleEffect, false, 
                            "Cloak Particle Emitter", 
                            "",
                            new Vector2(_GameObject.CollisionBoxWorld.Center.X, _GameObject.CollisionBoxWorld.Center.Y));
                        else _CharacterBehavior.GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.RightCloakParticleEffect, false,
                            "Cloak Particle Emitter",
                            "",
                            new Vector2(_GameObject.CollisionBoxWorld.Center.X, _GameObject.CollisionBoxWorld.Center.Y));

                        if (_StealthFX != null) _StealthFX.Play();
                    }
                }
            }

            //Boost
            
            if (Globals.PlayerState.GetStat(EStat.BoostCooldown).Value > 0f
                && DashEnabled
                && !_InSkillSelection)
            {
                // During a dash the horizontal velocity is overwritten each frame in the facing
                // direction, after steering, and the dash particle follows the player; when the
                // timer runs out the particle is set to finish and remove itself.
                if (_BoostTimer > 0)
                {
                    if (_LeftFacing)
                        _GameObject.Velocity.X = -Globals.PlayerState.GetStat(EStat.BoostVolume).Value;
                    else
                        _GameObject.Velocity.X = Globals.PlayerState.GetStat(EStat.BoostVolume).Value;

                    DashAnimation.Location = _GameObject.LocationWorld;

                    _BoostTimer -= (gameTime.ElapsedGameTime.Milliseconds);

                    if (_BoostTimer <= 0f)
                    {
                        BEParticle bep = DashAnimation.FindBehavior(BEParticle.TypeCode) as BEParticle;

                        if (bep != null)
                        {
                            bep.Particle.OneShot = true;
                            bep.KillGameObjectWhenDone = true;
                        }
                    }

                    if (Globals.PlayerState.GetStat(EStat.DashAttackDamage).Value > 0f)
                    {
                        Globals.Console.Print("doing damage");
                    }
                }

                // Starting a dash sets BoostLimit milliseconds of dash and BoostCooldown
                // milliseconds of cooldown, and keeps the spawned particle in DashAnimation for
                // the loop above.
                if(_ReleasedSkillButton && _BoostCooldown <= 0f)
                {
                    _BoostTimer = Globals.PlayerState.GetStat(EStat.BoostLimit).Value;
                    _BoostCooldown = Globals.PlayerState.GetStat(EStat.BoostCooldown).Value;
                    CGameObject prefab = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                        Globals.BasePlayerStats.DashParticleEffect,
                        false,
                        "Dash Particle Emitter",
                        "",
                        new Vector2(_GameObject.CollisionBoxWorld.Center.X, _GameObject.CollisionBoxWorld.Center.Y));
                    DashAnimation = prefab;
                    PlayDashSFX();
                }
            }

            
            //Companion Core (aka Burst)
            if (CBurstEnabled
                && !_InSkillSelection)
            {
                // A companion core spawns only when none exists and the cooldown has run out;
                // every enabled skill reacts to the same release.
                if (_ReleasedSkillButton && _CBurstCooldown <= 0f && CompanionCore == null)
                {
                    //Release the burst at a random angle, offset from center
                    Random random = new Random();
                    // Angle in radians: Next(0, 1500) − 2500 gives −2500 to −1001, /1000 gives
                    // about −2.5 to −1.0. E.g. 750 → −1.75 rad → direction (−0.18, −0.98), so at
                    // distance 150 the core appears about 27 left and 148 up.
                    float angle = (float)random.Next(0, 1500) - 2500.0f;
                    angle = angle / 1000.0f;
                    Vector2 shootVector = Vector2.Zero;
                    shootVector.X = (float)Math.Cos((double)angle);
                    shootVector.Y = (float)Math.Sin((double)angle);

                    CompanionCore = _GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.CompanionCorePrefab, false, "CompanionCoreBase", "",
                        shootVector * 150.0f + _GameObject.LocationWorld);

                    _CBurstCooldown = Globals.PlayerState.GetStat(EStat.CBurstCooldownTime).Value;
                    _GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.CompanionCoreParticleEffect, false,
                        "Compaion Core Particle Emitter", 
                        "", 
                        GameObject.LocationWorld);

                    // Every orbit module of the core gets the player as its target and the last
                    // one is kept for later; with CompanionCoreShield unlocked a shield module is
                    // added to the core's AI.
                    BEEnemyController cc = CompanionCore.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;

                    if (cc != null)
                    {
                        foreach (IAIModule module in cc.AIModuleList)
                        {
                            AIMOrbit orbit = module as AIMOrbit;
                            if (orbit != null)
                            {
                                orbit._OrbitTarget = _GameObject;
                                CompanionCoreOrbit = orbit;
                            }
                        }

                        if (Globals.PlayerState.GetSkillUnlock("CompanionCoreShield") != null)
                        {
                            AIMShield shieldMod = new AIMShield();
                            cc.AIModuleList.Add(shieldMod);
                        }
                    }

                    // With the turret unlock a turret is parented to the core; the sensor-range
                    // unlock adds 400 to its sensor range.
                    if (Globals.PlayerState.GetSkillUnlock("CompanionCoreTurret") != null)
                    {
                        CGameObject turret = _GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.CompanionCoreTurretPrefab, false,
                            "CompanionCoreTurret",
                            "", 
                            Vector2.Zero);
                        turret.SetParent(CompanionCore);

                        if (Globals.PlayerState.GetSkillUnlock("CompanionCoreSensorRange") != null)
                        {
                            BEEnemyRotationTurret tur = turret.FindBehavior(BEEnemyRotationTurret.TypeCode) as BEEnemyRotationTurret;

                            if (tur != null) tur.AISensors.SensorRange += 400f;
                        }
                    }

                    // The core starts after its modules and children are attached; the HP bonus is
                    // applied after Start and copied into current health.
                    CompanionCore.Start();

                    if (Globals.PlayerState.GetSkillUnlock("CompanionCoreHPBoost") != null)
                    {
                        cc.StartingHealth += 50f;
                        cc.CurrentHealth = cc.StartingHealth;
                    }

                    PlayCompaninCoreSpawnSFX();
                    
                }
            }

            //Companion Cloud (aka CCLoud)
            if (CCloudEnabled
                && !_InSkillSelection)
            {
                // The parasite core fires on the same release as the other enabled skills and then
                // starts its own cooldown.
                if (_ReleasedSkillButton && _CCloudCooldown <= 0f)
                {
                    SpawnParasiteCore();

                    _CCloudCooldown = Globals.PlayerState.GetStat(EStat.CCloudCooldownTime).Value;

                    if (_ParasiteCoreSpawnSFX != null) _ParasiteCoreSpawnSFX.Play();
                }
            }


            // Release closes the skill overlay and leaves selection mode. This runs after the
            // skill checks, so a release ending a long hold still sees selection mode and
            // activates no skill.
            if (Globals.ControlManager.GetInputReleased(CControlManager.EInput.ButtonCloak))
            {
                _BTimer = 0f;
                GameObject.Scene.PlayState.SkillOverlay.DeActivate();
                _InSkillSelection = false;
            }
            #endregion
            //end of skill stuff

            #region Cooldown Updates
            float timer = gameTime.ElapsedGameTime.Milliseconds;

            // Cooldowns drop by frame milliseconds and can end slightly below zero; readiness is
            // tested with <= 0.
            if (_BoostCooldown > 0) _BoostCooldown -= timer;
            // The cloak cooldown only advances while not cloaked.
            if (_CloakCooldown > 0 && _CloakFactor == 0f) _CloakCooldown -= timer;
            if (_CCloudCooldown > 0) _CCloudCooldown -= timer;
            // The companion core cooldown is held while a core exists, so it starts counting once
            // the core is gone.
            if (_CBurstCooldown > 0 && CompanionCore == null)
            {

                _CBurstCooldown -= timer;

            }
            // A deactivated core object is forgotten here, which lets a new one spawn.
            if (CompanionCore != null)
            {
                if (!CompanionCore.Active)
                {
                    CompanionCore = null;
                    CompanionCoreOrbit = null;
                }
            }
            #endregion

            #region Weapon Changing

            // Holding weapon switch past 0.1 s opens the weapon overlay and selection mode;
            // diagonals are tested before single directions, so up+right picks NE rather than N.
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonWeaponSwitch)
                && !_GameObject.Scene.HideWellalorAndHUD)
            {
                _YTimer += (float)(gameTime.ElapsedGameTime.TotalSeconds);
                if (_YTimer > _HoldTimeY)
                {
                    //Opens Weapon Overlay
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();

                    _InSkillSelection = true;
                }
    

                if (GameObject.Scene.PlayState.WeaponOverlay.Active && _YTimer > _HoldTimeY)
                {
                    if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight) && Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveUp))
                    {
                        GameObject.Scene.PlayState.WeaponOverlay.EquipDirection("NE");
                    }
                    else if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight) && Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveDown))
                    {
                        GameObject.Scene.PlayState.WeaponOverlay.EquipDirection("SE");
                    }
                    else if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft) && Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveDown))
                    {
                        GameObject.Scene.PlayState.WeaponOverlay.EquipDirection("SW");
                    }
                    else if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft) && Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveUp))
                    {
                        GameObject.Scene.PlayState.WeaponOverlay.EquipDirection("NW");
                    }
                    else if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveUp))
                    {
                        GameObject.Scene.PlayState.WeaponOverlay.EquipDirection("N");
                    }
                    else if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveDown))
                    {
                        GameObject.Scene.PlayState.WeaponOverlay.EquipDirection("S");
                    }
                }
            }

            int secs = gameTime.TotalGameTime.Seconds;

            // Weapon keys need at least one unlocked weapon. A weapon-switch press opens the
            // overlay and equips the next weapon; a number key equips that slot and then activates
            // and deactivates the overlay in turn.
            if (Globals.PlayerState.WeaponUnlockList.Count > 0 && !_GameObject.Scene.HideWellalorAndHUD)
            {
                if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonWeaponSwitch)) 
                {
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();
                    GameObject.Scene.PlayState.WeaponOverlay.EquipNext();
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect0))
                { 
                    GameObject.Scene.PlayState.WeaponOverlay.EquipNumber(0);
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();
                    GameObject.Scene.PlayState.WeaponOverlay.DeActivate();
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect1))
                {
                    GameObject.Scene.PlayState.WeaponOverlay.EquipNumber(1);
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();
                    GameObject.Scene.PlayState.WeaponOverlay.DeActivate();
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect2))
                {
                    GameObject.Scene.PlayState.WeaponOverlay.EquipNumber(2);
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();
                    GameObject.Scene.PlayState.WeaponOverlay.DeActivate();
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect3))
                {
                    GameObject.Scene.PlayState.WeaponOverlay.EquipNumber(3);
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();
                    GameObject.Scene.PlayState.WeaponOverlay.DeActivate();
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect4))
                {
                    GameObject.Scene.PlayState.WeaponOverlay.EquipNumber(4);
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();
                    GameObject.Scene.PlayState.WeaponOverlay.DeActivate();
                }
                else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.WeaponSelect5))
                {
                    GameObject.Scene.PlayState.WeaponOverlay.EquipNumber(5);
                    GameObject.Scene.PlayState.WeaponOverlay.Activate();
                    GameObject.Scene.PlayState.WeaponOverlay.DeActivate();
                }

            }

            // Release resets the hold timer, closes the weapon overlay and leaves selection mode.
            if (Globals.ControlManager.GetInputReleased(CControlManager.EInput.ButtonWeaponSwitch))
            {
                _YTimer = 0f;
                GameObject.Scene.PlayState.WeaponOverlay.DeActivate();
                _InSkillSelection = false;
            }


            #endregion

            #region QuickUse
            // Quick-use keys spend one pack if any are held; health wins when both are pressed on
            // the same frame.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.QuickUseHealth))
            {
                int itemQuantity = Globals.PlayerState.GetItemCount("HealthPack");
                if (itemQuantity > 0)
                {
                    Globals.PlayerState.UseItem("HealthPack");
                }
            }
            else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.QuickUseShield))
            {
                int itemQuantity = Globals.PlayerState.GetItemCount("ShieldPack");
                if (itemQuantity > 0)
                {
                    Globals.PlayerState.UseItem("ShieldPack");
                }
            }

            #endregion
            #region Pinging
               //to show player where they are and also where they need to go next when RIGHT trigger is pulled
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonPing))
            {
                // Each press restarts the full ping duration.
                _IsPinging  = true;
                _PingTimer  = _PingDuration;
            }
            if (_PingTimer > 0.0f)
            {
                _PingTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (_PingTimer <= 0.0f)
                {
                    _PingTimer = 0.0f;
                    _IsPinging = false;
                }
            }
            // With nav mode always on, the timer is refilled after the countdown, so the arrow
            // stays at full opacity.
            if (Globals.Configuration.NavModeAlwaysOn)
            {
                _PingTimer = _PingDuration;
            }
            #endregion

            #region ShieldLogic
            // Shield press: a broken health-based shield ignores it; otherwise the activation
            // sound plays if the shield was fully down, and the duration restarts at 0.5 s.
            if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonShield)
                && !_InSkillSelection
                && !_GameObject.Scene.CreditsRoom)
            {
                if (!_TimingBasedShield
                    && _ShieldBroken)
                { 
                }
                else
                {
                    if (_ShieldDurationCurrent == 0 && _ShieldActivateEffect != null) _ShieldActivateEffect.Play();
                    _ShieldDurationCurrent = _ShieldDuration;

                    // With RefillGamble enabled, each shield press empties NanoVolume; a
                    // reflecting hit in DoDamage fills it back to the maximum.
                    if (Globals.PlayerState.GetSkillUnlock("RefillGamble") != null
                        && Globals.PlayerState.GetSkillUnlock("RefillGamble").Enabled)
                        Globals.PlayerState.NanoVolume = 0f;

                    // Each press spends one stored mimic burst. A non-poison burst makes an
                    // explosion at the player's centre that follows the player: 25 damage, 50 for
                    // fire, a 1000 stun for electrical, plus a fire or electrical burst prefab.
                    if (_ShieldBurstsRemaining > 0)
                    {
                        _ShieldBurstsRemaining--;
                        if (_BurstElementType == EElementType.Poison)
                        {
                        }
                        else
                        {
                            //Spawn explosion attached to player
                            CGameObject gameObject = new CGameObject(_GameObject.Scene);
                            gameObject.Location = _GameObject.CenterWorld;
                            BEExplosion explosion = new BEExplosion(gameObject);
                            float xp = 350f;
                            float damage = 25f;
                            if (_BurstElementType == EElementType.Fire) damage = 50f;
                            float stun = 0f;
                            if (_BurstElementType == EElementType.Eletrical) stun = 1000f;
                            explosion.Initialize(1000f, xp, "Wellalor", "Rebels", damage,
                                                EDamageType.Explosive, 0f, stun);
                            explosion.FollowTarget = GameObject;
                            gameObject.Start();

                            string burstPrefab = "";
                            burstPrefab = "WellalorFireBurst";
                            if (_BurstElementType == EElementType.Eletrical) burstPrefab = "WellalorElectricalBurst";
                            if (burstPrefab != null && burstPrefab != "") _GameObject.Scene.SpawnPrefab(burstPrefab, false,"","", _GameObject.CenterWorld);
                        }
                    }
                }
            }
            // Health-shield mode: holding the button refills the duration every frame, so after
            // the decrement below about 0.5 minus one frame remains and the shield keeps
            // reflecting while held and unbroken.
            if (!_TimingBasedShield
                && Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonShield)
                && !_ShieldBroken
                && !_InSkillSelection
                && !_GameObject.Scene.CreditsRoom)
            {
                _ShieldDurationCurrent = _ShieldDuration;
            }

            // Uses Globals.TimeManager's frame time rather than gameTime; the percentage then
            // feeds the shield visual.
            _ShieldDurationCurrent = MathHelper.Saturate(_ShieldDurationCurrent - (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds);
            _ShieldPercent = _ShieldDurationCurrent / _ShieldDuration;

            // With 0.5 s duration and a 0.125 s window, strength is 1 for about the first 0.125 s
            // after a press, 0.75 for the next 0.375 s, then 0.
            if (_ShieldDurationCurrent > (_ShieldDuration - _ShieldPerfectWindow))
            {
                _ShieldStrength = 1;
            }
            else if (_ShieldDurationCurrent > 0)
            {
                _ShieldStrength = 0.75f;
            }
            else
            {
                _ShieldStrength = 0;
            }

            if (!_TimingBasedShield)
            {
                // The health shield refills by ShieldChargeGatherRate × ShieldStrength per frame,
                // not scaled by time, capped at ShieldStrength; e.g. 0.01 × 100 adds 1 per frame.
                // It pauses while reflecting, and a broken shield becomes usable again only when
                // full.
                if (_ShieldHealth < Globals.PlayerState.GetStat(EStat.ShieldStrength).Value
                    && !IsReflecting)
                {
                    _ShieldHealth += Globals.PlayerState.GetStat(EStat.ShieldChargeGatherRate).Value * Globals.PlayerState.GetStat(EStat.ShieldStrength).Value;
                    if (_ShieldHealth >= Globals.PlayerState.GetStat(EStat.ShieldStrength).Value)
                    {
                        _ShieldHealth = Globals.PlayerState.GetStat(EStat.ShieldStrength).Value;
                    }
                }
                if (_ShieldHealth >= Globals.PlayerState.GetStat(EStat.ShieldStrength).Value)
                    _ShieldBroken = false;
            }
            #endregion

            #region Just hit timer update
            // justHit clears after 500 ms.
            if (justHit)
            {
                _HitTimer += gameTime.ElapsedGameTime.Milliseconds;
                if (_HitTimer >= _HitThreshold)
                {
                    _HitTimer = 0f;
                    justHit = false;
                }
            }

            // Radiant burst: for 3000 ms after it starts, an explosion of radius 200 is processed
            // around the player every frame with the shared hit list, and the animation follows;
            // at the end the list is cleared and the animation deactivated.
            if (_RadiantBurstTimer >= 0 && _RadiantBurstTimer < _RadiantBurstTimeLimit)
            {
                _RadiantBurstTimer += gameTime.ElapsedGameTime.Milliseconds;
                GameObject.Scene.ProcessExplosion(_RadiantDamageUnit,  GameObject.LocationWorld, 200, ExplosionHitCharacters);
                if (RadiantAnimation != null) RadiantAnimation.Location = _GameObject.LocationWorld;
                if (_RadiantBurstTimer >= _RadiantBurstTimeLimit)
                {
                    _RadiantBurstTimer = -1f;
                    ExplosionHitCharacters.Clear();
                    if (RadiantAnimation != null) RadiantAnimation.Active = false;
                }
            }

            // Elemental immunity timers count down by frame milliseconds.
            if (_FireImmunityTimer > 0.0f) _FireImmunityTimer -= gameTime.ElapsedGameTime.Milliseconds;
            if (_ElectricityImmunityTimer > 0.0f) _ElectricityImmunityTimer -= gameTime.ElapsedGameTime.Milliseconds;
            if (_PoisonImmunityTimer > 0.0f) _PoisonImmunityTimer -= gameTime.ElapsedGameTime.Milliseconds;

            #endregion
            #region Weapon Logic
            // Firing is held off in selection mode and while the shield reflects (strength 1).
            // TriggerRelease is written after the weapon's Update, so the weapon sees it on the
            // next frame.
            if (_EquippedWeapon != null && !_Frozen)
            {
                _EquippedWeapon.IsFiring = Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonFire) && !_InSkillSelection && _ShieldStrength < 1f;
                
                _EquippedWeapon.Update(_GameObject.LocationWorld + bulletSpawnLoc, _TargetingSystem.AimVector, gameTime);
                // Any shot drops cloak at once and resets its timer.
                if (_EquippedWeapon.ShotThisFrame)
                {
                    if (CloakFactor > 0f)
                    {
                        CloakFactor = 0f;
                        cloakingTimer = 0f;
                    }
                }
                _EquippedWeapon.TriggerRelease = !Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonFire);
            }
            #endregion


            #region Grenades
            // A throw needs one grenade plus one per active grenade mod, e.g. two mods need 3
            // grenades, and the throw removes that many.
            if (Globals.PlayerState.GetItemCount("Grenade") >= Globals.PlayerState.GetNumberOfActiveGrenadeMods() + 1)
            {
                if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonGrenade)
                    && !_InSkillSelection)
                {
                    // Charging counts held milliseconds up to throwLimit (1000).
                    throwTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (throwTimer > throwLimit)
                        throwTimer = throwLimit;

                    // The charge particle spawns at the muzzle on the first held frame; on later
                    // frames its size and spawn velocity follow the charge and the aim, and it
                    // moves with the muzzle.
                    if (GrenadeThrowAnimation == null)
                    {
                        CGameObject prefab = _CharacterBehavior.GameObject.Scene.SpawnPrefab(
                                Globals.BasePlayerStats.GrenadePrimeParticleEffect,
                                false,
                                "Grenade Particle Emitter",
                                "",
                                (GameObject.LocationWorld + bulletSpawnLoc));
                        GrenadeThrowAnimation = prefab.FindBehavior(BEParticle.TypeCode) as BEParticle;
                    }
                    else
                    {
                        GrenadeThrowAnimation.Particle.SizeB = (throwTimer / throwLimit - throwMinPower) * 3;
                        GrenadeThrowAnimation.Particle.SpawnVelocity = -5f * (_TargetingSystem.AimVector * (throwTimer/throwLimit - throwMinPower));
                        GrenadeThrowAnimation.GameObject.Location = (GameObject.LocationWorld + bulletSpawnLoc);
                    }
                }
                else if (throwTimer > 0)
                {
                    //Throw the grenade.
                    float factor = throwTimer / throwLimit - throwMinPower;
                    if (factor < 0f) factor = 0f;    factor += throwMinPower;

                    float pwr = throwPower * factor;

                    // On release a new object at the muzzle gets a character body on team Grenade
                    // and velocity AimVector × 40 × charge fraction; e.g. 500 ms held gives 20
                    // times the aim vector.
                    CGameObject throwble = new CGameObject(_GameObject.Scene);
                    throwble.Location = bulletSpawnLoc + _GameObject.LocationWorld;
                    BECharacter c = new BECharacter(throwble);
                    Vector2 tossVec = _TargetingSystem.AimVector * (throwPower * (throwTimer / throwLimit));
                    throwble.Velocity = tossVec;
                    c.Team = "Grenade";
                    c.Actionable = false;

                    string textureName = "Textures\\Grenade1";

                    // The first enabled mod in this order picks the texture: proximity, vortex,
                    // cluster, HE, stun; otherwise the basic grenade texture.
                    if (Globals.PlayerState.CheckIfGrenadeModEnabled("ProxGrenade")) textureName = "Textures\\GrenadeProx";
                    else if (Globals.PlayerState.CheckIfGrenadeModEnabled("VortexGrenade")) textureName = "Textures\\GrenadeVortex";
                    else if (Globals.PlayerState.CheckIfGrenadeModEnabled("ClusterGrenade")) textureName = "Textures\\GrenadeCluster";
                    else if (Globals.PlayerState.CheckIfGrenadeModEnabled("HEGrenade")) textureName = "Textures\\GrenadeHE";
                    else if (Globals.PlayerState.CheckIfGrenadeModEnabled("StunGrenade")) textureName = "Textures\\GrenadeStun";

                    // Sprite and collision box are shifted back by half the texture size so the
                    // object location sits at the grenade's centre.
                    BEStaticSprite cs = new BEStaticSprite(throwble);
                    cs.TextureSource = textureName;
                    cs.Position -= new Vector2(cs.Width / 2, cs.Height / 2);                   
                    throwble.CollisionBox.X -= cs.Width / 2;
                    throwble.CollisionBox.Y -= cs.Height / 2;

                    BEGrenade g = new BEGrenade(throwble);
                    g.PresistentVector = tossVec;
                    throwTimer = 0f;
                    // An active explosive boost raises grenade damage by half.
                    if (_ExplosiveBoost > 0f) g.Damage = g.Damage * 1.5f;
                    Globals.PlayerState.RemoveItem("Grenade", 1 + Globals.PlayerState.GetNumberOfActiveGrenadeMods());
                    g.HEGrenade = Globals.PlayerState.CheckIfGrenadeModEnabled("HEGrenade");
                    g.ClusterGrenade = Globals.PlayerState.CheckIfGrenadeModEnabled("ClusterGrenade");
                    g.ProximityMine = Globals.PlayerState.CheckIfGrenadeModEnabled("ProxGrenade");
                    g.VortexGrenade = Globals.PlayerState.CheckIfGrenadeModEnabled("VortexGrenade");
                    g.StunGrenade = Globals.PlayerState.CheckIfGrenadeModEnabled("StunGrenade");

                    g.SenseRange = 200.0;

                    // Stun grenades stun for 2000, others for 150.
                    g.StunTime = Globals.PlayerState.CheckIfGrenadeModEnabled("StunGrenade") ? 2000 : 150;

                    // The trail ribbon and the shared explode, bounce and vortex sounds are
                    // attached before the object starts.
                    BERibbon rib = new BERibbon(throwble);
                    rib.Ribbon.ColorA = Color.Aqua;
                    rib.Ribbon.ColorB = Color.Blue;
                    rib.Ribbon.Length = 150;
                    rib.Ribbon.SizeA = 20;
                    rib.Ribbon.SizeB = 5;
                    g.AssignSoundEffects(_GrenadeExplodeSFX, _GrenadeExplodeSFX1, _GrenadeExplodeSFX2, _GrenadeBounceSFX,
                        _GrenadeBounceSFX1, _GrenadeBounceSFX2, _GrenadeVortexSFX);
                    
                    throwble.Start();

                    PlayGrenadeThrowSFX();
                    if (GrenadeThrowAnimation != null)
                    {
                        GrenadeThrowAnimation.GameObject.Active = false;
                        GrenadeThrowAnimation = null;
                    }
                }
            }
            #endregion
          }

             #region Timing Shield Test
            // F7 is read from the keyboard directly, not through the control manager, and flips
            // the shield mode on every Update in which it is down.
            KeyboardState ks = Keyboard.GetState();

            if (ks.IsKeyDown(Keys.F7)) _TimingBasedShield = !_TimingBasedShield;

            #endregion


            #region Animations
            // Once a jump animation is past frame 9 the object's velocity is zeroed.
            if (
                (_CharacterBehavior.GetCurrentlyPlayingAnimationID() == "JumpL" ||
                _CharacterBehavior.GetCurrentlyPlayingAnimationID() == "JumpR" ) &&
                _CharacterBehavior.GetCurrentlyPlayingAnimationFrame() > 9)
            {
                _GameObject.Velocity = Vector2.Zero;
            }

            if (_CharacterBehavior.CharacterEntry != null)
            {
                string currentAnimation = _CharacterBehavior.GetCurrentlyPlayingAnimationID();
                // While dying, horizontal motion stops, death particles follow and weapon sounds
                // stop; once the playing animation is no longer a death animation the object is
                // deactivated and the alert stopped.
                if (_IsDying)
                {
                    _GameObject.Velocity = new Vector2(0, _GameObject.Velocity.Y);
                    if (DeathParticles != null) DeathParticles.Location = _GameObject.LocationWorld;
                    if (EquippedWeapon != null) EquippedWeapon.StopAllSounds();
                    if (currentAnimation != "DieL" &&
                        currentAnimation != "DieR")
                    {
                        _GameObject.Active = false;
                        _IsDying = false;
                        if (LowHealtAlert != null)
                        {
                            LowHealtAlert.SoundEffectInstance.Stop();
                        }
                    }
                }
                else if (_IsStunned)
                {
                    // Stun keeps the facing stun animation, restarting it only when something else
                    // is playing.
                    if (_LeftFacing)
                        if (currentAnimation != "StunL")
                            _CharacterBehavior.PlayAnimation("StunL", 0);
                    if (!_LeftFacing)
                        if (currentAnimation != "StunR")
                            _CharacterBehavior.PlayAnimation("StunR", 0);
                }
                else
                {
                    #region wall-jump animation
                    // A cling pose is kept while airborne and still pushing into the wall.
                    if (currentAnimation == "WallClingL" && !_CharacterBehavior.OnGround 
                        && Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveLeft)) 
                    {
                    //current animation stays
                    }
                    else if (currentAnimation == "WallClingR" && !_CharacterBehavior.OnGround 
                        && Globals.ControlManager.GetInputHeld(CControlManager.EInput.MoveRight))
                    {
                    //current animation stays
                    }
                    #endregion
                    else if (_LeftFacing)
                    {

                        #region Left Facing
                        // Grounded, facing left: crawl animates only while moving and holds paused
                        // when still; standing picks run when faster than walk speed, e.g.
                        // velocity −9 with walk 5 runs, −5 trots, 0 idles.
                        if (_CharacterBehavior.OnGround)
                        {
                            if (crouching)
                            {
                                if (_GameObject.Velocity.X != 0f)
                                {
                                    if (currentAnimation != "CrawlL")
                                    {
                                        _CharacterBehavior.PlayAnimation("CrawlL", 0);
                                    }
                                    else
                                        _CharacterBehavior.UnpauseAnimation();
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimation("CrawlL", 0);
                                    _CharacterBehavior.PauseAnimation();
                                }
                            }
                            else
                            {
                                if (_GameObject.Velocity.X != 0f)
                                {
                                    if (_GameObject.Velocity.X < -Globals.PlayerState.GetStat(EStat.SpeedWalk).Value)
                                    {
                                        if (currentAnimation != "RunL")
                                        {
                                            _CharacterBehavior.PlayAnimation("RunL", 0);
                                        }
                                    }
                                    else
                                    {
                                        if (currentAnimation != "TrotL")
                                        {
                                            _CharacterBehavior.PlayAnimation("TrotL", 0);
                                        }
                                    }
                                }
                                else
                                {
                                    if (currentAnimation != "IdleL")
                                    {
                                        _CharacterBehavior.PlayAnimation("IdleL", 0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In the air a facing change keeps jump progress: JumpR at frame 5
                            // becomes JumpL from frame 5 to 9; from frame 9 or from any other
                            // animation it shows frame 9.
                            int frame = _CharacterBehavior.GetCurrentlyPlayingAnimationFrame();
                            if (currentAnimation == "JumpR")
                            {
                                if (frame < 9)
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpL", frame, 9, 1);
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimationFrame("JumpL", 9);
                                }
                            }
                            else if (currentAnimation != "JumpL")
                            {
                                _CharacterBehavior.PlayAnimationFrame("JumpL", 9);
                            }
                            _CharacterBehavior.SetLastAnimation(null);

                        }

                        #endregion
                    }
                    else
                    {
                        #region Right Facing
                        // Right-facing mirror of the block above, with run chosen above positive
                        // walk speed.
                        if (_CharacterBehavior.OnGround)
                        {
                            if (crouching)
                            {
                                if (_GameObject.Velocity.X != 0f)
                                {
                                    if (currentAnimation != "CrawlR")
                                    {
                                        _CharacterBehavior.PlayAnimation("CrawlR", 0);
                                    }
                                    else
                                    {
                                        _CharacterBehavior.UnpauseAnimation();
                                    }
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimation("CrawlR", 0);
                                    _CharacterBehavior.PauseAnimation();
                                }
                            }
                            else
                            {
                                if (_GameObject.Velocity.X != 0f)
                                {
                                    if (_GameObject.Velocity.X > Globals.PlayerState.GetStat(EStat.SpeedWalk).Value)
                                    {
                                        if (currentAnimation != "RunR")
                                        {
                                            _CharacterBehavior.PlayAnimation("RunR", 0);
                                        }
                                    }
                                    else
                                    {
                                        if (currentAnimation != "TrotR")
                                        {
                                            _CharacterBehavior.PlayAnimation("TrotR", 0);
                                        }
                                    }
                                }
                                else
                                {
                                    if (currentAnimation != "IdleR")
                                    {
                                        _CharacterBehavior.PlayAnimation("IdleR", 0);
                                    }
                                }

                            }
                        }
                        else
                        {
                            int frame = _CharacterBehavior.GetCurrentlyPlayingAnimationFrame();
                            if (currentAnimation == "JumpL")
                            {
                                if (frame < 9)
                                {
                                    _CharacterBehavior.PlayAnimationRange("JumpR", frame, 9, 1);
                                }
                                else
                                {
                                    _CharacterBehavior.PlayAnimationFrame("JumpR", 9);
                                }
                            }
                            else if (currentAnimation != "JumpR")
                            {
                                _CharacterBehavior.PlayAnimationFrame("JumpR", 9);
                            }
                            _CharacterBehavior.SetLastAnimation(null);
                        }
                        #endregion
                    }
                }
            }
            else
            {
                // Sprite-sheet fallback when there is no character entry: a fast landing plays
                // frames 9 to 14 on row 6, or row 7 facing left.
                if (_CharacterBehavior.FastLanded)
                {
                    int[] seq = new int[6];
                    for (int i = 9; i < 15; i++)
                    {
                        seq[i - 9] = i;
                    }
                    _AnimationSheetList[0].StartSequence(6 + (_LeftFacing ? 1 : 0), seq);
                }
                else
                {
                    // When no sequence is playing a frame is picked: row 8 crawl, 6 jump, 4 run, 2
                    // walk, 0 idle, plus 1 facing left, e.g. running left gives row 5. Idle crawl
                    // and the first jump frame use column 0, jump caps at column 8, falling shows
                    // column 8.
                    if (!_AnimationSheetList[0].PlayingSequence && !_AnimationSheetList[0].NewSeq)
                    {
                        if (_IsDying)
                        {
                            _GameObject.Active = false;
                            _IsDying = false;
                        }
                        else
                        {
                            int colID = _AnimationSheetList[0].NextFrame.X;
                            int rowID = 0;
                            if (crouching)
                            {
                                rowID = 8;

                                if (_GameObject.Velocity.X == 0.0f)
                                {
                                    colID = 0;
                                }
                            }
                            else if (jumping)
                            {
                                rowID = 6;
                                if (postJumpCounter == 0)
                                {
                                    colID = 0;
                                }
                                if (colID > 8)
                                {
                                    colID = 8;
                                }
                            }
                            else if (!_CharacterBehavior.OnGround)
                            {
                                rowID = 6;
                                colID = 8;
                            }
                            else if (_GameObject.Velocity.X != 0.0f)
                            {
                                if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.Running))
                                {
                                    rowID = 4;
                                }
                                else
                                {
                                    rowID = 2;
                                }
                            }

                            if (_LeftFacing)
                                rowID++;

                            // Every sheet gets the same frame so the layers stay aligned.
                            foreach (BESprite sheet in _AnimationSheetList)
                                sheet.NextFrame = new int2(colID, rowID);
                        }
                    }
                }
            }

            #endregion

            #region Shield update
            // The shield ping opacity moves toward 0 by three times the frame seconds, and the
            // shield visual gets this frame's strength.
            _ShieldAbsorbOpacity = MathHelper.Traverse(_ShieldAbsorbOpacity, 0f, (float)gameTime.ElapsedGameTime.TotalSeconds * 3f);

            _ShieldRenderable.Strength = _ShieldPercent;
            _ShieldRenderable.Update((float)Globals.TimeManager.ElapsedGameTime.TotalSeconds);
            #endregion

            #region Boost Logic
            // Weapon damage boost is 1.5 while the boost for its damage type runs and 1 otherwise;
            // other damage types keep their current boost.
            if (_EquippedWeapon != null)
                if (_EquippedWeapon.WeaponEntry.DamageType == EDamageType.Ballistic)
                    _EquippedWeapon.DamageBoost = _BallisticBoost > 0f ? 1.5f : 1.0f;
                else if (_EquippedWeapon.WeaponEntry.DamageType == EDamageType.Energetic)
                    _EquippedWeapon.DamageBoost = _EnergyBoost > 0f ? 1.5f : 1.0f;
                else if (_EquippedWeapon.WeaponEntry.DamageType == EDamageType.Explosive)
                    _EquippedWeapon.DamageBoost = _ExplosiveBoost > 0f ? 1.5f : 1.0f;


            // Boost timers drop by frame milliseconds every frame with no floor.
            _BallisticBoost -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            _EnergyBoost    -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            _ExplosiveBoost -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // IronDog holds the shield duration full while it runs; the strength computed earlier
            // picks this up on the next frame.
            if (_IronDogTimer > 0f)
            {
                _ShieldDurationCurrent = _ShieldDuration;
                _IronDogTimer -= gameTime.ElapsedGameTime.Milliseconds;
            }
            #endregion

            // Mimic particle: spawned when the shield is held and up with a mimic element and none
            // exists yet, moved with the player on later frames, and killed otherwise.
            if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonShield)
                && ShieldStrength > 0f
                && _ShieldMimicEType != EElementType.None
                && _EnviroShieldParticle == null)
            {
                SpawnEnviroParticles();
            }
            else if (Globals.ControlManager.GetInputHeld(CControlManager.EInput.ButtonShield)
                && ShieldStrength > 0f
                && _ShieldMimicEType != EElementType.None)
            {
                if (_EnviroShieldParticle != null) _EnviroShieldParticle.Location = _GameObject.LocationWorld;
            }
            else
            {
                KillEnviroParticles();
            }
        }

        /// <summary>
        /// Draw behavior.
        /// </summary>
        public override void Draw()
        {

            // Copy this character's cloak factor to its sprites.
            for (int i = 0; i < _AnimationSheetList.Count; i++)
            {
                _AnimationSheetList[i].CloakFactor = _CloakFactor;
            }
            // The character and shoulder layer get the same factor so every part fades together.
            _CharacterBehavior.CloakFactor = _CloakFactor;
            _AdditionalAnimation.CloakFactor = _CloakFactor;

            float gunOrientation = 0f;

            // The gun uses the weapon's world texture and points along its direction; Atan2(Y, X)
            // gives the angle, e.g. direction (0, −1) gives −π/2, straight up.
            if (_EquippedWeapon != null)
            {
                _GunSprite = _EquippedWeapon.WorldTexture;
                gunOrientation = (float)Math.Atan2(_EquippedWeapon.Direction.Y, _EquippedWeapon.Direction.X);
            }
            

            if (!_IsDying)
            {
                if (_EquippedWeapon != null && !_HideWeapon)
                {
                    // Gun alpha is 255 × (1 − cloak), e.g. a 0.9 cloak gives 25.
                    Color color2 = Color.White;
                    color2.A = (byte)(255 * (1f - _CloakFactor));
                    string currentAnimation = _CharacterBehavior.GetCurrentlyPlayingAnimationID();
                    Vector2 adjust = Vector2.Zero;

                    // Wall cling poses raise the gun 15 units, and the right cling also shifts it
                    // 20 units right.
                    if (currentAnimation == "WallClingL") adjust.Y -= 15;
                    else if (currentAnimation == "WallClingR") { adjust.Y -= 15; adjust.X += 20; }

                    // Facing selects a different pair of depth values for the stalk and the gun.
                    if (_LeftFacing)
                    {
                        SceneDrawer.AddSprite(
                            _CloakFactor == 0f ? EBlendMode.Character : EBlendMode.Cloaking,
                            _GunStalk,
                            GameObject.LocationWorld + bulletSpawnLoc + adjust,
                            null,
                            color2,
                            GameObject.Scene.Camera.RotationRadians,
                            new Vector2((float)(_GunStalk.Width / 2), (float)(_GunStalk.Height / 2)),
                            1f,
                            0,
                            0.5001f);
                        
                        // The gun is flipped vertically here because rotating it toward the left,
                        // by about π, would otherwise turn the sprite upside down.
                        SceneDrawer.AddSprite(
                            _CloakFactor == 0f ? EBlendMode.Character : EBlendMode.Cloaking,
                            _GunSprite,
                            GameObject.LocationWorld + bulletSpawnLoc + adjust,
                            null,
                            color2,
                            gunOrientation,
                            new Vector2((float)(_GunSprite.Width / 2), (float)(_GunSprite.Height / 2)),
                            1f,
                            _LeftFacing ? SpriteEffects.FlipVertically : 0,
                            0.5f);
                    }
                    else
                    {

                        SceneDrawer.AddSprite(
                            _CloakFactor == 0f ? EBlendMode.Character : EBlendMode.Cloaking,
                            _GunStalk,
                            GameObject.LocationWorld + bulletSpawnLoc + adjust,
                            null,
                            color2,
                            GameObject.Scene.Camera.RotationRadians,
                            new Vector2((float)(_GunStalk.Width / 2), (float)(_GunStalk.Height / 2)),
                            1f,
                            0,
                            0.4999f);
                        
                        SceneDrawer.AddSprite(
                            _CloakFactor == 0f ? EBlendMode.Character : EBlendMode.Cloaking,
                            _GunSprite,
                            GameObject.LocationWorld + bulletSpawnLoc + adjust,
                            null,
                            color2,
                            gunOrientation,
                            new Vector2((float)(_GunSprite.Width / 2), (float)(_GunSprite.Height / 2)),
                            1f,
                            _LeftFacing ? SpriteEffects.FlipVertically : 0,
                            0.4994f);
                    }

                    //Draw the bullets.
                    if (_EquippedWeapon != null) 
                    {
                        _EquippedWeapon.Draw();
                    }
                }
            }
            // Jump jets use the same alpha, 10 units above the location, and 15 units right when
            // clinging to a right wall, where the jet object is moved to that offset too.
            if (JumpJets != null)
            {
                Color color2 = Color.White;
                color2.A = (byte)(255 * (1f - _CloakFactor));
                if (_LeftFacing)
                    SceneDrawer.AddSprite(
                        _CloakFactor == 0f ? EBlendMode.Character : EBlendMode.Cloaking,
                        _JumpJetsLeftTexture,
                        GameObject.LocationWorld + new Vector2(0, -10),
                        null,
                        color2,
                        GameObject.Scene.Camera.RotationRadians,
                        new Vector2((float)(_JumpJetsLeftTexture.Width / 2), (float)(_JumpJetsLeftTexture.Height / 2)),
                        1f,
                        0,
                        0.48f);
                else
                {
                    if (_CharacterBehavior.OnWallRight)
                    {
                        SceneDrawer.AddSprite(
                            _CloakFactor == 0f ? EBlendMode.Character : EBlendMode.Cloaking,
                            _JumpJetsRightTexture,
                            GameObject.LocationWorld + new Vector2(15, -10),
                            null,
                            color2,
                            GameObject.Scene.Camera.RotationRadians,
                            new Vector2((float)(_JumpJetsRightTexture.Width / 2), (float)(_JumpJetsRightTexture.Height / 2)),
                            1f,
                            0,
                            0.48f);
                        JumpJets.Location = new Vector2(15, -10);
                    }
                    else
                    {
                        SceneDrawer.AddSprite(
                            _CloakFactor == 0f ? EBlendMode.Character : EBlendMode.Cloaking,
                            _JumpJetsRightTexture,
                            GameObject.LocationWorld + new Vector2(0, -10),
                            null,
                            color2,
                            GameObject.Scene.Camera.RotationRadians,
                            new Vector2((float)(_JumpJetsRightTexture.Width / 2), (float)(_JumpJetsRightTexture.Height / 2)),
                            1f,
                            0,
                            0.48f);
                    }
                }
                
            }

            // Shield and ping arrow are drawn even while dying.
            _ShieldRenderable.Draw(_GameObject);
            
            DrawPingArrow();
        }

        /// <summary>
        /// Draws the objective arrow while pinging or in always-on nav mode, fades it in the second
        /// half of the ping, and points the HUD's nav target at the marker.
        /// </summary>
        public void DrawPingArrow()
        {
            if (Globals.PlayerGameObject.Scene == null || Globals.PlayerControllerBehavior == null) return;

            // The assigned objective index has to be valid and the objective has to have a marker;
            // otherwise nothing is drawn.
            if (Globals.PlayerState.AssignedObjectiveNum >= 0 && 
                    Globals.PlayerState.QuestObjectiveList.Count > 0 && 
                    Globals.PlayerState.QuestObjectiveList.Count > Globals.PlayerState.AssignedObjectiveNum)
            {
                if(Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum] == null || 
                    Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker == null)
                {
                    return;
                }
            }
            else
                return;




            if ((Globals.PlayerControllerBehavior.IsPinging || Globals.Configuration.NavModeAlwaysOn)
                && Globals.PlayerState.AssignedObjectiveNum != -1)
            {
                float af = 1.0f;
                // Fade: full until half the duration is left, then 2 × remaining / duration, e.g.
                // 1.25 s of 5 gives 0.5.
                if (PingTimer < PingDuration / 2.0f)
                {
                    //object is to make ping fade out in the second half of the duration
                    af = (float)(PingTimer / PingDuration) * 2.0f;
                }

                CPlayerState.CMapMarker marker = Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker;

                // The marker is drawn only if its room matches the current room, compared with
                // forward slashes turned into backslashes and without regard to case.
                if (marker.RoomSource.Replace('/', '\\').ToLower() == Globals.PlayerGameObject.Scene.CurrentRoom.Replace('/', '\\').ToLower())
                {
                    SceneDrawer.AddSprite(Wellalor.Graphics.EBlendMode.Hud, _PingArrow,
                                          marker.Location,
                                          null,
                                          Color.White*af,
                                          0f,
                                          new Vector2((float)(_PingArrow.Width * 0.5f), (float)(_PingArrow.Height * 0.5f)),
                                          .3f,
                                          0,
                                          0f);
                    _GameObject.Scene.PlayState.HudOverlay.SetNavTarget(marker.Location);
                }
            }
        }

        /// <summary>
        /// Spawns the prefab for the mimic element; any other element leaves the field null, so
        /// Update tries again on each frame the shield is held.
        /// </summary>
        public void SpawnEnviroParticles()
        {
            if (_ShieldMimicEType == EElementType.Fire)
                _EnviroShieldParticle = _CharacterBehavior.GameObject.Scene.SpawnPrefab("EnviroShieldFire", false, "EnviroShieldParticle", "", _GameObject.LocationWorld);
            else if (_ShieldMimicEType == EElementType.Eletrical)
                _EnviroShieldParticle = _CharacterBehavior.GameObject.Scene.SpawnPrefab("EnviroShieldElectric", false, "EnviroShieldParticle", "", _GameObject.LocationWorld);
            else if (_ShieldMimicEType == EElementType.Poison)
                _EnviroShieldParticle = _CharacterBehavior.GameObject.Scene.SpawnPrefab("EnviroShieldPoison", false, "EnviroShieldParticle", "", _GameObject.LocationWorld);
            else
                _EnviroShieldParticle = null;
        }

        /// <summary>
        /// Does nothing when no particle exists; otherwise deactivates and forgets it.
        /// </summary>
        public void KillEnviroParticles()
        {
            if (_EnviroShieldParticle != null)
            {
                _EnviroShieldParticle.Active = false;
                _EnviroShieldParticle = null;
            }
        }

        /// <summary>
        /// True when the enemy's world box overlaps the mimic particle's box; false when no
        /// particle exists.
        /// </summary>
        public bool CheckMimicCollision(CGameObject Enemy)
        {
            bool mimicHit = false;

            if (_EnviroShieldParticle != null)
            {
                if(Enemy.CollisionBoxWorld.Intersects(_EnviroShieldParticle.CollisionBoxWorld))
                {
                    mimicHit = true;
                }
            }

            return mimicHit;
        }

        public override void OnCollide(CGameObject collisionObject)
        {
        }

        #endregion

        #region Damage
        /// <summary>
        /// Reflecting means the shield is in its perfect window, strength 1.
        /// </summary>
        public bool IsReflecting
        {
            get { return _ShieldStrength >= 1; }
        }

        /// <summary>
        /// Needs strength exactly 1 and the BallisticReflect unlock.
        /// </summary>
        public bool CanReflectBallistic
        {
            get
            {
                if (_ShieldStrength == 1)
                {
                    if (Globals.PlayerState.GetSkillUnlock("BallisticReflect") != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool CanReflectEnergetic
        {
            get
            {
                if (_ShieldStrength == 1)
                {
                    if (Globals.PlayerState.GetSkillUnlock("BallisticReflect") != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private FXShield _ShieldRenderable;

        /// <summary>
        /// Steps run in order: reflection and reflect-time skills, immunity checks, shield
        /// absorption and shield skills, armor, health and stun, death, the shield ping, then
        /// projectile removal unless reflected. Each step works on Damage.Amount as the step before
        /// left it.
        /// </summary>
        public void DoDamage(CDamageUnit Damage)
        {
            bool reflected = false;

            if (IsReflecting)
            {
                // Reflection needs a known attacker and a projectile of a reflectable type.
                if (Damage.Character != null)
                {
                    if (Damage.ProjectileBehavior != null
                        && ((Damage.Type == EDamageType.Ballistic && CanReflectBallistic)
                            || (Damage.Type == EDamageType.Energetic && CanReflectEnergetic)))
                    {
                        Vector2 reflectVector = Damage.Character.GameObject.CenterWorld 
                            - Damage.ProjectileBehavior.GameObject.CenterWorld;

                        // The projectile goes back along the player's aim, not toward its source.
                        reflectVector = AimVector;
                        reflectVector.Normalize();

                        // Reflected damage multiplier: 0.3, 0.65 with ProjectileReflectDamage1,
                        // 0.8 with both tiers.
                        float reflectDmgMod = .3f;
                        if (Globals.PlayerState.GetSkillUnlock("ProjectileReflectDamage1") != null)
                        {
                            if (Globals.PlayerState.GetSkillUnlock("ProjectileReflectDamage2") != null)
                            {
                                reflectDmgMod = .8f;
                            }
                            else
                            {
                                reflectDmgMod = .65f;
                            }
                        }

                        Damage.ProjectileBehavior.Reflect(
                            reflectVector,
                            _CharacterBehavior.Team,
                            reflectDmgMod);

                        reflected = true;
                        PlayShieldReflectSFX();
                    }  

                    // Popup the shield.
                    Vector2 displace = Damage.Character.GameObject.CenterWorld - _GameObject.CenterWorld;

                    // Direction to the attacker is normalised when non-zero; Atan2(X, −Y) measures
                    // from straight up, e.g. an attacker directly right gives π/2.
                    if (displace.LengthSquared() > 0)
                    {
                        displace.Normalize();
                    }

                    _ShieldAbsorbAngle = (float)Math.Atan2(displace.X, -displace.Y);
                    _ShieldAbsorbOpacity = 1f;
                    _ShieldRenderable.PingFromDirection(displace);

                    // RefillGamble refills NanoVolume on every reflecting hit from a known
                    // attacker.
                    if (Globals.PlayerState.GetSkillUnlock("RefillGamble") != null
                        && Globals.PlayerState.GetSkillUnlock("RefillGamble").Enabled)
                    {
                        Globals.PlayerState.NanoVolume = Globals.PlayerState.NanoVolumeMax;
                    }

                    if (Globals.PlayerState.GetSkillUnlock("NanoFusion") != null
                        && Globals.PlayerState.GetSkillUnlock("NanoFusion").Enabled)
                    {

                        // NanoFusion chance: Next(0, 100) ≤ NanoVolume / 10, e.g. 500 gives 50,
                        // true for 51 of 100 values. On success it plays an animation, deals 10000
                        // explosive damage to every enemy controller in the scene, and sets health
                        // to 1 and NanoVolume to 0.
                        Random random = new Random();
                        float chargeSuccess = Globals.PlayerState.NanoVolume / 10.0f;


                        if (random.Next(0, 100) <= chargeSuccess)
                        {
                            CGameObject temp = new CGameObject(_GameObject.Scene);
                            Stream file = Globals.FileManager.OpenFile(@"Prefabs\\NanoFusionAnimation.prefab");
                            temp.Load(file, null);
                            file.Close();
                            temp.Location = _GameObject.LocationWorld;
                            temp.Start();

                            CDamageUnit d = new CDamageUnit(_CharacterBehavior, "Wellalor", "Rebels", 10000f, EDamageType.Explosive, 1f, 0f);

                            foreach (CGameObject enemyGameObject in _GameObject.Scene.GameObjectList)
                            {
                                BEEnemyController c = enemyGameObject.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
                                if (c != null)
                                {
                                    c.DoDamage(d);
                                    
                                }
                            }
                            Globals.PlayerState.Health = 1f;
                            Globals.PlayerState.NanoVolume = 0f;
                        }
                    }
                }

                // EnviroProofing: a reflecting hit of an element grants ten minutes (600000 ms) of
                // immunity to it, which also covers this hit through the checks below.
                if (Globals.PlayerState.GetSkillUnlock("EnviroProofing") != null
                    && Globals.PlayerState.GetSkillUnlock("EnviroProofing").Enabled)
                {
                    if (Damage.EType == EElementType.Fire) _FireImmunityTimer = 600000.0f;
                    if (Damage.EType == EElementType.Eletrical) _ElectricityImmunityTimer = 600000.0f;
                    if (Damage.EType == EElementType.Poison) _PoisonImmunityTimer = 600000.0f;
                }

                // EnvironmentalMimic stores three shield bursts of the hit's element.
                if (Globals.PlayerState.GetSkillUnlock("EnvironmentalMimic") != null
                    && Globals.PlayerState.GetSkillUnlock("EnvironmentalMimic").Enabled)
                {
                    if(Damage.EType != EElementType.None)
                    {
                        _ShieldBurstsRemaining = 3;
                        _BurstElementType = Damage.EType;
                    }
                }

                // In timing mode a reflecting hit returns here and deals no damage.
                if(_TimingBasedShield) return; //disable resistances in TimingBasedShield Mode
            }

            // Element factor: 1 minus EnviroProofingMod when the unlock exists, the shield has any
            // strength and the hit is fire, electrical or poison; e.g. mod 0.25 leaves 75%.
            float elementResist = 1f;

            if (Globals.PlayerState.GetSkillUnlock("EnviroProofing") != null && _ShieldStrength > 0.0f)
            {
                if (Damage.EType == EElementType.Fire
                    || Damage.EType == EElementType.Eletrical
                    || Damage.EType == EElementType.Poison)
                    elementResist -= Globals.PlayerState.GetStat(EStat.EnviroProofingMod).Value;
            }

            // Active immunity discards the hit before any shield or health change.
            if (Damage.EType == EElementType.Fire
                && _FireImmunityTimer > 0.0f)
            {
                return;  
            }

            if (Damage.EType == EElementType.Eletrical
                && _ElectricityImmunityTimer > 0.0f)
            {
                return;
            }

            if (Damage.EType == EElementType.Poison
                && _PoisonImmunityTimer > 0.0f)
            {
                return;  
            }

            float shieldDmg = 0f;

            #region Damage to Shield
            // Timing mode absorbs Amount × strength, e.g. 20 at strength 0.75 absorbs 15 and
            // passes 5; strength 1 already returned above.
            if (_TimingBasedShield)
            {
                shieldDmg = Damage.Amount * _ShieldStrength;
                Damage.Amount -= shieldDmg;
            }
            else if (_ShieldStrength > 0f)
            {
                // Health shield: absorbed share is Amount × ShieldChargeDecayRate, shield health
                // loses the full Amount, and the rest is scaled by the element factor; e.g. 20
                // with rate 0.5 and factor 0.8 absorbs 10, drains 20 and passes 8.
                shieldDmg = Damage.Amount * Globals.PlayerState.GetStat(EStat.ShieldChargeDecayRate).Value;
                _ShieldHealth -= Damage.Amount;
                Damage.Amount -= shieldDmg;
                Damage.Amount = Damage.Amount * elementResist;

                // At zero shield health the shield breaks: a break effect spawns, the duration
                // ends, mimic state is cleared here and in the player state, and presses do
                // nothing until it is fully recharged.
                if (_ShieldHealth <= 0f)
                {
                    _ShieldBroken = true;
                    _ShieldHealth = 0f;
                    CGameObject prefab = _CharacterBehavior.GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.ShieldBreakParticleEffect, false, "", "", _GameObject.LocationWorld);
                    _ShieldDurationCurrent = 0f;
                    _ShieldMimicEType = EElementType.None;
                    _ShieldMimicDamage = 0f;
                    Globals.PlayerState.ShieldMimicEType = EElementType.None;
                    Globals.PlayerState.ShieldMimicDamage = 0f;
                    PlayShieldBreakSFX();
                }
            }

            // Absorbed damage feeds skills: BallisticConvert adds rounded nano (below 1 becomes
            // 0.25), BallisticAbsorb grants one item of the hit's ammo type with "Enemy" removed,
            // and EnvironmentalMimic stores the element and passed damage (at least 1) while
            // unbroken.
            if (shieldDmg > 0f)
            {
                if (Globals.PlayerState.GetSkillUnlock("BallisticConvert") != null)
                {
                    float nano = (float)Math.Round((double)(shieldDmg * Globals.PlayerState.GetStat(EStat.NanoAbsorbPercent).Value), 0);
                    if (nano < 1f) nano = .25f;
                    Globals.PlayerState.NanoVolume += nano;
                }

                if (Globals.PlayerState.GetSkillUnlock("BallisticAbsorb") != null)
                {
                    if (Damage.Type == EDamageType.Ballistic
                        || Damage.Type == EDamageType.Energetic
                        || Damage.Type == EDamageType.Explosive)
                    {
                        string ammoType = Damage.AmmoType.Replace("Enemy", "");
                        if (ammoType != "") Globals.PlayerState.AddItem(ammoType, 1, false);
                    }
                }

                if (Globals.PlayerState.GetSkillUnlock("EnvironmentalMimic") != null && !_ShieldBroken)
                {
                    if (Damage.EType != EElementType.None)
                    {
                        _ShieldMimicEType = Damage.EType;
                        _ShieldMimicDamage = Damage.Amount;
                        if (_ShieldMimicDamage < 1f) _ShieldMimicDamage = 1f;
                        Globals.PlayerState.ShieldMimicEType = Damage.EType;
                        Globals.PlayerState.ShieldMimicDamage = Damage.Amount;
                    }
                }
            }

            // Ballistic absorb: BallisticAbsorb or BallisticMaster starts the 3000 ms ballistic
            // boost, and BallisticConvert or BallisticMaster adds a quarter of the absorbed damage
            // as nano.
            if (shieldDmg > 0f && Damage.Type == EDamageType.Ballistic)
            {
                bool masterOfAll = false;
                if (Globals.PlayerState.GetSkillUnlock("BallisticMaster") != null && Globals.PlayerState.GetSkillUnlock("BallisticMaster").Enabled) masterOfAll = true;
                if ((Globals.PlayerState.GetSkillUnlock("BallisticAbsorb") != null
                    && Globals.PlayerState.GetSkillUnlock("BallisticAbsorb").Enabled)
                    || masterOfAll)
                    _BallisticBoost = _ShieldWeaponDmgBoostLimit;

                if ((Globals.PlayerState.GetSkillUnlock("BallisticConvert") != null
                    && Globals.PlayerState.GetSkillUnlock("BallisticConvert").Enabled)
                    || masterOfAll)
                    Globals.PlayerState.NanoVolume += shieldDmg * 0.25f;
            }

            // Energetic absorb: same two effects gated by EnergyAbsorb and EnergyConvert.
            if (shieldDmg > 0f && Damage.Type == EDamageType.Energetic)
            {
                if (Globals.PlayerState.GetSkillUnlock("EnergyAbsorb") != null
                    && Globals.PlayerState.GetSkillUnlock("EnergyAbsorb").Enabled)
                    _EnergyBoost = _ShieldWeaponDmgBoostLimit;

                if (Globals.PlayerState.GetSkillUnlock("EnergyConvert") != null
                    && Globals.PlayerState.GetSkillUnlock("EnergyConvert").Enabled)
                    Globals.PlayerState.NanoVolume += shieldDmg * 0.25f;
            }

            // Explosive absorb: ExplosiveAbsorb starts the boost, ClusterBurst throws five small
            // grenades with half the absorbed damage each, and RadiantShield starts the radiant
            // burst.
            if (shieldDmg > 0f && Damage.Type == EDamageType.Explosive)
            {
                if (Globals.PlayerState.GetSkillUnlock("ExplosiveAbsorb") != null
                    && Globals.PlayerState.GetSkillUnlock("ExplosiveAbsorb").Enabled)
                    _ExplosiveBoost = _ShieldWeaponDmgBoostLimit;

                if (Globals.PlayerState.GetSkillUnlock("ClusterBurst") != null
                    && Globals.PlayerState.GetSkillUnlock("ClusterBurst").Enabled)
                {
                    Random random = new Random();
                    for (int i = 0; i < 5; i++)
                    {
                        //make a little fireworks display
                        float angle = (float)random.Next(0, 1500) - 2500.0f;
                        angle = angle / 1000.0f;
                        Vector2 shootVector = Vector2.Zero;
                        // Same angle range as the companion core, stretched to 20 horizontally and
                        // 35 vertically, e.g. −1.75 rad gives about (−3.6, −34.4).
                        shootVector.X = (float)(20.0 * Math.Cos((double)angle));
                        shootVector.Y = (float)(35.0 * Math.Sin((double)angle));

                        CGameObject throwble = new CGameObject(_GameObject.Scene);
                        throwble.Location = _GameObject.LocationWorld;
                        Vector2 tossVec = shootVector;
                        throwble.Velocity = tossVec;

                        BECharacter c = new BECharacter(throwble);
                        c.GravityEnabled = true;
                        string textureName = "Textures\\Grenade1";

                        BEStaticSprite cs = new BEStaticSprite(throwble);
                        cs.TextureSource = textureName;

                       
                        BEGrenade g = new BEGrenade(throwble);
                        g.PresistentVector = tossVec;
                        // Each fragment gets a fifth of the default explosion limit.
                        g.ExplosionLimit = g.ExplosionLimit / 5.0f;
                        g.Damage = shieldDmg * 0.5f;

                        throwble.Start();
                    }
                }

                if (Globals.PlayerState.GetSkillUnlock("RadiantShield") != null
                    && Globals.PlayerState.GetSkillUnlock("RadiantShield").Enabled)
                {
                    // A new burst resets the timer, sets damage to half the absorbed amount,
                    // deactivates any previous animation and loads a fresh one that stays in
                    // place.
                    _RadiantBurstTimer = 0;
                    _RadiantDamageUnit = new CDamageUnit(_CharacterBehavior, "Wellalor", "Rebels", shieldDmg * 0.5f, 
                                                        EDamageType.Explosive, 0f, 0f);

                    if (RadiantAnimation != null) RadiantAnimation.Active = false;
                    RadiantAnimation = new CGameObject(_GameObject.Scene);
                    Stream file = Globals.FileManager.OpenFile(@"Prefabs\\RadiantAnimation.prefab");
                    RadiantAnimation.Load(file, null);
                    file.Close();
                    RadiantAnimation.Location = _GameObject.LocationWorld;
                    RadiantAnimation.Start();
                    BEParticle bep = RadiantAnimation.FindBehavior(BEParticle.TypeCode) as BEParticle;
                    if (bep != null) bep.Particle.StaticPosition = true;
                }
            }

            // Melee absorb: IronDog holds the shield for 3000 ms, ShockField hits the attacker for
            // 10 with a 1000 stun, and ParasiteCore drops a confusion cloud with a lifespan of
            // 3000.
            if (shieldDmg > 0f && Damage.Type == EDamageType.Melee)
            {
                if (Globals.PlayerState.GetSkillUnlock("IronDog") != null
                    && Globals.PlayerState.GetSkillUnlock("IronDog").Enabled)
                    _IronDogTimer = _ShieldWeaponDmgBoostLimit;

                if (Globals.PlayerState.GetSkillUnlock("ShockField") != null
                    && Globals.PlayerState.GetSkillUnlock("ShockField").Enabled)
                {
                    if (Damage.Character.EnemyController != null)
                    {
                        CDamageUnit shockDMG = new CDamageUnit(
                            _CharacterBehavior, 
                            _CharacterBehavior.Team, 
                            _CharacterBehavior.AllyTeam, 
                            10f, 
                            EDamageType.Melee, 
                            1.0f, 
                            1000f);

                        Damage.Character.EnemyController.DoDamage(shockDMG);
                    }
                }

                if (Globals.PlayerState.GetSkillUnlock("ParasiteCore") != null
                    && Globals.PlayerState.GetSkillUnlock("ParasiteCore").Enabled)
                {
                    CGameObject confusionCloud = new CGameObject(_GameObject.Scene);
                    Stream file = Globals.FileManager.OpenFile(@"Prefabs\\ConfuseCloud.prefab");
                    confusionCloud.Load(file, null);
                    file.Close();
                    confusionCloud.Location = _GameObject.LocationWorld;
                    confusionCloud.Start();
                    confusionCloud.LifespanCounter = 3000;
                }
            }
            #endregion

            #region Damage to Player
            float armorDmg = 0f;

            // Armor removes ArmorStrength percent, reduced by penetration; e.g. 8 damage, strength
            // 30, penetration 0.5 removes 8 × 0.15 = 1.2, leaving 6.8. Armor integrity is not
            // lowered here.
            if (Globals.PlayerState.ArmorIntegrity > 0f)
            {
                armorDmg = Damage.Amount * (ArmorStrength * (1f - Damage.ArmorPenetrationPercent) * .01f);
                Damage.Amount -= armorDmg;
            }

            // With debug drawing on, DoDamage neither lowers health nor starts death.
            if (!Globals.DrawDebug)
            {
                Globals.PlayerState.Health -= Damage.Amount;
            }

            // The stun takes hold only when the shield is down; see StunPlayer.
            if (Damage.StunTime > 0f) StunPlayer(Damage.StunTime);

            if (ShieldStrength <= 0f)
            {
                PlayWasDamagedSFX();
            }

            // Hit flash grows by a full FlashMax per 25 damage, clamped between FlashMin and
            // FlashMax.
            _GameObject.FlashTimer += _GameObject.FlashMax * (Damage.Amount / 25.0f);

            if (_GameObject.FlashTimer > _GameObject.FlashMax) _GameObject.FlashTimer = _GameObject.FlashMax;
            if (_GameObject.FlashTimer < _GameObject.FlashMin) _GameObject.FlashTimer = _GameObject.FlashMin;

            // Death starts once: weapon particles cleared, death particles and sound, then the
            // death animation; Update deactivates the object when it ends. Without a character
            // entry each sheet plays frames 0 to 14 on row 10, or 11 facing left.
            if (Globals.PlayerState.Health <= 0 && !_IsDying && !Globals.DrawDebug)
            {
                if (_EquippedWeapon != null) _EquippedWeapon.ClearParticles();
                _IsDying = true;
                DeathParticles = _GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.DeathParticlesPrefab, false, "", "", new Vector2(_GameObject.CollisionBoxWorld.Center.X, 
                                                _GameObject.CollisionBoxWorld.Bottom));
                PlayDeathSFX();
                if (_CharacterBehavior.CharacterEntry != null)
                {
                    if (_LeftFacing) _CharacterBehavior.PlayAnimation("DieL", 1); else _CharacterBehavior.PlayAnimation("DieR", 1);
                }
                else
                {
                    foreach (BESprite sheet in _AnimationSheetList)
                    {
                        int face = 0;
                        if (_LeftFacing) face = 1;
                        int[] seq = new int[15];
                        for (int i = 0; i < 15; i++) seq[i] = i;
                        sheet.StartSequence(10 + face, seq);
                    }
                }
            }
            #endregion

            //Pop up the shield
            Vector2 absorbAngle = Vector2.Zero;

            // Direction to the attacker, zero if unknown. The companion core orbit gets it as
            // Atan2(Y, X); the shield ping afterwards recomputes it as Atan2(X, −Y).
            if (Damage.Character != null)
            {
                absorbAngle = Damage.Character.GameObject.CenterWorld - _GameObject.CenterWorld;

                if (absorbAngle.LengthSquared() > 0)
                {
                    absorbAngle.Normalize();
                }
            }

            _ShieldAbsorbAngle = (float)Math.Atan2(absorbAngle.Y, absorbAngle.X);

            if (CompanionCore != null)
            {
                BEEnemyController controller = CompanionCore.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;

                if (controller != null)
                {
                    foreach (IAIModule module in controller.AIModuleList)
                    {
                        AIMOrbit orbit = module as AIMOrbit;
                        if (orbit != null) orbit.SetTargetAngle(_ShieldAbsorbAngle);
                    }
                }
            }


            if (Damage.Character != null && _ShieldStrength > 0f)
            {
                if (absorbAngle.LengthSquared() > 0)
                {
                    absorbAngle.Normalize();
                }
            }

            _ShieldAbsorbAngle = (float)Math.Atan2(absorbAngle.X, -absorbAngle.Y);
            _ShieldAbsorbOpacity = 1f;
            _ShieldRenderable.PingFromDirection(absorbAngle);

            // A projectile that hit is deactivated; a reflected one keeps flying and its damage
            // amount is scaled by ReflectedDamageMod.
            if (Damage.ProjectileBehavior != null && !reflected) //don't destroy reflected projectiles
            {
                Damage.ProjectileBehavior.Deactivate(true);
            }
            else if(reflected) //allow multiple projectiles to ping the shield easily
            {
                Damage.Amount = Damage.Amount * Globals.PlayerState.GetStat(EStat.ReflectedDamageMod).Value;
            }
        }
        #endregion

        #region Health
        /// <summary>
        /// Adds health capped at the HealthMax stat.
        /// </summary>
        public void DoHeal(float Amount)
        {
            Globals.PlayerState.Health += Amount;
            if (Globals.PlayerState.Health > Globals.PlayerState.GetStat(EStat.HealthMax).Value)
                Globals.PlayerState.Health = Globals.PlayerState.GetStat(EStat.HealthMax).Value;
        }

        /// <summary>
        /// Adds the amount to armor integrity as given.
        /// </summary>
        public void RestoreArmor(float amount)
        {
            Globals.PlayerState.ArmorIntegrity += amount;
        }
        #endregion

        #region Ability Methods

        public int GetCurrentGrenades()
        {
            return Globals.PlayerState.GetItemCount("Grenade");
        }

        /// <summary>
        /// Fills health and armor integrity to their stat maximums.
        /// </summary>
        public void MaxHealthAndArmor()
        {
            Globals.PlayerState.Health = Globals.PlayerState.GetStat(EStat.HealthMax).Value; 
            Globals.PlayerState.ArmorIntegrity = Globals.PlayerState.GetStat(EStat.ArmorIntegrityMax).Value; 
        }

        /// <summary>
        /// Stun applies only with shield strength at zero: it restarts the timer with the new limit
        /// and stops horizontal motion.
        /// </summary>
        public void StunPlayer(float stunTime)
        {
            if (ShieldStrength <= 0f)
            {
                _StunLimit = stunTime;
                _StunTimer = 0f;
                _IsStunned = true;
                _GameObject.Velocity.X = 0;
            }
        }

        /// <summary>
        /// Maps the setting to a multiplier: 5 gives 1, above 5 gives value − 4 (7 → 3), below 5
        /// gives value / 5 (2 → 0.4).
        /// </summary>
        public void SetSoftAimMod(float ValueToSet)
        {
            if (ValueToSet == 5.0f)
            {
                _SoftAimModifier = 1.0f;
            }
            else if (ValueToSet > 5.0f)
            {
                _SoftAimModifier = (ValueToSet - 4.0f);
            }
            else if (ValueToSet < 5.0f)
            {
                _SoftAimModifier = 1.0f * (ValueToSet / 5.0f);
            }
        }
        #endregion

       

        /// <summary>
        /// Passes the scene change on to the equipped weapon.
        /// </summary>
        public override void ChangeScene()
        {
            if (_EquippedWeapon != null) _EquippedWeapon.ChangeScene();
        }

        public bool TimingBasedShield
        {
            get { return _TimingBasedShield; }
        }

        public float ShieldHealth
        {
            get { return _ShieldHealth; }
            set { _ShieldHealth = value; }
        }

        public bool ShieldBroken
        {
            get { return _ShieldBroken; }
            set { _ShieldBroken = value; }
        }

        /// <summary>
        /// Remaining cooldown in milliseconds for a skill ID, or −1 for IDs without one.
        /// </summary>
        public float GetCooldown(string skillID)
        {
            if (skillID == "Dash1") return _BoostCooldown;
            else if (skillID == "Stealth1") return _CloakCooldown;
            else if (skillID == "CompanionCore") return _CBurstCooldown;
            else if (skillID == "ParasiteCore") return _CCloudCooldown;
            else return -1f;
        }

        /// <summary>
        /// Resets skill timers, IDs, mimic and blaster state, removes the companion core, shows the
        /// weapon, stops sounds and resets the HUD; the equipped weapon and health are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            _CloakCooldown     = 0f;
            cloakingTimer      = 0f;
            _CloakFactor       = 0f;
            _BoostTimer        = 0f;
            _BoostCooldown     = 0f;
            _CCloudCooldown    = 0f;
            _CBurstCooldown    = 0f;

            _ActiveSkillID     = "NA";
            _EquippedWeaponID  = "NA";

            _ShieldMimicDamage = 0f;
            _ShieldMimicEType  = EElementType.None;
            _ShieldMimicType   = EDamageType.Melee;
            BlasterCanFire     = true;
            BlasterIntervalTimer = 0f;
            
            if (CompanionCore != null)
            {
                CompanionCore.Active = false;
                CompanionCore = null;
            }
            
            _HideWeapon        = false;
            StopWellalorSounds();

            if (GameObject != null && GameObject.Scene != null) GameObject.Scene.PlayState.HudOverlay.ResetClear();
            DeathParticles = null;
        }
        /// <summary>
        /// Stops footsteps, the low-health alert and all weapon sounds.
        /// </summary>
        public void StopWellalorSounds()
        {
            StopRunningSFX();
            StopWalkingSFX();
            if (LowHealtAlert != null && LowHealtAlert.SoundEffectInstance != null) LowHealtAlert.SoundEffectInstance.Stop();
            if (EquippedWeapon != null) EquippedWeapon.StopAllSounds();
        }

        public void StopAllSoundsInMenu()
        {
            Globals.MessageDisplaySoundFX.Stop();
        }

        #region Skill methods
        /// <summary>
        /// Builds the parasite projectile: it starts 50 units ahead along the aim with velocity aim
        /// × 8, faces its velocity, carries two lightning ribbons, deals 1 ballistic damage, has
        /// range 1250 and a tracking module with sensor range 800.
        /// </summary>
        private void SpawnParasiteCore()
        {
            Vector2 aimDir = TargetingSystem.AimVector;
            float fwdOffset = 8f;

            CGameObject parasiteBullet = new CGameObject(this.CharacterBehavior.GameObject.Scene);
            parasiteBullet.Location = this._GameObject.Location + new Vector2(aimDir.X * 50f, aimDir.Y * 50f);
            parasiteBullet.Velocity = aimDir * fwdOffset;
            BEStaticSprite pbsp = new BEStaticSprite(parasiteBullet);
            parasiteBullet.RotationRadians = (float)Math.Atan2(parasiteBullet.Velocity.Y, parasiteBullet.Velocity.X);
            pbsp.Depth = -5;
            pbsp.TextureSource = Globals.BasePlayerStats.ParasiteCoreTexture;
            pbsp.Scale = .5f;
            pbsp.Origin = new Vector2(pbsp.Width * 0.5f, pbsp.Height * 0.5f);
            pbsp.Position = -pbsp.Origin;
            BERibbon ribbA = new BERibbon(parasiteBullet);
            ribbA.Ribbon.Depth = -6;
            ribbA.Ribbon.TextureSource = "Textures/Effects/Lightning";
            ribbA.Ribbon.TextureScrollRate = 4f;
            ribbA.Ribbon.Length = 20;
            ribbA.Ribbon.SizeA = 20f;
            ribbA.Ribbon.SizeB = 6f;
            ribbA.Ribbon.MorphTimeScale = 20f;
            ribbA.Ribbon.MorphSpaceScale = 0.05f;
            ribbA.Ribbon.MorphStrength = 10f;
            BERibbon ribbB = new BERibbon(parasiteBullet);
            ribbB.Ribbon.Depth = -6;
            ribbB.Ribbon.TextureSource = "Textures/Effects/Lightning";
            ribbB.Ribbon.TextureScrollRate = 4f;
            ribbB.Ribbon.Length = 20;
            ribbB.Ribbon.SizeA = 30f;
            ribbB.Ribbon.SizeB = 12f;
            ribbB.Ribbon.MorphTimeScale = 20f;
            ribbB.Ribbon.MorphSpaceScale = 0.05f;
            ribbB.Ribbon.MorphStrength = 10f;
            BEProjectile projectile = new BEProjectile(parasiteBullet);
            projectile.DamageUnit = new CDamageUnit(this._CharacterBehavior, this._CharacterBehavior.Team, 
                                                        this._CharacterBehavior.AllyTeam, 1f, EDamageType.Ballistic, 0f, 0f);
            projectile.Range = 1250f;
            projectile.Size = 10;
            projectile.SplashDamage = 0f;
            projectile.SplashRadius = 0f;
            projectile.IsParasiteCore = true;
            // Confusion time: 5000, 10000 with extension 1, or 20000 plus drain with extension 2.
            if (Globals.PlayerState.GetSkillUnlock("ParasiteTimeExtension2") != null)
            {
                projectile.ConfuseTime = 20000f;
                projectile.ParasiteDrain = true;
            }
            else if (Globals.PlayerState.GetSkillUnlock("ParasiteTimeExtension1") != null)
            {
                projectile.ConfuseTime = 10000f;
            }
            else projectile.ConfuseTime = 5000f;

            // Detonation also needs the shield unlock.
            if (Globals.PlayerState.GetSkillUnlock("ParasiteShield") != null)
            {
                projectile.ParasiteShield = true;

                if (Globals.PlayerState.GetSkillUnlock("ParasiteDetonation") != null)
                    projectile.ParasiteDetonates = true;
            }

            BETrackingModule traking = new BETrackingModule(parasiteBullet);
            traking.Team = this._CharacterBehavior.Team;
            traking.AllyTeam = this._CharacterBehavior.AllyTeam;
            traking.SetSensorRange(800);
            pbsp.Color = Color.White;
            ribbA.Ribbon.ColorA = Color.Aqua;
            ribbA.Ribbon.ColorB = Color.Aqua;
            ribbB.Ribbon.ColorA = Color.Aqua;
            ribbB.Ribbon.ColorB = Color.Aqua;
            parasiteBullet.Start();
        }
        /// <summary>
        /// Plays one of three hurt sounds only when all three exist and none is playing, so hits do
        /// not stack; weights give about 35%, 33% and 32%.
        /// </summary>
        private void PlayWasDamagedSFX()
        {
            if (DamagedSEffect != null && DamagedSEffect.SoundEffectInstance != null &&
                DamagedSEffect1 != null && DamagedSEffect1.SoundEffectInstance != null &&
                DamagedSEffect2 != null && DamagedSEffect2.SoundEffectInstance != null)
            {

                if (DamagedSEffect.SoundEffectInstance.State == SoundState.Stopped &&
                DamagedSEffect1.SoundEffectInstance.State == SoundState.Stopped &&
                DamagedSEffect2.SoundEffectInstance.State == SoundState.Stopped)
                {
                    double weight;
                    weight = Globals.Random.NextDouble();
                    if (weight > .65) 
                    { 
                        DamagedSEffect2.SoundEffectInstance.Play();  
                    }
                    else if (weight > .32) 
                    { 
                        DamagedSEffect1.SoundEffectInstance.Play(); 
                    }
                    else 
                    { 
                        DamagedSEffect.SoundEffectInstance.Play(); 
                    }
                }
            }
        }
        /// <summary>
        /// Random variant: above 0.65 the second, above 0.32 the first, else the base. A missing
        /// variant falls through, e.g. 0.8 with no second variant plays the first.
        /// </summary>
        private void PlayJumpingSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _JumpingEffect2 != null) { _JumpingEffect2.Play(); }
            else if (weight > .32 && _JumpingEffect1 != null) { _JumpingEffect1.Play(); }
            else if (_JumpingEffect != null){_JumpingEffect.Play();}
        }
        /// <summary>
        /// Same weighted pick as PlayJumpingSFX for the landing sounds.
        /// </summary>
        private void PlayLandingSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _LandingEffect2 != null) { _LandingEffect2.Play(); }
            else if (weight > .32 && _LandingEffect1 != null) { _LandingEffect1.Play(); }
            else if (_LandingEffect != null) { _LandingEffect.Play(); }
        }
        /// <summary>
        /// Same rules as PlayWasDamagedSFX: all three must exist and be stopped, so one step sound
        /// finishes before the next starts.
        /// </summary>
        private void PlayRunningSFX()
        {
            if (RunningSoundEffect != null && RunningSoundEffect.SoundEffectInstance != null &&
                RunningSoundEffect1 != null && RunningSoundEffect1.SoundEffectInstance != null &&
                RunningSoundEffect2 != null && RunningSoundEffect2.SoundEffectInstance != null)
            {
                if (RunningSoundEffect.SoundEffectInstance.State == SoundState.Stopped &&
                RunningSoundEffect1.SoundEffectInstance.State == SoundState.Stopped &&
                RunningSoundEffect2.SoundEffectInstance.State == SoundState.Stopped)
                {
                    double weight;
                    weight = Globals.Random.NextDouble();
                    if (weight > .65)
                    {
                        RunningSoundEffect2.SoundEffectInstance.Play();
                    }
                    else if (weight > .32)
                    {
                        RunningSoundEffect1.SoundEffectInstance.Play();
                    }
                    else
                    {
                        RunningSoundEffect.SoundEffectInstance.Play();
                    }
                }
            }
        }
        /// <summary>
        /// Stops every running variant that exists.
        /// </summary>
        private void StopRunningSFX()
        {
            if (RunningSoundEffect != null && RunningSoundEffect.SoundEffectInstance != null) RunningSoundEffect.SoundEffectInstance.Stop();
            if (RunningSoundEffect1 != null && RunningSoundEffect1.SoundEffectInstance != null) RunningSoundEffect1.SoundEffectInstance.Stop();
            if (RunningSoundEffect2 != null && RunningSoundEffect2.SoundEffectInstance != null) RunningSoundEffect2.SoundEffectInstance.Stop();
        }
        /// <summary>
        /// Same rules as PlayRunningSFX for the walking set.
        /// </summary>
        private void PlayWalkingSFX()
        {
            if (WalkingSoundEffect != null && WalkingSoundEffect.SoundEffectInstance != null &&
                WalkingSoundEffect1 != null && WalkingSoundEffect1.SoundEffectInstance != null &&
                WalkingSoundEffect2 != null && WalkingSoundEffect2.SoundEffectInstance != null)
            {
                if (WalkingSoundEffect.SoundEffectInstance.State == SoundState.Stopped &&
                WalkingSoundEffect1.SoundEffectInstance.State == SoundState.Stopped &&
                WalkingSoundEffect2.SoundEffectInstance.State == SoundState.Stopped)
                {
                    double weight;
                    weight = Globals.Random.NextDouble();
                    if (weight > .65)
                    {
                        WalkingSoundEffect2.SoundEffectInstance.Play();
                    }
                    else if (weight > .32)
                    {
                        WalkingSoundEffect1.SoundEffectInstance.Play();
                    }
                    else
                    {
                        WalkingSoundEffect.SoundEffectInstance.Play();
                    }
                }
            }
        }
        /// <summary>
        /// Stops every walking variant that exists.
        /// </summary>
        private void StopWalkingSFX()
        {
            if (WalkingSoundEffect != null && WalkingSoundEffect.SoundEffectInstance != null) WalkingSoundEffect.SoundEffectInstance.Stop();
            if (WalkingSoundEffect1 != null && WalkingSoundEffect1.SoundEffectInstance != null) WalkingSoundEffect1.SoundEffectInstance.Stop();
            if (WalkingSoundEffect2 != null && WalkingSoundEffect2.SoundEffectInstance != null) WalkingSoundEffect2.SoundEffectInstance.Stop();
        }
        /// <summary>
        /// Same weighted pick as PlayJumpingSFX.
        /// </summary>
        private void PlayDeathSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _DeathSoundEffect2 != null) { _DeathSoundEffect2.Play(); }
            else if (weight > .32 && _DeathSoundEffect1 != null) { _DeathSoundEffect1.Play(); }
            else if (_DeathSoundEffect != null) { _DeathSoundEffect.Play(); }
        }
        /// <summary>
        /// Same weighted pick for the dash sounds.
        /// </summary>
        private void PlayDashSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _DashFX2 != null) { _DashFX2.Play(); }
            else if (weight > .32 && _DashFX1 != null) { _DashFX1.Play(); }
            else if (_DashFX != null){_DashFX.Play();}
        }
        /// <summary>
        /// Same weighted pick for the companion core spawn sounds.
        /// </summary>
        private void PlayCompaninCoreSpawnSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _CompanionCoreSpawnSFX2 != null) { _CompanionCoreSpawnSFX2.Play(); }
            else if (weight > .32 && _CompanionCoreSpawnSFX1 != null) { _CompanionCoreSpawnSFX1.Play(); }
            else if (_CompanionCoreSpawnSFX != null) { _CompanionCoreSpawnSFX.Play(); }
        }
        /// <summary>
        /// Same weighted pick for the shield break sounds.
        /// </summary>
        private void PlayShieldBreakSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _ShieldBreakingEffect2 != null) { _ShieldBreakingEffect2.Play(); }
            else if (weight > .32 && _ShieldBreakingEffect1 != null) { _ShieldBreakingEffect1.Play(); }
            else if (_ShieldBreakingEffect != null) { _ShieldBreakingEffect.Play(); }
        }
        /// <summary>
        /// Same weighted pick for the shield reflect sounds.
        /// </summary>
        private void PlayShieldReflectSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _ShieldReflectEffect2 != null) { _ShieldReflectEffect2.Play(); }
            else if (weight > .32 && _ShieldReflectEffect1 != null) { _ShieldReflectEffect1.Play(); }
            else if (_ShieldReflectEffect != null) { _ShieldReflectEffect.Play(); }
        }

        /// <summary>
        /// Same weighted pick for the stealth sounds.
        /// </summary>
        private void PlayStealthSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _StealthFX2 != null) { _StealthFX2.Play(); }
            else if (weight > .32 && _StealthFX1 != null) { _StealthFX1.Play(); }
            else if (_StealthFX != null) { _StealthFX.Play(); }
        }

        /// <summary>
        /// Same weighted pick for the grenade throw sounds.
        /// </summary>
        private void PlayGrenadeThrowSFX()
        {
            double weight;
            weight = Globals.Random.NextDouble();
            if (weight > .65 && _GrenadeThrowSFX2 != null) { _GrenadeThrowSFX2.Play(); }
            else if (weight > .32 && _GrenadeThrowSFX1 != null) { _GrenadeThrowSFX1.Play(); }
            else if (_GrenadeThrowSFX != null) { _GrenadeThrowSFX.Play(); }
        }
        
        #endregion
    }
}
