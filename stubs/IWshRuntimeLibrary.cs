// Stand-in for IWshRuntimeLibrary, the Windows Script Host object model (the COM interop the
// program uses to write .lnk shortcuts), which no registry here serves. Only the members the
// program calls. On Windows a shortcut is made through the "WScript.Shell" COM ProgID
// (Type.GetTypeFromProgID + dynamic); where that ProgID is missing (e.g. Linux), Save throws
// PlatformNotSupportedException, which the callers catch and log.
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string IconLocation { get; set; }

        string Description { get; set; }

        void Save();
    }

    public interface WshShell
    {
        object CreateShortcut(string pathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private sealed class WshShortcut : IWshShortcut
        {
            private readonly string pathLink;

            public WshShortcut(string pathLink)
            {
                this.pathLink = pathLink;
            }

            public string TargetPath { get; set; }

            public string IconLocation { get; set; }

            public string Description { get; set; }

            public void Save()
            {
                Type shellType = OperatingSystem.IsWindows() ? Type.GetTypeFromProgID("WScript.Shell") : null;
                if (shellType == null)
                {
                    throw new PlatformNotSupportedException("WScript.Shell is not available on this system.");
                }
                dynamic shell = Activator.CreateInstance(shellType);
                dynamic shortcut = shell.CreateShortcut(pathLink);
                shortcut.TargetPath = TargetPath ?? string.Empty;
                if (IconLocation != null)
                {
                    shortcut.IconLocation = IconLocation;
                }
                shortcut.Description = Description ?? string.Empty;
                shortcut.Save();
            }
        }
    }
}
