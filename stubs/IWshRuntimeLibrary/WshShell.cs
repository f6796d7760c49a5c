// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which is not served:
// a shortcut's Save() writes its fields as a plain text file at the shortcut's path, not a
// Windows .lnk file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string Description { get; set; }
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
            private readonly string path;

            public Shortcut(string pathLink)
            {
                path = pathLink;
            }

            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }
            public int WindowStyle { get; set; }
            public string Description { get; set; }
            public string IconLocation { get; set; }

            public void Save()
            {
                File.WriteAllLines(path, new[]
                {
                    "TargetPath=" + TargetPath,
                    "WorkingDirectory=" + WorkingDirectory,
                    "WindowStyle=" + WindowStyle,
                    "Description=" + Description,
                    "IconLocation=" + IconLocation,
                });
            }
        }
    }
}
