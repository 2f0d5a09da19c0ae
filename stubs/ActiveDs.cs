// Stand-in for the ActiveDs COM library (ADSystemInfo), which exists only on Windows: the
// computer's DN is made from this machine's name and the domain that RootDSE names.
using System;
using System.DirectoryServices;

namespace ActiveDs
{
    public class ADSystemInfoClass
    {
        public string ComputerName
        {
            get
            {
                using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
                {
                    return "CN=" + Environment.MachineName + ",CN=Computers," + rootDse.Properties["defaultNamingContext"].Value;
                }
            }
        }
    }
}
