// Replacement of the KSJ SDK's host helpers (KSJ.SDK.MstnNet): cells from libraries, element making, moving and turning,
// levels, progress, key-ins and alignment queries, on top of the host stand-in.
// Solids are kept as their operands with a volume: a sweep's volume is the profile's area times the path's length along
// the profile's normal (exact for a straight path); union adds and subtraction subtracts the operands' volumes
// (a simplification of this replacement: overlaps are not measured).
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using KSJ.SDK.DomainModel.Feature;
using KSJ.SDK.Wrappers.Model;
using KSJ.SDK.Wrappers.Node;

namespace KSJ.SDK.MstnNet
{
    public enum RotationMode
    {
        AROUND_Z = 2
    }

    public enum CircleCreationType
    {
        Center
    }

    public static class KSJCell
    {
        public static void AttachLibrary(string libraryPath)
        {
            CellLibrary.Get(libraryPath);
        }

        /// <summary>A copy of the library's cell, scaled and turned about its origin and placed at origin; null when the library or cell is missing.</summary>
        public static Element CreateCellFromLib(string cellName, DPoint3d origin, DMatrix3d rotation, DPoint3d scale, bool is3d, string libraryPath)
        {
            var library = CellLibrary.Get(libraryPath);
            var cell = library == null ? null : library.FindCell(cellName);
            if (cell == null)
                return null;
            var copy = cell.Clone();
            var scaling = DMatrix3d.FromRows(new DVector3d(scale.X, 0, 0), new DVector3d(0, scale.Y, 0), new DVector3d(0, 0, scale.Z));
            copy.Transform(rotation * scaling, cell.Origin, origin - cell.Origin);
            return copy;
        }

        public static Element CreateCellElement1(string cellName, List<Element> elements, DPoint3d origin, bool isPointCell)
        {
            return new Element("cell") { Name = cellName, Origin = origin, Children = elements.ToList() };
        }
    }

    public static class MSUtil
    {
        public static void Move(Element element, DPoint3d offset)
        {
            if (element != null)
                element.Transform(DMatrix3d.Identity, DPoint3d.Zero, new DVector3d(offset.X, offset.Y, offset.Z));
        }

        /// <summary>Turns the element about the Z axis through pivot, counter-clockwise positive.</summary>
        public static void Rotate(Element element, RotationMode mode, DPoint3d pivot, double radians)
        {
            if (element != null)
                element.Transform(DMatrix3d.RotationAroundZ(radians), pivot, DVector3d.Zero);
        }

        /// <summary>World origin of the named point (a named child cell) of the cell; zero when absent.</summary>
        public static DPoint3d GetBasePointOfCellByCellName(Element cell, string cellName)
        {
            var found = CellNode.Find(cell, cellName);
            return found == null ? DPoint3d.Zero : found.Origin;
        }
    }

    public static class KSJApplication
    {
        public static Element CreateLineElement1(List<DPoint3d> points)
        {
            return new Element(points.Count == 2 ? "line" : "linestring") { Points = points.ToList() };
        }

        public static Element CreateLineElement2(DPoint3d start, DPoint3d end)
        {
            return new Element("line") { Points = new List<DPoint3d> { start, end } };
        }

        public static Element CreateShapeElement1(List<DPoint3d> points, int fillColor = -1)
        {
            return new Element("shape") { Points = points.ToList() };
        }

        public static Element CreateCircleElement1(DPoint3d centre, double radius, DMatrix3d rotation, CircleCreationType type)
        {
            return new Element("circle") { Origin = centre, Radius = radius, Matrix = rotation };
        }

        public static Element CreateArcElement3(DPoint3d start, DPoint3d middle, DPoint3d end)
        {
            return new Element("arc") { Points = new List<DPoint3d> { start, middle, end } };
        }

        public static Element CreateCurveElement1(List<DPoint3d> points)
        {
            return new Element("curve") { Points = points.ToList() };
        }

        public static Element CreateComplexLineElement(List<Element> elements)
        {
            return new Element("complex") { Children = elements.Select(e => e.Clone()).ToList() };
        }

        public static Element CreateTextElement1(string text, DPoint3d origin, DMatrix3d rotation, DgnTextStyle style, bool is3d)
        {
            return new Element("text") { Text = text, Origin = origin, Matrix = rotation, Name = style == null ? null : style.Name };
        }

        /// <summary>The solid swept by the planar profile along the path; null without both, or along a path of no length.</summary>
        public static Element SweepProfileAlongPath3(Element profile, Element path)
        {
            if (profile == null || path == null)
                return null;
            DVector3d normal;
            double area = profile.ProfileArea(out normal);
            var points = path.CurvePoints();
            double length = 0;
            for (int i = 1; i < points.Count; i++)
                length += points[i - 1].Distance(points[i]);
            if (length == 0)
                return null;
            var start = points.Count > 1 ? points[1] - points[0] : DVector3d.Zero;
            start.NormalizeInPlace();
            return new Element("solid") { Children = { profile.Clone(), path.Clone() }, Volume = area * length * Math.Abs(start.DotProduct(normal)) };
        }

        public static Element SolidUnion(Element a, Element b)
        {
            return new Element("solid") { Children = { a.Clone(), b.Clone() }, Volume = a.Volume + b.Volume };
        }

        public static Element SolidSubtract(Element a, Element b)
        {
            return SolidSubtract2(a, new List<Element> { b });
        }

        public static Element SolidSubtract2(Element a, List<Element> tools)
        {
            var solid = new Element("solid") { Children = { a.Clone() }, Volume = a.Volume - tools.Sum(t => t.Volume) };
            solid.Children.AddRange(tools.Select(t => t.Clone()));
            return solid;
        }
    }

    public static class KSJElement
    {
        public static double CalcElementVolume(Element element)
        {
            return element.Kind == "cell" ? element.Children.Sum(c => CalcElementVolume(c)) : element.Volume;
        }
    }

    public static class KSJElementUtil
    {
        public static void SetLevelToElement(LevelHandle level, Element element)
        {
            if (level != null && element != null)
                element.Level = level.Name;
        }

        /// <summary>Sets the symbology; a negative value keeps what the element has.</summary>
        public static void SetLineWeightColorStyle(this Element element, int weight, int color, int style = -1)
        {
            if (weight >= 0) element.Weight = weight;
            if (color >= 0) element.Color = color;
            if (style >= 0) element.Style = style;
        }

        /// <summary>A hollow pipe along the points: the outer diameter's sweep less the inner one's.</summary>
        public static List<Element> CreatePipe(double innerDiameter, double outerDiameter, List<DPoint3d> points)
        {
            var path = KSJApplication.CreateLineElement1(points);
            var dir = points[1] - points[0];
            dir.NormalizeInPlace();
            var side = dir.CrossProduct(DVector3d.UnitZ);
            if (side.Magnitude < 1e-9)
                side = DVector3d.UnitX;
            side.NormalizeInPlace();
            var frame = DMatrix3d.FromColumns(side, dir.CrossProduct(side), dir);
            var outer = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateCircleElement1(points[0], outerDiameter / 2, frame, CircleCreationType.Center), path);
            var inner = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateCircleElement1(points[0], innerDiameter / 2, frame, CircleCreationType.Center), path);
            return new List<Element> { KSJApplication.SolidSubtract(outer, inner) };
        }

        public static Element LinerElementToMS(LinearElement linear, DgnModel model)
        {
            return KSJApplication.CreateLineElement1(linear.GetVertices().ToList());
        }
    }

    public static class LevelUtil
    {
        public static LevelHandle FindLevelByName(string name)
        {
            return Session.Instance.GetActiveDgnModel().Levels.Find(l => l.Name == name);
        }

        public static LevelHandle FindOrCreateLevelByName(string name, DgnModel model)
        {
            var level = model.Levels.Find(l => l.Name == name);
            if (level == null)
            {
                level = new LevelHandle { Name = name };
                model.Levels.Add(level);
            }
            return level;
        }
    }

    /// <summary>Progress shown on the host's status line.</summary>
    public static class KSJProgressBar
    {
        static string title;
        static int maximum;

        public static void StartProgressBar(string text, int min, int max)
        {
            title = text;
            maximum = max;
            NotificationManager.OutputPrompt(text);
        }

        public static void UpdateProgressBar(int value, string message = "")
        {
            NotificationManager.OutputPrompt(title + " " + value + "/" + maximum + " " + message);
        }

        public static void EndProgressBar()
        {
            NotificationManager.OutputPrompt(title + " 完成");
        }
    }

    public static class KSJKeyIn
    {
        public static void KeyIn(string keyin)
        {
            Session.Instance.Keyin(keyin);
        }
    }

    public static class KSJView
    {
        /// <summary>Makes a 3D model of the open file active when the active one is 2D and the file has one.</summary>
        public static void MakeThreeDViewActive()
        {
            var active = Session.Instance.GetActiveDgnModel();
            var model3d = active.Is3d ? active : active.File.Models.FirstOrDefault(m => m.Is3d);
            if (model3d != null)
                Session.Instance.SetActiveModel(model3d);
        }
    }

    public static class AlignmentUtil
    {
        static double Elevation(LinearEntity2dInPlan alignment, double distance)
        {
            return alignment.ParentActiveProfile == null ? 0 : alignment.ParentActiveProfile.BaseProfileGeometry.GetYAtX(distance);
        }

        /// <summary>The plan point at distance and offset; z is the profile's elevation at the distance.</summary>
        public static LinearPoint GetLinearPointAtThreeDSpace(LinearEntity2dInPlan alignment, double distance, double offset, out double z)
        {
            z = Elevation(alignment, distance);
            return alignment.PlanGeometry.GetPointAtDistanceOffset(distance, offset);
        }

        public static DPoint3d GetPointAtThreeDSpace(LinearEntity2dInPlan alignment, double distance, double offset = 0)
        {
            var point = alignment.PlanGeometry.GetPointAtDistanceOffset(distance, offset).Coordinates;
            point.Z = Elevation(alignment, distance);
            return point;
        }

        /// <summary>A new alignment of the model through the points, its profile taken from their elevations.</summary>
        public static LinearEntity2dInPlan CreateAlignmentByPointsAndElements(KSJObjectSpace objectSpace, DgnModel model, List<DPoint3d> points, string name, string featureDefinition)
        {
            var plan = LineString3d.Create1(points.Select(p => new DPoint3d(p.X, p.Y, 0)).ToArray());
            var profile = new ProfileElement();
            profile.Points.AddRange(LineString3d.Create1(points.ToArray()).ProfileDefinition.Points);
            var alignment = new LinearEntity2dInPlan { Name = name, BaseGeometry = plan, ParentActiveProfile = new Profile { BaseProfileGeometry = profile } };
            model.Civil.Alignments.Add(alignment);
            return alignment;
        }

        public static List<GeometricModel> GetallModel(DgnModel model)
        {
            return new List<GeometricModel> { model.Civil };
        }
    }
}
