using Microsoft.Win32;

namespace WebSiteConfig
{
    public class WebConfigIIS
    {
        /// <summary>
        /// True when the .NET Framework 3.5 setup key records Install = 1.
        /// </summary>
        public static bool IsDotNet3Point5Installed()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5"))
            {
                return key != null && 1.Equals(key.GetValue("Install"));
            }
        }
    }
}
