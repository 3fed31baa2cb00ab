/*
 * Provides a simple message holding fixed text and a severity. It reports no location: the project
 * handle is -1, the object GUID is empty, and the position and length are zero. Alongside it, a
 * category singleton supplies the data server's display name and icon, which lets these messages
 * be grouped under their own category.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DataSourceObject
{
    internal class Message : IMessage
    {
        private string _stText;
        private Severity _severity;

        /// <summary>
        /// Null text is rejected; empty text is accepted.
        /// </summary>
        public Message(string stText, Severity severity)
        {
            if (stText == null)
            {
                throw new ArgumentNullException("stText");
            }
            _stText = stText;
            _severity = severity;
        }

        #region IMessage Members

        public int ProjectHandle
        {
            // -1 stands for no project, as the message is not tied to one.
            get { return -1; }
        }

        public System.Guid ObjectGuid
        {
            get { return System.Guid.Empty; }
        }

        public long Position
        {
            get { return 0; }
        }

        public short PositionOffset
        {
            get { return 0; }
        }

        public short Length
        {
            get { return 0; }
        }

        public string Text
        {
            get { return _stText; }
        }

        public Severity Severity
        {
            get { return _severity; }
        }
        #endregion
    }

    /// <summary>
    /// The type GUID identifies this category. Singleton is the shared instance to pass wherever a
    /// category is needed.
    /// </summary>
    [TypeGuid("{D7C0F9F1-1AA7-446B-BC0E-A47CE0A3D94C}")]
    public class DataserverMessageCategory : IMessageCategory
    {
        public static readonly IMessageCategory Singleton = new DataserverMessageCategory();

        #region IMessageCategory Members
        public string Text
        {
            get { return Strings.DataServer_Name; }
        }

        public System.Drawing.Icon Icon
        {
            get
            {
                // The icon is requested from the engine's resource manager on each access, by its
                // resource name together with this type.
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
                                                                      "PELTELOR.ElreVia.DataSourceObject.Resources.DataServerSmall.ico");
            }
        }
        #endregion
    }
}
