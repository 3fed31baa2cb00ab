using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Core;
 using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Logging;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Hält die Informationen über einen LogEintrag einer ElreVia-Logbookquelle.
	/// </summary>
	internal class ElreViaLoggerNode : AbstractLoggerNode, ITreeTableNode
	{
		/// <summary>
		/// Must match the user case in GetValue, which serves column 4.
		/// </summary>
		public const int COLUMNINDEX_USER = 4;

		#region members

		private ILogEntry _entry;
		private ILogCategory _category;
		private AbstractTreeTableModel	_model;

		#endregion members

		#region constructor/destructor

		public ElreViaLoggerNode(ILogEntry entry, ILogCategory category, AbstractTreeTableModel model)
		{
			this._entry = entry;
			this._model = model;
			this._category = category;
		}

		#endregion constructor/destructor

		#region properties
		public ILogCategory Category
		{
			get { return this._category; }
		}

		/// <summary>
		/// Liefert einen String zurück, der die Severity des Logbookeintrages beschreibt
		/// </summary>
		public string GetSeverity()
		{
			string	stSeverity = string.Empty;
		
			// Debug has no case here, so a debug entry or any unlisted severity yields an empty
			// string.
			switch(this._entry.Severity)
			{
				case LogSeverity.Error:
					stSeverity = "error";
					break;
				case LogSeverity.Exception:
					stSeverity = "exception";
					break;
				case LogSeverity.FatalError:
					stSeverity = "fatal error";
					break;
				case LogSeverity.Information:
					stSeverity = "information";
					break;
				case LogSeverity.Text:
					stSeverity = "text";
					break;
				case LogSeverity.Warning:
					stSeverity = "warning";
					break;
					
			}
			return stSeverity;
		}

		/// <summary>
		/// Ermittelt den Usernamen über den Component-Manager und der ID.
		/// </summary>
		public string GetUser()
		{
			// Entries that do not implement IUserInformation give an empty name.
			return GetUserNameSafe(_entry as IUserInformation);
		}

		/// <summary>
		/// Liefert einen String zurück, der den Namen des Components
		/// dem der Eintrag angehört beschreibt.
		/// </summary>
		public string GetComponent()
		{
		    return Category.Name;
		}

		/// <summary>
		/// Liefert einen String zurück, der den Timestamp beschreibt
		/// </summary>
		public string GetTimeStamp()
		{
			// Uses the full DateTime format of the current culture, unlike column 1 of GetValue,
			// which shows short date and short time.
			return this._entry.TimeStamp.ToString();
		}

		/// <summary>
		/// Liefert einen String zurück, der die Description beschreibt
		/// </summary>
		public string GetDescription()
		{
			return this._entry.Text;
		}

		public ILogEntry Entry
		{
			get { return this._entry; }
		}

		#endregion properties

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return 0; }	// Pro Logger-Eintrag kann es keinen Child geben!!!
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// Da es keinen Child geben kann wird auch null zurückgegen;
			return null;
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;	// Auch hier möglich da diese Node keinen Child hat!!
		}

		public object GetValue(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
			case 0:	// Image
			{
				Image	image;

				switch(_entry.Severity)
				{
				// Error and FatalError share the error icon; Text and unlisted severities get the
				// empty image.
				case LogSeverity.Error:
				case LogSeverity.FatalError:
					image = IMAGE_ERROR;
					break;
				case LogSeverity.Exception:
					image = IMAGE_EXCEPTION;
					break;
				case LogSeverity.Information:
					image = IMAGE_INFO;
					break;
				case LogSeverity.Warning:
					image = IMAGE_WARNING;
					break;
				case LogSeverity.Debug:
					image = IMAGE_DEBUG;
					break;
				default:
					image = IMAGE_EMPTY;
					break;
				}
				return new IconLabelTreeTableViewCellData(image, string.Empty);
			}
			case 1:	// Zeitstempel
			{
				string	text = "";
				// Short date and short time follow the current culture.
				text = string.Format("{0} {1}", this._entry.TimeStamp.ToShortDateString(),  this._entry.TimeStamp.ToShortTimeString()); 
				
				return text;
			}
			case 2:	// Beschreibung - Logger-Eintragstext
				return this._entry.Text;
			case 3:	// Quelle - hier die Kategorie
				return this.Category.Name;
			case 4:
			    return GetUserNameSafe(_entry as IUserInformation);
			}
			// Any column index outside 0 to 4 throws.
			throw new ArgumentOutOfRangeException("nColumnIndex");
		}

	    /// <summary>
	    /// Returns an empty string when there is no user data or no primary project. Any exception
	    /// in the lookup yields "&lt;Exception&gt;", so drawing the cell never fails on it.
	    /// </summary>
	    private string GetUserNameSafe(IUserInformation info)
	    {
	        try
	        {
	            if (info == null)
	            {
	                return string.Empty;
                }
	            if (SystemInstances.Engine.Projects.PrimaryProject == null)
	            {
	                return string.Empty;
	            }
	            // The user management is looked up on every call, so once for every user cell
	            // drawn.
	            IUserManagement userManagement = (IUserManagement) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof (IUserManagement).FullName);
	            var user = userManagement.GetUsers(SystemInstances.Engine.Projects.PrimaryProject.Handle)[info.UserId];
                // A null result falls back to the user name stored in the entry.
                if (user == null)
                {
                    return info.UserName;
                }
                return user.Name;
            }
            catch
	        {
	            return "<Exception>";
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
			get {	return null;	}
		}

		/// <summary>
		/// Ignored without error, while the other logger nodes throw here.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			// nicht möglich
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// keine Aktion nötig da es keine Childs geben kann !
		}

		#endregion
	}// end of class ElreViaLoggerNode
}// end of namespace PELTELOR.ElreVia.DeviceCommunicationEditor
