namespace PELTELOR.ElreVia.VisuElementImplementationExtensions {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class StringsVisuElementImplementationExtensions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringsVisuElementImplementationExtensions() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.VisuElementImplementationExtensions.StringsVisuElementImplementat" +
                            "ionExtensions", typeof(StringsVisuElementImplementationExtensions).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm class with name does not exist: {0}.
        /// </summary>
        internal static string AlarmClassNotFound_Error {
            get {
                return ResourceManager.GetString("AlarmClassNotFound_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm class with GUID does not exist: {0}.
        /// </summary>
        internal static string AlarmClassNotFound_Error1 {
            get {
                return ResourceManager.GetString("AlarmClassNotFound_Error1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alarm group does not exist: {0}.
        /// </summary>
        internal static string AlarmGroupNotFound_Error {
            get {
                return ResourceManager.GetString("AlarmGroupNotFound_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Datatype of expression isn&apos;t of expected type &apos;{0}&apos; or &apos;{1}&apos; but of &apos;{2}&apos;..
        /// </summary>
        internal static string ArrayTypeMismatch_Error {
            get {
                return ResourceManager.GetString("ArrayTypeMismatch_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid placeholder encountered in column template text: &apos;{0}&apos;.
        /// </summary>
        internal static string InvalidMessagePlaceholder_Error {
            get {
                return ResourceManager.GetString("InvalidMessagePlaceholder_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {{I}} .
        /// </summary>
        internal static string InvalidMessagePlaceholder_Text {
            get {
                return ResourceManager.GetString("InvalidMessagePlaceholder_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No alarm manager toolkit found.
        /// </summary>
        internal static string NoAlarmManagerToolkit_Error {
            get {
                return ResourceManager.GetString("NoAlarmManagerToolkit_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No byte order found.
        /// </summary>
        internal static string NoByteOrder_Error {
            get {
                return ResourceManager.GetString("NoByteOrder_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No expected interface: &apos;{0}&apos;.
        /// </summary>
        internal static string NoExpectedInterface_Error {
            get {
                return ResourceManager.GetString("NoExpectedInterface_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No IVisualizationData3.
        /// </summary>
        internal static string NoIVisualizationData3_Error {
            get {
                return ResourceManager.GetString("NoIVisualizationData3_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No service response.
        /// </summary>
        internal static string NoServiceResponse_Error {
            get {
                return ResourceManager.GetString("NoServiceResponse_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No transparent color is available for resource &apos;{0}&apos;.
        /// </summary>
        internal static string NoTransparentColor_Error {
            get {
                return ResourceManager.GetString("NoTransparentColor_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Probably to many variables.
        /// </summary>
        internal static string ProbablyTooManyVariables_Error {
            get {
                return ResourceManager.GetString("ProbablyTooManyVariables_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Return code: buffer in Runtime overflow; unable to transfer data.
        /// </summary>
        internal static string ReturnCodeBufferOverflow_Error {
            get {
                return ResourceManager.GetString("ReturnCodeBufferOverflow_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Return code: processed without event alarm.
        /// </summary>
        internal static string ReturnCodeNoEvent_Error {
            get {
                return ResourceManager.GetString("ReturnCodeNoEvent_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Return code: not handled in Runtime; most probably file access error.
        /// </summary>
        internal static string ReturnCodeNotHandled_Error {
            get {
                return ResourceManager.GetString("ReturnCodeNotHandled_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No style color found for &apos;{0}&apos;, no style active.
        /// </summary>
        internal static string StyleColorNotFoundNoStyleActive {
            get {
                return ResourceManager.GetString("StyleColorNotFoundNoStyleActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Couldn&apos;t find style font &apos;{0}&apos;, no style active.
        /// </summary>
        internal static string StyleFontNotFoundNoStyleActive {
            get {
                return ResourceManager.GetString("StyleFontNotFoundNoStyleActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Datatype of expression isn&apos;t of expected type &apos;{0}&apos;, &apos;{1}&apos; or &apos;{2}&apos; but of &apos;{3}&apos;..
        /// </summary>
        internal static string TableArrayTypeMismatch_Error {
            get {
                return ResourceManager.GetString("TableArrayTypeMismatch_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No textlist found with id number &apos;{0}&apos;.
        /// </summary>
        internal static string TextlistNotFound_Error {
            get {
                return ResourceManager.GetString("TextlistNotFound_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configured trace doesn&apos;t exist: {0}.
        /// </summary>
        internal static string TraceConfiguredTraceNotExisting_Error {
            get {
                return ResourceManager.GetString("TraceConfiguredTraceNotExisting_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;<c><see langword="ref" />
        /// </c>&apos; sFilename_ parameter must not be empty.
        /// </summary>
        internal static string TraceEmptyFilenameLoad_Error {
            get {
                return ResourceManager.GetString("TraceEmptyFilenameLoad_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Empty name of used trace packet: {0}.
        /// </summary>
        internal static string TraceEmptyPacketNameConfigured_Error {
            get {
                return ResourceManager.GetString("TraceEmptyPacketNameConfigured_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified buffer size is invalid: &apos;{0}&apos;.
        /// </summary>
        internal static string TraceInvalidBufferSize_Error {
            get {
                return ResourceManager.GetString("TraceInvalidBufferSize_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid filename.
        /// </summary>
        internal static string TraceInvalidFilenameLoad_Error {
            get {
                return ResourceManager.GetString("TraceInvalidFilenameLoad_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid object: &apos;{0}&apos;.
        /// </summary>
        internal static string TraceInvalidObjectConfigured_Error {
            get {
                return ResourceManager.GetString("TraceInvalidObjectConfigured_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter &apos;{0}&apos; is invalid..
        /// </summary>
        internal static string TraceInvalidParameter_Error {
            get {
                return ResourceManager.GetString("TraceInvalidParameter_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is invalid..
        /// </summary>
        internal static string TraceInvalidParameter2_Error {
            get {
                return ResourceManager.GetString("TraceInvalidParameter2_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter type invalid..
        /// </summary>
        internal static string TraceInvalidParameterType_Error {
            get {
                return ResourceManager.GetString("TraceInvalidParameterType_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid variable: &apos;{0}&apos;.
        /// </summary>
        internal static string TraceInvalidVariable_Error {
            get {
                return ResourceManager.GetString("TraceInvalidVariable_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Packet &apos;{0}&apos; of visual element is not relevant for this request: &apos;{1}&apos;.
        /// </summary>
        internal static string TraceIrrelevantPacket_Error {
            get {
                return ResourceManager.GetString("TraceIrrelevantPacket_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Needed library not available: Library &gt;= Version 3.3.20..
        /// </summary>
        internal static string TraceLibraryVersion3320_Error {
            get {
                return ResourceManager.GetString("TraceLibraryVersion3320_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failure loading visual element reference(s): &apos;{0}&apos;.
        /// </summary>
        internal static string TraceLoadFailed_Error {
            get {
                return ResourceManager.GetString("TraceLoadFailed_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Needed component not available: component IGeneratedTraceAssemblyObjectFactory..
        /// </summary>
        internal static string TraceNoIGeneratedTraceAssemblyObjectFactory_Error {
            get {
                return ResourceManager.GetString("TraceNoIGeneratedTraceAssemblyObjectFactory_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IGenericGetterProvider empty for Variable: &apos;{0}&apos;.
        /// </summary>
        internal static string TraceNoIGenericGetterProvider_Error {
            get {
                return ResourceManager.GetString("TraceNoIGenericGetterProvider_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GetSetter: IGenericSetterProvider empty for Variable: &apos;{0}&apos;.
        /// </summary>
        internal static string TraceNoIGenericSetterProvider_Error {
            get {
                return ResourceManager.GetString("TraceNoIGenericSetterProvider_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Needed component not available: component ITraceMgrPacketContainer..
        /// </summary>
        internal static string TraceNoITraceMgrPacketContainer_Error {
            get {
                return ResourceManager.GetString("TraceNoITraceMgrPacketContainer_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No IVisuFbFPlot interface available.
        /// </summary>
        internal static string TraceNoIVisuFbFPlot_Error {
            get {
                return ResourceManager.GetString("TraceNoIVisuFbFPlot_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Needed component not available: component IVisuAssemblyObjectFactory..
        /// </summary>
        internal static string TraceNoIVisuGeneratedAssemblyObjectFactory_Error {
            get {
                return ResourceManager.GetString("TraceNoIVisuGeneratedAssemblyObjectFactory_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Needed component not available: component IVisuGlobalContextAccess..
        /// </summary>
        internal static string TraceNoIVisuGlobalContextAccess_Error {
            get {
                return ResourceManager.GetString("TraceNoIVisuGlobalContextAccess_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Needed component not available: component IVisuGlobalContextTraceAccess..
        /// </summary>
        internal static string TraceNoIVisuGlobalContextTraceAccess_Error {
            get {
                return ResourceManager.GetString("TraceNoIVisuGlobalContextTraceAccess_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No task configured for used trace packet: &apos;{0}&apos;.
        /// </summary>
        internal static string TraceNoTaskConfigured_Error {
            get {
                return ResourceManager.GetString("TraceNoTaskConfigured_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Missing trace configuration.
        /// </summary>
        internal static string TraceNoTraceConfigured_Error {
            get {
                return ResourceManager.GetString("TraceNoTraceConfigured_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No instance of Visual Element.
        /// </summary>
        internal static string TraceNoVisualElementInstance_Error {
            get {
                return ResourceManager.GetString("TraceNoVisualElementInstance_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter not found.
        /// </summary>
        internal static string TraceParameterNotFound_Error {
            get {
                return ResourceManager.GetString("TraceParameterNotFound_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many variables requested by: &apos;{0}&apos;.
        /// </summary>
        internal static string TraceTooManyVariables_Error {
            get {
                return ResourceManager.GetString("TraceTooManyVariables_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown drawspace name.
        /// </summary>
        internal static string TraceUnknownDrawspaceName_Error {
            get {
                return ResourceManager.GetString("TraceUnknownDrawspaceName_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variable not found.
        /// </summary>
        internal static string TraceVariableNotFound {
            get {
                return ResourceManager.GetString("TraceVariableNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown call type &apos;{0}&apos; of alarm table complex element delegate.
        /// </summary>
        internal static string UnknownAlarmTableComplexElementCallType_Warning {
            get {
                return ResourceManager.GetString("UnknownAlarmTableComplexElementCallType_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown filter criterion: Column &apos;{0}; Criterion &apos;{1}&apos;.
        /// </summary>
        internal static string UnknownFilterCriterion_Warning {
            get {
                return ResourceManager.GetString("UnknownFilterCriterion_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown call type &apos;{0}&apos; of table complex element delegate.
        /// </summary>
        internal static string UnknownTableComplexElementCallType_Warning {
            get {
                return ResourceManager.GetString("UnknownTableComplexElementCallType_Warning", resourceCulture);
            }
        }
    }
}
