/*
 * Runs an enemy's throw attack: when reloaded and the sensor's current target is within a
 * horizontal firing distance on the side the enemy faces, it enters a firing phase, waits a delay,
 * then spawns one projectile object aimed along an arc. Start fills the reload timer and finds an
 * optional "ThrowAnim" child animation controller. Each Update is either in the firing phase
 * (delay, a single throw, then StopFiring restarts the reload) or idle (reload counting, then the
 * range check). Settings round-trip through the property stream.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Game;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.AI_Modules
{
    class AIMThrow : IAIModule
    {
        public static readonly string TypeCode = "AIMThrow";

        #region CPropertyStreaming
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }
        public override void Save(Data.CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("FiringDistance", _FiringDistance);
            PropertyStream.Save_Float32x2("FiringVector", new Data.float2(_FiringLocation));
            PropertyStream.Save_Float32("FiringDelayTime", _FiringDelayTimeLimit);
            PropertyStream.Save_Float32("ReloadLimit", _ReloadLimit);
            PropertyStream.Save_Float32("VerticalRange", _VerticalRange);

            PropertyStream.Save_Float32("ThrowPower", _ThrowPower);
            // Stored as 1 or 0; Load treats any nonzero value as true.
            PropertyStream.Save_SInt32("DoesStun", (_DoesStun == true) ? 1 : 0);
            PropertyStream.Save_String("TossTexture", _TossTexture);
            PropertyStream.Save_Done();
        }
        public override void Load(Data.CPropertyStream PropertyStream)
        {
            // Reads entries until the stream is exhausted; entries whose name or type match none
            // of these checks are ignored, so absent keys keep the field's current value, such as
            // the default ThrowPower of 60.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("FiringDistance", Data.PropertyType.Float32)) _FiringDistance = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("FiringDelayTime", Data.PropertyType.Float32)) _FiringDelayTimeLimit = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ReloadLimit", Data.PropertyType.Float32)) _ReloadLimit = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ThrowPower", Data.PropertyType.Float32)) _ThrowPower = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("FiringVector", Data.PropertyType.Float32x2)) _FiringLocation = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("DoesStun", Data.PropertyType.SInt32)) _DoesStun = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("TossTexture", Data.PropertyType.String)) _TossTexture = PropertyStream.Value_String;
            }
        }
        #endregion

        private float _FiringDistance;
        /// <summary>
        /// Milliseconds since the firing phase began, compared against _FiringDelayTimeLimit.
        /// </summary>
        private float _FiringDelayTimer;
        private float _FiringDelayTimeLimit;
        /// <summary>
        /// Milliseconds since the last throw; a new range check happens only once it reaches
        /// _ReloadLimit.
        /// </summary>
        private float _ReloadTimer;
        private float _ReloadLimit;
        private float _ThrowPower = 60f;
        private float _VerticalRange;
        private CGameObject _TargetObj;
        private CGameObject _SourceAnimationObject;
        private Vector2 _FiringLocation;
        private Vector2 _TempVector;
        /// <summary>
        /// True from a successful range check until the throw; while set, the idle branch of Update
        /// is skipped.
        /// </summary>
        private bool _IsStaticFiring;
        private bool _DoesStun;
        /// <summary>
        /// Guards against a second throw within the same firing phase.
        /// </summary>
        private bool _HasFired;
        private BESpriteEventController _ThrowAnim;
        private string _TossTexture = "Characters//NanoCore//OilLamp";

        public AIMThrow()
        {
            activeType = true;
            _TempVector = Vector2.Zero;
            _IsStaticFiring = false;
        }

        #region Get/Set
        public float FiringDistance
        {
            get { return _FiringDistance; }
            set { _FiringDistance = value; }
        }
        public Vector2 FiringLocation
        {
            get { return _FiringLocation; }
            set { _FiringLocation = value; }
        }
        public float FiringDelayTime
        {
            get { return _FiringDelayTimeLimit; }
            set { _FiringDelayTimeLimit = value; }
        }
        public float ReloadLimit
        {
            get { return _ReloadLimit; }
            set { _ReloadLimit = value; }
        }
        public float ThrowPower
        {
            get { return _ThrowPower; }
            set { _ThrowPower = value; }
        }
        public bool DoesStun
        {
            get { return _DoesStun; }
            set { _DoesStun = value; }
        }
        public string TossTexture
        {
            get { return _TossTexture; }
            set { _TossTexture = value; }
        }
        #endregion

        public override void Start()
        {
            // Starting at the limit lets the first range check run on the first idle Update
            // instead of after a full reload.
            _ReloadTimer = _ReloadLimit;
            // Needs the module's controller to be set already, since the animation search starts
            // from its game object.
            SearchForAnim(_EnemyController.GameObject);
        }

        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            if (_IsStaticFiring)
            {
                // Adds the frame's millisecond component, so the delay and reload limits are in
                // milliseconds.
                _FiringDelayTimer += gameTime.ElapsedGameTime.Milliseconds;
                if (_FiringDelayTimer >= _FiringDelayTimeLimit && !_HasFired )
                {
                    _HasFired = true;
                    float BulletSpeed = _ThrowPower;
                    CGameObject ThrowObject = new CGameObject(tController.GameObject.Scene);
                    ThrowObject.Location = tController.GameObject.LocationWorld + FiringLocation;
                    BECharacter ThrowChar = new BECharacter(ThrowObject);

                    Vector2 Direction = new Vector2(-0.5f, -0.5f);
                    Direction *= BulletSpeed;
                    // X and Y are the launch direction and Z is the estimated flight time to the
                    // target's position at this moment.
                    Vector3 FiringSolution = GetFiringSolution(tController.GameObject.LocationWorld + FiringLocation, tController.SensorModule.CurrentTarget.LocationWorld, BulletSpeed);

                    ThrowObject.Velocity = new Vector2(FiringSolution.X, FiringSolution.Y) * BulletSpeed;

                    BEStaticSprite ThrowBE = new BEStaticSprite(ThrowObject);
                    ThrowBE.TextureSource = _TossTexture;
                    // Shifts the sprite and the collision box by half the sprite size so the
                    // projectile is centred on the spawn point.
                    ThrowBE.Position -= new Vector2(ThrowBE.Width / 2, ThrowBE.Height / 2);
                    ThrowObject.CollisionBox.X -= ThrowBE.Width / 2;
                    ThrowObject.CollisionBox.Y -= ThrowBE.Height / 2;

                    BEGrenade ThrowGrenade = new BEGrenade(ThrowObject);
                    ThrowGrenade.BaseTeam = tController.CharacterBehavior.Team;
                    ThrowGrenade.AllyTeam = tController.CharacterBehavior.AllyTeam;
                    ThrowGrenade.PresistentVector = new Vector2(FiringSolution.X,FiringSolution.Y) * BulletSpeed;
                    // Z is |dx| / speed, so this equals the horizontal distance to the target;
                    // e.g. dx = 300 at speed 60 gives 5 * 60 = 300.
                    ThrowGrenade.ExplosionLimit = FiringSolution.Z * BulletSpeed;
                    ThrowGrenade.SenseRange = 200;

                    BERibbon ThrowRibbon = new BERibbon(ThrowObject);
                    ThrowRibbon.Ribbon.ColorA = Color.Aqua;
                    ThrowRibbon.Ribbon.ColorB = Color.Blue;
                    ThrowRibbon.Ribbon.Length = 150;
                    ThrowRibbon.Ribbon.SizeA = 20f;
                    ThrowRibbon.Ribbon.SizeB = 5f;

                    // Started only after every behaviour is attached; StopFiring then makes the
                    // next throw wait a full reload.
                    ThrowObject.Start();
                    StopFiring(tController);
                }
            }
            else if (tController.Active == this.activeType)
            {
                if (_ReloadTimer < _ReloadLimit)
                    _ReloadTimer += gameTime.ElapsedGameTime.Milliseconds;
                else
                {
                    // xDistance is positive when the target is left of the enemy, so each branch
                    // fires only toward the facing side.
                    _TargetObj = tController.SensorModule.CurrentTarget;

                    float xDistance;
                    xDistance = tController.GameObject.CenterWorld.X - _TargetObj.CenterWorld.X;

                    // E.g. FiringDistance 400, enemy centre x 500, target 200: xDistance is 300,
                    // so the throw starts only if facing left.
                    if (xDistance > 0 && xDistance < _FiringDistance && tController.LeftFacing)
                    {
                        _IsStaticFiring = true;
                        _FiringDelayTimer = 0f;
                        _HasFired = false;
                        // The animation is optional; firing proceeds without it.
                        if (_ThrowAnim != null) _ThrowAnim.CallForAnimation();
                    }
                    else if (xDistance < 0 && xDistance > -_FiringDistance && !tController.LeftFacing)
                    {
                        _IsStaticFiring = true;
                        _FiringDelayTimer = 0f;
                        _HasFired = false;
                        if (_ThrowAnim != null) _ThrowAnim.CallForAnimation();
                    }
                }
            }
        }

        public void StopFiring(BEEnemyController tController)
        {
            // Ends the firing phase and restarts reloading from zero.
            _IsStaticFiring = false;
            _ReloadTimer = 0f;
        }

        /// <summary>
        /// Takes horizontal time as |dx| / Speed, raises the aim by 15 per time unit to offset
        /// drop, normalises (|dx|, |adjusted dy|) and restores the signs. Y is clamped to at most
        /// 0. E.g. origin (0,0), target (-300,0), speed 60: time 5, adjusted dy -75, magnitude
        /// about 309.2, result about (-0.970, -0.243, 5).
        /// </summary>
        private Vector3 GetFiringSolution(Vector2 originLoc, Vector2 destLoc, float Speed)
        {
            Vector2 arcVector = Vector2.Zero;
            Vector2 Distance = new Vector2(0,0);

            Distance = destLoc - originLoc;

            float horVelocity = Math.Abs(Distance.X);
            float horTime = horVelocity / Speed;
            float verDistance = Distance.Y - (horTime * 15);

            float Magnitude = (horVelocity * horVelocity) + (verDistance * verDistance);
            Magnitude = (float)Math.Sqrt(Magnitude);

            float verVelocity = Math.Abs(verDistance);
            float x = horVelocity / Magnitude;
            float y = verVelocity / Magnitude;

            arcVector.X = x;
            arcVector.Y = y;

            if (Distance.X < 0) arcVector.X = arcVector.X * -1;
            if (verDistance < 0) arcVector.Y = arcVector.Y * -1;

            // The vertical component can never be positive, so a throw never aims with positive Y.
            if (arcVector.Y > 0) arcVector.Y = 0;

            Vector3 retVector = new Vector3(arcVector.X, arcVector.Y, horTime);
            

            return retVector;

        }

        public override void Draw(BEEnemyController tController)
        {
        }

        /// <summary>
        /// Depth-first walk of the child tree: a child named "ThrowAnim" carrying a
        /// BESpriteEventController is stored and ends the loop at that level; other children are
        /// searched recursively.
        /// </summary>
        private void SearchForAnim(CGameObject BaseObject)
        {
            if (BaseObject.Children != null)
            {
                foreach (CGameObject ChildObject in BaseObject.Children)
                {
                    if (ChildObject.Name == "ThrowAnim")
                    {
                        BESpriteEventController SprBE = ChildObject.FindBehavior(BESpriteEventController.TypeCode) as BESpriteEventController;
                        if (SprBE != null)
                        {
                            _ThrowAnim = SprBE;
                            break;
                        }
                    }
                    SearchForAnim(ChildObject);
                }
            }
        }

    }
}
