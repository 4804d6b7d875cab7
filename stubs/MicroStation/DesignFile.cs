// Stand-in for the host's design-file format: one plain XML format for design files (.dgn) and cell libraries (.dgnlib), read and saved here.
// <DgnFile><Model name is3d><Level name/><TextStyle name/><Alignment name startStation plan="x,y ..." profile="d,z ..."/>
// <Corridor name alignment startDistance><FeatureLine name points="x,y,z ..."/></Corridor>
// <Element kind name level color weight style origin matrix points radius text volume><Instance class><Property name value/></Instance><Element .../></Element></Model></DgnFile>
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Structs;

namespace Bentley.DgnPlatformNET
{
    public static class DgnFileXml
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static DgnFile Load(string path)
        {
            var file = new DgnFile { FileName = System.IO.Path.GetFullPath(path) };
            foreach (var m in XDocument.Load(path).Root.Elements("Model"))
            {
                var model = new DgnModel { Name = (string)m.Attribute("name"), Is3d = (bool?)m.Attribute("is3d") ?? true, File = file };
                model.Levels.AddRange(m.Elements("Level").Select(l => new LevelHandle { Name = (string)l.Attribute("name") }));
                model.TextStyles.AddRange(m.Elements("TextStyle").Select(t => new DgnTextStyle { Name = (string)t.Attribute("name") }));
                Bentley.CifNET.Tool.CivilXml.Read(m, model.Civil);
                foreach (var e in m.Elements("Element"))
                {
                    var element = ReadElement(e);
                    element.Model = model;
                    model.Elements.Add(element);
                }
                file.Models.Add(model);
            }
            return file;
        }

        public static void Save(DgnFile file)
        {
            var root = new XElement("DgnFile");
            foreach (var model in file.Models)
            {
                var m = new XElement("Model", new XAttribute("name", model.Name ?? ""), new XAttribute("is3d", model.Is3d));
                m.Add(model.Levels.Select(l => new XElement("Level", new XAttribute("name", l.Name))));
                m.Add(model.TextStyles.Select(t => new XElement("TextStyle", new XAttribute("name", t.Name))));
                Bentley.CifNET.Tool.CivilXml.Write(model.Civil, m);
                m.Add(model.Elements.Select(WriteElement));
                root.Add(m);
            }
            new XDocument(root).Save(file.FileName);
        }

        public static string Format(IEnumerable<DPoint3d> points)
        {
            return string.Join(" ", points.Select(p => string.Format(Inv, "{0:R},{1:R},{2:R}", p.X, p.Y, p.Z)));
        }

        public static List<double[]> Parse(string text)
        {
            return (text ?? "").Split(new[] { ' ', '\n', '\r', '\t' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Split(',').Select(v => double.Parse(v, Inv)).ToArray()).ToList();
        }

        static DPoint3d Point(double[] v) { return new DPoint3d(v[0], v[1], v.Length > 2 ? v[2] : 0); }

        static Element ReadElement(XElement e)
        {
            var element = new Element((string)e.Attribute("kind"))
            {
                Name = (string)e.Attribute("name"),
                Level = (string)e.Attribute("level") ?? "Default",
                Color = (int?)e.Attribute("color") ?? 0,
                Weight = (int?)e.Attribute("weight") ?? 0,
                Style = (int?)e.Attribute("style") ?? 0,
                Radius = (double?)e.Attribute("radius") ?? 0,
                Text = (string)e.Attribute("text"),
                Volume = (double?)e.Attribute("volume") ?? 0,
            };
            if (e.Attribute("origin") != null)
                element.Origin = Point(Parse((string)e.Attribute("origin"))[0]);
            if (e.Attribute("matrix") != null)
            {
                var v = ((string)e.Attribute("matrix")).Split(',').Select(s => double.Parse(s, Inv)).ToArray();
                element.Matrix = DMatrix3d.FromRows(new DVector3d(v[0], v[1], v[2]), new DVector3d(v[3], v[4], v[5]), new DVector3d(v[6], v[7], v[8]));
            }
            element.Points = Parse((string)e.Attribute("points")).Select(Point).ToList();
            foreach (var i in e.Elements("Instance"))
            {
                var instance = new DgnECInstance { ClassName = (string)i.Attribute("class"), Element = element };
                foreach (var p in i.Elements("Property"))
                    instance.Properties[(string)p.Attribute("name")] = (string)p.Attribute("value");
                element.Instances.Add(instance);
            }
            element.Children = e.Elements("Element").Select(ReadElement).ToList();
            return element;
        }

        static XElement WriteElement(Element element)
        {
            var e = new XElement("Element", new XAttribute("kind", element.Kind));
            if (element.Name != null) e.SetAttributeValue("name", element.Name);
            if (element.Level != "Default") e.SetAttributeValue("level", element.Level);
            if (element.Color != 0) e.SetAttributeValue("color", element.Color);
            if (element.Weight != 0) e.SetAttributeValue("weight", element.Weight);
            if (element.Style != 0) e.SetAttributeValue("style", element.Style);
            if (element.Kind == "cell" || element.Kind == "text" || element.Kind == "circle")
            {
                e.SetAttributeValue("origin", Format(new[] { element.Origin }));
                e.SetAttributeValue("matrix", element.Matrix.ToString());
            }
            if (element.Points.Count > 0) e.SetAttributeValue("points", Format(element.Points));
            if (element.Radius != 0) e.SetAttributeValue("radius", element.Radius);
            if (element.Text != null) e.SetAttributeValue("text", element.Text);
            if (element.Volume != 0) e.SetAttributeValue("volume", element.Volume);
            foreach (var i in element.Instances)
            {
                e.Add(new XElement("Instance", new XAttribute("class", i.ClassName),
                    i.Properties.Select(p => new XElement("Property", new XAttribute("name", p.Key), new XAttribute("value", p.Value ?? "")))));
            }
            e.Add(element.Children.Select(WriteElement));
            return e;
        }
    }
}

namespace Bentley.CifNET.Tool
{
    /// <summary>Reads and writes a model's alignments and corridors in the design-file XML.</summary>
    public static class CivilXml
    {
        public static void Read(XElement model, GeometricModel civil)
        {
            foreach (var a in model.Elements("Alignment"))
            {
                // Plan and profile are read only as vertex lists, so the alignment's plan here is
                // a single line string through the listed points. Alignments in OpenRoads can hold
                // true arcs and spirals, and their profiles can hold vertical curves; none of
                // these survive in this stub.
                var alignment = new LinearEntity2dInPlan
                {
                    Name = (string)a.Attribute("name"),
                    StartStation = (double?)a.Attribute("startStation") ?? 0,
                    BaseGeometry = LineString3d.Create1(Points((string)a.Attribute("plan")).ToArray()),
                };
                var profile = DgnPlatformNET.DgnFileXml.Parse((string)a.Attribute("profile"));
                if (profile.Count > 0)
                {
                    var pe = new ProfileElement();
                    pe.Points.AddRange(profile.Select(v => new DPoint2d(v[0], v[1])));
                    alignment.ParentActiveProfile = new Profile { BaseProfileGeometry = pe };
                }
                civil.Alignments.Add(alignment);
            }
            foreach (var c in model.Elements("Corridor"))
            {
                var corridor = new Corridor { Name = (string)c.Attribute("name"), StartDistance = (double?)c.Attribute("startDistance") ?? 0 };
                corridor.BaseRule.TrueBaseHorizontal = civil.Alignments.Find(a => a.Name == (string)c.Attribute("alignment"));
                foreach (var f in c.Elements("FeatureLine"))
                {
                    corridor.FeatureLines.Add(new LinearEntity3d { Name = (string)f.Attribute("name"), BaseGeometry = LineString3d.Create1(Points((string)f.Attribute("points")).ToArray()) });
                }
                civil.CorridorSet.Corridors.Add(corridor);
            }
        }

        public static void Write(GeometricModel civil, XElement model)
        {
            foreach (var a in civil.Alignments)
            {
                var e = new XElement("Alignment", new XAttribute("name", a.Name), new XAttribute("startStation", a.StartStation),
                    new XAttribute("plan", DgnPlatformNET.DgnFileXml.Format(a.BaseGeometry.GetVertices())));
                if (a.ParentActiveProfile != null)
                    e.SetAttributeValue("profile", string.Join(" ", a.ParentActiveProfile.BaseProfileGeometry.Points.Select(p => p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture))));
                model.Add(e);
            }
            foreach (var c in civil.CorridorSet.Corridors)
            {
                model.Add(new XElement("Corridor", new XAttribute("name", c.Name ?? ""), new XAttribute("alignment", c.BaseRule.TrueBaseHorizontal?.Name ?? ""),
                    new XAttribute("startDistance", c.StartDistance),
                    c.FeatureLines.Select(f => new XElement("FeatureLine", new XAttribute("name", f.Name), new XAttribute("points", DgnPlatformNET.DgnFileXml.Format(f.BaseGeometry.GetVertices()))))));
            }
        }

        static IEnumerable<DPoint3d> Points(string text)
        {
            return DgnPlatformNET.DgnFileXml.Parse(text).Select(v => new DPoint3d(v[0], v[1], v.Length > 2 ? v[2] : 0));
        }
    }
}
