/*
 * Draws the in-game heads-up display: aiming reticle with reload ticker, health and shield bars,
 * pack and ammo counts, grenade count and mod icons, the active-skill icon with its cooldown, a
 * compass, a navigation arrow and timed text popups. Update runs once per frame. It eases the
 * displayed health and shield toward the player's real values, drives the low-health flash, ages
 * the popups and the compass timer, picks the compass texture and recomputes the nav arrow angle.
 * Draw then reads that state through separate draw methods, called in a fixed order, each of which
 * begins and ends its own SpriteBatch. Popups wait in two queues filled by AddItemPopup,
 * ShowSaveMessage and ShowQuestMessage, and only the head of each queue is shown and aged.
 */
using System;
using System.Collections.Generic;
using Wellalor.State;
using Wellalor.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Wellalor.Game.Database;

namespace Wellalor.Interface
{
	public class UIHUDOverlay : IUserInterface
	{
		/// <summary>
		/// Owning play state, read for scene flags, the pause screen and dialog opacity.
		/// </summary>
		private CPlayState				_PlayState;
		private Texture2D				_GrenadeIcon;
		private Texture2D				_GrenadeTypeIcon;
		/// <summary>
		/// Panel anchors: layout offsets are written in panel pixels, and an anchor is subtracted
		/// from them so a position becomes relative to its panel's reference point. CenterLeft and
		/// CenterRight are given the same values, (195, 180).
		/// </summary>
		Vector2							Center;
		Vector2							CenterLeft;
		Vector2							CenterRight;



		private List<Color>				_GrenadeModColorList		= new List<Color>();
		/// <summary>
		/// Displayed health, eased toward the real value in Update; _HealthPercent is this value
		/// over the health maximum and sets how much of the bar is shown.
		/// </summary>
		private float					_Health						= 0;
		private float					_HealthPercent				= 0;
		/// <summary>
		/// Displayed shield value and its fraction, eased the same way; the source depends on which
		/// shield model the controller uses.
		/// </summary>
		private float					_Armor						= 0;
		private float					_ArmorPercent				= 0;
		private float					_Flash						= 0;
		private float					_GlowScale					= 0;
		private string					_LastActiveSkill			= "";
		private Texture2D				ActiveSkillTexture;
		private Vector2 _ItemPopUpPos = new Vector2(-200, 250);
		private Texture2D _ItemPopUpWindow;
		private float SkillBubbleYPos = 0;
        

		#region UIHUDOverlay Camera Element Data

		// Display Flags
		public bool HideReticle
		{
			get { return _HideReticle; }
			set { _HideReticle = value; }
		}
		private const bool _DisplayMultiplePopUps = true;
		public bool HideHud
		{
			get { return _HideHUD; }
			set { _HideHUD = value; }
		}

		// Quest Item Popup
		private class ItemPickUpPopup
		{
			/// <summary>
			/// Screen position where the popup box is drawn; it is fixed when the popup is created.
			/// </summary>
			public Vector2					Position;
			public string 					ItemText;
			/// <summary>
			/// Seconds left for this popup; it only counts down while the popup is at the head of
			/// its queue.
			/// </summary>
			public double					TimeToDisplay;
			public bool						MarkedForRemoval			= false;
			/// <summary>
			/// Starts at 1 and drops by 2 per second once less than one second remains, so it
			/// reaches 0 about half a second before the popup is removed.
			/// </summary>
			public float					Opcaity                     = 1f;
        }

		/// <summary>
		/// Lifetime of every popup in seconds.
		/// </summary>
		private const float _TimeToDisplayPopUp = 2.0f;

		/// <summary>
		/// FIFO queues of popups for item pickups and for save/quest messages; only index 0 of each
		/// is aged and drawn, so later entries wait their turn.
		/// </summary>
		List<ItemPickUpPopup> _ItemPopUpList = new List<ItemPickUpPopup>();
		List<ItemPickUpPopup> _MessageList = new List<ItemPickUpPopup>();
        

		#endregion

		#region UIHUDOverlay Camera HUD Element Data

		// Health Data
		Color							_HealthBarColor				= MathHelper.ARGBToColor(0xFF00FFFF);
		Color							_ArmorBarColor				= MathHelper.ARGBToColor(0xFF00C4C4);
		Color							_ArmorBarBrokeColor			= MathHelper.ARGBToColor(0x00FF3B3B);

		/// <summary>
		/// Low-health flash state. A cooldown phase of _HealthLowFlashCooldownTimerStart seconds
		/// alternates with a pulse phase, in which the timer runs from 3 down to 0 at 3 units per
		/// second (one second). Opacity is sin(timer × 2π) during the pulse, so each pulse has
		/// three full sine cycles.
		/// </summary>
		float							_HealthLowFlashTimer;
		float							_HealthLowFlashTimerStart	= 3;
		float							_HealthLowFlashTimerSpeed	= 3;
		float							_HealthLowFlashCooldownTimer;
		float 							_HealthLowFlashCooldownTimerStart = 2;
		float							_HealthLowFlashOpacity		= 0;
		/// <summary>
		/// Drives the one-off red burst when health first falls low: set to 1 on the crossing, then
		/// decays at 1.5 per second, so it lasts about 0.67 s.
		/// </summary>
		float							_HealthLowInitialTimer		= 0;
		/// <summary>
		/// Starts in the cooldown phase, so the first pulse comes after the cooldown timer expires.
		/// </summary>
		bool							_HealthLowFlashCoolingDown	= true;
		private bool					_HealthLowFlashEnabled		= true;

		/// <summary>
		/// One HUD piece: Position is an offset in unscaled panel pixels relative to a panel
		/// anchor. For bars, BarX + BarWidth × fraction gives the source-rectangle width to crop.
		/// </summary>
		private class CElement
		{
			public Vector2 Position;
			public Texture2D Texture;
			public float BarX;
			public float BarWidth;
		}

		CElement				_HUD;
		CElement				_BarLabels;
		CElement				_HealthBar;
		CElement				_ArmorBar;
		CElement				_GrenadeBubble;
		CElement				_HUDLeft;
		CElement				_HUDRight;
		Vector2					_SkillBubblePos;
		Vector2					_SkillLightPos;

		Texture2D				_HealthBarGlow;
		Texture2D				_ArmorBarGlow;
		Texture2D				_StunGTex;
		Texture2D				_HEGTex;
		Texture2D				_ProxGTex;
		Texture2D				_ClusterGTex;
		Texture2D				_VortexGTex;
		Texture2D				_SkillLight;
		Texture2D				_BlankSkillTex;
		Texture2D				_CloakTex;
		Texture2D				_CompanionTex;
		Texture2D				_DashTex;
		Texture2D				_CCloudTex;


		/// <summary>
		/// The centre-screen compass popup lasts 4 seconds and fades during its second half.
		/// </summary>
		double					_CompassTimerStart				= 4;
		double					_CompassTimer					= 0;
		float					_CompassOpacity					= 0;
		Texture2D				_CompassLargeTexture;
		Texture2D				_CompassEastTex;
		Texture2D				_CompassNorthTex;

		Texture2D				_CompassN;
		Texture2D				_CompassS;
		Texture2D				_CompassE;
		Texture2D				_CompassW;
		/// <summary>
		/// Small compass face, chosen each frame by UpdateCompassDir from the level direction and
		/// the facing.
		/// </summary>
		Texture2D				_CompassTexture;

		Texture2D				_PingArrow;
		Texture2D				_NavArrow;
		Texture2D				_HealthPackIcon;
		Texture2D				_ShieldPackIcon;
		/// <summary>
		/// Multiplies the panel backgrounds and pack icons. It also replaces the fade value in
		/// Update whenever it differs from 1.
		/// </summary>
		float					_HUDOpacity					= 0.5f;

		Texture2D				_TargetReticle;
		Texture2D				_TickerNotch;

		/// <summary>
		/// Recomputed in every Update from the scene flags; Draw can force it true until the next
		/// Update.
		/// </summary>
		bool							_HideHUD				= false;
        #endregion

        #region UIHUDOverlay Camera Connstructor / Deconstructor

        public UIHUDOverlay(CPlayState PlayState)
		{
			// Loads every texture up front and fixes the element offsets, so the draw methods only
			// do arithmetic on these fields.
			_PlayState					= PlayState;
			
			//HUD Overlay Textures


            _GrenadeIcon = Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_grenade_bubble");
            _GrenadeTypeIcon = Globals.ResourceManager.LoadTexture2D("Icons/GrenadeType");


			// Reference points of the centre, left and right panels in unscaled texture pixels.
			Center.X = (484);
			Center.Y = (180);

			CenterLeft.X = (195);
            CenterLeft.Y = (180);

			CenterRight.X = (195);
			CenterRight.Y = (180);


			_HUD = new CElement();
			// The background's offset is the negated anchor. With Scale 0.5 and BottomCenter (0,
			// -310), the centre panel's top-left lands at (-242, -400).
			_HUD.Position				= new Vector2(0, 0) - Center;
			_HUD.Texture				= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/Hud_int_center_02_bg");

			_HUDLeft = new CElement();
			_HUDLeft.Position			= new Vector2(0, 0) - CenterLeft;
			_HUDLeft.Texture			= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/Hud_int_left_01");

			_HUDRight = new CElement();
			_HUDRight.Position			= new Vector2(0, 0) - CenterRight;
			_HUDRight.Texture			= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/Hud_int_right_01");

			_BarLabels = new CElement();
			_BarLabels.Position			= new Vector2(0, 0) - Center;
			_BarLabels.Texture			= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/Hud_int_center_02_bar");

			// Health Bar
			_HealthBar = new CElement();
			// The health bar sits at (150, 75) inside the centre panel. That is (-334, -105)
			// relative to the anchor, drawn at (-167, -362.5) at half scale. 676 is the source
			// width shown at 100% health.
			_HealthBar.Position			= new Vector2(150, 75) - Center;
			_HealthBar.Texture			= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/hud_bar_health_new");
			_HealthBar.BarX				= 0;
			_HealthBar.BarWidth			= 676;

			_HealthBarGlow				= Globals.ResourceManager.LoadTexture2D("Interface/HUDHealthBarGlow");

			// Armor Bar
			_ArmorBar = new CElement();
			// The shield bar sits above the health bar and fills up to 705 source pixels at full
			// shield.
			_ArmorBar.Position			= new Vector2(135, 55) - Center;
			_ArmorBar.Texture			= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/hud_bar_shield_new");
			_ArmorBar.BarX				= 0;
			_ArmorBar.BarWidth			= 705;

			_ArmorBarGlow				= Globals.ResourceManager.LoadTexture2D("Interface/HUDArmorBarGlow");

			// Grenade Bubble
			_GrenadeBubble = new CElement();
			// The grenade bubble is placed relative to the left panel's anchor.
			_GrenadeBubble.Position		= new Vector2(98, 80) - CenterLeft;
			_GrenadeBubble.Texture		= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_grenade_bubble");

			// The skill bubble is placed relative to the right panel's anchor, and both skill
			// positions are drawn with the right panel's screen centre.
			_SkillBubblePos				= new Vector2(158, 80) - CenterRight;
			_SkillLightPos				= new Vector2(266, 68) - CenterLeft;
            
			_TargetReticle					= Globals.ResourceManager.LoadTexture2D("Interface/HUDTargetReticle");
			_TickerNotch					= Globals.ResourceManager.LoadTexture2D("Interface/HUDTickerNotch");



			_ItemPopUpWindow				= Globals.ResourceManager.LoadTexture2D("Interface/DialogFrame");
			_HEGTex							= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_grenade_hiexp_bubble");
			_ClusterGTex					= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_grenade_cluster_bubble");
			_StunGTex						= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_grenade_stun_bubble");
			_ProxGTex						= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_grenade_proximity_bubble");
			_VortexGTex						= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_grenade_vortex_bubble");
			_BlankSkillTex					= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_upgrade_bubble_blank");
			_CloakTex						= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_upgrade_bubble_cloak");
			_CompanionTex					= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_upgrade_bubble_companion");
            _DashTex						= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_upgrade_bubble_dash");
            _CCloudTex						= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_upgrade_bubble_mindhack");
            _SkillLight						= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/icon_skill_light");


			_CompassEastTex					= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/compass_EW_small");
            _CompassNorthTex				= Globals.ResourceManager.LoadTexture2D("Interface/NewHUD/compass_NS_small");
			_CompassN						= Globals.ResourceManager.LoadTexture2D("Interface/compass_2_n");
			_CompassS						= Globals.ResourceManager.LoadTexture2D("Interface/compass_2_s");
			_CompassE						= Globals.ResourceManager.LoadTexture2D("Interface/compass_2_e");
			_CompassW						= Globals.ResourceManager.LoadTexture2D("Interface/compass_2_w");
			// The compass starts on the north face until UpdateCompassDir chooses one.
			_CompassTexture					= _CompassN;
			_PingArrow						= Globals.ResourceManager.LoadTexture2D("Interface/DoorArrowBackward");
			_NavArrow						= Globals.ResourceManager.LoadTexture2D("Interface/Rotary_Compass_StationaryArrow");
			_HealthPackIcon					= Globals.ResourceManager.LoadTexture2D("Interface/HUD_health_pack_icon");
			_ShieldPackIcon					= Globals.ResourceManager.LoadTexture2D("Interface/HUD_shield_pack_icon");
            // The nav arrow is drawn at this fixed point; UpdateArrowRotation aims it from the
            // world location under this point toward _NavTargetLocation.
            _NavArrowPosition               = new Vector2(0, -200);
			_NavTargetLocation				= Vector2.Zero;
        }

        #endregion

        #region UIHUDOverlay Camera Start

        /// <summary>
        /// Resets the displayed values so the bars grow in from empty as Update eases them toward
        /// the real values.
        /// </summary>
        public void Start()
		{

			// Zero out HUD elements
			_Health = 0;
			_HealthPercent = 0;

			_Armor = 0;
			_ArmorPercent = 0;

			// Clearing the flag means that a player starting below 25% health is seen as crossing
			// the threshold on the first Update, which triggers the initial red burst.
			_HealthLowFlashEnabled = false;
			_Flash = 0;

			_GlowScale = 0;

            _PlayState.HudOverlay.HideReticle = false;
        }

		#endregion

		double _NavArrowAngle = 0;

		bool _HideReticle = false;

		#region UIHUDOverlay Camera Update

		public override void Update()
		{ 
			// Hides the HUD during videos, in scenes flagged to hide it, and in the credits room.
			if( _PlayState.Scene.PlayingVideo || _PlayState.Scene.HideWellalorAndHUD || _PlayState.Scene.CreditsRoom)
				_HideHUD = true;
			else
				_HideHUD = false;


            GameTime gameTime = Globals.TimeManager;

            double Elapsed = gameTime.ElapsedGameTime.TotalSeconds;

            // Update Display Elements
            UpdateItemPopup(Elapsed);
			// Popups and the compass are aged before drawing, so a popup removed this frame is not
			// drawn.
			UpdateCompassDisplay(Elapsed);

			UpdateCompassDir();


			// Moves _Opacity toward 0 when Globals.HideHud is set and toward 1 otherwise, at 2 per
			// second, so a full fade takes half a second. Saturate bounds the result.
			_Opacity = MathHelper.Saturate(_Opacity + (float)gameTime.ElapsedGameTime.TotalSeconds * 2 * (Globals.HideHud ? -1 : 1));

			// Whenever _HUDOpacity is not 1, the faded value is replaced by it, so the fade only
			// applies at full HUD opacity.
			if( _HUDOpacity != 1 )
				_Opacity = _HUDOpacity;

			// Health & Shield
			_Health = MathHelper.Traverse(_Health, Globals.PlayerState.Health, (float)gameTime.ElapsedGameTime.TotalSeconds * 50);
			_HealthPercent = _Health / Globals.PlayerState.GetStat(EStat.HealthMax).Value;

			// Two shield models: a timing-based shield is read from ArmorIntegrity over its
			// maximum, otherwise the controller's ShieldHealth is read over the ShieldStrength
			// stat.
			if( Globals.PlayerControllerBehavior.TimingBasedShield )
			{
				_Armor = MathHelper.Traverse(_Armor, Globals.PlayerState.ArmorIntegrity, (float)gameTime.ElapsedGameTime.TotalSeconds * 50);
				_ArmorPercent = _Armor / Globals.PlayerState.GetStat(EStat.ArmorIntegrityMax).Value;
			}
			else
			{
				_Armor = MathHelper.Traverse(_Armor, Globals.PlayerControllerBehavior.ShieldHealth, (float)gameTime.ElapsedGameTime.TotalSeconds * 50);
				_ArmorPercent = _Armor / Globals.PlayerState.GetStat(EStat.ShieldStrength).Value;
			}


            // Not used
            _Flash = (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10));
			
			// The burst timer decays every frame whether health is low or not.
			_HealthLowInitialTimer = MathHelper.Saturate(_HealthLowInitialTimer - (float)gameTime.ElapsedGameTime.TotalSeconds*1.5f);

			// The previous flag is kept so the code can detect the frame on which health crosses
			// the threshold in either direction.
			bool LastHealthLow = _HealthLowFlashEnabled;
			
			// Uses the real health, not the eased value. For example, 24 of a 100 maximum gives
			// 0.24, which is under 0.25, so the flash turns on.
			_HealthLowFlashEnabled = Globals.PlayerState.Health/Globals.PlayerState.GetStat(EStat.HealthMax).Value < 0.25f? true:false;
			
			if (_HealthLowFlashEnabled)
			{
				if(LastHealthLow != _HealthLowFlashEnabled)
				{
					// Entering low health starts the red burst at full size.
					_HealthLowInitialTimer = 1;
				}
				
				// Cooldown phase: when the timer drops below zero, switch to pulsing and reload
				// the pulse timer with 3.
				if (_HealthLowFlashCoolingDown)
				{
					_HealthLowFlashCooldownTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

					if (_HealthLowFlashCooldownTimer < 0)
					{
						_HealthLowFlashCoolingDown = false;
						_HealthLowFlashTimer = _HealthLowFlashTimerStart;
					}

				}
				else
				{
					// Pulse phase: the timer falls 3 per second. At timer 2.875 the opacity is
					// sin(5.75π) ≈ -0.71; negative values draw no glow.
					_HealthLowFlashTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds * _HealthLowFlashTimerSpeed;
					_HealthLowFlashOpacity = (float)Math.Sin(_HealthLowFlashTimer * MathHelper.Pi * 2);
					// When the pulse ends, return to cooldown for 2 seconds with the glow off.
					if (_HealthLowFlashTimer < 0)
					{
						_HealthLowFlashCoolingDown = true;
						_HealthLowFlashCooldownTimer = _HealthLowFlashCooldownTimerStart;
						_HealthLowFlashOpacity = 0;
					}
				}
			}
			else
			{
				if (LastHealthLow != _HealthLowFlashEnabled)
				{
					// On recovering, the glow is set to 1 and then fades at 1 per second, giving a
					// short white fade-out.
					_HealthLowFlashOpacity = 1;
				}
				// Both timers are reset here. The next low spell then pulses at once: from
				// cooldown, the zero timer expires on the first frame; from the pulse phase, the
				// pulse restarts at 3.
				_HealthLowFlashCooldownTimer = 0;
				_HealthLowFlashTimer = _HealthLowFlashTimerStart;
				_HealthLowFlashOpacity = MathHelper.Saturate(_HealthLowFlashOpacity - (float)gameTime.ElapsedGameTime.TotalSeconds);
			}

			// The arrow angle is computed last, from the camera as it stands this frame.
			UpdateArrowRotation();

		}

		#endregion

		public void DrawPlayerReticle(SpriteBatch SpriteBatch)
		{
			// The reticle is skipped if the HUD is hidden, the reticle flag is set, the player
			// configuration hides it, or HUD drawing is off globally.
			if (_HideHUD || HideReticle || Globals.Configuration.HideReticule == true || !Globals.DrawHud)
				return;

			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			// HUD Aiming
			Vector2 ReticlePosition = _PlayState.Scene.Camera.TransformPointFromWorldToScreen(Globals.PlayerControllerBehavior.AimLocation);

			// Target ticker position
			double Reload = 0;

			Color tickerColor = Color.White;

			// LightningGun and LaserBeam leave Reload at 0, so no ticker notches are drawn for
			// them.
			if ( Globals.PlayerControllerBehavior.EquippedWeapon != null && Globals.PlayerControllerBehavior.EquippedWeapon.WeaponEntry.ID != "LightningGun" && Globals.PlayerControllerBehavior.EquippedWeapon.WeaponEntry.ID != "LaserBeam" )
				Reload = Globals.PlayerControllerBehavior.EquippedWeapon.GetReloadPercent();

			// The Blaster replaces the reload value with its own, and the ticker turns red while
			// it cannot fire.
			if (
				Globals.PlayerControllerBehavior.EquippedWeapon != null &&
				Globals.PlayerControllerBehavior.EquippedWeapon.WeaponEntry.ID == "Blaster")
			{
				Reload = Globals.PlayerControllerBehavior.EquippedWeapon.GetBlasterReload();
				if (!Globals.PlayerControllerBehavior.BlasterCanFire)
					tickerColor = Color.Red;
			}

			// Thirty notches make a full circle. Each notch is rotated by I × 2π about its
			// bottom-centre origin so the notches fan around the reticle; a reload of 0.5 draws
			// about 15 notches, half a ring.
			float IncrementAmount = 1f / 30.0f;
			Vector2 Origin = new Vector2(_TickerNotch.Width * 0.5f, _TickerNotch.Height);
			for (float I = 0; I < Reload; I += IncrementAmount)
				SpriteBatch.Draw(_TickerNotch, ReticlePosition, null, tickerColor, I * MathHelper.Pi * 2.0f, Origin, 1.0f, SpriteEffects.None, 0.0f);

			// Target reticle
			ReticlePosition.X -= _TargetReticle.Width * 0.5f;
			ReticlePosition.Y -= _TargetReticle.Height * 0.5f;
			SpriteBatch.Draw(_TargetReticle, ReticlePosition, Color.White);

			SpriteBatch.End();
		}

		public void DrawPlayerHealthBar(SpriteBatch SpriteBatch)
		{
			if (_HideHUD || !Globals.DrawHud)
				return;
			

			// Skips all drawing once the HUD has fully faded out.
			if (_Opacity == 0)
				return;

			// Everything in this method is drawn at half size, with positions computed as offset ×
			// Scale + a panel's screen anchor.
			float Scale = 0.5f;

			Color BaseColor;
			Color IconColor = Color.White;
			Vector2 BottomCenter = new Vector2(0, -310);

			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			
			// HUD Background
			{
				Rectangle SourceRect = new Rectangle();
				SourceRect.X = 0;
				SourceRect.Y = 0;
				SourceRect.Width = _HUD.Texture.Width;
				SourceRect.Height = _HUD.Texture.Height;

				Rectangle DestRect = new Rectangle();
				DestRect.X = (int)(_HUD.Position.X * Scale + BottomCenter.X);
				DestRect.Y = (int)(_HUD.Position.Y * Scale + BottomCenter.Y);
				DestRect.Width = (int)(SourceRect.Width * Scale);
				DestRect.Height = (int)(SourceRect.Height * Scale);

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _HUD.Texture, DestRect, SourceRect, Color.White * _HUDOpacity);

				// The health-pack count sits near the bottom-left of the centre panel, with the
				// number 20 pixels right of and 10 above the icon.
				Vector2 CountPosition = new Vector2(DestRect.X + 60, DestRect.Y + DestRect.Height - 30);
				DestRect.X -= (int)(_HUD.BarWidth / 2);

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _HealthPackIcon, CountPosition, Color.White * _HUDOpacity);
				CountPosition.X += 20;
				CountPosition.Y -= 10;
				Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, Globals.PlayerState.GetItemCount("HealthPack").ToString(), CountPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

				// The shield-pack count is placed 100 pixels in from the panel's right edge.
				CountPosition = new Vector2(DestRect.X + DestRect.Width - 100, DestRect.Y + DestRect.Height - 30);
				DestRect.X -= (int)(_HUD.BarWidth / 2);

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _ShieldPackIcon, CountPosition, Color.White * _HUDOpacity);
				CountPosition.X += 20;
				CountPosition.Y -= 10;

				Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, Globals.PlayerState.GetItemCount("ShieldPack").ToString(), CountPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			}

			// HUD Bar Left Side Background
			Vector2 HUDLeftCenter = new Vector2(-640, -310);
			{
				Rectangle SourceRect = new Rectangle();
				SourceRect.X = 0;
				SourceRect.Y = 0;
				SourceRect.Width = _HUDLeft.Texture.Width;
				SourceRect.Height = _HUDLeft.Texture.Height;

				Rectangle DestRect = new Rectangle();
				// The left panel's screen anchor is (-640, -310). With CenterLeft (195, 180), its
				// top-left is at (-737, -400).
				DestRect.X = (int)(_HUDLeft.Position.X * Scale + HUDLeftCenter.X);
				DestRect.Y = (int)(_HUDLeft.Position.Y * Scale + HUDLeftCenter.Y);
				DestRect.Width = (int)(SourceRect.Width * Scale);
				DestRect.Height = (int)(SourceRect.Height * Scale);
				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _HUDLeft.Texture, DestRect, SourceRect, Color.White * _HUDOpacity);
			}

			// HUD Bar Right Side Background
			Vector2 HUDRightCenter = new Vector2(640, -310);
			{
				Rectangle SourceRect = new Rectangle();
				SourceRect.X = 0;
				SourceRect.Y = 0;
				SourceRect.Width = _HUDRight.Texture.Width;
				SourceRect.Height = _HUDRight.Texture.Height;

				Rectangle DestRect = new Rectangle();
				DestRect.X = (int)(_HUDRight.Position.X * Scale + HUDRightCenter.X);
				DestRect.Y = (int)(_HUDRight.Position.Y * Scale + HUDRightCenter.Y);
				DestRect.Width = (int)(SourceRect.Width * Scale);
				DestRect.Height = (int)(SourceRect.Height * Scale);
				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _HUDRight.Texture, DestRect, SourceRect, Color.White * _HUDOpacity);
			}


			// Weapon and Ammo
			BaseColor = Color.Multiply(Color.Cyan, 0.75f * _Opacity);
			if (Globals.PlayerControllerBehavior.EquippedWeapon != null)
			{
				// (410, 120) in the centre panel becomes (-74, -60) relative to the anchor, drawn
				// at (-37, -340).
				Vector2 CinematicPos = new Vector2( 410, 120) - Center;

				Vector2 WeaponPos;
				WeaponPos.X = ((int)CinematicPos.X * Scale) + BottomCenter.X;
				WeaponPos.Y = ((int)CinematicPos.Y * Scale) + BottomCenter.Y;


				Texture2D WeaponTex = Globals.PlayerControllerBehavior.EquippedWeapon.HUDTexture;
				if (WeaponTex != null)
				{
					Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, WeaponTex, WeaponPos, null, BaseColor, 0, Vector2.Zero, 0.2f, SpriteEffects.None, 0);

					// The Blaster shows "--" instead of a count; other weapons show two digits, so
					// 7 ammo reads "07".
					if (Globals.PlayerControllerBehavior.EquippedWeapon.WeaponEntry.ID != "Blaster")
					{
						Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, Globals.PlayerControllerBehavior.EquippedWeapon.GetCurrentAmmoCount().ToString("00"), WeaponPos + new Vector2(40, 10), BaseColor, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
					}
					else
					{
						Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, "--", WeaponPos + new Vector2(40, 0), BaseColor, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
					}
				}
			}

			if (
				Globals.PlayerControllerBehavior.EquippedWeapon != null &&
				Globals.PlayerControllerBehavior.EquippedWeapon.GetCurrentAmmoCount() == 0)
			{
				// "Out Of Ammo" is hidden while the pause screen is up.
				if (!_PlayState.PauseScreen.Showing)
				{
					string ZeroText = "Out Of Ammo";
					Vector2 TextSize = Globals.FontBoldOutline.MeasureString(ZeroText) * Scale;
					// Only the width is kept, so subtracting half of it centres the text
					// horizontally without moving it vertically.
					TextSize = new Vector2(TextSize.X, 0);

					Vector2 ZeroPos = ((new Vector2(_HUD.Texture.Width / 2, _HUD.Texture.Height) - Center) * Scale) + BottomCenter - (TextSize / 2);
					ZeroPos.Y += 250;

					Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, ZeroText, ZeroPos, Color.White, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
				}
			}


			// Health bar chip effect on low health

			Color HealthColor = Color.White * _Opacity;
			if (_HealthLowFlashEnabled)
			{
				// The tint runs from red at flash opacity 0 to white at 1 and is used while health
				// is low.
				HealthColor = Color.Lerp(Color.Red, Color.White, _HealthLowFlashOpacity) * _Opacity;
			}


			// HP Bar
			if( _HealthPercent > 0 )
			{
				Rectangle SourceRect = new Rectangle();
				SourceRect.X = 0;
				SourceRect.Y = 0;
				// The bar is cropped rather than scaled, so it keeps its texture. At 50% health,
				// 338 source pixels are drawn 169 pixels wide.
				SourceRect.Width = (int)(_HealthBar.BarX + _HealthBar.BarWidth * _HealthPercent);
				SourceRect.Height = _HealthBar.Texture.Height;

				Rectangle DestRect = new Rectangle();
				DestRect.X = (int)(_HealthBar.Position.X * Scale + BottomCenter.X);
				DestRect.Y = (int)(_HealthBar.Position.Y * Scale + BottomCenter.Y);
				DestRect.Width = (int)(SourceRect.Width * Scale);
				DestRect.Height = (int)(SourceRect.Height * Scale);

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch,
								_HealthBar.Texture, 
								DestRect, 
								SourceRect, 
								(_HealthLowFlashEnabled ? HealthColor * 0.75f : _HealthBarColor * 0.75f) * _Opacity);

			}
			
			// The shield bar crops to 705 × fraction and turns to the broken colour while the
			// controller reports the shield as broken.
			if( _ArmorPercent > 0 )
			{
				// Armor Bar
				Rectangle SourceRect = new Rectangle();
				SourceRect.X = 0;
				SourceRect.Y = 0;
				SourceRect.Width = (int)(_ArmorBar.BarX + _ArmorBar.BarWidth * _ArmorPercent);
				SourceRect.Height = _ArmorBar.Texture.Height;

				Rectangle DestRect = new Rectangle();
				DestRect.X = (int)(_ArmorBar.Position.X * Scale + BottomCenter.X);
				DestRect.Y = (int)(_ArmorBar.Position.Y * Scale + BottomCenter.Y);
				DestRect.Width = (int)(SourceRect.Width * Scale);
				DestRect.Height = (int)(SourceRect.Height * Scale);

				if (Globals.PlayerControllerBehavior != null && Globals.PlayerControllerBehavior.ShieldBroken)
				{
					Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _ArmorBar.Texture, DestRect, SourceRect, _ArmorBarBrokeColor * 0.75f * _Opacity);
				}
				else
				{
					Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _ArmorBar.Texture, DestRect, SourceRect, _ArmorBarColor * 0.75f * _Opacity);
				}
			}

			// Grenades
			if (_GrenadeIcon != null)
			{
				Vector2 GrenadeBubblePos = new Vector2((int)(_GrenadeBubble.Position.X * Scale + HUDLeftCenter.X), (int)(_GrenadeBubble.Position.Y * Scale + HUDLeftCenter.Y));

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _GrenadeBubble.Texture, GrenadeBubblePos, null, Color.Cyan, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);

				int CurrentGrenadeCount = Globals.PlayerControllerBehavior.GetCurrentGrenades();

				// Two-digit counts start nearer the left edge (3.5 rather than 10 pixels after
				// scaling), so the wider text stays roughly centred in the bubble.
				if (CurrentGrenadeCount >= 10)
					GrenadeBubblePos += new Vector2(7 * Scale, 140 * Scale);
				else
					GrenadeBubblePos += new Vector2(20 * Scale, 140 * Scale);

				// Shows current grenades over active mods + 1; with three active mods and 2
				// grenades it reads "2/4".
				Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, Globals.PlayerControllerBehavior.GetCurrentGrenades().ToString() + "/" + (Globals.PlayerState.GetNumberOfActiveGrenadeMods() + 1).ToString(), GrenadeBubblePos, BaseColor, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
			}

			// Grenade Mod Icons
			float Opacity = 0.1f; 
			int CurrentGrenadeModColor = 0;
			// Each unlocked mod has a fixed spot around the grenade bubble. An ID not listed keeps
			// the high-explosive texture at offset zero, which is the left panel's anchor.
			foreach (CPlayerState.CGrenadeModUnlock GMod in Globals.PlayerState.GrenadeModUnlockList)
			{
				Texture2D CurrentGrenadeTex = _HEGTex;
				Vector2 IconOffset = Vector2.Zero;
				if (GMod.GrenadeModID == "HEGrenade")
				{
					CurrentGrenadeTex = _HEGTex;
					IconOffset = new Vector2(169 + CurrentGrenadeModColor, 35) - CenterLeft;
				}
				else if (GMod.GrenadeModID == "StunGrenade")
				{
					CurrentGrenadeTex = _StunGTex;
					IconOffset = new Vector2(114 + CurrentGrenadeModColor, 30) - CenterLeft;
				}
				else if (GMod.GrenadeModID == "ClusterGrenade")
				{
					CurrentGrenadeTex = _ClusterGTex;
					IconOffset = new Vector2(63 + CurrentGrenadeModColor, 60) - CenterLeft;	
				}

				else if (GMod.GrenadeModID == "ProxGrenade")
				{
					CurrentGrenadeTex = _ProxGTex;
					IconOffset = new Vector2(43 + CurrentGrenadeModColor, 114) - CenterLeft;
				}

				else if (GMod.GrenadeModID == "VortexGrenade")
				{
					CurrentGrenadeTex = _VortexGTex;
					IconOffset = new Vector2(58 + CurrentGrenadeModColor, 170) - CenterLeft;
				}

				// Enabled mods are drawn at full opacity and disabled ones at half.
				if (GMod.Enabled)
					Opacity = 1.0f;
				else
					Opacity = 0.5f;


				Vector2 GrenadeIconPos = new Vector2((int)(IconOffset.X * Scale + HUDLeftCenter.X), (int)(IconOffset.Y * Scale + HUDLeftCenter.Y));
				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, CurrentGrenadeTex, GrenadeIconPos, null, Color.White * Opacity, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
			}

			string CurrentActiveSkill = Globals.PlayerControllerBehavior.ActiveSkillID;

			Vector2 SkillPos = _SkillBubblePos;
			Vector2 SkillIconCenter = new Vector2( SkillPos.X * Scale + HUDRightCenter.X, SkillPos.Y * Scale + HUDRightCenter.Y);

			// "NA" means no active skill. A skill found in the database maps to its icon or to the
			// blank one; a skill that is not found keeps the previous frame's texture.
			if (CurrentActiveSkill != "NA")
			{
				CSkillEntry Skill = Globals.SkillDatabase.FindSkillEntry(CurrentActiveSkill);
				if (Skill != null)
				{
					if (Skill.ID == "Dash1")
						ActiveSkillTexture = _DashTex;
					else if (Skill.ID == "Stealth1")
						ActiveSkillTexture = _CloakTex;
					else if ( Skill.ID == "ParasiteCore")
						ActiveSkillTexture = _CCloudTex;
					else if (Skill.ID == "CompanionCore")
						ActiveSkillTexture = _CompanionTex;
					else
						ActiveSkillTexture = _BlankSkillTex;
				}
			}
			else
			{
				ActiveSkillTexture = _BlankSkillTex;
			}

			SkillIconCenter.Y += ActiveSkillTexture.Height / 2 ;
			
			// The origin stays at the full-height bottom, so a shortened source rectangle shows
			// only the top of the icon in the same place. The icon is revealed from the top down
			// as the cooldown runs out.
			Vector2 CooldownOrigin = new Vector2(0, ActiveSkillTexture.Height);
			Rectangle CooldownRect = ActiveSkillTexture.Bounds;

			// Set Skill icon to cooldown 
			float CooldownTime = Globals.PlayerControllerBehavior.GetCooldown(CurrentActiveSkill);
			if (CooldownTime > 0)
			{
				// Skills without a listed stat divide by 1000. For example, Dash with
				// BoostCooldown 5 and 2 seconds left gives an overlay of 0.4 and a height of 60%.
				float MaxCoolDown = 1000;
				if (CurrentActiveSkill == "Stealth1")
					MaxCoolDown = Globals.PlayerState.GetStat(EStat.CloakCooldownTime).Value;
				else if (CurrentActiveSkill == "Dash1")
					MaxCoolDown = Globals.PlayerState.GetStat(EStat.BoostCooldown).Value;
				else if ( CurrentActiveSkill == "ParasiteCore")
					MaxCoolDown = Globals.PlayerState.GetStat(EStat.CCloudCooldownTime).Value;
				else if (CurrentActiveSkill == "CompanionCore")
					MaxCoolDown = Globals.PlayerState.GetStat(EStat.CBurstCooldownTime).Value;

				float CooldownPercent = 1.0f;
				float OverlayMultiplier = 0;
 
				if (CurrentActiveSkill != "NA")
				{
					OverlayMultiplier = CooldownTime / MaxCoolDown;
					CooldownPercent = 1.0f - OverlayMultiplier;
				}

				if (CooldownPercent != 1.0f)
				{
					CooldownRect.Height = (int)(ActiveSkillTexture.Height * CooldownPercent);
				}
			}





			if (ActiveSkillTexture != null)
				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, ActiveSkillTexture, SkillIconCenter, CooldownRect, Color.Cyan, 0, CooldownOrigin, Scale, SpriteEffects.None, 0);


			{
				// The skill light is bright only when a skill is equipped and its cooldown has
				// reached zero; otherwise it stays at half opacity.
				float LightOpacity = 0.50f;
				if (Globals.PlayerControllerBehavior.GetCooldown(CurrentActiveSkill) <= 0
					&& CurrentActiveSkill != "NA")
					{
					LightOpacity = 1f;
				}

				SkillPos = _SkillLightPos;
				SkillIconCenter = new Vector2( SkillPos.X * Scale + HUDRightCenter.X, SkillPos.Y * Scale + HUDRightCenter.Y);

				if (_SkillLight != null)
					Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _SkillLight, SkillIconCenter, null, Color.White * LightOpacity, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
			}

			// The alpha-blended batch must end before an additive batch can begin; the glows below
			// add light on top of the bar.
			SpriteBatch.End();

			// Health bar chip overlay

			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

			

			//Oscillating chip effect while health is low

			if(_HealthLowFlashOpacity>0)
			{
				Rectangle SourceRect = new Rectangle();
				SourceRect.X = 0;
				SourceRect.Y = 0;
				SourceRect.Width = _HealthBar.Texture.Width;
				SourceRect.Height = _HealthBar.Texture.Height;

				Rectangle DestRect = new Rectangle();
				DestRect.X = (int)(_HealthBar.Position.X * Scale + BottomCenter.X);
				DestRect.Y = (int)(_HealthBar.Position.Y * Scale + BottomCenter.Y);
				DestRect.Width = (int)(_HealthBar.Texture.Width * Scale);
				DestRect.Height = (int)(_HealthBar.Texture.Height * Scale);
				
				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _HealthBarGlow, DestRect, SourceRect, HealthColor * _HealthLowFlashOpacity*0.75f);
			}

			
			//Chip effect when health first drops low

			if(_HealthLowInitialTimer>0)
			{
				// The burst grows the rectangle by 200 × timer × Scale on every side: 100 pixels
				// at timer 1, shrinking to nothing as the timer decays.
				float ChipGlowSpread = 200;

				Rectangle SourceRect = new Rectangle();
				SourceRect.X = 0;
				SourceRect.Y = 0;
				SourceRect.Width = _HealthBar.Texture.Width;
				SourceRect.Height = _HealthBar.Texture.Height;

				Rectangle DestRect = new Rectangle();
				DestRect.X = (int)(_HealthBar.Position.X * Scale - ChipGlowSpread * _HealthLowInitialTimer  * Scale + BottomCenter.X);
				DestRect.Y = (int)(_HealthBar.Position.Y * Scale - ChipGlowSpread * _HealthLowInitialTimer  * Scale + BottomCenter.Y);
				DestRect.Width = (int)(_HealthBar.Texture.Width * Scale + ChipGlowSpread * _HealthLowInitialTimer * 2 * Scale);
				DestRect.Height = (int)(_HealthBar.Texture.Height * Scale + ChipGlowSpread * _HealthLowInitialTimer * 2 * Scale);
				

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _HealthBarGlow, DestRect, SourceRect, Color.Red * _HealthLowInitialTimer * 0.75f *_Opacity);
			}

			SpriteBatch.End();
		}


		Vector2 _NavTargetLocation;
		Vector2 _NavArrowPosition;

		public void DrawNavArrow(SpriteBatch SpriteBatch)
		{
			if (_HideHUD || !Globals.DrawHud)
				return;

			// NAV - Display
			if ((Globals.PlayerControllerBehavior.IsPinging || Globals.Configuration.NavModeAlwaysOn) &&
				Globals.PlayerState.AssignedObjectiveNum >= 0 &&
				Globals.PlayerState.QuestObjectiveList.Count > 0 &&
				Globals.PlayerState.QuestObjectiveList.Count > Globals.PlayerState.AssignedObjectiveNum)
            {
                if (Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum] == null || Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker == null)
                    return;

				// Draw normal lines
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

				float Opacity = 1.0f;

				float PingTimer = Globals.PlayerControllerBehavior.PingTimer;
				float PingDuration = Globals.PlayerControllerBehavior.PingDuration;

				// Visualize turn on
				if (Globals.PlayerControllerBehavior.PingTimer < (Globals.PlayerControllerBehavior.PingDuration / 2f))
				{
					// Fades in as PingTimer goes from 0 to half of PingDuration; a timer at a
					// quarter of the duration gives opacity 0.5.
					Opacity = (float)(PingTimer / PingDuration) * 2.0f;
				}


				Vector2 Origin = new Vector2( _NavArrow.Width / 2, _NavArrow.Height / 2);
				// Rotation is the Atan2 angle from UpdateArrowRotation plus a quarter turn,
				// pivoting on the texture centre.
				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _NavArrow, _NavArrowPosition, null, Color.White * Opacity, (float)(_NavArrowAngle + Math.PI / 2), Origin, 0.75f, SpriteEffects.None, 1.0f);


				SpriteBatch.End();
			}
		}

		public void DrawCompassPopup(SpriteBatch SpriteBatch)
		{
			if (_HideHUD || !Globals.DrawHud)
				return;

			// _CompassLargeTexture is assigned only in StartCompassDisplay, which is also the only
			// place the timer is set above zero.
			if(_CompassTimer > 0)
			{
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

				Vector2 BottomCenterPos = new Vector2(0, -150);
				// The large compass is drawn unscaled, with its top-left at (-164, -270).
				Vector2 Pos = Vector2.Zero - new Vector2( 164, 120);

				{
					Rectangle destRect = new Rectangle();
					destRect.X = (int)(Pos.X + BottomCenterPos.X);
					destRect.Y = (int)(Pos.Y + BottomCenterPos.Y);
					destRect.Width = _CompassLargeTexture.Width;
					destRect.Height = _CompassLargeTexture.Height;
					Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _CompassLargeTexture, destRect, Color.White * _CompassOpacity);
				}

				SpriteBatch.End();
			}

		}


		public void DrawCompassHUD(SpriteBatch SpriteBatch)
		{
			if (_HideHUD || !Globals.DrawHud)
				return;
				
			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

			const float Scale = 0.75f;
			Vector2 BottomCenterPos = new Vector2(5, -280);

			Vector2 Pos;
			// The origin is the texture centre, so the small compass is centred on (5, -280) at
			// three-quarter size.
			Pos = new Vector2(_CompassTexture.Width / 2, _CompassTexture.Height/2);

			Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _CompassTexture, BottomCenterPos, new Rectangle(0, 0, _CompassTexture.Width, _CompassTexture.Height), Color.White, 0, Pos, Scale, SpriteEffects.None, 1.0f);
			
			SpriteBatch.End();

		}

		// Draws the current item popup and the current message popup.
		public void DrawItemPopUp(SpriteBatch SpriteBatch)
		{
			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

			float PopUpScale = 0.7f;

			// Draws the ItemPopUp tracker
			if (_ItemPopUpList.Count > 0 && _ItemPopUpList[0] != null)
			{
				// Refreshes the ItemPopUp field to the current head so it tracks what is on
				// screen.
				ItemPopUp = _ItemPopUpList[0];

				Vector2 PopUpPos = ItemPopUp.Position;
				Vector2 TextLength = Globals.FontBoldOutline.MeasureString(ItemPopUp.ItemText) * PopUpScale;

				// The frame pads the measured text by 25 pixels on the left, 50 in total width and
				// 25 in height; the text is then moved down 12.5 to sit in the middle of that
				// extra height.
				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _ItemPopUpWindow,
							new Rectangle((int)PopUpPos.X - 25, (int)PopUpPos.Y, (int)TextLength.X + 50, (int)TextLength.Y + 25), Color.White * ItemPopUp.Opcaity);

				PopUpPos.Y += 12.5f;

				Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, ItemPopUp.ItemText, PopUpPos, Color.White * ItemPopUp.Opcaity, 0, Vector2.Zero, PopUpScale, SpriteEffects.None, 0);
			}

			// Draws the MessagePopUp tracker
			if (_MessageList.Count > 0 && _MessageList[0] != null)
			{
				MessagePopUp = _MessageList[0];

				Vector2 PopUpPos = MessagePopUp.Position;
				Vector2 TextLength = Globals.FontBoldOutline.MeasureString(MessagePopUp.ItemText) * PopUpScale;

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _ItemPopUpWindow,
							new Rectangle((int)PopUpPos.X - 25, (int)PopUpPos.Y, (int)TextLength.X + 50, (int)TextLength.Y + 25), Color.White * MessagePopUp.Opcaity);

				PopUpPos.Y += 12.5f;

				Wellalor.Graphics.InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldOutline, MessagePopUp.ItemText, PopUpPos, Color.White * MessagePopUp.Opcaity, 0, Vector2.Zero, PopUpScale, SpriteEffects.None, 0);
			}

			SpriteBatch.End();
		}

		ItemPickUpPopup ItemPopUp;
		ItemPickUpPopup MessagePopUp;
		
		// Logic for the PickUpPopUps to fade over time.
		public void UpdateItemPopup(double Elapsed)
		{
			// Only the head counts down. Three pickups added in one frame therefore show one after
			// another over about six seconds.
			if (_ItemPopUpList.Count > 0 && _ItemPopUpList[0] != null)
			{
				ItemPickUpPopup GetItem = _ItemPopUpList[0];

				GetItem.TimeToDisplay -= Elapsed;

				// Removes the head when its time is up, which lets the next entry start on the
				// following frame.
				if (GetItem.TimeToDisplay <= 0)
				{
					_ItemPopUpList.Remove(GetItem);
				}
				else if (GetItem.TimeToDisplay < 1)
				{
					GetItem.Opcaity -= (float)Elapsed * 2;
				}
			}

			if (_MessageList.Count > 0 && _MessageList[0] != null )
			{
				ItemPickUpPopup GetItem = _MessageList[0];

				GetItem.TimeToDisplay -= Elapsed;

				if (GetItem.TimeToDisplay <= 0)
				{
					_MessageList.Remove(GetItem);
				}
				else if (GetItem.TimeToDisplay < 1)
				{
					GetItem.Opcaity -= (float)Elapsed * 2;
				}
			}
		}

		public bool CheckCompassDisplay()
		{
			return _CompassTimer > 0;
		}
		public void StartCompassDisplay()
		{
			// Only east and north levels are handled; other directions leave the previous large
			// texture in place.
			if(Globals.PlayerGameObject.Scene.LevelDirection == EDirection.East)
				_CompassLargeTexture = _CompassEastTex;
			else if (Globals.PlayerGameObject.Scene.LevelDirection == EDirection.North)
				_CompassLargeTexture = _CompassNorthTex;

			_CompassTimer = _CompassTimerStart;
			_CompassOpacity = 1;
		}


		public void UpdateCompassDir()
		{
			// Without a scene there is no level direction, so the current texture is kept.
			if (Globals.PlayerGameObject.Scene == null)
			{
				return;
			}

			else if (Globals.PlayerControllerBehavior.LeftFacing)
			{
				if (Globals.PlayerGameObject.Scene.LevelDirection == EDirection.East)
				{
					_CompassTexture = _CompassW;
				}
				else if (Globals.PlayerGameObject.Scene.LevelDirection == EDirection.North)
				{
					_CompassTexture = _CompassS;
				}
			}
			else
			{
				if (Globals.PlayerGameObject.Scene.LevelDirection == EDirection.East)
				{
					_CompassTexture = _CompassE;
				}
				else if (Globals.PlayerGameObject.Scene.LevelDirection == EDirection.North)
				{
					_CompassTexture = _CompassN;
				}
			}
		}

		// Logic for the Compass being in the center screen.
		public void UpdateCompassDisplay(double Elapsed)
		{
			// Over the 4-second life, fading starts once less than 2 seconds remain and runs at 2
			// per second, so opacity reaches 0 with about 1.5 seconds left.
			if(_CompassTimer > 0)
			{
				_CompassTimer -= Elapsed;
				if( _CompassTimer <= 0)
				{
					_CompassTimer = 0;
				}
				else if (_CompassTimer < (_CompassTimerStart / 2))
				{
					_CompassOpacity -= (float)Elapsed * 2;
				}
			}
			

		}


		// Adds the first of the pickups to the ItemPopUp
		public void AddItemPopup(string itemname)
		{
			// A text containing "FULL" is dropped if it matches the current head, so repeated
			// full-inventory notices do not stack; all other texts are queued.
			if( itemname.Contains("FULL") )
			{
				if ((_ItemPopUpList.Count > 0) && (_ItemPopUpList[0].ItemText == itemname))
				{
					return;
				}
			}

			Vector2 BottomLeftPos = new Vector2(-640, - 310);
			Vector2 Pos = Vector2.Zero - CenterLeft;

			// Anchors item popups over the left panel: X = -737.5 + half the panel width at full
			// size, Y = -380.
			Pos.X = (Pos.X * 0.5f + BottomLeftPos.X) + (_HUDLeft.Texture.Width * 0.5f);
			Pos.Y = (Pos.Y * 0.5f + BottomLeftPos.Y) + 20;

			ItemPickUpPopup Popup = new ItemPickUpPopup();
			Popup.ItemText = itemname;
			Popup.Position = Pos;
			Popup.TimeToDisplay = _TimeToDisplayPopUp;

			ItemPopUp = Popup;

			_ItemPopUpList.Add(Popup);
		}

		public void ShowSaveMessage(string message = "Progress Logged!")
		{
			Vector2 BottomLeftPos = new Vector2(640, -310);
			Vector2 Pos = Vector2.Zero - CenterRight;

			// Messages go on the right side: X = 442.5 - half the right panel width, Y = -380.
			Pos.X = (Pos.X * 0.5f + BottomLeftPos.X) - (_HUDRight.Texture.Width * 0.5f) - 100;
			Pos.Y = (Pos.Y * 0.5f + BottomLeftPos.Y) + 20;

			ItemPickUpPopup Popup = new ItemPickUpPopup();
			Popup.ItemText = message;
			Popup.Position = Pos;
			Popup.TimeToDisplay = _TimeToDisplayPopUp;

			MessagePopUp = Popup;
			_MessageList.Add(Popup);
		}

		public void ShowQuestMessage(string message = "Objective Completed!")
		{
			Vector2 BottomLeftPos = new Vector2(640, -310);
			Vector2 Pos = Vector2.Zero - CenterRight;

			// Uses the same placement as save messages and shares their queue, so quest and save
			// notices show one after the other.
			Pos.X = (Pos.X * 0.5f + BottomLeftPos.X) - (_HUDRight.Texture.Width * 0.5f) - 100;
			Pos.Y = (Pos.Y * 0.5f + BottomLeftPos.Y) + 20;

			ItemPickUpPopup Popup = new ItemPickUpPopup();
			Popup.ItemText = message;
			Popup.Position = Pos;
			Popup.TimeToDisplay = _TimeToDisplayPopUp;

			MessagePopUp = Popup;
			_MessageList.Add(Popup);
		}

		public void ResetClear()
		{
			ClearAllMessages();
		}

		// Removes all items from the FullItemPopUp
		public void ClearAllMessages()
		{
			_ItemPopUpList.Clear();
			_MessageList.Clear();
		}


		/// <summary>
		/// Maps the arrow's fixed screen point into world space and takes Atan2 toward the nav
		/// target, so a target directly along +X gives angle 0. If any check fails, the previous
		/// angle is kept.
		/// </summary>
		public void UpdateArrowRotation()
		{
			if ((Globals.PlayerControllerBehavior.IsPinging || Globals.Configuration.NavModeAlwaysOn) && Globals.PlayerGameObject.Scene != null)
			{
				if (Globals.PlayerState.AssignedObjectiveNum >= 0 &&
				Globals.PlayerState.QuestObjectiveList.Count > 0 &&
				Globals.PlayerState.QuestObjectiveList.Count > Globals.PlayerState.AssignedObjectiveNum)
				{
					if (Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum] == null || Globals.PlayerState.QuestObjectiveList[Globals.PlayerState.AssignedObjectiveNum].Marker == null)
						return;

                    Vector2 localPosition = Globals.PlayerGameObject.Scene.Camera.TransformPointFromScreenToWorld2(_NavArrowPosition);

                    float dx = _NavTargetLocation.X - localPosition.X;
                    float dy = _NavTargetLocation.Y - localPosition.Y;

                    _NavArrowAngle = Math.Atan2(dy, dx);
				}
				else
				{
					return;
				}
			}
		}

		/// <summary>
		/// The target is a world position compared against the world point under the arrow.
		/// </summary>
		public void SetNavTarget(Vector2 TargetLocation)
		{
			_NavTargetLocation = TargetLocation;
		}



		#region UIHUDOverlay Camera Draw

		public override void Draw(SpriteBatch SpriteBatch)
		{
			// A missing or empty room hides the HUD for this draw; the next Update recomputes the
			// flag from the scene.
			if(_PlayState.Scene.CurrentRoom == null || _PlayState.Scene.CurrentRoom == "")
				_HideHUD = true;




            // The reticle is drawn only while the character dialog is mostly transparent and the
            // game is not paused.
            if (_PlayState.CharacterDialog.Opacity < 0.5f && !_PlayState.PauseScreen.Showing)
            {
                DrawPlayerReticle(SpriteBatch);
            }


			// Later calls draw over earlier ones, so the popups, compass and nav arrow appear
			// above the bars.
			DrawPlayerHealthBar(SpriteBatch);
			DrawItemPopUp(SpriteBatch);
			DrawCompassPopup(SpriteBatch);
			DrawCompassHUD(SpriteBatch);
			DrawNavArrow(SpriteBatch);
		}

		#endregion
	}
}
