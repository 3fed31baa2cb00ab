using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Resources;
using System.Text;

using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using LibraryIdentifiersFactory = PELTELOR.ElreVia.VisualObject.CodeGeneration.LibraryIdentifiersFactory;
using ILibraryIdentifiers = PELTELOR.ElreVia.VisualObject.CodeGeneration.ILibraryIdentifiers;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationAlarmTableDefinition
{
    /// <summary>
    /// Class for alarm table element specific initialization.
    /// </summary>
    [TypeGuid("{A07B08D1-A8F1-41b0-B1DB-B01B8A7472E3}")]
    public class AlarmTableElementInitialization : IComplexElementInitializationProvider
    {
        private List<string> _lstCompileErrors = new List<string>();
        /// <summary>
        /// Name of the generated function block, emitted as the FUNCTION_BLOCK name in the
        /// declaration.
        /// </summary>
        private string _stFbName;
        private IVisualElem _visuElem;
        /// <summary>
        /// Identifier set resolved for the visualization; it supplies the library type, interface
        /// and function names inserted into the generated text.
        /// </summary>
        private ILibraryIdentifiers _identifiers;

        /// <summary>
        /// Alarm groups resolved by the toolkit from the delegate's selection. While null, the
        /// declaration falls back to one-element arrays and no initialization or register
        /// statements are emitted.
        /// </summary>
        private IAlarmGroupObject[] _alarmGroups;
        private bool _bAllAlarmGroupsSelected;

        /// <summary>
        /// Alarm classes resolved by the toolkit; they supply the fonts, the class name filter and
        /// the class filter array.
        /// </summary>
        private IAlarmClassObject[] _alarmClasses;
        private bool _bAllAlarmClassesSelected;

        /// <summary>
        /// Source of the group and class selections, the priority range, the visible row count and
        /// the configuration application; created in Initialize, and GenerateInitFbDeclaration
        /// calls it directly.
        /// </summary>
        private IAlarmTableComplexElementDelegate2 _alarmTableComplexElementDelegate;
        private IAlarmManagerToolkit _alarmManagerToolkit;
        private IObjectManagerUtilities2 _objectManagerUtilities2;
        /// <summary>
        /// Application object found in Initialize and passed to the toolkit when groups and classes
        /// are resolved; CreateInitializationStatements emits nothing while it is null.
        /// </summary>
        private IMetaObjectStub _mosAppl;

        /// <summary>
        /// Upper index of the active alarm arrays; set by GenerateInitFbDeclaration and read again
        /// by CreateInitializationStatements, so it stays 0 until the declaration has been
        /// generated.
        /// </summary>
        private int _iArrayUpperBoundIndexActive;
        /// <summary>
        /// Upper index of the alarm storage arrays, equal to the delegate's maximum number of
        /// visible rows, so those arrays hold one element more than that number.
        /// </summary>
        private int _iArrayUpperBoundIndexAlarmStorage;
        /// <summary>
        /// Upper index of the per-group name and count arrays declared with GE_V35_1.
        /// </summary>
        private int _iArrayUpperBoundIndexAlarmGroupInformation;

        private string _stAlarmGroupsCheckPragma;
        private string _stAlarmClassesCheckPragma;

        /// <summary>
        /// The list of alarm fonts used for retrieving alarms.
        /// </summary>
        private AlarmFontDescription[] _usedFonts = new AlarmFontDescription[] { new AlarmFontDescription("Arial", 12, 0) };

        #region IComplexElementInitializationProvider members

        /// <summary>
        /// Initializes the complex element for collecting the linked alarm groups.
        /// </summary>
        /// <param name="moVisu">Meta object of the visualization.</param>
        /// <param name="elem">Visualization element object representing the ComplexElement.</param>
        /// <param name="initData">Possibly provided initialization data.</param>
        /// <param name="stFbName">Name of the code generated function block implementing the IComplexElementInitialization interface 
        /// and deriving from the library base function block.</param>
        /// <param name="bImplicit">Defines if the generated code are for implicit compilation only.</param>
        public void Initialize(IMetaObject moVisu, IVisualElem elem, object initData, string stFbName, bool bImplicit)
        {
            // Debug.Assert only acts in debug builds; release builds continue with null arguments.
            Debug.Assert(moVisu != null);
            Debug.Assert(elem != null);
            Debug.Assert(stFbName != null);

            // Stored for GenerateInitFbDeclaration, which uses the name as the generated function
            // block name.
            _stFbName = stFbName;
            _visuElem = elem;
            // The identifiers depend on the visualization object, so they are created for each
            // Initialize call.
            _identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(moVisu);

            // Reading these properties creates the components on first use and records an error if
            // creation fails.
            IObjectManagerUtilities2 objectManagerUtils = ObjectManagerUtilities2;
            IAlarmManagerToolkit alarmManagerToolkit = AlarmManagerToolkit;

            // The delegate is created by class ID; the as cast yields null when the created object
            // lacks the second delegate interface, and a null delegate skips all resolution below
            // without recording an error.
            _alarmTableComplexElementDelegate = ComponentManager.Singleton.CreateInstance(ALARMTABLE_COMPLEX_ELEMENT_DELEGATE) as IAlarmTableComplexElementDelegate2;

            if (null != _alarmTableComplexElementDelegate && null != objectManagerUtils && null != alarmManagerToolkit)
            {
                // The delegate receives the element before any of its getters are called.
                _alarmTableComplexElementDelegate.Initialize(elem);

                string stGeneratedAlarmGVL = this.GeneratedAlarmGVL;

                IAlarmTableComplexElementDelegate3 atced3 = _alarmTableComplexElementDelegate as IAlarmTableComplexElementDelegate3;
                // The application is located through the object manager when the delegate lacks
                // the third interface or CompilerVersions.LT_V35_1 holds; otherwise the delegate
                // reports the application containing the alarm configuration.
                if (null == atced3 || CompilerVersions.LT_V35_1)
                    _mosAppl = objectManagerUtils.FindOwningObject(moVisu.ProjectHandle, moVisu.ObjectGuid, typeof(IApplicationObject));
                else
                    _mosAppl = atced3.GetAlarmConfigurationContainingApplication(moVisu);

                string stCheckedUpperBoundAlarmGroups = _alarmTableComplexElementDelegate.GetAlarmGroups();
                // DetermineAlarmGroups fills _alarmGroups and _bAllAlarmGroupsSelected through
                // out. A non-empty return value is an error message.
                string stCheckAlarmGroupsReturn = alarmManagerToolkit.DetermineAlarmGroups(stCheckedUpperBoundAlarmGroups, _mosAppl, out _alarmGroups, out _bAllAlarmGroupsSelected);
                // The toolkit error is kept and resolution continues, so class errors are
                // collected as well.
                if (!string.IsNullOrEmpty(stCheckAlarmGroupsReturn))
                    _lstCompileErrors.Add(stCheckAlarmGroupsReturn);
                // Checks are needed only for a partial selection. For the list "G1, G2" the loop
                // emits two IF NOT defined blocks, testing gen_Inst_G1_AlarmGroup and
                // gen_Inst_G2_AlarmGroup on g_inst of the generated GVL, each raising a compile
                // error.
                if (!_bAllAlarmGroupsSelected && null != stCheckedUpperBoundAlarmGroups)
                {
                    StringBuilder sbCheckForAlarmGroups = new StringBuilder();
                    // The checks are enclosed between implicit on and implicit off, the same
                    // bracketing used around the other references into the generated GVL.
                    sbCheckForAlarmGroups.AppendLine("{implicit on}");
                    foreach (string stCheckedLowerBoundAlarmGroupBreakLine in stCheckedUpperBoundAlarmGroups.Split(','))
                    {
                        // Trim removes the spaces after the commas so the name matches the
                        // generated instance identifier.
                        string stAlarmGroupToCheck = stCheckedLowerBoundAlarmGroupBreakLine.Trim();
                        stCheckAlarmGroupsReturn = string.Format(Strings.AlarmGroupNotFound_Error, stAlarmGroupToCheck);
                        sbCheckForAlarmGroups.AppendLine(string.Format("\r\n{{IF NOT defined(variable:{0}.g_inst.gen_Inst_{1}_AlarmGroup)}}\r\n\t{{error '{2}' show_compile}}\r\n{{END_IF}}", stGeneratedAlarmGVL, stAlarmGroupToCheck, stCheckAlarmGroupsReturn));
                    }
                    sbCheckForAlarmGroups.AppendLine("{implicit off}");
                    _stAlarmGroupsCheckPragma = sbCheckForAlarmGroups.ToString();
                }

                stCheckedUpperBoundAlarmGroups = _alarmTableComplexElementDelegate.GetAlarmClasses();
                stCheckAlarmGroupsReturn = alarmManagerToolkit.DetermineAlarmClasses(stCheckedUpperBoundAlarmGroups, _mosAppl, out _alarmClasses,
                    out _bAllAlarmClassesSelected);
                // Class resolution errors are kept like group errors.
                if (!string.IsNullOrEmpty(stCheckAlarmGroupsReturn))
                    _lstCompileErrors.Add(stCheckAlarmGroupsReturn);
                {
                    // Create array of different alarm fonts that are used by the alarm classes.
                    if (CompilerVersions.GE_V35_2 && null != _alarmClasses)
                    {
                        // The dictionary serves as a set, so repeated fonts are dropped by the key
                        // equality of AlarmFontDescription; seeding it with Arial 12 style 0, as
                        // in the field default, keeps at least one entry in the result.
                        Dictionary<AlarmFontDescription, object> dictFonts = new Dictionary<AlarmFontDescription, object>();
                        AlarmFontDescription desc = new AlarmFontDescription("Arial", 12, 0);
                        dictFonts.Add(desc, null);

                        // Each class contributes the font of every alarm state it has display
                        // options for; states without options or with an empty font name add
                        // nothing.
                        for (int i = 0; i < _alarmClasses.Length; i++)
                        {
                            // Steps through every AlarmState value numerically from NORMAL to
                            // CONFIRMED inclusive.
                            for (AlarmState alarmState = AlarmState.NORMAL; alarmState <= AlarmState.CONFIRMED; 
                                alarmState += 1)
                            {
                                IDisplayOptions alarmDisplayOptions = _alarmClasses[i].GetDisplayOptions(alarmState);
                                if (null != alarmDisplayOptions && !string.IsNullOrEmpty(alarmDisplayOptions.FontName))
                                {
                                    // Style is stored as an int so that it can later be emitted as
                                    // the numeric Flags value.
                                    desc = new AlarmFontDescription(alarmDisplayOptions.FontName, alarmDisplayOptions.FontSize, (int)alarmDisplayOptions.Style);
                                    if (!dictFonts.ContainsKey(desc))
                                        dictFonts.Add(desc, null);
                                }
                            }
                        }

                        List<AlarmFontDescription> lstFonts = new List<AlarmFontDescription>();
                        lstFonts.AddRange(dictFonts.Keys);

                        // The order given by AlarmFontDescriptionComparer fixes each font's index
                        // in gen_arrFonts.
                        lstFonts.Sort(AlarmFontDescriptionComparer.Instance);
                        // The array length also sets the upper bound of gen_arrFonts in the
                        // declaration and the font count passed to the font function.
                        _usedFonts = lstFonts.ToArray();
                    }

                    if (!_bAllAlarmClassesSelected && null != stCheckedUpperBoundAlarmGroups)
                    {
                        StringBuilder sbCheckForAlarmClasses = new StringBuilder();
                        sbCheckForAlarmClasses.AppendLine("{implicit on}");
                        foreach (string stCheckedLowerBoundAlarmClassBreakLine in stCheckedUpperBoundAlarmGroups.Split(','))
                        {
                            string stAlarmClassesToCheck = stCheckedLowerBoundAlarmClassBreakLine.Trim();
                            stCheckAlarmGroupsReturn = string.Format(Strings.AlarmClassNotFound_Error, stAlarmClassesToCheck);
                            sbCheckForAlarmClasses.AppendLine(string.Format("\r\n{{IF NOT defined(variable:{0}.g_inst.gen_Inst_{1}_AlarmClass)}}\r\n\t{{error '{2}' show_compile}}\r\n{{END_IF}}", stGeneratedAlarmGVL, stAlarmClassesToCheck, stCheckAlarmGroupsReturn));
                        }
                        sbCheckForAlarmClasses.AppendLine("{implicit off}");
                        _stAlarmClassesCheckPragma = sbCheckForAlarmClasses.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Generates the declaration of the FB providing the initialization.
        /// </summary>
        /// <returns>The generated declaration code.</returns>
        public string GenerateInitFbDeclaration()
        {
            // Reserve one alarm in case of wildcards in order to be able to refresh the alarm list.
            int iCountAlarms = 0;
            int iCountAlarmGroups = 0;
            if (null == _alarmGroups)
            {
                iCountAlarms = 1;
                iCountAlarmGroups = 1;
            }
            else
            {
                // Otherwise the active alarm count is the sum of the alarms of all groups, a null
                // alarm list counting as 0.
                iCountAlarmGroups = _alarmGroups.Length;

                for (int i = 0; i < iCountAlarmGroups; i++)
                {
                    IAlarm[] alarms = _alarmGroups[i].Alarms;
                    iCountAlarms += (null != alarms) ? alarms.Length : 0;
                }
            }

            // Bounds are indexes, so one is subtracted and the result clamped at 0: groups with 3
            // and 4 alarms give 7 and an upper index of 6, while no alarms at all still give ARRAY
            // [0..0].
            _iArrayUpperBoundIndexActive = Math.Max(0, iCountAlarms - 1);
            _iArrayUpperBoundIndexAlarmGroupInformation = Math.Max(0, iCountAlarmGroups - 1);
            // Not reduced by one, so 20 visible rows yield ARRAY [0..20] with 21 storage stubs.
            _iArrayUpperBoundIndexAlarmStorage = _alarmTableComplexElementDelegate.GetMaximumNumberOfVisibleRows();

            // These provide the filter variables, counts and all-selected flags that the
            // SetFilterCriteria call in the implementation refers to.
            string stAlarmGroupDeclarations = CreateAlarmGroupDeclarations();
            string stAlarmClassDeclarations = CreateAlarmClassDeclarations();

            // The priority range becomes the initial values of byPriorityFrom and byPriorityTo.
            byte byPriorityFrom = _alarmTableComplexElementDelegate.GetPriorityFrom();
            byte byPriorityTo = _alarmTableComplexElementDelegate.GetPriorityTo();

            string stAdditionalDeclarations = string.Empty;
            // GE_V35_1 adds the per-group name and count arrays filled by the register statements,
            // sized by the group bound, and a second storage stub array sized by the storage
            // bound.
            if (CompilerVersions.GE_V35_1)
            {
                stAdditionalDeclarations = string.Format(
                    @"gen_sarrName :  ARRAY [0..{0}] OF STRING;
                      gen_iarrCountAlarms : ARRAY [0..{0}] OF INT;
                      gen_iarrCountEvents : ARRAY [0..{0}] OF INT;
                      genp_ArrAlarmStorageAlarmStubs2 : ARRAY [0..{1}] OF AlarmManager.IAlarmMetaObjectStub3Setter2;",
                    _iArrayUpperBoundIndexAlarmGroupInformation, _iArrayUpperBoundIndexAlarmStorage);
            }

            // The row span and font arrays exist only with GE_V35_2; otherwise placeholders {14}
            // and {15} receive empty strings.
            string stAdditionalDeclarations2 = string.Empty;
            string stAdditionalDeclarations23 = string.Empty;
            if (CompilerVersions.GE_V35_2)
            {
                stAdditionalDeclarations2 = string.Format(
                    "gen_iarrRowSpans : ARRAY [0..{0}] OF USINT;",
                    _iArrayUpperBoundIndexAlarmStorage);
                // _usedFonts always holds at least one font, so this upper index is never
                // negative.
                stAdditionalDeclarations23 = string.Format("  gen_arrFonts : ARRAY [0..{0}] OF VisuElemsAlarm.VisuStructFont;", _usedFonts.Length - 1);
            }
            
            // Placeholders {3} and {8} give each stub interface array and its implementation array
            // the same bounds, so every interface element pairs with the implementation element at
            // the same index.
            return string.Format(
                @"{{implicit}}FUNCTION_BLOCK {0} EXTENDS {1} IMPLEMENTS {2}
VAR
	genp_ArrAlarms : ARRAY [0..{3}] OF POINTER TO VisuElemsAlarm.{4};
    iCountAlarms : INT;
	generatedCodeCallback : {5};
	genp_ArrActiveAlarmStubs : ARRAY [0..{3}] OF VisuElemsAlarm.{6};
	genp_ArrActiveAlarmStubsImpl : ARRAY [0..{3}] OF {7};
	genp_ArrAlarmStorageAlarmStubs : ARRAY [0..{8}] OF VisuElemsAlarm.{6};
	genp_ArrAlarmStorageAlarmStubsImpl : ARRAY [0..{8}] OF {7};
	{9}
	{10}
	byPriorityFrom : BYTE := {11};
	byPriorityTo : BYTE := {12};
    {13}
    {14}
    {15}
END_VAR
",
            _stFbName,
            _identifiers.Visu_FbComplexElementCallBase,
            _identifiers.Interfaces.IComplexElementCall,
            _iArrayUpperBoundIndexActive,
            _identifiers.AlarmTableIdentifiers.Alarm,
            _identifiers.AlarmTableIdentifiers.IGeneratedCodeCallback,
            _identifiers.AlarmTableIdentifiers.IAlarmMetaObjectStub3,
            _identifiers.AlarmTableIdentifiers.VisuFbAlarmMetaObjectStub,
            _iArrayUpperBoundIndexAlarmStorage, 
            stAlarmGroupDeclarations, stAlarmClassDeclarations, byPriorityFrom, byPriorityTo,
            stAdditionalDeclarations,
            stAdditionalDeclarations2,
            stAdditionalDeclarations23);
        }

        /// <summary>
        /// Generates code to return local variable declarations within the initialize method.
        /// </summary>
        /// <param name="stMethodName">Name of the method that is associated with the method declaration.</param>
        /// <param name="bImplicit">Defines if the generated code are for implicit compilation only.</param>
        /// <returns>The generated code or null if there are no declarations to be generated.</returns>
        public string GenerateInitFbInitializeDeclaration(string stMethodName, bool bImplicit)
        {
            // Declares the inputs and locals the implementation body uses: pVisElement becomes
            // pAlarmTabularElement, dwFlags carries the call parameter address, and iTargetIndex
            // and i serve the generated loops. The text does not depend on bImplicit.
            return  string.Format(@"METHOD {0} : BOOL

VAR_INPUT
      pVisElement : POINTER TO BYTE;
      parentVis : {1};
      dwFlags : DWORD;
END_VAR
VAR
    pAlarmTabularElement : POINTER TO {2};
	pElementCallParam : POINTER TO {3};
    iTargetIndex : INT;
    i : INT;
END_VAR
", stMethodName,
                         _identifiers.Interfaces.IVisualization,
                         _identifiers.AlarmTableIdentifiers.VisuFbElemAlarmTabularElement, _identifiers.AlarmTableIdentifiers.VisuStructAlarmTableElementCallParam3);
        }

        /// <summary>
        /// Generates code for the methods initialization implementation within the FB implementing the IComplexElementInitialization interface.
        /// </summary>
        /// <param name="stMethodName">Name of the method that is associated with the method implementation.</param>
        /// <param name="bImplicit">Defines if the generated code are for implicit compilation only.</param>
        /// <returns>The generated declaration code.</returns>
        public string GenerateInitFbInitializeImplementation(string stMethodName, bool bImplicit)
        {
            StringBuilder sbBody = new StringBuilder();
            if (!string.IsNullOrEmpty(_stAlarmGroupsCheckPragma))
                sbBody.Append(_stAlarmGroupsCheckPragma);
            if (!string.IsNullOrEmpty(_stAlarmClassesCheckPragma))
                sbBody.Append(_stAlarmClassesCheckPragma);

            // The call parameter address arrives in dwFlags; every branch below dereferences it.
            sbBody.AppendLine("pElementCallParam := dwFlags;");

            sbBody.AppendLine("{implicit on}");
            // The whole CASE is guarded by the existence of the generated GVL instance; without it
            // the ELSE branch emits a compile error instead.
            sbBody.AppendLine(string.Format("{{IF defined(variable:{0}.g_inst)}}", GeneratedAlarmGVL));
            // iCallType selects the action; each label is the integer value of a
            // ConfigurationToolActions member.
            sbBody.AppendLine("CASE pElementCallParam^.iCallType OF");

            if (CompilerVersions.GE_V35_1)
            {
                // On-demand registration exists only with GE_V35_1; when groups were not resolved
                // the label is followed by no statements.
                sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionOnDemand).AppendLine(":");
                sbBody.Append(CreateRegisterStatements());
            }

            sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionOnInitialization).AppendLine(":");
            sbBody.Append(CreateInitializationStatements());

            sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionUpdate).AppendLine(":");
            sbBody.Append(CreateUpdateStatements());

            sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionCyclically).AppendLine(":");
            // The cyclic branch reloads the callback from the call parameter before asking it to
            // retrieve data.
            sbBody.AppendLine("generatedCodeCallback := pElementCallParam^.generatedCodeCallback;");
            sbBody.AppendLine("generatedCodeCallback.RetrieveData(pElementCallParam);");

            sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionGetStateTransitionCounter).AppendLine(":");

            // Both counters come from AlarmGlobals; with GE_V35_1 the name is qualified with the
            // configuration application, so a moniker App. gives App.AlarmGlobals, while an empty
            // moniker leaves it unqualified.
            if (CompilerVersions.LT_V35_1)
            {
                sbBody.AppendLine("pElementCallParam^.diAlarmStateTransitionCounter := AlarmManager.AlarmGlobals.g_diAlarmStateTransitionCounter;");

                sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionGetStorageCounter).AppendLine(":");

                sbBody.AppendLine("pElementCallParam^.diAlarmStorageCounter := AlarmManager.AlarmGlobals.g_diAlarmStorageCounter;");
            }
            else
            {
                string stAlarmManagerMoniker = this.AlarmConfigurationContainingApplication;

                sbBody.AppendLine(string.Format(
                    "pElementCallParam^.diAlarmStateTransitionCounter := {0}AlarmGlobals.g_diAlarmStateTransitionCounter;",
                    stAlarmManagerMoniker));

                sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionGetStorageCounter).AppendLine(":");
                sbBody.AppendLine(string.Format(
                    "pElementCallParam^.diAlarmStorageCounter := {0}AlarmGlobals.g_diAlarmStorageCounter;",
                    stAlarmManagerMoniker));
            }

            // Reports the number of rows held in the alarm storage.
            sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionCountRowsInAlarmStorage).AppendLine(":");
            if (CompilerVersions.GE_V35_1)
            {
                // The function variant is used only when the function and the request ID and reply
                // pending fields all exist; otherwise the callback method is called.
                sbBody.AppendLine("{IF defined(pou:VisuFctGetNumberOfRowsInAlarmStorage) AND defined(variable:pElementCallParam^.bGetCountReplyPending) AND defined(variable:pElementCallParam^.diRequestID)}");
                sbBody.AppendLine("pElementCallParam^.diCountRowsInAlarmStorage := VisuFctGetNumberOfRowsInAlarmStorage(generatedCodeCallback, diRequestID:=pElementCallParam^.diRequestID, xReplyPending=>pElementCallParam^.bGetCountReplyPending);");
                sbBody.AppendLine("{ELSE}");
                sbBody.AppendLine("pElementCallParam^.diCountRowsInAlarmStorage := generatedCodeCallback.GetNumberOfRowsInAlarmStorage();");
                sbBody.AppendLine("{END_IF}");
            }
            else
                sbBody.AppendLine("pElementCallParam^.diCountRowsInAlarmStorage := generatedCodeCallback.GetNumberOfRowsInAlarmStorage();");

            /* Registration of relevant alarms. */
            sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionRegisterRelevantAlarms).AppendLine(":");
            // The callback is reloaded here as well, so this branch does not depend on the cyclic
            // branch having stored it.
            sbBody.AppendLine("generatedCodeCallback := pElementCallParam^.generatedCodeCallback;");
            // Method-call fallback; the storage upper index is appended as a literal number, for
            // example 20.
            string stFunctionCallVisuFctSetRelevantAlarms =
                @"generatedCodeCallback.SetRelevantAlarms(ADR(genp_ArrAlarms),
	iCountAlarms, 
	ADR(genp_ArrActiveAlarmStubs),
	ADR(pAlarmTabularElement^.m_ElementCallParam), 
	ADR(genp_ArrAlarmStorageAlarmStubs),
	" + _iArrayUpperBoundIndexAlarmStorage + @");";

            if (CompilerVersions.GE_V35_2)
            {
                sbBody.AppendLine("{IF defined(pou:VisuFctSetRelevantAlarms2)}");
                sbBody.AppendLine(FunctionCallVisuFctSetRelevantAlarms2);
                sbBody.AppendLine("{ELSIF defined(pou:VisuFctSetRelevantAlarms)}");
                sbBody.AppendLine(FunctionCallVisuFctSetRelevantAlarms);
                sbBody.AppendLine("{ELSE}");
                sbBody.AppendLine(stFunctionCallVisuFctSetRelevantAlarms);
                sbBody.AppendLine("{END_IF}");

                // Emits a Name, Height and Flags assignment per used font; the default entry
                // yields Name 'Arial', Height 12 and Flags 0 at index 0.
                for (int i = 0; i < _usedFonts.Length; i++)
                {
                    sbBody.AppendLine(string.Format("gen_arrFonts[{0}].Name := '{1}';", i, _usedFonts[i].Name));
                    sbBody.AppendLine(string.Format("gen_arrFonts[{0}].Height := {1};", i, (int)_usedFonts[i].Size));
                    sbBody.AppendLine(string.Format("gen_arrFonts[{0}].Flags := {1};", i, _usedFonts[i].Style));
                }
                // Fonts are handed over only if the font function exists, with the array address
                // and the number of fonts.
                sbBody.AppendLine(string.Format("{{IF defined(pou:{0})}}", _identifiers.AlarmTableIdentifiers.VisuFctSetFontInformation));
                sbBody.AppendLine(_identifiers.AlarmTableIdentifiers.VisuFctSetFontInformation + @"(generatedCodeCallback,
                            ADR(gen_arrFonts),
                            " + _usedFonts.Length + ");");
                sbBody.AppendLine("{END_IF}");
            }
            else if (CompilerVersions.GE_V35_1) 
            {
                // With GE_V35_1 but not GE_V35_2, only the first function variant and the method
                // fallback are offered.
                sbBody.AppendLine("{IF defined(pou:VisuFctSetRelevantAlarms)}");
                sbBody.AppendLine(FunctionCallVisuFctSetRelevantAlarms);
                sbBody.AppendLine("{ELSE}");
                sbBody.AppendLine(stFunctionCallVisuFctSetRelevantAlarms);
                sbBody.AppendLine("{END_IF}");
            }
            else
                sbBody.AppendLine(stFunctionCallVisuFctSetRelevantAlarms);

            // Filter criteria follow in every version, using the variables declared by
            // CreateAlarmGroupDeclarations and CreateAlarmClassDeclarations together with the
            // priority range.
            sbBody.AppendLine(
                @"generatedCodeCallback.SetFilterCriteria(ADR(gen_ArrAlarmGroups),
	iCountAlarmGroups,
	bAllAlarmGroups,
	ADR(gen_ArrAlarmClasses),
	iCountAlarmClasses,
	bAllAlarmClasses,
	byPriorityFrom,
	byPriorityTo);");

            // The string measurer action exists only with GE_V35_2, and its assignment is emitted
            // only when both the function and the target field are defined.
            if (CompilerVersions.GE_V35_2)
            {
                sbBody.Append((int)VisuFbElemTool3.ConfigurationToolActions.CallActionInitializeStringApproxMeasurer).AppendLine(":");
                sbBody.AppendLine(string.Format("{{IF defined(pou:{0}) AND defined(variable:pElementCallParam^.itfStringApproxMeasurer)}}", 
                    _identifiers.AlarmTableIdentifiers.VisuFctGetStringApproxMeasurer));
                sbBody.AppendLine(string.Format("  pElementCallParam^.itfStringApproxMeasurer := {0}(generatedCodeCallback);", 
                    _identifiers.AlarmTableIdentifiers.VisuFctGetStringApproxMeasurer));
                sbBody.AppendLine("{END_IF}");
            }

            sbBody.AppendLine("END_CASE");

            // Reached when the generated GVL instance is missing, which means no alarm
            // configuration was generated.
            sbBody.AppendLine("{ELSE}");
            sbBody.AppendLine(string.Format("{{error '{0}' show_compile}}", Strings.AlarmConfigurationMissing_Error));
            sbBody.AppendLine("{END_IF}");

            sbBody.AppendLine("{implicit off}");

            // Errors collected so far, including any added by CreateRegisterStatements while the
            // body was built above, replace the whole implementation.
            StringBuilder sbCompileErrors = new StringBuilder();
            if (_lstCompileErrors.Count > 0)
            {
                foreach (string stMessage in _lstCompileErrors)
                    sbCompileErrors.AppendFormat("{{error '{0}' show_compile}}", stMessage);

                return sbCompileErrors.ToString();
            }
            else
                return string.Format(
                    @"
pAlarmTabularElement := pVisElement;

{0}
", sbBody);
        }

        #endregion

        /// <summary>
        /// Update call that also returns row span information; used when DetermineActiveAlarms2 and
        /// all four call parameter fields exist.
        /// </summary>
        private string FunctionCallDetermineActiveAlarms2
        {
            get
            { 
                    return @"pElementCallParam^.alarmDataBlock := DetermineActiveAlarms2(
                                generatedCodeCallback, 
                                diRequestID     := pElementCallParam^.diRequestID, 
                                xReplyPending   => pElementCallParam^.bGetAlarmsReplyPending,
                                pausiRowSpans   => pElementCallParam^.pausiRowSpans,
                            	iCountRowSpans  => pElementCallParam^.iCountRowSpans);";
            }
        }

        /// <summary>
        /// Request based update call with a reply pending output but without row spans.
        /// </summary>
        private string FunctionCallDetermineActiveAlarms
        {
            get
            {
                return @"pElementCallParam^.alarmDataBlock := DetermineActiveAlarms(
                                generatedCodeCallback, 
                                diRequestID         := pElementCallParam^.diRequestID, 
                                xReplyPending       => pElementCallParam^.bGetAlarmsReplyPending);";
            }
        }

        /// <summary>
        /// Plain method call on the callback, the fallback in every version.
        /// </summary>
        private string MethodCallDetermineActiveAlarms
        {
            get
            {
                return @"pElementCallParam^.alarmDataBlock := generatedCodeCallback.DetermineActiveAlarms();";
            }
        }

        /// <summary>
        /// Like the inline method-call fallback, but as a function taking the callback first and
        /// additionally passing the second storage stub array.
        /// </summary>
        private string FunctionCallVisuFctSetRelevantAlarms
        {
            get
            {
                return @"VisuFctSetRelevantAlarms(generatedCodeCallback,
                            ADR(genp_ArrAlarms),
	                        iCountAlarms, 
	                        ADR(genp_ArrActiveAlarmStubs),
	                        ADR(pAlarmTabularElement^.m_ElementCallParam), 
	                        ADR(genp_ArrAlarmStorageAlarmStubs),
                            ADR(genp_ArrAlarmStorageAlarmStubs2),
	                        " + _iArrayUpperBoundIndexAlarmStorage + @");";
            }
        }

        /// <summary>
        /// Adds the row span array and its element count, which is the storage bound plus one, for
        /// example 21 for bound 20, matching gen_iarrRowSpans ARRAY [0..20].
        /// </summary>
        private string FunctionCallVisuFctSetRelevantAlarms2
        {
            get
            {
                return @"VisuFctSetRelevantAlarms2(generatedCodeCallback,
                            ADR(genp_ArrAlarms),
	                        iCountAlarms, 
	                        ADR(genp_ArrActiveAlarmStubs),
	                        ADR(pAlarmTabularElement^.m_ElementCallParam), 
	                        ADR(genp_ArrAlarmStorageAlarmStubs),
                            ADR(genp_ArrAlarmStorageAlarmStubs2),
	                        " + _iArrayUpperBoundIndexAlarmStorage + @",
                            ADR(gen_iarrRowSpans),
                            " + (_iArrayUpperBoundIndexAlarmStorage + 1) + @");";
            }
        }
        
        /// <summary>
        /// Splits a group's entries by observation type: IEventObservation counts as event,
        /// anything else as alarm. Five entries with two event observations give 3 alarms and 2
        /// events; a null alarm list gives 0 and 0.
        /// </summary>
        private void DetermineAlarmAndEventCount(IAlarmGroupObject alarmGroup, out int iCountAlarms, out int iCountEvents)
        {
            IAlarm[] alarms = alarmGroup.Alarms;
            iCountAlarms = 0;
            iCountEvents = 0;

            if (null != alarms)
            {
                for (int j = 0; j < alarms.Length; j++)
                {
                    if (alarms[j].ObservationType is IEventObservation)
                        iCountEvents++;
                    else /* Here we also consider all kind alarms that map to none of the two categories alarm or event. */
                        iCountAlarms++;
                }
            }
        }

        /// <summary>
        /// Builds the on-demand branch: per group it fills the name and count arrays at index i,
        /// then calls VisuFctRegisterAlarmVariables with the last index, the application moniker
        /// and the generated array substrings. Nothing is emitted while groups are unresolved.
        /// </summary>
        private string CreateRegisterStatements()
        {
            StringBuilder sbRegisterStatements = new StringBuilder();
            if (null != _alarmGroups)
            {
                IAlarmManagerToolkit2 alarmManagerToolkit2 = AlarmManagerToolkit as IAlarmManagerToolkit2;

                // The error still takes effect because this runs while the implementation body is
                // built, before the error list is checked.
                if (null == alarmManagerToolkit2)
                    _lstCompileErrors.Add(Strings.NoAlarmManagerToolkit2_Error);
                else 
                {
                    for (int i = 0; i < _alarmGroups.Length; i++)
                    {
                        int iCountAlarms = 0;
                        int iCountEvents = 0;

                        DetermineAlarmAndEventCount(_alarmGroups[i], out iCountAlarms, out iCountEvents);

                        // Indexes match gen_sarrName, gen_iarrCountAlarms and gen_iarrCountEvents,
                        // declared with the group bound.
                        sbRegisterStatements.AppendLine(string.Format("gen_sarrName[{0}] := '{1}';", i, _alarmGroups[i].MetaObject.Name));
                        sbRegisterStatements.AppendLine(string.Format("gen_iarrCountAlarms[{0}] := {1};", i, iCountAlarms));
                        sbRegisterStatements.AppendLine(string.Format("gen_iarrCountEvents[{0}] := {1};", i, iCountEvents));
                    }

                    string stGeneratedArrayNameSubstringAlarm = string.Empty;
                    string stGeneratedArrayNameSubstringEvent = string.Empty;
                    string stGeneratedArrayNameSubstringEventHistory = string.Empty;
                    alarmManagerToolkit2.GetGeneratedArraySubstrings(out stGeneratedArrayNameSubstringAlarm, out stGeneratedArrayNameSubstringEvent, out stGeneratedArrayNameSubstringEventHistory);
                    sbRegisterStatements.AppendLine("generatedCodeCallback := pElementCallParam^.generatedCodeCallback;");
                    // Guarded so that libraries lacking the function or the bUnregister field
                    // still compile.
                    sbRegisterStatements.AppendLine("{IF defined(pou:VisuFctRegisterAlarmVariables) AND defined(variable:pElementCallParam^.bUnregister)}");
                    // {0} is the last group index, for example 2 for three groups; the moniker and
                    // the substrings are emitted as quoted string literals.
                    sbRegisterStatements.AppendLine(string.Format("VisuFctRegisterAlarmVariables(generatedCodeCallback, ADR(gen_sarrName), ADR(gen_iarrCountAlarms), ADR(gen_iarrCountEvents), {0}, '{1}', '{2}', '{3}', '{4}', pElementCallParam^.bUnregister);",
                        _alarmGroups.Length - 1,
                        this.AlarmConfigurationContainingApplication,
                        stGeneratedArrayNameSubstringAlarm, stGeneratedArrayNameSubstringEvent, stGeneratedArrayNameSubstringEventHistory));
                    sbRegisterStatements.AppendLine("{END_IF}");
                }
            }

            return sbRegisterStatements.ToString();
        }

        /// <summary>
        /// Builds the initialization branch: for each group it calls the generated instance's
        /// GetAlarms and appends filtered pointer assignments, with iTargetIndex counting accepted
        /// alarms. Emits nothing unless groups, classes, delegate, toolkit and application were all
        /// resolved.
        /// </summary>
        private string CreateInitializationStatements()
        {
            StringBuilder sbAssignments = new StringBuilder();

            IAlarmManagerToolkit alarmManagerToolkit = AlarmManagerToolkit;
            if (null != _alarmGroups && null != _alarmClasses && null != _alarmTableComplexElementDelegate &&
                null != alarmManagerToolkit && null != _mosAppl)
            {
                byte byPriorityFrom = _alarmTableComplexElementDelegate.GetPriorityFrom();
                byte byPriorityTo = _alarmTableComplexElementDelegate.GetPriorityTo();
                
                string stGeneratedAlarmGVL = this.GeneratedAlarmGVL;

                // May be null; the GE_V35_1 path then emits nothing for a group, while the
                // LT_V35_1 path falls back to the first toolkit interface.
                IAlarmManagerToolkit2 alarmManagerToolkit2 = alarmManagerToolkit as IAlarmManagerToolkit2;

                /* Assign pointers of all alarm and alarm events variables to the array that will be used by the runtime system 
                 * for collecting the currently pending alarms. */
                sbAssignments.AppendLine("iTargetIndex := 0;");

                sbAssignments.AppendLine("{implicit on}");
                for (int i = 0; i < _alarmGroups.Length; i++)
                {
                    // Called before the group's array is read, once per group.
                    sbAssignments.AppendLine(string.Format("{0}.g_inst.gen_Inst_{1}_AlarmGroup.GetAlarms();", stGeneratedAlarmGVL, _alarmGroups[i].MetaObject.Name));

                    if (CompilerVersions.LT_V35_1)
                        CreateInitializationStatementsLT3_5_1(_alarmGroups[i], sbAssignments,
                            byPriorityFrom, byPriorityTo, alarmManagerToolkit2, alarmManagerToolkit);
                    else
                        CreateInitializationStatementsGE3_5_1(_alarmGroups[i], sbAssignments,
                            byPriorityFrom, byPriorityTo, alarmManagerToolkit2);
                }
                sbAssignments.AppendLine("{implicit off}");

                // After all groups, iTargetIndex is the number of accepted alarms, at most the
                // total alarm count the active bound was derived from.
                sbAssignments.AppendLine("iCountAlarms := iTargetIndex;");
                // Binds each active stub interface to its implementation instance at the same
                // index, over the full declared bound.
                sbAssignments.AppendLine(string.Format("FOR i := 0 TO {0} DO", _iArrayUpperBoundIndexActive));
                sbAssignments.AppendLine("genp_ArrActiveAlarmStubs[i] := genp_ArrActiveAlarmStubsImpl[i];");
                sbAssignments.AppendLine("END_FOR");

                // The same binding for the storage stubs; with GE_V35_1 the second storage array
                // receives the same implementation instances.
                sbAssignments.AppendLine(string.Format("FOR i := 0 TO {0} DO", _iArrayUpperBoundIndexAlarmStorage));
                sbAssignments.AppendLine("genp_ArrAlarmStorageAlarmStubs[i] := genp_ArrAlarmStorageAlarmStubsImpl[i];");
                if (CompilerVersions.GE_V35_1)
                    sbAssignments.AppendLine("genp_ArrAlarmStorageAlarmStubs2[i] := genp_ArrAlarmStorageAlarmStubsImpl[i];");
                sbAssignments.AppendLine("END_FOR");
            }

            return sbAssignments.ToString();
        }

        /// <summary>
        /// Emits the loop for one generated array of a group. The name joins moniker, prefix, group
        /// name and suffix, so App., P, G1 and S give App.PG1S; each of count entries passes the
        /// optional class filter and the priority filter before its address is stored.
        /// </summary>
        private void CreateInitializationStatementsGE3_5_1(IAlarmGroupObject alarmGroup, StringBuilder sbAssignments, string stArrayPrefix, string stArraySuffix,
            int iCountAlarms, byte byPriorityFrom, byte byPriorityTo, IAlarmManagerToolkit2 alarmManagerToolkit2)
        {
            string stGeneratedArrayName = string.Format("{0}{1}{2}{3}", this.AlarmConfigurationContainingApplication, stArrayPrefix, alarmGroup.MetaObject.Name, stArraySuffix);

            sbAssignments.AppendLine(string.Format("FOR i := 0 TO {0} DO", iCountAlarms - 1));
            // A partial class selection wraps the body in an IF of OR-ed class name comparisons,
            // one per selected class.
            if (!_bAllAlarmClassesSelected && null != _alarmClasses)
            {
                sbAssignments.Append("IF ");
                for (int i = 0; i < _alarmClasses.Length; i++)
                {
                    if (0 < i)
                        sbAssignments.Append(" OR ");

                    sbAssignments.AppendFormat("{0}[i].m_alarmClass.m_sName = '{1}'", stGeneratedArrayName, _alarmClasses[i].MetaObject.Name);
                }
                sbAssignments.AppendLine("THEN");
            }

            // Priority bounds are inclusive: a range from 2 to 5 accepts priorities 2, 3, 4 and 5.
            string stAlarmClassPriority = string.Format("{0}[i].m_AlarmClass.m_usiPriority", stGeneratedArrayName);
            sbAssignments.AppendFormat("IF {0} >= {1} AND {0} <= {2} THEN", stAlarmClassPriority, byPriorityFrom, byPriorityTo);
            sbAssignments.AppendLine();
            // Elements here are structures, so ADR takes their address, whereas the LT_V35_1 path
            // copies array elements that are already pointers.
            sbAssignments.AppendFormat("genp_ArrAlarms[iTargetIndex] := ADR({0}[i]);", stGeneratedArrayName);
            sbAssignments.AppendLine();
            sbAssignments.AppendLine("iTargetIndex := iTargetIndex + 1;");
            sbAssignments.AppendLine("END_IF");

            if (!_bAllAlarmClassesSelected && null != _alarmClasses)
                sbAssignments.AppendLine("END_IF");

            sbAssignments.AppendLine("END_FOR");
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", 
            Justification = "There is no missing argument check as this method is private. The nullability is checked manually.")]
        private void CreateInitializationStatementsGE3_5_1(IAlarmGroupObject alarmGroup, StringBuilder sbAssignments,
            byte byPriorityFrom, byte byPriorityTo, IAlarmManagerToolkit2 alarmManagerToolkit2)
        {
            // Without the second toolkit interface no array substrings are available, so the group
            // contributes no statements.
            if (null == alarmManagerToolkit2)
                return;

            string stGeneratedArrayNameSubstringAlarm = string.Empty;
            string stGeneratedArrayNameSubstringEvent = string.Empty;
            string stGeneratedArrayNamesSubstringEventHistory = string.Empty;
            alarmManagerToolkit2.GetGeneratedArraySubstrings(
                out stGeneratedArrayNameSubstringAlarm, out stGeneratedArrayNameSubstringEvent,
                out stGeneratedArrayNamesSubstringEventHistory);

            int iAlarmCount = 0;
            int iEventCount = 0;
            DetermineAlarmAndEventCount(alarmGroup, out iAlarmCount, out iEventCount);
            
            // The alarm pass uses the alarm and event substrings as prefix and suffix, the event
            // pass the alarm and event-history substrings; a kind with zero entries gets no loop.
            if (0 < iAlarmCount)
                CreateInitializationStatementsGE3_5_1(alarmGroup, sbAssignments, stGeneratedArrayNameSubstringAlarm,
                    stGeneratedArrayNameSubstringEvent, iAlarmCount, byPriorityFrom, byPriorityTo,
                    alarmManagerToolkit2);
            if (0 < iEventCount)
                CreateInitializationStatementsGE3_5_1(alarmGroup, sbAssignments, stGeneratedArrayNameSubstringAlarm,
                    stGeneratedArrayNamesSubstringEventHistory, iEventCount, byPriorityFrom, byPriorityTo,
                    alarmManagerToolkit2);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2",
            Justification = "There is no missing argument check as this method is private. The nullability is checked manually.")]
        private void CreateInitializationStatementsLT3_5_1(IAlarmGroupObject alarmGroup, StringBuilder sbAssignments, 
            byte byPriorityFrom, byte byPriorityTo, IAlarmManagerToolkit2 alarmManagerToolkit2,
            IAlarmManagerToolkit alarmManagerToolkit)
        {
            string stGeneratedArrayName = null;

            // The array name comes from the second toolkit interface, given the GVL name, when
            // available, and from the first interface otherwise.
            if (null == alarmManagerToolkit2)
                stGeneratedArrayName = alarmManagerToolkit.GetGeneratedArrayName(alarmGroup);
            else
                stGeneratedArrayName = alarmManagerToolkit2.GetGeneratedArrayName(alarmGroup, this.GeneratedAlarmGVL);

            IAlarm[] alarms = alarmGroup.Alarms;
            if (null != alarms)
            {
                // An empty alarm list gives FOR i := 0 TO -1, which runs no iteration; a null list
                // emits no loop at all.
                sbAssignments.AppendLine(string.Format("FOR i := 0 TO {0} DO", alarms.Length - 1));
                if (!_bAllAlarmClassesSelected && null != _alarmClasses)
                {
                    sbAssignments.Append("IF ");
                    for (int i = 0; i < _alarmClasses.Length; i++)
                    {
                        if (0 < i)
                            sbAssignments.Append(" OR ");

                        // The ^ dereference is needed because this generated array holds pointers,
                        // which are copied straight into genp_ArrAlarms.
                        sbAssignments.AppendFormat("{0}[i]^.m_alarmClass.m_sName = '{1}'", stGeneratedArrayName,
                            _alarmClasses[i].MetaObject.Name);
                    }
                    sbAssignments.AppendLine("THEN");
                }

                string stAlarmClassPriority = string.Format("{0}[i]^.m_AlarmClass.m_usiPriority", stGeneratedArrayName);
                sbAssignments.AppendFormat("IF {0} >= {1} AND {0} <= {2} THEN", stAlarmClassPriority, byPriorityFrom, byPriorityTo);
                sbAssignments.AppendLine();
                sbAssignments.AppendFormat("genp_ArrAlarms[iTargetIndex] := {0}[i];", stGeneratedArrayName);
                sbAssignments.AppendLine();
                sbAssignments.AppendLine("iTargetIndex := iTargetIndex + 1;");
                sbAssignments.AppendLine("END_IF");

                if (!_bAllAlarmClassesSelected && null != _alarmClasses)
                    sbAssignments.AppendLine("END_IF");

                sbAssignments.AppendLine("END_FOR");
            }
        }

        private string CreateUpdateStatements()
        {
            StringBuilder sbUpdate = new StringBuilder();
            
            if (CompilerVersions.GE_V35_2)
            {
                sbUpdate.AppendLine("{IF defined(pou:DetermineActiveAlarms2) AND defined(variable:pElementCallParam^.bGetAlarmsReplyPending) AND defined(variable:pElementCallParam^.diRequestID) AND defined(variable:pElementCallParam^.pausiRowSpans) AND defined(variable:pElementCallParam^.iCountRowSpans)}");
                sbUpdate.AppendLine(FunctionCallDetermineActiveAlarms2);
                sbUpdate.AppendLine("{ELSIF defined(pou:DetermineActiveAlarms) AND defined(variable:pElementCallParam^.bGetAlarmsReplyPending) AND defined(variable:pElementCallParam^.diRequestID)}");
                sbUpdate.AppendLine(FunctionCallDetermineActiveAlarms);
                sbUpdate.AppendLine("{ELSE}");
                sbUpdate.AppendLine(MethodCallDetermineActiveAlarms);
                sbUpdate.AppendLine("{END_IF}");
            }
            else if (CompilerVersions.GE_V35_1)
            {
                sbUpdate.AppendLine("{IF defined(pou:DetermineActiveAlarms) AND defined(variable:pElementCallParam^.bGetAlarmsReplyPending) AND defined(variable:pElementCallParam^.diRequestID)}");
                sbUpdate.AppendLine(FunctionCallDetermineActiveAlarms);
                sbUpdate.AppendLine("{ELSE}");
                sbUpdate.AppendLine(MethodCallDetermineActiveAlarms);
                sbUpdate.AppendLine("{END_IF}");
            }
            else
                sbUpdate.AppendLine(MethodCallDetermineActiveAlarms);

            return sbUpdate.ToString();
        }

        /// <summary>
        /// Declares the group filter. With a partial selection the array is initialized with each
        /// group's InternalID, so IDs 3 and 7 give ARRAY[0..1] OF UDINT := [3,7] and count 2;
        /// otherwise ARRAY[0..0] with count 0. The direct cast throws if a group lacks
        /// IAlarmGroupObject3.
        /// </summary>
        private string CreateAlarmGroupDeclarations()
        {
            int iUpperBoundIndex = 0;
            int iAlarmGroupsCount = 0;
            string stDeclaredValue = string.Empty;
            if (!_bAllAlarmGroupsSelected && null != _alarmGroups)
            {
                iAlarmGroupsCount = _alarmGroups.Length;
                iUpperBoundIndex = Math.Max(0, iAlarmGroupsCount - 1);

                StringBuilder sbInitializationList = new StringBuilder();
                for (int i = 0; i < iAlarmGroupsCount; i++)
                {
                    if (0 < i)
                        sbInitializationList.Append(",");

                    sbInitializationList.Append(((IAlarmGroupObject3)_alarmGroups[i]).InternalID);
                }

                // An empty selection leaves the array without an initializer.
                if (0 < sbInitializationList.Length)
                    stDeclaredValue = string.Format(" := [{0}]", sbInitializationList.ToString());
            }

            // The all-selected flag is written with the .NET bool text, True or False.
            return string.Format(@"gen_ArrAlarmGroups : ARRAY[0..{0}] OF UDINT{3};
	iCountAlarmGroups : INT := {1};
	bAllAlarmGroups : BOOL := {2};
", iUpperBoundIndex, iAlarmGroupsCount, _bAllAlarmGroupsSelected, stDeclaredValue);
        }

        /// <summary>
        /// Mirrors the group declaration for classes, using the InternalID of IAlarmClassObject2.
        /// </summary>
        private string CreateAlarmClassDeclarations()
        {
            int iUpperBoundIndex = 0;
            int iAlarmClassesCount = 0;
            string stDeclaredValue = string.Empty;
            if (!_bAllAlarmClassesSelected && null != _alarmClasses)
            {
                iAlarmClassesCount = _alarmClasses.Length;
                iUpperBoundIndex = Math.Max(0, iAlarmClassesCount - 1);

                StringBuilder sbInitializationList = new StringBuilder();
                for (int i = 0; i < iAlarmClassesCount; i++)
                {
                    if (0 < i)
                        sbInitializationList.Append(",");

                    sbInitializationList.Append(((IAlarmClassObject2)_alarmClasses[i]).InternalID);
                }

                if (0 < sbInitializationList.Length)
                    stDeclaredValue = string.Format(" := [{0}]", sbInitializationList.ToString());
            }

            return string.Format(@"gen_ArrAlarmClasses : ARRAY[0..{0}] OF UDINT{3};
	iCountAlarmClasses : INT := {1};
	bAllAlarmClasses : BOOL := {2};
", iUpperBoundIndex, iAlarmClassesCount, _bAllAlarmClassesSelected, stDeclaredValue);
        }

        /// <summary>
        /// Returns the moniker of the application containing the alarm configuration with a
        /// trailing dot, so App gives App., ready to prefix names; empty when the delegate lacks
        /// the third interface or reports nothing.
        /// </summary>
        private string AlarmConfigurationContainingApplication
        {
            get
            {
                string stAlarmManagerMoniker = string.Empty;

                IAlarmTableComplexElementDelegate3 atced3 = _alarmTableComplexElementDelegate as IAlarmTableComplexElementDelegate3;
                if (null != atced3)
                    stAlarmManagerMoniker = atced3.GetAlarmConfigurationContainingApplication();

                if (!string.IsNullOrEmpty(stAlarmManagerMoniker))
                    stAlarmManagerMoniker += ".";

                return stAlarmManagerMoniker;
            }
        }

        /// <summary>
        /// With GE_V35_1 the GVL name is qualified with that moniker, for example App.__Alm__GVL;
        /// otherwise the bare name is used.
        /// </summary>
        private string GeneratedAlarmGVL
        {
            get
            {
                string stRetVal = "__Alm__GVL";
                if (CompilerVersions.GE_V35_1)
                    stRetVal = this.AlarmConfigurationContainingApplication + stRetVal;

                return stRetVal;
            }
        }
        
        /// <summary>
        /// Created on first use and cached; while creation fails, each access retries and records
        /// another error.
        /// </summary>
        private IAlarmManagerToolkit AlarmManagerToolkit
        {
            get
            {
                if (null == _alarmManagerToolkit)
                {
                    _alarmManagerToolkit = ComponentManager.Singleton.CreateInstance(ALARM_MANAGER_TOOLKIT) as IAlarmManagerToolkit;
                    if (null == _alarmManagerToolkit)
                        _lstCompileErrors.Add(Strings.NoAlarmManagerToolkit_Error);
                }

                return _alarmManagerToolkit;
            }
        }

        /// <summary>
        /// Cached like the toolkit; each failed creation adds an error entry.
        /// </summary>
        private IObjectManagerUtilities2 ObjectManagerUtilities2
        {
            get
            {
                if (null == _objectManagerUtilities2)
                {
                    _objectManagerUtilities2 = ComponentManager.Singleton.CreateInstance(OBJECT_MANAGER_UTILITIES)
                            as IObjectManagerUtilities2;
                    if (null == _objectManagerUtilities2)
                        _lstCompileErrors.Add(Strings.NoObjectManagerUtilities2_Error);
                }

                return _objectManagerUtilities2;
            }
        }

        /// <summary>
        /// Class IDs passed to ComponentManager.Singleton.CreateInstance for the three components
        /// this class uses.
        /// </summary>
        private static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid(0x41892ae0, 0x6612, 0x4007, 0x99, 0x31, 0xdd, 0x54, 0x40, 0x13, 0x76, 0x5f);
        private static readonly Guid ALARM_MANAGER_TOOLKIT = new Guid(0xD533FF5C, 0x8CCA, 0x4962, 0x83, 0x68, 0xB3, 0x7D, 0xFD, 0xA6, 0xE1, 0x11);
        private static readonly Guid ALARMTABLE_COMPLEX_ELEMENT_DELEGATE = new Guid("{7BCD4C55-FDB9-4143-8DC7-7E77FF1F8352}");
    }
}
