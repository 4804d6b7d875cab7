// Stand-in for the host's design-file platform (Bentley.DgnPlatformNET): files, models, levels, text styles, elements and their EC instances.
// Element geometry is kept in world coordinates, in master units; CurvePathQuery hands curves back in storage units (UORs).
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.Model;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Utilities;

namespace Bentley.DgnPlatformNET
{
    public class DgnFile
    {
        public string FileName;
        public List<DgnModel> Models = new List<DgnModel>();

        public string GetFileName() { return FileName; }
    }

    public class DgnModel
    {
        /// <summary>Storage units (UORs) per master unit, as in the seed file: millimetres per metre.</summary>
        public const double UorPerMaster = 1000.0;

        public string Name;
        public bool Is3d;
        public DgnFile File;
        public List<LevelHandle> Levels = new List<LevelHandle>();
        public List<DgnTextStyle> TextStyles = new List<DgnTextStyle>();
        public List<Element> Elements = new List<Element>();
        public GeometricModel Civil = new GeometricModel();

        public IEnumerable<Element> GetGraphicElements() { return Elements.ToList(); }
    }

    public class LevelHandle
    {
        public string Name;
    }

    public class DgnTextStyle
    {
        public string Name;
    }

    /// <summary>The host's message centre and status line, printed to the console.</summary>
    public static class NotificationManager
    {
        public static void OutputMessage(string brief, string detail)
        {
            Console.WriteLine("Message: " + brief + (string.IsNullOrEmpty(detail) ? "" : " - " + detail));
        }

        public static void OutputPrompt(string status)
        {
            Console.WriteLine("Status: " + status);
        }
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    public interface IDgnECInstance
    {
        string ClassName { get; }
        Element Element { get; }
        Dictionary<string, string> Properties { get; }
    }

    public class DgnECInstance : IDgnECInstance
    {
        public string ClassName { get; set; }
        public Element Element { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>
    /// One element: kind is cell, line, linestring, shape, arc (through three points), curve (through
    /// its points, taken as the polyline through them), complex (a chain of its children), circle,
    /// text or solid. A cell's named child cells are its named points.
    /// </summary>
    public class Element
    {
        public string Kind;
        public string Name;
        public DPoint3d Origin;
        public DMatrix3d Matrix = DMatrix3d.Identity;
        public List<DPoint3d> Points = new List<DPoint3d>();
        public double Radius;
        public string Text;
        public double Volume;
        public List<Element> Children = new List<Element>();
        public string Level = "Default";
        public int Color, Weight, Style;
        public List<DgnECInstance> Instances = new List<DgnECInstance>();
        public DgnModel Model;
        bool deleted;

        public Element(string kind) { Kind = kind; }

        public bool IsValid { get { return !deleted; } }

        /// <summary>Adds the element to the active model; an element already there stays once.</summary>
        public void AddToModel()
        {
            if (deleted || Model != null)
                return;
            Model = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel();
            Model.Elements.Add(this);
        }

        public void DeleteFromModel()
        {
            if (Model != null)
                Model.Elements.Remove(this);
            Model = null;
            deleted = true;
        }

        public Element Clone()
        {
            var copy = (Element)MemberwiseClone();
            copy.Model = null;
            copy.Points = Points.ToList();
            copy.Children = Children.Select(c => c.Clone()).ToList();
            copy.Instances = Instances.Select(i =>
            {
                var n = new DgnECInstance { ClassName = i.ClassName, Element = copy };
                foreach (var p in i.Properties) n.Properties[p.Key] = p.Value;
                return n;
            }).ToList();
            return copy;
        }

        /// <summary>Maps every point by matrix about a fixed point, then translates; children follow.</summary>
        public void Transform(DMatrix3d matrix, DPoint3d fixedPoint, DVector3d translation)
        {
            Func<DPoint3d, DPoint3d> map = p => fixedPoint + matrix.Multiply(p - fixedPoint) + translation;
            Points = Points.Select(map).ToList();
            Origin = map(Origin);
            Matrix = matrix * Matrix;
            Radius *= matrix.Column(0).Magnitude;
            foreach (var c in Children)
                c.Transform(matrix, fixedPoint, translation);
        }

        /// <summary>The element's path as points: the run of a line, a stroked arc or circle, a chain's children.</summary>
        public List<DPoint3d> CurvePoints()
        {
            switch (Kind)
            {
                case "arc":
                    return StrokeArc(Points[0], Points[1], Points[2]);
                case "circle":
                    {
                        var pts = new List<DPoint3d>();
                        for (int i = 0; i <= 72; i++)
                        {
                            double a = i * Math.PI / 36;
                            pts.Add(Origin + Matrix.Column(0) * (Radius * Math.Cos(a)) + Matrix.Column(1) * (Radius * Math.Sin(a)));
                        }
                        return pts;
                    }
                case "complex":
                    {
                        var pts = new List<DPoint3d>();
                        foreach (var c in Children)
                        {
                            var cp = c.CurvePoints();
                            if (pts.Count > 0 && cp.Count > 0 && pts.Last().Distance(cp[0]) < 1e-9)
                                cp.RemoveAt(0);
                            pts.AddRange(cp);
                        }
                        return pts;
                    }
                default:
                    return Points.ToList();
            }
        }

        /// <summary>Area of a closed planar profile (shape or circle) and its unit normal.</summary>
        public double ProfileArea(out DVector3d normal)
        {
            if (Kind == "circle")
            {
                normal = Matrix.Column(2);
                normal.NormalizeInPlace();
                return Math.PI * Radius * Radius;
            }
            var pts = CurvePoints();
            var sum = DVector3d.Zero;
            for (int i = 0; i < pts.Count; i++)
            {
                var a = pts[i] - pts[0];
                var b = pts[(i + 1) % pts.Count] - pts[0];
                sum = sum + a.CrossProduct(b);
            }
            double area = sum.Magnitude / 2;
            normal = sum;
            normal.NormalizeInPlace();
            return area;
        }

        /// <summary>Points along the circular arc from a through b to c.</summary>
        public static List<DPoint3d> StrokeArc(DPoint3d a, DPoint3d b, DPoint3d c)
        {
            var ab = b - a;
            var ac = c - a;
            var n = ab.CrossProduct(ac);
            double nn = n.DotProduct(n);
            if (nn < 1e-18)
                return new List<DPoint3d> { a, c };
            var toCentre = (n.CrossProduct(ab) * ac.DotProduct(ac) + ac.CrossProduct(n) * ab.DotProduct(ab)) * (1 / (2 * nn));
            var centre = a + toCentre;
            var u = a - centre;
            double r = u.Magnitude;
            var v = n.CrossProduct(u);
            v.NormalizeInPlace();
            v = v * r;
            Func<DPoint3d, double> angleOf = p =>
            {
                var d = p - centre;
                double t = Math.Atan2(d.DotProduct(v), d.DotProduct(u));
                return t < 0 ? t + 2 * Math.PI : t;
            };
            double sweep = angleOf(c);
            int steps = Math.Max(2, (int)Math.Ceiling(sweep / (Math.PI / 90)));
            var pts = new List<DPoint3d>();
            for (int i = 0; i <= steps; i++)
            {
                double t = sweep * i / steps;
                pts.Add(centre + u * Math.Cos(t) + v * Math.Sin(t));
            }
            return pts;
        }
    }

    public static class CurvePathQuery
    {
        /// <summary>The element's curve in storage units (UORs), or null when it has none.</summary>
        public static CurveVector ElementToCurveVector(Element element)
        {
            if (element == null || element.Kind == "cell" || element.Kind == "text" || element.Kind == "solid")
                return null;
            var cv = new CurveVector();
            cv.Primitives.Add(element.CurvePoints().Select(p => p * DgnModel.UorPerMaster).ToList());
            return cv;
        }
    }
}
