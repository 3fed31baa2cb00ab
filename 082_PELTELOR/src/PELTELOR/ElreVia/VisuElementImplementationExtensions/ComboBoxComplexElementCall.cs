namespace PELTELOR.ElreVia.VisuElementImplementationExtensions
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.VisuGenerated;
	using PELTELOR.ElreVia.VisuInterfaceExtensions;

	using PELTELOR.ElreVia.VisualObject;
	using PELTELOR.ElreVia.ConvertedIECCode;
  using PELTELOR.ElreVia.VisualElem;
	using VisuElem = PELTELOR.ElreVia.VisualElem;

	/// <summary>
	/// Table element shown as a drop-down list. It builds one column of cells per selected column
	/// and one cell per visible row. Each column also gets one text service that formats the
	/// selection text.
	/// </summary>
	[TypeGuid("{338AD3A1-4164-43D9-9895-E5A6F2172002}")]
	public class ComboBoxComplexElementCall : TableComplexElementCall
	{
		/// <summary>
		/// Dictionary that maps generic setter provider (here VisuFbAnalyzeTextVarsConverted) to
		/// text variable for column selection.
		/// </summary>
		Dictionary<IGenericSetterProvider, IAssignment> _selectionTextAssignments;

		/// <summary>
		/// Dictionary saves the text for each column, which is visible in the ComboBox. The ComboboxCell is
		/// represented by the ColumnIndex.
		/// </summary>
		Dictionary<int, char[]> _selectionText;

		// For displaying a combobox table, the formatstring for the combobox-output has to be forced as follows:
		// As the formatparameters for the combobox-output may have been overwritten with the formatparams of the
		// choosen timestamp, the formatparams should have been reset to their initial values.
		// As the combobox-output will be written to the standard ouput, the standard formatparams are:
		string Format = "%s" + '\0'; // + standard terminal sign for a string
		/// <summary>
		/// Initialize replaces this with Format.ToCharArray(), which also has three chars: '%', 's'
		/// and the terminating '\0'.
		/// </summary>
		char[] sFormat = new char[3];

		/// <summary>
		/// Ctor.
		/// </summary>
		public ComboBoxComplexElementCall()
		{
		}

		/// <summary>
		/// This method initializes the visual element. The initialization is performed by reading the element definition which describes
		/// how the visual element and its subelements are interconnected by a hierarchic structure consisting of several arrays and connecting
		/// assignments (IAssignment).
		/// </summary>
		/// <param name="visualElementIECGenericAccess">
		/// The containing visualisationelement where the subelements have to be added.
		/// </param>
		/// <param name="dynamicArrayElementGetterProvider">
		/// The outer array where the subelement are connected to.
		/// </param>
		/// <param name="columnsNode">Type node containing the subelements as children.</param>
		/// <param name="subelements">Subelements to initialize.</param>
		/// <param name="globalContext">The global simulation context.</param>
		public override void Initialize(IVisualElementIECGenericAccess visualElementIECGenericAccess, IDynamicArrayElementGetterProvider dynamicArrayElementGetterProvider, ITypeNode columnsNode, IVisualElemList subelements, IGlobalContext globalContext)
		{
      // Start value for GetNextSelectedColumnIndex. Both column loops reset it to -1, so the i-th
      // pass of each loop works on the same column index.
      int selectedColumn = -1;

      ITypeNode columnRootNode = TypeNodeUtilities.GetColumnRootNode(columnsNode);
      long countColumnsId = TypeNodeUtilities.GetCountColumnsNodeCRCIdNumber(columnsNode, _visualElem);
      Hashtable modifiedAssignments = new Hashtable();
      // Hashtable.Add throws if the column-count id and the first-row id are equal. Both values
      // are boxed as short.
      modifiedAssignments.Add(countColumnsId, (short)_iCountColumns);
      long firstRowId = 0;
      TypeNodeUtilities.GetFirstRowIndex(_tableComplexElementDelegate, _visualElem, out this._iFirstRowIndex, out firstRowId);
      modifiedAssignments.Add(firstRowId, (short)_iFirstRowIndex);
      visualElementIECGenericAccess.SetValuesGeneric(modifiedAssignments);

      // Every call rebuilds these maps, so a repeated Initialize drops the mappings of earlier
      // calls instead of adding to them.
      _updateAssignments = new Dictionary<IVisualElementIECGenericAccess[], IUpdateAssignment[]>();
      _adjustedUpdateAssignments = new Dictionary<IVisualElementIECGenericAccess, IUpdateAssignment[]>();
      _textVarAssignments = new Dictionary<IGenericSetterProvider[], IAssignment>();
      _initializeAssignments = new Dictionary<IVisualElementIECGenericAccess[], IAssignment[]>();
      _inputDelegates = new Dictionary<IVisualElementIEC, IInputDelegate>();
      _inputDelegatesForElements = new Dictionary<IInputDelegate, IVisualisationElement[]>();
      _visualElems = new Dictionary<IVisualElementIEC, VisuElem.IVisualElem>();
      _selectionTextAssignments = new Dictionary<IGenericSetterProvider, IAssignment>();
      _selectionText = new Dictionary<int, char[]>();

      Object[] cells = null;
      Object[] variablesServices = null;
      IGenericSetterProvider genericSetterProvider = null;
      IAssignment[] IECassignments = null;
      IUpdateAssignment[] updateAssignments = null;

      ITypeNodeCollector nodeCollector = _initParams.TypeNodeCollector;
      sFormat = Format.ToCharArray();
      Object textServiceForSelectionText = null;

      // create vars-service object for selection-text
      for (int i = 0; i < _iCountColumns; i++)
      {
        selectedColumn = _tableComplexElementDelegate.GetNextSelectedColumnIndex(selectedColumn);

        // One text service per column, separate from the per-row services created in the second
        // loop.
        textServiceForSelectionText
            = _initParams.AssemblyObjectFactory.CreateInstance("VisuFbAnalyzeTextVarsConverted", globalContext);

        Object selectionTextAssignments = null;
        Object assignDelegates = null;
        ((ITableComplexElementDelegate2)_tableComplexElementDelegate).CollectAssignments(columnRootNode, selectedColumn, out selectionTextAssignments, out assignDelegates, _initParams,
            _tableComplexElementDelegate);

        // CollectAssignments must deliver an IAssignment[]. Any other type fails this cast, and
        // null fails at the Length check below.
        IECassignments = (IAssignment[]) selectionTextAssignments;
        if (textServiceForSelectionText != null && textServiceForSelectionText is IGenericSetterProvider)
        {
          IGenericSetterProvider[] serviceArray = new IGenericSetterProvider[1];
          IAssignment assignmentForText = null;

          int j = 0;
          bool foundAssignment = false;

          // Only the first text variable of the column is used; later ones are ignored.
          while (!foundAssignment && j < IECassignments.Length)
          {
            if (TypeNodeUtilities.IsTextVariable(IECassignments[j]))
            {
              // original/unmodified name of variable
              foundAssignment = true;
              assignmentForText = IECassignments[j];
            }
            else
            {
              j++;
            }
          }

          serviceArray[0] = (IGenericSetterProvider) textServiceForSelectionText;

          // A column without a text variable gets no provider and no _selectionText entry, so the
          // keys of _selectionText can have gaps. Every entry starts with the same sFormat array
          // until PaintSelectionText replaces it.
          if (assignmentForText != null)
          {
            _selectionTextAssignments.Add(serviceArray[0], assignmentForText);
            _selectionText.Add(i, sFormat);
          }
        }
      }

      selectedColumn = -1;
      for (int i = 0; i < _iCountColumns; i++)
      {
        selectedColumn = _tableComplexElementDelegate.GetNextSelectedColumnIndex(selectedColumn);
        // Arrays are sized by visible rows, not by data rows. For example, 5 visible rows give 5
        // cells and 5 text services per column.
        cells = (Object[])_initParams.AssemblyObjectFactory.CreateArray("VisuFbElemSimple", _iCountVisibleRows, globalContext);
        genericSetterProvider = dynamicArrayElementGetterProvider.GetDynamicArrayElementGeneric("Columns.column", i);
        genericSetterProvider.SetValueGeneric("m_arrCells", cells);
        genericSetterProvider.SetValueGeneric("m_icountcells", (Int16)_iCountVisibleRows);

        variablesServices
            = (Object[])_initParams.AssemblyObjectFactory.CreateArray("VisuFbAnalyzeTextVarsConverted", _iCountVisibleRows, globalContext);

        genericSetterProvider.SetValueGeneric("m_arrVisuFbAnalyzeTextVars", variablesServices);

        // Now collect the data from the type tree including array cell connections for each cell.             
        Object assignments = null;
        Object assignDelegates = null;
        ((ITableComplexElementDelegate2)_tableComplexElementDelegate).CollectAssignments(columnRootNode, selectedColumn, out assignments, out assignDelegates, _initParams, _tableComplexElementDelegate);

        IECassignments = (IAssignment[]) assignments;
        updateAssignments = (IUpdateAssignment[]) assignDelegates;

        // Ids are shifted to the column actually selected, not to the loop counter i.
        TypeNodeUtilities.AdjustCRCId(IECassignments, selectedColumn, _tableComplexElementDelegate);
        TypeNodeUtilities.AdjustCRCId(updateAssignments, selectedColumn, _tableComplexElementDelegate);

        // Skipped when there are no visible rows or the factory delivered cells of another type.
        if (cells != null && cells.Length > 0 && cells[0] is IVisualElementIECGenericAccess)
        {
          IVisualElementIECGenericAccess[] cellElements = new IVisualElementIECGenericAccess[cells.Length];

          IAssignment[] normalAssignments;
          IAssignment[] initAssignments;

          // Only normal assignments are written as values below. Init assignments are kept in
          // _initializeAssignments for later.
          SplitInitializeAssignments(IECassignments, out normalAssignments, out initAssignments);

          // Now create IVisualisationElement objects and initialize them with IEC variables and multiple usages.
          IAssignmentTools assignmentTools = _initParams.VisualizationData.AssignmentTools;


          IVisualElementIECGenericAccess visualElementIEC = null;
          Hashtable tableAssignments;

          for (int j = 0; j < cells.Length; j++)
          {
            visualElementIEC = (IVisualElementIECGenericAccess) cells[j];
            cellElements[j] = visualElementIEC;

            // Every cell of the column gets the same assignments here; no row offset is applied.
            tableAssignments = assignmentTools.GetAssignments(IECassignments);
            visualElementIEC.CreateAnimationInstances(tableAssignments, globalContext);
            visualElementIEC.CreateMultipleUsageInstances(tableAssignments, globalContext);

            tableAssignments = assignmentTools.GetAssignments((IAssignment[]) updateAssignments);
            visualElementIEC.CreateMultipleUsageInstances(tableAssignments, globalContext);

            tableAssignments = assignmentTools.GetAssignments(normalAssignments);
            visualElementIEC.SetValuesGeneric(tableAssignments);

            if (updateAssignments != null)
            {
              tableAssignments = assignmentTools.GetAssignments((IAssignment[]) updateAssignments);
              visualElementIEC.CreateAnimationInstances(tableAssignments, globalContext);
            }

            _initParams.VisualizationInstance.VisualizationData.AddMapping(visualElementIEC, _parentVisu);
          }

          if (updateAssignments != null)
          {
            // Keyed by the new cellElements array, so entries from different calls never share a
            // key.
            _updateAssignments.Add(cellElements, updateAssignments);
          }

          if (initAssignments != null)
          {
            _initializeAssignments.Add(cellElements, initAssignments);
          }

          if (variablesServices != null && variablesServices.Length > 0 && variablesServices[0] is IGenericSetterProvider)
          {
            IGenericSetterProvider[] serviceArray = new IGenericSetterProvider[variablesServices.Length];
            IAssignment textVarAssignment = null;

            int j = 0;
            bool foundAssignment = false;

            while (!foundAssignment && j < IECassignments.Length)
            {
              if (TypeNodeUtilities.IsTextVariable(IECassignments[j]))
              {
                // original/unmodified name of variable
                foundAssignment = true;
                textVarAssignment = IECassignments[j];
              }
              else
              {
                j++;
              }
            }

            // All row services of the column share the single text variable found above.
            for (j = 0; j < variablesServices.Length; j++)
            {
              serviceArray[j] = (IGenericSetterProvider) variablesServices[j];
            }

            if (textVarAssignment != null)
            {
              _textVarAssignments.Add(serviceArray, textVarAssignment);
            }
          }
        }
      }
		}

		/// <summary>
		/// Is called if an event occurs for elements of this class.
		/// </summary>
		/// <param name="pVisElement">VisuElement that has to be activated.</param>
		/// <param name="parentVis">
		/// IECReference to the parent instances of the element.
		/// </param>
		/// <param name="callParams">Calling parameters.</param>
		/// <param name="globalContext">The global simulation context.</param>
		/// <returns>True in case of success, false otherwise.</returns>
		public override bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, object callParams, IGlobalContext globalContext)
		{
			// Stored on every call, before the call type is read.
			_parentVisu = parentVis;
			string messageText = null;
			// Re-initialize element when VisuElement passed by necessary.
			Initialize(pVisElement);
			if (null == _tableComplexElementDelegate)
			{
				return false;
			}
			System.Diagnostics.Debug.Assert(!((null) == _tableComplexElementDelegate));
			bool success = true;
			if (callParams is IGenericGetterProvider)
			{
				IGenericGetterProvider genericGetterProvider = (IGenericGetterProvider) callParams;
				// Known call types are 0 to 6. Any other value logs a warning and returns false.
				_iCallType = GetShortValue(genericGetterProvider, ELEMENT_CALL_PARAM_CALLTYPE);
				switch (_iCallType)
				{
					case 3: // visibility changed
						break;
					case 0: // alternating content switch
						Initialize(pVisElement, globalContext);
						break;
					case 1: // update
						// The updates of the cells/columns provide the keys
						if (_updateAssignments == null)
						{
							// Nothing to update
							break;
						}

						// Get Assignment tools
						IAssignmentTools assignmentTools = _initParams.VisualizationData.AssignmentTools;

						// Update visualisation for each supported IVisualElement and the related assignments
						IUpdateAssignment[] updateAssignments = null;
						// Only elements held in _adjustedUpdateAssignments are refreshed; the null
						// test above covers _updateAssignments.
						foreach (IVisualElementIECGenericAccess visualElement in _adjustedUpdateAssignments.Keys)
						{
							updateAssignments = _adjustedUpdateAssignments[visualElement];


							// get the current values of the IEC-Variables
							long errorState = 0;
							// errorState starts at 0 for each element, so one element's error is
							// not passed on to the next.
							Hashtable tableAssignments = assignmentTools.GetAssignments(updateAssignments, globalContext, _initParams.VisualizationData.ErrorHandling, out errorState);
							// write them in the visualizationElement
							visualElement.SetValuesGeneric(tableAssignments);
							// inform element about occurred errors
							visualElement.SetErrorState(errorState);
						}
						break;
					case 2: // input
						HandleInput(genericGetterProvider, globalContext);
						break;
					case 4: // first visible row
						// A new first visible row changes which values are shown, so variables are
						// registered again. A new last row is only stored.
						_iFirstVisibleRow = GetShortValue(genericGetterProvider, ELEMENT_CALL_PARAM_STARTROW);
						RegisterVariables(pVisElement, globalContext);
						break;
					case 5: // last visible row
						_iMaxArrayRowIndex = GetShortValue(genericGetterProvider, ELEMENT_CALL_PARAM_ROW);
						break;
					case 6: // callback
						{
							// Row and column must be read before painting, since
							// PaintSelectionText uses both.
							_iSelectedRow = GetShortValue(genericGetterProvider, ELEMENT_CALL_PARAM_SELECTED_ROW);
							_iSelectedColumn = GetShortValue(genericGetterProvider, ELEMENT_CALL_PARAM_COLUMN);
                            IVisuStructElementCallParam elemCallParams = null;
                            // Without IVisuStructElementCallParam the text is still formatted but
                            // not written into the list.
                            if (callParams is IVisuStructElementCallParam)
                            {
                              elemCallParams = (IVisuStructElementCallParam)callParams;
                            }
							PaintSelectionText(pVisElement, globalContext, elemCallParams);
							break;
						}
					default:
						messageText = String.Format(StringsVisuElementImplementationExtensions.UnknownTableComplexElementCallType_Warning,
								ELEMENT_CALL_PARAM_CALLTYPE,
								_iCallType);
						_initParams.VisuMessageManager.AddWarning(messageText, _initParams.SourcePosition);
						success = false;
						break;
				}
			}
			else
			{
				// Reports the interface error, but success stays true.
				AddInterfaceError("callParams", "IGenericGetterProvider");
			}
			return success;
		}

		/// <summary>
		/// Paint the text in the selection control (should be a combobox.)
		/// </summary>
		/// <param name="pVisElement">Visualization element.</param>
		/// <param name="globalContext">The global simulation context.</param>
		/// <param name="elemCallParams">Call parameters that receive the selection text, may be null.</param>
		private void PaintSelectionText(IVisualElementIEC pVisElement, IGlobalContext globalContext, IVisuStructElementCallParam elemCallParams)
		{
			IAssignment[] initialAssignment;
			IAssignment[] initAssignment;

			IVariableResetter resetterIec;
			IVisuFbAnalyzeTextVarsConverted textService;
			// for all cells..
			int i = 0;
			// i counts providers in enumeration order. Both maps are filled together, so columns[i]
			// is the column index of the i-th provider.
			List<int> columns = new List<int>(_selectionText.Keys);
			foreach (IGenericSetterProvider textProvider in _selectionTextAssignments.Keys)
			{
				initialAssignment = new IAssignment[1];
				initialAssignment[0] = _selectionTextAssignments[textProvider];

				// adjust IEC-assignments
				initAssignment = AdjustInitializeAssignments(initialAssignment, 0, _iSelectedRow);

				// The reset runs before the new text pointer is set. A provider that is not an
				// IVariableResetter is not reset.
				resetterIec = textProvider as IVariableResetter;
				// Reinit IEC assignment service
				if (resetterIec != null)
					resetterIec.ResetVariables(globalContext);

				// set array for assignment service
				textProvider.SetValueGeneric("pVarText", initAssignment[0].Value);
				textProvider.SetValueGeneric("wTextVarValid", (int) 1);

				// Evaluate the Formatparameters of the active cell. The active
				// cell is identified by the use of the _iSelectedColumn
				if(columns[i] == _iSelectedColumn && textProvider is IVisuFbAnalyzeTextVarsConverted)
				{
					textService = (IVisuFbAnalyzeTextVarsConverted)textProvider;
                    // Acts as a key lookup for the active column; nothing happens when that column
                    // has no _selectionText entry.
                    foreach (Int32 col in _selectionText.Keys)
					{
						if (col == columns[i])
						{
							// Passes the fixed "%s" format held in sFormat.
							textService.Seteffectivetext(this.sFormat, globalContext);

	
							// The text returned by Getpstformat replaces this column's entry;
							// other columns keep their current array.
							_selectionText[col] = textService.Getpstformat(globalContext);
                            if (elemCallParams == null)
                              break;
                            elemCallParams.Set_pstseltext(_selectionText[col]);
                            break;
						}
					}
				}
				i++;
			}

			// Notify sevice of pVisElement for further updating...
			foreach (IGenericSetterProvider textProvider in _selectionTextAssignments.Keys)
			{
				// Every provider gets the owning element, not only the one of the selected column.
				textProvider.SetValueGeneric("_owningElement", pVisElement);
			}
		}
	}
}
