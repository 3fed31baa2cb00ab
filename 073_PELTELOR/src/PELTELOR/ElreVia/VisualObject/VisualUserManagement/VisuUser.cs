using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject.VisualUserManagement
{
	/// <summary>
	/// The VisuUser contains name, password etc....
	/// </summary>
	[TypeGuidAttribute("{050E44ED-396F-4DE1-93AF-4790D44C8A3C}")]
	[StorageVersionAttribute("3.5.2.0")]
	public class VisuUser : GenericObject2, IVisuUser
	{
		#region Konstructors
		/// <summary>
		/// reated a new User
		/// </summary>
		public VisuUser()
		{
		}
		/// <summary>
		/// Creates a new user with name and password out of the plugin
		/// </summary>
		/// <param name="stName">Name of user</param>
		/// <param name="stPassword">Password of User</param>
		public VisuUser(string stName, string stPassword)
		{
			this.Name = stName;
			this.Password = stPassword;
		}
		/// <summary>
		/// Creates a new User with name, fullname, pw, groupname and so on out of the plugin import function
		/// </summary>
		/// <param name="stName">Name of user</param>
		/// <param name="stFullName">Full name of user</param>
		/// <param name="stPassword">password of user</param>
		/// <param name="stGroup">name of groupt</param>
		/// <param name="stDescription">Fulldescription</param>
		/// <param name="bDeactive">user active?</param>
		public VisuUser(string stName, string stFullName, string stPassword, string stGroup, string stDescription, bool bDeactive)
		{
			this.Name = stName;
			this.FullName = stFullName;
			this.Password = stPassword;
			this.Group = stGroup;
			this.Description = stDescription;
			this.IsDeactivated = bDeactive;
		}
		#endregion

		#region IVisuUser Members

		/// <summary>
		/// The id defines the user
		/// </summary>
		/// <value>The id.</value>
		public int Id
		{
			get { return this._id; }
			set
			{
				if ((value != -1))
				{
					this._id = value;
				}
			}
		}
		/// <summary>
		/// Name of user
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return this._stName; }
			set
			{
				if ((value == null))
				{
					throw new ArgumentNullException();
				}
				if ((value != this._stName))
				{
					this._stName = value;
				}
			}
		}
		/// <summary>
		/// Full name of user
		/// </summary>
		/// <value>The full name.</value>
		public string FullName
		{
			get { return this._stFullName; }
			set
			{
				if ((value == null))
				{
					throw new System.ArgumentNullException();
				}
				if ((value != this._stFullName))
				{
					this._stFullName = value;
				}
			}
		}
		/// <summary>
		/// Password of user
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get { return this._stPassword; }
			set
			{
				if ((value == null))
				{
					throw new ArgumentNullException();
				}
				if ((value != this._stPassword))
				{
					this._stPassword = value;
				}
			}
		}
		/// <summary>
		/// Groupname of user
		/// </summary>
		/// <value>The group.</value>
		/// <returns> Returns the group</returns>
		public string Group
		{
			get { return this._stGroup; }
			set
			{
				if ((value == null))
				{
					throw new ArgumentNullException();
				}
				if ((value != this._stGroup))
				{
					this._stGroup = value;
				}
			}
		}
		/// <summary>
		/// Description of user
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return this._stDescription; }
			set
			{
				if ((value == null))
				{
					throw new ArgumentNullException();
				}
				if ((value != this._stDescription))
				{
					this._stDescription = value;
				}
			}
		}
		/// <summary>
		/// Indicates whether the user is active or not.
		/// </summary>
		/// <value><c>true</c> if this instance is deactivated; otherwise, <c>false</c>.</value>
		public bool IsDeactivated
		{
			get { return this._bDeactivated; }
			set { this._bDeactivated = value; }
		}

		/// <summary>
		/// Indicates whether the user is empty or not.
		/// </summary>
		/// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(_stName); }
		}

		#endregion

		#region IGenericObject Implementation

		[DefaultSerializationAttribute("Name")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersionAttribute("3.5.2.0")]
		private string _stName;

		[DefaultSerializationAttribute("FullName")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersionAttribute("3.5.2.0")]
		private string _stFullName = string.Empty;

		[DefaultSerializationAttribute("Password")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersionAttribute("3.5.2.0")]
		private string _stPassword = string.Empty;

		[DefaultSerializationAttribute("Group")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersionAttribute("3.5.2.0")]
		private string _stGroup = string.Empty;

		[DefaultSerializationAttribute("Description")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersionAttribute("3.5.2.0")]
		private string _stDescription = string.Empty;

		[DefaultSerializationAttribute("IsDeactivated")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersionAttribute("3.5.2.0")]
		private bool _bDeactivated;


		[DefaultSerializationAttribute("Id")]
		[DefaultDuplicationAttribute(DuplicationMethod.Shallow)]
		[StorageVersionAttribute("3.5.2.0")]
		private int _id = -1;
		#endregion
	}
}
