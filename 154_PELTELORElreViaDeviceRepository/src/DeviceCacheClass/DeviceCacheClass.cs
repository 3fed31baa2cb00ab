using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass
{

#pragma warning disable 1591
  /// <remarks/>
  [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType=true)]
  [XmlRootAttribute(Namespace="", IsNullable=false)]
  public class DeviceCacheDescription {
    
    private DeviceCacheDescriptionDevices[] devicesField;
    
    /// <remarks/>
    [XmlElementAttribute("Devices")]
    public DeviceCacheDescriptionDevices[] Devices {
      get {
        return this.devicesField;
      }
      set {
        this.devicesField = value;
      }
    }
  }
  
  /// <remarks/>
  [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType=true)]
  public class DeviceCacheDescriptionDevices {
    
    private DeviceCacheDescriptionDevicesStrings[] stringsField;
    
    private DeviceCacheDescriptionDevicesFiles filesField;
    
    private DeviceCacheDescriptionDevicesDevice deviceField;
    
    private DeviceCacheDescriptionDevicesModule[] modulesField;

    private DeviceCacheDescriptionDevicesImportPluginVersion importPluginVersionField;

    private DeviceCacheDescriptionDevicesExternalConverterPluginVersion 
      externalConverterPluginVersionField;
    /// <remarks/>
    [XmlElementAttribute("Strings")]
    public DeviceCacheDescriptionDevicesStrings[] Strings {
      get {
        return this.stringsField;
      }
      set {
        this.stringsField = value;
      }
    }

    /// <remarks/>
    public DeviceCacheDescriptionDevicesFiles Files {
      get {
        return this.filesField;
      }
      set {
        this.filesField = value;
      }
    }
    
    /// <remarks/>
    public DeviceCacheDescriptionDevicesDevice Device {
      get {
        return this.deviceField;
      }
      set {
        this.deviceField = value;
      }
    }
    
    /// <remarks/>
    [XmlArrayItemAttribute("Module", IsNullable=false)]
    public DeviceCacheDescriptionDevicesModule[] Modules {
      get {
        return this.modulesField;
      }
      set {
        this.modulesField = value;
      }
    }

    /// <remarks/>
    public DeviceCacheDescriptionDevicesImportPluginVersion ImportPluginVersion {
      get {
        return this.importPluginVersionField;
      }
      set {
        this.importPluginVersionField = value;
      }
    }
    
    /// <remarks/>
    public DeviceCacheDescriptionDevicesExternalConverterPluginVersion ExternalConverterPluginVersion {
      get {
        return this.externalConverterPluginVersionField;
      }
      set {
        this.externalConverterPluginVersionField = value;
      }
    }
  }
  
  /// <remarks/>
  [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType=true)]
  public class DeviceCacheDescriptionDevicesStrings {
    
    private DeviceCacheDescriptionDevicesStringsLanguage[] languageField;
    
    private string namespaceField;
    
    /// <remarks/>
    [XmlElementAttribute("Language")]
    public DeviceCacheDescriptionDevicesStringsLanguage[] Language {
      get {
        return this.languageField;
      }
      set {
        this.languageField = value;
      }
    }
    
    /// <remarks/>
    [XmlAttributeAttribute(DataType="NCName")]
    public string @namespace {
      get {
        return this.namespaceField;
      }
      set {
        this.namespaceField = value;
      }
    }
  }
  
  /// <remarks/>
  [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType=true)]
  public class DeviceCacheDescriptionDevicesStringsLanguage {
    
    private DeviceCacheDescriptionDevicesStringsLanguageString[] stringField;
    
    private string langField;
    
    /// <remarks/>
    [XmlElementAttribute("String")]
    public DeviceCacheDescriptionDevicesStringsLanguageString[] String {
      get {
        return this.stringField;
      }
      set {
        this.stringField = value;
      }
    }
    
    /// <remarks/>
    [XmlAttributeAttribute(DataType="language")]
    public string lang {
      get {
        return this.langField;
      }
      set {
        this.langField = value;
      }
    }
  }
  
  /// <remarks/>
  [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType=true)]
  public class DeviceCacheDescriptionDevicesStringsLanguageString {
    
    private string identifierField;
    
    private string valueField;
    
    /// <remarks/>
    [XmlAttributeAttribute(DataType="NCName")]
    public string identifier {
      get {
        return this.identifierField;
      }
      set {
        this.identifierField = value;
      }
    }

    /// <remarks/>
    [XmlTextAttribute()]
    public string Value {
      get {
        return this.valueField;
      }
      set {
        this.valueField = value;
      }
    }
  }

  /// <summary>
  /// Class INCLUDING XmlAttribute defaults.
  /// The generated code does not offer attributes with default values,
  /// so they are set in the constructor.
  /// </summary>
  [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  public class ChildObjectType
  {
    public ChildObjectType()
    {
      requiredField = false;
    }

    private string objectGuidField;

    /// <remarks/>
    public string ObjectGuid
    {
      get
      {
        return ((string)(this.objectGuidField));
      }
      set
      {
        this.objectGuidField = value;
      }
    }

    private string objectNameField;

    /// <remarks/>
    public string ObjectName
    {
      get
      {
        return ((string)(this.objectNameField));
      }
      set
      {
        this.objectNameField = value;
      }
    }

    private ChildObjectType[] childObjectField;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("ChildObject")]
    public ChildObjectType[] ChildObject
    {
      get
      {
        return ((ChildObjectType[])(this.childObjectField));
      }
      set
      {
        this.childObjectField = value;
      }
    }

    private bool requiredField;

    /// <remarks/>
    [System.ComponentModel.DefaultValueAttribute(false)]
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool required
    {
      get
      {
        return this.requiredField;
      }
      set
      {
        this.requiredField = value;
      }
    }
  }
#pragma warning restore 1591
}
