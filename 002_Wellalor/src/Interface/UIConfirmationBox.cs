/*
 * Runs a modal confirmation dialog. Show loads the textures, wraps the text, clears the result and
 * starts the fade-in. Update moves _Opacity toward shown or hidden, maps MenuSelect and MenuBack
 * to a result once visible, then starts the fade-out. The caller polls GetResult and calls
 * ClearResult after acting. Draw scales the frame open in width and then in height as opacity
 * rises.
 */
using Wellalor.Graphics;
using Wellalor.Manager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Wellalor.Interface
{
	public class UIConfirmationBox : IUserInterface
	{
		public enum EButtons
		{
			Okay,
			OkayCancel,
			Cancel,
		}
		public enum EResult
		{
			None,
			Okay,
			Cancel
		}

		/// <summary>
		/// Caller-chosen tag stored by Show and returned unchanged, so a result can be matched to
		/// the request that produced it.
		/// </summary>
		private string _Directive;
		public string Directive
		{
			get { return _Directive; }
		}

		/// <summary>
		/// Stays true through the fade-out after an answer until opacity reaches 0.
		/// </summary>
		public bool Visible
		{
			get
			{
				return _Opacity != 0f;
			}
		}
		Texture2D _Blackout = null;
		Texture2D _Frame = null;

		string _Title = "";
		string _Text = "";
		EButtons _Buttons = EButtons.Okay;
		string _IconSource = "";
		Texture2D _Icon = null;

		EResult _Result = EResult.None;
		/// <summary>
		/// Makes the first Update after Show skip input, so the press that opened the dialog is not
		/// read as its answer.
		/// </summary>
		bool _ShowedThisFrame = false;

		public UIConfirmationBox()
		{

		}

		public void Show(string Directive, string Title, string Text, EButtons Buttons, string IconSource)
		{
			_Blackout = Globals.ResourceManager.LoadTexture2D("Interface/Blackout");
			_Frame = Globals.ResourceManager.LoadTexture2D("Interface/DialogFrameInverted");
			_Directive = Directive;
			_Title = Title;
			int RV = 0;
			// Wrapped to 460 pixels at scale 0.5, the same scale Draw uses, to fit inside the
			// 480-wide frame.
			_Text = InterfaceDrawer.DoWordWrap(Text, 460f, Globals.FontBoldGlow, 0.5f, ref RV);
			_Buttons = Buttons;
			_IconSource = IconSource;

			// Cleared on every Show so an earlier answer is not returned for the new question.
			_Result = EResult.None;
			_Showing = true;
			_ShowedThisFrame = true;
		}

		public EResult GetResult()
		{
			return _Result;
		}
		/// <summary>
		/// Also hides the dialog, so calling it while open fades the box out with no result.
		/// </summary>
		public void ClearResult()
		{
			_Result = EResult.None;
			_Showing = false;
		}

		public override void Update()
		{
			// Moves 10 units per second, clamped to 0..1, so a full fade takes 0.1 s (about 6
			// frames at 60 fps).
			_Opacity = MathHelper.Saturate(_Opacity + (float)Globals.TimeManager.ElapsedGameTime.TotalSeconds * 10f * (_Showing ? 1f : -1f));

			if (_Showing)
			{
				if (_ShowedThisFrame)
				{
					_ShowedThisFrame = false;
				}

				else if (_Result == UIConfirmationBox.EResult.None)
				{
					if (Globals.ControlManager.GetInputPressed(Wellalor.Manager.CControlManager.EInput.MenuSelect))
					{
						// Select gives Okay unless the box is Cancel-only. Back gives Cancel
						// unless the box is Okay-only, so a single-button box answers with its
						// only button on either input.
						if (_Buttons == UIConfirmationBox.EButtons.OkayCancel || _Buttons == UIConfirmationBox.EButtons.Okay)
						{
							_Result = UIConfirmationBox.EResult.Okay;
						}
						else if (_Buttons == UIConfirmationBox.EButtons.Cancel)
						{
							_Result = UIConfirmationBox.EResult.Cancel;
						}

						// Starts the fade-out at once; the result stays until ClearResult or the
						// next Show.
						_ShowedThisFrame = true;
						_Showing = false;
					}
					else if (Globals.ControlManager.GetInputPressed(Wellalor.Manager.CControlManager.EInput.MenuBack))
					{
						if (_Buttons == UIConfirmationBox.EButtons.OkayCancel)
						{
							_Result = UIConfirmationBox.EResult.Cancel;
						}
						else if (_Buttons == UIConfirmationBox.EButtons.Okay)
						{
							_Result = UIConfirmationBox.EResult.Okay;
						}
						else
						{
							_Result = UIConfirmationBox.EResult.Cancel;
						}

						_ShowedThisFrame = true;
						_Showing = false;
					}
				}
			}
		}

		public override void Draw(SpriteBatch SpriteBatch)
		{
			if (_Opacity > 0f)
			{
				SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

				Color C = Color.White;
				// Example: opacity 0.5 gives alpha 127.
				C.A = (byte)(255f * _Opacity);

				SpriteBatch.Draw(_Blackout, new Rectangle(0, 0, Globals.ScreenResolution.X, Globals.ScreenResolution.Y), C);

				float X = 0f;
				float Y = 0f;
				// Width opens over the first half of the fade and height over the second. Opacity
				// 0.25 gives 240x0, and 0.75 gives 480x120.
				float Scale = MathHelper.Saturate(_Opacity*2f);
				float V = MathHelper.Saturate((_Opacity - 0.5f)*2f);

				Rectangle DialogDestinationRectangle;
				float DestinationWidth = 480f;
				// With X and Y at 0 the rectangle is centered on (0, 0); at full size it spans
				// -240..240 by -120..120.
				DialogDestinationRectangle.X = (int)(X - Scale * DestinationWidth * 0.5f);
				DialogDestinationRectangle.Width = (int)(Scale * DestinationWidth);
				float DestinationHeight = 240f;
				DialogDestinationRectangle.Y = (int)(Y - (V * DestinationHeight * 0.5f));
				DialogDestinationRectangle.Height = (int)(V * DestinationHeight);

				Wellalor.Graphics.InterfaceDrawer.Draw(SpriteBatch, _Frame, DialogDestinationRectangle, C);

				InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Title, new Vector2(DialogDestinationRectangle.X + 10f, DialogDestinationRectangle.Y + 10f), Color.White * _Opacity);
				InterfaceDrawer.DrawString(SpriteBatch, Globals.FontBoldGlow, _Text, new Vector2(DialogDestinationRectangle.X + 40f, DialogDestinationRectangle.Y + 90f), Color.Cyan * _Opacity, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);

				// Prompt positions are fixed and do not follow the dialog rectangle's scale.
				if (_Buttons == EButtons.Okay)
				{
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(120f, 80f),Color.White * _Opacity, 0.35f, CControlManager.EInput.MenuSelect, Vector2.Zero, "Okay");
				}
				else if (_Buttons == EButtons.Cancel)
				{
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(120f, 80f), Color.White * _Opacity, 0.35f, CControlManager.EInput.MenuBack, Vector2.Zero, "Cancel");
				}
				else if (_Buttons == EButtons.OkayCancel)
				{
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(120f, 80f), Color.White * _Opacity, 0.35f, CControlManager.EInput.MenuBack, Vector2.Zero, "Cancel");
					InterfaceDrawer.DrawInput(SpriteBatch, new Vector2(-20f, 80f), Color.White * _Opacity, 0.35f, CControlManager.EInput.MenuSelect, Vector2.Zero, "Okay");
				}

				SpriteBatch.End();
			}
		}
	}
}
