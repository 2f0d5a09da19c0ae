/*
 * Wraps the directory reads the setup needs, plus one change to local policy. The three directory
 * methods each open a DirectoryEntry and catch every exception, log it through Tracer and fall
 * back to a default (the caller's ref values, an empty string or false), so callers see failures
 * only as those defaults. SetLogOnAsAService resolves the account's SID with LookupAccountName,
 * opens the local LSA policy and adds the log-on-as-a-service right. It releases the policy handle
 * and the unmanaged string in finally and returns true only if every step succeeded.
 */
using ElreVan.Utilities;
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace UserPasswordSelfServiceCommon
{
    /// <summary>
    /// Reads from the directory, and grants the log-on-as-a-service right through the LSA.
    /// </summary>
    public class DataManagement
    {
        /// <summary>
        /// The domain's default user container (CN=Users under the default naming context): its
        /// DN as the name, and its LDAP path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindUserContainer(ref string name, ref string adsPath)
        {
            Tracer.LogEntrace();
            try
            {
                // Serverless binding to RootDSE reaches a domain controller of this computer's
                // domain; off a domain the bind throws, and name and adsPath keep what the caller
                // passed, unless name was already set before the failure.
                using (DirectoryEntry rootDse = new DirectoryEntry(Constants.LDAP + Constants.RootDSE))
                {
                    string domainDN = rootDse.Properties["defaultNamingContext"].Value.ToString();
                    name = "CN=Users," + domainDN;
                    adsPath = Constants.LDAP + ActiveDirectoryUtility.GetDomainNameFromDN(domainDN) + "/" + name;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(name, adsPath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAttributeValue(string adsPath, string attribute)
        {
            Tracer.LogEntrace(adsPath, attribute);
            string value = string.Empty;
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry(adsPath))
                {
                    // Convert.ToString turns a missing attribute's null value into an empty
                    // string, so an empty result means either "not set" or "read failed".
                    value = Convert.ToString(entry.Properties[attribute].Value);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(value);
            return value;
        }

        /// <summary>
        /// True when an account of that sAMAccountName lies under the root container.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUserExist(string user, string rootAdsPath)
        {
            Tracer.LogEntrace(user, rootAdsPath);
            bool exists = false;
            try
            {
                using (DirectoryEntry root = new DirectoryEntry(rootAdsPath))
                using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectClass=user)(sAMAccountName=" + user + "))"))
                {
                    // FindOne stops at the first match, so duplicates still give true; a failed
                    // bind or search is caught and reported as false.
                    exists = searcher.FindOne() != null;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(exists);
            return exists;
        }

        #region LSA

        /// <summary>
        /// Native counted UTF-16 string: Length and MaximumLength are in bytes, and Buffer points
        /// at unmanaged memory this class allocates and frees.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// Passed to LsaOpenPolicy with every field left zero, as that API expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] Sid, ref int cbSid,
            StringBuilder ReferencedDomainName, ref int cchReferencedDomainName, out int peUse);

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(ref LSA_UNICODE_STRING SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes,
            int DesiredAccess, out IntPtr PolicyHandle);

        [DllImport("advapi32.dll")]
        private static extern uint LsaAddAccountRights(IntPtr PolicyHandle, byte[] AccountSid, LSA_UNICODE_STRING[] UserRights, int CountOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr PolicyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        /// <summary>
        /// Access masks OR-ed together for LsaOpenPolicy; adding rights to an account needs the
        /// create-account access.
        /// </summary>
        private const int POLICY_CREATE_ACCOUNT = 0x10;
        private const int POLICY_LOOKUP_NAMES = 0x800;

        /// <summary>
        /// Grants SeServiceLogonRight to domain\user on this computer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetLogOnAsAService(string domain, string user)
        {
            Tracer.LogEntrace(domain, user);
            bool granted = false;
            IntPtr policy = IntPtr.Zero;
            IntPtr right = IntPtr.Zero;
            try
            {
                // 256 bytes is more than the largest possible SID, so the buffer size does not
                // limit the lookup; the size actually used comes back in sidSize.
                byte[] sid = new byte[256];
                int sidSize = sid.Length;
                StringBuilder referencedDomain = new StringBuilder(256);
                int referencedDomainSize = referencedDomain.Capacity;
                int use;
                if (!LookupAccountName(null, domain + @"\" + user, sid, ref sidSize, referencedDomain, ref referencedDomainSize, out use))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // A zeroed system name selects the local computer's policy.
                LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
                LSA_OBJECT_ATTRIBUTES attributes = new LSA_OBJECT_ATTRIBUTES();
                uint status = LsaOpenPolicy(ref systemName, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out policy);
                if (status != 0)
                    throw new Win32Exception(LsaNtStatusToWinError(status));

                string privilege = "SeServiceLogonRight";
                right = Marshal.StringToHGlobalUni(privilege);
                // Length counts bytes without the terminator and MaximumLength counts them with
                // it: SeServiceLogonRight has 19 characters, giving 38 and 40.
                LSA_UNICODE_STRING[] rights = { new LSA_UNICODE_STRING { Buffer = right, Length = (ushort)(privilege.Length * 2), MaximumLength = (ushort)((privilege.Length + 1) * 2) } };
                status = LsaAddAccountRights(policy, sid, rights, 1);
                if (status != 0)
                    throw new Win32Exception(LsaNtStatusToWinError(status));
                granted = true;
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            finally
            {
                // Each resource is released only if it was obtained, whether or not a later step
                // threw.
                if (policy != IntPtr.Zero)
                    LsaClose(policy);
                if (right != IntPtr.Zero)
                    Marshal.FreeHGlobal(right);
            }
            Tracer.LogExit(granted);
            return granted;
        }

        #endregion LSA
    }
}
