// Part of the stand-in for the platform: the user management of a device as scripts see it (part 142
// implements it): its users and groups, loaded, saved, uploaded and downloaded.
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptDeviceUserManagement
    {
        IScriptOnlineDevice online_device { get; }

        IScriptDeviceUserList users { get; }

        IScriptDeviceGroupList groups { get; }

        void upload();

        void download();

        void load(string xml_or_file_name);

        void load(XmlElement element);

        string save();

        void save(string file_name);

        void save(XmlWriter writer);

        void reload_from_project();

        void store_to_project();
    }

    public interface IScriptDeviceUser
    {
        DeviceUserManagementFlags flags { get; }

        string name { get; set; }

        void set_password(string password);

        string password_hash { get; set; }
    }

    public interface IScriptDeviceGroup
    {
        DeviceUserManagementFlags flags { get; }

        string name { get; set; }

        IList<string> user_members { get; }

        IList<string> group_members { get; }

        bool check_cyclic_membership(string stNewGroupMember);
    }

    public interface IScriptDeviceUserList : IEnumerable<IScriptDeviceUser>
    {
        DeviceUserManagementFlags flags { get; }

        int __len__ { get; }

        IScriptDeviceUser this[int index] { get; }

        IScriptDeviceUser this[string name] { get; }

        IScriptDeviceUser add(string name);

        bool remove(string name);

        void clear();
    }

    public interface IScriptDeviceGroupList : IEnumerable<IScriptDeviceGroup>
    {
        DeviceUserManagementFlags flags { get; }

        int __len__ { get; }

        IScriptDeviceGroup this[int index] { get; }

        IScriptDeviceGroup this[string stName] { get; }

        IScriptDeviceGroup add(string stName);

        bool remove(string stName);

        void clear();
    }
}
