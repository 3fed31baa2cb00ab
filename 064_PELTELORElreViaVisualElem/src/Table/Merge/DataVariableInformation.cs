/*
 * Captures a snapshot of a data variable's table shape from an ITableModel: column and row counts,
 * first indices, column names and type classes, bounds, a base-type flag and an array category.
 * The snapshot is stored on a visual element and compared with a later evaluation of the same
 * variable. The category is derived from the array dimension and base type that the model reports,
 * and the declaration string is set by the caller after construction.
 */
namespace PELTELOR.ElreVia.VisualElem.Table.Merge {
	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.VisualElem.Table.TableModel;

	using PELTELOR.ElreVia.VisualElem.Table;

	/// <summary>
	/// Contains generic information about the contents of a data variable like 
	/// described by a <see cref="ITableModel"/>, i.e. the bounds and the base types of
	/// the columns.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[Core.Components.TypeGuid("{8FAC7628-4F9D-401d-8713-D78D623FA87E}")]
	internal sealed class DataVariableInformation : GenericObject2, IArrayVariableDescription {

        /// <summary>
        /// Holds the variable's declaration text. The table-model constructor leaves it null, so
        /// callers set it right after construction, and it must be set before HasOnlyRowChanged is
        /// called on this instance.
        /// </summary>
        [DefaultSerialization("DataArrayType")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private string _stDataArrayType;

		/// <summary>
		/// Default Serialization ColumnCount.
		/// </summary>
		[DefaultSerialization("ColumnCount")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private int _iColumnCount;

		[DefaultSerialization("RowCount")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private int _iRowCount;

		[DefaultSerialization("FirstColumnIndex")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private int _iFirstColumnIndex;

		[DefaultSerialization("FirstRowIndex")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private int _iFirstRowIndex;

		/// <summary>
		/// Parallel to _stArrColumnNames: both are sized to ColumnCount in the table-model
		/// constructor and indexed by zero-based column position.
		/// </summary>
		[DefaultSerialization("ColumnTypes")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private TypeClass[] _stArrColumnTypes;

		[DefaultSerialization("ColumnNames")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private string[] _stArrColumnNames;

		[DefaultSerialization("BaseType")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private bool _bBaseType;

		
		/// <summary>
		/// Taken directly from the table model; null is its storage default, and ArrayBounds
		/// returns it as is.
		/// </summary>
		[DefaultSerialization("Bounds")]
		[StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private ArrayBound[] _arrBounds;

		/// <summary>
		/// Holds the EArrayType cast of -1 when none of the constructor's categories applies.
		/// </summary>
		[StorageVersion("3.5.4.0")]
		[StorageIgnorable]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("ArrayType")]
		private EArrayType _arrayType;

		/// <summary>
		/// Default constructor for serialization and duplication.
		/// </summary>
		public DataVariableInformation() {
		}

		/// <summary>
		/// Copies the model's counts and first indices, then reads each column's unqualified name
		/// and type class by zero-based position.
		/// </summary>
		internal DataVariableInformation(ITableModel tableModel) {
			this.ColumnCount = tableModel.GetColumnCount();
			this.RowCount = tableModel.GetRowCount();
			this.FirstColumnIndex = tableModel.GetFirstColumnIndex();
			this.FirstRowIndex = tableModel.GetFirstRowIndex();

			_stArrColumnTypes = new TypeClass[ColumnCount];
			_stArrColumnNames = new string[ColumnCount];
			for (int i=0;i<ColumnCount;i++) {
				_stArrColumnNames[i] = tableModel.GetColumnName(i, false);
				_stArrColumnTypes[i] = tableModel.GetColumnType(i);
			}
			_bBaseType = tableModel.HasBaseType();
			_arrBounds = tableModel.GetArrayBounds();
			// The value -1 means no category; only a matching case below overwrites it.
			_arrayType = (EArrayType)(-1);
			int iDimension;
			IType baseType;
			tableModel.IsArray(out iDimension, out baseType);
			// Dimensions 0, 1 and 2 with a scalar base type map directly to a category. Dimension
			// 1 with a user-defined base type is checked column by column. Any other dimension
			// keeps -1.
			switch (iDimension) {
				case 0:
					if (IsScalarType(baseType)) {
						_arrayType = EArrayType.SCALAR;
					}
					break;
				case 1:
					if (IsScalarType(baseType)) {
						_arrayType = EArrayType.ONE_DIMENSIONAL_SCALAR;
					} else if (baseType is IUserdefType2) {
						// The flag turns true at the first non-scalar column and ends the scan;
						// the struct category is chosen only if it stays false. Columns Int, Real
						// and Bool give ONE_DIMENSIONAL_STRUCT, a column whose class is not in
						// IsScalarType's list leaves -1, and zero columns also give the struct
						// category.
						bool bOnlyScalars = false;
						int i = 0;
						while (i<ColumnCount && !bOnlyScalars) {
							TypeClass typeClass = tableModel.GetColumnType(i);
							bOnlyScalars = !IsScalarType(typeClass);
							if (!bOnlyScalars) {
								i++;
							}
						}
						if (!bOnlyScalars) {
							_arrayType = EArrayType.ONE_DIMENSIONAL_STRUCT;
						}
					}
					break;
				case 2:
					if (IsScalarType(baseType)) {
						_arrayType = EArrayType.TWO_DIMENSIONAL_SCALAR;
					}
					break;
			}
		}

		/// <summary>
		/// A null type counts as non-scalar.
		/// </summary>
		private static bool IsScalarType(IType type) {
			bool bRetVal = false;
			if (type != null) {
				bRetVal = IsScalarType(type.Class);
			}
			return bRetVal;
		}

		/// <summary>
		/// Only the listed integer, real, string, date, time and Bool classes count as scalar;
		/// every other TypeClass does not.
		/// </summary>
		private static bool IsScalarType(TypeClass typeClass) {
			return TypeClass.Byte == typeClass ||
				TypeClass.Word == typeClass ||
				TypeClass.DWord == typeClass ||
				TypeClass.LWord == typeClass ||
				TypeClass.SInt == typeClass ||
				TypeClass.Int == typeClass ||
				TypeClass.DInt == typeClass ||
				TypeClass.LInt == typeClass ||
				TypeClass.USInt == typeClass ||
				TypeClass.UInt == typeClass ||
				TypeClass.UDInt == typeClass ||
				TypeClass.ULInt == typeClass ||
				TypeClass.Real == typeClass ||
				TypeClass.LReal == typeClass ||
				TypeClass.String == typeClass ||
				TypeClass.WString == typeClass ||
				TypeClass.Date == typeClass ||
				TypeClass.DateAndTime == typeClass ||
				TypeClass.Time == typeClass ||
				TypeClass.TimeOfDay == typeClass ||
				TypeClass.Bool == typeClass;
		}

		#region IArrayVariableDescription Members

		public IArrayBoundDescription[] ArrayBounds {
			get {
				return _arrBounds;
			}
		}

		public string DataArrayType {
			get {
				return this._stDataArrayType;
			}
			set {
				this._stDataArrayType = value;
			}
		}

		public int ColumnCount {
			get { return _iColumnCount; }
			set { _iColumnCount = value; }
		}

		public int RowCount {
			get { return _iRowCount; }
			set { _iRowCount = value; }
		}

		public int FirstColumnIndex {
			get { return _iFirstColumnIndex; }
			set { _iFirstColumnIndex = value; }
		}

		public int FirstRowIndex {
			get { return _iFirstRowIndex; }
			set { _iFirstRowIndex = value; }
		}

		public bool HasBaseType {
			get {
				return _bBaseType;
			}
		}

		public string[] ColumnNames {
			get { return _stArrColumnNames; }
		}

		public TypeClass[] ColumnTypes {
			get { return _stArrColumnTypes; }
		}

		/// <summary>
		/// True only when other is non-null, the declaration strings differ (compared
		/// case-sensitively here), the column count and first column index match, and the row count
		/// or first row index differs. Example: old 10 rows from index 1, new 21 rows from index 0,
		/// one column each, gives true. A changed column count or a null other gives false.
		/// </summary>
		public bool HasOnlyRowChanged(IArrayVariableDescription other) {
			bool bRetVal = false;
			if (other != null && !this.DataArrayType.Equals(other.DataArrayType)) {
				bRetVal = this.ColumnCount == other.ColumnCount &&
					this.FirstColumnIndex == other.FirstColumnIndex &&
					(this.RowCount != other.RowCount || this.FirstRowIndex != other.FirstRowIndex);
			}
			return bRetVal;
		}

		public EArrayType ArrayType {
			get {
				return _arrayType;
			}
		}
		#endregion
	}
}
