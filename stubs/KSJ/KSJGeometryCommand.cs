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
            CommandName = commandName;
        }

        public string CommandName { get; private set; }

        /// <summary>Whether the command needs its prerequisites (an active 3D model) before it works.</summary>
        public bool NeedsPrerequisites { get; private set; }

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

        protected void SetPrerequisites(bool needed)
        {
            NeedsPrerequisites = needed;
        }

        public void Exit()
        {
            OnExit();
        }
    }
}
