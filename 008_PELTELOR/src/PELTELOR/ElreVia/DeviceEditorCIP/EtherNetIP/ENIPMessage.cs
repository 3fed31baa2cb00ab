using System;
using PELTELOR.ElreVia.Core.Messages;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
    #region Attributes

    [TypeGuid("{DB09CFB5-5CB3-4928-84A5-41AAA307C744}")]

    #endregion
    public class ENIPMessageCategory : IMessageCategory
    {
        private static ENIPMessageCategory s_instance;
        /// <summary>
        /// Created on first access and then reused, so every caller gets the same category object.
        /// </summary>
        public static ENIPMessageCategory Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ENIPMessageCategory();
                }
                return s_instance;
            }
        }
        public string Text
        {
            get { return "ENIP"; }
        }

        public Icon Icon
        {
            get { return null; }
        }
    }

    public class ENIPMessage  : IMessage
    {
        private long _lPosition;
        private string _stMessage;
        private Severity _severity;
        private Guid _objectGuid = Guid.Empty;
        /// <summary>
        /// Messages built from text alone keep an empty object GUID, so they are not tied to any
        /// object.
        /// </summary>
        public ENIPMessage(String stText, Severity severity)
        {
            _stMessage = stText;
            _severity = severity;
        }

        /// <summary>
        /// Copies the error's text, severity and owning GUID at construction; a later change to the
        /// error's ObjectGuid does not reach this message.
        /// </summary>
        public ENIPMessage(ENIPErrors error)
        {
            _stMessage = error.ErrorText;
            _severity = error.severity;
            _objectGuid = error.ObjectGuid;
        }

        #region IMessage Members
        /// <summary>
        /// Always -1, so the message names no project.
        /// </summary>
        public int ProjectHandle { get { return -1; } }
        public Guid ObjectGuid { get { return _objectGuid; } }
        public long Position { get { return _lPosition; } }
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
            get { return _stMessage; }
        }
        public Severity Severity
        {
            get { return _severity; }
        }
        #endregion
    }

    public class ENIPErrors
    {
        #region CONST
        /// <summary>
        /// Each kind selects a position constant in the constructor, and a severity and a format
        /// string in the properties below.
        /// </summary>
        public enum ENIPErrorType
        {
            RPI,
            DUPLICATE_IP,
        }
        /// <summary>
        /// Both positions lie just above the 32-bit range (4294967296 and 4294967297) and differ
        /// only in the lowest bit, so each kind has its own value.
        /// </summary>
        public const Int64 POS_RPI = 0x100000000L;
        public const Int64 POS_IP = 0x100000001L;
        #endregion
     
        #region Attribs
        private ENIPErrorType _eErrorType;
        private string[] _astParams = null;
        private Guid _objectGuid;
        private Int64 _lPosition;
        #endregion

        #region Init
        /// <summary>
        /// The number of params must suit the kind: ErrorText reads two for RPI and one for
        /// DUPLICATE_IP, and fewer cause an index exception when the text is built.
        /// </summary>
        internal ENIPErrors(ENIPErrorType eType, Guid objectGuid, params string[] stParams)
        {
            _astParams = stParams;
            _objectGuid = objectGuid;
            _eErrorType = eType;
            switch (_eErrorType)
            {
                case ENIPErrorType.RPI:
                    _lPosition = POS_RPI;
                    break;

                case ENIPErrorType.DUPLICATE_IP:
                    _lPosition = POS_IP;
                    break;
            }
        }
        #endregion

        #region Prop
        public string[] Params { get { return this._astParams; } }
        /// <summary>
        /// Both defined kinds give Warning; only a kind outside these two would fall back to
        /// Information.
        /// </summary>
        internal Severity severity
        {
            get
            {
                Severity ret = Severity.Information;
                if (_eErrorType == ENIPErrorType.RPI)
                    ret = Severity.Warning;
                else if (_eErrorType == ENIPErrorType.DUPLICATE_IP)
                    ret = Severity.Warning;

                return ret;
            }
        }
        internal Guid ObjectGuid { get { return _objectGuid; } set { _objectGuid = value; } }
        public virtual string ErrorText
        {
            get
            {
                string ret = string.Empty;
                switch (_eErrorType)
                {
                    case ENIPErrorType.RPI:
                        ret = string.Format(Strings.ErrorRPI , _astParams[0], _astParams[1]);
                        break;
                    case ENIPErrorType.DUPLICATE_IP:
                        ret = string.Format(Strings.ErrorDuplicateIP, _astParams[0]);
                        break;
                }
                return ret;
            }
        }
        public Int64 ErrorPosition { get { return _lPosition; } }
        public string LanguageModel
        {
            get
            {
                string stErrorText = this.ErrorText;
                string stPragma = string.Empty;
                string stSeverity;
                if (this.severity == Severity.Error)
                    stSeverity = "error";
                else if (this.severity == Severity.Information)
                    stSeverity = "info";
                else if (this.severity == Severity.Warning)
                    stSeverity = "warning";
                else
                    return string.Empty;

                // Without an owning object there is no GUID or position to attach, so the message
                // is not linked to an object.
                if (this._objectGuid != Guid.Empty)
                {
                    stPragma += string.Format("{{messageguid '{0}'}}\n", _objectGuid);
                    stPragma += string.Format("{{p {0} }}\n", this.ErrorPosition);
                }
                
                //Errors will be shown during next coding NOT after min-load => so we have to use first the "precompile" pragma.
                stPragma += string.Format("{{{0} '{1}' show_precompile}}\n", stSeverity, stErrorText);
                // {{{0} produces for example "{warning 'text' show_compile}". This line ends in
                // "\n\r".
                stPragma += string.Format("{{{0} '{1}' show_compile}}\n\r", stSeverity, stErrorText);
                return stPragma;
            }
        }
        #endregion
    }
}
