/*
 * Holds the editing state of one IO-Link connector: the parsed IODD, the variable instances, the
 * generic parameters and access to the connector's host parameters and the device repository
 * files. getInstance is the usual entry point. It builds IODDTools from the device's repository
 * files, creates the variable list, constructs the environment and calls Load, which restores
 * stored raw values from connector parameters. Save writes those values back under the same
 * parameter IDs. ParameterError and ServiceHandler are created on first access and then reused.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

using PELTELOR.ElreVia.DeviceEditorIOLink.Services;
using PELTELOR.ElreVia.DeviceEditorIOLink.Messages;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    public class IOLinkEditorEnvironment
    {
        public IODDTools IODDTools;
        public VariableInstanceList VariableInstances;
        /// <summary>
        /// Load fills this list only when the IODD describes a generic device.
        /// </summary>
        public List<GenericParameter> GenericParameters = new List<GenericParameter>();
        
        public IConnectorEditorFrame ConnectorEditorFrame;
        public int ConnectorId;

        private ParameterErrorHandler parameterError;
        private IOLinkServiceHandler serviceHandler;

        public ParameterErrorHandler ParameterError
        {
            get
            {
                if (this.parameterError == null)
                {
                    // This uses whatever IODDTools holds at the first access, and that handler is
                    // kept from then on.
                    this.parameterError = new ParameterErrorHandler(this.IODDTools);
                }
                return this.parameterError;
            }
        }

        public IOLinkServiceHandler ServiceHandler
        {
            get
            {
                if (this.serviceHandler == null)
                {
                    // The slot number is computed once, at creation. If the device object later
                    // moves among its siblings, this handler keeps the old slot.
                    this.serviceHandler = new IOLinkServiceHandler(this.ConnectorEditorFrame, ConnectorId, this.GetSlotNumber(), this.ParameterError);
                }
                return this.serviceHandler;
            }
        }

        /// <summary>
        /// Returns null when the IODD could not be read. Otherwise it returns an environment on
        /// which Load has already run. Exceptions thrown while parsing the IODD are not caught
        /// here.
        /// </summary>
        public static IOLinkEditorEnvironment getInstance(IConnectorEditorFrame connectorEditorFrame, int connectorId)
        {
            IODDTools ioddTools = createIODDFile(connectorEditorFrame, connectorId);
            if (ioddTools == null || ioddTools.IODD == null)
            {
                return null;
            }
            VariableInstanceList variableInstances = new VariableInstanceList(ioddTools);
            IOLinkEditorEnvironment editorEnvironment = new IOLinkEditorEnvironment(ioddTools, variableInstances, connectorEditorFrame, connectorId);
            editorEnvironment.Load();
            return editorEnvironment;
        }
        
        public IOLinkEditorEnvironment(IODDTools ioddTools, VariableInstanceList variableInstances, IConnectorEditorFrame connectorEditorFrame, int connectorId)
        {
            this.IODDTools = ioddTools;
            this.VariableInstances = variableInstances;
            this.ConnectorEditorFrame = connectorEditorFrame;
            this.ConnectorId = connectorId;
        }
        
        public string GetParameterValue(long parameterID)
        {
            IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            IParameter parameter = connector.HostParameterSet.GetParameter(parameterID);
            // A missing parameter gives null rather than an exception. Reads fetch the connector
            // with false and writes with true.
            if (parameter == null)
            {
                return null;
            }
            return parameter.Value;
        }
        
        public void SetParameterValue(long parameterID, String value)
        {
            IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
            IParameter parameter = connector.HostParameterSet.GetParameter(parameterID);
            // If the connector has no such parameter, the value is dropped without any message.
            if (parameter != null)
            {
                parameter.Value = value;
            }
        }
        
        public Image GetImageFromRepos(string identifier)
        {
            Stream stream = GetFileStreamFromRepos(identifier);
            if (stream == null)
            {
                return null;
            }
            Image image;
            // The image is copied into a new Bitmap because an Image made by FromStream needs its
            // stream open for its whole life. The copy stays valid after the stream is closed
            // below.
            using (Image source = Image.FromStream(stream))
            {
                image = new Bitmap(source);
            }
            stream.Close();
            return image;
        }
        
        /// <summary>
        /// Returns null and posts an error when there is no frame, no device object or no file
        /// under the identifier. A stream that is returned belongs to the caller, who must close
        /// it.
        /// </summary>
        public Stream GetFileStreamFromRepos(string identifier)
        {
            if (this.ConnectorEditorFrame == null)
            {
                return null;
            }
            IDeviceObject deviceObject = this.ConnectorEditorFrame.GetAssociatedDeviceObject(false);
            if (deviceObject == null || deviceObject.DeviceInfo == null)
            {
                IOLinkMessage.PostMessage(Severity.Error, Strings.NoAccessToDeviceObject);
                return null;
            }
            IRepositoryFileReference repoFile = deviceObject.DeviceInfo.AdditionalFiles[identifier];
            // A null from the indexer is treated as a missing file.
            if (repoFile == null)
            {
                IOLinkMessage.PostMessage(Severity.Error, Strings.FileFromReposIsMissing + identifier);
                return null;
            }
            return repoFile.OpenFileStream();
        }

        /// <summary>
        /// The slot is the position of this device object among the ordered children of its parent.
        /// It is -1 when the parent cannot be read or is not a device object with ordered children.
        /// </summary>
        public int GetSlotNumber()
        {
            IMetaObject metaObject = this.ConnectorEditorFrame.GetConnector(ConnectorId, false).GetDeviceObject().MetaObject;
            IMetaObject metaObject2 = SystemInstances.ObjectMgr.GetObjectToRead(metaObject.ProjectHandle, metaObject.ParentObjectGuid);
            if (metaObject2 != null && metaObject2.Object is IDeviceObject && metaObject2.Object is IOrderedSubObjects)
            {
                return ((IOrderedSubObjects)metaObject2.Object).GetChildIndex(metaObject.ObjectGuid);
            }
            return -1;
        }
        
        /// <summary>
        /// Loads the main file stored under "IODDFile" first. Then it adds every additional file
        /// whose key starts with "IODDLanguageFile". Each stream is closed in a finally block, so
        /// an exception thrown while parsing still releases it before it reaches the caller.
        /// </summary>
        private static IODDTools createIODDFile(IConnectorEditorFrame connectorEditorFrame, int connectorId)
        {
            IConnector connector = connectorEditorFrame.GetConnector(connectorId, false);
            IODDTools ioddTools = new IODDTools(connector.ModuleType);
            
            IRepositoryFileReference repoFile;
            Stream stream;

            IDeviceObject deviceObject = connectorEditorFrame.GetAssociatedDeviceObject(false);
            if (deviceObject == null || deviceObject.DeviceInfo == null)
            {
                IOLinkMessage.PostMessage(Severity.Error, Strings.NoAccessToDeviceObject);
                return null;
            }
            
            repoFile = deviceObject.DeviceInfo.AdditionalFiles["IODDFile"];
            if (repoFile == null)
            {
                IOLinkMessage.PostMessage(Severity.Error, Strings.CannotReadIODDFile);
                return null;
            }
            stream = repoFile.OpenFileStream();
            try
            {
                ioddTools.LoadIODD(stream);
            }
            finally
            {
                stream.Close();
            }

            foreach (string identifier in ((IRepositoryFileReferenceCollection2)deviceObject.DeviceInfo.AdditionalFiles).FileRefKeys)
            {
                if (identifier.StartsWith("IODDLanguageFile"))
                {
                    repoFile = deviceObject.DeviceInfo.AdditionalFiles[identifier];
                    if (repoFile == null)
                    {
                        IOLinkMessage.PostMessage(Severity.Error, Strings.CannotReadLanguageFile);
                        // One unreadable language file makes the whole method return null, even
                        // though the main IODD has already loaded.
                        return null;
                    }
                    stream = repoFile.OpenFileStream();
                    try
                    {
                        ioddTools.AddAdditionalLanguageFile(stream);
                    }
                    finally
                    {
                        stream.Close();
                    }
                }
            }

            return ioddTools;
        }
        
        /// <summary>
        /// Stores the value of each initialized variable instance in its parameter (the one Load
        /// restores from: index*256+subindex above VARIABLESTORAGE_MIN_ID) as "[b0,b1,...]", adding
        /// the parameter where the connector has none yet.
        /// </summary>
        public void Save()
        {
            try
            {
                IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                IParameterSet parameterSet = connector.HostParameterSet;
                foreach (VariableInstance variableInstance in VariableInstances)
                {
                    // Instances that were never initialized are skipped, so any parameter already
                    // stored for them keeps its old value.
                    if (!variableInstance.Initialized)
                        continue;
                    // For example, index 64 and subindex 2 give 64*256+2 = 16386 plus the base ID.
                    // Each index/subindex pair maps to its own ID as long as the subindex is below
                    // 256.
                    long parameterID = variableInstance.Index * 256 + variableInstance.Subindex + Constants.VARIABLESTORAGE_MIN_ID;
                    IParameter parameter = parameterSet.GetParameter(parameterID);
                    if (parameter == null)
                        parameter = parameterSet.AddParameter(parameterID, variableInstance.Id, AccessRight.None, AccessRight.None, ChannelType.None, "std:STRING");
                    // Raw bytes 1, 2 and 255 are stored as "[1,2,255]", the form that Load splits
                    // apart again.
                    parameter.Value = "[" + string.Join(",", variableInstance.GetRawValue()) + "]";
                }
            }
            catch
            {
                // The first exception stops the loop. Instances handled before it stay written,
                // and the rest are not saved.
                IOLinkMessage.PostMessage(Severity.Error, Strings.DeviceSaveError);
            }
        }

        /// <summary>
        /// Runs in two steps. For a generic device it first rebuilds one GenericParameter from each
        /// "GenericParameterDescription" parameter and adds its variable instance to the list. Then
        /// it restores the stored raw value of every instance, the new ones included, from the ID
        /// used by Save.
        /// </summary>
        public void Load()
        {
            try
            {
                IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
                IParameterSet parameterSet = connector.HostParameterSet;

                if (IODDTools.IsGenericDevice)
                {
                    foreach (IParameter parameter in parameterSet)
                    {
                        if (parameter.VisibleName == "GenericParameterDescription")
                        {
                            // The text sub-elements have their first and last characters cut off.
                            // A value shorter than two characters makes Substring throw, and that
                            // ends the load in the catch below.
                            string varName = parameter.SubElements["VarName"].Value.Substring(1, parameter.SubElements["VarName"].Value.Length - 2);
                            ushort index = ushort.Parse(parameter.SubElements["Index"].Value);
                            byte subindex = byte.Parse(parameter.SubElements["Subindex"].Value);
                            string accessRights = parameter.SubElements["AccessRights"].Value.Substring(1, parameter.SubElements["AccessRights"].Value.Length - 2);
                            string datatype = parameter.SubElements["Datatype"].Value.Substring(1, parameter.SubElements["Datatype"].Value.Length - 2);
                            ushort bitLength = ushort.Parse(parameter.SubElements["BitLength"].Value);
                            byte fixedLength = byte.Parse(parameter.SubElements["FixedLength"].Value);
                            string encoding = parameter.SubElements["Encoding"].Value.Substring(1, parameter.SubElements["Encoding"].Value.Length - 2);
                            
                            GenericParameter genericParameter = new GenericParameter(this.IODDTools, varName, index, subindex, accessRights, datatype, bitLength, fixedLength, encoding);
                            this.GenericParameters.Add(genericParameter);
                            VariableInstances.Add(genericParameter.variableInstance);
                        }
                    }
                }

                foreach (VariableInstance variableInstance in VariableInstances)
                {
                    // This is the same ID formula as in Save, so the saved values come back to the
                    // same instances.
                    long parameterID = variableInstance.Index * 256 + variableInstance.Subindex + Constants.VARIABLESTORAGE_MIN_ID;
                    IParameter parameter = parameterSet.GetParameter(parameterID);
                    if (parameter != null)
                    {
                        // "[1,2,255]" splits into "1", "2" and "255", and "[]" gives an empty
                        // array. byte.Parse throws on text that is not a number or on values above
                        // 255.
                        string[] bytes = parameter.Value.Split(new string[] { "[" , "," , "]" }, StringSplitOptions.RemoveEmptyEntries);
                        byte[] rawValue = new byte[bytes.Length];
                        for (int i = 0; i < bytes.Length; i++)
                        {
                            rawValue[i] = byte.Parse(bytes[i]);
                        }
                        variableInstance.SetRawValue(rawValue);
                    }
                }
            }
            catch
            {
                // An exception leaves the work done so far in place: generic parameters already
                // added and raw values already set stay.
                IOLinkMessage.PostMessage(Severity.Error, Strings.DeviceLoadError);
            }
            _ = this.VariableInstances.VariableValueHasChanged;
        }
    }
}
