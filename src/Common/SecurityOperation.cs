/*
 * Performs the checks, and the directory and file-system changes, that the setup makes for the
 * service account. IsServiceInstalled reads the services registry key and IsDomainExist reads
 * RootDSE. IsUserHaveRequiredPermissionToInstall inspects the scope's access rules for the
 * reset-password and unlock rights and fills a list of what is missing; SetADPermissionToUser
 * passes that list to GrantRights. CreateUserWithPermission makes a new account and grants it both
 * rights, DeleteCreatedUser removes such an account, and SetFolderPermission adds a modify rule to
 * a folder.
 */
using ElreVan.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace UserPasswordSelfServiceCommon
{
    /// <summary>
    /// Checks and grants what the service needs: its registration, the domain, the account's
    /// rights on the directory scope and on the service folder.
    /// </summary>
    public class SecurityOperation
    {
        /// <summary>
        /// Each installed service has a subkey named after it under this HKLM path, so
        /// IsServiceInstalled only tests whether that subkey exists.
        /// </summary>
        private static readonly string servicesKey = @"SYSTEM\CurrentControlSet\services\";
        // Control access right User-Force-Change-Password, and the lockoutTime attribute that
        // unlocking writes; both granted on user objects.
        private static readonly Guid resetPasswordRight = new Guid("00299570-246d-11d0-a768-00aa006e0529");
        private static readonly Guid lockoutTimeAttribute = new Guid("28630ebf-41d5-11d1-a9c1-0000f80367c1");
        /// <summary>
        /// Passed to GrantRights as the inherited object type, so the added rules apply only to
        /// descendant objects of that class.
        /// </summary>
        private static readonly Guid userClass = new Guid("bf967aba-0de6-11d0-a285-00aa003049e2");
        /// <summary>
        /// These names are both the entries put into the missing list and the keys GrantRights
        /// looks for; the two uses must stay identical, or that right is never granted.
        /// </summary>
        private static readonly string resetPassword = "Reset Password";
        private static readonly string unlockAccount = "Unlock Account";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsServiceInstalled(string serviceName)
        {
            Tracer.LogEntrace(serviceName);
            bool installed;
            // OpenSubKey returns null for an absent key; this call is outside any try, so a
            // registry access error reaches the caller instead of becoming false.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(servicesKey + serviceName))
            {
                installed = key != null;
            }
            Tracer.LogExit(installed);
            return installed;
        }

        /// <summary>
        /// True when RootDSE answers with a default naming context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsDomainExist()
        {
            Tracer.LogEntrace();
            bool exists = false;
            try
            {
                using (DirectoryEntry rootDse = new DirectoryEntry(Constants.LDAP + Constants.RootDSE))
                {
                    // An empty or missing defaultNamingContext counts as no domain, and so does
                    // any bind error caught below.
                    exists = !string.IsNullOrEmpty(Convert.ToString(rootDse.Properties["defaultNamingContext"].Value));
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(exists);
            return exists;
        }

        /// <summary>
        /// Looks for the user's allow rules on the scope for resetting passwords and unlocking
        /// accounts; the names of those missing go into missed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsUserHaveRequiredPermissionToInstall(string scopeLdapPath, string userAdsPath, ref List<string> missed)
        {
            Tracer.LogEntrace(scopeLdapPath, userAdsPath);
            // missed is cleared first, so it must not be null and its earlier entries are lost; a
            // null list throws before the try.
            missed.Clear();
            bool canReset = false;
            bool canUnlock = false;
            try
            {
                SecurityIdentifier sid = GetSid(userAdsPath);
                using (DirectoryEntry scope = new DirectoryEntry(scopeLdapPath))
                {
                    // GetAccessRules(true, true, ...) returns explicit and inherited rules with
                    // their identities as SIDs, so each can be compared with the account's SID
                    // directly.
                    foreach (ActiveDirectoryAccessRule rule in scope.ObjectSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                    {
                        // Only allow rules naming this exact SID count; rights held through a
                        // group the account belongs to are not matched.
                        if (rule.AccessControlType != AccessControlType.Allow || !sid.Equals(rule.IdentityReference))
                            continue;
                        // ObjectType must equal this specific right or attribute; a rule granting
                        // all extended rights or all properties has an empty ObjectType and is not
                        // counted.
                        if ((rule.ActiveDirectoryRights & ActiveDirectoryRights.ExtendedRight) != 0 && rule.ObjectType == resetPasswordRight)
                            canReset = true;
                        if ((rule.ActiveDirectoryRights & ActiveDirectoryRights.WriteProperty) != 0 && rule.ObjectType == lockoutTimeAttribute)
                            canUnlock = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            // If reading the SID or the rules threw, both flags stay false and both names are
            // reported missing.
            if (!canReset)
                missed.Add(resetPassword);
            if (!canUnlock)
                missed.Add(unlockAccount);
            Tracer.LogExit(missed.Count == 0);
            return missed.Count == 0;
        }

        /// <summary>
        /// Grants the missing rights on the scope, inherited by user objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetADPermissionToUser(string userAdsPath, string scopeLdapPath, List<string> missed, out Exception exception)
        {
            Tracer.LogEntrace(userAdsPath, scopeLdapPath);
            exception = null;
            try
            {
                // Only the rights named in missed are added; with an empty list no rule is added,
                // but the scope is still committed.
                GrantRights(GetSid(userAdsPath), scopeLdapPath, missed);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                exception = ex;
            }
            Tracer.LogExit(exception == null);
            return exception == null;
        }

        /// <summary>
        /// Creates and enables the account under the root container, sets its password and grants
        /// it the rights on the scope.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CreateUserWithPermission(string user, string password, string rootAdsPath, ref string error, StorageMode storageMode, string scopeLdapPath, string domain)
        {
            Tracer.LogEntrace(user, rootAdsPath, storageMode, scopeLdapPath, domain);
            bool created = false;
            try
            {
                using (DirectoryEntry root = new DirectoryEntry(rootAdsPath))
                using (DirectoryEntry newUser = root.Children.Add("CN=" + user, "user"))
                {
                    newUser.Properties["objectClass"].Value = "user";
                    newUser.Properties["sAMAccountName"].Value = user;
                    newUser.Properties["userPrincipalName"].Value = user + "@" + domain;
                    newUser.CommitChanges();
                    newUser.Invoke("SetPassword", new object[] { password });
                    // NORMAL_ACCOUNT | DONT_EXPIRE_PASSWD, no longer disabled.
                    newUser.Properties["userAccountControl"].Value = 0x10200;
                    newUser.CommitChanges();
                    // Both rights are granted whatever the account already has. If this throws,
                    // the account already exists in the directory while the method returns false
                    // with the message in error, and DeleteCreatedUser can remove it.
                    GrantRights(GetSid(newUser.Path), scopeLdapPath, new List<string> { resetPassword, unlockAccount });
                }
                created = true;
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                error = ex.Message;
            }
            Tracer.LogExit(created);
            return created;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DeleteCreatedUser(string user, string rootAdsPath, ref string error)
        {
            Tracer.LogEntrace(user, rootAdsPath);
            bool deleted = false;
            try
            {
                using (DirectoryEntry root = new DirectoryEntry(rootAdsPath))
                {
                    // Children.Find throws when no child with that CN and class exists, so a
                    // missing account ends as false with the message in error.
                    DirectoryEntry entry = root.Children.Find("CN=" + user, "user");
                    root.Children.Remove(entry);
                    root.CommitChanges();
                }
                deleted = true;
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                error = ex.Message;
            }
            Tracer.LogExit(deleted);
            return deleted;
        }

        /// <summary>
        /// Gives the service account modify rights on the service folder, inherited below it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetFolderPermission(string path, string user, DataStoreSettings dataStoreSettings)
        {
            Tracer.LogEntrace(path, user, dataStoreSettings.storageMode);
            bool set = false;
            try
            {
                DirectorySecurity security = Directory.GetAccessControl(path);
                // Modify with container and object inheritance and no propagation flags covers the
                // folder, its subfolders and its files. An account name that cannot be resolved
                // throws inside the try and gives false.
                security.AddAccessRule(new FileSystemAccessRule(new NTAccount(user), FileSystemRights.Modify,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                // The rule is added to the descriptor read above, so the folder's existing rules
                // stay in place.
                Directory.SetAccessControl(path, security);
                set = true;
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit(set);
            return set;
        }

        private static SecurityIdentifier GetSid(string adsPath)
        {
            using (DirectoryEntry entry = new DirectoryEntry(adsPath))
            {
                // objectSid holds the binary SID, read from offset 0; an entry without it throws
                // here, and the calling method's catch handles that.
                return new SecurityIdentifier((byte[])entry.Properties["objectSid"].Value, 0);
            }
        }

        private static void GrantRights(SecurityIdentifier sid, string scopeLdapPath, List<string> rights)
        {
            using (DirectoryEntry scope = new DirectoryEntry(scopeLdapPath))
            {
                // A Descendents rule with the user class as inherited object type is stored on the
                // scope but takes effect only on user objects below it, not on the scope itself.
                if (rights.Contains(resetPassword))
                    scope.ObjectSecurity.AddAccessRule(new ActiveDirectoryAccessRule(sid, ActiveDirectoryRights.ExtendedRight, AccessControlType.Allow,
                        resetPasswordRight, ActiveDirectorySecurityInheritance.Descendents, userClass));
                // Unlocking needs both read and write of lockoutTime, so one rule grants both.
                if (rights.Contains(unlockAccount))
                    scope.ObjectSecurity.AddAccessRule(new ActiveDirectoryAccessRule(sid, ActiveDirectoryRights.ReadProperty | ActiveDirectoryRights.WriteProperty, AccessControlType.Allow,
                        lockoutTimeAttribute, ActiveDirectorySecurityInheritance.Descendents, userClass));
                // Rules added to ObjectSecurity stay in the cached descriptor until this commit
                // writes it back; an error here propagates to the caller.
                scope.CommitChanges();
            }
        }
    }
}
