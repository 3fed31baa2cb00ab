using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverOnline
{
	/// <summary>
	/// Script view of a device's group list. Every access reads the list again through the user
	/// management object, so scripts always see its current state.
	/// </summary>
	public class ScriptDeviceGroupList : PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptDeviceGroupList
	{
		private readonly ScriptDeviceUserManagement _scriptDeviceUserManagement;

		internal ScriptDeviceGroupList(ScriptDeviceUserManagement scriptDeviceUserManagement)
		{
			_scriptDeviceUserManagement = scriptDeviceUserManagement;
		}

		private IDeviceGroupList GroupList => _scriptDeviceUserManagement.UserManagement.GroupList;

		/// <summary>
		/// <para>
		/// deprecated: read only
		/// used for compatibility with old versions
		/// </para>
		/// <para>
		/// Binary combination of the flags of an device user management object
		/// </para>
		/// </summary>
		/// <returns></returns>
		public DeviceUserManagementFlags flags => GroupList.Flags;

		#region implement PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptDeviceGroupList

		/// <summary>
		/// The interface exposes the count as a property, and scripts call the public method. Both
		/// must return the same value.
		/// </summary>
		int PELTELOR.ElreVia.ScriptEngine.BasicFunctionality.IScriptDeviceGroupList.__len__ => GroupList.Count;

		/// <summary>
		/// Gets the number of elements in the collection
		///	used for phytonscript len() operator
		/// </summary>
		/// <returns></returns>
		public int __len__()
		{
			return GroupList.Count;
		}

		/// <summary>
		///	Gets the device group identified with an index in the list
		/// <br/>Bracket operator for index
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public IScriptDeviceGroup this[int index] => new ScriptDeviceGroup(GroupList[index]);

		/// <summary>
		///	Gets the device group identified with an name in the list
		/// <br/>Bracket operator for name
		/// </summary>
		/// <param name="stName">name of the device group</param>
		/// <returns></returns>
		public IScriptDeviceGroup this[string stName]
		{
			get
			{
				var targetGroup = GroupList[stName];
				// A missing name raises KeyNotFoundException, as a dictionary lookup would,
				// instead of returning a wrapper around null.
				if (targetGroup == null)
				{
					throw new KeyNotFoundException();
				}
				return new ScriptDeviceGroup(targetGroup);
			}
		}

		/// <summary>
		/// Adds a device group to the list
		/// </summary>
		/// <param name="stName">name of the device group</param>
		/// <returns>added <see cref="IScriptDeviceGroup"/></returns>
		public IScriptDeviceGroup add(string stName)
		{
			// Each call returns a new wrapper. Two reads of the same group give different objects.
			return new ScriptDeviceGroup(GroupList.Add(stName));
		}

		/// <summary>
		/// Removes a device group from the list
		/// </summary>
		/// <param name="stName">name of the device group</param>
		/// <returns>wether the group was found</returns>
		public bool remove(string stName)
		{
			return GroupList.Remove(stName);
		}

		/// <summary>
		/// Removes all device group from the list
		/// </summary>
		public void clear()
		{
			GroupList.Clear();
		}
		#endregion

		#region IEnumerable<IScriptDeviceGroup> Members

		/// <summary>
		/// Returns an enumerator that iterates through the device group collection
		/// </summary>
		/// <returns>Returns a IScriptDeviceGroup enumerator for this collection</returns>
		public IEnumerator<IScriptDeviceGroup> GetEnumerator()
		{
			// Each pass creates fresh wrappers, so comparing groups by reference across iterations
			// never matches.
			foreach (var group in GroupList)
			{
				yield return new ScriptDeviceGroup(group);
			}
		}
		#endregion

		#region IEnumerable Members

		// Implement the non-generic version of GetEnumerator (declared by the IEnumerable interface)
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Mirrors the generic enumerator; keep the two in step.
			foreach (var group in GroupList)
			{
				yield return new ScriptDeviceGroup(group);
			}
		}
		#endregion
	}

	/// <summary>
	/// Thin script wrapper: every read and write goes straight to the wrapped device user.
	/// </summary>
	internal class ScriptDeviceUser : IScriptDeviceUser
	{
		private readonly IDeviceUser _deviceUser;

		public ScriptDeviceUser(IDeviceUser deviceUser)
		{
			_deviceUser = deviceUser;
		}

		/// <summary>
		/// Binary combination of the flags of an device user management object
		/// <br/><see cref="DeviceUserManagementFlags"/>
		/// <br/>
		/// <br/><b>can be set</b>
		/// <br/><i>The device user is local</i>
		/// <br/><i>The device user can be disabled</i>
		/// <br/><i>The device user is not disabled</i>
		/// <br/><i>The device user is disabled</i>
		/// <br/>	
		/// <br/><b>read only</b>
		/// <br/><i>The device user is predefined by table in dependent on eUserAdminSource</i>
		/// <br/><i>The device user is predefined by firmware</i>
		/// </summary>
		/// <returns><see cref="DeviceUserManagementFlags"/></returns>
		public DeviceUserManagementFlags flags => _deviceUser.Flags;

		/// <summary>
		/// The displayname of the device user	
		/// </summary>
		/// <returns></returns>
		public string name
		{
			get => _deviceUser.Name;
			set => _deviceUser.Name = value;
		}

		/// <summary>
		/// Sets the password of the device user
		/// </summary>
		/// <param name="password"></param>
		public void set_password(string password)
		{
			// Takes the plain password; the password_hash property is a separate way to set the
			// stored value.
			_deviceUser.SetPassword(password);
		}

		/// <summary>
		/// Password hash of the device user
		/// </summary>
		/// <returns></returns>
		public string password_hash
		{
			get => _deviceUser.PasswordHash;
			set => _deviceUser.PasswordHash = value;
		}
	}

	/// <summary>
	/// Thin script wrapper around a device group; nothing is cached here.
	/// </summary>
	internal class ScriptDeviceGroup : IScriptDeviceGroup
	{
		private readonly IDeviceGroup _deviceGroup;

		public ScriptDeviceGroup(IDeviceGroup deviceGroup)
		{
			_deviceGroup = deviceGroup;
		}

		/// <summary>
		/// <para>
		/// used for compatibility with old versions
		/// </para>
		/// <para>
		/// Binary combination of the flags of an device user management object
		/// </para>
		/// </summary>
		/// <returns></returns>
		public DeviceUserManagementFlags flags => _deviceGroup.Flags;

		/// <summary>
		/// <para>The displayname of the device group</para>
		/// </summary>
		/// <returns></returns>
		public string name
		{
			get => _deviceGroup.Name;
			set => _deviceGroup.Name = value;
		}

		/// <summary>
		/// contained users
		/// </summary>
		public IList<string> user_members => _deviceGroup.UserMembers;

		/// <summary>
		/// contained groups
		/// </summary>
		public IList<string> group_members => _deviceGroup.GroupMembers;

		/// <summary>
		/// checks whether a group can contain another group
		/// </summary>
		/// <param name="stNewGroupMember"></param>
		/// <returns></returns>
		public bool check_cyclic_membership(string stNewGroupMember)
		{
			// Only performs the check; adding through group_members does not call it from this
			// class.
			return _deviceGroup.CheckCyclicMembership(stNewGroupMember);
		}
	}
}
