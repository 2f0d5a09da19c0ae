/*
 * Starts the install form in a given mode and feature set, then finds its hosted install control
 * so tests can reach the control's children by name and press its buttons. Click and Next pass an
 * optional callback to handle any form the click opens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UserPasswordSelfServiceCommon;

namespace InstallWindowsService.Tests
{
    /// <summary>
    /// The install form as the program starts it, and the control it hosts.
    /// </summary>
    public sealed class Wizard : IDisposable
    {
        public readonly InstallWindowsServiceForm Form = new InstallWindowsServiceForm();
        public readonly WindowsServiceInstallControll Control;

        public Wizard(InstallMode mode, int featuresCode)
        {
            // Set before Show, which raises the form's Load event.
            Form.mode = mode;
            Form.featuresCode = featuresCode;
            Form.Show();
            Application.DoEvents();
            Control = Ui.Get<WindowsServiceInstallControll>(Form, "windowsServiceInstallControll1");
        }

        public T Page<T>(string name)
        {
            return Ui.Get<T>(Control, name);
        }

        public List<string> Click(string button, Action<Form> answer = null)
        {
            return Ui.Run(() => Page<Button>(button).PerformClick(), answer);
        }

        public List<string> Next(Action<Form> answer = null)
        {
            return Click("btNext", answer);
        }

        public void Dispose()
        {
            // The check allows for a form that has already been disposed, such as one closed
            // during a test.
            if (!Form.IsDisposed)
                Form.Dispose();
        }
    }
}
