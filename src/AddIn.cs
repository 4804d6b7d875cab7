/*
 * Runs as a MicroStation add-in registered under the task id EBDElectricCommand. The platform
 * builds it from a module descriptor, and the constructor publishes the instance through the
 * static Addin field. Run then attaches the reload and unload handlers and returns 0.
 */
using System;
using Bentley.MstnPlatformNET;
using System.Resources;
using System.Windows.Forms;

namespace milavan.BIMDesign.Electric
{
    [AddIn(MdlTaskID = "EBDElectricCommand")]
    sealed internal class AddIn : Bentley.MstnPlatformNET.AddIn
    {
        public static AddIn Addin;
        /// <summary>
        /// Addin is assigned only here, so it stays null until the platform has constructed the
        /// add-in.
        /// </summary>
        private AddIn(IntPtr mdlDesc) : base(mdlDesc) { Addin = this; }
                
        protected override int Run(String[] commandLine)
        {
            // Both handlers have empty bodies, so these subscriptions attach callbacks that do
            // nothing.
            this.ReloadEvent += new Bentley.MstnPlatformNET.AddIn.ReloadEventHandler(MSCEAddinCommand_ReloadEvent);
            this.UnloadedEvent += new Bentley.MstnPlatformNET.AddIn.UnloadedEventHandler(MSCEAddinCommand_UnloadedEvent);

            return 0;
        }

        private void MSCEAddinCommand_ReloadEvent(Bentley.MstnPlatformNET.AddIn sender, Bentley.MstnPlatformNET.AddIn.ReloadEventArgs eventArgs)
        {

        }

        private void MSCEAddinCommand_UnloadedEvent(Bentley.MstnPlatformNET.AddIn sender, Bentley.MstnPlatformNET.AddIn.UnloadedEventArgs eventArgs)
        {

        }

        protected override void OnUnloading(Bentley.MstnPlatformNET.AddIn.UnloadingEventArgs eventArgs)
        {
            base.OnUnloading(eventArgs);
        }

        static private ResourceManager resourceManager
        {
            get
            {
                return global::milavan.BIMDesign.Electric.Properties.Resources.ResourceManager;
            }
        }
    }
}
