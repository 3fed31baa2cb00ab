using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualElem;
using static PELTELOR.ElreVia.VisualObject.CodeGeneration.FunctionBlockTemplates;
using PELTELOR.ElreVia.VisualEditor.Hotkeys;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
	internal class HotkeysCodeGeneration : HotkeysCodeGeneration_Base
	{
		/// <summary>
		/// GVL_3 and USERMGMT_EXIST form the component access whose defined() test decides whether
		/// the local user group is copied from the parent visualization.
		/// </summary>
		private const string GVL_3 = "Visu__VisualManager__GVL__3";
		private const string USERMGMT_EXIST = "__VisuUserMgmt_Exist";
		/// <summary>
		/// The generated code dereferences this pointer variable to read _dwLocalUserGroup.
		/// </summary>
		private const string parentVisuVariable = "_pParentVisu";

		InputHandlingFB _inputsFb;
		LanguageModelHelper _lmHelp;
		private bool _bHasAccessRights;

		internal HotkeysCodeGeneration(IHotkeysConfiguration configuration, IMetaObject moProviding, InputHandlingFB inputsFb, 
			InputActionsCodeOncePerVisuTable optSingletonCode, 
			IEnumerable<VarInfo> optVisuItfVariables,
			List<string> lstUsedVariables,
			CodeGenContext context,
			bool HasAccessRights)
			: base(configuration, moProviding, optSingletonCode, optVisuItfVariables, lstUsedVariables, (int)context.MajorLanguageModelVersion, context.Identifiers)
		{
			_inputsFb = inputsFb;
			_lmHelp = context.LMHelp;
			_bHasAccessRights = HasAccessRights;
		}

		private ILanguageModelBuilder3 LMBuilder
		{
			get { return _lmHelp.Builder; }
		}

		/// <summary>
		/// Returns a copy through the helper, so an expression used in several places (for example
		/// keyModifiersExpr) gets its own node at each use.
		/// </summary>
		private T DUP<T>(T expr) where T : IExprement
		{
			return _lmHelp.Duplicate<T>(expr);
		}

		protected override void GenerateHotkeyMethodCode(System.Collections.Generic.ICollection<HotkeysCodeGeneration_Base.SameKeyGroup> lstKeyInputs, bool bReactToKeyDown)
		{
			// With no key groups nothing is emitted, and no _dwUserGroup declaration or reset is
			// added to the method.
			if (lstKeyInputs.Count == 0)
			{
				return;
			}
			bool hasGroup = false;
			ISequenceStatement2 codeForHotkey = _lmHelp.CreateSequenceStatement(new IStatement[] {});

			foreach (var inputsGroup in lstKeyInputs)
			{
				// One modifiers expression is created per key group, and each modifier test below
				// uses a duplicate of it.
				IExpression keyModifiersExpr = _lmHelp.CreateVarExpr(InputHandlingTemplate.KeyModifiersParamVar);

				var modifiersSeq = _lmHelp.CreateSequenceStatement(new IStatement[] {});

				IExpression op;
				
				foreach (var modGroup in inputsGroup.SameModifierHotkeyInputs)
				{

					// The modifiers parameter is masked with 7 before the comparison. For example,
					// a parameter of 10 gives 10 AND 7 = 2, which matches a modifier group whose
					// value is 2.
					op = LMBuilder.CreateOperatorExpression(null, Operator.BitAnd, DUP(keyModifiersExpr), LMBuilder.CreateLiteralExpression(null, 7));
				
					IExpression cond = LMBuilder.CreateOperatorExpression(null, Operator.Equal, op, LMBuilder.CreateLiteralExpression(null, (int)modGroup.Modifier));
				

					ISequenceStatement2 codeForModifierGroup = _lmHelp.CreateSequenceStatement(new IStatement[] {});

					foreach (HotkeysCodeGeneration.HotkeyCode snippet in modGroup.CodeSnippets)
					{
						codeForModifierGroup.AddStatement(snippet.Code);
					}

					// The RETURN ends the generated method once a matching key and modifier have
					// run their snippets, so later key and modifier checks are skipped.
					codeForModifierGroup.AddStatement(LMBuilder.CreateReturnStatement(null, null));

					modifiersSeq.AddStatement(LMBuilder.CreateIfStatement(null, cond, codeForModifierGroup));
				}
				// The warning for an undefined key variable is anchored at the group's first key
				// and flagged as a key position.
				var firstKeyPos = new VisualSourcePosition(inputsGroup.FirstKeyId);
				firstKeyPos.IsHotkeyKeyPosition = true;
				string strMessage = string.Format(Strings.Hotkey_KeyNotDefined_Message, inputsGroup.CanonicalKeyName);
				var msg = _lmHelp.CreateMessageStatement(strMessage, PELTELOR.ElreVia.Core.Messages.Severity.Warning, firstKeyPos, /* drag&drop */true);

				var keyVarExpr = HotkeysMappingTable.GetQualifiedKeyVariableExpr(inputsGroup.CanonicalKeyName, _lmHelp);

				
				// if (cb.n_key = gVirtualKey)
				var keyCodeVarExpr = _lmHelp.CreateVarExpr(InputHandlingTemplate.KeyCodeParamVar);
				IExpression definedExpr = LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, keyVarExpr));

				IExpression keyEqExpr = LMBuilder.CreateOperatorExpression(null, Operator.Equal, keyCodeVarExpr, DUP(keyVarExpr));

				IStatement firstKeySTIf = LMBuilder.CreateIfStatement(null, keyEqExpr, modifiersSeq);

				IStatement ifStatement;

				// The user-group test is wrapped around the key IF only when access rights are on
				// and the group lists at least one operable group id.
				if (_bHasAccessRights && inputsGroup.OperableGroupIds.Count > 0)
				{
					hasGroup = true;
					IExpression localUserGroupExpr = _lmHelp.CreateVarExpr("_dwUserGroup");
					IStatement groupIf = null;
					// The OR list starts with a test for -1, so -1 passes in addition to the
					// listed ids. For ids {2, 5} the condition becomes _dwUserGroup = -1 OR
					// _dwUserGroup = 2 OR _dwUserGroup = 5.
					int i = -1;
					IExpression exprUserGroup0 = LMBuilder.CreateOperatorExpression(null, Operator.Equal, DUP(localUserGroupExpr), LMBuilder.CreateLiteralExpression(null, i));
					var lstIfExpr = new List<IExpression>();
					
					lstIfExpr.Add(exprUserGroup0);
					foreach (int gr in inputsGroup.OperableGroupIds)
					{
						i = gr;
						IExpression exprN = LMBuilder.CreateOperatorExpression(null, Operator.Equal, DUP(localUserGroupExpr), LMBuilder.CreateLiteralExpression(null, i));
						lstIfExpr.Add(exprN);
					}
					IExpression expr = LMBuilder.CreateOperatorExpression(null, Operator.OpLogicalOr, lstIfExpr);

					groupIf = LMBuilder.CreateIfStatement(null, expr, _lmHelp.CreateSequenceStatement(new IStatement[] { firstKeySTIf }));

					ifStatement = LMBuilder.CreatePragmaIfStatement(null, definedExpr, _lmHelp.CreateSequenceStatement(new IStatement[] { groupIf }), _lmHelp.CreateSequenceStatement(new IStatement[] { msg }));
				}
				else
				{
					ifStatement = LMBuilder.CreatePragmaIfStatement(null, definedExpr, _lmHelp.CreateSequenceStatement(new IStatement[] { firstKeySTIf }), _lmHelp.CreateSequenceStatement(new IStatement[] { msg }));
				}

				codeForHotkey.AddStatement(ifStatement);
			}

			{
				// The target method is chosen by key direction, so key-down and key-up hotkeys go
				// into separate methods.
				string strMethod = InputHandlingTemplate.MethodByHotkeyDirection(bReactToKeyDown);
				InputHandlingFBMethod method = _inputsFb.GetMethod(strMethod);
				Debug.Assert((method != null), "method != null");
				if (_bHasAccessRights)
				{

					// The variable is declared only if some group emitted a test on _dwUserGroup,
					// which would otherwise reference an undeclared variable.
					if (hasGroup)
					{
						var impl = method.Method.AssureImplementation(LMBuilder);
						method.Method.DeclareVariable(VarInfo.Create("_dwUserGroup","DWORD"));
						IExpression userGroupExpr = _lmHelp.CreateVarExpr("_dwUserGroup");
						int i = -1;
						// Resetting to -1 first means that, if the user-management flag is not
						// defined and the copy below is compiled out, the group test still passes
						// through its -1 branch.
						IStatement resetUserGroup = LMBuilder.CreateAssignmentStatement(null, userGroupExpr, LMBuilder.CreateLiteralExpression(null, i));
						impl.AddStatement(resetUserGroup);

						IExpression localUserGroup = _lmHelp.CreateDerefCompo(_lmHelp.CreateVarExpr(parentVisuVariable), "_dwLocalUserGroup");
						IStatement localUserGroupCpy = LMBuilder.CreateAssignmentStatement(null, userGroupExpr, localUserGroup);
						ISequenceStatement2 localUserGroupCpySeq = _lmHelp.CreateSequenceStatement(new IStatement[]{});
						localUserGroupCpySeq.AddStatement(localUserGroupCpy);

						IExpression exprDefinedGlvVisManUsmExist = LMBuilder.CreateCompoAccessExpression(null, _lmHelp.CreateVarExpr(GVL_3), _lmHelp.CreateVarExpr(USERMGMT_EXIST));
						IExpression exprDefinedGlvVisManUsmExistDef = LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, exprDefinedGlvVisManUsmExist));

						impl.AddStatement(LMBuilder.CreatePragmaIfStatement(null, exprDefinedGlvVisManUsmExistDef, 
							localUserGroupCpySeq,
							null));
						
					}
				}
				// The hotkey code is added after the reset and copy statements above, so the user
				// group is set before the tests read it.
				method.AddCodeForAllElements(codeForHotkey);
				// The method's local variables are declared from the table entry for the same
				// method name used in the lookup above.
				method.DeclareVariables(_varDeclTable[strMethod]);

			}
			
		}

		protected override InputHandlingVariableDeclarationTable_Base CreateInputVariableDeclarationTable(IEnumerable<VarInfo> optVisuItfVariables)
		{
			return new InputHandlingVariableDeclarationTable(optVisuItfVariables);
		}

		protected override InputActionsCodeOncePerVisuTableBase CreateSingletonTable()
		{
			return new InputActionsCodeOncePerVisuTable(LMBuilder);
		}

		protected override InputActionCodeGenerationDataBase CreateInputActionData(int projectHandle, Guid objectGuid, long basePos, IVisualElem elem, IHotkey hotkey, 
			IInputAction inputAction, int lmVersion)
		{
			// Local variables come from the table entry for the hotkey's method, while global ones
			// come from the table as a whole.
			InputHandlingMethodVariables methodData = _varDeclTable[InputHandlingTemplate.MethodByHotkey(hotkey)];
			Debug.Assert(methodData != null);
			IVariableToDeclare [] localVars = methodData.GetVariablesToDeclare(inputAction);
			
			IVariableToDeclare [] globalVars = _varDeclTable.GetVariablesToDeclare(inputAction);

			return new InputActionCodeGenerationData(projectHandle, objectGuid, basePos, elem, localVars, globalVars, lmVersion);
		}

		/// <summary>
		/// Pairs the generated statement with the hotkey, its id and its access rights. The
		/// statement is required to be non-null.
		/// </summary>
		protected class HotkeyCode : HotkeysCodeGeneration_Base.HotkeyCode_Base
		{
			private IStatement _code;

			public HotkeyCode(IHotkey hotkey, long lId, IStatement code, List<IVisuAccessRightHotkeyInfo> AccessRights)
				: base(hotkey, lId, AccessRights)
			{
				Debug.Assert(code != null, "code != null");
				_code = code;
			}

			public IStatement Code
			{
				get { return _code; }
			}
		}

		protected override void GenerateCodeForHotkey(IHotkeyInput hotkey, List<HotkeyCode_Base> lstSnippets, 
			VisualElementForHotkeysFinder finder)
		{
			Debug.Assert(hotkey != null);
			Debug.Assert(lstSnippets != null);
			Debug.Assert(finder != null);

			var vsp = new VisualSourcePosition(hotkey.Id);
			vsp.IsHotkeyActionPosition = true;

			var mouseAction = hotkey.InputAction as IExecuteMouseAction;
			var standardAction = hotkey.InputAction as IExecuteStandardAction;
			var sequenceStatement = _lmHelp.CreateSequenceStatement(new IStatement[]{});
			// A standard action whose inner action is null falls through to the warning branch,
			// unless the object is also a mouse action.
			if (standardAction != null && standardAction.InputAction != null)
			{
				string code = GenerateStandardActionCodeSnippet(hotkey, finder, standardAction.InputAction, vsp.Position);

				sequenceStatement.AddStatement(LMBuilder.ParseSTSnippet(code, /* drag&drop */true));
			}
			else if (mouseAction != null)
			{
				sequenceStatement.AddStatement(GenerateMouseActionCode(hotkey, finder));
			}
			else
			{
				// Marking the position as a key position as well lets the warning point at the key
				// that has no action configured.
				vsp.IsHotkeyKeyPosition = true;

				string strMessage = string.Format(Strings.Hotkey_NoInputActionConfigured, hotkey.Hotkey.CanonicalKeyName);
				sequenceStatement.AddStatement(_lmHelp.CreateMessageStatement(strMessage, PELTELOR.ElreVia.Core.Messages.Severity.Warning, vsp, /* drag&drop */true));
			}

			// Only IHotkeyInput2 carries access rights, so other inputs are stored with null
			// rights.
			if (hotkey is PELTELOR.ElreVia.VisualObject.IHotkeyInput2)
			{
				IHotkeyInput2 hk2 = hotkey as IHotkeyInput2;
				lstSnippets.Add(new HotkeysCodeGeneration.HotkeyCode(hk2.Hotkey, hk2.Id, sequenceStatement, hk2.AccessRights));
			}
			else {
				lstSnippets.Add(new HotkeysCodeGeneration.HotkeyCode(hotkey.Hotkey, hotkey.Id, sequenceStatement, null));
			}
		}

		private IStatement GenerateMouseActionCode(IHotkeyInput hotkeyInput, VisualElementForHotkeysFinder finder)
		{
			var res = _lmHelp.CreateSequenceStatement(new IStatement[]{});
			bool bRequiresElement;
			string strError;
			var elem = DetermineElementInstanceOrAddError(hotkeyInput, finder, out bRequiresElement, out strError);
			
			// An error message is added, and processing continues; if no element was found, the
			// result holds only this message.
			if (strError != null)
			{
				res.AddStatement(_lmHelp.CreateMessageStatement(strError,  PELTELOR.ElreVia.Core.Messages.Severity.Error, /*dnd*/true));
			}

			var mouseAction = hotkeyInput.InputAction as PELTELOR.ElreVia.VisualEditor.Hotkeys.ExecuteMouseInputAction;
			if (elem != null && mouseAction != null)
			{
				Debug.Assert(bRequiresElement, "bRequiresElement");
				InputHandlingMethodVariables methodData = _varDeclTable[InputHandlingTemplate.MethodByHotkey(hotkeyInput.Hotkey)];
				Debug.Assert(methodData != null);
				IVariableToDeclare[] localVars = methodData.GetVariablesToDeclare((IInputAction)mouseAction.CodeGenerationHelp);
				// The mouse action is expected to have two locals with one name each. The first is
				// passed on as the event variable, and the second receives the parent
				// visualization pointer.
				Debug.Assert(localVars.Length == 2);
				Debug.Assert(localVars[0].VariableNames.Length == 1);
				Debug.Assert(localVars[1].VariableNames.Length == 1);

			

				string strTempEventVarName = localVars[1].VariableNames[0];
				IExpression tempEventVarRef = LMBuilder.ParseExpression(localVars[0].VariableNames[0], /*dnd*/true);
				IExpression tempEventVar = LMBuilder.ParseExpression(strTempEventVarName, /*dnd*/true);
				IExpression varParentVisu = _lmHelp.CreateVarExpr(InputHandlingTemplate.ParentVisuVar);
				res.AddStatement(LMBuilder.CreateAssignmentStatement(null, tempEventVar, varParentVisu));


				// The element is reached through the pointer just assigned, written as
				// tempVar^.InstanceName.
				IExpression elementInstance = LMBuilder.ParseExpression(string.Format("{0}^.{1}", strTempEventVarName, elem.InstanceName), /*dnd*/true);
				// A hotkey that reacts to key-up produces a mouse-up event, while key-down
				// produces a mouse-down event.
				res.AddStatement(GenerateHandleMouseEvent(elementInstance, tempEventVarRef, !hotkeyInput.Hotkey.ReactToKeyDown));
			}

			return res;
		}

		private IStatement GenerateHandleMouseEvent(IExpression elementInstance, IExpression tempEventVar, bool bUp)
		{
			Debug.Assert(elementInstance != null, "elementInstance != null");
			Debug.Assert(tempEventVar != null, "tempEventVar != null");
			var res = _lmHelp.CreateSequenceStatement(new IStatement[]{});

			// This fills the event variable for the element, with the below-coordinate flag set to
			// FALSE and the up flag taken from bUp.
			res.AddStatement(_lmHelp.CreateFunctionCallStatement(_idents.Visu_FctBuildMouseEventOnElem,
					elementInstance/*_elementInstance*/, _lmHelp.Value_FALSE_Literal /*bMouseEventBelowCoord*/, bUp ? _lmHelp.Value_TRUE_Literal : _lmHelp.Value_FALSE_Literal /*bMouseEventUp*/, tempEventVar/*_tempEventVar*/));

			// The element's HandleInput is then called with the address of the event variable
			// filled by the previous statement.
			res.AddStatement(_lmHelp.CreateMethodCallStatement(DUP(elementInstance), "HandleInput", LMBuilder.CreateOperatorExpression(null, Operator.Address, DUP(tempEventVar))));

			return res;
		}

	}
}
