/*
 * Enemy AI module that spawns new game objects from a prefab file next to its owner, in batches.
 * The owning BEEnemyController calls Update each frame. Update adds up elapsed milliseconds, and
 * once SpawnTimeLimit is reached it loads the prefab, places it at the owner's world position plus
 * SpawnLoc, starts it and records it in _ObjList. When a batch reaches SpawnLimit, one cycle is
 * counted and spawning waits until every spawned object is inactive before the list is cleared for
 * the next batch. Start must run first: it gathers the sprite event controllers that the start and
 * end animations trigger, and loads the spawn sound.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Wellalor.Data;
using Wellalor.Game.Behavior;

namespace Wellalor.Game.AI_Modules
{
    class AIMSpawner : IAIModule
    {
        #region Private Fields

        /// <summary>
        /// Maximum objects per batch. A negative value removes the cap, and cycles are then never
        /// counted. Zero means nothing is ever spawned, because the list is always treated as full
        /// and is cleared again each frame.
        /// </summary>
        private int _SpawnLimit = 0;
        /// <summary>
        /// Number of batches to spawn, compared against _SpawnCycleCount in Update; a negative
        /// value means unlimited.
        /// </summary>
        private int _SpawnCycles = 0;
        private Vector2 _SpawnLoc;
        /// <summary>
        /// Milliseconds accumulated since the last spawn, compared with _SpawnTimeLimit, so the
        /// limit is in milliseconds too.
        /// </summary>
        private float _SpawnTimeCounter = 0.0f;
        private float _SpawnTimeLimit = 0.0f;
        /// <summary>
        /// Objects spawned in the current batch; the list is cleared only once all of them are
        /// inactive.
        /// </summary>
        private List<CGameObject> _ObjList = new List<CGameObject>();
        private string _SpawnType;
        private bool _AnimOnStart;
        private bool _AnimOnEnd;
        /// <summary>
        /// When set, spawning only proceeds while the sensor has a target on the side the owner
        /// faces.
        /// </summary>
        private bool _ForMining;

        /// <summary>
        /// Completed batches; this is only incremented when SpawnLimit is non-negative.
        /// </summary>
        private int _SpawnCycleCount = 0;
        /// <summary>
        /// Neither animation guard is ever cleared in this class, so each animation plays at most
        /// once per module instance.
        /// </summary>
        private bool _StartCalled = false;
        private bool _EndCalled = false;
        /// <summary>
        /// Filled by Start; every controller in this list is triggered together for both the start
        /// and the end animation.
        /// </summary>
        private List<BESpriteEventController> _AnimationControllers = new List<BESpriteEventController>();

        private string _SpawnSoundFX;
        private SoundEffect SpawnSoundEffect;
        #endregion Private Fields

        public static readonly string TypeCode = "AIMSpawner";
        public override string GetInstanceTypeCode() { return TypeCode; }

        #region Accessors

        public int SpawnLimit
        {
            get { return _SpawnLimit; }
            set { _SpawnLimit = value; }
        }

        public int SpawnCycles
        {
            get { return _SpawnCycles; }
            set { _SpawnCycles = value; }
        }

        public float SpawnTimeLimit
        {
            get { return _SpawnTimeLimit; }
            set { _SpawnTimeLimit = value; }
        }

        public string SpawnType
        {
            get { return _SpawnType; }
            set { _SpawnType = value; }
        }

        public Vector2 SpawnLoc
        {
            get { return _SpawnLoc; }
            set { _SpawnLoc = value; }
        }

        public bool AnimOnStart
        {
            get { return _AnimOnStart; }
            set { _AnimOnStart = value; }
        }

        public bool AnimOnEnd
        {
            get { return _AnimOnEnd; }
            set { _AnimOnEnd = value; }
        }

        public string SpawnSoundFX
        {
            get { return _SpawnSoundFX; }
            set { _SpawnSoundFX = value; }
        }


        public bool ForMining
        {
            get { return _ForMining; }
            set { _ForMining = value; }
        }

        #endregion Accessors

        /// <summary>
        /// Booleans are written as SInt32 1 or 0, and the sound name uses the key SpawnFX; Load
        /// must use the same keys and types.
        /// </summary>
        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_SInt32("SpawnLimit", _SpawnLimit);
            PropertyStream.Save_SInt32("SpawnCycles", _SpawnCycles);
            PropertyStream.Save_SInt32("AnimOnStart", _AnimOnStart == true ? 1 : 0);
            PropertyStream.Save_SInt32("AnimOnEnd", _AnimOnEnd == true ? 1 : 0);
            PropertyStream.Save_SInt32("ForMining", _ForMining == true ? 1 : 0);
            PropertyStream.Save_Float32("SpawnTimeLimit", _SpawnTimeLimit);
            PropertyStream.Save_String("SpawnType", _SpawnType);
            PropertyStream.Save_String("SpawnFX", _SpawnSoundFX);
            PropertyStream.Save_Float32x2("SpawnLoc", new float2(_SpawnLoc.X, _SpawnLoc.Y));
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Reads properties until the stream is exhausted. Any nonzero integer loads as true, and
        /// unmatched keys or types are skipped, leaving those fields unchanged.
        /// </summary>
        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load() == true)
            {
                if (PropertyStream.Check("SpawnLimit", PropertyType.SInt32)) { _SpawnLimit = PropertyStream.Value_SInt32; }
                else if (PropertyStream.Check("SpawnCycles", PropertyType.SInt32)) { _SpawnCycles = PropertyStream.Value_SInt32; }
                else if (PropertyStream.Check("AnimOnStart", PropertyType.SInt32)) { _AnimOnStart = PropertyStream.Value_SInt32 != 0 ? true : false; }
                else if (PropertyStream.Check("AnimOnEnd", PropertyType.SInt32)) { _AnimOnEnd = PropertyStream.Value_SInt32 != 0 ? true : false; }
                else if (PropertyStream.Check("ForMining", PropertyType.SInt32)) { _ForMining = PropertyStream.Value_SInt32 != 0 ? true : false; }
                else if (PropertyStream.Check("SpawnTimeLimit", PropertyType.Float32)) { _SpawnTimeLimit = PropertyStream.Value_Float32; }
                else if (PropertyStream.Check("SpawnType", PropertyType.String)) { _SpawnType = PropertyStream.Value_String; }
                else if (PropertyStream.Check("SpawnFX", PropertyType.String)) { _SpawnSoundFX = PropertyStream.Value_String; }
                else if (PropertyStream.Check("SpawnLoc", PropertyType.Float32x2)) { _SpawnLoc = PropertyStream.Value_Float32x2.AsVector2(); }
            }
        }

        //constructor
        public AIMSpawner()
        {
            activeType = true;
            _SpawnTimeCounter = 0.0f;
            _ObjList = new List<CGameObject>();
            _AnimationControllers = new List<BESpriteEventController>();
        }

        /// <summary>
        /// Collects BESpriteEventController behaviors from the owner and its direct children only.
        /// Without an enemy controller the list stays empty and the animation calls do nothing.
        /// </summary>
        public override void Start()
        {
            if (_EnemyController != null)
            {
                foreach (IBehavior B in _EnemyController.GameObject.BehaviorList)
                {
                    BESpriteEventController S = B as BESpriteEventController;
                    if (S != null) _AnimationControllers.Add(S);
                }
                if (_EnemyController.GameObject.Children != null)
                {
                    foreach (CGameObject O in _EnemyController.GameObject.Children)
                    {
                        foreach (IBehavior B in O.BehaviorList)
                        {
                            BESpriteEventController S = B as BESpriteEventController;
                            if (S != null) _AnimationControllers.Add(S);
                        }
                    }
                }
            }

            // A failed sound load is caught and leaves SpawnSoundEffect null, which Update checks
            // before playing.
            try
            {
                SpawnSoundEffect = Globals.ResourceManager.LoadSoundEffect(_SpawnSoundFX);
            }
            catch { }
        }

        /// <summary>
        /// tController is the owning enemy controller; nothing happens while it is inactive or once
        /// the cycle quota is used up.
        /// </summary>
        public override void Update(GameTime gameTime, BEEnemyController tController)
        {
            #region Spawning Object Stuff
            // Example: with SpawnLimit 3 and SpawnCycles 2, three objects spawn and cycle 1 is
            // counted. The module then waits for all three to go inactive, clears the list, spawns
            // three more and counts cycle 2, after which this condition stays false.
            if (tController.Active == true && (_SpawnCycleCount < _SpawnCycles || _SpawnCycles < 0))
            {
                if (_ForMining == true)
                {
                    // With no target, or a target behind the owner by world X relative to facing,
                    // the whole update is skipped, including the timer, so the spawn clock pauses.
                    if (tController.SensorModule.CurrentTarget != null)
                    {
                        if (tController.LeftFacing == true && tController.SensorModule.CurrentTarget.LocationWorld.X >= tController.GameObject.LocationWorld.X) { return; }
                        else if (tController.LeftFacing == false && tController.SensorModule.CurrentTarget.LocationWorld.X <= tController.GameObject.LocationWorld.X) { return; }
                    }
                    else { return; }
                }

                if (_ObjList.Count < SpawnLimit || SpawnLimit < 0)
                {
                    // The start animation fires when the list is empty and it has not fired
                    // before, which means only once, at the start of the first batch.
                    if (_ObjList.Count == 0 && _AnimOnStart == true && _StartCalled == false)
                    {
                        foreach (BESpriteEventController S in _AnimationControllers)
                        {
                            S.CallForAnimation();
                        }
                        _StartCalled = true;
                    }

                    // Milliseconds is the whole-millisecond component of the frame time; at about
                    // 16 ms per frame, a SpawnTimeLimit of 2000 spawns roughly every 125 frames.
                    _SpawnTimeCounter += gameTime.ElapsedGameTime.Milliseconds;

                    if (_SpawnTimeCounter >= _SpawnTimeLimit)
                    {
                        if (SpawnSoundEffect != null) SpawnSoundEffect.Play();

                        // Creates the object in the owner's scene and fills it from the prefab
                        // named by SpawnType under the Prefabs folder.
                        CGameObject GO = new CGameObject(tController.GameObject.Scene);

                        System.IO.Stream ReadStream = Globals.FileManager.OpenFile("Prefabs\\" + _SpawnType + ".prefab");
                        GO.Load(ReadStream, null);
                        ReadStream.Close();

                        // Location is assigned before GO.Start, and SpawnLoc is an offset from the
                        // owner's world position, not an absolute point.
                        GO.Location = tController.GameObject.LocationWorld + _SpawnLoc;
                        GO.Start();

                        // Any AIMFlyer module on the spawned enemy takes its spawn height as its
                        // SetAltittude value.
                        BEEnemyController Cont = GO.FindBehavior(BEEnemyController.TypeCode) as BEEnemyController;
                        if (Cont != null)
                        {
                            foreach (IAIModule I in Cont.AIModuleList)
                            {
                                AIMFlyer Flyer = I as AIMFlyer;
                                if (Flyer != null)
                                {
                                    Flyer.SetAltittude = GO.LocationWorld.Y;
                                }
                            }
                        }

                        _ObjList.Add(GO);
                        // Resetting the counter makes the next spawn wait a full SpawnTimeLimit
                        // again.
                        _SpawnTimeCounter = 0;
                        // A batch is complete once the list holds SpawnLimit objects. The end
                        // animation fires only for the first completed batch, because _EndCalled
                        // is set here whether or not AnimOnEnd is true.
                        if (SpawnLimit >= 0 && _ObjList.Count >= SpawnLimit)
                        {
                            _SpawnCycleCount++;
                            if (_ObjList.Count >= _SpawnLimit && _AnimOnEnd == true && _EndCalled == false)
                            {
                                foreach (BESpriteEventController S in _AnimationControllers)
                                {
                                    S.CallForAnimation();
                                }
                            }
                            _EndCalled = true;
                        }
                    }
                }
                else
                {
                    // Reached when the batch is full. The list is cleared only after every spawned
                    // object has become inactive, which reopens the spawn branch for the next
                    // cycle.
                    if (_ObjList.Count >= _SpawnLimit)
                    {
                        bool Activity = true;

                        foreach (CGameObject O in _ObjList)
                        {
                            if (O.Active == true) Activity = false;
                        }

                        if (Activity == true)
                            _ObjList.Clear();
                    }
                }
            }
            #endregion
        }
    }
}
