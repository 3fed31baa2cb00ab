using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElem.Table.TableModel
{
    /// <summary>
    /// Creates the table data provider that fits a variable's type: arrays, pointers, structures
    /// and the platform's base data types. Other types have no provider (null).
    /// </summary>
    internal sealed class TableDataProviderFactory
    {
        private static readonly TableDataProviderFactory s_instance = new TableDataProviderFactory();

        private TableDataProviderFactory()
        {
        }

        public static TableDataProviderFactory Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The provider for the type, set up with the context and the variable's name.
        /// </summary>
        public ITableDataProvider getTableDataProvider(IType type, VisualizationContext context, string stVariableName)
        {
            if (type == null)
            {
                return null;
            }

            ITableDataProvider provider;
            if (type is IArrayType)
            {
                provider = new ArrayTableDataProvider();
            }
            else if (type is IPointerType)
            {
                provider = new PointerTableDataProvider();
            }
            else if (type is IUserdefType)
            {
                provider = new UserDefTableDataProvider();
            }
            else if (AbstractTableDataProvider.IsBaseDataType(type.Class))
            {
                provider = new BaseTableDataProvider();
            }
            else
            {
                return null;
            }

            provider.SetType(type);
            provider.SetVisualizationContext(context);
            provider.SetVariableName(stVariableName);
            return provider;
        }
    }
}
