/*
 * Checks the EtherNet/IP settings of the primary project and turns any problems into error-list
 * messages plus a combined text for the language model. CheckData drives the run. It resets the
 * shared error list, the message category and the accumulated text, then finds every visible
 * device object of type 100. For each one it calls CheckErrors, which fills _liGenericErrors from
 * the type 101 devices directly beneath it, and then ShowErrors, which turns those entries into
 * messages. GetErrors returns the text gathered along the way.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
    /// <summary>
    /// Checks all ENIP Settings. If there are errors detected, they will be shown in the error list.
    /// </summary>
    public class CheckENIPSettings
    {
        /// <summary>
        /// Stores occurred errors: each entry holds the Guid of the device and an array of strings
        /// with the variables for the LanguageModel.
        /// </summary>
        private System.Collections.Generic.List<ENIPErrors> _liGenericErrors = new System.Collections.Generic.List<ENIPErrors>();

        /// <summary>
        /// Stores all errors for the language model.
        /// </summary>
        private string _stError = String.Empty;

        /// <summary>
        /// The Constructor.
        /// </summary>
        public CheckENIPSettings()
        {
        }

        /// <summary>
        /// Clear memory.
        /// </summary>
        public void Dispose()
        {
            // The list is set to null and never recreated, so the instance must not be used for
            // further checks after Dispose.
            _liGenericErrors.Clear();
            _liGenericErrors = null;
        }

        /// <summary>
        /// Check all EtherNet/IP scanner connections and show all errors in the error list.
        /// </summary>
        public void CheckData()
        {
            // The language model is updated by default.
            this.CheckData(false);
        }

        /// <summary>
        /// Check all EtherNet/IP scanner connections and show all errors in the error list.
        /// </summary>
        /// <param name="bNoLanguageModelUpdate">If <t>true</t>, no update of the language model will be performed.</param>
        public void CheckData(bool bNoLanguageModelUpdate)
        {
            // Any exception ends the run silently. Messages already added stay in the error list
            // and the language model is not updated.
            try
            {
                // All three stores are reset, so the messages and the text reflect only this run
                // and not an earlier one.
                _stError = String.Empty;
                _liGenericErrors.Clear();
                SystemInstances.MessageStorage.ClearMessages(ENIPMessageCategory.Instance);
                int iProjHandle;

                //get active project
                System.Guid guidApp = System.Guid.Empty;
                if (SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    iProjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    guidApp = SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication;
                }
                else
                {
                    // Without a primary project nothing is checked and the language model is left
                    // untouched. The messages were still cleared above.
                    return;
                }

                // A negative handle skips both the checks and the language-model update.
                if (iProjHandle >= 0)
                {
                    System.Guid[] objArray = SystemInstances.ObjectMgr.GetAllObjects(iProjHandle);
                    foreach (System.Guid guidObject in objArray)
                    {
                        // get metadata of object
                        IMetaObjectStub moStubObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjHandle, guidObject);
                        //check for global device object
                        if (typeof(IDeviceObject).IsAssignableFrom(moStubObject.ObjectType) && !typeof(IHiddenObject).IsAssignableFrom(moStubObject.ObjectType))
                        {
                            // This first filter works on the metadata stub, so objects of other
                            // types are never loaded for reading.
                            bool bIsScanner = EtherNetIPHelper.IsDeviceTypeOf(moStubObject, 100);

                            if (bIsScanner)
                            {
                                IMetaObject moStubObjectToRead = SystemInstances.ObjectMgr.GetObjectToRead(iProjHandle, guidObject);
                                if (moStubObjectToRead != null)
                                {
                                    IDeviceObject deviceScanner = moStubObjectToRead.Object as IDeviceObject;
                                    // The type is checked again on the loaded object, which must
                                    // also be type 100 before its children are examined.
                                    if (deviceScanner.DeviceIdentification.Type == 100)
                                    {
                                        IDeviceObject plcDevice = EtherNetIPHelper.GetPLCDevice(deviceScanner);
                                        System.Guid guidCorrespondingIO = EtherNetIPHelper.GetIoApplicationGuid(plcDevice);
                                        // Compares the project's active application with the IO
                                        // application of the scanner's PLC. Only when they match
                                        // does this scanner's text go into _stError.
                                        bool bIsCurrentlyActiveApplicationFine = guidApp == guidCorrespondingIO;

                                        // Clearing per scanner keeps ShowErrors from re-reporting
                                        // entries that belong to an earlier scanner.
                                        _liGenericErrors.Clear();
                                        CheckErrors(deviceScanner);
                                        ShowErrors(deviceScanner, bIsCurrentlyActiveApplicationFine);
                                    }
                                }
                            }
                        }
                    }
                    if (!bNoLanguageModelUpdate)
                    {
                        // Passes the text accumulated over all matching scanners. It is empty when
                        // no scanner produced errors or none matched the active application.
                        ENIPScannerNotification.Instance.UpdateLanguageModel(iProjHandle, guidApp, GetErrors());
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Check all errors of a scanner.
        /// </summary>
        public void CheckErrors(IDeviceObject scannerdevice)
        {
            // CheckErrors only appends to _liGenericErrors and never clears it, so a caller that
            // wants the entries of one scanner must clear the list first, as CheckData does.
            int iProjectHandle = scannerdevice.MetaObject.ProjectHandle;
            if (iProjectHandle >= 0)
            {
                IEditor[] editor = SystemInstances.Engine.EditorManager.GetEditors();
                System.Collections.IEnumerable liTree = scannerdevice.MetaObject.SubObjectGuids;

                foreach (System.Guid guidTreeItem in liTree)
                {
                    IMetaObject moChild = null;
                    moChild = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, guidTreeItem);

                    // Only direct sub-objects that are device objects are examined. Other children
                    // of the scanner are skipped.
                    if (typeof(IDeviceObject).IsAssignableFrom(moChild.Object.GetType()))
                    {
                        bool bIsEditorOpen = false;
                        IDeviceEditorFrame ideedit = null;
                        IDeviceObject idevadapter = null;

                        // Looks for an open editor on this child, because its unsaved state may
                        // differ from the stored object.
                        foreach (IEditor edit in editor)
                        {
                            if (edit.ObjectGuid == guidTreeItem)
                            {
                                ideedit = edit as IDeviceEditorFrame;
                                // If the object's editor is not a device editor frame, the loop
                                // stops and the stored object is used, just as when no editor is
                                // open.
                                if (ideedit == null)
                                {
                                    break;
                                }
                                bIsEditorOpen = true;
                                break;
                            }
                        }

                        if (!bIsEditorOpen)
                        {
                            idevadapter = moChild.Object as IDeviceObject;
                        }
                        else
                        {
                            //MetaDescription of Editor can be changed without a save, therefore use GetDeviceObject(false)
                            idevadapter = ideedit.GetDeviceObject(false);
                        }

                        // Only children of type 101 are checked. Others are ignored even though
                        // they sit under the scanner.
                        if (idevadapter.DeviceIdentification.Type == 101)
                        {
                            foreach (IConnector10 childConnector in idevadapter.Connectors)
                            {
                                // Connectors that the helper reports as unused are not checked at
                                // all.
                                if (EtherNetIPHelper.CheckChildConnectorUsed(childConnector))
                                {
                                    uint numberOfModuleConnections = 0;

                                    // If the count parameter is missing or its value does not
                                    // parse, the count stays 0. The loop below then checks neither
                                    // RPI nor IP for this connector.
                                    if (childConnector.HostParameterSet.Contains(268435456L))
                                    {
                                        string strnumberOfModuleConnections = ((IDataElement)childConnector.HostParameterSet.GetParameter(268435456L)).Value;
                                        UInt32.TryParse(strnumberOfModuleConnections, out numberOfModuleConnections);
                                    }

                                    for (int i = 0; i < (int)numberOfModuleConnections; i++)
                                    {
                                        // The RPI parameters follow the count parameter in
                                        // sequence. With a count of 3, parameters 268435457,
                                        // 268435458 and 268435459 are checked.
                                        long overallRPIParameterNumber = 268435457L + (long)i;
                                        //check RPI
                                        uint unRPIToCheck = EtherNetIPHelper.GetRPI(childConnector, overallRPIParameterNumber);
                                        // The message values are divided by 1000 using integer
                                        // division. An RPI of 20500 is therefore shown as 20.
                                        if (!Helper.CheckRPI(unRPIToCheck, (IDeviceObject2)scannerdevice))
                                        {
                                            _liGenericErrors.Add(new ENIPErrors(ENIPErrors.ENIPErrorType.Error1, guidTreeItem, new string[] { (EtherNetIPHelper.GetRPI(childConnector, overallRPIParameterNumber) / 1000).ToString(), (CIPHelper.GetBusTaskCycleTime((IDeviceObject2)scannerdevice) / 1000).ToString() }));
                                        }

                                        //check duplicates of IP addresses configured
                                        if (i == 0 && !Helper.CheckDuplicateIP(childConnector, EtherNetIPHelper.GetAssignedScanner(idevadapter)))
                                        {
                                            // Because of the i == 0 condition, the IP check runs
                                            // once per connector, however many module connections
                                            // it has.
                                            _liGenericErrors.Add(new ENIPErrors(ENIPErrors.ENIPErrorType.Error2, guidTreeItem, new string[] { EtherNetIPHelper.GetIP(childConnector) }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the errors in the error list.
        /// </summary>
        private void ShowErrors(IDeviceObject masterdevice, bool bCreateLanguageModel)
        {
            // stErr collects the language-model text of this scanner only, before it is added to
            // the running total.
            string stErr = String.Empty;

            if (_liGenericErrors.Count > 0)
            {
                // The error list is cleared before each scanner is checked, so each call here
                // walks only this scanner's entries.
                System.Collections.Generic.List<ENIPErrors>.Enumerator enumErrors = _liGenericErrors.GetEnumerator();
                while (enumErrors.MoveNext())
                {
                    // If building or storing one message fails, only that entry is skipped, and
                    // its text is not added to stErr.
                    try
                    {
                        ENIPMessage Msg = new ENIPMessage(enumErrors.Current);
                        SystemInstances.MessageStorage.AddMessage(ENIPMessageCategory.Instance, Msg);
                        stErr += enumErrors.Current.LanguageModel;
                    }
                    catch
                    {
                    }
                }
            }

            // Messages reach the error list either way. The flag only decides whether this
            // scanner's text counts toward GetErrors.
            if (bCreateLanguageModel)
            {
                _stError += stErr;
            }
        }

        /// <summary>
        /// Returns the string containing all errors.
        /// </summary>
        public string GetErrors()
        {
            // The text accumulates across the scanners of one run and is reset at the start of
            // each CheckData.
            return _stError;
        }
    }
}
