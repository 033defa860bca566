using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Game.Animator;
using Wellalor.Game.Behavior;
using Wellalor.Game.Script;

namespace Wellalor.Game
{
    /// <summary>
    /// A scene object: a location, a collision box and a list of behaviours that give it its
    /// logic and its look. Animators queued on it run one at a time and, while any is queued,
    /// take the place of the behaviours' Update. Children follow their parent and are updated
    /// through it.
    /// </summary>
    public class CGameObject
    {
        CScene _Scene = null;

        string _Name = "";
        string _Tags = "";
        bool _Storable = true;
        bool _Active = true;
        ELayer _Layer = ELayer.Default;
        ECollisionType _CollisionType = ECollisionType.None;

        Vector2 _Location = Vector2.Zero;
        float _RotationRadians = 0.0f;

        CGameObject _Parent = null;
        List<CGameObject> _Children = null;

        List<IBehavior> _BehaviorList = new List<IBehavior>();
        List<IAnimator> _AnimatorList = new List<IAnimator>();
        Dictionary<string, C2ScriptVariable> _Properties = new Dictionary<string, C2ScriptVariable>();

        bool _Highlighted = false;
        bool _UserInterfaceControl = false;
        Color _ColorOverride = Color.White;
        bool _Poisoned = false;

        float _FlashTimer = 0.0f;
        float _FlashMax = 0.5f;
        float _FlashMin = 0.1f;
        float _LifespanCounter = 0.0f;

        // The box this object was last filed under in the scene's quad tree.
        bool _InQuadTree = false;
        Rectangle _QuadTreeKey;

        /// <summary>
        /// Movement per frame. Behaviours move the object by it (through the scene's move
        /// functions); the object itself does not apply it.
        /// </summary>
        public Vector2 Velocity = Vector2.Zero;

        /// <summary>
        /// Relative to Location.
        /// </summary>
        public Rectangle CollisionBox = Rectangle.Empty;

        public CGameObject(CScene Scene)
            : this(Scene, true)
        {
        }

        /// <summary>
        /// With AddToScene the object is queued in the scene's list of objects to add; without it
        /// the object only knows its scene (children loaded with their parent join the scene when
        /// the parent starts).
        /// </summary>
        public CGameObject(CScene Scene, bool AddToScene)
        {
            _Scene = Scene;
            if (_Scene != null && AddToScene)
            {
                _Scene.AddGameObject(this);
            }
        }

        #region Properties

        /// <summary>
        /// Setting it also moves the children, which follow their parent from scene to scene.
        /// </summary>
        public CScene Scene
        {
            get { return _Scene; }
            set
            {
                _Scene = value;
                if (_Children != null)
                {
                    foreach (CGameObject Child in _Children)
                    {
                        Child.Scene = value;
                    }
                }
            }
        }

        public string Name { get { return _Name; } set { _Name = value; } }
        public string Tags { get { return _Tags; } set { _Tags = value; } }

        /// <summary>
        /// Whether the scene writes this object when it saves. An object with a parent is written
        /// inside its parent's block instead, so it reports false here.
        /// </summary>
        public bool Storable
        {
            get { return _Storable && _Parent == null; }
            set { _Storable = value; }
        }

        /// <summary>
        /// An inactive object leaves the quad tree at once and is dropped from the scene at the
        /// end of the frame. Deactivating an object deactivates its children too.
        /// </summary>
        public bool Active
        {
            get { return _Active; }
            set
            {
                _Active = value;
                if (!_Active)
                {
                    if (_InQuadTree && _Scene != null)
                    {
                        _Scene.GameObjectQuadTree.Remove(this);
                    }
                    _InQuadTree = false;

                    if (_Children != null)
                    {
                        foreach (CGameObject Child in _Children.ToArray())
                        {
                            Child.Active = false;
                        }
                    }
                }
            }
        }

        public ELayer Layer { get { return _Layer; } set { _Layer = value; } }
        public ECollisionType CollisionType { get { return _CollisionType; } set { _CollisionType = value; } }

        /// <summary>
        /// Relative to the parent, or the world when there is none.
        /// </summary>
        public Vector2 Location { get { return _Location; } set { _Location = value; } }

        public Vector2 LocationWorld
        {
            get { return (_Parent != null) ? _Parent.LocationWorld + _Location : _Location; }
        }

        /// <summary>
        /// In degrees; RotationRadians is the same angle in radians.
        /// </summary>
        public float Rotation
        {
            get { return _RotationRadians * MathHelper.RadiansToDegrees; }
            set { _RotationRadians = value * MathHelper.DegreesToRadians; }
        }

        public float RotationRadians { get { return _RotationRadians; } set { _RotationRadians = value; } }

        /// <summary>
        /// In radians, the parents' rotations added in.
        /// </summary>
        public float RotationWorld
        {
            get { return (_Parent != null) ? _Parent.RotationWorld + _RotationRadians : _RotationRadians; }
        }

        public Rectangle CollisionBoxWorld
        {
            get
            {
                Vector2 World = LocationWorld;
                return new Rectangle((int)World.X + CollisionBox.X, (int)World.Y + CollisionBox.Y, CollisionBox.Width, CollisionBox.Height);
            }
        }

        public Vector2 CenterWorld
        {
            get { return LocationWorld + new Vector2(CollisionBox.X + CollisionBox.Width * 0.5f, CollisionBox.Y + CollisionBox.Height * 0.5f); }
        }

        public CGameObject Parent { get { return _Parent; } set { SetParent(value); } }

        /// <summary>
        /// Null until the first child is attached.
        /// </summary>
        public List<CGameObject> Children { get { return _Children; } }

        public List<IBehavior> BehaviorList { get { return _BehaviorList; } }

        /// <summary>
        /// The object's script variables, handed to its scripts and reached by name from others.
        /// </summary>
        public Dictionary<string, C2ScriptVariable> Properties { get { return _Properties; } }

        public bool Highlighted { get { return _Highlighted; } set { _Highlighted = value; } }
        public bool UserInterfaceControl { get { return _UserInterfaceControl; } set { _UserInterfaceControl = value; } }

        /// <summary>
        /// Tints the object's sprites unless it is white.
        /// </summary>
        public Color ColorOverride { get { return _ColorOverride; } set { _ColorOverride = value; } }
        public bool Poisoned { get { return _Poisoned; } set { _Poisoned = value; } }

        /// <summary>
        /// Damage flash in seconds; it runs down to 0 in Update, and sprites redden by
        /// FlashTimer / FlashMax.
        /// </summary>
        public float FlashTimer { get { return _FlashTimer; } set { _FlashTimer = value; } }
        public float FlashMax { get { return _FlashMax; } set { _FlashMax = value; } }
        public float FlashMin { get { return _FlashMin; } set { _FlashMin = value; } }

        /// <summary>
        /// Milliseconds left to live; when it runs out the object deactivates. 0 means no limit.
        /// </summary>
        public float LifespanCounter { get { return _LifespanCounter; } set { _LifespanCounter = value; } }

        #endregion

        #region Hierarchy

        /// <summary>
        /// Moves the object under another one (or to the top with null). Location is kept as it
        /// is, so from now on it is an offset from the new parent.
        /// </summary>
        public void SetParent(CGameObject NewParent)
        {
            if (_Parent != null && _Parent._Children != null)
            {
                _Parent._Children.Remove(this);
            }

            _Parent = NewParent;

            if (_Parent != null)
            {
                if (_Parent._Children == null)
                {
                    _Parent._Children = new List<CGameObject>();
                }
                _Parent._Children.Add(this);
            }
        }

        /// <summary>
        /// True when GameObject is a child of this object at any depth.
        /// </summary>
        public bool ContainsChild(CGameObject GameObject)
        {
            if (_Children == null)
                return false;

            foreach (CGameObject Child in _Children)
            {
                if (Child == GameObject || Child.ContainsChild(GameObject))
                    return true;
            }

            return false;
        }

        #endregion

        #region Behaviors and Animators

        public void AddBehavior(IBehavior Behavior)
        {
            _BehaviorList.Add(Behavior);
        }

        public void RemoveBehavior(IBehavior Behavior)
        {
            _BehaviorList.Remove(Behavior);
        }

        /// <summary>
        /// The first behaviour whose instance type code is TypeCode, or null.
        /// </summary>
        public IBehavior FindBehavior(string TypeCode)
        {
            for (int i = 0; i < _BehaviorList.Count; i++)
            {
                if (_BehaviorList[i].GetInstanceTypeCode() == TypeCode)
                    return _BehaviorList[i];
            }

            return null;
        }

        public IBehavior[] FindBehaviors(string TypeCode)
        {
            List<IBehavior> Result = new List<IBehavior>();
            for (int i = 0; i < _BehaviorList.Count; i++)
            {
                if (_BehaviorList[i].GetInstanceTypeCode() == TypeCode)
                    Result.Add(_BehaviorList[i]);
            }

            return Result.ToArray();
        }

        /// <summary>
        /// Queues an animator behind those already queued. The scene keeps a list of animated
        /// objects, so they still move while scripts pause the room.
        /// </summary>
        public void AddAnimator(IAnimator Animator)
        {
            _AnimatorList.Add(Animator);

            if (_Scene != null && !_Scene.AnimatorList.Contains(this))
            {
                _Scene.AnimatorList.Add(this);
            }
        }

        public void ClearAnimators()
        {
            _AnimatorList.Clear();

            if (_Scene != null)
            {
                _Scene.AnimatorList.Remove(this);
            }
        }

        public int GetAnimatorCount()
        {
            return _AnimatorList.Count;
        }

        #endregion

        #region Collision

        /// <summary>
        /// The world collision box stretched along Extrusion and grown by Padding on every side:
        /// the area the object can touch while it moves by Extrusion.
        /// </summary>
        public Rectangle GetExtrudedCollisionBox(int Padding, Vector2 Extrusion)
        {
            Rectangle Box = CollisionBoxWorld;

            int Left = Box.Left + (int)Math.Floor(Math.Min(0.0f, Extrusion.X)) - Padding;
            int Right = Box.Right + (int)Math.Ceiling(Math.Max(0.0f, Extrusion.X)) + Padding;
            int Top = Box.Top + (int)Math.Floor(Math.Min(0.0f, Extrusion.Y)) - Padding;
            int Bottom = Box.Bottom + (int)Math.Ceiling(Math.Max(0.0f, Extrusion.Y)) + Padding;

            return new Rectangle(Left, Top, Right - Left, Bottom - Top);
        }

        /// <summary>
        /// Refiles the object in the scene's quad tree under its current box. Force files it even
        /// when the box has not changed (the tree may have been rebuilt).
        /// </summary>
        void _UpdateQuadTree(bool Force)
        {
            if (_Scene == null || !_Active)
                return;

            Rectangle Key = CollisionBoxWorld;
            if (_InQuadTree)
            {
                if (!Force && Key == _QuadTreeKey)
                    return;

                _Scene.GameObjectQuadTree.Remove(_QuadTreeKey, this);
            }

            _Scene.GameObjectQuadTree.Insert(Key, this);
            _QuadTreeKey = Key;
            _InQuadTree = true;
        }

        public void OnCollision(CGameObject CollisionObject)
        {
            foreach (IBehavior Behavior in _BehaviorList.ToArray())
            {
                Behavior.OnCollide(CollisionObject);
            }
        }

        #endregion

        #region Game Loop

        /// <summary>
        /// Starts the behaviours and files the object in the quad tree. Children that are not yet
        /// in the scene (those loaded with this object) are added to it and started here.
        /// </summary>
        public void Start()
        {
            foreach (IBehavior Behavior in _BehaviorList.ToArray())
            {
                Behavior.Start();
            }

            _UpdateQuadTree(true);

            if (_Children != null && _Scene != null)
            {
                foreach (CGameObject Child in _Children.ToArray())
                {
                    if (!_Scene.GameObjectList.Contains(Child) && !_Scene.AddGameObjectList.Contains(Child))
                    {
                        _Scene.AddGameObject(Child);
                        Child.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the first queued animator, or the behaviours when none is queued; then the flash,
        /// the lifespan and the quad tree entry; then the children.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!_Active)
                return;

            if (_AnimatorList.Count > 0)
            {
                IAnimator Animator = _AnimatorList[0];
                if (Animator.Update(gameTime))
                {
                    _AnimatorList.Remove(Animator);
                    if (_AnimatorList.Count == 0 && _Scene != null)
                    {
                        _Scene.AnimatorList.Remove(this);
                    }
                }
            }
            else
            {
                foreach (IBehavior Behavior in _BehaviorList.ToArray())
                {
                    Behavior.Update(gameTime);
                }
            }

            if (_FlashTimer > 0.0f)
            {
                _FlashTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (_FlashTimer < 0.0f)
                    _FlashTimer = 0.0f;
            }

            if (_LifespanCounter > 0.0f)
            {
                _LifespanCounter -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_LifespanCounter <= 0.0f)
                {
                    _LifespanCounter = 0.0f;
                    Active = false;
                }
            }

            _UpdateQuadTree(false);

            if (_Children != null)
            {
                foreach (CGameObject Child in _Children.ToArray())
                {
                    if (Child._Parent == this)
                        Child.Update(gameTime);
                }
            }
        }

        public void UpdateEditMode()
        {
            foreach (IBehavior Behavior in _BehaviorList.ToArray())
            {
                Behavior.UpdateEditMode();
            }
        }

        /// <summary>
        /// Draws this object's behaviours only: the scene draws every object in its list,
        /// children included.
        /// </summary>
        public void Draw()
        {
            foreach (IBehavior Behavior in _BehaviorList.ToArray())
            {
                Behavior.Draw();
            }
        }

        public void OnInput()
        {
            foreach (IBehavior Behavior in _BehaviorList.ToArray())
            {
                Behavior.OnInput();
            }
        }

        /// <summary>
        /// Tells the behaviours (and the children's) that the object moved to another scene.
        /// </summary>
        public void ChangeScene()
        {
            foreach (IBehavior Behavior in _BehaviorList.ToArray())
            {
                Behavior.ChangeScene();
            }

            if (_Children != null)
            {
                foreach (CGameObject Child in _Children.ToArray())
                {
                    Child.ChangeScene();
                }
            }
        }

        /// <summary>
        /// Used on a throwaway copy of a prefab. Behaviours load their textures and sounds as
        /// their properties are loaded, so what is left is to do the same for the children.
        /// </summary>
        public void Preload()
        {
            if (_Children != null)
            {
                foreach (CGameObject Child in _Children)
                {
                    Child.Preload();
                }
            }
        }

        #endregion

        #region CPropertyStream

        /// <summary>
        /// Writes the object's block to the stream, ending with Save_Done. Behaviours and
        /// animators are written by type code, each wrapped in a list so an unknown one can be
        /// skipped; storable children are written nested.
        /// </summary>
        public void Save(Stream StreamOut)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);

            PropertyStream.Save_String("Name", _Name);
            PropertyStream.Save_String("Tags", _Tags);
            PropertyStream.Save_SInt32("Layer", (int)_Layer);
            PropertyStream.Save_Float32x2("Location", new float2(_Location));
            PropertyStream.Save_Float32("Rotation", Rotation);
            PropertyStream.Save_Float32x2("Velocity", new float2(Velocity));
            PropertyStream.Save_SInt32x4("CollisionBox", new int4(CollisionBox.X, CollisionBox.Y, CollisionBox.Width, CollisionBox.Height));
            PropertyStream.Save_SInt32("CollisionType", (int)_CollisionType);
            PropertyStream.Save_SInt32("UserInterfaceControl", _UserInterfaceControl ? 1 : 0);
            PropertyStream.Save_UInt32("ColorOverride", MathHelper.ColorToARGB(_ColorOverride));

            PropertyStream.Save_List("Properties", _Properties.Count);
            foreach (string Key in _Properties.Keys)
            {
                _Properties[Key].Save(PropertyStream, Key);
            }
            PropertyStream.Save_List_Done();

            List<IBehavior> BehaviorsToSave = new List<IBehavior>();
            foreach (IBehavior Behavior in _BehaviorList)
            {
                if (Behavior.GetInstanceTypeCode() != null)
                    BehaviorsToSave.Add(Behavior);
            }
            PropertyStream.Save_List("BehaviorList", BehaviorsToSave.Count);
            foreach (IBehavior Behavior in BehaviorsToSave)
            {
                PropertyStream.Save_List("Behavior", 0);
                PropertyStream.Save_String("TypeCode", Behavior.GetInstanceTypeCode());
                Behavior.Save(PropertyStream);
                PropertyStream.Save_List_Done();
            }
            PropertyStream.Save_List_Done();

            List<IAnimator> AnimatorsToSave = new List<IAnimator>();
            foreach (IAnimator Animator in _AnimatorList)
            {
                if (Animator.GetInstanceTypeCode() != null)
                    AnimatorsToSave.Add(Animator);
            }
            PropertyStream.Save_List("AnimatorList", AnimatorsToSave.Count);
            foreach (IAnimator Animator in AnimatorsToSave)
            {
                PropertyStream.Save_List("Animator", 0);
                PropertyStream.Save_String("TypeCode", Animator.GetInstanceTypeCode());
                Animator.Save(PropertyStream);
                PropertyStream.Save_List_Done();
            }
            PropertyStream.Save_List_Done();

            List<CGameObject> ChildrenToSave = new List<CGameObject>();
            if (_Children != null)
            {
                foreach (CGameObject Child in _Children)
                {
                    if (Child._Storable && Child._Active)
                        ChildrenToSave.Add(Child);
                }
            }
            PropertyStream.Save_List("Children", ChildrenToSave.Count);
            foreach (CGameObject Child in ChildrenToSave)
            {
                PropertyStream.Save_List("GameObject", 0);
                Child.Save(StreamOut);
                PropertyStream.Save_List_Done();
            }
            PropertyStream.Save_List_Done();

            PropertyStream.Save_Done();
        }

        /// <summary>
        /// Reads one block written by Save, up to its terminator. Parent is the object this one
        /// was saved inside, or null. Behaviours and animators are re-created by type code
        /// (unknown codes are skipped); children are made in this scene without being added to
        /// it, and join it when this object starts.
        /// </summary>
        public void Load(Stream StreamIn, CGameObject Parent)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);

            if (Parent != null)
            {
                SetParent(Parent);
            }

            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Name", PropertyType.String)) _Name = PropertyStream.Value_String;
                else if (PropertyStream.Check("Tags", PropertyType.String)) _Tags = PropertyStream.Value_String;
                else if (PropertyStream.Check("Layer", PropertyType.SInt32)) _Layer = (ELayer)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("Location", PropertyType.Float32x2)) _Location = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("Rotation", PropertyType.Float32)) Rotation = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Velocity", PropertyType.Float32x2)) Velocity = PropertyStream.Value_Float32x2.AsVector2();
                else if (PropertyStream.Check("CollisionBox", PropertyType.SInt32x4))
                {
                    int4 Box = PropertyStream.Value_SInt32x4;
                    CollisionBox = new Rectangle(Box.X, Box.Y, Box.Z, Box.W);
                }
                else if (PropertyStream.Check("CollisionType", PropertyType.SInt32)) _CollisionType = (ECollisionType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("UserInterfaceControl", PropertyType.SInt32)) _UserInterfaceControl = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("ColorOverride", PropertyType.UInt32)) _ColorOverride = MathHelper.ARGBToColor(PropertyStream.Value_UInt32);
                else if (PropertyStream.Check("Properties", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint Count = PropertyStream.GetListCount();
                    for (uint i = 0; i < Count; i++)
                    {
                        C2ScriptVariable Variable = new C2ScriptVariable();
                        Variable.Load(PropertyStream);
                        _Properties[Variable.Name] = Variable;
                    }
                    PropertyStream.HandleListEnd();
                }
                else if (PropertyStream.Check("BehaviorList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint Count = PropertyStream.GetListCount();
                    for (uint i = 0; i < Count; i++)
                    {
                        PropertyStream.Load();
                        PropertyStream.HandleListBegin();

                        if (PropertyStream.Load() && PropertyStream.Check("TypeCode", PropertyType.String))
                        {
                            IBehavior Behavior = IBehavior.New(PropertyStream.Value_String, this);
                            if (Behavior != null)
                            {
                                Behavior.Load(PropertyStream);
                            }
                        }

                        PropertyStream.HandleListEnd();
                    }
                    PropertyStream.HandleListEnd();
                }
                else if (PropertyStream.Check("AnimatorList", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint Count = PropertyStream.GetListCount();
                    for (uint i = 0; i < Count; i++)
                    {
                        PropertyStream.Load();
                        PropertyStream.HandleListBegin();

                        if (PropertyStream.Load() && PropertyStream.Check("TypeCode", PropertyType.String))
                        {
                            IAnimator Animator = IAnimator.New(PropertyStream.Value_String, this);
                            if (Animator != null)
                            {
                                Animator.Load(PropertyStream);
                            }
                        }

                        PropertyStream.HandleListEnd();
                    }
                    PropertyStream.HandleListEnd();
                }
                else if (PropertyStream.Check("Children", PropertyType.List))
                {
                    PropertyStream.HandleListBegin();
                    uint Count = PropertyStream.GetListCount();
                    for (uint i = 0; i < Count; i++)
                    {
                        PropertyStream.Load();
                        PropertyStream.HandleListBegin();

                        CGameObject Child = new CGameObject(_Scene, false);
                        Child.Load(StreamIn, this);

                        PropertyStream.HandleListEnd();
                    }
                    PropertyStream.HandleListEnd();
                }
            }
        }

        #endregion
    }
}
