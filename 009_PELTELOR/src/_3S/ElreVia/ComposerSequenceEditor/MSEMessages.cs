/*
 * Reports sequence editor errors into the shared message storage under a dedicated category. The
 * static helpers build an ErrorMessage with zero position, offset and length, pair it with a new
 * category object and add both to MessageStorage; ErrorMessage is an immutable holder whose
 * severity is fixed to Error.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.OnlineUI;

using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    public static class MSEMessages
    {
        /// <summary>
        /// Uses Guid.Empty as the object, so the message is tied to the project only.
        /// </summary>
        public static void SimpleErrorMessage(string str, int nProj)
        {
            IMessage msg = new ErrorMessage(nProj, Guid.Empty, 0, 0, 0, str);
            IMessageCategory msgCat = new MSEMessageCat();
            MessageStorage.AddMessage(msgCat, msg);
        }

        /// <summary>
        /// Same as the overload above, but ties the message to the given object GUID.
        /// </summary>
        public static void SimpleErrorMessage(string str, int nProj, Guid objGuid)
        {
            IMessage msg = new ErrorMessage(nProj, objGuid, 0, 0, 0, str);
            IMessageCategory msgCat = new MSEMessageCat();
            MessageStorage.AddMessage(msgCat, msg);
        }

    }

    /// <summary>
    /// All fields are set once in the constructor and are only read afterwards through the IMessage
    /// properties.
    /// </summary>
    public class ErrorMessage : IMessage
    {

        private int m_iProj = 0;
        private Guid m_gdObj = Guid.Empty;
        private long m_lPos = 0;
        private short m_iPosOffset = 0;
        private short m_iLength = 0;
        private string m_sText;

        public ErrorMessage(int nProj, Guid objGuid, long pos, short posOffset, short length, string Text)
        {
            m_iProj = nProj;
            m_gdObj = objGuid;
            m_lPos = pos;
            m_iPosOffset = posOffset;
            m_iLength = length;
            m_sText = Text;
        }

        #region IMessage Members

        public int ProjectHandle
        {
            get { return m_iProj; }
        }

        public Guid ObjectGuid
        {
            get { return m_gdObj; }
        }

        public long Position
        {
            get { return m_lPos; }
        }

        public short PositionOffset
        {
            get { return m_iPosOffset; }
        }

        public short Length
        {
            get { return m_iLength; }
        }

        public string Text
        {
            get { return m_sText; }
        }

        /// <summary>
        /// Fixed regardless of the text, so every message built here is an error.
        /// </summary>
        public Severity Severity
        {
            get { return Severity.Error; }
        }

        #endregion
    }

    /// <summary>
    /// Each report creates a new instance of this category; its text comes from resource strings
    /// and it supplies no icon.
    /// </summary>
    [TypeGuid("{8BE70051-7167-4E67-AD52-E510BC3A61A0}")]
    internal class MSEMessageCat : IMessageCategory
    {
        #region IMessageCategory Members

        public string Text
        {
            get
            {
                return MSEStrings.Msg_MSECat;
            }
        }

        public System.Drawing.Icon Icon
        {
            get
            {
                return null;
            }
        }

        #endregion
    }
}
