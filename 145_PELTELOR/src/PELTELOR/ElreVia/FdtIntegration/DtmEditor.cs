using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public class DtmEditor : IConnectorEditor, IBaseDeviceEditor, IDisposable, ICustomBaseDeviceEditor
    {
        #region --- attributes ---

        // ConnectorEditorFrame, given by Initialize().
        private IConnectorEditorFrame _connectorEditorFrame;

        // parameters
        private int _nConnectorId;

        // editor pages
        private DtmMainEditorPage _dtmMainEditorPage;
        private IEditorPage[] _editorPages;

        // FDT Integration class instance
        private FdtIntegration _fdt;
        private int _nBusType;

        // state flags
        private bool _bReadOnly = false;

        // instance id pool
        private static int instanceCounter = 0;
        private int _aInstanceNr;

        // indicator, if the default dtm was opened with the editor
        private bool _bOpenedDefaultDtmFuncWithEditor = false;

        #endregion

        /// <summary>
        /// Constructor, accepting a bustype.
        /// </summary>
        /// <param name="nBusType">The connector modul type number <code>int nBusType</code>.</param>
        public DtmEditor(Int32 nBusType)
        {
            // Each editor takes the next number from a static counter shared by all instances.
            _aInstanceNr = instanceCounter;
            instanceCounter++;
            _nBusType = nBusType;    
            _fdt = FdtHelper.GetFdtIntegration();
            // Dispose removes this handler. Without that, the FdtIntegration object keeps a
            // reference to this editor and keeps calling it.
            _fdt.AddingNewDtmFunction += new AddingDtmFunctionEventHandler(OnAddingDtmFunction);
        }

        /// <summary>
        /// Dtor, releases what needs to be released.
        /// </summary>
        public void Dispose()
        {
            // unregister for new dtm function events
            _fdt.AddingNewDtmFunction -= OnAddingDtmFunction;
        }

        #region --- IConnectorEditor Members ---

        #region --- IConnectorEditor::ConnectorEditorFrame accessors ---

        /// <summary>
        /// Returns/sets the ConnectorEditorFrame control.
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _connectorEditorFrame; }
            set
            {
                // A null value is ignored, so a frame that has been set can never be cleared.
                if (value == null)
                    return;

                _connectorEditorFrame = value;
            }
        }        

        #endregion

        #region --- IConnectorEditor::ConnectorId accessors ---

        /// <summary>
        /// Returns/sets the ConnectorId.
        /// </summary>
        public int ConnectorId
        {
            get
            {
                return _nConnectorId;
            }
            set
            {
                _nConnectorId = value;
            }
        }

        #endregion

        #region --- IConnectorEditor::GetParameterFilter ---

        /// <summary>
        /// Returns the device parameter filter.
        /// </summary>
        /// <returns></returns>
        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }

        #endregion

        #endregion

        #region --- IDeviceEditor Members ---
        
        #region --- IDeviceEditor::HideGenericEditor ---

        /// <summary>
        /// Specifies whether the generic parameter page is to be shown.
        /// </summary>
        public bool HideGenericEditor
        {
            get { return true; }
        }

        #endregion

        #region --- IDeviceEditor::Pages ---

        /// <summary>
        /// Returns a array of editor pages.
        /// </summary>
        public IEditorPage[] Pages
        {
            get { return _editorPages; }
        }

        #endregion       
        
        #region --- IDeviceEditor::Reload ---

        /// <summary>
        /// Reloads the editor by recreating the contents.
        /// </summary>
        public void Reload()
        {
            // The editor becomes read-only when the DTM instance lock is not obtained. The frame
            // must be set before this runs, because it is cast to IEditorView here.
            _bReadOnly = !DtmInstanceController.LockDtmInstance((ConnectorEditorFrame as IEditorView).Editor.ObjectGuid, false, true, false, false, false);
            _dtmMainEditorPage = new DtmMainEditorPage(_bReadOnly);            
            _dtmMainEditorPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _dtmMainEditorPage.ConnectorId = ConnectorId;
            _dtmMainEditorPage.BusType = _nBusType;

            // The main page is reloaded before RefreshPages so that the rebuilt list contains the
            // new page.
            _dtmMainEditorPage.Reload();

            RefreshPages();
        }

        #endregion

        #region --- IDeviceEditor::Save ---

        /// <summary>
        /// Tells the editor to save the content, using the main editor page.
        /// </summary>                
        public void Save(bool bCommit)
        {
            // Reload must have run first, otherwise there is no main page to save.
            _dtmMainEditorPage.Save(bCommit);            
        }

        #endregion

        #endregion

        #region --- ICustomBaseDeviceEditor Members ---

        #region ---- IEditorTab members ----

        internal void RefreshPages()
        {
            // -1 means no default function was opened in this refresh, so no ID is skipped in the
            // storage loop.
            int nDefaultFuncID = -1;
            List<IEditorPage> listEditorPages = new List<IEditorPage>();
            DtmFunctionStorage dtmFuncStorage = _fdt.DtmFunctionStorage;
            List<OEMFDTContainer.Runtime.Xml.DTMFunctionElement> dtmFuncList = dtmFuncStorage.GetFunctionList((ConnectorEditorFrame as IEditorView).Editor.ObjectGuid.ToString());

            // create a new list
            if (_dtmMainEditorPage != null) listEditorPages.Add(_dtmMainEditorPage);

            // A read-only editor shows only the main page, with no DTM function pages.
            if (_bReadOnly == true)
            {
                _editorPages = listEditorPages.ToArray();
                return;
            }


            // check for the available memory if the dtm instance count is restricted
            if ((FdtOptionHelper.RestrictDtmInstanceCount == true) && (DtmInstanceController.CheckMinimumFreeMemory() == false))
            {
                // When memory is short, only an error is logged. No function pages are added, but
                // the main page stays.
                string strMessage = String.Format(Strings.ErrorExecutingDtmFunction_NotEnoughMemory, Strings.CommandCheckDtmInstances_Name);
                FdtHelper.LogFdtMessage(OEMFDTContainer.Runtime.LogEventTypeEnum.LogError, ToString(), strMessage);
            }
            else
            {
                // check for a different default dtm than the default dtm for the "dtm-configure" function
                if (_fdt.OpenDefaultDtmFuncWithEditor == true && _bOpenedDefaultDtmFuncWithEditor == false)
                {
                    OEMFDTContainer.Runtime.Xml.DTMFunctionElement defaultFunc = _fdt.GetDtmDefaultFunction((ConnectorEditorFrame as IEditorView).Editor.ProjectHandle, (ConnectorEditorFrame as IEditorView).Editor.ObjectGuid);
                    // The flag is set even if no page comes back, so the default function is
                    // opened at most once per editor.
                    if (defaultFunc != null)
                    {
                        // remember that the default function was opened
                        _bOpenedDefaultDtmFuncWithEditor = true;

                        // create editor page
                        DtmEditorPage dtmEditorPage = AddDtmFunctionPageWithChecks(defaultFunc);
                    
                        // add editor page to the list
                        if (dtmEditorPage != null) listEditorPages.Add(dtmEditorPage);

                        // remember default dtm id to avoid it to open twice
                        nDefaultFuncID = defaultFunc.FunctionID;
                    }
                }

                // add a editor page for each function in the function storage
                if (dtmFuncList != null)
                {
                    for (int i = 0; i < dtmFuncList.Count; i++)
                    {
                        // The default function was already added in this refresh and must not
                        // appear twice.
                        if (dtmFuncList[i].FunctionID != nDefaultFuncID)
                        {
                            DtmEditorPage dtmEditorPage = AddDtmFunctionPageWithChecks(dtmFuncList[i]);

                            // add editor page to the list
                            if (dtmEditorPage != null) listEditorPages.Add(dtmEditorPage);
                        }
                    }
                }
            }

            // The array is replaced only at the end. AddDtmFunctionPageWithChecks reads the
            // previous array during the loop, so pages that are already open are reused rather
            // than rebuilt.
            _editorPages = listEditorPages.ToArray();
        }

        private void OnAddingDtmFunction(object sender, DtmFunctionEventArgs e)
        {
            // Every subscribed DtmEditor receives this event. Only the one whose frame holds the
            // event's editor acts on it.
            if (e.Editor.Equals((ConnectorEditorFrame as IEditorView).Editor) == true)
            {
                // A read-only editor tries the lock again when a function is requested, then
                // reloads the main page with the new state.
                if (_bReadOnly == true)
                {
                    _bReadOnly = !DtmInstanceController.LockDtmInstance((ConnectorEditorFrame as IEditorView).Editor.ObjectGuid, false, true, false, false, false);
                    _dtmMainEditorPage.ReadOnly = _bReadOnly;
                    _dtmMainEditorPage.Reload();
                }

                IEditorTabManager editorTabManager = e.Editor as IEditorTabManager;
                if (editorTabManager != null)
                {
                    OEMFDTContainer.Runtime.Xml.DTMFunctionElement dtmFunction = null;

                    OEMFDTContainer.Runtime.Xml.DTMFunctionXml dtmFunctionXml = _fdt.GetDtmFunctionXml(e.Editor.ProjectHandle, e.Editor.ObjectGuid);
                    // Ordinary functions are searched first and standard functions second. The
                    // first ID match wins.
                    foreach (OEMFDTContainer.Runtime.Xml.DTMFunction _dtmFunction in dtmFunctionXml.Functions)
                    {
                        if (_dtmFunction.FunctionID == e.FunctionId)
                        {
                            dtmFunction = _dtmFunction;
                            break;
                        }
                    }

                    if (dtmFunction == null)
                    {
                        foreach (OEMFDTContainer.Runtime.Xml.DTMStandardFunction dtmStandardFunction in dtmFunctionXml.StandardFunctions)
                        {
                            if (dtmStandardFunction.FunctionID == e.FunctionId)
                            {
                                dtmFunction = dtmStandardFunction;
                                break;
                            }
                        }
                    }

                    if (dtmFunction != null)
                    {
                        // A tab is added only when storage reports the function as new.
                        // RefreshPages runs first so the page exists before its tab.
                        if (_fdt.DtmFunctionStorage.AddFunctionToStorage(dtmFunction, e.Editor.ObjectGuid.ToString()) == true)
                        {
                            RefreshPages();

                            // The label is preferred and the name is used when the label is empty.
                            // This is the same rule that sets PageName, so tab and page line up.
                            if (dtmFunction.Label != string.Empty)
                                editorTabManager.AddEditorTab(this, dtmFunction.Label);
                            else
                                editorTabManager.AddEditorTab(this, dtmFunction.Name);
                        }

                        // The tab is selected in either case, so asking for a function that is
                        // already open just switches to its tab.
                        if (dtmFunction.Label != string.Empty)
                            editorTabManager.SelectEditorTab(dtmFunction.Label);
                        else
                            editorTabManager.SelectEditorTab(dtmFunction.Name);
                    }
                }
            }
        }

        private DtmEditorPage AddDtmFunctionPageWithoutChecks(OEMFDTContainer.Runtime.Xml.DTMFunctionElement dtmFunction)
        {
            if (dtmFunction != null)
            {
                if (dtmFunction.Label != string.Empty)
                    return new DtmEditorPage(this, dtmFunction, dtmFunction.Label);
                else
                    return new DtmEditorPage(this, dtmFunction, dtmFunction.Name);
            }

            // A null function yields no page, and callers skip null results.
            return null;
        }

        private DtmEditorPage AddDtmFunctionPageWithChecks(OEMFDTContainer.Runtime.Xml.DTMFunctionElement dtmFunction)
        {
            // Check if the page is already opened.
            // This can happen when the default dtm is configured to open with the editor and
            // someone tries to open it manually. Or when the user opens a memory depending dtm (for instance a freeware dtm)
            // more than once in one and the same editor (project). We have to avoid that.
            if (_editorPages != null)
            {
                foreach (IEditorPage editorPage in _editorPages)
                {
                    // Matching uses the label when one is set, and the name is compared as well.
                    // An existing page is returned instead of a new one.
                    if ((dtmFunction.Label != string.Empty && editorPage.PageName == dtmFunction.Label) || (editorPage.PageName == dtmFunction.Name))
                    {
                        return editorPage as DtmEditorPage;
                    }
                }
            }

            return AddDtmFunctionPageWithoutChecks(dtmFunction);
        }

        #endregion

        #endregion

        public bool SkipReload
        {
            get { return true; }
        }
    }
}
