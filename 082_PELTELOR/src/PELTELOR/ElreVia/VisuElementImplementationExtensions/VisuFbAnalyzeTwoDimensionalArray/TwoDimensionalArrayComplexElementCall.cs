/*
 * Serves a two-dimensional array visual element at runtime: the IEC side calls ElementCall with a
 * parameter struct whose call type picks one action, and results go back into that same struct. A
 * public Initialize overload must run first, because the first ElementCall passes _initParams into
 * the private Initialize, which resolves the element, creates a table delegate, reads the variable
 * name and configured array description from element members, builds a MonitoringTable, and
 * reports an error when the current declaration no longer matches. Cell requests check the indices
 * with IsOutOfRange, which also sets the out-of-bounds flag. DetermineColumnType stores the
 * column's type class, and IsNumericType then reads it.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel; 
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuInterfaceExtensions;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.VisuFbAnalyzeTwoDimensionalArray 
{
	[TypeGuid("{90EF91D8-7289-49DC-9BB5-762BFDEE41CF}")]
	public sealed class TwoDimensionalArrayComplexElementCall : IComplexElementCall, IComplexElementCallInitialized2, IComplexElementCallInitialized
	{
		#region constants
		/// <summary>
		/// Class id passed to ComponentManager in Initialize to create the table delegate.
		/// </summary>
		private static readonly Guid GUID_TABLE_COMPLEX_ELEMENT_DELEGATE = new Guid ("{7BCF1132-711F-4482-B2EE-8362AFE0CA49}");

		/// <summary>
		/// The name of the member that holds the array variable
		/// </summary>
		internal static readonly string ARRAY_TYPE_MEMBER = "m_DataArrayType";

		/// <summary>
		/// The types of the runtime functions that Visualization can invoke on this IEC element
		/// </summary>
		private enum EArrayComplexElementCallType : short
		{
			/// <summary>
			/// The values match m_icalltype in the call struct; any value not listed falls through
			/// the switch, and ElementCall still returns true.
			/// </summary>
			UNDEFINED = 0,
			INITIALIZE = 1,
			ENABLE_MONITORING = 2,
			MONITOR_SUBRANGE = 3,
			GET_VALUE_AS_STRING = 4,
			GET_VALUE_AS_REAL = 5,
			GET_VALUE = 6,
			SET_VALUE_AS_REAL = 7,
			SET_VALUE = 8,
			CONVERT_TO_STRING = 9,
			GET_CHECKSUM = 10
		}
		#endregion

		/// <summary>
		/// Set by a public Initialize; the private Initialize reads its members, so it must be
		/// assigned before the first parameterised ElementCall.
		/// </summary>
		private IComplexElementCallInitializeParameters _initParams;
		/// <summary>
		/// Keeps the one-time setup from running again, even when no array variable was found.
		/// </summary>
		private bool _bInitialized;
		/// <summary>
		/// Member path handed in by the two-argument Initialize; it stays null if that value was
		/// not a string.
		/// </summary>
		private string _stCompletePath;
		private IArrayVariableDescription _arrayVariableDescription;
		/// <summary>
		/// Starts empty, but the as string read in Initialize sets it to null when the member holds
		/// a non-string.
		/// </summary>
		private string _stVariableName = string.Empty;
		private IVisuFbAnalyzeTwoDimensionalArray _visuFbAnalyzeTwoDimensionalArray;
		/// <summary>
		/// The struct from the latest call, kept in a field so the helper methods can read indices
		/// and write flags on it.
		/// </summary>
		private IVisuStructTwoDimensionalArrayElementCallParam _callParams;
		private MonitoringTable _monitoringTable;
		private IVisualElem _visualElem;
		private ITableComplexElementDelegate4 _tableComplexElementDelegate;

		#region IComplexElementCall implementation
		public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, long dwFlags, IGlobalContext globalContext) 
		{
			// This overload does nothing and reports success.
			return true;
		}

		public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, object callParams, IGlobalContext globalContext) 
		{
			// Called on every request, but does its work only once.
			Initialize(pVisElement);
			// Requests with a different struct type, or with no configured array, are ignored.
			if (callParams is IVisuStructTwoDimensionalArrayElementCallParam && _arrayVariableDescription != null)
			{
				_callParams = (IVisuStructTwoDimensionalArrayElementCallParam)callParams;
				switch(_callParams.Get_m_icalltype()) 
				{
					case (short)EArrayComplexElementCallType.INITIALIZE:
						_visuFbAnalyzeTwoDimensionalArray = _callParams.Get_m_pvisufbanalyzetwodimensionalarray();
						// Bounds are inclusive: FirstColumnIndex 1 and ColumnCount 5 give X from 1
						// to 5; rows follow the same rule.
						_visuFbAnalyzeTwoDimensionalArray.SetLowerBoundX((int) _arrayVariableDescription.FirstColumnIndex, globalContext);
						_visuFbAnalyzeTwoDimensionalArray.SetUpperBoundX((int) _arrayVariableDescription.FirstColumnIndex + _arrayVariableDescription.ColumnCount - 1, globalContext);
						_visuFbAnalyzeTwoDimensionalArray.SetLowerBoundY((int) _arrayVariableDescription.FirstRowIndex, globalContext);
						_visuFbAnalyzeTwoDimensionalArray.SetUpperBoundY((int) _arrayVariableDescription.FirstRowIndex + _arrayVariableDescription.RowCount - 1, globalContext);
						break;
					case (short)EArrayComplexElementCallType.ENABLE_MONITORING:
						// Without a monitoring table the flag has no effect.
						if (_monitoringTable != null)
						{
							if (_callParams.Get_m_xenablemonitoring()) 
							{
								_monitoringTable.Resume(globalContext);
							}
							else 
							{
								_monitoringTable.Suspend(globalContext);
							}
						}
						break;
					case (short)EArrayComplexElementCallType.MONITOR_SUBRANGE:
						// Set the index range of the array
						if (_monitoringTable != null) 
						{
							// Limits monitoring to rows from m_diyindexfrom to m_diyindexto.
							_monitoringTable.SetCurrentRange(_callParams.Get_m_diyindexfrom(), _callParams.Get_m_diyindexto(), globalContext);
						}
						break;
					case (short)EArrayComplexElementCallType.GET_VALUE_AS_STRING:
						//Clear the string as error indication
						_callParams.Set_m_svalue(string.Empty);
						//Request return string value
						if (_monitoringTable != null && !(IsOutOfRange()))
						{
							// The table is indexed by row (y) first, then column (x).
							IVisuOnlineVariable variable = _monitoringTable.GetOnlineVariable(_callParams.Get_m_diindexy(), _callParams.Get_m_diindexx());
							if (variable != null && variable.IsGood(globalContext))
							{
								_callParams.Set_m_svalue(variable.GetValueAsString(globalContext));
							}
							// Reports the column type along with the value so the caller can
							// interpret the string.
							DetermineColumnType();
						}
						break;
					case (short)EArrayComplexElementCallType.GET_VALUE_AS_REAL:
						//Reset the return value as error indication
						_callParams.Set_m_svalue(string.Empty);
						// Both outputs are cleared so a failed read returns an empty string and 0.
						// DetermineColumnType must run before IsNumericType, which reads m_itype.
						_callParams.Set_m_rvalue(0.0f);
						DetermineColumnType();
						if (_monitoringTable != null && IsNumericType() && !(IsOutOfRange()))
						{
							IVisuOnlineVariable variable = _monitoringTable.GetOnlineVariable(_callParams.Get_m_diindexy(), _callParams.Get_m_diindexx());
							if (variable != null && variable.IsGood(globalContext))
							{
								_callParams.Set_m_rvalue((float)variable.GetValueAsDouble(globalContext));
							}
							DetermineColumnType();
						}
						break;
					case (short)EArrayComplexElementCallType.SET_VALUE_AS_REAL:
						DetermineColumnType();
						// The mismatch flag is set even when nothing is written because of an
						// invalid index or a bad variable.
						bool xTypeMismatch = !IsNumericType();
						_callParams.Set_m_xtypemismatch(xTypeMismatch);
						if (!xTypeMismatch && _monitoringTable != null && !(IsOutOfRange()))
						{
							IVisuOnlineVariable variable = _monitoringTable.GetOnlineVariable(_callParams.Get_m_diindexy(), _callParams.Get_m_diindexx());
							if (variable != null && variable.IsGood(globalContext))
							{
								variable.WriteValueAsDouble( _callParams.Get_m_rvalue(), globalContext);
							}
						}
						break;

					case (short)EArrayComplexElementCallType.GET_VALUE:
						//Reset the return value as error indication
						_callParams.Set_m_pbyvalue(null);
						//Request return value
						if (_monitoringTable != null && !(IsOutOfRange()))
						{
							IVisuOnlineVariable variable = _monitoringTable.GetOnlineVariable(_callParams.Get_m_diindexy(), _callParams.Get_m_diindexx());
							if (variable != null && variable.IsGood(globalContext))
							{
								_callParams.Set_m_pbyvalue(variable.GetValue(globalContext));
							}
							DetermineColumnType();
						}
						break;
					
					case (short)EArrayComplexElementCallType.SET_VALUE:
						// Sets m_itype, which IsNumericType and the type class test below read.
						DetermineColumnType();
						// A cast, format or null value error from the conversions below sets the
						// mismatch flag.
						bool xTypeMismatchForSetValue = false;
						object newCellValue = _callParams.Get_m_pbyvalue();
						if (_monitoringTable != null && !(IsOutOfRange()))
						{
							IVisuOnlineVariable variable = _monitoringTable.GetOnlineVariable(_callParams.Get_m_diindexy(), _callParams.Get_m_diindexx());
							if (variable != null && variable.IsGood(globalContext))
							{
								try
								{
									if (IsNumericType())
									{
										variable.WriteValueAsDouble(Convert.ToDouble(newCellValue), globalContext);
									}
									else
									{
 										// This is the column type DetermineColumnType stored, or
 										// the caller's own m_itype if the column index lies
 										// outside ColumnTypes.
 										TypeClass caliTypeClass = (TypeClass)_callParams.Get_m_itype();
										if (TypeClass.STRING == caliTypeClass || TypeClass.WSTRING == caliTypeClass) 
										{
											// A non-string value throws InvalidCastException here;
											// a null value passes the cast and is written as null.
											variable.WriteValueAsString((string)newCellValue, globalContext);
										}
										else if (TypeClass.BOOL == caliTypeClass) 
										{
											// Unboxing a null value throws NullReferenceException,
											// and a non-bool value throws InvalidCastException;
											// both count as a mismatch. Types that are neither
											// numeric, string nor bool write nothing and report no
											// mismatch.
											if ((bool)newCellValue) 
											{
												variable.WriteValueAsDouble(1.0d, globalContext);
											}
											else
											{
												variable.WriteValueAsDouble(0.0d, globalContext);
											}
										}
									}
								}
								catch (InvalidCastException)
								{
									xTypeMismatchForSetValue = true;
								}
								catch (FormatException)
								{
									xTypeMismatchForSetValue = true;
								}
								catch (NullReferenceException)
								{
									xTypeMismatchForSetValue = true;
								}
							}
						}
						// Written on every path; it is true only when one of the conversions above
						// threw.
						_callParams.Set_m_xtypemismatch(xTypeMismatchForSetValue);
						break;
					
					case (short)EArrayComplexElementCallType.CONVERT_TO_STRING:
						// Convert.ToString returns an empty string for a null value.
						_callParams.Set_m_svalue(Convert.ToString(_callParams.Get_m_pbyvalue()));
						break;
					
					case (short)EArrayComplexElementCallType.GET_CHECKSUM:
						//Request return value
						if (_monitoringTable != null && !(IsOutOfRange()))
						{
							IVisuOnlineVariable variable = _monitoringTable.GetOnlineVariable(_callParams.Get_m_diindexy(), _callParams.Get_m_diindexx());
							if (variable != null && variable.IsGood(globalContext))
							{
								// The checksum is narrowed to int; when the variable is missing or
								// not good the previous m_dichecksum is left in place.
								_callParams.Set_m_dichecksum((int)variable.GetChecksum(globalContext));
							}
						}
						break;

				}
			}
			return true;
		}

		public void Initialize(IComplexElementCallInitializeParameters initParams)
		{
			_initParams = initParams;
		}
		public void PreprocessDynamicArray(ref object[] array)
		{
		}
		#endregion
		#region IComplexElementCallInitialized2 implementation
		public void Initialize(IComplexElementCallInitializeParameters initParams, object value)
		{
			_initParams = initParams;
			if (value != null && value is string) 
			{
				_stCompletePath = (string)value;
			}
		}
		#endregion
		/// <summary>
		/// Initializes member variables and sets a monintoring table if an array variable has been selected
		/// </summary>
		private void Initialize(IVisualElementIEC visualElementIEC)
		{
			// The setup runs once; any failure inside it surfaces as an exception from
			// ElementCall.
			if (!_bInitialized)
			{
				#region get diagnostics delegate
				if (_initParams.VisualizationData != null)
				{
					IVisualizationData visData = _initParams.VisualizationData;
					_visualElem = visData.GetVisualElem(visualElementIEC);
					_tableComplexElementDelegate = (ITableComplexElementDelegate4) ComponentManager.Singleton.CreateInstance(GUID_TABLE_COMPLEX_ELEMENT_DELEGATE);
					_tableComplexElementDelegate.Initialize(_visualElem);
				}
				#endregion
				// Get variable name and array type member
				if (!string.IsNullOrEmpty(_stCompletePath) && _visualElem != null) 
				{
					// The member at the complete path holds the name of the bound array variable.
					IVisualElemMember visualElemMemberVSTVariable = _visualElem.GetVisualElemMember(_stCompletePath);
					if (visualElemMemberVSTVariable != null && visualElemMemberVSTVariable.Value != null)
					{
						_stVariableName = visualElemMemberVSTVariable.Value as string;
					}

					// A path such as "Elem" yields the member "Elem.m_DataArrayType", which holds
					// the configured array description.
					string stMember = string.Format("{0}.{1}", _stCompletePath, ARRAY_TYPE_MEMBER);
					IVisualElemMember visualElemMember = _visualElem.GetVisualElemMember(stMember);
					if (visualElemMember != null && visualElemMember.Value != null)
					{
						// Store the variable description for requests
						_arrayVariableDescription = visualElemMember.Value as IArrayVariableDescription;

						// Create the monitoring table that returns IVisuOnlineVariables with memberpaths
						_monitoringTable = new MonitoringTable(_arrayVariableDescription, (IVisuOnlineManager)_initParams.VisuOnlineManager, visualElementIEC);
					}
				}
				// Validation reports an error message instead of throwing, and the element still
				// counts as initialized afterwards.
				if (_arrayVariableDescription != null && _stVariableName != null)
				{
					// Compare declared and current array bounds
					IMetaObjectStub container = SystemInstances.ObjectMgr.GetMetaObjectStub(_initParams.VisuContainingProjectHandle, _visualElem.OwningObjectGuid);
					Guid gdLanguageModelContext = TableComplexElementCall.GetLanguageModelContextGuid(container);
					// Starts true so the bound check always runs; the declaration check runs only
					// if the bounds match.
					bool compatibleTypes = true;
					if (compatibleTypes)
					{
						compatibleTypes = CheckArrayBounds(_arrayVariableDescription.ArrayBounds, gdLanguageModelContext);
					}

					if (compatibleTypes)
					{
						// Compare declared and current array type
						string stDeclaredArrayType = _tableComplexElementDelegate.GetVariableDeclarationInfo(_stVariableName, _initParams.VisuContainingProjectHandle, _visualElem.OwningObjectGuid, _initParams.OnlineApplication, gdLanguageModelContext);
						compatibleTypes = CheckArrayDeclaration(_arrayVariableDescription.DataArrayType, stDeclaredArrayType, gdLanguageModelContext);
					}

					if (!compatibleTypes)
					{
						// Determined variable is can not be accessed in a compatible manner with the array type specified at configuration-time
						string stMessage = String.Format( StringsVisuElementImplementationExtensions.ArrayTypeMismatch_Error,  _stVariableName, _visualElem.InstanceName );
						_initParams.VisuMessageManager.AddError(stMessage, _initParams.SourcePosition);
					}
				}
				_bInitialized = true;
			}
		}
		/// <summary>
		/// Scans and parses the text as an expression and evaluates it to a constant, so
		/// identifiers and literals can both be compared.
		/// </summary>
		private ILiteralValue GetLiteralValue(string stLiteral, IConstantEvaluator eval)
		{
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stLiteral, false, false, false, false);
			IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            IExpression exp = parser.ParseExpression();
            return eval.Evaluate(exp);
		}

		/// <summary>
		/// Each bound's identifier and its recorded value are evaluated; they match only when the
		/// literal kinds are equal and, for the listed kinds, the values are equal. The loop stops
		/// at the first mismatch or evaluation error, and a null array counts as compatible.
		/// </summary>
		private bool CheckArrayBounds(IArrayBoundDescription[] arrayBoundDescriptions, Guid gdLanguageModelContext)
		{
			bool bCompatible = true;
			if (arrayBoundDescriptions != null)
			{
				ILanguageModelUtilities mgr = (ILanguageModelUtilities) ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof ( ILanguageModelUtilities ).FullName );
				for (int i = 0; i < arrayBoundDescriptions.Length; i++)
				{
					try
					{
						// A fresh evaluation context and evaluator are built for every bound.
						IEvaluationContext evaluationContext = mgr.PreCompileUtils.CreateContext(_initParams.OnlineApplication, gdLanguageModelContext);
						IConstantEvaluator constantEvaluator = mgr.PreCompileUtils.CreateConstantEvaluator(evaluationContext);
						ILiteralValue declaredValue = GetLiteralValue(arrayBoundDescriptions[i].BoundIdentifier, constantEvaluator);
						ILiteralValue currentValue = GetLiteralValue(arrayBoundDescriptions[i].BoundValue.ToString(), constantEvaluator);
                        if (bCompatible)
                        {
                            bCompatible = (currentValue.KindOf == declaredValue.KindOf);
                        }
                        if (bCompatible)
                        {
                            switch (currentValue.KindOf)
                            {
                                case KindOfLiteral.BOOL:
                                    bCompatible = (currentValue.Bool == declaredValue.Bool);
                                    break;
                                case KindOfLiteral.SIGNED_LONG:
                                    bCompatible = (currentValue.SignedLong == declaredValue.SignedLong);
                                    break;
                                case KindOfLiteral.UNSIGNED_LONG:
                                    bCompatible = (currentValue.UnsignedLong == declaredValue.UnsignedLong);
                                    break;
                                case KindOfLiteral.STRING:
                                    bCompatible = (currentValue.String == declaredValue.String);
                                    break;
                                case KindOfLiteral.FLOAT:
                                    bCompatible = (currentValue.Float == declaredValue.Float);
                                    break;
                            }
                        }
                        else
                        {
                            break;
                        }
					}
					catch (LanguageModelUtilitiesException)
					{
						bCompatible = false;
						break;
					}
				}
			}
			return bCompatible;
        }

		/// <summary>
		/// Parses both type declarations. Identical text counts as compatible; otherwise both must
		/// be arrays with the same base type text and dimension count, and the first dimension's
		/// lower and upper borders must evaluate to the same signed values.
		/// </summary>
		private bool CheckArrayDeclaration(string stArrayDeclarationAtConfigurationTime, string stArrayDeclarationCurrent, Guid gdLanguageModelContext)
		{
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stArrayDeclarationAtConfigurationTime, false, false, false, false);
			IParser parser = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.CreateParser(scanner);
			ICompiledType typeConfiguration = parser.ParseTypeDeclaration();
			scanner = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.CreateScanner(stArrayDeclarationCurrent, false, false, false, false);
			parser = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.CreateParser(scanner);
			ICompiledType typeCurrent = parser.ParseTypeDeclaration();
			if (typeConfiguration == null || typeCurrent == null)
			{
				return false;
			}
			if (typeCurrent.ToString().Equals(typeConfiguration.ToString()))
			{
				return true;
			}
			else
			{
				bool bCompatible = true;
				IArrayType arrayTypeConfiguration = null;
				IArrayType arrayTypeCurrent = null;
				if (bCompatible)
				{
					arrayTypeCurrent = typeCurrent as IArrayType;
					arrayTypeConfiguration = typeConfiguration as IArrayType;
					bCompatible = (arrayTypeCurrent != null && arrayTypeConfiguration != null);
				}
				if (bCompatible)
				{
					bCompatible = (arrayTypeConfiguration.Base.ToString().Equals(arrayTypeCurrent.Base.ToString()));
				}
				if (bCompatible)
				{
					bCompatible = arrayTypeConfiguration.Dimensions.Length == arrayTypeCurrent.Dimensions.Length;
				}
				if (bCompatible)
				{
					// Array base type is compatible, but array may be declared [VAR_GLOBAL_CONST, VAR_GLOBAL_CONST] and [2, 4] at the same time ==> compatible then
					// Compare array bounds, but use project's language model context 
					try
					{
						IConstantEvaluator constantEvaluator = null;
						if (bCompatible)
						{
							ILanguageModelUtilities mgr = (ILanguageModelUtilities) ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof ( ILanguageModelUtilities ).FullName );
							IEvaluationContext evaluationContext = mgr.PreCompileUtils.CreateContext(_initParams.OnlineApplication, gdLanguageModelContext);
							constantEvaluator = mgr.PreCompileUtils.CreateConstantEvaluator(evaluationContext);
							// A configured [0..N] with the constant N equal to 4 matches a current
							// [0..4], because both borders evaluate to the same numbers.
							ILiteralValue currentValue = constantEvaluator.Evaluate(arrayTypeCurrent.Dimensions[0].LowerBorder);
							ILiteralValue declaredValue = constantEvaluator.Evaluate(arrayTypeConfiguration.Dimensions[0].LowerBorder);
							bCompatible = (currentValue.SignedLong == declaredValue.SignedLong);
						}
						if (bCompatible)
						{
							ILiteralValue currentValue = constantEvaluator.Evaluate(arrayTypeCurrent.Dimensions[0].UpperBorder);
							ILiteralValue declaredValue = constantEvaluator.Evaluate(arrayTypeConfiguration.Dimensions[0].UpperBorder);
							bCompatible = (currentValue.SignedLong == declaredValue.SignedLong);
						}
					}
					catch (LanguageModelUtilitiesException)
					{
						bCompatible = false;
					}
				}
				return bCompatible;
			}
		}

		private void DetermineColumnType()
		{
			if(_arrayVariableDescription != null)
			{
				TypeClass[] typeClasses = _arrayVariableDescription.ColumnTypes;
				if(typeClasses != null)
				{
					// The column is relative to the first index: FirstColumnIndex 1 and x 3 select
					// ColumnTypes[2]. An index outside the array leaves m_itype unchanged.
					int iColumn = _callParams.Get_m_diindexx() - _arrayVariableDescription.FirstColumnIndex;
					if (iColumn >= 0 && iColumn < typeClasses.Length)
					{
						TypeClass eType = typeClasses[iColumn];
						_callParams.Set_m_itype((short)eType);
					}
				}
			}
		}

		/// <summary>
		/// Checks bounds of requested cell and return value status of method
		/// </summary>
		/// <returns>true, if bounds are not valid</returns>
		private bool IsOutOfRange()
		{
			// With FirstRowIndex 0 and RowCount 10, y from 0 to 9 is valid and 10 is out of range.
			bool xIndexOutOfBounds = false;
			if(_arrayVariableDescription != null && _callParams != null)
			{
				int indexX = _callParams.Get_m_diindexx();
				int indexY = _callParams.Get_m_diindexy();
				int minX = (int)_arrayVariableDescription.FirstColumnIndex;
				int minY = (int)_arrayVariableDescription.FirstRowIndex;
				int maxX = (int)_arrayVariableDescription.FirstColumnIndex + _arrayVariableDescription.ColumnCount - 1;
				int maxY = (int)_arrayVariableDescription.FirstRowIndex + _arrayVariableDescription.RowCount - 1;
				xIndexOutOfBounds = (minX > indexX) || (indexX > maxX) || (minY > indexY) || (indexY > maxY);
			}
			// The flag is written back on every call so the caller always sees the latest result.
			_callParams.Set_m_xindexoutofbounds(xIndexOutOfBounds);
			return xIndexOutOfBounds;
		}

		/// <summary>
		/// Checks the column type for basic numeric types
		/// </summary>
		/// <returns>true, if the column is numeric, otherwise false</returns>
		private bool IsNumericType()
		{
			bool bIsNumeric = false;
			if (_callParams != null)
			{
				TypeClass typeClass = (TypeClass)_callParams.Get_m_itype();
				// Date and time types count as numeric as well, so they are read and written as
				// doubles.
				bIsNumeric = TypeClass.BYTE == typeClass
					|| TypeClass.WORD == typeClass 
					|| TypeClass.DWORD == typeClass 
					|| TypeClass.LWORD == typeClass
					|| TypeClass.SINT == typeClass
					|| TypeClass.INT == typeClass 
					|| TypeClass.DINT == typeClass 
					|| TypeClass.LINT == typeClass
					|| TypeClass.USINT == typeClass
					|| TypeClass.UINT == typeClass
					|| TypeClass.UDINT == typeClass
					|| TypeClass.ULINT == typeClass
					|| TypeClass.REAL == typeClass
					|| TypeClass.LREAL == typeClass
					|| TypeClass.DATE == typeClass
					|| TypeClass.DATEANDTIME == typeClass
					|| TypeClass.TIME == typeClass
					|| TypeClass.TIMEOFDAY == typeClass;
			}
			return bIsNumeric;
		}
	}
}
