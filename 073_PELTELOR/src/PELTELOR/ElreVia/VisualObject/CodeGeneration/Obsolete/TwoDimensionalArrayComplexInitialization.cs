using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	/// <summary>
	/// <see cref="IComplexElementInitializationProvider"/> implementation for Output type <see cref="EArrayType.TWO_DIMENSIONAL"/>
	/// </summary>
	[TypeGuid("{F73CFE3C-F156-4A05-A02C-7A48C3C1E0E9}")]
	public class TwoDimensionalArrayComplexInitialization : IComplexElementInitializationProvider
	{
		#region Constants

		/// <summary>
		/// Appended to the init expression to find the member whose value is the array description,
		/// e.g. "x.y" becomes "x.y.m_DataArrayType".
		/// </summary>
		internal static readonly string ARRAY_TYPE_MEMBER = "m_DataArrayType";

		#endregion

		#region Enumerations

		/// <summary>
		/// The numeric values are written into the generated CASE labels and compared at runtime
		/// with m_iCallType; only INITIALIZE and ENABLE_MONITORING get a branch.
		/// </summary>
		private enum EArrayComplexElementCallType : short
		{
			UNDEFINED = 0,
			INITIALIZE = 1,
			ENABLE_MONITORING = 2,
			MONITOR_SUBRANGE = 3,
			GET_VALUE_AS_STRING = 4,
			GET_VALUE_AS_REAL = 5,
			GET_VALUE = 6,
			SET_VALUE_AS_REAL = 7,
			SET_VALUE = 8,
			CONVERT_TO_STRING = 9
		}

		#endregion

		#region Members

		/// <summary>
		/// Created once in the static constructor; used to substitute the INDEX token in column
		/// names with concrete row numbers.
		/// </summary>
		private static ITableComplexElementDelegate s_tableComplexElementDelegate;
		private static readonly Guid GUID_TABLE_COMPLEX_ELEMENT_DELEGATE = new Guid("{7BCF1132-711F-4482-B2EE-8362AFE0CA49}");
		/// <summary>
		/// Filled by CreateInitializationStatements and read by
		/// GenerateInitFbInitializeImplementation.
		/// </summary>
		private List<string> _lstCompileErrors = new List<string>();

		private string _stFbName;
        private IVisualElem _visuElem;

		/// <summary>
		/// Null until GenerateInitFbDeclaration sets it to "m_iBaseType" or "m_aiBaseType"; the
		/// generated pBaseType assignment takes its address.
		/// </summary>
		private string _stBaseTypeMember;
		/// <summary>
		/// Used as a direct prefix for member names such as diLowerBoundX, so the target code
		/// relies on it ending in a separator like "^.".
		/// </summary>
		private string _stCompletePathVisuFbAnalyzeTwoDimensionalArray;
		private string _stVariableName = string.Empty;
		private IArrayVariableDescription _arrayVariableDescription;
		private ILibraryIdentifiers _identifiers;

		#endregion

		static TwoDimensionalArrayComplexInitialization()
		{
			// The explicit cast throws InvalidCastException if the created component does not
			// implement the interface.
			s_tableComplexElementDelegate = (ITableComplexElementDelegate)ComponentManager.Singleton.CreateInstance(GUID_TABLE_COMPLEX_ELEMENT_DELEGATE);
		}

        #region IComplexElementInitializationProvider Members

		public void Initialize(IMetaObject moVisu, IVisualElem elem, object initData, string stFbName, bool bImplicit)
		{
			Debug.Assert(moVisu != null);
			Debug.Assert(elem != null);
			Debug.Assert(stFbName != null);

			_stFbName = stFbName;
            _visuElem = elem;

            // For any non-string init data, the variable name stays empty, the path stays null and
            // the description stays null, so the INITIALIZE branch is left empty.
            if (initData != null && initData is string)
            {
                string stVariableNameExpression = (string)initData;

                // The member found under the full expression holds the bound variable's name,
                // which is used later in the hastype check.
                IVisualElemMember visuElemDataMember = elem.GetVisualElemMember(stVariableNameExpression);
                if (visuElemDataMember != null && visuElemDataMember.Value != null)
                {
                    this._stVariableName = visuElemDataMember.Value as string;
                }

                // Drops the last segment: "a.b.c" gives "a.b". A single segment "abc" gives an
                // empty path, which disables the initialization statements.
                string[] stArrayFbConverter = stVariableNameExpression.Split('.');

                this._stCompletePathVisuFbAnalyzeTwoDimensionalArray = string.Join(".", stArrayFbConverter, 0, stArrayFbConverter.Length - 1);
				// Happens when the segment before the last is empty, e.g. "a.b..c" joins to "a.b."
				// and becomes "a.b^.", a dereference.
				if (this._stCompletePathVisuFbAnalyzeTwoDimensionalArray.EndsWith("."))
				{
					this._stCompletePathVisuFbAnalyzeTwoDimensionalArray = 
						this._stCompletePathVisuFbAnalyzeTwoDimensionalArray.Substring(0, this._stCompletePathVisuFbAnalyzeTwoDimensionalArray.Length - 1) + "^.";
				}
				
				stVariableNameExpression = string.Format("{0}.{1}", stVariableNameExpression, ARRAY_TYPE_MEMBER);

				IVisualElemMember visuElemArrayTypeMember = elem.GetVisualElemMember(stVariableNameExpression);
                if (visuElemArrayTypeMember != null && visuElemArrayTypeMember.Value != null)
                {
                    this._arrayVariableDescription = visuElemArrayTypeMember.Value as IArrayVariableDescription;
                }
            }

			// Runs whether or not init data was usable; every generator dereferences _identifiers.
			this._identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(moVisu);
		}

        /// <summary>
        /// Without an array description the result is an INT member initialized to 29 and a
        /// one-entry address array (ARRAY [0..0]).
        /// </summary>
        public string GenerateInitFbDeclaration()
        {
			string stBaseTypeDataType = "INT";
			string stBaseTypeInitValue = Convert.ToString(29);
			_stBaseTypeMember = "m_iBaseType";
			int iColumnCount = 1;

			if (this._arrayVariableDescription != null)
			{
				iColumnCount = this._arrayVariableDescription.ColumnCount;
				TypeClass[] elementTypes = this._arrayVariableDescription.ColumnTypes;

				// Array types not listed keep the INT default but still use the description's
				// column count.
				switch (this._arrayVariableDescription.ArrayType)
				{
					case EArrayType.ONE_DIMENSIONAL:
					case EArrayType.TWO_DIMENSIONAL:
					case EArrayType.DYNAMIC:

						if (elementTypes != null && elementTypes.Length > 0)
						{
							// Only the first column type is used as the scalar base type, written
							// as its integer enum value.
							stBaseTypeInitValue = Convert.ToString((int)elementTypes[0]);
						}

						break;

					case EArrayType.ARRAY_OF_STRUCT:

						if (elementTypes != null && elementTypes.Length > 0)
						{
							// Example: three column types give "ARRAY [0..2] OF INT", initialized
							// to "[t0,t1,t2]" from the enum integer values.
							stBaseTypeDataType = string.Format("ARRAY [0..{0}] OF INT", elementTypes.Length - 1);

							StringBuilder valueBuilder = new StringBuilder();
							for (int i = 0; i < elementTypes.Length; ++i)
							{
								if (i > 0)
								{
									valueBuilder.Append(",");
								}

								valueBuilder.Append((int)elementTypes[i]);
							}

							stBaseTypeInitValue = string.Format("[{0}]", valueBuilder.ToString());
						}

						// The member name switches even when no column types exist, while the type
						// and value stay at the INT defaults.
						_stBaseTypeMember = "m_aiBaseType";

						break;
				}
			}

			string stDeclaration = string.Format(
@"{{implicit}}FUNCTION_BLOCK {0} EXTENDS {1} IMPLEMENTS {2}
VAR
    {3} : {4} := {5};
    aAddresses	: ARRAY [0..{6}] OF {7};
END_VAR
",
														_stFbName,
														_identifiers.Visu_FbComplexElementCallBase,
														_identifiers.Interfaces.IComplexElementCall,
														_stBaseTypeMember,
														stBaseTypeDataType,
														stBaseTypeInitValue,
														iColumnCount - 1,
														_identifiers.VisuStructArrayAddresses);

            return stDeclaration;
        }

		/// <summary>
		/// The emitted locals must match the names used by the implementation and by
		/// CreateEnableMonitoringStatements.
		/// </summary>
		public string GenerateInitFbInitializeDeclaration(string stMethodName, bool bImplicit)
		{
			return string.Format(
@"METHOD {0} : BOOL

VAR_INPUT
      pVisElement : POINTER TO BYTE;
      parentVis : {1};
      dwFlags : DWORD;
END_VAR
VAR
    pVisuElement : POINTER TO {2};
    pElementCallParam : POINTER TO {3};
    xUnregister : BOOL;
    diIndex : DINT;
    sVariable : STRING;
    pVisuFbAnalyzeTwoDimensionalArray : POINTER TO {4};
END_VAR
",			
				stMethodName,
				_identifiers.Interfaces.IVisualization,
				_visuElem.TypeName,
				_identifiers.VisuStructTwoDimensionalArrayElementCallParam,
				_identifiers.VisuFbAnalyzeTwoDimensionalArray);
		}

		public string GenerateInitFbInitializeImplementation(string stMethodName, bool bImplicit)
		{
			StringBuilder sourceBuilder = new StringBuilder();

			sourceBuilder.AppendLine("pVisuElement := pVisElement;");
            // The DWORD input carries the pointer to the call parameter structure, which is read
            // through pElementCallParam^ afterwards.
            sourceBuilder.AppendLine("pElementCallParam := dwFlags;");
			sourceBuilder.AppendLine("pVisuFbAnalyzeTwoDimensionalArray := pElementCallParam^.m_pVisuFbAnalyzeTwoDimensionalArray;");

            sourceBuilder.AppendLine("CASE pElementCallParam^.m_iCallType OF");
			sourceBuilder.Append((short)EArrayComplexElementCallType.INITIALIZE).AppendLine(":"); // CallType.INITIALIZE
            // Must run before the error check below, because it is what adds entries to
            // _lstCompileErrors.
            sourceBuilder.Append(CreateInitializationStatements());

			// ENABLE_MONITORING
			sourceBuilder.Append((short)EArrayComplexElementCallType.ENABLE_MONITORING).AppendLine(":");
			sourceBuilder.Append(CreateEnableMonitoringStatements());

			sourceBuilder.AppendLine("END_CASE");

			StringBuilder stError = new StringBuilder();
			if (this._lstCompileErrors.Count > 0)
			{
				foreach (string stCompileError in this._lstCompileErrors)
				{
					stError.AppendFormat("{{error '{0}' show_compile}}", stCompileError);
				}

				return stError.ToString();
			}

			return sourceBuilder.ToString();
		}
		#endregion

		private string CreateInitializationStatements()
		{
			StringBuilder initializationBuilder = new StringBuilder();

			// Skipped when no description or no path prefix exists, which leaves the INITIALIZE
			// label with no statements.
			if (this._arrayVariableDescription != null && !String.IsNullOrEmpty(this._stCompletePathVisuFbAnalyzeTwoDimensionalArray))
			{
				string stPathVisuFbAnalyzeTwoDimensionalArray = string.Format("pVisuElement^.{0}", this._stCompletePathVisuFbAnalyzeTwoDimensionalArray);

				// Example: FirstColumnIndex 1 and ColumnCount 4 give X bounds 1..4; the Y bounds
				// come from rows in the same way.
				initializationBuilder.AppendLine(string.Format("{0}diLowerBoundX := {1};", stPathVisuFbAnalyzeTwoDimensionalArray, this._arrayVariableDescription.FirstColumnIndex));
				initializationBuilder.AppendLine(string.Format("{0}diUpperBoundX := {1};", stPathVisuFbAnalyzeTwoDimensionalArray, 
					this._arrayVariableDescription.FirstColumnIndex + this._arrayVariableDescription.ColumnCount - 1));
				initializationBuilder.AppendLine(string.Format("{0}diLowerBoundY := {1};", stPathVisuFbAnalyzeTwoDimensionalArray, this._arrayVariableDescription.FirstRowIndex));
				initializationBuilder.AppendLine(string.Format("{0}diUpperBoundY := {1};", stPathVisuFbAnalyzeTwoDimensionalArray, this._arrayVariableDescription.FirstRowIndex + this._arrayVariableDescription.RowCount - 1));

				string stArrayType = null;
				switch(this._arrayVariableDescription.ArrayType)
				{
					case EArrayType.ONE_DIMENSIONAL:
						stArrayType = "ONE_DIMENSIONAL";
						break;
					case EArrayType.TWO_DIMENSIONAL:
						stArrayType = "TWO_DIMENSIONAL";
						break;
					case EArrayType.ARRAY_OF_STRUCT:
						stArrayType = "ARRAY_OF_STRUCT";
						break;
					case EArrayType.DYNAMIC:
						// DYNAMIC arrays map to the target enum member VARIABLE, not DYNAMIC.
						stArrayType = "VARIABLE";
						break;
				}

				// Any other ArrayType value records an error, which later replaces the whole
				// generated body.
				if (String.IsNullOrEmpty(stArrayType))
				{
					IVisualElem5 visuElem = this._visuElem as IVisualElem5;
					this._lstCompileErrors.Add(string.Format(Strings.InvalidArrayType_Error, visuElem.ElementName, this._arrayVariableDescription.DataArrayType));
				}
				else
				{
					initializationBuilder.AppendLine(string.Format("{0}eArrayType := {1}.{2};", stPathVisuFbAnalyzeTwoDimensionalArray, this._identifiers.VisuEnumArrayType, stArrayType));
				}

				// Takes the address of the member chosen by GenerateInitFbDeclaration, so this
				// depends on that call happening first.
				initializationBuilder.AppendLine(string.Format("{0}pBaseType := ADR({1});", stPathVisuFbAnalyzeTwoDimensionalArray, this._stBaseTypeMember));
				initializationBuilder.AppendLine(string.Format("{0}paAddresses := ADR(aAddresses);", stPathVisuFbAnalyzeTwoDimensionalArray));

				string[] columnNames = this._arrayVariableDescription.ColumnNames;
				string stFirstRow = Convert.ToString(this._arrayVariableDescription.FirstRowIndex);
				// With one row, both the first and the second cell pointers refer to the same row.
				// Example: FirstRowIndex 0 and RowCount 1 give "0" twice.
				string stSecondRow = stFirstRow;
				if (this._arrayVariableDescription.RowCount > 1)
				{
					stSecondRow = Convert.ToString(this._arrayVariableDescription.FirstRowIndex + 1);
				}

				string stStructElementDesc;

				// Cell addresses are emitted only when there is exactly one name per column;
				// otherwise aAddresses receives no assignments.
				if (columnNames != null && columnNames.Length == this._arrayVariableDescription.ColumnCount)
				{
					for (int i = 0; i < this._arrayVariableDescription.ColumnCount; ++i)
					{
						// Each column name is a template with an INDEX token, resolved here to the
						// first row and, below, to the second row.
						stStructElementDesc = TwoDimensionalArrayComplexInitialization.s_tableComplexElementDelegate.ReplaceTokenInString(columnNames[i], "INDEX", stFirstRow);
						initializationBuilder.AppendLine(string.Format("aAddresses[{0}].m_pFirstCellData := ADR({1});", i, stStructElementDesc));

						stStructElementDesc = TwoDimensionalArrayComplexInitialization.s_tableComplexElementDelegate.ReplaceTokenInString(columnNames[i], "INDEX", stSecondRow);
						initializationBuilder.AppendLine(string.Format("aAddresses[{0}].m_pSecondCellData := ADR({1});", i, stStructElementDesc));
					}
				}

				IArrayBoundDescription[] arrayBounds = this._arrayVariableDescription.ArrayBounds;
				initializationBuilder.AppendFormat("{{IF NOT (hastype(variable:{0}, {1})", this._stVariableName, this._arrayVariableDescription.DataArrayType);

				if (arrayBounds != null)
				{
					for (int i = 0; i < arrayBounds.Length; ++i)
					{
						initializationBuilder.AppendFormat(" AND hasconstantvalue({0},{1})", arrayBounds[i].BoundIdentifier, arrayBounds[i].BoundValue);
					}
				}

				initializationBuilder.AppendLine(")}");

				string stCompileError = string.Format(Strings.ArrayTypeMismatch_Error, this._stVariableName, this._visuElem.InstanceName);
				initializationBuilder.AppendFormat("{{error '{0}' show_compile}}", stCompileError);
				initializationBuilder.AppendLine();

				initializationBuilder.AppendLine("{END_IF}");
			}

			return initializationBuilder.ToString();
		}

		/// <summary>
		/// Builds the ENABLE_MONITORING branch, which registers or unregisters the data-server
		/// variables for the requested row range.
		/// </summary>
		private string CreateEnableMonitoringStatements()
		{
			StringBuilder monitoringBuilder = new StringBuilder();

			monitoringBuilder.AppendLine("{implicit on}");

			// The whole branch compiles only if the internal data-server GVL defines g_DataServer.
			monitoringBuilder.AppendLine(string.Format("{{IF defined(variable:{0}.g_DataServer)}}", Common.GVL_DATASERVERINTERN));

			// begin data configuration
			monitoringBuilder.AppendLine(string.Format("{0}.g_DataServer.BeginDataConfiguration(TRUE);", Common.GVL_DATASERVERINTERN));

			// One loop serves both enabling and disabling; the flag is passed to every activation
			// call.
			monitoringBuilder.AppendLine("xUnregister := NOT pElementCallParam^.m_xEnableMonitoring;");

			if (_arrayVariableDescription != null)
			{
				// The row range comes from the call parameter at runtime, and each column template
				// gets the row index through prvReplaceRowIndex.
				monitoringBuilder.AppendLine("FOR diIndex := pElementCallParam^.m_diYIndexFrom TO pElementCallParam^.m_diYIndexTo DO");

				string[] columnNames = _arrayVariableDescription.ColumnNames;

				// Stops at the smaller of ColumnCount and the number of names, and emits nothing
				// when the names are null.
				for (int i = 0; columnNames != null && i < _arrayVariableDescription.ColumnCount && i < columnNames.Length; ++i)
				{
					string stSourceElement = string.Format("sVariable := pVisuFbAnalyzeTwoDimensionalArray^.prvReplaceRowIndex('{0}', diIndex);", columnNames[i]);
					monitoringBuilder.AppendLine(stSourceElement);
					monitoringBuilder.AppendLine(string.Format("{0}(ADR(sVariable), xUnregister);", _identifiers.Visu_FctActivateDataServerVar));
				}

				monitoringBuilder.AppendLine("END_FOR");
			}

			// end data configuration
			monitoringBuilder.AppendLine(string.Format("{0}.g_DataServer.EndDataConfiguration();", Common.GVL_DATASERVERINTERN));

			monitoringBuilder.AppendLine("{END_IF}");
			monitoringBuilder.AppendLine("{implicit off}");

			return monitoringBuilder.ToString();
		}
	}
}
