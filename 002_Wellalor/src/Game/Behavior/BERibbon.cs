/*
 * Attaches an FXRibbon effect to a game object and keeps it anchored at the object's world
 * location. In play, Update advances the ribbon with real frame times and deactivates the object
 * once its opacity is exactly zero. In edit mode, or whenever the ribbon's ForceUpdate is set, the
 * ribbon is advanced instead with a fixed 1/60 second step and the accumulated _TotalTime; with
 * ForceUpdate this happens in Draw. Save and Load pass the stream straight to the ribbon.
 */
using System;
using Microsoft.Xna.Framework;
using Wellalor.Graphics;
using Wellalor.Data;

namespace Wellalor.Game.Behavior
{
    public class BERibbon : IBehavior
    {
        public static readonly string TypeCode = "BERibbon";
        public override string GetInstanceTypeCode() { return TypeCode; }

        /// <summary>
        /// The time fed to the fixed-step updates; only those paths advance it, so after 60 such
        /// steps it is about 1 second.
        /// </summary>
        float _TotalTime = 0f;

        private FXRibbon _Ribbon = new FXRibbon();
        [System.ComponentModel.Description("Ribbon effect parameters.")]
        public FXRibbon Ribbon
        {
            get { return _Ribbon; }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            _Ribbon.Save(PropertyStream);
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            _Ribbon.Load(PropertyStream);
        }

        public BERibbon(CGameObject GameObject) : base (GameObject)
        {
        }

        /// <summary>
        /// Replaces the ribbon with a new copy of the argument. Code that read the Ribbon property
        /// earlier keeps the old instance, and Start only runs on whichever instance is present
        /// when Start is called.
        /// </summary>
        public void CloneFrom(FXRibbon Ribbon)
        {
            _Ribbon = new FXRibbon();
            _Ribbon.CloneFrom(Ribbon);
        }

        public override void Start()
        {
            _Ribbon.Start(_GameObject.LocationWorld);
        }
        public override void Update(GameTime gameTime)
        {
            if (!_Ribbon.ForceUpdate)
            {
                _Ribbon.Update(_GameObject.LocationWorld, (float)gameTime.ElapsedGameTime.TotalSeconds, (float)gameTime.TotalGameTime.TotalSeconds);

                // The comparison is exact: the object is deactivated only when the opacity equals
                // 0f.
                if (_Ribbon._Opacity == 0f)
                {
                    _GameObject.Active = false;
                }
            }
        }
        public override void UpdateEditMode()
        {
            if (!_Ribbon.ForceUpdate)
            {
                _Ribbon.Update(_GameObject.LocationWorld, 1f / 60f, _TotalTime);
                _TotalTime += 1f / 60f;
            }
        }

        public override void Draw()
        {
            // When we're force updating, the structure doesn't actually get updated, as that has to be done in real time.
            // For the ribbons, the effect has to be force updated by pretending that a fixed frame time elapsed.
            if (_Ribbon.ForceUpdate)
            {
                _Ribbon.Update(_GameObject.LocationWorld, 1f / 60f, _TotalTime);
                _TotalTime += 1f / 60f;
            }

            SceneDrawer.AddRibbon(EBlendMode.Add, _Ribbon);
        }
    }
}
