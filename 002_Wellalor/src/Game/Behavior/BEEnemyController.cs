using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using Wellalor.Data;
using Wellalor.Game.AI_Modules;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Drives an enemy's BECharacter from its AI modules: the sensor and the modules fill in the
    /// movement for the frame, and the controller applies it, picks idle animations, takes damage
    /// and plays out the enemy's death.
    /// </summary>
    public class BEEnemyController : IAICharacterController
    {
        public static readonly string TypeCode = "BEEnemyController";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region Members

        private BESpriteEventController _AssaultAnimation;

        private Vector2 _FiringVector = Vector2.Zero;
        private Vector2 _FiringOrigin = Vector2.Zero;
        private float _MeleeDamage = 1.0f;
        private float _Armor = 0.0f;
        private float _StartingHealth = 20.0f;
        private float _CurrentHealth = 20.0f;
        private float _PostDeathFadeOut = 1000.0f;
        private float _DeathFadeTimer = 0.0f;
        private float _StunTimer = 0.0f;
        private float _StunLimit = 0.0f;
        private float _PoisonDamage = 0.0f;
        private float _PoisonTimer = 0.0f;

        private bool _Jumping = false;
        private bool _IsShooting = false;
        private bool _Panicked = false;
        private bool _TakingCover = false;
        private bool _IsStunned = false;
        private bool _IsDying = false;
        private bool _HideHealthBar = false;

        #endregion

        public BEEnemyController(CGameObject GameObject)
            : base(GameObject)
        {
        }

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public float MeleeDamage { get { return _MeleeDamage; } set { _MeleeDamage = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool Jumping { get { return _Jumping; } set { _Jumping = value; } }

        [System.ComponentModel.Browsable(false)]
        public float StartingHealth { get { return _StartingHealth; } set { _StartingHealth = value; } }

        [System.ComponentModel.Browsable(false)]
        public float CurrentHealth { get { return _CurrentHealth; } set { _CurrentHealth = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool IsDying { get { return _IsDying; } }

        [System.ComponentModel.Description("Set to true to hide the health bar drawn above this enemy.")]
        public bool HideHealthBar { get { return _HideHealthBar; } set { _HideHealthBar = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool Panicked { get { return _Panicked; } set { _Panicked = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool TakingCover { get { return _TakingCover; } set { _TakingCover = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool IsShooting { get { return _IsShooting; } set { _IsShooting = value; } }

        [System.ComponentModel.Browsable(false)]
        public Vector2 FiringVector { get { return _FiringVector; } set { _FiringVector = value; } }

        #endregion

        #region Behavior Methods

        /// <summary>
        /// Takes the stats from the character entry, registers with the character and starts the
        /// modules.
        /// </summary>
        public override void Start()
        {
            _CharacterBehavior = _GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            _CharacterBehavior.EnemyController = this;
            // A spawned prefab may be started twice; the handler is hooked only once.
            _CharacterBehavior.OnAnimationEnded -= _OnAnimationEnded;
            _CharacterBehavior.OnAnimationEnded += _OnAnimationEnded;

            if (_CharacterBehavior.CharacterEntry != null)
            {
                _StartingHealth = _CharacterBehavior.CharacterEntry.MaxHealth;
                _Armor = _CharacterBehavior.CharacterEntry.BaseArmor;
                _MoveSpeed = _CharacterBehavior.CharacterEntry.MoveSpeed;
                _MeleeDamage = _CharacterBehavior.CharacterEntry.MeleeDamage;
                _FiringOrigin = _CharacterBehavior.CharacterEntry.FiringOrigin;
                _PostDeathFadeOut = _CharacterBehavior.CharacterEntry.PostDeathFadeOut;
            }
            _CurrentHealth = _StartingHealth;

            _CollisionBoxes[0] = _GameObject.CollisionBox;
            _CollisionBoxes[1] = _GameObject.CollisionBox;

            _AssaultAnimation = null;
            _SearchForAssaultAnimation(_GameObject);

            _StartAIModules();

            if (_LeftFacing) _CharacterBehavior.PlayAnimation("IdleL", 0);
            else _CharacterBehavior.PlayAnimation("IdleR", 0);
        }

        public override void Update(GameTime gameTime)
        {
            float Elapsed = gameTime.ElapsedGameTime.Milliseconds;

            // Poison and the parasite drain wear health down over time, dying or not.
            if (_PoisonTimer > 0.0f)
            {
                _PoisonTimer -= Elapsed;
                _LoseHealth(_PoisonDamage * Elapsed / Globals.MillisecondsPerSecond);
                if (_PoisonTimer <= 0.0f)
                {
                    _PoisonTimer = 0.0f;
                    _GameObject.Poisoned = false;
                }
            }
            if (_CharacterBehavior.CurrentConfused && _CharacterBehavior.ConfuseDrain)
            {
                _LoseHealth(Globals.BasePlayerStats.ConfuseDrainRate * Elapsed);
            }

            if (_IsDying)
            {
                _UpdateDying(Elapsed);
                return;
            }

            _ClearMovement();

            if (_CharacterBehavior.ExistSFX != null && _CharacterBehavior.ExistSFX.SoundEffectInstance.State != SoundState.Playing)
            {
                _CharacterBehavior.ExistSFX.SoundEffectInstance.Play();
            }

            // A stunned enemy thinks and steers no more; it only slides to a stop, and forces
            // such as a vortex pull stay on its velocity.
            if (_IsStunned)
            {
                _StunTimer += Elapsed;
                if (_StunTimer >= _StunLimit)
                {
                    _IsStunned = false;
                    _StunTimer = 0.0f;
                }
                else
                {
                    if (_GameObject.Scene.LevelResistance < 1f)
                    {
                        if (_CharacterBehavior.OnGround) _GameObject.Velocity.X *= _GameObject.Scene.LevelResistance;
                        else _GameObject.Velocity.X *= _GameObject.Scene.LevelAirResistance;
                    }
                    return;
                }
            }

            // The sensor decides Active before any module reads it.
            if (_SensorModule != null)
            {
                _SensorModule.Update(gameTime, this);
            }
            for (int i = 0; i < _AIModuleList.Count; i++)
            {
                if (_AIModuleList[i] != _SensorModule)
                {
                    _AIModuleList[i].Update(gameTime, this);
                }
            }

            // Y follows the modules when one asked for it (a jump, a charge, a climb) and
            // always when gravity does not act on this enemy.
            _ApplyMovement(!_CharacterBehavior.GravityEnabled);

            if (_MovementVector.X != 0.0f && _CharacterBehavior.OnGround)
            {
                if (_CharacterBehavior.RunningSEffect != null) _CharacterBehavior.PlayRunningSEffect();
                if (_CharacterBehavior.IdleSEffect != null) _CharacterBehavior.IdleSEffect.Stop();
            }
            else
            {
                _CharacterBehavior.StopRunningSEffect();
                _CharacterBehavior.PlayIdleSEffect();
            }
        }

        public override void Draw()
        {
            if (_IsDying) return;

            foreach (IAIModule Module in _AIModuleList)
            {
                Module.Draw(this);
            }

            if (!_HideHealthBar)
            {
                Rectangle Box = _GameObject.CollisionBoxWorld;
                Rectangle Back = new Rectangle(Box.Center.X - 30, Box.Top - 16, 60, 6);
                Rectangle Fill = Back;
                Fill.Width = (int)(Back.Width * MathHelper.Saturate(_CurrentHealth / _StartingHealth));
                SceneDrawer.AddSprite(EBlendMode.Hud, Globals.Pixel, Back, Color.Black * 0.75f);
                SceneDrawer.AddSprite(EBlendMode.Hud, Globals.Pixel, Fill, Color.Red);
            }
        }

        public override void OnCollide(CGameObject collisionObject)
        {
            if (_IsDying) return;

            for (int i = 0; i < _AIModuleList.Count; i++)
            {
                _AIModuleList[i].OnCollide(collisionObject, this);
            }
        }

        #endregion

        #region Animation

        public void PlayAnimationRange(string AnimationID, int FrameIn, int FrameOut, int LoopCount)
        {
            _CharacterBehavior.PlayAnimationRange(AnimationID, FrameIn, FrameOut, LoopCount);
        }

        /// <summary>
        /// Sets off the sprite event controller of the child named "AssaultAnim", if there is one.
        /// </summary>
        public void PlayAssaultAnimation()
        {
            if (_AssaultAnimation != null) _AssaultAnimation.CallForAnimation();
        }

        /// <summary>
        /// Ends deployment once the deployment animation has played.
        /// </summary>
        private void _OnAnimationEnded(BECharacter Sender, string AnimationID)
        {
            if (AnimationID == "DeploymentL" || AnimationID == "DeploymentR")
            {
                foreach (IAIModule Module in _AIModuleList)
                {
                    AIMDeploy Deploy = Module as AIMDeploy;
                    if (Deploy != null) Deploy.EndDeployment();
                }
            }
        }

        private void _SearchForAssaultAnimation(CGameObject BaseObject)
        {
            if (BaseObject.Children != null)
            {
                foreach (CGameObject Child in BaseObject.Children)
                {
                    if (Child.Name == "AssaultAnim")
                    {
                        BESpriteEventController Controller = Child.FindBehavior(BESpriteEventController.TypeCode) as BESpriteEventController;
                        if (Controller != null)
                        {
                            _AssaultAnimation = Controller;
                            return;
                        }
                    }
                    _SearchForAssaultAnimation(Child);
                }
            }
        }

        #endregion

        #region Health and Damage

        /// <summary>
        /// Shields take their share first, armor removes its percentage of the rest, and the
        /// attacker becomes the sensor's target.
        /// </summary>
        public void DoDamage(CDamageUnit Damage)
        {
            if (_IsDying) return;

            float Amount = Damage.Amount;
            foreach (IAIModule Module in _AIModuleList)
            {
                AIMShield Shield = Module as AIMShield;
                if (Shield != null) Amount = Shield.BlockDamage(Damage, this);
            }

            // Armor is a percentage, reduced by the hit's penetration: 40 armor against 0.25
            // penetration removes 30%.
            Amount -= Amount * (_Armor * (1f - Damage.ArmorPenetrationPercent) * .01f);

            _CurrentHealth -= Amount;

            _GameObject.FlashTimer += _GameObject.FlashMax * (Amount / 25.0f);
            if (_GameObject.FlashTimer > _GameObject.FlashMax) _GameObject.FlashTimer = _GameObject.FlashMax;
            if (_GameObject.FlashTimer < _GameObject.FlashMin) _GameObject.FlashTimer = _GameObject.FlashMin;

            if (_CharacterBehavior.DamagedSEffect != null) _CharacterBehavior.PlayDamagedSEffect();

            // A stunning hit stops the enemy where it stands, as it does the player.
            if (Damage.StunTime > 0f)
            {
                StunEnemy(Damage.StunTime);
                _GameObject.Velocity.X = 0f;
            }

            if (Damage.Character != null && _SensorModule != null && Damage.Character.Team != _CharacterBehavior.Team)
            {
                _SensorModule.WasDamaged(Damage.Character.GameObject);
            }

            if (_CurrentHealth <= 0f) _Die();
        }

        /// <summary>
        /// Holds the enemy still for StunTime milliseconds; a longer stun already running is kept.
        /// </summary>
        public void StunEnemy(float StunTime)
        {
            if (_IsStunned && _StunLimit - _StunTimer > StunTime) return;

            _IsStunned = true;
            _StunTimer = 0f;
            _StunLimit = StunTime;
            _MovementVector = Vector2.Zero;
        }

        /// <summary>
        /// Damage is per second, Duration in milliseconds; a new poison replaces the old one.
        /// </summary>
        public void PoisonCharacter(float Damage, float Duration)
        {
            if (_IsDying) return;
            if (_CharacterBehavior.CharacterEntry != null && !_CharacterBehavior.CharacterEntry.CanBePoisoned) return;

            _PoisonDamage = Damage;
            _PoisonTimer = Duration;
            _GameObject.Poisoned = true;
        }

        private void _LoseHealth(float Amount)
        {
            if (_IsDying) return;

            _CurrentHealth -= Amount;
            if (_CurrentHealth <= 0f) _Die();
        }

        /// <summary>
        /// Plays the death animation once; Update removes the enemy when it has played and faded.
        /// </summary>
        private void _Die()
        {
            _IsDying = true;
            _IsShooting = false;
            _IsAssaulting = false;
            _MovementVector = Vector2.Zero;
            _GameObject.Velocity.X = 0f;
            _DeathFadeTimer = 0f;

            // Ending confusion puts the teams back and takes the parasite core off.
            if (_CharacterBehavior.CurrentConfused) _CharacterBehavior.ConfusedCounter = 0f;
            _CharacterBehavior.Actionable = false;

            StopAllSounds();
            _CharacterBehavior.PlayDeathSEffect();

            if (_LeftFacing) _CharacterBehavior.PlayAnimationSolo("DieL", 1);
            else _CharacterBehavior.PlayAnimationSolo("DieR", 1);
        }

        private void _UpdateDying(float Elapsed)
        {
            _GameObject.Velocity.X = 0f;

            string CurrentAnimation = GetCurrentAnimationID();
            if (CurrentAnimation == "DieL" || CurrentAnimation == "DieR") return;

            _DeathFadeTimer += Elapsed;
            if (_DeathFadeTimer >= _PostDeathFadeOut)
            {
                // A parasite core that took hold during the death goes with the enemy.
                if (_CharacterBehavior.CurrentConfused) _CharacterBehavior.ConfusedCounter = 0f;
                _GameObject.Poisoned = false;
                _GameObject.Active = false;
            }
            else
            {
                _CharacterBehavior.Color = Color.White * (1f - _DeathFadeTimer / _PostDeathFadeOut);
            }
        }

        #endregion

        #region Firing

        /// <summary>
        /// The character entry's firing origin is given for a left-facing enemy and mirrored
        /// when it faces right.
        /// </summary>
        public Vector2 GetFiringOrigin()
        {
            Vector2 Offset = _FiringOrigin;
            if (!_LeftFacing) Offset.X = -Offset.X;
            return _GameObject.LocationWorld + Offset;
        }

        /// <summary>
        /// Fires the named weapon at the object's centre for Duration milliseconds, whether or
        /// not the enemy has a target.
        /// </summary>
        public void FireWeaponAtGameObject(string WeaponID, CGameObject Target, float Duration)
        {
            _GetScriptShooter(WeaponID).FireOnScript(GetFiringOrigin(), Target.CenterWorld, Duration);
        }

        public void FireWeaponAtLocation(string WeaponID, Vector2 Location, float Duration)
        {
            _GetScriptShooter(WeaponID).FireOnScript(GetFiringOrigin(), Location, Duration);
        }

        public void StopAllSounds()
        {
            if (_CharacterBehavior == null) return;

            _CharacterBehavior.StopAllSounds();
            if (_CharacterBehavior.IdleSEffect != null) _CharacterBehavior.IdleSEffect.Stop();

            _StopWeaponSounds();
        }

        #endregion

        #region Save/Load

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("LeftFacing", _LeftFacing ? 1 : 0);
            PropertyStream.Save_SInt32("HideHealthBar", _HideHealthBar ? 1 : 0);

            _SaveAIModuleList(PropertyStream);

            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("LeftFacing", PropertyType.SInt32)) _LeftFacing = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("HideHealthBar", PropertyType.SInt32)) _HideHealthBar = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("AIModuleList", PropertyType.List)) _LoadAIModuleList(PropertyStream);
            }

            _FindSensorModule();
        }

        #endregion
    }
}
