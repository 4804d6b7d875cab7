using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace milavan.BIMDesign.Core
{
    public static class GeneralUtil
    {
        public static DgnModel ActiveModel
        {
            get { return Session.Instance.GetActiveDgnModel(); }
        }

        /// <summary>The host's application object, as far as the callers use it.</summary>
        public static ComApplication ComApp { get; } = new ComApplication();
    }

    public sealed class ComApplication
    {
        public ComDesignFile ActiveDesignFile
        {
            get { return new ComDesignFile(); }
        }
    }

    public sealed class ComDesignFile
    {
        /// <summary>Full path of the open design file.</summary>
        public string FullName
        {
            get { return Session.Instance.GetActiveDgnFile().GetFileName(); }
        }
    }
}
