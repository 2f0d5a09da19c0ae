// Stand-in for the password self-service Windows service: it serves IUserManagement by .NET
// Remoting on port 8765 (the URL the setup builds) and records the group it is given in the
// DataStoreSetting.xml beside it. It logs into Logs/ beside it and, once its channel is up,
// reports that it runs by writing its pid to $SERVICE_STATUS_FILE (set by the advapi32 stand-in).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Threading;
using System.Xml.Linq;
using UserPasswordSelfServiceInterface;

namespace ElreVanPasswordSelfService
{
    public class UserManagement : MarshalByRefObject, IUserManagement
    {
        public void SaveGroupName(string group, string groupGuid, int features)
        {
            string file = Path.Combine(Program.Folder, "DataStoreSetting.xml");
            XElement settings = File.Exists(file) ? XElement.Load(file) : new XElement("DataStoreSetting");
            settings.SetAttributeValue("GroupName", group);
            settings.SetAttributeValue("GroupGuid", groupGuid);
            settings.SetAttributeValue("Features", features);
            settings.Save(file);
            Program.Log("Group recorded: " + group + " " + groupGuid + " features " + features);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public static class Program
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static void Log(string text)
        {
            string logs = Path.Combine(Folder, "Logs");
            Directory.CreateDirectory(logs);
            File.AppendAllText(Path.Combine(logs, "service.log"), DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
        }

        public static void Main()
        {
            ChannelServices.RegisterChannel(new HttpChannel(8765), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(UserManagement), "UserManagement.rem", WellKnownObjectMode.Singleton);
            Log("Started, pid " + Process.GetCurrentProcess().Id);
            string statusFile = Environment.GetEnvironmentVariable("SERVICE_STATUS_FILE");
            if (!string.IsNullOrEmpty(statusFile))
                File.WriteAllText(statusFile, Process.GetCurrentProcess().Id.ToString());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
