/*
 * Runs one character's weapon. Initialize loads a weapon entry with its textures and sounds. Each
 * frame, Update advances the reload, burst, charge and overheat timers and decides whether to
 * fire. Firing goes through _Fire, which works out damage, spread, ammo use and the shot sound,
 * then calls SpawnProjectile once per pellet to build a moving game object with sprite, ribbons,
 * projectile damage and optional seeking. Laser and lightning weapons hand their beam work to
 * helper objects made in Initialize, and ammo is only taken for them when a helper's Update
 * returns true. Initialize must run before any other instance method, since nearly all of them
 * read the entry it stores.
 */
using Wellalor.Game.Behavior;
using Wellalor.Game.Database;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Wellalor.Game.Weapon
{
    /// <summary>
    /// Every timer, counter and sound choice lives in the instance. Two characters holding the same
    /// weapon ID therefore fire, reload and play sounds independently, apart from the Blaster
    /// overheat state kept on Globals.PlayerControllerBehavior.
    /// </summary>
    public class CWeapon
    {
        private BECharacter _CharacterBehavior = null;
        private String _WeaponEntryID = null;
        /// <summary>
        /// Initialize sets this to the object ShallowCopy returns for the database entry, or to a
        /// new default entry when the ID is not found. EvaluatePlayerSkillUnlocks writes into
        /// whatever object is stored here.
        /// </summary>
        private CWeaponEntry _WeaponEntry = null;
        private bool _IsPlayers = false;
        /// <summary>
        /// Seconds of charge held, from 0 up to the effective charge time. Update adds elapsed
        /// seconds while charging and clamps at the cap. The release path in IsFiring zeroes it
        /// after firing.
        /// </summary>
        private float _ChargeTimeCurrent = 0f;
        /// <summary>
        /// Counts single shots and completed bursts. It is zeroed when the reload timer runs out
        /// and when the trigger is released.
        /// </summary>
        private int _ContinuousShotCountCurrent = 0;
        /// <summary>
        /// Seeking flag for the shot now being fired. _Fire sets it, SpawnProjectile reads it to
        /// add a tracking module, and _Fire clears it before returning so it does not carry over to
        /// the next shot.
        /// </summary>
        private bool _ActivateSeeking = false;
        /// <summary>
        /// Seconds left before the next shot or burst may start; 0 means ready. Update clamps it at
        /// 0, so the equality tests against 0f elsewhere hold once it expires.
        /// </summary>
        private float _ReloadTimeCurrent = 0f;
        /// <summary>
        /// One counter shared by the machine-gun and energy-weapon ammo-saving paths in _Fire and
        /// by both beam branches of Update.
        /// </summary>
        private int _ConsumptionShots = 0;
        /// <summary>
        /// For non-continuous weapons, false means a shot has been fired since the input last
        /// reported a release, and this blocks the next shot. Only player weapons ever set it to
        /// false.
        /// </summary>
        private bool _TriggerReleased = true;
        /// <summary>
        /// FireOnScript sets _ScriptFiring and _ScriptingTimer. Update counts the timer down in
        /// milliseconds, and the weapon keeps firing until it reaches zero, whatever IsFiring says.
        /// </summary>
        private bool _ScriptFiring = false;
        private float _ScriptingTimer = 0f;
        /// <summary>
        /// Seconds of pause between shots inside one burst, and how many shots of the current burst
        /// have been fired.
        /// </summary>
        private float _BurstReloadTimeCurrent = 0f;
        private int _BurstShotCountCurrent = 0;
        private CWeapon_Laser _Laser = null;
        private CWeapon_Lightning _Lightning = null;
        private Texture2D _WorldTexture = null;
        private Texture2D _HUDTexture = null;
        private BEParticle _ChargeEffectObj;
        /// <summary>
        /// _SoundIntroTimer is counted down in milliseconds inside _Fire for the LightningGun and
        /// LaserBeam IDs, and the sustain loop may only start once it is at or below zero.
        /// _SoundIntroTime is the 500 it is reset to.
        /// </summary>
        private float _SoundIntroTimer = 0f;
        private float _SoundIntroTime = 500f;
        /// <summary>
        /// IntroPlayed is true from the frame the intro sound starts until the outro is triggered.
        /// PlayingCharge is cleared at the top of every Update and set again only while charging.
        /// </summary>
        private bool IntroPlayed = false;
        private bool PlayingCharge = false;

        /// <summary>
        /// Set by _Fire and by the charging branch of Update. Update clears it early each frame, so
        /// a reader sees only that frame's activity.
        /// </summary>
        public bool ShotThisFrame = false;

        /// <summary>
        /// Three variants per sound kind, loaded in Initialize. Any of them may be null, and each
        /// use below checks for that first.
        /// </summary>
        public SoundEffect SoundEffectEquip;
        public SoundEffect SoundEffectEquip1;
        public SoundEffect SoundEffectEquip2;
        public SoundEffect SoundEffectShoot;
        public SoundEffect SoundEffectShoot1;
        public SoundEffect SoundEffectShoot2;
        public SoundEffect SoundEffectHit;
        public SoundEffect SoundEffectHit1;
        public SoundEffect SoundEffectHit2;
        public SoundEffect SoundEffectIntro;
        public SoundEffect SoundEffectIntro1;
        public SoundEffect SoundEffectIntro2;
        public SoundEffect SoundEffectSustain;
        public SoundEffect SoundEffectSustain1;
        public SoundEffect SoundEffectSustain2;
        public SoundEffect SoundEffectOutro;
        public SoundEffect SoundEffectOutro1;
        public SoundEffect SoundEffectOutro2;
        public SoundEffect SoundEffectCharge;
        public SoundEffect SoundEffectCharge1;
        public SoundEffect SoundEffectCharge2;

        /// <summary>
        /// LoopCharge is created on demand by PlayCharge and dropped by StopChargeSound. The intro,
        /// sustain and outro instances are made once in Initialize, and the three Current fields
        /// point at the set picked when a firing run starts.
        /// </summary>
        private SoundEffectInstance LoopCharge = null;
        private SoundEffectInstance LoopIntro = null;
        private SoundEffectInstance LoopIntro1 = null;
        private SoundEffectInstance LoopIntro2 = null;
        private SoundEffectInstance LoopSustain = null;
        private SoundEffectInstance LoopSustain1 = null;
        private SoundEffectInstance LoopSustain2 = null;
        private SoundEffectInstance LoopOutro = null;
        private SoundEffectInstance LoopOutro1 = null;
        private SoundEffectInstance LoopOutro2 = null;
        private SoundEffectInstance CurrentLoopIntro = null;
        private SoundEffectInstance CurrentLoopSustain = null;
        private SoundEffectInstance CurrentLoopOutro = null;

        /// <summary>
        /// Last variant played for each sound kind: 1 for the base sound, 2 for variant 1, 3 for
        /// variant 2, and 0 before anything has played. The pickers use it to avoid the same
        /// variant twice in a row. LastLoop instead holds the value from GetNewLoopNumber.
        /// </summary>
        int LastEquip = 0;
        int LastShoot = 0;
        int LastHit = 0;
        int LastLoop = 0;

        /// <summary>
        /// Builds a short-lived flash and sprite at Position, with KillGameObjectWhenDone set so
        /// the flash effect disposes of its own object when its 0.1 lifespan ends.
        /// </summary>
        public static void SpawnImpact(
            CScene Scene,
            Vector2 Position,
            Vector2 Normal,
            String Team
            )
        {
            CGameObject pNewGameObject = new CGameObject(Scene);
            pNewGameObject.Location = Position;

            BEFlashEffect pFlashEffect = new BEFlashEffect(pNewGameObject);
            pFlashEffect.LifeSpan = 0.1f;
            pFlashEffect.KillGameObjectWhenDone = true;
            pFlashEffect.LightEnergy = 1.0f;
            pFlashEffect.LightRangeA = 200f;
            pFlashEffect.LightRangeB = 400f;
            pFlashEffect.SpriteScaleA = 0.1f;
            pFlashEffect.SpriteScaleB = 2f;

            BEStaticSprite pStaticSprite = new BEStaticSprite(pNewGameObject);
            pStaticSprite.TextureSource = "Textures/Effects/Impact";
            pStaticSprite.Depth = -7;
            pFlashEffect.StaticSpriteBehavior = pStaticSprite;

            // Exact, case-sensitive string match: only a team named Player gets the white-and-cyan
            // pair. Every other value, including null, gets white and orange.
            if (Team == "Player")
            {
                pFlashEffect.LightColorA = Color.White;
                pFlashEffect.LightColorB = Color.Cyan;
                pFlashEffect.SpriteColorA = Color.White;
                pFlashEffect.SpriteColorB = Color.Cyan;
            }
            else
            {
                pFlashEffect.LightColorA = Color.White;
                pFlashEffect.LightColorB = Color.Orange;
                pFlashEffect.SpriteColorA = Color.White;
                pFlashEffect.SpriteColorB = Color.Orange;
            }

            pNewGameObject.Start();				//This must be called to start the game object.
        }

        public BECharacter CharacterBehavior
        {
            get { return _CharacterBehavior; }
        }

        public CWeaponEntry WeaponEntry
        {
            get { return _WeaponEntry; }
        }

        /// <summary>
        /// Fraction of the reload still remaining: 1 right after a shot, 0 when ready. For example,
        /// ReloadTime 0.5 with 0.2 left gives 0.4. A zero ReloadTime returns 1 so there is no
        /// division by zero. On a player ballistic weapon the timer starts at ReloadTime times the
        /// rate-of-fire stat, so a stat above 1 gives values over 1.
        /// </summary>
        public float GetReloadPercent()
        {
            if ( _WeaponEntry.ReloadTime == 0f )
            {
                return 1f;
            }
            return (_ReloadTimeCurrent / _WeaponEntry.ReloadTime);
        }

        /// <summary>
        /// Input code must set this back to true when the button is let go. Until then a
        /// non-continuous player weapon has IsFiring forced off by Update and fires nothing more.
        /// </summary>
        public bool TriggerRelease
        {
            get { return _TriggerReleased; }
            set { _TriggerReleased = value; }
        }

        public bool ScriptFiring
        {
            get { return _ScriptFiring; }
        }

        public CWeapon_Laser Laser
        {
            get { return _Laser; }
        }

        public CWeapon_Lightning Lightning
        {
            get { return _Lightning; }
        }


        public void Reflect(
            CGameObject ReflectionObject, 
            String ReflectionTeam,
            Vector2 ReflectionLocation,
            Vector2 ReflectionDirection
            )
        {
            if ( _Laser != null )
            {
            }
            else if ( _Lightning != null )
            {
                return;
            }
        }

        public Texture2D WorldTexture
        {
            get { return _WorldTexture; }
        }

        public Texture2D HUDTexture
        {
            get { return _HUDTexture; }
        }

        public Vector2 Location
        {
            get { return _Location; }
            set { _Location = value; }
        }
        private Vector2 _Location;

        public Vector2 Direction
        { 
            get { return _Direction; }
            set { _Direction = value; }
        }
        private Vector2 _Direction;

        /// <summary>
        /// Direction turned by +90 degrees, computed as (-sin θ, cos θ) from the direction's angle
        /// θ. For example, direction (1, 0) gives tangent (0, 1). It is refreshed by Update, unless
        /// script firing, and by FireOnScript.
        /// </summary>
        public Vector2 Tangent
        {
            get { return _Tangent; }
        }
        private Vector2 _Tangent;

        /// <summary>
        /// Multipliers applied in _Fire: DamageBoost scales direct damage and ExplosionBoost scales
        /// splash damage. Both start at 1, so they do nothing until set.
        /// </summary>
        private float _DamageBoost = 1f;
        public float DamageBoost
        {
            get { return _DamageBoost; }
            set { _DamageBoost = value; }
        }

        private float _ExplosionBoost = 1f;
        public float ExplosionBoost
        {
            get { return _ExplosionBoost; }
            set { _ExplosionBoost = value; }
        }

        private int _ShotsCounter = 5;
        public int ShotsCounter
        {
            get { return _ShotsCounter; }
        }

        /// <summary>
        /// Heat fraction of the shared Blaster timer: 0 when cool, 1 at the overheat point. For
        /// example, an interval of 2 with 1.5 on the timer gives 0.75. It reads the global player
        /// controller, so it reports the player's Blaster heat whichever weapon it is called on. A
        /// zero interval returns 1.
        /// </summary>
        public float GetBlasterReload()
        {
            if (_WeaponEntry.BlasterOverheatInterval == 0f)
            {
                return 1f;
            }
            return (Globals.PlayerControllerBehavior.BlasterIntervalTimer / _WeaponEntry.BlasterOverheatInterval);
        }

        private bool _IsFiring = false;

        public bool IsFiring
        {
            get { return _IsFiring; }
            set {
                // Only a real change does anything, so writing the same value again, for example
                // every frame from input, has no effect.
                if (_IsFiring != value)
                {
                    _IsFiring = value;

                    if (_IsFiring)
                    {
                    }
                    else
                    {
                        // Releasing the trigger on a charge weapon that is not reloading fires
                        // the stored charge at once, then starts the reload; charge is reset so the
                        // next press charges from zero.
                        _ContinuousShotCountCurrent = 0;
                        if (_WeaponEntry.ChargeTime > 0f)
                        {
                            // While still reloading, the release throws the stored charge away
                            // without a shot.
                            if (_ReloadTimeCurrent == 0f)
                            {
                                _Fire();
                                _ReloadTimeCurrent = _WeaponEntry.ReloadTime;
                            }
                            _ChargeTimeCurrent = 0f;

                            // The charge effect is only unlinked when it still has a game object.
                            // That object is deactivated, and all references to it are dropped, so
                            // Update will spawn a fresh one on the next charge.
                            if (_ChargeEffectObj != null)
                            {
                                if (_ChargeEffectObj.GameObject != null)
                                {
                                    _ChargeEffectObj.GameObject.Active = false;
                                    _ChargeEffectObj.GameObject = null;
                                    _ChargeEffectObj = null;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool IsShootingOrReloading
        {
            // True while either the main reload or the pause between burst shots is still counting
            // down.
            get { return (_ReloadTimeCurrent != 0f || _BurstReloadTimeCurrent != 0f); }
        }

        /// <summary>
        /// Must be called before Update, the firing paths, or any accessor that reads the entry. A
        /// null CharacterBehavior throws at the player check below.
        /// </summary>
        public void Initialize(
            BECharacter CharacterBehavior,
            String WeaponEntryID
            )
        {
            _WeaponEntryID = WeaponEntryID;
            _WeaponEntry = Globals.WeaponDatabase.FindWeaponEntry(WeaponEntryID);

            // A missing ID gets a default entry, so later reads of _WeaponEntry do not hit null.
            // Its textures, sounds and stats are whatever that default holds.
            if (_WeaponEntry == null)
            {
                _WeaponEntry = new CWeaponEntry();      //To prevent crashes...
            }
            else
            {
                // EvaluatePlayerSkillUnlocks later writes skill values into the object stored
                // here.
                _WeaponEntry = _WeaponEntry.ShallowCopy();
            }

            _CharacterBehavior = CharacterBehavior;
            // Reference comparison with the global player object. This one flag turns on every
            // player stat multiplier, inventory ammo check and overheat rule below.
            _IsPlayers = (_CharacterBehavior.GameObject == Globals.PlayerGameObject);

            _WorldTexture = Globals.ResourceManager.LoadTexture2D(_WeaponEntry.TextureSourceWorld);
            _HUDTexture = Globals.ResourceManager.LoadTexture2D(_WeaponEntry.TextureSourceHUD);

            SoundEffectEquip  = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceEquip);
            SoundEffectEquip1 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceEquip1);
            SoundEffectEquip2 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceEquip2);
            SoundEffectShoot  = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceShoot);
            SoundEffectShoot1 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceShoot1);
            SoundEffectShoot2 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceShoot2);
            SoundEffectHit  = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceHit);
            SoundEffectHit1 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceHit1);
            SoundEffectHit2 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceHit2);
            SoundEffectIntro = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopIntro);
            SoundEffectIntro1 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopIntro1);
            SoundEffectIntro2 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopIntro2);
            SoundEffectSustain = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopSustain);
            SoundEffectSustain1 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopSustain1);
            SoundEffectSustain2 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopSustain2);
            SoundEffectOutro = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopOutro);
            SoundEffectOutro1 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopOutro1);
            SoundEffectOutro2 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceLoopOutro2);
            SoundEffectCharge = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceCharge);
            SoundEffectCharge1 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceCharge1);
            SoundEffectCharge2 = Globals.ResourceManager.LoadSoundEffect(_WeaponEntry.SoundEffectSourceCharge2);

            // Intro and outro instances play once. The sustain instances loop until Update stops
            // them after the trigger is released.
            if (SoundEffectIntro != null)
                LoopIntro = SoundEffectIntro.CreateInstance();
            if (SoundEffectIntro1 != null)
                LoopIntro1 = SoundEffectIntro1.CreateInstance();
            if (SoundEffectIntro2 != null)
                LoopIntro2 = SoundEffectIntro2.CreateInstance();
            
            if (SoundEffectSustain != null)
            {
                LoopSustain = SoundEffectSustain.CreateInstance();
                LoopSustain.IsLooped = true;
            }
            if (SoundEffectSustain1 != null)
            {
                LoopSustain1 = SoundEffectSustain1.CreateInstance();
                LoopSustain1.IsLooped = true;
            }
            if (SoundEffectSustain2 != null)
            {
                LoopSustain2 = SoundEffectSustain2.CreateInstance();
                LoopSustain2.IsLooped = true;
            }

            if (SoundEffectOutro != null)
                LoopOutro = SoundEffectOutro.CreateInstance();
            if (SoundEffectOutro1 != null)
                LoopOutro1 = SoundEffectOutro1.CreateInstance();
            if (SoundEffectOutro2 != null)
                LoopOutro2 = SoundEffectOutro2.CreateInstance();


            // Only the helper matching the weapon type is created, so at most one of _Laser and
            // _Lightning is non-null, and projectile weapons have neither.
            if (_WeaponEntry.WeaponType == EWeaponType.Laser)
            {
                _Laser = new CWeapon_Laser(this);
            }
            else if (_WeaponEntry.WeaponType == EWeaponType.Lightning)
            {
                _Lightning = new CWeapon_Lightning(this);
            }


        }

        public int GetCurrentAmmoCount()
        {
            // Player ammo is the inventory count of the entry's ammo item. An NPC always reports a
            // fixed 100.
            if (_IsPlayers)
            {
                return Globals.PlayerState.GetItemCount(_WeaponEntry.AmmoItemEntryID);
            }
            return 100;     //NPCs caaaan firre forrrr ah long tiem...
        }

        /// <summary>
        /// Creates one projectile object. _Fire calls this once per pellet, passing a direction
        /// that already includes spread and a location already moved along it.
        /// </summary>
        public void SpawnProjectile(
            Vector2 Location,
            Vector2 Direction,
            float Damage,
            float ArmorPenetrationPercent,
            float SplashDamage,
            float SplashRadius,
            float Range
            )
        {
            CGameObject pNewGameObject = new CGameObject(CharacterBehavior.GameObject.Scene);
            // The spawn point is moved a further BarrelLength along Direction from the Location
            // passed in.
            pNewGameObject.Location = Location + new Vector2(Direction.X * WeaponEntry.BarrelLength, Direction.Y * WeaponEntry.BarrelLength);
            // The player's RocketLauncher scales the entry speed by the RocketSpeed stat. Every
            // other case flies at the plain entry speed.
            if (_IsPlayers && _WeaponEntryID == "RocketLauncher")
                pNewGameObject.Velocity = Direction * (_WeaponEntry.Speed * Globals.PlayerState.GetStat(EStat.RocketSpeed).Value);
            else
                pNewGameObject.Velocity = Direction * _WeaponEntry.Speed;

            BEStaticSprite pSpriteBehavior = new BEStaticSprite(pNewGameObject);
            // Rotation is taken from the velocity, so the sprite points along its flight. A zero
            // speed gives Atan2(0, 0), which is 0.
            pNewGameObject.RotationRadians = (float)Math.Atan2(pNewGameObject.Velocity.Y, pNewGameObject.Velocity.X);
            pSpriteBehavior.Depth = -5;
            pSpriteBehavior.TextureSource = _WeaponEntry.TextureSourceA;
            pSpriteBehavior.Scale = _WeaponEntry.ProjectileScale;
            
            // For the player's Blaster, the sprite grows with charge: scale is ProjectileScale ×
            // (1 + 3 × charge fraction). For example, ProjectileScale 1 at half charge gives 2.5.
            // The effective charge time uses the same BlasterChargeReduction factor as _Fire and
            // Update, so a full charge reads as fraction 1.
            float fChargeTime = _WeaponEntry.ChargeTime;
            if (_IsPlayers && _WeaponEntryID == "Blaster")
            {
                fChargeTime *= Globals.PlayerState.GetStat(EStat.BlasterChargeReduction).Value;
                pSpriteBehavior.Scale += _WeaponEntry.ProjectileScale * ( _ChargeTimeCurrent / fChargeTime ) * 3f;
            }
            
            
            // The origin is set after Scale and TextureSource, then the position is set to its
            // negative, which centres the sprite on the object's location.
            pSpriteBehavior.Origin = new Vector2(pSpriteBehavior.Width * 0.5f, pSpriteBehavior.Height * 0.5f);
            pSpriteBehavior.Position = -pSpriteBehavior.Origin;

            // Two ribbons trail the shot: a narrower one (20 to 6) in the primary colours, and a
            // wider one (30 to 12) in the secondary colours, both drawn at depth -6 behind the
            // sprite at -5.
            BERibbon pRibbon = new BERibbon(pNewGameObject);
            pRibbon.Ribbon.Depth = -6;
            pRibbon.Ribbon.TextureSource = _WeaponEntry.TextureSourceB;
            pRibbon.Ribbon.TextureScrollRate = 4f;
            pRibbon.Ribbon.Length = 20;
            pRibbon.Ribbon.SizeA = 20f;
            pRibbon.Ribbon.SizeB = 6f;
            pRibbon.Ribbon.MorphTimeScale = 20f;
            pRibbon.Ribbon.MorphSpaceScale = 0.05f;
            pRibbon.Ribbon.MorphStrength = 10f;
            pRibbon.Ribbon.ColorA = _WeaponEntry.ColorPrimaryA;
            pRibbon.Ribbon.ColorB = _WeaponEntry.ColorPrimaryB;

            BERibbon pRibbon2 = new BERibbon(pNewGameObject);
            pRibbon2.Ribbon.Depth = -6;
            pRibbon2.Ribbon.TextureSource = _WeaponEntry.TextureSourceB;
            pRibbon2.Ribbon.TextureScrollRate = 4f;
            pRibbon2.Ribbon.Length = 20;
            pRibbon2.Ribbon.SizeA = 30f;
            pRibbon2.Ribbon.SizeB = 12f;
            pRibbon2.Ribbon.MorphTimeScale = 20f;
            pRibbon2.Ribbon.MorphSpaceScale = 0.05f;
            pRibbon2.Ribbon.MorphStrength = 10f;
            pRibbon2.Ribbon.ColorA = _WeaponEntry.ColorSecondaryA;
            pRibbon2.Ribbon.ColorB = _WeaponEntry.ColorSecondaryB;

            BEProjectile pProjectileBehavior = new BEProjectile(pNewGameObject);
            // The damage unit carries the firer, its team and ally team, the already-boosted
            // Damage, and the ammo item ID.
            pProjectileBehavior.DamageUnit = new CDamageUnit(
                _CharacterBehavior,
                _CharacterBehavior.Team, 
                _CharacterBehavior.AllyTeam, 
                Damage, 
                _WeaponEntry.DamageType, 
                ArmorPenetrationPercent, 
                0f, 
                _WeaponEntry.AmmoItemEntryID);
            pProjectileBehavior.Range = Range;
            pProjectileBehavior.Size = 10;
            pProjectileBehavior.SplashDamage = SplashDamage;
            pProjectileBehavior.SplashRadius = SplashRadius;
            pProjectileBehavior.DetenationSpawn = _WeaponEntry.DetenationSpawn;
            // Picks the hit sound in rough thirds, but swaps the pick when it matches the previous
            // one. For example, a roll of 0.8 with variant 2 loaded and LastHit 3 gives the base
            // sound and sets LastHit to 1. The base and first-variant branches do not check
            // whether the sound they pass is null.
            double DoubleRand = Globals.Random.NextDouble();
            if (DoubleRand > 0.66 && SoundEffectHit2 != null)
            {
                if (LastHit != 3)
                {
                    pProjectileBehavior.SetHitEffect(SoundEffectHit2);
                    LastHit = 3;
                }
                else
                {
                    pProjectileBehavior.SetHitEffect(SoundEffectHit);
                    LastHit = 1;
                }
            }
            else if (DoubleRand > 0.33 && SoundEffectHit1 != null)
            { 
                if (LastHit != 2)
                {
                    pProjectileBehavior.SetHitEffect(SoundEffectHit1);
                    LastHit = 2;
                }
                else
                {
                    pProjectileBehavior.SetHitEffect(SoundEffectHit2);
                    LastHit = 3;
                }
            }
            else
            {
                if (LastHit != 3)
                {
                    pProjectileBehavior.SetHitEffect(SoundEffectHit);
                    LastHit = 1;
                }
                else
                {
                    pProjectileBehavior.SetHitEffect(SoundEffectHit1);
                    LastHit = 2;
                }
            }
            // Artillery shots get gravity at a fixed rate of 0.65, so they arc instead of flying
            // straight.
            if (_WeaponEntry.IsArtillery)
            {
                pProjectileBehavior.GravityEnabled = true;
                pProjectileBehavior.GravityRate = 0.65f;
            }

            BETrackingModule pTrackingModule;
            // A tracking module is added only when _Fire has set _ActivateSeeking for this shot.
            // It uses the firer's teams and the entry's lock range and turn rate.
            if (_ActivateSeeking)
            {
                pTrackingModule = new BETrackingModule(pNewGameObject);
                pTrackingModule.Team = _CharacterBehavior.Team;
                pTrackingModule.AllyTeam = _CharacterBehavior.AllyTeam;
                pTrackingModule.SetSensorRange(_WeaponEntry.SensorLockRange);
                pTrackingModule.RotationRate = _WeaponEntry.TrackingRotationRate;
            }

            if (_CharacterBehavior.Team == "Wellalor")
            {
                pSpriteBehavior.Color = Color.White;
                pRibbon.Ribbon.ColorA = _WeaponEntry.ColorPrimaryA;
                pRibbon.Ribbon.ColorB = _WeaponEntry.ColorPrimaryB;
                pRibbon2.Ribbon.ColorA = _WeaponEntry.ColorSecondaryA;
                pRibbon2.Ribbon.ColorB = _WeaponEntry.ColorSecondaryB;
            }
            else
            {
                pSpriteBehavior.Color = Color.White;
                pRibbon.Ribbon.ColorA = _WeaponEntry.ColorPrimaryA;
                pRibbon.Ribbon.ColorB = _WeaponEntry.ColorPrimaryB;
                pRibbon2.Ribbon.ColorA = _WeaponEntry.ColorSecondaryA;
                pRibbon2.Ribbon.ColorB = _WeaponEntry.ColorSecondaryB;
            }

            // Behaviours are attached before Start, so they are all in place when the object
            // begins running.
            pNewGameObject.Start();				//This must be called to start the game object.

            // The muzzle flash prefab is spawned at the barrel tip, and each of its particle
            // behaviours is turned to the projectile's heading. A null result, for example a
            // missing prefab, is skipped.
            CGameObject pMuzzleEffectGameObject = 
                _CharacterBehavior.GameObject.Scene.SpawnPrefab(_WeaponEntry.MuzzleFlashPrefab, false, "BarrelFlash", "", Location + (Direction * _WeaponEntry.BarrelLength));
            if (pMuzzleEffectGameObject != null)
            {
                foreach (IBehavior pScan in pMuzzleEffectGameObject.BehaviorList)
                {
                    BEParticle pBehaviorParticle = pScan as BEParticle;
                    if (pBehaviorParticle != null)
                        pBehaviorParticle.Particle.InitialAngle = pNewGameObject.RotationRadians;
                }
            }

            
        }

        /// <summary>
        /// Fires one shot using the Location and Direction cached by Update or FireOnScript.
        /// Callers are the release path in IsFiring and the non-charge firing branch of Update.
        /// </summary>
        private void _Fire()
        {
            if ( _WeaponEntryID == "LightningGun" || _WeaponEntryID == "LaserBeam" )
            {
                // For these two beam IDs, each call moves the intro timer one frame of
                // milliseconds toward zero. Once it has run out, it is reset to 500, which holds
                // back the sustain loop in Update.
                if (_SoundIntroTimer > 0f)
                {
                    _SoundIntroTimer -= Globals.TimeManager.ElapsedGameTime.Milliseconds;

                }
                else if (_SoundIntroTimer <= 0f)
                {
                    _SoundIntroTimer = _SoundIntroTime;
                }
            }
            if (_WeaponEntryID == "Blaster" && _IsPlayers)
            {
                // An overheated Blaster returns before anything else: no shot, no ShotThisFrame.
                // Each allowed shot adds interval / shotsPerInterval to the heat timer. For
                // example, interval 2 with 4 shots adds 0.5 each, so the fourth shot reaches 2.0
                // and Update locks firing.
                if (Globals.PlayerControllerBehavior.BlasterCanFire)
                {
                    Globals.PlayerControllerBehavior.BlasterIntervalTimer += (_WeaponEntry.BlasterOverheatInterval / _WeaponEntry.BlasterShotsPerInterval);
                }
                else
                {
                    return;
                }
            }
            
            ShotThisFrame = true;
            // Damage order: the entry base times DamageBoost, then the Blaster damage stat, then
            // the charge bonus is added, and finally the player's energy or ballistic strength
            // stat multiplies the whole total.
            float fWeaponDamage = _WeaponEntry.Damage * _DamageBoost;
            
            float fChargeTime = _WeaponEntry.ChargeTime;
            if (_IsPlayers && _WeaponEntryID == "Blaster")
            {
                fChargeTime *= Globals.PlayerState.GetStat(EStat.BlasterChargeReduction).Value;
                fWeaponDamage *= Globals.PlayerState.GetStat(EStat.BlasterDamageBoost).Value;
            }

            if (_WeaponEntry.ChargeTime > 0f)
            {
                // The charge bonus grows linearly with the charge fraction. For example, base 10
                // with ChargeDamageBonus 20 at 0.5 of a 1-second charge gives 10 + 0.5 × 20 = 20
                // before the strength stats.
                fWeaponDamage += ((_ChargeTimeCurrent / fChargeTime) * _WeaponEntry.ChargeDamageBonus);
                if (_IsPlayers && _WeaponEntryID == "RocketLauncher")
                    if (fChargeTime == _ChargeTimeCurrent)
                        _ActivateSeeking = true;
            }
            if (_WeaponEntry.HasTargetSeeking)
                _ActivateSeeking = true;

            if (_IsPlayers)
            {
                if (_WeaponEntry.DamageType == EDamageType.Energetic)
                {
                    fWeaponDamage *= Globals.PlayerState.GetStat(EStat.EnergyWeaponStrength).Value;
                }
                else if (_WeaponEntry.DamageType == EDamageType.Ballistic)
                {
                    fWeaponDamage *= Globals.PlayerState.GetStat(EStat.BallisticWeaponStrength).Value;
                }
            }

            float fArmorPenetrationPercent = _WeaponEntry.ArmorPenetrationPercent;
            // Splash damage takes only ExplosionBoost, not DamageBoost or the strength stats.
            // Splash radius and range come straight from the entry.
            float fSplashDamage = _WeaponEntry.SplashDamage * _ExplosionBoost;
            float fSplashRadius = _WeaponEntry.SplashRadius;
            float fRange = _WeaponEntry.Range;

            switch (_WeaponEntry.WeaponType)
            {
                case EWeaponType.Projectile:
                    int ProjectilesThisShot = _WeaponEntry.ProjectilesPerShotCount;
                    if (_IsPlayers && _WeaponEntryID == "Shotgun")
                        ProjectilesThisShot += (int)Globals.PlayerState.GetStat(EStat.ShotgunBonusPellets).Value;

                    // The shot sound plays once per trigger pull, not once per pellet. It uses the
                    // same thirds-with-no-repeat rule as the hit sound, and a variant that turns
                    // out null means no sound plays this time.
                    double DoubleRand = Globals.Random.NextDouble();
                    if (DoubleRand > 0.66 && SoundEffectShoot2 != null)
                    {
                        if (LastShoot != 3)
                        {
                            SoundEffectShoot2.Play();
                            LastShoot = 3;
                        }
                        else if(SoundEffectShoot != null)
                        {
                            SoundEffectShoot.Play();
                            LastShoot = 1;
                        }
                    }
                    else if (DoubleRand > 0.33 && SoundEffectShoot1 != null)
                    {
                        if (LastShoot != 2)
                        {
                            SoundEffectShoot1.Play();
                            LastShoot = 2;
                        }
                        else if(SoundEffectShoot2 != null)
                        {
                            SoundEffectShoot2.Play();
                            LastShoot = 3;
                        }
                    }
                    else if (SoundEffectShoot != null)
                    {
                        if (LastShoot != 1)
                        {
                            SoundEffectShoot.Play();
                            LastShoot = 1;
                        }
                        else if (SoundEffectShoot1 != null)
                        {
                            SoundEffectShoot1.Play();
                            LastShoot = 2;
                        }
                    }

                    for (int i = 0; i < ProjectilesThisShot; i++)
                    {
                        // dScale is uniform in [-1, 1), so each pellet lands within
                        // ±AccuracyHalfAngle degrees of the aim. For the player's MachineGun, a
                        // half angle of 5 with RecoilReduction 0.4 narrows this to ±3 degrees. The
                        // Shotgun uses SpreadReduction the same way.
                        double dScale = Globals.Random.NextDouble() * 2.0 - 1.0;
                        double dAngle = Math.Atan2(_Direction.Y, _Direction.X);
                        if (_IsPlayers && _WeaponEntryID == "MachineGun")
                        {
                            float fAccuracy = _WeaponEntry.AccuracyHalfAngle * (1f - Globals.PlayerState.GetStat(EStat.RecoilReduction).Value);
                            dAngle += (fAccuracy * MathHelper.DegreesToRadians * dScale);
                        }
                        else if (_IsPlayers && _WeaponEntryID == "Shotgun")
                        {
                            float fReduction = Globals.PlayerState.GetStat(EStat.SpreadReduction).Value;
                            float fAccuracy = _WeaponEntry.AccuracyHalfAngle * ( 1f - Globals.PlayerState.GetStat(EStat.SpreadReduction).Value);
                            dAngle += (fAccuracy * MathHelper.DegreesToRadians * dScale);
                        }
                        else
                            dAngle += (_WeaponEntry.AccuracyHalfAngle * MathHelper.DegreesToRadians * dScale);

                        Vector2 vTurnedDirection = new Vector2();
                        vTurnedDirection.X = (float)Math.Cos(dAngle);
                        vTurnedDirection.Y = (float)Math.Sin(dAngle);

                        // Each pellet starts one BarrelLength along its own spread direction, and
                        // SpawnProjectile moves it another BarrelLength.
                        Vector2 vSourceLocation = _Location + (vTurnedDirection * _WeaponEntry.BarrelLength);
                        float fSplashRad = fSplashRadius;
                        if (_IsPlayers && _WeaponEntryID == "RocketLauncher")
                            fSplashRad *= Globals.PlayerState.GetStat(EStat.RocketRadius).Value;
                        
                        SpawnProjectile(
                            vSourceLocation,
                            vTurnedDirection,
                            fWeaponDamage,
                            fArmorPenetrationPercent,
                            fSplashDamage,
                            fSplashRad,
                            fRange
                            );
                    }

                    // Ammo is taken only for player projectile weapons outside debug drawing. Beam
                    // weapons pay their ammo in Update instead.
                    if (_Laser == null && _Lightning == null)
                    {
                        if (_IsPlayers && !Globals.DrawDebug)
                        {
                            if (_IsPlayers && _WeaponEntryID == "MachineGun" && Globals.PlayerState.GetStat(EStat.AmmoComsumption).Value > 0f)
                            {
                                // With a consumption stat of N, every Nth shot is free and the
                                // rest take one ammo. For example, with N = 3, shots one and two
                                // each remove an item and shot three resets the counter without
                                // removing one.
                                _ConsumptionShots++;
                                if (_ConsumptionShots >= Globals.PlayerState.GetStat(EStat.AmmoComsumption).Value)
                                {
                                    _ConsumptionShots = 0;
                                }
                                else
                                    Globals.PlayerState.RemoveItem(_WeaponEntry.AmmoItemEntryID, 1);
                            }
                            else if (_IsPlayers && _WeaponEntry.DamageType == EDamageType.Energetic && Globals.PlayerState.GetStat(EStat.EnergyWeaponConsumption).Value > 0f)
                            {
                                _ConsumptionShots++;
                                if (_ConsumptionShots >= Globals.PlayerState.GetStat(EStat.EnergyWeaponConsumption).Value)
                                {
                                    _ConsumptionShots = 0;
                                }
                                else
                                    Globals.PlayerState.RemoveItem(_WeaponEntry.AmmoItemEntryID, 1);
                            }
                            else
                            {
                                // The Blaster never spends ammo; Update tops its item back up to 1
                                // instead.
                                if (_IsPlayers && _WeaponEntryID != "Blaster")
                                    Globals.PlayerState.RemoveItem(_WeaponEntry.AmmoItemEntryID, 1);
                            }
                        }
                    }

                    break;

                // Beam weapons spawn nothing here. Their helpers do the firing work when this
                // class calls their Update.
                case EWeaponType.Laser:
                    break;

                case EWeaponType.Lightning:
                    break;
            }

            // Cleared so that seeking set by a full charge or the entry applies only to the shot
            // just spawned.
            _ActivateSeeking = false;
        }

        /// <summary>
        /// Per-frame driver. The order below matters: timers are advanced first, then the charge or
        /// firing decision is made, then the loop sounds and charge sound follow that decision, and
        /// finally the beam helpers run.
        /// </summary>
        public void Update(
            Vector2 Location, 
            Vector2 Direction,
            GameTime gameTime
            )
        {
            PlayingCharge = false;

            // The script duration is in milliseconds, while the reload timers below are in
            // seconds.
            if (_ScriptFiring)
            {
                _ScriptingTimer -= gameTime.ElapsedGameTime.Milliseconds;
                if (_ScriptingTimer <= 0f)
                    _ScriptFiring = false;
            }

            if (_WeaponEntryID == "Blaster" && _IsPlayers)
            {
                // Keeps at least one ammo item for the player's Blaster, so ammo checks elsewhere
                // never stop it; overheat limits it instead.
                if (Globals.PlayerState.GetItemCount(_WeaponEntry.AmmoItemEntryID) < 1)
                    Globals.PlayerState.AddItem(_WeaponEntry.AmmoItemEntryID, 1, true);
            }

            
            ShotThisFrame = false;

            // While script firing, the aim set by FireOnScript is kept and the caller's Location
            // and Direction are ignored.
            if (!_ScriptFiring)
            {
                _Location = Location;
                _Direction = Direction;
                float fTrigAngle = (float)Math.Atan2(_Direction.Y, _Direction.X);
                _Tangent = new Vector2(-(float)Math.Sin(fTrigAngle),
                                      (float)Math.Cos(fTrigAngle));
            }

            // Letting the reload expire also resets the continuous shot count, so the count covers
            // only an unbroken run of shots.
            _ReloadTimeCurrent -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
            if (_ReloadTimeCurrent < 0f)
            {
                _ReloadTimeCurrent = 0f;
                _ContinuousShotCountCurrent = 0;
            }

            _BurstReloadTimeCurrent -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
            if (_BurstReloadTimeCurrent < 0f)
            {
                _BurstReloadTimeCurrent = 0f;
                
            }

            // The shared Blaster heat cools for every player weapon, not only the Blaster. Firing
            // unlocks only once the timer drops below zero and is clamped, so an overheated
            // Blaster must cool all the way down.
            if (_IsPlayers)
                Globals.PlayerControllerBehavior.BlasterIntervalTimer -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
            if (_IsPlayers && Globals.PlayerControllerBehavior.BlasterIntervalTimer < 0f)
            {
                Globals.PlayerControllerBehavior.BlasterIntervalTimer = 0f;
                Globals.PlayerControllerBehavior.BlasterCanFire = true;
            }

            // The lock is set as soon as heat reaches the interval. It stays until the cooling
            // above brings the timer below zero.
            if (_IsPlayers && _WeaponEntryID == "Blaster" && Globals.PlayerControllerBehavior.BlasterIntervalTimer >= _WeaponEntry.BlasterOverheatInterval)
            {
                if (Globals.PlayerControllerBehavior.BlasterCanFire)
                {
                    Globals.PlayerControllerBehavior.BlasterCanFire = false;
                }
            }
            

            if (_ChargeEffectObj != null)
            {
                // While ammo remains, the charge particle grows from 0 to 100 with the charge
                // fraction and sits two barrel lengths ahead. With no ammo, it is deactivated and
                // dropped.
                if (Globals.PlayerState.GetItemCount(_WeaponEntry.AmmoItemEntryID) > 0)
                {
                    float fChargeTime = _WeaponEntry.ChargeTime;
                    if (_IsPlayers && _WeaponEntryID == "Blaster")
                        fChargeTime *= Globals.PlayerState.GetStat(EStat.BlasterChargeReduction).Value;
                    _ChargeEffectObj.Particle.SizeA = (int)(100f * (_ChargeTimeCurrent / fChargeTime));
                    _ChargeEffectObj.GameObject.Location = Location + (Direction * (this._WeaponEntry.BarrelLength * 2f));
                }
                else
                {
                    _ChargeEffectObj.GameObject.Active = false;
                    _ChargeEffectObj.GameObject = null;
                    _ChargeEffectObj = null;
                }
            }

            // The charge path is taken only for charge weapons that are not reloading and can
            // fire: an NPC, or a player with a named ammo item in stock. Anything else falls to
            // the normal firing branch below.
            if ( 
                _WeaponEntry.ChargeTime > 0f &&
                _ReloadTimeCurrent == 0f &&
                (
            ((_IsPlayers && _WeaponEntry.AmmoItemEntryID.Length > 0 && Globals.PlayerState.GetItemCount(_WeaponEntry.AmmoItemEntryID) > 0) ||
                !_IsPlayers)
                )
                )
            {
                if ( _IsFiring || _ScriptFiring )
                {
                    ShotThisFrame = true;

                    // This check applies to any player weapon while the Blaster is overheated. The
                    // return skips the rest of this Update, including the loop sounds, the
                    // charge-sound update and the beam helpers, for the frame.
                    if (!Globals.PlayerControllerBehavior.BlasterCanFire && _IsPlayers )
                    {
                        return;
                    }
                    // A RocketLauncher only charges once it has target seeking, which the
                    // MissileSeek unlock gives it. Otherwise holding the trigger does nothing
                    // here.
                    if ( ( _WeaponEntryID != "RocketLauncher" ) ||
                        ( _WeaponEntryID == "RocketLauncher" && _WeaponEntry.HasTargetSeeking ) )
                    {
                        // The charge sound is held off while the pause screen shows, so
                        // StopChargeSound runs at the end of this Update.
                        if(Globals.PlayerGameObject.Scene.PlayState.PauseScreen.Showing == false)
                            PlayingCharge = true;

                        float fChargeTime = _WeaponEntry.ChargeTime;
                        if (_IsPlayers && _WeaponEntryID == "Blaster")
                            fChargeTime *= Globals.PlayerState.GetStat(EStat.BlasterChargeReduction).Value;

                        _ChargeTimeCurrent += (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;

                        // The charge is clamped to the effective charge time, and reaching it
                        // turns on the laser helper's overdrive.
                        if (_ChargeTimeCurrent > fChargeTime)
                        {
                            _ChargeTimeCurrent = fChargeTime;

                            if (_Laser != null)
                                _Laser.OverDriverOn = true;
                        }

                        // Only one charge effect is spawned per charge; later frames reuse it
                        // through the particle lookup.
                        if (_ChargeEffectObj == null)
                        {
                            CGameObject pNewGameObject = _CharacterBehavior.GameObject.Scene.SpawnPrefab(_WeaponEntry.ChargeSource, false, "", "", Location + (Direction * _WeaponEntry.BarrelLength));
                            if (pNewGameObject != null)
                            {
                                _ChargeEffectObj = pNewGameObject.FindBehavior(BEParticle.TypeCode) as BEParticle;
                            }
                        }
                    }
                }
            }
            else
            {
                // Entered while the trigger is held, during script firing, or partway through a
                // burst, so a burst can finish its remaining shots after the trigger is released.
                if ( _IsFiring || _ScriptFiring || (_WeaponEntry.BurstShotCount > 1 && _BurstShotCountCurrent > 0 && _BurstShotCountCurrent < _WeaponEntry.BurstShotCount ))
                {
                    // Semi-automatic rule: once a player's non-continuous weapon has fired,
                    // IsFiring is forced off until TriggerRelease is set back to true.
                    if (_WeaponEntry.IsContinuous == false &&
                        _TriggerReleased == false)
                    {
                        _IsFiring = false;
                    }
                    else if (_IsPlayers &&
                        _WeaponEntry.AmmoItemEntryID.Length > 0 &&
                        Globals.PlayerState.GetItemCount(_WeaponEntry.AmmoItemEntryID) == 0 &&
                        !Globals.DrawDebug)
                    {
                        // A player with a named ammo item at zero stops firing and loses any burst
                        // in progress. Debug drawing lifts this limit.
                        _IsFiring = false;
                        _BurstShotCountCurrent = 0;
                    }
                    else
                    {
                        // Shots only start once the reload has expired. The player's trigger flag
                        // is cleared on each such attempt.
                        if (_ReloadTimeCurrent == 0f)
                        {
                            if(_IsPlayers)
                                _TriggerReleased = false;

                            if ( _WeaponEntry.BurstShotCount > 1 )
                            {
                                // Burst example, from the SGDT unlock of 2 shots and 0.5 s: the
                                // first shot sets the count to 1 and a 0.5 s pause. The second
                                // shot completes the burst, resets the count and starts the full
                                // reload.
                                if (_BurstReloadTimeCurrent == 0f)          //INNER RELOAD, TIMER
                                {
                                    _Fire();
                                    _BurstShotCountCurrent++;
                                    if (_BurstShotCountCurrent >= _WeaponEntry.BurstShotCount)
                                    {
                                        _BurstShotCountCurrent = 0;
                                        _ContinuousShotCountCurrent++;
                                        _ReloadTimeCurrent = _WeaponEntry.ReloadTime;
                                    }
                                    else
                                    {
                                        _BurstReloadTimeCurrent = _WeaponEntry.BurstReloadTime;
                                    }
                                }
                            }
                            else
                            {
                                // A single shot starts the full reload at once. The player's
                                // ballistic rate-of-fire stat scales that reload.
                                _Fire();
                                _ContinuousShotCountCurrent++;
                                _ReloadTimeCurrent = _WeaponEntry.ReloadTime;
                                if (_IsPlayers &&  _WeaponEntry.DamageType == EDamageType.Ballistic)
                                {
                                    _ReloadTimeCurrent *= Globals.PlayerState.GetStat(EStat.BallisticWeaponROF).Value;
                                }

                            }
                        }
                    }

                    // A sound set is chosen once per firing run, when the intro has not played
                    // yet. A set is used only if its intro, sustain and outro all loaded,
                    // otherwise the base set is tried. If none is complete, the previous choice
                    // stays.
                    if (!IntroPlayed)
                    {
                        LastLoop = GetNewLoopNumber();

                        if (     LastLoop == 2 &&
                            SoundEffectIntro2 != null &&
                            SoundEffectSustain2 != null &&
                            SoundEffectOutro2 != null)
                        {
                            CurrentLoopIntro = LoopIntro2;
                            CurrentLoopSustain = LoopSustain2;
                            CurrentLoopOutro = LoopOutro2;
                        }
                        else if (LastLoop == 1 &&
                            SoundEffectIntro1 != null &&
                            SoundEffectSustain1 != null &&
                            SoundEffectOutro1 != null)
                        {
                            CurrentLoopIntro = LoopIntro1;
                            CurrentLoopSustain = LoopSustain1;
                            CurrentLoopOutro = LoopOutro1;
                        }
                        else if (SoundEffectIntro != null &&
                SoundEffectSustain != null &&
                SoundEffectOutro != null)
                        {
                            CurrentLoopIntro = LoopIntro;
                            CurrentLoopSustain = LoopSustain;
                            CurrentLoopOutro = LoopOutro;
                        }
                            

                    }

                    if (CurrentLoopIntro != null &&
                        CurrentLoopSustain != null &&
                        CurrentLoopOutro != null)
                    {
                        // The intro plays once per run. The looping sustain starts only after the
                        // intro has begun, the sustain is not already playing, and the beam intro
                        // timer from _Fire has run out.
                        if (CurrentLoopIntro.State == SoundState.Stopped && !IntroPlayed)
                        {
                            CurrentLoopIntro.Play();
                            IntroPlayed = true;

                        }
                        else if (IntroPlayed &&
                            CurrentLoopSustain.State == SoundState.Stopped &&
                            _SoundIntroTimer <= 0)
                        {
                            CurrentLoopSustain.Play();
                            _SoundIntroTimer = 0;
                        }
                    
                    }

                }



            }

            // Runs every frame, whether or not the weapon fired. Once IsFiring is off and the
            // sustain is playing, the sustain stops, the outro plays and the intro is re-armed for
            // the next run.
            if (CurrentLoopIntro != null &&
                            CurrentLoopSustain != null &&
                            CurrentLoopOutro != null)
            {
                if (!IsFiring)
                if (IntroPlayed &&
                    CurrentLoopSustain.State == SoundState.Playing)
                {
                    IntroPlayed = false;
                    CurrentLoopSustain.Stop();
                    CurrentLoopOutro.Play();
                }
            }

            // PlayingCharge was cleared at the top of Update and set only in the charging branch.
            // Any frame that does not charge therefore stops the charge sound.
            if (PlayingCharge == true)
            {
                PlayCharge();
            }
            else
            {
                StopChargeSound();
            }

            if ( _Laser != null )
            {
                // The laser helper returns true when a unit of ammo is due. One item is removed,
                // and with an energy consumption stat of N every Nth tick returns one. For
                // example, with N = 4, four ticks cost a net three items.
                if (_Laser.Update() == true)
                {
                    if (_IsPlayers && !Globals.DrawDebug)
                    {
                        Globals.PlayerState.RemoveItem(_WeaponEntry.AmmoItemEntryID, 1);
                        if (_IsPlayers && _WeaponEntry.DamageType == EDamageType.Energetic && Globals.PlayerState.GetStat(EStat.EnergyWeaponConsumption).Value > 0f)
                        {
                            _ConsumptionShots++;
                            if (_ConsumptionShots >= Globals.PlayerState.GetStat(EStat.EnergyWeaponConsumption).Value)
                            {
                                Globals.PlayerState.AddItem(_WeaponEntry.AmmoItemEntryID, 1, true);
                                _ConsumptionShots = 0;
                            }
                        }
                    }
                }
            }
            if ( _Lightning != null )
            {
                // Same ammo rule as the laser above, applied to the lightning helper's ticks.
                if (_Lightning.Update() == true)
                {
                    if (_IsPlayers && !Globals.DrawDebug)
                    {
                        Globals.PlayerState.RemoveItem(_WeaponEntry.AmmoItemEntryID, 1);
                        if (_IsPlayers && _WeaponEntry.DamageType == EDamageType.Energetic && Globals.PlayerState.GetStat(EStat.EnergyWeaponConsumption).Value > 0f)
                        {
                            _ConsumptionShots++;
                            if (_ConsumptionShots >= Globals.PlayerState.GetStat(EStat.EnergyWeaponConsumption).Value)
                            {
                                Globals.PlayerState.AddItem(_WeaponEntry.AmmoItemEntryID, 1, true);
                                _ConsumptionShots = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only beam weapons draw here. Projectile weapons draw through the game objects they
        /// spawned.
        /// </summary>
        public void Draw()
        {
            if ( _Laser != null )
            {
                _Laser.Draw();
            }
            if (_Lightning != null)
            {
                _Lightning.Draw();
            }
        }

        /// <summary>
        /// Writes skill effects straight into this weapon's entry object. Each unlock sets fixed
        /// values, so calling this again gives the same result. It needs Initialize first, and for
        /// LaserBeam it needs a laser entry so that _Laser exists.
        /// </summary>
        public void EvaluatePlayerSkillUnlocks()
        {
            if (_WeaponEntryID == "Blaster")
            {
                if (Globals.PlayerState.GetSkillUnlock("BlasterBurst") != null)
                {
                    // BlasterBurst gives shots a 200 radius splash equal to the entry's base
                    // damage.
                    _WeaponEntry.SplashRadius = 200f;
                    _WeaponEntry.SplashDamage = _WeaponEntry.Damage;
                }
            }
            if (_WeaponEntryID == "MachineGun")
            {
                if (Globals.PlayerState.GetSkillUnlock("MGArmorPen") != null)
                {
                    _WeaponEntry.ArmorPenetrationPercent = 1f;
                }
            }
            if (_WeaponEntryID == "RocketLauncher")
            {
                if (Globals.PlayerState.GetSkillUnlock("MissileSeek") != null)
                {
                    // MissileSeek gives a 1.25-second charge; a full charge then turns on seeking
                    // through _Fire.
                    _WeaponEntry.HasTargetSeeking = true;
                    _WeaponEntry.ChargeTime = 1.25f;
                }
            }
            if (_WeaponEntryID == "Shotgun")
            {
                if (Globals.PlayerState.GetSkillUnlock("SGDT") != null)
                {
                    _WeaponEntry.BurstShotCount = 2;
                    _WeaponEntry.BurstReloadTime = 0.5f;
                }
            }
            if (_WeaponEntryID == "LaserBeam")
            {
                if (Globals.PlayerState.GetSkillUnlock("LaserStack") != null)
                {
                    _WeaponEntry.ChargeTime = 1f;
                }

                _Laser.ProcessSkillUnlocks();
            }
        }

        public void ChangeScene()
        {
            if (_ChargeEffectObj != null)
            {
            }
        }

        /// <summary>
        /// Stops only the current loop set, the charge sound and the laser's sounds. One-shot Play
        /// calls on sound effects are not tracked, so they run to their end.
        /// </summary>
        public void StopAllSounds()
        {
            if (CurrentLoopSustain != null)
                CurrentLoopSustain.Stop();
            if (CurrentLoopIntro != null)
                CurrentLoopIntro.Stop();
            if (CurrentLoopOutro != null)
                CurrentLoopOutro.Stop();
            if (LoopCharge != null)
                StopChargeSound();
            if (_Laser != null)
                _Laser.StopAllSounds();
        }

        /// <summary>
        /// Same thirds-with-no-repeat pick as the shot sound. For example, a roll of 0.5 with
        /// variant 1 loaded and LastEquip 2 plays variant 2 instead, provided it is loaded.
        /// </summary>
        public void PlayEquip()
        {
            double DoubleRand = Globals.Random.NextDouble();
            if (DoubleRand > 0.66 && SoundEffectEquip2 != null)
            {
                if (LastEquip != 3)
                {
                    SoundEffectEquip2.Play();
                    LastEquip = 3;
                }
                else if(SoundEffectEquip != null)
                {
                    SoundEffectEquip.Play();
                    LastEquip = 1;
                }
            }
            else if (DoubleRand > 0.33 && SoundEffectEquip1 != null)
            {
                if (LastEquip != 2)
                {
                    SoundEffectEquip1.Play();
                    LastEquip = 2;
                }
                else if(SoundEffectEquip2 != null)
                {
                    SoundEffectEquip2.Play();
                    LastEquip = 3;
                }
            }
            else if (SoundEffectEquip != null)
            {
                if (LastEquip != 1)
                {
                    SoundEffectEquip.Play();
                    LastEquip = 1;
                }
                else if (SoundEffectEquip1 != null)
                {
                    SoundEffectEquip1.Play();
                    LastEquip = 2;
                }
            }
        }

        private void PlayCharge()
        {
            // While an instance exists, nothing restarts, so a non-looping charge sound plays once
            // per charge rather than every frame. A new random variant is chosen only after
            // StopChargeSound clears it.
            if (LoopCharge != null)
                return;
            
            double DoubleRand = Globals.Random.NextDouble();
            if (DoubleRand > 0.66 && SoundEffectCharge2 != null)
            {
                LoopCharge = SoundEffectCharge2.CreateInstance();
            }
            else if (DoubleRand > 0.33 && SoundEffectCharge1 != null)
            {
                LoopCharge = SoundEffectCharge1.CreateInstance();
            }
            else if (SoundEffectCharge != null)
            {
                LoopCharge = SoundEffectCharge.CreateInstance();
            }
                
                
            if (LoopCharge != null)
            {
                // Only the LaserBeam charge sound loops; the others play through once and then
                // stay silent until the next charge.
                if (_WeaponEntryID == "LaserBeam")
                {
                    LoopCharge.IsLooped = true;
                }
                LoopCharge.Play();
                PlayingCharge = true;
            }
        }

        private void StopChargeSound()
        {
            if (LoopCharge != null)
            {
                // The instance is stopped and dropped, so the next PlayCharge creates and picks a
                // new one.
                LoopCharge.Stop();
                LoopCharge = null;
                PlayingCharge = false;
            }
        }

        

        public void ClearParticles()
        {
            // Passes the clear on to whichever beam helper exists; projectile weapons have nothing
            // to clear.
            if (_Laser != null)
                _Laser.ClearParticles();
            if (_Lightning != null)
            {
                _Lightning.ClearParticles();
            }
        }

        private int GetNewLoopNumber()
        {
            int retval = -1;
            retval = Globals.Random.Next(0, 2);
            return retval;
        }

        //This is an AI-only function. Fire the weapon outside of the update regime.
        public void FireOnScript(Vector2 SourceLoc, Vector2 FiringSolution, float Duration)
        {
            // The duration is in milliseconds because Update subtracts elapsed milliseconds from
            // it. Because the aim is fixed here and Update skips refreshing it while script
            // firing, shots go along FiringSolution from SourceLoc until the timer ends.
            _ScriptFiring = true;
            _ScriptingTimer = Duration;
            _Location = SourceLoc;
            _Direction = FiringSolution;
            float fTrigAngle = (float)Math.Atan2(_Direction.Y, _Direction.X);
            _Tangent = new Vector2(-(float)Math.Sin(fTrigAngle),
                                  (float)Math.Cos(fTrigAngle));
        }
    }
}
