/*
 * Writes an object's public properties to a stream as named, typed records and reads such records
 * back onto an object by reflection. Serialize enumerates the object's public properties, writes
 * each supported one through a CPropertyStream and closes the list with Save_Done. Deserialize
 * pulls records until Load returns false, finds the property by its stored key and converts the
 * stored value to the property's type. Records are matched by name, not by position, so properties
 * can be reordered or added without breaking older streams.
 */
using System;
using System.Reflection;
using System.IO;

namespace Wellalor.Data
{
    public static class PropertySerializer
    {
        /// <summary>
        /// Only float, int, int2, string and bool properties are written; any property of another
        /// type, uint included, is silently left out.
        /// </summary>
        public static void Serialize(Stream StreamOut, object Object)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamOut);
            Type T = Object.GetType();

            PropertyInfo[] PropertyList = T.GetProperties();
            for (int i = 0; i < PropertyList.Length; ++i)
            {
                PropertyInfo Property = PropertyList[i];
                if (Property.PropertyType == typeof(float))
                {
                    PropertyStream.Save_Float32(Property.Name, (float)Property.GetValue(Object, null));
                }
                else if (Property.PropertyType == typeof(int))
                {
                    PropertyStream.Save_SInt32(Property.Name, (int)Property.GetValue(Object, null));
                }
                else if (Property.PropertyType == typeof(int2))
                {
                    PropertyStream.Save_SInt32x2(Property.Name, (int2)Property.GetValue(Object, null));
                }
                else if (Property.PropertyType == typeof(string))
                {
                    PropertyStream.Save_String(Property.Name, (string)Property.GetValue(Object, null));
                }
                else if (Property.PropertyType == typeof(bool))
                {
                    // A bool has no record type of its own and goes out as SInt32 1 or 0, which
                    // Deserialize turns back into a bool through its `!= 0` test.
                    PropertyStream.Save_SInt32(Property.Name, ((bool)Property.GetValue(Object, null)) ? 1 : 0);
                }
            }
            // Save_Done marks the end of the record list, which the reading loop in Deserialize
            // depends on to stop.
            PropertyStream.Save_Done();
        }

        /// <summary>
        /// The target object is filled in place, and any property without a record keeps its
        /// current value.
        /// </summary>
        public static void Deserialize(Stream StreamIn, object Object)
        {
            CPropertyStream PropertyStream = new CPropertyStream(StreamIn);
            Type T = Object.GetType();
            while (PropertyStream.Load())
            {
                // Each record is handled on its own, so an exception in one lookup or SetValue
                // drops only that record and reading goes on with the next.
                try
                {
                    PropertyInfo Property = T.GetProperty(PropertyStream.GetPropertyKey());

                    // A key with no matching public property is skipped, so records for removed
                    // properties do no harm.
                    if (Property == null) continue;
                    if (PropertyStream.GetPropertyType() == PropertyType.Float32)
                    {
                        if (Property.PropertyType == typeof(float))
                        {
                            Property.SetValue(Object, PropertyStream.Value_Float32, null);
                        }
                        else if (Property.PropertyType == typeof(int))
                        {
                            // The cast truncates toward zero, so a stored 2.7 is set as 2.
                            Property.SetValue(Object, (int)PropertyStream.Value_Float32, null);
                        }
                        else if (Property.PropertyType == typeof(uint))
                        {
                            Property.SetValue(Object, (uint)PropertyStream.Value_Float32, null);
                        }
                    }
                    else if (PropertyStream.GetPropertyType() == PropertyType.SInt32)
                    {
                        if (Property.PropertyType == typeof(int))
                        {
                            Property.SetValue(Object, PropertyStream.Value_SInt32, null);
                        }
                        else if (Property.PropertyType == typeof(uint))
                        {
                            Property.SetValue(Object, (uint)PropertyStream.Value_SInt32, null);
                        }
                        else if (Property.PropertyType == typeof(float))
                        {
                            Property.SetValue(Object, (float)PropertyStream.Value_SInt32, null);
                        }
                        else if (Property.PropertyType == typeof(bool))
                        {
                            // Any nonzero value reads back as true, so both 1 and 5 give true.
                            Property.SetValue(Object, PropertyStream.Value_SInt32 != 0, null);
                        }
                    }
                    else if (PropertyStream.GetPropertyType() == PropertyType.UInt32)
                    {
                        if (Property.PropertyType == typeof(int))
                        {
                            Property.SetValue(Object, (int)PropertyStream.Value_UInt32, null);
                        }
                        else if (Property.PropertyType == typeof(uint))
                        {
                            Property.SetValue(Object, PropertyStream.Value_UInt32, null);
                        }
                        else if (Property.PropertyType == typeof(float))
                        {
                            Property.SetValue(Object, (float)PropertyStream.Value_UInt32, null);
                        }
                        else if (Property.PropertyType == typeof(bool))
                        {
                            Property.SetValue(Object, PropertyStream.Value_UInt32 != 0, null);
                        }
                    }
                    else if (PropertyStream.GetPropertyType() == PropertyType.String)
                    {
                        // The string is assigned whatever the property's type, so a string record
                        // under a name that is not a string property fails in SetValue and is
                        // dropped by the catch.
                        Property.SetValue(Object, PropertyStream.Value_String, null);
                    }
                    else if (PropertyStream.GetPropertyType() == PropertyType.SInt32x2)
                    {
                        Property.SetValue(Object, PropertyStream.Value_SInt32x2, null);
                    }
                }
                catch
                { }
                finally
                { }
            }
        }
    }
}
