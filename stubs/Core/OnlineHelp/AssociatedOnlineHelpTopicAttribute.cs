// Part of the stand-in for the platform: names the help topic of a class.
using System;

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class AssociatedOnlineHelpTopicAttribute : Attribute
    {
        public AssociatedOnlineHelpTopicAttribute(string stTopic)
        {
            Topic = stTopic;
        }

        public string Topic { get; private set; }

        /// <summary>The topic's URL relative to the help folder ("file.chm::/topic.htm"): the topic.</summary>
        public string Url
        {
            get { return Topic; }
        }
    }
}
