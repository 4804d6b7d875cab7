// Stand-in for the host's geometry library (Bentley.GeometryNET): points, vectors, matrices, angles and curve vectors, with real math.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.GeometryNET.Structs;

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        public double X, Y, Z;

        public DPoint3d(double x, double y) { X = x; Y = y; Z = 0; }

        public DPoint3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static DPoint3d Zero { get { return new DPoint3d(0, 0, 0); } }

        public static DPoint3d FromXYZ(double x, double y, double z) { return new DPoint3d(x, y, z); }

        public static DPoint3d Add(DPoint3d p, DVector3d v, double s)
        {
            return new DPoint3d(p.X + v.X * s, p.Y + v.Y * s, p.Z + v.Z * s);
        }

        public static DPoint3d Add(DPoint3d p, DVector3d v1, double s1, DVector3d v2, double s2)
        {
            return Add(Add(p, v1, s1), v2, s2);
        }

        public double Distance(DPoint3d other) { return (other - this).Magnitude; }

        public double DistanceXY(DPoint3d other) { return Math.Sqrt((other.X - X) * (other.X - X) + (other.Y - Y) * (other.Y - Y)); }

        public static DVector3d operator -(DPoint3d a, DPoint3d b) { return new DVector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        public static DPoint3d operator +(DPoint3d a, DPoint3d b) { return new DPoint3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static DPoint3d operator +(DPoint3d a, DVector3d b) { return new DPoint3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static DPoint3d operator *(DPoint3d a, double s) { return new DPoint3d(a.X * s, a.Y * s, a.Z * s); }

        public static explicit operator DPoint3d(DVector3d v) { return new DPoint3d(v.X, v.Y, v.Z); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", X, Y, Z);
        }
    }

    public struct DVector3d
    {
        public double X, Y, Z;

        public DVector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static DVector3d Zero { get { return new DVector3d(0, 0, 0); } }
        public static DVector3d UnitX { get { return new DVector3d(1, 0, 0); } }
        public static DVector3d UnitZ { get { return new DVector3d(0, 0, 1); } }

        public double Magnitude { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public void NormalizeInPlace()
        {
            double m = Magnitude;
            if (m > 0) { X /= m; Y /= m; Z /= m; }
        }

        /// <summary>Turns the vector in the XY plane, counter-clockwise positive.</summary>
        public DVector3d RotateXY(Angle angle)
        {
            double c = Math.Cos(angle.Radians), s = Math.Sin(angle.Radians);
            return new DVector3d(X * c - Y * s, X * s + Y * c, Z);
        }

        public DVector3d Rotate90CCWXY() { return new DVector3d(-Y, X, Z); }

        public DVector3d Rotate90CWXY() { return new DVector3d(Y, -X, Z); }

        /// <summary>Plan angle from +X, in (-180, 180].</summary>
        public Angle AngleXY { get { return Angle.FromRadians(Math.Atan2(Y, X)); } }

        /// <summary>Signed plan angle that turns this vector onto other, counter-clockwise positive.</summary>
        public Angle AngleToXY(DVector3d other)
        {
            return Angle.FromRadians(Math.Atan2(X * other.Y - Y * other.X, X * other.X + Y * other.Y));
        }

        public static Angle AngleXYBetween(DVector3d a, DVector3d b) { return a.AngleToXY(b); }

        public double DotProduct(DVector3d o) { return X * o.X + Y * o.Y + Z * o.Z; }

        public double DotProductXY(DVector3d o) { return X * o.X + Y * o.Y; }

        public DVector3d CrossProduct(DVector3d o)
        {
            return new DVector3d(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        }

        public bool IsParallelTo(DVector3d o)
        {
            double m = Magnitude * o.Magnitude;
            return m > 0 && CrossProduct(o).Magnitude <= 1e-10 * m;
        }

        public static DVector3d operator -(DVector3d v) { return new DVector3d(-v.X, -v.Y, -v.Z); }

        public static DVector3d operator +(DVector3d a, DVector3d b) { return new DVector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static DVector3d operator *(DVector3d v, double s) { return new DVector3d(v.X * s, v.Y * s, v.Z * s); }
    }

    /// <summary>3x3 matrix, stored by rows.</summary>
    public struct DMatrix3d
    {
        public double[] M;

        public static DMatrix3d Identity { get { return FromRows(DVector3d.UnitX, new DVector3d(0, 1, 0), DVector3d.UnitZ); } }

        public static DMatrix3d FromRows(DVector3d r0, DVector3d r1, DVector3d r2)
        {
            return new DMatrix3d { M = new[] { r0.X, r0.Y, r0.Z, r1.X, r1.Y, r1.Z, r2.X, r2.Y, r2.Z } };
        }

        public static DMatrix3d FromColumns(DVector3d c0, DVector3d c1, DVector3d c2)
        {
            return new DMatrix3d { M = new[] { c0.X, c1.X, c2.X, c0.Y, c1.Y, c2.Y, c0.Z, c1.Z, c2.Z } };
        }

        public static DMatrix3d RotationAroundZ(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            return FromRows(new DVector3d(c, -s, 0), new DVector3d(s, c, 0), DVector3d.UnitZ);
        }

        public DVector3d Column(int i) { var m = M ?? Identity.M; return new DVector3d(m[i], m[3 + i], m[6 + i]); }

        public DVector3d Multiply(DVector3d v)
        {
            return Column(0) * v.X + Column(1) * v.Y + Column(2) * v.Z;
        }

        public static DMatrix3d operator *(DMatrix3d a, DMatrix3d b)
        {
            return FromColumns(a.Multiply(b.Column(0)), a.Multiply(b.Column(1)), a.Multiply(b.Column(2)));
        }

        public override string ToString()
        {
            return string.Join(",", (M ?? Identity.M).Select(d => d.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    public struct Angle
    {
        public double Radians;

        public double Degrees { get { return Radians * 180.0 / Math.PI; } }

        public static Angle PI { get { return FromRadians(Math.PI); } }

        public static Angle FromRadians(double r) { return new Angle { Radians = r }; }

        public static Angle FromDegrees(double d) { return new Angle { Radians = d * Math.PI / 180.0 }; }

        public static Angle operator /(Angle a, double d) { return FromRadians(a.Radians / d); }
    }
}

namespace Bentley.GeometryNET.Structs
{
    /// <summary>A point of a profile: X is the distance along, Y the elevation.</summary>
    public struct DPoint2d
    {
        public double X, Y;

        public DPoint2d(double x, double y) { X = x; Y = y; }
    }
}

namespace Bentley.GeometryNET.Utilities
{
    /// <summary>Curves as polylines: each primitive is a run of points.</summary>
    public class CurveVector
    {
        /// <summary>
        /// Each primitive here is a bare run of points, unlike the library's CurveVector, whose
        /// primitives are curve objects such as lines, arcs and splines. Any curve handed over here
        /// has already been turned into chords.
        /// </summary>
        public List<List<DPoint3d>> Primitives = new List<List<DPoint3d>>();

        public double SumOfLengths()
        {
            double sum = 0;
            foreach (var p in Primitives)
            {
                // Lengths are summed chord by chord, so curved parts come out a little short of
                // the exact length the library gives. For example, a circle of radius r stroked
                // into 72 chords sums to 144·r·sin 2.5°, about 6.2812r, against 2πr ≈ 6.2832r.
                for (int i = 1; i < p.Count; i++)
                {
                    sum += p[i - 1].Distance(p[i]);
                }
            }
            return sum;
        }

        public void GetStartEnd(out DPoint3d start, out DPoint3d end)
        {
            start = Primitives.First().First();
            end = Primitives.Last().Last();
        }
    }
}
