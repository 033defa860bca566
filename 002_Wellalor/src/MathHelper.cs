/*
 * Collects stateless float, integer, rectangle, vector and color helpers as static members of one
 * class. The methods are independent except in the intersection group. There,
 * IntersectConeVsRectangle aims a rotated copy of the cone axis with RotatePoint and hands the hit
 * test to IntersectRayVsRectangle, which treats the axis as a segment whose reach is its own
 * length. Nothing is stored between calls besides readonly and const values, so calls can come in
 * any order. Debug lines are drawn only from the cone test, when the global debug flag is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Wellalor
{
    /// <summary>
    /// This class has the same name as the XNA one, so inside the Wellalor namespace MathHelper
    /// resolves here, and the XNA members are reached by their full name.
    /// </summary>
    public static class MathHelper
    {
        #region Constants

        /// <summary>
        /// Multiply degrees by this to get radians; for example 180 * DegreesToRadians gives Pi.
        /// </summary>
        public static readonly float DegreesToRadians = (float)Math.PI / 180.0f;
        public static readonly float RadiansToDegrees = 180.0f / (float)Math.PI;
        /// <summary>
        /// Pi and PI are the same XNA value under two spellings.
        /// </summary>
        public const float Pi = Microsoft.Xna.Framework.MathHelper.Pi;
        public const float PI = Microsoft.Xna.Framework.MathHelper.Pi;

        #endregion Constants

        #region Number Methods

        /// <summary>
        /// Ties return B in Max and Min. In the float overloads a NaN in either argument makes the
        /// comparison false, so B is returned.
        /// </summary>
        public static int Max(int A, int B)
        {
            return A > B ? A : B;
        }

        public static float Max(float A, float B)
        {
            return A > B ? A : B;
        }

        public static int Min(int A, int B)
        {
            return A < B ? A : B;
        }

        public static float Min(float A, float B)
        {
            return A < B ? A : B;
        }

        /// <summary>
        /// Both bounds are inclusive, so a value equal to either bound comes back unchanged.
        /// </summary>
        public static int Clamp(int A, int Min, int Max)
        {
            if (A < Min) return Min;
            else if (A > Max) return Max;
            else return A;
        }

        public static float Clamp(float A, float Min, float Max)
        {
            if (A < Min) return Min;
            else if (A > Max) return Max;
            else return A;
        }

        /// <summary>
        /// XNA's Lerp returns Value1 + (Value2 - Value1) * Amount, so an Amount outside 0..1
        /// extrapolates past the ends.
        /// </summary>
        public static float Lerp(float Value1, float Value2, float Amount)
        {
            return Microsoft.Xna.Framework.MathHelper.Lerp(Value1, Value2, Amount);
        }

        /// <summary>
        /// Same result as Clamp(A, 0, 1).
        /// </summary>
        public static float Saturate(float A)
        {
            if (A < 0) return 0;
            else if (A > 1) return 1;
            else return A;
        }

        #endregion Number Methods

        #region Traversal Methods

        /// <summary>
        /// Traverses a number n, with a given target T and rate of change R.
        /// </summary>
        public static float Traverse(float Value, float Target, float RateOfChange)
        {
            // A zero rate snaps straight to the target instead of leaving Value where it is.
            if (RateOfChange == 0)
            {
                Value = Target;
            }
            else
            {
                // Each call moves Value one step of RateOfChange toward Target and clamps at
                // Target so it never overshoots. For example, Value 3, Target 10 and rate 4 give
                // 7, then 11 clamped to 10, then 10 again, since neither branch runs once Value
                // equals Target.
                if (Value < Target)
                {
                    Value += RateOfChange;
                    if (Value > Target)
                    {
                        Value = Target;
                    }
                }
                else if (Value > Target)
                {
                    Value -= RateOfChange;
                    if (Value < Target)
                    {
                        Value = Target;
                    }
                }
            }

            return Value;
        }

        #endregion Traversal Methods

        #region Rectangle Methods

        /// <summary>
        /// Checks to see if the Rectangle overlaps with the other Rectangle.
        /// </summary>
        public static bool HasOverlap ( Rectangle A, Rectangle B )
        {
            // Comparisons are inclusive, so rectangles that only share an edge count as
            // overlapping. With XNA's Right = X + Width, A at X 0 with width 10 and B at X 10
            // return true.
            return ( A.Right >= B.Left &&
                A.Bottom >= B.Top &&
                A.Left <= B.Right &&
                A.Top <= B.Bottom );
        }

        public static bool CanFullyContain(Rectangle A, Rectangle B)
        {
            // Compares sizes only, ignoring positions, and B must be strictly smaller on both
            // axes, so equal sizes give false.
            return A.Width > B.Width && A.Height > B.Height;
        }

        /// <summary>
        /// Checks to see if A contains B
        /// </summary>
        public static bool FullyContains(Rectangle A, Rectangle B)
        {
            // Inclusive on all four edges, so a rectangle contains itself.
            return B.Left >= A.Left && B.Top >= A.Top &&
                B.Right <= A.Right && B.Bottom <= A.Bottom;
        }

        #endregion Rectangle Methods

        #region Closest Multiple Methods

        /// <summary>
        /// Finds a multiple of Multiple closest to the Value.
        /// </summary>
        public static float FindNearestMultiple(float Value, float Multiple)
        {
            // Adding half the multiple before truncating rounds to the nearest multiple, with
            // halves going away from zero. The offset takes Value's sign because the int cast
            // truncates toward zero.
            float Offset = Multiple * 0.5f;
            float Factor = (Value + (Value > 0 ? Offset : -Offset)) / Multiple;
            // Example: Value 8 with Multiple 5 gives (8 + 2.5) / 5 = 2.1, truncated to 2, result
            // 10. Value 7 gives 1.9, truncated to 1, result 5. Value -8 gives -2.1, truncated to
            // -2, result -10.
            Factor = (int)Factor;

            return Multiple * Factor;
        }

        #endregion Closest Multiple Methods

        #region Intersection Methods

        /// <summary>
        /// Intersects one segment with a ray.  Will return true if the ray's line crosses the segment, false otherwise.
        /// </summary>
        /// <param name="RayOrigin">The origin of the ray.</param>
        /// <param name="RayAxis">The axis of the ray.</param>
        /// <param name="SegmentA">First point of the segment.</param>
        /// <param name="SegmentB">Second point of the segment.</param>
        /// <param name="TRay">Value of T for the point of intersection along the ray.</param>
        /// <param name="TSegment">Value of T for the point of intersection along the segment.</param>
        public static bool IntersectRayVsSegment(Vector2 RayOrigin, Vector2 RayAxis,
            Vector2 SegmentA, Vector2 SegmentB, ref float TRay, ref float TSegment)
        {
            float RayAxisT = 1.0f;
            float SegmentAxisT = -1.0f;

            Vector2 DirRayOrigin = new Vector2(RayOrigin.X, RayOrigin.Y);
            Vector2 DirRayAxis = new Vector2(RayAxis.X, RayAxis.Y);
            Vector2 DirSegmentOrigin = SegmentA;
            Vector2 DirSegmentAxis = SegmentB - SegmentA;

            // A zero dot product means the ray and segment are parallel (or the segment has zero
            // length); the defaults TRay = 1 and TSegment = -1 are then returned, which reports no
            // crossing.
            if (Vector2.Dot(new Vector2(DirSegmentAxis.Y, -DirSegmentAxis.X), DirRayAxis) != 0)
            {
                // Solves RayOrigin + TRay * RayAxis = SegmentA + TSegment * (SegmentB - SegmentA)
                // by dotting both sides with the (y, -x) perpendicular of one direction, which
                // cancels that direction's term. Example: origin (0,0), axis (1,0) and segment
                // (2,-1) to (2,1) give a divisor of 2, TRay 4 / 2 = 2 and TSegment 1 / 2 = 0.5, so
                // the call returns true.
                float InvDotProduct = Vector2.Dot(new Vector2(DirSegmentAxis.Y, -DirSegmentAxis.X), DirRayAxis);
                RayAxisT = Vector2.Dot(new Vector2(DirSegmentAxis.Y, -DirSegmentAxis.X), DirSegmentOrigin - DirRayOrigin) / InvDotProduct;
                SegmentAxisT = Vector2.Dot(new Vector2(DirRayAxis.Y, -DirRayAxis.X), DirSegmentOrigin - DirRayOrigin) / InvDotProduct;
            }

            TRay = RayAxisT;
            TSegment = SegmentAxisT;

            // Only TSegment is range-checked, so a crossing behind the origin (negative TRay) or
            // beyond RayAxis's length still returns true; callers read TRay to tell these apart.
            return SegmentAxisT >= 0 && SegmentAxisT <= 1.0f;
        }

        /// <summary>
        /// Intersects one rectangle with another rectangle.
        /// </summary>
        public static bool IntersectRectangleVsRectangle(Rectangle A, Rectangle B)
        {
            return (A.Right >= B.Left &&
               A.Bottom >= B.Top &&
               A.Left <= B.Right &&
               A.Top <= B.Bottom);
        }


        /// <summary>
        /// Intersects one rectangle with a ray.
        /// </summary>
        public static bool IntersectRayVsRectangle(Vector2 RayOrigin, Vector2 RayAxis, Rectangle Rectangle, ref float TNear, ref float TFar)
        {
            float TMin, TMax;

            // Slab test: each axis gives the range of t, in units of RayAxis, over which the ray
            // lies between that axis's two edges, and the sign of the inverse picks which edge is
            // entered first. A zero component gives an infinite float inverse, so that slab spans
            // every t when the origin lies strictly between its edges.
            float InvDirX = 1.0f / RayAxis.X;
            if (InvDirX >= 0)
            {
                TMin = (Rectangle.Left - RayOrigin.X) * InvDirX;
                TMax = (Rectangle.Right - RayOrigin.X) * InvDirX;
            }
            else
            {
                TMin = (Rectangle.Right - RayOrigin.X) * InvDirX;
                TMax = (Rectangle.Left - RayOrigin.X) * InvDirX;
            }

            float InvDirY = 1.0f / RayAxis.Y;
            float TMinY, TMaxY;
            if (InvDirY >= 0)
            {
                TMinY = (Rectangle.Top - RayOrigin.Y) * InvDirY;
                TMaxY = (Rectangle.Bottom - RayOrigin.Y) * InvDirY;
            }
            else
            {
                TMinY = (Rectangle.Bottom - RayOrigin.Y) * InvDirY;
                TMaxY = (Rectangle.Top - RayOrigin.Y) * InvDirY;
            }

            // Disjoint slab ranges mean the line misses the rectangle, and TNear and TFar keep
            // whatever the caller passed in.
            if (TMin > TMaxY || TMinY > TMax)
            {
                return false;
            }

            // The hit interval is the overlap of both slabs: the later entry and the earlier exit.
            if (TMinY > TMin)
            {
                TMin = TMinY;
            }

            if (TMaxY < TMax)
            {
                TMax = TMaxY;
            }

            TNear = TMin;
            TFar = TMax;

            // Only t between 0 and 1 counts, so RayAxis acts as a segment from RayOrigin to
            // RayOrigin + RayAxis. For example, origin (0,0), axis (10,0) and a rectangle spanning
            // X 5 to 15 and Y -5 to 5 give TNear 0.5 and TFar 1.5, which returns true.
            return TMin <= 1 && TMax >= 0;
        }

        public static bool IntersectConeVsRectangle(Vector2 ConeOrigin, Vector2 ConeAxis, float ConeAngle, Rectangle Rectangle, ref Vector2 AxisFixed, ref float TNear, ref float TFar )
        {
            // Measures the angle from the cone axis to the direction of the rectangle centre,
            // clamps it to plus or minus ConeAngle, and aims a ray along the result. The ray
            // therefore points at the centre when the centre is inside the cone, and along the
            // nearer cone edge otherwise. Example: axis (1,0) and ConeAngle 0.5 with the centre at
            // 0.3 radians give AngleOff 0.3; with the centre at 1.0 radians they give 0.5.
            float ConeRotation = (float)Math.Atan2(ConeAxis.Y, ConeAxis.X);
            Vector2 TargetCenter = new Vector2(Rectangle.X + Rectangle.Width * 0.5f, Rectangle.Y + Rectangle.Height * 0.5f);
            Vector2 OriginToCenter = TargetCenter - ConeOrigin;
            OriginToCenter.Normalize();
            float CenterRotation = (float)Math.Atan2(OriginToCenter.Y, OriginToCenter.X);

            // Necessary for isolated cases where the axis is <- and the other is flipped on the y.
            if (ConeAxis.X < 0 && ConeAxis.Y < 0 && OriginToCenter.X < 0 && OriginToCenter.Y > 0 )
            {
                // Atan2 jumps from +Pi to -Pi across the negative X axis. When the axis and the
                // centre direction fall on opposite sides of that jump, shifting the cone angle by
                // a full turn keeps their difference small instead of near 2 Pi.
                ConeRotation += 6.2831855f;
            }
            else if (ConeAxis.X < 0 && ConeAxis.Y > 0 && OriginToCenter.X < 0 && OriginToCenter.Y < 0)
            {
                ConeRotation -= 6.2831855f;
            }

            float AngleOff = CenterRotation - ConeRotation;
            AngleOff = Math.Abs(AngleOff) < ConeAngle ? AngleOff : ConeAngle * (AngleOff < 0 ? -1 : 1);

            // Rotation keeps ConeAxis's length, and that length sets how far the ray test below
            // reaches.
            AxisFixed = RotatePoint(ConeAxis, AngleOff);

            // Pink is the aimed ray and deep pink the two cone edges.
            if (Globals.DrawDebug)
            {
                Graphics.SceneDrawer.AddLine(ConeOrigin, ConeOrigin + AxisFixed, Color.Pink);
                Graphics.SceneDrawer.AddLine(ConeOrigin, ConeOrigin + RotatePoint(ConeAxis, ConeAngle), Color.DeepPink);
                Graphics.SceneDrawer.AddLine(ConeOrigin, ConeOrigin + RotatePoint(ConeAxis, -ConeAngle), Color.DeepPink);
            }

            // TNear and TFar come back in units of AxisFixed's length.
            return MathHelper.IntersectRayVsRectangle(ConeOrigin, AxisFixed, Rectangle, ref TNear, ref TFar);
        }

        #endregion Intersection Methods

        #region Rotation Methods

        /// <summary>
        /// Rotates about the origin by Angle radians, turning +X toward +Y, and is an extension so
        /// it can be called as vector.RotatePoint(angle). For example, (1,0) rotated by Pi/2 gives
        /// about (0,1).
        /// </summary>
        public static Vector2 RotatePoint(this Vector2 Point, float Angle)
        {
            float cosTheta = (float)Math.Cos(Angle);
            float sinTheta = (float)Math.Sin(Angle);
            float X = (Point.X * cosTheta) - (Point.Y * sinTheta);
            float Y = (Point.X * sinTheta) + (Point.Y * cosTheta);

            return new Vector2(X, Y);
        }

        /// <summary>
        /// Same rotation applied about the Z axis, with Z kept.
        /// </summary>
        public static Vector3 RotatePoint(Vector3 Point, float Angle)
        {
            float cosTheta = (float)Math.Cos(Angle);
            float sinTheta = (float)Math.Sin(Angle);
            float X = (Point.X * cosTheta) - (Point.Y * sinTheta);
            float Y = (Point.X * sinTheta) + (Point.Y * cosTheta);

            return new Vector3(X, Y, Point.Z);
        }

        #endregion Rotation Methods

        #region Color Methods

        public static Color ARGBToColor(uint ColorCode)
        {
            Color NewColor = Color.Black;

            // The byte casts keep the low 8 bits of each shift, so 0x80FF0000 gives A 128, R 255,
            // G 0, B 0.
            NewColor.A = (byte)(ColorCode >> 24);
            NewColor.R = (byte)(ColorCode >> 16);
            NewColor.G = (byte)(ColorCode >> 8);
            NewColor.B = (byte)ColorCode;

            return NewColor;
        }

        public static uint ColorToARGB(Color Color)
        {
            uint HexValue = 0;

            // Inverse of ARGBToColor, with alpha in the top byte and blue in the bottom byte.
            HexValue |= ((uint)Color.A) << 24;
            HexValue |= ((uint)Color.R) << 16;
            HexValue |= ((uint)Color.G) << 8;
            HexValue |= (uint)Color.B;

            return HexValue;
        }

        public static Vector4 ColorToVector4(Color Color)
        {
            Vector4 NewColorVector;

            // Maps each channel from 0..255 to 0..1 in R, G, B, A order, so alpha lands in W,
            // unlike the ARGB packing.
            NewColorVector.X = Color.R / 255.0f;
            NewColorVector.Y = Color.G / 255.0f;
            NewColorVector.Z = Color.B / 255.0f;
            NewColorVector.W = Color.A / 255.0f;

            return NewColorVector;
        }

        #endregion Color Methods

        #region Misc Helper Methods

        public static int PowerOfTwoRoundUp(int x)
        {
            // Zero also yields 0: decrementing gives -1, the shifts leave it -1, and adding 1
            // returns 0.
            if (x < 0) return 0; // Will always return 0 if the vert isn't above 0.

            // Decrementing first keeps an exact power of two unchanged. The shifts then copy the
            // highest set bit into every lower bit, and adding 1 carries into the next power.
            // Example: 5 becomes 4, spreads to 7 and returns 8; 8 becomes 7, stays 7 and returns
            // 8.
            --x;

            x |= x >> 1;
            x |= x >> 2;
            x |= x >> 4;
            x |= x >> 8;
            x |= x >> 16;

            return x + 1;
        }

        public static float CalculateDistanceBetweenTwoPoints(Vector2 A, Vector2 B)
        {
            // Euclidean distance; for example, (0,0) to (3,4) gives 5.
            float AX = (A.X - B.X) * (A.X - B.X);
            float AY = (A.Y - B.Y) * (A.Y - B.Y);
            float Distance = (float)Math.Sqrt(AX + AY);

            return Distance;
        }

        #endregion Misc Helper Methods
    }
}
