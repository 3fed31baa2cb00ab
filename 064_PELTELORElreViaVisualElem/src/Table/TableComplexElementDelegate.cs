using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElem.Table.Obsolete;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.VisualElem.Table
{
	/// <summary>
	/// Component identity used to create this delegate; changing it changes which component the
	/// lookup finds.
	/// </summary>
	[TypeGuid("{7BCF1132-711F-4482-B2EE-8362AFE0CA49}")]
	public sealed class TableComplexElementDelegate : ITableComplexElementDelegate4
	{
		private IVisualElem _visuElem;
		
	    /// <summary>
	    /// replacer instance
	    /// </summary>
		private static ITokenBasedReplacer s_tokenBasedReplacer;

        /// <summary>
        /// guid of the replacer instance
        /// </summary>
        private static readonly Guid TOKEN_BASED_REPLACER = new Guid("{5AD43649-7A58-4136-9D10-E30374E5B9C5}");
        /// <summary>
        /// One replacer is created per type through the component manager and shared by every
        /// instance.
        /// </summary>
        static TableComplexElementDelegate()
        {
            s_tokenBasedReplacer = (ITokenBasedReplacer)ComponentManager.Singleton.CreateInstance(TOKEN_BASED_REPLACER);
        }
        

        /// <summary>
        /// Must run before any other member, since _visuElem is used without a null check.
        /// </summary>
        public void Initialize(IVisualElem visualElem)
		{
			_visuElem = visualElem;
		}
		/// <summary>
		/// Counts selected columns in the dynamic array that is the first child of the "Columns"
		/// member.
		/// </summary>
		public int GetColumnCount() 
		{
			int iRetCount = 0;

			IVisualElemMember vm = _visuElem.GetVisualElemMember("Columns");
			ITypeNode node = vm.Value as ITypeNode;
			
			if (node != null && node.ChildCount > 0)
			{
				node = node.GetChild(0);
				if (node != null && node is IDynamicArrayNode)
				{
					IDynamicArrayNode arrayNode = (IDynamicArrayNode)node;

					int iArrayElementCount = arrayNode.ChildCount;
					IStructuredTypeNode columnNode = null;
					for (int i = 0; i < iArrayElementCount; i ++)
					{
						node = arrayNode.GetChild(i);
						if (node != null && node is IStructuredTypeNode)
						{
							columnNode = (IStructuredTypeNode)node;
							if (IsColumnNodeSelected(columnNode))
							{
								iRetCount ++;
							}
						}
					}
				}
			}

			return iRetCount;
		}

		#region acessing data model..
		/// <summary>
		/// Example: height 200, header shown, row height 20 gives (200 - 20) / 20 = 9, plus 1 makes
		/// 10, then capped by RowCount. A RowHeight of 0 makes the division throw.
		/// </summary>
		public int GetVisibleRowCount() 
		{
			int iRetRows = 0;
			int iRowHeight = GetVisualElemMemberIntValue("RowHeight", 20);
			bool bShowColumnHeader = IsShowColumnHeader();
			int iTableHeight = GetVisualElemMemberIntValue("m_StaticPosition.iHeight", 1);

			if (bShowColumnHeader) 
			{
				iTableHeight -= iRowHeight;
			}

			int iVisibleRows = iTableHeight / iRowHeight;
			
			// one more for the lear space at the table's end.
			iVisibleRows ++;

			int iRows = GetRowCount();
			iRetRows = Math.Min(iVisibleRows, iRows);
			
			return iRetRows;
		}

		/// <summary>
		/// Depth-first search that checks the column node itself first. The result is null when the
		/// match is not a structured node.
		/// </summary>
		public IStructuredTypeNode GetTemplateNode(ITypeNode columnNode)
		{
			IStructuredTypeNode retNode = null;
			ITypeNode node = FindNodeByAttribute(columnNode, "ColumnTemplate");

			if (node != null && node is IStructuredTypeNode)
			{
				retNode = (IStructuredTypeNode)node;
			}

			return retNode;
		}
		#endregion
		
		public long CalculateCRCId(string stPath)
		{
			return Utilities.CalculateCrc32(stPath);
		}

		#region methods from Interface ITableComplexElementDelegate

		/// <summary>
		/// Find next column that is selected for delegation
		/// </summary>
		/// <param name="iCurSelectedColumnIndex">Current column index</param>
		/// <returns>Index of next selected column</returns>
		public int GetNextSelectedColumnIndex(int iCurSelectedColumnIndex)
		{
			IVisualElemMember vm = _visuElem.GetVisualElemMember("Columns");
			IStructuredTypeNode columnNode = null;

			ITypeNode node = null;
			IDynamicArrayNode arrayNode = null;

			if (vm != null && vm.Value != null && vm.Value is IStructuredTypeNode )
			{
				columnNode = (IStructuredTypeNode)vm.Value;
				if ( columnNode.ChildCount > 0 )
				{
					node = columnNode.GetChild(0);
				}

				if ( node != null && node is IDynamicArrayNode )
				{
					arrayNode = (IDynamicArrayNode)node;
				}
			}

			int iColIndex = 0;
		
			if ( arrayNode != null )
			{
				int iArrayElementCount = arrayNode.ChildCount;
				bool bFound = false;
			
				while (!bFound && iColIndex < iArrayElementCount)
				{
					node = arrayNode.GetChild(iColIndex);
					if ( node != null && node is IStructuredTypeNode )
					{
						columnNode = (IStructuredTypeNode)node;
						bFound = iColIndex > iCurSelectedColumnIndex && IsColumnNodeSelected(columnNode);
					}

					if ( !bFound )
					{
						iColIndex ++;
					}
				}
			}

			return iColIndex; 
		}

		/// <summary>
		/// Get the value of the member as integer or the default value.
		/// Note: The member searched for must be of type short or int, other Types are not handled
		/// and so the defaultvalue is returned.
		/// </summary>
		/// <param name="sMember">the member searched for</param>
		/// <param name="iDefaultValue">the default value</param>
		/// <returns>the value of the member or the default value if the member wasn't found or the type of the
		/// member is unhandled.</returns>
		public int GetVisualElemMemberIntValue(string sMember, int iDefaultValue)
		{
			int iRetValue = iDefaultValue;
			IVisualElemMember vm = _visuElem.GetVisualElemMember(sMember);

			if ( vm != null && vm.Value != null )
			{
				if (vm.Value is short)
				{
					// A short value is widened to int; any other type keeps the default.
					iRetValue = (short) vm.Value;
				}
				else if (vm.Value is int)
				{
					iRetValue = (int) vm.Value;
				}
			}

			return iRetValue;
		}

		#region token based replacements..
		
		/// <summary>
		/// The wrapper for token based replacement
		/// </summary>
		/// <param name="stOrg">Original string to be replacing inside</param>
		/// <param name="stToken">Token to be replaced</param>
		public bool ContainsTokenInString(string stOrg, string stToken)
		{
			return ContainsTokenInString(stOrg, stToken, null);
		}

        /// <summary>
        /// Replaces a token 
        /// ie ReplaceTokenInString("source != rightsource, "source", "left") -> "left != rightsource"
        /// </summary>
        /// <param name="stOrg">the original string</param>
        /// <param name="stToReplace">the token to be replaced</param>
        /// <param name="stReplacement">the token replacement</param>
        /// <returns>the result string</returns>
		public string ReplaceTokenInString(string stOrg, string stToReplace, string stReplacement)
		{
            return s_tokenBasedReplacer.ReplaceTokenInString(stOrg, stToReplace, stReplacement);
		}
		#endregion
		
		/// <summary>
		/// find whether the ShowColumnHeader member is true
		/// </summary>
		/// <returns>true if ShowColumnHeader set true</returns>
		private bool IsShowColumnHeader()
		{
			bool bRetheaderShow = false;
			IVisualElemMember vmHeaderShow = _visuElem.GetVisualElemMember("ShowColumnHeader");

			if (vmHeaderShow != null && vmHeaderShow.Value is bool)
			{
				bRetheaderShow = (bool)vmHeaderShow.Value;
			}

			return bRetheaderShow;
		}
		
		/// <summary>
		/// RowCount is stored in the first column element, in the first direct child that carries
		/// the "RowCount" attribute. It is read only when it is a short; otherwise the result is 0.
		/// </summary>
		private int GetRowCount()
		{
			int iRetRowCount = 0;
			
			IVisualElemMember vm = _visuElem.GetVisualElemMember("Columns");
			ITypeNode node = vm.Value as ITypeNode;
			
			if (node != null && node.ChildCount > 0)
			{
				node = node.GetChild(0);
				if (node != null && node is IDynamicArrayNode)
				{
					IDynamicArrayNode arrayNode = node as IDynamicArrayNode;
					if (arrayNode != null && arrayNode.ChildCount > 0)
					{
						node = arrayNode.GetChild(0);
						if (node != null && node is IStructuredTypeNode)
						{
							IStructuredTypeNode structNode = node as IStructuredTypeNode;
							bool bRowCountFound = false;
							int iLoop = 0;
							int iChildCount = structNode.ChildCount;
							while (!bRowCountFound && iLoop < iChildCount) 
							{
								node = structNode.GetChild(iLoop);
								if (node != null && node.Attributes.HasAttribute("RowCount"))
								{
									bRowCountFound = true;
								}
								else
								{
									iLoop ++;
								}
							}

							if (bRowCountFound && node is IBasicTypeNode)
							{
								IBasicTypeNode basic = node as IBasicTypeNode;
								if (basic.Value != null && basic.Value is short)
								{
									iRetRowCount = (short)basic.Value;
								}
							}
						}
					}
				}
			}

			return iRetRowCount;
		}		
		
		// checks if the given column node is selected for column copying.
		private  bool IsColumnNodeSelected(IStructuredTypeNode columnNode)
		{
			ITypeNode node = null;
			IBasicTypeNode basic = null;
			bool bRetState = false;
			
			bool bConfigDefault = false;
			if (columnNode.Attributes.HasAttribute("ConfigurationDefault"))
			{
				bConfigDefault = "true".Equals(
					columnNode.Attributes.GetAttributeValue("ConfigurationDefault").ToLowerInvariant());
			}

			node = FindNodeByAttribute(columnNode, "AssignDest");
			if (node != null && node is IBasicTypeNode)
			{
				basic = node as IBasicTypeNode;
				if (basic.Value == null)
				{
					bRetState = bConfigDefault;
				}
				else if ( basic.Value is bool)
				{
					bRetState = (bool) basic.Value;
				}
			}

			return bRetState;
		}
		#endregion
	
		//----------------------------------------------------------
		// Method:     FindNodeByAttribute
		//----------------------------------------------------------
		private  ITypeNode FindNodeByAttribute(ITypeNode node, string sAttribute)
		{
			ITypeNode foundNode = null;

			if (node != null)
			{
				if (node.Attributes.HasAttribute(sAttribute))
				{
					foundNode = node;
				}
				else
				{
					int iChildCount = node.ChildCount;
					int iLoop = 0;
					bool bFound = false;
					ITypeNode child = null;

					while (!bFound && iLoop < iChildCount)
					{
						child = node.GetChild(iLoop);
						if (child != null)
						{
							foundNode = FindNodeByAttribute(child, sAttribute);
						}
						
						if (foundNode == null)
						{
							iLoop++;
						}
						else
						{
							bFound = true;
						}
					}
				}
			}
			
			return foundNode;
		}
		
		/// <summary>
		/// Determines if the template param at the given column index is selected.
		/// </summary> 
		/// <param name="iColIndex">zero based</param>
		/// <returns>true, if selected</returns> 
		public bool IsTemplateSelected ( int iColIndex )
		{
			// The member path looks like "Columns.Column.[2].UseTemplate". A value that is not
			// bool counts as not selected.
			string stColumnUseTemplate = string.Format("Columns.Column.[{0}].UseTemplate", iColIndex);
			IVisualElemMember vm = _visuElem.GetVisualElemMember(stColumnUseTemplate);
		    return ((vm.Value is bool) && (bool) vm.Value);
		}
		
		///<summary>
		/// Collects the static and dynamic assigments from the letSection/ columnRootNode.
		/// </summary>
		public void CollectAssignments ( ITypeNode columnRootNode, int iColIndex, out object initializeAssignments, out object updateAssignments, object initParams,
		    ITableComplexElementDelegate tableComplexElementDelegate )
		{
			//-- NOTE: used init params
			ITypeNode theColumnNode = columnRootNode.GetChild(iColIndex);
			// The template is looked up through the delegate passed in, not this instance.
			// initParams must be IComplexElementCallInitializeParameters, or the cast throws.
			ITypeNode templateNode = tableComplexElementDelegate.GetTemplateNode(theColumnNode);
			IComplexElementCallInitializeParameters initparams = (IComplexElementCallInitializeParameters) initParams;
			IAssignment[] assignments = null;
			IUpdateAssignment[] updates = null;
		    initparams.TypeNodeCollector.CollectAssignments( templateNode, initparams.TopLevelPosition, out assignments, out updates );

		    initializeAssignments = assignments;
		    updateAssignments = updates;
		}

        #region methods from Interface ITableComplexElementDelegate2

        /// <summary>
        /// The wrapper for token based replacement
        /// </summary>
        /// <param name="stOrg">Original string to be replacing inside</param>
        /// <param name="stToken">Token to be replaced</param>
        public bool ContainsTokenInString(string stOrg, string stToken, object visualObject)
        {
            return s_tokenBasedReplacer.ContainsTokenInString(stOrg, stToken);
        }
        
        /// <summary>
        /// Replace "INDEX" with stCurrRowIndex in expression.
        /// </summary>
        /// <param name="expression">The OnlineExpression</param>
        /// <param name="stCurrRowIndex">The current row index</param>
        /// <param name="visualObject">The visual object</param>
        /// <returns>null, if nothing is to be done because 
        /// (1) expression == null or
        /// (2) expression contains no "INDEX" token.</returns>
        public string GetResolvedIndexExpression(IOnlineVarRefCreateArguments expression, string stCurrRowIndex, object visualObject)
        {
            // Returns null when nothing changed. For example, "arr[INDEX].x" with "3" gives
            // "arr[3].x". Because the check is string equality, a replacement that leaves the text
            // unchanged also yields null.
            if (expression == null) {
                return null;
            }

			string stVariableName = expression.GetVariableName();
			string stResult = this.ReplaceTokenInString(stVariableName, "INDEX", stCurrRowIndex);
			
			if ( stVariableName.Equals(stResult)) {
				return null;
			}

			return stResult;
        }
            
        #endregion
        #region methods from Interface ITableComplexElementDelegate3

        public IOnlineVarRefCreateArguments GetResolvedIndexExpression(IOnlineVarRefCreateArguments expression,
            string stCurrRowIndex, IOnlineVarRefCreateArgumentsFactory onlineVarRefCreateArgumentsFactory,
            object visualObject, out bool bReplacementPerformed)
        {
            // The original expression comes back unchanged when no replacement happened; otherwise
            // the factory builds a new one from the resolved text.
            string stIndexExpression = GetResolvedIndexExpression(expression, stCurrRowIndex, visualObject);
            bReplacementPerformed = !(null == stIndexExpression);
            if (bReplacementPerformed) {
                expression = onlineVarRefCreateArgumentsFactory.CreateInstance(stIndexExpression); 
            }
            return expression;
        }

        #endregion
        
        
        //----------------------------------------------------------
        // Method:     IsGEV3_4_4_0
        // Description:	checks if our environment is from3.4SP4HF0 or later
        //----------------------------------------------------------
        public bool IsGEV3_4_4_0()
        {
            // Order matters: the null check on the active profile must come before the cast and
            // the version test.
            return CompilerVersions.GE_V34_4 
                && null != Common.VisualProfileManager.ActiveProfile 
                && Common.VisualProfileManager.ActiveProfile is IVisualizationProfile3
                && ((IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(2, 0);
        }

        public string GetVariableDeclarationInfo(string sVariable,
            int iProjectHandleVisualization, Guid gdVisualization, Guid gdApplication, Guid gdLanguageModelContext)
        {
            // The four identifiers are bundled into a VisualizationContext for the lookup.
            return DataVariableEvaluator.Instance.GetVariableDeclarationInfo
              (sVariable, new VisualizationContext(iProjectHandleVisualization, gdVisualization, gdApplication, gdLanguageModelContext)); 
        }
    }
}
