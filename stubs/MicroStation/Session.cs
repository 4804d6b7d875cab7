// Stand-in for the host's session and add-in API (Bentley.MstnPlatformNET): the open design file, the active model,
// add-ins loaded by "mdl load" and the key-ins of their embedded commands.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.ResourceManagement;

namespace Bentley.ResourceManagement
{
    public interface IMatchLifetime
    {
    }
}

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public abstract class AddIn : IMatchLifetime
    {
        public class ReloadEventArgs : EventArgs { }
        public class UnloadedEventArgs : EventArgs { }
        public class UnloadingEventArgs : EventArgs { }
        public delegate void ReloadEventHandler(AddIn sender, ReloadEventArgs eventArgs);
        public delegate void UnloadedEventHandler(AddIn sender, UnloadedEventArgs eventArgs);

        /// <summary>
        /// Neither event is raised anywhere in this stub and OnUnloading is never called, since
        /// nothing here unloads an add-in; in MicroStation they fire when the add-in is reloaded or
        /// unloaded.
        /// </summary>
        public event ReloadEventHandler ReloadEvent;
        public event UnloadedEventHandler UnloadedEvent;

        /// <summary>
        /// The descriptor is ignored here, and LoadAddIn always passes IntPtr.Zero; in MicroStation
        /// it is the handle of the MDL application the add-in belongs to.
        /// </summary>
        protected AddIn(IntPtr mdlDesc) { }

        protected abstract int Run(string[] commandLine);

        protected virtual void OnUnloading(UnloadingEventArgs eventArgs) { }

        internal int Start(string[] commandLine) { return Run(commandLine); }
    }

    public class Session
    {
        public static Session Instance { get; } = new Session();

        DgnFile activeFile;
        DgnModel activeModel;
        readonly Dictionary<string, MethodInfo> keyins = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        public DgnFile GetActiveDgnFile() { return activeFile; }

        public DgnModel GetActiveDgnModel() { return activeModel; }

        public void OpenDesignFile(string path)
        {
            activeFile = DgnFileXml.Load(path);
            activeModel = activeFile.Models.First();
        }

        public void SetActiveModel(DgnModel model) { activeModel = model; }

        public void SaveDesignFile() { DgnFileXml.Save(activeFile); }

        /// <summary>Runs a key-in: "mdl load PATH", or the key-in of a loaded add-in, the longest that matches.</summary>
        public void Keyin(string keyin)
        {
            keyin = keyin.Trim();
            if (keyin.StartsWith("mdl load ", StringComparison.OrdinalIgnoreCase))
            {
                LoadAddIn(keyin.Substring(9).Trim());
                return;
            }
            var match = keyins.Keys.Where(k => keyin.Equals(k, StringComparison.OrdinalIgnoreCase) || keyin.StartsWith(k + " ", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(k => k.Length).FirstOrDefault();
            if (match == null)
            {
                NotificationManager.OutputMessage("Unknown key-in", keyin);
                return;
            }
            try
            {
                keyins[match].Invoke(null, new object[] { keyin.Substring(match.Length).Trim() });
            }
            catch (TargetInvocationException e)
            {
                NotificationManager.OutputMessage("Key-in failed: " + match, e.InnerException.ToString());
            }
        }

        /// <summary>Loads an add-in as the host does: constructs its [AddIn] class, calls Run, registers its key-in table.</summary>
        public void LoadAddIn(string path)
        {
            var assembly = Assembly.LoadFrom(path);
            var type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(AddIn)) && t.GetCustomAttributes(typeof(AddInAttribute), false).Length > 0);
            var addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            int status = addIn.Start(new[] { path });
            string table = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("commands.xml", StringComparison.OrdinalIgnoreCase));
            if (table != null)
            {
                using (var stream = assembly.GetManifestResourceStream(table))
                {
                    foreach (var handler in XDocument.Load(stream).Descendants().Where(e => e.Name.LocalName == "KeyinHandler"))
                    {
                        string function = (string)handler.Attribute("Function");
                        int dot = function.LastIndexOf('.');
                        var method = assembly.GetType(function.Substring(0, dot), true).GetMethod(function.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        keyins[(string)handler.Attribute("Keyin")] = method;
                    }
                }
            }
            NotificationManager.OutputMessage("Loaded " + System.IO.Path.GetFileName(path), "Run returned " + status);
        }
    }
}
