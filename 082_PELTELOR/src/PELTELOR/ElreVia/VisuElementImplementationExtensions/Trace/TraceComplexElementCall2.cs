using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Iterator;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.ConvertedIECCode;
using System.Drawing;
using PELTELOR.ElreVia.VisuInterfaceExtensions.FPlot;

/** <summary>
*  The namespace contains classes, which are useful extensions for the visualization plugin.
* </summary>
*/
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
/** <summary>
*  This class implements the visu complex element call for the OpenVISU Trace visualization element.
* </summary>
*/
[TypeGuid("{7032D4EB-E769-48E9-B25F-1738261CC016}")]
public class TraceComplexElementCall2 : IComplexElementCall, IComplexElementCallInitialized
{
    /** <summary>
     *  The symbolic representation of the null character.
     * </summary>
     */
    private readonly static string NULL_CHAR = new string(new char[] {(char)(0)});
    
    /** <summary>
     *  The GUID of the ObjectManagerUtilities component.
     * </summary>
     */
    private readonly static System.Guid GUID_OBJECT_MANAGER_UTILITIES = new System.Guid("{41892AE0-6612-4007-9931-DD544013765F}");

    /** <summary>
     *  The IComplexElementCallInitializeParameters reference.
     * </summary>
     */
    protected IComplexElementCallInitializeParameters _initParams;

    /** <summary>
     *  The initialization flag.
     * </summary>
     */
    private bool _bInitialized;
    
    /** <summary>
     *  The IVisualElem reference
     * </summary>
     */
    protected IVisualElem _visualElem;

    /** <summary>
     *  The IVisualElementIEC reference
     * </summary>
     */
    private IVisualElementIEC _visualElementIEC;

    /** <summary>
     *  The configured trace packet.
     * </summary>
     */
    protected PELTELOR.ElreVia.VisualElem.ITraceMgrPacket _traceMgrPacketConf;

    /** <summary>
     *  The Trace packet reference
     * </summary>
     */
    private PELTELOR.ElreVia.Core.Online.ITraceMgrPacket _traceMgrPacketRun;

    /** <summary>
     *  This object creates IVisualiziation objects (eg: trace manager packet).
     * </summary>
     */
    private TraceObjectFactory _traceObjectFactory;

    /** <summary>
     *  The device trace manager.
     * </summary>
     */
    private IDeviceTraceManager5 _deviceTraceManager;

    /** <summary>
     *  The plot data sources.
     * </summary>
     */
    protected IVisuTracePlotData[] _plotDataSource;

    /** <summary>
     *  The axis definitions for Y axes.
     * </summary>
     */
    protected IPlotAxis[] _plotAxesY1;

    /** <summary>
     *  The diagram definitions.
     * </summary>
     */
    protected IPlotDiagram[] _plotDiagrams;

    /** <summary>
     *  The plot definitions.
     * </summary>
     */
    protected IPlot[] _plots;

    /** <summary>
     *  The FPlot FB.
     * </summary>
     */
    protected IVisuFbFPlot _fplot;

    /** <summary>
     *  Helper object to import the trace configuration into the fplot interface.
     * </summary>
     */
    protected IVisuFbConfigurationHelper _visuConfigurationHelper;

    /** <summary>
     *  Helper object for online associated tasks.
     * </summary>
     */
    protected IVisuFbOnlineHelper _visuFbOnlineHelper;

   /** <summary>
    *  Configuration of the view port X axis as described by AxisSettings FB.
    * </summary>
    */
    protected PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IAxisSettings _axisSettingsXConf;
    
    /** <summary>
     *  Online configuration of the view port X axis as described by AxisSettings FB.
     * </summary>
    */
    protected PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IAxisSettings _axisSettingsXRun;

    /** <summary>
     *  Online configuration of the view port Y axis as described by AxisSettings FB.
     * </summary>
    */
    protected PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IAxisSettings _axisSettingsYRun;

    /** <summary>
     *  Array of the visible values on the X axis corresponding to the last trigger event
     *  
     *  Each index into the array correspond to an iteration step when traversing the traced variables.
     * </summary>
     */
    private object[] _triggerTimestampValues;

    /** <summary>
     *  Array of the visible values on the X axis around the cursor position
     *  
     *  Each index into the array correspond to an iteration step when traversing the traced variables.
     * </summary>
     */
    private object[] _cursorTimestampValues;

    /** <summary>
     *  The trace element as generic setter provider.
     * </summary>
     */
    private IGenericSetterProvider _traceAsGenericSetterProvider;

    /** <summary>
     *  Update counter
     * </summary>
     */
    private long _lUpdateCounter;

    /** <summary>
     *  Container for errors that should be transfered back to the Configuration dialog.
     * </summary>
     */
    private ErrorContainer _errorContainer;

    /** <summary>
     *  Used to calculate the auto scale offset.
     * </summary>
     */
    protected IAxisScaler _axisScaler;

    /** <summary>
     *  Used to indicate if the visualization is running online.
     * </summary>
     */
    protected bool _bVisualizationOnline;

    /** <summary>
     *  Used to indicate if the packet was already created.
     * </summary>
     */
    private bool _bPacketCreated;

    /** <summary>
     *  The application meta object.
     * </summary>
     */
    protected IMetaObjectStub _mosApplication;

    /** <summary>
     *  The element IOnlineApplication reference.
     * </summary>
     */
    private IOnlineApplication _onlineApplication;

    /** <summary>
     *  The element IOnlineDevice reference.
     * </summary>
     */
    protected IOnlineDevice6 _onlineDevice;

    /** <summary>
     *  Reference to the style of the visualization on the device.
     * </summary>
     */
    private IVisualizationStyle _visualizationStyle;

    /** <summary>
     *  This is the visu complex element call.
     * 
     *  This routine implements the visu complex element IECCall system function.
     *  
     *  <par><paramref name="pVisElem"/> is a pointer to the corresponding IVisualElement.</par>
     *  <par><paramref name="parentVis"/> is a pointer to the parent visualization.</par>
     *  <par><paramref name="dwFlags"/> unused.</par>   
     *  <par><paramref name="globalContext"/> The calling global context.</par>   
     *            
     *  <returns>TRUE if there is no runtime exception or FALSE otherwise.</returns>
     * </summary>
     */
    public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, long dwFlags, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
    {
        return true;
    }

    /** <summary>
     *  This is the visu complex element call.
     * 
     *  This routine implements the visu complex element IECCall system function.
     *  
     *  <par><paramref name="pVisElem"/> is a pointer to the corresponding IVisualElement.</par>
     *  <par><paramref name="parentVis"/> is a pointer to the parent visualization.</par>
     *  <par><paramref name="callParams"/> is a pointer to the struct of parameters, which is described from the visu element.</par>   
     *  <par><paramref name="globalContext"/> The calling global context.</par>   
     *  
     *           
     *  <returns>TRUE if there is no runtime exception or FALSE otherwise.</returns>
     * </summary>
     */
    public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, System.Object callParams, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
    {
        _visualElementIEC = pVisElement;
        bool bOk = true;
        // This runs on every call, but only the first call does any work. It resolves _visualElem,
        // _traceMgrPacketConf, the device and the trace manager that every call type relies on.
        Initialize(pVisElement);
        IElementErrorHandling errorHandling = null;
        if(null != _initParams.VisualizationData)
        {
            errorHandling = _initParams.VisualizationData.ErrorHandling;
        }
        // Analyze element call type:
        if ( callParams is IVisuStructElementCallParamTrace3)
        {
            IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace = (IVisuStructElementCallParamTrace3)callParams;
            IVisuStructElementCallParamTrace4 visuStructElementCallParamTrace4 = callParams as IVisuStructElementCallParamTrace4;
            int iVariableIndex = 0;
            PELTELOR.ElreVia.VisualElem.ITraceMgrVariable[] arVariables = null;
            
            short sCallType = ((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Get_icalltype();
            switch(sCallType)
            {
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.Initialize:
                    // !!! Do NOT set precondition condition to "_bVisualizationOnline"
                    // Otherwise the FPlot initialization will no take place!
                    _errorContainer = new ErrorContainer();
                    // This must run before SetAppearanceSettings below. It fetches _fplot and
                    // sizes the timestamp arrays, and SetAppearanceSettings calls into _fplot.
                    Initialize(pVisElement, errorHandling, globalContext);
                    // The helper has to be assigned before SetAppearanceSettings, which uses it to
                    // convert axis and plot settings.
                    _visuConfigurationHelper = visuStructElementCallParamTrace.Get_itfvisufbconfigurationhelper();
                    // The online flag must be set before SetAppearanceSettings, because plots and
                    // data sources are only built when it is true.
                    _bVisualizationOnline = visuStructElementCallParamTrace.Get_xvisualizationonline();
                    SetAppearanceSettings(new VisualElemTraceMgrVariableIterator(
                                                _traceMgrPacketConf.Variables,
                                                _initParams,
                                                _visualElem,
                                                this
                                            ),
                                            globalContext
                                         );
                    ElementCallInitialize(visuStructElementCallParamTrace, globalContext);
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.Update:
                    ElementCallUpdate(visuStructElementCallParamTrace, globalContext);
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.GetVarname:
                    // return varname
                    iVariableIndex = (int)((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Get_dwvariableindex();
                    string stVariable = GetVariableName(iVariableIndex, out bOk);
                    ((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Set_svalue(ToIecCharArray(stVariable));
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.GetTimestampData:
                    iVariableIndex = (int)((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Get_dwvariableindex();
                    bool bTriggerValue = ((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Get_xtriggertimestampvalue();
                    arVariables = _traceMgrPacketConf.Variables;
                    string s_value = string.Empty;
                    // An index past the end, or a missing variable list, yields an empty string. A
                    // null stored value also yields an empty string.
                    if (arVariables != null  && iVariableIndex < arVariables.Length)
                    {
                        object oValue = null;
                        if(bTriggerValue)
                        {
                            oValue = _triggerTimestampValues[iVariableIndex];
                        }
                        else
                        {
                            oValue = _cursorTimestampValues[iVariableIndex];
                        }
                        if(null != oValue)
                        {
                            s_value = Convert.ToString(oValue);
                        }
                    }
                    ((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Set_svalue(ToIecCharArray(s_value));
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.ResetTrigger:
                    // Reset, Start, Stop and Store report device errors through the message
                    // manager only. bOk stays true for these call types.
                    try
                    {
                        ((IDeviceTraceManager)_deviceTraceManager).ResetTrigger(_traceMgrPacketRun.nPacketHandle);
                    }
                    catch(OnlineManagerException omex)
                    {
                        HandleOnlineManagerException(omex);
                    }
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.Start:
                    try
                    {
                        ((IDeviceTraceManager)_deviceTraceManager).StartPacket(_traceMgrPacketRun.nPacketHandle);
                    }
                    catch(OnlineManagerException omex)
                    {
                        HandleOnlineManagerException(omex);
                    }
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.Stop:
                    try
                    {
                        ((IDeviceTraceManager)_deviceTraceManager).StopPacket(_traceMgrPacketRun.nPacketHandle);
                    }
                    catch(OnlineManagerException omex)
                    {
                        HandleOnlineManagerException(omex);
                    }
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.Store:
                    try
                    {
                        _deviceTraceManager.StorePacket(_traceMgrPacketRun.nPacketHandle, visuStructElementCallParamTrace.Get_sfilename());
                    }
                    catch(OnlineManagerException omex)
                    {
                        HandleOnlineManagerException(omex);
                    }
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.Restore:
                    // read trace packet from file 
                    RestorePacket(visuStructElementCallParamTrace, globalContext);
                    break;
                case (short)PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.EVisuStructElementTraceCalltype.SetMeasurer:
                    if( visuStructElementCallParamTrace4 != null )
                    {
                        visuStructElementCallParamTrace4.Set_itfstringapproxmeasurer(new StringMeasurer());
                    }
                    break;

                // Call types not handled here are passed to the virtual overload, so subclasses
                // can add their own.
                default:
                    ElementCall(visuStructElementCallParamTrace, sCallType, globalContext);
                    break;
            }
        }
        // This is false only when GetVarname is asked for an index outside the configured
        // variables.
        return bOk;
    }


    /** <summary>
     *  This method will be called once for the visual element to be initialized.
     *  <par>Parameters:</par>   
     *  <par><paramref name="initParams"/> is a pointer to the corresponding initialization parameters.</par> 
     * </summary>
     */
    public void Initialize(IComplexElementCallInitializeParameters initParams)
    {
        _initParams = initParams;
        // This is resolved once. The style is set only when the visualization data implements
        // IVisualizationData4, and otherwise the style lookups use fallbacks.
        _onlineApplication = SystemInstances.OnlineMgr.GetApplication(_initParams.OnlineApplication);
        IVisualizationData4 visuData4 = initParams.VisualizationData as IVisualizationData4;
        if(visuData4 != null)
        {
            _visualizationStyle = visuData4.VisualizationStyle;
        }
    }

    /** <summary>
     *  Precreate the dynamic array, if any.
     *  <par>Parameters:</par>   
     *  <par><paramref name="array"/> the array.</par>  
     * </summary>
     */
    public void PreprocessDynamicArray(ref object[] array)
    {
    }

    /** <summary>
     *  This method will initialize the object once.
     *  <par>Parameters:</par>   
     *  <par><paramref name="visualElementIec"/> the visual element.</par> 
     * </summary>
     */
    private void Initialize(IVisualElementIEC visualElementIEC)
    {
        if(!_bInitialized)
        {
            if(null != _initParams.VisualizationData)
            {
                IVisualizationData visuData = _initParams.VisualizationData;
                _visualElem = visuData.GetVisualElem(visualElementIEC);
                if(null == _visualElem)
                {
                    string message = StringsVisuElementImplementationExtensions.TraceNoVisualElementInstance_Error;
                    _initParams.VisuMessageManager.AddError(message
                                                           ,_initParams.SourcePosition);
                }
                else
                {
                    // The "Trace" member must hold an ITraceMgrPacketContainer. Otherwise
                    // _traceMgrPacketConf stays null, and later steps that read it will fail.
                    IVisualElemMember vemPacketContainer = _visualElem.GetVisualElemMember("Trace");
                    ITraceMgrPacketContainer packetContainer = null;
                    if( null != vemPacketContainer 
                        && null != vemPacketContainer.Value 
                      )
                    {
                        packetContainer = vemPacketContainer.Value as ITraceMgrPacketContainer;
                    }
                    if(null == packetContainer)
                    {
                        string message = StringsVisuElementImplementationExtensions.TraceNoITraceMgrPacketContainer_Error;
                        _initParams.VisuMessageManager.AddError(message
                                                               ,_initParams.SourcePosition);
                    }
                    else
                    {
                        _traceMgrPacketConf = packetContainer.Packet;
                    }
                    IObjectManagerUtilities objectManagerUtilities = ComponentManager.Singleton.CreateInstance(GUID_OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities;
                    IMetaObjectStub pmoDevice = objectManagerUtilities.FindOwningObject(
                                                    SystemInstances.Engine.Projects.PrimaryProject.Handle,        
                                                    _visualElem.OwningObjectGuid,
                                                    typeof(IDeviceObject));

                    _mosApplication = objectManagerUtilities.FindOwningObject(
                                                    SystemInstances.Engine.Projects.PrimaryProject.Handle, 
                                                    _visualElem.OwningObjectGuid,
                                                    typeof(IApplicationObject));
                    _onlineDevice = (IOnlineDevice6)SystemInstances.OnlineMgr.GetOnlineDevice(pmoDevice.ObjectGuid);
                    // The factory is bound to the configured packet. The trace manager created
                    // from it builds its packets through this factory.
                    _traceObjectFactory = new TraceObjectFactory(_traceMgrPacketConf,
                                                                   _mosApplication,
                                                                   _initParams,
                                                                   _visualElem,
                                                                   this
                                                                   );
                    _deviceTraceManager = _onlineDevice.CreateTraceManager(_traceObjectFactory) as IDeviceTraceManager5;
                }
            }
            // The flag is set even when visualization data is missing or an error was reported, so
            // initialization is never retried.
            _bInitialized = true;
        }
    }

    /** <summary>
     *  This method will initialize the object once.
     *  <par>Parameters:</par>   
     *  <par><paramref name="pVisElement"/> the visual element.</par> 
     *  <par><paramref name="errorHandling"/> the error handling.</par> 
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    private void Initialize(IVisualElementIEC pVisElement, IElementErrorHandling errorHandling, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
    {
        if( pVisElement is IGenericGetterProvider )
        {
            IGenericGetterProvider genGetter = (IGenericGetterProvider)pVisElement;
            // The element must expose an "m_fplot" member implementing IVisuFbFPlot. Only then is
            // the rest of the initialization done.
            object objFPlot = genGetter.GetValueGeneric("m_fplot");
            if( null != objFPlot && objFPlot is IVisuFbFPlot)
            {
                _fplot =  (IVisuFbFPlot)objFPlot;
                if( pVisElement is IGenericSetterProvider )
                {
                    _traceAsGenericSetterProvider = (IGenericSetterProvider)pVisElement;
                }
                else
                {
                    string message = StringsVisuElementImplementationExtensions.TraceNoIGenericSetterProvider_Error;
                    _initParams.VisuMessageManager.AddError(message, _initParams.SourcePosition);
                }
                Initialize(globalContext);
            }
            else
            {
                string message = StringsVisuElementImplementationExtensions.TraceNoIVisuFbFPlot_Error;
                _initParams.VisuMessageManager.AddError(message, _initParams.SourcePosition);
            }
        }
        else
        {
            string message = StringsVisuElementImplementationExtensions.TraceNoIGenericGetterProvider_Error;
            _initParams.VisuMessageManager.AddError(message, _initParams.SourcePosition);
        }
    }

    /** <summary>
     *  Do initialization of clientcode depending object references.
     *  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    private void Initialize(IGlobalContext globalContext)
    {
        // transfer the count of traced variables to the IEC part

        int iCountVariables = 0;
        PELTELOR.ElreVia.VisualElem.ITraceMgrVariable[] arVariables = _traceMgrPacketConf.Variables;
        if(null != arVariables)
        {
            iCountVariables = arVariables.Length;
        }

        if(null != _traceAsGenericSetterProvider)
        {
            // The IEC part receives the configured variable count through its m_nTraceVarInfos
            // member.
            _traceAsGenericSetterProvider.SetValueGeneric("m_nTraceVarInfos", iCountVariables);
        }

        // Both arrays are reallocated on every Initialize call type, which drops trigger and
        // cursor values from the previous run. Zero configured variables give empty arrays.
        _triggerTimestampValues = new object[iCountVariables];
        _cursorTimestampValues = new object[iCountVariables];
    }

    /** <summary>
     *  Check for a valid variable.
     * </summary>
     */
    private void CheckVariable(string stVariable, IGlobalContext globalContext)
    {
        IVisuOnlineManager mgr = (IVisuOnlineManager)_initParams.VisuOnlineManager;
        IVisuOnlineVariable vVariable = null;
        // Empty names and parameter locations are not registered. A registered variable is
        // released only when its state is not Ok.
        if( !string.IsNullOrEmpty(stVariable) && !ComponentManagerAccess.ParamHelper.IsParamLoc(stVariable))
        {
            vVariable = mgr.RegisterVariable(_visualElementIEC, stVariable, globalContext);
            if( VarRefState.Ok != vVariable.GetState(globalContext))
            { 
                vVariable.Release(globalContext);
            }
        }
    }
    
    /** <summary>
     *  Validate the packet invocation condition, which depends on configuration properties specified by an instance
     *  of the trace visu element.
     * </summary>
     */
    private void ValidatePacketConfiguration(IGlobalContext globalContext)
    {
        if( string.IsNullOrEmpty(_traceMgrPacketConf.TaskName))
        {
            _initParams.VisuMessageManager.AddError(
                string.Format(StringsVisuElementImplementationExtensions.TraceNoTaskConfigured_Error, _visualElem.InstanceName)
               ,_initParams.SourcePosition);
        }

        if( string.IsNullOrEmpty(_traceMgrPacketConf.PacketName))
        {
            _initParams.VisuMessageManager.AddError(
                string.Format(StringsVisuElementImplementationExtensions.TraceEmptyPacketNameConfigured_Error, _visualElem.InstanceName)
               ,_initParams.SourcePosition);
        }

        // Buffer sizes above 2000 entries are reported as errors, but validation continues with
        // the remaining checks.
        if( _traceMgrPacketConf.BufferEntries > 2000u)
        {
            _initParams.VisuMessageManager.AddError(
                string.Format(StringsVisuElementImplementationExtensions.TraceInvalidBufferSize_Error, _visualElem.InstanceName, 2000)
               ,_initParams.SourcePosition);
        }
        CheckVariable(_traceMgrPacketConf.Condition, globalContext);
        CheckVariable(_traceMgrPacketConf.TriggerVariable, globalContext);
        
        PELTELOR.ElreVia.VisualElem.ITraceMgrVariable[] arVariables = _traceMgrPacketConf.Variables;
        if(null != arVariables)
        {
            for(int i= 0; i < arVariables.Length; i++)
            {
                // A variable name containing "%" is reported and not registered.
                if(arVariables[i].VariableName.Contains("%"))
                {
                    _initParams.VisuMessageManager.AddError(
                        string.Format(StringsVisuElementImplementationExtensions.TraceInvalidVariable_Error, _visualElem.InstanceName, arVariables[i].VariableName)
                       ,_initParams.SourcePosition);
                }
                else
                {
                    CheckVariable(arVariables[i].VariableName, globalContext);
                }
            }
        }
    }

    /** <summary>
     *  Invoke the packet creation, if necessary, using the configuration specified in the configuration dialog.
     * </summary>
     */
    private void CreateTraceMgrPackage(IGlobalContext globalContext)
    {
        try
        {
            _traceMgrPacketRun = _traceObjectFactory.CreateTraceMgrPacket();
            List<string> packetList = ((IDeviceTraceManager)_deviceTraceManager).ReadPacketList();
            // existing package found ?
            if( null != packetList && packetList.Contains(_traceMgrPacketRun.stPacketName) ) 
            {
                // delete packet
                bool bOverwriteExisting = true;
                IVisualElemMember vem = _visualElem.GetVisualElemMember("m_xOverwriteExistingTrace");
                // If the member is missing or not a bool, an existing packet with the same name is
                // overwritten.
                if(null != vem && null != vem.Value && vem.Value is bool)
                {
                    bOverwriteExisting = (bool) vem.Value; 
                }
                if(bOverwriteExisting)
                {
                    ((IDeviceTraceManager)_deviceTraceManager).DeletePacket(_traceMgrPacketRun.stPacketName);
                }
                else
                {
                    // When overwriting is off, the existing device packet and its variables are
                    // adopted, and both CreatePacket and StartPacket are skipped. The factory's
                    // packet is also left unchanged in this case.
                    _traceMgrPacketRun = ((IDeviceTraceManager)_deviceTraceManager).ReadPacketConfig(_traceMgrPacketRun.stPacketName);
                    SetAppearanceSettings(new CoreOnlineTraceMgrVariableIterator(
                                                _traceMgrPacketRun.Variables
                                            ),
                                            globalContext
                                         );
                    return;
                }
            }
            ((IDeviceTraceManager)_deviceTraceManager).CreatePacket(_traceMgrPacketRun);
            ((IDeviceTraceManager)_deviceTraceManager).StartPacket(_traceMgrPacketRun.nPacketHandle);
            _traceObjectFactory.SetTraceMgrPacket(ComponentManagerAccess.TraceMgrPacket);
        }
        catch(OnlineManagerException omex)
        {
            HandleOnlineManagerException(omex);
        }
    }

    /** <summary>
     *  Restore a trace packet from a given file using Cds interface.
     * 
     *  <par><paramref name="visuStructElementCallParamTrace"/> struct.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    private void RestorePacket(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, IGlobalContext globalContext)
    {
        string strFilename = visuStructElementCallParamTrace.Get_sfilename();
        try
        {
            // All load errors are cleared first, so the container reflects only this restore
            // attempt.
            _errorContainer.SetEmptyFilenameLoad(false);
            _errorContainer.SetLoadTraceFailed(false);
            _errorContainer.SetInvalidFilenameLoad(string.Empty);
            if (string.IsNullOrEmpty(strFilename))
            {
                _errorContainer.SetEmptyFilenameLoad(true);
                return;
            }
            PELTELOR.ElreVia.Core.Online.ITraceMgrPacket traceDataFile = _deviceTraceManager.GetConfigFromFile(strFilename);
            string strPacketNameSurvey = traceDataFile.stPacketName;
            // Only a file whose packet name equals the configured packet name is restored. For any
            // other file, its packet name is reported through SetPacketToRestore, and nothing on
            // the device changes.
            if(strPacketNameSurvey.Equals(_traceMgrPacketConf.PacketName))
            {
                ((IDeviceTraceManager)_deviceTraceManager).DeletePacket(_traceMgrPacketRun.stPacketName);
                _traceMgrPacketRun.nPacketHandle = _deviceTraceManager.RestorePacket(visuStructElementCallParamTrace.Get_sfilename());
                _traceMgrPacketRun = _deviceTraceManager.ReadPacketConfig(_traceMgrPacketRun.nPacketHandle);
                SetAppearanceSettings(new CoreOnlineTraceMgrVariableIterator(
                                            _traceMgrPacketRun.Variables
                                        ),
                                        globalContext
                                     );
                // An empty name tells the IEC side that no mismatched packet is waiting.
                strPacketNameSurvey = string.Empty;
            }
            _errorContainer.SetPacketToRestore(strPacketNameSurvey);
        }
        catch(OnlineManagerException omex)
        {
            // file not found
            string message = omex.Message;
            // Failures are told apart only by text in the exception message. Unrecognised messages
            // are passed on to the message manager instead of the error container.
            if( null != message && (message.Contains("#0x00000010") || message.Contains("NoObject")))
            {
                _errorContainer.SetInvalidFilenameLoad(strFilename);
            }
            else if( null != message && (message.Contains("#0x00000001") || message.Contains("Failed")) )
            {
                _errorContainer.SetLoadTraceFailed(true);
            }
            else
            {
                HandleOnlineManagerException(omex);
            }
        }
    }
    
    /** <summary>
     *  Get the trace packed content and update the underlying model.
     *
     *  <par><paramref name="visuStructElementCallParamTrace"/> struct.</par>  
     *  <par><paramref name="lCursorTimestamp"/> Value of IVisuElementCursor.Get_stimestamp().</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     *  Result:
     *  <return> The timestamp counters of the last trigger event.</return>
     * </summary>
     */
    private long ReadTraceMgrPacket(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, long lCursorTimestamp, IGlobalContext globalContext)
    {
        long lTimestampDistToTriggerEvent = 0;
        try
        {
            // The packet configuration is read again from the device on every tenth update.
            // _lUpdateCounter starts at 0, so the first read after packet creation always includes
            // it. Between reads, _traceMgrPacketRun and the appearance settings keep the last
            // configuration that was read.
            if( 0 == (_lUpdateCounter % 10L) )
            {
                //Reading packet configuration (is needed bcs packet configuration can be changed from projet)
                _traceMgrPacketRun = ((IDeviceTraceManager)_deviceTraceManager).ReadPacketConfig(_traceMgrPacketConf.PacketName);
                SetAppearanceSettings(new CoreOnlineTraceMgrVariableIterator(
                                            _traceMgrPacketRun.Variables
                                        ),
                                        globalContext
                                     );
                int iCountPacketRunVariables = 0;
                int iCountPacketConfiguratedVariables = 0;
                if (null != _traceMgrPacketRun.Variables)
                {
                    iCountPacketRunVariables = _traceMgrPacketRun.Variables.Length;
                }
                if (null != _traceMgrPacketConf.Variables)
                {
                    iCountPacketConfiguratedVariables = _traceMgrPacketConf.Variables.Length;
                }
                if (null != visuStructElementCallParamTrace)
                {
                    // This flag is only refreshed on the updates that read the configuration
                    // again. It is true when the device packet holds more variables than the
                    // element configuration.
                    _errorContainer.SetMoreVariablesInTraceThanConfigured(iCountPacketRunVariables > iCountPacketConfiguratedVariables);
                }
            }
            ITraceMgrStatus oTraceMgrStatus = _traceMgrPacketRun.tmsStatus;
            if (TriggerState.TRIGGER == oTraceMgrStatus.tsTriggerState)
            {
                // The trigger distance is taken only when the status reports TRIGGER. For example,
                // a trace start of 1000 and a trigger of 1500 give 500. In every other state it
                // stays 0.
                lTimestampDistToTriggerEvent = (long)(oTraceMgrStatus.ulTriggerTimeStamp - oTraceMgrStatus.ulTraceStartTimeStamp);
            }

            //reading packet (with traced variables values)
            ((IDeviceTraceManager4)_deviceTraceManager).ReadPacket3(_traceMgrPacketRun, 0ul);

            // A distance of 0 counts as "no trigger". A trigger that falls exactly on the trace
            // start therefore leaves _triggerTimestampValues unchanged.
            bool bTakeCareForTriggerValues = (0 < lTimestampDistToTriggerEvent);
            // A cursor timestamp of 0 or below means no cursor is set, and _cursorTimestampValues
            // is then left unchanged.
            bool bTakeCareForCursorValues = (0 < lCursorTimestamp);
            PELTELOR.ElreVia.Core.Online.ITraceMgrVariable[] arTraceVariables = _traceMgrPacketRun.Variables;
            PELTELOR.ElreVia.VisualElem.ITraceMgrVariable[] arTraceVariablesConfigured = _traceMgrPacketConf.Variables;
            // There might be no variables because the packet is empty:
            if(   null != arTraceVariables
               && null != arTraceVariablesConfigured
              )
            {
                // The loop is bounded by the shorter of the device and configured variable lists,
                // so extra device variables are never drawn. Variables that are not
                // ITraceMgrVariable3 are skipped.
                int iMinVariableCount = Math.Min(arTraceVariables.Length, arTraceVariablesConfigured.Length);
                for(int iXVariableIndex= 0; iXVariableIndex < iMinVariableCount; iXVariableIndex++)
                {
                    ITraceMgrVariable3 traceMgrVariable3 = arTraceVariables[iXVariableIndex] as ITraceMgrVariable3;
                    if(null != traceMgrVariable3)
                    {
                        long lMinDiffTimestampToTrigger = long.MaxValue;
                        long lMinDiffTimestampToCursor = long.MaxValue;
                        long lTimestampDistToTriggerEventY = 0;
                        List<ulong> traceMgrVariableTimes = traceMgrVariable3.TimeStampBuffer;
                        List<object> traceMgrVariableValues = traceMgrVariable3.ValueBuffer;
                        // The arrays shoud share the same size, but a version conflict
                        // between application and the underlying online datagram
                        // lead to an exceptionally unequal size of the arrays
                        // in this case the shortest array must be used
                        // because otherwise an exception is thrown 
                        // Remark: This can only happen this routine is called in the first cycle
                        // which is synchronized with the UI but before the application configuration is read again
                        // from the device in the second cycle.
                        // It is not obvious because the second Update call in the first cycle erases the first ModelView.Model update.
                        int iCyclesCount = Math.Min(traceMgrVariableTimes.Count, traceMgrVariableValues.Count);

                        // This is the index of the last sample, not a count. With no samples it is
                        // -1, both loops below are skipped, and SetLastUsedIndex receives -1.
                        int iCountValidEntries = iCyclesCount - 1;
                        int iXFirstEntry = 0;
                        // Only the newest BufferPerVariable samples are kept, because each data
                        // source was sized with BufferPerVariable in SetAppearanceSettings. For
                        // example, with BufferPerVariable 100 and 150 samples, iCountValidEntries
                        // is 149 and iXFirstEntry is 1 + 149 - 100 = 50. Samples 50..149 then go
                        // to plot indices 0..99. With 100 samples or fewer, copying starts at
                        // sample 0.
                        if ((long)(ulong)_traceMgrPacketConf.BufferPerVariable < iCyclesCount)
                        {
                            iXFirstEntry = 1 + iCountValidEntries - (int)_traceMgrPacketConf.BufferPerVariable;
                        }
                        int iIndexX = -1;
                        // iIndexX restarts at 0 for the first kept sample, so plot indices stay
                        // dense whatever iXFirstEntry is. The value loop below must walk the same
                        // range so that timestamps and values line up index by index.
                        for(int iCount= iXFirstEntry; iCount <= iCountValidEntries; iCount++)
                        {
                            iIndexX++;
                            _plotDataSource[iXVariableIndex].SetTimestamp(iIndexX, Convert.ToSingle(traceMgrVariableTimes[iCount]), globalContext);
                            
                            if(bTakeCareForTriggerValues)
                            {
                                // Each sample timestamp is compared with the trigger distance
                                // returned by the status, not with the absolute trigger time. The
                                // strict "<" keeps the earliest sample when two are equally close.
                                lTimestampDistToTriggerEventY = Math.Abs((long)traceMgrVariableTimes[iCount] - lTimestampDistToTriggerEvent);
                                if(lTimestampDistToTriggerEventY < lMinDiffTimestampToTrigger)
                                {
                                    lMinDiffTimestampToTrigger = lTimestampDistToTriggerEventY;
                                    // This stays in range because the timestamp arrays are sized
                                    // from the configured variable count and iXVariableIndex is
                                    // bounded by iMinVariableCount. A variable with no samples
                                    // keeps whatever value an earlier update stored here.
                                    _triggerTimestampValues[iXVariableIndex] = traceMgrVariableValues[iCount];
                                }
                            }
                            
                            if(bTakeCareForCursorValues)
                            {
                                // The same temporary is reused for the cursor distance. The cursor
                                // search runs independently of the trigger search and has its own
                                // minimum.
                                lTimestampDistToTriggerEventY = Math.Abs((long)traceMgrVariableTimes[iCount] - lCursorTimestamp);
                                if(lTimestampDistToTriggerEventY < lMinDiffTimestampToCursor)
                                {
                                    lMinDiffTimestampToCursor = lTimestampDistToTriggerEventY;
                                    _cursorTimestampValues[iXVariableIndex] = traceMgrVariableValues[iCount];
                                }
                            }
                        }
                        
                        // Store the values:
                        iIndexX = -1;
                        for(int iCount= iXFirstEntry; iCount <= iCountValidEntries; iCount++)
                        {
                            iIndexX++;
                            _plotDataSource[iXVariableIndex].SetYValue(iIndexX, Convert.ToSingle(traceMgrVariableValues[iCount]), globalContext);
                        }
                        _plotDataSource[iXVariableIndex].SetLastUsedIndex(iIndexX, globalContext);
                    }
                }

                // Scales are updated only when both variable arrays exist. An empty packet leaves
                // the plot scales as they were.
                _visuFbOnlineHelper.UpdatePlotScales(
                           _axisSettingsXConf,
                           _axisSettingsXRun,
                           (long)_traceMgrPacketConf.BufferPerVariable,
                           _plotDataSource,
                           (short)_plotDataSource.Length,
                           _fplot,
                           globalContext);
            }
        }
        catch(OnlineManagerException omex)
        {
            HandleOnlineManagerException(omex);
        }
        // The result is 0 when the trigger has not fired or when an OnlineManagerException was
        // caught. ElementCallUpdate writes this value back into the timestamp field.
        return lTimestampDistToTriggerEvent;
    }

    /** <summary>
     *  Display the OnlineManagerException.
     * </summary>
     */
    private void HandleOnlineManagerException(OnlineManagerException omex)
    {
        _initParams.VisuMessageManager.AddError(omex.Message, _initParams.SourcePosition);
    }

    /** <summary>
     *  Add an Interface Error.
     * </summary>
     */
    protected void AddInterfaceError(string stVariable, string stExpectedInterface)
    {
        string stError = string.Format(StringsVisuElementImplementationExtensions.NoExpectedInterface_Error, stVariable, stExpectedInterface);
        _initParams.VisuMessageManager.AddError(stError, _initParams.SourcePosition);
    }

    /** <summary>
     *  Get the variable name (of an visu parameter) for a given index.
     * </summary>
     */
    private string GetVariableName(int iVariableIndex, out bool bOk)
    {
        bOk = true;
        string stVariable = string.Empty;
        PELTELOR.ElreVia.VisualElem.ITraceMgrVariable[] arVariables = _traceMgrPacketConf.Variables;
        if(   null != arVariables
           && iVariableIndex < arVariables.Length
          )
        {
            stVariable = arVariables[iVariableIndex].VariableName;
            if(ComponentManagerAccess.ParamHelper.IsParamLoc(stVariable))
            {
                // Parameter locations are returned as their visible name, not their internal form.
                stVariable = ComponentManagerAccess.ParamHelper.VisibleName(stVariable, false);
            }
        }
        else
        {
            bOk = false;
        }
        return stVariable;
    }

    /** <summary>
     *  Add a null char to the stString.
     *  
     *  <par>Parameters:</par>   
     *  <par><paramref name="stString"/> The string to add a null char.</par>  
     *  
     *  <returns>
     *  The input string with the char at the end.
     *  </returns>
     * </summary>
     */
    internal static string ToIecString(string stString)
    {
        // A trailing NUL is added only once. For example, "abc" becomes "abc\0" (4 chars), and
        // "abc\0" stays as it is. stString must not be null.
        if(!stString.EndsWith(NULL_CHAR, StringComparison.Ordinal))
        {
            stString += NULL_CHAR;
        }
        return stString;
    }

    /** <summary>
     *  Convert a given string to IEC character array.
     *  
     *  <par>Parameters:</par>   
     *  <par><paramref name="stString"/> The string to be converted.</par>  
     *  
     *  <returns>
     *  The character array.
     *  </returns>
     * </summary>
     */
    private char[] ToIecCharArray(string stString)
    {
        stString = ToIecString(stString);
        return stString.ToCharArray();
    }

    /** <summary>
     *  Retrieves the value of the Horiz constant in the EPlotAxisType enumeration as short.
     * 
     *  <returns>The value of the Horiz constant.</par>   
     * </returns>
     */
    protected short GetEPlotAxisTypeHorizValue()
    {
        // Returns 0 when the enum value cannot be found.
        object oEnumValue = _initParams.EnumValueLookup.GetEnumValue("EPlotAxisType", "Horiz");
        short shEnumValue = 0;
        if(null != oEnumValue)
        {
            shEnumValue = Convert.ToInt16(oEnumValue);
        }
        return shEnumValue;
    }
    
    /** <summary>
     *  Retrieves the value of the Vert constant in the EPlotAxisType enumeration as short.
     * 
     *  <returns>The value of the Vert constant.</par>   
     * </returns>
     */
    private short GetEPlotAxisTypeVertValue()
    {
        object oEnumValue = _initParams.EnumValueLookup.GetEnumValue("EPlotAxisType", "Vert");
        short shEnumValue = 0;
        if(null != oEnumValue)
        {
            shEnumValue = Convert.ToInt16(oEnumValue);
        }
        return shEnumValue;
    }

    /** <summary>
     *  Retrieve a color value from a visualization style given a style color object, e.g. IStyleColorBg.
     *  
     *  <par><paramref name="styleColor"/> The style color object.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     *  
     *  <returns>
     *  The color value, given a color identifier.
     *  </returns>
     * </summary>
     */
    internal int? RetrieveStyleColorValue(INamedStyleColor styleColor, IGlobalContext globalContext)
    {
        object oColor = null;
        // Without an active style, the fallback color is used and a warning is added on every
        // call.
        if(null == _visualizationStyle)
        {
            oColor = styleColor.FallbackValue;
            _initParams.VisuMessageManager.AddWarning(
                    string.Format(StringsVisuElementImplementationExtensions.StyleColorNotFoundNoStyleActive, styleColor.CanonicalName)
                  , _initParams.SourcePosition);
        }
        else
        {
            //Retrieve the color based on its canonical name, the fallback value is for backwards compatibility
            LongWrapper isSubscribingPanel = new LongWrapper();
            oColor = _visualizationStyle.GetColor(styleColor.CanonicalName, (long)(uint)styleColor.FallbackValue, isSubscribingPanel, globalContext);
        }
        if(null == oColor)
        {
            return null;
        }
        // The low 32 bits of the color are kept as a signed int. For example, 4278190080
        // (0xFF000000) becomes -16777216.
        return (int)Convert.ToInt64(oColor);
    }

    /** <summary>
     *  Retrieve a font description from a visualization style given a style font object, e.g. IStyleFontBold.
     *  
     *  <par><paramref name="styleFont"/> The style font object.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     *  
     *  <returns>
     *  The font description, given a font family identifier.
     *  </returns>
     * </summary>
     */
    internal IFontDesc RetrieveStyleFont(INamedFontDescription styleFont, IGlobalContext globalContext)
    {
        IFontDesc oFontDesc = null;
        // Without an active style, a font is returned only when the fallback is an
        // INamedFontDescription, and a warning is added either way. A style that lacks font info
        // yields null.
        if(null == _visualizationStyle)
        {
            if(styleFont is INamedStyleFont)
            {
                INamedStyleFont baseFont = (INamedStyleFont)styleFont;
                if(baseFont.FallbackValue is INamedFontDescription)
                {
                    oFontDesc = new FontDescBasedOnNamedFontDescription(baseFont.FallbackValue as INamedFontDescription);
                }
            }
            _initParams.VisuMessageManager.AddWarning(
                    string.Format(StringsVisuElementImplementationExtensions.StyleColorNotFoundNoStyleActive, styleFont.Identifier)
                  , _initParams.SourcePosition);
        }
        else if(_visualizationStyle is IVisualizationStyleProvidesFontInfo)
        {
            //Retrieve the style from the currently active visualization style, based on the fallback value for backwards compatibility    
            IVisualizationStyleProvidesFontInfo visualizationStyleDesktop = (IVisualizationStyleProvidesFontInfo)_visualizationStyle;
            LongWrapper isSubscribingPanel = new LongWrapper();
            IFontDescription fontDescription = visualizationStyleDesktop.GetFont(styleFont.Identifier, 0, null, isSubscribingPanel, globalContext);
            if(null != fontDescription)
            {
                oFontDesc = new FontDescBasedOnFontDescription(fontDescription);
            }
        }
        return oFontDesc;
    }

    /** <summary>
     *  Retrieve visu font flags from .NET font style.
     *  
     *  <par><paramref name="fontStyle"/> The .NET font style.</par>  
     *  
     *  <returns>
     *  The number with IVisuStructPlotDiagramConfig font style flags.
     *  </returns>
     * </summary>
     */
    internal static long GetFontFlags(FontStyle fontStyle)
    {
        // For example, Bold | Underline gives 0x0002 | 0x0004 = 6. Regular gives 0.
        long flags = 0;
        if((fontStyle & FontStyle.Italic) != 0)
        {
            flags |= 0x0001;
        }
        if((fontStyle & FontStyle.Bold) != 0)
        {
            flags |= 0x0002;
        }
        if((fontStyle & FontStyle.Underline) != 0)
        {
            flags |= 0x0004;
        }
        if((fontStyle & FontStyle.Strikeout) != 0)
        {
            flags |= 0x0008;
        }
        return flags;
    }

    /** <summary>
     *  Transfer the configuration packet style to the fplot configuration.
     *  
     *  <par><paramref name="variableIterator"/> The trace variable configuration.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    private void SetAppearanceSettings(ITraceMgrVariableIterator variableIterator, IGlobalContext globalContext)
    {
        // The whole method does nothing unless the factory is an
        // IGeneratedTraceAssemblyObjectFactory3. In that case the plot keeps its previous setup.
        if (_initParams.AssemblyObjectFactory is IGeneratedTraceAssemblyObjectFactory3)
        {
            IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory = (IGeneratedTraceAssemblyObjectFactory3)_initParams.AssemblyObjectFactory;
            IDiagramSettings diagramSettingsBaseNS = _traceMgrPacketConf.Appearance.Diagram;
            int iBgColor = diagramSettingsBaseNS.BgColor.ToArgb();
            bool bUseBgColor = true;
            IDiagramSettings2 diagramSettingsBaseNS2 = diagramSettingsBaseNS as IDiagramSettings2;
            IDiagramSettings3 diagramSettingsBaseNS3 = diagramSettingsBaseNS as IDiagramSettings3;
            if( null != diagramSettingsBaseNS2)
            {
                // Settings that do not implement IDiagramSettings2 always use the background
                // color.
                bUseBgColor = diagramSettingsBaseNS2.UseBgColor;
            }
            // Existing style color takes precedence
            if( null != diagramSettingsBaseNS3 && null != diagramSettingsBaseNS3.BgStyleColor)
            {
                int? iResultStyleColor = RetrieveStyleColorValue(diagramSettingsBaseNS3.BgStyleColor, globalContext);
                if(iResultStyleColor.HasValue)
                {
                    iBgColor = iResultStyleColor.Value;
                }
            }

            // The same color is passed for both color arguments.
            IVisuStructPlotDiagramConfig plotDiagramsConfig = assemblyObjectFactory.CreateIVisuStructPlotDiagramConfig(
                                                                        iBgColor,
                                                                        iBgColor,
                                                                        bUseBgColor,
                                                                        globalContext);

            _fplot.SetCommonDiagramConfig(plotDiagramsConfig, globalContext);

            // TimeAxis is a property of type IAxisSettings:
            _axisSettingsXConf = new AxisSettings(_traceMgrPacketConf.Appearance.TimeAxis, this);
            short shEnumValue = GetEPlotAxisTypeHorizValue();
            // Bit value 32 of PacketFlags is passed as isBitStorage to both the X and Y axis
            // conversion.
            bool isBitStorage = (0 != ((int)_traceMgrPacketConf.PacketFlags & 32));
            IVisuStructPlotAxisConfig plotAxesConfig_x = _visuConfigurationHelper.ConvertAxisSettings(_axisSettingsXConf, shEnumValue, isBitStorage, globalContext);
                
            // BeginUpdate is paired with the EndUpdate at the end of this block. Every change made
            // between them, including removing and adding plots, falls inside the pair.
            _fplot.BeginUpdate(globalContext);
            _fplot.SetCommonXAxisConfig(plotAxesConfig_x, globalContext);

            shEnumValue = GetEPlotAxisTypeVertValue();
            PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IAxisSettings axisSettingsYConf = new AxisSettings(_traceMgrPacketConf.Appearance.YAxisCommon, this);
            IVisuStructPlotAxisConfig plotAxesConfigY = _visuConfigurationHelper.ConvertAxisSettings(axisSettingsYConf, shEnumValue, isBitStorage, globalContext);
            _fplot.SetCommonYAxisConfig(plotAxesConfigY, globalContext);
            IGeneratedTraceAssemblyObjectFactory3 traceAssemblyObjectFactory = _initParams.AssemblyObjectFactory as IGeneratedTraceAssemblyObjectFactory3;
            
            // The scaler gets cloned copies, so the configured TimeAxis and YAxisCommon objects
            // are not the ones handed to it.
            PELTELOR.ElreVia.VisualElem.IAxisSettings axisXtimeXTemp       = (PELTELOR.ElreVia.VisualElem.IAxisSettings)((System.ICloneable)_traceMgrPacketConf.Appearance.TimeAxis).Clone();
            PELTELOR.ElreVia.VisualElem.IAxisSettings axisSettingsYConfTemp= (PELTELOR.ElreVia.VisualElem.IAxisSettings)((System.ICloneable)_traceMgrPacketConf.Appearance.YAxisCommon).Clone();
            _axisSettingsXRun = new AxisSettings( axisXtimeXTemp, this);
            _axisSettingsYRun = new AxisSettings( axisSettingsYConfTemp, this);
            CreateAxisScaler(traceAssemblyObjectFactory, globalContext);

            // CreateAxisScaler must have assigned _axisScaler before it is passed to the plot.
            _fplot.ChangeScaler(_axisScaler, globalContext);
            CreateXAxis(traceAssemblyObjectFactory, globalContext);

            _visuFbOnlineHelper = CreateIVisuFbOnlineHelper(traceAssemblyObjectFactory, globalContext);

            // All plots are removed on every call. When offline or without variables, the plot is
            // left empty and the earlier plot arrays are kept.
            _fplot.RemoveAllPlots(globalContext);
            
            if (variableIterator.HasVariables() && _bVisualizationOnline)
            {
                // The count comes from the iterator, which may be the device packet's variables
                // rather than the configured ones.
                int iCountTracedVariables = variableIterator.GetCount();

                _plotAxesY1 = (IPlotAxis[])_initParams.AssemblyObjectFactory.CreateArray("VisuFbPlotAxis", iCountTracedVariables, globalContext);
                _plotDiagrams = (IPlotDiagram[])_initParams.AssemblyObjectFactory.CreateArray("VisuFbPlotDiagram", iCountTracedVariables, globalContext);
                _plots = (IPlot[])_initParams.AssemblyObjectFactory.CreateArray("VisuFbPlot", iCountTracedVariables, globalContext);
                
                // The data source array must exist before the per-index factory method fills it.
                CreatePlotDataSource(iCountTracedVariables);

                IDisplayDriver oDisplayDriver = _fplot.GetDisplayDriver(globalContext);
                for (int iVariableIndex = 0; iVariableIndex < iCountTracedVariables; iVariableIndex++)
                {
                    CreatePlotDataSource(iVariableIndex, traceAssemblyObjectFactory, globalContext);
                    // Each data source holds BufferPerVariable entries. ReadTraceMgrPacket keeps
                    // its copy window within this size.
                    _plotDataSource[iVariableIndex].Initialize((long)_traceMgrPacketConf.BufferPerVariable, globalContext);

                    PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.ITraceMgrVariable traceMgrVariable = variableIterator.GetVariable(iVariableIndex);
                    IVisuStructPlotConfig plotConfig = _visuConfigurationHelper.FillVisuStructPlotConfig(traceMgrVariable, globalContext);
                    plotConfig.Set_m_plotdata(_plotDataSource[iVariableIndex] as IPlotData);
                    // Every Y axis starts from the same common Y axis configuration.
                    _plotAxesY1[iVariableIndex].Initialize2(plotAxesConfigY, oDisplayDriver, globalContext);
                    _plotDiagrams[iVariableIndex].Initialize(plotDiagramsConfig, _fplot.GetAxisX(globalContext), _plotAxesY1[iVariableIndex], oDisplayDriver, globalContext);
                    _plots[iVariableIndex].Initialize(plotConfig, oDisplayDriver, globalContext);
                    _fplot.AddPlot(_plotAxesY1[iVariableIndex], _plotDiagrams[iVariableIndex], _plots[iVariableIndex], plotConfig, globalContext);
                }
            }
            //The FPlot FB is not able to show the values until the config, axis, diagram and plot objects are initialized.
            _fplot.EndUpdate(globalContext);
        }
    }

    /** <summary>
     *  Initialize the packet creation.
     *  Specialized by TraceComplexElementCall3.
     * </summary>
     */
    protected virtual void ElementCallInitialize(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
    {
        if(_bVisualizationOnline)
        {
            ValidatePacketConfiguration(globalContext);
            // Resetting this flag makes the next update in RUN state create or adopt the packet
            // again.
            _bPacketCreated = false;
            
            // The IEC side reads restore and load problems through this container. It is replaced
            // on every Initialize call type.
            visuStructElementCallParamTrace.Set_itferrorcontainer(_errorContainer);
        }
    }

     /** <summary>
      *  Update the trace packet content.
      *  Specialized by TraceComplexElementCall3.
      * </summary>
      */
    protected virtual void ElementCallUpdate(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
    {
        // Updates do nothing while offline or before initialization parameters exist. The packet
        // is handled only while the application is in RUN state.
        if(_bVisualizationOnline && null != _initParams)
        {
            IVisuStructElementCallParamTrace4 visuStructElementCallParamTrace4 = visuStructElementCallParamTrace as IVisuStructElementCallParamTrace4;
            // check for runmode of AMS component - online only
            if(ApplicationState.RUN == _onlineApplication.ApplicationState)
            {
                if(_bPacketCreated)
                { 
                    long lSetTimestampValue = ((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Get_dwtimestamp();
                    // The same dwtimestamp field carries the cursor timestamp in and the trigger
                    // distance back out. Nothing must read it as the cursor value after this call.
                    long lTimestampDistToTriggerEvent = ReadTraceMgrPacket(visuStructElementCallParamTrace, lSetTimestampValue, globalContext);
                    ((IVisuStructElementCallParamTrace2)visuStructElementCallParamTrace).Set_dwtimestamp(lTimestampDistToTriggerEvent);
                    // The counter advances only after a successful read path. This drives the
                    // every-tenth-update configuration reread in ReadTraceMgrPacket.
                    _lUpdateCounter++;
                    if (null != visuStructElementCallParamTrace4)
                    {
                        visuStructElementCallParamTrace4.Set_uditracestate((long)_traceMgrPacketRun.tmsStatus.psPacketState);
                        visuStructElementCallParamTrace4.Set_uditriggerstate((long)_traceMgrPacketRun.tmsStatus.tsTriggerState);
                    }
                }
                else
                {
                   // The first update in RUN state creates the packet, and later updates read it.
                   // _bPacketCreated is set even when creation reported an error, so no further
                   // creation attempt happens until the next Initialize call type resets it.
                   CreateTraceMgrPackage(globalContext);
                   _bPacketCreated = true;
                }
            }
        }
    }

    /** <summary>
     *  Subclass specific behavior.
     * </summary>
     */
    protected virtual void ElementCall(IVisuStructElementCallParamTrace3 visuStructElementCallParamTrace, short sCallType, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
    {
    }

    /** <summary>
     *  Create plot data source objects. 
     *  
     *  All plot data source share the same x values provided by a single timestamp event channel.
     *  
     *  The created array must assigned to _plotDataSource. 
     * </summary>
     */
    protected virtual void CreatePlotDataSource(int iCountVariables)
    {
        // An override must assign the new array to _plotDataSource, because the per-index overload
        // and ReadTraceMgrPacket index into it.
        _plotDataSource = new IVisuTracePlotData[iCountVariables];
    }

    /** <summary>
     *  Create the plot data source configuration for a specific plot configuration.
     *  
     *  <par><paramref name="i"/>The index of the created plot data.</par>  
     *  <par><paramref name="assemblyObjectFactory"/> The assembly object factory.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    protected virtual void CreatePlotDataSource(int i, IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext)
    {
        _plotDataSource[i] = assemblyObjectFactory.CreateIVisuTracePlotData(globalContext);
    }

    /** <summary>
     *  Create an object of type AxisScaler.
     *  
     *  <par><paramref name="assemblyObjectFactory"/> The assembly object factory.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    protected virtual void CreateAxisScaler(IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext)
    {
        _axisScaler = assemblyObjectFactory.CreateIAxisScaler(_axisSettingsXRun, _axisSettingsYRun, globalContext);
    }

    /** <summary>
     *  Allocate and fill the X axis configuration object.
     *  
     *  <par><paramref name="assemblyObjectFactory"/> The assembly object factory.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    protected virtual void CreateXAxis(IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext)
    {

    }

    /** <summary>
     *  Create object of type IVisuFbOnlineHelper.
     *  
     *  <par><paramref name="assemblyObjectFactory"/> The assembly object factory.</par>  
     *  <par><paramref name="globalContext"/> The calling global context.</par>  
     * </summary>
     */
    protected virtual IVisuFbOnlineHelper CreateIVisuFbOnlineHelper(IGeneratedTraceAssemblyObjectFactory3 assemblyObjectFactory, IGlobalContext globalContext)
    {
        return assemblyObjectFactory.CreateIVisuFbOnlineHelper(globalContext);
    }
        
}
}
