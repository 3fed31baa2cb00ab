/*
 * Wraps the device's user list for scripts, so each call reads the current list through the owning
 * user-management object. Each user it returns is a fresh ScriptDeviceUser wrapper, whether looked
 * up by index or name, added or enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ScriptDriverOnline
{
    public class ScriptDeviceUserList : IScriptDeviceUserList
    {
        private readonly ScriptDeviceUserManagement _scriptDeviceUserManagement;

        internal ScriptDeviceUserList(ScriptDeviceUserManagement scriptDeviceUserManagement)
        {
            _scriptDeviceUserManagement = scriptDeviceUserManagement;
        }

        /// <summary>
        /// Resolved again on every access rather than cached, so all members act on whatever list
        /// the management object holds at the time of the call.
        /// </summary>
        private IDeviceUserList UserList
        {
            get { return _scriptDeviceUserManagement.UserManagement.UserList; }
        }

        public DeviceUserManagementFlags flags
        {
            get { return UserList.Flags; }
        }

        /// <summary>
        /// Explicit interface property and the public method below both report the same count,
        /// serving callers that expect either shape.
        /// </summary>
        int IScriptDeviceUserList.__len__
        {
            get { return UserList.Count; }
        }

        public int __len__()
        {
            return UserList.Count;
        }

        public IScriptDeviceUser this[int index]
        {
            // Builds a new wrapper on each call, so two reads of the same index give distinct
            // wrapper objects.
            get { return new ScriptDeviceUser(UserList[index]); }
        }

        public IScriptDeviceUser this[string name]
        {
            get
            {
                var user = UserList[name];
                if (user == null)
                    throw new KeyNotFoundException();
                return new ScriptDeviceUser(user);
            }
        }

        public IScriptDeviceUser add(string name)
        {
            return new ScriptDeviceUser(UserList.Add(name));
        }

        public bool remove(string name)
        {
            return UserList.Remove(name);
        }

        public void clear()
        {
            UserList.Clear();
        }

        #region IEnumerable Members

        public IEnumerator<IScriptDeviceUser> GetEnumerator()
        {
            foreach (var user in UserList)
            {
                yield return new ScriptDeviceUser(user);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var user in UserList)
            {
                yield return new ScriptDeviceUser(user);
            }
        }

        #endregion
    }
}
