using System.Collections.Generic;
using System.IO;

namespace PELTELOR.OnlineHelp
{
    /// <summary>
    /// The other places of a topic: the same topic in each help file of the extension folder, tried in
    /// turn when the topic can't be shown.
    /// </summary>
    public class UrlMappingTable
    {
        private readonly string[] _extensionChms;

        public UrlMappingTable(string stExtensionFolder)
        {
            _extensionChms = !string.IsNullOrEmpty(stExtensionFolder) && Directory.Exists(stExtensionFolder)
                ? Directory.GetFiles(stExtensionFolder, "*.chm")
                : new string[0];
        }

        /// <summary>For "ms-its:&lt;file&gt;::/&lt;topic&gt;", "ms-its:&lt;extension file&gt;::/&lt;topic&gt;" of each extension file.</summary>
        public List<string> Get(string stUrl)
        {
            List<string> urls = new List<string>();
            int nPos = stUrl.IndexOf("::/");
            if (nPos < 0)
                return urls;
            foreach (string stChm in _extensionChms)
                urls.Add("ms-its:" + stChm + stUrl.Substring(nPos));
            return urls;
        }
    }
}
