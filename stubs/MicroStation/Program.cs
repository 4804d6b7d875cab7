// Stand-in for the host program: opens a design file, runs the key-ins given as arguments and then those typed on
// standard input (one a line), saves the file and prints its elements.
using System;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;

namespace Bentley
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: ustation DESIGN.dgn [KEY-IN ...]");
                return 2;
            }
            Session.Instance.OpenDesignFile(args[0]);
            foreach (var keyin in args.Skip(1))
                Session.Instance.Keyin(keyin);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                    Session.Instance.Keyin(line);
            }
            Session.Instance.SaveDesignFile();
            foreach (var model in Session.Instance.GetActiveDgnFile().Models)
            {
                Console.WriteLine("Model " + model.Name + (model.Is3d ? " (3D)" : " (2D)") + ": " + model.Elements.Count + " elements");
                foreach (var element in model.Elements)
                    Console.WriteLine("  " + Describe(element));
            }
            return 0;
        }

        public static string Describe(Element e)
        {
            var profile = e;
            while (profile.Kind == "solid" && profile.Children.Count > 0)
                profile = profile.Children[0];
            var points = profile.CurvePoints();
            var origin = e.Kind == "cell" || e.Kind == "text" || points.Count == 0 ? e.Origin : points[0];
            string text = e.Kind + (e.Name != null ? " " + e.Name : "") + (e.Text != null ? " \"" + e.Text + "\"" : "")
                + " level=" + e.Level + " origin=" + origin + (e.Volume != 0 ? " volume=" + e.Volume.ToString("0.###") : "");
            foreach (var i in e.Instances)
                text += " " + i.ClassName + "{" + string.Join(", ", i.Properties.Select(p => p.Key + "=" + p.Value)) + "}";
            return text;
        }
    }
}
