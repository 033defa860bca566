using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Wellalor.Graphics;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.AI_Modules
{
    /// <summary>
    /// T-1000-like bullet-deflecting shield, enveloping the whole bot. 
    /// The shield breaks if its HP runs out, stays up while the bot is not shooting, and recharges after breaking.
    /// </summary>
    class AIMShield : IAIModule
    {
        #region Static Properties
        
        /// <summary>
        /// Returns the type-code of AIMShield, which is "AIMShield".
        /// </summary>
        public static readonly string TypeCode = "AIMShield";

        #endregion

        #region Instance Properties

        private FXShield _ShieldRenderable;
        private float _ShieldDuration; //To help with things, the shield visibility/power is measured in seconds of duration.
        private float _ShieldDurationCurrent;
        private float _ShieldHealth;
        private bool _ShieldBroken = false;
        private float _ShieldRechargeRate; //NEGATIVE VALUES PERMITTED! 
        private float _ShieldMaxHealth;

        private int _ShieldSize = 200;
        public int ShieldSize { get { return _ShieldSize; } set { _ShieldSize = value; } }
        private int _NumOfCells = 5;
        private bool UseSavedValue;
        public int NumOfCells { get { return _NumOfCells; } set { _NumOfCells = value; } }

        /*
         * IInstance Members
         */

        #region IInstance Members

        /// <summary>
        /// Returns the type-code of AIMShield, which is "AIMShield".
        /// </summary>
        public override string GetInstanceTypeCode() { return TypeCode; }


        #endregion

        /*
         * IPersist Members
         */

        #region IPersist Members

        /// <summary>
        /// The save method to be used for saving objects that contain this module.
        /// </summary>
        public override void Save(Wellalor.Data.CPropertyStream PropertyStream)
        {
            // Only the geometry is saved; duration, health and recharge rate are reset to fixed
            // values in Start.
            PropertyStream.Save_SInt32("ShieldSize", _ShieldSize);
            PropertyStream.Save_SInt32("NumOfCells", _NumOfCells);
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// The load method to be used for loading objects that contain this module.
        /// </summary>
        public override void Load(Wellalor.Data.CPropertyStream PropertyStream)
        {
            // Unknown properties are skipped, so a missing key keeps the default of 200 size or 5
            // cells.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("ShieldSize", Wellalor.Data.PropertyType.SInt32)) _ShieldSize = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("NumOfCells", Wellalor.Data.PropertyType.SInt32)) _NumOfCells = PropertyStream.Value_SInt32;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Constructs an empty Shield, which is built from the saved values when the module starts.
        /// </summary>
        public AIMShield()
        {
            activeType = false;
            UseSavedValue = true;
        }

        /// <summary>
        /// Constructs a Shield, with some minor default values.
        /// Note, fewer than 5 rows of cells are raised to 5.
        /// This is due to the cell generation algorithm.
        /// </summary>
        /// <param name="RowsOfCells">The rows of shield cells that the shield consists of.</param>
        /// <param name="RadiusOfShield">The radius of the shield that will be generated.</param>
        public AIMShield(int RowsOfCells, int RadiusOfShield)
        {
            activeType = false;
            // Fewer than 5 rows are raised to 5 to suit the cell generation.
            if (RowsOfCells < 5) RowsOfCells = 5;
            _NumOfCells = RowsOfCells;
            _ShieldSize = RadiusOfShield;
            _ShieldRenderable = new FXShield(RowsOfCells, RadiusOfShield);
            _ShieldRenderable.Texture = Globals.ResourceManager.LoadTexture2D("Textures/ShieldCell");
            _ShieldRenderable.Color = Color.Cyan;

            _ShieldDuration = 1.0f; //1 second of shielding per shot.
            _ShieldMaxHealth = 30;
            _ShieldHealth = _ShieldMaxHealth; //30 HP after 1 shot has to be destroyed.
            _ShieldRechargeRate = 0.0025f; //0.25% per update (~ 30 seconds for full recharge).
        }

        /// <summary>
        /// Builds the shield from the saved values, if the module was constructed empty.
        /// </summary>
        public override void Start()
        {
            base.Start();
            // Only the parameterless constructor sets UseSavedValue, so a shield built with
            // explicit rows and radius keeps them and is not rebuilt here.
            if (UseSavedValue)
            {
                // Built here rather than in the constructor so that sizes read by Load are used.
                _ShieldRenderable = new FXShield(_NumOfCells, _ShieldSize);
                _ShieldRenderable.Texture = Globals.ResourceManager.LoadTexture2D("Textures/ShieldCell");
                _ShieldRenderable.Color = Color.Cyan;

                _ShieldDuration = 1.0f; //1 second of shielding per shot.
                _ShieldMaxHealth = 30;
                _ShieldHealth = _ShieldMaxHealth; //30 HP after 1 shot has to be destroyed.
                _ShieldRechargeRate = 0.0025f; //0.25% per update (~ 30 seconds for full recharge).
            }
        }


        /// <summary>
        /// The update method, updating the shield and checking if it should still be activated.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        /// <param name="tController">The controller running it.</param>
        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if (!_ShieldBroken)
            {
                bool NoShootCheck = true;

                //Check the person's own shooting state.
                if (tController.IsShooting)
                { NoShootCheck = false; }
                //Check all their children!
                if (tController.GameObject.Children != null)
                {
                    BEEnemyRotationTurret _HasTurret;
                    foreach (CGameObject o in tController.GameObject.Children)
                    {
                        _HasTurret = o.FindBehavior(BEEnemyRotationTurret.TypeCode) as BEEnemyRotationTurret;
                        if (_HasTurret != null)
                        {
                            if (_HasTurret.IsShooting)
                            { NoShootCheck = false; }
                        }
                    }
                }
                // Any shot by the bot or by a child turret drains the duration, and it is
                // refreshed only on frames with no shooting at all.
                if (NoShootCheck)
                {
                    //just keep it activated.
                    _ShieldDurationCurrent = _ShieldDuration; //Full activation = 1 second left of activation.
                }
                else
                {
                    _ShieldDurationCurrent = MathHelper.Saturate(_ShieldDurationCurrent -
                        (float)(Globals.TimeManager.ElapsedGameTime.TotalSeconds));
                }
            }
            else
            {
                // While broken, the remaining duration drains toward zero and is clamped to [0,
                // 1], so the renderable fades out.
                _ShieldDurationCurrent = MathHelper.Saturate(_ShieldDurationCurrent -
                    (float)(Globals.TimeManager.ElapsedGameTime.TotalSeconds));
                // Recharge is per update, not per second: 0.0025 * 30 adds 0.075 HP a frame, so an
                // empty 30 HP shield needs 400 updates to refill.
                _ShieldHealth += _ShieldRechargeRate * _ShieldMaxHealth;
                // The shield comes back only at full health; until then BlockDamage finds the
                // duration at zero and lets all damage through.
                if (_ShieldHealth >= _ShieldMaxHealth)
                {
                    _ShieldHealth = _ShieldMaxHealth;
                    _ShieldBroken = false;
                }
            }

            // Strength is the share of duration left, from 0 to 1; with the 1 second duration it
            // equals _ShieldDurationCurrent.
            _ShieldRenderable.Strength = _ShieldDurationCurrent / _ShieldDuration;
            _ShieldRenderable.Update((float)Globals.TimeManager.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Draws the shield.
        /// </summary>
        public override void Draw(BEEnemyController tController)
        {
            _ShieldRenderable.Draw(tController.GameObject);
        }

        /// <summary>
        /// The methodic equivalent of hitting the shield with a bullet, this is perhaps the part that will most
        /// need pre-planned attention beyond the default level-editor, eventually.
        /// 
        /// If you throw a lot of high-value bombs, they'll reduce the shield quickly, of course.
        /// </summary>
        /// <param name="Damage">The damage unit representing the input rounds.</param>
        /// <returns>Returns the amount of damage not blocked by the shield (this should ideally always be 25%).</returns>
        public float BlockDamage(CDamageUnit Damage, BEEnemyController tController)
        {
            float AmountBlocked;
            float Damagetemp = Damage.Amount;
            // Blocks only while some duration is left; a broken or faded shield passes the full
            // damage.
            if (_ShieldDurationCurrent / _ShieldDuration > 0.0f)
            {
                AmountBlocked = Damagetemp * 0.75f; //This much damage is blocked.
                // Shield HP falls by the whole hit, not only the blocked 75%: a 40 damage hit lets
                // 10 through and still costs the 30 HP shield all of its health.
                _ShieldHealth -= Damagetemp;
                Damagetemp -= AmountBlocked;
            }
            
            // Checked on every hit, even when nothing was blocked, so a shield already at zero is
            // broken again and spawns particles again.
            if (_ShieldHealth <= 0.0f)
            {
                _ShieldBroken = true;
                _ShieldHealth = 0.0f;
                CGameObject _ShieldDestroyParticles = tController.GameObject.Scene.SpawnPrefab("ShieldBreakParticles", false, 
                    "", "", tController.GameObject.LocationWorld);
                // Zeroing the duration drops Strength to 0 at once and stops any further blocking.
                _ShieldDurationCurrent = 0.0f;
            }

            Vector2 delta = Vector2.Zero;
            // Damage with no source character pings from Vector2.Zero.
            if (Damage.Character != null)
            {
                delta = Damage.Character.GameObject.CenterWorld - tController.GameObject.CenterWorld;
                // Normalizing a zero-length vector would divide by zero, so a source at the bot's
                // own centre stays zero.
                if (delta.LengthSquared() > 0.0f) { delta.Normalize(); }
            }
            _ShieldRenderable.PingFromDirection(delta);

            return Damagetemp; //Return the amount that gets through.
        }
        //INTERSCENE HANDLING CODE
        #region Interscene Handling Code

        #endregion
        #region Inputs

        #endregion
        #region Outputs

        #endregion
    }
}
