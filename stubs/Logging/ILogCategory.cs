// Part of the stand-in for the platform: a log category of the logging service (part 065), with its
// storage type, validity, subcategory and backend.
namespace PELTELOR.ElreVia.Logging
{
    /// <summary>When the entries of a category are written to its backend.</summary>
    public enum LogStorageType
    {
        NotStored,
        Immediately,
        Buffered
    }

    /// <summary>Whether a category lives with the primary project or for the whole session.</summary>
    public enum LogCategoryValidity
    {
        Global,
        ProjectOnly
    }

    /// <summary>Separates the entries of one category; the key tells the subcategories apart.</summary>
    public interface ILogSubCategory
    {
        string ComparisonKey { get; }
    }

    /// <summary>A log category; the logging service tells categories apart by their TypeGuid and subcategory.</summary>
    public interface ILogCategory
    {
        string Name { get; }

        LogStorageType StorageType { get; }

        LogCategoryValidity Validity { get; }

        ILogSubCategory SubCategory { get; }

        ILogBackend Backend { get; }
    }
}
