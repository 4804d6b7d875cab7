using System;

namespace milavan.BIMDesign.Core
{
    public sealed class EBDSystem
    {
        public static EBDSystem Instance { get; } = new EBDSystem();

        private EBDSystem()
        {
        }

        /// <summary>Template folder: cell libraries and the seed design file live below it.</summary>
        public string DgnlibTempaltePath
        {
            get { return Environment.GetEnvironmentVariable("EBD_TEMPLATE"); }
        }
    }
}
