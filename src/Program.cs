using System;
using System.Windows.Forms;
using UserPasswordSelfServiceCommon;

namespace InstallWindowsService
{
    static class Program
    {
        /// <summary>
        /// The updater when the service is installed; else the install wizard, with the install
        /// mode from args[0] (an InstallMode name, AdvanceSetup by default) and the feature code
        /// from args[1] (0 by default).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (SecurityOperation.IsServiceInstalled(Constants.ElreVanPasswordResetSuite))
            {
                Application.Run(new WinServiceUpdation());
                return;
            }
            InstallWindowsServiceForm form = new InstallWindowsServiceForm();
            form.mode = args.Length > 0 ? (InstallMode)Enum.Parse(typeof(InstallMode), args[0]) : InstallMode.AdvanceSetup;
            form.featuresCode = args.Length > 1 ? int.Parse(args[1]) : 0;
            Application.Run(form);
        }
    }
}
