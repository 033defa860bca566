/*
 * Spawns a companion sparkle object from a prefab into the owner's scene when the behavior starts,
 * then on each Update places it at the owner's world location shifted by Offset. AddSparkle spawns
 * at most once per behavior: the _AddedToScene guard is set only after a successful spawn, so a
 * spawn that returns null can be retried by a later call. Save and Load persist only the prefab
 * path and the offset.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    public class BESparkle : IBehavior
    {
        public static readonly string TypeCode = "BESparkle";
        public override string GetInstanceTypeCode()
        {
            return TypeCode;
        }

        #region Behavior Variables

        private string _PrefabSource = "Sparkle/Sparkle";
        private Vector2 _Offset = Vector2.Zero;

        #endregion

        #region Setters and Getters

        public string PrefabSource
        {
            get { return _PrefabSource; }
            set { _PrefabSource = value; }
        }

        public Vector2 Offset
        {
            get { return _Offset; }
            set
            {
                _Offset = value;
                // Update never reads gameTime, so passing null here just moves an existing sparkle
                // to the new offset at once; before Start, _SparkleObject is null and nothing
                // happens.
                Update(null);
            }
        }

        #endregion

        private CGameObject _SparkleObject;
        private bool _AddedToScene = false;

        public BESparkle(CGameObject GameObject)
            : base(GameObject)
        {

        }

        public override void Start()
        {
            AddSparkle(_GameObject);
        }

        public override void Update(GameTime gameTime)
        {
            if (_SparkleObject != null)
                _SparkleObject.Location = new Vector2(_GameObject.LocationWorld.X + Offset.X,
                                                                       _GameObject.LocationWorld.Y + Offset.Y);
        }

        public void AddSparkle(CGameObject ObjToDraw)
        {
            if (!_AddedToScene)
            {
                // The sparkle first appears at the owner's current world location, before any
                // Offset is applied by the next Update.
                CGameObject tempObj = ObjToDraw.Scene.SpawnPrefab(PrefabSource, false, "", "", ObjToDraw.LocationWorld);

                if (tempObj != null)
                {
                    // The spawned object's name is the owner's name plus "Sparkle".
                    tempObj.Name = ObjToDraw.Name + "Sparkle";
                    ObjToDraw.Scene.AddGameObject(tempObj);
                    _SparkleObject = tempObj;
                    // Set only when the prefab actually spawned, so a failed spawn leaves the
                    // behavior free to try again.
                    _AddedToScene = true;
                }
            }
        }

        #region CPropertyStream

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_String("PrefabSource", _PrefabSource);
            PropertyStream.Save_Float32x2("Offset", new float2(_Offset));
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                // Keys other than these two are read past and ignored, leaving the defaults in
                // place.
                if (PropertyStream.Check("PrefabSource", PropertyType.String)) { _PrefabSource = PropertyStream.Value_String; }
                else if (PropertyStream.Check("Offset", PropertyType.Float32x2)) { _Offset = PropertyStream.Value_Float32x2.AsVector2(); }
            }
        }

        #endregion
    }
}
