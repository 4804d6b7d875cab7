// Replacement of the KSJ SDK's command base: a command installed by a key-in; each command does its work in OnInstall.
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using KSJ.SDK.DomainModel.Feature;

namespace KSJ.SDK.Command.KSJCommand
{
    public abstract class KSJGeometryCommand
    {
        protected KSJGeometryCommand(string commandName)
        {
        }

        protected abstract string KeyIn { get; }

        protected abstract void OnBeforeRestartCommand();

        protected abstract void OnExit();

        protected abstract void ProcessInstallParams(string unparsedParams);

        protected abstract void MoveToNextState();

        protected abstract bool OnInstall();

        public DgnModel Model { get { return Session.Instance.GetActiveDgnModel(); } }

        public KSJObjectSpace ActiveObjectSpace { get { return new KSJObjectSpace(Model); } }

        public bool Install()
        {
            ProcessInstallParams(string.Empty);
            return OnInstall();
        }

        /// <summary>The key-ins check the project, the file and the 3D model before they install a command.</summary>
        protected void SetPrerequisites(bool needed)
        {
        }

        public void Exit()
        {
            OnExit();
        }
    }
}
