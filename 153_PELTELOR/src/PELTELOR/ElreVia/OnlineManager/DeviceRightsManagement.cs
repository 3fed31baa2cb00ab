/*
 * Transfers a tree of rights objects between the device and memory, and to and from XML. Upload
 * runs device service (12, 3) and reads one tagged record per object, holding a name, an id, a
 * parent id and per-group read and write permissions. It then links children to parents by id and
 * keeps the roots. Download numbers the current tree breadth-first and sends it through service
 * (12, 4) in the same tag layout. Load and Save handle only the root objects and delegate each
 * subtree to DeviceRightsObject.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    internal class DeviceRightsManagement : IDeviceRightsManagement
    {
        #region Private fields

        private IOnlineDevice _onlineDevice = null;
        /// <summary>
        /// Roots of the tree; an empty array rather than null before any upload or load.
        /// </summary>
        private IDeviceRightsObject[] _topLevelObjects = new IDeviceRightsObject[0];

        #endregion

        #region Initialization

        internal DeviceRightsManagement(IOnlineDevice onlineDevice)
        {
            if (onlineDevice == null)
                throw new ArgumentNullException("onlineDevice");
            _onlineDevice = onlineDevice;
        }

        #endregion

        #region IDeviceRightsManagement Members

        public IDeviceRightsObject[] TopLevelObjects
        {
            get { return _topLevelObjects; }
        }

        public void Upload()
        {
            // Reset first, so a failed upload leaves no roots instead of the previous tree.
            _topLevelObjects = new IDeviceRightsObject[0];
            bool containsData = false;
            LDictionary<uint, DeviceRightsObject> idObjDict = new LDictionary<uint, DeviceRightsObject>();
            LDictionary<uint, LList<IDeviceRightsObject>> idChildrenDict = new LDictionary<uint, LList<IDeviceRightsObject>>();
            LList<IDeviceRightsObject> topLevelObjects = new LList<IDeviceRightsObject>();
            ITaggedServiceWriter sendItem = _onlineDevice.CreateService(12, 3);
            IServiceReader reader = _onlineDevice.ExecuteService(sendItem);
            foreach (IServiceTagReader tagReader in reader)
            {
                // A result tag carries an error code, which is handed to ThrowResultException.
                if (tagReader.TagId == 0xFF7F)
                {
                    OnlineUtility.ThrowResultException((ERROR)tagReader.ReadUShort());
                    return;
                }
                else if (tagReader.TagId == 131)
                {
                    // At least one object record marks the reply as holding data; without one the
                    // upload throws at the end.
                    containsData = true;
                    DeviceRightsObject rightsObject = new DeviceRightsObject();
                    foreach (IServiceTagReader subTagReader in tagReader)
                    {
                        if (subTagReader.TagId == 3)
                        {
                            string stName = subTagReader.ReadString(Encoding.ASCII);
                            rightsObject.SetName(stName);
                        }
                        else if (subTagReader.TagId == 10)
                        {
                            uint id = subTagReader.ReadUInt();
                            // Maps the device's id to the object so that parent links can be
                            // resolved after all records are read; a repeated id keeps the later
                            // object.
                            idObjDict[id] = rightsObject;
                        }
                        else if (subTagReader.TagId == 11)
                        {
                            uint parentId = subTagReader.ReadUInt();
                            // uint.MaxValue marks a root. Any other value files the object under
                            // that parent id for linking after the loop, so a child may arrive
                            // before its parent.
                            if (parentId != uint.MaxValue)
                            {
                                LList<IDeviceRightsObject> children;
                                idChildrenDict.TryGetValue(parentId, out children);
                                if (children == null)
                                {
                                    children = new LList<IDeviceRightsObject>();
                                    idChildrenDict[parentId] = children;
                                }
                                children.Add(rightsObject);
                            }
                            else
                                topLevelObjects.Add(rightsObject);
                        }
                        else if (subTagReader.TagId == 130)
                        {
                            string stGroupName = null;
                            uint read = 0;
                            uint written = 0;
                            foreach (IServiceTagReader subSubTagReader in subTagReader)
                            {
                                if (subSubTagReader.TagId == 3)
                                    stGroupName = subSubTagReader.ReadString(Encoding.ASCII);
                                else if (subSubTagReader.TagId == 8)
                                    read = subSubTagReader.ReadUInt();
                                else if (subSubTagReader.TagId == 9)
                                    written = subSubTagReader.ReadUInt();
                            }
                            // A permission record without a name tag is ignored; a missing read or
                            // write tag leaves that value at 0.
                            if (stGroupName != null)
                                rightsObject.SetPermissions(stGroupName, (DevicePermissions)read, (DevicePermissions)written);
                        }
                    }
                }
            }
            // Links each object to the children collected under its id; children filed under an id
            // that no record declared stay unlinked and are reachable from no root.
            foreach (uint id in idObjDict.Keys)
            {
                DeviceRightsObject rightsObject = idObjDict[id];
                LList<IDeviceRightsObject> children;
                idChildrenDict.TryGetValue(id, out children);
                if (children != null)
                {
                    rightsObject.SetChildObjects(children.ToArray());
                    foreach (DeviceRightsObject child in children)
                        child.SetParentObject(rightsObject);
                }
            }
            _topLevelObjects = topLevelObjects.ToArray();
            // The roots are set before this check, so when the reply held no object records the
            // roots stay empty and the failure is reported as OnlineManagerException.
            if (!containsData)
                throw new OnlineManagerException(Strings.RightsMgmtUploadFailed);
        }

        /// <summary>
        /// Every object in the tree must be a DeviceRightsObject, because each one is cast when
        /// written. Every parent must also be reachable from the roots, so that its id exists in
        /// idDict.
        /// </summary>
        public void Download()
        {
            LDictionary<IDeviceRightsObject, uint> idDict = new LDictionary<IDeviceRightsObject, uint>();
            LQueue<IDeviceRightsObject> queue = new LQueue<IDeviceRightsObject>();
            LList<IDeviceRightsObject> objects = new LList<IDeviceRightsObject>();
            foreach (IDeviceRightsObject rightsObject in _topLevelObjects)
                queue.Enqueue(rightsObject);
            // Ids are handed out breadth-first from 0, roots first. Example: roots A and B, where
            // A has child C, give A=0, B=1, C=2, and C's parent tag carries 0.
            uint currentId = 0;
            while (queue.Count > 0)
            {
                IDeviceRightsObject rightsObject = queue.Dequeue();
                idDict[rightsObject] = currentId++;
                objects.Add(rightsObject);
                foreach (IDeviceRightsObject child in rightsObject.ChildObjects)
                    queue.Enqueue(child);
            }
            ITaggedServiceWriter sendItem = _onlineDevice.CreateService(12, 4);
            foreach (DeviceRightsObject rightsObject in objects)
            {
                IComplexNodeWriter topTag = sendItem.AddComplexTag(131);
                // Name strings are written as ASCII and padded with zero fill bytes to the tag's
                // alignment.
                IDataNodeWriter data = topTag.AddDataTag(3, ContentAlignment.Align42);
                data.Write(rightsObject.Name, Encoding.ASCII);
                data.AlignWithFillByte(0);
                IDataNodeWriter idTag = topTag.AddDataTag(10, ContentAlignment.Align40);
                idTag.Write(idDict[rightsObject]);
                // Roots get uint.MaxValue as their parent id, the same marker that Upload treats
                // as a root.
                IDataNodeWriter parentTag = topTag.AddDataTag(11, ContentAlignment.Align40);
                if (rightsObject.ParentObject != null)
                    parentTag.Write(idDict[rightsObject.ParentObject]);
                else
                    parentTag.Write(UInt32.MaxValue);
                // One tag 130 per group that has permissions on this object, carrying the group
                // name and the read and write permission bits as uint.
                foreach (string stGroup in rightsObject.Groups)
                {
                    IComplexNodeWriter groupTag = topTag.AddComplexTag(130);
                    IDataNodeWriter nameData = groupTag.AddDataTag(3, ContentAlignment.Align42);
                    nameData.Write(stGroup, Encoding.ASCII);
                    nameData.AlignWithFillByte(0);
                    DevicePermissions readPermissions, writePermissions;
                    rightsObject.GetPermissions(stGroup, out readPermissions, out writePermissions);
                    IDataNodeWriter readData = groupTag.AddDataTag(8, ContentAlignment.Align40);
                    readData.Write((uint)readPermissions);
                    IDataNodeWriter writeData = groupTag.AddDataTag(9, ContentAlignment.Align40);
                    writeData.Write((uint)writePermissions);
                }
            }
            IServiceReader reader = _onlineDevice.ExecuteService(sendItem);
            foreach (IServiceTagReader tagReader in reader)
            {
                if (tagReader.TagId == 0xFF7F)
                {
                    ushort result = tagReader.ReadUShort();
                    // Result code 16 is reported with the UploadFirst message; any other code goes
                    // to ThrowResultException.
                    if (result == 16)
                        throw new OnlineManagerException(Strings.OnlineUserMgmt_UploadFirst);
                    else
                        OnlineUtility.ThrowResultException((ERROR)result);
                    return;
                }
            }
        }

        #endregion

        #region Import & export methods

        /// <summary>
        /// Only direct Object children become roots, each built with a null parent from its
        /// element; Load replaces the roots without a round trip to the device.
        /// </summary>
        public void Load(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            LList<DeviceRightsObject> topLevelObjects = new LList<DeviceRightsObject>();
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement && node.Name == "Object")
                {
                    DeviceRightsObject rightsObject = new DeviceRightsObject(null, (XmlElement)node);
                    topLevelObjects.Add(rightsObject);
                }
            }
            _topLevelObjects = topLevelObjects.ToArray();
        }

        public void Save(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.WriteStartElement("DeviceRightsManagement");
            foreach (IDeviceRightsObject topLevelObject in _topLevelObjects)
            {
                // Each root is cast, so roots must be DeviceRightsObject instances, as Load and
                // Upload create them.
                DeviceRightsObject rightsObject = (DeviceRightsObject)topLevelObject;
                rightsObject.Save(writer);
            }
            writer.WriteEndElement();
        }
        #endregion

        #region IDeviceRightsManagement Members


        public IOnlineDevice OnlineDevice
        {
            get { return _onlineDevice; }
        }
        #endregion
    }
}
