using System;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Graphics;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// A scene light placed at its object's world location plus the light's Origin.
    /// </summary>
    public class BELight : IBehavior
    {
        public static readonly string TypeCode = "BELight";
        public override string GetInstanceTypeCode() { return TypeCode; }

        private FXLight _Light = new FXLight();

        [System.ComponentModel.Description("Light parameters.")]
        public FXLight Light
        {
            get { return _Light; }
        }

        public BELight(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Start()
        {
            _Light.Start();
        }

        public override void Update(GameTime gameTime)
        {
            _UpdateLight((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public override void UpdateEditMode()
        {
            _UpdateLight(1f / 60f);
        }

        private void _UpdateLight(float ElapsedTime)
        {
            // A light that does not pulse shows its base values, so changes to Energy or Range
            // (a flash effect, the editor) show at once.
            if (_Light.PulseTime <= 0f)
            {
                _Light.Start();
            }

            _Light.Update(ElapsedTime, _GameObject.LocationWorld + _Light.Origin, _GameObject.Scene.Camera.GameObject.LocationWorld);
        }

        public override void Draw()
        {
            SceneDrawer.AddLight(_Light);
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            // FXLight ends its own block with Save_Done.
            _Light.Save(PropertyStream);
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            _Light.Load(PropertyStream);
        }
    }
}
