// Test helpers: a fresh workspace (project database, template folder, design file) and the host stand-in with the
// add-in loaded, key-ins typed as a user types them, and the message boxes and dialogs they open answered.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace milavan.BIMDesign.Electric.Tests
{
    public sealed class Host
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ebd-" + Guid.NewGuid().ToString("N"));
        public readonly DataSet Db = new DataSet();
        public readonly List<string> Messages = new List<string>();

        /// <summary>A workspace whose project has rail point RP1 (站后, substation ES1) and RP2 (车站), and design.dgn registered to railPoint.</summary>
        public Host(string railPoint = "RP1", string design = "design.dgn")
        {
            Directory.CreateDirectory(Dir);
            File.Copy(Path.Combine(Bin, "Data", design), DesignFile);
            Db.ReadXml(Path.Combine(Bin, "empty.xml"));
            Add("rail_point", new { rail_point_code = "RP1", rail_point_name = "一号站后", rail_point_type = "站后", project_code = "P1" });
            Add("rail_point", new { rail_point_code = "RP2", rail_point_name = "二号车站", rail_point_type = "车站", project_code = "P1" });
            Add("nav_file", new { rail_point_code = railPoint, civil_type = 1024, milavan_code = railPoint == "RP1" ? "ES1" : railPoint, file_path = DesignFile });
            Environment.SetEnvironmentVariable("EBD_PROJECT", ProjectFile);
            Environment.SetEnvironmentVariable("EBD_RAILPOINT", railPoint);
            Environment.SetEnvironmentVariable("EBD_TEMPLATE", Path.Combine(Bin, "Template"));
        }

        public string DesignFile { get { return Path.Combine(Dir, "design.dgn"); } }

        public string ProjectFile { get { return Path.Combine(Dir, "project.xml"); } }

        public List<Element> Elements { get { return Session.Instance.GetActiveDgnModel().Elements; } }

        public void Add(string table, object row)
        {
            DataRow r = Db.Tables[table].NewRow();
            foreach (PropertyInfo p in row.GetType().GetProperties())
                r[p.Name] = p.GetValue(row);
            Db.Tables[table].Rows.Add(r);
        }

        /// <summary>Writes the project, opens the design file and loads the add-in, as `mdl load` does.</summary>
        public Host Start()
        {
            Db.WriteXml(ProjectFile, XmlWriteMode.WriteSchema);
            Session.Instance.OpenDesignFile(DesignFile);
            Keyin("mdl load " + Path.Combine(Bin, "milavan.BIMDesign.Electric.dll"));
            return this;
        }

        /// <summary>Types the key-in; message boxes it shows are answered OK and kept in Messages ("caption: text"), other dialogs go to answer.</summary>
        public void Keyin(string keyin, Action<Form> answer = null)
        {
            var seen = new HashSet<Form>();
            EventHandler idle = (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(seen.Add).ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        Messages.Add((form.Text.Length > 0 ? form.Text + ": " : "") + text.GetValue(form));
                        form.DialogResult = DialogResult.OK;
                    }
                    else if (answer != null)
                        answer(form);
                    else
                        form.DialogResult = DialogResult.Cancel;
                }
            };
            Application.Idle += idle;
            try
            {
                Session.Instance.Keyin(keyin);
            }
            finally
            {
                Application.Idle -= idle;
            }
        }

        /// <summary>The placed elements whose item type of that class has the property value.</summary>
        public List<Element> Tagged(string itemType, string property, string value)
        {
            return Elements.Where(e => e.Instances.Any(i => i.ClassName == itemType && i.Properties.TryGetValue(property, out string v) && v == value)).ToList();
        }

        public static void AssertPoint(double x, double y, double z, Bentley.GeometryNET.DPoint3d p)
        {
            Assert.Equal(x, p.X, 6);
            Assert.Equal(y, p.Y, 6);
            Assert.Equal(z, p.Z, 6);
        }

        public static string Prop(Element e, string property)
        {
            return e.Instances.Select(i => i.Properties.TryGetValue(property, out string v) ? v : null).FirstOrDefault(v => v != null);
        }
    }
}
