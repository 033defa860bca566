using System;
using System.Collections.Generic;

using Wellalor.Data;

namespace Wellalor.Game.Script
{
    /// <summary>
    /// One 2Script value. Type says which Value field holds it; the others are unused.
    /// </summary>
    public class C2ScriptVariable
    {
        /// <summary>
        /// The numbers are saved with the script globals, so they must not change.
        /// </summary>
        public enum EType
        {
            None, Int, Float, String, List, Object
        }

        public EType Type = EType.None;
        public string Name;
        public int ValueInt;
        public float ValueFloat;
        public string ValueString;
        public object ValueObject;
        public List<C2ScriptVariable> ValueList;

        public C2ScriptVariable()
        {
        }

        public C2ScriptVariable(int Value)
        {
            Type = EType.Int;
            ValueInt = Value;
        }

        public C2ScriptVariable(float Value)
        {
            Type = EType.Float;
            ValueFloat = Value;
        }

        public C2ScriptVariable(string Value)
        {
            Type = EType.String;
            ValueString = Value;
        }

        public C2ScriptVariable(object Value)
        {
            Type = EType.Object;
            ValueObject = Value;
        }

        /// <summary>
        /// Copies the value, so changing the copy leaves the source alone. A list gets its own
        /// list of the same elements.
        /// </summary>
        public C2ScriptVariable(C2ScriptVariable Source)
        {
            Type = Source.Type;
            ValueInt = Source.ValueInt;
            ValueFloat = Source.ValueFloat;
            ValueString = Source.ValueString;
            ValueObject = Source.ValueObject;
            if (Source.ValueList != null)
            {
                ValueList = new List<C2ScriptVariable>(Source.ValueList);
            }
        }

        /// <summary>
        /// True for a number, Int or Float.
        /// </summary>
        public bool IsValueFloat()
        {
            return Type == EType.Int || Type == EType.Float;
        }

        /// <summary>
        /// The number as a float; Fallback when the value is not a number.
        /// </summary>
        public float GetValueFloat(float Fallback = 0.0f)
        {
            if (Type == EType.Int) return ValueInt;
            else if (Type == EType.Float) return ValueFloat;
            else return Fallback;
        }

        /// <summary>
        /// The number as an int, a Float truncated; Fallback when the value is not a number.
        /// </summary>
        public int GetValueInt(int Fallback = 0)
        {
            if (Type == EType.Int) return ValueInt;
            else if (Type == EType.Float) return (int)ValueFloat;
            else return Fallback;
        }

        /// <summary>
        /// A nonzero number is true; anything else is false.
        /// </summary>
        public bool GetValueBool()
        {
            return GetValueFloat() != 0.0f;
        }

        /// <summary>
        /// Writes Name, Type and the Int, Float or String value. An Object or List value is not
        /// written, so it loads back empty.
        /// </summary>
        public void Save(CPropertyStream PropertyStream, string Name)
        {
            PropertyStream.Save_String("Name", Name);
            PropertyStream.Save_SInt32("Type", (int)Type);
            if (Type == EType.Int) PropertyStream.Save_SInt32("ValueInt", ValueInt);
            else if (Type == EType.Float) PropertyStream.Save_Float32("ValueFloat", ValueFloat);
            else if (Type == EType.String) PropertyStream.Save_String("ValueString", ValueString);
            PropertyStream.Save_Done();
        }

        public void Load(CPropertyStream PropertyStream)
        {
            while (PropertyStream.Load())
            {
                if (PropertyStream.Check("Name", PropertyType.String)) Name = PropertyStream.Value_String;
                else if (PropertyStream.Check("Type", PropertyType.SInt32)) Type = (EType)PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ValueInt", PropertyType.SInt32)) ValueInt = PropertyStream.Value_SInt32;
                else if (PropertyStream.Check("ValueFloat", PropertyType.Float32)) ValueFloat = PropertyStream.Value_Float32;
                else if (PropertyStream.Check("ValueString", PropertyType.String)) ValueString = PropertyStream.Value_String;
            }
        }
    }
}
