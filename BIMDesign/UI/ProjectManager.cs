using System;
using System.IO;
using System.Windows.Forms;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.UI
{
    public sealed class ProjectManager
    {
        public static ProjectManager Instance { get; } = new ProjectManager();

        private ProjectManager()
        {
        }

        public string ActiveRailPointCode
        {
            get { return Environment.GetEnvironmentVariable("EBD_RAILPOINT"); }
        }

        /// <summary>The rail point whose code is ActiveRailPointCode; null when it is unset or not in the project.</summary>
        public NavRailPointObject ActiveRailPoint
        {
            get
            {
                string code = ActiveRailPointCode;
                if (string.IsNullOrEmpty(code) || !ProjectExists())
                {
                    return null;
                }
                rail_point row = new rail_point();
                return row.GetModel(code) ? new NavRailPointObject(row) : null;
            }
        }

        /// <summary>Tells the user and returns false when no project database file is open.</summary>
        public bool CheckActiveProject()
        {
            if (!ProjectExists())
            {
                MessageBox.Show("请先打开项目");
                return false;
            }
            return true;
        }

        private static bool ProjectExists()
        {
            return !string.IsNullOrEmpty(ProjectDb.FilePath) && File.Exists(ProjectDb.FilePath);
        }
    }
}
