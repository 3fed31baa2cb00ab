/*
 * Builds a structured-text function block that implements a visualization or dialog, and returns
 * it as a language-model XML string. The constructor creates an empty block skeleton. When the
 * error checks pass, Generate declares the variables and then fills each block method: Initialize,
 * Update, Paint, HandleInput, ElementInfo, GetName and others. Most bodies are text that loops
 * over the element interface array IElemArray or walks each element's type-node tree. With errors,
 * only an Initialize method holding the error text is produced. Much of the text depends on
 * CompilerVersions flags and the major language-model version. The nested helper classes build the
 * longer bodies from the generator's private state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Drawing;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Xml.XPath;
using System.IO;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImagePool;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	/// <summary>
	/// Generate fills shared state that later steps and the nested helper classes read:
	/// m_FbGenerator with its methods, the generated names in _genVariables, the array-name helper
	/// and the complex-element initialization data. The order of the calls inside Generate
	/// therefore matters.
	/// </summary>
	public class STCodeGenerator
	{
	#region construction

		#region public

		/// <summary>
		/// cgContext must be non-null; desc and compInsts are not checked here. Visualization
		/// selects the plain visualization skeleton and every other usage type selects the dialog
		/// skeleton. Both are created with an empty name, which BuildLanguageModel replaces before
		/// writing.
		/// </summary>
		public STCodeGenerator(GenericFbDescription desc, ComplexInputInstanceList compInsts, CodeGenContext cgContext, VisualUsageType usageType)
		{
			if (cgContext == null)
				throw new ArgumentNullException("cgContext");

			_cgContext = cgContext;

			_complInputInsts = compInsts;

			if (usageType == VisualUsageType.Visualization)
			{	//create empty iecfb
				m_FbGenerator = GenericFbGenerator.CreateEmptyIVisualisationFb(string.Empty, desc, cgContext.MajorLanguageModelVersion);
			}
			else
			{	//create empty iecfb
				m_FbGenerator = GenericFbGenerator.CreateEmptyIVisualisationDialogFb(string.Empty, desc, cgContext.MajorLanguageModelVersion);
			}
		}

		/// <summary>
		/// Returns the XML for the whole block. stsUsedInputVars seeds the list of assigned
		/// expressions that ElementInfo later turns into data-server registrations. GenerateInit,
		/// GenerateUpdate and the complex-element initialization each append the values they
		/// assign. codeListTable is passed untouched to the language-model writer.
		/// </summary>
		public string Generate(GlobalErrorChecks_Textual errors, string[] stsUsedInputVars, VisualUsageType usageType, List<List<string>> codeListTable)
		{
			System.Diagnostics.Debug.Assert(stsUsedInputVars != null);
			System.Diagnostics.Debug.Assert(errors != null);

			//first make checks, generate error code if necessary
			if (errors.NoErrors)
			{	//normal creation

				//_cgContext.AllElementsFlat will ensure instance-names for elements with autonames (instancename empty)
				_complexElemInit.Fill(_cgContext);

				//invalidate implicitly generated function-block variables which missed in the manual declaration
				m_FbGenerator.Declaration.InvalidatePrefix("__blobinit_");

				//common stuff
				_elementInstanceNameHelper = new ElementInstanceNameHelper_Textual(_cgContext.AllElementsFlat);

				// CreateVarDecls uses the name helper created just above and the filled
				// complex-element data. It also runs AddInternalDecls, which chooses the unique
				// names in _genVariables. Every later step that emits those names, including the
				// frame-count name read a few lines below, needs this call to have run first.
				FindDynamicInstancesVisitor usedDynInstances;
				CreateVarDecls(m_FbGenerator.Declaration, out usedDynInstances, usageType);

				AddVisuFunctionBlockAttributes();

				// The template loop runs _visu_localloop_element_index from 0 to the element count
				// minus one, so five elements give FOR 0 TO 4.
				// GenerateElementForControlledStatement copies this template for the Initialize,
				// Update, SetStaticState, Paint and SetClientData loops, so a change here reaches
				// all of them.
				m_TemplForHelper.SetStartExpression("_visu_localloop_element_index", "INT", "0");
				m_TemplForHelper.StopExpression = string.Format("{0}", _cgContext.VisualElemList.Count - 1);

				//framecounter helper for frame-visutype
				string stFrameCountVarName = CompilerVersions.GE_V33_1_0 ? _genVariables.FramesCountArrayVar : "unuseddummy";
				// AddInternalDecls sets FramesCountArrayVar only when GE_V33_1_0 holds, so the
				// placeholder name is used otherwise. GenerateInit registers every flat element
				// with this helper and GenerateGetUpdateRects reads frame counts back from it.
				// Both must therefore receive this same instance.
				FramesMaximalElementCounterHelp frameMaxChildrenCounter = new FramesMaximalElementCounterHelp(stFrameCountVarName);

				string[] additionalVars;
				List<string> allAssignedVarnames = new List<string>();
				allAssignedVarnames.AddRange(stsUsedInputVars);

				//generate everything
				GenerateInit(m_FbGenerator, usedDynInstances, out additionalVars, frameMaxChildrenCounter);
				// Each generator call reassigns the out array, so its contents are copied into the
				// list before the variable is reused by the next call.
				allAssignedVarnames.AddRange(additionalVars);

				GenerateUpdate(m_FbGenerator, usedDynInstances, out additionalVars);
				allAssignedVarnames.AddRange(additionalVars);

				GenerateSetStaticState(m_FbGenerator);
				GeneratePaint(m_FbGenerator);

				GenerateContainsPoint(m_FbGenerator);
				GenerateGetUpdateRects(m_FbGenerator, frameMaxChildrenCounter);

				GenerateSetClientData(m_FbGenerator);
				GenerateHandleInput(m_FbGenerator);
				GenerateGetSize(m_FbGenerator);

				allAssignedVarnames.AddRange(_complexElemInit.GetUsedVariables(_cgContext.VisualObject));

				// ElementInfo is generated only after every assignment list is complete, because
				// its helper turns these expressions into data-server registration code.
				GenerateElementInfo(allAssignedVarnames.ToArray());

				GenerateGetTranslator(m_FbGenerator);

				// Version_0 blocks get GetClientData and GetClientSpecificData with placeholder
				// bodies. Version_1 blocks get GetElementArray and GetElementIdArray instead,
				// which return the addresses of IElemArray and ElemIdArray.
				if (_cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_0)
				{	//already obsolete methods

					GenerateGetClientData(m_FbGenerator);
					GenerateGetClientSpecificData();
				}

				if (_cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_1)
				{	//if method does not exist we are generating an old fb, no reason to support the new generation counterparts

					GenerateGetElementArray();
					GenerateGetElementIdArray();
				}

				GenerateSetVisuFlagsInternal();

				GenerateGetName();

				GenerateGetNamespace(m_FbGenerator);

				GenerateReInit();

				GenerateGetInitializeVersion();

				GenerateExit();

				// The dialog-only methods are looked up on the skeleton that the constructor chose
				// from its own usage type argument.
				if (Utilities.IsDialogVisualization(usageType))
				{	//generate only, if it is a dialoginstance
					GenerateDialogGetInterface(_cgContext.InterfaceInfo);
					GenerateDialogSetInterface(_cgContext.InterfaceInfo);
					GenerateDialogGetInterfaceSize(_cgContext.InterfaceInfo);
					GenerateDialogGetInstance();
					GenerateDialogGetSetResult();
				}

				//generate empty destructor
				MethodHelper destructorHelper = m_FbGenerator.GetMethod("Destruct");
				// Destruct receives an empty statement as its body.
				destructorHelper.Statements = new Statement();
			}
			else
			{	//error creation

				//important stuff
				m_FbGenerator.Implicit = true;

				//empty Method
				GenerateErrorInitMethod(errors);
			}

			// Both branches end here. On the error path the block is marked implicit and holds
			// only the Initialize method with the error text.
			return BuildLanguageModel(errors, codeListTable);
		}

		#endregion	// public

		#region private

		/// <summary>
		/// Writes the XML into an in-memory StringWriter. Just before generation, the block name is
		/// derived from the meta-object name, replacing the empty constructor name. The XmlWriter
		/// is closed in finally, which flushes buffered output, so the string is read only after
		/// that block. If generation throws, the writer is still closed and the exception
		/// propagates.
		/// </summary>
		private string BuildLanguageModel(GlobalErrorChecks_Textual errors, List<List<string>> codeListTable)
		{
			StringWriter stringWriter = new StringWriter();
			XmlWriter xmlWriter = null;
			try
			{
				xmlWriter = new XmlTextWriter(stringWriter);
				LanguageModelGenerator lmGenerator = new LanguageModelGenerator(xmlWriter, codeListTable);
				lmGenerator.MessageGuidPragma = _cgContext.VisualObject.MessageGuidPragma;
				m_FbGenerator.Name = Common.GetVisuTypename(_cgContext.VisualObject.MetaObject.Name);
				m_FbGenerator.Generate(lmGenerator);
				if (errors.NoErrors)
				{
					// The complex-element initialization is written to the same writer after the
					// block. This happens only on the error-free path, because only that path
					// called Fill on it.
					_complexElemInit.GetLanguageModel(xmlWriter, _cgContext.VisualObject);
				}
			}
			finally
			{
				if (xmlWriter != null)
				{
					xmlWriter.Close();
				}
			}
			return stringWriter.ToString();
		}

		/// <summary>
		/// Adds marker attributes with empty values. visuattr_hasinterfacechecksum is always added,
		/// followed by either the checksum-carrying attribute or visuattr_emptyinterface, depending
		/// on whether interface info exists. The profile-compatibility pair is added only when
		/// GE_V33 holds and the id is zero or greater, so a negative id leaves it out.
		/// </summary>
		private void AddVisuFunctionBlockAttributes()
		{
			m_FbGenerator.Attributes.Add("visuattr_hasinterfacechecksum", string.Empty);
			if (_cgContext.InterfaceInfo != null)
			{	//attribute with interfacechecksum
				m_FbGenerator.Attributes.Add(Attributes.GeneratedVisuAttributes.GetInterfaceChecksumAttribute(_cgContext.InterfaceInfo.Checksum), string.Empty);
			}
			else
			{	//attribute without parameter
				m_FbGenerator.Attributes.Add("visuattr_emptyinterface", string.Empty);
			}

			if (CompilerVersions.GE_V33 && _cgContext.VisualObject.ProfileCompatibilityId >= 0)
			{	//attribute with profile-compatibility-key
				m_FbGenerator.Attributes.Add("visuattr_hasprofilecompatibility", string.Empty);
				m_FbGenerator.Attributes.Add(Attributes.GeneratedVisuAttributes.GetProfileCompatibilityAttribute(_cgContext.VisualObject.ProfileCompatibilityId), string.Empty);
			}
		}

		/// <summary>
		/// On the error path, the collected error messages become the entire Initialize body; no
		/// element code, loop or extra declaration is produced.
		/// </summary>
		private void GenerateErrorInitMethod(GlobalErrorChecks_Textual errors)
		{
			MethodHelper initMethHelper = m_FbGenerator.GetMethod("Initialize");


			StatementList initMethodStmts = new StatementList();

			initMethodStmts.AddStatement(errors.ErrorMessages);

			initMethHelper.Statements = initMethodStmts;
		}

		/// <summary>
		/// Builds a separate name helper over the given list only to read its messages. Each
		/// message is appended as a statement to the Initialize body through the error handler, so
		/// duplicates show up as generated text, not as an exception here.
		/// </summary>
		private void CheckForDuplicateInstanceNames(ErrorHandler errHandler, FlatVisualElementList visualElemList)
		{
			ElementInstanceNameHelper_Textual nameHelper = new ElementInstanceNameHelper_Textual(visualElemList);
			if (nameHelper.HasErrors)
			{
				foreach (string s in nameHelper.ErrorMessages)
				{
					errHandler.AddErrorMessage(s);
				}
			}
		}

		private void GenerateInit(FbHelper fb, FindDynamicInstancesVisitor usedAnims, out string[] assignedValues, FramesMaximalElementCounterHelp framesCounter)
		{
			//method and default values
			MethodHelper initMethHelper = fb.GetMethod("Initialize");

			StatementList initMethodStmts = new StatementList();

			// The handler appends to and inserts into initMethodStmts, so every error text it
			// produces ends up inside Initialize.
			ErrorHandler errHandler = new ErrorHandler(this, initMethodStmts);

			// For compilers below V32_1_1 the missing visual manager check is added here. From
			// V32_1_1 on, GetErrorMessages adds it to the block inserted at index 0 at the end of
			// this method.
			if (errHandler.MissingVisualManagerErrorNeeded && CompilerVersions.LT_V32_1_1)
			{
				errHandler.AddMissingVisualManagerError();
			}

			initMethodStmts.AddStatement(GenerateAllocateClientDataCode());
			// The emitted order matters at run time. The client-data slot is allocated first and
			// the pending-initialization flag is cleared. The parent visualization is taken from
			// Initialize's first input. Finally the current version is cached, so SetClientData
			// can later detect a change and reinitialize.
			initMethodStmts.AddStatement(string.Format("{0} := FALSE;", _genVariables.InitializationVar));
			initMethodStmts.AddStatement(string.Format("{0} := {1};", _genVariables.ParentVisuVar, initMethHelper.Declaration.GetVar(Operator.Input, 0).name));
			initMethodStmts.AddStatement(string.Format("{0} := {1}();", _genVariables.LastFoundVersionVar, "GetInitializeVersion"));

			if (CompilerVersions.GE_V32_1_20)
			{
				CheckForDuplicateInstanceNames(errHandler, _cgContext.AllElementsFlat);
			}

			//prepare 'visu_einit_elemid'-array for ID-based initialization
			VisuBlobElemIdInitialization_Textual visuBlobElemIdInitHelper = new VisuBlobElemIdInitialization_Textual("ElemIdArray");
			// Index i in IElemArray follows VisualElemList order, and every generated element loop
			// uses that order. Element IDs are gathered in the same pass, but only from elements
			// implementing IVisualElem6, so ElemIdArray can hold fewer entries than IElemArray.
			for (int i = 0; i < _cgContext.VisualElemList.Count; i++)
			{
				IVisualElem elem = _cgContext.VisualElemList[i];
				if (CompilerVersions.GE_V32_0_4)
				{	// Only for compilers >= 3.2.0.0
					initMethodStmts.AddStatement(string.Format("{0}[{1}] := {2};", "IElemArray", i, _elementInstanceNameHelper.GetArrayInstanceName(elem.InstanceName)));
				}
				else
				{	// code generation for compilers <= 3.2.0.0
					initMethodStmts.AddStatement(string.Format("{0}[{1}] := {2};", "IElemArray", i, elem.InstanceName));
				}

				if (elem is IVisualElem6)
				{
					visuBlobElemIdInitHelper.AddElemId((elem as IVisualElem6).Id);
				}
			}

			//predefined code is
			MultipleUsageInstances_Textual textualMultipleInsts = usedAnims.UsedDynamicInstances.MultipleUsages as MultipleUsageInstances_Textual;
			System.Diagnostics.Debug.Assert(textualMultipleInsts != null, "textualMultipleInsts != null");
			// The multiple-usage assignments found by the dynamic-instance scan are emitted before
			// any per-element assignment code.
			foreach (string s in textualMultipleInsts.GetAssignments())
			{
				initMethodStmts.AddStatement(s);
			}

			//next generate individual inits
			VisuBlobInitInitialization_Textual visuBlobInitInitHelper = new VisuBlobInitInitialization_Textual(this._cgContext);

			List<string> allAssignedValues = new List<string>();
			// Assigned values from the type-tree visitor are collected only when GE_V31_3_2 holds.
			// Otherwise only the complex input values added further down reach the list.
			bool bExtractAssignedValues = CompilerVersions.GE_V31_3_2;

			// Counts entries of AllElementsFlat from 0 and hands the count to the blob-init helper
			// before each visitor run. Blob entries are therefore numbered in flat-list order, not
			// in the VisualElemList order used for IElemArray.
			int nCurrentElementNumber = -1;

			foreach (FlatVisualElementEntry fvee in _cgContext.AllElementsFlat)
			{
				nCurrentElementNumber++;

				IVisualElem elem = fvee.Element;
				String stVarPath = elem.InstanceName;
				if (CompilerVersions.GE_V32_0_4)
				{	// Only for compilers >= 3.2.0.0
					stVarPath = _elementInstanceNameHelper.GetArrayInstanceName(elem.InstanceName);
				}
				ITypeNodeTree tree = _cgContext.DescriptionTrees.GetTypeNodeTree(elem.Identification);
				visuBlobInitInitHelper.CurrentElementNumber = nCurrentElementNumber;
				// The visitor walks the element's type tree with stVarPath as prefix. Here the
				// third argument is true and the blob-init helper and interface info are passed;
				// GenerateUpdate passes false and null for the same slots.
				VarAssignGeneratorVisitor_Textual vavGenInit = new VarAssignGeneratorVisitor_Textual(stVarPath, usedAnims.UsedDynamicInstances, true, m_FbGenerator, Utilities.NeedsCenter(tree), visuBlobInitInitHelper, _cgContext.InterfaceInfo, _cgContext, null);
				tree.Accept(vavGenInit);
				if (bExtractAssignedValues)
				{
					allAssignedValues.AddRange(vavGenInit.AssignmentValuesInit);
				}
				// Helper variables the visitor asks for are declared locally on Initialize. The
				// lazy-instance attribute is set by key, so several elements needing it still
				// leave a single entry.
				initMethHelper.Declaration.AddVariables(vavGenInit.AdditionalVariables);
				if (vavGenInit.UsingInstanceLazies)
				{	// the method must have the pragma to encourage the linker to include the library
					initMethHelper.Attributes[CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES] = null;
				}
				string[] assignmentsInit = vavGenInit.GetAssignments();
				// Every assignment gets a source position for this element with VisuInitMethod
				// set, so compiler messages map back to the element. The visitor may adjust the
				// position per assignment through GetSourcePosition.
				VisualSourcePosition posInit = VisualSourcePosition.GetCompilePositionForElement(fvee.ElementIndexOrID);	// this is fvee.ElementIndex for versions < 3.3.0.0
				posInit.VisuInitMethod = true;
				foreach (string assign in assignmentsInit)
				{	// Add code with position of elements
					VisualSourcePosition posInitEntry = vavGenInit.GetSourcePosition(assign, posInit);
					initMethodStmts.AddStatement(assign, posInitEntry);
				}

				// ******************************************************************
				// *** generate code for InputType with complex initialisation items
				// ******************************************************************
				#region generate code for InputType with complex initialisation items
				List<IAdditionalGeneration> moreGenerators = new List<IAdditionalGeneration>(2);
				// InputTypeNodeInitialisationGenerator always runs.
				// ComplexElementInitializationGenerator is added only when the scan found complex
				// init instances. Their expressions follow the element's own assignments, still
				// inside this element's iteration.
				moreGenerators.Add(new InputTypeNodeInitialisationGenerator());
				if (usedAnims.UsedDynamicInstances.HasComplexInitInstances())
				{
					moreGenerators.Add(new ComplexElementInitializationGenerator());
				}
				AdditionalCodeGeneratorVisitor additGeneratorVisitor = new AdditionalCodeGeneratorVisitor(_cgContext, elem, stVarPath, moreGenerators, usedAnims.UsedDynamicInstances);
				tree.Accept(additGeneratorVisitor);
				foreach (string stCode in additGeneratorVisitor.GeneratedExpressions)
				{
					initMethodStmts.AddStatement(stCode);
				}
				#endregion
				// ******************************************************************
				// *** end of code generation for InputType with complex init items
				// ******************************************************************

				if (CompilerVersions.LT_V33_1_0)
				{
					// generate InputType-assignments only for compilers < 3.3.1.0
					AddComplexInputAssignments(elem, initMethodStmts, usedAnims.UsedDynamicInstances, posInit, _cgContext.IdentifierGenerator, out assignedValues);
					// Below V33_1_0 the complex input assignments go into Initialize; with
					// GE_V33_1_0, GenerateUpdate emits them instead.
					allAssignedValues.AddRange(assignedValues);
				}

				//register element for framecounting
				framesCounter.AddElement(fvee.Element);
			}

			// Overwrites whatever the last AddComplexInputAssignments call left in the out
			// parameter with the full collected list.
			assignedValues = allAssignedValues.ToArray();

			// Element numbering is emitted once. For GE_V33 it goes after the group
			// initialization; otherwise it goes here, before the input initialization.
			bool generateElemNumbersBeforeInit = CompilerVersions.GE_V33;
			if (!generateElemNumbersBeforeInit)
			{	//possible redundant code, because children visu alread automatically increments and sets the element-count of the owner frame
				AddAssignElemNumbersCode(initMethodStmts);
			}

			//call .Initialize for input and 'code for variables with textual bitaccess'
			AddInputInitializeCode(initMethodStmts);
			AddComplexInitializsationInitializeCode(initMethodStmts, usedAnims.UsedDynamicInstances);

			//generate assignements to nestedElements
			NestedElementChildInfo[] nestedElementChildInfo = Fun.ToArr<NestedElementChildInfo>(usedAnims.UsedDynamicInstances.NestedElements);
			AddNestedElementInitializations(initMethodStmts, errHandler, nestedElementChildInfo);

			if (generateElemNumbersBeforeInit)
			{	// only for compilers >= 3.3.0.0
				AddAssignElemNumbersCode(initMethodStmts);
			}

			//for loop to calls element-='Initialize'
			StatementList loopStms = new StatementList();

			// Each element's Initialize receives THIS^. AddBlobInitAssignments may append the blob
			// assignment to this same loop body, so it runs before the body is wrapped into the
			// FOR statement below.
			Statement loopStmt = new Statement(string.Format("{0}[{1}].{2}(THIS^);", "IElemArray", m_TemplForHelper.RunVar, "Initialize"));
			loopStms.AddStatement(loopStmt);
			AddBlobInitAssignments(fb, initMethHelper, initMethodStmts, visuBlobInitInitHelper, visuBlobElemIdInitHelper, nestedElementChildInfo, loopStms, nestedElementChildInfo);

			initMethodStmts.AddStatement(GenerateElementForControlledStatement(loopStms));

			//now the empty array in last statement can be initialized
			errHandler.AddErrorMessages(!visuBlobInitInitHelper.Empty);

			// The frame-count array is declared on the block and filled in Initialize. This
			// happens only when GE_V33_1_0 holds and the helper reports through Necessary that it
			// is needed.
			if (CompilerVersions.GE_V33_1_0 && framesCounter.Necessary())
			{
				fb.Declaration.AddVariable(framesCounter.GetDeclaration());

				//initialization must be done here, not in the declaration, otherwise the variable would be
				// overwritten after cold-booting, so the framecount will be forgotten
				initMethodStmts.AddStatement(framesCounter.GetInitializationCode(_cgContext.Identifiers, _elementInstanceNameHelper));
			}

			AfterInitializeHelper afterInitHelper = new AfterInitializeHelper(initMethHelper, this);
			initMethodStmts.AddStatement(afterInitHelper.MethodCode);

			initMethHelper.Statements = initMethodStmts;


		}

		private void AddNestedElementInitializations(StatementList stmts, ErrorHandler errh, NestedElementChildInfo[] nestedElementChildInfo)
		{
			Debug.Assert(nestedElementChildInfo != null);

			// Below V33 any group produces one error statement and no group code. Otherwise a
			// library check for the group block is emitted first.
			if (nestedElementChildInfo.Length > 0 && CompilerVersions.LT_V33)
			{	// The lower version does not yet support assignment to groups
				errh.AddGroupsNotYetSupportedError();
				return;
			}

			if (nestedElementChildInfo.Length > 0)
			{
				errh.AddGroupsLibrayCheck();

				foreach (NestedElementChildInfo nestedElemChild in nestedElementChildInfo)
				{
					// Example: a group with children x and y yields arr[0] := path of x and arr[1]
					// := path of y, then parent.children.pReferences := ADR(arr). With Version_1
					// it also sets pElemIds, and when GenerateNumberOfGroupedElementAssignment
					// allows it, iCount := 2.
					StringBuilder assign = new StringBuilder(1000);
					assign.AppendLine("{implicit on}");

					int nCount = 0;
					foreach (string childInstName in nestedElemChild.ChildInstanceNames)
					{
						string stChildPath = _elementInstanceNameHelper.GetArrayInstanceName(childInstName);
						assign.AppendLine(string.Format("{0}[{1}] := {2};", nestedElemChild.InterfaceArrayName, nCount, stChildPath));
						nCount++;
					}

					string stNestedParentPath = _elementInstanceNameHelper.GetArrayInstanceName(nestedElemChild.NestedElement.InstanceName);
					assign.AppendLine(string.Format("{0}.{1}.pReferences := ADR({2});", stNestedParentPath, nestedElemChild.ChildrenStructureVarName, nestedElemChild.InterfaceArrayName));
					if (_cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_1)
					{	// new with ElreVia 2.3.7.0
						assign.AppendLine(string.Format("{0}.{1}.pElemIds := ADR({2});", stNestedParentPath, nestedElemChild.ChildrenStructureVarName, nestedElemChild.ChildrenElemIdsVarName));
					}
					if (GenerateNumberOfGroupedElementAssignment())
					{
						assign.AppendLine(string.Format("{0}.{1}.iCount := {2};", stNestedParentPath, nestedElemChild.ChildrenStructureVarName, nestedElemChild.ChildInstanceNames.Count));
					}
					assign.AppendLine("{implicit off}");

					stmts.AddStatement(assign.ToString());
				}
			}
		}

		private bool GenerateNumberOfGroupedElementAssignment()
		{
			//Using dictionary here produces bad perfformance, so version objects need to be recreated to make good comparesions
			Version toUse = Common.CompilerVersionManager.CompilerVersionToUse();
			Version v33 = new Version(3, 3, 0, 0);
			Version v33_1_0 = new Version(3, 3, 0, 10);
			Version v33_2_0 = new Version(3, 3, 0, 20);

			if (toUse >= v33_2_0)
			{
				return true;	// Corresponds to V3.3.0.20 and 3.4.0.0 and higher
			}
			if (toUse >= v33 && toUse < v33_1_0)
			{
				return true;	// corresponds to V3.3.0.0 to 3.3.0.9
			}
			if (_cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_1 && toUse >= v33_1_0 && toUse < v33_2_0)
			{
				return true;	// corresponds to V3.3.0.10 to V3.3.0.19 and LangModel AND_NEW
			}
			return false;
		}

		/// <summary>
		/// Appends a VAR_STAT section to the existing additional declarations, so the interface
		/// reference string set by CreateVarDecls stays in front of it. The section holds the
		/// blob-init declaration when that is non-empty, plus the element ID arrays of the block
		/// and of each group for Version_1. The call site passes the same array for both group
		/// parameters.
		/// </summary>
		private void AddBlobInitAssignments(FbHelper fb, MethodHelper mh, StatementList stmts, VisuBlobInitInitialization_Textual blobinit,
											VisuBlobElemIdInitialization_Textual blobinitElemIds, NestedElementChildInfo[] nestedElementInfo,
											StatementList loopstmts, NestedElementChildInfo[] nestedElementChildInfo)
		{
			//note: FOR-loop must be in Initialize or the library won't compile again
			StringBuilder declAddition = new StringBuilder(fb.Declaration.AdditionalDeclarations);
			declAddition.AppendLine("VAR_STAT");

			if (!blobinit.Empty)
			{
				declAddition.Append(blobinit.GetVariableDeclaration());
			}

			if (_cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_1)
			{	// visu_einit_elemid is new with ElreVia 2.3.7.0
				declAddition.Append(blobinitElemIds.GetVariableDeclaration());
				foreach (NestedElementChildInfo nestedElem in nestedElementInfo)
				{	// visu_einit_elemid declarations for nested visualization elements
					VisuBlobElemIdInitialization_Textual einitElemIds = nestedElem.BlobInitElemIds as VisuBlobElemIdInitialization_Textual;
					if (einitElemIds != null)
					{
						declAddition.Append(einitElemIds.GetVariableDeclaration());
					}
				}
			}

			declAddition.AppendLine("END_VAR");
			fb.Declaration.AdditionalDeclarations = declAddition.ToString();

			// The local element-info variable and the blob assignments exist only when the
			// blob-init helper holds entries; with an empty helper the method ends after the
			// declarations.
			if (!blobinit.Empty)
			{	//because if condition is build on 'index > 4', which exceeds byte
				mh.Declaration.AddVariable(Operator.Var, _cgContext.Identifiers.Visu_StructElementInfo, "_visu_elementinfo_locvar");

				string var_init;
				// Without groups, or below V33, one blob assignment goes into the shared element
				// loop and its invariant setup goes before the loop. With groups, separate FOR
				// loops are generated instead, so the blob code can switch to each group's own
				// interface array.
				if (CompilerVersions.LT_V33 || nestedElementChildInfo.Length == 0)
				{
					string statement = blobinit.GenerateAssignment("IElemArray", m_TemplForHelper.RunVar, "_visu_elementinfo_locvar", 0, out var_init);
					stmts.AddStatement(var_init);
					loopstmts.AddStatement(statement);

					return;	// Lower version support no groups
				}

				string runVar = m_TemplForHelper.RunVar;

				// Indexes the groups by element GUID for the recursive generator. Two groups with
				// the same Identification would make Dictionary.Add throw.
				Dictionary<Guid, NestedElementChildInfo> nestedElemDict = new Dictionary<Guid, NestedElementChildInfo>();
				foreach (NestedElementChildInfo nestedChild in nestedElementChildInfo)
				{	// Prepare a new Dictionary for faster access
					nestedElemDict.Add(nestedChild.NestedElement.Identification, nestedChild);
				}

				StringBuilder assigns = new StringBuilder((_cgContext.VisualElemList.Count / 20) * 150);	// just a guess

				int numInit;
				IVisualElem[] allVisuElems = Utilities.VisualElemList2Array(_cgContext.VisualElemList);
				GenerateBlobInitCodeRecursive(assigns, 0, allVisuElems, "IElemArray", runVar,
											blobinit, nestedElemDict, true, out numInit, out var_init);

				stmts.AddStatement(var_init);
				stmts.AddStatement(assigns.ToString());
			}
		}

		/// <summary>
		/// Emits FOR loops that run the blob assignment over runs of single elements, and recurses
		/// into each group's child array. Example with top-level [A, B, G(c1, c2), D]: first FOR 0
		/// TO 1 on IElemArray. The recursion emits FOR 2 TO 3 on G's array. Then G itself, now
		/// marked processed, joins D in FOR 4 TO 5. Six elements are reported through
		/// iNumInitializedElems.
		/// </summary>
		private void GenerateBlobInitCodeRecursive(StringBuilder sb, int iLoopStartIndex, IVisualElem[] visuElements, string stItfArray, string stLoopVar, VisuBlobInitInitialization_Textual blobinit,
												Dictionary<Guid, NestedElementChildInfo> dictNestedElemGuid2Children, bool bTopLevel, out int iNumInitializedElems, out string stInvariant)
		{
			Debug.Assert(sb != null);
			Debug.Assert(visuElements != null);

			int iLoopStart = iLoopStartIndex;	// to be increased for next FOR-loop

			int i = 0;
			bool bNestedElemProcessed = false;
			iNumInitializedElems = 0;	// return value in out parameter
			stInvariant = string.Empty; // just assignment to avoid compiler warning

			int nTopLevelElementCount = 0;
			while (i < visuElements.Length)
			{
				// The offset handed to GenerateAssignment is the running count of group children
				// at top level, and the start index plus that count inside a group. In the example
				// above, both the run after G and the children loop use 2.
				int nTmpAddIndex = bTopLevel ? nTopLevelElementCount : (iLoopStartIndex + nTopLevelElementCount);
				string statement = blobinit.GenerateAssignment(stItfArray, stLoopVar, "_visu_elementinfo_locvar", nTmpAddIndex, out stInvariant);

				IVisualElem5 ive5 = null;
				IVisualElem[] children = null;

				int numElementsIn1stLoop = 0;

				while (i < visuElements.Length)
				{
					// An unprocessed group ends the current run of single elements without
					// advancing i. After its children are handled, the same group is counted as a
					// single element in the next run, because bNestedElemProcessed is then true.
					if (Utilities.IsNestedElement(visuElements[i], out ive5, out children) && !bNestedElemProcessed)
					{	// Group visu element
						break;	// do a for-loop over the single elements
					}
					else
					{	// a single elem - so it can be handled in a FO-loop for all single elements
						numElementsIn1stLoop++;
						if (bNestedElemProcessed)
							children = null;
						bNestedElemProcessed = false;
					}
					i++;
				}

				iNumInitializedElems = iNumInitializedElems + numElementsIn1stLoop;
				if (numElementsIn1stLoop > 0)
				{
					// The loop bounds come from iLoopStart, which keeps counting across runs and
					// recursion levels. Loop variable values therefore continue from one run to
					// the next instead of restarting at 0 for each array.
					sb.AppendLine(string.Format("FOR {0} := {1} TO {2} DO", stLoopVar, iLoopStart, (iLoopStart + numElementsIn1stLoop - 1)));

					sb.AppendLine(statement);
					
					sb.AppendLine("END_FOR");

					iLoopStart = iLoopStart + numElementsIn1stLoop;
				}

				// Children handed back by IsNestedElement trigger recursion into the group's
				// interface array. The returned count advances iLoopStart and both totals.
				if (children != null)
				{	// generate nested properties

					Debug.Assert(ive5 != null);

					NestedElementChildInfo nestedChild = dictNestedElemGuid2Children[ive5.Identification];
					Debug.Assert(nestedChild != null);

					string stNestedChildrenArray = nestedChild.InterfaceArrayName;

					int numInit;
					string invar;
					GenerateBlobInitCodeRecursive(sb, iLoopStart, children, stNestedChildrenArray, stLoopVar, blobinit, dictNestedElemGuid2Children, false, out numInit, out invar);

					nTopLevelElementCount += numInit;

					iNumInitializedElems = iNumInitializedElems + numInit;

					iLoopStart = iLoopStart + numInit;
					bNestedElemProcessed = true;
				}
			}
		}

		/// <summary>
		/// With five elements this emits one call of the form Fct(ADR(IElemArray), 5, 0);.
		/// </summary>
		private void AddAssignElemNumbersCode(StatementList stmts)
		{	//2nd argument is 0 because the generated FB only handles the elements in the toplevel visu and not
		//in the parent visu
			stmts.AddStatement(
				string.Format("{3}(ADR({0}), {1}, {2});",
								"IElemArray",
								_cgContext.VisualElemList.Count,
								0,	// startIndex
								_cgContext.Identifiers.Visu_FctAssignElemNumbers));
		}

		/// <summary>
		/// Initializes the generated input block with THIS, then binds each redirected interface
		/// variable with REF=. The bindings follow the Initialize call, in the order the comment
		/// inside gives.
		/// </summary>
		private void AddInputInitializeCode(StatementList stmts)
		{
			stmts.AddStatement(string.Format("{0}.Initialize(THIS);", "GenInp"));

			VarInfo[] varInfos = null;
			if (_cgContext.InterfaceInfo != null)
			{
				varInfos = _cgContext.InterfaceInfo.Variables;
			}
			if (varInfos != null)
			{
				for (int i = 0; i < varInfos.Length; i++)
				{
					if (_cgContext.InterfaceInfo.IsRedirectedVariable(varInfos[i]))
					{	//VISU_InputRef must be initialized after GenInp, because in its
						//init it references the parent visu and not the dialog
						stmts.AddStatement(string.Format("{0}.{1} REF= {1};{2}", "GenInp", varInfos[i].name, Environment.NewLine));
					}
				}
			}
		}

		/// <summary>
		/// For every element that has a complex init instance, binds each redirected interface
		/// variable on that instance with REF=. Nothing is emitted when interface info or its
		/// variable array is missing.
		/// </summary>
		private void AddComplexInitializsationInitializeCode(StatementList stmts, DynamicInstancesList_Base dynInsts)
		{
			int iVisuElemCount = _cgContext.VisualElemList.Count;

			IVisualElem ive = null;
			string sInstanceName = null;

			VarInfo[] varInfos = null;
			if (_cgContext.InterfaceInfo != null)
			{
				varInfos = _cgContext.InterfaceInfo.Variables;
			}
			if (varInfos != null)
			{
				for (int i = 0; i < iVisuElemCount; i++)
				{	//check if a complex init instance was generated and needs to be initialized
					ive = _cgContext.VisualElemList.GetVisualElem(i);
					sInstanceName = dynInsts.GetComplexInitInstance(ive);
					if (!string.IsNullOrEmpty(sInstanceName))
					{	// do the initialization of the VAR_IN_OUT variables - references to the parent visu variables
						for (int j = 0; j < varInfos.Length; j++)
						{	//VISU_InputRef must be initialized after GenInp, because in its
							//init it references the parent visu and not the dialog
							if (_cgContext.InterfaceInfo.IsRedirectedVariable(varInfos[j]))
							{
								stmts.AddStatement(string.Format("{0}.{1} REF= {1};{2}", sInstanceName, varInfos[j].name, Environment.NewLine));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the Update body. Per-element assignments come from the same type-tree visitor as
		/// in Initialize, run with its update setting. For GE_V33_1_0 the complex input assignments
		/// follow. A loop then calls Update on every element. All assignment values are returned
		/// for the ElementInfo registration.
		/// </summary>
		private void GenerateUpdate(FbHelper fb, FindDynamicInstancesVisitor usedAnims, out string[] assignedValues)
		{
			//Methode
			MethodHelper updateMethHelper = fb.GetMethod("Update");

			//Body
			StatementList updateMethodStmts = new StatementList();

			ArrayList arrayList = new ArrayList();

			foreach (FlatVisualElementEntry fvee in _cgContext.AllElementsFlat)
			{
				ITypeNodeTree tree = _cgContext.DescriptionTrees.GetTypeNodeTree(fvee.Element.Identification);
				IVisualElem elem = fvee.Element;
				String varPath = fvee.Element.InstanceName;
				if (CompilerVersions.GE_V32_0_4)
				{	// Only for compilers >= 3.2.0.0
					varPath = _elementInstanceNameHelper.GetArrayInstanceName(varPath);
				}
				VarAssignGeneratorVisitor_Textual vavGen = new VarAssignGeneratorVisitor_Textual(varPath, usedAnims.UsedDynamicInstances, false, m_FbGenerator, true, null, null, _cgContext, null);
				tree.Accept(vavGen);
				arrayList.AddRange(vavGen.AssignmentValues);
				updateMethHelper.Declaration.AddVariables(vavGen.AdditionalVariables);
				if (vavGen.UsingInstanceLazies)
				{	// the method must have the pragma to encourage the linker to include the library
					updateMethHelper.Attributes[CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES] = null;
				}
				string[] assignments = vavGen.GetAssignments();
				VisualSourcePosition pos = VisualSourcePosition.GetCompilePositionForElement(fvee.ElementIndexOrID);	// this is fvee.ElementIndex for versions < 3.3.0.0
				pos.VisuUpdateMethod = true;
				foreach (string assign in assignments)
				{
					VisualSourcePosition posTemp = vavGen.GetSourcePosition(assign, pos);
					updateMethodStmts.AddStatement(assign, posTemp);
				}

				if (CompilerVersions.GE_V33_1_0)
				{
					// generate InputType-assignments only for compilers >= 3.3.1.0
					AddComplexInputAssignments(elem, updateMethodStmts, usedAnims.UsedDynamicInstances, pos, _cgContext.IdentifierGenerator, out assignedValues);
					arrayList.AddRange(assignedValues);
				}
			}

			// The out parameter is reset to the full collected list, replacing what the last
			// complex input call wrote into it.
			assignedValues = new string[arrayList.Count];
			arrayList.CopyTo(assignedValues);

			//for loop to calls element-'Update'
			Statement loopStmt = new Statement(string.Format("{0}[{1}].{2}();", "IElemArray", m_TemplForHelper.RunVar, "Update"));

			IStStatement forStmt = GenerateElementForControlledStatement(loopStmt);
			updateMethodStmts.AddStatement(forStmt);

			updateMethHelper.Statements = updateMethodStmts;
		}

		private void GenerateHandleInput(FbHelper fb)
		{
			//Add prototype
			MethodHelper handleInputHelper = fb.GetMethod("HandleInput");

			//Body
			StatementList handleInputStmts = new StatementList();

			int iVarCount = handleInputHelper.Declaration.GetVarCount(Operator.Input);
			Debug.Assert(iVarCount == 1);
			String stEventParam = handleInputHelper.Declaration.GetVar(Operator.Input, 0).name;

			if (_cgContext.VisualObject.Hotkeys.ConfiguredHotkeys.Count > 0 && CompilerVersions.GE_V33_1_0)
			{	// Only for library versions >= 3.3.1.0
				string stError = Strings.Error_LibVersion_NoHotkeySupport;
				string statement = string.Format("\r\n{{IF defined(variable:{0})}}\r\n\t{1}.HandleKeyEventIf({2}, {3});\r\n{{ELSE}}\r\n\t{{error '{4}' show_compile}}\r\n{{END_IF}}", _cgContext.Identifiers.VersionIdentifiers.VisuInputs_3_3_1_0, "GenInp", stEventParam, _genVariables.ClientDataVar, stError);
				handleInputStmts.AddStatement(statement);
			}

			string handleInputBodyStmts = GenerateHandleInputElementLoop(fb, handleInputHelper, stEventParam);

			handleInputStmts.AddStatement(handleInputBodyStmts);

			handleInputHelper.Statements = handleInputStmts;
		}

		/// <summary>
		/// Elements receive the event in reverse index order, and the loop exits at the first
		/// element returning TRUE, which also becomes the method result. With three elements the
		/// loop runs 2, 1, 0. The index variable is declared locally on HandleInput.
		/// </summary>
		private string GenerateHandleInputElementLoop(FbHelper fb, MethodHelper mh, string stEventParam)
		{
			string stRunVarTempName = "_visu_localloop_element_index";

			string stAssignHandleInput = string.Format("{0} := {1}[{2}].{3}({4});", mh.Name, "IElemArray", stRunVarTempName, "HandleInput", stEventParam);

			mh.Declaration.AddVariable(Operator.Var, "INT", stRunVarTempName);

			string stOut = string.Format("FOR {0} := {1} TO 0 BY -1 DO\r\n\t{2};\r\n\tIF {3} THEN\r\n\t\tEXIT;\r\n\tEND_IF\r\nEND_FOR\r\n", stRunVarTempName, _cgContext.VisualElemList.Count - 1, stAssignHandleInput, mh.Name);

			return stOut;

			} 

		/// <summary>
		/// Calls SetStaticState on every element through the shared loop template.
		/// </summary>
		private void GenerateSetStaticState(FbHelper fb)
		{
			//Methode
			MethodHelper m_SetStaticStateHelper = fb.GetMethod("SetStaticState");

			//Body
			StatementList m_SetStaticStateStmts = new StatementList();

			Statement loopStmt = new Statement(string.Format("{0}[{1}].{2}();", "IElemArray", m_TemplForHelper.RunVar, "SetStaticState"));

			m_SetStaticStateStmts.AddStatement(GenerateElementForControlledStatement(loopStmt));

			m_SetStaticStateHelper.Statements = m_SetStaticStateStmts;
		}

		/// <summary>
		/// Paint draws the background first, then forwards all of Paint's inputs, in declared
		/// order, to every element. With inputs a, b and c the loop body is
		/// IElemArray[index].Paint(a,b,c);.
		/// </summary>
		private void GeneratePaint(FbHelper fb)
		{
			MethodHelper mhPaint = fb.GetMethod("Paint");

			StatementList stmtsPaint = new StatementList();

			string stPaintBack = GeneratePaintBackground(mhPaint);
			stmtsPaint.AddStatement(stPaintBack);

			string stPaintStmt = string.Format("{0}[{1}].{2}(", "IElemArray", m_TemplForHelper.RunVar, "Paint");
			int iVarCount = mhPaint.Declaration.GetVarCount(Operator.Input);
			for (int i = 0; i < iVarCount; i++)
			{
				stPaintStmt += string.Format("{0}", mhPaint.Declaration.GetVar(Operator.Input, i).name);
				if (i < (iVarCount - 1))
				{
					stPaintStmt += ",";
				}
			}
			stPaintStmt += ");";

			stmtsPaint.AddStatement(GenerateElementForControlledStatement(new Statement(stPaintStmt)));

			mhPaint.Statements = stmtsPaint;
		}

		/// <summary>
		/// ContainsPoint gets an empty body.
		/// </summary>
		private void GenerateContainsPoint(FbHelper fb)
		{
			//general method
			MethodHelper mhContainsPoint = fb.GetMethod("ContainsPoint");

			//method-body
			mhContainsPoint.Statements = new Statement();
		}

		/// <summary>
		/// Forwards GetUpdateRects to every element and advances the rect input after each one.
		/// Example with [s, s, F, s], where F is a frame: FOR 0 TO 1 forwards and adds 1 per
		/// element. Then element 2 forwards and adds its nested count. Then FOR 3 TO 3 covers the
		/// last element.
		/// </summary>
		private void GenerateGetUpdateRects(FbHelper fb, FramesMaximalElementCounterHelp framesCounter)
		{
			//general method
			MethodHelper getUpdRectsHelper = fb.GetMethod("GetUpdateRects");

			StatementList getUpdRectsStmts = new StatementList();

			string stIndexTempVarName = "_visu_localloop_element_index";

			int iParams = getUpdRectsHelper.Declaration.GetVarCount(Operator.Input);

			System.Diagnostics.Debug.Assert(iParams == 1);
			string stRectName = getUpdRectsHelper.Declaration.GetVar(Operator.Input, 0).name;

			getUpdRectsHelper.Declaration.AddVariable(Operator.Var, "INT", stIndexTempVarName);

			IVisualElemList veList = _cgContext.VisualElemList;
			int numElem = veList.Count;
			int i = 0;
			// Each pass first collects a run of single-entry elements into one FOR loop, then
			// handles the element that ended the run on its own. The do-while makes at least one
			// pass even with no elements.
			do
			{
				int iStartIndex = i;
				while (i < numElem &&
						Utilities.IsSingleEntryElement(veList[i]))
				{	// An element which is not a frame and has no children
					i++;
				}

				string stLocalLoopStmt = string.Format("{0}[{1}].{2}({3});\r\n{3} := {3} + 1;\r\n", "IElemArray", stIndexTempVarName, "GetUpdateRects", stRectName);	// the last line is the dynamic rfrect counting
				getUpdRectsStmts.AddStatement(String.Format("FOR {0} := {1} TO {2} DO\r\n{3};\r\nEND_FOR", stIndexTempVarName, iStartIndex, i - 1, stLocalLoopStmt));	// these statements are from single IVisualElement - not changed yet
				if (i >= numElem)
				{
					break;
				}

				// The element 'i' is probably a frame or nested element => special handling

				IVisualElem ve = veList[i];	// important, otherwise the elementtypemanager would seek for the IVisualElem
				// The element at i is known not to be single-entry here. Its contribution is the
				// count text from GetNestedElementCount, emitted as an addition to the rect input.
				if (!Utilities.IsSingleEntryElement(ve))
				{
					string stRectCount = GetNestedElementCount(ve, framesCounter);
					getUpdRectsStmts.AddStatement(String.Format("{0}[{1}].{2}({3})", "IElemArray", i, "GetUpdateRects", stRectName));	// the last line is the dynamic rfrect counting
					getUpdRectsStmts.AddAssignment(stRectName, stRectName + " + " + stRectCount);
					i++;
				}

			} while (i < numElem);

			getUpdRectsHelper.Statements = getUpdRectsStmts;
		}

		/// <summary>
		/// Returns the number of update slots as ST expression text. For a frame it is the helper's
		/// count for GE_V33_1_0, or a count computed at generation time otherwise. For a group it
		/// is the element itself plus its single children plus the nested counts of the others.
		/// Example: a group with two single children and a frame child F gives the count text of F
		/// followed by + 3. A plain leaf gives 1.
		/// </summary>
		private string GetNestedElementCount(IVisualElem elem, FramesMaximalElementCounterHelp framesCount)
		{
			Debug.Assert(elem != null);

			if (elem.IsFrame)
			{
				if (CompilerVersions.GE_V33_1_0)
				{
					return framesCount.GetMaxElementCount(elem);
				}
				else
				{	// do it the old (recursive and slow) way
					int projectHandle = -1;
					// Only GE_V33_0_20 passes the project handle; older versions pass -1.
					if (CompilerVersions.GE_V33_0_20)
					{	// project handle is relevant only from V3.4 and higher
						projectHandle = _cgContext.VisualObject.MetaObject.ProjectHandle;
					}
					return ObsoleteUtilities.CalculateMaximalElementCountInElement(elem, projectHandle).ToString();
				}
			}
			else
			{	// consider also nested elements
				IVisualElem5 elemNested = elem as IVisualElem5;
				IVisualElem[] children = (elemNested != null) ? elemNested.NestedElements : null;
				if (children != null)
				{
					int iCount = 1;	// count visu-element itself
					List<string> listStringCount = new List<string>();

					foreach (IVisualElem child in children)
					{
						if (Utilities.IsSingleEntryElement(child))
						{
							iCount++;		// visu element is counted
						}
						else
						{
							listStringCount.Add(GetNestedElementCount(child, framesCount));	// counting for nested elements
						}
					}

					string[] myStrings = new string[1 + listStringCount.Count];
					listStringCount.CopyTo(myStrings);
					myStrings[myStrings.Length - 1] = iCount.ToString();

					return string.Join(" + ", myStrings);
				}
			}
			return "1";	// a leaf in a visu tree
		}

		/// <summary>
		/// Builds SetClientData in four parts. First, a version check: when the cached initialize
		/// version differs, it reinitializes the block, restores static state, invalidates
		/// everything for the client and adds the version-specific refresh. Then a
		/// pending-initialization check runs Initialize(0). Then the client data pointer is stored,
		/// and finally every element is forwarded.
		/// </summary>
		private void GenerateSetClientData(FbHelper fb)
		{
			MethodHelper mhSetClientData = fb.GetMethod("SetClientData");
			StatementList stmtsSetClientData = new StatementList();

			string stVisuLibVersionSpecificRefresh = string.Empty;
			if (CompilerVersions.GE_V33_2_0)
			{	//a new FB_ Flag
				stVisuLibVersionSpecificRefresh = string.Format("{{IF defined(variable:{0})}}\r\n    {1}();\r\n{{END_IF}}", _cgContext.Identifiers.VersionIdentifiers.VisuElemBase_3_3_2_0, _cgContext.Identifiers.Visu_HandleOnlineChangeForClients);
			}

			// just a small code to force a reinitialization if a client visu needs it, e.g. because the profile of the target was changed
			string reinitAndExit = string.Empty;
			// Only GE_V35 emits the FB_Exit and FB_Init pair inside the version-change branch; for
			// older versions the placeholder is empty.
			if (CompilerVersions.GE_V35)
			{
				reinitAndExit = "\r\n    FB_Exit(FALSE);\r\n    FB_Init(TRUE, FALSE);\r\n";
			}

			stmtsSetClientData.AddStatement(string.Format("\r\nIF {0} <> {1}() THEN\r\n\t{0} := {1}();\r\n    {8}\r\n\t{2}({3});\r\n\t{4}();\r\n\t{6}({5});\r\n    {7}\r\nEND_IF",
	_genVariables.LastFoundVersionVar, "GetInitializeVersion",
	"Initialize", _genVariables.ParentVisuVar, "SetStaticState",
	mhSetClientData.Declaration.GetVar(Operator.Input, 0).name, _cgContext.Identifiers.Visu_FctInvalidateAll, stVisuLibVersionSpecificRefresh, reinitAndExit));

			// The pending-initialization flag starts TRUE in AddInternalDecls, and Initialize
			// clears it. The first SetClientData call therefore runs Initialize(0) unless
			// Initialize already ran.
			stmtsSetClientData.AddStatement(string.Format("\r\nIF {0} THEN\r\n\t\t{1}(0);\r\n\t\t{2}();\r\nEND_IF", _genVariables.InitializationVar, "Initialize", "SetStaticState"));

			// The client data pointer is stored only when AddInternalDecls produced a non-empty
			// name for it.
			if (_genVariables.ClientDataVar != null && _genVariables.ClientDataVar.Length > 0)
			{
				stmtsSetClientData.AddStatement(string.Format("{0} := {1};", _genVariables.ClientDataVar, mhSetClientData.Declaration.GetVar(Operator.Input, 0).name));
			}

			//note: loop-stmt must be executed also when _bToInitialize, because of the hotkeys!
			#region forloop-stmt
			//for loop to calls element-'SetClientData'
			string stFcallPrototypeLoopBody = string.Format("{0}[{1}].{2}(", "IElemArray", m_TemplForHelper.RunVar, "SetClientData");
			int iVarCount = mhSetClientData.Declaration.GetVarCount(Operator.Input);
			for (int i = 0; i < iVarCount; i++)
			{
				stFcallPrototypeLoopBody += string.Format("{0}", mhSetClientData.Declaration.GetVar(Operator.Input, i).name);
				if (i < (iVarCount - 1))
				{
					stFcallPrototypeLoopBody += ",";
				}
			}
			stFcallPrototypeLoopBody += ");";

			Statement forStmt = new Statement(stFcallPrototypeLoopBody);

			IStStatement loopStms = GenerateElementForControlledStatement(forStmt);

			stmtsSetClientData.AddStatement(loopStms);
			#endregion

			mhSetClientData.Statements = stmtsSetClientData;
		}

		//get bounding rect of visu
		private void GenerateGetSize(FbHelper fb)
		{
			//general method
			MethodHelper mhGetSize = fb.GetMethod("GetSize");
			StatementList stmtsMethod = new StatementList();

			// The size is computed at generation time and written as constants into the iX and iY
			// fields of the result.
			System.Drawing.Size size = _cgContext.VisualObject.CalculateSize();

			//typename is Iecvisu_Sizestruct
			stmtsMethod.AddStatement(String.Format("{0}.iX := {1};", mhGetSize.Name, size.Width));
			stmtsMethod.AddStatement(String.Format("{0}.iY := {1};", mhGetSize.Name, size.Height));

			mhGetSize.Statements = stmtsMethod;
		}

		/// <summary>
		/// Uses an existing ElementInfo method if the skeleton has one; otherwise it creates one
		/// returning INT with a pointer to the element-info structure as input. In both cases the
		/// body is replaced by the helper's CASE code.
		/// </summary>
		private void GenerateElementInfo(string[] assignedValues)
		{
			MethodHelper mhElementInfo = m_FbGenerator.GetMethod("ElementInfo", true);
			if(mhElementInfo == null)
			{	// Generate a 'ElementInfo' method only if not present
				mhElementInfo = new MethodHelper("ElementInfo", "INT");
				mhElementInfo.Declaration.AddVariable(Operator.Input, 
					string.Format("POINTER TO {0}", _cgContext.Identifiers.Visu_StructElementInfo), ElementInfoHelper.Param);
				m_FbGenerator.AddMethod(mhElementInfo);
			}

			ElementInfoHelper elemInfoHelper = new ElementInfoHelper(mhElementInfo, this, assignedValues);
			mhElementInfo.Statements = new Statement(elemInfoHelper.MethodCode);
		}

		//southbound-message interface: receive data from visu server
		private void GenerateGetClientData(FbHelper fb)
		{
			//permission of the visu-client to enter item-data
			MethodHelper mhGetClientData = fb.GetMethod("GetClientData");
			StatementList stmtsGetClientData = new StatementList();
			stmtsGetClientData.AddStatement("(*nothing todo*)");
			mhGetClientData.Statements = stmtsGetClientData;
		}

		/// <summary>
		/// GetTranslator returns the shared dynamic text translator reference named by the
		/// identifier set.
		/// </summary>
		private void GenerateGetTranslator(FbHelper fb)
		{
			MethodHelper mh = fb.GetMethod("GetTranslator");
			StatementList stmtsGetTranslator = new StatementList();
			stmtsGetTranslator.AddAssignment("GetTranslator", _cgContext.Identifiers.DynamicTextTranslatorInstRef);
			mh.Statements = stmtsGetTranslator;
		}

		/// <summary>
		/// GetNamespace returns the address of the namespace string variable declared in
		/// AddInternalDecls.
		/// </summary>
		private void GenerateGetNamespace(FbHelper fb)
		{
			MethodHelper mhGetNamespace = fb.GetMethod("GetNamespace");
			StatementList stmtsGetNamespace = new StatementList();
			stmtsGetNamespace.AddAssignment("GetNamespace", string.Format("ADR({0})", _genVariables.NamespaceVar));
			mhGetNamespace.Statements = stmtsGetNamespace;
		}

		private void GenerateGetClientSpecificData()
		{
			//general method
			MethodHelper mhGetClientSpecificData = m_FbGenerator.GetMethod("GetClientSpecificData");
			StatementList stmtsMethod = new StatementList();
			stmtsMethod.AddStatement("(*nothing todo*)");
			mhGetClientSpecificData.Statements = stmtsMethod;
		}

		/// <summary>
		/// Creates SetVisuFlagsInternal with two DWORD inputs when the skeleton lacks it. The body
		/// handles full-repaint requests and then forwards the flags to every frame.
		/// </summary>
		private void GenerateSetVisuFlagsInternal()
		{	// is obsolete with V3.2.0.0
			MethodHelper mh = m_FbGenerator.GetMethod("SetVisuFlagsInternal", true);
			if (mh == null)
			{	// Generate an 'SetVisuFlagsInternal' method only if not present
				mh = new MethodHelper("SetVisuFlagsInternal", "BOOL");
				mh.Declaration.AddVariable(Operator.Input, SetVisuFlagsInternalHelper.Param1Type, SetVisuFlagsInternalHelper.Param1);
				mh.Declaration.AddVariable(Operator.Input, SetVisuFlagsInternalHelper.Param2Type, SetVisuFlagsInternalHelper.Param2);
				m_FbGenerator.AddMethod(mh);
			}
			SetVisuFlagsInternalHelper h = new SetVisuFlagsInternalHelper(this, mh);
			StatementList methBody = new StatementList();
			methBody.AddStatement(h.MethodCode);
			mh.Statements = methBody;
		}

		/// <summary>
		/// GetName returns the short name when bFullName is FALSE. When it is TRUE, it returns the
		/// namespace, a dot and the full name, or just the full name when the namespace is empty.
		/// Example: namespace Lib and full name Main give Lib.Main.
		/// </summary>
		private void GenerateGetName()
		{
			MethodHelper mh = m_FbGenerator.GetMethod("GetName", true);
			string stFullNameParam = "bFullName";
			if (mh == null)
			{	// Generate a 'GetName' method only if not present
				mh = new MethodHelper("GetName", "STRING");
				mh.Declaration.AddVariable(Operator.Input, "BOOL", stFullNameParam);
				m_FbGenerator.AddMethod(mh);
			}

			StatementList methBody = new StatementList();

			bool bGE_V33 = CompilerVersions.GE_V33;
			string stFullName = VisuNameUtils.GetFullVisuname(_cgContext.VisualObject, Guid.Empty, !bGE_V33);
			string stShortName = _cgContext.VisualObject.MetaObject.Name;
			// For GE_V32_0_4, a visualization inside a library project uses its short name as the
			// full name too.
			if (CompilerVersions.GE_V32_0_4 && SystemInstances.Engine.Projects.GetProjectByHandle(_cgContext.VisualObject.MetaObject.ProjectHandle).Library)
			{	// visualizations in libraries use the short name
				stFullName = stShortName;
			}

			if (stFullName.Length >= 80 || stShortName.Length >= 80)
			{
				methBody.AddStatement(string.Format("{{warning '{0}'}}", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TooLongVisuPath_Warning")));
			}

			string stCode;
			// GE_V33_1_20 calls the length and concatenation functions named by the identifier set
			// instead of the plain LEN and CONCAT.
			if (CompilerVersions.GE_V33_1_20)
			{
				stCode = string.Format("\r\nIF {0} THEN\r\n\tIF {5}({2}) > 0 THEN\r\n\t\t{1} := {6}({2}, '.{3}');\r\n\tELSE\r\n\t\t{1} := '{3}';\r\n\tEND_IF\r\nELSE\r\n\t{1} := '{4}';\r\nEND_IF",
					stFullNameParam, "GetName", _genVariables.NamespaceVar, stFullName, stShortName, _cgContext.Identifiers.StandardLen, _cgContext.Identifiers.StandardConcat);
			}
			else
			{
				stCode = string.Format("\r\nIF {0} THEN\r\n\tIF LEN({2}) > 0 THEN\r\n\t\t{1} := CONCAT({2}, '.{3}');\r\n\tELSE\r\n\t\t{1} := '{3}';\r\n\tEND_IF\r\nELSE\r\n\t{1} := '{4}';\r\nEND_IF",
					stFullNameParam, "GetName", _genVariables.NamespaceVar, stFullName, stShortName);
			}
			methBody.AddStatement(stCode);
			mh.Statements = methBody;
		}

		/// <summary>
		/// FB_Reinit calls Initialize with 0 as parent, which also takes the top-level branch of
		/// the after-init code.
		/// </summary>
		private void GenerateReInit()
		{
			MethodHelper mhReInit = m_FbGenerator.GetMethod("FB_Reinit");
			mhReInit.Statements = new Statement("Initialize(0);");
		}

		private void GenerateExit()
		{
			MethodHelper mhExit = m_FbGenerator.GetMethod("FB_Exit");
			StatementList stmtsExit = new StatementList();
			stmtsExit.AddStatement(new Statement(string.Format("\r\nIF NOT {0} AND {1} <> -1 THEN\r\n\t{2}.UnregisterClientData({1});\r\n\t{1} := -1;\r\nEND_IF",
				mhExit.Declaration.GetVar(Operator.Input, 0).name, _genVariables.BackgroundClientIndexVar, _cgContext.Identifiers.AddtionalClientDataManagerInst)));

			if (CompilerVersions.GE_V32_1_1)
			{	// release the resources of the toplevel visu
				stmtsExit.AddStatement(string.Format("\r\n{{IF defined(variable:{1}.ResourcesTable)}}\r\n\tIF {0} = 0 THEN\r\n\t\t{2}(THIS^);\r\n\tEND_IF\r\n{{END_IF}}",
					_genVariables.ParentVisuVar, _cgContext.Identifiers.Visu_Resources, _cgContext.Identifiers.Visu_FctResourcesExitHelp));
			}

			mhExit.Statements = stmtsExit;
		}

		/// <summary>
		/// The version constant is the meta object's timestamp plus the visualization's offset,
		/// cast to uint. It is 0 when the meta object does not implement IMetaObject3.
		/// SetClientData compares this value with the cached one to detect a changed visualization.
		/// </summary>
		private void GenerateGetInitializeVersion()
		{
			MethodHelper mh = m_FbGenerator.GetMethod("GetInitializeVersion");
			uint uiVersion = 0;
			IMetaObject3 metaObject3 = _cgContext.VisualObject.MetaObject as IMetaObject3;
			if (metaObject3 != null)
			{	// the timestamp of the object defines the version
				long lTimeStamp = metaObject3.TimeStamp;
				uiVersion = (uint)(lTimeStamp + _cgContext.VisualObject._iTimestampOffset);
			}
			mh.Statements = new Statement(string.Format("{0} := {1}", "GetInitializeVersion", uiVersion));
			m_FbGenerator.AddMethod(mh);
		}

		/// <summary>
		/// Returns the address of IElemArray and writes the element count into nElementCount.
		/// </summary>
		private void GenerateGetElementArray()
		{
			MethodHelper mh = m_FbGenerator.GetMethod("GetElementArray");
			string stCode = string.Format("\r\n{0} := ADR({1});\r\nnElementCount := {2};\r\n", "GetElementArray", "IElemArray", _cgContext.VisualElemList.Count);
			mh.Statements = new Statement(stCode);
		}

		private void GenerateGetElementIdArray()
		{
			MethodHelper mh = m_FbGenerator.GetMethod("GetElementIdArray");
			string stCode = string.Format("\r\n{0} := ADR({1});\r\nnElementCount := {2};\r\n", "GetElementIdArray", "ElemIdArray", _cgContext.VisualElemList.Count);
			mh.Statements = new Statement(stCode);
		}

		/// <summary>
		/// For Version_0 the method name is upper-cased, so GETINTERFACE is both looked up and
		/// assigned. With interface variables and a non-zero pointer, each variable is copied into
		/// the interface structure. The result is TRUE in every case.
		/// </summary>
		private void GenerateDialogGetInterface(VisualizationInterfaceInfo itfInfo)
		{
			string stMethodName = _cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_0 ? "GetInterface".ToUpperInvariant() : "GetDialogInterface";
			MethodHelper mh = m_FbGenerator.GetMethod(stMethodName);
			StringBuilder sb = new StringBuilder(50);
			if (itfInfo != null && itfInfo.Variables.Length > 0)
			{	// copy the interface variables into the interface structure
				sb.EnsureCapacity(50 + 50 * itfInfo.Variables.Length);
				sb.Append("IF pInterface <> 0 THEN\r\n");
				sb.Append("_pInterface := pInterface;\r\n");
				foreach (VarInfo varInfo in itfInfo.Variables)
				{
					sb.AppendFormat("_pInterface^.{0} := {0};\r\n", varInfo.name);
				}
				sb.Append("END_IF\r\n");
			}
			sb.Append(stMethodName + " := TRUE;");
			mh.Statements = new Statement(sb.ToString());
		}

		/// <summary>
		/// Mirror of the get method: with a non-zero pointer, each interface variable is read back
		/// from the structure. _pInterface is remembered in both directions.
		/// </summary>
		private void GenerateDialogSetInterface(VisualizationInterfaceInfo itfInfo)
		{
			string stMethodName = _cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_0 ? "SetInterface".ToUpperInvariant() : "SetDialogInterface";
			MethodHelper mh = m_FbGenerator.GetMethod(stMethodName);
			StringBuilder sb = new StringBuilder();
			if (itfInfo != null && itfInfo.Variables.Length > 0)
			{	// copy the interface structure into the interface variables
				sb.EnsureCapacity(50 + 50 * itfInfo.Variables.Length);
				sb.Append("IF pInterface <> 0 THEN\r\n");
				sb.Append("_pInterface := pInterface;\r\n");
				foreach (VarInfo varInfo in itfInfo.Variables)
				{
					sb.AppendFormat("{0} := _pInterface^.{0};\r\n", varInfo.name);
				}
				sb.Append("END_IF\r\n");
			}
			sb.Append(stMethodName + " := TRUE;");
			mh.Statements = new Statement(sb.ToString());
		}

		/// <summary>
		/// Returns SIZEOF of the dialog structure type, built from the visualization name plus the
		/// dialog extension, when the interface has variables; otherwise it returns 0.
		/// </summary>
		private void GenerateDialogGetInterfaceSize(VisualizationInterfaceInfo itfInfo)
		{
			string stMethodName = _cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_0 ? "GetInterfaceSize".ToUpperInvariant() : "GetDialogInterfaceSize";
			MethodHelper mh = m_FbGenerator.GetMethod(stMethodName);
			if (itfInfo != null && itfInfo.Variables.Length > 0)
			{
				mh.Statements = new Statement(string.Format("{0} := SIZEOF({1});", stMethodName, _cgContext.VisualObject.MetaObject.Name + Common.DIALOG_DUT_EXTENSION));
				return;
			}
			mh.Statements = new Statement(stMethodName + " := 0;");
		}

		/// <summary>
		/// GetInstance returns THIS through the upper-case result name.
		/// </summary>
		private void GenerateDialogGetInstance()
		{
			MethodHelper mh = m_FbGenerator.GetMethod("GetInstance");
			mh.Statements = new Statement("GETINSTANCE := THIS;");
		}

		/// <summary>
		/// GetResult and SetResult read and write the _result variable declared for dialogs in
		/// CreateVarDecls.
		/// </summary>
		private void GenerateDialogGetSetResult()
		{
			MethodHelper mh = m_FbGenerator.GetMethod("GetResult");
			mh.Statements = new Statement("GETRESULT := _result;");
			mh = m_FbGenerator.GetMethod("SetResult");
			mh.Statements = new Statement("_result := result;");
		}

		/// <summary>
		/// Declares everything before any body is generated and returns the visitor that scanned
		/// each element's type tree; GenerateInit and GenerateUpdate read its UsedDynamicInstances.
		/// The order is: dialog variables, element instances, the scan, IElemArray, the scan's
		/// declarations, the internal variables, and then the interface declarations.
		/// </summary>
		private void CreateVarDecls(DeclarationHelper decl, out FindDynamicInstancesVisitor usedDynInstances, VisualUsageType usageType)
		{
			usedDynInstances = new FindDynamicInstancesVisitor(_cgContext, _complexElemInit, _elementInstanceNameHelper);

			if (Utilities.IsDialogVisualization(usageType))
			{	// dialog specific variables
				if (_cgContext.InterfaceInfo != null)
				{
					// Below V34 _pInterface is declared whenever interface info exists. From V34
					// on it is declared only when the interface has variables, which is also when
					// the dialog interface methods reference it.
					if (CompilerVersions.LT_V34 || (_cgContext.InterfaceInfo.Variables != null && _cgContext.InterfaceInfo.Variables.Length > 0))
					{
						decl.AddVariable("POINTER TO " + _cgContext.VisualObject.MetaObject.Name + Common.DIALOG_DUT_EXTENSION, "_pInterface");
					}
				}
				decl.AddVariable(_cgContext.Identifiers.Visu_DialogResult, "_result");
			}

			if (CompilerVersions.GE_V32_0_4)
			{	// Only for compilers >= 3.2.0.0
				_elementInstanceNameHelper.AddDeclarations(decl);
			}

			foreach (FlatVisualElementEntry fvee in _cgContext.AllElementsFlat)
			{
				IVisualElem elem = fvee.Element;
				string stTypeName = elem.TypeName;
				Debug.Assert(stTypeName != null && stTypeName.Length > 0);

				VisualSourcePosition pos = VisualSourcePosition.GetCompilePositionForElement(fvee.ElementIndexOrID);
				pos.ElementName = true;
				// Below V32_0_4 each element is declared under its own instance name. From that
				// version on, the name helper's declarations added above cover the elements.
				if (CompilerVersions.LT_V32_0_4)
				{	// code generation for compilers < 3.2.0.0
					decl.AddVariable(stTypeName, elem.InstanceName, pos);
				}

				usedDynInstances.CurrentElement = elem;
				ITypeNodeTree tree = _cgContext.DescriptionTrees.GetTypeNodeTree(elem.Identification);
				usedDynInstances.SetTypeNodeTree(tree);
				tree.Accept(usedDynInstances);

				IVisualElem5 nestedElem;
				IVisualElem[] children;
				// Groups are registered with their children, which AddNestedElementInitializations
				// and the blob-init recursion later read.
				if (Utilities.IsNestedElement(fvee.Element, out nestedElem, out children))
				{
					usedDynInstances.UsedDynamicInstances.AddNestedElement(nestedElem, children);
				}
			}

			// IElemArray is sized from 0 to the element count minus one, so three elements give
			// ARRAY [0..2]. GenerateInit fills exactly those indices.
			string stElemArrayType = string.Format("ARRAY [0..{0}] OF {1}", _cgContext.VisualElemList.Count - 1, _cgContext.Identifiers.Interfaces.IVisualElement);
			decl.AddVariable(stElemArrayType, "IElemArray");

			foreach (VarInfo varInfo in usedDynInstances.UsedDynamicInstances.GetDeclarations())
			{
				decl.AddVariable(varInfo);
			}

			AddInternalDecls(_cgContext.IdentifierGenerator, Utilities.IsDialogVisualization(usageType));

			if (_cgContext.InterfaceInfo != null)
			{
				// AdditionalDeclarations is replaced here, not appended to, so this must run
				// before GenerateInit appends its VAR_STAT block. InvalidateVarNames is then
				// applied to the interface variables when their array is non-null.
				decl.AdditionalDeclarations = _cgContext.InterfaceInfo.InterfaceAsReferenceString;
				VarInfo[] interfaceVars = _cgContext.InterfaceInfo.Variables;
				if (interfaceVars != null)
				{
					decl.InvalidateVarNames(interfaceVars);
				}
			}
		}

		/// <summary>
		/// For each complex input of the element, looks up the instance name by element GUID and
		/// implementation name. That instance, under the input block GenInp, becomes the path
		/// prefix for the input's own description tree. The statements use the element's source
		/// position, and the assigned values are returned.
		/// </summary>
		private void AddComplexInputAssignments(IVisualElem elem, StatementList stmts, DynamicInstancesList_Base dynInsts, VisualSourcePosition sourcePos, UniqueIdentifierGenerator uidgen, out string[] assignedValues)
		{
			IComplexInput[] complexInputs = Utilities.GetInputConfiguration(elem, _cgContext.DescriptionTrees).ComplexInputs;
			List<string> allAssignedValues = new List<string>();

			foreach (IComplexInput complexInput in complexInputs)
			{
				Guid elemGuid = elem.Identification;
				string stInstanceName = _complInputInsts[elemGuid, complexInput.ImplementationName];
				string stVarPath = string.Format("{0}.{1}", "GenInp", stInstanceName);
				ITypeNodeTree tree = complexInput.DescriptionTree;
				VarAssignGeneratorVisitor_Textual vavGen = new VarAssignGeneratorVisitor_Textual(stVarPath, null, true, m_FbGenerator, true, null, null, _cgContext, tree);
				tree.Accept(vavGen);
				string[] assignments = vavGen.GetAssignments();
				allAssignedValues.AddRange(vavGen.AssignmentValues);
				foreach (string assign in assignments)
				{
					VisualSourcePosition pos = vavGen.GetSourcePosition(assign, sourcePos);
					stmts.AddStatement(assign, pos);
				}
			}

			assignedValues = allAssignedValues.ToArray();
		}

		/// <summary>
		/// Wraps a statement in a duplicate of the template FOR loop over all elements. With zero
		/// elements an empty statement is returned, so no loop with stop value -1 is produced.
		/// </summary>
		private IStStatement GenerateElementForControlledStatement(IStStatement ist)
		{
			if (_cgContext.VisualElemList.Count > 0)
			{
				ForHelper forHelper = m_TemplForHelper.Duplicate();
				forHelper.SetControlledStatement(ist);
				return forHelper;
			}
			return new Statement();
		}

		private string GetVarPath(IVisualElem ive)
		{
			if (CompilerVersions.GE_V32_0_4)
			{	// Only for compilers >= 3.2.0.0
				return _elementInstanceNameHelper.GetArrayInstanceName(ive.InstanceName) + ".";
			}
			return ive.InstanceName + ".";
		}

		/// <summary>
		/// Always declares the point and flags locals on Paint, even when no background settings
		/// exist and an empty string is returned. The emitted call passes the client data, the
		/// background slot, THIS^, the bitmap id, the point, the flags and the colour to the
		/// background handler function.
		/// </summary>
		private string GeneratePaintBackground(MethodHelper mhPaintMethod)
		{
			Debug.Assert(_genVariables.ClientDataVar != null);
			Debug.Assert(_genVariables.BackgroundClientIndexVar != null);

			string stPointVar = "ptTemp";
			string stBgFlagsVar = "dwBgFlagsTemp";
			mhPaintMethod.Declaration.AddVariable(Operator.Var, _cgContext.Identifiers.VisuStructPoint, stPointVar);
			mhPaintMethod.Declaration.AddVariable(Operator.Var, "DWORD", stBgFlagsVar);

			IVisualElemList3 veList3 = _cgContext.VisualElemList as IVisualElemList3;
			IBackgroundSettings background = (veList3 != null) ? veList3.Background : null;
			if (background == null)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder(500);

			// The point gets the bitmap's width and height only when the id resolves to an image.
			// Without a bitmap the id becomes empty and the point is left unassigned.
			string stBitmapId = background.UseBackgroundBitmap ? background.BackgroundBitmapId : null;
			if (stBitmapId != null && stBitmapId.Length > 0)
			{
				IImagePoolObject imagePool = Utilities.GetImagePoolFromId(stBitmapId, _cgContext.VisualObject.MetaObject.ProjectHandle, _cgContext.VisualObject.MetaObject.ObjectGuid);
				if (imagePool != null)
				{
					Image image = imagePool.GetImageFromID(stBitmapId);
					if (image != null)
					{
						sb.AppendFormat("{0}.iX := {1};\r\n{0}.iY := {2};\r\n", stPointVar, image.Width, image.Height);
					}
				}
			}
			else
			{
				stBitmapId = string.Empty;
			}

			sb.AppendFormat("{0} := {1};\r\n", stBgFlagsVar, _cgContext.Identifiers.Visu_Dbf_Fixed);
			if (!background.UseBackgroundColor)
			{
				sb.AppendFormat("{{IF defined(variable:{1})}}\r\n\t{0} := {0} OR {1};\r\n{{END_IF}}\r\n", stBgFlagsVar, _cgContext.Identifiers.Visu_Dbf_NoBgColor);
			}

			// Normally the background is painted when the Background bit is set in Paint's first
			// input. For Version_0 it is painted when the second and third inputs are both FALSE.
			string stCondition = string.Format(" ({0} AND {1}.Background) <> 0 ", mhPaintMethod.Declaration.GetVar(Operator.Input, 0).name, _cgContext.Identifiers.Visu_EnumPaintFlags);
			if (_cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_0)
			{
				stCondition = string.Format(" {0} = FALSE AND {1} = FALSE ", mhPaintMethod.Declaration.GetVar(Operator.Input, 1).name, mhPaintMethod.Declaration.GetVar(Operator.Input, 2).name);
			}

			// The colour is masked to its low 24 bits and printed in hex, so 0xFF123456 becomes
			// 16#123456.
			sb.AppendFormat("IF {0} THEN\r\n{7}({2} (* pclientdata*), {3} (* bgFlagClientDataIndex *), THIS^, '{4}' (* stBmp *),\r\n\t\tptTemp, {5}\t(* dwBmpFlags *), 16#{6:X} (*dwBgColor*));\r\nEND_IF",
				stCondition,
				string.Empty,
				_genVariables.ClientDataVar,
				_genVariables.BackgroundClientIndexVar,
				stBitmapId,
				stBgFlagsVar,
				background.BackgroundColor & 0xFFFFFF,
				_cgContext.Identifiers.Visu_FctHandleVisuBackground);

			return sb.ToString();
		}

		/// <summary>
		/// Registers a one-byte client data slot only while the index is -1, so repeated Initialize
		/// calls reuse the slot. If registration still returns -1, a warning is logged when a
		/// LogAdd function exists. From V33, the log call checks which warning constant the library
		/// defines.
		/// </summary>
		private string GenerateAllocateClientDataCode()
		{
			string stCode = string.Empty;
			Debug.Assert(_genVariables.BackgroundClientIndexVar != null);

			string stLogCode;
			string stMessage = string.Format("Visu <{0}> was not able to allocate data for the handling of the background", _cgContext.VisualObject.MetaObject.Name);
			if (CompilerVersions.LT_V33)
			{
				stLogCode = string.Format("\r\n\t\t\t\t{{IF defined(pou:LogAdd)}}\r\n\t\t\t\t\tLogAdd(LOG_STD_LOGGER, '', LOG_WARNING, 0, 0, '{0}'); \r\n\t\t\t\t{{END_IF}}", stMessage);
			}
			else
			{
				stLogCode = string.Format("\r\n\t\t\t\t{{IF defined(pou:LogAdd)}}\r\n\t\t\t\t\t{{IF defined(variable:LOG_WARNING)}}\r\n\t\t\t\t\t\tLogAdd(LOG_STD_LOGGER, '', LOG_WARNING, 0, 0, '{0}');\r\n\t\t\t\t\t{{ELSIF defined(variable:LogClass.LOG_WARNING)}}\r\n\t\t\t\t\t\tLogAdd(LOG_STD_LOGGER, '', UDINT_TO_DINT(LogClass.LOG_WARNING), 0, 0, '{0}');\r\n\t\t\t\t\t{{END_IF}}\r\n\t\t\t\t{{END_IF}}", stMessage);
			}

			stCode += string.Format("\r\nIF {0} = -1 THEN\r\n\t{0} := {1}.RegisterClientdata(1 (* SIZEOF(BOOL) *));\r\n\tIF {0} = -1 THEN\r\n\t\t{2}\r\n\t\t;\r\n\tEND_IF\r\nEND_IF\r\n",
				_genVariables.BackgroundClientIndexVar, _cgContext.Identifiers.AddtionalClientDataManagerInst, stLogCode);
			return stCode;
		}

		/// <summary>
		/// Picks unique names for the block's internal state through UniqueSignatureVariables,
		/// seeded with the visualization name. It stores them in _genVariables, which many
		/// generated bodies and the nested helpers read. The background slot index starts at -1,
		/// meaning no slot is registered. The pending-initialization flag starts TRUE, so the first
		/// SetClientData call runs Initialize(0).
		/// </summary>
		private void AddInternalDecls(UniqueIdentifierGenerator uidgen, bool bDialog)
		{
			UniqueSignatureVariables uniqueVars = new UniqueSignatureVariables(uidgen, _cgContext.VisualObject.MetaObject.Name);

			_genVariables.ClientDataVar = uniqueVars.GetUniqueVarname("_pCurrentClientData");
			_genVariables.BackgroundClientIndexVar = uniqueVars.GetUniqueVarname("_iBackgroundVarClientIndex");
			m_FbGenerator.Declaration.AddVariable(Operator.Var, string.Format("POINTER TO {0}", _cgContext.Identifiers.VisuStructClientData), _genVariables.ClientDataVar);
			m_FbGenerator.Declaration.AddVariable(Operator.Var, "DINT", _genVariables.BackgroundClientIndexVar, "-1");

			_genVariables.LastFoundVersionVar = uniqueVars.GetUniqueVarname("_uiLastFoundVersion");
			m_FbGenerator.Declaration.AddVariable(Operator.Var, "UDINT", _genVariables.LastFoundVersionVar);

			_genVariables.InitializationVar = uniqueVars.GetUniqueVarname("_bToInitialize");
			m_FbGenerator.Declaration.AddVariable(Operator.Var, "BOOL", _genVariables.InitializationVar, "TRUE");

			_genVariables.ParentVisuVar = uniqueVars.GetUniqueVarname("_visParent");
			m_FbGenerator.Declaration.AddVariable(Operator.Var, _cgContext.Identifiers.Interfaces.IVisualization, _genVariables.ParentVisuVar);

			m_FbGenerator.Declaration.AddVariable(Operator.Var, Common.GetVisuInputFbName(_cgContext.VisualObject.MetaObject.Name), "GenInp");
			// The whole block is marked implicit here as well as on the error path in Generate.
			m_FbGenerator.Implicit = true;

			_genVariables.NamespaceVar = uniqueVars.GetUniqueVarname("_stNamespace");
			VarInfo namespaceVar = VarInfo.Create();
			namespaceVar.name = _genVariables.NamespaceVar;
			namespaceVar.type = "STRING";
			namespaceVar.vartype = Operator.Var;
			// The namespace variable carries the init_namespace attribute. GetNamespace returns
			// its address, and GetName prefixes the full name with it when it is non-empty.
			namespaceVar.AddAttribute("init_namespace");
			m_FbGenerator.Declaration.AddVariable(namespaceVar);

			if (CompilerVersions.GE_V33_1_0)
			{
				// Only the name is chosen here; GenerateInit declares the array when the frame
				// counter reports it necessary.
				_genVariables.FramesCountArrayVar = uniqueVars.GetUniqueVarname("_maxFrameChildren");
			}

			// Version_1 gets interface-typed variables for element and visualization, plus one for
			// the dialog when the usage is a dialog. GE_V35 adds an internal flags variable.
			if (_cgContext.MajorLanguageModelVersion == MajorLanguageModelVersion.Version_1)
			{
				_genVariables.InterfaceVar_IVisualElement = uniqueVars.GetUniqueVarname("_itfVisualElem");
				m_FbGenerator.Declaration.AddVariable(Operator.Var, _cgContext.Identifiers.Interfaces.IVisualElement, _genVariables.InterfaceVar_IVisualElement);

				_genVariables.InterfaceVar_IVisualization = uniqueVars.GetUniqueVarname("_itfVisualization");
				m_FbGenerator.Declaration.AddVariable(Operator.Var, _cgContext.Identifiers.Interfaces.IVisualization, _genVariables.InterfaceVar_IVisualization);

				if (bDialog)
				{
					_genVariables.InterfaceVar_IVisualizationDialog = uniqueVars.GetUniqueVarname("_itfVisualizationDialog");
					m_FbGenerator.Declaration.AddVariable(Operator.Var, _cgContext.Identifiers.Interfaces.IVisualizationDialog, _genVariables.InterfaceVar_IVisualizationDialog);
				}
			}

			if (CompilerVersions.GE_V35)
			{
				_genVariables.VisuFlagsInternal = uniqueVars.GetUniqueVarname("_uiVisuFlagsInternal");
				m_FbGenerator.Declaration.AddVariable(Operator.Var, "UDINT", _genVariables.VisuFlagsInternal);
			}
		}

		/// <summary>
		/// Builds the SetVisuFlagsInternal body. It reads _genVariables and the array-name helper
		/// from the generator, so it must run after AddInternalDecls and after the helper exists.
		/// </summary>
		private class SetVisuFlagsInternalHelper
		{
			public const string Param1 = "dwFlags";
			public const string Param1Type = "DWORD";

			public const string Param2 = "dwParam";
			public const string Param2Type = "DWORD";

			private const string BoolPointer = "pBool";
			private const string BoolPointerType = "POINTER TO BOOL";

			private STCodeGenerator _stGen;
			private MethodHelper _mh;

			public SetVisuFlagsInternalHelper(STCodeGenerator stgen, MethodHelper mh)
			{
				if (stgen == null)
				{
					throw new ArgumentNullException("stgen2");
				}
				if (mh == null)
				{
					throw new ArgumentNullException("mh");
				}
				_stGen = stgen;
				_mh = mh;
			}

			public string MethodCode
			{
				get
				{
					StringBuilder method = new StringBuilder(500);
					method.Append(RepaintHandling);
					method.Append(ForwardingToFramesCode);
					return method.ToString();
				}
			}

			/// <summary>
			/// When the flags input equals the full-repaint value and a background slot exists, the
			/// code loads the BOOL pointer from the client's additional data at that slot. If the
			/// pointer is non-null, it writes TRUE when the second parameter is 0 and FALSE
			/// otherwise.
			/// </summary>
			private string RepaintHandling
			{
				get
				{
					string method = string.Empty;

					AssureHasTemporaryBoolPointerVar();

					Debug.Assert(_stGen._genVariables.ClientDataVar != null && _stGen._genVariables.ClientDataVar.Length > 0);
					Debug.Assert(_stGen._genVariables.BackgroundClientIndexVar != null && _stGen._genVariables.BackgroundClientIndexVar.Length > 0);

					//if condition
					method = string.Format("IF {0} = {5} THEN\r\n" +
												"IF {1} <> -1 THEN\t\r\n" +
												"\t{2} := {3}^.AdditionalElementsData.pAdditionalData^[{1}];\r\n" +
												"\tIF {2} <> {6} THEN\r\n" +
												"\t\t{2}^ := SEL({4} = 0, TRUE, FALSE);\r\n" +
												"\tEND_IF\r\n" +
												"END_IF\r\n" +
												"END_IF\r\n",
												Param1,										//{0}
												_stGen._genVariables.BackgroundClientIndexVar,		//{1}
												BoolPointer,								//{2}
												_stGen._genVariables.ClientDataVar,					//{3}
												Param2,										//{4}
												_stGen._cgContext.Identifiers.Visu_Vf_SetFullRepaint,//{5}
												_stGen._cgContext.Identifiers.Null);			//{6}

					return method;
				}
			}

			/// <summary>
			/// Forwards both inputs to every frame element in the flat list, using the array path
			/// from V32_0_4 on.
			/// </summary>
			private string ForwardingToFramesCode
			{
				get
				{
					StringBuilder method = new StringBuilder(3 * _stGen._cgContext.AllElementsFlat.Count);

					foreach (FlatVisualElementEntry fvee in _stGen._cgContext.AllElementsFlat)
					{
						if (fvee.Element.IsFrame)
						{
							string stVarPath = fvee.Element.InstanceName;
							if (CompilerVersions.GE_V32_0_4)
							{	// Only for compilers >= 3.2.0.0
								stVarPath = _stGen._elementInstanceNameHelper.GetArrayInstanceName(stVarPath);
							}
							method.AppendFormat("{0}.{1}({2}, {3});\r\n",
								stVarPath, "SetVisuFlagsInternal", Param1, Param2);
						}
					}

					return method.ToString();
				}
			}


			// Limitation: For VISUs w/o variables we don't have a pointer variable if the CASE-branch is missing
			private void AssureHasTemporaryBoolPointerVar()
			{
				// Adds the temporary BOOL pointer only if the method does not already declare a
				// variable with that name and type, both compared case-insensitively, so a
				// pre-existing declaration is not duplicated.
				for (int i = 0; i < _mh.Declaration.GetVarCount(Operator.Var); i++)
				{
					VarInfo varInfo = _mh.Declaration.GetVar(Operator.Var, i);

					if (string.Compare(varInfo.type, BoolPointerType, StringComparison.OrdinalIgnoreCase) == 0 &&
						string.Compare(varInfo.name, BoolPointer, StringComparison.OrdinalIgnoreCase) == 0)
					{	// variable is already defined
						return;
					}
				}

				_mh.Declaration.AddVariable(Operator.Var, BoolPointerType, BoolPointer);
			}
		}

		/// <summary>
		/// Builds the ElementInfo body as one CASE on the requested info. It holds branches for the
		/// maximal sub-element count and for frame paths, and an ELSE branch for visibility and
		/// data-server registration. The constructor declares the three locals these branches use.
		/// </summary>
		private class ElementInfoHelper
		{

			#region construction
			public ElementInfoHelper(MethodHelper mh, STCodeGenerator stGen, string[] stsUpdateExpressions)
			{
				if (mh == null)
				{
					throw new ArgumentNullException("mh");
				}
				if (stGen == null)
				{
					throw new ArgumentNullException("stGen");
				}
				if (stsUpdateExpressions == null)
				{
					throw new ArgumentNullException("stsUpdateExpressions");
				}
				_mh = mh;

				_mh.Declaration.AddVariable(Operator.Var, "POINTER TO STRING(255)", PointerToString);

				_stsUpdateExpressions = stsUpdateExpressions;

				_mh.Declaration.AddVariable(Operator.Var, string.Format("STRING({0})", 255), DataServerItemNameStringVar);
				_mh.Declaration.AddVariable(Operator.Var, "BOOL", BoolVarTemp);

				_stGen = stGen;

				_elemInfoIdents = _stGen._cgContext.Identifiers.ElementInfoIdentifiers;
			}
			#endregion


			/// <summary>
			/// The pieces must be joined in this order: the CASE opening, the two labelled
			/// branches, the ELSE, the registration code and END_CASE.
			/// </summary>
			public string MethodCode
			{
				get
				{
					StringBuilder method = new StringBuilder(500 * _stGen._cgContext.AllElementsFlat.Count);
					method.Append(Prefix);
					method.Append(MaxSubElementCount);
					method.Append(SetFramePath);
					method.Append("ELSE\r\n");
					method.Append(UpdateVisibilityAndDataServerRegistration);
					method.Append(Suffix);

					return method.ToString();
				}
			}

			public const string Param = "pData";

			private const string PointerToString = "pst";
			private const string BoolVarTemp = "bVar";

			private const string Suffix = "\r\nEND_CASE\r\n";
			private const string DataServerItemNameStringVar = "tempString";

			/// <summary>
			/// The result is set to the unknown-service value before the CASE, so an info request
			/// no branch changes keeps that result.
			/// </summary>
			private string Prefix
			{
				get
				{
					return string.Format("\r\n{0} := {2};\r\nCASE {1}^.iRequestedInfo OF\r\n", _mh.Name, Param, _elemInfoIdents.ResultServiceUnknown);
				}
			}

			/// <summary>
			/// Stores the maximal element count of IElemArray in dwParam1 and reports success.
			/// </summary>
			private string MaxSubElementCount
			{
				get
				{
					return string.Format("\r\n\t{4}: \r\n\t\t{1}^.dwParam1 := {6}(ADR({2}), {3});\r\n\t\t{0} := {5};\r\n",
								_mh.Name,
								Param,
								"IElemArray",
								_stGen._cgContext.VisualElemList.Count,
								_elemInfoIdents.MaxSubElemCount,
								_elemInfoIdents.ResultOk,
								_stGen._cgContext.Identifiers.Visu_FctGetMaximalElementsInList);
				}
			}

			/// <summary>
			/// Runs only for recursive requests. The string pointer is taken from dwParam1, and for
			/// every frame a call passes the frame path, THIS^, the frame's instance name as a
			/// literal, the pointed-to string and dwParam2.
			/// </summary>
			private string SetFramePath
			{
				get
				{
					StringBuilder stmts = new StringBuilder(100 + 6 * _stGen._cgContext.AllElementsFlat.Count);

					stmts.AppendFormat("{0}:\r\n", _elemInfoIdents.SetFramePath);
					stmts.AppendFormat("IF {0}^.bRecursive THEN\r\n", Param);

					stmts.AppendFormat("{0} := {1}^.dwParam1;\r\n", PointerToString, Param);

					foreach (FlatVisualElementEntry fvee in _stGen._cgContext.AllElementsFlat)
					{
						IVisualElem elem = fvee.Element;
						if (elem.IsFrame)
						{
							string path = elem.InstanceName;
							if (CompilerVersions.GE_V32_0_4)
							{	// Only for compilers >= 3.2.0.0
								path = _stGen._elementInstanceNameHelper.GetArrayInstanceName(path);
							}
							stmts.AppendFormat("{4}({0}, THIS^, '{1}', {2}^, {3}^.dwParam2);\r\n",
								path,
								elem.InstanceName,
								PointerToString,
								Param,
								_stGen._cgContext.Identifiers.Visu_FctCallFrameSetPathElementInfo);
						}
					}

					stmts.AppendFormat("END_IF\r\n", new object[] { });

					return stmts.ToString();
				}
			}

			private string UpdateVisibilityAndDataServerRegistration
			{
				get
				{
					StringBuilder stmts = new StringBuilder(400);

					string stGVLprefix = string.Empty;
					if (CompilerVersions.GE_V32_1_1)
					{	// Starting with library version V3.3.1.0 the DataServer variables are located in a GVL.
						stGVLprefix = Common.GVL_DATASERVERINTERN + ".";
					}

					// For a configuration request, dwParam1 values 0, 1 and 2 select
					// BeginDataConfiguration(TRUE), BeginDataConfiguration(FALSE) and
					// EndDataConfiguration.
					stmts.Append("{implicit on}");
					stmts.AppendFormat("{{IF defined(variable:{1}g_DataServer) AND hasattribute(variable:{1}g_DataServer, '{0}')}}\r\n", "DataServerInstance", stGVLprefix);	// The VISU dataserver should be created in V3.2.0.0 or higher
					// DataServerConfiguration
					stmts.AppendFormat("{{IF defined(variable:{0})}}\r\n", _elemInfoIdents.DataServerConfiguration);
					stmts.AppendFormat("IF {0}^.iRequestedInfo = {1} THEN\r\n", Param, _elemInfoIdents.DataServerConfiguration);
					stmts.AppendFormat("IF {0}^.dwParam1 = 0 THEN\r\n", Param);
					stmts.AppendFormat("{0}g_DataServer.BeginDataConfiguration(TRUE);\r\n", stGVLprefix);
					stmts.AppendFormat("ELSIF {0}^.dwParam1 = 1 THEN\r\n", Param);
					stmts.AppendFormat("{0}g_DataServer.BeginDataConfiguration(FALSE);\r\n", stGVLprefix);
					stmts.AppendFormat("ELSIF {0}^.dwParam1 = 2 THEN\r\n", Param);
					stmts.AppendFormat("{0}g_DataServer.EndDataConfiguration();\r\n", stGVLprefix);
					stmts.Append("END_IF\r\n");
					stmts.Append("END_IF\r\n");
					stmts.Append("{END_IF}\r\n");

					if (CompilerVersions.GE_V34_3)
					{
						stmts.Append("{END_IF}\r\n");
					}

					// VisuVisibility
					stmts.AppendFormat("{{IF defined(variable:{0})}}\r\n", _elemInfoIdents.VisuVisibility);
					stmts.AppendFormat("IF {0}^.iRequestedInfo = {1} THEN\r\n", Param, _elemInfoIdents.VisuVisibility);
					if (CompilerVersions.GE_V34_3)
					{
						stmts.AppendFormat("{{IF defined(variable:{1}g_DataServer) AND hasattribute(variable:{1}g_DataServer, '{0}')}}\r\n", "DataServerInstance", stGVLprefix);	// The VISU dataserver should be created in V3.2.0.0 or higher
						// VariablesForVisibility
						stmts.AppendFormat("{{IF defined(variable:{0})}}\r\n", _elemInfoIdents.DataServerConfiguration);
					}

					// The activation flag is TRUE when dwParam1 is 1 or 3 and FALSE otherwise.
					// Every registration below passes it along.
					stmts.AppendFormat("{0} := SEL({1}^.dwParam1 = 1 OR {1}^.dwParam1 = 3, TRUE, FALSE);\r\n", BoolVarTemp, Param);

					// first collect registration-expressions without potential double registration
					VariableExpressionCollector vecollect = new VariableExpressionCollector(_stsUpdateExpressions);
					vecollect.Collect();

					stmts.EnsureCapacity(stmts.Capacity + vecollect.CollectedExpressions.Length * 200);

					foreach (string s in vecollect.CollectedExpressions)
					{
						// Example: the expression a.b + c is registered as a.b+c, since every
						// space is removed, not only those around an operator.
						string stExpression = s.Replace(" ", ""); //remove all whitespaces, if ACTION-symbol as parameter of FB call. in Version <3.2 the ACTION cast to DWORD took place and not the result of the FB!!! that's why there must be no whitespace behind or before the symbol

						bool bLibIsBlob = false;
						// Interface variables are registered through the frame manager's replaced
						// path, which uses dwParam2. Blob-valued ones are skipped from V32_2 on.
						// Other expressions use a direct literal from V32 on, or a temporary
						// string before that.
						if (Utilities.IsInterfaceVar(_stGen._cgContext.InterfaceInfo, stExpression, out bLibIsBlob))
						{
							//In versions < 3.2.0.0 it is needed to process parameters with blob values, from version 3.2.0.0 on it is not needed
							//as such values are not updated and so must also not be registered to the dataserver
							if (!bLibIsBlob || !CompilerVersions.GE_V32_2)
							{
								// V3.1.3.0 and higher
								stmts.AppendFormat("{0} := '{1}';\r\n{4}({3}g_DataServerFrameManager.GetReplacedPath(ADR({0}), pData^.dwParam2) , {2});\r\n", DataServerItemNameStringVar, stExpression, BoolVarTemp, stGVLprefix, _stGen._cgContext.Identifiers.Visu_FctActivateDataServerVar);
							}
						}
						else if (CompilerVersions.GE_V32)
						{	// starting with V3.2.0.0 PLC-code variables will be sent to the VISU server if the client requests it
							stmts.AppendFormat("{2}(ADR('{0}'), {1});\r\n", stExpression, BoolVarTemp, _stGen._cgContext.Identifiers.Visu_FctActivateDataServerVar);
						}
						else
						{	// V3.1.1.0 and direct PLC-expression item
							stmts.AppendFormat("{0} := '{1}';\r\n{3}(ADR({0}), {2});\r\n", DataServerItemNameStringVar, stExpression, BoolVarTemp, _stGen._cgContext.Identifiers.Visu_FctActivateDataServerVar);
						}
					}

					if (CompilerVersions.GE_V34_3)
					{
						stmts.Append("{END_IF}\r\n");
						stmts.Append("{END_IF}\r\n");
					}

					// After the registrations, the request is forwarded to all elements of
					// IElemArray. For GE_V34_3 this call lies outside the data-server checks, so
					// it runs whenever the visibility identifier exists.
					stmts.AppendFormat("{3}({0}, ADR({1}), {2});", Param, "IElemArray", _stGen._cgContext.VisualElemList.Count, _stGen._cgContext.Identifiers.Visu_FctForwardElementInfoCall);
					stmts.Append("END_IF\r\n");
					stmts.AppendFormat("{{ELSE}}\r\n{{warning '{0}' show_compile}}\r\n", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisuLibNotSupportingDataserver"));
					stmts.Append("{END_IF}");

					if (CompilerVersions.LT_V34_3)
					{
						stmts.Append("{END_IF}");
					}
					stmts.Append("{implicit off}");
					return stmts.ToString();
				}
			}

			private MethodHelper _mh;
			private STCodeGenerator _stGen;
			private string[] _stsUpdateExpressions;
			private ILibraryElementInfoIdentifiers _elemInfoIdents;
		}

		/// <summary>
		/// Produces code that runs only in a top-level instance, where the parent is 0. It derives
		/// maximal element counts when a library version identifier is missing, and initializes
		/// every frame's path with empty strings.
		/// </summary>
		private class AfterInitializeHelper
		{
			public AfterInitializeHelper(MethodHelper mhInit, STCodeGenerator stGen)
			{
				if (mhInit == null)
				{
					throw new ArgumentNullException("mhInit");
				}
				if (stGen == null)
				{
					throw new ArgumentNullException("stGen");
				}
				_mhInit = mhInit;
				_stGen = stGen;
			}

			public string MethodCode
			{
				get
				{
					StringBuilder method = new StringBuilder(300);
					method.AppendFormat("IF {0} = 0 THEN\r\n", _stGen._genVariables.ParentVisuVar);
					method.AppendLine(string.Format("\t{{IF NOT defined(variable:{0})}}", _stGen._cgContext.Identifiers.VersionIdentifiers.VisuElemBase_3_1_2_0));
					method.Append(DeriveElementCount);
					method.Append("\t{END_IF}");
					method.Append(SetFramePath);
					method.Append("\r\n;\r\nEND_IF");
					return method.ToString();
				}
			}

			private string DeriveElementCount
			{
				get
				{
					//call function VISU_FctDeriveMaximalElementCountInAllVisus
					return string.Format("{0}();", _stGen._cgContext.Identifiers.Visu_FctDeriveMaximalElementCountInAllVisus);
				}
			}

			/// <summary>
			/// Each frame's path is initialized with an empty path string and 0, using the frame's
			/// instance name as the literal name.
			/// </summary>
			private string SetFramePath
			{
				get
				{
					StringBuilder stmts = new StringBuilder(5 * _stGen._cgContext.AllElementsFlat.Count);

					foreach (FlatVisualElementEntry fvee in _stGen._cgContext.AllElementsFlat)
					{
						IVisualElem elem = fvee.Element;
						if (elem.IsFrame)
						{	// Call with empty parameter strings to initialize path
							string path = elem.InstanceName;
							if (CompilerVersions.GE_V32_0_4)
							{	// Only for compilers >= 3.2.0.0
								path = _stGen._elementInstanceNameHelper.GetArrayInstanceName(path);
							}
							stmts.AppendFormat("{2}({0}, THIS^, '{1}', '', 0);\r\n",
								path,
								elem.InstanceName,
								_stGen._cgContext.Identifiers.Visu_FctCallFrameSetPathElementInfo);
						}
					}

					return stmts.ToString();
				}
			}

			private MethodHelper _mhInit;
			private STCodeGenerator _stGen;
		}

		private class ErrorHandler
		{
			public ErrorHandler(STCodeGenerator codegen, StatementList stmts)
			{
				if (codegen == null)
				{
					throw new ArgumentNullException("codegen");
				}
				if (stmts == null)
				{
					throw new ArgumentNullException("stmts");
				}
				_codeGen = codegen;
				_stmts = stmts;
			}

			public void AddErrorMessage(string st)
			{
				_stmts.AddStatement(st);
			}

			public void AddErrorMessages(bool bBlobInitNeeded)
			{
				_stmts.InsertStatement(GetErrorMessages(bBlobInitNeeded), 0);
			}

			public void AddMissingVisualManagerError()
			{
				_stmts.AddStatement(GetMissingVisualManagerError());
			}

			public void AddGroupsNotYetSupportedError()
			{
				_stmts.AddStatement(GetGroupsNotYetSupportedError());
			}

			/// <summary>
			/// The visual manager check applies only to objects whose meta object has a non-empty
			/// parent GUID.
			/// </summary>
			public bool MissingVisualManagerErrorNeeded
			{
				get
				{	//which plausibility checks are necessary? (need access to 'cgContext of codegenerator?)...
					return _codeGen._cgContext.VisualObject.MetaObject.ParentObjectGuid != Guid.Empty;
				}
			}

			/// <summary>
			/// Produces a compile error when the VISU_USEWSTRING define disagrees with the option.
			/// With Unicode strings enabled, the error fires when the define is missing; otherwise
			/// it fires when the define is present.
			/// </summary>
			private string GetUnicodeError()
			{
				string stUnicodeError = string.Format("{{error'{0}' show_compile}}", SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InconsistentUnicodeSettings"));
				string stDefinedPrefix = VisualOptionsWatcher.Singleton.UseUnicodeStrings ? "NOT" : "";
				string stIfDefined = string.Format("{{IF {0} defined(VISU_USEWSTRING)}}", stDefinedPrefix);

				string stRrrorMsg = string.Format("{0}\r\n{1}\r\n{{END_IF}}", stIfDefined, stUnicodeError);

				return stRrrorMsg;
			}

			/// <summary>
			/// Always includes the Unicode and library version checks, followed by any errors from
			/// the complex-element initialization. From V32_1_1 it also adds the visual manager
			/// check and the interface variable checks.
			/// </summary>
			private string GetErrorMessages(bool bNeeds3200)
			{
				StringBuilder sb = new StringBuilder(1000);

				sb.AppendLine(GetUnicodeError());

				sb.AppendLine(GetLibraryVersionError(bNeeds3200));

				if (_codeGen._complexElemInit.HasErrors)
				{
					foreach (String stError in _codeGen._complexElemInit.ErrorMessages)
					{
						sb.AppendLine(stError);
					}
				}

				if (CompilerVersions.GE_V32_1_1)
				{
					if (MissingVisualManagerErrorNeeded) sb.AppendLine(GetMissingVisualManagerError());
					sb.AppendLine(GetInterfaceErrorsIfNeeded(_codeGen._cgContext.InterfaceInfo));
				}

				return sb.ToString();
			}

			private string GetInterfaceErrorsIfNeeded(VisualizationInterfaceInfo itfInfo)
			{
				StringBuilder sb = new StringBuilder();

				if (itfInfo != null && itfInfo.Variables != null)
				{
					VarInfo[] infos = itfInfo.Variables;
					foreach (VarInfo vInfo in infos)
					{
						if (vInfo.GetAttributeValue("ParameterStringOf") != null)
						{	// the attribute is set
							List<string> errors = new List<string>();

							// must be an input
							if (vInfo.vartype != Operator.Input)
							{
								errors.Add(string.Format(Strings.ParameterStringOfOnlyOnInputs_Error_Pattern,
									"ParameterStringOf"));
							}

							// must be a STRING/WSTRING
							if (!vInfo.type.Trim().ToUpperInvariant().StartsWith("STRING"))
							{	// without condition the code at communication goes wrong
								errors.Add(string.Format(Strings.ParameterStringOfOnlyOnStrings_Error_Pattern,
									"ParameterStringOf"));
							}

							// must not be empty
							string stAssocVar = vInfo.GetAttributeValue("ParameterStringOf");
							if (String.IsNullOrEmpty(stAssocVar))
							{	// no variable is specified - see WKCSVSFM-124
								errors.Add(string.Format(Strings.ParameterStringOfMissingSource_Error_Pattern,
									"ParameterStringOf"));
							}

							// the variable must be there
							if (errors.Count == 0)
							{
								Debug.Assert(!String.IsNullOrEmpty(stAssocVar));

								// check the variable to exist
								bool foundVisuVar = false;
								// Example: with variables s and v, s marked ParameterStringOf v
								// passes, since a different variable matches v ignoring case.
								// Naming s itself or an unknown name fails, because the variable
								// being checked is excluded from the search.
								for (int i = 0; i < infos.Length; i++)
								{
									VarInfo infoCheck = infos[i];

									if ((string.Compare(infoCheck.name, vInfo.name, StringComparison.OrdinalIgnoreCase) != 0) &&
										(string.Compare(infoCheck.name, stAssocVar, StringComparison.OrdinalIgnoreCase) == 0))
									{	// There is a variable with the expected name
										foundVisuVar = true;
										break;
									}
								}

								if (!foundVisuVar)
								{	// There is no visu variable with this name
									errors.Add(string.Format(Strings.ParameterStringOfMissingSourceVar_Error_Pattern, stAssocVar, "ParameterStringOf"));
								}
							}

							if (errors.Count > 0)
							{	// generate an error message
								sb.AppendLine(vInfo.sourceposition != null ? vInfo.sourceposition.PositionPragma : string.Empty);
								foreach (string error in errors)
								{
									sb.AppendLine(string.Format("{{error '{0}' show_compile}}", error));
								}
							}
						}
					}
				}

				return sb.ToString();
			}

			private string GetLibraryVersionError(bool bNeeds3200)
			{
				ILibraryVersionVariables varIdents = _codeGen._cgContext.Identifiers.VersionIdentifiers;
				Debug.Assert(varIdents != null);

				StringBuilder stLibVersionError = new StringBuilder(4000);

				string stLimit = string.Format(Strings.Error_LibVersionLessParam, "3.1.3.0");
				stLibVersionError.AppendLine(string.Format("{{IF NOT defined(variable:{1})}}\r\n\t{{error '{0}' show_compile}}\r\n{{END_IF}}", stLimit, varIdents.VisuElemBase_3_1_3_0));

				if (bNeeds3200)
				{
					stLimit = string.Format(Strings.Error_LibVersionLessParam, "3.2.0.0");
					stLibVersionError.AppendLine(string.Format("\r\n{{IF NOT defined(variable:{1})}}\r\n\t{{error '{0}' show_compile}}\r\n{{END_IF}}", stLimit, varIdents.VisuElemBase_3_2_0_0));
				}

				stLimit = string.Format(Strings.Error_LibVersionCompilerVersion_Pattern, "3.2.0.0");
				stLibVersionError.AppendLine(string.Format("{{IF COMPILERVERSION(GE, '3.2.0.0') AND NOT defined(variable:{1})}}\r\n\t{{error '{0}' show_compile}}\r\n{{END_IF}}", stLimit, varIdents.VisuElemBase_3_2_0_0));

				return stLibVersionError.ToString();
			}

			private string GetMissingVisualManagerError()
			{
				//throw error if no visumanager is declared
				string stError = string.Format("{{error'{0}' show_compile}}", Strings.VisualManagerMissing);
				string stIfCondition = string.Format("{{implicit on}}\r\n\t{{IF NOT defined(variable:{0})}}\r\n\t\t{1}\r\n\t{{END_IF}}\r\n{{implicit off}}\r\n", "g_LinMemManInit", stError);
				return stIfCondition;
			}

			private string GetGroupsNotYetSupportedError()
			{
				return Strings.GroupsNotYetSupportedByCompiler_Error;
			}

			STCodeGenerator _codeGen;
			StatementList _stmts;

			/// <summary>
			/// Adds a compile error when the library has no VisuFbGroup block.
			/// AddNestedElementInitializations emits this before any group assignment.
			/// </summary>
			internal void AddGroupsLibrayCheck()
			{
				string errMsg = string.Format("{{IF NOT defined(pou:VisuFbGroup)}}\r\n\t{{error '{0}' show_compile}}\r\n{{END_IF}}", Strings.GroupsNotYetSupportedByLibrary_Error);
				_stmts.AddStatement(errMsg);
			}
		}

		#endregion  // private

	#endregion // construction

	#region members

		/// <summary>
		/// Supplies element lists, identifiers, interface info and version choices to every step.
		/// The constructor rejects null.
		/// </summary>
		private CodeGenContext _cgContext;

		//generation values
		private FbHelper m_FbGenerator;
		/// <summary>
		/// Template for all element loops; Generate sets its start and stop values before any loop
		/// is built, and each loop uses a duplicate.
		/// </summary>
		private ForHelper m_TemplForHelper = new ForHelper();

		//flags for generation options and hints
		private GeneratedVisuFbVariables _genVariables = new GeneratedVisuFbVariables();
		/// <summary>
		/// Maps an element GUID and implementation name to the complex input instance name under
		/// GenInp.
		/// </summary>
		private ComplexInputInstanceList _complInputInsts;

		private ElementInstanceNameHelper_Textual _elementInstanceNameHelper;
		private ComplexElementInitialization_Textual _complexElemInit = new ComplexElementInitialization_Textual();

	#endregion
	}
}
