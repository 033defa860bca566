/*
 * Exercises enemy AI, projectile splash damage and enemy save and load against the one engine held
 * in Globals. The play-state tests first reset the player and load the first room through the
 * current play state's scene, then place enemies of a test-only entry and step the scene with
 * repeated Update calls. Those tests end by deactivating what they placed and updating once more
 * so the objects leave the scene. The save test builds its enemy outside any scene and round-trips
 * it through a memory stream.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Wellalor.Game;
using Wellalor.Game.AI_Modules;
using Wellalor.Game.Behavior;
using Wellalor.Game.Database;
using Wellalor.State;
using Xunit;

namespace Wellalor.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection run their tests one at a time, which these tests need,
    /// since they all change the shared Globals.
    /// </summary>
    [Collection("Engine")]
    public class BehaviorTests
    {
        EngineFixture _Engine;

        public BehaviorTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        /// <summary>
        /// A fresh player in the first room, loaded by the play state's scene as a room change
        /// does. The tests' enemy and its weapon are entries of their own, added to the loaded
        /// databases, so what the tests check does not move with the shipped Grunt's values.
        /// </summary>
        static CScene EnterFirstRoom()
        {
            // The databases outlive a single test, so the check adds the test entries only once
            // per run instead of once per test with a repeated ID.
            if (Globals.CharacterDatabase.FindCharacterEntry("TestGrunt") == null)
            {
                CCharacterEntry Grunt = new CCharacterEntry();
                Grunt.ID = "TestGrunt";
                Grunt.CollisionSize = new Vector2(50, 100);
                Grunt.MaxHealth = 20;
                Grunt.MoveSpeed = 4;
                Globals.CharacterDatabase.CharacterEntryList.Add(Grunt);
                Globals.CharacterDatabase.RebuildDictionary();

                CWeaponEntry Gun = new CWeaponEntry();
                Gun.ID = "TestGruntGun";
                Gun.Damage = 10;
                Gun.Speed = 20;
                Globals.WeaponDatabase.WeaponEntryList.Add(Gun);
                Globals.WeaponDatabase.RebuildDictionary();
            }

            // The current state must be a CPlayState; otherwise the as-cast gives null and reading
            // Scene throws.
            CScene Scene = (Globals.StateManager.State as CPlayState).Scene;
            // The player state is reset before the room loads, so health and unlocks do not carry
            // over from an earlier test.
            Globals.PlayerState.New();
            Scene.SetNextRoom(Globals.Configuration.FirstRoomSource, "PlayerSpawn", Vector2.Zero, Vector2.Zero, false);
            Scene.Update();
            return Scene;
        }

        /// <summary>
        /// An enemy of the test entry, added to the scene (if one is given) but not yet started,
        /// so modules can be added first.
        /// </summary>
        static BEEnemyController PlaceEnemy(CScene Scene, Vector2 Location)
        {
            // With a null scene the object belongs to no scene, which the save and load test
            // relies on.
            CGameObject Enemy = new CGameObject(Scene);
            Enemy.Location = Location;
            BECharacter Character = new BECharacter(Enemy);
            Character.Team = "Enemies";
            Character.CharacterEntryID = "TestGrunt";
            return new BEEnemyController(Enemy);
        }

        static T AddModule<T>(BEEnemyController Controller, string TypeCode) where T : IAIModule
        {
            // Modules are added in list order; that order is what the save and load test expects
            // back at indices 0, 1 and 2.
            T Module = IAIModule.New(TypeCode, Controller) as T;
            Controller.AIModuleList.Add(Module);
            return Module;
        }

        [Fact]
        public void EnemyPatrolsIntoSightThenShootsAndDamagesThePlayer()
        {
            CScene Scene = EnterFirstRoom();
            Vector2 Player = Globals.PlayerGameObject.LocationWorld;
            float Health = Globals.PlayerState.Health;

            // The enemy starts 700 right of the player, beyond the 500 sensor range, and patrols
            // between 100 and 700 right of the player; the 600 shooting distance exceeds the
            // sensor range, so it fires as soon as it sees the player. One shot, then a 5000
            // reload, limits the fire.
            BEEnemyController Enemy = PlaceEnemy(Scene, Player + new Vector2(700, 0));
            AIMSensor Sensor = AddModule<AIMSensor>(Enemy, AIMSensor.TypeCode);
            Sensor.SensorRange = 500;
            Sensor.AITargetTeam = "Wellalor";
            AddModule<AIMPatrol>(Enemy, AIMPatrol.TypeCode).PatrolRange = new Vector2(Player.X + 100, Player.X + 700);
            AIMShooter Shooter = AddModule<AIMShooter>(Enemy, AIMShooter.TypeCode);
            Shooter.ShootingDistance = 600;
            Shooter.ShotLimit = 1;
            Shooter.ReloadLimit = 5000;
            Shooter.WeaponType = "TestGruntGun";
            Enemy.GameObject.Start();

            // Out of sight it patrols towards the player; in sight it stops and fires.
            for (int i = 0; i < 10; i++) Scene.Update();
            // After 10 updates it has not yet seen the player but has already moved left.
            Assert.False(Enemy.Active);
            Assert.True(Enemy.GameObject.LocationWorld.X < Player.X + 700);

            // The loop stops on the first health drop, or after 120 updates.
            for (int i = 0; i < 120 && Globals.PlayerState.Health == Health; i++) Scene.Update();
            Assert.True(Enemy.Active);
            Assert.Same(Globals.PlayerGameObject, Sensor.CurrentTarget);
            Assert.True(Globals.PlayerState.Health < Health);

            Enemy.GameObject.Active = false;
            Scene.Update();
        }

        [Fact]
        public void ProjectileSplashDamagesOnlyWithinItsRadiusAndNotTheCharacterItHit()
        {
            CScene Scene = EnterFirstRoom();
            float Y = Scene.LevelSize.Bottom - 50;
            BEEnemyController Hit = PlaceEnemy(Scene, new Vector2(1500, Y));
            BEEnemyController Near = PlaceEnemy(Scene, new Vector2(1620, Y));
            BEEnemyController Far = PlaceEnemy(Scene, new Vector2(1900, Y));
            Hit.GameObject.Start();
            Near.GameObject.Start();
            Far.GameObject.Start();

            CGameObject Shot = new CGameObject(Scene);
            Shot.Location = new Vector2(1300, Y);
            Shot.Velocity = new Vector2(20, 0);
            BEProjectile Projectile = new BEProjectile(Shot);
            // The shot moves 20 per update from 1300, so it reaches Hit at 1500 well within the
            // 30-update limit.
            Projectile.DamageUnit = new CDamageUnit(null, "Wellalor", "Rebels", 5, EDamageType.Ballistic, 0, 0);
            Projectile.SplashDamage = 7;
            Projectile.SplashRadius = 200;
            Shot.Start();

            for (int i = 0; i < 30 && Shot.Active; i++) Scene.Update();
            Assert.False(Shot.Active);
            // Hit loses only the direct 5 (20 to 15), not the splash too; Near, 120 away, is
            // inside the 200 radius and loses 7 (20 to 13); Far, 400 away, stays at 20.
            Assert.Equal(15, Hit.CurrentHealth);
            Assert.Equal(13, Near.CurrentHealth);
            Assert.Equal(20, Far.CurrentHealth);

            Hit.GameObject.Active = Near.GameObject.Active = Far.GameObject.Active = false;
            Scene.Update();
        }

        [Fact]
        public void EnemyControllerSavedAndLoadedKeepsItsModulesAndSettings()
        {
            // The controller is never started, so only its saved fields matter here.
            BEEnemyController Controller = PlaceEnemy(null, Vector2.Zero);
            Controller.LeftFacing = false;
            Controller.HideHealthBar = true;
            AIMSensor Sensor = AddModule<AIMSensor>(Controller, AIMSensor.TypeCode);
            Sensor.SensorRange = 450;
            Sensor.AITargetTeam = "Wellalor";
            AddModule<AIMPatrol>(Controller, AIMPatrol.TypeCode).PatrolRange = new Vector2(100, 900);
            AIMShooter Shooter = AddModule<AIMShooter>(Controller, AIMShooter.TypeCode);
            Shooter.ShootingDistance = 600;
            Shooter.ShotLimit = 3;
            Shooter.WeaponType = "TestGruntGun";

            MemoryStream Stream = new MemoryStream();
            Controller.GameObject.Save(Stream);
            CGameObject Loaded = new CGameObject(null);
            // The load reads a copy of the saved bytes through a stream that cannot be written,
            // starting at position 0.
            Loaded.Load(new MemoryStream(Stream.ToArray(), false), null);

            BEEnemyController LoadedController = Loaded.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
            Assert.False(LoadedController.LeftFacing);
            Assert.True(LoadedController.HideHealthBar);
            Assert.Equal(3, LoadedController.AIModuleList.Count);
            AIMSensor LoadedSensor = Assert.IsType<AIMSensor>(LoadedController.AIModuleList[0]);
            // These checks show that loading also restores the links: the first module becomes
            // SensorModule and points back at its controller.
            Assert.Same(LoadedSensor, LoadedController.SensorModule);
            Assert.Same(LoadedController, LoadedSensor.EnemyController);
            Assert.Equal(450, LoadedSensor.SensorRange);
            Assert.Equal("Wellalor", LoadedSensor.AITargetTeam);
            Assert.Equal(new Vector2(100, 900), Assert.IsType<AIMPatrol>(LoadedController.AIModuleList[1]).PatrolRange);
            AIMShooter LoadedShooter = Assert.IsType<AIMShooter>(LoadedController.AIModuleList[2]);
            Assert.Equal(600, LoadedShooter.ShootingDistance);
            Assert.Equal(3, LoadedShooter.ShotLimit);
            Assert.Equal("TestGruntGun", LoadedShooter.WeaponType);
        }
    }
}
