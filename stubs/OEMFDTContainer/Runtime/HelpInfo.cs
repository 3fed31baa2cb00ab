// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: an online help of a DTM (a document it names).
using System.Diagnostics;

namespace OEMFDTContainer.Runtime
{
    public class HelpInfo
    {
        public HelpInfo(string stLabel, string stPath)
        {
            Label = stLabel;
            Path = stPath;
        }

        public string Label { get; private set; }

        public string Path { get; private set; }

        /// <summary>Opens the help document with the program the system gives it.</summary>
        public void Run()
        {
            Process.Start(Path);
        }
    }
}
