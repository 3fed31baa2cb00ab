namespace PELTELOR.ElreVia.InputAssistant
{
	using System;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;


	/// <summary>
	/// Abstract class used as basis for IA walkers
	/// </summary>
	public abstract class PreCompileContextWalker
	{
		/// <summary>
		/// Contains rules/specifications for the walker (e.g. object type)
		/// </summary>
		private ISelector _selector;

		/// <summary>
		/// The current signature (POU/Datatype...)
		/// </summary>
		protected ISignature _signCurrent;

		/// <summary>
		/// The pccs
		/// </summary>
		protected InputAssistantScope  _iasScope;

		/// <summary>
		/// The pcc top level
		/// </summary>
		protected IAPreCompileContext _iapccTopLevel;

		/// <summary>
		/// Accepts the specified item (IA relevant?)
		/// </summary>
		/// <param name="iapcc">The iapcc.</param>
		/// <returns><c>true</c> if item is relevant; otherwise <c>false</c>.</returns>
		protected abstract bool Accept(IAPreCompileContext iapcc);

		/// <summary>
		/// Accepts the specified item (IA relevant?)
		/// </summary>
		/// <param name="iapcc">The iapcc.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="signParent">The sign parent.</param>
		/// <param name="stQualifier">The st qualifier.</param>
		/// <returns><c>true</c> if item is relevant; otherwise <c>false</c>.</returns>
		protected abstract bool Accept(IAPreCompileContext iapcc, ISignature signature, ISignature signParent, string stQualifier);

		/// <summary>
		/// Initializes a new instance of the <see cref="PreCompileContextWalker"/> class.
		/// </summary>
		/// <param name="selector">The selector.</param>
		/// <param name="iasScope">The ias scope.</param>
		public PreCompileContextWalker(ISelector selector, InputAssistantScope iasScope)
		{
			// The selector gets a back reference to this walker, so its callbacks can reach
			// IsAllowedType, IsCallable, AddAlias and FillVariableComponents.
			_selector = selector;
			_selector.Walker = this;
			_iasScope = iasScope;
			if (_selector.objectGuid != Guid.Empty)
			{
				// _signCurrent stays null unless the selector names an object. Walk and IsTopLevel
				// use it to keep the selected object and its parent reachable.
				_signCurrent = iasScope.GetSignature(_selector.objectGuid);
			}
		}

		/// <summary>
		/// Gets the selector.
		/// </summary>
		/// <value>The selector.</value>
		protected ISelector Selector
		{
			get { return _selector; }
		}

		/// <summary>
		/// Determine whether the result list has any items
		/// </summary>
		/// <returns>True if any item is in the list; otherwise false.</returns>
		public virtual bool HasItems()
		{
			// The base class has no result list and always reports items. With
			// SelectorFlags.TestIfEmpty set, a walker that does not override this stops before
			// walking anything.
			return true;
		}

		/// <summary>
		/// Walks the list of available global and local symbols.
		/// </summary>
		public void Walk()
		{
			// An exception in one context is swallowed, and the walk goes on with the next
			// context.
			foreach (IAPreCompileContext iapcc in _iasScope.PreCompileContexts)
			{
				try
				{
					// With TestIfEmpty the caller only needs to know whether anything matches, so
					// the walk stops at the first collected item.
					if (Selector.GetFlag(SelectorFlags.TestIfEmpty) && HasItems())
					{
						return;
					}

					Walk(iapcc);
				}
				catch
				{
					;// intentionally left blank
				}
			}
		}

		/// <summary>
		/// Walks the passed precompile context
		/// </summary>
		/// <param name="iapcc">The iapcc.</param>
		private void Walk(IAPreCompileContext iapcc)
		{
			ILanguageModelManager9         lmgr9;
			ILanguageModelManager18 lmgr18;
			string applicationName = string.Empty;

			// This is set before Accept so that items created later in this pass (in AddAlias, for
			// example) refer to the context now being walked.
			_iapccTopLevel = iapcc;
			if (Accept(iapcc) == false)
			{
				return;
			}

			lmgr9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
			lmgr18 = SystemInstances.LanguageModelMgr as ILanguageModelManager18;

			// The newer manager interface is preferred and gets false as its extra argument.
			// Otherwise the older interface is used.
			if (lmgr18 != null)
			{
				applicationName = lmgr18.GetApplicationNameByGuid (iapcc.PCC.ApplicationGuid, false);
			}
			else
			{
				applicationName = lmgr9.GetApplicationNameByGuid (iapcc.PCC.ApplicationGuid);
			}

			ISignature[] signatures = iapcc.PCC.AllSignatures;

			foreach (ISignature signature in signatures)
			{
				try
				{
					if (Selector.GetFlag(SelectorFlags.TestIfEmpty) && HasItems())
					{
						break;
					}

					// Signatures without an SV node are skipped. The exception is signatures
					// marked generated_intellisense_item, which are walked with an empty qualifier
					// whatever UseStructuringNames says.
					ISVNode node = _iasScope.GetSVNode(signature, null);
					if (node == null)
					{
						if(signature.HasAttribute("generated_intellisense_item"))
						{
							Walk(iapcc, signature, null, string.Empty);
						}
						continue;
					}
					else
					{
						string stFQN = string.Empty;
						
						// With UseStructuringNames, names are prefixed with the application name.
						// For example, application "App1" and signature "PLC_PRG" give
						// "App1.PLC_PRG". A null or empty name leaves the prefix empty.
						if(Selector.GetFlag(SelectorFlags.UseStructuringNames))
						{
							if((applicationName != null && applicationName != ""))
							{
								stFQN = applicationName;
							}
						}

						Walk(iapcc, signature, null, stFQN);
					}
				}
				catch
				{
					;// intentionally left blank
				}
			}
		}

		/// <summary>
		/// Walks a signature and all subsignatures of such passed signature recursively
		/// </summary>
		/// <param name="iapcc">The iapcc.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="signParent">The parent signature.</param>
		/// <param name="stQualifier">The dotted name.</param>
		public void Walk(IAPreCompileContext iapcc, ISignature signature, ISignature signParent, string stQualifier)
		{
			// A signature rejected by Accept is still walked if it is the selected object, or the
			// parent of the selected object. This keeps the members of the current POU and its
			// parent in the results.
			if (Accept(iapcc, signature, signParent, stQualifier) == false &&
          signature.ObjectGuid != _selector.objectGuid &&
          (_signCurrent == null || _signCurrent.ParentObjectGuid != signature.ObjectGuid))
			{
				return;
			}

			List<ISignature> subSignatures = _iasScope.GetAllSubSignatures(signature, iapcc.PCC);
			// Qualifier examples: "" plus "FB1" gives "FB1", and "App1" plus "FB1" gives
			// "App1.FB1".
			if (stQualifier.Length == 0)
			{
				stQualifier = signature.OrgName;
			}
			else
			{
				stQualifier = stQualifier + "." + signature.OrgName;
			}

			// The top-level result decides two things: whether TopLevelSignaturesOnly prunes this
			// branch, and whether the qualifier is reset for the children.
			bool bTopLevel = _iasScope.IsTopLevel(iapcc.PCC, signature, _signCurrent, true);
      if (subSignatures != null && subSignatures.Count > 0)
      {
        if (!bTopLevel &&
            _selector.GetFlag(SelectorFlags.TopLevelSignaturesOnly))
        {
          // We are looking for top level signatures and this signature
          // is not top level, so don't walk the subsignatures.
        }
        else
        {
          if (bTopLevel)
          {
            // If we are searching for global signatures, we want to see the
            // sub-signatures as though they were *global* signatures.
            // Therefore, we say that the qualified name is nil.
            stQualifier = "";
          }

          foreach (ISignature subSignature in subSignatures)
          {
            // The try block is per child, so one failing sub-signature does not stop its siblings
            // from being walked.
            try
            {
              if (_selector.GetFlag(SelectorFlags.TestIfEmpty) && HasItems())
              {
                return;
              }

              if (bTopLevel) // Selected object is on top level
              {
                /*
                 * If it's top level, and we have a function block, the inherited functions
                 * should be filtered out as the inherited functions cannot be accessed in
                 * ST.
                 * 
                 * Therefore, if the selected source is top-level and we are in a function block,
                 * filter out inherited methods and methods implementing interfaces.
                 */
                // don't include inherited methods
                if (subSignature.GetFlag(SignatureFlag.MethodIsInherited) || 
                    subSignature.GetFlag(SignatureFlag.MethodIsImplementingInterface))
                {
                  // The flags alone are not enough. A child is only skipped when Common.IsDerived
                  // confirms it relative to this signature. Other flagged children are still
                  // walked.
                  if (Common.IsDerived(iapcc.PCC, subSignature, signature))
                  {
                    // subsignature is inherited
                    continue;
                  }
                }
              }

              Walk(iapcc, subSignature, signature, stQualifier);
            }
            catch
            {
              ;// intentionally left blank
            }
          }
        }
      }
		}

		/// <summary>
		/// Determines whether type is compatible to criterias defined by the selector.
		/// </summary>
		/// <param name="pcc">The pcc.</param>
		/// <param name="type">The type.</param>
		/// <param name="selector">The selector.</param>
		/// <returns>
		///   <c>true</c> if type matches criterias; otherwise <c>false</c>.
		/// </returns>
		public bool IsAllowedType(IPreCompileContext pcc, IType type, ISelector selector)
		{
			// A null type, or a selector without typeClasses, accepts everything.
			TypeClass[] acceptableTypes = selector.typeClasses;
			if (type == null || acceptableTypes == null)
			{
				return true;
			}

			TypeClass eType = type.Class;
			// Arrays and pointers are judged by their base type, recursively. For example, POINTER
			// TO ARRAY OF INT is judged as INT. If the base is null, the type is compared by its
			// own class below.
			if (eType == TypeClass.Array)
			{
				IArrayType arrayType = type as IArrayType;
				IType arrayBaseType = arrayType.Base;
				if (arrayBaseType != null)
				{
					return IsAllowedType(pcc, arrayBaseType, selector);
				}
			}
			if (eType == TypeClass.Pointer)
			{
				IPointerType pointerType = type as IPointerType;
				IType pointerBaseType = pointerType.Base;
				if (pointerBaseType != null)
				{
					return IsAllowedType(pcc, pointerBaseType, selector);
				}
			}
			// A user-defined type whose signature has the Type flag and exactly one variable is
			// judged by that variable's type, so its base type decides.
			if (eType == TypeClass.UserDefined)
			{
				IPreCompileContext pccTopLevel;
				ISignature topdog = _iasScope.FindSignature(pcc, type, out pccTopLevel);
				if (topdog != null)
				{
					if (topdog.GetFlag(SignatureFlag.Type))
					{
						IVariable[] vars = topdog.All;
						if (vars != null &&
							vars.Length == 1)
						{
							IType aliasBaseType = vars[0].Type;
							if (aliasBaseType != null)
							{
								return IsAllowedType(pcc, aliasBaseType, selector);
							}
						}
					}
				}
			}

			IPreCompileContext pccAllowed;
			bool ret = false;
			// The first matching entry decides. A FunctionBlock entry against a user-defined type
			// ends the search either way, and the result depends on the Alias flag of the found
			// signature.
			foreach(TypeClass acceptable in acceptableTypes)
			{
				if (acceptable == eType)
				{
					ret = true;
					break;
				}
				else if (acceptable == TypeClass.FunctionBlock &&
						eType == TypeClass.UserDefined)
				{
					ISignature sign = _iasScope.FindSignature(pcc, type, out pccAllowed);
					if (sign == null)
					{
						ret = false;
						break;
					}
					else if(!sign.GetFlag(SignatureFlag.Alias))
					{
						ret = false;
						break;
					}
					else
					{
							ret = true;
							break;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Determines whether symbol is callable.
		/// </summary>
		/// <param name="pcc">The pcc.</param>
		/// <param name="type">The type.</param>
		/// <param name="selector">The selector.</param>
		/// <param name="bInterface">if set to <c>true</c> [b interface].</param>
		/// <returns><c>true</c> if symbol is callable; otherwise <c>false</c>.</returns>
		public bool IsCallable(IPreCompileContext pcc, IType type,ISelector selector,out bool bInterface)
		{
			// The out value is cleared first, so every return path leaves it defined. Only the
			// Interface branch sets it to true.
			bInterface = false;

			if (pcc == null || type == null)
			{
				return false;
			}

			// Arrays and pointers are unwrapped to their base type. A null base ends in the null
			// check above and returns false.
			if (type.Class == TypeClass.Array)
			{
				IArrayType arrayType = type as IArrayType;
				return IsCallable(pcc, arrayType.Base,selector,out bInterface);
			}
			if (type.Class == TypeClass.Pointer)
			{
				IPointerType pointerType = type as IPointerType;
				return IsCallable(pcc, pointerType.Base, selector,out bInterface);
			}

			IPreCompileContext pccTopLevel;
			ISignature topdog = _iasScope.FindSignature(pcc, type, out pccTopLevel);
			if (topdog == null)
			{
				return false;
			}
			else if (topdog.POUType == Operator.Program)
			{
				// never, in structured text, can you do program_instance.method_or_property 
				return false;
			}
			// prohibit the calling of aliases and aliases are mostly instance<b>s</b>
			else if (topdog.GetFlag(SignatureFlag.Alias))
			{
				return false;
			}
			// this cannot be done with pointers and arrays
			else if (topdog.POUType == Operator.FunctionBlock ||
				topdog.POUType == Operator.Interface)
			{
				if(topdog.POUType == Operator.Interface)
				{
					// Callers use this value to list interface members without marking them as
					// valid selections.
					bInterface = true;
				}
				// function blocks and interfaces are only possible to call if they have sub-stuff
				if (selector.GetFlag(SelectorFlags.SubSignaturesOnly))
				{
					if (_iasScope.HasSubSignatures(
						pcc,
						topdog,
						selector.subSignatureCallback)
						)
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}

			// Structs, functions and other POU types are not callable.
			return false;
		}

		/// <summary>
		/// Adds an alias.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="variableParam">The variable param.</param>
		/// <param name="pcc">The pcc.</param>
		/// <param name="signTopLevel">The sign top level.</param>
		/// <param name="bDynamic">if set to <c>true</c> [b dynamic].</param>
		/// <param name="selector">The selector.</param>
		public void AddAlias(InputAssistantItemBase item, IVariable variableParam, IPreCompileContext pcc, ISignature signTopLevel, bool bDynamic, ISelector selector)
		{
			// Only variables flagged as alias are expanded. Anything else returns without changing
			// item.
			if (!variableParam.GetFlag(VarFlag.Alias))
			{
				// irrelevant
				return;
			}

			// work with what's in the alias' IType.
			IType baseType = variableParam.Type;
			if (baseType == null)
			{
				return;
			}

			// find what actual structure this alias stands for
			TypeClass tc = baseType.Class;
			switch (tc)
			{
				case TypeClass.UserDefined:
					IUserdefType userDefType = baseType as IUserdefType;
					IPreCompileContext pccTopLevel = null;
					ISignature ultimateDeclaration = _iasScope.FindSignature(pcc, userDefType, out pccTopLevel);
					if (ultimateDeclaration == null)
					{
						return;
					}

					if (selector.GetFlag(SelectorFlags.InstanceCalls))
					{
						List<ISignature> subSignatures = _iasScope.GetAllSubSignatures(ultimateDeclaration, pccTopLevel);
						if (subSignatures != null && subSignatures.Count > 0)
						{
							// Property accessors collapse to one name. "Speed__get" and
							// "Speed__set" both become "Speed", and the first one found wins.
							Dictionary<string, ISignature> methodNames = new Dictionary<string, ISignature>();
							foreach (ISignature subSignature in subSignatures)
							{
								// A null subSignatureCallback accepts every sub-signature.
								if (selector.subSignatureCallback == null ||
									selector.subSignatureCallback(pccTopLevel, ultimateDeclaration, subSignature))
								{
									string stName = string.Empty;
									if (subSignature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
									{
										stName = subSignature.OrgName.Replace("__get", "");
										stName = stName.Replace("__set", "");
									}
									else
									{
										stName = subSignature.OrgName;
									}

									if (!methodNames.ContainsKey(stName))
									{
										methodNames[stName] = subSignature;
										string stQualifiedName = item.QualifiedName + "." + stName;
										ISignatureInputAssistantItem ssItem = new SignatureInputAssistantItem(_iasScope,_iapccTopLevel, subSignature, signTopLevel, stName, stQualifiedName, true);
										item.AddItem(ssItem);
									}
								}
							}
						}
					}

					// Variables are read from the context returned by FindSignature, which can
					// differ from pcc.
					IVariable[] vars = _iasScope.GetAllVariables(ultimateDeclaration,pccTopLevel.ApplicationGuid);
					if (vars != null && vars.Length > 0)
					{
						// For IO configuration GVLs, each variable item also gets an origin found
						// from its source position.
						bool bIsIoConfigGvl = Common.IsIOConfigGVL(ultimateDeclaration);
						
						foreach (IVariable variable in vars)
						{
							IType type = variable.Type;
							if (type == null)
							{
								continue;
							}

							if (selector.variableCallback != null)
							{
								if (!selector.variableCallback(pccTopLevel, ultimateDeclaration, variable, signTopLevel))
								{
									continue;
								}
							}

							// A nested alias is expanded into the same parent item.
							if (variable.GetFlag(VarFlag.Alias))
							{
								AddAlias(item, variable, pcc, signTopLevel, bDynamic, selector);
								break;
							}
							else
							{
								string stQualifiedName = item.QualifiedName + "." + variable.OrgName;
								string stName = variable.OrgName;
								bool bStructured = Common.IsStructured(variable.Type);
								bool bIsValid = IsAllowedType(pccTopLevel, variable.Type, selector);
								// For instance calls only structured, callable members are listed.
								// Arrays, pointers, interfaces, and every member under
								// SubSignaturesOnly are still added, but with bIsValid false.
								if (selector.GetFlag(SelectorFlags.InstanceCalls))
								{
									if (bStructured == false)
									{
										continue;
									}

									bool bIsInterface = false;
									if (!IsCallable(pccTopLevel, type, selector, out bIsInterface))
									{
										// member is not callable, don't show it
										continue;
									}

									if ((type.Class == TypeClass.Array) ||
										(type.Class == TypeClass.Pointer) ||
										bIsInterface ||
										selector.GetFlag(SelectorFlags.SubSignaturesOnly))
									{
										bIsValid = false;
									}
								}
								VariableInputAssistantItem vItem = new VariableInputAssistantItem(_iapccTopLevel, variable, stName, stQualifiedName, bIsValid, signTopLevel,selector, bDynamic);
                if (bIsIoConfigGvl)
								{
									vItem.Origin = Common.FindOriginBySourcePosition (pccTopLevel, variable);
								}
								item.AddItem(vItem);
							}
						}
					}
					break;

				case TypeClass.Array:
					IArrayType arrayType = baseType as IArrayType;
					if (arrayType == null || arrayType.Base == null)
					{
						break;
					}

					if (Common.IsStructured(arrayType.Base) == false)
					{
						// no struct, no expand
						break;
					}

					// Array access items are named after the parent. For example, "arr" gives
					// "arr[]".
					string stClassName = item.Name + "[]";
					string stClassQualifiedName = item.QualifiedName + "[]";
					bool bIsValidArrayClass = IsAllowedType(pcc, arrayType.Base, selector);
					if (selector.GetFlag(SelectorFlags.InstanceCalls))
					{
						bool bIsInterface = false;
						if (!IsCallable(pcc, arrayType.Base, selector, out bIsInterface))
						{
							// member is not callable, don't show it
							break;
						}

						if ((arrayType.Base.Class == TypeClass.Array) ||
							(arrayType.Base.Class == TypeClass.Pointer) ||
							bIsInterface ||
							selector.GetFlag(SelectorFlags.SubSignaturesOnly))
						{
							bIsValidArrayClass = false;
						}
					}
					AccessInputAssistantItem aiaClassArray = new AccessInputAssistantItem(_iapccTopLevel, arrayType.Base, stClassName, stClassQualifiedName, bIsValidArrayClass, true, signTopLevel, item.Icon, selector, _iasScope);
					item.AddItem(aiaClassArray);
					break;

				case TypeClass.Pointer:
					IPointerType pointerType = baseType as IPointerType;
					if (pointerType == null || pointerType.Base == null)
					{
						break;
					}

					if (Common.IsStructured(pointerType.Base))
					{
						// stClassName and stClassQualifiedName are declared in the Array case and
						// reused here, because switch sections share one scope. For example, "p"
						// gives "p^".
						stClassName = item.Name + "^";
						stClassQualifiedName = item.QualifiedName + "^";
						bool bIsValidPointerClass = IsAllowedType(pcc, pointerType.Base, selector);
						if (selector.GetFlag(SelectorFlags.InstanceCalls))
						{
							bool bIsInterface = false;
							if (!IsCallable(pcc, pointerType.Base, selector, out bIsInterface))
							{
								// member is not callable, don't show it
								break;
							}

							if ((pointerType.Base.Class == TypeClass.Array) ||
								(pointerType.Base.Class == TypeClass.Pointer) ||
								bIsInterface ||
								selector.GetFlag(SelectorFlags.SubSignaturesOnly))
							{
								bIsValidPointerClass = false;
							}
						}

            AccessInputAssistantItem aiaClassPointer = new AccessInputAssistantItem(_iapccTopLevel, pointerType.Base, stClassName, stClassQualifiedName, bIsValidPointerClass, true, signTopLevel, item.Icon, selector, _iasScope);
						item.AddItem(aiaClassPointer);
					}
					break;
			}
		}

		/// <summary>
		/// Fills the variables components.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="type">The type.</param>
		/// <param name="iapcc">The iapcc.</param>
		/// <param name="bDynamic">if set to <c>true</c> [b dynamic].</param>
		/// <param name="signTopLevel">The sign top level.</param>
		/// <param name="selector">The selector.</param>
		public void FillVariableComponents(InputAssistantItemBase item, IType type, IAPreCompileContext iapcc, bool bDynamic, ISignature signTopLevel, ISelector selector)
		{
			// type is dereferenced without a check, so callers must pass a non-null type.
			TypeClass tc = type.Class;
			switch (tc)
			{
				case TypeClass.UserDefined:
					IUserdefType userDefType = type as IUserdefType;
					if (userDefType == null)
					{
						return;
					}

					IPreCompileContext pccTopLevel = null;
					ISignature ultimateDeclaration = _iasScope.FindSignature(iapcc.PCC, userDefType, out pccTopLevel);
					if (ultimateDeclaration == null)
					{
						return;
					}

					// Alias signatures are not expanded here.
					if (ultimateDeclaration.GetFlag(SignatureFlag.Alias))
					{
						return;
					}

					List<ISignature> subSignatures = _iasScope.GetAllSubSignatures(ultimateDeclaration, pccTopLevel);
					Dictionary<string, ISignature> methodNames = new Dictionary<string, ISignature>();
					if (subSignatures != null && subSignatures.Count > 0)
					{
						foreach (ISignature subSignature in subSignatures)
						{
              // A child is kept only if it passes the callback and is not an interface
              // implementation or flagged GeneratedAlwaysFalse. An inherited child is kept only if
              // it has no library path. The same name filter as in AddAlias removes duplicate
              // property accessors.
              if ((selector.subSignatureCallback == null ||
									selector.subSignatureCallback(pccTopLevel, ultimateDeclaration, subSignature)) &&
                  (!subSignature.GetFlag(SignatureFlag.MethodIsInherited) || 
										string.IsNullOrEmpty(subSignature.LibraryPath)) &&
                  !subSignature.GetFlag(SignatureFlag.MethodIsImplementingInterface) && 
                  !subSignature.GetFlag(SignatureFlag.GeneratedAlwaysFalse))
							{
								string stName = string.Empty;
								if (subSignature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
								{
									stName = subSignature.OrgName.Replace("__get", "");
									stName = stName.Replace("__set", "");
								}
								else
								{
									stName = subSignature.OrgName;
								}

								if (!methodNames.ContainsKey(stName))
								{
									methodNames[stName] = subSignature;
								}
							}
						}
					}

					// Methods are listed only for instance calls, and library-hidden signatures
					// are left out. The names are still needed below to filter property variables.
					if (selector.GetFlag(SelectorFlags.InstanceCalls))
					{
						foreach (string methodName in methodNames.Keys)
						{
							ISignature subSignature = null;
							if (methodNames.ContainsKey(methodName))
							{
								subSignature = methodNames[methodName];
							}
							if (VisibilityUtil.IsHiddenSignature(subSignature, GUIHidingFlags.Library))
							{
								continue;
							}
							string stQualifiedName = item.QualifiedName + "." + methodName;
							ISignatureInputAssistantItem ssItem = new SignatureInputAssistantItem(_iasScope,iapcc,subSignature, signTopLevel, methodName, stQualifiedName, true);
							item.AddItem(ssItem);
						}
					}

					// Variables are collected whether or not InstanceCalls is set.
					IVariable[] vars = _iasScope.GetAllVariables(ultimateDeclaration,pccTopLevel.ApplicationGuid);
					if (vars != null && vars.Length > 0)
					{
						foreach (IVariable variable in vars)
						{
							IType varType = variable.Type;
							if (varType == null)
							{
								continue;
							}

							if (selector.variableCallback != null)
							{
								if (!selector.variableCallback(pccTopLevel, ultimateDeclaration, variable, signTopLevel))
								{
									continue;
								}
							}

							if (variable.GetFlag(VarFlag.Alias))
							{
								AddAlias(item, variable, pccTopLevel, signTopLevel, bDynamic, selector);
								break;
							}
							else
							{
								// A variable backing a property appears only if a property of the
								// same name passed the filter above.
								if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY) &&
									!methodNames.ContainsKey(variable.OrgName))
								{
									continue;
								}

								string stQualifiedName = item.QualifiedName + "." + variable.OrgName;
								string stName = variable.OrgName;
								bool bStructured = Common.IsStructured(variable.Type);
								bool bIsValid = IsAllowedType(pccTopLevel, variable.Type, selector);
								if (selector.GetFlag(SelectorFlags.InstanceCalls))
								{
									if (bStructured == false)
									{
										continue;
									}

									bool bIsInterface = false;
									if (!IsCallable(pccTopLevel, varType, selector, out bIsInterface))
									{
										// member is not callable, don't show it
										continue;
									}

									if ((varType.Class == TypeClass.Array) ||
										(varType.Class == TypeClass.Pointer) ||
										bIsInterface ||
										selector.GetFlag(SelectorFlags.SubSignaturesOnly))
									{
										bIsValid = false;
									}
								}
								// Brackets are requested only for dynamic access to a structured
								// member.
								bool bBracket = (bDynamic && bStructured) ? true : false;
								IVariableInputAssistantItem vItem = new VariableInputAssistantItem(iapcc, variable, stName, stQualifiedName, bIsValid, signTopLevel, selector, bBracket);
								item.AddItem(vItem);
							}
						}
					}

					break;

				case TypeClass.Array:
					IArrayType arrayType = type as IArrayType;
					if (arrayType == null || arrayType.Base == null)
					{
						break;
					}

					if (Common.IsStructured(arrayType.Base) == false)
					{
						// no struct, no expand
						break;
					}

					// Array access items are named after the parent. For example, "arr" gives
					// "arr[]".
					string stClassName = item.Name + "[]";
					string stClassQualifiedName = item.QualifiedName + "[]";
					bool bIsValidArrayClass = IsAllowedType(iapcc.PCC, arrayType.Base, selector);
					if (selector.GetFlag(SelectorFlags.InstanceCalls))
					{
						bool bIsInterface = false;
						if (!IsCallable(iapcc.PCC, arrayType.Base, selector, out bIsInterface))
						{
							// member is not callable, don't show it
							break;
						}

						if ((arrayType.Base.Class == TypeClass.Array) ||
							(arrayType.Base.Class == TypeClass.Pointer) ||
							bIsInterface ||
							selector.GetFlag(SelectorFlags.SubSignaturesOnly))
						{
							bIsValidArrayClass = false;
						}
					}
					AccessInputAssistantItem aiaClassArray = new AccessInputAssistantItem(iapcc, arrayType.Base, stClassName, stClassQualifiedName, bIsValidArrayClass, true, signTopLevel, item.Icon, selector, _iasScope);
					item.AddItem(aiaClassArray);
					break;

				case TypeClass.Pointer:
					IPointerType pointerType = type as IPointerType;
					if (pointerType == null || pointerType.Base == null)
					{
						break;
					}

					if (Common.IsStructured(pointerType.Base))
					{
						// These names are declared in the Array case and reused here, because
						// switch sections share one scope. For example, "p" gives "p^".
						stClassName = item.Name + "^";
						stClassQualifiedName = item.QualifiedName + "^";
						bool bIsValidPointerClass = IsAllowedType(iapcc.PCC, pointerType.Base, selector);
						if (selector.GetFlag(SelectorFlags.InstanceCalls))
						{
							bool bIsInterface = false;
							if (!IsCallable(iapcc.PCC, pointerType.Base, selector, out bIsInterface))
							{
								// member is not callable, don't show it
								break;
							}

							if ((pointerType.Base.Class == TypeClass.Array) ||
								(pointerType.Base.Class == TypeClass.Pointer) ||
								bIsInterface ||
								selector.GetFlag(SelectorFlags.SubSignaturesOnly))
							{
								bIsValidPointerClass = false;
							}
						}

            AccessInputAssistantItem aiaClassPointer = new AccessInputAssistantItem(iapcc, pointerType.Base, stClassName, stClassQualifiedName, bIsValidPointerClass, true, signTopLevel, item.Icon, selector, _iasScope);
						item.AddItem(aiaClassPointer);
					}
					break;
			}
		}
	}
}
