// Stand-in for System.ServiceProcess.ServiceController, which Mono does not implement off
// Windows. It works on the records of the advapi32 stand-in: the service's registry key folder
// holds "pid" (written by StartService) and "started" (written by the service once it runs).
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace InstallWindowsService
{
    public class ServiceController : IDisposable
    {
        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        private string KeyFolder
        {
            get
            {
                string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry";
                return Path.Combine(registry, "LocalMachine", "system", "controlset001", "services", name.ToLowerInvariant());
            }
        }

        private static string ReadPid(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
        }

        /// <summary>
        /// A process that has ended but not been reaped (state Z) counts as gone.
        /// </summary>
        private static bool Alive(string pid)
        {
            string stat = Path.Combine("/proc", pid, "stat");
            if (pid.Length == 0 || !File.Exists(stat))
                return false;
            string text = File.ReadAllText(stat);
            char state = text[text.LastIndexOf(')') + 2];
            return state != 'Z' && state != 'X';
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string pid = ReadPid(Path.Combine(KeyFolder, "pid"));
                if (!Alive(pid))
                    return ServiceControllerStatus.Stopped;
                return pid == ReadPid(Path.Combine(KeyFolder, "started")) ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
            }
        }

        public void Start()
        {
            IntPtr scm = ServiceInstaller.OpenSCManager(null, null, 0x0001);
            IntPtr service = ServiceInstaller.OpenService(scm, name, 0x0010);
            int started = service == IntPtr.Zero ? 0 : ServiceInstaller.StartService(service, 0, null);
            ServiceInstaller.CloseServiceHandle(scm);
            if (started == 0)
                throw new InvalidOperationException("Cannot start service " + name);
        }

        public void Stop()
        {
            string pid = ReadPid(Path.Combine(KeyFolder, "pid"));
            if (Alive(pid))
                System.Diagnostics.Process.GetProcessById(int.Parse(pid)).Kill();
        }

        /// <summary>
        /// Holds no handle: the records are read afresh on each call.
        /// </summary>
        public void Dispose()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > end)
                    throw new System.ServiceProcess.TimeoutException("Service " + name + " did not reach " + desiredStatus);
                Thread.Sleep(200);
            }
        }
    }
}
