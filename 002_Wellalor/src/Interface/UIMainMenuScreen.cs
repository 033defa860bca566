/*
 * Runs the title and save-slot menu: a timed splash image, then a looping background video with a
 * pulsing prompt, then file-select, file-view and a delete-confirmation grid, plus buttons leading
 * to an embedded options panel and a credits room. Update reads input through
 * Globals.ControlManager and drives two screen fields: Draw renders _CurrentScreen, and Update
 * handles input for _NextScreen. A transition stores the screen being left in _CurrentScreen and
 * the target in _NextScreen, fades the shared opacity out, swaps the two once it reaches zero,
 * then fades back in. Each screen's Build method must run before its options are read, and a
 * nine-patch selector eases toward the padded rectangle of the chosen option. Leaving through Done
 * opens the chosen save slot and sets Globals.LoadGame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;


using Wellalor;
using Wellalor.Manager;
using Wellalor.Interface;
using Wellalor.Graphics;
using Wellalor.State;
using Wellalor.Game.Database;

namespace Wellalor.Interface
{
	class UIMainMenuScreen : IUserInterface
	{
		//Splash
		private bool _ShowSplashScreen = true;
		/// <summary>
		/// Both splash flags start true on every new instance, so the constructor arms the splash
		/// for each menu it creates.
		/// </summary>
		private bool _FirstLoad = true;
		private float _SplashTimer = 0;
		/// <summary>
		/// Splash length in milliseconds (2000). Update counts _SplashTimer down from this, and the
		/// image starts fading once less than half remains.
		/// </summary>
		private float _SplashTimerMax = 2 * 1000;
		/// <summary>
		/// Draw multiplies the splash colour by this. Update lowers it by one per second during the
		/// last 1000 ms, so it reaches about zero as the timer ends.
		/// </summary>
		private float _SplashOpacity = 1.0f;
		private Texture2D _SplashScreen;

        //Data
        private string _PressStart = "- press start -";
        /// <summary>
        /// Phase in radians of the "press start" pulse. It grows by 7 per second on the title
        /// screen and is reset whenever that screen is re-entered, so the prompt restarts from a
        /// known point.
        /// </summary>
        private float _PressStartCounter = 0;
        private float _PressStartOpacity = 0;
		private Texture2D _PixelTexture;
        /// <summary>
        /// Shared fade value, from 0 to 1, for the screen in _CurrentScreen. It falls at 10 per
        /// second while _NextScreen differs (0.1 s from fully shown) and rises at 5 per second once
        /// they match (0.2 s). Reaching 0 is what lets Update swap the screens.
        /// </summary>
        private float _CurrentScreenOpacity = 0;
		/// <summary>
		/// The screen Draw renders. During a transition it still holds the screen being left, so
		/// that screen fades out before the new one appears.
		/// </summary>
		private EScreen _CurrentScreen = EScreen.Main;
		/// <summary>
		/// The screen whose input Update handles. It differs from _CurrentScreen only during the
		/// fade-out of a transition.
		/// </summary>
		private EScreen _NextScreen = EScreen.Main;
		/// <summary>
		/// Anchor of the screen titles. Titles slide in from 500 units further left as their title
		/// opacity rises, and the save description on file view and delete is placed 60,60 from
		/// here.
		/// </summary>
		private Vector2 _TitleLocation = new Vector2(-600, -340);
		private Texture2D _MenuBackgroundTexture;
		private Texture2D _GenericFrameTexture;
		/// <summary>
		/// Nine-patch border sizes for the generic frame that the delete grid uses, passed along
		/// with that texture to DrawNinePatch.
		/// </summary>
		private Rectangle _GenericFrameTextureEdges = new Rectangle(30, 30, 30, 30);
        private double _TimeElapsed = 0;
        private Texture2D _LogoAnimation;
        private float _LogoAnimCounter = 0;
        /// <summary>
        /// Milliseconds per logo frame. With 15 frames, one cycle takes about a second (15 × 67 =
        /// 1005 ms).
        /// </summary>
        private float _LogoAnimLimit = 67;
        private int _CurrentLogoFrame = 0;
        private int _LogoColumns = 4;
        private int _LogoRows = 4;
        private int _LogoFrames = 15;
        private Texture2D _LoadingTexture;
        private Vector2 _LoadingTextPos = new Vector2(400, 300);
        private int _FrameSizeX;
        private int _FrameSizeY;

        /// <summary>
        /// Background clip and player, created on demand by LoadVideo after the splash ends.
        /// VideoTexture keeps the last frame fetched, and PlayingVideo marks that looped playback
        /// has been started, so Update starts it only once.
        /// </summary>
        private Video MyVideo;
        private VideoPlayer MyPlayer;
        private Texture2D VideoTexture;
        bool PlayingVideo = false;

		//Selector
		private Texture2D _SelectorTexture;
		/// <summary>
		/// Padded rectangle the selector is moving toward, written by SetSelectorAreaTarget.
		/// </summary>
		private Rectangle _SelectorAreaTarget;
		/// <summary>
		/// Float copy of the selector rectangle (X, Y, width, height stored in X, Y, Z, W), so
		/// easing can move by fractions of a pixel between frames. _SelectorArea is its rounded
		/// form, used for drawing.
		/// </summary>
		private Vector4 _SelectorAreaFloats;
		private Rectangle _SelectorArea;
		/// <summary>
		/// Nine-patch border size of the selector texture.
		/// </summary>
		private Rectangle _SelectorTextureEdges = new Rectangle(90, 90, 90, 90);

		/// <summary>
		/// Grows the option rectangle by 70 on every side, so the selector frame surrounds the
		/// option text instead of covering it. Example: a slot at (-100, -200, 500, 100) becomes
		/// (-170, -270, 640, 240).
		/// </summary>
		public void SetSelectorAreaTarget(Rectangle value)
		{
			const int PADDING = 70;
			_SelectorAreaTarget.X = value.X - PADDING;
			_SelectorAreaTarget.Y = value.Y - PADDING;
			_SelectorAreaTarget.Width = value.Width + PADDING * 2;
			_SelectorAreaTarget.Height = value.Height + PADDING * 2;
		}
		/// <summary>
		/// Moves the drawn selector 85% of the remaining distance toward its target on each call.
		/// For example, X at 0 heading for -170 goes to -144.5, then to about -166.1. It is frozen
		/// while a transition runs, so the frame stays on the old choice during the fade-out
		/// instead of sliding toward a screen not yet shown.
		/// </summary>
		public void UpdateSelectorArea()
		{
			if (_CurrentScreen != _NextScreen) return;

			const float RATE = 0.85f;

			_SelectorAreaFloats.X = MathHelper.Lerp(_SelectorAreaFloats.X, _SelectorAreaTarget.X, RATE);
			_SelectorAreaFloats.Y = MathHelper.Lerp(_SelectorAreaFloats.Y, _SelectorAreaTarget.Y, RATE);
			_SelectorAreaFloats.Z = MathHelper.Lerp(_SelectorAreaFloats.Z, _SelectorAreaTarget.Width, RATE);
			_SelectorAreaFloats.W = MathHelper.Lerp(_SelectorAreaFloats.W, _SelectorAreaTarget.Height, RATE);

			// Adding 0.5 before the integer cast rounds positive values to the nearest pixel; the
			// cast itself truncates toward zero.
			_SelectorArea.X = (int)(_SelectorAreaFloats.X + 0.5f);
			_SelectorArea.Y = (int)(_SelectorAreaFloats.Y + 0.5f);
			_SelectorArea.Width = (int)(_SelectorAreaFloats.Z + 0.5f);
			_SelectorArea.Height = (int)(_SelectorAreaFloats.W + 0.5f);
		}

		//File Select
		private Vector2 _FileSelect_ScrollOffset = Vector2.Zero;
		private float _FileSelect_TitleOpacity = 0;
		private int _FileSelect_SelectedIndex = 0;
		/// <summary>
		/// Slot row the list should scroll to, clamped to 0–6. The scroll offset eases toward 100
		/// units per row.
		/// </summary>
		private int _FileSelect_TopIndex = 0;
		private COption[] _FileSelect_Options;
		/// <summary>
		/// Builds one option per entry of the save-info array, stacked down from y = -200 in
		/// 100-unit rows, so index 2 sits at y = 0. A null entry is shown as "[empty]".
		/// Descriptions are read only here, so the list must be rebuilt after saves change.
		/// </summary>
		private void _FileSelect_BuildOptions()
		{
			int x = -100;
			int y = -200;
			int w = 500;
			int h = 100;

			_FileSelect_Options = new COption[Globals.SaveManager.SaveGameInfoArray.Length];

			for (int i = 0; i < _FileSelect_Options.Length; i++)
			{
				var info = Globals.SaveManager.SaveGameInfoArray[i];

				var option = new COption();
				option.Area = new Rectangle(x, y, w, h);
				y += h;

				option.Text = info != null ? info.Description : "[empty]";

				_FileSelect_Options[i] = option;
			}
		}

		//File View
		private float _FileView_TitleOpacity = 0;
		/// <summary>
		/// Index into _FileView_Options. Index 0 resumes or starts a game; index 1, present only
		/// for an occupied slot, deletes it.
		/// </summary>
		private int _FileView_SelectedIndex = 0;
		private COption[] _FileView_Options;
		/// <summary>
		/// Builds the actions for the slot picked on file select. An occupied slot gets Resume at
		/// index 0 and Delete at index 1; an empty slot gets only Start New Game at index 0. Update
		/// treats index 0 the same in both cases. Rows are 100 apart but 90 tall, leaving a 10-unit
		/// gap between frames.
		/// </summary>
		private void _FileView_BuildOptions()
		{
			int x = -100;
			int y = -100;
			int w = 500;
			int h = 100;

			if (Globals.SaveManager.SaveGameInfoArray[_FileSelect_SelectedIndex] != null)
			{
				_FileView_Options = new COption[2];

				var option = new COption();
				option.Area = new Rectangle(x, y, w, h - 10);
				y += h;
				option.Text = "Resume Game";
				_FileView_Options[0] = option;

				option = new COption();
				option.Area = new Rectangle(x, y, w, h - 10);
				y += h;
				option.Text = "Delete Game";
				_FileView_Options[1] = option;
			}
			else
			{
				_FileView_Options = new COption[1];

				var option = new COption();
				option.Area = new Rectangle(x, y, w, h - 10);
				y += h;
				option.Text = "Start New Game";
				_FileView_Options[0] = option;
			}
		}

		//File Delete
		private COption[] _FileDelete_Options;
		/// <summary>
		/// Outer frame around the delete grid, sized from the cell size: three 80-unit columns plus
		/// 30 wide, four 80-unit rows plus 40 high.
		/// </summary>
		private Rectangle _FileDelete_Frame;
		/// <summary>
		/// Small wobble offset, within -1..1 on each axis, applied to delete-screen text and
		/// recomputed in Draw from total game time.
		/// </summary>
		private Vector2 _FileDelete_Sway;
		/// <summary>
		/// Values 0–8 are grid cells and 9 is Cancel. Moving down from the bottom grid row gives 10
		/// or 11, which Update and Draw clamp to 9 while the stored value keeps the column for
		/// moving back up.
		/// </summary>
		private int _FileDelete_SelectedIndex = 0;
		/// <summary>
		/// Lays out a 3×3 grid of 80-unit cells (drawn 70 wide, leaving 10-unit gaps) starting at
		/// (100, -160), with a full-width Cancel button below as entry 9. Three random cells get
		/// the text "X". Only cells with text can be toggled, and the slot is deleted once all
		/// three are checked.
		/// </summary>
		private void _FileDelete_BuildOptions()
		{
			_FileDelete_Options = new COption[10];

			int x = 100;
			int y = -160;
			int w = 80;
			int h = 80;
			_FileDelete_Frame = new Rectangle(x - 20, y - 20, w * 3 + 30, h * 4 + 40);
			COption option;

			option = new COption();
			option.Area = new Rectangle(x, y, w - 10, h - 10);
			_FileDelete_Options[0] = option;

			option = new COption();
			option.Area = new Rectangle(x + w, y, w - 10, h - 10);
			_FileDelete_Options[1] = option;

			option = new COption();
			option.Area = new Rectangle(x + w * 2, y, w - 10, h - 10);
			_FileDelete_Options[2] = option;

			option = new COption();
			option.Area = new Rectangle(x, y + h, w - 10, h - 10);
			_FileDelete_Options[3] = option;

			option = new COption();
			option.Area = new Rectangle(x + w, y + h, w - 10, h - 10);
			_FileDelete_Options[4] = option;

			option = new COption();
			option.Area = new Rectangle(x + w * 2, y + h, w - 10, h - 10);
			_FileDelete_Options[5] = option;

			option = new COption();
			option.Area = new Rectangle(x, y + h * 2, w - 10, h - 10);
			_FileDelete_Options[6] = option;

			option = new COption();
			option.Area = new Rectangle(x + w, y + h * 2, w - 10, h - 10);
			_FileDelete_Options[7] = option;

			option = new COption();
			option.Area = new Rectangle(x + w * 2, y + h * 2, w - 10, h - 10);
			_FileDelete_Options[8] = option;

			option = new COption();
			option.Area = new Rectangle(x, y + h * 3 + 10, w * 3 - 10, h - 10);
			option.Text = "Cancel";
			_FileDelete_Options[9] = option;

			// Stepping by 13 mod 9 is the same as stepping by 4, and 4 shares no factor with 9, so
			// the marks t, t+4 and t+8 (mod 9) are always distinct. Example: a start of 2 marks
			// cells 2, 6 and 1. Next(0, 8) gives a start of 0–7.
			int step = 13;
			int target = Globals.Random.Next(0, 8);
			_FileDelete_Options[target].Text = "X";
			target = (target + step) % 9;
			_FileDelete_Options[target].Text = "X";
			target = (target + step) % 9;
			_FileDelete_Options[target].Text = "X";
		}

		/// <summary>
		/// Loads the menu textures, fills the star pool, starts the menu song and creates the
		/// embedded options panel with its own top bar and background turned off. The Options and
		/// Credits buttons sit on the left at x = -600, one 90-unit row apart.
		/// </summary>
		public UIMainMenuScreen()
		{
			_Showing = true;

			if (_FirstLoad && _ShowSplashScreen)
			{
				// The splash runs while _SplashTimer is above zero, and Update counts it down.
				_SplashTimer = _SplashTimerMax;
				_FirstLoad = false;
				_SplashScreen = Globals.ResourceManager.LoadTexture2D("Textures/renlevosplash");
			}

			_PixelTexture = Globals.ResourceManager.LoadTexture2D("Interface/Pixel");
			_MenuBackgroundTexture = Globals.ResourceManager.LoadTexture2D("Interface/MenuBackground");
			_GenericFrameTexture = Globals.ResourceManager.LoadTexture2D("Interface/GenericFrame");
			_SelectorTexture = Globals.ResourceManager.LoadTexture2D("Interface/ItemSelect");

			StarTimer = 0;
			StarLimit = 32;
			// Fixed pool of 200 stars reused as a ring. Update relaunches the oldest one every 32
			// ms.
			StarList = new CStar[200];
			for (int i = 0; i < StarList.Length; i++) { StarList[i] = new CStar(); }
			rand = new Random();

			PlayMenuSong();

			// The `as` cast yields null instead of throwing when the current state is not a
			// CPlayState.
			_OptionsScreen = new UIOptionsScreen(Globals.StateManager.State as CPlayState);
			_OptionsScreen.DrawTopBar = false;
			_OptionsScreen.DrawBackground = false;

			_OptionsScreenOption = new COption();
			_OptionsScreenOption.Area = new Rectangle(-600, 150, 260, 90);
			_OptionsScreenOption.Text = "Options";

			_CreditsRoomOption = new COption();
			_CreditsRoomOption.Area = new Rectangle(-600, 240, 260, 90);
			_CreditsRoomOption.Text = "Credits";
		}

		/// <summary>
		/// Shows the title screen with no fade-out by setting both screen fields to Main. Opacity 0
		/// makes it fade in, and the prompt pulse restarts.
		/// </summary>
		public void GoToMainScreen()
		{
			_Showing = true;

			_CurrentScreen = EScreen.Main;
			_NextScreen = EScreen.Main;
			_CurrentScreenOpacity = 0;
			_PressStartCounter = 0;
			PlayMenuSong();
		}
		/// <summary>
		/// Shows file select at once and rebuilds the slot list so it reflects the current saves.
		/// </summary>
		public void GoToFileSelectScreen()
		{
			_Showing = true;

			_CurrentScreen = EScreen.FileSelect;
			_NextScreen = EScreen.FileSelect;
			_CurrentScreenOpacity = 0;
			_FileSelect_BuildOptions();

			PlayMenuSong();
		}

		/// <summary>
		/// Stops whatever is playing, then loops the menu song at the configured music volume and
		/// records its path on the current play state when there is one. If the song fails to load,
		/// nothing plays and the recorded name is left as it was.
		/// </summary>
		public void PlayMenuSong()
		{
            MediaPlayer.Stop();

            Song song = Globals.ResourceManager.LoadSong("Songs/L V");
            if (song != null)
            {
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Volume = Globals.Configuration.MusicVolume;
                MediaPlayer.Play(song);

                CPlayState level = (CPlayState)Globals.StateManager.State;
                if (level != null) level.CurrentSong = "Songs/L V";
            }
		}

		private bool _ShowOptionsScreen = false;
		private UIOptionsScreen _OptionsScreen;
		private COption _OptionsScreenOption;
		private bool _OptionsScreenOptionSelected = false;
		private COption _CreditsRoomOption;
		private bool _CreditsOptionSelected = false;

		/// <summary>
		/// Turns a pointer position into a selection. The Options and Credits buttons are tested
		/// first and take priority over any list option. Otherwise the first option whose rectangle
		/// holds the point becomes SelectedIndex, and both buttons are deselected. The file-select
		/// list is recognised by reference and tested with the scroll offset added, because its
		/// rectangles are unscrolled. A point that hits nothing leaves all selection state
		/// unchanged.
		/// </summary>
		private void _UpdateMouseSelection(COption[] Options, Vector2 Point, ref int SelectedIndex)
		{
			if (_OptionsScreenOption.Contains(Point))
			{
				_OptionsScreenOptionSelected = true;
				_CreditsOptionSelected = false;
			}
			else if (_CreditsRoomOption.Contains(Point))
			{
				_CreditsOptionSelected = true;
				_OptionsScreenOptionSelected = false;
			}
			else 
			{
				for (int i = 0; i < Options.Length; i++)
				{
					var option = Options[i];

					if (option.Contains(Options == _FileSelect_Options ? Point + _FileSelect_ScrollOffset : Point))
					{
						_OptionsScreenOptionSelected = false;
						_CreditsOptionSelected = false;
						SelectedIndex = i;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Advances the menu by one frame. While the splash timer runs, only the splash fades or is
		/// skipped. After that it starts the video, animates the stars and logo, updates the
		/// options panel and fades the screen and title opacities, then handles input for
		/// _NextScreen only. Done and Credits act only once the fade-out has finished and both
		/// screen fields agree. The frame ends by easing the selector and swapping screens when
		/// opacity reaches zero.
		/// </summary>
		public override void Update()
		{
			if (_SplashTimer > 0)
			{
				// TimeSpan.Milliseconds is the millisecond component (0–999), which equals the
				// whole frame time for normal frame lengths.
				_SplashTimer -= Globals.TimeManager.ElapsedGameTime.Milliseconds;
				if (_SplashTimer < 0) _SplashTimer = 0;
				if (_SplashTimer < _SplashTimerMax / 2)
				{
					// Fading starts only in the last 1000 ms. At one unit per second, the image
					// reaches about zero as the timer does.
					_SplashOpacity -= (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds;
				}

				if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect) ||
					Globals.ControlManager.GetMousePressed(MouseButtons.Left))
				{
					// Skipping zeroes the timer, which ends the splash at once without finishing
					// the fade.
					_SplashTimer = 0;
				}
			}
			else
			{
                // Loading is attempted only while both fields are null. If it fails they stay
                // null, and the next frame tries again.
                if (MyPlayer == null && MyVideo == null) 
                {
                    LoadVideo();    
                }

                if (MyPlayer != null)
                {
                    // PlayingVideo stops this from restarting the clip once started, and looping
                    // keeps it running.
                    if (MyPlayer.State == MediaState.Stopped && !PlayingVideo)
                    {
                        MyPlayer.IsLooped = true;
                        MyPlayer.Play(MyVideo);
                        PlayingVideo = true;
                    }
                }
				float seconds = (float) Globals.TimeManager.ElapsedGameTime.TotalSeconds;

				foreach (var s in StarList) { s.Update(Globals.TimeManager); }
				StarTimer += Globals.TimeManager.ElapsedGameTime.Milliseconds;
				if (StarTimer >= StarLimit)
				{
					// Reuses the oldest star with speed 5–9 (Next excludes its upper bound), x
					// from -640 to 1999, a start at y = -400 and a scale of 0.10–0.29.
					CStar s = StarList[OldestStarIndex];
					s.Initialize(rand.Next(5, 10));
					s.location.X = rand.Next(-640, 2000);
					s.location.Y = -400;
					s.size = rand.Next(10, 30) / 100f;
					OldestStarIndex++;
					// Wraps the ring index, so the 201st launch reuses slot 0.
					if (OldestStarIndex >= StarList.Length) OldestStarIndex = 0;
					StarTimer = 0;
				}

                // Steps through the 15 logo frames at one frame per 67 ms, then wraps to frame 0.
                _LogoAnimCounter += Globals.TimeManager.ElapsedGameTime.Milliseconds;
                if (_LogoAnimCounter >= _LogoAnimLimit)
                {
                    _LogoAnimCounter = 0;
                    _CurrentLogoFrame++;
                    if (_CurrentLogoFrame >= _LogoFrames) _CurrentLogoFrame = 0;
                }
				// The panel is updated every frame whatever the active screen. The Options branch
				// below waits for its Showing flag to turn false.
				_OptionsScreen.Update();

				// Fading out at 10 per second is twice as fast as fading in at 5 per second, and
				// Saturate keeps the value within 0–1.
				if (_NextScreen != _CurrentScreen)
				{
					_CurrentScreenOpacity = MathHelper.Saturate(_CurrentScreenOpacity - seconds * 10);
				}
				else
				{
					_CurrentScreenOpacity = MathHelper.Saturate(_CurrentScreenOpacity + seconds * 5);
				}

				// The file-select title stays lit across file view and delete, which are drawn
				// under the same heading. It fades only when leaving for another screen.
				if (_NextScreen == EScreen.FileSelect ||
					_NextScreen == EScreen.FileView ||
					_NextScreen == EScreen.FileDelete)
				{
					_FileSelect_TitleOpacity = MathHelper.Saturate(_FileSelect_TitleOpacity + seconds * 5);
				}
				else
					_FileSelect_TitleOpacity = MathHelper.Saturate(_FileSelect_TitleOpacity - seconds * 10);

				// In Draw, this opacity also drives the description's move from its list row up to
				// the header.
				if (_NextScreen == EScreen.FileView ||
					_NextScreen == EScreen.FileDelete)
				{
					_FileView_TitleOpacity = MathHelper.Saturate(_FileView_TitleOpacity + seconds * 5);
				}
				else
					_FileView_TitleOpacity = MathHelper.Saturate(_FileView_TitleOpacity - seconds * 10);

				//Main
				if (_NextScreen == EScreen.Main)
				{
					// Confirm, a left click, or the menu button (when Back is not pressed in the
					// same frame) leaves the title screen for file select. The list is rebuilt
					// first so it matches the saves when it appears.
					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect) ||
						Globals.ControlManager.GetMousePressed(MouseButtons.Left)
                        || (Globals.ControlManager.GetInputPressed(CControlManager.EInput.ButtonMenu) && !Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack)))
					{						
						_FileSelect_BuildOptions();
						_CurrentScreen = _NextScreen;
						_NextScreen = EScreen.FileSelect;
						if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
					{
						// Back on the title screen clears Globals.Running.
						Globals.Running = false;
						if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
					}

					// At 7 radians per second the pulse repeats about every 0.9 s. Clamping sin ×
					// 2 + 1 to 0–1 keeps the prompt fully opaque while the sine is at least 0 and
					// hides it once the sine reaches -0.5, so it is at full strength for half of
					// each cycle and hidden for a third.
					_PressStartCounter += (float)(Globals.TimeManager.ElapsedGameTime.TotalSeconds * 7);
					_PressStartOpacity = MathHelper.Saturate((float)Math.Sin(_PressStartCounter) * 2 + 1);
				}
				//File select
				else if (_NextScreen == EScreen.FileSelect)
				{
					if (Globals.ControlManager.MouseMoved)
					{
						// Mouse movement only changes the selection; clicks are handled further
						// down.
						_UpdateMouseSelection(_FileSelect_Options, Globals.ControlManager.MousePositionInterface, ref _FileSelect_SelectedIndex);
					}

					if (Globals.ControlManager.MouseWheel != 0)
					{
						// The wheel value is added as it stands and clamped to rows 0–6.
						_FileSelect_TopIndex += Globals.ControlManager.MouseWheel;
						_FileSelect_TopIndex = MathHelper.Clamp(_FileSelect_TopIndex, 0, 6);
					}

					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
					{
						_PressStartCounter = 0;
						_CurrentScreen = _NextScreen;
						_NextScreen = EScreen.Main;
						if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
					{
						// With neither side button selected, Up moves through the slots and wraps
						// from the first to the last. The scroll row is set one above the
						// selection so the row before it stays in view. For example, selecting
						// index 5 scrolls to row 4, an offset of 400.
						if (!_OptionsScreenOptionSelected && !_CreditsOptionSelected)
						{
							_FileSelect_SelectedIndex--;
							if (_FileSelect_SelectedIndex < 0)
							{
								_FileSelect_SelectedIndex = _FileSelect_Options.Length - 1;
							}

							_FileSelect_TopIndex = _FileSelect_SelectedIndex - 1;
							_FileSelect_TopIndex = MathHelper.Clamp(_FileSelect_TopIndex, 0, 6);
						}

						// While a side button is selected, Up and Down just swap between Options
						// and Credits.
						if (_OptionsScreenOptionSelected)
						{
							_OptionsScreenOptionSelected = false;
							_CreditsOptionSelected = true;
						}
						else if (_CreditsOptionSelected)
						{
							_CreditsOptionSelected = false;
							_OptionsScreenOptionSelected = true;
						}

						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
					{
						if (!_OptionsScreenOptionSelected && !_CreditsOptionSelected)
						{
							_FileSelect_SelectedIndex++;
							if (_FileSelect_SelectedIndex >= _FileSelect_Options.Length)
							{
								_FileSelect_SelectedIndex = 0;
							}

							_FileSelect_TopIndex = _FileSelect_SelectedIndex - 1;
							_FileSelect_TopIndex = MathHelper.Clamp(_FileSelect_TopIndex, 0, 6);
						}
						if (_OptionsScreenOptionSelected)
						{
							_OptionsScreenOptionSelected = false;
							_CreditsOptionSelected = true;
						}
						else if (_CreditsOptionSelected)
						{
							_CreditsOptionSelected = false;
							_OptionsScreenOptionSelected = true;
						}

						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
					{
						// Left selects the Options button. Right clears both buttons and hands
						// control back to the slot list at its kept index.
						_OptionsScreenOptionSelected = true;
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
					{
						_OptionsScreenOptionSelected = false;
						_CreditsOptionSelected = false;
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
					}

					// Moves the scroll halfway to its target each frame. With row 2 (target 200),
					// starting from 0 it goes 100, 150, 175 and so on.
					_FileSelect_ScrollOffset.Y = _FileSelect_ScrollOffset.Y * 0.5f + _FileSelect_TopIndex * 100 * 0.5f;

					// The selector targets Credits when it is selected and Options otherwise. When
					// neither button is selected it targets the chosen slot, shifted by the scroll
					// so the frame matches where the row is drawn.
					var target = _OptionsScreenOption.Area;
					if (_CreditsOptionSelected)
						target = _CreditsRoomOption.Area;
					if (!_OptionsScreenOptionSelected && !_CreditsOptionSelected)
					{
						target = _FileSelect_Options[_FileSelect_SelectedIndex].Area;
						target.Y -= (int)_FileSelect_ScrollOffset.Y;
					}
					SetSelectorAreaTarget(target);

					// A click confirms only when the pointer is over the selected slot or a side
					// button. Options shows the embedded panel and refreshes its tab. Credits sets
					// only _NextScreen, so file select keeps drawing while it fades. A slot builds
					// its action list and opens file view.
					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect) ||
						(Globals.ControlManager.GetMousePressed(MouseButtons.Left) &&
							(_FileSelect_Options[_FileSelect_SelectedIndex].Contains(Globals.ControlManager.MousePositionInterface + _FileSelect_ScrollOffset) ||
							_OptionsScreenOption.Contains(Globals.ControlManager.MousePositionInterface) ||
							_CreditsRoomOption.Contains(Globals.ControlManager.MousePositionInterface) ||
							_CreditsRoomOption.Contains(Globals.ControlManager.MousePositionInterface))))
					{
						if (_OptionsScreenOptionSelected)
						{
							_CurrentScreen = _NextScreen;
							_NextScreen = EScreen.Options;
							_OptionsScreen.Showing = true;
							_OptionsScreen.RefreshCurrentTab();
						}
						else if (_CreditsOptionSelected)
						{
							_NextScreen = EScreen.Credits;
						}
						else
						{
							_FileView_BuildOptions();
							_CurrentScreen = _NextScreen;
							_NextScreen = EScreen.FileView;
						}

						if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
					}
				}
				//File view
				else if (_NextScreen == EScreen.FileView)
				{
					if (Globals.ControlManager.MouseMoved)
					{
						_UpdateMouseSelection(_FileView_Options, Globals.ControlManager.MousePositionInterface, ref _FileView_SelectedIndex);
					}

					// Back resets the action index so the next visit starts on the first entry.
					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
					{
						_FileView_SelectedIndex = 0;
						_CurrentScreen = _NextScreen;
						_NextScreen = EScreen.FileSelect;
						if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
					{
						// Up and Down wrap over the one or two actions.
						_FileView_SelectedIndex--;
						if (_FileView_SelectedIndex < 0)
						{
							_FileView_SelectedIndex = _FileView_Options.Length - 1;
						}

						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
					{
						_FileView_SelectedIndex++;
						if (_FileView_SelectedIndex >= _FileView_Options.Length)
						{
							_FileView_SelectedIndex = 0;
						}

						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();
					}

					SetSelectorAreaTarget(_FileView_Options[_FileView_SelectedIndex].Area);

					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect) ||
						(Globals.ControlManager.GetMousePressed(MouseButtons.Left) && _FileView_Options[_FileView_SelectedIndex].Contains(Globals.ControlManager.MousePositionInterface)))
					{
						// Index 0 is either Resume or Start New Game. Both go to Done, which opens
						// the slot after the fade-out.
						if (_FileView_SelectedIndex == 0)
						{
							_CurrentScreen = _NextScreen;
							_NextScreen = EScreen.Done;
							if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
						}
						else if (_FileView_SelectedIndex == 1)
						{
							// Index 1 exists only for an occupied slot. It opens the delete grid
							// with the cursor on Cancel.
							_FileDelete_BuildOptions();
							_FileDelete_SelectedIndex = 9;
							_CurrentScreen = _NextScreen;
							_NextScreen = EScreen.FileDelete;
							if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();
						}
					}
				}
				//File delete
				else if (_NextScreen == EScreen.FileDelete)
				{
					if (Globals.ControlManager.MouseMoved)
					{
						_UpdateMouseSelection(_FileDelete_Options, Globals.ControlManager.MousePositionInterface, ref _FileDelete_SelectedIndex);
					}

					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuBack))
					{
						_CurrentScreen = _NextScreen;
						_NextScreen = EScreen.FileView;
						if (Globals.MenuItemReject != null) Globals.MenuItemReject.Play();
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuLeft))
					{
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();

						// Left moves within a row and stops at the left column (0, 3, 6). Cancel
						// and the values 10–11 fall in no range, so Left and Right do nothing
						// there.
						if (_FileDelete_SelectedIndex > 0 &&
							_FileDelete_SelectedIndex <= 2)
						{
							_FileDelete_SelectedIndex--;
						}
						else if (_FileDelete_SelectedIndex > 3 &&
							_FileDelete_SelectedIndex <= 5)
						{
							_FileDelete_SelectedIndex--;
						}
						else if (_FileDelete_SelectedIndex > 6 &&
							_FileDelete_SelectedIndex <= 8)
						{
							_FileDelete_SelectedIndex--;
						}
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuRight))
					{
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();

						// Right moves within a row and stops at the right column (2, 5, 8).
						if (_FileDelete_SelectedIndex < 2 &&
							_FileDelete_SelectedIndex >= 0)
						{
							_FileDelete_SelectedIndex++;
						}
						else if (_FileDelete_SelectedIndex < 5 &&
							_FileDelete_SelectedIndex >= 3)
						{
							_FileDelete_SelectedIndex++;
						}
						else if (_FileDelete_SelectedIndex < 8 &&
							_FileDelete_SelectedIndex >= 6)
						{
							_FileDelete_SelectedIndex++;
						}
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuUp))
					{
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();

						// Up does nothing on the top grid row. From 9, 10 or 11 it lands on 6, 7
						// or 8, returning to the column that was left.
						if (_FileDelete_SelectedIndex > 2)
						{
							_FileDelete_SelectedIndex -= 3;
						}
					}
					else if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuDown))
					{
						if (Globals.MenuItemSelect != null) Globals.MenuItemSelect.Play();

						// Down moves one row within the grid. From 6, 7 or 8 it gives 9, 10 or 11,
						// all treated as Cancel.
						if (_FileDelete_SelectedIndex < 9)
						{
							_FileDelete_SelectedIndex += 3;
						}
					}

					// Clamps so that 10 and 11 use the Cancel option.
					int index = _FileDelete_SelectedIndex;
					if (index > 9)
					{
						index = 9;
					}

					SetSelectorAreaTarget(_FileDelete_Options[index].Area);

					if (Globals.ControlManager.GetInputPressed(CControlManager.EInput.MenuSelect) ||
						(Globals.ControlManager.GetMousePressed(MouseButtons.Left) && _FileDelete_Options[index].Contains(Globals.ControlManager.MousePositionInterface)))
					{
						// Only cells marked "X" have text, so blank cells ignore the press. Each
						// press toggles its cell, and the count over cells 0–8 reaches 3 only when
						// every X is checked. For example, checking two X cells and pressing one
						// of them again drops the count to 1.
						if (index < 9 && _FileDelete_Options[index].Text != null)
						{
							if (Globals.MenuItemConfirm != null) Globals.MenuItemConfirm.Play();

							_FileDelete_Options[index].Checked = !_FileDelete_Options[index].Checked;

							int check = 0;
							for (int i = 0; i < 9; i++)
							{
								if (_FileDelete_Options[i].Checked)
								{
									check++;
								}
							}

							if (check == 3)
							{
								// Deletes the slot, then rebuilds both option lists from the save
								// manager's updated info and returns to file view on its first
								// entry.
								Globals.SaveManager.DeleteGameAtSlot(_FileSelect_SelectedIndex);
								_FileView_BuildOptions();
								_FileSelect_BuildOptions();
								_FileView_SelectedIndex = 0;

								_CurrentScreen = _NextScreen;
								_NextScreen = EScreen.FileView;
							}
						}
						else if (index == 9)
						{
							_CurrentScreen = _NextScreen;
							_NextScreen = EScreen.FileView;
						}
					}
				}
				else if (_NextScreen == EScreen.Options)
				{
					// Waits until the embedded panel's Showing flag turns false, then returns to
					// file select.
					if (!_OptionsScreen.Showing)
					{
						_CurrentScreen = _NextScreen;
						_NextScreen = EScreen.FileSelect;
					}
				}
				else if (_NextScreen == EScreen.Done &&
					_CurrentScreen == EScreen.Done)
				{
                    UnloadVideo();

					Globals.SaveManager.OpenGameAtSlot(_FileSelect_SelectedIndex);
					Globals.SaveManager.RevertCurrentGameState();

					_Showing = false;

					Globals.LoadGame = true;
				}
				else if (_NextScreen == EScreen.Credits &&
					_CurrentScreen == EScreen.Credits)
				{
					// Credits uses the same wait-for-fade pattern before loading the credits room
					// and hiding this menu.
					Globals.SaveManager.LoadCreditsRoom();

					_Showing = false;
				}

				// Runs after input handling, so a target set this frame takes effect at once.
				UpdateSelectorArea();

				// The fade-out is done, so the pending screen becomes the drawn one and starts
				// fading in.
				if (_CurrentScreenOpacity == 0)
				{
					_CurrentScreen = _NextScreen;
				}
			}
		}

		/// <summary>
		/// Draws the loading caption at the fixed point in _LoadingTextPos.
		/// </summary>
		public void DrawLoadingScreen(SpriteBatch SpriteBatch)
		{
            InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBold, "LOADING...", _LoadingTextPos, Color.White);
		}

		/// <summary>
		/// Renders one frame in a single back-to-front batch, so layer depth decides stacking, not
		/// call order: the menu background uses depth 1 and everything else uses 0. An active
		/// splash replaces everything else. The options panel is drawn after this batch ends.
		/// </summary>
		public override void Draw(SpriteBatch SpriteBatch)
		{
			SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

			if (_SplashTimer > 0)
			{
				Vector2 loc = new Vector2(Globals.ScreenResolutionHalf.X, Globals.ScreenResolutionHalf.Y);
				Vector2 half = new Vector2(_SplashScreen.Width / 2, _SplashScreen.Height / 2);
				SpriteBatch.Draw(_SplashScreen, loc, null, Color.White * _SplashOpacity, 0, half, 1, SpriteEffects.None, 0);
				SpriteBatch.End();
			}
			else
			{
				//Background
				if (_CurrentScreen == EScreen.Main)
				{
                    // The title background is the video. A new frame is fetched only while the
                    // player is not stopped; otherwise the last fetched frame is reused. It is
                    // stretched over the whole viewport.
                    if (PlayingVideo)
                    {
                        if (MyPlayer != null)
                        {
                            if (MyPlayer.State != MediaState.Stopped)
                            {
                                VideoTexture = MyPlayer.GetTexture();
                            }
                        }

                        Rectangle newRect = new Rectangle(Globals.GraphicsDevice.Viewport.X, Globals.GraphicsDevice.Viewport.Y,
                            Globals.GraphicsDevice.Viewport.Width, Globals.GraphicsDevice.Viewport.Height);

                        if (VideoTexture != null)
                        {
                            SpriteBatch.Draw(VideoTexture, newRect, Color.White);
                        }
                    }
				}
				else
				{
					float opacity = 1;
					// On the way to Done, the background fades with the screen opacity and the
					// loading caption appears.
					if (_NextScreen == EScreen.Done)
					{
						opacity = _CurrentScreenOpacity;
						DrawLoadingScreen(SpriteBatch);
					}

					// The background is tinted red on the delete screen.
					SpriteBatch.Draw(_MenuBackgroundTexture,
						new Rectangle(0, 0, Globals.ScreenResolution.X, Globals.ScreenResolution.Y),
						null, (_CurrentScreen == EScreen.FileDelete ? Color.Red : Color.White) * opacity, 0, Vector2.Zero, SpriteEffects.None, 1);

					// On the Options screen, the Select and Back hints are drawn 50 units higher.
					if (_CurrentScreen != EScreen.Options)
					{
                        InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 260), Color.White * opacity, 0.35f, CControlManager.EInput.MenuSelect, Vector2.Zero, "Select");
                        InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 310), Color.White * opacity, 0.35f, CControlManager.EInput.MenuBack, Vector2.Zero, "Back");
					}
					else
					{
						InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 210), Color.White * opacity, 0.35f, CControlManager.EInput.MenuSelect, Vector2.Zero, "Select");
						InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(480, 260), Color.White * opacity, 0.35f, CControlManager.EInput.MenuBack, Vector2.Zero, "Back");
					}
				}

				if (_CurrentScreen == EScreen.Main)
				{
					float titleScale = 0.75f;
					var size = Globals.FontBoldGlow.MeasureString(_PressStart);
					// Centred on x = 0 by shifting left by half the width measured at 0.75 scale.
					// The prompt shows only as far as both the screen fade and the pulse allow.
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _PressStart, new Vector2(size.X * -0.5f * titleScale, 180), Color.Black * _CurrentScreenOpacity * _PressStartOpacity, 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
				}
				else if (_CurrentScreen == EScreen.FileSelect)
				{
					// The title slides in from 500 units to the left; at 0.5 opacity it sits 250
					// units left of _TitleLocation.
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "File Select", _TitleLocation + new Vector2(-500 * (1 - _FileSelect_TitleOpacity), 0), Color.White * _FileSelect_TitleOpacity, 0, Vector2.Zero, 1.4f, SpriteEffects.None, 0);

					for (int i = 0; i < _FileSelect_Options.Length; i++)
					{
						// A row is highlighted only when it is selected and neither side button
						// is, and every row fades with the screen.
						var color = (i == _FileSelect_SelectedIndex && !_OptionsScreenOptionSelected && !_CreditsOptionSelected ? Color.White : Color.Cyan) * _CurrentScreenOpacity;
						var option = _FileSelect_Options[i];
						InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "slot " + (i + 1), new Vector2(option.Area.X - 100, option.Area.Y + 50) - _FileSelect_ScrollOffset, color, -0.1f, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
						InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, option.Text, new Vector2(option.Area.X, option.Area.Y) - _FileSelect_ScrollOffset + new Vector2(15, 15), color, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);

						// The save's time string appears to the right of the description, and only
						// for occupied slots.
						var info = Globals.SaveManager.SaveGameInfoArray[i];
						if (info != null)
						{
							InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, info.TimeString, new Vector2(option.Area.X + 320 + 50, option.Area.Y) - _FileSelect_ScrollOffset + new Vector2(15, 15), color, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
						}
					}

					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _OptionsScreenOption.Text,
						new Vector2(_OptionsScreenOption.Area.X, _OptionsScreenOption.Area.Y) + new Vector2(35, 8),
						_OptionsScreenOptionSelected ? Color.White : Color.Cyan, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _CreditsRoomOption.Text,
						new Vector2(_CreditsRoomOption.Area.X, _CreditsRoomOption.Area.Y) + new Vector2(35, 8),
						_CreditsOptionSelected ? Color.White : Color.Cyan, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

					// Drawn with the eased, rounded rectangle produced by UpdateSelectorArea.
					InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture,
						_SelectorArea, Color.White * _CurrentScreenOpacity, _SelectorTextureEdges, 1);
				}
				else if (_CurrentScreen == EScreen.FileView)
				{
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "File Select", _TitleLocation + new Vector2(-500 * (1 - _FileSelect_TitleOpacity), 0), Color.White * _FileSelect_TitleOpacity, 0, Vector2.Zero, 1.4f, SpriteEffects.None, 0);

					string description = "[empty]";
					CSaveManager.CSaveGameInfo info = Globals.SaveManager.SaveGameInfoArray[_FileSelect_SelectedIndex];
					if (info != null)
					{
						description = info.Description;
					}

					var mainLoc = new Vector2(_FileSelect_Options[_FileSelect_SelectedIndex].Area.X, _FileSelect_Options[_FileSelect_SelectedIndex].Area.Y) - _FileSelect_ScrollOffset;
					var loc = _TitleLocation + new Vector2(60, 60);
					// Eases out with 1 - (1 - t)³, so the description leaves its row quickly and
					// settles slowly. At t = 0.5 it is already 87.5% of the way to the header.
					float opacity = 1 - _FileView_TitleOpacity;
					opacity = opacity * opacity * opacity;
					opacity = 1 - opacity;
					// While switching between file view and delete, the description is pinned at
					// the header position instead of replaying the move.
					if ((_NextScreen == EScreen.FileDelete && _CurrentScreen != EScreen.FileDelete) ||
						(_NextScreen != EScreen.FileDelete && _CurrentScreen == EScreen.FileDelete))
					{
						opacity = 1;
					}
					// The position slides from the slot's scroll-adjusted row on the list to 60,60
					// from the title anchor, and the scale shrinks from 1 to 0.8.
					var pos = Vector2.Lerp(mainLoc, loc, opacity);
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, description, pos, Color.White * opacity, 0, Vector2.Zero, MathHelper.Lerp(1f, 0.8f, opacity), SpriteEffects.None, 0);
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "slot " + (_FileSelect_SelectedIndex + 1), new Vector2(pos.X - 80, pos.Y + 30), Color.White, -0.1f, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

					for (int i = 0; i < _FileView_Options.Length; i++)
					{
						var option = _FileView_Options[i];
						InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, option.Text, new Vector2(option.Area.X, option.Area.Y) + new Vector2(15, 15), i == _FileView_SelectedIndex ? Color.White : Color.Cyan, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
					}

					InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture,
						_SelectorArea, Color.White * _CurrentScreenOpacity, _SelectorTextureEdges, 1);
				}
				else if (_CurrentScreen == EScreen.FileDelete)
				{
					// Two sine products at different rates give an irregular jitter of at most one
					// unit per axis, recomputed each frame from total game time.
					double time = Globals.TimeManager.TotalGameTime.TotalSeconds * 20;
					_FileDelete_Sway.X = (float)(Math.Sin(time) * Math.Sin(time * 0.777f));
					_FileDelete_Sway.Y = (float)(Math.Cos(time) * Math.Cos(time * 0.333f));

					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "File Select", _TitleLocation + new Vector2(-500 * (1 - _FileSelect_TitleOpacity), 0) + _FileDelete_Sway, Color.Yellow * _FileSelect_TitleOpacity, 0, Vector2.Zero, 1.4f, SpriteEffects.None, 0);

					string description = "[empty]";
					CSaveManager.CSaveGameInfo info = Globals.SaveManager.SaveGameInfoArray[_FileSelect_SelectedIndex];
					if (info != null)
					{
						description = info.Description;
					}
					
					var loc = _TitleLocation + new Vector2(60, 60);
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, description, loc + _FileDelete_Sway, Color.Yellow, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "slot " + (_FileSelect_SelectedIndex + 1), new Vector2(loc.X - 80, loc.Y + 30) + _FileDelete_Sway, Color.Yellow, -0.1f, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

					InterfaceDrawer.DrawNinePatch(SpriteBatch, _GenericFrameTexture,
						_FileDelete_Frame, Color.DarkRed * _CurrentScreenOpacity, _GenericFrameTextureEdges, 1);

					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, "Delete?", new Vector2(65, -310) + _FileDelete_Sway * 0.5f, Color.Yellow * _CurrentScreenOpacity, -0.1f, Vector2.Zero, 1.5f, SpriteEffects.None, 0);
					InterfaceDrawer.DrawString(SpriteBatch, Globals.FontNormal, "Press all of the X's \nto delete the game.", new Vector2(80, 200) + _FileDelete_Sway * 0.5f, Color.Red * _CurrentScreenOpacity, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

					// Same clamp as in Update, so 10 and 11 highlight Cancel.
					int index = _FileDelete_SelectedIndex;
					if (index > 9)
					{
						index = 9;
					}

					for (int i = 0; i < _FileDelete_Options.Length; i++)
					{
						var option = _FileDelete_Options[i];
						InterfaceDrawer.DrawNinePatch(SpriteBatch, _GenericFrameTexture,
							option.Area, (option.Checked ? Color.Red : Color.DarkRed * 0.25f) * _CurrentScreenOpacity, _GenericFrameTextureEdges, 1);
						if (option.Text != null)
						{
							// A cell's text is yellow when the cursor is on it or it is checked,
							// and red otherwise.
							InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, option.Text, new Vector2(option.Area.X + 3, option.Area.Y - 3), i == index || option.Checked ? Color.Yellow : Color.Red);
						}
					}

					InterfaceDrawer.DrawNinePatch(SpriteBatch, _SelectorTexture,
						_SelectorArea, Color.Yellow * _CurrentScreenOpacity, _SelectorTextureEdges, 1);
				}

				SpriteBatch.End();

				_OptionsScreen.Draw(SpriteBatch);
			}
		}

		/// <summary>
		/// Looks the id up as a weapon first, then as an item, and draws a hot-key block with that
		/// entry's name and icon. A null or empty id draws nothing. An id found in neither database
		/// still draws a block, with an empty name and a null icon.
		/// </summary>
		private void DrawHotKeyBlock(SpriteBatch SpriteBatch, Vector2 Position, int Index, string EntryID, int Count, Color ForegroundColor, Color BackgroundColor)
		{
			if (EntryID == null || EntryID == "") return;

			var weaponEntry = Globals.WeaponDatabase.FindWeaponEntry(EntryID);
			var itemEntry = Globals.ItemDatabase.FindItemEntry(EntryID);
			string name = "";
			Texture2D iconTex = null;

			if (weaponEntry != null)
			{
				name = weaponEntry.Name;
				iconTex = Globals.ResourceManager.LoadTexture2D(weaponEntry.TextureSourceHUD);
			}
			else if (itemEntry != null)
			{
				name = itemEntry.Name;
				iconTex = Globals.ResourceManager.LoadTexture2D(itemEntry.IconSource);
			}

			InterfaceDrawer.DrawHotKeyBlock(SpriteBatch, Position, 1, Index, name, Count, iconTex, ForegroundColor, BackgroundColor);
		}

        /// <summary>
        /// Loads the background clip through the content manager and creates a player only when the
        /// load succeeds. A load exception is reported on the console and false is returned,
        /// leaving both fields null.
        /// </summary>
        public bool LoadVideo()
        {
            try
            {
                MyVideo = Globals._ContentManager.Load<Video>("Videos/sunatnight_04");
                if (MyVideo != null)
                {
                    MyPlayer = new VideoPlayer();
                    return true;
                }
            }
            catch (Exception)
            {
                Globals.Console.Print("Video Not Found!");
            }

            return false;
        }

        /// <summary>
        /// Stops and drops the player and clip and clears PlayingVideo, so Draw fetches no new
        /// frames.
        /// </summary>
        public bool UnloadVideo()
        {
            if (MyPlayer != null && MyVideo != null)
            {
                MyPlayer.Stop();
                MyPlayer = null;
                MyVideo = null;
                PlayingVideo = false;
            }
            return false;
        }

		/// <summary>
		/// A selectable rectangle with an optional caption. Only the delete grid uses Checked.
		/// </summary>
		public class COption
		{
			public Rectangle Area;
			public string Text;
			public bool Contains(Vector2 Point)
			{
				// The pointer is truncated to whole units first. XNA's Rectangle.Contains counts
				// the left and top edges as inside but not the right and bottom edges.
				return Area.Contains(new Point((int)Point.X, (int)Point.Y));
			}
			public bool Checked = false;
		}

		//Stars
		private CStar[] StarList;
		/// <summary>
		/// Ring index of the next star to reuse.
		/// </summary>
		private int OldestStarIndex;
		private float StarTimer;
		/// <summary>
		/// Milliseconds between star launches.
		/// </summary>
		private float StarLimit;
		private Random rand;
		/// <summary>
		/// One falling star with a position, a fixed per-update motion and a two-frame twinkle.
		/// </summary>
		class CStar
		{
			public int animFrame;
			public Vector2 frameSize;
			public Vector2 location;
			public Vector2 move;
			public float size;
			private float twinkleTimer;
			private float twinkleLimit;
			public void Initialize(int speed)
			{
				frameSize = new Vector2(100, 100);
				// The factors are 5/√29 and 2/√29, a unit vector pointing left and down at a 5:2
				// slope, so speed equals the distance moved per update.
				move = new Vector2((float)(speed * 0.928476 * -1.0), (float)(speed * 0.371390));
				twinkleTimer = 0;
				twinkleLimit = 750;
			}
			/// <summary>
			/// Moves by a fixed step per call, not scaled by elapsed time, and flips animFrame
			/// between 0 and 1 once more than 750 ms have built up.
			/// </summary>
			public void Update(Microsoft.Xna.Framework.GameTime gameTime)
			{
				location += move;

				twinkleTimer += gameTime.ElapsedGameTime.Milliseconds;
				if (twinkleTimer > twinkleLimit)
				{
					twinkleTimer = 0f;
					animFrame++;
					if (animFrame > 1) animFrame = 0;
				}

			}
		}

		/// <summary>
		/// Menu screens. Done and Credits are exit states, acted on once their fade-out completes.
		/// </summary>
		private enum EScreen
		{
			Main,
			FileSelect,
			FileView,
			FileDelete,
			Options,
			Done,
			Credits
		}
	}
}
