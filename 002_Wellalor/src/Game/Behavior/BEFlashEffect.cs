/*
 * Animates a brief flash over LifeSpan seconds. Each Update turns elapsed time into a progress t
 * from 0 to 1 and blends the optional sprite and light from their A values to their B values.
 * Sprite colour and light energy fade to zero as t rises. Start resets the clock, picks a random
 * rotation and centers the sprite's origin on its texture. When t passes 1 the outputs are
 * blanked, the object can be deactivated, and later Updates do nothing.
 */
using System;
using Wellalor.Data;
using Wellalor.Manager;
using Microsoft.Xna.Framework;

namespace Wellalor.Game.Behavior
{
	public class BEFlashEffect : IBehavior
	{
		/// <summary>
		/// Either may be left null; each step checks for it and skips that output.
		/// </summary>
		BEStaticSprite _StaticSpriteBehavior;
		BELight _LightBehavior;

		public BEStaticSprite StaticSpriteBehavior { set { _StaticSpriteBehavior = value; } }
		public BELight LightBehavior { set { _LightBehavior = value; } }

		bool _KillGameObjectWhenDone = true;
		public bool KillGameObjectWhenDone { get { return _KillGameObjectWhenDone; } set { _KillGameObjectWhenDone = value; } }
		float _LifeSpan = 0.25f;
		public float LifeSpan { get { return _LifeSpan; } set { _LifeSpan = value; } }

		Color _SpriteColorA = Color.White;
		public Color SpriteColorA { get { return _SpriteColorA; } set { _SpriteColorA = value; } }
		Color _SpriteColorB = Color.White;
		public Color SpriteColorB { get { return _SpriteColorB; } set { _SpriteColorB = value; } }
		float _SpriteScaleA = 0.5f;
		public float SpriteScaleA { get { return _SpriteScaleA; } set { _SpriteScaleA = value; } }
		float _SpriteScaleB = 1.5f;
		public float SpriteScaleB { get { return _SpriteScaleB; } set { _SpriteScaleB = value; } }

		float _LightEnergy = 0.1f;
		public float LightEnergy { get { return _LightEnergy; } set { _LightEnergy = value; } }
		float _LightRangeA = 500f;
		public float LightRangeA { get { return _LightRangeA; } set { _LightRangeA = value; } }
		float _LightRangeB = 500f;
		public float LightRangeB { get { return _LightRangeB; } set { _LightRangeB = value; } }
		Color _LightColorA = Color.White;
		public Color LightColorA { get { return _LightColorA; } set { _LightColorA = value; } }
		Color _LightColorB = Color.White;
		public Color LightColorB { get { return _LightColorB; } set { _LightColorB = value; } }

		/// <summary>
		/// _tTotal is elapsed seconds; _t is the normalized progress, and once it equals 1 all
		/// further Updates return without work.
		/// </summary>
		float _tTotal = 0f;
		float _t = 0f;

		public BEFlashEffect(CGameObject GameObject)
			: base(GameObject)
		{

		}

		public override void Start()
		{
			_tTotal = 0f;
			_t = 0f;
			if (_StaticSpriteBehavior != null)
			{
				// Random angle in the range 0 to 2π.
				_GameObject.RotationRadians = (float)(Globals.Random.NextDouble() * 2f * Math.PI);
				if (_StaticSpriteBehavior.Texture != null)
				{
					// Integer division, so a 33x33 texture gets origin (16, 16).
					_StaticSpriteBehavior.Origin = new Vector2(_StaticSpriteBehavior.Texture.Width / 2, _StaticSpriteBehavior.Texture.Height / 2);
					_StaticSpriteBehavior.Position = -_StaticSpriteBehavior.Origin;
				}
			}
		}

		public override void Update(GameTime gameTime)
		{
			if (_t != 1f)
			{
				if (_LifeSpan > 0f)
				{
					// t is taken before this frame's time is added, so the first frame shows the A
					// values. Example: LifeSpan 0.25 and 0.1 s elapsed give t 0.4.
					_t = _tTotal / _LifeSpan;
					if (_t > 1f)
					{
						_t = 1f;
						if (_KillGameObjectWhenDone)
						{
							_GameObject.Active = false;
						}
						if (_StaticSpriteBehavior != null)
						{
							_StaticSpriteBehavior.Color = Color.Black * 0f;
						}
						if (_LightBehavior != null)
						{
							_LightBehavior.Light.Energy = 0f;
						}
						return;
					}
				}
				else
				{
					// A zero or negative LifeSpan draws the final state at once (transparent
					// sprite, zero energy) and never deactivates the object.
					_t = 1f;
				}

				_tTotal += (float)gameTime.ElapsedGameTime.TotalSeconds;

				Color C;

				if (_StaticSpriteBehavior != null)
				{
					// The colour is blended and then scaled by 1 - t, so alpha fades too; at t 0.5
					// it is the midway colour at half strength.
					C = Color.Multiply(Color.Lerp(_SpriteColorA, _SpriteColorB, _t), 1f - _t);
					_StaticSpriteBehavior.Color = C;
					_StaticSpriteBehavior.Scale = MathHelper.Lerp(_SpriteScaleA, _SpriteScaleB, _t);
					
				}
				if (_LightBehavior != null)
				{
					C = Color.Lerp(_LightColorA, _LightColorB, _t);
					_LightBehavior.Light.Color = C.ToVector3();
					// Energy falls linearly from LightEnergy to 0 over the flash.
					_LightBehavior.Light.Energy = _LightEnergy *(1f - _t);
					_LightBehavior.Light.Range = MathHelper.Lerp(_LightRangeA, _LightRangeB,_t);
				}
			}
		}

		public override void Draw()
		{
			base.Draw();
		}
	}
}
