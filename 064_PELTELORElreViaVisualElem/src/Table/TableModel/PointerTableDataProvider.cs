/*
 * Presents a pointer variable as a table by forwarding each query to the provider for the
 * pointed-to type, addressed through the dereferenced name, which is the variable name followed by
 * ^. SetType must run before the first query, because the base type it stores is what the factory
 * is asked for.
 */
namespace PELTELOR.ElreVia.VisualElem.Table.TableModel {
    using PELTELOR.ElreVia.Core.LanguageModel;

    internal sealed class PointerTableDataProvider : AbstractTableDataProvider {

        IType _baseType;

        ITableDataProvider _baseTypeTableDataProvider;

        /// <summary>
        /// Keeps only the pointer's base type; the assertion expects a pointer type.
        /// </summary>
        public override void SetType(IType type) {
            System.Diagnostics.Debug.Assert((type is IPointerType), "No IArrayType passed");
            IPointerType pointerType = (IPointerType)type;
            _baseType = pointerType.Base;
        }

        /// <summary>
        /// Created on first access and cached, so later changes to the variable name or the base
        /// type do not reach an inner provider that already exists.
        /// </summary>
        private ITableDataProvider BaseTypeTableDataProvider {
            get {
				if (_baseTypeTableDataProvider == null) {
					string stVarName = string.Format("{0}^", GetVariableName());
					_baseTypeTableDataProvider = TableDataProviderFactory.Instance.getTableDataProvider(_baseType, this.VisualizationContext, stVarName);
				}
				return _baseTypeTableDataProvider;
			}
		}

		public override int GetFirstRowIndex() {
			return BaseTypeTableDataProvider.GetFirstRowIndex();
		}

		public override int GetFirstColumnIndex() {
			return BaseTypeTableDataProvider.GetFirstColumnIndex();
		}

		public override int GetColumnCount() {
			return BaseTypeTableDataProvider.GetColumnCount();
		}

		public override int GetRowCount() {
			return BaseTypeTableDataProvider.GetRowCount();
		}

		public override string GetColumnName(int iColumnIndex, bool bFullyQualified) {
			return BaseTypeTableDataProvider.GetColumnName(iColumnIndex, bFullyQualified);
		}

		public override TypeClass GetColumnType(int iColumnIndex) {
			return BaseTypeTableDataProvider.GetColumnType(iColumnIndex);
		}

        public override bool HasBaseType() {
            return BaseTypeTableDataProvider.HasBaseType();
        }
    }
}
