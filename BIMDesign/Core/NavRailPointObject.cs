using System;
using System.Collections.Generic;
using System.IO;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.Model;

namespace milavan.BIMDesign.Core
{
    public class NavRailPointObject
    {
        public NavRailPointObject(rail_point row)
        {
            milavanCode = row.rail_point_code;
            RailPointType = Enum.TryParse(row.rail_point_type, out RailPointTypes type) ? type : default(RailPointTypes);
        }

        /// <summary>Code of the rail point.</summary>
        public string milavanCode { get; }

        public RailPointTypes RailPointType { get; }

        /// <summary>True when fileName is a file of this rail point registered under civilType.</summary>
        public bool FileExist(CivilTypes civilType, string fileName)
        {
            return GetNavFileObjectFromCivilType(civilType).Exists(x => SamePath(x.FilePath, fileName));
        }

        /// <summary>The registered file of civilType that is open in the host, or null.</summary>
        public NavFileObject GetNavFileObjectFromActiveDgnFile(CivilTypes civilType)
        {
            string activeFile = Session.Instance.GetActiveDgnFile().GetFileName();
            return GetNavFileObjectFromCivilType(civilType).Find(x => SamePath(x.FilePath, activeFile));
        }

        /// <summary>The files of this rail point registered under civilType, in table order.</summary>
        public List<NavFileObject> GetNavFileObjectFromCivilType(CivilTypes civilType)
        {
            List<NavFileObject> files = new List<NavFileObject>();
            foreach (nav_file row in nav_file.GetList(new nav_file().GetList(ProjectDb.Filter("rail_point_code", milavanCode))))
            {
                if (row.civil_type == (int)civilType)
                {
                    files.Add(new NavFileObject
                    {
                        milavanCode = row.milavan_code,
                        CivilType = civilType,
                        FilePath = FullPath(row.file_path),
                    });
                }
            }
            return files;
        }

        /// <summary>
        /// Registers one file per model under civilType. The file is
        /// &lt;project folder&gt;/&lt;rail point code&gt;/&lt;model code&gt;.dgn, stored relative to the
        /// project folder. When createModel is set and the file does not exist yet, it is copied
        /// from the seed design file &lt;EBD_TEMPLATE&gt;/seed3d.dgn; an existing file is kept.
        /// </summary>
        public void AddCivilItemSubObject(CivilTypes civilType, List<milavanModelBase> models, bool createModel)
        {
            foreach (milavanModelBase model in models)
            {
                string relativePath = Path.Combine(milavanCode, model.milavanCode + ".dgn");
                string file = FullPath(relativePath);
                if (createModel && !File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.Copy(Path.Combine(EBDSystem.Instance.DgnlibTempaltePath, "seed3d.dgn"), file);
                }
                new nav_file
                {
                    rail_point_code = milavanCode,
                    civil_type = (int)civilType,
                    milavan_code = model.milavanCode,
                    file_path = relativePath,
                }.Update();
            }
        }

        /// <summary>Full path of a stored path; relative paths are below the project folder.</summary>
        private static string FullPath(string path)
        {
            string projectFolder = Path.GetDirectoryName(Path.GetFullPath(ProjectDb.FilePath));
            return Path.GetFullPath(Path.Combine(projectFolder, (path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar)));
        }

        private static bool SamePath(string a, string b)
        {
            return !string.IsNullOrEmpty(b) && string.Equals(a, FullPath(b), StringComparison.OrdinalIgnoreCase);
        }
    }
}
