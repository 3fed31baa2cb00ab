using System;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// The guid of a data source extension provider named by an item's attribute, with the
    /// application item above that item.
    /// </summary>
    internal class DataSourceItemGuidBundle
    {
        private readonly Guid _guid;
        private readonly IDataSourceItem _applicationDataSourceItem;

        public DataSourceItemGuidBundle(Guid guid, IDataSourceItem applicationDataSourceItem)
        {
            _guid = guid;
            _applicationDataSourceItem = applicationDataSourceItem;
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public IDataSourceItem ApplicationDataSourceItem
        {
            get { return _applicationDataSourceItem; }
        }
    }
}
