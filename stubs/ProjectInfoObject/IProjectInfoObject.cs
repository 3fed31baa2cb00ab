// Part of the stand-in for the platform: the project information object (ProjectInfoObject of
// part 048), its versions and library categories, and the services that create them (part 056).
using System;

namespace PELTELOR.ElreVia.ProjectInfoObject
{
    public interface IVersion
    {
        int Major { get; set; }
        int Minor { get; set; }
        int Build { get; set; }
        int Revision { get; set; }
        Version ToVersion();
        void FromString(string stVersion);
        void FromVersion(Version version);
    }

    public interface ILibraryCategory
    {
        Guid Id { get; }
        Guid ParentCategoryId { get; }
        string DefaultName { get; }
        IVersion Version { get; }
        string GetLocalizedName(System.Globalization.CultureInfo cultureInfo, bool bReturnDefaultNameIfNotPresent);
    }

    /// <summary>The properties of a project (title, version, company, ...), keyed by name.</summary>
    public interface IProjectInfoObject : PELTELOR.ElreVia.Core.Objects.IObject
    {
        bool ContainsValue(string stKey);
        object GetValue(string stKey);
        void PutValue(string stKey, object value);
        void RemoveValue(string stKey);
        string[] Keys { get; }
        bool GeneratePropertyAccessorFunctions { get; set; }
    }

    /// <summary>Tells the generated accessor functions (GetTitle, ...) of the object apart.</summary>
    public interface IProjectInfoObject2 : IProjectInfoObject
    {
        bool IsPropertyAccessor(Guid guid);
    }

    public interface IProjectInfoServices
    {
        IVersion CreateVersion(string version);
        IVersion CreateVersion(Version version);
        ILibraryCategory[] CreateLibraryCategoryArray(int size);
    }
}
