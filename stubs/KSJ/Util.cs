// Replacement of the KSJ SDK's small utilities: tolerant comparisons, text styles, cell libraries and named points of cells.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;

namespace KSJ.PublicFunc.Util
{
    public static class MathUtility
    {
        public static bool DoubleIsZero(double value, double tolerance)
        {
            return Math.Abs(value) <= tolerance;
        }

        public static bool DoubleUnEqual(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) > tolerance;
        }
    }
}

namespace KSJ.PublicFunc.Config
{
    public static class KSJText
    {
        /// <summary>The active model's text style of that name, or null.</summary>
        public static DgnTextStyle GetDgnTextStyleFromName(string name)
        {
            return Session.Instance.GetActiveDgnModel().TextStyles.Find(t => t.Name == name);
        }
    }
}

namespace KSJ.SDK.Wrappers.Model
{
    /// <summary>A cell library (.dgnlib) read once; its cells are found by name.</summary>
    public class CellLibrary
    {
        static readonly Dictionary<string, CellLibrary> attached = new Dictionary<string, CellLibrary>();
        DgnFile file;

        /// <summary>The library at the path, or null when there is no such file.</summary>
        public static CellLibrary Get(string path)
        {
            if (!File.Exists(path))
                return null;
            string key = Path.GetFullPath(path) + "|" + File.GetLastWriteTimeUtc(path).Ticks;
            CellLibrary library;
            if (!attached.TryGetValue(key, out library))
            {
                library = new CellLibrary { file = DgnFileXml.Load(path) };
                attached[key] = library;
            }
            return library;
        }

        public Element FindCell(string name)
        {
            return file.Models.SelectMany(m => m.Elements).FirstOrDefault(e => e.Kind == "cell" && e.Name == name);
        }
    }
}

namespace KSJ.SDK.Wrappers.Node
{
    public static class CellNode
    {
        /// <summary>The first child cell of that name below the cell, depth first; null when absent.</summary>
        public static Element Find(Element cell, string name)
        {
            if (cell == null)
                return null;
            foreach (var child in cell.Children)
            {
                if (child.Kind == "cell" && child.Name == name)
                    return child;
                var found = Find(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
