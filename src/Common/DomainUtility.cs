/*
 * Checks a domain account's password by binding to the domain with it and reporting whether the
 * bind works.
 */
using ElreVan.Utilities;
using System;
using System.DirectoryServices;
using System.Runtime.CompilerServices;

namespace UserPasswordSelfServiceCommon
{
    public class DomainUtility
    {
        /// <summary>
        /// True when the account binds to the domain with that password.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsADAuthenticatedUser(string user, string domain, string password)
        {
            Tracer.LogEntrace(user, domain);
            bool authenticated = false;
            try
            {
                string domainDN = "DC=" + domain.Replace(".", ",DC=");
                using (DirectoryEntry entry = new DirectoryEntry(Constants.LDAP + domain + "/" + domainDN, user + "@" + domain, password))
                {
                    // DirectoryEntry binds lazily, and reading a property forces the bind; wrong
                    // credentials, a null domain or an unreachable server throw and end as false.
                    authenticated = entry.Properties[ElreVan.Utilities.Constants.distinguishedName].Value != null;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(authenticated);
            return authenticated;
        }
    }
}
