// Stand-in of the Windows Script Host object model: the shell gives the special folders and makes
// shortcuts. A shortcut is kept as a small text file (its target and description, one per line),
// which the stand-in writes on Save and reads back when the same file is opened again.
namespace IWshRuntimeLibrary
{
    using System;
    using System.IO;

    public interface IWshCollection
    {
        object Item(ref object index);
    }

    public interface IWshShortcut
    {
        string FullName { get; }

        string Description { get; set; }

        string TargetPath { get; set; }

        void Save();
    }

    public class WshShell
    {
        public IWshCollection SpecialFolders { get; } = new SpecialFolderCollection();

        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);

        private sealed class SpecialFolderCollection : IWshCollection
        {
            public object Item(ref object index)
            {
                return Enum.TryParse<Environment.SpecialFolder>(index?.ToString(), true, out var folder)
                    ? Environment.GetFolderPath(folder)
                    : string.Empty;
            }
        }

        private sealed class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName)
            {
                FullName = fullName;
                if (!File.Exists(fullName))
                    return;
                try
                {
                    var lines = File.ReadAllLines(fullName);
                    TargetPath = lines.Length > 0 ? lines[0] : string.Empty;
                    Description = lines.Length > 1 ? lines[1] : string.Empty;
                }
                catch (IOException)
                {
                    // an unreadable shortcut has no target
                }
            }

            public string FullName { get; }

            public string Description { get; set; } = string.Empty;

            public string TargetPath { get; set; } = string.Empty;

            public void Save() => File.WriteAllLines(FullName, new[] { TargetPath ?? string.Empty, Description ?? string.Empty });
        }
    }
}
