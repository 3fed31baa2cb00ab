/*
 * Exposes a device's user and group management to scripts, on top of an IDeviceUserManagement
 * created from the online device. The user and group lists are wrapped lazily and read through
 * this object, so they always see its management data. Data moves between the device (upload and
 * download), XML text, files or writers (load and save), and the project's device object
 * (reload_from_project and store_to_project, which goes through save).
 */
using System;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverOnline
{
    internal class ScriptDeviceUserManagement : IScriptDeviceUserManagement
    {
        internal readonly ScriptOnlineDevice OnlineDevice;
        internal readonly IDeviceUserManagement UserManagement;
        private readonly Lazy<ScriptDeviceUserList>  _userList;
        private readonly Lazy<ScriptDeviceGroupList> _groupList;

        public ScriptDeviceUserManagement(ScriptOnlineDevice onlineDevice)
        {
            OnlineDevice   = onlineDevice;
            // Casts straight to IOnlineDevice5, so a device without that interface fails here with
            // an InvalidCastException.
            UserManagement = ((IOnlineDevice5)onlineDevice.OnlineDevice).CreateUserManagement();
            // Lazy builds each wrapper on first access and then returns the same instance each
            // time.
            _userList      = new Lazy<ScriptDeviceUserList>(CreateUserList);
            _groupList     = new Lazy<ScriptDeviceGroupList>(CreateGroupList);
        }

        private ScriptDeviceUserList CreateUserList()
        {
            return new ScriptDeviceUserList(this);
        }

        private ScriptDeviceGroupList CreateGroupList()
        {
            return new ScriptDeviceGroupList(this);
        }

        #region IScriptDeviceUserManagement Members

        public IScriptOnlineDevice online_device
        {
            get { return OnlineDevice; }
        }

        public IScriptDeviceUserList users
        {
            get { return _userList.Value; }
        }

        public IScriptDeviceGroupList groups
        {
            get { return _groupList.Value; }
        }

        public void upload()
        {
            UserManagement.Upload();
        }

        public void download()
        {
            UserManagement.Download();
        }

        /// <summary>
        /// The argument is first treated as a path; only when no such file exists is it parsed as
        /// XML text. Text that happens to name an existing file is loaded as that file.
        /// </summary>
        public void load(string xml_or_file_name)
        {
            var xmlDoc = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities while it
            // loads.
            xmlDoc.XmlResolver = null;

            if (File.Exists(xml_or_file_name))
            {
                xmlDoc.Load(xml_or_file_name);
            }
            else
            {
                using (var sr = new StringReader(xml_or_file_name))
                {
                    xmlDoc.Load(sr);
                }
            }

            UserManagement.Load(xmlDoc.DocumentElement);
        }

        public void load(XmlElement element)
        {
            UserManagement.Load(element);
        }

        public string save()
        {
            // StringWriter reports UTF-16, so the XML declaration written here names that
            // encoding.
            var output = new StringWriter();

            using (var xmlWriter = new XmlTextWriter(output))
            {
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                UserManagement.Save(xmlWriter);
                xmlWriter.WriteEndDocument();
            }

            return output.GetStringBuilder().ToString();
        }

        public void save(string file_name)
        {
            // A null encoding makes XmlTextWriter write the file as UTF-8 and leave the encoding
            // out of the declaration.
            using (var xmlWriter = new XmlTextWriter(file_name, null))
            {
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                UserManagement.Save(xmlWriter);
                xmlWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// Writes only the management content; no document start or end is added, so the caller
        /// owns the writer's framing.
        /// </summary>
        public void save(XmlWriter writer)
        {
            UserManagement.Save(writer);
        }

        public void reload_from_project()
        {
            // Opens the project's device object for reading, by the handle and guid of the script
            // device this online device belongs to.
            var obj       = SystemInstances.ObjectMgr.GetObjectToRead(online_device.device.BaseObject.handle, online_device.device.BaseObject.guid);
            var deviceObj = obj.Object as IDeviceObject6;
            if (deviceObj == null)
                throw new InvalidOperationException(Resources.ErrorCouldNotGetDeviceObject6);
            var data      = deviceObj.UserManagement;
            var xmlDoc    = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // The project stores the management data as an XML string, which is parsed here and
            // loaded over the current in-memory state.
            xmlDoc.LoadXml(data);
            UserManagement.Load(xmlDoc.DocumentElement);
        }

        public void store_to_project()
        {
            // Stays false unless the new XML was assigned, so a failure hands the object back to
            // the manager without marking it changed.
            bool modified = false;
            IMetaObject obj = null;

            try
            {
                obj = SystemInstances.ObjectMgr.GetObjectToModify(online_device.device.BaseObject.handle, online_device.device.BaseObject.guid);
                var deviceObj = obj.Object as IDeviceObject6;
                if (deviceObj == null)
                    throw new InvalidOperationException(Resources.ErrorCouldNotGetDeviceObject6);
                // Serialises the current in-memory state with save(), so whatever was loaded or
                // edited in this session is what gets stored.
                deviceObj.UserManagement = save();
                modified = true;
            }
            finally
            {
                if (obj != null)
                    SystemInstances.ObjectMgr.SetObject(obj, modified, this);
            }
        }

        #endregion
    }
}
