/*
 * Declares the classes that XmlSerializer maps onto a cached description. Public fields become
 * child elements named after the field, and XmlAttribute fields become attributes. XmlText fields
 * become the element's text, arrays marked XmlElement become repeated elements without a wrapper,
 * and arrays marked XmlArrayItem sit inside a wrapper element named after the field. The nesting
 * runs from the per-language file tables to the device with its identification, info, connectors,
 * logical devices and functional items, and on to modules and plugin version entries.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceRepository.DeviceCacheClass
{
#pragma warning disable 1591
  // The device cache entry of one description, written by XmlSerializer in the element layout of a
  // device description, so that DeviceDescriptionFile reads it back like the description itself.

  public class DeviceCacheDescriptionDevicesFiles {
    [XmlElementAttribute("Language")]
    public DeviceCacheDescriptionDevicesFilesLanguage[] Language;

    /// <summary>
    /// The @ only escapes a C# keyword, so the attribute is written as namespace; the same holds
    /// for interface and explicit below.
    /// </summary>
    [XmlAttributeAttribute()]
    public string @namespace;
  }

  public class DeviceCacheDescriptionDevicesFilesLanguage {
    [XmlElementAttribute("File")]
    public FileType[] File;

    [XmlAttributeAttribute()]
    public string lang;
  }

  /// <summary>A file of the file table; Item is the name of the local file.</summary>
  public class FileType {
    /// <summary>
    /// The file name is the text of a &lt;LocalFile&gt; child element, not an attribute.
    /// </summary>
    [XmlElementAttribute("LocalFile")]
    public string Item;

    [XmlAttributeAttribute()]
    public string fileref;

    [XmlAttributeAttribute()]
    public string identifier;
  }

  /// <summary>A string reference "namespace:identifier" with the description's own text.</summary>
  public class StringRefType {
    [XmlAttributeAttribute()]
    public string name;

    [XmlTextAttribute()]
    public string Value;
  }

  /// <summary>A file reference "namespace:identifier", or the name of a file beside the description.</summary>
  public class FileRefType {
    [XmlAttributeAttribute()]
    public string name;

    [XmlTextAttribute()]
    public string Value;
  }

  /// <summary>
  /// Inherits the name attribute and text of FileRefType and adds a key attribute, as in &lt;File
  /// name=".." key=".."&gt;text&lt;/File&gt;.
  /// </summary>
  public class AdditionalFileType : FileRefType {
    [XmlAttributeAttribute()]
    public string key;
  }

  public class DriverInfoType {
    [XmlAttributeAttribute()]
    public bool needsBusCycle;
  }

  public class ConnectorTypeAdditionalInterface {
    [XmlAttributeAttribute()]
    public string @interface;
  }

  public class DeviceCacheDescriptionDevicesDeviceConnector {
    /// <summary>
    /// Written as &lt;InterfaceName name=".."&gt;text&lt;/InterfaceName&gt;, the layout Connector
    /// reads back by passing the name attribute and trimmed text to StringRef.Parse.
    /// </summary>
    public StringRefType InterfaceName;

    [XmlElementAttribute("AdditionalInterface")]
    public ConnectorTypeAdditionalInterface[] AdditionalInterface;

    public DriverInfoType DriverInfo;

    [XmlAttributeAttribute()]
    public int moduleType;

    [XmlAttributeAttribute()]
    public string @interface;

    /// <summary>
    /// The enum itself is not serialized; roleName carries it as the lowercase role attribute.
    /// </summary>
    [XmlIgnoreAttribute()]
    public ConnectorRole role;

    /// <summary>The role as written in a description ("parent", "child").</summary>
    [XmlAttributeAttribute("role")]
    public string roleName {
      get { return role == ConnectorRole.Parent ? "parent" : "child"; }
      // Any value other than "parent" in any case, null included, becomes Child, whereas Connector
      // rejects an unknown role.
      set { role = string.Equals(value, "parent", StringComparison.OrdinalIgnoreCase) ? ConnectorRole.Parent : ConnectorRole.Child; }
    }

    /// <summary>
    /// Value-type attributes are always written, for example explicit="false" and hostpath="-1";
    /// the "true" form is one that Connector's ParseBool accepts.
    /// </summary>
    [XmlAttributeAttribute()]
    public bool @explicit;

    [XmlAttributeAttribute()]
    public int connectorId;

    [XmlAttributeAttribute()]
    public int hostpath;
  }

  public class DeviceCacheDescriptionDevicesDeviceDeviceIdentification {
    /// <summary>
    /// With no attributes, Type, Id and Version become child elements, as in
    /// &lt;Type&gt;..&lt;/Type&gt;&lt;Id&gt;..&lt;/Id&gt;&lt;Version&gt;..&lt;/Version&gt;.
    /// </summary>
    public int Type;
    public string Id;
    public string Version;
  }

  public class DeviceCacheDescriptionDevicesDeviceDependentDeviceDeviceIdentification {
    public int Type;
    public string Id;
    public string Version;
  }

  public class DeviceCacheDescriptionDevicesDeviceDependentDevice {
    [XmlElementAttribute("DeviceIdentification")]
    public DeviceCacheDescriptionDevicesDeviceDependentDeviceDeviceIdentification[] DeviceIdentification;

    [XmlAttributeAttribute()]
    public bool AutoInsertDependentDevices;
  }

  public class DeviceCacheDescriptionDevicesDeviceDeviceInfo {
    public StringRefType Name;
    public StringRefType Description;
    public StringRefType Vendor;
    public string OrderNumber;
    public FileRefType Image;
    public FileRefType Icon;
    public StringRefType DefaultInstanceName;

    /// <summary>
    /// Categories and families repeat directly inside DeviceInfo, whereas AdditionalFiles sits in
    /// an &lt;AdditionalFiles&gt; wrapper holding &lt;File&gt; items.
    /// </summary>
    [XmlElementAttribute("Category")]
    public int[] Category;

    [XmlElementAttribute("Family")]
    public string[] Family;

    [XmlArrayItemAttribute("File", IsNullable=false)]
    public AdditionalFileType[] AdditionalFiles;
  }

  public class DeviceCacheDescriptionDevicesDeviceAttribute {
    [XmlAttributeAttribute()]
    public string name;

    [XmlTextAttribute()]
    public string Value;
  }

  /// <summary>The identification of a matching device, as attributes.</summary>
  public class DeviceRefTypeDeviceIdentification {
    [XmlAttributeAttribute()]
    public int deviceType;

    [XmlAttributeAttribute()]
    public string deviceId;

    [XmlAttributeAttribute()]
    public string version;
  }

  /// <summary>
  /// On reading, the element name sets the runtime type of Item: &lt;ModuleId&gt; gives a string,
  /// and &lt;DeviceIdentification&gt; gives the attribute-based identification class.
  /// </summary>
  public class DeviceCacheDescriptionDevicesDeviceLogicalDeviceMatchingLogicalDevice {
    /// <summary>The module id (string) of a module, else a DeviceRefTypeDeviceIdentification.</summary>
    [XmlElementAttribute("ModuleId", typeof(string))]
    [XmlElementAttribute("DeviceIdentification", typeof(DeviceRefTypeDeviceIdentification))]
    public object Item;
  }

  public class DeviceCacheDescriptionDevicesDeviceLogicalDevice {
    [XmlElementAttribute("MatchingLogicalDevice")]
    public DeviceCacheDescriptionDevicesDeviceLogicalDeviceMatchingLogicalDevice[] MatchingLogicalDevice;
  }

  public class DeviceCacheDescriptionDevicesDevice {
    public DeviceCacheDescriptionDevicesDeviceDeviceIdentification DeviceIdentification;

    public DeviceCacheDescriptionDevicesDeviceDeviceInfo DeviceInfo;

    [XmlElementAttribute("Connector")]
    public DeviceCacheDescriptionDevicesDeviceConnector[] Connector;

    [XmlElementAttribute("LogicalDevice")]
    public DeviceCacheDescriptionDevicesDeviceLogicalDevice[] LogicalDevice;

    /// <summary>
    /// Items sit inside a &lt;Functional&gt; wrapper, each element named by its runtime type; only
    /// these two item types are mapped.
    /// </summary>
    [XmlArrayItemAttribute("ChildObject", typeof(ChildObjectType), IsNullable=false)]
    [XmlArrayItemAttribute("Attribute", typeof(DeviceCacheDescriptionDevicesDeviceAttribute), IsNullable=false)]
    public object[] Functional;

    [XmlArrayItemAttribute("Version", IsNullable=false)]
    public string[] CompatibleVersions;

    public DeviceCacheDescriptionDevicesDeviceDependentDevice DependentDevice;

    [XmlAttributeAttribute()]
    public bool hideInCatalogue;
  }

  public class DeviceCacheDescriptionDevicesModule {
    public string ModuleId;

    public DeviceCacheDescriptionDevicesDeviceDeviceInfo DeviceInfo;

    [XmlElementAttribute("Connector")]
    public DeviceCacheDescriptionDevicesDeviceConnector[] Connector;

    [XmlAttributeAttribute()]
    public bool hideInCatalogue;
  }

  /// <summary>
  /// DeviceDescriptionFile parses the text as a Version and DevDescInvalid with XmlConvert, so the
  /// serializer's "true"/"false" output reads back.
  /// </summary>
  public class DeviceCacheDescriptionDevicesImportPluginVersion {
    [XmlAttributeAttribute()]
    public bool DevDescInvalid;

    [XmlTextAttribute()]
    public string Value;
  }

  /// <summary>
  /// Empty text is allowed here; DeviceDescriptionFile then sets only the flags and leaves the
  /// version unset.
  /// </summary>
  public class DeviceCacheDescriptionDevicesExternalConverterPluginVersion {
    [XmlAttributeAttribute()]
    public bool DevDescInvalid;

    [XmlTextAttribute()]
    public string Value;
  }
#pragma warning restore 1591
}
