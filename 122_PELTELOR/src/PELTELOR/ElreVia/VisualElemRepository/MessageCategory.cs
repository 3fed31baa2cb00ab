/*
 * Defines a message category and a message type for reporting repository events. The category
 * supplies an icon and display text. Each message carries text, severity and an optional object
 * location made of project handle, object Guid, position, offset and length. The shorter
 * constructors chain to the full one, filling in Info severity, handle 0, Guid.Empty and zero
 * position fields. PrefixIfPossible rewrites the text in place so that it starts with the owning
 * object's dotted name and project id when that object exists.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    // Cathegory
    [TypeGuid("{4BB8ED78-88D1-4403-BA7B-DE0F4FCEAE95}")]
    public class VisualElementRepositoryMessageCategory : IMessageCategory
    {
        public static readonly VisualElementRepositoryMessageCategory Singleton = new VisualElementRepositoryMessageCategory();

        #region IMessageCategory Members

        public Icon Icon
        {
            // The icon is fetched from the resource manager on every read, keyed by this type and
            // the embedded resource path; nothing is cached here.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElemRepository.Resources.VisualElemSmall.ico"); }
        }

        public string Text
        {
            get { return Strings.VisualElementRepositoryMessageCategory; }
        }

        #endregion
    }

    // message
    public class VisualElementRepositoryMessage : IMessage, IMessageCanAddObjectPrefix
    {
        public VisualElementRepositoryMessage(string stMsg)
            : this(stMsg, Severity.Info)
        {
        }

        public VisualElementRepositoryMessage(string stMsg, Severity sev)
            : this(stMsg, sev, 0, Guid.Empty)
        {
        }

        public VisualElementRepositoryMessage(string stMsg, Severity sev, int nProjectHandle, Guid objectGuid)
            : this(stMsg, sev, nProjectHandle, objectGuid, 0, 0, 0)
        {
        }

        /// <summary>
        /// After construction, only m_stText changes, when PrefixIfPossible overwrites it.
        /// </summary>
        public VisualElementRepositoryMessage(string stMsg, Severity sev, int nProjectHandle, Guid objectGuid, long lPosition, short sOffset, short sLength)
        {
            m_stText = stMsg;
            m_Severity = sev;
            m_nProjectHandle = nProjectHandle;
            m_objectGuid = objectGuid;
            m_lPosition = lPosition;
            m_sOffset = sOffset;
            m_sLength = sLength;
        }

        #region IMessage Members

        public short Length
        {
            get { return m_sLength; }
        }

        public long Position
        {
            get { return m_lPosition; }
        }

        public Severity Severity
        {
            get { return m_Severity; }
        }

        public Guid ObjectGuid
        {
            get { return m_objectGuid; }
        }

        public short PositionOffset
        {
            get { return m_sOffset; }
        }

        public string Text
        {
            get { return m_stText; }
        }

        #endregion

        public int ProjectHandle
        {
            get { return m_nProjectHandle; }
        }
        #region variables
        private string m_stText;
        private Severity m_Severity;
        private int m_nProjectHandle;
        private Guid m_objectGuid;
        private long m_lPosition;
        private short m_sOffset;
        private short m_sLength;
        #endregion
        #region IMessageCanAddObjectPrefix Members
        public void PrefixIfPossible()
        {
            // If the object does not exist, the text stays unchanged.
            if (SystemInstances.ObjectMgr.ExistsObject(this.m_nProjectHandle, this.m_objectGuid))
            {
                string stObjectName = SystemInstances.ObjectMgr.GetDottedFullName(this.ProjectHandle, this.ObjectGuid);
                string stProjectName = SystemInstances.Engine.Projects.GetProjectByHandle(this.ProjectHandle).Id;
                string stPositionTxt = string.Empty;
                // Any failure while reading the object or building its position text is swallowed,
                // and the prefix is then written without a position part.
                try
                {
                    stPositionTxt = SystemInstances.ObjectMgr.GetObjectToRead(this.ProjectHandle, this.ObjectGuid).Object
                        .GetPositionText(PELTELOR.ElreVia.Utilities.PositionHelper.CombinePosition(m_lPosition, m_sOffset));
                    if (!string.IsNullOrEmpty(stPositionTxt))
                    {
                        stPositionTxt = ", " + stPositionTxt;
                    }
                }
                catch
                {
                    // disregard errors, we just don't add the position
                }
                // The placeholders are reordered. With name A.B, project P and position text X the
                // result is "A.B (P, X): old text", or "A.B (P): old text" when X is empty.
                // Because m_stText is replaced, a second call adds a second prefix.
                m_stText = string.Format("{0} ({1}{3}): {2}", stObjectName, stProjectName, m_stText, stPositionTxt);
            }
        }
        #endregion
    }
}
