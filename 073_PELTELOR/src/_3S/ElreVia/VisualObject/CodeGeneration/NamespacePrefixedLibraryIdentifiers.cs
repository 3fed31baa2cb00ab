/*
 * Qualifies the names of visualization library identifiers with a namespace prefix taken from a
 * constructor argument, by wrapping a PublishSymbolsLibraryIdentifiers instance that supplies the
 * bare names. The constructor trims the argument into a prefix that is either empty or ends in a
 * dot. It then builds one wrapper around each sub-group of the base set. Some wrappers get that
 * prefix and some get an empty string. Each string getter reads the base name when called and
 * joins it to the prefix, so results are built on every read and never cached. Equality and
 * hashing depend only on the prefix, ignoring case.
 */
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Implements ILibraryIdentifiers by delegating every member to _base. Most string members are
    /// returned as the prefix followed by the base name, while the sub-group members hand out the
    /// wrapper objects created once in the constructor.
    /// </summary>
    internal class NamespacePrefixedLibraryIdentifiers : ILibraryIdentifiers
    {
        /// <summary>
        /// A null argument throws ArgumentNullException before any state is set. An empty or
        /// all-whitespace argument is accepted and yields an empty prefix, in which case the
        /// prefixing getters return the base names unchanged.
        /// </summary>
        public NamespacePrefixedLibraryIdentifiers(string stDefaultPrefix)
        {
            if (stDefaultPrefix == null)
            {
                throw new ArgumentNullException("stDefaultPrefix");
            }
            // The prefix is computed first because the wrappers created below capture its value;
            // the namespace form comes back through the out parameter into _stDefaultNamespace.
            _stPrefix = GetNamespaceAndPrefix(stDefaultPrefix, out _stDefaultNamespace);
            // The trace, table and alarm table wrappers get an empty prefix. Their getters return
            // the base values without concatenating anything, so these names stay unqualified for
            // any prefix.
            _traceIdents = new TraceIdentifiersImpl(String.Empty, _base.TraceIdentifiers);
            _tableIdents = new TableIdentifiersImpl(String.Empty, _base.TableIdentifiers);
            _alarmTableIdents = new AlarmTableIdentifiersImpl(String.Empty, _base.AlarmTableIdentifiers);
            // The element info, version, animation and interfaces wrappers get the normalized
            // prefix and prepend it to every name they return, matching the outer class's own
            // getters.
            _elemInfoIdents = new ElemInfoIdentifiersImpl(_stPrefix, _base.ElementInfoIdentifiers);
            _versionIdents = new VersionIdentifiersImpl(_stPrefix, _base.VersionIdentifiers);
            _animationIdents = new AnimationFbIdentifiersImpl(_stPrefix, _base.AnimationIdentifiers);
            // The interface ids wrapper adds a further "VisuElemBase." segment to the prefix in
            // its own constructor, so its names are qualified one level deeper than the other
            // groups.
            _interfaceIds = new InterfaceIdsIdentifiersImpl(_stPrefix, _base.InterfaceIds);
            _interfaces = new InterfacesIdentifiersImpl(_stPrefix, _base.Interfaces);
        }

        /// <summary>
        /// Normalizes a raw prefix and derives the namespace from it. For example, " MyLib " is
        /// trimmed to "MyLib", gets a dot and returns "MyLib." with namespace "MyLib". "MyLib." is
        /// already dotted and returns "MyLib." with namespace "MyLib". An all-whitespace input
        /// returns an empty prefix and an empty namespace.
        /// </summary>
        private static string GetNamespaceAndPrefix(string stOrg, out string stNamespace)
        {
            // The constructor has already rejected null, so this assertion documents the
            // precondition for debug builds only.
            Debug.Assert(stOrg != null);
            string stPrefix = stOrg.Trim();
            // The dot is appended only to a non-empty prefix, so an empty prefix stays empty and
            // concatenation with it leaves base names untouched instead of producing a leading
            // ".".
            if (stPrefix.Length != 0 && !stPrefix.EndsWith("."))
            {
                stPrefix += ".";
            }
            // When non-empty, the prefix here always ends with a dot, so removing the last
            // character gives the namespace without its separator. The length check keeps
            // Substring from being called with a negative length on an empty prefix.
            stNamespace = stPrefix.Length == 0 ? String.Empty : stPrefix.Substring(0, stPrefix.Length - 1);
            return stPrefix;
        }

        #region ILibraryIdentifiers Members

        public string LinearMemManInitForOnlineChange
        {
            // Like most string getters in this class, this concatenates on every read. With prefix
            // "MyLib." and a base name N, it returns "MyLib.N". With an empty prefix, it returns N
            // as is.
            get { return _stPrefix + _base.LinearMemManInitForOnlineChange; }
        }

        public string VisuStructClientData
        {
            get { return _stPrefix + _base.VisuStructClientData; }
        }

        #region ILibraryIdentifiers Members

        public ILibraryTraceIdentifiers TraceIdentifiers
        {
            // Returns the wrapper built in the constructor, so repeated reads give the same
            // instance rather than creating a new one each time.
            get { return _traceIdents; }
        }

        #endregion

        #region ILibraryIdentifiers Members

        /// <summary>
        /// The table and alarm table groups, like the trace group, pass base names through without
        /// the namespace prefix.
        /// </summary>
        public ILibraryTableIdentifiers TableIdentifiers
        {
            get { return _tableIdents; }
        }

        public ILibraryAlarmTableIdentifiers AlarmTableIdentifiers
        {
            get { return _alarmTableIdents; }
        }

        /// <summary>
        /// Names from this group are prefixed, unlike the trace and table groups returned above.
        /// </summary>
        public ILibraryElementInfoIdentifiers ElementInfoIdentifiers
        {
            get { return _elemInfoIdents; }
        }

        public ILibraryAnimationFbIdentifiers AnimationIdentifiers
        {
            get { return _animationIdents; }
        }

        public ILibraryVersionVariables VersionIdentifiers
        {
            get { return _versionIdents; }
        }

        /// <summary>
        /// Names from this group carry the prefix plus the extra "VisuElemBase." segment added by
        /// InterfaceIdsIdentifiersImpl.
        /// </summary>
        public ILibraryInterfaceIds InterfaceIds
        {
            get { return _interfaceIds; }
        }

        /// <summary>
        /// Names from this group carry only the plain prefix, without the segment that InterfaceIds
        /// adds.
        /// </summary>
        public ILibraryInterfaces Interfaces
        {
            get { return _interfaces; }
        }

        #endregion

        #region ILibraryIdentifiers Members

        public string VisuStructPoint
        {
            get { return _stPrefix + _base.VisuStructPoint; }
        }

        public string VisuStructBackgroundAndStaticElementDrawing
        {
            get { return _stPrefix + _base.VisuStructBackgroundAndStaticElementDrawing; }
        }

        #endregion

        #region ILibraryIdentifiers Members

        public string Visu_FctCallFrameSetPathElementInfo
        {
            get { return _stPrefix + _base.Visu_FctCallFrameSetPathElementInfo; }
        }

        #endregion

        #region ILibraryIdentifiers Members

        public string Visu_FctGetVisuType
        {
            get { return _stPrefix + _base.Visu_FctGetVisuType; }
        }

        #endregion

        #region ILibraryIdentifiers Members

        public string VisuStructFont
        {
            get { return _stPrefix + _base.VisuStructFont; }
        }

        public string VisuManagerInst
        {
            get { return _stPrefix + _base.VisuManagerInst; }
        }

        public string VisuEnumCursor
        {
            get { return _stPrefix + _base.VisuEnumCursor; }
        }

        #endregion

        #region ILibraryIdentifiers Members

        public string Visu_FbComplexElementCallBase
        {
            get { return _stPrefix + _base.Visu_FbComplexElementCallBase; }
        }

        public string Visu_StructElementInfo
        {
            get { return _stPrefix + _base.Visu_StructElementInfo; }
        }

        public string VisuStructSimpleRectangle
        {
            get { return _stPrefix + _base.VisuStructSimpleRectangle; }
        }

        public string VisuFbCommandBuffer
        {
            get { return _stPrefix + _base.VisuFbCommandBuffer; }
        }

        #endregion

        public string VisuGlobalDynamicTextTranslator
        {
            get { return _stPrefix + _base.VisuGlobalDynamicTextTranslator; }
        }

        public string LinearMemoryManager
        {
            get { return _stPrefix + _base.LinearMemoryManager; }
        }

        public string Visu_FbSettingsMgr_Base
        {
            get { return _stPrefix + _base.Visu_FbSettingsMgr_Base; }
        }

        public string VisuStructEvent
        {
            get { return _stPrefix + _base.VisuStructEvent; }
        }

        /// <summary>
        /// This reads the name from the base object's top level. The member of the same name on
        /// AnimationIdentifiers reads it from the base animation group instead, though both get the
        /// same prefix.
        /// </summary>
        public string VisuFbAnalyzeTextVars
        {
            get { return _stPrefix + _base.VisuFbAnalyzeTextVars; }
        }

        public string VisuStructColors
        {
            get { return _stPrefix + _base.VisuStructColors; }
        }

        public string VisuStructElementLook
        {
            get { return _stPrefix + _base.VisuStructElementLook; }
        }

        public string VisuEnumHorizontalAlignment
        {
            get { return _stPrefix + _base.VisuEnumHorizontalAlignment; }
        }

        public string VisuEnumVerticalAlignment
        {
            get { return _stPrefix + _base.VisuEnumVerticalAlignment; }
        }

        public string AddtionalClientDataManagerInst
        {
            get { return _stPrefix + _base.AddtionalClientDataManagerInst; }
        }

        public string MemoryManagerInst
        {
            get { return _stPrefix + _base.MemoryManagerInst; }
        }

        public string Visu_FctGetMaximalElementsInList
        {
            get { return _stPrefix + _base.Visu_FctGetMaximalElementsInList; }
        }

        public string Visu_FctGetMaximalElements
        {
            get { return _stPrefix + _base.Visu_FctGetMaximalElements; }
        }

        public string Visu_FctInvalidateAll
        {
            get { return _stPrefix + _base.Visu_FctInvalidateAll; }
        }

        public string Visu_HandleOnlineChangeForClients
        {
            get { return _stPrefix + _base.Visu_HandleOnlineChangeForClients; }
        }

        public string Visu_FctAssignElemNumbers
        {
            get { return _stPrefix + _base.Visu_FctAssignElemNumbers; }
        }

        public string Visu_FctDeriveMaximalElementCountInAllVisus
        {
            get { return _stPrefix + _base.Visu_FctDeriveMaximalElementCountInAllVisus; }
        }

        public string Visu_Dbf_Fixed
        {
            get { return _stPrefix + _base.Visu_Dbf_Fixed; }
        }

        public string Visu_Dbf_NoBgColor
        {
            get { return _stPrefix + _base.Visu_Dbf_NoBgColor; }
        }

        public string Visu_FctHandleVisuBackground
        {
            get { return _stPrefix + _base.Visu_FctHandleVisuBackground; }
        }

        public string Visu_FctDrawBackgroundAndStaticElements
        {
            get { return _stPrefix + _base.Visu_FctDrawBackgroundAndStaticElements; }
        }

        public string Visu_FctDrawBackgroundAndStaticElements2
        {
            get { return _stPrefix + _base.Visu_FctDrawBackgroundAndStaticElements2; }
        }

        public string Visu_Vf_SetFullRepaint
        {
            get { return _stPrefix + _base.Visu_Vf_SetFullRepaint; }
        }

        /// <summary>
        /// This returns a qualified identifier string built like its neighbours: the prefix joined
        /// to the base member named Null.
        /// </summary>
        public string Null
        {
            get { return _stPrefix + _base.Null; }
        }

        public string VisuSettingsItf
        {
            get { return _stPrefix + _base.VisuSettingsItf; }
        }

        public string Visu_Complex_Init
        {
            get { return _stPrefix + _base.Visu_Complex_Init; }
        }

        public string Visu_Complex_Update
        {
            get { return _stPrefix + _base.Visu_Complex_Update; }
        }

        public string Visu_Resources
        {
            get { return _stPrefix + _base.Visu_Resources; }
        }

        public string Visu_OtherComponents
        {
            get { return _stPrefix + _base.Visu_OtherComponents; }
        }


        public string Visu_FctResourcesExitHelp
        {
            get { return _stPrefix + _base.Visu_FctResourcesExitHelp; }
        }

        public string VisuStructDynamicTexts
        {
            get { return _stPrefix + _base.VisuStructDynamicTexts; }
        }

        public string Visu_FctForwardElementInfoCall
        {
            get { return _stPrefix + _base.Visu_FctForwardElementInfoCall; }
        }

        public string Visu_Prg
        {
            get { return _stPrefix + _base.Visu_Prg; }
        }

        public string Visu_TypeString
        {
            get { return _stPrefix + _base.Visu_TypeString; }
        }

        public string Visu_EnumPaintFlags
        {
            get { return _stPrefix + _base.Visu_EnumPaintFlags; }
        }

        public string DefaultKeyhandlerItf
        {
            get { return _stPrefix + _base.DefaultKeyhandlerItf; }
        }

        public string InitOnStartupInstance
        {
            get { return _stPrefix + _base.InitOnStartupInstance; }
        }

        public string ICallOnInitialize
        {
            get { return _stPrefix + _base.ICallOnInitialize; }
        }

        #region ILibraryIdentifiers Members


        public string Visu_FctBuildMouseEventOnElem
        {
            get { return _stPrefix + _base.Visu_FctBuildMouseEventOnElem; }
        }

        #endregion

        public string VisuStruct_StyleEntry
        {
            get { return _stPrefix + _base.VisuStruct_StyleEntry; }
        }

        public string VisuEnum_StyleEntryType
        {
            get { return _stPrefix + _base.VisuEnum_StyleEntryType; }
        }

        public string VisualizationStyle
        {
            get { return _stPrefix + _base.VisualizationStyle; }
        }

        public string StandardConcat
        {
            get { return _stPrefix + _base.StandardConcat; }
        }

        public string StandardLen
        {
            get { return _stPrefix + _base.StandardLen; }
        }

        public string VisuFctGetTypeSize
        {
            get { return _stPrefix + _base.VisuFctGetTypeSize; }
        }

        public string Visu_FctActivateDataServerVar
        {
            get { return _stPrefix + _base.Visu_FctActivateDataServerVar; }
        }

        public string Visu_DialogResult
        {
            get { return _stPrefix + _base.Visu_DialogResult; }
        }

        /// <summary>
        /// The reference form is qualified with the prefix like the other getters.
        /// </summary>
        public string DynamicTextTranslatorInstRef
        {
            get { return _stPrefix + _base.DynamicTextTranslatorInstRef; }
        }

        /// <summary>
        /// Unlike the reference form above, the declaration form is returned exactly as the base
        /// supplies it, with no prefix prepended.
        /// </summary>
        public string DynamicTextTranslatorInstDecl
        {
            get { return _base.DynamicTextTranslatorInstDecl; }
        }

        public string VisuFctCalculateSurroundingSimpleRectOfElemArray
        {
            get { return _stPrefix + _base.VisuFctCalculateSurroundingSimpleRectOfElemArray; }
        }

        public string VisuStructArrayAddresses
        {
            get { return _stPrefix + _base.VisuStructArrayAddresses; }
        }

        public string VisuStructTwoDimensionalArrayElementCallParam
        {
            get { return _stPrefix + _base.VisuStructTwoDimensionalArrayElementCallParam; }
        }

        public string VisuFbAnalyzeTwoDimensionalArray
        {
            get { return _stPrefix + _base.VisuFbAnalyzeTwoDimensionalArray; }
        }

        public string VisuEnumArrayType
        {
            get { return _stPrefix + _base.VisuEnumArrayType; }
        }

        #endregion

        /// <summary>
        /// Two instances are equal when their normalized prefixes match, ignoring case. For
        /// example, objects built from "mylib" and " MyLib." both normalize to a dotted prefix that
        /// differs only in case, so they compare equal. Other object types and null return false.
        /// </summary>
        public override bool Equals(object obj)
        {
            NamespacePrefixedLibraryIdentifiers o = obj as NamespacePrefixedLibraryIdentifiers;
            if (o == null)
            {
                return false;
            }
            // Only the prefix is compared. The namespace is derived from it, and _base is always a
            // new PublishSymbolsLibraryIdentifiers, so the prefix is the only state that can
            // differ between instances.
            return String.Compare(_stPrefix, o._stPrefix, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Hashes the upper-cased invariant form of the prefix, so prefixes that Equals treats as
        /// equal despite differing case give the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return _stPrefix.ToUpperInvariant().GetHashCode();
        }

        /// <summary>
        /// Wraps the base trace group. Every getter returns the base value directly, so trace names
        /// are never qualified, whatever prefix the outer object holds.
        /// </summary>
        private class TraceIdentifiersImpl : ILibraryTraceIdentifiers
        {
            /// <summary>
            /// The assertions hold the caller to non-null arguments in debug builds. The outer
            /// constructor always passes String.Empty and a base group.
            /// </summary>
            public TraceIdentifiersImpl(string stPrefix, ILibraryTraceIdentifiers baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                _stPrefix = stPrefix;
                _base = baseImpl;
            }

            #region ILibraryTraceIdentifiers Members

            public string VisuFbElemTrace
            {
                // Forwarded unchanged, as are all the members below in this class.
                get { return _base.VisuFbElemTrace; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string VisuFbElemRuntimeTrace
            {
                get { return _base.VisuFbElemRuntimeTrace; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string VisuStructTraceVarInfo
            {
                get { return _base.VisuStructTraceVarInfo; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string VisuStructElementCallParamTrace
            {
                get { return _base.VisuStructElementCallParamTrace; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string VisuStructElementCallParamTrace2
            {
                get { return _base.VisuStructElementCallParamTrace2; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string ITraceMgrVariable
            {
                get { return _base.ITraceMgrVariable; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string VisuFbTraceMgrVariable
            {
                get { return _base.VisuFbTraceMgrVariable; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string IGeneratedCodeCallback
            {
                get { return _base.IGeneratedCodeCallback; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string IGeneratedCodeCallback3
            {
                get { return _base.IGeneratedCodeCallback3; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string VisuFbTraceMgrPacket
            {
                get { return _base.VisuFbTraceMgrPacket; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string VisuStructElementCallError
            {
                get { return _base.VisuStructElementCallError; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            /// <summary>
            /// These flag, plot and callback names are also passed through without any prefix.
            /// </summary>
            public string ETriggerFlags
            {
                get { return _base.ETriggerFlags; }
            }

            public string EAddressFlags
            {
                get { return _base.EAddressFlags; }
            }

            public string VisuFbPlotAxis
            {
                get { return _base.VisuFbPlotAxis; }
            }

            public string VisuFbPlotDiagram
            {
                get { return _base.VisuFbPlotDiagram; }
            }

            public string VisuFbPlot
            {
                get { return _base.VisuFbPlot; }
            }

            public string VisuFbTraceGeneratedCodeCallbackLocal
            {
                get { return _base.VisuFbTraceGeneratedCodeCallbackLocal; }
            }

            public string VisuFbTraceGeneratedCodeCallbackRemote
            {
                get { return _base.VisuFbTraceGeneratedCodeCallbackRemote; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            public string TrendStructElementCallParam
            {
                get { return _base.TrendStructElementCallParam; }
            }

            public string TrendFbTraceGeneratedCodeCallbackLocal
            {
                get { return _base.TrendFbTraceGeneratedCodeCallbackLocal; }
            }

            public string TrendFbTraceGeneratedCodeCallbackRemote
            {
                get { return _base.TrendFbTraceGeneratedCodeCallbackRemote; }
            }

            public string VisuFbElemTrend
            {
                get { return _base.VisuFbElemTrend; }
            }

            #endregion

            #region ILibraryTraceIdentifiers Members

            /// <summary>
            /// These members also appear on the alarm table group. Each group reads its value from
            /// its own base group, not from the other group.
            /// </summary>
            public string VisuFctGetStringApproxMeasurer
            {
                get { return _base.VisuFctGetStringApproxMeasurer; }
            }

            public string VisuFctSetFontInformation
            {
                get { return _base.VisuFctSetFontInformation; }
            }
            #endregion

            private string _stPrefix;
            private ILibraryTraceIdentifiers _base;
        }

        /// <summary>
        /// Wraps the base table group. Both getters return the base value directly, without
        /// prefixing.
        /// </summary>
        private class TableIdentifiersImpl : ILibraryTableIdentifiers
        {
            /// <summary>
            /// Receives String.Empty from the outer constructor. The assertions only reject null.
            /// </summary>
            public TableIdentifiersImpl(string stPrefix, ILibraryTableIdentifiers baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                _stPrefix = stPrefix;
                _base = baseImpl;
            }

            #region ILibraryTableIdentifiers Members

            /// <summary>
            /// Forwarded unchanged; the same holds for the call parameter member below.
            /// </summary>
            public string VisuFbElemTable
            {
                get { return _base.VisuFbElemTable; }
            }

            #endregion

            #region ILibraryTableIdentifiers Members


            public string VisuStructElementCallParam
            {
                get { return _base.VisuStructElementCallParam; }
            }

            #endregion

            private string _stPrefix;
            private ILibraryTableIdentifiers _base;
        }

        /// <summary>
        /// Wraps the base alarm table group. Like the trace group, it forwards every name without a
        /// prefix.
        /// </summary>
        private class AlarmTableIdentifiersImpl : ILibraryAlarmTableIdentifiers
        {
            /// <summary>
            /// Receives String.Empty from the outer constructor, like the trace and table wrappers.
            /// </summary>
            public AlarmTableIdentifiersImpl(string stPrefix, ILibraryAlarmTableIdentifiers baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                _stPrefix = stPrefix;
                _base = baseImpl;
            }

            #region ILibraryAlarmTableIdentifiers Members

            public string VisuFbElemAlarmTabularElement
            {
                get { return _base.VisuFbElemAlarmTabularElement; }
            }

            #endregion

            #region ILibraryAlarmTableIdentifiers Members

            public string VisuStructAlarmTableElementCallParam3
            {
                get { return _base.VisuStructAlarmTableElementCallParam3; }
            }

            #endregion

            #region ILibraryAlarmTableIdentifiers Members


            public string Alarm
            {
                get { return _base.Alarm; }
            }

            #endregion

            #region ILibraryAlarmTableIdentifiers Members

            /// <summary>
            /// Forwarded from the alarm table base group. The trace group exposes a member of the
            /// same name that is read from the base trace group.
            /// </summary>
            public string IGeneratedCodeCallback
            {
                get { return _base.IGeneratedCodeCallback; }
            }

            #endregion

            #region ILibraryAlarmTableIdentifiers Members

            public string IAlarmMetaObjectStub3
            {
                get { return _base.IAlarmMetaObjectStub3; }
            }

            #endregion

            #region ILibraryAlarmTableIdentifiers Members

            public string VisuFbAlarmMetaObjectStub
            {
                get { return _base.VisuFbAlarmMetaObjectStub; }
            }

            #endregion

            #region ILibraryAlarmTableIdentifiers Members

            /// <summary>
            /// Forwarded unchanged, as is the measurer member below.
            /// </summary>
            public string VisuFctSetFontInformation
            {
                get { return _base.VisuFctSetFontInformation; }
            }

            public string VisuFctGetStringApproxMeasurer
            {
                get { return _base.VisuFctGetStringApproxMeasurer; }
            }

            #endregion

            private string _stPrefix;
            private ILibraryAlarmTableIdentifiers _base;
        }

        /// <summary>
        /// Wraps the base element info group and prepends the stored prefix to each name. The outer
        /// constructor passes the normalized prefix, so names come out in the same qualified form
        /// as the outer getters.
        /// </summary>
        private class ElemInfoIdentifiersImpl : ILibraryElementInfoIdentifiers
        {
            /// <summary>
            /// The prefix is stored as given; it is either empty or ends in a dot, because the
            /// outer class normalizes it first.
            /// </summary>
            public ElemInfoIdentifiersImpl(string stPrefix, ILibraryElementInfoIdentifiers baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                _stPrefix = stPrefix;
                _base = baseImpl;
            }

            #region ILibraryElementInfoIdentifiers Members

            public string MaxSubElemCount
            {
                get { return _stPrefix + _base.MaxSubElemCount; }
            }

            public string SetFramePath
            {
                get { return _stPrefix + _base.SetFramePath; }
            }

            #endregion

            #region ILibraryElementInfoIdentifiers Members

            /// <summary>
            /// The result code names are qualified just like the service names above.
            /// </summary>
            public string ResultOk
            {
                get { return _stPrefix + _base.ResultOk; }
            }

            public string ResultServiceUnknown
            {
                get { return _stPrefix + _base.ResultServiceUnknown; }
            }

            #endregion

            #region ILibraryElementInfoIdentifiers Members

            /// <summary>
            /// Prefixed the same way as the other element info names.
            /// </summary>
            public string DataServerConfiguration
            {
                get { return _stPrefix + _base.DataServerConfiguration; }
            }

            #endregion

            #region ILibraryElementInfoIdentifiers Members

            public string VisuVisibility
            {
                get { return _stPrefix + _base.VisuVisibility; }
            }

            #endregion

            #region ILibraryElementInfoIdentifiers Members

            public string AssignInitValues
            {
                get { return _stPrefix + _base.AssignInitValues; }
            }

            #endregion

            #region ILibraryElementInfoIdentifiers Members

            /// <summary>
            /// The dialog related names are qualified the same way; each read builds a new string.
            /// </summary>
            public string NestedEditElement
            {
                get { return _stPrefix + _base.NestedEditElement; }
            }

            public string SetDialogFlags
            {
                get { return _stPrefix + _base.SetDialogFlags; }
            }

            public string SetDialogInterfaceValues
            {
                get { return _stPrefix + _base.SetDialogInterfaceValues; }
            }
            #endregion

            private string _stPrefix;
            private ILibraryElementInfoIdentifiers _base;
        }

        /// <summary>
        /// Wraps the base version variables group and prepends the prefix to each name. The digits
        /// in the member names are part of the names and are used as they stand.
        /// </summary>
        private class VersionIdentifiersImpl : ILibraryVersionVariables
        {
            /// <summary>
            /// Gets the normalized prefix from the outer constructor.
            /// </summary>
            public VersionIdentifiersImpl(string stPrefix, ILibraryVersionVariables baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                _stPrefix = stPrefix;
                _base = baseImpl;
            }

            #region ILibraryVersionVariables Members

            public string VisuElemBase_3_1_2_0
            {
                get { return _stPrefix + _base.VisuElemBase_3_1_2_0; }
            }

            public string VisuElemBase_3_1_3_0
            {
                get { return _stPrefix + _base.VisuElemBase_3_1_3_0; }
            }

            public string VisuElemBase_3_2_0_0
            {
                get { return _stPrefix + _base.VisuElemBase_3_2_0_0; }
            }

            public string VisuElemBase_3_3_2_0
            {
                get { return _stPrefix + _base.VisuElemBase_3_3_2_0; }
            }

            public string VisuElemBase_3_4_2_0
            {
                get { return _stPrefix + _base.VisuElemBase_3_4_2_0; }
            }

            public string VisuElemBase_3_4_4_0
            {
                get { return _stPrefix + _base.VisuElemBase_3_4_4_0; }
            }

            public string VisuElemBase_3_5_4_0
            {
                get { return _stPrefix + _base.VisuElemBase_3_5_4_0; }
            }

            /// <summary>
            /// The input variables are prefixed the same way as the element base variables above.
            /// </summary>
            public string VisuInputs_3_3_1_0
            {
                get { return _stPrefix + _base.VisuInputs_3_3_1_0; }
            }

            public string VisuInputs_3_3_2_0
            {
                get { return _stPrefix + _base.VisuInputs_3_3_2_0; }
            }
            #endregion

            private string _stPrefix;
            private ILibraryVersionVariables _base;
        }

        /// <summary>
        /// Wraps the base animation group, prepending the prefix to each analyzer name it forwards.
        /// </summary>
        private class AnimationFbIdentifiersImpl : ILibraryAnimationFbIdentifiers
        {
            /// <summary>
            /// Gets the normalized prefix from the outer constructor.
            /// </summary>
            public AnimationFbIdentifiersImpl(string stPrefix, ILibraryAnimationFbIdentifiers baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                _stPrefix = stPrefix;
                _base = baseImpl;
            }

            #region ILibraryAnimationFbIdentifiers Members

            /// <summary>
            /// With prefix "MyLib." and base name N, this returns "MyLib.N", as do the other
            /// getters in this class.
            /// </summary>
            public string VisuFbAnalyzeColorVars
            {
                get { return _stPrefix + _base.VisuFbAnalyzeColorVars; }
            }

            public string VisuFbAnalyzeTextPropertyVars
            {
                get { return _stPrefix + _base.VisuFbAnalyzeTextPropertyVars; }
            }

            public string VisuFbAnalyzeLookVars
            {
                get { return _stPrefix + _base.VisuFbAnalyzeLookVars; }
            }

            public string VisuFbAnalyzeStateVars
            {
                get { return _stPrefix + _base.VisuFbAnalyzeStateVars; }
            }

            public string VisuFbAnalyzeTextVars
            {
                get { return _stPrefix + _base.VisuFbAnalyzeTextVars; }
            }

            #endregion

            private string _stPrefix;
            private ILibraryAnimationFbIdentifiers _base;
        }

        /// <summary>
        /// Wraps the base interface ids group. Its names are qualified with the prefix followed by
        /// a fixed "VisuElemBase." segment.
        /// </summary>
        private class InterfaceIdsIdentifiersImpl : ILibraryInterfaceIds
        {
            public InterfaceIdsIdentifiersImpl(string stPrefix, ILibraryInterfaceIds baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                // The extra segment is appended once here, so each getter needs only one
                // concatenation. With outer prefix "MyLib." this becomes "MyLib.VisuElemBase.".
                // With an empty outer prefix it is "VisuElemBase." alone, so these names are never
                // bare.
                _stPrefix = stPrefix + "VisuElemBase.";
                _base = baseImpl;
            }

            #region ILibraryInterfaceIds Members

            public string Visualization
            {
                // For base name N and outer prefix "MyLib.", this returns "MyLib.VisuElemBase.N".
                get { return _stPrefix + _base.Visualization; }
            }

            public string VisualElement
            {
                get { return _stPrefix + _base.VisualElement; }
            }

            public string VisualizationDialog
            {
                get { return _stPrefix + _base.VisualizationDialog; }
            }

            #endregion

            private string _stPrefix;
            private ILibraryInterfaceIds _base;
        }

        /// <summary>
        /// Wraps the base interfaces group and prepends the plain prefix. For base name N and
        /// prefix "MyLib.", IVisualization returns "MyLib.N", whereas the InterfaceIds group would
        /// return "MyLib.VisuElemBase.N".
        /// </summary>
        private class InterfacesIdentifiersImpl : ILibraryInterfaces
        {
            /// <summary>
            /// Gets the normalized prefix from the outer constructor, with no extra segment added.
            /// </summary>
            public InterfacesIdentifiersImpl(string stPrefix, ILibraryInterfaces baseImpl)
            {
                Debug.Assert(stPrefix != null);
                Debug.Assert(baseImpl != null);
                _stPrefix = stPrefix;
                _base = baseImpl;
            }

            #region ILibraryInterfaces Members

            public string IVisualization
            {
                get { return _stPrefix + _base.IVisualization; }
            }

            public string IVisualElement
            {
                get { return _stPrefix + _base.IVisualElement; }
            }

            public string IVisualizationDialog
            {
                get { return _stPrefix + _base.IVisualizationDialog; }
            }

            /// <summary>
            /// The manager, translator and complex call interface names are prefixed in the same
            /// way.
            /// </summary>
            public string IDialogManager
            {
                get { return _stPrefix + _base.IDialogManager; }
            }

            public string IVisuTextTranslator
            {
                get { return _stPrefix + _base.IVisuTextTranslator; }
            }

            public string IComplexElementCall
            {
                get { return _stPrefix + _base.IComplexElementCall; }
            }

            #endregion

            private string _stPrefix;
            private ILibraryInterfaces _base;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so _base already holds its instance
        /// when the constructor reads its sub-groups to build the wrappers.
        /// </summary>
        private ILibraryIdentifiers _base = new PublishSymbolsLibraryIdentifiers();
        /// <summary>
        /// The wrapper fields are assigned once in the constructor. Afterwards the getters only
        /// read them, so each wrapper keeps the prefix it was built with.
        /// </summary>
        private ILibraryTraceIdentifiers _traceIdents;
        private ILibraryTableIdentifiers _tableIdents;
        private ILibraryAlarmTableIdentifiers _alarmTableIdents;
        private ILibraryElementInfoIdentifiers _elemInfoIdents;
        private ILibraryVersionVariables _versionIdents;
        private ILibraryAnimationFbIdentifiers _animationIdents;
        private ILibraryInterfaceIds _interfaceIds;
        private ILibraryInterfaces _interfaces;

        /// <summary>
        /// The normalized prefix is either empty or ends in a dot. It is prepended by most getters
        /// and is the only value that Equals and GetHashCode look at.
        /// </summary>
        private string _stPrefix;
        /// <summary>
        /// The prefix without its trailing dot, or empty when the prefix is empty. It is set
        /// through the out parameter in the constructor.
        /// </summary>
        private string _stDefaultNamespace;
    }

}
