using System;
using System.IO;
using System.Text;

namespace vbAccelerator.Components.Shell
{
    /// <summary>
    /// A shortcut that starts a program: written as a desktop entry (the shortcut file of this
    /// system's desktops) under the name given to Save.
    /// </summary>
    internal class ShellLink : IDisposable
    {
        internal enum LinkDisplayMode
        {
            edmNormal, edmMinimized, edmMaximized
        }

        public string Target { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public LinkDisplayMode DisplayMode { get; set; }
        public string IconPath { get; set; }
        public int IconIndex { get; set; }

        public void Save(string stFile)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[Desktop Entry]");
            sb.AppendLine("Type=Application");
            sb.AppendLine("Name=" + Path.GetFileNameWithoutExtension(stFile));
            sb.AppendLine("Exec=mono \"" + Target + "\" " + Arguments);
            if (WorkingDirectory != null)
                sb.AppendLine("Path=" + WorkingDirectory);
            if (IconPath != null)
                sb.AppendLine("Icon=" + IconPath);
            File.WriteAllText(stFile, sb.ToString());
        }

        public void Dispose()
        {
        }
    }
}
