using System.Security.Cryptography;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject.VisualUserManagement
{
	[TypeGuidAttribute("{F1A7C401-B0C5-42EC-993A-FE48F4235864}")]
	[StorageVersionAttribute("3.5.2.0")]
	[SystemInterfaceAttribute("PELTELOR.ElreVia.VisualObject.IVisuUserManagement")]

	public class VisuUserManagement : GenericObject2, IVisuUserManagement2
	{
		public VisuUserManagement()
		{
		}

		#region IVisuUserManagement Members

		/// <summary>
		/// Get the usermanagement in the visualization
		/// </summary>
		/// <returns></returns>
		public IVisuUserList GetUser()
		{
			return this.UserList;
		}

		/// <summary>
		/// Gets the number of groups in the usermanagement.
		/// </summary>
		/// <returns> Returns the number of defined groups </returns>
		public int GetNumberofGroups()
		{
			return this._groupList.GetAll().GetLength(0);
		}

        /// <summary>
        /// Gets the number of users in the usermanagement.
        /// </summary>
        /// <returns> Returns the number of defined users </returns>
        public int GetNumberofUsers()
        {
            return this._userList.GetAll().GetLength(0);
        }

        /// <summary>
        /// Gets the GroupList.
        /// </summary>
        /// <value>The group list.</value>
		public IVisuGroupList GetGroups()
		{
			return this.GroupList;
		}
		/// <summary>
		/// Gets a new unique id for a new group
		/// </summary>
		/// <returns> Returns a new unique id for a new group </returns>
		public int GetNewGroupId()
		{
			return this._GroupIdCounter++;
		}
		/// <summary>
		/// Gets a new unique id for a new user
		/// </summary>
		/// <returns> Returns a new unique id for a new user </returns>

		public int GetNewUserId()
		{
			//you must use post increment to get a new unique id
			return this._UserIdCounter++;
		}

		/// <summary>
		/// Gets the actual GroupId
		/// </summary>
		/// <returns> Returns the actual usergroup id</returns>
		public int GetActualGroupId()
		{
			return this._GroupIdCounter;
		}
		/// <summary>
		/// Sets the actual GroupID, to set the new counter.
		/// </summary>
		/// <param name="ID">the groupid out of the xml file</param>
		public void SetActualGroupId(int ID)
		{
			this._GroupIdCounter = ID;
		}
		/// <summary>
		/// Gets the actual UserId
		/// </summary>
		/// <returns> Returns the actual user id </returns>
		public int GetActualUserId()
		{
			return this._UserIdCounter;
		}
		/// <summary>
		/// Sets the actual UserD, to set the new counter
		/// </summary>
		/// <param name="ID">the new actual userid</param>
		public void SetActualUserId(int ID)
		{
			this._UserIdCounter = ID;
		}

		/// <summary>
		/// Gets the MD5 hash.
		/// </summary>
		/// <param name="stToEncrypt">The st to encrypt.</param>
		/// <returns></returns>
		public string GetMD5Hash(string stToEncrypt)
		{
			byte[] bytes = Encoding.Unicode.GetBytes(stToEncrypt);
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(bytes);

			LStringBuilder builder = new LStringBuilder();
			foreach (byte b in hash)
			{
				builder.AppendFormat("{0:X2}", b);
			}
			return builder.ToString();
		}

		[StorageVersionAttribute("3.5.3.0")]
		[DefaultSerializationAttribute("ChangeToStartVisuAtLogout")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageDefaultValueAttribute(false)]
		private bool _ChangeToStartVisuAtLogout;

		public bool ChangeToStartVisuAtLogout
		{
			get
			{
				return _ChangeToStartVisuAtLogout;
			}
			set
			{
				_ChangeToStartVisuAtLogout = value;
			}
		}

		#endregion

		#region IGenericObject Interface implementation


		[DefaultSerializationAttribute("UserList")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersionAttribute("3.5.2.0")]
		private VisuUserList _userList = new VisuUserList();
		public VisuUserList UserList
		{
			get
			{
				return this._userList;
			}
		}

		[DefaultSerializationAttribute("GroupList")]
		[DefaultDuplication(DuplicationMethod.Deep)]

		[StorageVersionAttribute("3.5.2.0")]
		private VisuGroupList _groupList = new VisuGroupList();
		public VisuGroupList GroupList
		{
			get
			{
				return this._groupList;
			}
		}

		/// <summary>
		/// Neue GruppenId (groupid)
		/// </summary>
		[DefaultSerializationAttribute("GroupIdCounter")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersionAttribute("3.5.2.0")]
		private int _GroupIdCounter = 1;

		/// <summary>
		/// Neue UserId (userid)
		/// </summary>
		[DefaultSerializationAttribute("UserIdCounter")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersionAttribute("3.5.2.0")]
		private int _UserIdCounter;

		#endregion
	}
}
