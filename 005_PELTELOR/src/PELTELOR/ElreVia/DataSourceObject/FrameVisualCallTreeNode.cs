/*
 * Turns the replacement visualizations of a frame into per-visualization string tables and emits
 * declarations and assignments that expose them as frame data. Update builds one FrameStringTable
 * per replacement, holding name/value pairs from its visible basic type nodes. CountFrameData then
 * numbers the non-empty tables and their items. The emit methods (CreateDeclCode/CreateBodyCode
 * textually, FillDeclarations/FillImplementation through the language model) use those numbers in
 * variable names, so numbering must happen before emitting. Every override finishes by calling the
 * base implementation, so base data follows this node's data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;
using Variable = PELTELOR.ElreVia.DataSourceObject.CodeGeneration.Variable;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public class FrameVisualCallTreeNode : BasicVisualCallTreeNode
    {
		/// <summary>
		/// Receives one FrameStringTable per replacement on every Update; nothing here removes
		/// entries.
		/// </summary>
		private System.Collections.ArrayList _frameTable = new System.Collections.ArrayList();
		private List<IVisualizationNode> _replacements;
        /// <summary>
        /// The scanner and the literal token set are static, so one instance serves all nodes;
        /// IsLiteralValue reinitializes the scanner with each value before reading from it.
        /// </summary>
        private static IScanner s_Scanner;
        /// <summary>
        /// Used as a set: only the keys matter, and the values are null.
        /// </summary>
        private static Hashtable s_htLiteralTokens;

        static FrameVisualCallTreeNode()
        {
            s_Scanner = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);
            s_htLiteralTokens = new Hashtable();
            s_htLiteralTokens.Add(TokenType.BCD, null);
            s_htLiteralTokens.Add(TokenType.Char, null);
            s_htLiteralTokens.Add(TokenType.CharString, null);
            s_htLiteralTokens.Add(TokenType.Date, null);
            s_htLiteralTokens.Add(TokenType.Date_And_Time, null);
            s_htLiteralTokens.Add(TokenType.False, null);
            s_htLiteralTokens.Add(TokenType.Time, null);
            s_htLiteralTokens.Add(TokenType.True, null);
            s_htLiteralTokens.Add(TokenType.Wide_Char, null);
            s_htLiteralTokens.Add(TokenType.Wide_Char_String, null);
        }


		public FrameVisualCallTreeNode(string stName, List<IVisualizationNode> replacements) : base(stName)
		{
			_replacements = replacements;
		}


		public List<IVisualizationNode> Replacements
		{
			get { return _replacements; }
		}
		
		#region Override HandleVariableDependencies
		/// <summary>
		/// Searches the selections in order and returns the first item found for the path, or null
		/// if no selection has it or the array is empty.
		/// </summary>
		private IDataSourceItem FindSelectionItem(string stPath, IDataSourceSelection[] dataSourceSelections)
		{
			IDataSourceItem dsiTest = null;
			foreach (IDataSourceSelection dataSourceSelection in dataSourceSelections)
			{
				dsiTest = dataSourceSelection.FindItemByPath(stPath);
				if (dsiTest != null)
					break;
			}
			return dsiTest;
		}

		public override void Update(IDataSourceSelection[] dataSourceSelections)
		{
			if (_replacements != null)
			{
				CaseInsensitiveHashtable uniqueNames = new CaseInsensitiveHashtable();
				// The node path prefixes every table name, for example path P and visualization
				// Visu give the table name "P.Visu".
				string stPath = CreatePath();
				for(int i=0; i < _replacements.Count; i++)
				{
					IVisualizationNode visuNode = _replacements[i];
					string stName = visuNode.ReferencedVisualization;
					// Keeps only the last dotted segment, so "Lib.Sub.Visu" becomes "Visu".
					if(stName.Contains("."))
					{
						stName = stName.Substring(stName.LastIndexOf('.') + 1);
					}
					string stUniqueName = stName;
					int iCount = 1;
					// Duplicate names get a numbered suffix: three replacements named Visu yield
					// "Visu", "Visu_1" and "Visu_2". iCount keeps rising across attempts, so if
					// "Visu_1" is already taken the next try is "Visu_2".
					while(uniqueNames.Contains(stUniqueName))
					{
						stUniqueName = stName + "_" + iCount++;
					}
					uniqueNames.Add(stUniqueName, null);
					FrameStringTable frameTable = new FrameStringTable(stPath + "." + stUniqueName);

                    bool bNonLiteralOnly = Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 0, 4);

                    foreach (ITypeNode varNode in visuNode)
					{
						IBasicTypeNode basicNode = varNode as IBasicTypeNode;
						if (basicNode != null)
						{
							bool bInputValue = true;
							// A node is dropped only when its Visible attribute is "False" in any
							// letter case; a missing attribute or any other value keeps it.
							if (basicNode.Attributes.HasAttribute("Visible"))
							{
								bInputValue = !basicNode.Attributes.GetAttributeValue("Visible").Equals("False", StringComparison.OrdinalIgnoreCase);
							}
							if (bInputValue)
							{
                                object value = basicNode.Value;
                                // Nodes without a value add no entry.
                                if (value != null)
								{
                                    string valueString = value.ToString();
									if(!bNonLiteralOnly || !IsLiteralValue(valueString))
									{
                                        string name = basicNode.Name;
                                        string replacement = valueString;
                                        // Name and replacement go through UpdateReplacementPath
                                        // before they are stored, so this node's tables and the
                                        // base rules can rewrite the value. The short
                                        // visualization name is passed by ref, so a changed stName
                                        // is what later nodes in this loop pass.
                                        this.UpdateReplacementPath(ref stName, ref name, ref replacement);
                                        frameTable.AddTableItem(new FrameStringTableItem(name, replacement));
                                    }
                                }
							}
						}
					}
					// Empty tables are still added; the counting and emit methods skip them.
					_frameTable.Add(frameTable);
				}
			}
            // Runs after this node's tables are built.
            base.Update(dataSourceSelections);
		}

        /// <summary>
        /// The assumption here is to only check literal constants and variables that aren't parametrizable
        /// in the visual element.
        /// The assumption is that arrays, structures and elementary variables with a value can only be one token.
        /// So we check if the first token of the string is a literal; if so, the value is returned
        /// as it is, otherwise we assume the value to be replaceable (e.g. generic or column/row)
        /// </summary>
        /// <param name="st">A connected value</param>
        /// <returns>true, if the first token of the value is a literal</returns>
        private bool IsLiteralValue(string st)
        {
            // Only the first token is classified, so a value that begins with a literal token
            // counts as literal whatever follows it.
            s_Scanner.Initialize(st);
            IToken outToken;
            TokenType type = s_Scanner.GetNext(out outToken);
            return s_htLiteralTokens.Contains(type);
        }
        #endregion

		/// <summary>
		/// Applies the tables whose name equals stVisu (case-sensitive) before delegating to the
		/// base. For each item whose name starts the replacement, every occurrence of that name is
		/// replaced, not only the leading one: item "x" to "a.b" turns "x.y" into "a.b.y" and "x.x"
		/// into "a.b.a.b". Items are applied in order, so each item sees the result of the ones
		/// before it.
		/// </summary>
		public override void UpdateReplacementPath(ref string stVisu, ref string stName, ref string stReplacement)
		{
			foreach(FrameStringTable frameString in _frameTable)
			{
				if (string.Compare(frameString.Name, stVisu) == 0)
				{
					foreach(FrameStringTableItem item in frameString.TableItems)
					{
						if (stReplacement.StartsWith(item.Name))
						{
							stReplacement = stReplacement.Replace(item.Name, item.Replacement);
						}				
					}
				}
			}
			base.UpdateReplacementPath (ref stVisu, ref stName, ref stReplacement);
		}

         /// <summary>
         /// Numbers the non-empty tables and all of their items by incrementing shared counters.
         /// For example, starting at 0/0 with tables of 2, 0 and 1 items, the tables get indices 0
         /// and 1, the items get 0, 1 and 2, and the counters end at 2 and 3. The base then
         /// continues from those counters.
         /// </summary>
         public override void CountFrameData(ref int nFrameData, ref int nReplacementInfo)
        {
            foreach(FrameStringTable frameTable in _frameTable)
            {
                if (frameTable.TableItems.Count > 0)
                {
                    frameTable.Index = nFrameData++;
                    foreach (FrameStringTableItem item in frameTable.TableItems)
                        item.Index = nReplacementInfo++;
                }
            }                        
            base.CountFrameData(ref nFrameData, ref nReplacementInfo);
        }

        [Obsolete("Textual language model is no longer up to date. Use FillDeclarations instead")]
        public override void CreateDeclCode(StringBuilder sbTemp)
        {
            foreach (FrameStringTable frameTable in _frameTable)
            {
                // Only numbered tables are emitted; an empty table keeps its Index at 0 and must
                // not produce names.
                if (frameTable.TableItems.Count > 0)
                {
                    // lits with names
                    sbTemp.AppendFormat("__stlReplacementInfoName{0} : ARRAY[0..{1}] OF POINTER TO STRING(255);\r\n", frameTable.Index, frameTable.TableItems.Count - 1);
                    // lits with replacements
                    sbTemp.AppendFormat("__stlReplacementInfoReplacement{0} : ARRAY[0..{1}] OF POINTER TO STRING(255);\r\n", frameTable.Index, frameTable.TableItems.Count - 1);
                    //stName
                    sbTemp.AppendFormat("__stFrameDataName{0} : STRING({1}) := '{2}';\r\n", frameTable.Index, frameTable.Name.Length, frameTable.Name);
                    // Item strings are declared with their exact length and are named by their
                    // global item index rather than their position in the table.
                    foreach (FrameStringTableItem item in frameTable.TableItems)
                    {
                        sbTemp.AppendFormat("__stReplacementInfoName{0} : STRING({1}) := '{2}';\r\n", item.Index, item.Name.Length, item.Name);
                        sbTemp.AppendFormat("__stReplacementInfoReplacement{0} : STRING({1}) := '{2}';\r\n", item.Index, item.Replacement.Length, item.Replacement);
                    }
                }
            }
            base.CreateDeclCode (sbTemp);
        }

        [Obsolete("Textual language model is no longer up to date. Use FillImplementation instead")]
        public override void CreateBodyCode(StringBuilder sbTemp)
        {
            // Each item's name and replacement addresses go into the table's pointer arrays at
            // nPos, its 0-based position in that table. The table is then linked into
            // __arrReplacementInfo and __arrFrameData at the table's index. Those two arrays are
            // not declared by this class's declaration methods.
            foreach (FrameStringTable frameTable in _frameTable)
            {
                if (frameTable.TableItems.Count > 0)
                {
                    int nPos = 0;
                    foreach (FrameStringTableItem item in frameTable.TableItems)
                    {
                        // assign var names
                        sbTemp.AppendFormat("__stlReplacementInfoName{0}[{1}] := ADR(__stReplacementInfoName{2});\r\n", frameTable.Index, nPos, item.Index);
                        // assign var replacements
                        sbTemp.AppendFormat("__stlReplacementInfoReplacement{0}[{1}] := ADR(__stReplacementInfoReplacement{2});\r\n", frameTable.Index, nPos, item.Index);
                        nPos += 1;
                    }

                    sbTemp.AppendFormat("__arrReplacementInfo[{0}].arrName := ADR(__stlReplacementInfoName{0});\r\n", frameTable.Index);
                    sbTemp.AppendFormat("__arrReplacementInfo[{0}].arrReplacement := ADR(__stlReplacementInfoReplacement{0});\r\n", frameTable.Index);
                    // nCount equals the number of pointer slots declared for the table, so users
                    // of the array stay within 0..Count-1.
                    sbTemp.AppendFormat("__arrReplacementInfo[{0}].nCount := {1};\r\n", frameTable.Index, frameTable.TableItems.Count);
                    sbTemp.AppendFormat("__arrFrameData[{0}].pstPath := ADR(__stFrameDataName{0});\r\n", frameTable.Index);
                    sbTemp.AppendFormat("__arrFrameData[{0}].pReplacementInfo := ADR(__arrReplacementInfo[{0}]);\r\n", frameTable.Index);
                }
            }
            base.CreateBodyCode(sbTemp);
        }

        /// <summary>
        /// Produces the same variables as CreateDeclCode, as Variable objects whose initial values
        /// are literals of the path and item strings.
        /// </summary>
        public override void FillDeclarations(List<Variable> variables, LanguageModelHelper lmHelp)
        {
            System.Diagnostics.Debug.Assert(variables != null, "variables != null");
            System.Diagnostics.Debug.Assert(lmHelp != null, "lmHelp != null");
            foreach (FrameStringTable frameTable in _frameTable)
            {
                if (frameTable.TableItems.Count > 0)
                {
                    // lits with names
                    String varName = String.Format("__stlReplacementInfoName{0}", frameTable.Index);
                    // The upper bound is Count - 1, so a table with 3 items yields ARRAY[0..2].
                    String varType = String.Format("ARRAY[0..{0}] OF POINTER TO STRING(255)", frameTable.TableItems.Count - 1);
                    variables.Add(new Variable(varName, varType, VarFlag.None));

                    // lits with replacements
                    varName = String.Format("__stlReplacementInfoReplacement{0}", frameTable.Index);
                    varType = String.Format("ARRAY[0..{0}] OF POINTER TO STRING(255)", frameTable.TableItems.Count - 1);
                    variables.Add(new Variable(varName, varType, VarFlag.None));

                    //stName
                    varName = String.Format("__stFrameDataName{0}", frameTable.Index);
                    varType = String.Format("STRING({0})", frameTable.Name.Length);
                    variables.Add(new Variable(varName, varType, VarFlag.None, lmHelp.LIT(frameTable.Name)));

                    foreach (FrameStringTableItem item in frameTable.TableItems)
                    {
                        varName = String.Format("__stReplacementInfoName{0}", item.Index);
                        varType = String.Format("STRING({0})", item.Name.Length);
                        variables.Add(new Variable(varName, varType, VarFlag.None, lmHelp.LIT(item.Name)));

                        varName = String.Format("__stReplacementInfoReplacement{0}", item.Index);
                        varType = String.Format("STRING({0})", item.Replacement.Length);
                        variables.Add(new Variable(varName, varType, VarFlag.None, lmHelp.LIT(item.Replacement)));
                    }
                }
            }
            base.FillDeclarations (variables, lmHelp);
        }

        /// <summary>
        /// Builds the same assignments as CreateBodyCode as language-model statements, in the same
        /// order and with the same index scheme.
        /// </summary>
        public override void FillImplementation(ISequenceStatement2 result, LanguageModelHelper lmHelp)
        {
            System.Diagnostics.Debug.Assert(result != null, "result != null");
            System.Diagnostics.Debug.Assert(lmHelp != null, "lmHelp != null");
            foreach (FrameStringTable frameTable in _frameTable)
            {
                if (frameTable.TableItems.Count > 0)
                {
                    int nPos = 0;
                    foreach (FrameStringTableItem item in frameTable.TableItems)
                    {
                        // assign var names
                        IExpression literalAccess = lmHelp.CreateLiteralArrayAccess(String.Format("__stlReplacementInfoName{0}", frameTable.Index), nPos);
                        result.AddStatement(lmHelp.CreateAssignmentOfAdr(literalAccess, lmHelp.CreateVarExpr(String.Format("__stReplacementInfoName{0}", item.Index))));

                        // assign var replacements
                        literalAccess = lmHelp.CreateLiteralArrayAccess(String.Format("__stlReplacementInfoReplacement{0}", frameTable.Index), nPos);
                        result.AddStatement(lmHelp.CreateAssignmentOfAdr(literalAccess, lmHelp.CreateVarExpr(String.Format("__stReplacementInfoReplacement{0}", item.Index))));
                        nPos += 1;
                    }

                    IExpression structAccess = lmHelp.CreateLiteralArrayAccess("__arrReplacementInfo", frameTable.Index);
                    result.AddStatement(lmHelp.CreateAssignToCompo(structAccess, "arrName", lmHelp.CreateAdrExpression(lmHelp.CreateVarExpr(String.Format("__stlReplacementInfoName{0}", frameTable.Index)))));
                    // The first assignment takes structAccess itself, and each later assignment to
                    // the same element goes through lmHelp.DUP.
                    result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(structAccess), "arrReplacement", lmHelp.CreateAdrExpression(lmHelp.CreateVarExpr(String.Format("__stlReplacementInfoReplacement{0}", frameTable.Index)))));
                    result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(structAccess), "nCount", lmHelp.LIT(frameTable.TableItems.Count)));

                    structAccess = lmHelp.CreateLiteralArrayAccess("__arrFrameData", frameTable.Index);
                    result.AddStatement(lmHelp.CreateAssignToCompo(structAccess, "pstPath", lmHelp.CreateAdrExpression(lmHelp.CreateVarExpr(String.Format("__stFrameDataName{0}", frameTable.Index)))));
                    result.AddStatement(lmHelp.CreateAssignToCompo(lmHelp.DUP(structAccess), "pReplacementInfo", lmHelp.CreateAdrExpression(lmHelp.CreateLiteralArrayAccess("__arrReplacementInfo", frameTable.Index))));
                }
            }
            base.FillImplementation(result, lmHelp);
        }
    }
}
