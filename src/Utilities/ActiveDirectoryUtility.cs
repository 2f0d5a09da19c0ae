using System;
using System.DirectoryServices;
using System.Linq;

namespace ElreVan.Utilities
{
    public static class ActiveDirectoryUtility
    {
        /// <summary>
        /// The distinguished name of the object at an LDAP path, read from the directory with the
        /// given account (null for the current one).
        /// </summary>
        public static string GetDNFromLDAPPath(string path, string user, string password)
        {
            Tracer.LogEntrace(path, user);
            string dn = string.Empty;
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry(path, user, password))
                {
                    dn = entry.Properties[Constants.distinguishedName].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(dn);
            return dn;
        }

        /// <summary>
        /// The domain part of a DN: "CN=a,OU=b,DC=example,DC=com" gives "DC=example,DC=com".
        /// </summary>
        public static string GetDomainDNFromThisDN(string dn)
        {
            return string.Join(",", DomainComponents(dn).Select(dc => "DC=" + dc));
        }

        /// <summary>
        /// The DNS name of the domain of a DN: "CN=a,DC=example,DC=com" gives "example.com".
        /// </summary>
        public static string GetDomainNameFromDN(string dn)
        {
            return string.Join(".", DomainComponents(dn));
        }

        private static string[] DomainComponents(string dn)
        {
            return (dn ?? string.Empty).Split(',')
                .Select(part => part.Trim())
                .Where(part => part.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(part => part.Substring(3))
                .ToArray();
        }
    }
}
