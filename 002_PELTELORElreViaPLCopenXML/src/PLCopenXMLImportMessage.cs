using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Message category for imported messages
    /// </summary>
    [TypeGuid("{6CFD711F-A5DC-490b-B50B-9B6B498B1960}")]
    public class PLCopenXMLImportMessageCategory : IMessageCategory
    {
        #region IMessageCategory Members

        /// <summary>
        /// message category name
        /// </summary>
        public string Text
        {
            // Import messages are grouped under this category name.
            get { return Resources.ImportMessageCategory; }
        }

        /// <summary>
        /// icon of message category
        /// </summary>
        public Icon Icon
        {
            // No icon is supplied for this category.
            get { return null; }
        }

        #endregion

    }

    /// <summary>
    /// Message category for exported messages
    /// </summary>
    [TypeGuid("{261E4040-069F-4953-872A-8AD34500A243}")]
    public class PLCopenXMLExportMessageCategory : IMessageCategory
    {
        #region IMessageCategory Members

        /// <summary>
        /// message category name
        /// </summary>
        public string Text
        {
            get { return Resources.ExportMessageCategory; }
        }

        /// <summary>
        /// icon of message category
        /// </summary>
        public Icon Icon
        {
            get { return null; }
        }

        #endregion
    }

    /// <summary>
    /// Message raised by importing a PLCopen XML file
    /// </summary>
    public class PLCopenXMLImportMessage : IMessage
    {
        /// <summary>
        /// An import message carries no source object or text position, only text and severity.
        /// </summary>
        private string _stText;
        private Severity _severity;

        internal PLCopenXMLImportMessage(string stText, Severity severity)
        {
            _stText = stText;
            _severity = severity;
        }

        #region IMessage Members

        ///<summary>Source of Message</summary>
        public int ProjectHandle
        {
            // -1 project handle, empty object guid, position -1 and zero offset and length mark
            // the message as not tied to any object or text.
            get { return -1; }
        }

        ///<summary>Source of Message</summary>
        public Guid ObjectGuid
        {
            get { return Guid.Empty; }
        }

        ///<summary>Source of Message</summary>
        public long Position
        {
            get { return -1; }
        }

        ///<summary>Source of Message</summary>
        public short PositionOffset
        {
            get { return 0; }
        }

        ///<summary>Source of Message</summary>
        public short Length
        {
            get { return 0; }
        }

        ///<summary>Message Text</summary>
        public string Text
        {
            get { return _stText; }
        }

        /// <summary>severity</summary>
        public Severity Severity
        {
            get { return _severity; }
        }

        #endregion
    }

    /// <summary>
    /// Message raised by exporting a PLCopen XML file
    /// </summary>
    public class PLCopenXMLExportMessage : IMessage
    {
        /// <summary>
        /// An export message names the project and object it concerns, but no text position.
        /// </summary>
        private int _nProjectHandle;
        private Guid _objectGuid;
        private string _stText;
        private Severity _severity;

        internal PLCopenXMLExportMessage(int nProjectHandle, Guid objectGuid, string stText, Severity severity)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _stText = stText;
            _severity = severity;
        }

        #region IMessage Members

        ///<summary>Source of Message</summary>
        public int ProjectHandle
        {
            get { return _nProjectHandle; }
        }

        ///<summary>Source of Message</summary>
        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        ///<summary>Source of Message</summary>
        public long Position
        {
            // As with import messages, position -1 and zero offset and length mean no text
            // location.
            get { return -1; }
        }

        ///<summary>Source of Message</summary>
        public short PositionOffset
        {
            get { return 0; }
        }

        ///<summary>Source of Message</summary>
        public short Length
        {
            get { return 0; }
        }

        ///<summary>Message Text</summary>
        public string Text
        {
            get { return _stText; }
        }

        /// <summary>severity</summary>
        public Severity Severity
        {
            get { return _severity; }
        }

        #endregion

    }
}
