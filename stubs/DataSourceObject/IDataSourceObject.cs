// Part of the stand-in for the platform: the data source and data server objects (implemented by part 005).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
    public interface IDataSourceObject : IObject, PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider
    {
        IDataSourceProvider Provider { get; set; }

        IDataSourceSelection Selection { get; set; }
    }

    [Flags]
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{67889147-F2C6-4E49-BD80-3A9E4F7C91C4}")]
    public enum DataSourceObjectFlags
    {
        None = 0
    }

    public interface IDataSourceObjectWithFlags
    {
        bool HasFlag(DataSourceObjectFlags flag);

        void SetFlag(DataSourceObjectFlags flag, bool value);
    }

    public interface IDataServerObject : IObject
    {
    }

    /// <summary>A page of the data source editor.</summary>
    public interface IDataSourceEditorPage
    {
        string PageName { get; }

        System.Windows.Forms.Control Control { get; }

        /// <summary>Shows the object's current values.</summary>
        void Reload();
    }
}
