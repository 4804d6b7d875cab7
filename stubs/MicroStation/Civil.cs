// Stand-in for the host's civil geometry (Bentley.CifNET.*): alignments, profiles, corridors and their feature lines.
// Linear elements are polylines (arcs are stroked); distances and offsets are measured in plan, offsets positive to the right.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.GeometryModel.Tool;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Structs;
using Bentley.GeometryNET.Utilities;

namespace Bentley.CifNET.LinearGeometry
{
    public enum StrokingByStepMethod
    {
        ByIncrement,
        FromStart
    }

    public class LinearPoint
    {
        public DPoint3d Coordinates;
        public double DistanceAlong;
        public double Offset;
        public double TangentDirection;
    }

    /// <summary>A plan polyline whose vertices carry elevations.</summary>
    public class LinearElement
    {
        protected List<DPoint3d> Pts = new List<DPoint3d>();

        protected LinearElement(IEnumerable<DPoint3d> points)
        {
            foreach (var p in points)
            {
                if (Pts.Count == 0 || Pts.Last().DistanceXY(p) > 1e-9)
                    Pts.Add(p);
            }
        }

        public double Length { get { return Cumulative().Last(); } }

        public DPoint3d[] GetVertices() { return Pts.ToArray(); }

        double[] Cumulative()
        {
            var cum = new double[Pts.Count];
            for (int i = 1; i < Pts.Count; i++)
                cum[i] = cum[i - 1] + Pts[i - 1].DistanceXY(Pts[i]);
            return cum;
        }

        /// <summary>Index of the segment holding the distance; before the start and past the end the end segments extend.</summary>
        int Segment(double[] cum, double distance)
        {
            int i = 0;
            while (i < Pts.Count - 2 && distance > cum[i + 1])
                i++;
            return i;
        }

        static DVector3d Tangent(DPoint3d a, DPoint3d b)
        {
            var t = new DVector3d(b.X - a.X, b.Y - a.Y, 0);
            t.NormalizeInPlace();
            return t;
        }

        public LinearPoint GetPointAtDistanceOffset(double distance, double offset)
        {
            var cum = Cumulative();
            if (Pts.Count == 1)
                return new LinearPoint { Coordinates = Pts[0], DistanceAlong = distance, Offset = offset };
            int i = Segment(cum, distance);
            var a = Pts[i];
            var b = Pts[i + 1];
            double len = cum[i + 1] - cum[i];
            double t = (distance - cum[i]) / len;
            var tan = Tangent(a, b);
            var p = new DPoint3d(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * Math.Max(0, Math.Min(1, t)));
            p = DPoint3d.Add(p, new DVector3d(tan.Y, -tan.X, 0), offset);
            return new LinearPoint { Coordinates = p, DistanceAlong = distance, Offset = offset, TangentDirection = Math.Atan2(tan.Y, tan.X) };
        }

        public LinearPoint ProjectPointOnPerpendicular(DPoint3d point)
        {
            if (Pts.Count < 2)
                return null;
            var cum = Cumulative();
            LinearPoint best = null;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < Pts.Count - 1; i++)
            {
                var a = Pts[i];
                var b = Pts[i + 1];
                double len = cum[i + 1] - cum[i];
                double t = ((point.X - a.X) * (b.X - a.X) + (point.Y - a.Y) * (b.Y - a.Y)) / (len * len);
                if (i > 0)
                    t = Math.Max(0, t);
                if (i < Pts.Count - 2)
                    t = Math.Min(1, t);
                var foot = GetPointAtDistanceOffset(cum[i] + t * len, 0);
                double d = foot.Coordinates.DistanceXY(point);
                if (d < bestDistance - 1e-12)
                {
                    bestDistance = d;
                    double cross = (b.X - a.X) * (point.Y - a.Y) - (b.Y - a.Y) * (point.X - a.X);
                    foot.Offset = cross > 0 ? -d : d;
                    best = foot;
                }
            }
            return best;
        }

        /// <summary>The parallel polyline at the offset (positive to the right), mitred at the vertices.</summary>
        public LinearElement GetOffsetElement(double offset)
        {
            var result = new List<DPoint3d>();
            for (int i = 0; i < Pts.Count; i++)
            {
                var before = i > 0 ? Tangent(Pts[i - 1], Pts[i]) : Tangent(Pts[i], Pts[i + 1]);
                var after = i < Pts.Count - 1 ? Tangent(Pts[i], Pts[i + 1]) : before;
                var n1 = new DVector3d(before.Y, -before.X, 0);
                var n2 = new DVector3d(after.Y, -after.X, 0);
                var m = n1 + n2;
                m.NormalizeInPlace();
                result.Add(DPoint3d.Add(Pts[i], m, offset / m.DotProduct(n1)));
            }
            return new LineString(result);
        }

        /// <summary>Points every step from the start, with the vertices and the end point.</summary>
        public LineString3d StrokeByStep(double step, StrokingByStepMethod method)
        {
            var cum = Cumulative();
            var distances = new List<double>(cum);
            for (double d = step; step > 0 && d < Length; d += step)
                distances.Add(d);
            distances.Sort();
            var points = new List<DPoint3d>();
            double last = double.MinValue;
            foreach (var d in distances)
            {
                if (d - last > 1e-9)
                    points.Add(GetPointAtDistanceOffset(d, 0).Coordinates);
                last = d;
            }
            return LineString3d.Create1(points.ToArray());
        }

        LineString Part(double from, double to)
        {
            if (to - from < 1e-9)
                return null;
            var cum = Cumulative();
            var points = new List<DPoint3d> { GetPointAtDistanceOffset(from, 0).Coordinates };
            for (int i = 0; i < Pts.Count; i++)
            {
                if (cum[i] > from + 1e-9 && cum[i] < to - 1e-9)
                    points.Add(Pts[i]);
            }
            points.Add(GetPointAtDistanceOffset(to, 0).Coordinates);
            return new LineString(points);
        }

        public LinearElement ExtendOrTrimEndByPoint(DPoint3d point)
        {
            return Part(0, ProjectPointOnPerpendicular(point).DistanceAlong);
        }

        public LinearElement ExtendOrTrimBeginByPoint(DPoint3d point)
        {
            return Part(ProjectPointOnPerpendicular(point).DistanceAlong, Length);
        }

        public CurveVector GetCurveVector()
        {
            var cv = new CurveVector();
            cv.Primitives.Add(Pts.ToList());
            return cv;
        }
    }

    public class Line : LinearElement
    {
        public Line(DPoint3d start, DPoint3d end) : base(new[] { start, end }) { }
    }

    public class LineString : LinearElement
    {
        public LineString(IEnumerable<DPoint3d> points) : base(points) { }
    }

    public class LineString3d : LineString
    {
        LineString3d(IEnumerable<DPoint3d> points) : base(points) { }

        public static LineString3d Create1(DPoint3d[] points) { return new LineString3d(points); }

        /// <summary>The elevations of the vertices against their distance along.</summary>
        public ProfileElement ProfileDefinition
        {
            get
            {
                var profile = new ProfileElement();
                double d = 0;
                for (int i = 0; i < Pts.Count; i++)
                {
                    if (i > 0)
                        d += Pts[i - 1].DistanceXY(Pts[i]);
                    profile.Points.Add(new DPoint2d(d, Pts[i].Z));
                }
                return profile;
            }
        }
    }

    public class CircularArc : LinearElement
    {
        CircularArc(IEnumerable<DPoint3d> points) : base(points) { }

        /// <summary>The minor arc of the radius from start to end, turning left or right.</summary>
        public static CircularArc Create4(DPoint3d start, DPoint3d end, double radius, Hand hand)
        {
            double chord = start.DistanceXY(end);
            radius = Math.Max(radius, chord / 2);
            var dir = new DVector3d(end.X - start.X, end.Y - start.Y, 0);
            dir.NormalizeInPlace();
            var left = dir.Rotate90CCWXY();
            double h = Math.Sqrt(radius * radius - chord * chord / 4);
            var mid = new DPoint3d((start.X + end.X) / 2, (start.Y + end.Y) / 2, 0);
            var centre = DPoint3d.Add(mid, left, hand == Hand.Left ? h : -h);
            double a0 = Math.Atan2(start.Y - centre.Y, start.X - centre.X);
            double sweep = 2 * Math.Asin(Math.Min(1, chord / (2 * radius))) * (hand == Hand.Left ? 1 : -1);
            int steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 90)));
            var points = new List<DPoint3d>();
            for (int i = 0; i <= steps; i++)
            {
                double t = (double)i / steps;
                double a = a0 + sweep * t;
                points.Add(new DPoint3d(centre.X + radius * Math.Cos(a), centre.Y + radius * Math.Sin(a), start.Z + (end.Z - start.Z) * t));
            }
            return new CircularArc(points);
        }
    }

    /// <summary>A profile: elevation (Y) against distance along (X), linear between its points.</summary>
    public class ProfileElement
    {
        public List<DPoint2d> Points = new List<DPoint2d>();

        public double GetYAtX(double x)
        {
            if (Points.Count == 0)
                return 0;
            if (x <= Points[0].X)
                return Points[0].Y;
            for (int i = 1; i < Points.Count; i++)
            {
                if (x <= Points[i].X)
                {
                    var a = Points[i - 1];
                    var b = Points[i];
                    return a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
                }
            }
            return Points.Last().Y;
        }
    }
}

namespace Bentley.CifNET.GeometryModel.Tool
{
    public enum Hand
    {
        Left,
        Right
    }
}

namespace Bentley.CifNET.GeometryModel
{
    public class LinearEntity
    {
        public string Name;
        public LinearElement BaseGeometry;
    }

    public class Profile
    {
        public ProfileElement BaseProfileGeometry;
    }

    /// <summary>A 3D linear entity: a feature line, or the base of an alignment.</summary>
    public class LinearEntity3d : LinearEntity
    {
        public Profile ParentActiveProfile;

        /// <summary>
        /// This stub ignores the tolerance and returns the base geometry's stored vertices
        /// unchanged, whereas the host strokes curved geometry to within the given tolerance.
        /// </summary>
        public LineString3d GetStrokedGeometry(double tolerance)
        {
            return LineString3d.Create1(BaseGeometry.GetVertices());
        }
    }

    /// <summary>An alignment: plan geometry, start station and, when it has one, its active profile.</summary>
    public class LinearEntity2dInPlan : LinearEntity3d
    {
        public double StartStation;

        public LinearElement PlanGeometry { get { return BaseGeometry; } }
    }

    public static class LinearEntityTools
    {
        public static LinearEntity GetLinearEntityFromName(string name, DgnModel model)
        {
            return model.Civil.Alignments.Find(a => a.Name == name);
        }
    }

    public static class StationEquationTools
    {
        /// <summary>"K1+234.5" or "DK0+120" as a distance: the station less the alignment's start station.</summary>
        public static double GetDistanceFromStationString(LinearEntity entity, string station)
        {
            string s = station.Trim().TrimStart("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray());
            string[] parts = s.Split('+');
            double value = parts.Length == 2
                ? double.Parse(parts[0], CultureInfo.InvariantCulture) * 1000 + double.Parse(parts[1], CultureInfo.InvariantCulture)
                : double.Parse(s, CultureInfo.InvariantCulture);
            var alignment = entity as LinearEntity2dInPlan;
            return value - (alignment == null ? 0 : alignment.StartStation);
        }
    }
}

namespace Bentley.CifNET.GeometryModel.RoadwayDesigner
{
    public class BaseRule
    {
        public Bentley.CifNET.GeometryModel.LinearEntity TrueBaseHorizontal;
    }

    public class Corridor
    {
        public string Name;
        public double StartDistance;
        public BaseRule BaseRule = new BaseRule();
        public List<Bentley.CifNET.GeometryModel.LinearEntity3d> FeatureLines = new List<Bentley.CifNET.GeometryModel.LinearEntity3d>();
    }
}

namespace Bentley.CifNET.Model
{
    public class CorridorSet
    {
        public List<Corridor> Corridors = new List<Corridor>();
    }

    /// <summary>The civil content of one design model: its alignments and corridors.</summary>
    public class GeometricModel
    {
        public List<Bentley.CifNET.GeometryModel.LinearEntity2dInPlan> Alignments = new List<Bentley.CifNET.GeometryModel.LinearEntity2dInPlan>();
        public CorridorSet CorridorSet = new CorridorSet();
    }
}
