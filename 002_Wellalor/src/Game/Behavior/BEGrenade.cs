/*
 * Drives a thrown grenade object in one of three modes. A fused grenade slows, spins and bounces
 * until its timer runs out. A proximity mine sticks on contact and waits for an enemy within
 * SenseRange. A vortex grenade, on its first detonation, stays put and pulls enemies in before its
 * real explosion. Start must run before Update, because it caches the sprite, the vortex settings
 * and the enemies present in the scene at that moment. ExplodeGrenade either arms the vortex or
 * spawns the explosion, effects and fragments and deactivates the object, while OnCollide supplies
 * bouncing and sticking.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Wellalor.Data;
using Wellalor.Game;
using Wellalor.Graphics;
using Wellalor.Manager;
using Wellalor.State;

namespace Wellalor.Game.Behavior
{
    class BEGrenade : IBehavior
    {        
        /// <summary>
        /// Team strings handed to the spawned explosion; cluster fragments keep these defaults
        /// rather than their parent's values.
        /// </summary>
        private string _BaseTeam = "Wellalor";
        private string _AllyTeam = "Rebels";
        
        public static readonly string TypeCode = "BEGrenade";

        /// <summary>
        /// Copied into the object's velocity in Start, so it sets the launch speed and must be
        /// assigned before Start runs.
        /// </summary>
        private Vector2 _PersistentVector;
        public Vector2 PresistentVector { get { return _PersistentVector; } set { _PersistentVector = value; } }

        private float _ExplosionLimit;

        /// <summary>
        /// The fuse limit in milliseconds, not the elapsed time. Cluster fragments divide it by 5
        /// to get a shorter fuse.
        /// </summary>
        public float ExplosionLimit { get { return _ExplosionLimit; } set { _ExplosionLimit = value; } }

        /// <summary>
        /// Milliseconds counted toward ExplosionLimit; only the fused mode advances it.
        /// </summary>
        private float _ExplosionTimer;
        
        private bool _HEGrenade = false;
        public bool HEGrenade { get { return _HEGrenade; } set { _HEGrenade = value; } }
        private bool _ClusterGrenade = false;
        public bool ClusterGrenade { get { return _ClusterGrenade; } set { _ClusterGrenade = value; } }
        private bool _ProximityMine = false;
        public bool ProximityMine { get { return _ProximityMine; } set { _ProximityMine = value; } }
        private bool _VortexGrenade = false;
        public bool VortexGrenade { get { return _VortexGrenade; } set { _VortexGrenade = value; } }
        private bool _StunGrenade = false;
        public bool StunGrenade { get { return _StunGrenade; } set { _StunGrenade = value; } }

        /// <summary>
        /// Vortex timing and pull strength are read from global stats in Start, not in the
        /// constructor.
        /// </summary>
        private float _VortexTimer;
        private float _VortexLimit;
        private float _VortexStrength;

        private float _StunTime;
        public float StunTime { get { return _StunTime; } set { _StunTime = value; } }

        /// <summary>
        /// Center-to-center distance; a mine left at the default of zero fires only when an enemy's
        /// center coincides with its own.
        /// </summary>
        private double _SenseRange;
        public double SenseRange { get { return _SenseRange; } set { _SenseRange = value; } }
        
        private float _Damage;
        public float Damage { get { return _Damage; } set { _Damage = value; } }
        
        /// <summary>
        /// Cooldown in milliseconds after a bounce sound; Update counts it down and
        /// PlayGrenadeBounceSFX will not play while it is above zero.
        /// </summary>
        private float BounceSFXTimer;

        BEStaticSprite image;
        /// <summary>
        /// Snapshot of the objects carrying BEEnemyController, filled once in Start; enemies added
        /// to the scene later are never detected, pulled or released.
        /// </summary>
        List<CGameObject> enemyList;
        
        public string BaseTeam { get { return _BaseTeam; } set { _BaseTeam = value; } }
        public string AllyTeam { get { return _AllyTeam; } set { _AllyTeam = value; } }

        /// <summary>
        /// Set by the first ExplodeGrenade call of a vortex grenade; from then on Update runs the
        /// pull phase, and the next ExplodeGrenade call takes the explosion branch.
        /// </summary>
        private bool _VortexActive;
        
        private SoundEffect _GrenadeExplodeSFX;
        private SoundEffect _GrenadeExplodeSFX1;
        private SoundEffect _GrenadeExplodeSFX2;

        private SoundEffect _GrenadeBounceSFX;
        private SoundEffect _GrenadeBounceSFX1;
        private SoundEffect _GrenadeBounceSFX2;

        private SoundEffect _GrenadeVortexSFX;

        /// <summary>
        /// The fuse comes from global stats here, so a caller can change it through ExplosionLimit
        /// any time after construction, as the cluster code does.
        /// </summary>
        public BEGrenade(CGameObject sourceObj) : base(sourceObj)
        {
            _ExplosionLimit = Globals.BasePlayerStats.GrenadeFuseTime;
            _ExplosionTimer = 0f;
        }
        
        public override void Start()
        {
             // The object must already carry a BEStaticSprite, since image is used without a null
             // check here, in OnCollide and in the cluster code.
             image = _GameObject.FindBehavior(BEStaticSprite.TypeCode) as BEStaticSprite;

             // Centering the origin makes the sprite spin about its middle, and the cluster code
             // adds this origin to get the fragment spawn point.
             if (image.Texture != null)
                image.Origin = new Vector2((float)(image.Texture.Width / 2), (float)(image.Texture.Height / 2));

             _GameObject.Velocity = _PersistentVector;

             _VortexTimer = 0f;
             _VortexLimit = Globals.BasePlayerStats.VortexTimeLimit;
             _VortexStrength = Globals.BasePlayerStats.VortexStrength;

             enemyList = new List<CGameObject>();

             foreach (CGameObject obj in _GameObject.Scene.GameObjectList)
             {
                 if (obj.FindBehavior(BEEnemyController.TypeCode) != null)
                     enemyList.Add(obj);
             }

             // Placed last, so the vortex radius overrides any SenseRange set by the caller.
             if(_VortexGrenade)
                SenseRange = Globals.BasePlayerStats.VortexRadius;
        }
        
        /// <summary>
        /// Any sound left null is skipped at play time, so a grenade that never gets this call,
        /// such as a cluster fragment, is silent.
        /// </summary>
        public void AssignSoundEffects(SoundEffect Exp, SoundEffect Exp1, SoundEffect Exp2,
            SoundEffect Bounce, SoundEffect Bounce1, SoundEffect Bounce2, SoundEffect Vortex)
        {
            _GrenadeExplodeSFX = Exp;
            _GrenadeExplodeSFX1 = Exp1;
            _GrenadeExplodeSFX2 = Exp2;

            _GrenadeBounceSFX = Bounce;
            _GrenadeBounceSFX1 = Bounce1;
            _GrenadeBounceSFX2 = Bounce2;

            _GrenadeVortexSFX = Vortex;
        }

        public override void Update(GameTime gameTime)
        {
            if (!_VortexActive)
            {
                // A mine scans only while at rest, which OnCollide brings about when it sticks; a
                // moving mine never detonates by proximity.
                if (_ProximityMine)
                {
                    if (_GameObject.Velocity == Vector2.Zero)
                        foreach (CGameObject enemyObj in enemyList)
                        {
                            double d = (enemyObj.CenterWorld.X - _GameObject.CenterWorld.X) * (enemyObj.CenterWorld.X - _GameObject.CenterWorld.X) +
                                (enemyObj.CenterWorld.Y - _GameObject.CenterWorld.Y) * (enemyObj.CenterWorld.Y - _GameObject.CenterWorld.Y);
                            d = Math.Sqrt(d);
                            // The loop stops after the first detonation, so ExplodeGrenade is
                            // called at most once per frame.
                            if (d <= SenseRange)
                            {
                                ExplodeGrenade();
                                break;
                            }
                        }
                }
                else
                {
                    ReduceVector();

                    // Milliseconds is only the millisecond part of the frame time: at 16 ms frames
                    // a 3000 ms fuse trips on frame 188 (188 × 16 = 3008), and a frame over one
                    // second adds only its remainder.
                    _ExplosionTimer += (float)gameTime.ElapsedGameTime.Milliseconds;

                    if (_ExplosionTimer >= _ExplosionLimit)
                    {
                        ExplodeGrenade();
                    }

                    // Rotation drops by 1 per frame when moving left and rises by 1 otherwise,
                    // including at zero horizontal speed.
                    if (_GameObject.Velocity.X < 0f)
                        _GameObject.Rotation -= 1f;
                    else
                        _GameObject.Rotation += 1f;
                }
            }
            else
            {
                // Pull phase: the grenade is pinned in place until the vortex timer reaches
                // VortexLimit. ExplodeGrenade then takes the explosion branch, because
                // _VortexActive is already set.
                _GameObject.Velocity = Vector2.Zero;

                _VortexTimer += (float)gameTime.ElapsedGameTime.Milliseconds;

                if (_VortexTimer < _VortexLimit)
                {
                    foreach (CGameObject enemyObj in enemyList)
                    {
                        BECharacter character = enemyObj.FindBehavior(BECharacter.TypeCode) as BECharacter;

                        if (character != null && !character.CheckImmunitiy("vortex"))
                        {
                            double d = (enemyObj.CenterWorld.X - _GameObject.CenterWorld.X) * (enemyObj.CenterWorld.X - _GameObject.CenterWorld.X) +
                                (enemyObj.CenterWorld.Y - _GameObject.CenterWorld.Y) * (enemyObj.CenterWorld.Y - _GameObject.CenterWorld.Y);
                            d = Math.Sqrt(d);

                            // Only enemies inside the radius but farther away than one pull step
                            // are moved. While the strength is not negative, the second test also
                            // keeps d above zero for the division below.
                            if (d <= SenseRange && d > _VortexStrength)
                            {
                                // Unit vector from grenade to enemy, scaled by the strength: an
                                // offset of (30, 40) with strength 5 gives d = 50, dx = 3, dy = 4.
                                double dx = ((enemyObj.CenterWorld.X - _GameObject.CenterWorld.X) / d) * (_VortexStrength);
                                double dy = ((enemyObj.CenterWorld.Y - _GameObject.CenterWorld.Y) / d) * (_VortexStrength);

                                // Halving the enemy's own velocity each frame before adding the
                                // reversed vector lets the pull dominate; with the numbers above,
                                // (-3, -4) is added toward the grenade.
                                enemyObj.Velocity -= enemyObj.Velocity * 0.5f;
                                enemyObj.Velocity += new Vector2((float)-dx, (float)-dy);

                                BEEnemyController controller = enemyObj.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
                                if (controller != null)
                                {
                                    // Gravity suspension and a 15 stun are reapplied every frame
                                    // while the enemy is being pulled; ExplodeGrenade clears the
                                    // suspension afterwards.
                                    controller.CharacterBehavior.GravitySuspended = true;
                                    controller.StunEnemy(15f);
                                }
                            }
                        }
                    }
                }
                else
                {
                    ExplodeGrenade();
                }
            }

            if (BounceSFXTimer > 0)
                BounceSFXTimer -= gameTime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// For vortex grenades the first call only arms the vortex and leaves the object alive; the
        /// second call, or any call for other grenades, explodes and deactivates it.
        /// </summary>
        private void ExplodeGrenade()
        {

            if (_VortexGrenade && !_VortexActive)
            {
                _VortexActive = true;
                BECharacter charBehave = _GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
                if (charBehave != null)
                    charBehave.GravityEnabled = false;
                if (_GrenadeVortexSFX != null)
                    _GrenadeVortexSFX.Play();

                _GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.GrenadeVortexParticle, false, "", "", _GameObject.LocationWorld);
            }
            else
            {
                // The explosion lives on a fresh object placed at the grenade's center, with
                // FollowTarget then set to this grenade's object.
                BEExplosion behaviorExplosion = new BEExplosion(new CGameObject(_GameObject.Scene) { Location = _GameObject.CenterWorld });

                float explosionSize = Globals.BasePlayerStats.GrenadeDetRadius;

                if (HEGrenade)
                    explosionSize = Globals.BasePlayerStats.GrenadeDetRadiusHE;

                float explosionDuration = Globals.BasePlayerStats.GrenadeDetTime;

                // Damage is recomputed from the base on every explosion, so a Damage value set
                // earlier is overwritten.
                _Damage = Globals.BasePlayerStats.GrenadeDetPower;

                // Each enabled mod multiplies by 1.5, independent of this grenade's own flags: a
                // base of 20 with two mods gives 20 × 1.5 × 1.5 = 45, and all four give about 5.06
                // times the base.
                if (Globals.PlayerState.CheckIfGrenadeModEnabled("ProxGrenade"))
                    _Damage *= 1.5f;
                if (Globals.PlayerState.CheckIfGrenadeModEnabled("VortexGrenade"))
                    _Damage *= 1.5f;
                if (Globals.PlayerState.CheckIfGrenadeModEnabled("ClusterGrenade"))
                    _Damage *= 1.5f;
                if (Globals.PlayerState.CheckIfGrenadeModEnabled("HEGrenade"))
                    _Damage *= 1.5f;

                behaviorExplosion.Initialize(explosionDuration, explosionSize, _BaseTeam, _AllyTeam, _Damage, EDamageType.Explosive, 0f, _StunTime);
                behaviorExplosion.FollowTarget = GameObject;

                string source = "";

                // Vortex wins over stun when both flags are set; the database entry supplies the
                // particle prefab path.
                if (VortexGrenade)
                    source = Globals.GrenadeModDatabase.FindGrenadeModEntry("VortexGrenade").ExplosionSource;
                else if (StunGrenade)
                    source = Globals.GrenadeModDatabase.FindGrenadeModEntry("StunGrenade").ExplosionSource;

                // An empty source falls back to the small explosion, while a null source from the
                // database skips the particle entirely.
                if (source == "")
                    source = "General/SmallExplosion";

                if (source != null && source != "")
                {
                    CGameObject expObj = _GameObject.Scene.SpawnPrefab(source, false, "", "", _GameObject.CenterWorld);
                    BEParticle part = expObj.FindBehavior(BEParticle.TypeCode) as BEParticle;

                    if (part != null)
                    {
                        // SizeB is set to 2.5 times the damage radius, for example 40 gives 100.
                        part.Particle.SizeB = explosionSize * 2.5f;
                    }
                }

                PlayGrenadeExplodeSFX();

                if (ClusterGrenade)
                {
                    System.Random rand = new System.Random();

                    for (int i = 0; i < 5; i++)
                    {
                        // Next(0, 1500) returns 0 to 1499, so after the shift and division the
                        // angle lies between -2.5 and about -1.0 radians.
                        float angle = rand.Next(0, 1500) - 2500;
                        angle /= 1000f;

                        Vector2 vec;
                        // The sine is negative over that whole range, so every fragment starts
                        // with Y between about -35 and -21 and X between about -16 and 11; at -π/2
                        // the vector is (0, -35).
                        vec.X = (float)(20.0 * Math.Cos(angle));
                        vec.Y = (float)(35.0 * Math.Sin(angle));

                        CGameObject obj = new CGameObject(_GameObject.Scene);
                        obj.Location = _GameObject.LocationWorld + image.Origin;
                        Vector2 vector = vec;
                        obj.Velocity = vector;
                        
                        BECharacter charBehavior = new BECharacter(obj);
                        charBehavior.GravityEnabled = true;

                        BEStaticSprite spriteBehavior = new BEStaticSprite(obj);
                        spriteBehavior.TextureSource = "Textures\\Grenade1";

                        // The fragment's mode flags all stay false, so it behaves as a plain fused
                        // grenade and never spawns fragments of its own.
                        BEGrenade grenadeBehavior = new BEGrenade(obj);
                        grenadeBehavior.PresistentVector = vector;
                        grenadeBehavior.ExplosionLimit = grenadeBehavior.ExplosionLimit / 5;

                        obj.Start();
                    }
                }

                // Enemies that a vortex pulled, with their gravity suspended, have their motion
                // zeroed and gravity suspension cleared, so the vortex stun never lingers.
                foreach (CGameObject obj in enemyList)
                {
                    BEEnemyController controller = obj.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
                    if (controller != null && controller.CharacterBehavior.GravitySuspended)
                    {
                        obj.Velocity = Vector2.Zero;
                        controller.CharacterBehavior.GravitySuspended = false;
                        controller.MovementVector = Vector2.Zero;
                    }
                }

                // Only this branch deactivates the object; an arming vortex stays active through
                // its pull phase.
                _GameObject.Active = false;
            }
        }

        private void ReduceVector()
        {
            // Horizontal speed loses 1% per frame, leaving about 37% after 100 frames (0.99^100).
            _GameObject.Velocity.X = _GameObject.Velocity.X * 0.99f;

            // Rising speed (negative Y) is cut by an extra 0.25 per frame; falling speed is left
            // alone.
            if (_GameObject.Velocity.Y < 0f)
                _GameObject.Velocity.Y += 0.25f;
        }

        /// <summary>
        /// Mines stop and switch off gravity on a valid contact so that Update's proximity scan can
        /// begin. Other grenades bounce off platforms and obstructors, and reverse X on a collision
        /// reported against their own object.
        /// </summary>
        public override void OnCollide(CGameObject collisionObject)
        {
            if (_ProximityMine)
            {
                // Self-collisions and obstructors make the mine stick at once; a platform does so
                // only when the position is at or below the surface height minus the sprite
                // height.
                if (collisionObject == _GameObject || collisionObject.CollisionType == ECollisionType.Platform || collisionObject.CollisionType == ECollisionType.Obstructor)
                {
                    if (collisionObject.CollisionType == ECollisionType.Platform)
                    {
                        BEPlatform platform = collisionObject.FindBehavior(BEPlatform.TypeCode) as BEPlatform;
                        BEStaticSprite sprite = _GameObject.FindBehavior(BEStaticSprite.TypeCode) as BEStaticSprite;
                        if (platform != null && sprite != null)
                        {
                            if (_GameObject.LocationWorld.Y >= platform.GetHeight(_GameObject.LocationWorld.X) - sprite.Height)
                            {
                                _GameObject.Velocity = Vector2.Zero;
                                BECharacter Charac = _GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
                                if (Charac != null)
                                    Charac.GravityEnabled = false;
                            }
                        }

                    }
                    else
                    {
                        _GameObject.Velocity = Vector2.Zero;
                        BECharacter Charac = _GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
                        if (Charac != null)
                            Charac.GravityEnabled = false;
                    }
                }
            }
            else
            {
                if (collisionObject == _GameObject)
                {
                    _GameObject.Velocity.X = -_GameObject.Velocity.X;

                    PlayGrenadeBounceSFX();
                }

                if (collisionObject.CollisionType == ECollisionType.Platform)
                {
                    BEPlatform platform = collisionObject.FindBehavior(BEPlatform.TypeCode) as BEPlatform;

                    if (platform != null)
                    {
                        // The test point sits 60% of the sprite height below the location; larger
                        // Y is lower, so objectY >= platformHeight means the surface has been
                        // reached.
                        float objectY = _GameObject.LocationWorld.Y + image.Height * 0.6f;
                        float platformHeight = platform.GetHeight(_GameObject.LocationWorld.X);

                        // Bounces only when velocity plus one step of level gravity is zero or
                        // downward, so a grenade rising through the platform is not reflected.
                        if (objectY >= platformHeight)
                            if (_GameObject.Velocity.Y + GameObject.Scene.LevelGravity >= 0f)
                            {
                                // A falling grenade rebounds at 85%, so Y of 10 becomes -8.5.
                                // Otherwise Y becomes -(0.85 g) - (vy + g); with g = 2 and vy = -1
                                // that is -1.7 - 1 = -2.7.
                                if (_GameObject.Velocity.Y > 0f)
                                    _GameObject.Velocity.Y = (float)(-_GameObject.Velocity.Y * 0.85);
                                else
                                    _GameObject.Velocity.Y = -(GameObject.Scene.LevelGravity * 0.85f) - (_GameObject.Velocity.Y + GameObject.Scene.LevelGravity);
                            }

                        PlayGrenadeBounceSFX();
                    }
                }

                if (collisionObject.CollisionType == ECollisionType.Obstructor)
                {
                    // Landing on top allows 5 units of tolerance; hitting the underside while
                    // rising only stops vertical motion; side hits reverse X according to the
                    // direction of travel.
                    if (_GameObject.Velocity.Y + GameObject.Scene.LevelGravity >= 0f && (_GameObject.CollisionBoxWorld.Bottom >= collisionObject.CollisionBoxWorld.Top - 5 &&
                        _GameObject.CollisionBoxWorld.Top <= collisionObject.CollisionBoxWorld.Top))
                    {
                        // A grenade falling at 10 rebounds at -8.5; otherwise Y becomes -(vy + g),
                        // with no 85% loss.
                        if (_GameObject.Velocity.Y > 0f)
                            _GameObject.Velocity.Y = (float)(-_GameObject.Velocity.Y * 0.85);
                        else
                            _GameObject.Velocity.Y = -(_GameObject.Velocity.Y + GameObject.Scene.LevelGravity);
                    }
                    else if (_GameObject.Velocity.Y < 0f && (_GameObject.CollisionBoxWorld.Bottom >= collisionObject.CollisionBoxWorld.Bottom &&
                        _GameObject.CollisionBoxWorld.Top <= collisionObject.CollisionBoxWorld.Bottom))
                        _GameObject.Velocity.Y = 0f;

                    else if (_GameObject.Velocity.X > 0f && (_GameObject.CollisionBoxWorld.Right >= collisionObject.CollisionBoxWorld.Left &&
                        _GameObject.CollisionBoxWorld.Left <= collisionObject.CollisionBoxWorld.Left))
                        _GameObject.Velocity.X = -_GameObject.Velocity.X;
                    else if (_GameObject.Velocity.X < 0f && (_GameObject.CollisionBoxWorld.Right >= collisionObject.CollisionBoxWorld.Right &&
                        _GameObject.CollisionBoxWorld.Left <= collisionObject.CollisionBoxWorld.Right))
                        _GameObject.Velocity.X = -_GameObject.Velocity.X;
                }

                // Runs on every collision; once a platform bounce has played a sound, the 250 ms
                // cooldown keeps this second call silent.
                PlayGrenadeBounceSFX();
            }
        }

        /// <summary>
        /// Above 0.65 picks the third sound, above 0.32 the second, else the first, roughly
        /// 35/33/32 percent. A null choice falls through to the next test, so a missing third sound
        /// yields the second.
        /// </summary>
        private void PlayGrenadeExplodeSFX()
        {
            double rand = Globals.Random.NextDouble();

            if (rand > 0.65 && _GrenadeExplodeSFX2 != null)
            {
                _GrenadeExplodeSFX2.Play();
            }
            else if (rand > 0.32 && _GrenadeExplodeSFX1 != null)
            {
                _GrenadeExplodeSFX1.Play();
            }
            else if (_GrenadeExplodeSFX != null)
            {
                _GrenadeExplodeSFX.Play();
            }
        }

        private void PlayGrenadeBounceSFX()
        {
            // Plays only after a strong upward rebound: falling at 10 rebounds to -8.5 and sounds,
            // while falling at 9 gives -7.65 and stays silent.
            if (BounceSFXTimer <= 0f && _GameObject.Velocity.Y < -8)
            {
                // The cooldown starts before a variant is chosen, so it runs even when every
                // bounce sound is null.
                BounceSFXTimer = 250;
                double rand = Globals.Random.NextDouble();

                if (rand > 0.65 && _GrenadeBounceSFX2 != null)
                {
                    _GrenadeBounceSFX2.Play();
                }
                else if (rand > 0.32 && _GrenadeBounceSFX1 != null)
                {
                    _GrenadeBounceSFX1.Play();
                }
                else if (_GrenadeBounceSFX != null)
                {
                    _GrenadeBounceSFX.Play();
                }
            }
        }
    }
}
