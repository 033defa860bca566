/*
 * Holds a script object's property table and makes copies of it that keep the same parent script.
 */
using System.Collections.Generic;

namespace Wellalor.Game.Script
{
    public class C2ScriptObject
    {
        public C2Script ParentScript;
        public Dictionary<string, C2ScriptVariable> Properties;

        public C2ScriptObject New()
        {
            C2ScriptObject NewScriptObject = new C2ScriptObject();
            NewScriptObject.ParentScript = ParentScript;
            NewScriptObject.Properties = new Dictionary<string, C2ScriptVariable>();
            // Properties must be non-null. The copy gets its own dictionary, so adding or removing
            // keys on it leaves the original alone, while each value is assigned as it is.
            foreach(string key in Properties.Keys)
            {
                NewScriptObject.Properties[key] = Properties[key];
            }
            return NewScriptObject;
        }
    }
}
