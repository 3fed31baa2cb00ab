/*
 * Handles edits of a table element's data-array property: it checks the entered variable name,
 * asks before switching to a different one, and has TreeBuilder rebuild or remove the column type
 * tree under the element's "Columns" member. A variable is evaluated by DataVariableEvaluator into
 * an ITableModel, and DataVariableInformation reduces that model to counts, first indices, column
 * types and a declaration string. That information is stored on the element under the
 * m_DataArrayType member and its sub-members. Later calls compare it with a fresh evaluation to
 * tell whether only the row range moved or whether the declaration changed at all. Every entry
 * point first builds a VisualizationContext from the owning visualization and a project handle.
 */
namespace PELTELOR.ElreVia.VisualElem.Table.ComplexPropertyChangeListener {
    using System;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.VisualElem.Table.Exceptions;
    using PELTELOR.ElreVia.VisualElem.Table.Merge;
    using PELTELOR.ElreVia.VisualElem.Table.TableModel;
    using PELTELOR.ElreVia.PropertyView;

    /// <summary>
    /// Serves three roles for one element kind: handling property changes, refreshing the data
    /// array, and repairing stored array information. It keeps no instance state, so all data lives
    /// in the member provider or element passed to each call.
    /// </summary>
    [Core.Components.TypeGuid("{7CC6AC06-A9C0-4224-AA73-90DF22A85D18}")]
    internal sealed class DataArrayComplexPropertyChangeListener : IComplexPropertyChangeListener, ITableElementDataArrayUpdater, IArrayInfoUpdater {
        
        /// <summary>
        /// The whole member is read back as a DataVariableInformation, while its ".dwVarType",
        /// ".iStartIndex" and ".iEndIndex" sub-members receive the type and row bounds of a
        /// single-column variable.
        /// </summary>
        internal static readonly string ARRAY_TYPE_MEMBER = "m_DataArrayType";

        #region IComplexPropertyChangeListener Members

        /// <summary>
        /// Called when a relevant property gets changed.
        /// </summary>
        /// <param name="visualElemMemberProvider">the visual element member provider.</param>
        /// <param name="guidOwningObject">id of the object owning the <see cref="VisualElemDescription"/>.</param>
        /// <param name="propertyViewNode">the relevant property view node.</param>
        /// <param name="typeNode">the relevant type node.</param>
        /// <param name="lTypeNodeId">the id of <paramref name="typeNode"/>.</param>
        /// <param name="typeNodeTree">the type node tree containing the relevant type node.</param>
        /// <param name="currentValue">the current value for the changed property.</param>
        /// <returns><c>true</c>, if the <paramref name="currentValue"/> could be changed successfully; <c>false</c>, otherwise and in particular if no change was performed.</returns>
        public bool PropertyChanged(IVisualElemMemberProvider visualElemMemberProvider, Guid guidOwningObject, IPropertyViewNode propertyViewNode,
            ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree, ref object currentValue) {
            // Declared outside the try block so every catch handler can put the previous name back
            // into currentValue; it stays empty when the member holds no string.
            string stOldValue = string.Empty;
            bool bChanged = false;
            try {
                bool bHasOnlyRowChanged = false;
                bool oldLeanMode = false;

                // Throws InvalidOperationException when no primary project is open; none of the
                // catch handlers below take that exception, so it reaches the caller.
                VisualizationContext context = CreateVisualizationContext(guidOwningObject);
                string completePath = visualElemMemberProvider.GetCompletePath(propertyViewNode);

                // The member at the edited node's full path holds the value stored before this
                // edit, which is the value restored on rejection or failure.
                IVisualElemMember valueMember = visualElemMemberProvider.GetVisualElemMember(lTypeNodeId, completePath, true, null);
                
                if(valueMember != null && valueMember.Value != null && valueMember.Value is string) {
                    stOldValue = (string)valueMember.Value;
                }
                
                // Nodes marked CreateArrayInfo only refresh the stored array information from the
                // named variable and never touch the column tree; this branch returns false
                // whether or not the refresh wrote anything.
                if(typeNode.Attributes.HasAttribute("CreateArrayInfo")) {
                    string stCurrentDataArrayVarName = currentValue as string;

                    if(string.IsNullOrEmpty(stCurrentDataArrayVarName)) {
                        //no evaluation possible
                        return false;
                    }
                    // The bool result is not used here.
                    UpdateArrayVarInfo(visualElemMemberProvider, stCurrentDataArrayVarName, context);
                    
                    return false;
                }
                // The chain below picks exactly one case. An empty old value with any non-null new
                // value is evaluated without asking. A cleared field is evaluated, which removes
                // the tree. A different non-empty name is evaluated only after it resolves and the
                // user confirms. The same name is re-evaluated with oldLeanMode set. A null
                // currentValue matches no case, so nothing changes and false is returned.
                bool bPerformEvaluation = false;
                
                if(currentValue != null && string.Empty.Equals(stOldValue)) {
                    bPerformEvaluation = true;
                }
                else if(currentValue != null && currentValue is string && ((string)currentValue).Length == 0 && !currentValue.Equals(stOldValue)) {
                    bPerformEvaluation = true;
                }
                else if(currentValue != null && !currentValue.Equals(stOldValue)) {
                    // A name that does not resolve to a table model is rejected with an error, and
                    // currentValue is set back so no change is reported.
                    ITableModel tableModel = DataVariableEvaluator.Instance.Evaluate(currentValue as string, context);
                    if(tableModel == null) {
                        string stMsg = string.Format(Strings.InvalidArrayVariable_Message, currentValue);
                        SystemInstances.Engine.MessageService.Error(stMsg);
                        currentValue = stOldValue;
                    }
                    else {
                        // Cancel is the default choice; any answer other than OK keeps the old
                        // name.
                        PromptResult result = SystemInstances.Engine.MessageService.Prompt(Strings.ChangeArrayVariable_Message,
                               PromptChoice.OKCANCEL, PromptResult.Cancel);
                        if(result == PromptResult.Ok) {
                            bPerformEvaluation = true;
                        }
                        else {
                            currentValue = stOldValue;
                        }
                    }
                }
                else if(currentValue != null && currentValue.Equals(stOldValue)) { //#10754 keep lean mode
                    // Same name as before: TreeBuilder gets oldLeanMode set and is also told
                    // whether only the row range differs from the stored information.
                    oldLeanMode = true;
                    bPerformEvaluation = true;
                    bHasOnlyRowChanged = HasOnlyRowChanged(visualElemMemberProvider, context, currentValue); //#10884 row/column distinction is only a feature of variables, so check only after the check for not same value
                }
                if(bPerformEvaluation) {
                    // The "Columns" member's value is the root type node that TreeBuilder fills or
                    // clears; it is cast directly, so the member must exist and hold an ITypeNode.
                    IVisualElemMember encapsulatedColumnMember = visualElemMemberProvider.GetVisualElemMember("Columns", true, null);
                    
                    // Only a basic type node with a non-empty string name gets a tree built; an
                    // empty name or any other node kind clears the tree, and that still counts as
                    // a change.
                    if((typeNode is IBasicTypeNode) && currentValue != null && currentValue is string && ((string)currentValue).Length > 0) {

                        // When BuildTree returns false, the old name is restored and bChanged
                        // stays false.
                        if(TreeBuilder.Instance.BuildTree((string)currentValue,
                            (ITypeNode)encapsulatedColumnMember.Value, context, visualElemMemberProvider, typeNodeTree, bHasOnlyRowChanged, oldLeanMode)) {
                            bChanged = true;
                        }
                        else {
                            currentValue = stOldValue;
                        }

                    }
                    else {
                        TreeBuilder.Instance.RemoveTree((ITypeNode)encapsulatedColumnMember.Value);
                        bChanged = true;
                    }
                }
            } catch(Exceptions.InvalidArrayDimensionsException) {
                string stMsg = Strings.InvalidArrayDimensions_Message;
                SystemInstances.Engine.MessageService.Error(stMsg);
                currentValue = stOldValue;
            } catch(Exceptions.ReverseArrayBoundsException e) {
                string stMsg = string.Format(Strings.ReverseArrayBoundsException_Message, e.GetLowerBound(), e.GetUpperBound());
                SystemInstances.Engine.MessageService.Error(stMsg);
                currentValue = stOldValue;
            } catch(Exceptions.UnknownUserDefinedTypeException ex) {
                string stMsg = string.Format(Strings.UnknownUserDefinedTypeException_Message, ex.TypeName);
                SystemInstances.Engine.MessageService.Error(stMsg);
                currentValue = stOldValue;
            } catch(UnsupportedBaseTypeException ex) {
                string stMsg = string.Format(Strings.UnsupportedBaseTypeException_Message, ex.TypeName);
                SystemInstances.Engine.MessageService.Error(stMsg);
                currentValue = stOldValue;
            
            } catch(ArrayBoundsException ex) {
                // This exception carries its own message text in Reason, so it is shown
                // unformatted.
                SystemInstances.Engine.MessageService.Error(ex.Reason.Message);
                currentValue = stOldValue;
            }
            return bChanged;
        }

        /// <summary>
        /// Evaluates the named variable and, only for a single-column result, writes its name,
        /// column type, row bounds and declaration string into the element's members. It returns
        /// false when the name does not resolve or the table has other than exactly one column.
        /// Each member is fetched with the intended value as third argument and, if one comes back,
        /// is assigned that value again; a null member is skipped.
        /// </summary>
        private bool UpdateArrayVarInfo(IVisualElemMemberProvider visualElemMemberProvider, string currentValue, VisualizationContext context){
            ITableModel tableModel = DataVariableEvaluator.Instance.Evaluate(currentValue, context);
            
            if(tableModel == null) {
                return false;
            }
            DataVariableInformation dataVariableInfo = new DataVariableInformation(tableModel);
            // The declaration string is not part of the table model and must be set separately.
            dataVariableInfo.DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(currentValue, context);
            
            if(dataVariableInfo != null && dataVariableInfo.ColumnTypes.Length == 1) {
                IVisualElemMember dataArrayVarNameVEM = visualElemMemberProvider.GetVisualElemMember("m_DataArrayVarName", true, currentValue);
                if(dataArrayVarNameVEM != null) {
                    dataArrayVarNameVEM.Value = currentValue;
                }

                // The single column's TypeClass is stored as an int.
                IVisualElemMember dataArrayTypeVarTypeVEM = visualElemMemberProvider.GetVisualElemMember(DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER + ".dwVarType", true, (int)dataVariableInfo.ColumnTypes[0]);
                if(dataArrayTypeVarTypeVEM != null) {
                    dataArrayTypeVarTypeVEM.Value = (int)dataVariableInfo.ColumnTypes[0];
                }

                IVisualElemMember dataArrayTypeStartIndexVEM = visualElemMemberProvider.GetVisualElemMember(DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER + ".iStartIndex", true, dataVariableInfo.FirstRowIndex);
                if(dataArrayTypeStartIndexVEM != null) {
                    dataArrayTypeStartIndexVEM.Value = dataVariableInfo.FirstRowIndex;
                }

                // The end index is inclusive: FirstRowIndex 1 and RowCount 5 give rows 1..5, so 5
                // + 1 - 1 = 5; with FirstRowIndex 0 the same count gives 4.
                IVisualElemMember dataArrayTypeEndIndexVEM = visualElemMemberProvider.GetVisualElemMember(DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER + ".iEndIndex", true, dataVariableInfo.RowCount + dataVariableInfo.FirstRowIndex - 1); //#7467 RowCount-1 must be shifted by FirstRowIndex
                if(dataArrayTypeEndIndexVEM != null) {
                    dataArrayTypeEndIndexVEM.Value = dataVariableInfo.RowCount + dataVariableInfo.FirstRowIndex - 1; //#7467 RowCount-1 must be shifted by FirstRowIndex
                }

                IVisualElemMember dataArrayTypeAsStringVEM = visualElemMemberProvider.GetVisualElemMember("m_DataArrayTypeAsString", true, dataVariableInfo.DataArrayType);
                if(dataArrayTypeAsStringVEM != null) {
                    dataArrayTypeAsStringVEM.Value = dataVariableInfo.DataArrayType;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called in order to replace a range within the model described by a complex property of a <see cref="VisualElemDescription"/> of a VisualElem object.
        /// </summary>
        /// <param name="nPositionOffset">zero-based index of the first character to be replaced.</param>
        /// <param name="nLength">the number of characters to be replaced.</param>
        /// <param name="stReplacement">the string used as a replacement</param>
        /// <param name="visualElemMemberProvider">provides the <see cref="VisualElemDescription"/>.</param>
        /// <param name="guidOwningObject">id of the object owning the <see cref="VisualElemDescription"/>.</param>
        /// <param name="typeNode">a non-complex type node.</param>
        /// <param name="lTypeNodeId">the id of <paramref name="typeNode"/>.</param>
        /// <param name="typeNodeTree">the type node tree containing the relevant type node.</param>
        public void Replace(int nPositionOffset, int nLength, string stReplacement, IVisualElemMemberProvider visualElemMemberProvider,
                Guid guidOwningObject, ITypeNode typeNode, long lTypeNodeId, ITypeNodeTree typeNodeTree) {

            VisualizationContext context = CreateVisualizationContext(guidOwningObject);

            IVisualElemMember encapsulatedColumnMember = visualElemMemberProvider.GetVisualElemMember("Columns", true, null);
            ITypeNode encapsulatedColumnTypeNode = (ITypeNode)encapsulatedColumnMember.Value;

            // The old name comes from the node's value: it is empty for non-basic nodes and null
            // when a basic node's value is not a string. The replacement itself is then applied by
            // TreeBuilder on the Columns root.
            string stOldTypeName = string.Empty;
            if(typeNode is IBasicTypeNode) {
                IBasicTypeNode basicReferenceTypeNode = (IBasicTypeNode)typeNode;
                stOldTypeName = basicReferenceTypeNode.Value as string;
            }
            TreeBuilder.Instance.Replace(stOldTypeName, nPositionOffset, nLength, stReplacement, encapsulatedColumnTypeNode, context, visualElemMemberProvider);
        }

        #endregion

        #region ITableElementDataArrayUpdater Members

        /// <summary>
        /// Determines whether the declaration of the associated array variable changed.
        /// </summary>
        /// <param name="visualElem">the VisualElem being checked for the indicated array variable declaration change.</param>
        /// <param name="guidOwningObject">identifies the owning visualization.</param>
        /// <returns><c>true</c> if the array variable declaration changed; <c>false</c> otherwise.</returns>
        public bool HasArrayDeclarationChanged(IVisualElem visualElem, Guid guidOwningObject) {
            // Returns true only when the element is a GenericVisualElem with a non-empty
            // DataArray, a DataVariableInformation is stored, and the variable still resolves. In
            // that case the fresh and stored declaration strings are compared ignoring case, so a
            // difference in letter case alone counts as unchanged. Any missing piece yields false.
            bool bChanged = false;

            VisualizationContext context = CreateVisualizationContext(guidOwningObject);

            string currentValue = GetDataArray(visualElem);

            if(!string.IsNullOrEmpty(currentValue) && visualElem is GenericVisualElem) {
                GenericVisualElem genVisualElem = (GenericVisualElem)visualElem;

                IVisualElemMember arrayTypeMember = genVisualElem.GetVisualElemMember(DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER, false, null);
                if(arrayTypeMember != null && arrayTypeMember.Value != null && arrayTypeMember.Value is DataVariableInformation) {
                    DataVariableInformation oldDataVarInfo = (DataVariableInformation)arrayTypeMember.Value;

                    ITableModel tableModel = DataVariableEvaluator.Instance.Evaluate(currentValue, context);
                    if(tableModel != null) {
                        DataVariableInformation newDataVarInfo = new DataVariableInformation(tableModel);
                        newDataVarInfo.DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(currentValue, context);
                        bChanged = !newDataVarInfo.DataArrayType.Equals(oldDataVarInfo.DataArrayType, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            return bChanged;
        }

        /// <summary>
        /// Updates the VisualElem`s data array by evaluation.
        /// </summary>
        /// <param name="visualElem">the VisualElem being updated.</param>
        /// <param name="guidOwningObject">identifies the owning visualization.</param>
        public void UpdateDataArray(IVisualElem visualElem, Guid guidOwningObject) {
            // Rebuilds the column tree from the element's current DataArray name, always with
            // oldLeanMode set and with the row-only check. The BuildTree result is not used. A
            // null or empty DataArray, or an element that is not a GenericVisualElem, does
            // nothing.
            string stDataArray = GetDataArray(visualElem);
            if(!string.IsNullOrEmpty(stDataArray) && visualElem is GenericVisualElem) {
                GenericVisualElem genVisualElem = (GenericVisualElem)visualElem;

                VisualizationContext context = CreateVisualizationContext(guidOwningObject);
                
                bool oldLeanMode = true; //Generic element structure still exists, so keep it
                bool bHasOnlyRowChanged = HasOnlyRowChanged(genVisualElem, context, stDataArray); //#11127 row/column distinction is only a feature of variables

                IVisualElemMember encapsulatedColumnMember = genVisualElem.GetVisualElemMember("Columns", true, null);

                TreeBuilder.Instance.BuildTree(stDataArray, (ITypeNode)encapsulatedColumnMember.Value, context,
                    genVisualElem, genVisualElem.DescriptionTree, bHasOnlyRowChanged, oldLeanMode);
                
            }
        }
        #endregion

        /// <summary>
        /// Uses the primary project's handle; throws InvalidOperationException when none is open.
        /// </summary>
        internal static VisualizationContext CreateVisualizationContext(Guid gdOwningVisualization) {
            if(SystemInstances.Engine.Projects.PrimaryProject == null) {
                throw new InvalidOperationException("A primary project is necessary");
            }
            return CreateVisualizationContext(gdOwningVisualization, SystemInstances.Engine.Projects.PrimaryProject.Handle);
        }

        /// <summary>
        /// Prefers a context built from the visualization's meta object stub. When the object does
        /// not exist in the project, it falls back to the handle-and-guid constructor, passing the
        /// visualization guid in two positions with Guid.Empty between them.
        /// </summary>
        internal static VisualizationContext CreateVisualizationContext(Guid gdOwningVisualization, int projectHandle) {

            IMetaObjectStub stubVisualization = GetVisualizationMetaObjectStub(projectHandle, gdOwningVisualization);
            if(stubVisualization != null) {
                return new VisualizationContext(stubVisualization);
            }
            else {
                // Use outdated constructor, because no stub is available for hand-over !
                return new VisualizationContext(projectHandle, gdOwningVisualization, Guid.Empty, gdOwningVisualization);
            }
        }

        /// <summary>
        /// Returns null rather than requesting a stub for an object that the object manager does
        /// not know.
        /// </summary>
        private static IMetaObjectStub GetVisualizationMetaObjectStub(int iProjectHandle, Guid gdVisualization) {
            if(SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, gdVisualization)) {
                return SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdVisualization);
            } else {
                return null;
            }
        }
        
        
        
        /// <summary>
        /// Reads the stored variable name from m_DataArrayVarName without asking for creation. It
        /// returns null when the member is missing or its value is not a string, and throws
        /// ArgumentNullException for a null provider.
        /// </summary>
        private string RetrieveArrayVarFromProvider(IVisualElemMemberProvider visualElemMemberProvider){
            if(visualElemMemberProvider == null) {
                throw new ArgumentNullException("visualElemMemberProvider");
            }
            IVisualElemMember memberMember = visualElemMemberProvider.GetVisualElemMember("m_DataArrayVarName", false, null);
            if(memberMember == null) {
                return null;
            }
            
            return memberMember.Value as string;
        }

        
        /// <summary>
        /// Returns null when the DataArray member is absent or not a string, so callers test the
        /// result with IsNullOrEmpty.
        /// </summary>
        private string GetDataArray(IVisualElem visualElem) {
            string stDataArray = null;
            IVisualElemMember dataArrayMember = visualElem.GetVisualElemMember("DataArray");
            if(dataArrayMember != null && dataArrayMember.Value is string) {
                stDataArray = (string)dataArrayMember.Value;
            }
            return stDataArray;
        }
        /// <summary>
        /// Compares the stored DataVariableInformation with a fresh evaluation of the name. If the
        /// name does not resolve, it returns true. If nothing is stored yet,
        /// DataVariableInformation.HasOnlyRowChanged receives null and returns false.
        /// </summary>
        private bool HasOnlyRowChanged(IVisualElemMemberProvider visualElemMemberProvider, VisualizationContext context, Object currentValue){
            IVisualElemMember dataArrayType = visualElemMemberProvider.GetVisualElemMember(ARRAY_TYPE_MEMBER, false, null);
            DataVariableInformation dataVarInfo = null;
            if(dataArrayType != null && dataArrayType.Value != null && dataArrayType.Value is DataVariableInformation) {
                dataVarInfo = (DataVariableInformation)dataArrayType.Value;
            }
            Merge.DataVariableInformation newDataVarInfo;
            ITableModel tableModel = DataVariableEvaluator.Instance.Evaluate(currentValue as string, context);
            if(tableModel == null) {
                return true;
            }
            newDataVarInfo = new DataVariableInformation(tableModel);
            newDataVarInfo.DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(currentValue as string, context);
            return newDataVarInfo.HasOnlyRowChanged(dataVarInfo);
        }
        /// <summary>
        /// Returns true when the stored end index equals RowCount - FirstRowIndex - 1, whereas
        /// UpdateArrayVarInfo writes RowCount + FirstRowIndex - 1. For example, with FirstRowIndex
        /// 1 and RowCount 10 it is true when 8 is stored; the written value would be 10. With
        /// FirstRowIndex 0 both formulas give RowCount - 1, so the result is false. A missing name,
        /// a missing or non-int end index, an unresolved variable, or a column count other than one
        /// also give false.
        /// </summary>
        public bool IsToUpdateForWrongBorders(IVisualElemMemberProvider visualElemMemberProvider, int projectHandle, Guid objectGuid) { //#10185 indicator if current state is correct
            string currentValue = RetrieveArrayVarFromProvider(visualElemMemberProvider);
            if(currentValue == null) {
                return false;
            }
            IVisualElemMember memberMember = visualElemMemberProvider.GetVisualElemMember(ARRAY_TYPE_MEMBER + ".iEndIndex", false, null);
            if(memberMember == null || !(memberMember.Value is int)) {
                return false;
            }
            VisualizationContext context = CreateVisualizationContext(objectGuid, projectHandle);
            ITableModel tableModel = DataVariableEvaluator.Instance.Evaluate(currentValue, context);
            if(tableModel == null) {
                return false;
            }
            
            DataVariableInformation dataVariableInfo = new DataVariableInformation(tableModel);
            dataVariableInfo.DataArrayType = DataVariableEvaluator.Instance.GetVariableDeclarationInfo(currentValue, context);
            if(dataVariableInfo == null || dataVariableInfo.ColumnTypes.Length != 1) { //if no correct information part
                return false;
            }
            int currentEndRow = (int)memberMember.Value;
            return dataVariableInfo.FirstRowIndex != 0 && currentEndRow == dataVariableInfo.RowCount - dataVariableInfo.FirstRowIndex - 1;
        }

        /// <summary>
        /// Re-runs the array-information refresh for the name already stored in m_DataArrayVarName,
        /// using a context for the given project. It returns false when no name is stored or the
        /// refresh writes nothing.
        /// </summary>
        public bool UpdateArrayVarInfo(IVisualElemMemberProvider visualElemMemberProvider, int projectHandle, Guid objectGuid) { //#10916, #10185 update array variable information, if variable has changed, but Visual Element still has a wrong state
            string stCurrentDataArrayVarName = RetrieveArrayVarFromProvider(visualElemMemberProvider);
            if(stCurrentDataArrayVarName == null) {
                return false;
            }
            return UpdateArrayVarInfo(visualElemMemberProvider, stCurrentDataArrayVarName, CreateVisualizationContext(objectGuid, projectHandle));
        }
    }
}
