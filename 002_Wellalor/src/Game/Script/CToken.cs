/*
 * Holds one script token: its kind, its string value, and a reference to a C2ScriptVariable.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Wellalor.Data;
using Wellalor.Graphics;
using Wellalor.Game;

namespace Wellalor.Game.Script
{
    public class CToken
    {
        public enum EType 
        {
            None, Symbol, Name, Int, Float, String, Block, End
        }
        public EType Type = EType.None;
        public string Value;
        public C2ScriptVariable Variable;

    }
}
