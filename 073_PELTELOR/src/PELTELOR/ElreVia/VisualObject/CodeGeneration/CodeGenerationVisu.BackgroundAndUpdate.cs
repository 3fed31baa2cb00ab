/*
 * Builds generated-code statements for a visualization function block: the background paint
 * sequence, the body of its Update method, assignments for complex element inputs, and the
 * SetStaticState method. GeneratePaintBackgroundCode declares three temporaries on the paint
 * method. It fills a background structure field by field and finishes with a call to the runtime
 * drawing function. GenerateUpdate walks every flattened element and runs a
 * VarAssignGeneratorVisitor over that element's description tree. It appends those assignments,
 * then the ones from GenerateComplexInputAssignments, adding assigned values to the caller's
 * usedVariables list. Update and SetStaticState each end with a loop that calls the same-named
 * method on every element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.VisualElem;
using System.Diagnostics;
using System.Reflection;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal partial class CodeGenerationVisu
    {
        #region Private Methods

        /// <summary>
        /// Returns a sequence statement that the caller inserts into the paint method. The sequence
        /// is empty when no background setting exists. The three temporaries are declared before
        /// that check, so paintMethod gets them even in the empty case.
        /// </summary>
        private IStatement GeneratePaintBackgroundCode(Method paintMethod)
        {
            // Both _variables fields must already be set, since they become right-hand sides of
            // the pClientData and diDoPaintFlagClientIndex assignments.
            Debug.Assert(paintMethod != null, "paintMethod != null");
            Debug.Assert(_variables.ClientDataVar != null, "_variables.ClientDataVar != null");
            Debug.Assert(_variables.BackgroundClientIndexVar != null, "_variables.BackgroundClientIndexVar != null");

            paintMethod.DeclareVariable(VarInfo.Create(TEMP_POINT_VAR, _context.Identifiers.VisuStructPoint));
            paintMethod.DeclareVariable(VarInfo.Create(TEMP_BACKGROUND_FLAGS_VAR, "DWORD"));
            paintMethod.DeclareVariable(VarInfo.Create(TEMP_BACKGROUND_VAR, _context.Identifiers.VisuStructBackgroundAndStaticElementDrawing));

            var methodStatements = LMHelp.CreateSequenceStatement();

            // Only an element list implementing IVisualElemList3 exposes Background. For any other
            // list backgroundSetting is null and the empty sequence is returned.
            var visuList3 = _context.VisualElemList as IVisualElemList3;
            var backgroundSetting = visuList3?.Background;

            if (backgroundSetting == null)
            {
                return methodStatements;
            }

            // bitmapId is null when bitmap use is switched off, and may also be null or empty when
            // it is switched on but no id is set; both cases skip the size lookup below.
            string bitmapId = backgroundSetting.UseBackgroundBitmap ? backgroundSetting.BackgroundBitmapId : null;

            if (!string.IsNullOrEmpty(bitmapId))
            {
                // The ptTemp size assignments are emitted only when the image size can be
                // resolved. Otherwise no assignment to ptTemp is generated, yet it is still copied
                // into ptBmpSize further down.
                var bmpSize = Utilities.GetImageSizeIfPossible(bitmapId, _context.VisualObject.MetaObject.ProjectHandle, _context.VisualObject.MetaObject.ObjectGuid);
                if (bmpSize.HasValue)
                {
                    // ptTemp.iX := bmpSize.Width;
                    methodStatements.AddStatement(
                        LMHelp.CreateAssignStatementLiteral2Compo(
                            TEMP_POINT_VAR, 
                            "iX", 
                            LMBuilder.CreateLiteralExpression(null, bmpSize.Value.Width), 
                            Operator.Assign
                        ));
                    // ptTemp.iY := bmpSize.Height;
                    methodStatements.AddStatement(
                        LMHelp.CreateAssignStatementLiteral2Compo(
                            TEMP_POINT_VAR, 
                            "iY", 
                            LMBuilder.CreateLiteralExpression(null, bmpSize.Value.Height), 
                            Operator.Assign
                        ));
                }
            }

            /// dwBgFlagsTemp := Visu_Dbf_Fixed;
            var bgFlagsTemp = LMHelp.CreateVarExpr(TEMP_BACKGROUND_FLAGS_VAR);
            // The flags start at Visu_Dbf_Fixed, and only the optional XOR below changes them
            // before they are copied into dwBmpFlags.
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    bgFlagsTemp, 
                    LMHelp.CreateObjectExpression(_context.Identifiers.Visu_Dbf_Fixed)
                ));

            // When UseBackgroundColor is true no statement is emitted, and the generated flags
            // stay exactly Visu_Dbf_Fixed. When it is false, the generated value becomes
            // Visu_Dbf_Fixed XOR Visu_Dbf_NoBgColor.
            if (!backgroundSetting.UseBackgroundColor)
            {
                /// if NOT backgroundSetting.UseBackgroundColor
                /// then dwBgFlagsTemp := dwBgFlagsTemp - Visu_Dbf_NoBgColor
                ///     Where '-' is an exclusive or to remove the no background flag
                var bgColorOn =
                    LMBuilder.CreateOperatorExpression(
                        null, 
                        Operator.Xor, 
                        DUP(bgFlagsTemp), 
                        LMHelp.CreateObjectExpression(_context.Identifiers.Visu_Dbf_NoBgColor)
                    );
                methodStatements.AddStatement(
                    LMBuilder.CreateAssignmentStatement(
                        null, 
                        DUP(bgFlagsTemp), 
                        bgColorOn
                    ));
            }

            // bgTemp is filled one field at a time, and its address is passed to the drawing call
            // at the end. Every field assignment must therefore come before the call statements
            // added last.
            var bgTemp = LMHelp.CreateVarExpr(TEMP_BACKGROUND_VAR);
            // dwBgStructTemp.pClientData := <ClientDataVar>;
            var bgClientDataInfo =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("pClientData")
                );
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    bgClientDataInfo, 
                    LMHelp.CreateVarExpr(_variables.ClientDataVar)
                ));

            // dwBgStructTemp.diDoPaintFlagClientIndex := field<background client index>;
            var doPaintFlag =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("diDoPaintFlagClientIndex")
                );
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    doPaintFlag, 
                    LMHelp.CreateVarExpr(_variables.BackgroundClientIndexVar)
                ));

            // dwBgStructTemp.visu := THIS^;
            var visuVar =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("visu")
                );
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    visuVar, 
                    LMHelp.ThisDeref
                ));

            // dwBgStructTemp.stBmp := bitmapId (' ensured to be never NULL');
            var stBmpVar =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("stBmp")
                );
            // The null-coalescing keeps the literal a string even when no bitmap is used, so an
            // empty string is emitted instead of a null literal.
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    stBmpVar, 
                    LMBuilder.CreateLiteralExpression(null, bitmapId ?? string.Empty)
                ));

            /// dwBgStructTemp.ptBmpSize := ptTemp;
            var ptBmpSize =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("ptBmpSize"));
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    ptBmpSize, 
                    LMHelp.CreateVarExpr(TEMP_POINT_VAR)
                ));

            /// dwBgStructTemp.dwBmpFlags := dwBgFlagsTemp;
            var bmpFlags =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("dwBmpFlags")
                );
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    bmpFlags, 
                    DUP(bgFlagsTemp)
                ));

            /// dwBgStructTemp.dwBgColor := <color number>;
            var bgColor =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("dwBgColor")
                );
            // Only the low 24 bits of the color survive. For example, 0xFF336699 becomes 0x336699,
            // which is 3368601 as the emitted literal.
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    bgColor, 
                    LMBuilder.CreateLiteralExpression(null, unchecked((long)(backgroundSetting.BackgroundColor & 0x00FFFFFF)) /* remove alpha channel */)
                ));

            #region if defined(CheckAllPoolObjects) then
            {
                // The project id becomes a suffix on the GVL variable names. The primary project
                // gets no suffix, and any other project appends its escaped id, so the same visual
                // object name yields distinct names per project.
                var project = SystemInstances.Engine.Projects.GetProjectByHandle(_context.VisualObject.MetaObject.ProjectHandle);
                var projectId = project.Id;
                if (SystemInstances.Engine.Projects.PrimaryProject.Handle == _context.VisualObject.MetaObject.ProjectHandle)
                {
                    projectId = string.Empty;
                }
                else
                {
                    projectId = Utilities.EscapeProjectId(projectId);
                }

                // For an object named "MainVisu" in the primary project, these give g_arrmainvisu
                // and g_udimainvisuCommandCount, both accessed as members of
                // __StaticElementDrawingCommandsGVL.
                var staticDrawingVarName = "g_arr" + _context.VisualObject.MetaObject.Name.ToLowerInvariant() + projectId;
                var staticDrawingCountName = "g_udi" + _context.VisualObject.MetaObject.Name.ToLowerInvariant() + projectId + "CommandCount";

                var varGenInput = 
                    LMBuilder.CreateCompoAccessExpression(
                        null, 
                        LMHelp.CreateVarExpr("__StaticElementDrawingCommandsGVL"), 
                        LMHelp.CreateVarExpr(staticDrawingVarName)
                    );
                var varGenInputCount =
                    LMBuilder.CreateCompoAccessExpression(
                        null, 
                        LMHelp.CreateVarExpr("__StaticElementDrawingCommandsGVL"), 
                        LMHelp.CreateVarExpr(staticDrawingCountName)
                    );
                // elementsIsSubSet is true when the context holds fewer elements than the visual
                // object's full list. Only then are the buffer address, size and count taken from
                // the GVL variables. Otherwise all three fields are set to 0.
                bool elementsIsSubSet = _context.VisualElemList.Count < _context.VisualObject.VisualElemList.Count;
                var checkCommandStatements = new List<IStatement>();

                // pArrStaticElementBuffer := ADR(<gvl_variable_name>)
                var pArrStaticElementBuffer =
                    LMBuilder.CreateCompoAccessExpression(
                        null, 
                        DUP(bgTemp), 
                        LMHelp.CreateVarExpr("pArrStaticElementBuffer"));
                // ADR of the GVL array is used as the buffer pointer, pairing with the SIZEOF of
                // the same array assigned next.
                checkCommandStatements.Add(
                    LMBuilder.CreateAssignmentStatement(
                        null, 
                        pArrStaticElementBuffer, 
                        elementsIsSubSet ? LMBuilder.CreateOperatorExpression(null, Operator.AdrOf, DUP(varGenInput)) : LMHelp.Value_0_Literal
                    ));
                // udiCommandSize := SIZEOF(<gvl_variable_name>)
                var udiCommandSize =
                    LMBuilder.CreateCompoAccessExpression(
                        null, 
                        DUP(bgTemp), 
                        LMHelp.CreateVarExpr("udiCommandSize"));
                checkCommandStatements.Add(
                    LMBuilder.CreateAssignmentStatement(
                        null, 
                        udiCommandSize, 
                        elementsIsSubSet ? LMBuilder.CreateOperatorExpression(null, Operator.Sizeof, DUP(varGenInput)) : LMHelp.Value_0_Literal
                    ));
                // udiCommandCount := <gvl_count_variable_name>
                var udiCommandCount =
                    LMBuilder.CreateCompoAccessExpression(
                        null, 
                        DUP(bgTemp), 
                        LMHelp.CreateVarExpr("udiCommandCount"));
                checkCommandStatements.Add(
                    LMBuilder.CreateAssignmentStatement(
                        null, 
                        udiCommandCount, 
                        elementsIsSubSet ? DUP(varGenInputCount) : LMHelp.Value_0_Literal
                    ));

                var pragmaIf =
                    LMBuilder.CreatePragmaOperatorExpression(
                        null, 
                        Operator.LiteralIdentifier, 
                        LMHelp.CreateCompilerDefineDefined("CheckAllPoolObjects"),
                        null);
                var pragmaStatement =
                    LMBuilder.CreatePragmaIfStatement(
                        null,
                        pragmaIf,
                        LMBuilder.CreateSequenceStatement(null, checkCommandStatements),
                        null
                    );
                methodStatements.AddStatement(
                    pragmaStatement
                );
            }
            #endregion

            /// Copy flags.
            var flags = GetNthInputArgument(paintMethod, 0);
            // flags is the expression for the paint method's first input argument, and it is
            // assigned unchanged to dwFlags.
            Debug.Assert(flags != null, "paramVar != null");
            var dwFlagsAssign =
                LMBuilder.CreateCompoAccessExpression(
                    null, 
                    DUP(bgTemp), 
                    LMHelp.CreateVarExpr("dwFlags"));
            methodStatements.AddStatement(
                LMBuilder.CreateAssignmentStatement(
                    null, 
                    dwFlagsAssign, 
                    flags
                ));

            /// Call Visu_FctDrawBackgroundAndStaticElements( ADR(bgTemp) );
            var callStatement =
                LMHelp.CreateFunctionCallStatement(
                    _context.Identifiers.Visu_FctDrawBackgroundAndStaticElements,
                    LMBuilder.CreateOperatorExpression(null, Operator.AdrOf, DUP(bgTemp))
                );

            if (CompilerVersions.GE_V35_2)
            {
                var ext2Statement =
                    LMHelp.CreateFunctionCallStatement(
                        _context.Identifiers.Visu_FctDrawBackgroundAndStaticElements2,
                        LMBuilder.CreateOperatorExpression(null, Operator.AdrOf, DUP(bgTemp)),
                        LMBuilder.CreateOperatorExpression(null, Operator.Cast, LMHelp.CreateVarExpr("_visParent"), LMBuilder.CreateLiteralExpression(null, 0))
                    );

                // The defined check targets the POU reference
                // VisuElems.Visu_FctDrawBackgroundAndStaticElements2 by name, independent of the
                // identifier table used to build ext2Statement.
                var pragmaDefinedOne =
                    LMBuilder.CreateDefinedExpression(null,
                        LMBuilder.CreatePouReference(null,
                            LMBuilder.CreateCompoAccessExpression(null,
                                LMHelp.CreateVarExpr("VisuElems"),
                                LMHelp.CreateVarExpr("Visu_FctDrawBackgroundAndStaticElements2"))));

                var ifStatement =
                    LMBuilder.CreatePragmaIfStatement(null, pragmaDefinedOne,
                        LMHelp.CreateSequenceStatement(ext2Statement),
                        LMHelp.CreateSequenceStatement(callStatement));

                methodStatements.AddStatement(ifStatement);
            }
            else
            {
                methodStatements.AddStatement(callStatement);
            }

            return methodStatements;
        }

        /// <summary>
        /// Fills the body of the function block's Update method, appending to the implementation
        /// returned by AssureImplementation. Values assigned by both the element visitors and the
        /// complex-input visitors are appended to usedVariables, which the caller owns. Measurement
        /// sections 20 and 21 bracket the per-element assignments and the element loop
        /// respectively.
        /// </summary>
        private void GenerateUpdate(FindDynamicInstancesVisitor dynamicInstances, List<string> usedVariables)
        {
            Debug.Assert(dynamicInstances != null, "dynamicInstances != null");
            Debug.Assert(usedVariables != null, "usedVariables != null");

            var updateMethod = _visuFb.GetMethod("Update");
            Debug.Assert(updateMethod != null, "updateMethod != null");

            // Every statement below is appended to this sequence, so the emitted order follows the
            // call order in this method.
            var statements = updateMethod.AssureImplementation(LMBuilder);

            if (Common.GenerateVisuMeasurementCode)
            {
                AddMethodMeasurementCall(statements, "VisuPerformanceMeasurementStart", 20);
            }

            foreach (var flatEntry in _context.AllElementsFlat)
            {
                // Each flattened entry supplies its own description tree and an array-instance
                // access expression built from its instance name. Together these drive the
                // visitor.
                var descTree = _context.DescriptionTrees.GetTypeNodeTree(flatEntry.Element.Identification);

                var instanceAccess = _instanceNameHelp.GetArrayInstanceNameExpr(flatEntry.Element.InstanceName);

                var sourcePos = VisualSourcePosition.GetCompilePositionForElement(flatEntry.ElementIndexOrID);
                // The position is flagged as Update-method code before it is handed to both the
                // visitor and GenerateComplexInputAssignments.
                sourcePos.VisuUpdateMethod = true;

                var createDiagnosis = true;
                VisuBlobInitInitialization vbiInit = null;

                // For the element itself, the used dynamic instances and false are passed, with no
                // separate tree. GenerateComplexInputAssignments instead passes null, true and the
                // input's own description tree.
                var varAssignVisitor = new VarAssignGeneratorVisitor(instanceAccess
                    , dynamicInstances.UsedDynamicInstances
                    , false
                    , _visuFb
                    , _varNamesHelper
                    , createDiagnosis
                    , vbiInit
                    , _context, sourcePos
                    , null
                    , _variables, _instanceNameHelp);

                descTree.Accept(varAssignVisitor);

                usedVariables.AddRange(varAssignVisitor.AssignmentValues);

                // The lazy-instance attribute is requested on Update for each element whose
                // visitor reports UsingInstanceLazies.
                if (varAssignVisitor.UsingInstanceLazies)
                {
                    updateMethod.AddAttribute(CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES);
                }

                statements.AddStatement(varAssignVisitor.GetAssignments());

                // For each element, its own assignments are emitted first and then those of its
                // complex inputs, so the generated Update code follows element order.
                statements.AddStatement(GenerateComplexInputAssignments(
                    flatEntry.Element, dynamicInstances.UsedDynamicInstances, updateMethod, sourcePos, usedVariables));

            }

            // The access expression from CreateElementAccessInLoop is the target of the
            // per-element Update call placed inside the loop.
            var elemPaintMethodCall = CreateElementAccessInLoop();
            {
                IStatement callUpdate = LMHelp.CreateMethodCallStatement(elemPaintMethodCall, "Update");

                if (Common.GenerateVisuElementMeasurementCode)
                {
                    // callUpdate is passed by ref, so the measured variant can replace the plain
                    // call before the loop is built from it.
                    ReplaceElementCallByMeasuredCall(elemPaintMethodCall, 20, ref callUpdate);
                }

                // Section 20 ends here, after all element assignments and before the loop. Section
                // 21 then opens so that it measures only the loop.
                if (Common.GenerateVisuMeasurementCode)
                {
                    AddMethodMeasurementCall(statements, "VisuPerformanceMeasurementEnd", 20);
                }

                if (Common.GenerateVisuMeasurementCode)
                {
                    AddMethodMeasurementCall(statements, "VisuPerformanceMeasurementStart", 21);
                }

                statements.AddStatement(
                    CreateElementLoop(callUpdate)
                );

                // Declares the loop variable that CreateElementLoop's generated loop relies on, on
                // the Update method.
                DeclareLoopVar(updateMethod);

                if (Common.GenerateVisuMeasurementCode)
                {
                    AddMethodMeasurementCall(statements, "VisuPerformanceMeasurementEnd", 21);
                }
            }
        }

        /// <summary>
        /// Returns one sequence holding the assignments for every complex input of elem. For an
        /// element with none, the sequence is empty. Like GenerateUpdate, it appends assigned
        /// values to usedVariables and may add the lazy-instance attribute to method.
        /// </summary>
        private IStatement GenerateComplexInputAssignments(IVisualElem elem, DynamicInstancesList_Base dynamicInstances
            , Method method, VisualSourcePosition sourcePos, List<string> usedVariables)
        {
            Debug.Assert(elem != null, "elem != null");
            Debug.Assert(dynamicInstances != null, "dynamicInstances != null");
            Debug.Assert(method != null, "method != null");
            Debug.Assert(sourcePos != null, "sourcePos != null");
            Debug.Assert(usedVariables != null, "usedVariables != null");

            var statements = LMHelp.CreateSequenceStatement();

            var inputConfig = Utilities.GetInputConfiguration(elem, _context.DescriptionTrees);

            foreach (var input in inputConfig.ComplexInputs)
            {
                // Each complex input is addressed through GenInp, keyed by the element's
                // identification and the input's implementation name, so inputs of different
                // elements get distinct instances.
                var instance = _complexInputInstances.CreateInstanceAccess(
                    LMHelp.CreateVarExpr("GenInp"), 
                    elem.Identification, 
                    input.ImplementationName
                );
                var tree = input.DescriptionTree;

                var createDiagnosis = true;
                VisuBlobInitInitialization vbiInit = null;
                var varAssignVisitor = new VarAssignGeneratorVisitor(instance
                    , null
                    , true
                    , _visuFb
                    , _varNamesHelper
                    , createDiagnosis
                    , vbiInit
                    , _context
                    , sourcePos
                    , tree
                    , _variables
                    , _instanceNameHelp);

                // The visitor walks the input's own description tree, not the element's, and the
                // same tree was passed to its constructor.
                tree.Accept(varAssignVisitor);

                if (varAssignVisitor.UsingInstanceLazies)
                {
                    method.AddAttribute(CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES);
                }

                statements.AddStatement(varAssignVisitor.GetAssignments());
                usedVariables.AddRange(varAssignVisitor.AssignmentValues);
            }

            return statements;
        }

        /// <summary>
        /// Gives SetStaticState only a loop that calls SetStaticState on each element. The loop
        /// variable is declared on the method and the loop is appended to its implementation.
        /// </summary>
        private void GenerateSetStaticState()
        {
            var setStaticState = _visuFb.GetMethod("SetStaticState");
            Debug.Assert(setStaticState != null, "method != null");

            DeclareLoopVar(setStaticState);

            var elemSetStaticState = CreateElementAccessInLoop();
            IStatement callSetStaticState = LMHelp.CreateMethodCallStatement(elemSetStaticState, "SetStaticState");

            var statements = setStaticState.AssureImplementation(LMBuilder);

            statements.AddStatement(
                CreateElementLoop(callSetStaticState)
            );
        }

        #endregion Private Methods
    }
}
