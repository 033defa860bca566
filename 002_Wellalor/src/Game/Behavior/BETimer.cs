/*
 * Counts game time while its object updates, and once Duration seconds have built up it runs the
 * script named by ScriptSource one time, with the object's properties. Setting ScriptSource loads
 * that script through the resource manager and binds it to this object, so Load ends by going
 * through the setter. Elapsed time and the fired flag are saved as well, so a reloaded timer
 * resumes where it was rather than starting over.
 */
using System;

using Microsoft.Xna.Framework;

using Wellalor.Data;
using Wellalor.Game.Script;

namespace Wellalor.Game.Behavior
{
    /// <summary>
    /// Runs a level script once, Duration seconds after its object starts.
    /// </summary>
    public class BETimer : IBehavior
    {
        public static readonly string TypeCode = "BETimer";
        public override string GetInstanceTypeCode() { return TypeCode; }

        private float _Duration = 1f;
        private float _TimeElapsed = 0f;
        private bool _Fired = false;
        private string _ScriptSource = "";

        private C2Script _Script;

        [System.ComponentModel.Description("The script to execute when the time is up.")]
        public string ScriptSource
        {
            get { return _ScriptSource; }
            set
            {
                _ScriptSource = value;

                // Every assignment loads the script again; if the load gives null, the timer still
                // fires later but runs nothing.
                _Script = Globals.ResourceManager.LoadScript(_ScriptSource);
                if (_Script != null)
                {
                    _Script.GameObject = _GameObject;
                }
            }
        }

        public BETimer(CGameObject GameObject)
            : base(GameObject)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // _Fired is set before the script runs, so the script runs only once, and a missing
            // script also counts as fired. Example: with Duration 1 and frames of 0.4 s, it fires
            // on the third frame, at 1.2 s elapsed.
            if (!_Fired)
            {
                _TimeElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (_TimeElapsed >= _Duration)
                {
                    _Fired = true;
                    if (_Script != null)
                    {
                        _Script.Execute(_GameObject.Properties);
                    }
                }
            }

            // This sits outside the fired check, so a script that spans several frames keeps
            // getting updated after it was started.
            if (_Script != null && _Script.IsRunning)
            {
                _Script.Update();
            }
        }

        public override void Save(CPropertyStream PropertyStream)
        {
            PropertyStream.Save_Float32("Duration", _Duration);
            PropertyStream.Save_Float32("TimeElapsed", _TimeElapsed);
            PropertyStream.Save_SInt32("Fired", _Fired ? 1 : 0);
            PropertyStream.Save_String("ScriptSource", _ScriptSource);
            PropertyStream.Save_Done();
        }

        public override void Load(CPropertyStream PropertyStream)
        {
            // Reset so that a block without a ScriptSource key does not keep the source from
            // before.
            _ScriptSource = "";

            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Duration", PropertyType.Float32)) _Duration = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("TimeElapsed", PropertyType.Float32)) _TimeElapsed = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("Fired", PropertyType.SInt32)) _Fired = (PropertyStream.Value_SInt32 != 0);
                else if (PropertyStream.Check("ScriptSource", PropertyType.String)) _ScriptSource = PropertyStream.Value_String;
            }

            // Going through the property loads and binds the script, as any other assignment does.
            ScriptSource = _ScriptSource;
        }
    }
}
