// Part of the stand-in for the platform: the component manager's error for a file that is no
// plug-in assembly.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public class FileIsNotAPlugInException : ApplicationException
    {
        public FileIsNotAPlugInException(string stFile, Exception inner)
            : base("The file '" + stFile + "' is not a plug-in assembly.", inner)
        {
        }
    }
}
