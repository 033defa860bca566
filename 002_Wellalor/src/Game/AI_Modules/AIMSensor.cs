/*
 * Picks and holds a target for the owning controller by scanning every active object in the scene
 * for characters of a hostile team. The scan range shrinks as the player's cloak grows. Each
 * Update overload serves a different owner. Enemy controllers get an alert countdown, activation
 * from the target and alarm broadcasts to same-team enemies. Rotation turrets get the same scan
 * with an alert timer that counts up. NPC controllers only test their distance to the global
 * player, and tracking modules only get the scan. Start must run after Load, because it captures
 * the loaded target team and the deployment module that gates the scans. RecieveAlarm and
 * WasDamaged force a target and suspend scanning while the alert lasts.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.AI_Modules
{
    public class AIMSensor:IAIModule
    {
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        private float _SensorRange;
        private double _AlertTimeLimit;
        private string _AITargetTeam;
        private bool _CausesAlert;

        /// <summary>
        /// This is the target chosen by a scan or forced by an alert. The enemy and turret updates
        /// drop it once it is no longer active. Any scan drops it when the loop reaches it outside
        /// the cloak-scaled range. CurrentTarget can also read or replace it from outside.
        /// </summary>
        private CGameObject _CurrentTargetObj;

        /// <summary>
        /// Alert time in milliseconds. The enemy-controller update counts it down and the turret
        /// update counts it up. It only matters while _Alerted is true, and each alert entry point
        /// overwrites it.
        /// </summary>
        private double _AlertTimer = 500;
        private bool _Alerted = false;

        /// <summary>
        /// This is the last AIMDeploy found among the controller's modules at Start. While it
        /// reports deployment incomplete, the scanning overloads return at once without changing
        /// any state.
        /// </summary>
        private AIMDeploy _DeploymentModule;

        /// <summary>
        /// Copy of AITargetTeam taken at Start. It lets the team be restored after a confusion
        /// effect has overwritten AITargetTeam.
        /// </summary>
        private string _RootTargetTeam;

        public override void Save(Data.CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("SensorRange", _SensorRange);
            // The double limit is narrowed to a 32-bit float for storage and is read back as that
            // float.
            PropertyStream.Save_Float32("AlertLimit", (float)_AlertTimeLimit);
            PropertyStream.Save_String("AITargetTeam", _AITargetTeam);
            // The flag is stored as 1 or 0. Load treats any nonzero value as true.
            PropertyStream.Save_SInt32("CausesAlert", _CausesAlert ? 1 : 0);
            PropertyStream.Save_Done();
        }

        public override void Load(Data.CPropertyStream PropertyStream)
        {
            // Reads properties until the stream reports none left. Names or types not matched
            // below leave their fields unchanged.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("SensorRange", Data.PropertyType.Float32)) _SensorRange = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("AlertLimit", Data.PropertyType.Float32)) _AlertTimeLimit = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("AITargetTeam", Data.PropertyType.String)) _AITargetTeam = PropertyStream.Value_String;
                else if (PropertyStream.Check("CausesAlert", Data.PropertyType.SInt32)) _CausesAlert = PropertyStream.Value_SInt32 != 0;
            }
        }

        public AIMSensor()
        {
            this.activeType = false;
        }

        public override void Start()
        {
            // Without an owning controller no deployment module is found, and the scans are never
            // gated.
            if (this._EnemyController != null)
            {
                foreach (var anIMod in this._EnemyController.AIModuleList)
                {
                     AIMDeploy dep = anIMod as AIMDeploy;
                     if (dep != null) this._DeploymentModule = dep;
                }
            }

            this._RootTargetTeam = this.AITargetTeam;

            // A zero limit, including one that was never loaded, becomes 5000. Both alert timers
            // run on elapsed milliseconds, so that is five seconds.
            if (this._AlertTimeLimit == 0) this._AlertTimeLimit = 5000;
        }

        public float SensorRange
        {
            get { return _SensorRange; }
            set { _SensorRange = value; }
        }

        public string AITargetTeam
        {
            get { return _AITargetTeam; }
            set { _AITargetTeam = value; }
        }

        public double AlertTimeLimit
        {
            get { return _AlertTimeLimit; }
            set { _AlertTimeLimit = value; }
        }

        public bool CausesAlert
        {
            get { return _CausesAlert; }
            set { _CausesAlert = value; }
        }

        public CGameObject CurrentTarget
        {
            get { return _CurrentTargetObj; }
            set { _CurrentTargetObj = value; }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, BEEnemyController tController)
        {
            // Until deployment completes, nothing below runs: no target checks, no alert timing
            // and no change to Active.
            if (this._DeploymentModule != null) if (!this._DeploymentModule.DeploymentComplete) return;

            // An owner without a character behavior keeps the team "None". The team filter below
            // rejects candidates of that team anyway.
            string curTeam = "None";
            
            BECharacter charB = tController.GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            
            if (charB != null) 
            {
                // While confused, the preferred team becomes charB._PermTeam, so the priority rule
                // below favours that team. Otherwise the team captured at Start is restored, which
                // is null if Start has not run.
                if (charB.CurrentConfused) this.AITargetTeam = charB._PermTeam;
                else this.AITargetTeam = this._RootTargetTeam;

                curTeam = charB.Team; 
            
            }

            // An inactive target is dropped first, so neither the alert branch nor the activation
            // at the end keeps a removed object.
            if (this._CurrentTargetObj != null)
                if (!this._CurrentTargetObj.Active)
                    this._CurrentTargetObj = null;

            if (this._Alerted)
            {
                // Counts down. After WasDamaged it starts at AlertTimeLimit, so a 5000 limit keeps
                // the alert for about five seconds. After RecieveAlarm it starts at 0, so the
                // first update here ends that alert. While alerted, no scan runs and the forced
                // target stays.
                this._AlertTimer -= gameTime.ElapsedGameTime.TotalMilliseconds;

                if (this._AlertTimer <= 0) 
                {
                    this._Alerted = false; this._AlertTimer = 0;
                }
            }
            else
            {
                // One pass over the scene list per update. Each candidate is compared against
                // whatever target is held at that moment, so the list order decides which
                // comparisons happen.
                foreach (CGameObject obj in tController.GameObject.Scene.GameObjectList)
                {
                    if (obj.Active)
                    {
                        // The held target is checked for range only when the loop reaches it. For
                        // example, SensorRange 400 with a player CloakFactor of 0.25 gives an
                        // effective range of 300. Objects earlier in the list were already
                        // compared against this target before the check.
                        if (obj == this._CurrentTargetObj)
                        {
                            Vector2 vec = new Vector2(tController.GameObject.LocationWorld.X - obj.LocationWorld.X, tController.GameObject.LocationWorld.Y - obj.LocationWorld.Y);
                            double vecSumLen = Math.Sqrt((vec.X * vec.X) + (vec.Y * vec.Y));

                            var plyrControl = obj.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                            double cloakFactor = 1;

                            if (plyrControl != null) cloakFactor = 1 - plyrControl.CloakFactor;

                            if (vecSumLen > _SensorRange * cloakFactor) this._CurrentTargetObj = null;
                        }

                        BECharacter charB1 = obj.FindBehavior(BECharacter.TypeCode) as BECharacter;

                        if (charB1 != null)
                        {
                            // A candidate must be on a team other than the owner's, its ally team
                            // and "None", and it must be Actionable.
                            if (charB1.Team != curTeam &&
                                charB1.Team != tController.CharacterBehavior.AllyTeam &&
                                charB1.Team != "None" &&
                                charB1.Actionable)
                            {
                                bool _onTarget = false;

                                // With no target held, any candidate may be considered. With a
                                // target held, a candidate is considered only if it is on
                                // AITargetTeam and the held target is not. Once a target on
                                // AITargetTeam is held, no other character is taken.
                                if (this.CurrentTarget == null) _onTarget = true;
                                else
                                {
                                    BECharacter charB2 = this.CurrentTarget.FindBehavior(BECharacter.TypeCode) as BECharacter;

                                    if (charB2.Team != this._AITargetTeam && charB1.Team == this._AITargetTeam) _onTarget = true;
                                }

                                if (_onTarget)
                                {
                                    Vector2 vector1 = new Vector2(tController.GameObject.LocationWorld.X - charB1.GameObject.LocationWorld.X, tController.GameObject.LocationWorld.Y - charB1.GameObject.LocationWorld.Y);
                                    double vector1SumLen = Math.Sqrt((vector1.X * vector1.X) + (vector1.Y * vector1.Y));

                                    var plyrControl = charB1.GameObject.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                                    double cloakFactor1 = 1;

                                    if (plyrControl != null) cloakFactor1 = 1 - plyrControl.CloakFactor;

                                    if (this._CurrentTargetObj != null)
                                    {
                                        Vector2 vector2 = new Vector2(tController.GameObject.LocationWorld.X - this._CurrentTargetObj.LocationWorld.X, tController.GameObject.LocationWorld.Y - this._CurrentTargetObj.LocationWorld.Y);
                                        double vector2SumLen = Math.Sqrt((vector2.X * vector2.X) + (vector2.Y * vector2.Y));

                                        var plyrControl2 = this._CurrentTargetObj.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                                        double cloakFactor2 = 1;

                                        if (plyrControl2 != null) cloakFactor2 = 1 - plyrControl2.CloakFactor;

                                        // Distance is divided by visibility (1 - CloakFactor), so
                                        // cloaked characters count as farther away. A candidate at
                                        // 100 with CloakFactor 0.5 scores 200 and loses to an
                                        // uncloaked target at 150. No SensorRange test applies on
                                        // this path.
                                        if (vector1SumLen / cloakFactor1 <= vector2SumLen / cloakFactor2)
                                        {
                                            this._CurrentTargetObj = charB1.GameObject;
                                        }
                                    }
                                    else
                                    {
                                        // A fresh acquisition needs the candidate inside the
                                        // cloak-scaled range. Only this overload plays the alert
                                        // sound, once each time a target is acquired from none.
                                        if (vector1SumLen <= _SensorRange * cloakFactor1)
                                        {
                                            this._CurrentTargetObj = charB1.GameObject;
                                            tController.CharacterBehavior.PlayAlertSEffect();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Active on the controller mirrors whether a target is held. With CausesAlert set, the
            // alarm is sent on every update that holds a target, which keeps restarting the alert
            // of same-team enemies.
            if (this._CurrentTargetObj != null)
            { 
                tController.Active = true;

                if (this._CausesAlert) this.TriggerAlarm(this._CurrentTargetObj, tController);
            }
            else tController.Active = false;
        }

        /// <summary>
        /// Runs the same scan as the enemy-controller overload, with three differences. The ally
        /// team comes from the owner's own character behavior. No alert sound or alarm is raised.
        /// The alert timer counts up toward AlertTimeLimit.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, BEEnemyRotationTurret tController)
        {
            if (this._DeploymentModule != null) if (!this._DeploymentModule.DeploymentComplete) return;

            string curTeam = "None";
            BECharacter charB = tController.GameObject.FindBehavior(BECharacter.TypeCode) as BECharacter;
            if (charB != null) 
            {
                if (charB.CurrentConfused) this.AITargetTeam = charB._PermTeam;
                else this.AITargetTeam = this._RootTargetTeam;

                curTeam = charB.Team; 
            }

            if (this._CurrentTargetObj != null)
                if (!this._CurrentTargetObj.Active)
                    this._CurrentTargetObj = null;

            if (this._Alerted)
            {
                // After RecieveAlarm the timer starts at 0, so the alert lasts AlertTimeLimit
                // milliseconds. After WasDamaged it starts at the limit, so the next update ends
                // it.
                this._AlertTimer += gameTime.ElapsedGameTime.TotalMilliseconds;

                // With the timer counting up, this holds once the alert limit has been reached.
                if (this._AlertTimer >= this._AlertTimeLimit) 
                {
                    this._Alerted = false;
                }
            }
            else
            {
                foreach (CGameObject obj in tController.GameObject.Scene.GameObjectList)
                {
                    if (obj.Active)
                    {
                        if (obj == this._CurrentTargetObj)
                        {
                            Vector2 vec = new Vector2(tController.GameObject.LocationWorld.X - obj.LocationWorld.X, tController.GameObject.LocationWorld.Y - obj.LocationWorld.Y);
                            double vecSumLen = Math.Sqrt((vec.X * vec.X) + (vec.Y * vec.Y));

                            var plyrControl = obj.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                            double cloakFactor = 1;

                            if (plyrControl != null) cloakFactor = 1 - plyrControl.CloakFactor;

                            if (vecSumLen > _SensorRange * cloakFactor) this._CurrentTargetObj = null;
                        }

                        BECharacter charB1 = obj.FindBehavior(BECharacter.TypeCode) as BECharacter;

                        if (charB1 != null)
                        {
                            if (charB1.Team != curTeam &&
                                charB1.Team != charB.AllyTeam &&
                                charB1.Team != "None" &&
                                charB1.Actionable)
                            {
                                bool _onTarget = false;

                                if (this.CurrentTarget == null) _onTarget = true;
                                else
                                {
                                    BECharacter charB2 = this.CurrentTarget.FindBehavior(BECharacter.TypeCode) as BECharacter;

                                    if (charB2.Team != this._AITargetTeam && charB1.Team == this._AITargetTeam) _onTarget = true;
                                }

                                if (_onTarget)
                                {
                                    Vector2 vector1 = new Vector2(tController.GameObject.LocationWorld.X - charB1.GameObject.LocationWorld.X, tController.GameObject.LocationWorld.Y - charB1.GameObject.LocationWorld.Y);
                                    double vector1SumLen = Math.Sqrt((vector1.X * vector1.X) + (vector1.Y * vector1.Y));

                                    var plyrControl = charB1.GameObject.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                                    double cloakFactor1 = 1;

                                    if (plyrControl != null) cloakFactor1 = 1 - plyrControl.CloakFactor;

                                    if (this._CurrentTargetObj != null)
                                    {
                                        Vector2 vector2 = new Vector2(tController.GameObject.LocationWorld.X - this._CurrentTargetObj.LocationWorld.X, tController.GameObject.LocationWorld.Y - this._CurrentTargetObj.LocationWorld.Y);
                                        double vector2SumLen = Math.Sqrt((vector2.X * vector2.X) + (vector2.Y * vector2.Y));

                                        var plyrControl2 = this._CurrentTargetObj.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                                        double cloakFactor2 = 1;

                                        if (plyrControl2 != null) cloakFactor2 = 1 - plyrControl2.CloakFactor;

                                        if (vector1SumLen / cloakFactor1 <= vector2SumLen / cloakFactor2)
                                        {
                                            this._CurrentTargetObj = charB1.GameObject;
                                        }
                                    }
                                    else
                                    {
                                        if (vector1SumLen <= _SensorRange * cloakFactor1) this._CurrentTargetObj = charB1.GameObject;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (this._CurrentTargetObj != null)
            { 
                tController.Active = true;
            }
            else tController.Active = false;
        }

        /// <summary>
        /// Only the global player's distance matters here. The controller is active while the
        /// player is inside the range scaled by visibility, so range 300 with CloakFactor 0.2 means
        /// within 240. The target, the deployment gate and the alert state are not touched.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, BENPCController tController)
        {
            Vector2 vec = new Vector2(tController.GameObject.LocationWorld.X - Globals.PlayerGameObject.LocationWorld.X, tController.GameObject.LocationWorld.Y - Globals.PlayerGameObject.LocationWorld.Y);
            double vecSumLen = Math.Sqrt((vec.X * vec.X) + (vec.Y * vec.Y));

            var plyrControl = Globals.PlayerGameObject.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
            double cloakFactor = 1;

            if (plyrControl != null) cloakFactor = 1 - plyrControl.CloakFactor;

            if (vecSumLen <= _SensorRange * cloakFactor ) 
                tController.Active = true; 
            else tController.Active = false;
        }

        /// <summary>
        /// The scan for a tracking module takes its team and ally team from the module. It has no
        /// Actionable test, no alert handling and no Active flag to set, so its result is only left
        /// in CurrentTarget.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, BETrackingModule TrackingModule)
        {
            if (this._DeploymentModule != null) if (!this._DeploymentModule.DeploymentComplete) return;

            string curTeam = "None";

            curTeam = TrackingModule.Team; 

            foreach (CGameObject obj in TrackingModule.GameObject.Scene.GameObjectList)
            {
                if (obj.Active)
                {
                    if (obj == this._CurrentTargetObj)
                    {
                        Vector2 vec = new Vector2(TrackingModule.GameObject.LocationWorld.X - obj.LocationWorld.X, TrackingModule.GameObject.LocationWorld.Y - obj.LocationWorld.Y);
                        double vecSumLen = Math.Sqrt((vec.X * vec.X) + (vec.Y * vec.Y));

                        var plyrControl = obj.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                        double cloakFactor = 1;

                        if (plyrControl != null) cloakFactor = 1 - plyrControl.CloakFactor;

                        if (vecSumLen > _SensorRange * cloakFactor) this._CurrentTargetObj = null;
                    }

                    BECharacter charB1 = obj.FindBehavior(BECharacter.TypeCode) as BECharacter;

                    if (charB1 != null)
                    {
                        if (charB1.Team != curTeam && charB1.Team != TrackingModule.AllyTeam && charB1.Team != "None")
                        {
                            bool _onTarget = false;

                            if (this.CurrentTarget == null) _onTarget = true;
                            else
                            {
                                BECharacter charB2 = this.CurrentTarget.FindBehavior(BECharacter.TypeCode) as BECharacter;

                                if (charB2.Team != this._AITargetTeam && charB1.Team == this._AITargetTeam) _onTarget = true;
                            }

                            if (_onTarget)
                            {
                                Vector2 vector1 = new Vector2(TrackingModule.GameObject.LocationWorld.X - charB1.GameObject.LocationWorld.X, TrackingModule.GameObject.LocationWorld.Y - charB1.GameObject.LocationWorld.Y);
                                double vector1SumLen = Math.Sqrt((vector1.X * vector1.X) + (vector1.Y * vector1.Y));

                                var plyrControl = charB1.GameObject.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                                double cloakFactor1 = 1;

                                if (plyrControl != null) cloakFactor1 = 1 - plyrControl.CloakFactor;

                                if (this._CurrentTargetObj != null)
                                {
                                    Vector2 vector2 = new Vector2(TrackingModule.GameObject.LocationWorld.X - this._CurrentTargetObj.LocationWorld.X, TrackingModule.GameObject.LocationWorld.Y - this._CurrentTargetObj.LocationWorld.Y);
                                    double vector2SumLen = Math.Sqrt((vector2.X * vector2.X) + (vector2.Y * vector2.Y));

                                    var plyrControl2 = this._CurrentTargetObj.FindBehavior(BEPlayerController.TypeCode) as BEPlayerController;
                                    double cloakFactor2 = 1;

                                    if (plyrControl2 != null) cloakFactor2 = 1 - plyrControl2.CloakFactor;

                                    if (vector1SumLen / cloakFactor1 <= vector2SumLen / cloakFactor2)
                                    {
                                        this._CurrentTargetObj = charB1.GameObject;
                                    }
                                }
                                else
                                {
                                    if (vector1SumLen <= _SensorRange * cloakFactor1) this._CurrentTargetObj = charB1.GameObject;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces the target and enters the alert state, which suspends scanning. Resetting the
        /// timer to 0 gives a full alert under the counting-up turret update, but the counting-down
        /// enemy update ends it on its next pass.
        /// </summary>
        public void RecieveAlarm(CGameObject AlertingTarget)
        {            
            this._CurrentTargetObj = AlertingTarget;
            this._Alerted = true;
            this._AlertTimer = 0;
        }

        /// <summary>
        /// Sends the target to every other object in the scene that has an enemy controller on the
        /// caller's team and a sensor module. The caller's own object is skipped by reference.
        /// </summary>
        public void TriggerAlarm(CGameObject TargetOfAlert, BEEnemyController tController)
        {
            foreach (CGameObject obj in tController.GameObject.Scene.GameObjectList)
            {
                BEEnemyController otherEnemy = obj.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
                if (otherEnemy != null && tController.GameObject != obj)
                {
                    if (otherEnemy.CharacterBehavior.Team == tController.CharacterBehavior.Team) 
                    {
                        if (otherEnemy.SensorModule != null) otherEnemy.SensorModule.RecieveAlarm(TargetOfAlert); 
                    }
                }
            }
        }

        public void WasDamaged(CGameObject AlertingTarget)
        {
            this._CurrentTargetObj = AlertingTarget;
            this._Alerted = true;
            // Starting the timer at the limit gives the counting-down enemy update a full alert,
            // while the counting-up turret update ends it on its next pass.
            this._AlertTimer = this._AlertTimeLimit;
        }

        /// <summary>
        /// The alert state is left as it is. During an alert no scan runs, so an enemy controller
        /// stays inactive and without a target until the alert ends.
        /// </summary>
        public void ClearCurrentTarget()
        {
            this._CurrentTargetObj = null;
        }

        public static readonly string TypeCode = "AIMSensor";
    }
}
