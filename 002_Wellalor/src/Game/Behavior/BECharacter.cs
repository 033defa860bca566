/*
 * Drives a game object as a character. Each Update applies gravity and level resistance, moves the
 * object through the scene, then probes one-pixel strips below and beside its collision box to set
 * ground, wall and stair flags. It then times falls, advances the sprite animation and counts down
 * confusion. A character entry looked up by ID supplies the animation sequences, the collision box
 * size and the sound-effect names; setting it rebuilds the sprite, and Start loads the sounds from
 * it, so the entry must resolve before Start for any sound to exist. Confusion swaps the team
 * strings, clears AI targets, spreads to child characters and attaches a parasite object to the
 * root. Save and Load write and read the editable state as named properties, and Load re-resolves
 * the entry afterwards.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using Wellalor;
using Wellalor.Graphics;
using Wellalor.Game.Database;

namespace Wellalor.Game.Behavior
{
    ///////////////////////////////////////////////////////////////////////////////////////
    // BECharacter
    ///////////////////////////////////////////////////////////////////////////////////////
    public class BECharacter : IBehavior
    {
        /// <summary>
        /// Key passed to FindBehavior to locate this behavior on a game object, as the confusion
        /// code does when it walks child objects.
        /// </summary>
        public static readonly string TypeCode = "BECharacter";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        /// <summary>
        /// Signature of the handler raised from Update when the sprite reports no current sequence;
        /// the string is the ID that was current at that moment.
        /// </summary>
        public delegate void OnAnimationEndedDelegate(BECharacter Sender, string TheNameOfTheAnimationThatJustEnded);

        /// <summary>
        /// Parallax multipliers used by Draw; the default 0 gives no offset, so the sprite sits
        /// exactly at the object's world location.
        /// </summary>
        private float _ParallaxScaleX = 0.0f;
        public float ParallaxScaleX { get { return _ParallaxScaleX; } set { _ParallaxScaleX = value; } }
        private float _ParallaxScaleY = 0.0f;
        public float ParallaxScaleY { get { return _ParallaxScaleY; } set { _ParallaxScaleY = value; } }

        /// <summary>
        /// Stored gravity flag. The public getter reports false while gravity is suspended,
        /// whatever this field holds, and Save writes this field, so a suspension is not persisted.
        /// </summary>
        private bool _GravityEnabled = true;
        [System.ComponentModel.Description("This character will be affected by gravity.")]
        public bool GravityEnabled { get { if (_GravitySuspended) return false; return _GravityEnabled; } set { _GravityEnabled = value; } }

        /// <summary>
        /// Temporary override read by GravityEnabled; clearing it makes GravityEnabled report the
        /// stored flag again.
        /// </summary>
        private bool _GravitySuspended = false;
        public bool GravitySuspended { get { return _GravitySuspended; } set { _GravitySuspended = value; } }

        private bool _RoomBoundsCollisionEnabled = true;
        [System.ComponentModel.Description("Set to false to disable collisions with level bounds.")]
        public bool RoomBoundsCollisionEnabled { get { return _RoomBoundsCollisionEnabled; } set { _RoomBoundsCollisionEnabled = value; } }

        /// <summary>
        /// Cap on downward velocity, applied in Update right after gravity is added; upward
        /// velocity is not limited by it.
        /// </summary>
        private float _TerminalVelocity = 20.0f;
        [System.ComponentModel.Description("The maximum speed that this character can free fall.")]
        public float TerminalVelocity { get { return _TerminalVelocity; } set { _TerminalVelocity = value; } }

        private float _GravityRate = 1.5f;
        [System.ComponentModel.Description("Rate of acceleration from gravity.")]
        public float GravityRate { get { return _GravityRate; } set { _GravityRate = value; } }

        /// <summary>
        /// Team strings are compared by value. Update treats the team "Grenade" specially, and
        /// confusion overwrites both this and AllyTeam with fixed values.
        /// </summary>
        private string _Team = "None";
        [System.ComponentModel.Description("What team this character is on.")]
        public string Team { get { return _Team; } set { _Team = value; } }

        private string _AllyTeam = "None";
        [System.ComponentModel.Description("What team this character is on.")]
        public string AllyTeam { get { return _AllyTeam; } set { _AllyTeam = value; } }

        /// <summary>
        /// Copies of Team and AllyTeam taken in Start; ending confusion restores the teams from
        /// these. They are null until Start runs.
        /// </summary>
        public string _PermTeam;
        public string _PermAllyTeam;

        /// <summary>
        /// When false, Update skips every ground and wall probe, so the flags it has just cleared
        /// stay false.
        /// </summary>
        private bool _CheckForGroundAndWalls = true;
        [System.ComponentModel.Description("Should be set to true for most enemies.")]
        public bool CheckForGroundAndWalls { get { return _CheckForGroundAndWalls; } set { _CheckForGroundAndWalls = value; } }

        /// <summary>
        /// Passed to the scene's character move on each Update.
        /// </summary>
        private bool _IgnoreObstructors = false;
        public bool IgnoreObstructors { get { return _IgnoreObstructors; } set { _IgnoreObstructors = value; } }

        /// <summary>
        /// Passed to the ground probe. Update forces it true on every frame the object has a
        /// parent, and nothing here sets it back to false.
        /// </summary>
        private bool _TryToDrop = false;
        [System.ComponentModel.Browsable(false)]
        public bool TryToDrop { get { return _TryToDrop; } set { _TryToDrop = value; } }

        /// <summary>
        /// The ground and wall flags are cleared before each probe in Update and set again only by
        /// that frame's probe, so they describe the latest frame alone.
        /// </summary>
        private bool _OnGround = false;
        [System.ComponentModel.Browsable(false)]
        public bool OnGround { get { return _OnGround; } set { _OnGround = value; } }

        private bool _OnWallLeft = false;
        [System.ComponentModel.Browsable(false)]
        public bool OnWallLeft { get { return _OnWallLeft; } set { _OnWallLeft = value; } }

        private bool _OnWallRight = false;
        [System.ComponentModel.Browsable(false)]
        public bool OnWallRight { get { return _OnWallRight; } set { _OnWallRight = value; } }

        /// <summary>
        /// Milliseconds spent airborne while moving downward; it resets to zero whenever the
        /// character is on ground or not descending. IsFalling means over 100 ms and IsFastFalling
        /// means over 1000 ms.
        /// </summary>
        private float _FallingTimer = 0.0f;
        private float _FallingThreshold = 100.0f;
        private float _FastFallingThreshold = 1000.0f;

        [System.ComponentModel.Browsable(false)]
        public float FallingTimer { get { return _FallingTimer; } set { _FallingTimer = value; } }

        [System.ComponentModel.Browsable(false)]
        public bool IsFalling { get { return _FallingTimer > _FallingThreshold; } }

        [System.ComponentModel.Browsable(false)]
        public bool IsFastFalling { get { return _FallingTimer > _FastFallingThreshold; } }

        /// <summary>
        /// Landed and FastLanded are true only on the single Update in which a fall ends on ground,
        /// computed from the timer before it is reset. For example, eight 16 ms frames of falling
        /// give 128, so that landing sets Landed but not FastLanded.
        /// </summary>
        private bool _Landed = false;
        [System.ComponentModel.Browsable(false)]
        public bool Landed { get { return _Landed; } }
        /// <summary>
        /// When false, the CurrentConfused setter ignores every assignment, including the ones
        /// ConfusedCounter makes.
        /// </summary>
        private bool _CanBeConfused = true;
        public bool CanBeConfused { get { return _CanBeConfused; } set { _CanBeConfused = value; } }
        /// <summary>
        /// Read by CheckImmunitiy, which splits on commas without trimming.
        /// </summary>
        private string _Immunities = "";
        [System.ComponentModel.Description("A comma separated list of immunities.")]
        public string Immunities { get { return _Immunities; } set { _Immunities = value; } }
        private bool _FastLanded = false;
        [System.ComponentModel.Browsable(false)]
        public bool FastLanded { get { return _FastLanded; } }

        /// <summary>
        /// Setting this false is ignored while the character is on stairs, or was on them at the
        /// last UpdateStairFlag, so the request stays true until both stair flags have dropped.
        /// </summary>
        private bool _TryToMountStairs = false;
        [System.ComponentModel.Browsable(false)]
        public bool TryToMountStairs { get { return _TryToMountStairs; } set { if (!value && (_OnStairs || _WasOnStairs)) _TryToMountStairs = true; else _TryToMountStairs = value; } }

        private bool _OnStairs = false;
        [System.ComponentModel.Browsable(false)]
        public bool OnStairs { get { return _OnStairs; } }

        private bool _WasOnStairs = false;
        [System.ComponentModel.Browsable(false)]
        public bool WasOnStairs { get { return _WasOnStairs; } }

        /// <summary>
        /// Platform last passed to SetOnStairs; UpdateStairFlag clears it only when a call finds
        /// both the current and previous stair flags false.
        /// </summary>
        private BEPlatform _CurrentStairs = null;
        public BEPlatform CurrentStairs { get { return _CurrentStairs; } set { _CurrentStairs = value; } }

        private float _MaxIncline = 1.0f;
        public float MaxIncline { get { return _MaxIncline; } set { _MaxIncline = value; } }

        /// <summary>
        /// Controller references. Update holds a grounded object still only when all three are
        /// null, and skips level resistance when EnemyController is set. Confusion clears the enemy
        /// controller's sensor target.
        /// </summary>
        private BEEnemyController _EnemyController = null;
        public BEEnemyController EnemyController { get { return _EnemyController; } set { _EnemyController = value; } }
        private BENPCController _NPCController = null;
        public BENPCController NPCController { get { return _NPCController; } set { _NPCController = value; } }
        private BEPlayerController _PlayerController = null;
        public BEPlayerController PlayerController { get { return _PlayerController; } set {_PlayerController = value; } }

        private bool _CurrentConfused = false;
        /// <summary>
        /// Object spawned when a root character becomes confused. It is kept so it can be detached
        /// and deactivated when confusion ends, and its non-null value stops a second spawn.
        /// </summary>
        private CGameObject ParasitePrefab = null;
        public bool CurrentConfused 
        { 
            get { return _CurrentConfused; } 
            set 
            { 
                // Every accepted assignment, even of the value already held, reruns the whole
                // branch, so targets are cleared and children are visited again each time.
                if (_CanBeConfused) 
                { 
                    _CurrentConfused = value; 
                    if(_CurrentConfused)
                    { 
                        // Confusion replaces both team strings with fixed values; the originals
                        // come back from _PermTeam and _PermAllyTeam.
                        Team = "Wellalor";
                        AllyTeam = "Rebels";
                        // The enemy sensor and any rotation turret on the same object drop their
                        // current target, so no target picked under the old team survives the
                        // switch.
                        if(_EnemyController !=null) _EnemyController.SensorModule.ClearCurrentTarget();
                        BEEnemyRotationTurret turret = _GameObject.FindBehavior(BEEnemyRotationTurret.TypeCode) as BEEnemyRotationTurret;
                        if (turret != null) turret.AISensors.ClearCurrentTarget();
                        // Each child character is confused through its own setter, so its
                        // _CanBeConfused is respected and the change recurses down the tree.
                        // Children have a parent, so none of them spawns its own parasite object.
                        if (_GameObject.Children != null)
                        {
                            foreach (CGameObject child in _GameObject.Children)
                            {
                                BECharacter character = child.FindBehavior(BECharacter.TypeCode) as BECharacter;
                                if (character != null)
                                {
                                    character.CurrentConfused = true;
                                }
                            }
                        }
                        // Only a root object gets the parasite object, spawned at the entry's
                        // offset and parented to this object so it follows it. The looping sound
                        // starts only if none is already held.
                        if (_GameObject.Parent == null && ParasitePrefab == null)
                        {
                            ParasitePrefab = _GameObject.Scene.SpawnPrefab(Globals.BasePlayerStats.ParasiteCorePrefab,false,"ParasiteCore","",CharacterEntry.ParasiteAttacheOffset);
                            ParasitePrefab.SetParent(_GameObject);
                            SoundEffect FX = null;
                            // A failed load is discarded and leaves FX null, in which case no
                            // sound starts.
                            try
                            {
                                FX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ParasiteCoreActiveFX);
                            }
                            catch
                            {
                            }
                            if (FX != null && _ParasiteSound == null)
                            {
                                _ParasiteSound = FX.CreateInstance();
                                _ParasiteSound.IsLooped = true;
                                _ParasiteSound.Play();
                            }
                        }
                    }   
                    else
                    {
                        // Restores the teams recorded in Start, then clears targets and unconfuses
                        // children just as the confuse branch does.
                        Team = _PermTeam; 
                        AllyTeam = _PermAllyTeam;
                        if (_EnemyController != null) _EnemyController.SensorModule.ClearCurrentTarget();
                        BEEnemyRotationTurret turret = _GameObject.FindBehavior(BEEnemyRotationTurret.TypeCode) as BEEnemyRotationTurret;
                        if (turret != null) turret.AISensors.ClearCurrentTarget();
                        if (_GameObject.Children != null)
                        {
                            foreach (CGameObject child in _GameObject.Children)
                            {
                                BECharacter character = child.FindBehavior(BECharacter.TypeCode) as BECharacter;
                                if (character != null)
                                {
                                    character.CurrentConfused = false;
                                }
                            }
                        }
                        // The parasite object is detached before being deactivated, so it no
                        // longer follows this object; clearing the field lets a later confusion
                        // spawn a fresh one.
                        if (ParasitePrefab != null)
                        {
                            ParasitePrefab.SetParent(null);
                            ParasitePrefab.Active = false;
                            ParasitePrefab = null;
                        }
                        // Only when a looping parasite sound was held is it stopped and a one-shot
                        // death sound played. The death instance is not kept.
                        if (_ParasiteSound != null)
                        {
                            _ParasiteSound.Stop();
                            _ParasiteSound = null;
                            SoundEffect FX = null;
                            try
                            {
                                FX = Globals.ResourceManager.LoadSoundEffect(Globals.BasePlayerStats.ParasiteCoreDeathFX);
                            }
                            catch
                            {
                            }
                            if (FX != null)
                            {
                                SoundEffectInstance Sound = FX.CreateInstance();
                                Sound.Play();
                            }

                        }
                    } 
                } 
            }
        }
        private float _ConfusedCounter = 0f;
        /// <summary>
        /// Any positive value confuses and zero or less unconfuses, each through the
        /// CurrentConfused setter. Update counts this down in milliseconds and sets it to 0 when it
        /// runs out.
        /// </summary>
        public float ConfusedCounter { get { return _ConfusedCounter; } set { _ConfusedCounter = value; if (_ConfusedCounter > 0f) CurrentConfused = true; else CurrentConfused = false; } }
        /// <summary>
        /// Reset to false by Update when the confusion count runs out.
        /// </summary>
        private bool _ConfuseDrain = false;
        public bool ConfuseDrain { get { return _ConfuseDrain; } set { _ConfuseDrain = value; } }
        private bool _Actionable = true;
        public bool Actionable { get { return _Actionable; } set { _Actionable = value; } }
        #region Rendering

        [System.ComponentModel.Description("Supply a value in the range -1000 (foreground) to 1000 (background) to determine what order this sprite is drawn in.")]
        public int Depth 
        { 
            // Maps the internal 0..1 depth to the editor range -1000..1000 using decimal
            // arithmetic; the default 0.5 reads as 0.
            get 
            {
                return (int)((decimal)_Depth * 2000.0m - 1000.0m); 
            } 
            // Clamps to -1000..1000, then maps into 0..1. For example, 500 gives (1000 + 500) /
            // 2000 = 0.75, and 5000 clamps to 1000 and gives 1.0.
            set 
            {
                _Depth = (float)((1000 + MathHelper.Clamp(value, -1000, 1000)) / 2000.0m); 
            } 
        }
        /// <summary>
        /// Depth handed to the sprite in Draw. Save and Load move this raw field, so stored values
        /// are already in the 0..1 form.
        /// </summary>
        private float _Depth = 0.5f;
        /// <summary>
        /// Color and CloakFactor are copied to the sprite on every Draw, so changes show on the
        /// next frame.
        /// </summary>
        [System.ComponentModel.Description("The color to draw this sprite with")]
        public Color Color { get { return _Color; } set { _Color = value; } }
        private Color _Color = Color.White;
        [System.ComponentModel.Description("How much to cloak this sprite.")]
        public float CloakFactor { get { return _CloakFactor; } set { _CloakFactor = value; } }
        private float _CloakFactor = 0.0f;

        #endregion

        #region Character Entry

        
        [System.ComponentModel.Description("The character entry that this character references. The referenced character entry defines the animation sequences for this character.")]
        public string CharacterEntryID
        {
            get { return _CharacterEntryID; }
            // Assigning an ID looks the entry up and routes it through the CharacterEntry setter,
            // which rebuilds the sprite. If the lookup yields null, that setter also clears the
            // stored ID.
            set
            {
                _CharacterEntryID = value;
                CharacterEntry = Globals.CharacterDatabase.FindCharacterEntry(_CharacterEntryID);
            }
        }

        private string _CharacterEntryID;
        /// <summary>
        /// Raw effects loaded in Start; each stays null when its name is missing or its load
        /// throws. The jumping, deploy, death, alert and assault variants are played straight from
        /// these.
        /// </summary>
        SoundEffect _JumpingEffect, _RunningEffect, _DamageReactEffect, _DamageReactEffect1, _DamageReactEffect2, _DeathEffect, _DeathEffect1, _DeathEffect2,
            _DeployEffect, _AlertEffect,_IdleEffect, _AssaultEffect,_RunningEffect1,_RunningEffect2,_AlertEffect1,_AlertEffect2,_AssaultEffect1,_AssaultEffect2,
                  _DeployEffect1,_DeployEffect2,_JumpingEffect1,_JumpingEffect2,_ExistSFX;
        SoundEffectInstance _ParasiteSound = null;
        /// <summary>
        /// Wrappers built from the raw effects in Start, only for effects that loaded.
        /// </summary>
        public CSoundEffect DamagedSEffect,DamagedSEffect1,DamagedSEffect2, RunningSEffect, JumpingSEffect, DeploySEffect, AlertSEffect,RunningSEffect1,RunningSEffect2,ExistSFX;
        public SoundEffectInstance IdleSEffect, AlertInstance;
        /// <summary>
        /// Variant numbers 1 to 3 last played by the damaged and running pickers, or -1 before any
        /// has played; they stop the same variant from playing twice in a row.
        /// </summary>
        private int _LastDamagedPlayed = -1;
        private int _LastRunningPlayed = -1;

        /// <summary>
        /// Replaces the sprite with a new, empty one. For a non-null entry it then centres the
        /// collision box on the object's origin from CollisionSize, adds each animation sequence
        /// and restarts InitialAnimationID. Clearing _CurrentAnimationID first keeps
        /// PlayAnimation's same-ID guard from skipping it. For a size of 32 by 48 the box becomes X
        /// -16, Y -24, Width 32, Height 48. A null entry leaves a sprite with no sequences and a
        /// null ID.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public CCharacterEntry CharacterEntry { get { return _CharacterEntry; } set { _CharacterEntryID = null; _CharacterEntry = value; _Sprite = new FXSprite(); if (_CharacterEntry != null) { _CharacterEntryID = _CharacterEntry.ID; _GameObject.CollisionBox.X = (int)(_CharacterEntry.CollisionSize.X * -0.5f); _GameObject.CollisionBox.Width = (int)_CharacterEntry.CollisionSize.X; _GameObject.CollisionBox.Y = (int)(_CharacterEntry.CollisionSize.Y * -0.5f); _GameObject.CollisionBox.Height = (int)_CharacterEntry.CollisionSize.Y; if(_CharacterEntry!=null) { foreach(CAnimationSequence anim in _CharacterEntry.AnimationSequenceList) { _Sprite.AddSequence(anim.ID,anim.TextureSource,anim.X, anim.Y, anim.Width, anim.Height, anim.FrameCount, anim.FrameRate, anim.OffsetX, anim.OffsetY); } } _CurrentAnimationID = null; PlayAnimation(_InitialAnimationID, 0); } } }

        private CCharacterEntry _CharacterEntry;

        private FXSprite _Sprite;
        public FXSprite Sprite { get { return _Sprite; } }

        /// <summary>
        /// _LastAnimationID is the fallback that Update switches to when the current sequence ends;
        /// it is used once and then cleared.
        /// </summary>
        private string _CurrentAnimationID, _LastAnimationID;

        /// <summary>
        /// Setting the initial animation also plays it at once with loop count 0.
        /// </summary>
        private string _InitialAnimationID = "IdleL";
        [System.ComponentModel.Description("The initial animation that plays when this behavior is started for the first time.")]
        public string InitialAnimationID { get { return _InitialAnimationID; } set { _InitialAnimationID = value;PlayAnimation(_InitialAnimationID, 0); } }

        #endregion

        #region Animation

        /// <summary>
        /// Invoked from Update after any fallback animation has been started, with the ID that just
        /// ended.
        /// </summary>
        public OnAnimationEndedDelegate OnAnimationEnded;

        /// <summary>
        /// Sets the fallback that plays once the current sequence ends, without touching the
        /// current one.
        /// </summary>
        public void SetLastAnimation(string AnimationID)
        {
            _LastAnimationID = AnimationID;
        }

        /// <summary>
        /// Clears any fallback so nothing follows this sequence. Like PlayAnimation, it does
        /// nothing to the sprite if the ID is already current; unlike it, it does not unpause the
        /// sprite.
        /// </summary>
        public void PlayAnimationSolo(string AnimationID, int LoopCount)
        {
            _LastAnimationID = null;
            if (_CurrentAnimationID != AnimationID)
            {
                _CurrentAnimationID = AnimationID;
                _Sprite.PlaySequence(_CurrentAnimationID, LoopCount);
            }
        }
        /// <summary>
        /// Starts the sequence only when the ID differs from the current one, so calling it every
        /// frame does not restart it. The previous ID becomes the fallback: play a jump while a run
        /// is current, and when the jump sequence ends, Update resumes the run.
        /// </summary>
        public void PlayAnimation(string AnimationID, int LoopCount)
        {
            if (_CurrentAnimationID != AnimationID)
            {
                _Sprite.Paused = false;
                _LastAnimationID = _CurrentAnimationID;
                _CurrentAnimationID = AnimationID;
                _Sprite.PlaySequence(_CurrentAnimationID, LoopCount);
            }
        }
        /// <summary>
        /// Unlike the other play methods, this always seeks the sprite to the given frame, even
        /// when the ID is already current; the fallback changes only on a new ID.
        /// </summary>
        public void PlayAnimationFrame(string AnimationID, int Frame)
        {
            if (_CurrentAnimationID != AnimationID)
            {
                _LastAnimationID = _CurrentAnimationID;
                _CurrentAnimationID = AnimationID;
            }
            _Sprite.PlaySequenceFrame(_CurrentAnimationID, Frame);
        }
        /// <summary>
        /// Applies the frame range only when switching to a new ID. With the same ID already
        /// current the call does nothing, so the range cannot be changed mid-sequence this way.
        /// </summary>
        public void PlayAnimationRange(string AnimationID, int FrameIn, int FrameOut, int LoopCount)
        {
            if (_CurrentAnimationID != AnimationID)
            {
                _LastAnimationID = _CurrentAnimationID;
                _CurrentAnimationID = AnimationID;
                _Sprite.PlaySequenceRange(_CurrentAnimationID, FrameIn, FrameOut, LoopCount);
            }
        }
        public void PauseAnimation()
        {
            _Sprite.Paused = true;
        }
        public void UnpauseAnimation()
        {
            _Sprite.Paused = false;
        }
        /// <summary>
        /// Reports what the sprite is actually playing, which can differ from _CurrentAnimationID,
        /// for instance null when the sprite has no sequence.
        /// </summary>
        public string GetCurrentlyPlayingAnimationID()
        {
            return _Sprite.GetCurrentSequenceName();
        }
        public int GetCurrentlyPlayingAnimationFrame()
        {
            return _Sprite.GetCurrentFrameIndex();
        }
        #endregion
        public BECharacter(CGameObject tempObj) : base(tempObj) { }
        /// <summary>
        /// Re-resolves the entry to rebuild the sprite and collision box, then restarts whichever
        /// animation is current afterwards; clearing _CurrentAnimationID first forces PlayAnimation
        /// past its same-ID check. The teams recorded here are the ones that ending confusion
        /// restores.
        /// </summary>
        public override void Start()
        {
            CharacterEntryID = _CharacterEntryID;
            string LastID = _CurrentAnimationID;
            _CurrentAnimationID = null;
            PlayAnimation(LastID, 0);

            _GameObject.CollisionType = ECollisionType.Character;
            _PermTeam = Team;
            _PermAllyTeam = AllyTeam;
            // Each load is wrapped on its own, so one missing or failing sound, or a null entry,
            // leaves only that field null while the rest still load.
            try
            {
                _RunningEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.RunningSFX);
            }
            catch
            {
            }
            try
            {
                _RunningEffect1 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.RunningSFX1);
            }
            catch
            {
            }
            try
            {
                _RunningEffect2 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.RunningSFX2);
            }
            catch
            {
            }
            try
            {
                _JumpingEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.JumpingSFX);
            }
            catch
            {
            }
            try
            {
                _JumpingEffect1 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.JumpingSFX1);
            }
            catch
            {
            }
            try
            {
                _JumpingEffect2 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.JumpingSFX2);
            }
            catch
            {
            }
            try
            {
                _DamageReactEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DamageReactSFX);
            }
            catch
            {
            }
            try
            {
                _DamageReactEffect1 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DamageReactSFX1);
            }
            catch
            {
            }
            try
            {
                _DamageReactEffect2 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DamageReactSFX2);
            }
            catch
            {
            }
            try
            {
                _DeathEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DeathSFX);
            }
            catch
            {
            }
            try
            {
                _DeathEffect1 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DeathSFXAlt1);
            }
            catch
            {
            }
            try
            {
                _DeathEffect2 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DeathSFXAlt2);
            }
            catch
            {
            }
            try
            {
                _DeployEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DeploySFX);
            }
            catch
            {
            }
            try
            {
                _DeployEffect1 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DeploySFX1);
            }
            catch
            {
            }
            try
            {
                _DeployEffect2 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.DeploySFX2);
            }
            catch
            {
            }
            try
            {
                _AlertEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.AlertSFX);
            }
            catch
            {
            }
            try
            {
                _AlertEffect1 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.AlertSFX1);
            }
            catch
            {
            }
            try
            {
                _AlertEffect2 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.AlertSFX2);
            }
            catch
            {
            }
            try
            {
                _IdleEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.IdleSFX);
            }
            catch
            {
            }
            try
            {
                _AssaultEffect = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.AssaultSFX);
            }
            catch
            {
            }
            try
            {
                _AssaultEffect1 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.AssaultSFX1);
            }
            catch
            {
            }
            try
            {
                _AssaultEffect2 = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.AssaultSFX2);
            }
            catch
            {
            }
            try
            {
                _ExistSFX = Globals.ResourceManager.LoadSoundEffect(CharacterEntry.ExistSFX);
            }
            catch
            {
            }
            // Wrappers are made only for effects that loaded. The running and exist wrappers are
            // created looped and the others are not. Each instance is stopped at once so the
            // character starts silent until a Play method starts it.
            if (_RunningEffect != null)
            {
                RunningSEffect = new CSoundEffect(_GameObject.Scene, _RunningEffect, 1, true);
                RunningSEffect.SoundEffectInstance.Stop();
            }
            if (_RunningEffect1 != null)
            {
                RunningSEffect1 = new CSoundEffect(_GameObject.Scene, _RunningEffect1, 1, true);
                RunningSEffect1.SoundEffectInstance.Stop();
            }
            if (_RunningEffect2 != null)
            {
                RunningSEffect2 = new CSoundEffect(_GameObject.Scene, _RunningEffect2, 1, true);
                RunningSEffect2.SoundEffectInstance.Stop();
            }
            if (_JumpingEffect != null)
            {
                JumpingSEffect = new CSoundEffect(_GameObject.Scene, _JumpingEffect, 1, false);
                JumpingSEffect.SoundEffectInstance.Stop();
            }
            if (_DamageReactEffect != null)
            {
                DamagedSEffect = new CSoundEffect(_GameObject.Scene, _DamageReactEffect, 1, false);
                DamagedSEffect.SoundEffectInstance.Stop();
            }
            if (_DamageReactEffect1 != null)
            {
                DamagedSEffect1 = new CSoundEffect(_GameObject.Scene, _DamageReactEffect1, 1, false);
                DamagedSEffect1.SoundEffectInstance.Stop();
            }
            if (_DamageReactEffect2 != null)
            {
                DamagedSEffect2 = new CSoundEffect(_GameObject.Scene, _DamageReactEffect2, 1, false);
                DamagedSEffect2.SoundEffectInstance.Stop();
            }
            if (_DeployEffect != null)
            {
                DeploySEffect = new CSoundEffect(_GameObject.Scene, _DeployEffect, 1, false);
                DeploySEffect.SoundEffectInstance.Stop();
            }
            if (_AlertEffect != null)
            {
                AlertSEffect = new CSoundEffect(_GameObject.Scene, _AlertEffect, 1, false);
                AlertSEffect.SoundEffectInstance.Stop();
            }
            if (_ExistSFX != null)
            {
                ExistSFX = new CSoundEffect(_GameObject.Scene, _ExistSFX, 1, true);
                ExistSFX.SoundEffectInstance.Stop();
            }
            // The idle instance is created only while the field is null, so a second Start keeps
            // the existing one.
            if (_IdleEffect != null&& IdleSEffect==null)
            {
                IdleSEffect = _IdleEffect.CreateInstance();
                IdleSEffect.IsLooped = true;
                IdleSEffect.Stop();
            }
        }
        /// <summary>
        /// Runs one frame in a fixed order: velocity forces, movement, ground and wall probes, fall
        /// timing, animation, then the confusion countdown. The probes run after the move, so the
        /// flags describe where the move left the object.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Velocity for NPCs & Enemies are handled by the NPC Ai & Enemy Ai
            if (_PlayerController == null && 
                _EnemyController == null &&
                _NPCController == null &&
                _OnGround &&
                _CharacterEntry == null &&
                Team != "Grenade")
            {
                // A grounded object with no controller and no character entry is held still,
                // unless its team is "Grenade".
                _GameObject.Velocity = Vector2.Zero;
            }
            // Apply Forces
            if (GravityEnabled)
            {
                // Gravity is added once per Update, whatever the frame time, and the downward
                // speed is then capped. For example, with gravity 1 and a cap of 20, a fall from
                // rest reaches the cap after 20 frames.
                _GameObject.Velocity.Y += _GameObject.Scene.LevelGravity;
                if (_GameObject.Velocity.Y > _TerminalVelocity)
                {
                    _GameObject.Velocity.Y = _TerminalVelocity;
                }
            }
            // Resistance scales horizontal speed each frame, but only while the ground resistance
            // is below 1. For example, 0.9 turns 10 into 9, then 8.1. Air resistance is used while
            // airborne, under that same condition, and enemies and grenades skip both.
            if (_GameObject.Scene.LevelResistance < 1f)
            {
                if (_EnemyController != null || Team == "Grenade") 
                { 
                    //No resistance for AI characters
                }
                else
                {
                    if (_OnGround)
                    {
                        _GameObject.Velocity.X *= _GameObject.Scene.LevelResistance;
                    }
                    else
                    {
                        _GameObject.Velocity.X *= _GameObject.Scene.LevelAirResistance;
                    }
                }
            }


            // Character attached to parent
            if (_GameObject.Parent != null)
                TryToDrop = true;


            // Execute Movement

            GameObject.Scene.ExecuteMove_Character(_GameObject, IgnoreObstructors);


            // Test for Ground and Walls
            
            _OnGround = false;
            _OnWallLeft = false;
            _OnWallRight = false;
            
            // Probing runs only when enabled. With it off, the flags just cleared stay false, so
            // no landing ever lifts the object or zeroes its vertical speed.
            if (_CheckForGroundAndWalls)
            {
                // An object with a parent gets no probing at all, so it stays off ground and
                // walls.
                if (_GameObject.Parent != null)
                {
                }
                else
                {
                    Rectangle collisionRect;
                    // The world box is read once after the move, so every probe in this frame uses
                    // the same rectangle.
                    Rectangle tempRect = GameObject.CollisionBoxWorld;
                    CGameObject objectCollidedWith = null;

                    // The ground probe runs only for the Character collision type, and only while
                    // the object is not moving upward, so a rising jump does not snap onto a
                    // platform above.
                    if (_GameObject.CollisionType == ECollisionType.Character)
                    {
                        if (_GameObject.Velocity.Y >= 0)
                        {
                            // One-pixel-high strip directly below the collision box, inset one
                            // pixel on each side so a wall touching a side edge does not count as
                            // ground.
                            collisionRect = new Rectangle(tempRect.Left + 1, tempRect.Bottom, tempRect.Width - 2, 1);
                            float heightDelta = _GameObject.Scene.TestForGround(collisionRect, _TryToDrop, ref objectCollidedWith);
                            // A non-negative height delta is taken as contact: the object is
                            // raised by that amount, marked grounded, and its vertical speed is
                            // zeroed.
                            if (heightDelta >= 0)
                            {
                                _GameObject.Location -= new Vector2(0, heightDelta);
                                _OnGround = true;
                                _GameObject.Velocity.Y = 0;
                                if (objectCollidedWith != null)
                                {
                                   
                                    BEPlatform platform = objectCollidedWith.FindBehavior(BEPlatform.TypeCode) as BEPlatform;
                                    if (platform != null)
                                    {
                                        // The platform registers the character as attached; a
                                        // non-zero slope also marks the character as on stairs for
                                        // this frame.
                                        platform.AddAttachedCharacter(this);
                                        if (platform.SlopeValue != 0)
                                        {
                                            SetOnStairs(platform);
                                        }
                                    }



                                    // An obstructing object underfoot registers the character as
                                    // attached too, independently of the platform check.
                                    BEObstructing obstructing = objectCollidedWith.FindBehavior(BEObstructing.TypeCode) as BEObstructing;
                                    if (obstructing != null)
                                    {
                                        obstructing.AddAttachedCharacter(this);
                                    }
                                    
                                }

                            }
                        }

                        

                    }
                    // Two-pixel-wide strips just outside the left and right edges, inset one pixel
                    // top and bottom so floor and ceiling contact do not count as walls. These run
                    // for any collision type while probing is enabled.
                    collisionRect = new Rectangle(tempRect.Left - 2, tempRect.Top + 1, 2, tempRect.Height - 2);
                    _OnWallLeft = _GameObject.Scene.TestForClip(collisionRect);
                    collisionRect = new Rectangle(tempRect.Right, tempRect.Top + 1, 2, tempRect.Height - 2);
                    _OnWallRight = _GameObject.Scene.TestForClip(collisionRect);
                }
            }


            // Falling Timer Logic

            _Landed = false;
            _FastLanded = false;
            // ElapsedGameTime.Milliseconds is the whole-millisecond part of the frame time, so the
            // timer advances in integer steps. It grows only while the character is airborne and
            // descending.
            if (!_OnGround && _GameObject.Velocity.Y > 0)
            {
                _FallingTimer += gameTime.ElapsedGameTime.Milliseconds;
            }
            else
            {
                if (_OnGround)
                {
                    // The landing flags are read from the timer before it is reset, so they
                    // reflect the fall that just ended.
                    _Landed = IsFalling;
                    _FastLanded = IsFastFalling;
                }
                _FallingTimer = 0.0f;
            }

            // Animation
            string LastID;
            if (_Sprite != null)
            {
                // The sprite always advances by a fixed 1/60 second, independent of the actual
                // frame time.
                _Sprite.Update(1.0f / 60.0f);
                // A null sequence name is taken as the end of the current sequence. The fallback,
                // if any, plays with loop count 0 and is cleared, and the handler is told which ID
                // ended. The handler is raised on every Update in which the sprite has no
                // sequence.
                if (_Sprite.GetCurrentSequenceName() == null)
                {
                    LastID = _CurrentAnimationID;
                    if (_LastAnimationID != null)
                    {
                        _CurrentAnimationID = _LastAnimationID;
                        _LastAnimationID = null;
                        _Sprite.PlaySequence(_CurrentAnimationID, 0);
                    }
                    if (OnAnimationEnded != null)
                    {
                        OnAnimationEnded(this, LastID);
                    }
                }
            }
            // Counts confusion down in milliseconds. When it reaches zero or below, the counter is
            // set to 0 through the property, which ends confusion via CurrentConfused, and the
            // drain flag is reset.
            if (_ConfusedCounter > 0f)
            {
                _ConfusedCounter -= gameTime.ElapsedGameTime.Milliseconds;
                if (_ConfusedCounter <= 0f)
                {
                    ConfusedCounter = 0f;
                    ConfuseDrain = false;
                }
            }
        }

        /// <summary>
        /// In the editor only the sprite advances; no physics, probing or timers run.
        /// </summary>
        public override void UpdateEditMode()
        {
            if (_Sprite != null)
            {
                _Sprite.Update(1.0f / 60.0f);
            }
        }

        /// <summary>
        /// Offsets the sprite by the camera-to-object distance times the parallax scale. For
        /// example, camera X 500, object X 300 and scale 0.5 draw it 100 units right of its
        /// location. It then copies depth, colour and cloak and centres the origin on the current
        /// frame. Nothing is drawn while the sprite has no current frame.
        /// </summary>
        public override void Draw()
        {
            if (_Sprite != null && _Sprite.GetCurrentFrame() != null)
            {
                Vector2 ParallaxOffset = new Vector2((GameObject.Scene.Camera.GameObject.LocationWorld.X - GameObject.LocationWorld.X) * _ParallaxScaleX,
                (GameObject.Scene.Camera.GameObject.LocationWorld.Y - GameObject.LocationWorld.Y) * _ParallaxScaleY);
                _Sprite.Depth = _Depth;
                _Sprite.Color = _Color;
                _Sprite.CloakFactor = _CloakFactor;
                _Sprite.Position = _GameObject.LocationWorld + ParallaxOffset;
                _Sprite.Origin = new Vector2(_Sprite.GetCurrentFrame().SizeX * 0.5f, _Sprite.GetCurrentFrame().SizeY * 0.5f);
                _Sprite.Draw(_GameObject);
            }
        }

        /// <summary>
        /// Called by the ground probe when the platform has a slope; it raises the flag that
        /// UpdateStairFlag later moves into WasOnStairs.
        /// </summary>
        public void SetOnStairs(BEPlatform NewStairs)
        {
            _OnStairs = true;
            _CurrentStairs = NewStairs;
        }

        /// <summary>
        /// Shifts the stair state back one step: the current flag becomes the previous one and is
        /// then cleared. The stair reference is dropped only when the previous flag was also false,
        /// so after the character leaves stairs, one call keeps it and the next clears it.
        /// </summary>
        public void UpdateStairFlag()
        {
            _WasOnStairs = _OnStairs;
            _OnStairs = false;
            if (!_OnStairs && !_WasOnStairs) _CurrentStairs = null;
        }
        /// <summary>
        /// Splits the list on commas and tests for an exact, case-sensitive match with no trimming.
        /// "Fire,Ice" matches "Ice", but "Fire, Ice" yields " Ice", which does not. An empty list
        /// yields a single empty entry.
        /// </summary>
        public bool CheckImmunitiy(string immunity)
        {
            return _Immunities.Split(',').Contains(immunity);
        }

        /// <summary>
        /// Writes named properties, with flags stored as 1 or 0 and colour as packed ARGB. Team is
        /// saved under the key "AITeam", which Load matches. GravityEnabled is written from the raw
        /// field, so a suspension is not saved.
        /// </summary>
        public override void Save(Data.CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("ParallaxScaleX", _ParallaxScaleX);
            PropertyStream.Save_Float32("ParallaxScaleY", _ParallaxScaleY);
            PropertyStream.Save_SInt32("GravityEnabled", _GravityEnabled ? 1 : 0);
            PropertyStream.Save_SInt32("RoomBoundsCollisionEnabled", _RoomBoundsCollisionEnabled ? 1 : 0);
            PropertyStream.Save_String("AITeam", _Team);
            PropertyStream.Save_String("AllyTeam", _AllyTeam);
            PropertyStream.Save_SInt32("CheckForGroundAndWalls", _CheckForGroundAndWalls ? 1 : 0);
            PropertyStream.Save_SInt32("CanBeConfused", _CanBeConfused ? 1 : 0);
            PropertyStream.Save_Float32("FallingTimer", _FallingTimer);
            PropertyStream.Save_String("CharacterEntryID", _CharacterEntryID);
            PropertyStream.Save_String("CurrentAnimationID", _CurrentAnimationID);
            PropertyStream.Save_String("LastAnimationID", _LastAnimationID);
            PropertyStream.Save_String("InitialAnimationID", _InitialAnimationID);
            PropertyStream.Save_Float32("Depth", _Depth);
            PropertyStream.Save_UInt32("Color", MathHelper.ColorToARGB(_Color));
            PropertyStream.Save_Float32("CloakFactor", _CloakFactor);
            PropertyStream.Save_String("Immunities", _Immunities);
            PropertyStream.Save_SInt32("IgnoreObstructors", _IgnoreObstructors ? 1 : 0);
            PropertyStream.Save_SInt32("Actionable", _Actionable ? 1 : 0);
            PropertyStream.Save_Done();
        }

        public override void Load(Data.CPropertyStream PropertyStream)
        {
            // Reads properties until the stream is exhausted. Each key sets its field only when
            // both the name and the type match, unknown keys are skipped, and missing keys keep
            // their current values. Any non-zero flag value loads as true.
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("GravityEnabled", Data.PropertyType.SInt32)) _GravityEnabled = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("RoomBoundsCollisionEnabled", Data.PropertyType.SInt32)) _RoomBoundsCollisionEnabled = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("CheckForGroundAndWalls", Data.PropertyType.SInt32)) _CheckForGroundAndWalls = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("CanBeConfused", Data.PropertyType.SInt32)) _CanBeConfused = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("AITeam", Data.PropertyType.String)) _Team = PropertyStream.Value_String;
                else if (PropertyStream.Check("AllyTeam", Data.PropertyType.String)) _AllyTeam = PropertyStream.Value_String;
                else if (PropertyStream.Check("FallingTimer", Data.PropertyType.Float32)) _FallingTimer = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("CharacterEntryID", Data.PropertyType.String)) _CharacterEntryID = PropertyStream.Value_String;
                else if (PropertyStream.Check("CurrentAnimationID", Data.PropertyType.String)) _CurrentAnimationID = PropertyStream.Value_String;
                else if (PropertyStream.Check("LastAnimationID", Data.PropertyType.String)) _LastAnimationID = PropertyStream.Value_String;
                else if (PropertyStream.Check("InitialAnimationID", Data.PropertyType.String)) _InitialAnimationID = PropertyStream.Value_String;
                else if (PropertyStream.Check("Depth", Data.PropertyType.Float32)) _Depth = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Color", Data.PropertyType.UInt32)) _Color = MathHelper.ARGBToColor(PropertyStream.Value_UInt32);
                else if (PropertyStream.Check("CloakFactor", Data.PropertyType.Float32)) _CloakFactor = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Immunities", Data.PropertyType.String)) _Immunities = PropertyStream.Value_String;
                else if (PropertyStream.Check("IgnoreObstructors", Data.PropertyType.SInt32)) _IgnoreObstructors = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("Actionable", Data.PropertyType.SInt32)) _Actionable = (PropertyStream.Value_SInt32 == 0) ? false : true;
                else if (PropertyStream.Check("ParallaxScaleX", Data.PropertyType.Float32)) _ParallaxScaleX = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ParallaxScaleY", Data.PropertyType.Float32)) _ParallaxScaleY = PropertyStream.Value_Float32;
            }
            // Once the fields are read, the entry is resolved again to rebuild the sprite and
            // collision box, and the resulting current animation restarts from scratch, as in
            // Start.
            CharacterEntryID = _CharacterEntryID;
            string LastID = _CurrentAnimationID;
            _CurrentAnimationID = null;
            PlayAnimation(LastID, 0);
        }
        /// <summary>
        /// Plays one of three running variants only when all three wrappers and instances exist and
        /// none is playing; otherwise it prints a console message. A roll below 0.34 picks the
        /// first, below 0.67 the second, else the third. A pick equal to the last one played moves
        /// on to the next variant: with the first last played, a roll of 0.2 plays the second.
        /// </summary>
        public void PlayRunningSEffect()
        {
            if ((RunningSEffect != null) && (RunningSEffect1 != null) && (RunningSEffect2 != null))
            {
                if ((RunningSEffect.SoundEffectInstance != null) && (RunningSEffect.SoundEffectInstance.State != SoundState.Playing) && (RunningSEffect1.SoundEffectInstance != null) && (RunningSEffect1.SoundEffectInstance.State != SoundState.Playing) && (RunningSEffect2.SoundEffectInstance != null) && (RunningSEffect2.SoundEffectInstance.State != SoundState.Playing))
                {
                    double pickedsound = Globals.Random.NextDouble();
                    if (pickedsound < .34)
                    {
                        if(_LastRunningPlayed != 1)
                        {
                            RunningSEffect.SoundEffectInstance.Play();
                            _LastRunningPlayed = 1;
                        }
                        else
                        {
                            RunningSEffect1.SoundEffectInstance.Play();
                            _LastRunningPlayed = 2;
                        }
                        
                    }
                    else if (pickedsound < .67)
                    {
                        if (_LastRunningPlayed != 2)
                        {
                            RunningSEffect1.SoundEffectInstance.Play();
                            _LastRunningPlayed = 2;
                        }
                        else
                        {
                            RunningSEffect2.SoundEffectInstance.Play();
                            _LastRunningPlayed = 3;
                        }
                    }
                    else
                    {
                        if (_LastRunningPlayed != 3)
                        {
                            RunningSEffect2.SoundEffectInstance.Play();
                            _LastRunningPlayed = 3;
                        }
                        else
                        {
                            RunningSEffect.SoundEffectInstance.Play();
                            _LastRunningPlayed = 1;
                        }
                    }
                }
                else
                    Globals.Console.Print("Running Sound Effects for " + _CharacterEntryID + " not found: Unable to play");
            }
            else
                Globals.Console.Print("Running Sound Effects for " + _CharacterEntryID + " not found: Unable to play");
        }
        /// <summary>
        /// Stops each running variant that exists; missing wrappers or instances are skipped.
        /// </summary>
        public void StopRunningSEffect()
        {
            if (RunningSEffect != null)
                if (RunningSEffect.SoundEffectInstance != null)
                    RunningSEffect.SoundEffectInstance.Stop();
            if (RunningSEffect1 != null)
                if (RunningSEffect1.SoundEffectInstance != null)
                    RunningSEffect1.SoundEffectInstance.Stop();
            if (RunningSEffect2 != null)
                if (RunningSEffect2.SoundEffectInstance != null)
                    RunningSEffect2.SoundEffectInstance.Stop();
        }
        /// <summary>
        /// Stops only the running and exist sounds; the idle, alert and parasite sounds keep
        /// playing.
        /// </summary>
        public void StopAllSounds()
        {
            StopRunningSEffect();
            if (ExistSFX != null)
                if (ExistSFX.SoundEffectInstance != null)
                    ExistSFX.SoundEffectInstance.Stop();
        }
        /// <summary>
        /// Plays the rolled variant straight from the loaded effect as fire-and-forget, with the
        /// same 0.34 and 0.67 split. A roll that lands on a variant that did not load plays
        /// nothing, with no fallback.
        /// </summary>
        public void PlayJumpingSEffect()
        {
            double pickedsound = Globals.Random.NextDouble();
            if (pickedsound < .34)
            {
                if (_JumpingEffect != null)
                    _JumpingEffect.Play();
            }
            else if (pickedsound < .67)
            {
                if (_JumpingEffect1 != null)
                    _JumpingEffect1.Play();
            }
            else
            {
                if (_JumpingEffect2 != null)
                    _JumpingEffect2.Play();
            }
        }
        /// <summary>
        /// Same selection and no-repeat rule as PlayRunningSEffect, over the three damage variants;
        /// all three must be present and idle.
        /// </summary>
        public void PlayDamagedSEffect()
        {
            if ((DamagedSEffect != null) && (DamagedSEffect1 != null) && (DamagedSEffect2 != null))
            {
                if ((DamagedSEffect.SoundEffectInstance != null) && (DamagedSEffect.SoundEffectInstance.State != SoundState.Playing) && (DamagedSEffect1.SoundEffectInstance != null)&&(DamagedSEffect1.SoundEffectInstance.State!=SoundState.Playing) && (DamagedSEffect2.SoundEffectInstance != null) && (DamagedSEffect2.SoundEffectInstance.State != SoundState.Playing))
                {
                    double pickedsound = Globals.Random.NextDouble();
                    if (pickedsound < .34)
                    {
                        if (_LastDamagedPlayed != 1)
                        {
                            DamagedSEffect.SoundEffectInstance.Play();
                            _LastDamagedPlayed = 1;
                        }
                        else
                        {
                            DamagedSEffect1.SoundEffectInstance.Play();
                            _LastDamagedPlayed = 2;
                        }
                    }
                    else if (pickedsound < .67)
                    {
                        if (_LastDamagedPlayed != 2)
                        {
                            DamagedSEffect1.SoundEffectInstance.Play();
                            _LastDamagedPlayed = 2;
                        }
                        else
                        {
                            DamagedSEffect2.SoundEffectInstance.Play();
                            _LastDamagedPlayed = 3;
                        }
                    }
                    else
                    {
                        if (_LastDamagedPlayed != 3)
                        {
                            DamagedSEffect2.SoundEffectInstance.Play();
                            _LastDamagedPlayed = 3;
                        }
                        else
                        {
                            DamagedSEffect.SoundEffectInstance.Play();
                            _LastDamagedPlayed = 1;
                        }
                    }
                }
                else
                    Globals.Console.Print("Damaged Sound Effects for " + _CharacterEntryID + " not found: Unable to play");
            }
            else
                Globals.Console.Print("Damaged Sound Effects for " + _CharacterEntryID + " not found: Unable to play");      
        }
        /// <summary>
        /// Same roll and fire-and-forget playback as PlayJumpingSEffect, over the deploy variants.
        /// </summary>
        public void PlayDeploySEffect()
        {
            double pickedsound = Globals.Random.NextDouble();
            if (pickedsound < .34)
            {
                if (_DeployEffect != null)
                    _DeployEffect.Play();
            }
            else if (pickedsound < .67)
            {
                if (_DeployEffect1 != null)
                    _DeployEffect1.Play();
            }
            else
            {
                if (_DeployEffect2 != null)
                    _DeployEffect2.Play();
            }
        }
        /// <summary>
        /// Same roll and fire-and-forget playback as PlayJumpingSEffect, over the death variants.
        /// </summary>
        public void PlayDeathSEffect()
        {
            double pickedsound = Globals.Random.NextDouble();
            if (pickedsound < .34)
            {
                if (_DeathEffect != null)
                    _DeathEffect.Play();
            }
            else if (pickedsound < .67)
            {
                if (_DeathEffect1 != null)
                    _DeathEffect1.Play();
            }
            else
            {
                if (_DeathEffect2 != null)
                    _DeathEffect2.Play();
            }
        }
        /// <summary>
        /// Does nothing while the last alert instance is still playing, so alerts never overlap;
        /// otherwise it creates a fresh instance of the rolled variant. If that variant did not
        /// load, the previous instance is kept and nothing plays.
        /// </summary>
        public void PlayAlertSEffect()
        {
            if ((AlertInstance != null) && (AlertInstance.State == SoundState.Playing))
            { }
            else
            {
                double pickedsound = Globals.Random.NextDouble();
                if (pickedsound < .34)
                {
                    if (_AlertEffect != null)
                    {
                        AlertInstance = _AlertEffect.CreateInstance();
                        AlertInstance.Play();
                    }
                }
                else if (pickedsound < .67)
                {
                    if (_AlertEffect1 != null)
                    {
                        AlertInstance = _AlertEffect1.CreateInstance();
                        AlertInstance.Play();
                    }
                }
                else
                {
                    if (_AlertEffect2 != null)
                    {
                        AlertInstance = _AlertEffect2.CreateInstance();
                        AlertInstance.Play();
                    }
                }
            }
        }
        /// <summary>
        /// Starts the looped idle instance if it is not already playing; repeated calls leave a
        /// running loop alone.
        /// </summary>
        public void PlayIdleSEffect()
        {
            if (IdleSEffect != null)
            if (IdleSEffect != null)
            {
                if (IdleSEffect.State != SoundState.Playing)
                {
                    IdleSEffect.Play();
                }
            }
        }
        /// <summary>
        /// Same roll and fire-and-forget playback as PlayJumpingSEffect, over the assault variants.
        /// </summary>
        public void PlayAssaultSEffect()
        {
            double pickedsound = Globals.Random.NextDouble();
            if (pickedsound < .34)
            {
                if (_AssaultEffect != null)
                    _AssaultEffect.Play();
            }
            else if (pickedsound < .67)
            {
                if (_AssaultEffect1 != null)
                    _AssaultEffect1.Play();
            }
            else
            {
                if (_AssaultEffect2 != null)
                    _AssaultEffect2.Play();
            }
        }
        /// <summary>
        /// Stops and releases the looped idle instance when the object is deactivated; the other
        /// sounds are left as they are.
        /// </summary>
        public override void Deactivate()
        {
            if (IdleSEffect != null)
            {
                IdleSEffect.Stop();
                IdleSEffect.Dispose();
            }
        }
    }
}
