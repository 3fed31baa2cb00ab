/*
 * Holds two fixed GUIDs as shared read-only values: one for a data source object factory and one
 * for a device data source item.
 */
using System.Windows.Forms;
using System;

namespace PELTELOR.ElreVia.DataSourceEditor
{
    class Guids
    {
        public static readonly Guid DataSourceObjectFactory =
            new Guid("77CEACC8-0846-449f-9068-5D5859DC3AEF");
        public static readonly Guid DeviceDataSourceItem =
            new Guid("F1049A14-DFBD-441f-A71F-0F196D569996");
    }
}
