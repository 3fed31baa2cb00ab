/*
 * Holds a directory's own path together with two separate string lists, one for files and one for
 * directories, each exposed through a plain get/set property.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    internal class RuntimeDirectoryContents
    {
        public string OwnPath
        {
            get
            {
                return _stOwnPath;
            }
            set
            {
                _stOwnPath = value;
            }
        }

        public List<string> Files
        {
            get
            {
                return _stFiles;
            }
            set
            {
                _stFiles = value;
            }
        }

        public List<string> Directories
        {
            get
            {
                return _stDires;
            }
            set
            {
                _stDires = value;
            }
        }

        /// <summary>
        /// An instance starts with an empty path and empty lists, so it can be read or appended to
        /// straight away; the setters still accept null.
        /// </summary>
        private string _stOwnPath = string.Empty;
        private List<string> _stFiles = new List<string>();
        private List<string> _stDires = new List<string>();

        public RuntimeDirectoryContents()
        {
        }
    }
}
