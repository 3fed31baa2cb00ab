using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
	internal sealed class PathCollector : ITypeNodeVisitor
	{
		#region Helper methods
		/// <summary>
		/// A one-character string holding '\0', used as the IEC string terminator.
		/// </summary>
		private static readonly string NULL_CHAR = new string(new char[]{ '\0' });

		/// <summary>
		/// Appends the IEC null character "$00" to <paramref name="stString"/>.
		/// </summary>
		/// <remarks>
		/// The <see cref="IVisualParameter.TextValue"/> doesn't contain the terminating null character even if
		/// the corresponding IEC data type is a string. Therefore we have to add the null character here (suppose
		/// the string doesn't already contain the null character, yet).
		/// </remarks>
		/// <param name="stString">The string to be append the IEC null character to.</param>
		/// <returns>The string with IEC null character.</returns>
		private string ToIecString(string stString)
		{
			// The terminator is added only once. For example, "abc" becomes "abc\0" (4
			// characters), and "abc\0" stays as it is. A null input throws.
			if (!stString.EndsWith(PathCollector.NULL_CHAR))
			{
				stString = stString + PathCollector.NULL_CHAR;
			}
			return stString;
		}

		private char[] ToIecCharArray(string stString)
		{
			stString = ToIecString(stString);
			return stString.ToCharArray();
		}
		#endregion

		internal PathCollector(VisualisationFactoryCreateArguments createArguments)
		{
			this._createArguments = createArguments;
		}

		internal PathCollector(VisualisationFactoryCreateArguments createArguments, string stPath)
		{
			this._createArguments = createArguments;
			this._stPathPrefixToAdd = stPath;
		}

		#region ITypeNodeVisitor Members

		public void visit(IStructuredTypeNode node)
		{
			// Handle structured type node like <NAME> in CD_LINE_1.<NAME>
			bool bAddedPathPrefix = false;
			string stCompletePath = GetRelativePath(node);

			// A prefix is set only when none is active and this node's path is not already covered
			// by the stripped prefix.
			if (string.IsNullOrEmpty(_stPathPrefixToAdd) == true
				&& _stPathPrefix.StartsWith(stCompletePath) == false)
			{
				bAddedPathPrefix = true;
				_stPathPrefixToAdd = stCompletePath;
			}

			if (!node.Attributes.HasAttribute("ieccodeconversion_gettersetter_norecursion"))
			{
				TraverseChilds(node);
			}

			// The prefix is reset only if this call set it, so sibling structures do not inherit
			// it and an outer prefix survives.
			if (bAddedPathPrefix == true)
			{
				_stPathPrefixToAdd = string.Empty;
			}
		}

		public void visit(IArrayTypeNode node)
		{
			TraverseChilds(node);
		}

		public void visit(IPointerTypeNode node)
		{
			//In context menu no "Animation instances" can be created. Special attribute needed
			if (node.IsPointerToAnimation && node.Attributes.HasAttribute("ieccodeconversion_gettersetter_norecursion"))
			{
				string stAnimationInstanceTypeName = node.Type.Name;
				IParser2 parser = PluginAccess.LanguageModelManagerAccess.CreateParser2(stAnimationInstanceTypeName);
				ICompiledType type = parser.ParseTypeDeclaration();
				string stAnimationTypeName = null;
				if (type is IPointerType)
				{
					IPointerType ptrType = (IPointerType)type;
					if (ptrType.Base is IUserdefType2)
					{
						stAnimationTypeName = ((IUserdefType2)ptrType.Base).NameExpression.ToString();
					}
				}

				// If the type cannot be resolved to a user-defined base type, an error is reported
				// and nothing is collected for this node.
				if (string.IsNullOrEmpty(stAnimationTypeName))
				{
					string stErrorMessage = string.Format(StringsVisuGenerated.InvalidAnimationInstanceType_Error,
						node.CompletePath, node.Type.Name);
					_createArguments.VisuMessageManager.AddError(stErrorMessage, 0);
					return;
				}
				// A separate collector is needed because DeterminePaths clears its own list.
				// Calling it on this instance would discard the paths collected so far.
				PathCollector pathCollector = new PathCollector(_createArguments);
				ITypeNode instanceTypeNode = node.GetChild(0);
				TypeNodePathComponent[] typeNodePathComponents = pathCollector.DeterminePaths(instanceTypeNode);
				string stPath = GetRelativePath(node);

				_typeNodePathComponents.Add(new UserDefinedTypeNodePathComponent(stPath, stAnimationTypeName, typeNodePathComponents));
			}
			else
			{
				TraverseChilds(node);
			}
		}

		public void visit(IBasicTypeNode node)
		{
			ITypeNode typeNode = node;
			string stPath = GetRelativePath(typeNode);

			if (null != node.Value)
			{
				string stValue = node.Value as string;
				// The checks are ordered. A string that qualifies as a character array takes
				// precedence over the enum and colour conversions.
				if (null != stValue
				 && HaveToAssignAsCharacterArray(node, stValue, stPath))
				{
					// parameter mit typstring (Types.pstColumnTitle) zur laufzeit als String_Byte_ZHK (CHAR-ARRAY) vom Typ ST_ERcolumnTitle setzen
					_typeNodePathComponents.Add(new TypeNodePathComponent(stPath, ToIecCharArray(stValue)));
				}
				else if (Utilities.IsEnumBasicTypeNode(node))
				{
					// parameter mit übersetzen und in int oder word (je nach enum-Grösze) setzen
					object enumValue = _createArguments.EnumValueLookup.GetEnumValue(typeNode.Type.Name, stValue);
					_typeNodePathComponents.Add(new TypeNodePathComponent(stPath, enumValue));
				}
				else if (node.Value is INamedStyleColor)
				{
					object val = node.Value;
					string colorLocalName;
					val = Utilities.DetermineNamedColorAssignmentValue((INamedStyleColor)val, _createArguments, out colorLocalName);
					_typeNodePathComponents.Add(new TypeNodePathComponent(stPath, val));
				}
				else
				{ // OK to transfer value as is
					_typeNodePathComponents.Add(new TypeNodePathComponent(stPath, node.Value));
				}

				// These run for every branch, but both return early unless the value is a
				// non-empty string.
				HandleTypeAssignment(node, stValue);
				HandleSizeAssignment(node, stValue);
			}
		}

		#region TypeAssignment
		/// <summary>
		/// Checks if node has attribute "TypeAssignSource" and if suported performs assignment.
		/// </summary>
		private void HandleTypeAssignment(IBasicTypeNode node, string stValue)
		{
			// Only a non-empty textual value can be parsed as an expression.
			if (stValue == null || stValue.Length == 0)
				return;

			if (!Utilities.NodeHasAttribute(node, CommonAttributes.TypeAssignSource, 0U, "TypeAssignSource"))
				return;

			string stAssignSource = node.Attributes.GetAttributeValue("TypeAssignSource");
			if (stAssignSource.Length == 0)
				return;

			// Find basic node node with TypeAssignDest=stTypeAssignSource (should be a Enum with the same name)
			IBasicTypeNode nodeDest = FindBasicTypeNodeByAssignDest(node, stAssignSource, "TypeAssignDest");
			if (nodeDest == null)
				return;

			string stPathDest = GetRelativePath(nodeDest);

			// Without this attribute on the destination, a match is found but nothing is assigned.
			if (nodeDest.Attributes.HasAttribute("TypeAssignUseSystemTypeClass"))
			{
				//TypeAssignUseSystemTypeClass means that the system type class of the source element assignment should
				//be used as the system type class of the source:
				ILanguageModelManager9 lmgr9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
				if (lmgr9 != null)
				{
					try
					{
						IParser2 parser = PluginAccess.LanguageModelManagerAccess.CreateParser2(stValue);
						IExpression expr = parser.ParseExpression();
						Guid appId = _createArguments.OnlineApplication;
						IExpressionTypifier2 tf = (IExpressionTypifier2)lmgr9.CreateTypifier(appId, -1, /* resolveGenericTypes*/false, /*checkSizeVars*/false);
						tf.TypifyExpression(expr);
						if (expr.Type != null)
						{
							// The destination gets the type class of the parsed source expression
							// as an int.
							_typeNodePathComponents.Add(new TypeNodePathComponent(stPathDest, (int)expr.Type.Class));
						}
					}
					catch (Exception)
					{
					}
				}
			}

		} // HandleTypeAssignment


		/// <summary>
		/// Finds first basic type node after specified <paramref name="nodeSource"/> with attribute "...AssignDest=@nodeSource.value"
		/// if <paramref name="stAttribute"/> == "TypeAssign" or "SizeAssign".
		/// <para>Searching logic:
		/// <list type="number">
		/// <item>at the currend level of the <paramref name="nodeSource"/>and in other args after the source node.</item>
		/// <item>in other args after parent of source node, so if we want to assign the value of the enum A to the enum B, then the argument
		///       A  will be searched for the enum with the attribute TypeAssignDest="A" after the A-node and in the other args after
		///       the node B.</item>
		/// </list>
		/// </para>
		/// </summary>
		/// <param name="nodeSource">Node with "...AssignSource" attribute.</param>
		/// <param name="stTypeAssignDest">Value of "...AssignSource" attribute.</param>
		/// <param name="stAttribute">The attribute name: "TypeAssignDest" or "SizeAssignDest"</param>
		/// <returns>Node with attribute "...AssignDest=@stTypeAssignSource" if found. <b>null</b> else.</returns>
		private IBasicTypeNode FindBasicTypeNodeByAssignDest(ITypeNode nodeSource, string stTypeAssignDest, string stAttribute)
		{
			// At the currend level of the "source", parent node.
			ITypeNode parentNode = nodeSource.Parent;
			if (parentNode == null)
				return null;

			// Iterate from the searched node after the "source"
			bool bFindedSource = false;
			// Only siblings that come after the source are checked. For example, with children [A,
			// X, B] and source A, the search covers X (and its subtree), then B.
			foreach (ITypeNode siblingNode in parentNode)
			{
				if (bFindedSource == false)
				{
					if (Object.ReferenceEquals(nodeSource, siblingNode))
						bFindedSource = true;
				}
				else
				{
					if (siblingNode is IBasicTypeNode)
					{
						if (IsBasicTypeNodeWithAssignDest(siblingNode, stTypeAssignDest, stAttribute))
							return (IBasicTypeNode)siblingNode;
					}
					else // recursion
					{
						IBasicTypeNode resultNode = FindBasicTypeNodeByAssignDestInSubtree(siblingNode, stTypeAssignDest, stAttribute);
						if (resultNode != null)
							return resultNode;
					}
				}
			} // foreach

			// In other args after parent of source node, so if we want to assign the value of the enum A to the enum B, then the argument A
			// will be searched for the enum with the attribute TypeAssignDest="A" after the A-node and in the other args after the node B.
			return FindBasicTypeNodeByAssignDest(parentNode, stTypeAssignDest, stAttribute);
		} // FindBasicTypeNodeByAssignDest


		/// <summary>
		/// Check all leafes (=IBasicTypeNode instances) of subree for node with attribute "...AssignDest=@stTypeAssignDest"
		/// and return the first founded node.
		/// </summary>
		private IBasicTypeNode FindBasicTypeNodeByAssignDestInSubtree(ITypeNode tnSubtree, string stAssignDest, string stAttribute)
		{
			// Depth-first in child order; the first matching leaf wins.
			foreach (ITypeNode tn in tnSubtree)
			{
				if (IsBasicTypeNodeWithAssignDest(tn, stAssignDest, stAttribute) == true)
					return (IBasicTypeNode)tn;

				IBasicTypeNode resultNode = FindBasicTypeNodeByAssignDestInSubtree(tn, stAssignDest, stAttribute);
				if (resultNode != null)
					return resultNode;
			}
			return null;
		} // FindBasicTypeNodeByAssignDestInSubtree


		/// <summary>
		/// Check if <paramref name="tn"/> is <see cref="IBasicTypeNode"/> with attribute "TypeAssignDest=stAssignDest".
		/// </summary>
		private bool IsBasicTypeNodeWithAssignDest(ITypeNode tn, string stAssignDest, string stAttribute)
		{
			if (tn is IBasicTypeNode == false)
				return false;

			// Any attribute name other than these two never matches.
			if (stAttribute == "TypeAssignDest")
			{
				if (Utilities.NodeHasAttribute(tn, CommonAttributes.TypeAssignDest, 0U, "TypeAssignDest") == false)
				{
					return false;
				}

				string stSourceValue = tn.Attributes.GetAttributeValue("TypeAssignDest");
				return string.Compare(stSourceValue, stAssignDest) == 0;
			}
			else if (stAttribute == "SizeAssignDest")
			{
				if(Utilities.NodeHasAttribute(tn, CommonAttributes.SizeAssignDest, 0U, "SizeAssignDest") == false)
				{
					return false;
				}

				string stSourceValue = tn.Attributes.GetAttributeValue("SizeAssignDest");
				return string.Compare(stSourceValue, stAssignDest) == 0;
			}
			return false;
		}

		#endregion

		#region SizeAssignment
		
		/// <summary>
		/// Determines is node has attribute "SizeAssignSource" and if suported performs assignment.
		/// </summary>
		private void HandleSizeAssignment(IBasicTypeNode node, string stValue)
		{
			if (stValue == null || stValue.Length == 0)
				return;

			if (!Utilities.NodeHasAttribute(node, CommonAttributes.SizeAssignSource, 0U, "SizeAssignSource"))
				return;

			string stAssignSource = node.Attributes.GetAttributeValue("SizeAssignSource");
			if (stAssignSource.Length == 0)
				return;

			// Find basic node node with SizeAssignDest=stAssignSource
			IBasicTypeNode nodeDest = FindBasicTypeNodeByAssignDest(node, stAssignSource, "SizeAssignDest");
			if (nodeDest == null)
				return;

			string stPathDest = GetRelativePath(nodeDest);

			{
				//The type's size should be assigned; so evaluate the size of the expression and use it for assignment.
				ILanguageModelManager9 lmgr9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
				if (lmgr9 != null)
				{
					try
					{
						IParser2 parser = PluginAccess.LanguageModelManagerAccess.CreateParser2(stValue);
						IExpression expr = parser.ParseExpression();
						Guid appId = _createArguments.OnlineApplication;
						IExpressionTypifier2 tf = (IExpressionTypifier2)lmgr9.CreateTypifier(appId, -1, /* resolveGenericTypes*/false, /*checkSizeVars*/false);
						ICompileContext cntxt = lmgr9.GetCompileContext(appId);
						// The scope is null when no compile context exists for the application. It
						// is still passed to Size().
						IScope2 scope = (cntxt != null) ? cntxt.CreateGlobalIScope() as IScope2 : (IScope2)null;
						tf.TypifyExpression(expr);
						if (expr.Type != null)
						{
							// The destination gets the size of the source expression's type,
							// evaluated in the global scope.
							_typeNodePathComponents.Add(new TypeNodePathComponent(stPathDest, expr.Type.Size(scope)));
						}
					}
					catch (Exception)
					{
					}
				}
			}
		} // HandleSizeAssignment

		#endregion
		private bool HaveToAssignAsCharacterArray(ITypeNode node, string stValue, string stCompletePath)
		{
            // The attribute alone is enough. Otherwise both the node name and the relative path
            // must match, ignoring case.
            if (node.Attributes.HasAttribute("Visu_TypeString"))
            { // IEC-Attribut #pragma attribute "Visu_TypeString"
				return true;
			}

            bool bIsTypeNodeOfTypePstColumnTitle = node.Name.Equals("pstcolumntitle", StringComparison.OrdinalIgnoreCase);
			return bIsTypeNodeOfTypePstColumnTitle && stCompletePath.Equals("title.pstcolumntitle", StringComparison.OrdinalIgnoreCase);
		}

		public void visit(IDynamicArrayNode node)
		{
			int iChildCount = node.ChildCount;
			string stArrayType = null;
			TypeNodePathComponent[][] typeNodeArrayPathComponents = new TypeNodePathComponent[iChildCount][];
			for (int i = 0; i < iChildCount; i++)
			{
				ITypeNode tn = node.GetChild(i);
				// The element type is taken from the last child. It stays null when the array has
				// no children.
				stArrayType = tn.Type.Name;

				// Each element is collected by its own collector, which carries the current
				// prefix, so each element's paths stay separate.
				PathCollector collector = new PathCollector(_createArguments, _stPathPrefixToAdd);
				typeNodeArrayPathComponents[i] = collector.DeterminePaths(tn);
			}
			string stPath = GetRelativePath(node);

			_typeNodePathComponents.Add(new ArrayTypeNodePathComponent(stPath, stArrayType, iChildCount, typeNodeArrayPathComponents));
		}

		public void visit(IVisualizationNode node)
		{
			TraverseChilds(node);
		}

		#endregion

		/// <summary>
		/// This relies on _stPathPrefix being set, which DeterminePaths does before visiting. For
		/// example, with prefix "vis.elem.", the path "vis.elem.color" becomes "color". With
		/// prefix-to-add "anim", a path "x.y" that does not contain the prefix becomes "anim.x.y".
		/// </summary>
		private string GetRelativePath(ITypeNode node)
		{
			string stCompletePath = node.CompletePath;
			if (string.IsNullOrEmpty(_stPathPrefixToAdd) == false
				&& stCompletePath.StartsWith(_stPathPrefixToAdd) == false
				&& stCompletePath.Contains(_stPathPrefix) == false)
			{
				stCompletePath = _stPathPrefixToAdd + "." + stCompletePath;
			}
			if( stCompletePath.StartsWith(_stPathPrefix) )
			{
				stCompletePath = stCompletePath.Substring(_stPathPrefix.Length);
				// The leading "." is dropped when the prefix does not already end in one.
				if( stCompletePath.StartsWith(".") ) stCompletePath = stCompletePath.Substring(1);
			}
			return stCompletePath;
		}

		private void TraverseChilds(ITypeNode typeNode)
		{
			for (int i = 0, iCount = typeNode.ChildCount; i < iCount; i++)
			{
				typeNode.GetChild(i).Accept(this);
			}
		}

		/// <summary>
		/// Determines the value paths for the specified <see cref="ITypeNode"/>
		/// </summary>
		/// <returns>An array of <see cref="TypeNodePathComponent"/> representing all value paths for the given <i>typeNode</i>.</returns>
		internal TypeNodePathComponent[] DeterminePaths(ITypeNode typeNode)
		{
			// The list is cleared, so a reused collector returns only the paths from the latest
			// call.
			_typeNodePathComponents.Clear();
			_stPathPrefix = typeNode.CompletePath; // store the path prefix - don't use as path prefix for path components

			if (string.IsNullOrEmpty(_stPathPrefixToAdd) == false
				&& _stPathPrefix.StartsWith(_stPathPrefixToAdd) == false)
			{
				// For example, the path "a.b" with prefix-to-add "p" becomes "p.a.b", and then
				// "p.a.b." below.
				_stPathPrefix = _stPathPrefixToAdd + "." + _stPathPrefix;
			}

			// A trailing "." makes the stripping in GetRelativePath remove the separator along
			// with the prefix.
			if (!_stPathPrefix.EndsWith("."))
			{
				_stPathPrefix += ".";
			}

			// Do the actual work
			typeNode.Accept(this);

			// Save result and return
			TypeNodePathComponent[] result = this._typeNodePathComponents.ToArray();
			return result;
		}


		/// <summary>
		/// String that is applied to path prefixes (eg. type nodes of ANIMATION instance var are "childs" of instase of T_ANIMATION_**_EX).
		/// </summary>
		private string _stPathPrefixToAdd;

		/// <summary>
		/// Path prefix that is removed when generating the complete paths.
		/// </summary>
		private string _stPathPrefix;

		/// <summary>
		/// Access to the generation pool (i.e. variables).
		/// </summary>
		private VisualisationFactoryCreateArguments _createArguments;

		/// <summary>
		/// Collected type node path components. Every IBasicTypeNode will be converted to TypeNodePathComponent.
		/// </summary>
		private List<TypeNodePathComponent> _typeNodePathComponents = new List<TypeNodePathComponent>();
	}
}
