namespace PELTELOR.ElreVia.VisualObject.Hotkeys.Obsolete
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Text;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.VisualEditor.Hotkeys;
	using PELTELOR.ElreVia.VisualObject.CodeGeneration;
	using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;
	using PELTELOR.ElreVia.Utilities;
	using ILibraryIdentifiers = PELTELOR.ElreVia.VisualObject.CodeGeneration.ILibraryIdentifiers;

	/// <summary>Creates ST-Code from Hotkey-Configurations, provides Code for VisuItf,
	/// for Singletons (e.g. /IF defined(...)-clauses), and Variables used by the VisuItf-Hotkey-Methods</summary>
	internal class STHotkeysCodeGeneration : HotkeysCodeGeneration_Base
	{
		#region Computation

		/// <summary>
		/// Holds the finished ST text for one hotkey input next to the data the base type keeps;
		/// the text is stored as an empty string when none is given.
		/// </summary>
		protected class HotkeyCode : HotkeyCode_Base
		{
			private string _stCode;
			public HotkeyCode(IHotkey hotkey, long lId, string stCode, List<IVisuAccessRightHotkeyInfo> AccessRights)
				: base(hotkey, lId, AccessRights)
			{
				if (null == stCode)
					stCode = String.Empty;

				_stCode = stCode;
			}

			public string Code
			{
				get
				{
					return _stCode;
				}
			}
		}

		#endregion

		#region Construction
		/// <summary>
		/// Function block whose key-down and key-up methods receive the generated code and local
		/// declarations.
		/// </summary>
		private InputsFbUtil _inputsFb;
		/// <summary>
		/// Set once in the constructor; when false, no user-group read or group guards are written.
		/// </summary>
		private bool _bHasAccessRights;

		#region WriteCode

		internal STHotkeysCodeGeneration(IHotkeysConfiguration configuration, IMetaObject moProviding, InputsFbUtil inputsFb, InputActionsCodeOncePerVisuTable_Textual optSingletonCode, VarInfo[] optVisuItfVariables, List<string> lstUsedVariables, int iMajorLanguageModelVersion, ILibraryIdentifiers idents) :
			base(configuration, moProviding, optSingletonCode, optVisuItfVariables, lstUsedVariables, iMajorLanguageModelVersion, idents)
		{
			_inputsFb = inputsFb;

			_bHasAccessRights = CheckAccessRights(configuration);
		}

		/// <summary>
		/// Returns true as soon as any configured input is an IHotkeyInput2, the only type whose
		/// snippets carry access rights; its rights list is not inspected here.
		/// </summary>
		private bool CheckAccessRights(IHotkeysConfiguration config)
		{
			bool bRet = false;

			ICollection<IHotkeyInput> allKeys = config.ConfiguredHotkeys;
			foreach (var key in allKeys)
			{
				if (key is IHotkeyInput2)
				{
					bRet = true;
					break;
				}
			}

			return bRet;
		}

		protected override void GenerateHotkeyMethodCode(ICollection<SameKeyGroup> lstKeyInputs, bool bReactToKeyDown)
		{
			// An empty collection adds neither code nor local declarations to the method.
			if (0 == lstKeyInputs.Count)
				return;

			bool bHasRestricetedAccess = false;

			string stMethod = InputsFbUtil.GetMethodByHotkeyKeyDirection(bReactToKeyDown);

			StringBuilder sbBuilder = new StringBuilder((lstKeyInputs.Count * 1000));

			// The user-group read is written only once per method, and only if some group actually
			// lists operable user groups.
			if (_bHasAccessRights)
			{
				foreach (SameKeyGroup group in lstKeyInputs)
				{
					if (group.OperableGroupIds.Count > 0)
					{
						bHasRestricetedAccess = true;
						break;
					}
				}

				if (bHasRestricetedAccess)
				{
					sbBuilder.AppendLine("{IF defined(variable:Visu__VisualManager__GVL__3.__VisuUserMgmt_Exist)}");
					sbBuilder.AppendLine("_dwUserGroup := pClientData^.GlobalData.CurrentUserGroupId;");
					sbBuilder.AppendLine("{END_IF}");
				}
			}


			foreach (SameKeyGroup group in lstKeyInputs)
			{
				// Gruppieren nach Key-CanonicalName
				string stQualifiedKeyVariableName = HotkeysMappingTable.GetQualifiedKeyVariableName(group.CanonicalKeyName);

				sbBuilder.AppendLine(String.Format("{{IF defined(variable:{0})}}", stQualifiedKeyVariableName));

				bool bOpenIf = false;
				// Example: OperableGroupIds {2, 5} gives "IF (_dwUserGroup = -1 OR _dwUserGroup =
				// 2 OR _dwUserGroup = 5) THEN", so -1 is always admitted alongside the listed
				// groups.
				if (_bHasAccessRights && group.OperableGroupIds.Count > 0)
				{
					string stStart = "IF (_dwUserGroup = -1";

					foreach (int iUserGroup in group.OperableGroupIds)
					{
						stStart += String.Format(" OR _dwUserGroup = {0}", iUserGroup);
					}

					stStart += ") THEN";
					sbBuilder.AppendLine(stStart);
					bOpenIf = true;
				}

				sbBuilder.AppendLine(String.Format("\tIF {0} = {1} THEN", InputsFbUtil.KeyCodeVariable, stQualifiedKeyVariableName));
				// Gruppieren nach den Modifiern
				foreach (SameKeyModifiersGroup key in group.SameModifierHotkeyInputs)
				{
					// Only the low three modifier bits are compared; a modifier value of 3 gives
					// "IF (<modifiers> AND 16#7) = 16#3 THEN".
					sbBuilder.AppendLine(String.Format("\t\tIF ({0} AND 16#{1:X}) = 16#{2:X} THEN", InputsFbUtil.KeyModifiersVariable, 7, (int)key.Modifier));
					// Die einzelnen Hotkey-Snippets ausgeben
					foreach (HotkeyCode snippet in key.CodeSnippets)
					{
						sbBuilder.AppendLine(snippet.Code);
					}
					// The first matching modifier group ends the method, so a keypress runs one
					// group's snippets and skips any later groups.
					sbBuilder.AppendLine("\t\t\tRETURN;");
					sbBuilder.AppendLine("\t\tEND_IF");
				}

				sbBuilder.AppendLine("\tEND_IF");

				// Closes the access-rights IF only when one was opened for this group, keeping
				// IF/END_IF pairs balanced.
				if (bOpenIf)
				{
					sbBuilder.AppendLine("END_IF");
				}

				sbBuilder.AppendLine("{ELSE}");// wenn die Hotkey-Variable nicht definiert ist => Warning schreiben
				string stWarning = String.Format(Strings.Hotkey_KeyNotDefined_Message, group.CanonicalKeyName);
				VisualSourcePosition p = new VisualSourcePosition(group.FirstKeyId);
				p.IsHotkeyKeyPosition = true;
				sbBuilder.AppendLine(String.Format("\t{1}{{warning '{0}' show_compile}}", stWarning, p.PositionPragma));
				sbBuilder.AppendLine("{END_IF}");
			}
			// The method name follows the key direction, so key-down and key-up groups go to
			// different methods.
			InputsMethodContent content = _inputsFb[stMethod];
			System.Diagnostics.Debug.Assert(null != content);
			// All groups are added as one block, after which the local variables declared for this
			// method are copied into it.
			content.AddMethodCode(-1, sbBuilder.ToString());
			// Deklaration der lokalen Variablen dazukopieren
			content.Declare(((VariableDeclarationTable_Textual)this._varDeclTable)[stMethod]);
		}

		protected override InputHandlingVariableDeclarationTable_Base CreateInputVariableDeclarationTable(IEnumerable<VarInfo> optVisuItfVariables)
		{
			return new VariableDeclarationTable_Textual(Fun.ToArr<VarInfo>(optVisuItfVariables));
		}

		protected override InputActionsCodeOncePerVisuTableBase CreateSingletonTable()
		{
			return new InputActionsCodeOncePerVisuTable_Textual();
		}

		protected override InputActionCodeGenerationDataBase CreateInputActionData(int projectHandle, Guid objectGuid, long basePos, IVisualElem elem, IHotkey hotkey, IInputAction inputAction, int lmVersion)
		{
			// Variables for the action come from the method matching the hotkey's direction;
			// shared singleton variables come from the table itself.
			InputHandlingMethodVariables context = _varDeclTable[InputsFbUtil.GetMethodByHotkey(hotkey)];
			System.Diagnostics.Debug.Assert(null != context);

			IVariableToDeclare[] hotkeyMethodVariables = context.GetVariablesToDeclare(inputAction);
			IVariableToDeclare[] singletonVariables = this._varDeclTable.GetVariablesToDeclare(inputAction);
			return new PELTELOR.ElreVia.VisualObject.ActionTable.InputActionCodeGenerationData_Textual(projectHandle, objectGuid, basePos, elem, hotkeyMethodVariables, singletonVariables, lmVersion);
		}

		protected override void GenerateCodeForHotkey(IHotkeyInput hotkey, List<HotkeyCode_Base> lstSnippets, VisualElementForHotkeysFinder finder)
		{
			Debug.Assert(null != hotkey);
			Debug.Assert(null != lstSnippets);
			Debug.Assert(null != finder);

			VisualSourcePosition pos = new VisualSourcePosition(hotkey.Id);
			pos.IsHotkeyActionPosition = true;

			StringBuilder sb = new StringBuilder();
			sb.Append(pos.PositionPragma);

			IExecuteMouseAction mouseInputAction = hotkey.InputAction as IExecuteMouseAction;
			IExecuteStandardAction standardInputAction = hotkey.InputAction as IExecuteStandardAction;

			// A standard action takes precedence; a standard action wrapper with no inner action
			// falls through to the mouse check and then to the warning.
			if (standardInputAction!=null && standardInputAction.InputAction != null)
			{
				sb.Append(GenerateStandardActionCodeSnippet(hotkey, finder, standardInputAction.InputAction, pos.Position));
			}
			else if (mouseInputAction!=null)
			{
				GenerateMouseActionCode(sb, hotkey, finder);
			}
			else
			{
				// Switching to the key position makes the warning point at the key instead of the
				// action.
				pos.IsHotkeyKeyPosition = true;// MDIF should be always highlighted when warning appears
				sb.AppendFormat("{1}{{warning '{0}' show_compile}}", string.Format(Strings.Hotkey_NoInputActionConfigured, hotkey.Hotkey.CanonicalKeyName), pos.PositionPragma);
			}

			if (sb.Length > 0)
			{
				// Only IHotkeyInput2 supplies access rights; other inputs pass null.
				if (hotkey is IHotkeyInput2)
				{
					IHotkeyInput2 hotkey2 = hotkey as IHotkeyInput2;
					lstSnippets.Add(new HotkeyCode(hotkey2.Hotkey, hotkey2.Id, sb.ToString(), hotkey2.AccessRights));
				}
				else
					lstSnippets.Add(new HotkeyCode(hotkey.Hotkey, hotkey.Id, sb.ToString(), null));
			}
		}

		private void GenerateMouseActionCode(StringBuilder sb, IHotkeyInput hotkeyInput, VisualElementForHotkeysFinder finder)
		{
			bool bFound;
			string stError;
			IVisualElem foundElem = DetermineElementInstanceOrAddError(hotkeyInput, finder, out bFound, out stError);

			if (stError != null)
			{
				sb.AppendLine(ErrorMsgAsPragmastatement(stError));
			}// Gemeldeten, schon dargestellten Fehler als Pragma ausgeben

			ExecuteMouseInputAction mouseInputAction = hotkeyInput.InputAction as ExecuteMouseInputAction;
			if (foundElem != null && mouseInputAction != null)
			{
				Debug.Assert(bFound);

				// In den Types-Vars nachsehen:
				InputHandlingMethodVariables context = _varDeclTable[InputsFbUtil.GetMethodByHotkey(hotkeyInput.Hotkey)];
				Debug.Assert(null != context);

				IVariableToDeclare[] iDecl = context.GetVariablesToDeclare((IInputAction)mouseInputAction.CodeGenerationHelp);
				// The action is expected to declare exactly two single-name variables: first the
				// temporary mouse event, then the element pointer.
				Debug.Assert(2 == iDecl.Length);
				Debug.Assert(1 == iDecl[0].VariableNames.Length);
				Debug.Assert(1 == iDecl[1].VariableNames.Length);
				string stVisuElemInsertMouseEventVar = iDecl[0].VariableNames[0];
				string stVisuElemPtr = iDecl[1].VariableNames[0];
				// The pointer is set to the parent visualization, and the element is then reached
				// through it, for example "ptr^.Elem1".
				sb.AppendFormat("{0} := {1};", stVisuElemPtr, InputsFbUtil.SpecialVariablesSingleton.ParentVisuVariable);

				// Now I can write the code
				string stMouseElement = string.Format("{0}^.{1}", stVisuElemPtr, foundElem.InstanceName);
				// The up flag is the inverse of ReactToKeyDown, so a key-down hotkey builds a
				// mouse-down event.
				GenerateHandleMouseEvent(sb, stMouseElement, stVisuElemInsertMouseEventVar, !hotkeyInput.Hotkey.ReactToKeyDown);
			}
		}

		private void GenerateHandleMouseEvent(StringBuilder sb, string stElementAccess, string stTempEventVar, bool bUp)
		{
			Debug.Assert(null != sb);
			Debug.Assert(null != stElementAccess);
			Debug.Assert(null != stTempEventVar);
			// Builds the event into the temporary variable, then passes its address to the
			// element's HandleInput, for example "p^.E.HandleInput(ADR(evt));".
			sb.AppendLine(string.Format("{0}({1}, FALSE, {2}, {3});", _idents.Visu_FctBuildMouseEventOnElem, stElementAccess, (bUp) ? "TRUE" : "FALSE", stTempEventVar));
			sb.AppendLine(string.Format("{0}.{1}(ADR({2}));", stElementAccess, "HandleInput", stTempEventVar));
		}

		#endregion
		#endregion
	}
}
