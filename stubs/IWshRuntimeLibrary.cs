// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary): a shortcut is saved as
// a small text file naming its target, arguments and icon.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            private readonly string pathLink;
            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string IconLocation { get; set; }

            public Shortcut(string pathLink)
            {
                this.pathLink = pathLink;
            }

            public void Save()
            {
                File.WriteAllLines(pathLink, new[] { "TargetPath=" + TargetPath, "Arguments=" + Arguments, "IconLocation=" + IconLocation });
            }
        }
    }
}
