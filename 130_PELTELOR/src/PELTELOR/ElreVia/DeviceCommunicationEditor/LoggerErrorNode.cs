/*
 * Represents a status or error row in the logger tree table instead of a real log entry. The text
 * is built once in the constructor, either from a LoggerError kind with its localized resource
 * string or from free text, and is then read through GetValue. The node is a leaf and read-only:
 * it has no children, its GetChild and SetValue throw, and it shows only an icon and the message.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Beschreibt einen neuen Loggereintragstype der verschiedene Fehler ausgeben kann.
	/// </summary>
	internal class LoggerErrorNode : AbstractLoggerNode, ITreeTableNode
	{
		#region "members"
		/// <summary>
		/// Final display text, already framed with dashes and formatted.
		/// </summary>
		private string	_stError;
        /// <summary>
        /// Kind of message. GetValue uses it to pick the icon, and it is CUSTOM for the free-text
        /// constructor.
        /// </summary>
        private LoggerError _eType;
		#endregion "members"

		#region "properties"
		public LoggerError ErrorType
		{
			get { return this._eType; }
		}

		public string Description
		{
			get { return _stError; }
		}
		#endregion "properties"

		#region "constructors"
		/// <summary>
		/// Builds the text for a predefined kind; the parameter values are passed to string.Format
		/// for any placeholders in the resource text, and only the two failure kinds use them. A
		/// kind not handled below, such as CUSTOM, leaves the description null.
		/// </summary>
		internal LoggerErrorNode(LoggerError eError, params string[] parameter)
		{
			this._eType = eError;
			switch(eError)
			{
				case LoggerError.OVERFLOW:
				{
					this._stError = "--- "	+
						PELTELOR.ElreVia.DeviceCommunicationEditor.Strings.LoggerErr_Overflow +
						" ---";
					// Only the overflow message is forced to upper case, so it stands out from
					// normal rows.
					this._stError = _stError.ToUpperInvariant();
				}// case LoggerError.OVERFLOW
				break;

				case LoggerError.LOGGING_NOT_SUPPORTED:
				{
					this._stError =	"--- "	+
						Strings.LoggerErr_NotSupported +
						" ---";
				}// case LoggerError.LOGGING_NOT_SUPPORTED
				break;

				case LoggerError.CONNECTION_FAILED:
				{
					_stError =
						"--- " + 
						Strings.LoggerErr_ConnectFailed +
						" ---";
					// The text is formatted after the dashes are added, so the dashes cannot clash
					// with the format placeholders.
					_stError=string.Format(_stError,
						parameter);
				}// case LoggerError.CONNECTION_FAILED
				break;

				case LoggerError.GETTING_LOGGERNAMES_FAILED:
				{
					_stError = "--- " + Strings.LoggerErr_GetLoggerNames + " ---";
					_stError=string.Format(_stError, parameter);
				}// case LoggerError.GETTING_LOGGERNAMES_FAILED
				break;

				case LoggerError.DEVICE_DISCONNECTED:
				{
					// Unlike the other kinds, this message is not framed with dashes.
					_stError = Strings.LoggerErr_DeviceDisconnected;
				}// case LoggerError.DEVICE_DISCONNECTED
				break;
			}// switch(...)
		}


		/// <summary>
		/// Konstruktor für Fehler bzw. Status-Meldungen, für die es keinen vorgefertigten Typ gibt.
		/// </summary>
		/// <param name="stError">Meldungstext. Kann nicht übersetzt werden. Der Text wird automatisch umrandet.</param>
		internal LoggerErrorNode(string stError)
		{
			// Free text is not localized; it is only framed, so "Timeout" becomes "--- Timeout
			// ---".
			this._eType = LoggerError.CUSTOM;
			this._stError = "--- " + stError + " ---";
		}
		#endregion "constructors"

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// A caller must check ChildCount or HasChildren first, because asking this leaf for a
			// child throws.
			throw new System.InvalidOperationException("This node doesn't have any childnodes");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case 0:
				{
					// Only the overflow marker gets the info icon; all other error rows show the
					// empty image.
					if(this._eType == LoggerError.OVERFLOW)
					{
						return new IconLabelTreeTableViewCellData(IMAGE_INFO,"");
					}
					else
					{
						return new IconLabelTreeTableViewCellData(IMAGE_EMPTY, "");
					}
				}

				// The time and source columns stay blank because these rows have no timestamp or
				// category.
				case 1:
				{
					return "";
				}

				case 2:
				{
					// Beschreibung - Logger-Eintragstext
					return this._stError;
				}

				case 3:
				{
					// Quelle - hier die Kategorie
					return "";
				}
				// Only columns 0 to 3 exist for this row, so any other index, including a user
				// column, throws.
				default:
					throw new IndexOutOfRangeException("nColumnIndex");
			}
		}


		public bool HasChildren
		{
			get { return false; }
		}

		#endregion

		#region TreeTableNode

		public bool	IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Writes are refused with an exception rather than ignored silently.
			throw new System.InvalidOperationException("This node is not editable");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

		#endregion
	}// end of class LoggerErrorNode

}// end of namespace
