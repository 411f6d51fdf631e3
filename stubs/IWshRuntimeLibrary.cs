// Stand-in for the Windows Script Host's COM library IWshRuntimeLibrary, which only Windows has.
// It writes no real .lnk: Save writes the shortcut's four values as plain text at its path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);

        private class WshShortcut : IWshShortcut
        {
            private readonly string pathLink;

            public WshShortcut(string pathLink)
            {
                this.pathLink = pathLink;
            }

            public string Description { get; set; }
            public string TargetPath { get; set; }
            public string IconLocation { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                File.WriteAllLines(pathLink, new[]
                {
                    "Description=" + Description,
                    "TargetPath=" + TargetPath,
                    "IconLocation=" + IconLocation,
                    "WorkingDirectory=" + WorkingDirectory,
                });
            }
        }
    }
}
