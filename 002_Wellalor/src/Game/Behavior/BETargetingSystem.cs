using System;
using System.Collections.Generic;
using Wellalor.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Wellalor.Game.Behavior
{
	/// <summary>
	/// Reticle and aiming submodules dealt with in this class. No drawing, just aiming.
	/// </summary>
	public class BETargetingSystem : IBehavior
	{
        #region "Variables"
        public static readonly string TypeCode = "BETargetingSystem";
        /* Whether the player is facing left or right */
        private bool _LeftFacing = false;

        /* Percent that the player has reloaded their weapon */
        private float _ReloadPercent = 0.0f;
        #endregion

        #region "Aiming and Reticle"
        /* For aiming soft enough for gamepads (mouse aiming doesn't get assisted much) */
        private Vector2 _AimVector = Vector2.Zero;
        private Vector2 _AimLocation = Vector2.Zero;        // where we're aiming with mouse in world
        private Vector2 originLoc;
        private Vector2 _LaserLocation = Vector2.Zero;      // Where the end of the laser is in world
        private Vector2 _SoftAimVector = Vector2.Zero;      // This is "best guess what you're trying to hit" vector
        private float _SoftAimAngle = 5.0f * MathHelper.DegreesToRadians;

        /// <summary>
        /// Aim vector , no soft aim applied.
        /// </summary>
        public Vector2 RealAimVector { get { return _AimVector; } }
        #endregion

        #region "Constructor"
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tObj"></param>
        public BETargetingSystem(CGameObject tObj) : base(tObj)
        {
        }
        #endregion

        #region "Propertys"
        /// <summary>
        /// Get or Set whether the player has decided to face left
        /// </summary>
        public bool LeftFacing { get { return _LeftFacing; } set { _LeftFacing = value; } }
       /// <summary>
        /// Get the direction the player is aiming with full assistance applied for use when shooting
        /// </summary>
        public Vector2 AimVector { get { return _SoftAimVector; } }
        /// <summary>
        /// Get the location that the player is aiming at
        /// </summary>
        public Vector2 AimLocation { get { return _AimLocation; } }
        /// <summary>
        /// Get or Set the Angle of the soft aim cone
        /// </summary>
        public float SoftAimAngle { get { return _SoftAimAngle; } set { _SoftAimAngle = value; } }
        /// <summary>
        /// Get or Set how much the player has reloaded their weapon
        /// </summary>
        public float ReloadPercent { get { return _ReloadPercent; } set { _ReloadPercent = value; } }
        #endregion

        #region "Methods"
        /// <summary>
        /// Update the target aim using the control manager and mouse
        /// </summary>
        /// <param name="bulletSpawnLoc"></param>
        public void UpdateTargetSystem(Vector2 bulletSpawnLoc)
        {
            // Offset of the bullet spawn from this object's own location. Later steps add it to
            // the player's location, so every aim ray starts at the spawn point rather than the
            // body centre.
            originLoc = bulletSpawnLoc - _GameObject.LocationWorld;

            // Update Aiming Vector using controller and mouse
            Vector2 aimAdj = new Vector2(0);
            float distance = 500;
            if (Globals.ControlManager.AimVector == Vector2.Zero)
            {
                if (_LeftFacing)
                {
                    aimAdj = new Vector2(-distance, 0);
                }
                else
                {
                    aimAdj = new Vector2(distance, 0);
                }
            }
            else
            {
                aimAdj = Globals.ControlManager.AimVector * distance;
            }
            
            if (!Globals.ControlManager.MouseHasAimPriority)
            {
                // With no stick input, level aim snaps the aim to straight left or right by
                // facing. Without it the last stick direction is kept, so releasing the stick does
                // not reset the aim.
                if (Globals.ControlManager.AimVector == Vector2.Zero && Globals.PlayerState.LevelAim)
                {
                    if (_LeftFacing)
                    {
                        _AimVector = new Vector2(-1, 0);
                    }
                    else
                    {
                        _AimVector = new Vector2(1, 0);
                    }
                }
                else if (Globals.ControlManager.AimVector != Vector2.Zero)
                {
                    _AimVector = Globals.ControlManager.AimVector;
                }
                // Gamepad aim places the reticle a fixed 200 units out along the aim direction
                // from the spawn point.
                _AimLocation = Globals.PlayerGameObject.LocationWorld + originLoc + _AimVector * 200.0f;
            }
            else
            {
                _AimLocation = Globals.PlayerGameObject.Scene.Camera.TransformPointFromScreenToWorld(Globals.ControlManager.MousePosition);
                _AimVector = _AimLocation - (Globals.PlayerGameObject.LocationWorld + originLoc);
                // If the mouse sits exactly on the spawn point the difference is zero, and
                // normalizing it would give NaN components, so the zero vector is left as is.
                if (_AimVector.LengthSquared() != 0.0f)
                {
                    _AimVector.Normalize();
                }
            }
        }

        /// <summary>
        /// Start the behavior
        /// </summary>
		public override void Start()
		{
            // Restores the previous aim direction across restarts and defaults to facing right.
            // originLoc may still be zero here if UpdateTargetSystem has not run yet, so the first
            // location is measured from the player's own position.
            if(Globals.LastAimVector != Vector2.Zero)
                _AimVector = Globals.LastAimVector;
            else
                _AimVector = new Vector2(1, 0);
            _AimLocation = Globals.PlayerGameObject.LocationWorld + originLoc + _AimVector * 200.0f;
		}

        /// <summary>
        /// Update the behavior
        /// </summary>
        /// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
            Vector2 start = Globals.PlayerGameObject.LocationWorld + originLoc;
            // The aim ray is 1500 units long. hitFrac is a fraction of this length, so a hit at
            // 0.4 puts the laser end 600 units from the start.
            Vector2 rayVector = _AimVector * 1500;

            // Check against tile physics
            float hitFrac = 0.0f;
            _GameObject.Scene.TestForClip(start, rayVector, ref hitFrac);
            _LaserLocation = start + rayVector * hitFrac;

            // Measure how much we are pointed against any targets
            List<CGameObject> gameObjects = new List<CGameObject>();
            // Gathers the candidates inside the cone. Each one is then tested exactly against the
            // cone below, and only objects that carry an enemy controller count.
            _GameObject.Scene.PhysicsGatherGameObjects(start, rayVector, _SoftAimAngle, gameObjects);
            Vector2 targetAxis = Vector2.Zero;
            float distance = 0.0f;
            float intersectPercent = 1.0f;
            // If no enemy qualifies, the assisted direction falls back to the unassisted aim.
            Vector2 softAimVector = _AimVector;
            float softAmount = 0.0f;
            for (int i = 0; i < gameObjects.Count; ++i)
            {
                BEEnemyController enemyController = gameObjects[i].FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
                if (enemyController != null)
                {
                    if (MathHelper.IntersectConeVsRectangle(start, rayVector, _SoftAimAngle, enemyController.GameObject.CollisionBoxWorld, ref targetAxis, ref distance, ref intersectPercent))
                    {
                        // Weighs each hit by how closely it lines up with the aim, with the dot
                        // product clamped to 0..1. Because softAmount starts at 0, only a positive
                        // alignment can win. The best-aligned enemy takes the assist, and on a tie
                        // the first one found keeps it.
                        float fraction = MathHelper.Saturate(Vector2.Dot(_AimVector, Vector2.Normalize(targetAxis)));
                        if (fraction > softAmount)
                        {
                            softAmount = fraction;
                            softAimVector = targetAxis;
                        }
                        if (Globals.DrawDebug)
                        {
                            // Debug labels are queued every frame for each enemy that was tested.
                            // "Hit" means inside the cone and "Miss" means gathered but outside
                            // it.
                            SceneDrawer.AddString(EBlendMode.Hud, Globals.FontNormalOutline, "Hit", enemyController.GameObject.LocationWorld, Color.LimeGreen, 0.25f, Vector2.Zero, 0.75f, 0.0f);
                        }
                    }
                    else
                    {
                        if(Globals.DrawDebug)
                        {
                           SceneDrawer.AddString(EBlendMode.Hud, Globals.FontNormalOutline, "Miss", enemyController.GameObject.LocationWorld, Color.Red, 0.25f, Vector2.Zero, 0.75f, 0.0f);
                        }
                    }
                }
            }

            #region Soft Aim Vector
           // This is how we assist gamepad players

            // Update the soft aim vector
            softAimVector.Normalize();
            // AimVector returns this assisted direction for shooting, while RealAimVector stays
            // the raw input.
            _SoftAimVector = softAimVector;
            if (Globals.DrawDebug)
            {
                // The debug line is drawn 1600 units long, slightly past the 1500-unit ray, so its
                // end shows beyond the traced range.
                SceneDrawer.AddLine(start, start + _SoftAimVector * 1600, Color.White);
            }
            #endregion
		}

        /// <summary>
        /// Draw the behavior
        /// </summary>
        public override void Draw()
        {
        }
        #endregion
    }
}
