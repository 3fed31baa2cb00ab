// Part of the stand-in for the platform: the device description builder component (TypeGuid
// {7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}); it keeps the description as XML in the repository's format
// (Types, Strings, Files, Device, Modules, ImportPluginVersion) and writes it to a stream; IBuilder4: IBuilder4.cs.
using System;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    [TypeGuid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}")]
    public class Builder : IBuilder5, IBuilder4
    {
        private readonly XmlDocument _doc = new XmlDocument();
        private readonly XmlElement _types;
        private readonly XmlElement _strings;
        private readonly XmlElement _files;
        private XmlElement _device;
        private XmlElement _modules;
        private Version _importPluginVersion;
        private string _stStringsNamespace = "local";
        private string _stFilesNamespace = "local";

        public Builder()
        {
            _doc.AppendChild(_doc.CreateElement("DeviceDescription"));
            _types = Add(_doc.DocumentElement, "Types");
            _types.SetAttribute("namespace", "local");
            _strings = Add(_doc.DocumentElement, "Strings");
            _files = Add(_doc.DocumentElement, "Files");
        }

        internal static XmlElement Add(XmlElement parent, string stName)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(stName));
        }

        internal static XmlElement Add(XmlElement parent, string stName, string stText)
        {
            XmlElement element = Add(parent, stName);
            element.InnerText = stText ?? string.Empty;
            return element;
        }

        private static XmlElement Language(XmlElement table, string stLanguage)
        {
            string stLang = string.IsNullOrEmpty(stLanguage) ? "en" : stLanguage;
            foreach (XmlElement language in table.SelectNodes("Language"))
            {
                if (language.GetAttribute("lang") == stLang)
                    return language;
            }
            XmlElement added = Add(table, "Language");
            added.SetAttribute("lang", stLang);
            return added;
        }

        public void SetStringsNamespace(string stNamespace) { _stStringsNamespace = stNamespace; }

        public void SetTypesNamespace(string stNamespace) { _types.SetAttribute("namespace", stNamespace); }

        public void SetFilesNamespace(string stNamespace) { _stFilesNamespace = stNamespace; }

        public IBuilderDeviceIdentification CreateDeviceIdentification(int nType, string stId, string stVersion)
        {
            XmlElement element = _doc.CreateElement("DeviceIdentification");
            Add(element, "Type", nType.ToString());
            Add(element, "Id", stId);
            Add(element, "Version", stVersion);
            return new BuilderNode(this, element);
        }

        public IBuilderStringRef AddStringRef(string stLanguage, string stIdentifier, string stValue)
        {
            XmlElement language = Language(_strings, stLanguage);
            XmlElement text = null;
            foreach (XmlElement existing in language.SelectNodes("String"))
            {
                if (existing.GetAttribute("identifier") == stIdentifier)
                    text = existing;
            }
            if (text == null)
            {
                text = Add(language, "String");
                text.SetAttribute("identifier", stIdentifier);
            }
            text.InnerText = stValue ?? string.Empty;
            return new BuilderStringRef(_stStringsNamespace + ":" + stIdentifier, stValue);
        }

        public IBuilderFileRef AddFileRef(string stLanguage, string stFileRef, string stIdentifier, string stFileName)
        {
            XmlElement file = Add(Language(_files, stLanguage), "File");
            file.SetAttribute("fileref", stFileRef);
            file.SetAttribute("identifier", stIdentifier);
            Add(file, "LocalFile", stFileName);
            return new BuilderStringRef(_stFilesNamespace + ":" + stIdentifier, stFileName);
        }

        internal XmlElement NameElement(XmlElement parent, string stElement, IBuilderStringRef stringRef)
        {
            BuilderStringRef reference = stringRef as BuilderStringRef;
            XmlElement element = Add(parent, stElement, reference != null ? reference.Value : string.Empty);
            if (reference != null)
                element.SetAttribute("name", reference.Name);
            return element;
        }

        public IBuilderDeviceInfo CreateDeviceInfo(IBuilderStringRef name, IBuilderStringRef description, IBuilderStringRef vendor, string stOrderNumber, IBuilderFileRef image, IBuilderFileRef icon)
        {
            XmlElement info = _doc.CreateElement("DeviceInfo");
            NameElement(info, "Name", name);
            NameElement(info, "Description", description);
            NameElement(info, "Vendor", vendor);
            Add(info, "OrderNumber", stOrderNumber);
            if (image != null)
                Add(info, "Image", ((BuilderStringRef)image).Value).SetAttribute("name", ((BuilderStringRef)image).Name);
            if (icon != null)
                Add(info, "Icon", ((BuilderStringRef)icon).Value).SetAttribute("name", ((BuilderStringRef)icon).Name);
            return new BuilderNode(this, info);
        }

        public void AddRangeType(string stName, string stBaseType, string stMin, string stMax, string stDefault)
        {
            XmlElement range = Add(_types, "RangeType");
            range.SetAttribute("name", stName);
            range.SetAttribute("basetype", stBaseType);
            Add(range, "Min", stMin);
            Add(range, "Max", stMax);
            Add(range, "Default", stDefault);
        }

        public IBuilderStructType AddStructType(string stName)
        {
            XmlElement type = Add(_types, "StructType");
            type.SetAttribute("name", stName);
            return new BuilderNode(this, type);
        }

        public IBuilderBitfieldType AddBitfieldType(string stName, string stBaseType)
        {
            XmlElement type = Add(_types, "BitfieldType");
            type.SetAttribute("name", stName);
            type.SetAttribute("basetype", stBaseType);
            return new BuilderNode(this, type);
        }

        public IBuilderEnumType AddEnumType(string stName, string stBaseType)
        {
            XmlElement type = Add(_types, "EnumType");
            type.SetAttribute("name", stName);
            type.SetAttribute("basetype", stBaseType);
            return new BuilderNode(this, type);
        }

        public void AddArrayType(string stName, string stBaseType, int nLower, int nUpper)
        {
            XmlElement type = Add(_types, "ArrayType");
            type.SetAttribute("name", stName);
            XmlElement dimension = Add(type, "FirstDimension");
            Add(dimension, "LowerBorder", nLower.ToString());
            Add(dimension, "UpperBorder", nUpper.ToString());
            type.SetAttribute("basetype", stBaseType);
        }

        public void AddArrayType(string stName, string stBaseType, int nLower, int nUpper, int nLower2, int nUpper2)
        {
            AddArrayType(stName, stBaseType, nLower, nUpper);
            XmlElement type = (XmlElement)_types.LastChild;
            XmlElement dimension = Add(type, "SecondDimension");
            Add(dimension, "LowerBorder", nLower2.ToString());
            Add(dimension, "UpperBorder", nUpper2.ToString());
        }

        public void AddArrayType(string stName, string stBaseType, int nLower, int nUpper, int nLower2, int nUpper2, int nLower3, int nUpper3)
        {
            AddArrayType(stName, stBaseType, nLower, nUpper, nLower2, nUpper2);
            XmlElement type = (XmlElement)_types.LastChild;
            XmlElement dimension = Add(type, "ThirdDimension");
            Add(dimension, "LowerBorder", nLower3.ToString());
            Add(dimension, "UpperBorder", nUpper3.ToString());
        }

        public IBuilderDeviceInfo CreateDeviceInfo(IBuilderStringRef name, IBuilderStringRef description, IBuilderStringRef vendor, string stOrderNumber, IBuilderFileRef image, IBuilderFileRef icon, IBuilderStringRef defaultInstanceName)
        {
            BuilderNode info = (BuilderNode)CreateDeviceInfo(name, description, vendor, stOrderNumber, image, icon);
            if (defaultInstanceName != null)
                NameElement(info.Element, "DefaultInstanceName", defaultInstanceName);
            return info;
        }

        public IBuilderDevice CreateDevice(IBuilderDeviceIdentification identification, IBuilderDeviceInfo info)
        {
            return CreateDevice2(false, identification, info);
        }

        public IBuilderModuleDevice AddModuleDevice(string stModuleId, IBuilderDeviceInfo info)
        {
            return (IBuilderModuleDevice)AddModuleDevice2(stModuleId, info);
        }

        public bool ContainsTypeName(string stName)
        {
            foreach (XmlElement type in _types.ChildNodes)
            {
                if (type.GetAttribute("name") == stName)
                    return true;
            }
            return false;
        }

        public IBuilderValueType CreateValueType(string stType)
        {
            return new BuilderNode(this, _doc.CreateElement("Default"));
        }

        public IBuilderDevice2 CreateDevice2(bool bHideInCatalogue, IBuilderDeviceIdentification identification, IBuilderDeviceInfo info)
        {
            _device = Add(_doc.DocumentElement, "Device");
            if (bHideInCatalogue)
                _device.SetAttribute("hideInCatalogue", "true");
            _device.AppendChild(((BuilderNode)identification).Element);
            _device.AppendChild(((BuilderNode)info).Element);
            return new BuilderNode(this, _device);
        }

        public IBuilderModuleDevice2 AddModuleDevice2(string stModuleId, IBuilderDeviceInfo info)
        {
            if (_modules == null)
                _modules = Add(_doc.DocumentElement, "Modules");
            XmlElement module = Add(_modules, "Module");
            Add(module, "ModuleId", stModuleId);
            module.AppendChild(((BuilderNode)info).Element);
            return new BuilderNode(this, module);
        }

        public void SetImportPluginVersion(Version version)
        {
            _importPluginVersion = version;
        }

        public void BuildDeviceDescription(Stream stream)
        {
            XmlElement version = _doc.DocumentElement["ImportPluginVersion"];
            if (_importPluginVersion != null && version == null)
                version = Add(_doc.DocumentElement, "ImportPluginVersion");
            if (version != null)
                version.InnerText = _importPluginVersion.ToString();
            _strings.SetAttribute("namespace", _stStringsNamespace);
            _files.SetAttribute("namespace", _stFilesNamespace);
            // The modules follow the device, as the repository reads them.
            if (_modules != null)
                _doc.DocumentElement.AppendChild(_modules);
            if (version != null)
                _doc.DocumentElement.AppendChild(version);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.CloseOutput = false;
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
                _doc.Save(writer);
        }
    }

    /// <summary>A reference to a string or file of the tables: its qualified name and its text.</summary>
    internal class BuilderStringRef : IBuilderStringRef, IBuilderFileRef
    {
        internal BuilderStringRef(string stName, string stValue)
        {
            Name = stName;
            Value = stValue;
        }

        internal string Name { get; private set; }

        internal string Value { get; private set; }
    }
}
