/*
 * Editor page for one EtherCAT slave connector, shown as a WinForms user control inside a
 * connector editor frame. Reload copies the slave's and the master's host parameters into the
 * controls; most change handlers write an edit straight back to a parameter, while the
 * distributed-clock, watchdog and revision settings are only marked with _bChange and written by
 * Save(true). The _bReloadActive flag makes nearly every handler return early while controls are
 * being filled from code. UpdateControlsSync0 and UpdateControlsSync1 derive sync cycle and shift
 * times from the master cycle time and factor strings such as "x 2" or "/ 4", and ShowDcComboBox
 * selects the distributed-clock preset from the device XML that matches the controls. Online
 * watches on two slave variables fill the read-only state and actual-address boxes, and the Paint
 * handler runs Reload when a parameter change or a master setting change is pending.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Ethercat
{
    [AssociatedOnlineHelpTopic("core_EtherCAT_Configuration_Editor.chm::/Slave.htm")]
    public partial class EthercatSlaveEditorPage : UserControl, IEditorPage, IEditorPageAppearance2
    {
        /// <summary>
        /// Host frame that hands out the connector through GetConnector(ConnectorId, bModify).
        /// Every write path in this class passes true and every read-only path passes false.
        /// Assigning a frame also subscribes _ehParameterChanged, so external parameter edits
        /// schedule a reload.
        /// </summary>
        private PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame _ParentFrame;

        /// <summary>
        /// Owning connector editor. It supplies XmlHelper (distributed-clock presets and station
        /// alias), GetConnectorMaster, IsOnline, OnlineState and GetHost. Several paths use it
        /// without a null check, so it must be set before Reload runs.
        /// </summary>
        private EthercatSlaveConnectorEditor _editor;
        /// <summary>
        /// Pending-reload flag. _ehParameterChanged sets it, and so does the Paint handler when
        /// master settings differ from what was loaded. The next Paint calls Reload and clears it.
        /// </summary>
        private bool _bReload;
        /// <summary>
        /// Dirty flag set by SetProjectChange. Save writes the distributed-clock, sync, watchdog
        /// and revision parameters only while this flag and bCommit are both true, and clears it
        /// before writing.
        /// </summary>
        private bool _bChange;
        private int _ConnectorId;
        /// <summary>
        /// One online watch per entry of _varname, at the same index. Slot 0 is never filled
        /// because every loop over watches starts at 1.
        /// </summary>
        private IOnlineVarRef[] _ovr;
        /// <summary>
        /// Copy of _varname.Length, which is 3, set by PrepareWatchParameter. It bounds the watch
        /// loops in PrepareWatchParameter and OnOvrChanged.
        /// </summary>
        private int _numVars;
        /// <summary>
        /// Position-based offset from ETCHelper.CalculateAutoAddress. In auto-config mode Reload
        /// derives both addresses from it: offset 2 gives ETC address 1003 (2 + 1001) and
        /// auto-increment address -2.
        /// </summary>
        private int _iSlaveOffset;
        /// <summary>
        /// Bit 0 of the master's ETC_AUTOCONFIG value as last read by Reload. The Paint handler
        /// compares the master's current bit against it to decide whether to reload.
        /// </summary>
        private bool _bAutoConfig;

        private bool bAutoconfig;
        /// <summary>
        /// Public accessor over bAutoconfig. That field is separate from _bAutoConfig, which is the
        /// one Reload and Paint use for the master's auto-config bit.
        /// </summary>
        public bool bExpertstate
        {
            get
            {
                return this.bAutoconfig;
            }
            set
            {
                this.bAutoconfig = value;
            }
        }

        /// <summary>
        /// Variable names appended to the slave instance prefix. Each index matches a slot in _ovr
        /// and a case in OnOvrChanged: 1 feeds the slave state box and 2 feeds the actual alias
        /// address box. Entry 0 only keeps the indices aligned.
        /// </summary>
        private string[] _varname = new string[] { "", "m_wSlaveStateAct", "m_uiActualAliasSlaveAddr" };
        /// <summary>
        /// True while Reload runs, and briefly inside ShowDcComboBox. Change handlers check it so
        /// that values assigned from code are neither written back to parameters nor counted as
        /// user changes.
        /// </summary>
        private bool _bReloadActive = false;
		
        /// <summary>
        /// Sync0 cycle time as text. Reload seeds it from ETC_DC_SYNC0CYCLETIME, and
        /// UpdateControlsSync0 recomputes it from the factor. UpdateControlsSync1 multiplies it for
        /// "x" factors, and the Sync1 validation uses it as the divisor.
        /// </summary>
        private string sSync0CylceTime = "";
        /// <summary>
        /// Sync0 factor such as "x 2" or "/ 4", held without the single quotes used in the stored
        /// STRING parameter. An empty string means the cycle time is user-defined rather than
        /// derived from the master cycle.
        /// </summary>
        private string sSync0CycleFactor = "";
        /// <summary>
        /// Sync1 cycle time as text, kept the same way as the Sync0 value but computed by
        /// UpdateControlsSync1 and validated by _tbCycleTimeSync1_TextChanged.
        /// </summary>
        private string sSync1CylceTime = "";
        /// <summary>
        /// Sync1 factor in the same "x n" / "/ n" form. Empty selects the user-defined radio button
        /// in UpdateControlsSync1.
        /// </summary>
        private string sSync1CycleFactor = "";
        /// <summary>
        /// Sync0 shift factor. When it is set, the shift time is computed from the Sync0 cycle time
        /// and its control is disabled. When it is empty, the shift time is typed in directly and
        /// Save removes the stored shift-factor parameter.
        /// </summary>
        private string sSync0ShiftFactor = "";
        /// <summary>
        /// Sync1 shift factor, handled the same way against the Sync1 cycle time and the
        /// ETC_DC_SYNC1SHIFTFACTOR parameter.
        /// </summary>
        private string sSync1ShiftFactor = "";
        /// <summary>
        /// Distributed-clock presets from the device XML, in file order. ShowDcComboBox adds their
        /// descriptions in the same order, so a combo index and a list index refer to the same
        /// preset.
        /// </summary>
        private List<DistributedClockItem> _dcsettings = new List<DistributedClockItem>();
        /// <summary>
        /// Index into _dcsettings that is persisted as ETC_DC_SETTING. It stays -1 until a preset
        /// is chosen or loaded, and Save stores -1 as "-1".
        /// </summary>
        private int _iSelectedDCSetting = -1;
        /// <summary>
        /// Re-entrancy guard for UpdateControlsSync0 and UpdateControlsSync1. Their radio button
        /// and text assignments fire handlers that call back into them; a nested call sees the flag
        /// and returns at once.
        /// </summary>
        private bool _bUpdateRecursive = false;
        /// <summary>
        /// Online service used by the EEPROM write button. It is closed again in ServiceFinished or
        /// when sending fails.
        /// </summary>
        private ETCServices _service = new ETCServices();

        /// <summary>
        /// Only builds the controls. Reload dereferences the frame, ConnectorId and the editor, so
        /// those must be assigned before it is called.
        /// </summary>
        public EthercatSlaveEditorPage()
        {
            InitializeComponent();
        }

        #region Implementation of IEditorPage


        /// <summary>
        /// The page renders itself, so the editor frame embeds this control directly.
        /// </summary>
        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }
        #endregion

        

        #region Implementation of IEditorPageAppearance as needed

        /// <summary>
        /// No icon is supplied for the page tab.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get { return null;}
        }

        /// <summary>
        /// Localised tab title.
        /// </summary>
        public string PageName
        {
            get { return Strings.EtherCATSlavePageName; }
        }
        #endregion

        #region Some additional properties as needed

        /// <summary>
        /// Internal setter through which the owning connector editor injects itself.
        /// </summary>
        internal EthercatSlaveConnectorEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        #endregion


        /// <summary>
        /// Builds the instance prefix for the watched variables and recreates the watches. It walks
        /// every connector's required libraries and their function block instances. The instance
        /// variable of a block whose name starts with "etcslave" (any case) becomes the prefix;
        /// otherwise the device name is used. A fresh _ovr array is allocated on every call.
        /// </summary>
        public void PrepareWatchParameter()
        {
            string stFBName = string.Empty;
            _numVars = _varname.Length;
            _ovr = new IOnlineVarRef[_numVars];
            IDeviceObject dev = this.ConnectorEditorFrame.GetAssociatedDeviceObject(false);
            if (dev != null)
            {
                foreach(IConnector2 conn in dev.Connectors)
                {
                    foreach (IRequiredLib lib in conn.DriverInfo.RequiredLibs)
                    {
                        foreach(IFbInstance fb in lib.FbInstances)
                        {
                            // Later matches overwrite earlier ones, so the last matching instance
                            // across all connectors wins. An instance variable "Slave1" gives the
                            // prefix "Slave1." and the watch "Slave1.m_wSlaveStateAct".
                            if (fb.FbName.ToLowerInvariant().StartsWith("etcslave"))
                                stFBName = fb.Instance.Variable + ".";
                        }
                    }
                }
                // Fallback when no matching block instance exists: the device object's own name
                // becomes the prefix.
                if (string.IsNullOrEmpty(stFBName))
                    stFBName = dev.MetaObject.Name + ".";
            }

            // The prefix stays empty only when no device object was found, and then no watches are
            // created.
            if (stFBName != string.Empty)
            {
                for (int i = 1; i < _numVars; i++)
                    CreateWatchParameter(stFBName, i);
            }
        }

        /// <summary>
        /// Creates the watch for one _varname index. It first resolves the IO application guid from
        /// the host device's driver info and does nothing when that guid is empty. An existing
        /// watch in the slot is detached and released first, so calling this again for the same
        /// index never leaves two subscriptions.
        /// </summary>
        private void CreateWatchParameter(string stFBName, int nIndex)
        {
            Guid guidApp = System.Guid.Empty;
            IMetaObject metaObject = _editor.GetHost();
            if (metaObject != null)
            {
                IDeviceObject2 devObj = metaObject.Object as IDeviceObject2;
                if (devObj != null)
                {
                    guidApp = ((IDriverInfo2)devObj.DriverInfo).IoApplication;
                }
            }

            if (guidApp != Guid.Empty)
            {
                if(_ovr[nIndex] != null)
                {
                    _ovr[nIndex].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);
                    _ovr[nIndex].Release();
                    _ovr[nIndex] = null;
                }
                IVarRef varRef = null;
                try
                {
                    // The variable is resolved only when the language model has a compile context
                    // for this application. Without one the slot stays null and the related text
                    // box is left untouched.
                    ICompileContext context = SystemInstances.LanguageModelMgr.GetCompileContext(guidApp);
                    if (context != null)
                    {
                        varRef = SystemInstances.LanguageModelMgr.GetVarReference(guidApp, stFBName + _varname[nIndex]);
                        _ovr[nIndex] = SystemInstances.OnlineMgr.CreateWatch(varRef);
                        _ovr[nIndex].Changed += new OnlineVarRefEventHandler(OnOvrChanged);
                        // Calls the handler once by hand so the text box shows the watch's current
                        // state at once instead of waiting for the first change.
                        OnOvrChanged(_ovr[nIndex]);
                    }
                }
                catch
                {
                    // Any failure while resolving or creating the watch leaves the slot null after
                    // detaching and releasing whatever was already created.
                    if (_ovr[nIndex] != null)
                    {
                        _ovr[nIndex].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);
                        _ovr[nIndex].Release();
                        _ovr[nIndex] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a change of any watch. It identifies the slot by reference comparison against
        /// _ovr, then switches on the index: slot 1 updates the slave state box and slot 2 the
        /// actual alias address box.
        /// </summary>
        private void OnOvrChanged(IOnlineVarRef varRef)
        {
            for (int i = 1; i < _numVars; i++)
            {

                if (varRef == _ovr[i])
                {
                    int iStateAct = 0;
                    ushort wAliasAdr;
                    switch (i)
                    {
                        case 1:
                            // Slavestatus 
                            if (varRef.State != VarRefState.Good)
                            {
                                // A watch that is not Good shows its state name in angle brackets
                                // instead of a value. The continue moves on to the next slot of
                                // the outer loop.
                                _tbSlaveState.Text = "< " + varRef.State.ToString() + " >";
                                continue;
                            }
                            
                            iStateAct = 0;
                            // The value is used only when its runtime type is exactly ushort. Any
                            // other type leaves iStateAct at 0, which falls into the default case
                            // and blanks the box.
                            if (varRef.Value.GetType() == typeof(ushort))
                            {
                               wAliasAdr = (ushort)varRef.Value;
                               iStateAct = wAliasAdr;
                            }
                            // Only the low four bits choose the text. For example 0x0012 masks to
                            // 2 (Preoperational) and 0x0014 to 4 (SafeOperational). Results 0, 5
                            // to 7 and 9 to 15 show an empty string.
                            iStateAct &= 0x0f;
                            switch (iStateAct)
                            {
                                case 1:
                                    _tbSlaveState.Text = Strings.OperationMode_Init;
                                    break;
                                case 2:
                                    _tbSlaveState.Text = Strings.OperationMode_Preoperational;
                                    break;
                                case 3:
                                    _tbSlaveState.Text = Strings.OperationMode_BootStrap;
                                    break;
                                case 4:
                                    _tbSlaveState.Text = Strings.OperationMode_SafeOperational;
                                    break;
                                case 8:
                                    _tbSlaveState.Text = Strings.OperationMode_Operational;
                                    break;
                                default:
                                    _tbSlaveState.Text = "";
                                    break;
                            }
                            break;
                        case 2:
                            // The alias address is shown only when the watch is Good; otherwise
                            // the previous text remains.
                            if (varRef.State == VarRefState.Good)
                                _tbActualAddress.Text = varRef.Value.ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed in OnHandleCreated. Every operating-state change rebuilds the prefix and all
        /// watches.
        /// </summary>
        private void OnOperatingChange(object sender, OnlineEventArgs e)
        {
            PrepareWatchParameter();
        }

        /// <summary>
        /// Clears the state text once the application reports state none. Events for applications
        /// the online manager no longer knows are ignored.
        /// </summary>
        private void OnApplicationStateChanged(object sender, OnlineEventArgs e)
        {
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(e.GuidObject);
            if (application == null)
                return;

            if (application.ApplicationState == ApplicationState.none)
                _tbSlaveState.Text = string.Empty;
        }

        /// <summary>
        /// Computes the slave's auto-address offset before creating the watches, because Reload
        /// later uses _iSlaveOffset for auto-config addresses. Reload calls this inside a try, so a
        /// failure here does not stop loading.
        /// </summary>
        private void SetupWatchParameters()
        {
            IMetaObject mo = ((IDeviceObject)ConnectorEditorFrame.GetAssociatedDeviceObject(false)).MetaObject;

            if (mo != null)
            {
                _iSlaveOffset = ETCHelper.CalculateAutoAddress(mo.ObjectGuid, mo.ProjectHandle);
                PrepareWatchParameter();
            }
        }

        /// <summary>
        /// Fills every control from the connector's parameters. It first fixes control ranges and
        /// watchdog defaults, then starts the watches and builds the factor lists. After that it
        /// reads the slave parameters, the master's cycle time and auto-config bit, the station
        /// alias, watchdog and revision parameters. Finally it refreshes the alias and expert areas
        /// and enables controls according to the online state.
        /// </summary>
        public void Reload()
        {
            // Set before any control value is assigned, so the Value and Text changes below do not
            // fire write-back handlers.
            _bReloadActive = true;
            // Auto-increment addresses only range from -65535 to 0; Reload converts the stored
            // unsigned text back into this negative range.
            _numAutoIncAdr.Minimum = -65535;
            _numAutoIncAdr.Maximum = 0;
            _numETCAdr.Minimum = 1;
            _numETCAdr.Maximum = 65535;

            _numCycleTimeSync0.Minimum = 0;
            // The maximum is the full uint range, matching the unsigned cast in
            // _tbCycleTimeSync0_TextChanged.
            _numCycleTimeSync0.Maximum = 0xffffffff;
            _numCycleTimeSync1.Minimum = 0;
            _numCycleTimeSync1.Maximum = 0xffffffff;

            // Shift times span the full int range because they are stored as DWORD text. Save
            // stores -500 as 4294966796, and Reload casts that back to -500. Negative text, which
            // UInt32.TryParse rejects, reads as 0.
            _numShiftTime0.Minimum = Int32.MinValue;
            _numShiftTime0.Maximum = Int32.MaxValue;
            _numShiftTime1.Minimum = Int32.MinValue;
            _numShiftTime1.Maximum = Int32.MaxValue;

            _numStationAlias.Minimum = 1;
            _numStationAlias.Maximum = 65535;
            _numStationAlias.Increment = 1;

            // Watchdog defaults are restored on every reload. Stored register parameters override
            // them below, and watchdog_Changed uses the same values when a register box is
            // unchecked.
            _numReg400.Minimum = 1;
            _numReg400.Maximum = 65535;
            _numReg400.Value = 2498;
            _numReg400.Increment = 1;

            _numReg410.Minimum = 1;
            _numReg410.Maximum = 65535;
            _numReg410.Value = 1000;
            _numReg410.Increment = 1;

            _numReg420.Minimum = 1;
            _numReg420.Maximum = 65535;
            _numReg420.Value = 1000;
            _numReg420.Increment = 1;

            // Without a connector the rest of the page cannot be filled, so loading stops here.
            IConnector connector = _ParentFrame.GetConnector(ConnectorId, false);
            if (connector == null)
                return;

            try
            {
                SetupWatchParameters();
            }
            catch
            {
                //just ignore any exception here
            }

            //list of factors for synchroniszation by watchdogcounter or markerposition
            _cbSync0UnitCycle.Items.Clear();
            _cbSync1UnitCycle.Items.Clear();
            IDistributedClockFactor dcsFactor;
            // Sync0 offers a fixed list: multipliers 16, 10, 8, 5, 4, 3, 2, 1 and divisors 16, 10,
            // 8, 5, 4, 3, 2, 1. Sync1 offers multipliers 1 to 1024.
            List<IDistributedClockFactor> fSync0FactorList = new List<IDistributedClockFactor>();
            List<IDistributedClockFactor> fSync1FactorList = new List<IDistributedClockFactor>();
            fSync0FactorList.Add(new IDistributedClockFactor(16, "x 16"));
            fSync0FactorList.Add(new IDistributedClockFactor(10, "x 10"));
            fSync0FactorList.Add(new IDistributedClockFactor(8, "x 8"));
            fSync0FactorList.Add(new IDistributedClockFactor(5, "x 5"));
            fSync0FactorList.Add(new IDistributedClockFactor(4, "x 4"));
            fSync0FactorList.Add(new IDistributedClockFactor(3, "x 3"));
            fSync0FactorList.Add(new IDistributedClockFactor(2, "x 2"));
            fSync0FactorList.Add(new IDistributedClockFactor(1, "x 1"));
            fSync0FactorList.Add(new IDistributedClockFactor(-16, "/ 16"));
            fSync0FactorList.Add(new IDistributedClockFactor(-10, "/ 10"));
            fSync0FactorList.Add(new IDistributedClockFactor(-8, "/ 8"));
            fSync0FactorList.Add(new IDistributedClockFactor(-5, "/ 5"));
            fSync0FactorList.Add(new IDistributedClockFactor(-4, "/ 4"));
            fSync0FactorList.Add(new IDistributedClockFactor(-3, "/ 3"));
            fSync0FactorList.Add(new IDistributedClockFactor(-2, "/ 2"));
            fSync0FactorList.Add(new IDistributedClockFactor(-1, "/ 1"));
            for (int i = 1; i <= 1024; i++)
            {
                string sValue = "x " + i.ToString();
                fSync1FactorList.Add(new IDistributedClockFactor(i, sValue));
            }

            // Factors used by the XML presets are added to the lists so that
            // _cbSelectDC_SelectedIndexChanged can select them by text. With iSync0Factor 0 the
            // factor comes from iCycleTimeSync0Factor: -4 gives "/ 4" and 3 gives "x 3". Otherwise
            // iSync0Factor itself is used as a multiplier.
            if (_editor.XmlHelper.HasDistributedClock())
            {
                _dcsettings = _editor.XmlHelper.DistributedClockSettings;
                string sValue;
                int value;
                foreach (DistributedClockItem dc in _dcsettings)
                {
                    sValue = string.Empty;
                    if (dc.bSync0FactorSpecified)
                    {
                        if (dc.iSync0Factor == 0)//divider
                        {
                            //value to encode in xml file
                            value = dc.iCycleTimeSync0Factor;
                            //value to show in editor
                            if(value >= 0)
                                sValue = "x " + value.ToString();
                            else
                                sValue = "/ " + ((-1) * value).ToString();
                            dcsFactor = new IDistributedClockFactor(value, sValue);
                        }
                        else
                        {
                            //value to encode in xml file
                            value = dc.iSync0Factor;
                            //value to show in editor
                            sValue = "x " + dc.iSync0Factor.ToString();
                            dcsFactor = new IDistributedClockFactor(value, sValue);
                        }
                            
                        // A preset factor is added only when the list does not already contain it.
                        if (!fSync0FactorList.Contains(dcsFactor))
                        {
                            fSync0FactorList.Add(dcsFactor);
                        }
                    }

                    // The Sync1 factor of each preset is decoded with the same rules as Sync0 and
                    // merged into the Sync1 list.
                    if (dc.bSync1FactorSpecified)
                    {
                        if (dc.iSync1Factor == 0)
                        {
                            //value to encode in xml file
                            value = dc.iCycleTimeSync1Factor;
                            //value to show in editor
                            if (value >= 0)
                                sValue = "x " + value.ToString();
                            else
                                sValue = "/ " + ((-1) * value).ToString();
                            dcsFactor = new IDistributedClockFactor(value, sValue);
                        }
                        else
                        {
                            //value to encode in xml file
                            value = dc.iSync1Factor;
                            //value to show in editor
                            sValue = "x " + dc.iSync1Factor.ToString();
                            dcsFactor = new IDistributedClockFactor(value, sValue);
                        }
                            
                        if (!fSync1FactorList.Contains(dcsFactor))
                        {
                            fSync1FactorList.Add(dcsFactor);
                        }
                    }
                }
            }

            //sort all factor list and put into combobox control
            fSync0FactorList.Sort();
            // Both lists are sorted with the factor type's own ordering before the combo boxes are
            // filled, so preset-added factors sit among the built-in ones.
            _cbSync0UnitCycle.Items.AddRange(fSync0FactorList.ToArray());

            fSync1FactorList.Sort();
            _cbSync1UnitCycle.Items.AddRange(fSync1FactorList.ToArray());

            string stValue;

            // The physical address fills both the ETC address and the station alias box. An empty
            // stored value leaves both controls unchanged.
            if(connector.HostParameterSet.Contains(ETCConstants.ETC_PHYSADRPARAADR))
            {
                stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR).Value;
                if (stValue.Length != 0)
                {
                    _numETCAdr.Text = stValue;
                    _numStationAlias.Text = stValue;
                }
            }

            // Stored as unsigned text: "4294967294" parses to x and the cast gives -2, which lies
            // inside -65535..0. Text that fails to parse gives 0. A value outside the range throws
            // on assignment and is ignored.
            if(connector.HostParameterSet.Contains(ETCConstants.ETC_AUTOINCPARAADR))
            {
                stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOINCPARAADR).Value;
                if (stValue.Length != 0)
                {
                    uint x = 0;
                    UInt32.TryParse(stValue, out x);
                    int i = (int)x;
                    try
                    {
                        _numAutoIncAdr.Value = i;
                    }
                    catch
                    {
                        // just ignore this error here otherwise error will popup every time
                        // we just discussed this issue concerning the dialog control
                    }
                }
            }

            // "1" or "true" in any case checks the box. Any other value, including an empty one,
            // unchecks it. A missing parameter leaves the box as it was.
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_ENABLE))
            {
                stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_ENABLE).Value;
                if (stValue.Length != 0)
                {
                    if (stValue == "1" || stValue.ToLowerInvariant() == "true")
                        _ckbDCEnable.Checked = true;
                    else
                        _ckbDCEnable.Checked = false;
                }
                else
                    _ckbDCEnable.Checked = false;
            }
            // A missing Sync0 factor parameter falls back to ETC_DEFAULTSYNC0FACTOR. The single
            // quotes are stripped because Save writes the value back as a quoted literal.
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLEFACTOR))
            {
                sSync0CycleFactor = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLEFACTOR).Value;
            }
            else
            {
                sSync0CycleFactor = ETCConstants.ETC_DEFAULTSYNC0FACTOR;
            }
            sSync0CycleFactor = sSync0CycleFactor.Replace("'", "");
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLEFACTOR))
            {
                sSync1CycleFactor = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLEFACTOR).Value;
            }
            else
            {
                // A missing Sync1 factor also falls back to the Sync0 default constant.
                sSync1CycleFactor = ETCConstants.ETC_DEFAULTSYNC0FACTOR;
            }
            sSync1CycleFactor = sSync1CycleFactor.Replace("'", "");

            // Shift factors are read only when present. Otherwise the field keeps whatever it held
            // before this reload.
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR))
            {
                sSync0ShiftFactor = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR).Value;
                sSync0ShiftFactor = sSync0ShiftFactor.Replace("'", "");
            }
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR))
            {
                sSync1ShiftFactor = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR).Value;
                sSync1ShiftFactor = sSync1ShiftFactor.Replace("'", "");
            }
            
            // Cycle times are taken as raw text. UpdateControlsSync0 and UpdateControlsSync1
            // replace them later when a factor is active or the text is empty or zero.
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
                sSync0CylceTime = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME).Value;
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLETIME))
                sSync1CylceTime = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME).Value;

            // Same unsigned-to-int round trip as the auto-increment address. An out-of-range
            // assignment is swallowed.
            if(connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTTIME))
            {
                uint x = 0;
                UInt32.TryParse(connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTTIME).Value, out x);
                int i = (int)x;
                try
                {
                    _numShiftTime0.Value = i;
                }
                catch
                {
                    // just ignore this error here otherwise error will popup every time
                    // we just discussed this issue concerning the dialog control
                }
            }
            if(connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTTIME))
            {
                uint x = 0;
                UInt32.TryParse(connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTTIME).Value, out x);
                int i = (int)x;
                try
                {
                    _numShiftTime1.Value = i;
                }
                catch
                {
                    // just ignore this error here otherwise error will popup every time
                    // we just discussed this issue concerning the dialog control
                }
            }

            // Sync enable flags use the same "1" / "true" rule as the DC enable flag.
            if(connector.HostParameterSet.Contains(ETCConstants.ETC_ENABLE_SYNC0))
            {
                stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC0).Value;

                if (stValue.Length != 0)
                {
                    if (stValue == "1" || stValue.ToLowerInvariant() == "true")
                        _ckBSync0.Checked = true;
                    else
                        _ckBSync0.Checked = false;
                }
                else
                    _ckBSync0.Checked = false;
            }
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_ENABLE_SYNC1))
            {
                stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC1).Value;

                if (stValue.Length != 0)
                {
                    if (stValue == "1" || stValue.ToLowerInvariant() == "true")
                        _ckbSync1.Checked = true;
                    else
                        _ckbSync1.Checked = false;
                }
                else
                    _ckbSync1.Checked = false;
            }

            // Expert mode is on only for "TRUE" in any case, so "1" leaves it off here, unlike the
            // DC and sync flags. _ckbExpert_CheckedChanged stores bool.ToString(), which is "True"
            // or "False", and this comparison accepts that.
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_EXPERTSETTINGS))
            {
                stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_EXPERTSETTINGS).Value;
                if (stValue != null)
                {
                    if (stValue.Length != 0)
                        _ckbExpert.Checked = ((String.Compare(stValue, "TRUE", StringComparison.OrdinalIgnoreCase)) != 0) ? false : true;
                }
            }

            // Int32.TryParse writes 0 on failure, so unparsable text selects preset index 0 rather
            // than keeping -1.
            if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SETTING))
            {
                stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SETTING).Value;

                if (!string.IsNullOrEmpty(stValue))
                {
                    Int32.TryParse(stValue, out _iSelectedDCSetting);
                }
            }

			// Bit 0x01 maps to the cyclic unit box, 0x10 to latch unit 0 and 0x20 to latch unit 1.
			// For example "49" (0x31) checks all three, and unparsable text clears all three.
			if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_CYCLICUNITCONTROL))
			{
				stValue = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_CYCLICUNITCONTROL).Value;

				if (!string.IsNullOrEmpty(stValue))
				{
					byte value = 0;
					Byte.TryParse(stValue, out value);
					_ckbCyclicUnit.Checked = (value & 0x01) != 0;
					_ckbLatchUnit0.Checked = (value & 0x10) != 0;
					_ckbLatchUnit1.Checked = (value & 0x20) != 0;
				}
			}

            // Master settings: the cycle time goes into the read-only box that every Sync
            // calculation reads. When ETC_AUTOCONFIG is missing, _bAutoConfig keeps its earlier
            // value.
            IConnector conMaster = null;
            if (_editor != null)
                conMaster = _editor.GetConnectorMaster();

            if (conMaster != null)
            {
                IParameter parMaster = conMaster.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME);
                if (parMaster != null)
                {
                    _tbCycleTime.Text = parMaster.Value;
                }
                parMaster = conMaster.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG);
                if(parMaster != null)
                {
                    int iTemp;
                    Int32.TryParse(parMaster.Value, out iTemp);
                    // Only bit 0 counts, so "3" and "1" both mean auto-config and "2" does not.
                    _bAutoConfig = (iTemp & 0x0001) != 0;
                }
                // In auto-config mode the addresses follow from the slave's position and cannot be
                // edited, and only then can the optional flag be changed. An out-of-range result
                // throws and is ignored.
                if(_bAutoConfig)
                {
                    try
                    {
                        _ckbOptional.Enabled = true;
                        _numETCAdr.Enabled = false;
                        _numETCAdr.Value = _iSlaveOffset + 1001;
                        _numStationAlias.Value = _numETCAdr.Value;
                        _numAutoIncAdr.Enabled = false;
                        _numAutoIncAdr.Value = -_iSlaveOffset;
                    }
                    catch
                    {
                        //ignore
                    }
                }
                else
                {
                    _ckbOptional.Enabled = false;
                    _numETCAdr.Enabled = true;
                    _numAutoIncAdr.Enabled = true;
                }
            }

            // A stored station alias overrides the address-based value only if it lies in
            // 1..65535. Parse failure gives 0, which is below the minimum and therefore skipped.
            IParameter staParam = GetStationAliasParameter(false);
            if(staParam != null)
            {
                ushort value;
                UInt16.TryParse(staParam.Value, out value);
                if(value >= _numStationAlias.Minimum && value <= _numStationAlias.Maximum)
                        _numStationAlias.Value = value;
            }

            ILanguageModelManager languageModel = SystemInstances.LanguageModelMgr;
            IConverterFromIEC iecConverter = languageModel.GetConverterFromIEC();

            // The presence of a register parameter is what checks its box. The stored value is
            // converted through the IEC converter and applied only inside 1..65535. Checking the
            // box fires watchdog_Changed, which enables the control; only its SetProjectChange is
            // skipped during reload.
            ushort uiValue;
            IParameter register400 = GetRegister400Parameter(false);
            if(register400 != null)
            {
                ConvertHelper.ConvertToUInt16(iecConverter, register400.Value, out uiValue);
                _ckbRegister400.Checked = true;
                if (uiValue >= _numReg400.Minimum && uiValue <= _numReg400.Maximum)
                    _numReg400.Value = uiValue;
            }

            IParameter register410 = GetRegister410Parameter(false);
            if (register410 != null)
            {
                ConvertHelper.ConvertToUInt16(iecConverter, register410.Value, out uiValue);
                _ckbRegister410.Checked = true;
                if (uiValue >= _numReg410.Minimum && uiValue <= _numReg410.Maximum)
                    _numReg410.Value = uiValue;
            }

            IParameter register420 = GetRegister420Parameter(false);
            if (register420 != null)
            {
                ConvertHelper.ConvertToUInt16(iecConverter, register420.Value, out uiValue);
                _ckbRegister420.Checked = true;
                if (uiValue >= _numReg420.Minimum && uiValue <= _numReg420.Maximum)
                    _numReg420.Value = uiValue;
            }

            // Checking the box fires RevisionNbr_CheckedChanged, which resets the selection to 0.
            // The stored index is applied afterwards, so it wins when it is within the item count.
            IParameter revisionCheckParameter = GetCheckRevsionParameter(false);
            if (revisionCheckParameter != null)
            {
                _ckbRevisionNbr.Checked = true;
                byte value;
                ConvertHelper.ConvertToByte(iecConverter, revisionCheckParameter.Value, out value);
                if (value >= 0 && value < _cbRevisionNbr.Items.Count)
                    _cbRevisionNbr.SelectedIndex = value;
            }

            // The diagnosis panel with the live state is visible only while the editor is online.
            // EnableGroups below can change this again.
            if (_editor != null && _editor.IsOnline)
                _panelDiagnosis.Visible = true;
            else
                _panelDiagnosis.Visible = false;

            // ShowAliasAddress relies on _bReloadActive still being true to copy the optional flag
            // into its checkbox. Both calls read controls that were just filled above.
            ShowAliasAddress();
            ShowExpertSettings();

            // Editing is allowed only when there is no online application. EnableGroups also
            // toggles the diagnosis panel and the EEPROM controls.
            try
            {
                if (_editor != null)
                    EnableGroups(_editor.OnlineState.OnlineApplication == Guid.Empty);
            }
            catch
            {
                //just ignore any exceptions here
            }

            _ckbOptional.Visible = EtherCATAdaption.SlaveOptionalVisible;
            // Cleared last, so handlers fired by any assignment above were all suppressed.
            _bReloadActive = false;
        }

        /// <summary>
        /// Decides whether the station alias panel is shown and fills it. When the optional flag is
        /// set, the panel is shown and the alias is forced on. Otherwise the panel appears only
        /// when the device XML reports a nonzero station alias. The EEPROM write controls
        /// additionally require the editor to be online.
        /// </summary>
        private void ShowAliasAddress()
        {
            bool bValue = false;

            IParameter optParam = GetOptionalParameter(false);
            if(optParam != null)
            {
                // Boolean.TryParse accepts only "True" or "False" in any case, so "1" reads as not
                // optional. The checkbox is set from the parameter only during Reload; at other
                // times this method is called from the checkbox's own handler.
                Boolean.TryParse(optParam.Value, out bValue);
                if (_bReloadActive)
                    _ckbOptional.Checked = bValue;
            }

            if(bValue)
            {
                _panelStationAlias.Visible = true;
                _ckbStationAlias.Checked = true;
                // With the optional flag on, the alias checkbox is disabled, so the alias cannot
                // be switched off.
                _ckbStationAlias.Enabled = false;
            }
            else
            {
                _ckbStationAlias.Enabled = true;
                if(_editor.XmlHelper.StationAlias != 0)
                {
                    _panelStationAlias.Visible = true;
                }
                else
                {
                    _panelStationAlias.Visible = false;
                }
            }

            // The alias comes from the stored parameter, whose Download flag drives both the
            // checkbox and whether the value can be edited. Without the parameter the ETC address
            // is used and editing stays off.
            if(_panelStationAlias.Visible)
            {
                ushort value;
                IParameter staParam = GetStationAliasParameter(false);
                if(staParam != null)
                {
                    UInt16.TryParse(staParam.Value, out value);
                    _ckbStationAlias.Checked = staParam.Download;
                    _numStationAlias.Enabled = staParam.Download;
                }
                else
                {
                    _numStationAlias.Enabled = false;
                    value = (ushort)_numETCAdr.Value;
                }

                // A parse failure gives 0, below the minimum of 1. The assignment then throws, the
                // exception is swallowed and the control keeps its previous value.
                try
                {
                    _numStationAlias.Value = value;
                }
                catch
                {
                }
            }

            // Writing the alias to EEPROM and showing the actual address both need a live
            // connection, and an alias panel to put them in.
            if(_panelStationAlias.Visible && _editor != null && _editor.IsOnline)
            {
                _btWriteEEprom.Visible = true;
                _lblActualAddress.Visible = true;
                _tbActualAddress.Visible = true;
            }
            else
            {
                _btWriteEEprom.Visible = false;
                _lblActualAddress.Visible = false;
                _tbActualAddress.Visible = false;
            }
        }

        /// <summary>
        /// Shows or hides the expert controls, loads the check flags and state-transition timeouts,
        /// and refreshes the distributed-clock part. It is called from Reload and after the expert
        /// checkbox changes. The sync groups and DC enable box are editable only in expert mode.
        /// </summary>
        private void ShowExpertSettings()
        {
            _lblInit.Visible = _ckbExpert.Checked;
            _lblPreop.Visible = _ckbExpert.Checked;
            _lblSDO.Visible = _ckbExpert.Checked;
            _lblms1.Visible = _ckbExpert.Checked;
            _lblms2.Visible = _ckbExpert.Checked;
            _lblms3.Visible = _ckbExpert.Checked;
            // The start-check group and the cyclic unit group also depend on adaption switches, so
            // they can stay hidden even in expert mode.
            _gbStartCheck.Visible = _ckbExpert.Checked && EtherCATAdaption.SlaveOptionalVisible;
            _gBTimeouts.Visible = _ckbExpert.Checked;
			_gbCyclicUnitControl.Visible = _ckbExpert.Checked && EtherCATAdaption.SlaveDCCyclicControlVisible;
            _panelExpert.Visible = _ckbExpert.Checked;
            _ckbProductID.Visible = _ckbExpert.Checked;
            _ckbVendorID.Visible = _ckbExpert.Checked;
            _numInitPreop.Visible = _ckbExpert.Checked;
            _numPreopSafe.Visible = _ckbExpert.Checked;
            _numSDOAccess.Visible = _ckbExpert.Checked;

            // Ranges are set before any value is assigned below, so a stored timeout up to 100000
            // is accepted.
            _numInitPreop.Minimum = 0;
            _numInitPreop.Maximum = 100000;

            _numPreopSafe.Minimum = 0;
            _numPreopSafe.Maximum = 100000;

            _numSDOAccess.Minimum = 0;
            _numSDOAccess.Maximum = 100000;

            IConnector con = _ParentFrame.GetConnector(ConnectorId, false);

            string stValue;
            // Product and vendor checks use the same case-insensitive "TRUE" rule as the expert
            // flag.
            if (con.HostParameterSet.Contains(ETCConstants.ETC_CHECKPRODUCTID))
            {
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKPRODUCTID).Value;

                if (stValue != null)
                {
                    if (stValue.Length != 0)
                        _ckbProductID.Checked = ((String.Compare(stValue, "TRUE", StringComparison.OrdinalIgnoreCase)) != 0) ? false : true;
                }
            }
            if (con.HostParameterSet.Contains(ETCConstants.ETC_CHECKVENDORID))
            {
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKVENDORID).Value;

                if (stValue != null)
                {
                    if (stValue.Length != 0)
                        _ckbVendorID.Checked = ((String.Compare(stValue, "TRUE", StringComparison.OrdinalIgnoreCase)) != 0) ? false : true;
                }
            }
            // The SDO timeout is assigned as parsed. An empty stored value leaves the control
            // unchanged, and a missing parameter selects 1000.
            if (con.HostParameterSet.Contains(ETCConstants.ETC_SDOTIMEOUT))
            {
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_SDOTIMEOUT).Value;
                if (stValue != null)
                {
                    if (stValue.Length != 0)
                    {
                        ulong value;
                        UInt64.TryParse(stValue, out value);
                        _numSDOAccess.Value = value;
                    }
                }
            }
            else
            {
                _numSDOAccess.Value = 1000;
            }
            if (con.HostParameterSet.Contains(ETCConstants.ETC_INITPREOPTIMEOUT))
            {
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_INITPREOPTIMEOUT).Value;
                if (stValue != null)
                {
                    if (stValue.Length != 0)
                    {
                        ulong value;
                        UInt64.TryParse(stValue, out value);
                        // The Init-to-Preop timeout is clamped into 0..100000: "250000" becomes
                        // 100000. A missing parameter selects 3000.
                        if (value <= _numInitPreop.Maximum && value >= _numInitPreop.Minimum)
                        {
                            _numInitPreop.Value = value;
                        }
                        else
                        {
                            if (value > _numInitPreop.Maximum)
                                _numInitPreop.Value = _numInitPreop.Maximum;
                            else
                                _numInitPreop.Value = _numInitPreop.Minimum;
                        }
                    }
                }
            }
            else
            {
                _numInitPreop.Value = 3000;
            }
            if (con.HostParameterSet.Contains(ETCConstants.ETC_PREOPOPTIMEOUT))
            {
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_PREOPOPTIMEOUT).Value;
                if (stValue != null)
                {
                    if (stValue.Length != 0)
                    {
                        ulong value;
                        UInt64.TryParse(stValue, out value);
                        _numPreopSafe.Value = value;
                    }
                }
            }
            else
            {
                // A missing Preop-to-Safeop timeout defaults to 10000.
                _numPreopSafe.Value = 10000;
            }

            // The preset combo is usable only when the device XML defines distributed-clock
            // presets.
            bool bDistributedClockSupported = _editor.XmlHelper.HasDistributedClock();
            if (bDistributedClockSupported)
            {
                _cbSelectDC.Enabled = true;
                ShowDcComboBox();
            }
            else
            {
                _cbSelectDC.Enabled = false;
            }

            _grpSync0.Enabled = _ckbExpert.Checked;
            _grpSync1.Enabled = _ckbExpert.Checked;
            _ckbDCEnable.Enabled = _ckbExpert.Checked;
            // Sync0 is recomputed before Sync1 because Sync1 "x" factors multiply the Sync0 cycle
            // time.
            UpdateControlsSync0();
            UpdateControlsSync1();
            // The preset list is rebuilt again after both recalculations, so matching uses the
            // freshly derived times.
            ShowDcComboBox();
        }

        /// <summary>
        /// Writes the distributed-clock, sync, shift time, preset index, factor, watchdog and
        /// revision settings to the connector. It runs only when committing a pending change.
        /// ETC_DC_ENABLE and ETC_ENABLE_SYNC0 are expected to exist; the other parameters are
        /// created when missing, or removed when their feature is turned off.
        /// </summary>
        public void Save(bool bCommit)
        {
            // write back values
            if (bCommit && _bChange)
            {
                // Cleared before writing, so a second Save without new changes does nothing.
                _bChange = false;
                IConnector con = _ParentFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    IParameter parameter = null;
                    // Flags are stored as "1" or "0", which Reload reads back through its "1" /
                    // "true" rule.
                    if (_ckbDCEnable.Checked)
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_ENABLE).Value = "1";
                    else
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_ENABLE).Value = "0";

                    if (_ckBSync0.Checked)
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC0).Value = "1";
                    else
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC0).Value = "0";

                    // The Sync1 enable parameter is created in the distributed-clock section on
                    // first save.
                    if (!con.HostParameterSet.Contains(ETCConstants.ETC_ENABLE_SYNC1))
                    {
                        parameter = CreateSyncParameter(con, ETCConstants.ETC_ENABLE_SYNC1, ETCConstants.ETC_NAME_DC_SYNC1_ENABLE, "std:BOOL");
                        if(parameter != null)
                        {
                            if (_ckbSync1.Checked)
                                parameter.Value = "1";
                            else
                                parameter.Value = "0";
                        }
                    }
                    else
                    {
                        if (_ckbSync1.Checked)
                            con.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC1).Value = "1";
                        else
                            con.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLE_SYNC1).Value = "0";
                    }

                    // The signed shift time is stored as unsigned text: -250 becomes "4294967046".
                    // Reload casts it back the same way.
                    int iTemp = (int)_numShiftTime0.Value;
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTTIME))
                    {
                        parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTTIME);
                    }
                    else
                    {
                        parameter = CreateSyncParameter(con, ETCConstants.ETC_DC_SYNC0SHIFTTIME, ETCConstants.ETC_NAME_DC_SYNC0SHIFTTIME, "std:DWORD");
                    }
                    if(parameter != null)
                    {
                        uint uiTemp = (UInt32)iTemp;
                        parameter.Value = uiTemp.ToString();
                    }

                    iTemp = (int)_numShiftTime1.Value;
                    if(con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTTIME))
                    {
                        parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTTIME);
                    }
                    else
                    {
                        parameter = CreateSyncParameter(con, ETCConstants.ETC_DC_SYNC1SHIFTTIME, ETCConstants.ETC_NAME_DC_SYNC1SHIFTTIME, "std:DWORD");
                    }
                    if(parameter != null)
                    {
                        uint uiTemp = (UInt32)iTemp;
                        parameter.Value = uiTemp.ToString();
                    }

                    // The preset index parameter is created without download when the parameter
                    // supports IParameter5, so it is kept in the project only.
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SETTING))
                    {
                        parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SETTING);
                    }
                    else
                    {
                        parameter = con.HostParameterSet.AddParameter(
                                                    ETCConstants.ETC_DC_SETTING,
                                                    "DCSetting",
                                                    AccessRight.None,
                                                    AccessRight.None,
                                                    ChannelType.None,
                                                    "std:WORD");
                        if (parameter != null && parameter is IParameter5)
                        {
                            (parameter as IParameter5).SetDownload(false);
                        }
                    }
                    if (parameter != null)
                    {
                        parameter.Value = _iSelectedDCSetting.ToString();
                    }

                    // Factors are written with single quotes added back, for example "x 2" becomes
                    // "'x 2'". Reload strips them again.
                    if(con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLEFACTOR))
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLEFACTOR).Value = "'" + sSync0CycleFactor + "'";
                    else
                    {
                        parameter = CreateSyncParameter(con, ETCConstants.ETC_DC_SYNC0CYCLEFACTOR, ETCConstants.ETC_NAME_DC_SYNC0_FACTOR, "std:STRING");
                        if(parameter != null)
                            parameter.Value = "'" + sSync0CycleFactor + "'";
                    }

                    if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLEFACTOR))
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLEFACTOR).Value = "'" + sSync1CycleFactor + "'";
                    else
                    {
                        parameter = CreateSyncParameter(con, ETCConstants.ETC_DC_SYNC1CYCLEFACTOR, ETCConstants.ETC_NAME_DC_SYNC1_FACTOR, "std:STRING");
                        if(parameter != null)
                            parameter.Value = "'" + sSync1CycleFactor + "'";
                    }

                    // A shift factor parameter is created without download. An empty shift factor
                    // removes the parameter, so a typed shift time takes over.
                    if(!string.IsNullOrEmpty(sSync0ShiftFactor))
                    {
                        if(con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR))
                            con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR).Value = "'" + sSync0ShiftFactor + "'";
                        else
                        {
                            parameter = CreateSyncParameter(con, ETCConstants.ETC_DC_SYNC0SHIFTFACTOR, ETCConstants.ETC_NAME_DC_SHIFT0_FACTOR, "std:STRING");
                            if(parameter != null)
                            {
                                if(parameter is IParameter5)
                                    (parameter as IParameter5).SetDownload(false);

                                parameter.Value = "'" + sSync0ShiftFactor + "'";
                            }
                        }
                    }
                    else
                    {
                        if(con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR))
                            con.HostParameterSet.RemoveParameter(ETCConstants.ETC_DC_SYNC0SHIFTFACTOR);
                    }

                    if(!string.IsNullOrEmpty(sSync1ShiftFactor))
                    {
                        if(con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR))
                            con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR).Value = "'" + sSync1ShiftFactor + "'";
                        else
                        {
                            parameter = CreateSyncParameter(con, ETCConstants.ETC_DC_SYNC1SHIFTFACTOR, ETCConstants.ETC_NAME_DC_SHIFT1_FACTOR, "std:STRING");
                            if(parameter != null)
                            {
                                if (parameter is IParameter5)
                                    (parameter as IParameter5).SetDownload(false);

                                parameter.Value = "'" + sSync1ShiftFactor + "'";
                            }
                        }
                    }
                    else
                    {
                        if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR))
                            con.HostParameterSet.RemoveParameter(ETCConstants.ETC_DC_SYNC1SHIFTFACTOR);
                    }

                    // A checked register box creates or updates its parameter; an unchecked box
                    // removes it. Reload treats presence as the checked state.
                    if(_ckbRegister400.Checked)
                    {
                        parameter = GetRegister400Parameter(true);
                        if(parameter != null)
                            parameter.Value = _numReg400.Value.ToString();
                    }
                    else
                    {
                        parameter = GetRegister400Parameter(false);
                        if(parameter != null)
                            con.HostParameterSet.RemoveParameter(parameter.Id);
                    }

                    if (_ckbRegister410.Checked)
                    {
                        parameter = GetRegister410Parameter(true);
                        if (parameter != null)
                            parameter.Value = _numReg410.Value.ToString();
                    }
                    else
                    {
                        parameter = GetRegister410Parameter(false);
                        if (parameter != null)
                            con.HostParameterSet.RemoveParameter(parameter.Id);
                    }

                    if (_ckbRegister420.Checked)
                    {
                        parameter = GetRegister420Parameter(true);
                        if (parameter != null)
                            parameter.Value = _numReg420.Value.ToString();
                    }
                    else
                    {
                        parameter = GetRegister420Parameter(false);
                        if (parameter != null)
                            con.HostParameterSet.RemoveParameter(parameter.Id);
                    }

                    // The revision check stores the selected combo index. Unchecking removes the
                    // parameter entirely.
                    if(_ckbRevisionNbr.Checked)
                    {
                        parameter = GetCheckRevsionParameter(true);
                        if (parameter != null)
                            parameter.Value = _cbRevisionNbr.SelectedIndex.ToString();
                    }
                    else
                    {
                        parameter = GetCheckRevsionParameter(false);
                        if (parameter != null)
                            con.HostParameterSet.RemoveParameter(parameter.Id);
                    }
                }
            }
        }


        /// <summary>
        /// Writes the ETC address straight into the physical-address parameter on every text
        /// change, without going through Save. The parameter is expected to exist.
        /// </summary>
        private void _tbETCAdr_TextChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            IConnector connector = _ParentFrame.GetConnector(ConnectorId, true);
            if (connector != null)
            {
                connector.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR).Value = _numETCAdr.Text;
            }
        }

        private void _tbAutoIncAdr_TextChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            // Reverse of Reload's conversion: -3 is stored as "4294967293".
            uint x = (uint)((int)_numAutoIncAdr.Value);
            IConnector connector = _ParentFrame.GetConnector(ConnectorId, true);
            if (connector != null)
            {
                connector.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOINCPARAADR).Value = x.ToString();
            }
        }

        #region Implementation of IConnectorEditorBase

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _ParentFrame; }
            set {
                // Passing null while a frame is set only unsubscribes and returns; _ParentFrame
                // itself is left assigned.
                if (value == null && _ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
                    return;
                }
            
                // Subscribing here lets any parameter change made elsewhere schedule a reload on
                // the next paint.
                _ParentFrame = value;
                _ParentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
            }
        }

        /// <summary>
        /// After login the page becomes read-only and the online-only controls appear.
        /// </summary>
        private void OnlineMgr_AfterDeviceLogin(object sender, OnlineEventArgs e)
        {
            EnableGroups(false);
        }

        /// <summary>
        /// After logout editing is enabled again.
        /// </summary>
        private void OnlineMgr_AfterDeviceLogout(object sender, OnlineEventArgs e)
        {
            EnableGroups(true);
        }

        public int ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }
        #endregion

        protected override void OnHandleCreated(EventArgs e)
        {
            // Online-manager events are bound to the window handle's lifetime. OnHandleDestroyed
            // removes the same four handlers.
            SystemInstances.OnlineMgr.ApplicationStateChanged += new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
            SystemInstances.OnlineMgr.OperatingStateChanged += new OperatingStateChangedEventHandler(OnOperatingChange);

            SystemInstances.OnlineMgr.AfterDeviceLogin += new AfterDeviceLoginEventHandler(OnlineMgr_AfterDeviceLogin);
            SystemInstances.OnlineMgr.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(OnlineMgr_AfterDeviceLogout);
  
            base.OnHandleCreated(e);
        }        

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Also releases every watch, so the online manager holds no references to this page
            // after its handle is gone.
            base.OnHandleDestroyed(e);

            SystemInstances.OnlineMgr.ApplicationStateChanged -= new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
            SystemInstances.OnlineMgr.OperatingStateChanged -= new OperatingStateChangedEventHandler(OnOperatingChange);

            SystemInstances.OnlineMgr.AfterDeviceLogin -= new AfterDeviceLoginEventHandler(OnlineMgr_AfterDeviceLogin);
            SystemInstances.OnlineMgr.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(OnlineMgr_AfterDeviceLogout);

            if (_ovr != null)
            {
                for (int i = 0; i < _ovr.Length; i++)
                {
                    if (_ovr[i] != null)
                    {
                        _ovr[i].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);
                        _ovr[i].Release();
                        _ovr[i] = null;
                    }
                }
            }
        }

        private void _ehParameterChanged(object sender, PELTELOR.ElreVia.DeviceObject.ParameterChangedEventArgs e)
        {
            // Only flags the change. The reload itself is deferred to the next Paint so that
            // several parameter changes cost one reload.
            _bReload = true;
        }

        /// <summary>
        /// Checks on each paint whether the master changed in a way that affects this page, then
        /// reloads when needed. For example, a master cycle time of "4000" against "2000" in the
        /// box, or a flipped auto-config bit, triggers a full reload.
        /// </summary>
        private void EthercatSlaveEditorPage_Paint(object sender, PaintEventArgs e)
        {
            IConnector conMaster = null;
            if(_editor != null)
                conMaster = _editor.GetConnectorMaster();
            if(conMaster != null)
            {
                string stTemp;
                if (conMaster.HostParameterSet.Contains(ETCConstants.ETC_AUTOCONFIG))
                {
                    stTemp = conMaster.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG).Value;
                    if(stTemp.Length != 0)
                    {
                        int iTemp;
                        Int32.TryParse(stTemp, out iTemp);
                        bool b = ((iTemp & 0x0001) != 0);
                        if (b != _bAutoConfig)
                            _bReload = true;
                    }
                }

                if (conMaster.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CYCLETIME))
                {
                    stTemp = conMaster.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME).Value;
                    if(stTemp.Length != 0 && stTemp != _tbCycleTime.Text)
                        _bReload = true;
                }
            }
            // The flag is cleared after Reload, so parameter changes raised during Reload itself
            // are discarded.
            if (_bReload == true)
            {
                Reload();
                _bReload = false;
            }
        }

        /// <summary>
        /// Derives the Sync0 cycle time and the matching control states. With DC enabled, an empty
        /// factor means user-defined: the stored time is kept unless it is empty or zero, in which
        /// case the master cycle time is used. Otherwise the master cycle time is multiplied or
        /// divided by the factor. The result is written to ETC_DC_SYNC0CYCLETIME only when that
        /// parameter already exists.
        /// </summary>
        private void UpdateControlsSync0()
        {
            if (_bUpdateRecursive)
                return;
            _bUpdateRecursive = true;
            int iTest = 0;
            if (_ckbDCEnable.Checked)
            {
                char[] delimiterChars = { ' ' };
                string[] words = null;
                // An empty factor selects the user-defined radio button. Its handler is suppressed
                // by the recursion guard's caller chain or by _bReloadActive, depending on where
                // this is called from.
                if (sSync0CycleFactor == "")
                {
                    _rbSync0UserDefined.Checked = true;
                    Int32.TryParse(sSync0CylceTime, out iTest);
                    if (sSync0CylceTime == "" || iTest == 0)
                        sSync0CylceTime = _tbCycleTime.Text;
                }
                else
                {
                    _rbSync0UnitCycle.Checked = true;
                    // The factor text splits at the first space into the operator and the number,
                    // for example "/ 4" into "/" and "4".
                    words = sSync0CycleFactor.Split(delimiterChars, 2);//split into factor and number
                    if (words != null)
                    {
                        int iFactor = 0;
                        int iCycleTime;
                        Int32.TryParse(_tbCycleTime.Text, out iCycleTime);
                        Int32.TryParse(words[1], out iFactor);
                        // "x" multiplies and any other operator divides: a master cycle of 1000
                        // with "x 2" gives 2000, with "/ 4" gives 250, and with "/ 3" gives 333 by
                        // integer division.
                        if (words[0] == "x")//watchdog runs quicker as master
                        {
                            sSync0CylceTime = ((int)(iCycleTime * iFactor)).ToString();
                        }
                        else//watchdog runs slower as master
                        {
                            // A zero divisor keeps the previous cycle time instead of dividing.
                            if (iFactor != 0)
                                sSync0CylceTime = ((int)(iCycleTime / iFactor)).ToString();
                        }
                    }
                }

                // The control and the parameter change only when the derived text differs, which
                // avoids needless writes.
                if (_numCycleTimeSync0.Text != sSync0CylceTime)
                {
                    _numCycleTimeSync0.Text = sSync0CylceTime;
                    if (!_bReloadActive)
                    {
                        IConnector con = _ParentFrame.GetConnector(ConnectorId, true);
                        if (con != null)
                        {
                            if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
                                con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME).Value = sSync0CylceTime;
                        }
                    }
                    else
                    {
                        // During Reload the connector is opened for modification only if the
                        // stored value actually differs from the derived one.
                        IConnector con = _ParentFrame.GetConnector(ConnectorId, false);
                        if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
                        {
                            if (con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME).Value != sSync0CylceTime)
                            {
                                con = _ParentFrame.GetConnector(ConnectorId, true);
                                con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME).Value = sSync0CylceTime;
                            }
                        }
                    }
                }
                // The cycle time can be typed only for a user-defined cycle in expert mode.
                if (_rbSync0UserDefined.Checked && _ckbExpert.Checked)
                    _numCycleTimeSync0.Enabled = true;
                else
                    _numCycleTimeSync0.Enabled = false;

                _cbSync0UnitCycle.Text = sSync0CycleFactor;
                
            }
            else
            {
                // With DC off, the cycle time and factor are blanked and locked.
                _numCycleTimeSync0.Enabled = false;
                _numCycleTimeSync0.Text = "";
                _cbSync0UnitCycle.Text = "";
            }
            // The shift time follows the factor: a cycle of 2000 with "/ 2" gives 1000, and with
            // "x 3" gives 6000.
            if(!string.IsNullOrEmpty(sSync0ShiftFactor))
            {
                char[] delimiterChars = { ' ' };
                string[] words = null;
                words = sSync0ShiftFactor.Split(delimiterChars, 2);//split into factor and number
                if (words != null)
                {
                    int iFactor = 0;
                    Int32.TryParse(words[1], out iFactor);
                    if (words[0] == "x")     //shift time up
                    {
                        _numShiftTime0.Value = _numCycleTimeSync0.Value * iFactor;
                    }
                    else    //shift time down
                    {
                        if (iFactor != 0)
                            _numShiftTime0.Value = _numCycleTimeSync0.Value / iFactor;
                    }
                }
                
            }
            _ckBSync0.Enabled = _ckbDCEnable.Checked;
            // The shift time can be typed only when DC and Sync0 are on and no shift factor
            // dictates it.
            _numShiftTime0.Enabled = _ckbDCEnable.Checked && _ckBSync0.Checked && string.IsNullOrEmpty(sSync0ShiftFactor);
            _rbSync0UnitCycle.Enabled = _ckbExpert.Checked && _ckbDCEnable.Checked && _ckBSync0.Checked;
            _rbSync0UserDefined.Enabled = _ckbExpert.Checked && _ckbDCEnable.Checked && _ckBSync0.Checked;
            // The factor list is usable only in expert mode, with DC and Sync0 on and the
            // unit-cycle option chosen.
            _cbSync0UnitCycle.Enabled = _ckbExpert.Checked && _ckbDCEnable.Checked && _ckBSync0.Checked && _rbSync0UnitCycle.Checked;

            _bUpdateRecursive = false;
        }
        /// <summary>
        /// Sync1 version of the derivation, with one difference: "x" factors multiply the Sync0
        /// cycle time, while "/" factors divide the master cycle time. A missing
        /// ETC_DC_SYNC1CYCLETIME parameter is created outside Reload. It needs sSync0CylceTime to
        /// be current, so callers run UpdateControlsSync0 first.
        /// </summary>
        private void UpdateControlsSync1()
        {
            if (_bUpdateRecursive)
                return;
            _bUpdateRecursive = true;
            int iTest = 0;
            if (_ckbDCEnable.Checked)
            {
                char[] delimiterChars = { ' ' };
                string[] words = null;
                // Same user-defined fallback as Sync0: an empty or zero time takes the master
                // cycle time.
                if (sSync1CycleFactor == "")
                {
                    _rbSync1UserDefined.Checked = true;
                    Int32.TryParse(sSync1CylceTime, out iTest);
                    if (sSync1CylceTime == "" || iTest == 0)
                        sSync1CylceTime = _tbCycleTime.Text;
                }
                else
                {
                    _rbSync1UnitCycle.Checked = true;
                    words = sSync1CycleFactor.Split(delimiterChars, 2);//split into factor and number
                    if (words != null)
                    {
                        int iFactor = 0;
                        int iCycleTime;
                        Int32.TryParse(words[1], out iFactor);
                        if (words[0] == "x")//factor is multiplyer
                        {
                            // A Sync0 cycle of 2000 with "x 3" gives a Sync1 cycle of 6000.
                            Int32.TryParse(sSync0CylceTime, out iCycleTime);
                            sSync1CylceTime = ((int)(iCycleTime * iFactor)).ToString();
                        }
                        else//factor is divider
                        {
                            // A master cycle of 1000 with "/ 2" gives 500. A zero divisor keeps
                            // the previous value.
                            if (iFactor != 0)
                            {
                                Int32.TryParse(_tbCycleTime.Text, out iCycleTime);
                                sSync1CylceTime = ((int)(iCycleTime / iFactor)).ToString();
                            }
                        }
                    }
                }

                if (_numCycleTimeSync1.Text != sSync1CylceTime)
                {
                    _numCycleTimeSync1.Text = sSync1CylceTime;
                    if (!_bReloadActive)
                    {
                        IConnector con = _ParentFrame.GetConnector(ConnectorId, true);
                        if (con != null)
                        {
                            if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLETIME))
                                con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME).Value = sSync1CylceTime;
                            else
                            {
                                // Unlike Sync0, a missing Sync1 cycle-time parameter is created
                                // here, in the distributed-clock section.
                                IParameter parameter = CreateSyncParameter(con, ETCConstants.ETC_DC_SYNC1CYCLETIME, ETCConstants.ETC_NAME_DC_SYNC1CYCLETIME, "std:DWORD");
                                if(parameter != null)
                                    parameter.Value = sSync1CylceTime;
                            }
                        }
                    }
                    else
                    {
                        IConnector con = _ParentFrame.GetConnector(ConnectorId, false);
                        if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLETIME))
                        {
                            if (con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME).Value != sSync1CylceTime)
                            {
                                con = _ParentFrame.GetConnector(ConnectorId, true);
                                con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME).Value = sSync1CylceTime;
                            }
                        }
                    }
                }
                if (_rbSync1UserDefined.Checked && _ckbExpert.Checked)
                    _numCycleTimeSync1.Enabled = true;
                else
                    _numCycleTimeSync1.Enabled = false;

                _cbSync1UnitCycle.Text = sSync1CycleFactor;
            }
            else
            {
                _numCycleTimeSync1.Enabled = false;
                _numCycleTimeSync1.Text = "";
                _cbSync1UnitCycle.Text = "";
            }
            // The Sync1 shift time is derived from the Sync1 cycle time by the same "x" / "/" rule
            // as Sync0.
            if(!string.IsNullOrEmpty(sSync1ShiftFactor))
            {
                char[] delimiterChars = { ' ' };
                string[] words = null;
                words = sSync1ShiftFactor.Split(delimiterChars, 2);//split into factor and number
                if (words != null)
                {
                    int iFactor = 0;
                    Int32.TryParse(words[1], out iFactor);
                    if (words[0] == "x")     //shift time up
                    {
                        _numShiftTime1.Value = _numCycleTimeSync1.Value * iFactor;
                    }
                    else    //shift time down
                    {
                        if (iFactor != 0)
                            _numShiftTime1.Value = _numCycleTimeSync1.Value / iFactor;
                    }
                }
                
            }
            _ckbSync1.Enabled = _ckbDCEnable.Checked;
            _numShiftTime1.Enabled = _ckbDCEnable.Checked && _ckbSync1.Checked && string.IsNullOrEmpty(sSync1ShiftFactor);
            _rbSync1UnitCycle.Enabled = _ckbExpert.Checked && _ckbDCEnable.Checked && _ckbSync1.Checked;
            _rbSync1UserDefined.Enabled = _ckbExpert.Checked && _ckbDCEnable.Checked && _ckbSync1.Checked;
            _cbSync1UnitCycle.Enabled = _ckbExpert.Checked && _ckbDCEnable.Checked && _ckbSync1.Checked && _rbSync1UnitCycle.Checked;

            _bUpdateRecursive = false;
        }

        /// <summary>
        /// Rebuilds the preset combo from _dcsettings and selects the preset that matches the
        /// current controls. A preset matches when its DC, Sync0 and Sync1 enable flags equal the
        /// checkboxes and its factors and times agree. Preset times are compared as 1000 times the
        /// control values. When nothing matches, a user-defined entry is added and selected. All
        /// exceptions are swallowed.
        /// </summary>
        private void ShowDcComboBox()
        {
            try
            {
                // Items are rebuilt on every call, so combo indices always line up with
                // _dcsettings.
                _cbSelectDC.Items.Clear();
                bool bDCFound = false;
                bool bSelectionDone = false;
                bool bSettingFound = false;
                bool bEquals;
                foreach (DistributedClockItem dc in _dcsettings)
                {
                    bEquals = true;
                    int newIndex = _cbSelectDC.Items.Add(dc.stDescription);
                    // Matching continues until the saved preset index is found. The selection
                    // therefore ends on the saved preset if it matches, otherwise on the last
                    // matching one. With presets 0 and 2 both matching and 2 saved, 0 is selected
                    // first and then 2.
                    if (!bSelectionDone || !bSettingFound)
                    {
                        if (_ckBSync0.Checked)
                        {
                            string stFac0 = string.Empty;
                            if (dc.bSync0FactorSpecified)
                            {
                                // With iSync0Factor 0 the preset factor comes from
                                // iCycleTimeSync0Factor, as in Reload. With iCycleTimeSync0Factor
                                // 0 the preset holds a fixed time instead, and the "x 1" string is
                                // not compared.
                                if (dc.iSync0Factor == 0) //divider
                                {
                                    int value = dc.iCycleTimeSync0Factor;
                                    if (value >= 0)//multiplier
                                        stFac0 = "x " + value.ToString();
                                    else
                                        stFac0 = "/ " + ((-1) * value).ToString();
                                }
                                else if (dc.iCycleTimeSync0Factor == 0)
                                {
                                    stFac0 = "x 1";
                                }
                                else
                                    stFac0 = "x " + dc.iSync0Factor.ToString();
                            }
                            int fsTemp0 = (int)(this._numShiftTime0.Value);
                            uint icyclesync0temp = (uint)this._numCycleTimeSync0.Value;
                            // Since && binds tighter than ||, any one of three conditions rejects
                            // a preset. First, a factor preset whose factor string differs, or a
                            // user-defined cycle is active. Second, a fixed-time preset whose
                            // iSync0Factor / 1000 differs from the cycle control. Third, no shift
                            // factor and shift control × 1000 differs from the preset shift, for
                            // example 5 against 5000 matches.
                            if ((stFac0 != sSync0CycleFactor || _rbSync0UserDefined.Checked) && dc.bSync0FactorSpecified && dc.iCycleTimeSync0Factor != 0 ||
                                (dc.iCycleTimeSync0Factor == 0 && dc.bSync0FactorSpecified && (decimal)(dc.iSync0Factor / 1000) != _numCycleTimeSync0.Value) ||
                                (fsTemp0 * 1000 != dc.iShiftTimeSync0 && !dc.bShiftTime0FactorSpecified))
                            {
                                bEquals = false;
                            }
                        }
                        if(_ckbSync1.Checked)
                        {
                            string stFac1 = string.Empty;
                            // The Sync1 factor string is built whether or not the preset specifies
                            // a factor; only the comparison below checks bSync1FactorSpecified.
                            if (dc.iSync1Factor == 0)//divider
                            {
                                int value = dc.iCycleTimeSync1Factor;
                                if (value >= 0)
                                    stFac1 = "x " + value.ToString();
                                else
                                    stFac1 = "/ " + ((-1) * value).ToString();
                            }
                            else if (dc.iCycleTimeSync1Factor == 0)
                            {
                                stFac1 = "x 1";
                            }
                            else
                                stFac1 = "x " + dc.iSync1Factor.ToString();
                            int fsTemp1 = (int)(this._numShiftTime1.Value);
                            uint icyclesync1temp = (uint)this._numCycleTimeSync1.Value;
                            // For Sync1 a preset without a factor but with a nonzero iSync1Factor
                            // is compared as a time: a cycle of 4 matches 4000. The shift time is
                            // compared as for Sync0.
                            if ((stFac1 != sSync1CycleFactor || _rbSync1UserDefined.Checked) && dc.bSync1FactorSpecified && dc.iCycleTimeSync1Factor != 0 ||
                                (!dc.bSync1FactorSpecified && (icyclesync1temp * 1000) != dc.iSync1Factor && dc.iSync1Factor != 0) || fsTemp1 * 1000 != dc.iShiftTimeSync1 && !dc.bShiftTime1FactorSpecified)
                            {
                                bEquals = false;  
                            }
                        }
                        bool b;
                        // _bReloadActive is raised while selecting, so setting SelectedIndex does
                        // not run _cbSelectDC_SelectedIndexChanged and reapply the preset. The
                        // finally block restores the caller's value even on error.
                        b = _bReloadActive;
                        try
                        {
                            _bReloadActive = true;
                            // Enable flags must agree exactly before factor and time equality
                            // counts.
                            if (dc.bDCEnabled == _ckbDCEnable.Checked && dc.bSync0Enabled == _ckBSync0.Checked && dc.bSync1Enabled == _ckbSync1.Checked)
                            {
                                if (bEquals)
                                {
                                    if (!bSettingFound)
                                    {
                                        string stItem = Strings.UserDefinedDCSettings;
                                        if (_cbSelectDC.Items.Contains(stItem))
                                            _cbSelectDC.Items.Remove(stItem);

                                        _cbSelectDC.SelectedIndex = newIndex;
                                        bDCFound = true;
                                        bSelectionDone = true;
                                    }
                                    // Only an exact match on the saved index stops further
                                    // re-selection.
                                    if (newIndex == this._iSelectedDCSetting)
                                        bSettingFound = true;
                                }
                            }
                        }
                        finally
                        {
                            _bReloadActive = b;
                        }
                    }
                }
                // Groups as (no match and at least one preset) or (nothing selected and combo
                // enabled). Outside Reload, selecting the added entry reaches
                // _cbSelectDC_SelectedIndexChanged, which finds no preset with that text and only
                // marks the project changed.
                if (!bDCFound && _cbSelectDC.Items.Count > 0 || !bSelectionDone && _cbSelectDC.Enabled)
                {
                    string stItem = Strings.UserDefinedDCSettings;
                    if (!_cbSelectDC.Items.Contains(stItem))
                        _cbSelectDC.Items.Add(stItem);
                    _cbSelectDC.SelectedItem = stItem;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks a pending change for Save and requests the connector for modification.
        /// </summary>
        private void SetProjectChange()
        {
            _bChange = true;
            IConnector connector = this._ParentFrame.GetConnector(ConnectorId, true);
        }

        /// <summary>
        /// DC enable affects both sync channels and the preset match, so all three are refreshed.
        /// </summary>
        private void _ckbDCEnable_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            SetProjectChange();
            UpdateControlsSync0();
            UpdateControlsSync1();
            ShowDcComboBox();
        }

        /// <summary>
        /// Sync0 enable changes Sync0 control states and the preset match; Sync1 is left as is.
        /// </summary>
        private void _ckBSync0_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            SetProjectChange();
            UpdateControlsSync0();
            ShowDcComboBox();
        }

        /// <summary>
        /// Switching to unit-cycle mode with no factor yet takes the default factor, without
        /// quotes, so UpdateControlsSync0 can derive a time.
        /// </summary>
        private void _rbSync0UnitCycle_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            if (_rbSync0UnitCycle.Checked == true)
            {
                if (sSync0CycleFactor == "")
                    sSync0CycleFactor = ETCConstants.ETC_DEFAULTSYNC0FACTOR.Replace("'", "");
                _cbSync0UnitCycle.Text = sSync0CycleFactor;
				SetProjectChange();
				UpdateControlsSync0();
                ShowDcComboBox();
            }
        }

        /// <summary>
        /// Adds a read/write parameter to the "Distributed_Clocks" section, creating the section
        /// when needed. The given name becomes the parameter's description. It returns null when no
        /// section could be obtained, and every caller checks for that before setting a value.
        /// </summary>
        private IParameter CreateSyncParameter(IConnector con, long lId, string stName, string stType)
        {
            IParameterSection2 section = null;
            IParameterSet2 paramSet = null;
            IStringTable table = null;
            try
            {
                // The parameter set must support IParameterSet2 for its string table; a failed
                // cast is swallowed here.
                paramSet = (IParameterSet2)con.HostParameterSet;
                table = paramSet.StringTable;
            }
            catch
            { }
            section = SectionHelper.GetOrCreateSection(paramSet, null, "Distributed_Clocks");

            if (section != null)
            {
                IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");
                IStringRef stringRefParamDesc = table.CreateStringRef("", "", stName);
                IParameter parameter = null;

                parameter = paramSet.AddParameter(
                                        lId,
                                        (IStringRef)stringRefParamDesc,
                                        (IStringRef)stringRefNoDesc,
                                        AccessRight.Read | AccessRight.Write,
                                        AccessRight.Read | AccessRight.Write,
                                        ChannelType.None,
                                        stType,
                                        (IParameterSection)section);

                return parameter;
            }
            // Without a section no parameter is created.
            return null;
        }

        /// <summary>
        /// Stores the chosen Sync0 factor and recomputes both channels, because Sync1 "x" factors
        /// depend on the Sync0 cycle time.
        /// </summary>
        private void _cbSync0UnitCycle_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            if (_cbSync0UnitCycle.SelectedIndex >= 0)
            {
                sSync0CycleFactor = _cbSync0UnitCycle.Items[_cbSync0UnitCycle.SelectedIndex].ToString();
                SetProjectChange();
                UpdateControlsSync0();
                UpdateControlsSync1();
                ShowDcComboBox();
            }
        }

        /// <summary>
        /// Choosing user-defined clears both the factor and the shift factor, so the cycle and
        /// shift times become editable and Save removes the stored shift factor.
        /// </summary>
        private void _rbSync0UserDefined_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            if (_rbSync0UserDefined.Checked == true)
            {
                sSync0CycleFactor = "";
                sSync0ShiftFactor = string.Empty;
                _cbSync0UnitCycle.Text = sSync0CycleFactor;
                SetProjectChange();
                UpdateControlsSync0();
                ShowDcComboBox();
            }
        }


        /// <summary>
        /// Stores a typed Sync0 cycle time immediately, but only into an existing parameter, then
        /// clears any error mark and re-matches presets. Exceptions, for example from the unsigned
        /// cast, are swallowed.
        /// </summary>
        private void _tbCycleTimeSync0_TextChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            try
            {
                uint icyclesync0temp = (uint)this._numCycleTimeSync0.Value;
                IConnector con = this._ParentFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
                    {
                        sSync0CylceTime = icyclesync0temp.ToString();
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC0CYCLETIME).Value = sSync0CylceTime;
                    }
                    errorProvider.SetError(_numCycleTimeSync0, null);
                }
                ShowDcComboBox();
            }
            catch { }
        }

        /// <summary>
        /// Public entry that adapts a slave connector to a master cycle time. It first recalculates
        /// the sync settings through ETCHelper when a Sync0 cycle time exists. It then scans the
        /// SDO parameters for the index 24770 sub-index 1/2 pair and the IDN parameters for IDNs 1
        /// and 2. A null connector does nothing.
        /// </summary>
        public void UpdateSlaveData(IConnector con, int iMasterCycleTime)
        {
            int iNoOfSdoAddresses = 0;
            int iNoOfIdnAddresses = 0;
			ILanguageModelManager languageModel = SystemInstances.LanguageModelMgr;
			IConverterFromIEC iecConverter = languageModel.GetConverterFromIEC();

            if (con == null)
                return;

            if (con.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME))
                ETCHelper.CalcSyncSettings(con, iMasterCycleTime, false);

            //sdos
            string stValue;
            // The SDO parameters occupy consecutive ids starting at ETC_SDO_START_ADDRESS, and the
            // count parameter says how many. A missing or unparsable count skips the scan.
            if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS))
            {
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS).Value;
                if (stValue != null)
                {
                    if (stValue != "")
                        Int32.TryParse(stValue, out iNoOfSdoAddresses);
                }
            }
            IParameter RefParameterSend = null;
            // Missing parameters are skipped, and an exception on one entry does not stop the
            // scan.
            for (int i = 0; i < iNoOfSdoAddresses; i++)
            {
                long lSdoAddress = ETCConstants.ETC_SDO_START_ADDRESS + i;
                IParameter parameter = con.HostParameterSet.GetParameter(lSdoAddress);
                try
                {
                    if (parameter != null)
					{
						uint nSdoIndex = 0;
						ushort nSdoSubIndex = 0;
						string stHelp;
						stHelp = parameter.SubElements[ETCConstants.CAN_PARAMETER_SDO_INDEX].Value;
						if(stHelp != null && stHelp != "")
                    		ConvertHelper.ConvertToUInt32(iecConverter, stHelp, out nSdoIndex);
						stHelp = parameter.SubElements[ETCConstants.CAN_PARAMETER_SDO_SUBINDEX].Value;
						if(stHelp != null && stHelp != "")
							ConvertHelper.ConvertToUInt16(iecConverter, stHelp, out nSdoSubIndex);
                        // Sub-index 1 must appear before sub-index 2 in the scan; otherwise
                        // RefParameterSend is still null and nothing is written.
                        if (nSdoIndex == 24770 && nSdoSubIndex == 1)
                            RefParameterSend = parameter;
                        if (nSdoIndex == 24770 && nSdoSubIndex == 2)
                        {
                            if(RefParameterSend != null && parameter.SubElements[ETCConstants.CAN_PARAMETER_SDO_VALUE].Value == "253")
                            {
                                // Integer division: a master cycle time of 4000 gives "4", and
                                // 2500 gives "2".
                                int iFactor = iMasterCycleTime / 1000;
                                RefParameterSend.SubElements[ETCConstants.CAN_PARAMETER_SDO_VALUE].Value = iFactor.ToString();  //Parameter "Set Send Cycle Time" (SendCycleSetting
                            }
                        }
					}
                }
                catch
                {
                }
            }

            //idns
            if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS))
            {
                // IDN parameters follow the same consecutive-id scheme from ETC_IDN_START_ADDRESS.
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS).Value;
                if (!string.IsNullOrEmpty(stValue))
                {
                    Int32.TryParse(stValue, out iNoOfIdnAddresses);
                }
            }
            for (int i = 0; i < iNoOfIdnAddresses; i++)
            {
                long lIdnAddress = ETCConstants.ETC_IDN_START_ADDRESS + i;
                IParameter parameter = con.HostParameterSet.GetParameter(lIdnAddress);
                try
                {
                    if (parameter != null)
					{
						uint nIdn = 0;
						stValue = parameter.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_IDN].Value;
						if(!string.IsNullOrEmpty(stValue))
						{
							ConvertHelper.ConvertToUInt32(iecConverter, stValue, out nIdn);
                    		// IDNs 1 and 2 receive the master cycle time unchanged as text.
                    		if (nIdn == 1 || nIdn == 2)
                        	    parameter.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_VALUE].Value = iMasterCycleTime.ToString();
						}
					}
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Public check of a slave object identified by guid and project. It reads the slave
        /// read-only and lets ETCHelper.CalcSyncSettings(…, true) test the sync settings against
        /// the master cycle time. Only when that returns false is the object opened for
        /// modification, updated by UpdateSlaveData and stored.
        /// </summary>
        public void CheckData(Guid guidSlave, int nProjectHandle)
        {
            // Starts true, so a slave without connectors, master or cycle-time parameters is never
            // modified.
            bool bRet = true;
            IConnector conMaster = null;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidSlave);
            if (mo != null)
            {
                IDeviceObject devSlave = (IDeviceObject)mo.Object;
                if (devSlave.Connectors.Count > 0)
                {
                    IConnector conSlave = devSlave.Connectors[0];
                    conMaster = ETCHelper.GetConnectorMaster(guidSlave, nProjectHandle);
                    if (conSlave != null && conMaster != null)
                    {
                        if (conSlave.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC0CYCLETIME) && conMaster.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CYCLETIME))
                        {
                            int iMasterCycleTime = 0;
                            // An unparsable master cycle time is used as 0.
                            int.TryParse(conMaster.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME).Value, out iMasterCycleTime);
                            bRet = ETCHelper.CalcSyncSettings(conSlave, iMasterCycleTime, true);
                        }
                    }
                }
            }
            if (!bRet)
            {
                // conMaster is always set at this point, because bRet can become false only inside
                // the branch that assigned it.
                mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidSlave);
                if (mo != null)
                {
                    IDeviceObject devSlave = (IDeviceObject)mo.Object;
                    int iMasterCycleTime = 0;
                    if (conMaster.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CYCLETIME))
                        int.TryParse(conMaster.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME).Value, out iMasterCycleTime);
                    UpdateSlaveData(devSlave.Connectors[0], iMasterCycleTime);
                    // Stores the modified object back into the object manager.
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);
                }
            }
        }

        /// <summary>
        /// Persists the expert flag as "True" or "False" and creates any missing check and timeout
        /// parameters in the "General" section, seeded from the current controls. Afterwards the
        /// frame's pages are refreshed and the expert controls are shown or hidden.
        /// </summary>
        private void _ckbExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            IConnector conSlave = this._ParentFrame.GetConnector(ConnectorId, true);
            if (conSlave != null)
            {
                if (conSlave.HostParameterSet.Contains(ETCConstants.ETC_EXPERTSETTINGS))
                {
                    // bool.ToString gives "True" or "False", which Reload's case-insensitive
                    // "TRUE" comparison reads back correctly.
                    conSlave.HostParameterSet.GetParameter(ETCConstants.ETC_EXPERTSETTINGS).Value = _ckbExpert.Checked.ToString();
                }
                else
                {
                    IParameter parameter = conSlave.HostParameterSet.AddParameter(
                                                ETCConstants.ETC_EXPERTSETTINGS,
                                                "EnableExpertSettings",
                                                AccessRight.None,
                                                AccessRight.None,
                                                ChannelType.None,
                                                "std:BOOL");
                    if (parameter != null)
                    {
                        parameter.Value = _ckbExpert.Checked.ToString();
                    }
                }

                IParameterSection2 section = null;
                IParameterSet2 paramSet = null;
                IStringTable table = null;
                try
                {
                    paramSet = (IParameterSet2)conSlave.HostParameterSet;
                    table = paramSet.StringTable;
                }
                catch
                { }
                // All parameters created below go into the "General" section of the connector.
                section = SectionHelper.GetOrCreateSection(paramSet, null, "General");

                if (section != null)
                {
                    IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");

                    // Each parameter is created only once. Later changes go through the individual
                    // checkbox and number handlers, which write only to existing parameters.
                    if (!conSlave.HostParameterSet.Contains(ETCConstants.ETC_CHECKPRODUCTID))
                    {
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_PRODUCTCODECHECK);
                        IParameter parameter = null;


                        parameter = paramSet.AddParameter(
                                                (long)ETCConstants.ETC_CHECKPRODUCTID,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:BOOL",
                                                (IParameterSection)section);
                        if (parameter != null)
                            parameter.Value = _ckbProductID.Checked.ToString();
                    }

                    if (!conSlave.HostParameterSet.Contains(ETCConstants.ETC_CHECKVENDORID))
                    {
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_VENDORCODECHECK);
                        IParameter parameter = null;


                        parameter = paramSet.AddParameter(
                                                (long)ETCConstants.ETC_CHECKVENDORID,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:BOOL",
                                                (IParameterSection)section);
                        if (parameter != null)
                            parameter.Value = _ckbVendorID.Checked.ToString();
                    }
                    if (!conSlave.HostParameterSet.Contains(ETCConstants.ETC_SDOTIMEOUT))
                    {
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", "Timeout SDO Access");
                        IParameter parameter = null;


                        parameter = paramSet.AddParameter(
                                                (long)ETCConstants.ETC_SDOTIMEOUT,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:DWORD",
                                                (IParameterSection)section);
                        if (parameter != null)
                            parameter.Value = _numSDOAccess.Value.ToString();
                    }
                    if (!conSlave.HostParameterSet.Contains(ETCConstants.ETC_INITPREOPTIMEOUT))
                    {
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", "Timeout Init to Preop");
                        IParameter parameter = null;


                        parameter = paramSet.AddParameter(
                                                (long)ETCConstants.ETC_INITPREOPTIMEOUT,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:DWORD",
                                                (IParameterSection)section);
                        if (parameter != null)
                            parameter.Value = _numInitPreop.Value.ToString();
                    }
                    if (!conSlave.HostParameterSet.Contains(ETCConstants.ETC_PREOPOPTIMEOUT))
                    {
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", "Timeout Preop to Safeop");
                        IParameter parameter = null;


                        parameter = paramSet.AddParameter(
                                                (long)ETCConstants.ETC_PREOPOPTIMEOUT,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:DWORD",
                                                (IParameterSection)section);
                        if (parameter != null)
                            parameter.Value = _numPreopSafe.Value.ToString();
                    }
                }
                // Other pages of the frame are rebuilt when the frame supports it, so pages that
                // depend on the expert flag follow the change.
                if (_editor != null && ConnectorEditorFrame is IParameterSetEditorFrame2)
                {
                    IParameterSetEditorFrame2 frame2 = (IParameterSetEditorFrame2)ConnectorEditorFrame;
                    frame2.UpdatePages(_editor);
                }
                // Runs last, so ShowExpertSettings reads the parameters just created.
                this.ShowExpertSettings();
            }
        }

        /// <summary>
        /// Writes the vendor check only into an existing parameter. That parameter appears once
        /// expert mode has been switched on.
        /// </summary>
        private void _ckbVendorID_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            IConnector connector = this._ParentFrame.GetConnector(ConnectorId, true);
            if (connector != null)
            {
                if (connector.HostParameterSet.Contains(ETCConstants.ETC_CHECKVENDORID))
                {
                    connector.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKVENDORID).Value = this._ckbVendorID.Checked.ToString();
                }
            }
        }

        /// <summary>
        /// Same rule for the product check: nothing is written before the expert handler created
        /// the parameter.
        /// </summary>
        private void _ckbProductID_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            IConnector connector = this._ParentFrame.GetConnector(ConnectorId, true);
            if (connector != null)
            {
                if (connector.HostParameterSet.Contains(ETCConstants.ETC_CHECKPRODUCTID))
                {
                    connector.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKPRODUCTID).Value = this._ckbProductID.Checked.ToString();
                }
            }
        }

        /// <summary>
        /// Timeouts are written as decimal text, for example "3000", and only into parameters that
        /// already exist.
        /// </summary>
        private void _numSDOAccess_ValueChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            IConnector connector = this._ParentFrame.GetConnector(ConnectorId, true);
            if (connector != null)
            {
                if (connector.HostParameterSet.Contains(ETCConstants.ETC_SDOTIMEOUT))
                {
                    connector.HostParameterSet.GetParameter(ETCConstants.ETC_SDOTIMEOUT).Value = _numSDOAccess.Value.ToString();
                }
            }
        }

        private void _numInitPreop_ValueChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            IConnector connector = this._ParentFrame.GetConnector(ConnectorId, true);
            if (connector != null)
            {
                if (connector.HostParameterSet.Contains(ETCConstants.ETC_INITPREOPTIMEOUT))
                {
                    connector.HostParameterSet.GetParameter(ETCConstants.ETC_INITPREOPTIMEOUT).Value = _numInitPreop.Value.ToString();
                }
            }
        }

        private void _numPreopSafe_ValueChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            IConnector connector = this._ParentFrame.GetConnector(ConnectorId, true);
            if (connector != null)
            {
                if (connector.HostParameterSet.Contains(ETCConstants.ETC_PREOPOPTIMEOUT))
                {
                    connector.HostParameterSet.GetParameter(ETCConstants.ETC_PREOPOPTIMEOUT).Value = _numPreopSafe.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Sync1 enable affects only the Sync1 controls and the preset match.
        /// </summary>
        private void _ckbSync1_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            SetProjectChange();
            UpdateControlsSync1();
            ShowDcComboBox();
        }

        /// <summary>
        /// Same default-factor rule as for Sync0 when switching Sync1 to unit-cycle mode.
        /// </summary>
        private void _rbSync1UnitCycle_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            if (_rbSync1UnitCycle.Checked == true)
            {
                if (sSync1CycleFactor == "")
                    sSync1CycleFactor = ETCConstants.ETC_DEFAULTSYNC0FACTOR.Replace("'", "");
                _cbSync1UnitCycle.Text = sSync1CycleFactor;
				SetProjectChange();
				UpdateControlsSync1();
                ShowDcComboBox();
            }
        }

        /// <summary>
        /// User-defined Sync1 clears the factor and the shift factor so both times can be typed.
        /// </summary>
        private void _rbSync1UserDefined_CheckedChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            if (_rbSync1UserDefined.Checked == true)
            {
                sSync1CycleFactor = "";
                sSync1ShiftFactor = string.Empty;
                _cbSync1UnitCycle.Text = sSync1CycleFactor;
                SetProjectChange();
                UpdateControlsSync1();
                ShowDcComboBox();
            }
        }

        /// <summary>
        /// Unlike the Sync0 factor handler, this recomputes only Sync1, since no other value
        /// depends on it.
        /// </summary>
        private void _cbSync1UnitCycle_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            if (_cbSync1UnitCycle.SelectedIndex >= 0)
            {
                sSync1CycleFactor = _cbSync1UnitCycle.Items[_cbSync1UnitCycle.SelectedIndex].ToString();
                SetProjectChange();
                UpdateControlsSync1();
                ShowDcComboBox();
            }
        }

        /// <summary>
        /// Validates and stores a typed Sync1 cycle time. The value must be nonzero and leave a
        /// remainder of at most 1 when divided by the Sync0 cycle time. With Sync0 at 1000, the
        /// values 3000 and 3001 pass and 2500 is rejected with an error mark and not stored.
        /// </summary>
        private void _tbCycleTimeSync1_TextChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            try
            {
                uint icyclesync1temp = (uint)this._numCycleTimeSync1.Value;
                uint icyclesync0temp;
                UInt32.TryParse(sSync0CylceTime, out icyclesync0temp);
                // On rejection the method returns before touching the connector, so the stored
                // value and sSync1CylceTime keep their previous state.
                if (icyclesync1temp % icyclesync0temp > 1 || icyclesync1temp == 0)
                {
                    errorProvider.SetError(_numCycleTimeSync1, Strings.Error_Value_not_allowed);
                    return;
                }
                // Presets are re-matched before storing, using the control value just validated.
                ShowDcComboBox();
                IConnector connector = this._ParentFrame.GetConnector(ConnectorId, true);
                if (connector != null)
                {
                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_SYNC1CYCLETIME))
                    {
                        // The field is updated together with the parameter, whether the parameter
                        // existed or was just created.
                        sSync1CylceTime = icyclesync1temp.ToString();
                        connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_SYNC1CYCLETIME).Value = sSync1CylceTime;
                    }
                    else
                    {
                        sSync1CylceTime = icyclesync1temp.ToString();
                        IParameter parameter = CreateSyncParameter(connector, ETCConstants.ETC_DC_SYNC1CYCLETIME, ETCConstants.ETC_NAME_DC_SYNC1CYCLETIME, "std:DWORD");
                        if(parameter != null)
                            parameter.Value = sSync1CylceTime;
                    }
                    errorProvider.SetError(_numCycleTimeSync1, null);
                }
            }
            catch { }
        }

        /// <summary>
        /// Reassigns PDOs to sync managers according to a preset's oversampling data. It loads the
        /// PDO configuration, collects sync manager indices by type and lets the loader compute
        /// each PDO's expected sync manager. It then unassigns PDOs and reassigns only those the
        /// preset lists, saving the assignment and mapping per PDO. Presets without sync manager
        /// entries change nothing.
        /// </summary>
        private void ChangeOversamplingData(DistributedClockItem dcSetting)
        {
            if (dcSetting.liSm.Count > 0)
            {
                ArrayList pdos = new ArrayList();
                LoadSavePDOData loadSavePDORoutine = new LoadSavePDOData();
                IConnector con = this.ConnectorEditorFrame.GetConnector(ConnectorId, true);
                loadSavePDORoutine.LoadDataFromConfig(pdos, con);

                ETCStructSyncChannel[] syncMans = SyncManager.GetSyncManagersFromDevice(con);
                int iIndex = 0;
                ArrayList aOutput = new ArrayList();
                ArrayList aInput = new ArrayList();
                aOutput.Clear();
                aInput.Clear();
                // Sync managers of type 1 become candidates for RX PDOs and type 0 for TX PDOs;
                // other types are only counted in the index.
                foreach (ETCStructSyncChannel sm in syncMans )
                {
                    if (sm.byType == 1)
                        aOutput.Add(iIndex); //Output
                    if (sm.byType == 0)
                        aInput.Add(iIndex); //Input
                    iIndex++;
                }

                loadSavePDORoutine.SetExcpectedSyncMan(pdos, PDOTYPE.RX, aOutput);
                loadSavePDORoutine.SetExcpectedSyncMan(pdos, PDOTYPE.TX, aInput);

                foreach (PDOITEM item in pdos)
                {
                    foreach (DistributedClockSm dcSm in dcSetting.liSm)
                    {
                        // If any preset sync manager lists PDOs, every PDO is first unassigned
                        // with -1.
                        if (dcSm.liSmPdo.Count > 0)
                            item.iSm = -1;
                    }
                    foreach (DistributedClockSm dcSm in dcSetting.liSm)
                    {
                        foreach (DistributedClockSmPdo dcSmPdo in dcSm.liSmPdo)
                        {
                            // A PDO gets its expected sync manager back when its index lies in
                            // [iPdo, iPdo + iPdoOsFac), or equals iPdo when iPdoOsFac is -1. For
                            // example iPdo 100 with factor 3 covers 100, 101 and 102.
                            if (((item.uiIndex >= dcSmPdo.iPdo) && (item.uiIndex < (dcSmPdo.iPdo + dcSmPdo.iPdoOsFac))) ||
                                ((dcSmPdo.iPdoOsFac == -1) && (item.uiIndex == dcSmPdo.iPdo)))
                            {
                                item.iSm = item.iExpectedSm;
                            }
                        }
                    }
                    // Both the sync manager assignment and the mapping are saved for every PDO,
                    // including those left unassigned.
                    loadSavePDORoutine.SaveSMToConfig(item, con);
                    loadSavePDORoutine.SaveMappingToConfig(pdos, item, con);
                }
            }
        }

		/// <summary>
		/// Applies the preset whose description equals the combo text. It sets oversampling, enable
		/// flags, cyclic unit bits, factors or fixed times and shift settings, then recomputes and
		/// re-matches. Control assignments here fire their handlers, because _bReloadActive is
		/// false. The project is marked changed even when no preset matched.
		/// </summary>
		private void _cbSelectDC_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_bReloadActive)
				return;
            int iIndex = 0;
            int iValue;
			foreach (DistributedClockItem dc in _dcsettings)
			{
                // The preset is found by description text, so two presets with the same
                // description resolve to the first one while iIndex keeps counting.
                if (dc.stDescription == _cbSelectDC.Text)
                {
                    ChangeOversamplingData(dc);
                    _iSelectedDCSetting = iIndex;

					// These assignments run the checkbox handlers, which recompute the sync
					// controls from the state set so far.
					_ckbDCEnable.Checked = dc.bDCEnabled;
					_ckBSync0.Checked = dc.bSync0Enabled;
					_ckbSync1.Checked = dc.bSync1Enabled;

					// The same bit layout as Reload: 0x01 cyclic unit, 0x10 latch unit 0, 0x20
					// latch unit 1.
					_ckbCyclicUnit.Checked = ((dc.byCyclicUnitControl & 0x01) != 0);
					_ckbLatchUnit0.Checked = ((dc.byCyclicUnitControl & 0x10) != 0);
					_ckbLatchUnit1.Checked = ((dc.byCyclicUnitControl & 0x20) != 0);
					
					// Unit-cycle mode is selected first; fixed-time presets switch back to
					// user-defined below.
					_rbSync1UnitCycle.Checked = true;
                    _rbSync0UnitCycle.Checked = true;

                    if (dc.bSync0FactorSpecified)
                    {
                        // Assigning a factor text selects the matching item in the drop-down list,
                        // and its SelectedIndexChanged handler stores the factor in
                        // sSync0CycleFactor. Reload added every preset factor to the list so that
                        // the text always has a match.
                        if (dc.iSync0Factor == 0)
                        {
                            iValue = dc.iCycleTimeSync0Factor;
                            if (iValue >= 0)
                                _cbSync0UnitCycle.Text = "x " + iValue.ToString();
                            else
                                _cbSync0UnitCycle.Text = "/ " + ((-1) * iValue).ToString();
                        }
                        else if (dc.iCycleTimeSync0Factor == 0)
                        {
                            // A preset with a fixed Sync0 time stores it 1000 times larger than
                            // the control shows: 2000000 appears as 2000.
                            _rbSync0UserDefined.Checked = true;
                            _numCycleTimeSync0.Text = (dc.iSync0Factor / 1000).ToString();
                        }
                        else
                            _cbSync0UnitCycle.Text = "x " + dc.iSync0Factor.ToString();
                    }
                    else
                    {
                        // Without a factor specification the preset time is applied only when
                        // Sync0 is enabled.
                        if (_ckBSync0.Checked)
                        {
                            _rbSync0UserDefined.Checked = true;
                            _numCycleTimeSync0.Text = (dc.iSync0Factor / 1000).ToString();
                        }
                    }

                    if (dc.bSync1FactorSpecified)
                    {
                        if (dc.iSync1Factor == 0)
                        {
                            iValue = dc.iCycleTimeSync1Factor;
                            if (iValue >= 0)
                                _cbSync1UnitCycle.Text = "x " + iValue.ToString();
                            else
                                _cbSync1UnitCycle.Text = "/ " + ((-1) * iValue).ToString();
                        }
                        else if (dc.iCycleTimeSync1Factor == 0)
                        {
                            _rbSync1UserDefined.Checked = true;
                            _numCycleTimeSync1.Text = (dc.iSync1Factor / 1000).ToString();
                        }
                        else
                            _cbSync1UnitCycle.Text = "x " + dc.iSync1Factor.ToString();
                    }
                    else
                    {
                        if (_ckbSync1.Checked)
                        {
                            _rbSync1UserDefined.Checked = true;
                            _numCycleTimeSync1.Text = (dc.iSync1Factor / 1000).ToString();
                        }
                    }

                    // Without a shift factor the preset shift is shown divided by 1000 and the
                    // shift factor is cleared, so the shift time stays editable.
                    if(!dc.bShiftTime0FactorSpecified)
                    {
                        _numShiftTime0.Text = (dc.iShiftTimeSync0 / 1000).ToString();
                        sSync0ShiftFactor = string.Empty;
                    }    
                    else
                    {
                        // A shift factor above zero becomes "x n"; zero or negative becomes "/ n",
                        // and "/ 0" is skipped by the zero-divisor guard when shift times are
                        // derived.
                        int factorshift0 = dc.iShiftTimeSync0Factor;
                        if (factorshift0 > 0)
                            sSync0ShiftFactor = "x " + factorshift0.ToString();
                        else
                            sSync0ShiftFactor = "/ " + ((-1) * factorshift0).ToString();
                    }
                    if (!dc.bShiftTime1FactorSpecified)
                    {
                        _numShiftTime1.Text = (dc.iShiftTimeSync1 / 1000).ToString();
                        sSync1ShiftFactor = string.Empty;
                    }
                    else
                    {
                        int factorshift1 = dc.iShiftTimeSync1Factor;
                        if (factorshift1 > 0)
                            sSync1ShiftFactor = "x " + factorshift1.ToString();
                        else
                            sSync1ShiftFactor = "/ " + ((-1) * factorshift1).ToString();
                    }
                    // Sync0 is derived before Sync1, because Sync1 multipliers use the Sync0 cycle
                    // time.
                    UpdateControlsSync0();
                    UpdateControlsSync1();
                    ShowDcComboBox();
                    // Runs the Sync1 validation, so a preset whose Sync1 time does not fit the
                    // Sync0 time is flagged at once.
                    _tbCycleTimeSync1_TextChanged(sender, e);   //check sync setttings
                }
                ++iIndex;
			}
			// Outside the loop, so even a text without a matching preset marks the project
			// changed.
			SetProjectChange();
		}

        /// <summary>
        /// Shift times are not written here. The change is only marked, and Save stores the current
        /// control value; presets are re-matched meanwhile.
        /// </summary>
        private void _tbShiftTime0_TextChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            SetProjectChange();
            ShowDcComboBox();
        }

        private void _tbShiftTime1_TextChanged(object sender, EventArgs e)
        {
            if (_bReloadActive)
                return;

            SetProjectChange();
            ShowDcComboBox();
        }

        #region IEditorPage Members


		/// <summary>
		/// The page stays open while online; its diagnosis part is shown then.
		/// </summary>
		public bool HasOnlineMode
		{
			get { return true; }
		}

		#endregion

        /// <summary>
        /// Fixed identifier used by the frame to find this page.
        /// </summary>
        public string PageIdentifier
        {
            get { return "EthercatSlaveEditorPage"; }
        }

        /// <summary>
        /// Shared handler for the three cyclic/latch boxes. The byte is rebuilt from all three
        /// boxes on every change, for example cyclic plus latch 1 gives 0x21, stored as "33". A
        /// missing parameter is created in the distributed-clock section.
        /// </summary>
        private void _ckbCyclicUnit_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector connector = this.ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (connector != null)
				{
					IParameter parameter = null;
                    if (connector.HostParameterSet.Contains(ETCConstants.ETC_DC_CYCLICUNITCONTROL))
                    {
                        parameter = connector.HostParameterSet.GetParameter(ETCConstants.ETC_DC_CYCLICUNITCONTROL);
                    }
                    else
                    {
                        parameter = CreateSyncParameter(connector, ETCConstants.ETC_DC_CYCLICUNITCONTROL, ETCConstants.ETC_NAME_DC_CYCLICUNITCONTROL, "std:BYTE");
                    }
					if(parameter != null)
					{
						// Starting from 0 means an unchecked box clears its bit.
						byte value = 0;
						if(_ckbCyclicUnit.Checked)
							value |= 0x01;
						if(_ckbLatchUnit0.Checked)
                            value |= 0x10;
                        if (_ckbLatchUnit1.Checked)
							value |= 0x20;
						parameter.Value = value.ToString();
					}

				}
			}
        }

        /// <summary>
        /// Enables the alias number box to match the checkbox. Outside Reload it sets the alias
        /// parameter's download flag and stores the current value, creating the parameter if
        /// needed.
        /// </summary>
        private void _ckbStationAlias_CheckedChanged(object sender, EventArgs e)
        {
            _numStationAlias.Enabled = _ckbStationAlias.Checked;
            if (!_bReloadActive)
            {
                // The download flag needs IParameter4; a parameter without it is left unchanged.
                IParameter4 parameter = (GetStationAliasParameter(true)) as IParameter4;
                if(parameter != null)
                {
                    parameter.SetDownload(_ckbStationAlias.Checked);
                    parameter.Value = _numStationAlias.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Writes the alias value, creating the parameter on first use. The designer also binds the
        /// alias checkbox to this handler.
        /// </summary>
        private void _numStationAlias_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IParameter parameter = GetStationAliasParameter(true);
                if (parameter != null)
                {
                    parameter.Value = _numStationAlias.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the station alias parameter. With bModify false it returns the existing
        /// parameter or null. With true it opens the connector for modification and creates a
        /// missing parameter as a read/write WORD in the "General" section. The getters for the
        /// optional flag, the three watchdog registers and the revision check follow the same
        /// pattern.
        /// </summary>
        private IParameter GetStationAliasParameter(bool bModify)
        {
            IConnector con = this.ConnectorEditorFrame.GetConnector(ConnectorId, bModify);

			// A missing connector yields null in both modes.
			if(con != null)
			{
    			// add parameters if not present
    			if(con.HostParameterSet.Contains(ETCConstants.ETC_STATIONALIAS))
				{
					return con.HostParameterSet.GetParameter(ETCConstants.ETC_STATIONALIAS);
				}
				else if(bModify)
				{
					IParameterSection2 section = null;
					IParameterSet2 paramSet = null;
					IStringTable table = null;
					try
					{
						paramSet = (IParameterSet2)con.HostParameterSet;
						table = paramSet.StringTable;
					}
					catch
					{}

					// The section is created on demand, so the first alias write can also add the
					// "General" section.
					section = SectionHelper.GetOrCreateSection(paramSet, null, "General");

					if(section != null)
					{
						IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");
						IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_STATIONALIAS);

						return paramSet.AddParameter(
                                                (long)ETCConstants.ETC_STATIONALIAS,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:WORD",
                                                (IParameterSection)section);
					}
				}
			}
			// Reached when the parameter is absent in read-only mode, or when no section could be
			// obtained.
			return null;
		}

        /// <summary>
        /// Same get-or-create pattern for the optional flag, created as BOOL.
        /// </summary>
        private IParameter GetOptionalParameter(bool bModify)
        {
            IConnector con = this.ConnectorEditorFrame.GetConnector(ConnectorId, bModify);

            if (con != null)
            {
                // add parameters if not present
                if (con.HostParameterSet.Contains(ETCConstants.ETC_OPTIONAL))
                {
                    return con.HostParameterSet.GetParameter(ETCConstants.ETC_OPTIONAL);
                }
                else if (bModify)
                {
                    IParameterSection2 section = null;
                    IParameterSet2 paramSet = null;
                    IStringTable table = null;
                    try
                    {
                        paramSet = (IParameterSet2)con.HostParameterSet;
                        table = paramSet.StringTable;
                    }
                    catch
                    { }

                    section = SectionHelper.GetOrCreateSection(paramSet, null, "General");

                    if (section != null)
                    {
                        IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_OPTIONAL);

                        return paramSet.AddParameter(
                                                (long)ETCConstants.ETC_OPTIONAL,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:BOOL",
                                                (IParameterSection)section);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern for the first watchdog register, created as WORD; Save removes it again
        /// when its box is unchecked.
        /// </summary>
        private IParameter GetRegister400Parameter(bool bModify)
        {
            IConnector con = this.ConnectorEditorFrame.GetConnector(ConnectorId, bModify);

            if (con != null)
            {
                // add parameters if not present
                if (con.HostParameterSet.Contains(ETCConstants.ETC_WATCHDOG_REG0400))
                {
                    return con.HostParameterSet.GetParameter(ETCConstants.ETC_WATCHDOG_REG0400);
                }
                else if (bModify)
                {
                    IParameterSection2 section = null;
                    IParameterSet2 paramSet = null;
                    IStringTable table = null;
                    try
                    {
                        paramSet = (IParameterSet2)con.HostParameterSet;
                        table = paramSet.StringTable;
                    }
                    catch
                    { }

                    section = SectionHelper.GetOrCreateSection(paramSet, null, "General");

                    if (section != null)
                    {
                        IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_WATCHDOG_REG0400);

                        return paramSet.AddParameter(
                                                (long)ETCConstants.ETC_WATCHDOG_REG0400,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:WORD",
                                                (IParameterSection)section);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern for the second watchdog register, created as WORD.
        /// </summary>
        private IParameter GetRegister410Parameter(bool bModify)
        {
            IConnector con = this.ConnectorEditorFrame.GetConnector(ConnectorId, bModify);

            if (con != null)
            {
                // add parameters if not present
                if (con.HostParameterSet.Contains(ETCConstants.ETC_WATCHDOG_REG0410))
                {
                    return con.HostParameterSet.GetParameter(ETCConstants.ETC_WATCHDOG_REG0410);
                }
                else if (bModify)
                {
                    IParameterSection2 section = null;
                    IParameterSet2 paramSet = null;
                    IStringTable table = null;
                    try
                    {
                        paramSet = (IParameterSet2)con.HostParameterSet;
                        table = paramSet.StringTable;
                    }
                    catch
                    { }

                    section = SectionHelper.GetOrCreateSection(paramSet, null, "General");

                    if (section != null)
                    {
                        IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_WATCHDOG_REG0410);

                        return paramSet.AddParameter(
                                                (long)ETCConstants.ETC_WATCHDOG_REG0410,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:WORD",
                                                (IParameterSection)section);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern for the third watchdog register, created as WORD.
        /// </summary>
        private IParameter GetRegister420Parameter(bool bModify)
        {
            IConnector con = this.ConnectorEditorFrame.GetConnector(ConnectorId, bModify);

            if (con != null)
            {
                // add parameters if not present
                if (con.HostParameterSet.Contains(ETCConstants.ETC_WATCHDOG_REG0420))
                {
                    return con.HostParameterSet.GetParameter(ETCConstants.ETC_WATCHDOG_REG0420);
                }
                else if (bModify)
                {
                    IParameterSection2 section = null;
                    IParameterSet2 paramSet = null;
                    IStringTable table = null;
                    try
                    {
                        paramSet = (IParameterSet2)con.HostParameterSet;
                        table = paramSet.StringTable;
                    }
                    catch
                    { }

                    section = SectionHelper.GetOrCreateSection(paramSet, null, "General");

                    if (section != null)
                    {
                        IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_WATCHDOG_REG0420);

                        return paramSet.AddParameter(
                                                (long)ETCConstants.ETC_WATCHDOG_REG0420,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:WORD",
                                                (IParameterSection)section);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern for the revision check, created as BYTE holding the selected combo index.
        /// </summary>
        private IParameter GetCheckRevsionParameter(bool bModify)
        {
            IConnector con = this.ConnectorEditorFrame.GetConnector(ConnectorId, bModify);

            if (con != null)
            {
                // add parameters if not present
                if (con.HostParameterSet.Contains(ETCConstants.ETC_CHECKREVISIONNBR))
                {
                    return con.HostParameterSet.GetParameter(ETCConstants.ETC_CHECKREVISIONNBR);
                }
                else if (bModify)
                {
                    IParameterSection2 section = null;
                    IParameterSet2 paramSet = null;
                    IStringTable table = null;
                    try
                    {
                        paramSet = (IParameterSet2)con.HostParameterSet;
                        table = paramSet.StringTable;
                    }
                    catch
                    { }

                    section = SectionHelper.GetOrCreateSection(paramSet, null, "General");

                    if (section != null)
                    {
                        IStringRef stringRefNoDesc = table.CreateStringRef("", "", "");
                        IStringRef stringRefParamDesc = table.CreateStringRef("", "", ETCConstants.ETC_DESCR_REVISIONNBRCHECK);

                        return paramSet.AddParameter(
                                                (long)ETCConstants.ETC_CHECKREVISIONNBR,
                                                (IStringRef)stringRefParamDesc,
                                                (IStringRef)stringRefNoDesc,
                                                AccessRight.Read | AccessRight.Write,
                                                AccessRight.Read | AccessRight.Write,
                                                ChannelType.None,
                                                "std:BYTE",
                                                (IParameterSection)section);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the optional flag as "True" or "False", which ShowAliasAddress reads back with
        /// Boolean.TryParse, and makes the download flag follow it. The alias panel is then
        /// refreshed, since an optional slave always shows its alias.
        /// </summary>
        private void _ckbOptional_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IParameter4 parameter = (GetOptionalParameter(true)) as IParameter4;
                if (parameter != null)
                {
                    parameter.SetDownload(_ckbOptional.Checked);
                    parameter.Value = _ckbOptional.Checked.ToString();
                }
                // Called outside Reload, so ShowAliasAddress keeps the checkbox value the user
                // just set.
                ShowAliasAddress();
            }
        }

        /// <summary>
        /// Sends the alias value to the slave at the current ETC address through the master's
        /// online service. The page is disabled while the request is pending; ServiceFinished
        /// re-enables it. A refused send or an exception closes the service at once.
        /// </summary>
        private void _btWriteEEprom_Click(object sender, EventArgs e)
        {
            try
            {
                IConnector conMaster = _editor.GetConnectorMaster();
                if (conMaster != null)
                {
                    IMetaObject mo = ((IDeviceObject)conMaster.GetDeviceObject()).MetaObject;
                    if (mo != null)
                    {
                        // The service is addressed through the master device's object guid and the
                        // slave's configured ETC address.
                        _service.MasterGuid = mo.ObjectGuid;
                        _service.SlaveAddress = (ushort)_numETCAdr.Value;
                        ETCAliasAddressCommand command = new ETCAliasAddressCommand((ushort)_numStationAlias.Value, false);
                        // Only an accepted request disables the page, because only then does
                        // ServiceFinished run to re-enable it.
                        if (_service.SendAliasAddressService(command, new AsyncCallback(ServiceFinished)))
                        {
                            this.Enabled = false;
                        }
                        else
                        {
                            _service.CloseService();
                        }
                    }
                }
            }
            catch
            {
                _service.CloseService();
            }
        }

        /// <summary>
        /// Completion callback of the EEPROM write. The information message appears only when the
        /// async state is an online service object. The service is always closed and the page
        /// re-enabled.
        /// </summary>
        public void ServiceFinished(System.IAsyncResult result)
        {
            ETCOnlineService command  = result.AsyncState as ETCOnlineService;
            if (command != null)
            {
                SystemInstances.Engine.MessageService.Information(Strings.MessageWriteEEprom);
            }
            _service.CloseService();
            this.Enabled = true;
        }

        /// <summary>
        /// Switches the page between editing and online display. The editing panels are enabled
        /// only when bEnable is true, and the diagnosis panel and EEPROM controls are shown only
        /// when it is false. The EEPROM controls sit inside the alias panel, so they still appear
        /// only when that panel is visible.
        /// </summary>
        private void EnableGroups(bool bEnable)
        {
            _panelDiagnosis.Enabled = bEnable;
            _panelExpert.Enabled = bEnable;
            _panelSettings.Enabled = bEnable;
            _panelDiagnosis.Visible = !bEnable;
            _btWriteEEprom.Visible = !bEnable;
            _lblActualAddress.Visible = !bEnable;
            _tbActualAddress.Visible = !bEnable;
        }

        /// <summary>
        /// Shared handler for the three register boxes and values. It enables each value with its
        /// box, resets unchecked values to their defaults and recomputes both derived times as
        /// (reg400 + 2) × value / 25000. With the defaults, (2498 + 2) × 1000 / 25000 = 100 is
        /// shown as "100.00". With reg400 = 100 and value 500 the result is 2.04.
        /// </summary>
        private void watchdog_Changed(object sender, EventArgs e)
        {
            _numReg400.Enabled = _ckbRegister400.Checked;
            _numReg410.Enabled = _ckbRegister410.Checked;
            _numReg420.Enabled = _ckbRegister420.Checked;
            // Resetting the value here fires this handler again through ValueChanged, which
            // repeats the same calculation with the default.
            if(!_ckbRegister400.Checked)
                _numReg400.Value = 2498;
            if(!_ckbRegister410.Checked)
                _numReg410.Value = 1000;
            if (!_ckbRegister420.Checked)
                _numReg420.Value = 1000;

			// Computed in double, so the result keeps its fraction before "f" formats it with two
			// decimals in the current culture.
			double timeReg410ms = ((double)_numReg400.Value + 2) * (double)_numReg410.Value;
			timeReg410ms /= 25000;
			_tbReg410.Text = (timeReg410ms).ToString("f");
            
            double timeReg420ms = ((double)_numReg400.Value + 2) * (double)_numReg420.Value;
            timeReg420ms /= 25000;
            _tbReg420.Text = (timeReg420ms).ToString("f");

            // Runs during Reload as well; only the change mark is suppressed there.
            if(!_bReloadActive)
                SetProjectChange();
        }

        /// <summary>
        /// Shared handler for the revision checkbox and combo. The combo is usable only while the
        /// box is checked. Toggling the box resets the selection to the first entry, which fires
        /// this handler again with the combo as sender.
        /// </summary>
        private void RevisionNbr_CheckedChanged(object sender, EventArgs e)
        {
            _cbRevisionNbr.Enabled = _ckbRevisionNbr.Checked;
            // Only the checkbox resets the index; a selection in the combo itself is kept.
            if(sender == _ckbRevisionNbr)
            {
                _cbRevisionNbr.SelectedIndex = 0;
            }
            if (!_bReloadActive)
                SetProjectChange();

        }

    }
}
