using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject.VisualUserManagement
{
	/// <summary>
	/// Contains all users
	/// </summary>
	[TypeGuidAttribute("{63F1C5CC-68C6-498D-A3F4-1430AF57D0EE}")]
	[StorageVersionAttribute("3.5.2.0")]
	public class VisuUserList : GenericObject2, IVisuUserList
	{
        private static string VERSION_VISUUSERMGMTDB = "V1.0.0.0";
        private static string EXTRA_WORD = "{4712A705-E674-41EB-896F-79D48077A18C}";

		/// <summary>
		/// Creates a new VisuUser and adds it to the Object
		/// </summary>
		/// <returns>The new User, if the stname exists, exception was thrown</returns>
		public IVisuUser Create(string stName, bool bCreateDefaultPW)
		{
			//Create new Object
			string stPW = string.Empty;

			if (bCreateDefaultPW)
			{
				IVisuUserManagement visuUserMgmt = (IVisuUserManagement)ComponentManager.Singleton.CreateInstance(Guids.VisuUserManagement);
				stPW = visuUserMgmt.GetMD5Hash(stName);
			}

			VisuUser user = new VisuUser(stName, stPW);
			return user;
		}

		/// <summary>
		/// Creats a new user with fullname pw, groupname....
		/// </summary>
		/// <param name="bEncryptPW">Indicates whether the pw should be encrypted or not</param>
		public IVisuUser Create(string stName, string stFullName, string stPassword, string stGroup, string stDescription, bool bDeactive, bool bEncryptPW)
		{
			//encrypt pw to MD5Hash
			if (bEncryptPW)
			{
				IVisuUserManagement visuUserMgmt = (IVisuUserManagement)ComponentManager.Singleton.CreateInstance(Guids.VisuUserManagement);
				stPassword = visuUserMgmt.GetMD5Hash(stPassword);
			}

			//Create new Object
			VisuUser user = new VisuUser(stName, stFullName, stPassword, stGroup, stDescription, bDeactive);
			return user;
		}

		#region IVisuUserList Members

		/// <summary>
		/// Gets the user by id.
		/// </summary>
		/// <value></value>
		public IVisuUser this[int id]
		{
			get
			{
				foreach (IVisuUser user in this._userlist)
				{
					if (user.Id.Equals(id))
					{
						return user;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the user by stname.
		/// </summary>
		/// <value></value>
		public IVisuUser this[string stName]
		{
			get
			{
				foreach (IVisuUser user in this._userlist)
				{
					if (user.Name.Equals(stName))
					{
						return user;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Removes the user from the list by given id
		/// </summary>
		/// <param name="id">the id where we want to remove</param>
		public void RemoveUserByUserid(int id)
		{
			VisuUser user = this[id] as VisuUser;

			if (user == null)
			{
				throw new ArgumentNullException("UserIdNotInUserList");
			}

			this._userlist.Remove(user);
		}

		/// <summary>
		/// Changes the name of the group in user.
		/// </summary>
		/// <param name="id">the id of the user</param>
		/// <param name="newGroup">the new groupname where we want to chagne</param>
		public void ChangeGroupNameInUser(int id, string newGroup)
		{
			VisuUser user = this[id] as VisuUser;

			if (user != null)
			{
				user.Group = newGroup;
				int iPos = this._userlist.IndexOf(user);
				this._userlist.RemoveAt(iPos);
				this._userlist.Insert(iPos, user);
			}

		}
		/// <summary>
		/// Creates a user with data out of the XML ImportFunction
		/// </summary>
		/// <param name="user">IVisuUser</param>
		/// <param name="index">Position in list where we want to insert</param>
		/// <param name="userMgmt">IVisuUserManangement</param>
		public void AddUserToObject(IVisuUser user, int index, IVisuUserManagement userMgmt)
		{
			//before, add the user we have to check if he already exists in the usermgmt
			if (userMgmt.GetUser()[user.Name] != null)
			{
				System.Windows.Forms.MessageBox.Show("Name allready exists", "Invalid input", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return;
			}

			if (user.Id == -1)
			{
				user.Id = userMgmt.GetNewUserId();
			}
			//add user to the usermanagement
			if (index == -1)
			{
				this._userlist.Add(user);
			}
			else
			{
				this._userlist.Insert(index, user);
			}
		}

		/// <summary>
		/// Moves the user in the user list.
		/// </summary>
		/// <param name="iOldIndex">Old index.</param>
		/// <param name="iNewIndex">New index.</param>
		public void MoveUser(int iOldIndex, int iNewIndex)
		{
			VisuUser oldUser = (VisuUser)this._userlist[iOldIndex];
			if (oldUser != null)
			{
				this._userlist.RemoveAt(iOldIndex);
				this._userlist.Insert(iNewIndex, oldUser);
			}
		}
		/// <summary>
		/// Gets the ArrayList for the USerList Interface
		/// </summary>
		/// <returns> Returns all users</returns>
		public IVisuUser[] GetAll()
		{
			IVisuUser[] users = new IVisuUser[this._userlist.Count];
			this._userlist.CopyTo(users, 0);
			return users;
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Used for foreach loop
		/// </summary>
		/// <returns> Returns the enumerator</returns>
		public IEnumerator GetEnumerator()
		{
			return GetAll().GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Dumps the user list into a text writer
		/// </summary>
		/// <param name="textwriter"></param>
		/// <param name="groups"></param>
		/// <param name="UserMgmt"></param>
		public void Dump(TextWriter textwriter, IVisuGroupList groups, IVisuUserManagement UserMgmt)
		{
			//Define Seperator in csv File
			char cSepCol = ';';

			//Get Information using IVisuUserManagement
			int iGroupID = -1;

			string stToMD5 = string.Empty;

			//Write Version
			textwriter.WriteLine(VisuUserList.VERSION_VISUUSERMGMTDB);

			//MD5 hash to check for changes
			stToMD5 += VisuUserList.VERSION_VISUUSERMGMTDB;
			stToMD5 += "\r\n";

			//Dump user
			foreach (IVisuUser user in this._userlist)
			{
				textwriter.Write(user.Name);
				textwriter.Write(cSepCol);
				stToMD5 += user.Name;
				stToMD5 += cSepCol;

				textwriter.Write(user.FullName);
				textwriter.Write(cSepCol);
				stToMD5 += user.FullName;
				stToMD5 += cSepCol;

				textwriter.Write(user.Password);
				textwriter.Write(cSepCol);
				stToMD5 += user.Password;
				stToMD5 += cSepCol;

				iGroupID = this.GetGroupId(groups, user.Group);
				textwriter.Write(iGroupID);
				textwriter.Write(cSepCol);
				stToMD5 += iGroupID;
				stToMD5 += cSepCol;


				bool bDeactive = user.IsDeactivated;
				textwriter.Write(bDeactive.ToString().ToUpper());
				textwriter.Write("\r\n");
				stToMD5 += bDeactive.ToString().ToUpper();
				stToMD5 += "\r\n";
			}

			stToMD5 += VisuUserList.EXTRA_WORD;

			string stMD5Hash = UserMgmt.GetMD5Hash(stToMD5);
			textwriter.Write(stMD5Hash);
		}

		/// <summary>
		/// Clears the user list.
		/// </summary>
		public void ClearUserList()
		{
			this._userlist.Clear();
		}

		/// <summary>
		/// For an import from language file, you know the groupname, you need the id
		/// </summary>
		/// <param name="groups">the System.Collections.ArrayList from dump</param>
		/// <param name="groupname">the name of the group fro the userlist</param>
		private int GetGroupId(IVisuGroupList groups, string groupname)
		{
			int iGroupId = -1;
			foreach (IVisuGroup visuGroup in (IEnumerable)groups)
			{
				if (visuGroup.Name.Equals(groupname))
				{
					iGroupId = visuGroup.Id;
					return iGroupId;
				}
			}
			return iGroupId;
		}

		#region GenericObject members

		[DefaultSerializationAttribute("UserList")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersionAttribute("3.5.2.0")]
		private ArrayList _userlist = new ArrayList();
		#endregion
	}
}
