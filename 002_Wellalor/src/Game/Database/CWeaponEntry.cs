/*
 * Holds the editable definition of one weapon: its ID, display text, texture and sound asset
 * paths, damage, timing, projectile, beam, lightning and color settings. Each setting lives in a
 * private field with a default and is exposed through a get/set property, and the Description
 * attributes give help text to a property-grid style editor. Save writes every stored field to a
 * stream as a named, typed record through CPropertyStream, then closes the record set with
 * Save_Done. Load reads records back in any order, matches each one by key and type, and assigns
 * the field directly. ShallowCopy duplicates an entry, and ToString shows an entry by its ID.
 */
using System;

using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.Database
{
  /// <summary>
  /// Serializable marks the fields for .NET runtime serialization, which is separate from the
  /// named-record format written by Save and read by Load; a field added to this class is not
  /// persisted by Save unless it is also written there.
  /// </summary>
  [Serializable]
  public class CWeaponEntry
  {
    /// <summary>
    /// Starts as the placeholder "[NewWeapon]" so a freshly constructed entry has a non-null ID for
    /// ToString to return.
    /// </summary>
    private string _ID = "[NewWeapon]";
    private string _Name;
    private string _Description;
    /// <summary>
    /// The property and the Save/Load key "DetenationSpawn" use this same spelling. Changing the
    /// key string alone would leave records saved under the old key unmatched, and Load would skip
    /// them.
    /// </summary>
    private string _DetenationSpawn;
    /// <summary>
    /// Defaults to Projectile. IsBeam is computed from this field alone, so setting it to Laser or
    /// Lightning makes IsBeam true without any other flag.
    /// </summary>
    private EWeaponType _WeaponType = EWeaponType.Projectile;
    /// <summary>
    /// Stays null until it is set or loaded; Save passes it to Save_String as it is.
    /// </summary>
    private string _AmmoItemEntryID;
    private string _TextureSourceWorld;
    private string _TextureSourceHUD;
    /// <summary>
    /// This is the only texture field with a non-empty default asset path, so a new entry has a
    /// primary texture before any editing; TextureSourceWorld, TextureSourceHUD and TextureSourceB
    /// start null.
    /// </summary>
    private string _TextureSourceA = "Textures/wellalor_blaster_projectile_01";
    private string _TextureSourceB;
		/// <summary>
		/// Starts as an empty string rather than null, unlike the texture and sound fields around
		/// it.
		/// </summary>
		private string _ChargeSource = "";
    /// <summary>
    /// Each sound event (Equip, Shoot, Hit, LoopIntro, LoopSustain, LoopOutro, Charge) has three
    /// independent slots: an unnumbered one plus variants 1 and 2. All 21 slots start null, and
    /// each is saved and loaded under its own key.
    /// </summary>
    private string _SoundEffectSourceEquip;
    private string _SoundEffectSourceEquip1;
    private string _SoundEffectSourceEquip2;
    private string _SoundEffectSourceShoot;
    private string _SoundEffectSourceShoot1;
    private string _SoundEffectSourceShoot2;
    private string _SoundEffectSourceHit;
    private string _SoundEffectSourceHit1;
    private string _SoundEffectSourceHit2;
    private string _SoundEffectSourceLoopIntro;
    private string _SoundEffectSourceLoopIntro1;
    private string _SoundEffectSourceLoopIntro2;
    private string _SoundEffectSourceLoopSustain;
    private string _SoundEffectSourceLoopSustain1;
    private string _SoundEffectSourceLoopSustain2;
    private string _SoundEffectSourceLoopOutro;
    private string _SoundEffectSourceLoopOutro1;
    private string _SoundEffectSourceLoopOutro2;
    private string _SoundEffectSourceCharge;
    private string _SoundEffectSourceCharge1;
    private string _SoundEffectSourceCharge2;
    private float _SoftAimHalfAngle = 5; // In degrees, angle between soft aim axis and the soft aim cone.
    /// <summary>
    /// Base damage defaults to 1 so a new entry deals non-zero damage before editing.
    /// </summary>
    private float _Damage = 1;
    private EDamageType _DamageType = EDamageType.Ballistic;
    /// <summary>
    /// Defaults to 0, which by the property's description leaves the target's armor fully
    /// effective.
    /// </summary>
    private float _ArmorPenetrationPercent = 0;
    /// <summary>
    /// Defaults to 0; by the property's description, a hit then passes through no extra targets.
    /// </summary>
    private int _TargetPenetrationCount = 0;
    /// <summary>
    /// SplashDamage, SplashRadius, Speed and BarrelLength have no initializer and so start at 0. A
    /// new entry has no splash area and zero projectile speed until it is edited or loaded.
    /// </summary>
    private float _SplashDamage;
    private float _SplashRadius;
    private float _Speed;
		/// <summary>
		/// Defaults to 1, a neutral scale. Save writes it after ProjectilesPerShotCount, but its
		/// position among the records has no effect on Load.
		/// </summary>
		private float _ProjectileScale = 1f;
    /// <summary>
    /// A quarter-second cooldown by default, which by itself allows at most four shots per second
    /// (1 / 0.25 = 4).
    /// </summary>
    private float _ReloadTime = 0.25f;
    /// <summary>
    /// Defaults to 0, the perfectly accurate case in the property's description.
    /// </summary>
    private float _AccuracyHalfAngle = 0f;
    /// <summary>
    /// Defaults to 1000 pixels, roughly half of the 2000-pixel screen span given in the Range
    /// description.
    /// </summary>
    private float _Range = 1000;
    /// <summary>
    /// A ChargeTime of 0 marks the weapon as not chargeable. ChargeDamageBonus defaults to 1, so
    /// under the formula in its description a full charge (charge percent 1.0) adds 1 × 1 = 1 to
    /// the base damage, and a half charge adds 0.5.
    /// </summary>
    private float _ChargeTime = 0;
    private float _ChargeDamageBonus = 1;
    /// <summary>
    /// Burst count and burst delay both default to 0. The description enables bursts only for
    /// counts above 1, so 0 and 1 both mean a single shot.
    /// </summary>
    private int _BurstShotCount = 0;
    private float _BurstReloadTime = 0;
    private float _BarrelLength;
    private int _ProjectilesPerShotCount = 1;
    /// <summary>
    /// Both lightning counts default to 2. They are saved even when WeaponType is not Lightning,
    /// because Save writes every field unconditionally.
    /// </summary>
    private int _LightningBounceCount = 2;
    private int _LightningSplitCount = 2;

    /// <summary>
    /// These three flags have no initializer, so they start false.
    /// </summary>
    private bool _IsContinuous;
    private bool _HasTargetSeeking;
    private bool _IsArtillery;
    /// <summary>
    /// BeamWidth and BeamWidthMultiplier default to 10 and 5. Like ProjectileScale, they carry no
    /// Description attribute, so a property grid shows no help text for them.
    /// </summary>
    private float _BeamWidth = 10;
    private float _BeamWidthMultiplier = 5;
    /// <summary>
    /// All four colors default to opaque white. Color is a value type, so each field holds its own
    /// copy and can be changed channel by channel in place.
    /// </summary>
    private Color _ColorPrimaryA = Color.White;
    private Color _ColorPrimaryB = Color.White;
    private Color _ColorSecondaryA = Color.White;
    private Color _ColorSecondaryB = Color.White;
    /// <summary>
    /// MuzzleFlashPrefab and MuzzleParticlePrefab both start as empty strings. In Load,
    /// MuzzleFlashPrefab is matched in the main chain, while MuzzleParticlePrefab is matched only
    /// in the trailing nested block.
    /// </summary>
    private string _MuzzleFlashPrefab = "";
    /// <summary>
    /// By the two property descriptions, these defaults let the blaster fire 5 shots before
    /// overheating, with a 5-second cooldown.
    /// </summary>
    private int _BlasterShotsPerInterval = 5;
    private float _BlasterOverheatInterval = 5;

	/// <summary>
	/// Sensor lock range defaults to 500, half of the default Range of 1000. Neither this field nor
	/// TrackingRotationRate carries a Description attribute.
	/// </summary>
	private float _SensorLockRange = 500;
	private float _TrackingRotationRate = 0.1f;
	private string _MuzzleParticlePrefab = "";

    //==========================================================================
    // Methods:
    //==========================================================================
    public CWeaponEntry ShallowCopy()
    {
      // MemberwiseClone copies every field. Each field is a string, enum, number, bool or Color,
      // so the copy shares no mutable state with the original, and editing one does not change the
      // other. The copy keeps the same ID, so ToString shows both entries identically until one is
      // renamed.
      return (CWeaponEntry)this.MemberwiseClone();
    }

    //==========================================================================
    // Properties:
    //==========================================================================
    [Description("Unique identifier to reference this weapon entry by.")]
    public string ID { get { return _ID; } set { _ID = value; } }

    /// <summary>
    /// Name and Description have no initializer and stay null until they are set or loaded.
    /// </summary>
    [Description("Name to show the player.")]
    public string Name { get { return _Name; } set { _Name = value; } }

    [Description("Description to show the player.")]
    public string Description { get { return _Description; } set { _Description = value; } }

    [Description("The prefab to spawn when the object ends.")]
    public string DetenationSpawn { get { return _DetenationSpawn; } set { _DetenationSpawn = value; } }

    [Description("Determines how this weapon produces its output. These types are unfortunately hard coded into the engine so there's a finite number to choose from.")]
    public EWeaponType WeaponType { get { return _WeaponType; } set { _WeaponType = value; } }

    [Description("The ItemEntryID of the item to use as ammo for this weapon, or leave it blank to indicate that the weapon doesn't need ammo.")]
    public string AmmoItemEntryID { get { return _AmmoItemEntryID; } set { _AmmoItemEntryID = value; } }

    [Description("Item pickup texture file source, how the weapon appears in the world.")]
    public string TextureSourceWorld { get { return _TextureSourceWorld; } set { _TextureSourceWorld = value; } }

    [Description("HUD icon texture file source, how the weapon appears in the HUD and inventory.")]
    public string TextureSourceHUD { get { return _TextureSourceHUD; } set { _TextureSourceHUD = value; } }

    [Description("Primary texture, used to draw the bullet or primary ribbon for laser.")]
    public string TextureSourceA { get { return _TextureSourceA; } set { _TextureSourceA = value; } }

		[Description("Secondary texture, used to draw the bullet trails or secondary ribbons for laser.")]
		public string TextureSourceB { get { return _TextureSourceB; } set { _TextureSourceB = value; } }

		[Description("Secondary texture, used to draw the bullet trails or secondary ribbons for laser.")]
		public string ChargeSource { get { return _ChargeSource; } set { _ChargeSource = value; } }

		[Description("The sound effect to play when this weapon is equipped.")]
		public string SoundEffectSourceEquip { get { return _SoundEffectSourceEquip; } set { _SoundEffectSourceEquip = value; } }

    [Description("The sound effect to play when this weapon is equipped.")]
    public string SoundEffectSourceEquip1 { get { return _SoundEffectSourceEquip1; } set { _SoundEffectSourceEquip1 = value; } }

    [Description("The sound effect to play when this weapon is equipped.")]
    public string SoundEffectSourceEquip2 { get { return _SoundEffectSourceEquip2; } set { _SoundEffectSourceEquip2 = value; } }

    [Description("The sound effect to play when this weapon shoots a round.")]
    public string SoundEffectSourceShoot { get { return _SoundEffectSourceShoot; } set { _SoundEffectSourceShoot = value; } }

    [Description("The sound effect to play when this weapon shoots a round.")]
    public string SoundEffectSourceShoot1 { get { return _SoundEffectSourceShoot1; } set { _SoundEffectSourceShoot1 = value; } }

    [Description("The sound effect to play when this weapon shoots a round.")]
    public string SoundEffectSourceShoot2 { get { return _SoundEffectSourceShoot2; } set { _SoundEffectSourceShoot2 = value; } }

    [Description("The sound effect to play when this weapon hits something.")]
    public string SoundEffectSourceHit { get { return _SoundEffectSourceHit; } set { _SoundEffectSourceHit = value; } }

    [Description("The sound effect to play when this weapon hits something.")]
    public string SoundEffectSourceHit1 { get { return _SoundEffectSourceHit1; } set { _SoundEffectSourceHit1 = value; } }

    [Description("The sound effect to play when this weapon hits something.")]
    public string SoundEffectSourceHit2 { get { return _SoundEffectSourceHit2; } set { _SoundEffectSourceHit2 = value; } }

    [Description("The sound effect to play when the weapon spins up. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopIntro { get { return _SoundEffectSourceLoopIntro; } set { _SoundEffectSourceLoopIntro = value; } }

    [Description("The sound effect to play when the weapon spins up. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopIntro1 { get { return _SoundEffectSourceLoopIntro1; } set { _SoundEffectSourceLoopIntro1 = value; } }

    [Description("The sound effect to play when the weapon spins up. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopIntro2 { get { return _SoundEffectSourceLoopIntro2; } set { _SoundEffectSourceLoopIntro2 = value; } }

    [Description("The sound effect to play when the weapon continues to fire. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopSustain { get { return _SoundEffectSourceLoopSustain; } set { _SoundEffectSourceLoopSustain = value; } }

    [Description("The sound effect to play when the weapon continues to fire. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopSustain1 { get { return _SoundEffectSourceLoopSustain1; } set { _SoundEffectSourceLoopSustain1 = value; } }

    [Description("The sound effect to play when the weapon continues to fire. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopSustain2 { get { return _SoundEffectSourceLoopSustain2; } set { _SoundEffectSourceLoopSustain2 = value; } }

    [Description("The sound effect to play when the weapon spins down. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopOutro { get { return _SoundEffectSourceLoopOutro; } set { _SoundEffectSourceLoopOutro = value; } }

    [Description("The sound effect to play when the weapon spins down. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopOutro1 { get { return _SoundEffectSourceLoopOutro1; } set { _SoundEffectSourceLoopOutro1 = value; } }

    [Description("The sound effect to play when the weapon spins down. Useful for laser beams weapons that charge up like the Blaster.")]
    public string SoundEffectSourceLoopOutro2 { get { return _SoundEffectSourceLoopOutro2; } set { _SoundEffectSourceLoopOutro2 = value; } }

    [Description("The sound effect to play when the weapon is charging.")]
    public string SoundEffectSourceCharge { get { return _SoundEffectSourceCharge; } set { _SoundEffectSourceCharge = value; } }

    [Description("The sound effect to play when the weapon is charging.")]
    public string SoundEffectSourceCharge1 { get { return _SoundEffectSourceCharge1; } set { _SoundEffectSourceCharge1 = value; } }

    [Description("The sound effect to play when the weapon is charging.")]
    public string SoundEffectSourceCharge2 { get { return _SoundEffectSourceCharge2; } set { _SoundEffectSourceCharge2 = value; } }

    [Description("Angle in degrees between aim axis and soft aim cone edge. The total angle of the soft aim cone is twice this value.")]
    public float SoftAimHalfAngle { get { return _SoftAimHalfAngle; } set { _SoftAimHalfAngle = value; } }

    [Description("Base amount of damage that this weapon does per hit on a target.")]
    public float Damage { get { return _Damage; } set { _Damage = value; } }

    [Description("The type of damage that this weapon dishes out.")]
    public EDamageType DamageType { get { return _DamageType; } set { _DamageType = value; } }

    /// <summary>
    /// The setter runs every assignment through MathHelper.Saturate. Load writes
    /// _ArmorPenetrationPercent directly, so values read from a stream skip this step.
    /// </summary>
    [Description("Armor penetration percent, a value in the range of 0.0 (target's armor will have full damage reduction effect) to 1.0 (target's armor will have no damage reduction effect).")]
    public float ArmorPenetrationPercent { get { return _ArmorPenetrationPercent; } set { _ArmorPenetrationPercent = MathHelper.Saturate(value); } }

    /// <summary>
    /// No clamp is applied here, unlike ArmorPenetrationPercent and AccuracyHalfAngle, so any
    /// integer, including a negative one, is stored as given.
    /// </summary>
    [Description("Maximum number of targets that this weapon's damage effect can pass through. Each time it damage passes through a target, it's damage will be reduced by half.")]
    public int TargetPenetrationCount { get { return _TargetPenetrationCount; } set { _TargetPenetrationCount = value; } }

    [Description("Amount of splash damage dealt. Splash damage decays over SplashRadius.")]
    public float SplashDamage { get { return _SplashDamage; } set { _SplashDamage = value; } }

    [Description("Radius of splash damage effect in pixels.")]
    public float SplashRadius { get { return _SplashRadius; } set { _SplashRadius = value; } }

    [Description("Speed of projectiles in pixels per second.")]
    public float Speed { get { return _Speed; } set { _Speed = value; } }

		public float ProjectileScale { get { return _ProjectileScale; } set { _ProjectileScale = value; } }
    [Description("Cooldown time between shots in seconds.")]
    public float ReloadTime { get { return _ReloadTime; } set { _ReloadTime = value; } }

    /// <summary>
    /// The setter clamps to the range 0 to 90 degrees: -3 becomes 0 and 120 becomes 90. Load
    /// assigns _AccuracyHalfAngle directly, so a value read from a stream is kept even outside that
    /// range.
    /// </summary>
    [Description("The base half angle of the firing cone in degrees (the whole span of the cone is actually twice this value). A value of 0 is perfect accuracy, a value of 5 means that shots will end up anywhere in 10 degrees of their target, etc.")]
    public float AccuracyHalfAngle { get { return _AccuracyHalfAngle; } set { _AccuracyHalfAngle = MathHelper.Clamp(value, 0, 90); } }

    [Description("This weapon's range in pixels. The horizontal span of the screen is about 2000 pixels (if the camera is zoomed out a bit, which is by default).")]
    public float Range { get { return _Range; } set { _Range = value; } }

    [Description("If this weapon is chargable (like the Blaster), then set this to a value greater than 0. This is the time in seconds that it takes for the weapon to reach maximum charge.")]
    public float ChargeTime { get { return _ChargeTime; } set { _ChargeTime = value; } }

    [Description("The charge percent (current charge time divided by ChargeTime) is multiplied by this value and added to the base damage to factor in the extra damage from a charged shot.")]
    public float ChargeDamageBonus { get { return _ChargeDamageBonus; } set { _ChargeDamageBonus = value; } }

    [Description("Set to greater than 1 to make this weapon shoot in bursts.")]
    public int BurstShotCount { get { return _BurstShotCount; } set { _BurstShotCount = value; } }

    [Description("If BurstShotCount is greater than 1, then this is the time in seconds between burst shots.")]
    public float BurstReloadTime { get { return _BurstReloadTime; } set { _BurstReloadTime = value; } }

    [Description("Spawning offset from the origin so weapons appear to come from the barrel")]
    public float BarrelLength { get { return _BarrelLength; } set { _BarrelLength = value; } }

    [Description("Number of projectiles to spawn per shot, used by the Shotgun.")]
    public int ProjectilesPerShotCount { get { return _ProjectilesPerShotCount; } set { _ProjectilesPerShotCount = value; } }

    [Description("Number of times that lightning will bounce between targets, or number of times that lightning will split.")]
    public int LightningBounceCount { get { return _LightningBounceCount; } set { _LightningBounceCount = value; } }

    [Description("Number of additional arcs that lightning will split into in between each bounce.")]
    public int LightningSplitCount { get { return _LightningSplitCount; } set { _LightningSplitCount = value; } }

    [Description("Set to true to indicate that a weapon will continue to fire as long as the trigger is held down, aka automatic.")]
    public bool IsContinuous { get { return _IsContinuous; } set { _IsContinuous = value; } }

    /// <summary>
    /// Read-only and computed on every read from _WeaponType, so it has no backing field, Save
    /// never writes it and Load needs no branch for it. Browsable(false) keeps it out of the
    /// property grid.
    /// </summary>
    [Description("Not sure... Used by the Laser Beam.")]
    [Browsable(false)]
    public bool IsBeam { get { return _WeaponType == EWeaponType.Laser || _WeaponType == EWeaponType.Lightning; } }

    [Description("Not sure... Used by rockets?")]
    public bool HasTargetSeeking { get { return _HasTargetSeeking; } set { _HasTargetSeeking = value; } }

    [Description("Set to true to apply gravity to projectiles fired by this weapon.")]
    public bool IsArtillery { get { return _IsArtillery; } set { _IsArtillery = value; } }

    public float BeamWidth { get { return _BeamWidth; } set { _BeamWidth = value; } }
    public float BeamWidthMultiplier { get { return _BeamWidthMultiplier; } set { _BeamWidthMultiplier = value; } }

    [Description("Color of particles at start of life.")]
    public Color ColorPrimaryA { get { return _ColorPrimaryA; } set { _ColorPrimaryA = value; } }

    [Description("Color of particles at start of life.")]
    public Color ColorPrimaryB { get { return _ColorPrimaryB; } set { _ColorPrimaryB = value; } }

    [Description("Color of particles at start of life.")]
    public Color ColorSecondaryA { get { return _ColorSecondaryA; } set { _ColorSecondaryA = value; } }

    [Description("Color of particles at start of life.")]
    public Color ColorSecondaryB { get { return _ColorSecondaryB; } set { _ColorSecondaryB = value; } }

    public string MuzzleFlashPrefab { get { return _MuzzleFlashPrefab; } set { _MuzzleFlashPrefab = value; } }

    [Description("Number of shots the blaster can fire before overheating.")]
    public int BlasterShotsPerInterval { get { return _BlasterShotsPerInterval; } set { _BlasterShotsPerInterval = value; } }

    [Description("Time it takes the blaster to cooldown.")]
    public float BlasterOverheatInterval { get { return _BlasterOverheatInterval; } set { _BlasterOverheatInterval = value; } }

	public float SensorLockRange { get { return _SensorLockRange; } set { _SensorLockRange = value; } }
	public float TrackingRotationRate { get { return _TrackingRotationRate; } set { _TrackingRotationRate = value; } }
	public string MuzzleParticlePrefab { get { return _MuzzleParticlePrefab; } set { _MuzzleParticlePrefab = value; } }

    //==========================================================================
    // File serialization:
    //==========================================================================
    public void Save(Stream StreamOut)
    {
      // The property stream wraps the caller's stream and is neither closed nor disposed here, so
      // the caller still owns StreamOut after Save returns.
      Wellalor.Data.CPropertyStream PropStream = new Wellalor.Data.CPropertyStream(StreamOut);

      // Every stored field is written unconditionally as one record, under the same key string
      // that Load checks. The order here need not match Load's chain, because Load matches records
      // by key. A new field needs both a line here and a Load branch, or its value is lost on a
      // save and load round trip.
      PropStream.Save_String("ID", _ID);
      PropStream.Save_String("Name", _Name);
      PropStream.Save_String("Description", _Description);
      PropStream.Save_String("DetenationSpawn", _DetenationSpawn);
      // Enums are written as their underlying int. Reordering or renumbering EWeaponType members
      // therefore changes what existing saved values load as. Load's cast back never fails, so an
      // integer with no named member is kept as it is.
      PropStream.Save_SInt32("WeaponType", (int)_WeaponType);
      PropStream.Save_String("AmmoItemEntryID", _AmmoItemEntryID);
      PropStream.Save_String("TextureSourceWorld", _TextureSourceWorld);
      PropStream.Save_String("TextureSourceHUD", _TextureSourceHUD);
      PropStream.Save_String("TextureSourceA", _TextureSourceA);
      PropStream.Save_String("TextureSourceB", _TextureSourceB);
			PropStream.Save_String("ChargeSource", _ChargeSource);
      PropStream.Save_String("SoundEffectSourceEquip", _SoundEffectSourceEquip);
      PropStream.Save_String("SoundEffectSourceEquip1", _SoundEffectSourceEquip1);
      PropStream.Save_String("SoundEffectSourceEquip2", _SoundEffectSourceEquip2);
      PropStream.Save_String("SoundEffectSourceShoot", _SoundEffectSourceShoot);
      PropStream.Save_String("SoundEffectSourceShoot1", _SoundEffectSourceShoot1);
      PropStream.Save_String("SoundEffectSourceShoot2", _SoundEffectSourceShoot2);
      PropStream.Save_String("SoundEffectSourceHit", _SoundEffectSourceHit);
      PropStream.Save_String("SoundEffectSourceHit1", _SoundEffectSourceHit1);
      PropStream.Save_String("SoundEffectSourceHit2", _SoundEffectSourceHit2);
      PropStream.Save_String("SoundEffectSourceLoopIntro", _SoundEffectSourceLoopIntro);
      PropStream.Save_String("SoundEffectSourceLoopIntro1", _SoundEffectSourceLoopIntro1);
      PropStream.Save_String("SoundEffectSourceLoopIntro2", _SoundEffectSourceLoopIntro2);
      PropStream.Save_String("SoundEffectSourceLoopSustain", _SoundEffectSourceLoopSustain);
      PropStream.Save_String("SoundEffectSourceLoopSustain1", _SoundEffectSourceLoopSustain1);
      PropStream.Save_String("SoundEffectSourceLoopSustain2", _SoundEffectSourceLoopSustain2);
      PropStream.Save_String("SoundEffectSourceLoopOutro", _SoundEffectSourceLoopOutro);
      PropStream.Save_String("SoundEffectSourceLoopOutro1", _SoundEffectSourceLoopOutro1);
      PropStream.Save_String("SoundEffectSourceLoopOutro2", _SoundEffectSourceLoopOutro2);
	  // MuzzleFlashPrefab is written between the loop sounds and the charge sounds; this position
	  // has no effect on Load.
	  PropStream.Save_String("MuzzleFlashPrefab", _MuzzleFlashPrefab);
      PropStream.Save_String("SoundEffectSourceCharge", _SoundEffectSourceCharge);
      PropStream.Save_String("SoundEffectSourceCharge1", _SoundEffectSourceCharge1);
      PropStream.Save_String("SoundEffectSourceCharge2", _SoundEffectSourceCharge2);
      // Floats are written with Save_Float32 and read back only by branches that check Float32. If
      // a field's numeric type changes, both sides must change, or old records fail the type check
      // and are skipped.
      PropStream.Save_Float32("SoftAimHalfAngle", _SoftAimHalfAngle);
      PropStream.Save_Float32("Damage", _Damage);
      PropStream.Save_SInt32("DamageType", (int)_DamageType);
      PropStream.Save_Float32("ArmorPenetrationPercent", _ArmorPenetrationPercent);
      PropStream.Save_SInt32("TargetPenetrationCount", _TargetPenetrationCount);
      PropStream.Save_Float32("SplashDamage", _SplashDamage);
      PropStream.Save_Float32("SplashRadius", _SplashRadius);
      PropStream.Save_Float32("Speed", _Speed);
      PropStream.Save_Float32("ReloadTime", _ReloadTime);
      PropStream.Save_Float32("AccuracyHalfAngle", _AccuracyHalfAngle);
      PropStream.Save_Float32("Range", _Range);
      PropStream.Save_Float32("ChargeTime", _ChargeTime);
      PropStream.Save_Float32("ChargeDamageBonus", _ChargeDamageBonus);
      PropStream.Save_SInt32("BurstShotCount", _BurstShotCount);
      PropStream.Save_Float32("BurstReloadTime", _BurstReloadTime);
      PropStream.Save_Float32("BarrelLength", _BarrelLength);
      PropStream.Save_SInt32("ProjectilesPerShotCount", _ProjectilesPerShotCount);
			PropStream.Save_Float32("ProjectileScale", _ProjectileScale);
      PropStream.Save_SInt32("LightningBounceCount", _LightningBounceCount);
      PropStream.Save_SInt32("LightningSplitCount", _LightningSplitCount);
      // Booleans are stored as SInt32 values of 1 or 0, and Load turns any non-zero integer back
      // into true.
      PropStream.Save_SInt32("IsContinuous", _IsContinuous ? 1 : 0);
      PropStream.Save_SInt32("HasTargetSeeking", _HasTargetSeeking ? 1 : 0);
      PropStream.Save_SInt32("IsArtillery", _IsArtillery ? 1 : 0);
      PropStream.Save_Float32("BeamWidth", _BeamWidth);
      PropStream.Save_Float32("BeamWidthMultiplier", _BeamWidthMultiplier);
      // PackedValue holds the four channels in one uint, with R in the lowest byte, then G, B and
      // A. Load unpacks them in that same order. The default opaque white packs to 0xFFFFFFFF.
      PropStream.Save_UInt32("ColorPrimaryA", _ColorPrimaryA.PackedValue);
      PropStream.Save_UInt32("ColorPrimaryB", _ColorPrimaryB.PackedValue);
      PropStream.Save_UInt32("ColorSecondaryA", _ColorSecondaryA.PackedValue);
      PropStream.Save_UInt32("ColorSecondaryB", _ColorSecondaryB.PackedValue);
      PropStream.Save_SInt32("BlasterShotsPerInterval", _BlasterShotsPerInterval);
      PropStream.Save_Float32("BlasterOverheatInterval", _BlasterOverheatInterval);
	  PropStream.Save_Float32("SensorLockRange", _SensorLockRange);
	  PropStream.Save_Float32("TrackingRotationRate", _TrackingRotationRate);
	  // MuzzleParticlePrefab is the last record written before Save_Done.
	  PropStream.Save_String("MuzzleParticlePrefab", _MuzzleParticlePrefab);

      // Save_Done is called once, after the final record, so any new Save line must go above it.
      PropStream.Save_Done();
    }

    /// <summary>
    /// Fields are never reset before reading. A record missing from the stream leaves its field at
    /// the default on a new entry, or at its current value when loading into an existing one. A
    /// record whose key or type matches no branch falls through every check and is skipped.
    /// </summary>
    public void Load(Stream StreamIn)
    {
      // As in Save, the wrapper is not closed here, so StreamIn remains the caller's to close.
      Wellalor.Data.CPropertyStream PropStream = new Wellalor.Data.CPropertyStream(StreamIn);
      // Each pass handles one record, and the body has no early exit, so records are consumed
      // until Load returns false.
      while (PropStream.Load())
      {
        // Check is given both the key and the expected type; a record named Damage stored as
        // SInt32 would not satisfy the Float32 check and would be ignored. The chain stops at the
        // first match, so each record sets at most one field. Values go straight into fields,
        // bypassing the Saturate and Clamp in the setters.
        if (PropStream.Check("ID", Wellalor.Data.PropertyType.String)) _ID = PropStream.Value_String;
        else if (PropStream.Check("Name", Wellalor.Data.PropertyType.String)) _Name = PropStream.Value_String;
        else if (PropStream.Check("Description", Wellalor.Data.PropertyType.String)) _Description = PropStream.Value_String;
        else if (PropStream.Check("DetenationSpawn", Wellalor.Data.PropertyType.String)) _DetenationSpawn = PropStream.Value_String;
        else if (PropStream.Check("WeaponType", Wellalor.Data.PropertyType.SInt32)) _WeaponType = (EWeaponType)PropStream.Value_SInt32;
        else if (PropStream.Check("AmmoItemEntryID", Wellalor.Data.PropertyType.String)) _AmmoItemEntryID = PropStream.Value_String;
        else if (PropStream.Check("TextureSourceWorld", Wellalor.Data.PropertyType.String)) _TextureSourceWorld = PropStream.Value_String;
        else if (PropStream.Check("TextureSourceHUD", Wellalor.Data.PropertyType.String)) _TextureSourceHUD = PropStream.Value_String;
        else if (PropStream.Check("TextureSourceA", Wellalor.Data.PropertyType.String)) _TextureSourceA = PropStream.Value_String;
        else if (PropStream.Check("TextureSourceB", Wellalor.Data.PropertyType.String)) _TextureSourceB = PropStream.Value_String;
				else if (PropStream.Check("ChargeSource", Wellalor.Data.PropertyType.String)) _ChargeSource = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceEquip", Wellalor.Data.PropertyType.String)) _SoundEffectSourceEquip = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceEquip1", Wellalor.Data.PropertyType.String)) _SoundEffectSourceEquip1 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceEquip2", Wellalor.Data.PropertyType.String)) _SoundEffectSourceEquip2 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceShoot", Wellalor.Data.PropertyType.String)) _SoundEffectSourceShoot = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceShoot1", Wellalor.Data.PropertyType.String)) _SoundEffectSourceShoot1 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceShoot2", Wellalor.Data.PropertyType.String)) _SoundEffectSourceShoot2 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceHit", Wellalor.Data.PropertyType.String)) _SoundEffectSourceHit = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceHit1", Wellalor.Data.PropertyType.String)) _SoundEffectSourceHit1 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceHit2", Wellalor.Data.PropertyType.String)) _SoundEffectSourceHit2 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopIntro", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopIntro = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopIntro1", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopIntro1 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopIntro2", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopIntro2 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopSustain", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopSustain = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopSustain1", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopSustain1 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopSustain2", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopSustain2 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopOutro", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopOutro = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopOutro1", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopOutro1 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceLoopOutro2", Wellalor.Data.PropertyType.String)) _SoundEffectSourceLoopOutro2 = PropStream.Value_String;
        else if (PropStream.Check("MuzzleFlashPrefab", Wellalor.Data.PropertyType.String)) _MuzzleFlashPrefab = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceCharge", Wellalor.Data.PropertyType.String)) _SoundEffectSourceCharge = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceCharge1", Wellalor.Data.PropertyType.String)) _SoundEffectSourceCharge1 = PropStream.Value_String;
        else if (PropStream.Check("SoundEffectSourceCharge2", Wellalor.Data.PropertyType.String)) _SoundEffectSourceCharge2 = PropStream.Value_String;
        else if (PropStream.Check("SoftAimHalfAngle", Wellalor.Data.PropertyType.Float32)) _SoftAimHalfAngle = PropStream.Value_Float32;
        else if (PropStream.Check("Damage", Wellalor.Data.PropertyType.Float32)) _Damage = PropStream.Value_Float32;
        else if (PropStream.Check("DamageType", Wellalor.Data.PropertyType.SInt32)) _DamageType = (EDamageType)PropStream.Value_SInt32;
        else if (PropStream.Check("ArmorPenetrationPercent", Wellalor.Data.PropertyType.Float32)) _ArmorPenetrationPercent = PropStream.Value_Float32;
        else if (PropStream.Check("TargetPenetrationCount", Wellalor.Data.PropertyType.SInt32)) _TargetPenetrationCount = PropStream.Value_SInt32;
        else if (PropStream.Check("SplashDamage", Wellalor.Data.PropertyType.Float32)) _SplashDamage = PropStream.Value_Float32;
        else if (PropStream.Check("SplashRadius", Wellalor.Data.PropertyType.Float32)) _SplashRadius = PropStream.Value_Float32;
        else if (PropStream.Check("Speed", Wellalor.Data.PropertyType.Float32)) _Speed = PropStream.Value_Float32;
        else if (PropStream.Check("ReloadTime", Wellalor.Data.PropertyType.Float32)) _ReloadTime = PropStream.Value_Float32;
        else if (PropStream.Check("AccuracyHalfAngle", Wellalor.Data.PropertyType.Float32)) _AccuracyHalfAngle = PropStream.Value_Float32;
        else if (PropStream.Check("Range", Wellalor.Data.PropertyType.Float32)) _Range = PropStream.Value_Float32;
        else if (PropStream.Check("ChargeTime", Wellalor.Data.PropertyType.Float32)) _ChargeTime = PropStream.Value_Float32;
        else if (PropStream.Check("ChargeDamageBonus", Wellalor.Data.PropertyType.Float32)) _ChargeDamageBonus = PropStream.Value_Float32;
        else if (PropStream.Check("BurstShotCount", Wellalor.Data.PropertyType.SInt32)) _BurstShotCount = PropStream.Value_SInt32;
        else if (PropStream.Check("BurstReloadTime", Wellalor.Data.PropertyType.Float32)) _BurstReloadTime = PropStream.Value_Float32;
        else if (PropStream.Check("BarrelLength", Wellalor.Data.PropertyType.Float32)) _BarrelLength = PropStream.Value_Float32;
        else if (PropStream.Check("ProjectilesPerShotCount", Wellalor.Data.PropertyType.SInt32)) _ProjectilesPerShotCount = PropStream.Value_SInt32;
			  else if (PropStream.Check("ProjectileScale", Wellalor.Data.PropertyType.Float32)) _ProjectileScale = PropStream.Value_Float32;
        else if (PropStream.Check("LightningBounceCount", Wellalor.Data.PropertyType.SInt32)) _LightningBounceCount = PropStream.Value_SInt32;
        else if (PropStream.Check("LightningSplitCount", Wellalor.Data.PropertyType.SInt32)) _LightningSplitCount = PropStream.Value_SInt32;
        else if (PropStream.Check("IsContinuous", Wellalor.Data.PropertyType.SInt32)) _IsContinuous = PropStream.Value_SInt32 != 0;
        else if (PropStream.Check("HasTargetSeeking", Wellalor.Data.PropertyType.SInt32)) _HasTargetSeeking = PropStream.Value_SInt32 != 0;
        else if (PropStream.Check("IsArtillery", Wellalor.Data.PropertyType.SInt32)) _IsArtillery = PropStream.Value_SInt32 != 0;
        else if (PropStream.Check("BeamWidth", Wellalor.Data.PropertyType.Float32)) _BeamWidth = PropStream.Value_Float32;
        else if (PropStream.Check("BeamWidthMultiplier", Wellalor.Data.PropertyType.Float32)) _BeamWidthMultiplier = PropStream.Value_Float32;
	    else if (PropStream.Check("SensorLockRange", Wellalor.Data.PropertyType.Float32)) _SensorLockRange = PropStream.Value_Float32;
	    else if (PropStream.Check("TrackingRotationRate", Wellalor.Data.PropertyType.Float32)) _TrackingRotationRate = PropStream.Value_Float32;
        else
        {
          // The chain continues in this nested block, which handles the four packed colors and the
          // last three keys; Packed is only scratch space for unpacking a color.
          uint Packed;

          if (PropStream.Check("ColorPrimaryA", Wellalor.Data.PropertyType.UInt32))
          {
            // Each channel is taken from the low byte, and the value is then shifted right by 8
            // bits for the next channel, giving R, G, B, A from the least to the most significant
            // byte. For example, 0xFF0000FF yields R=255, G=0, B=0, A=255, which is opaque red.
            Packed = PropStream.Value_UInt32;
            _ColorPrimaryA.R = (byte)(Packed); Packed = Packed >> 8;
            _ColorPrimaryA.G = (byte)(Packed); Packed = Packed >> 8;
            _ColorPrimaryA.B = (byte)(Packed); Packed = Packed >> 8;
            // After three shifts only the original top byte remains, so the byte cast here takes
            // alpha.
            _ColorPrimaryA.A = (byte)(Packed);
          }
          else if (PropStream.Check("ColorPrimaryB", Wellalor.Data.PropertyType.UInt32))
          {
            // Same unpacking as ColorPrimaryA, mirroring the PackedValue that Save writes for
            // ColorPrimaryB.
            Packed = PropStream.Value_UInt32;
            _ColorPrimaryB.R = (byte)(Packed); Packed = Packed >> 8;
            _ColorPrimaryB.G = (byte)(Packed); Packed = Packed >> 8;
            _ColorPrimaryB.B = (byte)(Packed); Packed = Packed >> 8;
            _ColorPrimaryB.A = (byte)(Packed);
          }
          else if (PropStream.Check("ColorSecondaryA", Wellalor.Data.PropertyType.UInt32))
          {
            Packed = PropStream.Value_UInt32;
            _ColorSecondaryA.R = (byte)(Packed); Packed = Packed >> 8;
            _ColorSecondaryA.G = (byte)(Packed); Packed = Packed >> 8;
            _ColorSecondaryA.B = (byte)(Packed); Packed = Packed >> 8;
            _ColorSecondaryA.A = (byte)(Packed);
          }
          else if (PropStream.Check("ColorSecondaryB", Wellalor.Data.PropertyType.UInt32))
          {
            // Channels can be assigned one at a time because _ColorSecondaryB is a field; through
            // the property getter, this would only modify a temporary copy of the struct.
            Packed = PropStream.Value_UInt32;
            _ColorSecondaryB.R = (byte)(Packed); Packed = Packed >> 8;
            _ColorSecondaryB.G = (byte)(Packed); Packed = Packed >> 8;
            _ColorSecondaryB.B = (byte)(Packed); Packed = Packed >> 8;
            _ColorSecondaryB.A = (byte)(Packed);
          }
          else if (PropStream.Check("BlasterShotsPerInterval", Wellalor.Data.PropertyType.SInt32)) _BlasterShotsPerInterval = PropStream.Value_SInt32;
          else if (PropStream.Check("BlasterOverheatInterval", Wellalor.Data.PropertyType.Float32)) _BlasterOverheatInterval = PropStream.Value_Float32;
		  else if (PropStream.Check("MuzzleParticlePrefab", Wellalor.Data.PropertyType.String)) _MuzzleParticlePrefab = PropStream.Value_String;
        }
      }
    }

    /// <summary>
    /// Returns only the ID, which is null if ID was set to null, so any display that relies on
    /// ToString shows entries by this value.
    /// </summary>
    public override string ToString()
    {
      return _ID;
    }
  }
}
