/*
 * Carries one alarm-configuration message for the engine's message storage as a plain holder of
 * project handle, object GUID, position, position offset, length, text and severity behind the
 * IMessage properties. CreateInstance copies another message field by field. Equality and hashing
 * both go through ToString, so two instances that render the same string count as the same
 * message.
 */
using PELTELOR.ElreVia.Core.Messages;
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Messages
{
    internal sealed class AlarmManagementMessage : IMessage        
    {
        private int _iProjectHandle;
		private Guid _objectGuid = Guid.Empty;
        private long _lPosition;
        private short _sPositionOffset;
        private short _sLength;
        private string _stText;
        private Severity _severity;

        /// <summary>
        /// Copies all seven values from template into a new instance. The template must also
        /// implement IMessage2, because PositionOffset is read through that cast; any other
        /// IMessage makes the cast throw InvalidCastException.
        /// </summary>
        internal static AlarmManagementMessage CreateInstance(IMessage template)
        {
            AlarmManagementMessage message = new AlarmManagementMessage();

            message._iProjectHandle = template.ProjectHandle;
            message._lPosition = template.Position;
			message._objectGuid = template.ObjectGuid;
            message._severity = template.Severity;
            message._sLength = template.Length;
            message._sPositionOffset = ((IMessage2)template).PositionOffset;
            message._stText = template.Text;

            return message;
        }
        #region IMessage Members

        public int ProjectHandle
        {
            get
            {
                return _iProjectHandle;
            }
            set
            {
                _iProjectHandle = value;
            }
        }

        public Guid ObjectGuid
		{
			get 
			{
				return _objectGuid;
			}
			set
			{
				_objectGuid = value;
			}
		}

        public long Position
        {
            get
            {
                return _lPosition;
            }
            set
            {
                _lPosition = value;
            }
        }

        public short PositionOffset
        {
            get
            {
                return _sPositionOffset;
            }

            set
            {
                _sPositionOffset = value;
            }
        }

        public short Length
        {
            get
            {
                return _sLength;
            }

            set
            {
                _sLength = value;
            }
        }

        public string Text
        {
            get
            {
                return _stText;
            }
            set
            {
                _stText = value;
            }
        }

        public Severity Severity
        {
            get
            {
                return _severity;
            }
            set
            {
                _severity = value;
            }
        }

        #endregion

        /// <summary>
        /// Verifying if this instance equals a specified AlarmManagementMessage instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Whether or not the object-to-compare equals this instance</returns>
        public override bool Equals(object obj)
        {
            // to avoid comparison between IEC messages and AlarmManagement messages
            if (!(obj is AlarmManagementMessage))
            {
                // A null obj also fails the type test and returns false.
                return false;
            }

            AlarmManagementMessage message = (AlarmManagementMessage)obj;

            // Equality goes through ToString, and ToString leaves out PositionOffset
            // and Length. Messages differing only in those two values are therefore equal.
            return string.Equals(this.ToString(), message.ToString(), StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // Hashes the same string that Equals compares, so two equal messages always get the
            // same hash code.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            // Joins severity (its enum name), text, project handle, object GUID and position in
            // that order, each pair separated by a backslash followed by the letter t. For
            // example, severity Error, text "x", handle 3 and position 7 give
            // Error\tx\t3\t<guid>\t7 with literal backslashes. A null text adds nothing between
            // its separators.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(128);
            sb.Append(_severity);
            sb.Append("\\t");
            sb.Append(_stText);
            sb.Append("\\t");
            sb.Append(_iProjectHandle);
            sb.Append("\\t");
            sb.Append(_objectGuid);
            sb.Append("\\t");
            sb.Append(_lPosition);

            return sb.ToString();
        }

    }
}
