// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which no registry serves.
// Only the members IntegradorTray calls: a shortcut that, on Save, writes a small text file that names its target.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string TargetPath { get; set; }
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
            private readonly string path;

            public Shortcut(string path)
            {
                this.path = path;
            }

            public string Description { get; set; }
            public string WorkingDirectory { get; set; }
            public string TargetPath { get; set; }

            public void Save()
            {
                File.WriteAllLines(path, new[] { "[Shortcut]", "Target=" + TargetPath, "WorkingDirectory=" + WorkingDirectory, "Description=" + Description });
            }
        }
    }
}
