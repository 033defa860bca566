/*
 * Holds the player's tunable base stats, weapon and upgrade modifiers, and the names of sound,
 * particle and prefab assets, and keeps them in one file inside a project folder. Constructing the
 * object with a folder loads that file, or writes the current defaults to it if it does not exist
 * yet. Almost every property setter then calls AutoSave, so each edit rewrites the whole file at
 * once. Load turns AutoSave off while PropertySerializer fills the properties from a stream, so
 * loading does not trigger writes. Save and Load take any stream, and AutoSave and AutoLoad tie
 * them to the file path built from the folder.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

using Wellalor.Data;

namespace Wellalor.Game.Database
{
	/// <summary>
	/// One instance carries every value as a field with a default initializer. A property wraps
	/// each field, and the Description attributes supply the text an editor's property grid shows.
	/// </summary>
	public class CBasePlayerStats
	{
		/// <summary>
		/// Folder that File is combined with. It may be null, and then the object keeps its
		/// defaults and the file is never touched by AutoSave.
		/// </summary>
		String _ProjectFolder;

		/// <summary>
		/// Field initializers, including _EnableAutoSave = true at the end of the class, all run
		/// before this body. So by the time AutoLoad runs, every property holds its default and
		/// autosaving is enabled. If the file is missing, those defaults are what AutoSave writes
		/// out.
		/// </summary>
		public CBasePlayerStats(String ProjectFolder)
		{
			_ProjectFolder = ProjectFolder;
			// AutoLoad reads File without its own null check, and Path.Combine throws on a null
			// path. So loading is attempted only when a folder was given.
			if (_ProjectFolder != null)
				AutoLoad();
		}

		/// <summary>
		/// Browsable(false) keeps this derived path out of a property grid, which only needs to
		/// show the editable stats.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public String File
		{
			// Recomputed on every read from the current folder and the file name in Globals, so it
			// always matches _ProjectFolder.
			get { return Path.Combine(_ProjectFolder, Globals._BasePlayerStatsFile); }
		}

		/// <summary>
		/// Loads the stats from File when it exists. Otherwise it creates the file from the current
		/// values through AutoSave, so after construction with a folder the file is always present.
		/// For example, a fresh folder gets a file holding HealthMax 100, SpeedRun 200 and every
		/// other default.
		/// </summary>
		public void AutoLoad()
		{
			// The class's own File property hides System.IO.File, so the static file API has to be
			// named in full here and in AutoSave.
			if (System.IO.File.Exists(File))
			{
				// The file is opened read-only and only after the existence check above, so
				// FileMode.Open does not meet a missing file here.
				Stream StreamIn = System.IO.File.Open(File, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				Load(StreamIn);
				// The stream is closed only after Load returns, which means that during
				// deserialization the file stays open for reading.
				StreamIn.Close();
			}
			else
				AutoSave();
		}

		/// <summary>
		/// Writes every property to File, replacing its previous contents. Setters call this after
		/// storing their new value, so the written file already contains that change.
		/// </summary>
		public void AutoSave()
		{
			// Returns without writing in two cases: during Load, when _EnableAutoSave is false,
			// and when there is no folder. A folderless instance therefore never touches the disk
			// through setters. The folder test also comes before File is read, which keeps
			// Path.Combine from ever seeing a null folder on this path.
			if (!_EnableAutoSave || _ProjectFolder == null)
				return;
			// FileMode.Create truncates an existing file, so the output is always the full current
			// state and never appended to the old one.
			Stream StreamOut = System.IO.File.Open(File, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			Save(StreamOut);
			StreamOut.Close();
		}

		/// <summary>
		/// Serialization is left entirely to PropertySerializer. This method adds nothing but the
		/// target object, so it can write to any stream, not just the project file.
		/// </summary>
		public void Save(Stream StreamOut)
		{
			PropertySerializer.Serialize(StreamOut, this);
		}

		/// <summary>
		/// Fills this object's properties from the stream. The flag is cleared around the call so
		/// that assignments made during deserialization do not each open and recreate the file that
		/// AutoLoad still holds open for reading.
		/// </summary>
		public void Load(Stream StreamIn)
		{
			// Must be set before Deserialize starts. Otherwise the first property assigned from
			// the stream would call AutoSave and open the file with FileMode.Create in the middle
			// of the read.
			_EnableAutoSave = false;
			PropertySerializer.Deserialize(StreamIn, this);
			// Restored only after all properties have been read, so later edits save the complete
			// loaded state.
			_EnableAutoSave = true;
		}

        #region Properties

		#region Characteristics

		/// <summary>
		/// Every stat in this region follows the same pattern: a private field with its default,
		/// then a property whose setter stores the value and then calls AutoSave.
		/// </summary>
		float _HealthMax = 100;
		[System.ComponentModel.Description("Maximum health.")]
		public float HealthMax
		{
			get { return _HealthMax; }
			// Because of the AutoSave call, changing ten stats in a row writes the file ten times,
			// each time with every property.
			set { _HealthMax = value; AutoSave(); }
		}

		/// <summary>
		/// Units per second. At the default of 1, health that was overhealed to 110 would take 10
		/// seconds to drift back down to a HealthMax of 100.
		/// </summary>
		float _HealthOverChargeDecayRate = 1;
		[System.ComponentModel.Description("When player is healed past HealthMax (if overhealing is possible) then this is the rate in health points per second that health is lost until Health equals HealthMax.")]
		public float HealthOverChargeDecayRate
		{
			get { return _HealthOverChargeDecayRate; }
			set { _HealthOverChargeDecayRate = value; AutoSave(); }
		}

		float _NanoVolumeMax = 100;
		[System.ComponentModel.Description("Maximum nano volume.")]
		public float NanoVolumeMax
		{
			get { return _NanoVolumeMax; }
			set { _NanoVolumeMax = value; AutoSave(); }
		}

		/// <summary>
		/// Stored as 50 on a scale where 100 is the whole, while EnviroProofingMod and
		/// NanoAbsorbPercent, also described as percentages, are stored as fractions such as 0.25.
		/// A new value should follow the scale of the field it replaces.
		/// </summary>
		float _ArmorStrength = 50;
		[System.ComponentModel.Description("Base percentage of damage reduction from armor.")]
		public float ArmorStrength
		{
			get { return _ArmorStrength; }
			set { _ArmorStrength = value; AutoSave(); }
		}

		float _ArmorIntegrityMax = 100;
		[System.ComponentModel.Description("Maximum amount of armor that player can wield.")]
		public float ArmorIntegrityMax
		{
			get { return _ArmorIntegrityMax; }
			set { _ArmorIntegrityMax = value; AutoSave(); }
		}

		float _ShieldStrength = 50;
		[System.ComponentModel.Description("Base percentage of damage reduction from shield.")]
		public float ShieldStrength
		{
			get { return _ShieldStrength; }
			set { _ShieldStrength = value; AutoSave(); }
		}

		float _ShieldChargeMax = 100;
		[System.ComponentModel.Description("Maximum shield charge points that player can store.")]
		public float ShieldChargeMax
		{
			get { return _ShieldChargeMax; }
			set { _ShieldChargeMax = value; AutoSave(); }
		}

		float _ShieldChargeGatherRate = 1;
		[System.ComponentModel.Description("Rate that the shield will turn incoming damage into ShieldCharge.")]
		public float ShieldChargeGatherRate
		{
			get { return _ShieldChargeGatherRate; }
			set { _ShieldChargeGatherRate = value; AutoSave(); }
		}

		/// <summary>
		/// The default of 2 has no unit given in the code. Only its description says it controls
		/// how fast the shield degrades.
		/// </summary>
		float _ShieldStrengthDurationFactor = 2;
		[System.ComponentModel.Description("How quickly the shield strength degrades.")]
		public float ShieldStrengthDurationFactor
		{
			get { return _ShieldStrengthDurationFactor; }
			// Unlike most setters here, this one does not call AutoSave. A change to it alone does
			// not reach the file until another property's setter or an explicit Save writes the
			// whole object.
			set { _ShieldStrengthDurationFactor = value; }
		}

		float _ShieldChargeDecayRate = 1;
		[System.ComponentModel.Description("Rate in units per second that the shield will spend already stored ShieldCharge while turned on.")]
		public float ShieldChargeDecayRate
		{
			get { return _ShieldChargeDecayRate; }
			set { _ShieldChargeDecayRate = value; AutoSave(); }
		}

		float _ShieldBurstDamage = 10;
		[System.ComponentModel.Description("Base damage that ShieldBurst explosion will deal.")]
		public float ShieldBurstDamage
		{
			get { return _ShieldBurstDamage; }
			set { _ShieldBurstDamage = value; AutoSave(); }
		}

		float _ShieldBurstRadius = 500;
		[System.ComponentModel.Description("Base radius of ShieldBurst explosion.")]
		public float ShieldBurstRadius
		{
			get { return _ShieldBurstRadius; }
			set { _ShieldBurstRadius = value; AutoSave(); }
		}

		/// <summary>
		/// Measured in seconds, given the default of 2, while GrenadeFuseTime just below is in
		/// milliseconds. Times in this class do not share a single unit.
		/// </summary>
		float _ShieldBurstReleaseWindUpTime = 2;
		[System.ComponentModel.Description("Maximum time that player can hold down the shield release button before energy is either spent in an explosion or wasted on nothing.")]
		public float ShieldBurstReleaseWindUpTime
		{
			get { return _ShieldBurstReleaseWindUpTime; }
			set { _ShieldBurstReleaseWindUpTime = value; AutoSave(); }
		}

		float _ShieldBurstOverChargeDamage = 10;
		[System.ComponentModel.Description("The over charge meter fills as the player takes damage during the shield release wind up phase, this is the bonus damage applied to the resulting explosion from the over charge meter.")]
		public float ShieldBurstOverChargeDamage
		{
			get { return _ShieldBurstOverChargeDamage; }
			set { _ShieldBurstOverChargeDamage = value; AutoSave(); }
		}

		/// <summary>
		/// With the default of 0.05 and the meter's ceiling of 1.0 stated in the description, 20
		/// points of incoming damage would fill the meter if every point converted at this rate.
		/// </summary>
		float _ShieldBurstOverChargeGatherRate = 0.05f;
		[System.ComponentModel.Description("This is the rate that the over charge meter converts incoming damage into over charge during the shield release wind up phase. The over charge meter has a maximum charge of 1.0, so this number should be fairly low.")]
		public float ShieldBurstOverChargeGatherRate
		{
			get { return _ShieldBurstOverChargeGatherRate; }
			set { _ShieldBurstOverChargeGatherRate = value; AutoSave(); }
		}

		/// <summary>
		/// At 0.25 units per second, a full meter of 1.0 would empty in 4 seconds if nothing
		/// refilled it.
		/// </summary>
		float _ShieldBurstOverChargeDecayRate = 0.25f;
		[System.ComponentModel.Description("This is the rate that the over charge meter loses energey in units per second.")]
		public float ShieldBurstOverChargeDecayRate
		{
			get { return _ShieldBurstOverChargeDecayRate; }
			set { _ShieldBurstOverChargeDecayRate = value; AutoSave(); }
		}

		/// <summary>
		/// Walk, run and crawl default to 100, 200 and 50, so running starts at twice walking speed
		/// and crawling at half of it.
		/// </summary>
		float _SpeedWalk = 100;
		[System.ComponentModel.Description("Base walk speed in pixels per frame.")]
		public float SpeedWalk
		{
			get { return _SpeedWalk; }
			set { _SpeedWalk = value; AutoSave(); }
		}

		/// <summary>
		/// A bare 1000 stands for one second in milliseconds. Compare CloakCooldownTime, which
		/// builds its value from Globals.MillisecondsPerSecond instead.
		/// </summary>
		float _GrenadeFuseTime = 1000;
		[System.ComponentModel.Description("Length in Milliseconds before a grenade explodes.")]
		public float GrenadeFuseTime
		{
			get { return _GrenadeFuseTime; }
			set { _GrenadeFuseTime = value; AutoSave(); }
		}

		float _SpeedRun = 200;
		[System.ComponentModel.Description("Base run speed in pixels per frame.")]
		public float SpeedRun
		{
			get { return _SpeedRun; }
			set { _SpeedRun = value; AutoSave(); }
		}

		float _SpeedCrawl = 50;
		[System.ComponentModel.Description("Base crawl speed in pixels per frame.")]
		public float SpeedCrawl
		{
			get { return _SpeedCrawl; }
			set { _SpeedCrawl = value; AutoSave(); }
		}

		float _JumpImpulseStrength = 100;
		[System.ComponentModel.Description("Initial jump impulse strength in pixels per frame.")]
		public float JumpImpulseStrength
		{
			get { return _JumpImpulseStrength; }
			set { _JumpImpulseStrength = value; AutoSave(); }
		}

		/// <summary>
		/// In seconds, unlike the millisecond fuse time above.
		/// </summary>
		float _JumpSustainedTime = 0.5f;
		[System.ComponentModel.Description("Maximum time in seconds that a jump can be sustained after the initial impulse.")]
		public float JumpSustainedTime
		{
			get { return _JumpSustainedTime; }
			set { _JumpSustainedTime = value; AutoSave(); }
		}

		/// <summary>
		/// Added during the sustained phase that JumpSustainedTime limits. JumpImpulseStrength is
		/// applied only at the start of the jump.
		/// </summary>
		float _JumpSustainedStrength = 5;
		[System.ComponentModel.Description("Additional velocity to add to sustained jump in pixels per frame.")]
		public float JumpSustainedStrength
		{
			get { return _JumpSustainedStrength; }
			set { _JumpSustainedStrength = value; AutoSave(); }
		}

		/// <summary>
		/// Defaults to 0 and is stored as given.
		/// </summary>
		float _HoverDuration = 0;
		[System.ComponentModel.Description("How long the player can maintain a hover")]
		public float HoverDuration
		{
			get { return _HoverDuration; }
			// Like ShieldStrengthDurationFactor, this setter skips AutoSave, so changing it alone
			// leaves the file unchanged until something else saves.
			set { _HoverDuration = value; }
		}

		#endregion

		#region Weapons

		/// <summary>
		/// The weapon values here all default to 1, the neutral value for a multiplier, so a fresh
		/// file leaves the weapons' base numbers unchanged.
		/// </summary>
		float _EnergyWeaponStrength = 1;
		[System.ComponentModel.Description("Energy weapon strength multiplier.")]
		public float EnergyWeaponStrength
		{
			get { return _EnergyWeaponStrength; }
			set { _EnergyWeaponStrength = value; AutoSave(); }
		}

		float _EnergyWeaponCapacity = 1;
		[System.ComponentModel.Description("Energy weapon capacity multiplier.")]
		public float EnergyWeaponCapacity
		{
			get { return _EnergyWeaponCapacity; }
			set { _EnergyWeaponCapacity = value; AutoSave(); }
		}

		float _EnergyWeaponConsumption = 1;
		[System.ComponentModel.Description("Energy weapon consumption multiplier.")]
		public float EnergyWeaponConsumption
		{
			get { return _EnergyWeaponConsumption; }
			set { _EnergyWeaponConsumption = value; AutoSave(); }
		}

		float _BallisticWeaponStrength = 1;
		[System.ComponentModel.Description("Ballistic weapon strength multiplier.")]
		public float BallisticWeaponStrength
		{
			get { return _BallisticWeaponStrength; }
			set { _BallisticWeaponStrength = value; AutoSave(); }
		}

		float _BallisticWeaponCapacity = 1;
		[System.ComponentModel.Description("Ballistic weapon capacity multiplier.")]
		public float BallisticWeaponCapacity
		{
			get { return _BallisticWeaponCapacity; }
			set { _BallisticWeaponCapacity = value; AutoSave(); }
		}

		float _BallisticWeaponROF = 1;
		[System.ComponentModel.Description("Ballistic weapon rate of fire multiplier.")]
		public float BallisticWeaponROF
		{
			get { return _BallisticWeaponROF; }
			set { _BallisticWeaponROF = value; AutoSave(); }
		}
		
		#endregion	

		#region Upgrades

		/// <summary>
		/// The public name NanoFacotryCosts differs from its field _NanoFactoryCosts. Only the
		/// property is public, so outside code and a property grid see the property name.
		/// </summary>
		float _NanoFactoryCosts = 1;
		[System.ComponentModel.Description("Percent of base nano generation cost")]
		public float NanoFacotryCosts
		{
			get { return _NanoFactoryCosts; }
			set { _NanoFactoryCosts = value; AutoSave(); }
		}

		/// <summary>
		/// Defaults to 1, matching the neutral multipliers above.
		/// </summary>
		float _InventoryCapacity = 1;
		[System.ComponentModel.Description("The Boost tp inventory capacity")]
		public float InventoryCapacity
		{
			get { return _InventoryCapacity; }
			set { _InventoryCapacity = value; AutoSave(); }
		}

		/// <summary>
		/// An integer, unlike the float stats around it, so it only takes whole skill levels,
		/// starting at 0.
		/// </summary>
		Int32 _HackingSkill = 0;
		[System.ComponentModel.Description("Hacking Skill")]
		public Int32 HackingSkill
		{
			get { return _HackingSkill; }
			set { _HackingSkill = value; AutoSave(); }
		}

		#endregion

		#region Sound Effects

		/// <summary>
		/// The sound settings in this region are plain strings that start empty, not null.
		/// Assigning one saves the file like any numeric stat does.
		/// </summary>
		String _WasHitEffect = "";
		[System.ComponentModel.Description("Sound effect to play when Wellalor takes damage.")]
		public String WasHitEffect
		{
			get { return _WasHitEffect; }
			set { _WasHitEffect = value; AutoSave(); }
		}

		/// <summary>
		/// The base name plus 1 and 2 give three separate slots for the same event. Each slot is
		/// set and saved independently.
		/// </summary>
		String _WasHitEffect1 = "";
		[System.ComponentModel.Description("Sound Effect1 to play when Wellalor takes damage.")]
		public String WasHitEffect1
		{
			get { return _WasHitEffect1; }
			set { _WasHitEffect1 = value; AutoSave(); }
		}

		String _WasHitEffect2 = "";
		[System.ComponentModel.Description("Sound Effect2 to play when Wellalor takes damage.")]
		public String WasHitEffect2
		{
			get { return _WasHitEffect2; }
			set { _WasHitEffect2 = value; AutoSave(); }
		}

		String _DidJumpEffect = "";
		[System.ComponentModel.Description("Sound effect to play when Wellalor jumps.")]
		public String DidJumpEffect
		{
			get { return _DidJumpEffect; }
			set { _DidJumpEffect = value; AutoSave(); }
		}

		String _DidJumpEffect1 = "";
		[System.ComponentModel.Description("Sound Effect to play when Wellalor jumps.")]
		public String DidJumpEffect1
		{
			get { return _DidJumpEffect1; }
			set { _DidJumpEffect1 = value; AutoSave(); }
		}

		String _DidJumpEffect2 = "";
		[System.ComponentModel.Description("Sound Effect to play when Wellalor jumps.")]
		public String DidJumpEffect2
		{
			get { return _DidJumpEffect2; }
			set { _DidJumpEffect2 = value; AutoSave(); }
		}

		String _LandedEffect = "";
		[System.ComponentModel.Description("Sound effect to play when Wellalor lands.")]
		public String LandedEffect
		{
			get { return _LandedEffect; }
			set { _LandedEffect = value; AutoSave(); }
		}

		String _LandedEffect1 = "";
		[System.ComponentModel.Description("Sound Effect1 to play when Wellalor lands.")]
		public String LandedEffect1
		{
			get { return _LandedEffect1; }
			set { _LandedEffect1 = value; AutoSave(); }
		}

		String _LandedEffect2 = "";
		[System.ComponentModel.Description("Sound Effect2 to play when Wellalor lands.")]
		public String LandedEffect2
		{
			get { return _LandedEffect2; }
			set { _LandedEffect2 = value; AutoSave(); }
		}

		String _WalkEffect = "";
		[System.ComponentModel.Description("Sound effect to play when Wellalor walks.")]
		public String WalkEffect
		{
			get { return _WalkEffect; }
			set { _WalkEffect = value; AutoSave(); }
		}

		String _RunEffect = "";
		[System.ComponentModel.Description("Sound effect to play when Wellalor runs.")]
		public String RunEffect
		{
			get { return _RunEffect; }
			set { _RunEffect = value; AutoSave(); }
		}

		String _CrawlEffect = "";
		[System.ComponentModel.Description("Sound effect to play when Wellalor crawls.")]
		public String CrawlEffect
		{
			get { return _CrawlEffect; }
			set { _CrawlEffect = value; AutoSave(); }
		}

		#endregion

		#region Upgrade Level Mods
		/// <summary>
		/// The upgrade modifiers start from a mix of 0, 1 and larger defaults. Several abilities
		/// start at 0, such as cloaking time, boost cooldown and dash attack damage.
		/// </summary>
		float _MaxCloakingTime = 0;
		[System.ComponentModel.Description("Set how long Wellalor can stay cloaked")]
		public float MaxCloakingTime
		{
			get { return _MaxCloakingTime; }
			set { _MaxCloakingTime = value; AutoSave(); }
		}

		/// <summary>
		/// BoostLimit and BoostVolume are independent values. The setters only store and save them
		/// and impose no relation between them.
		/// </summary>
		float _BoostLimit = 100;
		[System.ComponentModel.Description("How Long Wellalor Boosts For")]
		public float BoostLimit
		{
			get { return _BoostLimit; }
			set { _BoostLimit = value; AutoSave(); }
		}

		float _BoostCooldown = 0;
		[System.ComponentModel.Description("How Long the Cooldown for the boost is")]
		public float BoostCooldown
		{
			get { return _BoostCooldown; }
			set { _BoostCooldown = value; AutoSave(); }
		}

		/// <summary>
		/// Its description repeats BoostCooldown's, but the default of 3.0 belongs to this separate
		/// field.
		/// </summary>
		float _BoostVolume = 3.0f;
		[System.ComponentModel.Description("How Long the Cooldown for the boost is")]
		public float BoostVolume
		{
			get { return _BoostVolume; }
			set { _BoostVolume = value; AutoSave(); }
		}

		/// <summary>
		/// The default is 10 multiplied by Globals.MillisecondsPerSecond, computed once when the
		/// field is initialized. Values loaded from the file replace it as stored.
		/// </summary>
		float _CloakCooldownTime = 10f * Globals.MillisecondsPerSecond;
		[System.ComponentModel.Description("Cooldown time for Cloak ability")]
		public float CloakCooldownTime
		{
			get { return _CloakCooldownTime; }
			set { _CloakCooldownTime = value; AutoSave(); }
		}

		/// <summary>
		/// Same construction as the cloak cooldown, with a factor of 2. CCloudCooldownTime below
		/// uses the same factor.
		/// </summary>
		float _CBurstCooldownTime = 2f * Globals.MillisecondsPerSecond;
		[System.ComponentModel.Description("Cooldown time for Companion Burst ability")]
		public float CBurstCooldownTime
		{
			get { return _CBurstCooldownTime; }
			set { _CBurstCooldownTime = value; AutoSave(); }
		}

		float _CCloudCooldownTime = 2f * Globals.MillisecondsPerSecond;
		[System.ComponentModel.Description("Cooldown time for Confus Cloud ability")]
		public float CCloudCooldownTime
		{
			get { return _CCloudCooldownTime; }
			set { _CCloudCooldownTime = value; AutoSave(); }
		}

		float _DashAttackDamage = 0f;
		[System.ComponentModel.Description("Damage for dash attack ability")]
		public float DashAttackDamage
		{
			get { return _DashAttackDamage; }
			set { _DashAttackDamage = value; AutoSave(); }
		}

		/// <summary>
		/// Held as a fraction: 0.25 is a quarter on a 0-to-1 scale. See ArmorStrength for a
		/// percentage held as 50.
		/// </summary>
		float _EnviroProofingMod = 0.25f;
		[System.ComponentModel.Description("Percent reduction of envirohazard damage with enviroproofing")]
		public float EnviroProofingMod
		{
			get { return _EnviroProofingMod; }
			set { _EnviroProofingMod = value; AutoSave(); }
		}

		float _NanoAbsorbPercent = 0.25f;
		[System.ComponentModel.Description("Percent of damage absorbed into Nano while shielding")]
		public float NanoAbsorbPercent
		{
			get { return _NanoAbsorbPercent; }
			set { _NanoAbsorbPercent = value; AutoSave(); }
		}

		/// <summary>
		/// The default of 0.5 is half on the same fractional scale as the two fields above.
		/// </summary>
		float _ReflectedDamageMod = 0.5f;
		[System.ComponentModel.Description("Percent of original damage a reflected projectile does to an enemy")]
		public float ReflectedDamageMod
		{
			get { return _ReflectedDamageMod; }
			set { _ReflectedDamageMod = value; AutoSave(); }
		}

		/// <summary>
		/// Built from Globals.MillisecondsPerSecond with a factor of 1.
		/// </summary>
		float _VortexTimeLimit = 1f * Globals.MillisecondsPerSecond;
		[System.ComponentModel.Description("Time in Milliseconds the vortex grenade is active before exploding")]
		public float VortexTimeLimit
		{
			get { return _VortexTimeLimit; }
			set { _VortexTimeLimit = value; AutoSave(); }
		}

		float _VortexStrength = 3f;
		[System.ComponentModel.Description("The amount of pull the vortex exerts on those caught in it")]
		public float VortexStrength
		{
			get { return _VortexStrength; }
			set { _VortexStrength = value; AutoSave(); }
		}
		/// <summary>
		/// Unlike VortexTimeLimit, this default is a bare 3 with no MillisecondsPerSecond factor.
		/// Check how it is read before scaling it.
		/// </summary>
		float _GrenadeDetTime = 3f;
		[System.ComponentModel.Description("The length in milliseconds that the grenade explosion lasts")]
		public float GrenadeDetTime
		{
			get { return _GrenadeDetTime; }
			set { _GrenadeDetTime = value; AutoSave(); }
		}

		float _GrenadeDetPower = 3f;
		[System.ComponentModel.Description("The amount of damage a basic grenade does")]
		public float GrenadeDetPower
		{
			get { return _GrenadeDetPower; }
			set { _GrenadeDetPower = value; AutoSave(); }
		}

		float _GrenadeDetRadius = 3f;
		[System.ComponentModel.Description("The radius of a basic grenade explosion")]
		public float GrenadeDetRadius
		{
			get { return _GrenadeDetRadius; }
			set { _GrenadeDetRadius = value; AutoSave(); }
		}

		/// <summary>
		/// Separate from GrenadeDetRadius, though both default to 3. Changing one leaves the other
		/// unchanged.
		/// </summary>
		float _GrenadeDetRadiusHE = 3f;
		[System.ComponentModel.Description("The radius of a HE grenade explosion")]
		public float GrenadeDetRadiusHE
		{
			get { return _GrenadeDetRadiusHE; }
			set { _GrenadeDetRadiusHE = value; AutoSave(); }
		}

		/// <summary>
		/// Defaults to 500, the same as ShieldBurstRadius, which is far larger than the grenade
		/// radii of 3 above.
		/// </summary>
		float _VortexRadius = 500f;
		[System.ComponentModel.Description("The radius of the Vortex to pull from")]
		public float VortexRadius
		{
			get { return _VortexRadius; }
			set { _VortexRadius = value; AutoSave(); }
		}

		//Weapon Mods
		int _LaserContacts = 1;
		/// <summary>
		/// An integer count starting at 1, unlike the float modifiers that follow.
		/// </summary>
		[System.ComponentModel.Description("LaserContacts")]
		public int LaserContacts
		{
			get { return _LaserContacts; }
			set { _LaserContacts = value; AutoSave(); }
		}

		/// <summary>
		/// Recoil, ammo and spread modifiers start at 0, while the rocket and blaster ones below
		/// start at 1. A 0 leaves a value unchanged when added and a 1 leaves it unchanged when
		/// multiplied. Which of these each consumer applies is decided outside this class.
		/// </summary>
		float _RecoilReduction = 0f;
		[System.ComponentModel.Description("Recoil Reduction")]
		public float RecoilReduction
		{
			get { return _RecoilReduction; }
			set { _RecoilReduction = value; AutoSave(); }
		}

		float _AmmoConsumption = 0f;
		[System.ComponentModel.Description("Ammo Comsuption")]
		public float AmmoConsumption
		{
			get { return _AmmoConsumption; }
			set { _AmmoConsumption = value; AutoSave(); }
		}

		float _SpreadReduction = 0f;
		[System.ComponentModel.Description("Spread Reduction")]
		public float SpreadReduction
		{
			get { return _SpreadReduction; }
			set { _SpreadReduction = value; AutoSave(); }
		}

		/// <summary>
		/// Several fields from here on share the "Spread Reduction" description text. The property
		/// names tell them apart in a property grid.
		/// </summary>
		float _RocketSpeed = 1f;
		[System.ComponentModel.Description("Spread Reduction")]
		public float RocketSpeed
		{
			get { return _RocketSpeed; }
			set { _RocketSpeed = value; AutoSave(); }
		}

		float _RocketRadius = 1f;
		[System.ComponentModel.Description("Spread Reduction")]
		public float RocketRadius
		{
			get { return _RocketRadius; }
			set { _RocketRadius = value; AutoSave(); }
		}

		float _BlasterChargeReduction = 1f;
		[System.ComponentModel.Description("Spread Reduction")]
		public float BlasterChargeReduction
		{
			get { return _BlasterChargeReduction; }
			set { _BlasterChargeReduction = value; AutoSave(); }
		}

		float _BlasterDamageBoost = 1f;
		[System.ComponentModel.Description("Spread Reduction")]
		public float BlasterDamageBoost
		{
			get { return _BlasterDamageBoost; }
			set { _BlasterDamageBoost = value; AutoSave(); }
		}

		float _LaserWidthModifier = 1f;
		[System.ComponentModel.Description("Exapnds the beam width")]
		public float LaserWidthModifier
		{
			get { return _LaserWidthModifier; }
			set { _LaserWidthModifier = value; AutoSave(); }
		}

		/// <summary>
		/// Lightning and shotgun bonuses start at 0. ShotgunBonusPellets is a float even though it
		/// counts pellets.
		/// </summary>
		float _LightningRangeBonus = 0f;
		[System.ComponentModel.Description("Exapnds the beam width")]
		public float LightningRangeBonus
		{
			get { return _LightningRangeBonus; }
			set { _LightningRangeBonus = value; AutoSave(); }
		}

		float _LightningFractureBonus = 0f;
		[System.ComponentModel.Description("Exapnds the beam width")]
		public float LightningFractureBonus
		{
			get { return _LightningFractureBonus; }
			set { _LightningFractureBonus = value; AutoSave(); }
		}

		float _ShotgunBonusPellets = 0f;
		[System.ComponentModel.Description("Exapnds the beam width")]
		public float ShotgunBonusPellets
		{
			get { return _ShotgunBonusPellets; }
			set { _ShotgunBonusPellets = value; AutoSave(); }
		}

		#endregion

		#region Particle Effects

		/// <summary>
		/// Particle effect names, stored as strings and saved like every other property.
		/// </summary>
		String _JumpParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that spawns when the player jumps")]
		public String JumpParticleEffect
		{
			get { return _JumpParticleEffect; }
			set { _JumpParticleEffect = value; AutoSave(); }
		}

		String _DashParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that spawns when the player dashes")]
		public String DashParticleEffect
		{
			get { return _DashParticleEffect; }
			set { _DashParticleEffect = value; AutoSave(); }
		}

		String _ShieldBreakParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that spawns when the players shield breaks")]
		public String ShieldBreakParticleEffect
		{
			get { return _ShieldBreakParticleEffect; }
			set { _ShieldBreakParticleEffect = value; AutoSave(); }
		}

		String _WallSlideParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that spawns when the player slides down a wall")]
		public String WallSlideParticleEffect
		{
			get { return _WallSlideParticleEffect; }
			set { _WallSlideParticleEffect = value; AutoSave(); }
		}

		/// <summary>
		/// Separate left and right entries for the cloak effect, each set independently.
		/// </summary>
		String _LeftCloakParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that spawns when the player activates the cloak")]
		public String LeftCloakParticleEffect
		{
			get { return _LeftCloakParticleEffect; }
			set { _LeftCloakParticleEffect = value; AutoSave(); }
		}

		String _RightCloakParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that spawns when the player activates the cloak")]
		public String RightCloakParticleEffect
		{
			get { return _RightCloakParticleEffect; }
			set { _RightCloakParticleEffect = value; AutoSave(); }
		}

		String _CompanionCoreParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that spawns when the player activates the compaion core")]
		public String CompanionCoreParticleEffect
		{
			get { return _CompanionCoreParticleEffect; }
			set { _CompanionCoreParticleEffect = value; AutoSave(); }
		}

		String _GrenadePrimeParticleEffect = "";
		[System.ComponentModel.Description("The Particle effect that indicates the charge level on the grenade throw")]
		public String GrenadePrimeParticleEffect
		{
			get { return _GrenadePrimeParticleEffect; }
			set { _GrenadePrimeParticleEffect = value; AutoSave(); }
		}
		#endregion

		#region Companion Prefabs
		/// <summary>
		/// The prefab and texture names in this region start as empty strings. Setting one saves
		/// the file immediately.
		/// </summary>
		String _CompanionCorePrefab = "";
		[System.ComponentModel.Description("The prefab for the base core when it spawns")]
		public String CompanionCorePrefab
		{
			get { return _CompanionCorePrefab; }
			set { _CompanionCorePrefab = value; AutoSave(); }
		}

		String _CompanionCoreTurretPrefab = "";
		[System.ComponentModel.Description("The prefab for the core turret when it spawns")]
		public String CompanionCoreTurretPrefab
		{
			get { return _CompanionCoreTurretPrefab; }
			set { _CompanionCoreTurretPrefab = value; AutoSave(); }
		}

		String _ParasiteCoreTexture = "";
		[System.ComponentModel.Description("The texture that the Parasite core uses")]
		public String ParasiteCoreTexture
		{
			get { return _ParasiteCoreTexture; }
			set { _ParasiteCoreTexture = value; AutoSave(); }
		}

		String _ParasiteCorePrefab = "";
		[System.ComponentModel.Description("The prefab that spawns when the parasite core attaches to an enemy")]
		public String ParasiteCorePrefab
		{
			get { return _ParasiteCorePrefab; }
			set { _ParasiteCorePrefab = value; AutoSave(); }
		}

		String _JumpJetsPrefab = "";
		[System.ComponentModel.Description("The prefab that spawns when the parasite core attaches to an enemy")]
		public String JumpJetsPrefab
		{
			get { return _JumpJetsPrefab; }
			set { _JumpJetsPrefab = value; AutoSave(); }
		}

		String _DeathParticlesPrefab = "";
		[System.ComponentModel.Description("The prefab that spawns when the parasite core attaches to an enemy")]
		public String DeathParticlesPrefab
		{
			get { return _DeathParticlesPrefab; }
			set { _DeathParticlesPrefab = value; AutoSave(); }
		}

		/// <summary>
		/// Has no Description attribute, so a property grid shows no help text for it. Its setter
		/// still saves like the others.
		/// </summary>
		float _ConfuseDrainRate = 0.02f;
		public float ConfuseDrainRate
		{
			get { return _ConfuseDrainRate; }
			set { _ConfuseDrainRate = value; AutoSave(); }
		}

		#endregion

		#region Sound FX

		//Players
		String _RunningSoundFX = "";
		/// <summary>
		/// The player sound entries follow the same three-slot pattern as the earlier Sound Effects
		/// region: base name, then 1 and 2.
		/// </summary>
		[System.ComponentModel.Description("The sound effect played while the player is running")]
		public String RunningSoundFX
		{
			get { return _RunningSoundFX; }
			set { _RunningSoundFX = value; AutoSave(); }
		}

		String _RunningSoundFX1 = "";
		[System.ComponentModel.Description("The sound effect played while the player is running")]
		public String RunningSoundFX1
		{
			get { return _RunningSoundFX1; }
			set { _RunningSoundFX1 = value; AutoSave(); }
		}

		String _RunningSoundFX2 = "";
		[System.ComponentModel.Description("The sound effect played while the player is running")]
		public String RunningSoundFX2
		{
			get { return _RunningSoundFX2; }
			set { _RunningSoundFX2 = value; AutoSave(); }
		}

		String _WalkingSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while the player is walking")]
		public String WalkingSoundFX
		{
			get { return _WalkingSoundFX; }
			set { _WalkingSoundFX = value; AutoSave(); }
		}


		String _WalkingSoundFX1 = "";
		[System.ComponentModel.Description("The sound effect played while the player is walking")]
		public String WalkingSoundFX1
		{
			get { return _WalkingSoundFX1; }
			set { _WalkingSoundFX1 = value; AutoSave(); }
		}


		String _WalkingSoundFX2 = "";
		[System.ComponentModel.Description("The sound effect played while the player is walking")]
		public String WalkingSoundFX2
		{
			get { return _WalkingSoundFX2; }
			set { _WalkingSoundFX2 = value; AutoSave(); }
		}

		/// <summary>
		/// One activate slot, then three deflect and three break slots follow.
		/// </summary>
		String _ShieldActivateSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while the player is shield activate")]
		public String ShieldActivateSoundFX
		{
			get { return _ShieldActivateSoundFX; }
			set { _ShieldActivateSoundFX = value; AutoSave(); }
		}

		String _ShieldDeflectSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while the player is shield activate")]
		public String ShieldDeflectSoundFX
		{
			get { return _ShieldDeflectSoundFX; }
			set { _ShieldDeflectSoundFX = value; AutoSave(); }
		}

		String _ShieldDeflectSoundFX1 = "";
		[System.ComponentModel.Description("The sound effect played while the player is shield activate")]
		public String ShieldDeflectSoundFX1
		{
			get { return _ShieldDeflectSoundFX1; }
			set { _ShieldDeflectSoundFX1 = value; AutoSave(); }
		}

		String _ShieldDeflectSoundFX2 = "";
		[System.ComponentModel.Description("The sound effect played while the player is shield activate")]
		public String ShieldDeflectSoundFX2
		{
			get { return _ShieldDeflectSoundFX2; }
			set { _ShieldDeflectSoundFX2 = value; AutoSave(); }
		}

		String _ShieldBreakSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while the player is shield activate")]
		public String ShieldBreakSoundFX
		{
			get { return _ShieldBreakSoundFX; }
			set { _ShieldBreakSoundFX = value; AutoSave(); }
		}

		String _ShieldBreakSoundFX1 = "";
		[System.ComponentModel.Description("The sound effect played while the player is shield activate")]
		public String ShieldBreakSoundFX1
		{
			get { return _ShieldBreakSoundFX1; }
			set { _ShieldBreakSoundFX1 = value; AutoSave(); }
		}

		String _ShieldBreakSoundFX2 = "";
		[System.ComponentModel.Description("The sound effect played while the player is shield activate")]
		public String ShieldBreakSoundFX2
		{
			get { return _ShieldBreakSoundFX2; }
			set { _ShieldBreakSoundFX2 = value; AutoSave(); }
		}

		//UI
		String _MessageDisplaySoundFX = "";
		/// <summary>
		/// The UI sound entries from here on mostly share one description text. Only the property
		/// names distinguish them.
		/// </summary>
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String MessageDisplaySoundFX
		{
			get { return _MessageDisplaySoundFX; }
			set { _MessageDisplaySoundFX = value; AutoSave(); }
		}

		String _UITabSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UITabSoundFX
		{
			get { return _UITabSoundFX; }
			set { _UITabSoundFX = value; AutoSave(); }
		}

		String _UIItemSelectSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIItemSelectSoundFX
		{
			get { return _UIItemSelectSoundFX; }
			set { _UIItemSelectSoundFX = value; AutoSave(); }
		}

		String _UIItemConfirmSoundFX = "";
		/// <summary>
		/// The public names UIIteConfirmSoundFX and UIIteRejectSoundFX differ from their fields
		/// _UIItemConfirmSoundFX and _UIItemRejectSoundFX. Outside code has to use the property
		/// names.
		/// </summary>
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIIteConfirmSoundFX
		{
			get { return _UIItemConfirmSoundFX; }
			set { _UIItemConfirmSoundFX = value; AutoSave(); }
		}

		String _UIItemRejectSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIIteRejectSoundFX
		{
			get { return _UIItemRejectSoundFX; }
			set { _UIItemRejectSoundFX = value; AutoSave(); }
		}

		String _UIHackingActiveSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingActiveSoundFX
		{
			get { return _UIHackingActiveSoundFX; }
			set { _UIHackingActiveSoundFX = value; AutoSave(); }
		}

		String _UIHackingSuccessSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingSuccessSoundFX
		{
			get { return _UIHackingSuccessSoundFX; }
			set { _UIHackingSuccessSoundFX = value; AutoSave(); }
		}

		String _UIHackingFailureSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingFailureSoundFX
		{
			get { return _UIHackingFailureSoundFX; }
			set { _UIHackingFailureSoundFX = value; AutoSave(); }
		}

		String _UIHackingOpenSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingOpenSoundFX
		{
			get { return _UIHackingOpenSoundFX; }
			set { _UIHackingOpenSoundFX = value; AutoSave(); }
		}

		String _UIHackingCancelSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingCancelSoundFX
		{
			get { return _UIHackingCancelSoundFX; }
			set { _UIHackingCancelSoundFX = value; AutoSave(); }
		}

		String _UIHackingStartSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingStartSoundFX
		{
			get { return _UIHackingStartSoundFX; }
			set { _UIHackingStartSoundFX = value; AutoSave(); }
		}

		String _UIHackingSelectSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingSelectSoundFX
		{
			get { return _UIHackingSelectSoundFX; }
			set { _UIHackingSelectSoundFX = value; AutoSave(); }
		}

		String _UIHackingConfirmSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIHackingConfirmSoundFX
		{
			get { return _UIHackingConfirmSoundFX; }
			set { _UIHackingConfirmSoundFX = value; AutoSave(); }
		}

		String _UIMapMovementSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String UIMapMovementSoundFX
		{
			get { return _UIMapMovementSoundFX; }
			set { _UIMapMovementSoundFX = value; AutoSave(); }
		}

		//Abilities/Actions

		String _JumpJetsFX = "";
		/// <summary>
		/// The ability and action entries mix sound names with texture names, such as
		/// JumpJetsLeftTextureFX. All are plain strings with the same store-then-save setter.
		/// </summary>
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String JumpJetsFX
		{
			get { return _JumpJetsFX; }
			set { _JumpJetsFX = value; AutoSave(); }
		}

		String _JumpJetsStartFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String JumpJetsStartFX
		{
			get { return _JumpJetsStartFX; }
			set { _JumpJetsStartFX = value; AutoSave(); }
		}

		String _JumpJetsStopFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String JumpJetsStopFX
		{
			get { return _JumpJetsStopFX; }
			set { _JumpJetsStopFX = value; AutoSave(); }
		}

		String _JumpJetsLeftTextureFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String JumpJetsLeftTextureFX
		{
			get { return _JumpJetsLeftTextureFX; }
			set { _JumpJetsLeftTextureFX = value; AutoSave(); }
		}

		String _JumpJetsRightTextureFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String JumpJetsRightTextureFX
		{
			get { return _JumpJetsRightTextureFX; }
			set { _JumpJetsRightTextureFX = value; AutoSave(); }
		}


		String _DashFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String DashFX
		{
			get { return _DashFX; }
			set { _DashFX = value; AutoSave(); }
		}


		String _DashFX1 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String DashFX1
		{
			get { return _DashFX1; }
			set { _DashFX1 = value; AutoSave(); }
		}


		String _DashFX2 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String DashFX2
		{
			get { return _DashFX2; }
			set { _DashFX2 = value; AutoSave(); }
		}

		String _StealthFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String StealthFX
		{
			get { return _StealthFX; }
			set { _StealthFX = value; AutoSave(); }
		}

		String _StealthFX1 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String StealthFX1
		{
			get { return _StealthFX1; }
			set { _StealthFX1 = value; AutoSave(); }
		}

		String _StealthFX2 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String StealthFX2
		{
			get { return _StealthFX2; }
			set { _StealthFX2 = value; AutoSave(); }
		}

		/// <summary>
		/// Three deploy slots, each described separately as FX 1 to FX 3 even though the names run
		/// from no suffix to 2.
		/// </summary>
		String _CompanionCoreDeployFX = "";
		[System.ComponentModel.Description("The sound effect played when the companion core is deployed FX 1")]
		public String CompanionCoreDeployFX
		{
			get { return _CompanionCoreDeployFX; }
			set { _CompanionCoreDeployFX = value; AutoSave(); }
		}

		String _CompanionCoreDeployFX1 = "";
		[System.ComponentModel.Description("The sound effect played when the companion core is deployed FX 2")]
		public String CompanionCoreDeployFX1
		{
			get { return _CompanionCoreDeployFX1; }
			set { _CompanionCoreDeployFX1 = value; AutoSave(); }
		}

		String _CompanionCoreDeployFX2 = "";
		[System.ComponentModel.Description("The sound effect played when the companion core is deployed FX 3")]
		public String CompanionCoreDeployFX2
		{
			get { return _CompanionCoreDeployFX2; }
			set { _CompanionCoreDeployFX2 = value; AutoSave(); }
		}

		String _ParasiteCoreDeployFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String ParasiteCoreDeployFX
		{
			get { return _ParasiteCoreDeployFX; }
			set { _ParasiteCoreDeployFX = value; AutoSave(); }
		}

		String _ParasiteCoreActiveFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String ParasiteCoreActiveFX
		{
			get { return _ParasiteCoreActiveFX; }
			set { _ParasiteCoreActiveFX = value; AutoSave(); }
		}
		String _ParasiteCoreDeathFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String ParasiteCoreDeathFX
		{
			get { return _ParasiteCoreDeathFX; }
			set { _ParasiteCoreDeathFX = value; AutoSave(); }
		}
		String _ReduceToNanoFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String ReduceToNanoFX
		{
			get { return _ReduceToNanoFX; }
			set { _ReduceToNanoFX = value; AutoSave(); }
		}

		String _FabricateFromNanoFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String FabricateFromNanoFX
		{
			get { return _FabricateFromNanoFX; }
			set { _FabricateFromNanoFX = value; AutoSave(); }
		}

		String _DeathSoundFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String DeathSoundFX
		{
			get { return _DeathSoundFX; }
			set { _DeathSoundFX = value; AutoSave(); }
		}


		String _DeathSoundFX1 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String DeathSoundFX1
		{
			get { return _DeathSoundFX1; }
			set { _DeathSoundFX1 = value; AutoSave(); }
		}


		String _DeathSoundFX2 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String DeathSoundFX2
		{
			get { return _DeathSoundFX2; }
			set { _DeathSoundFX2 = value; AutoSave(); }
		}

		String _GrenadeThrowFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeThrowFX
		{
			get { return _GrenadeThrowFX; }
			set { _GrenadeThrowFX = value; AutoSave(); }
		}

		String _GrenadeThrowFX1 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeThrowFX1
		{
			get { return _GrenadeThrowFX1; }
			set { _GrenadeThrowFX1 = value; AutoSave(); }
		}

		String _GrenadeThrowFX2 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeThrowFX2
		{
			get { return _GrenadeThrowFX2; }
			set { _GrenadeThrowFX2 = value; AutoSave(); }
		}

		String _GrenadeExplodeFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeExplodeFX
		{
			get { return _GrenadeExplodeFX; }
			set { _GrenadeExplodeFX = value; AutoSave(); }
		}

		String _GrenadeExplodeFX1 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeExplodeFX1
		{
			get { return _GrenadeExplodeFX1; }
			set { _GrenadeExplodeFX1 = value; AutoSave(); }
		}

		String _GrenadeExplodeFX2 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeExplodeFX2
		{
			get { return _GrenadeExplodeFX2; }
			set { _GrenadeExplodeFX2 = value; AutoSave(); }
		}

		String _GrenadeBounceFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeBounceFX
		{
			get { return _GrenadeBounceFX; }
			set { _GrenadeBounceFX = value; AutoSave(); }
		}

		String _GrenadeBounceFX1 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeBounceFX1
		{
			get { return _GrenadeBounceFX1; }
			set { _GrenadeBounceFX1 = value; AutoSave(); }
		}

		String _GrenadeBounceFX2 = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeBounceFX2
		{
			get { return _GrenadeBounceFX2; }
			set { _GrenadeBounceFX2 = value; AutoSave(); }
		}

		String _GrenadeVortexFX = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeVortexFX
		{
			get { return _GrenadeVortexFX; }
			set { _GrenadeVortexFX = value; AutoSave(); }
		}

		/// <summary>
		/// Sits among the sound entries but is stored and saved the same way as every other string
		/// here.
		/// </summary>
		String _GrenadeVortexParticle = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String GrenadeVortexParticle
		{
			get { return _GrenadeVortexParticle; }
			set { _GrenadeVortexParticle = value; AutoSave(); }
		}

		String _LowHealthAlert = "";
		[System.ComponentModel.Description("The sound effect played while a message is being typed out")]
		public String LowHealthAlert
		{
			get { return _LowHealthAlert; }
			set { _LowHealthAlert = value; AutoSave(); }
		}

		String _UISliderFX = "";
		[System.ComponentModel.Description("The sound effect played while moving a slider")]
		public String UISliderFX
		{
			get { return _UISliderFX; }
			set { _UISliderFX = value; AutoSave(); }
		}

		/// <summary>
		/// The property is UIOpenMenu while its field is _UIMenuOpen. Only the property name is
		/// visible outside the class.
		/// </summary>
		String _UIMenuOpen = "";
		[System.ComponentModel.Description("The sound effect played while opening a menu")]
		public String UIOpenMenu
		{
			get { return _UIMenuOpen; }
			set { _UIMenuOpen = value; AutoSave(); }
		}

		String _UICloseMenu = "";
		[System.ComponentModel.Description("The sound effect played while closing a menu")]
		public String UICloseMenu
		{
			get { return _UICloseMenu; }
			set { _UICloseMenu = value; AutoSave(); }
		}

		String _DoorOpenFX = "";
		[System.ComponentModel.Description("The sound effect played when opening a door")]
		public String DoorOpenFX
		{
			get { return _DoorOpenFX; }
			set { _DoorOpenFX = value; AutoSave(); }
		}

		/// <summary>
		/// The last stored setting. Like the others, it is written with the whole object whenever
		/// any setter calls AutoSave.
		/// </summary>
		String _UIHUDUpgradeScroll = "";
		[System.ComponentModel.Description("The sound effect played when scrolling to different upgrade type")]
		public String UIHUDUpgradeScroll
		{
			get { return _UIHUDUpgradeScroll; }
			set { _UIHUDUpgradeScroll = value; AutoSave(); }
		}
		#endregion

        #endregion


        /// <summary>
        /// Gate checked first in AutoSave. Only Load clears it, and only for the length of one
        /// Deserialize call, so outside loading every AutoSave call with a folder writes the file.
        /// </summary>
        private Boolean _EnableAutoSave = true;
	}
}
