/*
 * Builds the language-model code for a visualization function block's GetUpdateRects and Paint
 * methods by appending statements to each method's implementation in order. GetUpdateRects walks
 * the element list: runs of single-entry elements become range loops that call each element and
 * raise an index input by one, while any other element gets a direct call and raises the index by
 * its nested element count. Paint emits background painting and then a loop that calls each
 * element's Paint with the method's own inputs. Depending on flags, that call is wrapped in access
 * checks and deactivated-look handling. Optional measurement start and end calls can bracket whole
 * method bodies and single element calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	internal partial class CodeGenerationVisu
	{
		#region Visu Functions

		#region Generate Get Update Rects

		/// <summary>
		/// Element calls are appended in list order, and the running index is kept in step, so each
		/// element sees the index at its own position; framesCounter supplies the counts for frame
		/// elements.
		/// </summary>
		private void GenerateGetUpdateRects(FramesMaximalElementCounterHelp framesCounter)
		{
			var updateRectsMethod = _visuFb.GetMethod("GetUpdateRects");
			Debug.Assert(updateRectsMethod != null, "updateRectsMethod != null");

			// Every statement below is appended to this sequence, so the order of AddStatement
			// calls is the order of the generated code.
			var updateRectsCode = updateRectsMethod.AssureImplementation(LMBuilder);

		    if (Common.GenerateVisuMeasurementCode)
		    {
                // Method-level measurement uses ident 30 here, and the matching end call at the
                // bottom uses the same ident.
                AddMethodMeasurementCall(updateRectsCode, "VisuPerformanceMeasurementStart", 30);
            }

            // The first declared input of GetUpdateRects serves as the running index that is
            // passed to and advanced after each element call.
            var indexVar = GetNthInputArgument(updateRectsMethod, 0);
			Debug.Assert(indexVar != null, "indexVar != null");

			DeclareLoopVar(updateRectsMethod);

			// Example with kinds [S, S, N, S], S being single-entry: the first pass scans indices
			// 0 and 1, emits a range loop for 0..1, then calls N at 2 directly and sets i to 3;
			// the second pass loops over 3..3, reaches i = 4 and breaks. An empty list produces no
			// element code at all.
			int i = 0;
			do
			{
				int seqStart = i;
				// The loop has no body: it only moves i past the run of single-entry elements that
				// starts at seqStart.
				for (; i < _context.VisualElemList.Count && Utilities.IsSingleEntryElement(_context.VisualElemList[i]); i++)
				{ }
				// A range loop is emitted only when the run holds at least one element.
				if (i > seqStart)
				{
					var elemAccess = CreateElementAccessInLoop();
					var call = LMHelp.CreateMethodCallStatement(elemAccess, "GetUpdateRects", this.DUP(indexVar));
			        if (Common.GenerateVisuElementMeasurementCode)
			        {
			            ReplaceElementCallByMeasuredCall(elemAccess, 30, ref call);
			        }
					// Inside the loop body the index becomes index + 1 after each single-entry
					// element's call.
					var indexPlus1 = LMBuilder.CreateOperatorExpression(null, Operator.Add, this.DUP(indexVar), LMHelp.Value_1_Literal);
					var incrementIndex = LMBuilder.CreateAssignmentStatement(null, this.DUP(indexVar), indexPlus1);
					// seqStart and i - 1 are the first and last list positions of the run just
					// scanned.
					updateRectsCode.AddStatement(CreateRangeElementLoop(LMHelp.CreateSequenceStatement(call, incrementIndex), seqStart, i - 1));
				}
				// This is the only exit from inside the loop once the scan has used up the list.
				if (i >= _context.VisualElemList.Count)
					break;
				IVisualElem visuElem = _context.VisualElemList[i];
				// The element at i stopped the scan, so it is handled by a direct call on its own.
				if (!Utilities.IsSingleEntryElement(visuElem))
				{
					// The element is addressed through IElemArray with its fixed list position as
					// a literal, not through the loop variable.
					IExpression neAccess = LMBuilder.CreateIndexAccessExpression(null, LMHelp.CreateVarExpr("IElemArray"), LMBuilder.CreateLiteralExpression(null, (long)i));
					IStatement neCall = LMHelp.CreateMethodCallStatement(neAccess, "GetUpdateRects", this.DUP(indexVar));
					if (Common.GenerateVisuElementMeasurementCode)
					{
						ReplaceElementCallByMeasuredCall(neAccess, 30, ref neCall);
					}
					updateRectsCode.AddStatement(neCall);
					// The index advances by the whole count of entries the element covers, which
					// may be an expression and not a constant.
					var nestedCount = GetNestedElementCount(visuElem, framesCounter);
					var newIndexValue = LMBuilder.CreateOperatorExpression(null, Operator.Add, this.DUP(indexVar), nestedCount);
					updateRectsCode.AddStatement(LMBuilder.CreateAssignmentStatement(null, this.DUP(indexVar), newIndexValue));
					// Moving i past this element lets the next pass start scanning at the
					// following one.
					i++;
				}
			} while (i < _context.VisualElemList.Count);

            if (Common.GenerateVisuMeasurementCode)
            {
                AddMethodMeasurementCall(updateRectsCode, "VisuPerformanceMeasurementEnd", 30);
            }
        }

		/// <summary>
		/// Frames take their count from framesCounter. An IVisualElem5 with nested elements counts
		/// itself, plus one per single-entry child, plus the recursive count of each other child.
		/// Anything else counts as 1. Example: children [S, S, F] with F a frame gives the
		/// expression max(F) + 3.
		/// </summary>
		private IExpression GetNestedElementCount(IVisualElem elem, FramesMaximalElementCounterHelp framesCounter)
        {
            Debug.Assert(elem != null, "elem != null");
            Debug.Assert(framesCounter != null, "framesCounter != null");

            if (elem.IsFrame)
            {
                return framesCounter.GetMaxElementCount(elem);
            }
            else
            {
                var nestedElem = elem as IVisualElem5;
                var elems = nestedElem?.NestedElements;
                if (elems != null)
                {
                    // The count starts at 1 for the element itself.
                    int seeingCount = 1;
                    var elemCounts = new List<IExpression>();
                    foreach (var childElem in elems)
                    {
                        if (Utilities.IsSingleEntryElement(childElem))
                        {
                            ++seeingCount;
                            continue;
                        }
                        else
                        {
                            elemCounts.Add(GetNestedElementCount(childElem, framesCounter));
                        }
                    }
                    // The literal for the element and its single-entry children goes last in the
                    // sum.
                    elemCounts.Add(LMBuilder.CreateLiteralExpression(null, (long)seeingCount));
                    // When no child needs a recursive count, only the literal is returned; an
                    // empty child list therefore yields 1.
                    if (elemCounts.Count == 1)
                    {
                        return elemCounts[0];
                    }
                    else
                    {
                        return LMBuilder.CreateOperatorExpression(null, Operator.Add, elemCounts);
                    }
                }                
                else
                {
                    return LMHelp.Value_1_Literal;
                }
            }
        }

		#endregion

		#region Generate Paint

		/// <summary>
		/// Statement order in Paint is: measurement start 10, background, measurement end 10,
		/// measurement start 11, element loop, measurement end 11. Ident 10 thus brackets the
		/// background and ident 11 the element loop.
		/// </summary>
		private void GeneratePaint(bool bGenerateCodeForUserManagementAccess)
		{
			var paintMethod = _visuFb.GetMethod("Paint");
			Debug.Assert(paintMethod != null, "paintMethod != null");

			var paintCode = paintMethod.AssureImplementation(LMBuilder);
            if (Common.GenerateVisuMeasurementCode)
            {
                AddMethodMeasurementCall(paintCode, "VisuPerformanceMeasurementStart", 10);
            }

            paintCode.AddStatement(GeneratePaintBackgroundCode(paintMethod));
			DeclareLoopVar(paintMethod);

            var elemAccess = CreateElementAccessInLoop();
			// Each element's Paint receives all of this Paint method's input variables, in
			// declaration order.
			var elemPaintCall = LMHelp.CreateMethodCallStatement(elemAccess, "Paint", MethodInputArguments(paintMethod));
            if (Common.GenerateVisuElementMeasurementCode)
            {
                ReplaceElementCallByMeasuredCall(elemAccess, 10, ref elemPaintCall);
            }
            if (bGenerateCodeForUserManagementAccess)
		    {
                // With GE_V35_4, the user-management check moves into
                // PaintStatementWithDeactiveLook; otherwise only a visibility check is added.
                if (CompilerVersions.GE_V35_4)
                {
                    elemPaintCall = PaintStatementWithDeactiveLook(elemPaintCall, elemAccess, true);
                }
                else
                {
                    // Older form: the element is painted only if HasVisibilityAccess(-1, loop
                    // variable) is true.
                    var elemHasVisibilityAccessExpr = LMHelp.CreateFunctionCallExpression("HasVisibilityAccess", LMBuilder.CreateLiteralExpression(null, -1L), LMHelp.CreateVarExpr(LOOP_VAR));
                    var paintEmptyStatement = LMHelp.CreateSequenceStatement();
                    var paintStatement = LMHelp.CreateSequenceStatement();
                    paintStatement.AddStatement(elemPaintCall);
                    paintEmptyStatement.AddStatement(LMBuilder.CreateIfStatement(null, elemHasVisibilityAccessExpr, paintStatement));
                    elemPaintCall = paintEmptyStatement;
                }
            }
		    else
		    {
		        if (CompilerVersions.GE_V35_4)
		        {
                    elemPaintCall = PaintStatementWithDeactiveLook(elemPaintCall, elemAccess, false);
                }
		    }

            if (Common.GenerateVisuMeasurementCode)
            {
                AddMethodMeasurementCall(paintCode, "VisuPerformanceMeasurementEnd", 10);
            }

            if (Common.GenerateVisuMeasurementCode)
            {
                AddMethodMeasurementCall(paintCode, "VisuPerformanceMeasurementStart", 11);
            }
            paintCode.AddStatement(CreateElementLoop(elemPaintCall));

            if (Common.GenerateVisuMeasurementCode)
            {
                AddMethodMeasurementCall(paintCode, "VisuPerformanceMeasurementEnd", 11);
            }
        }

        /// <summary>
        /// Builds a statement that queries the element's deactivated state and, when the condition
        /// holds, paints it between SetElementLookDeactive(TRUE) and SetElementLookDeactive(FALSE).
        /// With bWithUserManagement, the block is also guarded by a visibility check.
        /// </summary>
        private ISequenceStatement2 PaintStatementWithDeactiveLook(IStatement call, IExpression elemAccess, bool bWithUserManagement)
        {
            const string BLOCK_INFO_VAR = "_pdata";

            var result = LMHelp.CreateSequenceStatement();

            // _pdata is declared on the function block, where the generated per-element statements
            // share it.
            _visuFb.DeclareVariable(VarInfo.Create(BLOCK_INFO_VAR, "VisuElems.Visu_StructElementInfo"));

            // _pdata.iRequestedInfo := VisuElems.VISU_ELEMINFO_GET_DRAW_DEACTIVATED;
            var pDataRequestedInfoVarAccess = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr(BLOCK_INFO_VAR), LMHelp.CreateVarExpr("iRequestedInfo"));
            var getDrawDeactivatedConst = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("VisuElems"), LMHelp.CreateVarExpr("VISU_ELEMINFO_GET_DRAW_DEACTIVATED"));
            var assignDataValue = LMBuilder.CreateAssignmentStatement(null, pDataRequestedInfoVarAccess, getDrawDeactivatedConst);

            // _pdata.dwParam1 := TO_DWORD(FALSE);
            var pDataDw1ValueVarAccess = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr(BLOCK_INFO_VAR), LMHelp.CreateVarExpr("dwParam1"));
            var dwordValue = LMHelp.Builder.CreateConversionExpression(null, TypeClass.BOOL, TypeClass.DWORD, LMBuilder.CreateLiteralExpression(null, false));
            var assignDwordValue = LMBuilder.CreateAssignmentStatement(null, pDataDw1ValueVarAccess, dwordValue);

            // _paintelem[piIndex].ElementInfo(ADR(_pdata));
            var callElementInfo = LMHelp.CreateMethodCallStatement(elemAccess, "ElementInfo", LMBuilder.CreateOperatorExpression(null, Operator.AddressOf, LMHelp.CreateVarExpr(BLOCK_INFO_VAR)));

            // The condition decides whether the deactivated look is switched on around the paint
            // call.
            IExpression visibilityCondition;

            // With user management, the look is deactivated when the element has no input access
            // or dwParam1 reads as TRUE.
            if (bWithUserManagement)
            {
                // NOT HasInputAccess OR TO_BOOL(_pdata.dwParam1)
                var elemHasInputAccessExpr = LMHelp.CreateFunctionCallExpression("HasInputAccess", LMBuilder.CreateLiteralExpression(null, -1L), LMHelp.CreateVarExpr(LOOP_VAR));
                var access1 = LMBuilder.CreateOperatorExpression(null, Operator.Not, elemHasInputAccessExpr);

                var accessVarAccess = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr(BLOCK_INFO_VAR), LMHelp.CreateVarExpr("dwParam1"));
                var accessValue = LMHelp.Builder.CreateConversionExpression(null, TypeClass.DWORD, TypeClass.BOOL, accessVarAccess);

                visibilityCondition = LMBuilder.CreateOperatorExpression(null, Operator.Or, access1, accessValue);
            }
            else
            {
                var accessVarAccess = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr(BLOCK_INFO_VAR), LMHelp.CreateVarExpr("dwParam1"));
                visibilityCondition = LMHelp.Builder.CreateConversionExpression(null, TypeClass.DWORD, TypeClass.BOOL, accessVarAccess);
            }


            // _pCurrentClientData^.GlobalData.DrawingContext.SetElementLookDeactive(TRUE);
            // [Call]
            // _pCurrentClientData^.GlobalData.DrawingContext.SetElementLookDeactive(FALSE)

            var globalDataVarAccess = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("_pCurrentClientData"), LMHelp.CreateVarExpr("GlobalData"));
            var drawingContextVarAccess = LMBuilder.CreateCompoAccessExpression(null, globalDataVarAccess, LMHelp.CreateVarExpr("DrawingContext"));

            var setElementLookDeactiveTrue = LMHelp.CreateFunctionCallStatement("_pCurrentClientData^.GlobalData.DrawingContext.SetElementLookDeactive", LMBuilder.CreateLiteralExpression(null, true));
            var setElementLookDeactiveFalse = LMHelp.CreateFunctionCallStatement("_pCurrentClientData^.GlobalData.DrawingContext.SetElementLookDeactive", LMBuilder.CreateLiteralExpression(null, false));

            var thenPart = LMHelp.CreateSequenceStatement();

            thenPart.AddStatement(setElementLookDeactiveTrue);
            // The same paint call appears in both branches, so the element is always painted; only
            // its look differs.
            thenPart.AddStatement(call);
            thenPart.AddStatement(setElementLookDeactiveFalse);

            var elsePart = LMHelp.CreateSequenceStatement();
            elsePart.AddStatement(call);

            var ifFlags = LMHelp.CreateSequenceStatement();
            ifFlags.AddStatement(LMBuilder.CreateIfStatement(null, visibilityCondition, thenPart, elsePart));

            var seqInner = LMHelp.CreateSequenceStatement();            
            seqInner.AddStatement(assignDataValue);
            seqInner.AddStatement(assignDwordValue);
            // The request fields are set before ElementInfo, and the if comes after it, so the
            // condition reads dwParam1 as left by that call.
            seqInner.AddStatement(callElementInfo);
            seqInner.AddStatement(ifFlags);

            // Without user management there is no visibility guard; the query and paint run for
            // every element.
            if (!bWithUserManagement)
            {
                result.AddStatement(seqInner);
                return result;
            }

            // if HasVisibilityAccess(-1, LOOP_VAR) then
            var visibilityCheck = LMHelp.CreateFunctionCallExpression("HasVisibilityAccess", LMBuilder.CreateLiteralExpression(null, -1L), LMHelp.CreateVarExpr(LOOP_VAR));

            // With user management, elements without visibility access are neither queried nor
            // painted.
            var ifStmt = LMBuilder.CreateIfStatement(null, visibilityCheck, seqInner);
            result.AddStatement(ifStmt);

            return result;
        }

        /// <summary>
        /// Appends a call methodName(this deref, 2, methodIdent). Callers pair Start and End with
        /// the same ident; element-level calls use 1 in place of 2.
        /// </summary>
        private void AddMethodMeasurementCall(ISequenceStatement2 sequence, String methodName, int methodIdent)
		{
			Debug.Assert(sequence != null, "sequence != null");
			Debug.Assert(methodName != null, "methodName != null");

			sequence.AddStatement(LMHelp.CreateFunctionCallStatement(methodName, 
                this.DUP(LMHelp.ThisDeref), 
                LMBuilder.CreateLiteralExpression(null, 2L),
                LMBuilder.CreateLiteralExpression(null, (long)methodIdent)));

		}

        /// <summary>
        /// Replaces call, through ref, with a sequence of measurement start, the original call and
        /// measurement end, all keyed on the element and methodIdent.
        /// </summary>
        private void ReplaceElementCallByMeasuredCall(IExpression elemAccess, int methodIdent, ref IStatement call)
        {
            Debug.Assert(elemAccess != null, "elemAccess != null");
            Debug.Assert(call != null, "call != null");

            var seq = LMHelp.CreateSequenceStatement();

            seq.AddStatement(LMHelp.CreateFunctionCallStatement("VisuPerformanceMeasurementStart", 
                this.DUP(elemAccess),
                LMBuilder.CreateLiteralExpression(null, 1L),
                LMBuilder.CreateLiteralExpression(null, (long)methodIdent)));
            seq.AddStatement(call);
            seq.AddStatement(LMHelp.CreateFunctionCallStatement("VisuPerformanceMeasurementEnd", 
                this.DUP(elemAccess),
                LMBuilder.CreateLiteralExpression(null, 1L),
                LMBuilder.CreateLiteralExpression(null, (long)methodIdent)));

            call = seq;
        }

		#endregion

		#region Helper

		/// <summary>
		/// Lazily yields a variable expression for each Input variable of the method, in the order
		/// of method.Variables.
		/// </summary>
		private IEnumerable<IExpression> MethodInputArguments(Method method)
		{
			Debug.Assert(method != null, "method != null");

			foreach (var vi in method.Variables)
			{
				if (vi.vartype == Operator.Input)
				{
					yield return LMHelp.CreateVarExpr(vi.name);
				}
			}
		}


		/// <summary>
		/// Returns the input at position index counted from 0, or null when the method has fewer
		/// inputs than that.
		/// </summary>
		private IExpression GetNthInputArgument(Method method, int index)
		{
			Debug.Assert(method != null, "method != null");

			int i = 0;
			foreach (var expr in MethodInputArguments(method))
			{
				if (i == index)
				{
					return expr;
				}
				i++;
			}
			return null;
		}
#endregion

        #endregion
	}
}
