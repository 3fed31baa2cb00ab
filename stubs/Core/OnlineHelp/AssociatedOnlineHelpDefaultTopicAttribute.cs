// Part of the stand-in for the platform: names the help topic of an assembly, shown for its objects
// that have none of their own.
using System;

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class AssociatedOnlineHelpDefaultTopicAttribute : Attribute
    {
        public AssociatedOnlineHelpDefaultTopicAttribute(string stUrl)
        {
            Url = stUrl;
        }

        /// <summary>The topic's URL relative to the help folder ("file.chm::/topic.htm").</summary>
        public string Url { get; private set; }
    }
}
