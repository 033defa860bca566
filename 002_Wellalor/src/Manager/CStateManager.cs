using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.State;

namespace Wellalor.Manager
{
    /// <summary>
    /// Holds the current game state and passes the frame's Update and Draw on to it. Input is
    /// read here first, so every state sees this frame's controls.
    /// </summary>
    public class CStateManager
    {
        IGameState _State = null;

        public IGameState State
        {
            get { return _State; }
            set { _State = value; }
        }

        public void Update(GameTime gameTime)
        {
            Globals.ControlManager.Update();

            if (_State != null)
            {
                _State.Update(gameTime);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (_State != null)
            {
                _State.Draw(spriteBatch);
            }
        }
    }
}
