// Part of the stand-in for the platform: the device description builder (IBuilder ... IBuilder5), with
// which converters assemble a device description of the repository's XML format and write it out.
using System;
using System.IO;

namespace PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    public interface IBuilder
    {
        void SetStringsNamespace(string stNamespace);

        void SetTypesNamespace(string stNamespace);

        void SetFilesNamespace(string stNamespace);

        IBuilderDeviceIdentification CreateDeviceIdentification(int nType, string stId, string stVersion);

        /// <summary>A string of the strings table (language null: the default language).</summary>
        IBuilderStringRef AddStringRef(string stLanguage, string stIdentifier, string stValue);

        /// <summary>A file of the files table, stored in the repository beside the description.</summary>
        IBuilderFileRef AddFileRef(string stLanguage, string stFileRef, string stIdentifier, string stFileName);

        IBuilderDeviceInfo CreateDeviceInfo(IBuilderStringRef name, IBuilderStringRef description, IBuilderStringRef vendor, string stOrderNumber, IBuilderFileRef image, IBuilderFileRef icon);

        void AddRangeType(string stName, string stBaseType, string stMin, string stMax, string stDefault);

        IBuilderStructType AddStructType(string stName);

        IBuilderBitfieldType AddBitfieldType(string stName, string stBaseType);

        IBuilderValueType CreateValueType(string stType);

        /// <summary>A device of the description (the GSD converter, part 069, calls it on IBuilder).</summary>
        IBuilderDevice CreateDevice(IBuilderDeviceIdentification identification, IBuilderDeviceInfo info);

        void BuildDeviceDescription(Stream stream);
    }

    public interface IBuilder2 : IBuilder
    {
        IBuilderDevice2 CreateDevice2(bool bHideInCatalogue, IBuilderDeviceIdentification identification, IBuilderDeviceInfo info);

        IBuilderModuleDevice2 AddModuleDevice2(string stModuleId, IBuilderDeviceInfo info);
    }

    public interface IBuilder5 : IBuilder2
    {
        void SetImportPluginVersion(Version version);
    }

    /// <summary>A builder that records the external converter (of safety descriptions) a description needs
    /// (part 157); the stand-in builder is none.</summary>
    public interface IBuilder6 : IBuilder5
    {
        void SetExternalConverterMissing();

        void SetExternalConverterPluginVersion(Version version);
    }
}
