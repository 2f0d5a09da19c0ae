/*
 * Calls the Win32 service control manager through P/Invoke to register, describe, start and remove
 * a Windows service. InstallService opens the manager and creates an auto-start service that runs
 * in its own process under the given account. It then sets the service's description and starts
 * it. UnInstallService opens the named service with delete access and removes it. Every
 * non-exception return closes the handles opened on its way, and failures to open, create, start
 * or delete come back as false.
 */
using System;
using System.Runtime.InteropServices;
using ElreVan.Utilities;
using System.Security.AccessControl;
using System.Security;

namespace InstallWindowsService
{
    public class ServiceInstaller
    {
        /// <summary>
        /// Laid out like the native SERVICE_DESCRIPTION structure, whose only member is a pointer
        /// to the description string; marshalling turns the managed string into that pointer.
        /// </summary>
        private struct Service_Config_Description
        {
            public string description;
        }
        [DllImport("advapi32.dll")]
        public static extern bool ChangeServiceConfig2(
            IntPtr SC_HANDLE,
            int dwInfoLevel,
            IntPtr description
            );
        [DllImport("advapi32.dll")]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, int scParameter);
        [DllImport("Advapi32.dll")]
        public static extern IntPtr CreateService(IntPtr SC_HANDLE, string lpSvcName, string lpDisplayName,
            int dwDesiredAccess, int dwServiceType, int dwStartType, int dwErrorControl, string lpPathName,
            string lpLoadOrderGroup, int lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);
        [DllImport("advapi32.dll")]
        public static extern void CloseServiceHandle(IntPtr SCHANDLE);
        [DllImport("advapi32.dll")]
        public static extern int StartService(IntPtr SVHANDLE, int dwNumServiceArgs, string lpServiceArgVectors);
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr SCHANDLE, string lpSvcName, int dwNumServiceArgs);
        [DllImport("advapi32.dll")]
        public static extern int DeleteService(IntPtr SVHANDLE);
        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServiceInstaller()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool InstallService(string svcPath, string svcName, string svcDispName, string userName, string password, string description)
        {
            // The password is replaced by asterisks so it is not written to the trace.
            Tracer.LogEntrace(svcPath, svcName, svcDispName, userName, "********", description);
            #region Constants declaration.
            int SC_MANAGER_CREATE_SERVICE = 0x0002;
            int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
            int SERVICE_ERROR_NORMAL = 0x00000001;
            int STANDARD_RIGHTS_REQUIRED = 0xF0000;
            int SERVICE_QUERY_CONFIG = 0x0001;
            int SERVICE_CHANGE_CONFIG = 0x0002;
            int SERVICE_QUERY_STATUS = 0x0004;
            int SERVICE_ENUMERATE_DEPENDENTS = 0x0008;
            int SERVICE_START = 0x0010;
            int SERVICE_STOP = 0x0020;
            int SERVICE_PAUSE_CONTINUE = 0x0040;
            int SERVICE_INTERROGATE = 0x0080;
            int SERVICE_USER_DEFINED_CONTROL = 0x0100;
            // Combines the standard rights with every service-specific right: 0xF0000 | 0x1FF
            // gives 0xF01FF.
            int SERVICE_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG |
                SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START | SERVICE_STOP |
                SERVICE_PAUSE_CONTINUE | SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL);
            int SERVICE_START_TYPE_AUTO_START = 0x00000002;

            #endregion

            try
            {
                // Null machine and database names select the local computer's active services
                // database; only the right to create services is requested.
                IntPtr sc_handle = OpenSCManager(null, null, SC_MANAGER_CREATE_SERVICE);
                if (sc_handle != IntPtr.Zero)
                {
                    // Null load-order group and dependencies and a zero tag leave those settings
                    // unset; userName and password set the account the service logs on as.
                    IntPtr sv_handle = CreateService(sc_handle, svcName, svcDispName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                        SERVICE_START_TYPE_AUTO_START, SERVICE_ERROR_NORMAL, svcPath, null, 0, null, userName, password);
                    // If creation fails, for example because a service with that name already
                    // exists, only the manager handle needs closing.
                    if (sv_handle == IntPtr.Zero)
                    {
                        CloseServiceHandle(sc_handle);
                        Tracer.LogExit(false);
                        return false;
                    }
                    else
                    {
                        Service_Config_Description pSvcDesc;
                        pSvcDesc.description = description;
                        // The struct is copied to unmanaged memory because ChangeServiceConfig2
                        // takes a pointer. DestroyStructure frees the unmanaged string copy first,
                        // then FreeHGlobal frees the block itself.
                        IntPtr pOpt = Marshal.AllocHGlobal(Marshal.SizeOf(pSvcDesc));

                        Marshal.StructureToPtr(pSvcDesc, pOpt, false);

                        // The return value is not checked, so a description that fails to apply
                        // does not stop the install.
                        ChangeServiceConfig2(sv_handle, 1, pOpt);
                        Marshal.DestroyStructure(pOpt, typeof(Service_Config_Description));
                        Marshal.FreeHGlobal(pOpt);

                        int iRet = StartService(sv_handle, 0, null);
                        GetLastError();
                        CloseServiceHandle(sv_handle);
                        // A start failure returns false even though the service was already
                        // created and stays registered.
                        if (iRet == 0)
                        {
                            Tracer.Log("Failed to start service.");
                            CloseServiceHandle(sc_handle);
                            Tracer.LogExit(false);
                            return false;
                        }
                        CloseServiceHandle(sc_handle);
                        Tracer.LogExit(true);
                        return true;
                    }
                }
                else
                {
                    Tracer.LogExit(false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                Tracer.Log(ex.Message);
                Tracer.Log(ex.StackTrace);
                // The exception is logged with its message and stack trace, then rethrown to the
                // caller.
                throw ex;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool UnInstallService(string svcName)
        {
            Tracer.LogEntrace(svcName);
            int GENERIC_WRITE = 0x40000000;
            // Opens the local manager; the service is then opened with only the DELETE right,
            // which is what DeleteService requires.
            IntPtr sc_hndl = OpenSCManager(null, null, GENERIC_WRITE);

            if (sc_hndl != IntPtr.Zero)
            {
                int DELETE = 0x10000;
                IntPtr svc_hndl = OpenService(sc_hndl, svcName, DELETE);

                if (svc_hndl != IntPtr.Zero)
                {
                    // DeleteService returns nonzero on success. It marks the service for deletion,
                    // and the manager removes it once it is stopped and no handles to it remain
                    // open.
                    int i = DeleteService(svc_hndl);
                    CloseServiceHandle(svc_hndl);
                    if (i != 0)
                    {
                        CloseServiceHandle(sc_hndl);
                        Tracer.LogExit(true);
                        return true;
                    }
                    else
                    {
                        CloseServiceHandle(sc_hndl);
                        Tracer.LogExit(false);
                        return false;
                    }
                }
                else
                {
                    CloseServiceHandle(sc_hndl);
                    Tracer.LogExit(false);
                    return false;
                }
            }
            else
            {
                Tracer.LogExit(false);
                return false;
            }
        }
    }
}
