/*
 * Editor game state that owns a scene, a selection list and a camera. Reset rebuilds these; Update
 * advances the scene with the frame time, and Draw renders the scene and then updates and
 * optionally shows the console.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Game;
using Wellalor.Game.Behavior;

namespace Wellalor.State
{
    public class CEditState : IGameState
    {
        #region Scene
        private CScene _Scene = null;
        public CScene Scene
        {
            get { return _Scene; }
        }
        #endregion
        #region SelectedGameObject
        /// <summary>
        /// The first entry of the selection list, or null when nothing is selected.
        /// </summary>
        public CGameObject SelectedGameObject
        {
            get 
            {
                return ((SelectedGameObjectList.Count > 0) ? SelectedGameObjectList[0] : null); 
            }
        }
        public List<CGameObject> SelectedGameObjectList = new List<CGameObject>();
        #endregion

        public CEditState()
        {
            Reset();
        }

        public void Reset()
        {
            // Clears the selection, creates and starts a new scene, then places a camera object at
            // the centre of the level bounds.
            SelectedGameObjectList.Clear();

            _Scene = new Wellalor.Game.CScene();
            _Scene.Start( false );

            Wellalor.Game.CGameObject CameraObject = new CGameObject( null );
            CameraObject.Location = new Microsoft.Xna.Framework.Vector2( _Scene.LevelSize.Center.X, (float)_Scene.LevelSize.Center.Y);
            Wellalor.Game.Behavior.BECamera cameraObj = new BECamera( CameraObject );

            _Scene.Camera = cameraObj;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Publishes the frame time globally before the scene updates.
            Globals.TimeManager = gameTime;
            _Scene.Update();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The console update uses a fixed clock (zero total time, 15 ms elapsed) built on each
            // Draw call.
            GameTime temporaryGameTimeObject= new GameTime( new TimeSpan(0,0,0,0,0), new TimeSpan(0,0,0,0,15));


            _Scene.Draw();

            // The console updates every frame even while hidden; it is drawn only when DrawConsole
            // is set.
            Globals.Console.Update(temporaryGameTimeObject);

            if (Globals.DrawConsole)
            {
                Globals.Console.Draw(spriteBatch);
            }
        }
    }
}
