using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Wellalor.Game;
using Wellalor.Game.Behavior;
using Wellalor.Game.Database;
using Wellalor.Game.Script;
using Wellalor.Interface;
using Wellalor.Manager;
using Wellalor.State;
using Xunit;

namespace Wellalor.Tests
{
    [Collection("Engine")]
    public class PlayTests
    {
        EngineFixture _Engine;

        public PlayTests(EngineFixture Engine)
        {
            _Engine = Engine;
        }

        static CPlayState PlayState { get { return Globals.StateManager.State as CPlayState; } }

        /// <summary>
        /// A fresh player in the first room, loaded by the play state's scene as a room change does.
        /// </summary>
        static CScene EnterFirstRoom()
        {
            CScene Scene = PlayState.Scene;
            Globals.PlayerState.New();
            Scene.SetNextRoom(Globals.Configuration.FirstRoomSource, "PlayerSpawn", Vector2.Zero, Vector2.Zero, false);
            Scene.Update();
            return Scene;
        }

        /// <summary>
        /// Runs the steps with the main menu put away, as once a game has started, so the program's
        /// frames update the world; the menu is put back as it was afterwards.
        /// </summary>
        static void InPlay(Action Steps)
        {
            object Menu = typeof(CPlayState).GetField("_MainMenuScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PlayState);
            List<KeyValuePair<FieldInfo, object>> Saved = new List<KeyValuePair<FieldInfo, object>>();
            for (Type T = Menu.GetType(); T != null; T = T.BaseType)
                foreach (FieldInfo F in T.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    Saved.Add(new KeyValuePair<FieldInfo, object>(F, F.GetValue(Menu)));
            ((IUserInterface)Menu).Showing = false;
            try
            {
                Steps();
            }
            finally
            {
                foreach (KeyValuePair<FieldInfo, object> Field in Saved)
                    Field.Key.SetValue(Menu, Field.Value);
            }
        }

        static TimeSpan _Time = TimeSpan.Zero;

        /// <summary>
        /// One update of the program's state as Game1 runs it, a 60th of a second long, with the
        /// given keys held.
        /// </summary>
        static void Frame(params Keys[] Held)
        {
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(Held) });
            _Time += TimeSpan.FromSeconds(1.0 / 60);
            Globals.StateManager.Update(new GameTime(_Time, TimeSpan.FromSeconds(1.0 / 60)));
        }

        static void Press(Keys Key)
        {
            Frame(Key);
            Frame();
        }

        /// <summary>
        /// The folder under the data folder where the program will look for it: it asks in lower
        /// case and takes that spelling first, then any spelling on disk.
        /// </summary>
        string DataFolder(params string[] Parts)
        {
            string Folder = Path.Combine(_Engine.Folder, "Data");
            foreach (string Part in Parts)
            {
                string Lower = Path.Combine(Folder, Part.ToLower());
                string Found = Directory.Exists(Folder) ? Array.Find(Directory.GetDirectories(Folder), D => string.Equals(Path.GetFileName(D), Part, StringComparison.OrdinalIgnoreCase)) : null;
                Folder = Directory.Exists(Lower) ? Lower : Found ?? Lower;
            }
            Directory.CreateDirectory(Folder);
            return Folder;
        }

        void WriteScript(string Name, string Text)
        {
            File.WriteAllText(Path.Combine(DataFolder("Scripts", "Tests"), Name + ".script"), Text);
        }

        /// <summary>
        /// The hacking screen's art, in sizes where the scanner starts over the middle of the 20
        /// columns (a 200 wide bevel holding 20 columns of 9).
        /// </summary>
        void WriteHackingTextures()
        {
            string Folder = DataFolder("Textures", "Hacking");
            foreach (var (Name, Width, Height) in new[] { ("new_hacking_bg_small", 220, 140), ("new_hacking_bevel_small", 200, 120),
                ("new_hacking_clear_node_small2", 9, 100), ("new_hacking_locked_node", 9, 100), ("new_scan_bar_small", 4, 100), ("KeyRequiredMessage", 200, 120) })
            {
                using (Texture2D Texture = new Texture2D(Globals.GraphicsDevice, Width, Height))
                using (Stream StreamOut = File.Create(Path.Combine(Folder, Name + ".png")))
                    Texture.SaveAsPng(StreamOut, Width, Height);
            }
        }

        /// <summary>
        /// A locked, hackable door over the player, leading back to the first room.
        /// </summary>
        static BEDoor PlaceHackableDoor(CScene Scene, int Difficulty)
        {
            CGameObject DoorObject = new CGameObject(Scene);
            DoorObject.Location = Globals.PlayerGameObject.CenterWorld;
            DoorObject.CollisionBox = new Rectangle(-60, -120, 120, 240);
            BEDoor Door = new BEDoor(DoorObject);
            Door.ConnectedRoom = Globals.Configuration.FirstRoomSource;
            Door.ConnectedSpawnPoint = "PlayerSpawn";
            Door.DoorLocked = true;
            Door.Hackable = true;
            Door.HackDifficulty = Difficulty;
            DoorObject.Start();
            return Door;
        }

        [Fact]
        public void DamagedEnemyLosesHealthAfterArmorThenDiesFadesAndIsRemoved()
        {
            CCharacterEntry Grunt = new CCharacterEntry();
            Grunt.ID = "PlayTestGrunt";
            Grunt.CollisionSize = new Vector2(50, 100);
            Grunt.MaxHealth = 20;
            Grunt.BaseArmor = 40;
            Grunt.PostDeathFadeOut = 200;
            Globals.CharacterDatabase.CharacterEntryList.Add(Grunt);
            Globals.CharacterDatabase.RebuildDictionary();
            try
            {
                CScene Scene = EnterFirstRoom();
                CGameObject Enemy = new CGameObject(Scene);
                Enemy.Location = Globals.PlayerGameObject.LocationWorld + new Vector2(400, 0);
                BECharacter Character = new BECharacter(Enemy);
                Character.Team = "Rebels";
                Character.CharacterEntryID = "PlayTestGrunt";
                BEEnemyController Controller = new BEEnemyController(Enemy);
                Enemy.Start();

                InPlay(() =>
                {
                    // The scene takes the new enemy in on its next update.
                    Frame();

                    // 40 armor against 0.25 penetration takes 30% off the hit.
                    Controller.DoDamage(new CDamageUnit(null, "Wellalor", "Rebels", 10, EDamageType.Ballistic, 0.25f, 0));
                    Assert.Equal(13, Controller.CurrentHealth, 3);
                    Assert.False(Controller.IsDying);

                    Controller.DoDamage(new CDamageUnit(null, "Wellalor", "Rebels", 30, EDamageType.Explosive, 1, 0));
                    Assert.True(Controller.IsDying);
                    Assert.Contains(Enemy, Scene.GameObjectList);

                    for (int i = 0; i < 60 && Scene.GameObjectList.Contains(Enemy); i++) Frame();
                    Assert.False(Enemy.Active);
                    Assert.DoesNotContain(Enemy, Scene.GameObjectList);
                });
            }
            finally
            {
                Globals.CharacterDatabase.CharacterEntryList.Remove(Grunt);
                Globals.CharacterDatabase.RebuildDictionary();
            }
        }

        [Fact]
        public void PlayerHitIsSharedWithARaisedShieldThenArmorAndABrokenShieldCannotBeRaised()
        {
            EnterFirstRoom();
            BEPlayerController Player = Globals.PlayerControllerBehavior;
            Globals.PlayerState.GetStat(EStat.ShieldChargeDecayRate).BaseValue = 0.5f;
            Globals.PlayerState.GetStat(EStat.ShieldChargeGatherRate).BaseValue = 0;
            Globals.PlayerState.GetStat(EStat.ShieldStrength).BaseValue = 100;
            Globals.PlayerState.GetStat(EStat.ArmorStrength).BaseValue = 20;
            Player.ShieldHealth = 100;

            // The shield is bound to a key, as the controls screen lets the player do.
            Globals.ControlManager.MapControlToInput(7, Buttons.None, Keys.K, MouseButtons.None);
            try
            {
                InPlay(() =>
                {
                    float Health = Globals.PlayerState.Health;

                    // Raised: the shield takes the whole hit, the decay rate's share of it is
                    // absorbed, and armor takes its percentage of the rest.
                    Press(Keys.K);
                    Assert.True(Player.ShieldStrength > 0);
                    Player.DoDamage(new CDamageUnit(null, "Rebels", "Enemies", 40, EDamageType.Energetic, 0, 0));
                    Assert.Equal(60, Player.ShieldHealth, 3);
                    Assert.Equal(Health - 16, Globals.PlayerState.Health, 3);

                    // A hit beyond what the shield has left breaks it.
                    Player.DoDamage(new CDamageUnit(null, "Rebels", "Enemies", 100, EDamageType.Ballistic, 0, 0));
                    Assert.True(Player.ShieldBroken);
                    Assert.Equal(0, Player.ShieldHealth);
                    Assert.Equal(Health - 56, Globals.PlayerState.Health, 3);

                    // Once it has dropped, a broken shield does not come up again; penetration
                    // halves what armor takes.
                    for (int i = 0; i < 40; i++) Frame();
                    Press(Keys.K);
                    Assert.Equal(0, Player.ShieldStrength);
                    Player.DoDamage(new CDamageUnit(null, "Rebels", "Enemies", 10, EDamageType.Melee, 0.5f, 0));
                    Assert.Equal(Health - 65, Globals.PlayerState.Health, 3);
                });
            }
            finally
            {
                Globals.ControlManager.MapControlToInput(7, Buttons.None, Keys.None, MouseButtons.Right);
                Globals.PlayerState.New();
            }
        }

        [Fact]
        public void QuickUseKeyAndItsHotKeyUseAHealthPackAndRunItsScript()
        {
            EnterFirstRoom();
            Globals.PlayerState.AddItem("HealthPack", 2, false);
            float HealthMax = Globals.PlayerState.GetStat(EStat.HealthMax).Value;
            Globals.PlayerState.Health = HealthMax - 100;

            InPlay(() => Press(Keys.T));

            // The shipped health pack's script gives 40.
            Assert.Equal(1, Globals.PlayerState.GetItemCount("HealthPack"));
            Assert.Equal(HealthMax - 60, Globals.PlayerState.Health, 3);

            // Bound to the third hot key, the 3 key uses it too.
            Globals.PlayerState.UnlockWeapon("Blaster");
            Globals.PlayerState.BindHotKeyToItem(2, "HealthPack");
            InPlay(() => Press(Keys.D3));

            Assert.Equal(0, Globals.PlayerState.GetItemCount("HealthPack"));
            Globals.PlayerState.New();
        }

        [Fact]
        public void ReducingGivesHalfTheNanoCostOfWhatIsRemovedAndFabricatingChargesOnlyForWhatFits()
        {
            // Machine gun rounds come in batches of 20 for 10 nano, up to 200.
            Globals.PlayerState.New();
            Globals.PlayerState.GetStat(EStat.NanoVolumeMax).BaseValue = 100;

            // Only 8 of a batch are held: all go, for 8/20 of half the cost.
            Globals.PlayerState.AddItem("MachineGunAmmo", 8, false);
            Globals.PlayerState.ReduceItemToNanoFluid("MachineGunAmmo");
            Assert.Equal(0, Globals.PlayerState.GetItemCount("MachineGunAmmo"));
            Assert.Equal(2, Globals.PlayerState.NanoVolume, 3);

            // With 190 held only 10 fit, and only they are paid for.
            Globals.PlayerState.NanoVolume = 20;
            Globals.PlayerState.AddItem("MachineGunAmmo", 190, false);
            Globals.PlayerState.FabricateItemFromNanoFluid("MachineGunAmmo");
            Assert.Equal(200, Globals.PlayerState.GetItemCount("MachineGunAmmo"));
            Assert.Equal(15, Globals.PlayerState.NanoVolume, 3);

            // A full stack costs nothing.
            Globals.PlayerState.FabricateItemFromNanoFluid("MachineGunAmmo");
            Assert.Equal(15, Globals.PlayerState.NanoVolume, 3);
            Globals.PlayerState.New();
        }

        [Fact]
        public void FinishedHackUnlocksTheDoorAndClosesTheHackingScreen()
        {
            WriteHackingTextures();
            CScene Scene = EnterFirstRoom();
            // Skill 8 above the difficulty switches on all 20 columns, so the scanner is over one
            // wherever it is.
            Globals.PlayerState.GetStat(EStat.HackingSkill).BaseValue = 9;
            BEDoor Door = PlaceHackableDoor(Scene, 1);

            InPlay(() =>
            {
                Press(Keys.E);
                Assert.NotNull(PlayState.HackingInterface);
                Assert.True(Door.DoorLocked);

                Press(Keys.Tab);
                Press(Keys.E);
                Assert.False(Door.DoorLocked);
                Assert.NotNull(PlayState.HackingInterface);

                // "Door Unlocked!" is confirmed, and the screen closes.
                Press(Keys.Enter);
                Assert.Null(PlayState.HackingInterface);
                Door.GameObject.Active = false;
                Frame();
            });
            Globals.PlayerState.New();
        }

        [Fact]
        public void MissedHackCostsAnAttemptAndTheLastAttemptLocksTheDoorOut()
        {
            WriteHackingTextures();
            CScene Scene = EnterFirstRoom();
            // Difficulty 12 with no skill switches on no column, so every press misses.
            Globals.PlayerState.GetStat(EStat.HackingSkill).BaseValue = 0;
            BEDoor Door = PlaceHackableDoor(Scene, 12);
            Door.HackAttemptLimit = 1;

            InPlay(() =>
            {
                Press(Keys.E);
                Press(Keys.Tab);
                Press(Keys.E);
                Assert.Equal(0, Door.HackAttemptLimit);
                Assert.True(Door.DoorLocked);

                // The lock-out notice is confirmed; the door no longer offers a hack.
                Press(Keys.Enter);
                Assert.Null(PlayState.HackingInterface);
                Press(Keys.E);
                Assert.Null(PlayState.HackingInterface);
                Assert.True(Door.DoorLocked);
                Door.GameObject.Active = false;
                Frame();
            });
        }

        [Fact]
        public void DialogueChoicePickedInTheMessageOverlayTakesItsBranch()
        {
            WriteScript("PlayDialogue",
                "ShowMessage(\"Guard\", \"Halt.\", \"Stay\", \"Leave\");\n" +
                "if (Global.Choice == 1) {\n" +
                "    Global.TestBranch = \"leave\";\n" +
                "} else {\n" +
                "    Global.TestBranch = \"stay\";\n" +
                "}\n");
            CScene Scene = EnterFirstRoom();
            CGameObject TriggerObject = new CGameObject(Scene);
            TriggerObject.Location = Globals.PlayerGameObject.CenterWorld;
            TriggerObject.CollisionBox = new Rectangle(-60, -120, 120, 240);
            BEScriptTrigger Trigger = new BEScriptTrigger(TriggerObject);
            Trigger.Trigger = BEScriptTrigger.ETrigger.OnPlayerTouch;
            Trigger.ActivationCountMax = 1;
            Trigger.ScriptSource = "Scripts/Tests/PlayDialogue";
            TriggerObject.Start();

            InPlay(() =>
            {
                for (int i = 0; i < 40; i++) Frame();
                Assert.True(PlayState.CharacterDialog.Showing);
                Assert.True(Trigger.IsScriptRunning);

                Press(Keys.Down);
                Press(Keys.Enter);
                Assert.False(PlayState.CharacterDialog.Showing);
                Assert.False(Trigger.IsScriptRunning);
                Assert.Equal("leave", C2Script.GlobalProperties["TestBranch"].ValueString);

                TriggerObject.Active = false;
                Frame();
            });
            Globals.PlayerState.New();
        }

        /// <summary>
        /// Holds the key down for one read of the controls and one update of the confirmation box
        /// and the screen, in the play state's order, then releases it for another.
        /// </summary>
        static void PressKey(IUserInterface Screen, Keys Key)
        {
            MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (List<Keys> KeyList in new[] { new List<Keys> { Key }, new List<Keys>() })
            {
                SetKeys.Invoke(null, new object[] { KeyList });
                Globals.ControlManager.Update();
                PlayState.ConfirmationBox.Update();
                Screen.Update();
            }
        }

        [Fact]
        public void UpgradeBoughtOnTheUpgradesTabSpendsNodesAndRaisesItsStatUnlessNodesAreShort()
        {
            CSkillEntry Toughness = new CSkillEntry();
            Toughness.ID = "PlayTestToughness";
            Toughness.Name = "Toughness";
            Toughness.ModifyStat = EStat.HealthMax;
            Toughness.ModifyOffset = 25;
            Toughness.Cost = 2;
            CSkillEntry Costly = new CSkillEntry();
            Costly.ID = "PlayTestCostly";
            Costly.Name = "Costly";
            Costly.ModifyStat = EStat.HealthMax;
            Costly.ModifyOffset = 100;
            Costly.Cost = 5;
            Globals.SkillDatabase.SkillEntryList.Add(Toughness);
            Globals.SkillDatabase.SkillEntryList.Add(Costly);
            Globals.SkillDatabase.RebuildDictionary();
            try
            {
                Globals.PlayerState.New();
                float HealthMax = Globals.PlayerState.GetStat(EStat.HealthMax).Value;
                Globals.PlayerState.AddItem("UpgradeNode", 3, false);

                IUserInterface PauseScreen = new IUserInterface();
                PauseScreen.Showing = true;
                UIPauseScreen_Upgrade Upgrades = new UIPauseScreen_Upgrade(PauseScreen);
                Upgrades.Showing = true;

                // Up from the first row wraps to the last, which costs more than is held: the
                // error is dismissed and nothing is spent.
                PressKey(Upgrades, Keys.Up);
                PressKey(Upgrades, Keys.Enter);
                PressKey(Upgrades, Keys.Enter);
                Assert.Null(Globals.PlayerState.GetSkillUnlock("PlayTestCostly"));
                Assert.Equal(3, Globals.PlayerState.GetItemCount("UpgradeNode"));

                // The row above is affordable: confirmed, it is bought and changes its stat.
                PressKey(Upgrades, Keys.Up);
                PressKey(Upgrades, Keys.Enter);
                PressKey(Upgrades, Keys.Enter);
                Assert.NotNull(Globals.PlayerState.GetSkillUnlock("PlayTestToughness"));
                Assert.Equal(1, Globals.PlayerState.GetItemCount("UpgradeNode"));
                Assert.Equal(HealthMax + 25, Globals.PlayerState.GetStat(EStat.HealthMax).Value, 3);
                Assert.False(PlayState.ConfirmationBox.Showing);
                Globals.PlayerState.New();
            }
            finally
            {
                Globals.SkillDatabase.SkillEntryList.Remove(Toughness);
                Globals.SkillDatabase.SkillEntryList.Remove(Costly);
                Globals.SkillDatabase.RebuildDictionary();
            }
        }

        [Fact]
        public void KilledPlayerBringsUpTheGameOverScreenWhichLeadsBackToFileSelect()
        {
            // A slot begun in this session is listed by its description on the way back.
            int Slot = CSaveManager.SaveGameSlotCount - 3;
            Globals.SaveManager.OpenGameAtSlot(Slot);
            EnterFirstRoom();
            FieldInfo GameOverField = typeof(CPlayState).GetField("_GameOverScreen", BindingFlags.NonPublic | BindingFlags.Instance);

            InPlay(() =>
            {
                Frame();
                Globals.PlayerControllerBehavior.DoDamage(new CDamageUnit(null, "Rebels", "Enemies", 10000, EDamageType.Explosive, 1, 0));
                Assert.Equal(0, Globals.PlayerState.Health);

                for (int i = 0; i < 300 && GameOverField.GetValue(PlayState) == null; i++) Frame();
                IUserInterface GameOver = GameOverField.GetValue(PlayState) as IUserInterface;
                Assert.NotNull(GameOver);
                Assert.True(GameOver.Showing);
                Assert.False(Globals.PlayerGameObject.Active);

                // Its first item, "Go to File Select", brings the player back and the menu up.
                Press(Keys.Enter);
                Assert.False(GameOver.Showing);
                Assert.True(Globals.PlayerGameObject.Active);
                object Menu = typeof(CPlayState).GetField("_MainMenuScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PlayState);
                Assert.True(((IUserInterface)Menu).Showing);
                Assert.Equal("FileSelect", Menu.GetType().GetField("_CurrentScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menu).ToString());
                object Option = ((Array)Menu.GetType().GetField("_FileSelect_Options", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Menu)).GetValue(Slot);
                Assert.Equal("New Game", Option.GetType().GetField("Text").GetValue(Option));

                // With the menu away again the faded screen is dropped.
                ((IUserInterface)Menu).Showing = false;
                Frame();
                Assert.Null(GameOverField.GetValue(PlayState));
            });
            Globals.SaveManager.CloseGame();
            Globals.SaveManager.DeleteGameAtSlot(Slot);
            Globals.PlayerState.New();
        }

        /// <summary>
        /// The player's shots spawned this frame and not yet taken into the scene.
        /// </summary>
        static List<BEProjectile> NewPlayerShots(CScene Scene)
        {
            List<BEProjectile> Shots = new List<BEProjectile>();
            foreach (CGameObject Object in Scene.AddGameObjectList)
            {
                BEProjectile Shot = Object.FindBehavior(BEProjectile.TypeCode) as BEProjectile;
                if (Shot != null && Shot.DamageUnit.Character == Globals.PlayerControllerBehavior.CharacterBehavior)
                    Shots.Add(Shot);
            }
            return Shots;
        }

        /// <summary>
        /// A standing enemy of the shipped Grunt entry, out of gravity's reach so it stays where it is put.
        /// </summary>
        static BEEnemyController PlaceStandingGrunt(CScene Scene, Vector2 Location)
        {
            CGameObject Enemy = new CGameObject(Scene);
            Enemy.Location = Location;
            BECharacter Character = new BECharacter(Enemy);
            Character.Team = "Enemies";
            Character.CharacterEntryID = "Grunt";
            Character.GravityEnabled = false;
            BEEnemyController Controller = new BEEnemyController(Enemy);
            Enemy.Start();
            return Controller;
        }

        /// <summary>
        /// In the first room with the weapon picked up, equipped and given the ammo, runs the steps
        /// in play with Fire bound to the L key, as the controls screen lets the player do.
        /// </summary>
        static void FiringWith(string WeaponID, int Ammo, Action<CScene, CWeaponEntry> Steps)
        {
            CScene Scene = EnterFirstRoom();
            CWeaponEntry Weapon = Globals.WeaponDatabase.FindWeaponEntry(WeaponID);
            Globals.PlayerState.UnlockWeapon(WeaponID);
            Globals.PlayerState.AddItem(Weapon.AmmoItemEntryID, Ammo, false);
            Globals.PlayerControllerBehavior.SetEquippedWeapon(WeaponID);
            Globals.ControlManager.MapControlToInput(5, Buttons.None, Keys.L, MouseButtons.None);
            try
            {
                InPlay(() => Steps(Scene, Weapon));
            }
            finally
            {
                Globals.ControlManager.MapControlToInput(5, Buttons.None, Keys.None, MouseButtons.Left);
                Globals.PlayerState.New();
            }
        }

        [Fact]
        public void ShotgunShotSpendsOneShellForItsPelletsAndBonusPelletsWithinItsReducedSpread()
        {
            FiringWith("Shotgun", 10, (Scene, Shotgun) =>
            {
                Globals.PlayerState.GetStat(EStat.ShotgunBonusPellets).BaseValue = 2;
                Globals.PlayerState.GetStat(EStat.SpreadReduction).BaseValue = 0.5f;

                Frame(Keys.L);
                List<BEProjectile> Pellets = NewPlayerShots(Scene);
                Assert.Equal(Shotgun.ProjectilesPerShotCount + 2, Pellets.Count);
                Assert.Equal(9, Globals.PlayerState.GetItemCount(Shotgun.AmmoItemEntryID));

                // Each pellet leaves up to half the spread off the aim, and they do not all fly alike.
                Vector2 Aim = Globals.PlayerControllerBehavior.EquippedWeapon.Direction;
                List<float> Angles = new List<float>();
                foreach (BEProjectile Pellet in Pellets)
                {
                    Vector2 Heading = Pellet.GameObject.Velocity;
                    float Angle = (float)Math.Atan2(Aim.X * Heading.Y - Aim.Y * Heading.X, Vector2.Dot(Aim, Heading));
                    Assert.True(Math.Abs(Angle) <= Shotgun.AccuracyHalfAngle * 0.5f * Math.PI / 180 + 0.0001, "pellet " + Angle);
                    Angles.Add(Angle);
                }
                Assert.Contains(Angles, Angle => Angle != Angles[0]);

                foreach (BEProjectile Pellet in Pellets) Pellet.GameObject.Active = false;
                Frame();
            });
        }

        [Fact]
        public void LaserBeamDamagesTheFirstEnemyOnItsLineAndNotOneBehindItOrOneOffIt()
        {
            FiringWith("LaserBeam", 50, (Scene, Laser) =>
            {
                Frame();
                Vector2 Origin = Globals.PlayerControllerBehavior.EquippedWeapon.Location;
                Vector2 Aim = Globals.PlayerControllerBehavior.EquippedWeapon.Direction;
                Vector2 Side = new Vector2(Aim.Y, -Aim.X);
                BEEnemyController OnLine = PlaceStandingGrunt(Scene, Origin + Aim * 400);
                BEEnemyController Behind = PlaceStandingGrunt(Scene, Origin + Aim * 700);
                BEEnemyController OffLine = PlaceStandingGrunt(Scene, Origin + Aim * 400 + Side * 300);
                Frame();

                // With the shipped one laser contact, the beam stops at the first enemy it meets.
                for (int i = 0; i < 20; i++) Frame(Keys.L);
                Assert.True(OnLine.CurrentHealth < OnLine.StartingHealth);
                Assert.Equal(Behind.StartingHealth, Behind.CurrentHealth);
                Assert.Equal(OffLine.StartingHealth, OffLine.CurrentHealth);

                OnLine.GameObject.Active = Behind.GameObject.Active = OffLine.GameObject.Active = false;
                Frame();
            });
        }

        [Fact]
        public void RocketLauncherFiresOnReleaseAndNotAgainUntilItHasReloaded()
        {
            FiringWith("RocketLauncher", 10, (Scene, Launcher) =>
            {
                // A tap fires one rocket; a second tap inside the reload fires none.
                Press(Keys.L);
                Press(Keys.L);
                Assert.Equal(9, Globals.PlayerState.GetItemCount(Launcher.AmmoItemEntryID));

                for (int i = 0; i < 60 * Launcher.ReloadTime; i++) Frame();
                Press(Keys.L);
                Assert.Equal(8, Globals.PlayerState.GetItemCount(Launcher.AmmoItemEntryID));

                foreach (BEProjectile Rocket in NewPlayerShots(Scene)) Rocket.GameObject.Active = false;
                Frame();
            });
        }

        [Fact]
        public void EnemyBlastHurtsThePlayerMostAtItsCentreAndLessTowardsItsEdge()
        {
            CScene Scene = EnterFirstRoom();
            Globals.PlayerState.GetStat(EStat.ArmorStrength).BaseValue = 0;
            Vector2 Centre = Globals.PlayerGameObject.CenterWorld;
            float Health = Globals.PlayerState.Health;

            // All of it at the centre, a quarter of it three quarters of the way out.
            Scene.ProcessExplosion(new CDamageUnit(null, "Rebels", "Enemies", 40, EDamageType.Explosive, 0, 0), Centre, 200, null);
            Assert.Equal(Health - 40, Globals.PlayerState.Health, 3);
            Scene.ProcessExplosion(new CDamageUnit(null, "Rebels", "Enemies", 40, EDamageType.Explosive, 0, 0), Centre + new Vector2(150, 0), 200, null);
            Assert.Equal(Health - 50, Globals.PlayerState.Health, 3);
            Globals.PlayerState.New();
        }

        /// <summary>
        /// Jumps from the ground, lets go, and presses jump again on the way up: true when that
        /// press sends the player upward faster than before it.
        /// </summary>
        static bool SecondJumpPressLifts(CGameObject Player)
        {
            for (int i = 0; i < 60; i++) Frame();
            Frame(Keys.Space);
            for (int i = 0; i < 6; i++) Frame();
            float Before = Player.Velocity.Y;
            Frame(Keys.Space);
            return Player.Velocity.Y < Before;
        }

        [Fact]
        public void JumpPressedAgainInTheAirLiftsThePlayerOnlyOnceDoubleJumpIsUnlocked()
        {
            EnterFirstRoom();
            CGameObject Player = Globals.PlayerGameObject;

            InPlay(() =>
            {
                Assert.False(SecondJumpPressLifts(Player));
                Globals.PlayerState.UnlockSkill("DoubleJump");
                Assert.True(SecondJumpPressLifts(Player));
            });
            Globals.PlayerState.New();
        }

        [Fact]
        public void JumpPressedInTheAirAfterAWallJumpLiftsThePlayerWithWallJumpAndDoubleJumpUnlocked()
        {
            CScene Scene = EnterFirstRoom();
            CGameObject Player = Globals.PlayerGameObject;
            BECharacter Character = Globals.PlayerControllerBehavior.CharacterBehavior;
            Globals.PlayerState.UnlockSkill("WallJump");
            Globals.PlayerState.UnlockSkill("DoubleJump");
            // The room's left edge counts as a wall.
            Player.Location += new Vector2(Scene.LevelSize.Left - Player.CollisionBoxWorld.Left, 0);

            InPlay(() =>
            {
                for (int i = 0; i < 60; i++) Frame();
                Frame(Keys.Space);
                for (int i = 0; i < 6; i++) Frame();
                Assert.True(Character.OnWallLeft);
                Frame(Keys.Space);
                Assert.True(Player.Velocity.X > 0);

                for (int i = 0; i < 6; i++) Frame();
                Assert.False(Character.OnWallLeft || Character.OnGround);
                float Before = Player.Velocity.Y;
                Frame(Keys.Space);
                Assert.True(Player.Velocity.Y < Before);
            });
            Globals.PlayerState.New();
        }

        /// <summary>
        /// Taps the skill key and lets a third of a second pass: how far the player went along X.
        /// </summary>
        static float SkillTapDistance(CGameObject Player)
        {
            float Start = Player.LocationWorld.X;
            Frame(Keys.C);
            for (int i = 0; i < 20; i++) Frame();
            return Math.Abs(Player.LocationWorld.X - Start);
        }

        [Fact]
        public void DashPushesThePlayerAlongAndTheNextWaitsForTheBoostCooldownDash1Gives()
        {
            EnterFirstRoom();
            CGameObject Player = Globals.PlayerGameObject;

            InPlay(() =>
            {
                for (int i = 0; i < 60; i++) Frame();
                // The base boost cooldown is 0, which leaves the dash off.
                Assert.Equal(0, SkillTapDistance(Player), 3);

                // The first ability bought becomes the active skill; its tutorial message is
                // marked read, so no message box holds the player.
                Globals.PlayerState.UnlockSkill("Dash1");
                Globals.PlayerState.ReadSkillTutorial = true;
                Assert.True(SkillTapDistance(Player) > 100);
                Assert.Equal(0, SkillTapDistance(Player), 3);

                for (int i = 0; i < 60 * Globals.PlayerState.GetStat(EStat.BoostCooldown).Value / 1000; i++) Frame();
                Assert.True(SkillTapDistance(Player) > 100);
            });
            Globals.PlayerState.New();
        }

        [Fact]
        public void GrenadeThrowTakesOneGrenadePlusOneForEachEnabledModAndWaitsForThatMany()
        {
            EnterFirstRoom();
            Globals.PlayerState.UnlockGrenadeMod("StunGrenade");
            Globals.PlayerState.UnlockGrenadeMod("ClusterGrenade");
            Globals.PlayerState.AddItem("Grenade", 5, false);

            InPlay(() =>
            {
                // Primed while held, thrown on release: with two mods enabled a throw takes three.
                Press(Keys.F);
                Assert.Equal(2, Globals.PlayerState.GetItemCount("Grenade"));

                // Two are fewer than three, so nothing is thrown.
                Press(Keys.F);
                Assert.Equal(2, Globals.PlayerState.GetItemCount("Grenade"));
            });
            Globals.PlayerState.New();
        }

        [Fact]
        public void GrenadeBlastAndItsExplosionEffectAreGoneFromTheSceneOnceTheirTimeIsOver()
        {
            CScene Scene = EnterFirstRoom();
            Globals.PlayerState.AddItem("Grenade", 1, false);

            InPlay(() =>
            {
                // The frame the fuse runs out spawns the blast and its explosion effect.
                Press(Keys.F);
                List<CGameObject> Spawned = new List<CGameObject>();
                for (int i = 0; i < 90 && !Spawned.Exists(G => G.FindBehavior(BEExplosion.TypeCode) != null); i++)
                {
                    Frame();
                    Spawned = new List<CGameObject>(Scene.AddGameObjectList);
                }
                CGameObject Blast = Spawned.Find(G => G.FindBehavior(BEExplosion.TypeCode) != null);
                CGameObject Effect = Spawned.Find(G => G.FindBehavior(BEParticle.TypeCode) != null);
                Assert.NotNull(Blast);
                Assert.NotNull(Effect);

                // The shipped effect is over in half a second.
                for (int i = 0; i < 60; i++) Frame();
                Assert.DoesNotContain(Blast, Scene.GameObjectList);
                Assert.DoesNotContain(Effect, Scene.GameObjectList);
            });
            Globals.PlayerState.New();
        }

        [Fact]
        public void StunGrenadeStunsTheEnemyItsBlastReachesForTwoSecondsAndShowsTheStunEntrysExplosion()
        {
            // An explosion prefab told apart by its colour, named by the stun entry for this test.
            CGameObject Blast = new CGameObject(null);
            Blast.ColorOverride = Color.Orchid;
            using (Stream StreamOut = File.Create(Path.Combine(DataFolder("Prefabs", "PlayTests"), "stunblast.prefab")))
                Blast.Save(StreamOut);
            CGrenadeModEntry Stun = Globals.GrenadeModDatabase.FindGrenadeModEntry("StunGrenade");
            string ExplosionSource = Stun.ExplosionSource;
            Stun.ExplosionSource = "PlayTests/StunBlast";
            try
            {
                CScene Scene = EnterFirstRoom();
                Globals.PlayerState.UnlockGrenadeMod("StunGrenade");
                Globals.PlayerState.AddItem("Grenade", 2, false);

                BEEnemyController Controller = PlaceStandingGrunt(Scene, Globals.PlayerGameObject.CenterWorld + new Vector2(150, 0));
                FieldInfo Stunned = typeof(BEEnemyController).GetField("_IsStunned", BindingFlags.NonPublic | BindingFlags.Instance);

                InPlay(() =>
                {
                    // A tap drops the grenade by the player's feet; it goes off when its fuse runs out.
                    Press(Keys.F);
                    for (int i = 0; i < 90 && !(bool)Stunned.GetValue(Controller); i++) Frame();
                    Assert.True((bool)Stunned.GetValue(Controller));

                    // A plain grenade stuns for 150 ms, a stun grenade for 2000.
                    for (int i = 0; i < 100; i++) Frame();
                    Assert.True((bool)Stunned.GetValue(Controller));
                    Assert.Contains(Scene.GameObjectList, G => G.ColorOverride == Color.Orchid);
                    for (int i = 0; i < 30; i++) Frame();
                    Assert.False((bool)Stunned.GetValue(Controller));
                });
                Controller.GameObject.Active = false;
            }
            finally
            {
                Stun.ExplosionSource = ExplosionSource;
                Globals.PlayerState.New();
            }
        }
    }
}
