/*
 * Gives a base state whose virtual Update and Draw do nothing, so a derived state overrides only
 * the per-frame steps it needs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Wellalor.State
{
	public class IGameState
	{
		public IGameState()
		{
		}

		public virtual void Update(GameTime gameTime)
		{
		}

		public virtual void Draw(SpriteBatch spriteBatch)
		{
		}
	}
}
