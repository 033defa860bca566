/*
 * Plain value structs of two to four uint, int or float fields. float2, float3 and float4 convert
 * to and from the XNA Vector2, Vector3 and Vector4 types, and int2, int4, float2 and float4 also
 * take their components in a constructor.
 */
using Microsoft.Xna.Framework;

namespace Wellalor.Data
{
    // The small vector values a CPropertyStream record holds.

    public struct uint2 { public uint X, Y; }

    public struct uint3 { public uint X, Y, Z; }

    public struct uint4 { public uint X, Y, Z, W; }

    public struct int2
    {
        public int X, Y;

        public int2(int x, int y) { X = x; Y = y; }
    }

    /// <summary>
    /// With no constructor of its own, new int3() starts X, Y and Z at zero, and the fields are
    /// then set one by one.
    /// </summary>
    public struct int3 { public int X, Y, Z; }

    public struct int4
    {
        public int X, Y, Z, W;

        public int4(int x, int y, int z, int w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct float2
    {
        public float X, Y;

        public float2(float x, float y) { X = x; Y = y; }

        public float2(Vector2 v) : this(v.X, v.Y) { }

        public Vector2 AsVector2() { return new Vector2(X, Y); }
    }

    public struct float3
    {
        public float X, Y, Z;

        public float3(Vector3 v) { X = v.X; Y = v.Y; Z = v.Z; }

        public Vector3 AsVector3() { return new Vector3(X, Y, Z); }
    }

    public struct float4
    {
        public float X, Y, Z, W;

        public float4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public float4(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }

        public Vector4 AsVector4() { return new Vector4(X, Y, Z, W); }
    }
}
