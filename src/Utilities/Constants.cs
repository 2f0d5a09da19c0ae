/*
 * Shared names under which directory lookups such as GetDNFromLDAPPath read attributes.
 */
namespace ElreVan.Utilities
{
    /// <summary>
    /// Directory attribute names.
    /// </summary>
    public class Constants
    {
        public static readonly string samAccountName = "sAMAccountName";
        public static readonly string distinguishedName = "distinguishedName";
    }
}
