using milavan.BIMDesign.Core.EBDEnum;

namespace milavan.BIMDesign.Core
{
    public class NavFileObject
    {
        /// <summary>Code of the model the file was created for (e.g. a substation code).</summary>
        public string milavanCode { get; set; }

        public CivilTypes CivilType { get; set; }

        /// <summary>Full path of the file.</summary>
        public string FilePath { get; set; }
    }
}
