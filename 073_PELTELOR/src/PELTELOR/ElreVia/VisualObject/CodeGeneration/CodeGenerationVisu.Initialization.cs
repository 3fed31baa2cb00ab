/*
 * Fills in the generated Initialize and GetSurroundingRect methods of the visualization function
 * block (_visuFb) as language-model statements. GenerateInit appends blocks to Initialize in a
 * fixed order: error messages, client data, resetting bookkeeping variables, filling IElemArray
 * with the element instances, per-element assignments, nested child arrays and element numbers,
 * then one loop that calls Initialize on every element and the after-initialize code. The
 * generated code shares the INT variable LOOP_VAR and the array IElemArray, so every loop from
 * CreateRangeElementLoop needs LOOP_VAR declared in its host POU. The VisuBlobInitInitialization
 * object is filled while per-element code is generated and only read afterwards by
 * GenerateBlobInitAssignments, so that order must be kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using System.Linq;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	internal partial class CodeGenerationVisu
	{
		/// <summary>
		/// Appends one assignment to GetSurroundingRect: its result is the surrounding-rect
		/// function called with ADR(IElemArray) and the element count as a literal, so 5 top-level
		/// elements pass 5.
		/// </summary>
		private void GenerateGetSurroundingRect()
        {
            Method mSurroundingRect = _visuFb.GetMethod("GetSurroundingRect");
            Debug.Assert(mSurroundingRect != null, "method != null");
            IExpression intfVisuElemArrayIndexExpr = LMHelp.CreateVarExpr("IElemArray");
            IExpression visuElemIntfPointerExpr = LMBuilder.CreateOperatorExpression(null, Operator.AddressOf, intfVisuElemArrayIndexExpr);
            IExpression nLengthExpression = LMBuilder.CreateLiteralExpression(null, _context.VisualElemList.Count);
            IExpression callExpression = LMHelp.CreateFunctionCallExpression(_context.Identifiers.VisuFctCalculateSurroundingSimpleRectOfElemArray, new[] {visuElemIntfPointerExpr, nLengthExpression});
            IStatement assignStatement = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("GetSurroundingRect"), callExpression);
            mSurroundingRect.AssureImplementation(LMBuilder).AddStatement(assignStatement);
        }

		/// <summary>
		/// Every FOR loop built below assigns LOOP_VAR, so the POU hosting such a loop must call
		/// this first.
		/// </summary>
		private void DeclareLoopVar(GeneralPOU pou)
		{
			pou.DeclareVariable(VarInfo.Create(LOOP_VAR, "INT"));
		}

		/// <summary>
		/// Covers IElemArray from 0 to Count - 1 with step 1; for 5 elements the bounds are 0 and
		/// 4.
		/// </summary>
		private IForStatement CreateElementLoop(IStatement controlled)
		{
			Debug.Assert(controlled != null, "controlled != null");
			return CreateRangeElementLoop(controlled, LMBuilder.CreateLiteralExpression(null, 0), LMBuilder.CreateLiteralExpression(null, _context.VisualElemList.Count - 1), LMHelp.Value_1_Literal);
		}

        /// <summary>
        /// Bounds are inclusive, so (3, 4) runs the body for indices 3 and 4.
        /// </summary>
        private IForStatement CreateRangeElementLoop(IStatement controlled, int startIndex, int uptoIndex)
        {
			Debug.Assert(controlled != null, "controlled != null");
			return CreateRangeElementLoop(controlled, startIndex, uptoIndex, 1);
        }

	    private IForStatement CreateRangeElementLoop(IStatement controlled, int startIndex, int uptoIndex, int by)
	    {
			Debug.Assert(controlled != null, "controlled != null");
			return CreateRangeElementLoop(controlled, LMBuilder.CreateLiteralExpression(null, startIndex), LMBuilder.CreateLiteralExpression(null, uptoIndex), LMBuilder.CreateLiteralExpression(null, by));
	    }

        /// <summary>
        /// Builds FOR LOOP_VAR := startIndex TO uptoIndex BY by DO controlled; the other overloads
        /// only turn ints into literals before reaching this one.
        /// </summary>
        private IForStatement CreateRangeElementLoop(IStatement controlled, IExpression startIndex, IExpression uptoIndex, IExpression by)
        {
			Debug.Assert(controlled != null, "controlled != null");
			Debug.Assert(startIndex != null, "startIndex != null");
			Debug.Assert(uptoIndex != null, "uptoIndex != null");

            // Verwendete Controller: LOOP_VAR
            IAssignmentExpression assign = LMBuilder.CreateAssignmentExpression(null, LMHelp.CreateVarExpr(LOOP_VAR), startIndex);

			return LMBuilder.CreateForStatement(null, assign, uptoIndex, by, controlled);
        }

        /// <summary>
        /// IElemArray[LOOP_VAR]; only meaningful as part of a body passed to one of the loop
        /// builders.
        /// </summary>
        private IExpression CreateElementAccessInLoop()
        {
			return LMHelp.CreateVariableArrayAccess("IElemArray", LOOP_VAR);
        }

        // shortform of Duplicate
		private T DUP<T>(T arg) where T : IExprement
        {
            // Used wherever one expression object would otherwise be inserted into the generated
            // tree more than once.
            return LMHelp.Duplicate(arg);
        }

		/// <summary>
		/// Generiert InitMethod {} im VisuFb.
		/// </summary>
        private void GenerateInit(FindDynamicInstancesVisitor dynamicInstances, List<string> usedVariables, FramesMaximalElementCounterHelp framesCounter)
		{
			Debug.Assert(dynamicInstances != null, "dynamicInstances != null");
			Debug.Assert(usedVariables != null, "usedVariables != null");
			Debug.Assert(framesCounter != null, "framesCounter != null");

            // Duplicate instance names are gathered here, and their messages are the first
            // statement added to Initialize.
            ErrorHelper errorInfo = new ErrorHelper(this);
            errorInfo.CheckForDuplicateInstanceNames();

            Method initMethod = _visuFb.GetMethod("Initialize");
            Debug.Assert(initMethod != null, "initMethod != null");
			ISequenceStatement2 seqOfInitialize = initMethod.AssureImplementation(LMBuilder);

            seqOfInitialize.AddStatement(errorInfo.GetErrorMessages());
			seqOfInitialize.AddStatement(GenerateAllocateClientDataCode());

            seqOfInitialize.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr(_variables.InitializationVar), LMBuilder.CreateLiteralExpression(null, false)));
			// Takes the name of the first variable declared in Initialize, so this depends on the
			// declaration order of that method.
			seqOfInitialize.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr(_variables.ParentVisuVar), LMHelp.CreateVarExpr(initMethod.Variables.First().name)));
			seqOfInitialize.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr(_variables.LastFoundVersionVar), LMHelp.CreateFunctionCallExpression("GetInitializeVersion")));

			// Only elements implementing IVisualElem6 add an ID, so the ID list can be shorter
			// than the element list.
			VisuBlobElemIdInitialization elemIdsInit = new VisuBlobElemIdInitialization(LMHelp, "ElemIdArray");

            for (int i = 0; i < _context.VisualElemList.Count; i++)
            {
                IVisualElem ve = _context.VisualElemList[i];
                
                // IElemArray[i] gets the instance of the i-th element; the later LOOP_VAR loops
                // rely on this position matching the element's index.
                seqOfInitialize.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateLiteralArrayAccess("IElemArray", i), _instanceNameHelp.GetArrayInstanceNameExpr(ve.InstanceName)));
                
                if (ve is IVisualElem6)
                    elemIdsInit.AddElemId(((IVisualElem6)ve).Id);

                // Any additional-check messages for this element are added inline right after its
                // array assignment.
                this.CompileWarningsForVisuElements(ve, seqOfInitialize, _context.VisualObject);
            }

            var mui = (MultipleUsageInstances)dynamicInstances.UsedDynamicInstances.MultipleUsages;
            seqOfInitialize.AddStatement(mui.GetAssignments());

			// Starts empty; GenerateElementInitializationCode records blob data into it, and
			// GenerateBlobInitAssignments reads it afterwards.
			VisuBlobInitInitialization blobinitCode = new VisuBlobInitInitialization(_context);
			
			seqOfInitialize.AddStatement(GenerateElementInitializationCode(initMethod, dynamicInstances, usedVariables, framesCounter, blobinitCode));

			seqOfInitialize.AddStatement(GenerateInputFbInitializationCode());

			seqOfInitialize.AddStatement(GenerateComplexElementInitializationCode(dynamicInstances.UsedDynamicInstances));

			seqOfInitialize.AddStatement(GenerateNestedElementInitializations(dynamicInstances.UsedDynamicInstances.NestedElements));
			
			seqOfInitialize.AddStatement(GenerateAssignElementNumbersCode());

			// invariantStmt starts as an empty statement; when there are no nested elements and
			// blob data exists, GenerateBlobInitAssignments replaces it through ref with the
			// per-index blob assignment, so it runs in the same loop as the Initialize call.
			IStatement initCall = LMHelp.CreateMethodCallStatement(CreateElementAccessInLoop(), "Initialize", LMHelp.ThisDeref);
			IStatement invariantStmt = LMBuilder.CreateEmptyStatement(null);
			seqOfInitialize.AddStatement(GenerateBlobInitAssignments(initMethod, blobinitCode, elemIdsInit, dynamicInstances.UsedDynamicInstances.NestedElements, ref invariantStmt));

            // Zuweisung in einer einzigen Schleife machen
			DeclareLoopVar(initMethod);
			// The loop body is built only after invariantStmt has been set above; the loop runs
			// Initialize for indices 0 to Count - 1 of IElemArray.
			seqOfInitialize.AddStatement(CreateElementLoop(LMHelp.CreateSequenceStatement(initCall, invariantStmt)));

            #region FrameCounting
            // The frame counter was filled by AddElement during element initialization, and its
            // variable and code are only added when Necessary() reports so.
            if (framesCounter.Necessary())
            {
                _visuFb.DeclareVariable(framesCounter.GetDeclaration());
                seqOfInitialize.AddStatement(framesCounter.GetInitializationCode(_context.Identifiers, _instanceNameHelp));
            }
            #endregion

			AfterInitializeHelper afterInitialize = new AfterInitializeHelper(this);
			seqOfInitialize.AddStatement(afterInitialize.MethodCode);
		}

		/// <summary>
		/// Runs the additional checks listed on the installed element type as attributes
		/// additionalcheck1, additionalcheck2 and so on. Counting stops at the first missing
		/// number, so with 1 and 3 only check 1 runs.
		/// </summary>
		private void CompileWarningsForVisuElements(IVisualElem elem, ISequenceStatement2 code, VisualObject visObj)
		{
            IVisualElementIdentification5 veIdentification = Common.VisualElementRepository.FindInstalledElement(elem.TypeName) as IVisualElementIdentification5;

			if (veIdentification != null && veIdentification.HasAttribute("additionalcheck1"))
			{
				for (int i = 1; ; i++)
				{
					string attribName = "additionalcheck" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
					
					if (!veIdentification.HasAttribute(attribName))
						return;

					string val = veIdentification.GetAttributeValue(attribName);

					// The first field must be a GUID of a component; values with fewer than three
					// fields are skipped, and the whole unsplit value is handed to the check's
					// Initialize.
					string[] arr = val.Split(';');

					if (arr.Length >= 3)
					{
						IVisualElemAdditionalCheck additionalCheck = null;

						bool success = true;
						// A malformed GUID or a failing creation shows a message box and skips
						// this check; the loop then carries on with the next attribute.
						try
						{
                            additionalCheck = ComponentManager.Singleton.CreateInstance(new Guid(arr[0])) as IVisualElemAdditionalCheck;
						}
						catch (Exception)
						{
							success = false;
							MessageBox.Show(Strings.VisuElem_WrongGuidInAttribute, Strings.VisuElem_Info,
									MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}

						// A component that does not implement IVisualElemAdditionalCheck gives
						// null from the as cast and is skipped without notice.
						if (success && additionalCheck != null)
						{
							additionalCheck.Initialize(val, elem, visObj);
							IMessage message = additionalCheck.Check();

							if (message != null)
							{
                                // The message is built on an empty statement at the message's
                                // source position; adding that statement to Initialize carries the
                                // message into compilation without adding executable code.
                                IStatement emptyStatement = LMBuilder.CreateEmptyStatement(null);
								IExprementPosition pos = LMBuilder.CreateExprementPosition(message.Position);
								LMBuilder.CreateCompilerMessage(pos, emptyStatement, message.Text, message.Severity, ShowAttribute.Implicit);

								code.AddStatement(emptyStatement);
							}
						}
					}
				}
			}
        }

        /// <summary>
        /// Erzeugt für jedes Element den Initialize-Aufruf
        /// </summary>
		private IStatement GenerateElementInitializationCode(Method initMethod, FindDynamicInstancesVisitor dynamicInstances, List<string> usedVariables, FramesMaximalElementCounterHelp framesCounter, VisuBlobInitInitialization blobinit)
        {
            var blockOfCode = LMHelp.CreateSequenceStatement();

			// elemI is the zero-based position in the flat element list, set as
			// CurrentElementNumber so blob data recorded by the visitor is tied to that element.
			int elemI = -1;
			foreach (var elemData in _context.AllElementsFlat)
			{
				elemI++;

				var elementInstanceNameAccess = _instanceNameHelp.GetArrayInstanceNameExpr(elemData.Element.InstanceName);
				var ts = _context.DescriptionTrees.GetTypeNodeTree(elemData.Element.Identification);

				blobinit.CurrentElementNumber = elemI;
				
				// Marks the compile position as belonging to Initialize so messages from these
				// assignments map back to the element.
				VisualSourcePosition buildPosition = VisualSourcePosition.GetCompilePositionForElement(elemData.ElementIndexOrID);
                buildPosition.VisuInitMethod = true;
                
                var assignGenerator = new VarAssignGeneratorVisitor(
					elementInstanceNameAccess,
                    dynamicInstances.UsedDynamicInstances,
					true,
                    _visuFb,
                    _varNamesHelper,
                    needsCenter: Utilities.NeedsCenter(ts),
					blobInit: blobinit,
					context: _context,
					optBasePos: buildPosition,
					tnt: ts,
					variables: _variables,
					instanceNameHelp: _instanceNameHelp);

				// The visitor walks the element's type node tree; afterwards its init values,
				// lazy-instance flag and assignments are collected.
				ts.Accept(assignGenerator);
				usedVariables.AddRange(assignGenerator.AssignmentValuesInit);

				if (assignGenerator.UsingInstanceLazies)
					initMethod.AddAttribute(CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES);

				blockOfCode.AddStatement(assignGenerator.GetAssignments());

                blockOfCode.AddStatement(GenerateAdditionalInitCode(dynamicInstances, elemData.Element, _instanceNameHelp.GetArrayInstanceName(elemData.Element.InstanceName), ts));

                // Every flat element is offered to the frame counter, whether or not it turns out
                // to be needed.
                framesCounter.AddElement(elemData.Element);
			}

            return blockOfCode;
        }

		/// <summary>
		/// Benutzt LOOP_VAR + IElemArray
		/// </summary>
		private IStatement GenerateBlobInitAssignments(Method initMethod, VisuBlobInitInitialization blobinit, VisuBlobElemIdInitialization blobinitElemIds, IEnumerable<NestedElementChildInfo> nestedElemInfo, ref IStatement optCodeForLoop)
		{
			Debug.Assert(initMethod != null, "initMethod != null");
			Debug.Assert(blobinit != null, "blobinit != null");
			Debug.Assert(blobinitElemIds != null, "blobinitElemIds != null");
			Debug.Assert(nestedElemInfo != null, "nestedElemInfo != null");

			// Blob and element-ID variables, including each nested element's ID array, are
			// declared on _visuFb even when blob data is empty.
			_visuFb.DeclareVariables(blobinit.GetVariableDeclaration());
			_visuFb.DeclareVariable(blobinitElemIds.GetVariableDeclaration());

			foreach (var nestedElem in nestedElemInfo)
				if (nestedElem.BlobInitElemIds != null)
					_visuFb.DeclareVariable(((VisuBlobElemIdInitialization)nestedElem.BlobInitElemIds).GetVariableDeclaration());

			var blockOfCode = LMHelp.CreateSequenceStatement();

			// Must match the name used in GenerateBlobInitCodeRecursive, which builds the same
			// variable reference from a literal.
			string resultStructVar = "_visu_elementinfo_locvar";

			// With no blob data, an empty sequence is returned and optCodeForLoop keeps the
			// caller's empty statement.
			if (blobinit.Empty)
            {
				// Kein StructRead-Code notwendig
            }
            else
			{
				initMethod.DeclareVariable(VarInfo.Create(resultStructVar, _context.Identifiers.Visu_StructElementInfo));

				if (Fun.IsEmpty(nestedElemInfo))
				{
					// With no nested elements, the blob assignment for IElemArray[LOOP_VAR] is
					// handed back through optCodeForLoop to run inside the caller's single loop,
					// and the statement produced through out is added before it.
					optCodeForLoop = blobinit.GenerateAssignment(LMHelp.CreateVarExpr("IElemArray"), LMHelp.CreateVarExpr(LOOP_VAR), LMHelp.CreateVarExpr(resultStructVar), 0, out var assignStatement);
					blockOfCode.AddStatement(assignStatement);
				}
				else
				{
					// Nested elements must also initialize their sub elements
					var dictNestedElems = new Dictionary<Guid, NestedElementChildInfo>();
					// Keyed by the nested element's identification; Dictionary.Add throws if two
					// entries share one.
					foreach (var nestedElem in nestedElemInfo)
						dictNestedElems.Add(nestedElem.NestedElement.Identification, nestedElem);

                    IVisualElem[] arr = Utilities.VisualElemList2Array(_context.VisualElemList);
					// With nested elements, separate loops are generated here instead, and
					// optCodeForLoop stays empty.
					blockOfCode.AddStatement(GenerateBlobInitCodeRecursive(0, arr, LMHelp.CreateVarExpr("IElemArray"), blobinit, dictNestedElems, true, out _, out var invariantStatement));
					Debug.Assert(invariantStatement != null, "invariantStmt != null");
					// The invariant statement is inserted at position 0 so it precedes every
					// generated loop.
					blockOfCode.InsertStatement(0, invariantStatement);
				}
            }

            return blockOfCode;
		}

		/// <summary>
		/// Erzeugt nicht-rekursiven Code. Optimierte Blob-Code-Erzeugung (Aufruf eines Blob-Code-Büschels)
		/// </summary>
		private IStatement GenerateBlobInitCodeRecursive(int loopStartIndex, IVisualElem[] elements, IExpression itfArray, VisuBlobInitInitialization blobinit, Dictionary<Guid, NestedElementChildInfo> dictNestedElems, bool topLevel, out int numInitialized, out IStatement invariantStmt)
		{
			Debug.Assert(elements != null, "elements != null");
			Debug.Assert(blobinit != null, "blobinit != null");
			Debug.Assert(dictNestedElems != null, "dictNestedElems != null");

			int curLoopIndex = loopStartIndex;
			IVisualElem5 nestedElem = null;
			IVisualElem[] currentChildElements = null;
			
			int i = 0;
			bool lastChildInitialized = false;

			numInitialized = 0;
			int numChildrenInitialized = 0;

			invariantStmt = LMBuilder.CreateEmptyStatement(null);
			
			var varLoopIndex = LMHelp.CreateVarExpr(LOOP_VAR);
			var varElemInfoLocVar = LMHelp.CreateVarExpr("_visu_elementinfo_locvar");

			ISequenceStatement2 blockOfCode = LMHelp.CreateSequenceStatement();

			while (i < elements.Length)
			{
				// The offset counts child slots already used in LOOP_VAR's range, plus
				// loopStartIndex below the top level.
				int indexInCurInterfaceArray = topLevel ? numChildrenInitialized : loopStartIndex + numChildrenInitialized;
				// The statement is built before it is known whether any loop will use it;
				// invariantStmt ends up as the one from the last call at this level.
				IStatement statement = blobinit.GenerateAssignment(DUP(itfArray), DUP(varLoopIndex), DUP(varElemInfoLocVar), indexInCurInterfaceArray, out invariantStmt);

				nestedElem = null;
				currentChildElements = null;

				int numElemsSkipped = 0;
				for (; i < elements.Length; i++)
				{
					// A nested element ends the current run unless its children were just handled;
					// in that case it is counted into the run and its child list is cleared.
					if (Utilities.IsNestedElement(elements[i], out nestedElem, out currentChildElements))
					{
						if (!lastChildInitialized)
							break;
					}

					numElemsSkipped++;
					if (lastChildInitialized)
						currentChildElements = null;
					lastChildInitialized = false;
				}

				numInitialized += numElemsSkipped;

				// A leading nested element gives a run of zero, so no loop is added before its
				// children are generated.
				if (numElemsSkipped > 0)
				{
					IForStatement forStatement = CreateRangeElementLoop(statement, curLoopIndex, curLoopIndex + numElemsSkipped - 1);
					blockOfCode.AddStatement(forStatement);

					curLoopIndex += numElemsSkipped;
				}

				if (currentChildElements != null)
				{
					Debug.Assert(nestedElem != null, "nestedElem != null");
					NestedElementChildInfo childrenInfo = dictNestedElems[nestedElem.Identification];
					Debug.Assert(childrenInfo != null, "childrenInfo != null");

					// Children continue LOOP_VAR right after the current run, and their count
					// moves both the range and the offset forward.
					blockOfCode.AddStatement(GenerateBlobInitCodeRecursive(curLoopIndex, currentChildElements, LMHelp.CreateVarExpr(childrenInfo.InterfaceArrayName), blobinit, dictNestedElems, false, out var numChildren, out var innerInvariantStmt));

					numChildrenInitialized += numChildren;
					numInitialized += numChildren;
					curLoopIndex += numChildren;

					lastChildInitialized = true;
				}
			}

			return blockOfCode;
		}

        /// <summary>
        /// Berechne ElementNumbers aller VisuElemente
        /// </summary>
		private IStatement GenerateAssignElementNumbersCode()
        {
            // Passes ADR(IElemArray), the element count and a literal 0 to the element-number
            // function.
            var arrOfIElements = LMBuilder.CreateOperatorExpression(null, Operator.AddressOf, LMHelp.CreateVarExpr("IElemArray"));
            var length = LMBuilder.CreateLiteralExpression(null, _context.VisualElemList.Count);
            var loopStart = LMBuilder.CreateLiteralExpression(null, 0);

            return LMHelp.CreateFunctionCallStatement(_context.Identifiers.Visu_FctAssignElemNumbers, new IExpression[] { arrOfIElements, length, loopStart });
        }

		/// <summary>
		/// Initialisiert die Kind-Arrays der verschachtelten Elemente
		/// </summary>
		private IStatement GenerateNestedElementInitializations(IEnumerable<NestedElementChildInfo> nestedElementChildInfo)
		{
			Debug.Assert(nestedElementChildInfo != null, "nestedElementChildInfo != null");
			
			var blockOfCode = LMHelp.CreateSequenceStatement();
			bool bPragmaImplicitOn = true;
			
			foreach (var nestedData in nestedElementChildInfo)
			{
				if (bPragmaImplicitOn)
				{
					blockOfCode.AddStatement(LMBuilder.CreatePragmaStatement2(null, "implicit on"));
					bPragmaImplicitOn = false;
				}

				int i = 0;
				// Fills the nested element's interface array from index 0 in the order of
				// ChildInstanceNames.
				foreach (var obj in nestedData.ChildInstanceNames)
				{
					var id = _instanceNameHelp.GetArrayInstanceNameExpr(obj);
					var ind = LMHelp.CreateLiteralArrayAccess(nestedData.InterfaceArrayName, i);
					blockOfCode.AddStatement(LMBuilder.CreateAssignmentStatement(null, ind, id));

					i++;
				}

				var nestedVar = _instanceNameHelp.GetArrayInstanceNameExpr(nestedData.NestedElement.InstanceName); 
				
				// Points the nested element's child structure at its interface array and ID array
				// and sets iCount; for three children iCount is 3.
				var element = LMBuilder.CreateCompoAccessExpression(null, nestedVar, LMHelp.CreateVarExpr(nestedData.ChildrenStructureVarName));
				var pReferences = LMBuilder.CreateCompoAccessExpression(null, element, LMHelp.CreateVarExpr("pReferences"));
				blockOfCode.AddStatement(LMHelp.CreateAddressAssignStatment(pReferences, LMHelp.CreateVarExpr(nestedData.InterfaceArrayName), false));

				// element is already part of the pReferences access, so each further use needs a
				// duplicate.
				var elemIds = LMBuilder.CreateCompoAccessExpression(null, DUP(element), LMHelp.CreateVarExpr("pElemIds"));
				blockOfCode.AddStatement(LMHelp.CreateAddressAssignStatment(elemIds, LMHelp.CreateVarExpr(nestedData.ChildrenElemIdsVarName), false));

				var iCount = LMBuilder.CreateCompoAccessExpression(null, DUP(element), LMHelp.CreateVarExpr("iCount"));
				blockOfCode.AddStatement(LMBuilder.CreateAssignmentStatement(null, iCount, LMBuilder.CreateLiteralExpression(null, nestedData.ChildInstanceNames.Count)));
			}

			if (!bPragmaImplicitOn)
				blockOfCode.AddStatement(LMBuilder.CreatePragmaStatement2(null, "implicit off"));

			return blockOfCode;
		}

    }
}
