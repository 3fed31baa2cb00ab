/*
 * Writes a package's description to an indented UTF-8 XML file named package.manifest in the
 * package's base directory, walking the object graph by reflection. CreatePackageManifest sets two
 * static fields, then writes Strings, General, TargetDirectoryDefinitions and Components sections
 * in that order inside a Package root. WriteObject is the core: for each public instance property
 * not hidden by [Browsable(false)], it chooses an XML attribute, a text element, a nested element
 * or recursion according to the property's attributes and declared type. SerializeAs overrides tag
 * names, and Icon values are saved as .ico files under an Icons folder with their relative path
 * written instead. Because the icon counter and base directory are static and reset per manifest,
 * one manifest must finish before another starts for icon names and paths to match.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Read by WriteObject: a property carrying this attribute never reaches the type-based
    /// branches. With Attribute it becomes an XML attribute holding its ToString() text, and with
    /// Explicit WriteObject writes nothing for it.
    /// </summary>
    [System.Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializationInformation: Attribute
    {
        SerializationType _position;

        public SerializationInformation(SerializationType position)
        {
            _position = position;
        }

        public SerializationType Position
        {
            get { return _position; }
        }
    }

    /// <summary>
    /// Supplies the tag name that GetXMLTagString uses in place of the property name, or in place
    /// of the runtime type name for items of an array property.
    /// </summary>
    [System.Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializeAs : Attribute
    {
        string _stSerializationText;

        public SerializeAs(string stSerializationText)
        {
            _stSerializationText = stSerializationText;
        }

        public string SerializationText
        {
            get { return _stSerializationText; }
        }
    }

    static class Serializer
    {

        /// <summary>
        /// Set by CreatePackageManifest and read by WriteObject when it saves an icon, so it only
        /// holds a meaningful value during a manifest export.
        /// </summary>
        static string _stBaseDirectory;
        /// <summary>
        /// Pre-incremented for every icon, across all types, so numbering starts at 1 and is unique
        /// within one manifest; an icon on a type A followed by one on a type B gives A1.ico then
        /// B2.ico.
        /// </summary>
        static int _nIconCounter = 0;

        #region Export Package

        internal static void CreatePackageManifest(Package package)
        {
            // Restarting at zero makes a repeated export reuse the same icon names, and SaveIcon
            // replaces any files already there.
            _nIconCounter = 0;
            _stBaseDirectory = package.BaseDirectory;

            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(System.IO.Path.Combine(package.BaseDirectory, "package.manifest"), System.Text.Encoding.UTF8);
            // The finally block closes the writer and releases the file even if reflection or a
            // getter throws partway, in which case the manifest is left incomplete.
            try
            {
            writer.Formatting = Formatting.Indented;
            // The argument true writes standalone="yes" in the XML declaration.
            writer.WriteStartDocument(true);
            writer.WriteStartElement("Package");
            CreateTable(package.StringTable, package.FileTable, writer);
            CreateGeneral(package, writer);
            CreateTargetDirectoryDefitions(package.GetTargetDirectoryDefinitions(), writer);
            // The Components wrapper is written even when the package has no components, so it is
            // always present.
            writer.WriteStartElement("Components");
            CreateComponents(package.Components, writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
            }
            finally
            {
            writer.Close();
            }
        }

        /// <summary>
        /// Together with CreateComponent this recurses through ChildComponents to any depth; a null
        /// or empty array writes nothing.
        /// </summary>
        private static void CreateComponents(IComponent[] components, XmlTextWriter writer)
        {
            if (components != null && components.Length > 0)
            {
                for (int i = 0; i < components.Length; i++)
                {
                    CreateComponent(components[i], writer);
                }
            }
        }

        /// <summary>
        /// Every component passed here must be a Component instance, because the later sections
        /// cast to it and any other IComponent implementation would throw InvalidCastException.
        /// </summary>
        private static void CreateComponent(IComponent component, XmlTextWriter writer)
        {
            writer.WriteStartElement("Component");
            writer.WriteStartElement("General");
            WriteObject(writer, component);
            writer.WriteEndElement();
            if (component.Items != null && component.Items.Length > 0)
            {
                writer.WriteStartElement("Items");
                for (int i = 0; i < component.Items.Length; i++)
                {
                    IItem item = component.Items[i];
                    // The element name is the runtime type name with each "Item" removed, so an
                    // item of a class named FileItem is written as a File element.
                    writer.WriteStartElement(item.GetType().Name.Replace("Item", ""));
                    WriteObject(writer, item);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (component.Dependencies != null && component.Dependencies.Length > 0)
            {
                writer.WriteStartElement("Dependencies");
                for (int i = 0; i < component.Dependencies.Length; i++)
                {
                    IDependency dependency = component.Dependencies[i];
                    writer.WriteStartElement(dependency.GetType().Name.Replace("Dependency", ""));
                    WriteObject(writer, dependency);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            // Each required id is a string, which WriteElement writes as a ComponentId text
            // element.
            if (((Component)component).RequiredComponentIds != null && ((Component)component).RequiredComponentIds.Length > 0)
            {
                writer.WriteStartElement("RequiredComponents");
                for (int i = 0; i < ((Component)component).RequiredComponentIds.Length; i++)
                {
                    WriteElement(writer, "ComponentId", ((Component)component).RequiredComponentIds[i]);
                }
                writer.WriteEndElement();
            }
            #region PackageEditor
            if (((Component)component).ProfileSelectionList != null)
            {
                writer.WriteStartElement(typeof(ProfileSelectionList).Name);
                WriteObject(writer, ((Component)component).ProfileSelectionList);
                writer.WriteEndElement();
            }
            #endregion
            // Children are nested inside their parent's Component element, so the XML tree mirrors
            // the component tree.
            if (((Component)component).ChildComponents != null && ((Component)component).ChildComponents.Length > 0)
            {
                writer.WriteStartElement("ChildComponents");
                CreateComponents(((Component)component).ChildComponents, writer);
                writer.WriteEndElement();
            }
            // Unlike the other lists, a non-null but empty PostInstallActions array still produces
            // an empty PostInstallActions element.
            if (((Component)component).PostInstallActions != null)
            {
                writer.WriteStartElement("PostInstallActions");
                for (int i = 0; i < ((Component)component).PostInstallActions.Length; i++)
                {
                    IPostInstallAction pia = ((Component)component).PostInstallActions[i];
                    writer.WriteStartElement(pia.GetType().Name.Replace("PostInstallAction", ""));
                    WriteObject(writer, pia);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The wrapper element is written even for a null or empty array, and each definition's
        /// properties go into its own TargetDirectoryDefinition element.
        /// </summary>
        private static void CreateTargetDirectoryDefitions(ITargetDirectoryDefinition[] TargetDirectoryDefinitions, XmlTextWriter writer)
        {
            writer.WriteStartElement("TargetDirectoryDefinitions");
            if (TargetDirectoryDefinitions != null && TargetDirectoryDefinitions.Length > 0)
            {
                for (int i = 0; i < TargetDirectoryDefinitions.Length; i++)
                {
                    writer.WriteStartElement("TargetDirectoryDefinition");
                    WriteObject(writer, TargetDirectoryDefinitions[i]);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The SerializeAs text is used only when exactly one such attribute was found; otherwise
        /// the given fallback name is returned unchanged.
        /// </summary>
        private static string GetXMLTagString(object[] serializationText, string stElementString)
        {
            if (serializationText != null && serializationText.Length == 1)
            {
                return ((SerializeAs)serializationText[0]).SerializationText;
            }
            else
            {
                return stElementString;
            }
        }

        /// <summary>
        /// A string argument is written as the current element's text content; any other object has
        /// its public instance properties written as children or attributes of the element the
        /// caller has already opened.
        /// </summary>
        private static void WriteObject(XmlTextWriter writer, object obj)
        {
            if (obj != null && obj.GetType().Name == "String")
            {
                writer.WriteValue((string)obj);
                return;
            }

            PropertyInfo[] pis = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            pis = pis.Where(p => IsBrowsable(p)).ToArray();

            foreach (PropertyInfo pi in pis)
            {
                object[] sis = pi.GetCustomAttributes(typeof(SerializationInformation), true);
                object[] sas = pi.GetCustomAttributes(typeof(SerializeAs), true);
                // The value is read before the attribute checks, so a property's getter runs even
                // when nothing is written for it.
                object val = pi.GetValue(obj, null);
                if (sis != null && sis.Length == 1)
                {
                    if (((SerializationInformation)sis[0]).Position == SerializationType.Attribute)
                    {
                        WriteAttribute(writer, pi.Name, val.ToString());
                    }
                    else if (((SerializationInformation)sis[0]).Position == SerializationType.Explicit)
                    {
                    }
                }
                else
                {
                    // A null value produces no output at all, so absent elements on reading mean
                    // null.
                    if (val != null)
                    {
                        if (pi.PropertyType == typeof(Icon))
                        {
                            // The file name uses the owning object's runtime type name plus the
                            // shared counter, such as Shortcut3.ico for the third icon of an
                            // export on a type named Shortcut.
                            string stFilename = obj.GetType().Name + (++_nIconCounter).ToString() + ".ico";
                            SaveIcon(_stBaseDirectory, stFilename, (Icon)val);
                            // The manifest stores a forward-slash path relative to the base
                            // directory, not the icon data itself.
                            val = @"Icons/" + stFilename;
                            WriteElement(writer, GetXMLTagString(sas, pi.Name), val);
                        }

                        else if (pi.PropertyType.IsArray)  //Arrays
                        {
                            if (pi.PropertyType == typeof(Variable[]) && val != null)
                            {
                                foreach (Variable @var in (Variable[])val)
                                {
                                    WriteEnvironmentVariable(writer, @var);
                                }
                            }
                            else if (pi.ReflectedType.Name == typeof(ProcessInfo).Name)
                            {
                                if (val != null && ((Array)val).Length > 0)
                                {
                                    for (int i = 0; i < ((Array)val).Length; i++)
                                    {
                                        writer.WriteStartElement(GetXMLTagString(sas, pi.Name));
                                        // The cast to object[] relies on array covariance, so it
                                        // holds for arrays of reference types.
                                        WriteObject(writer, ((object[])val)[i]);
                                        writer.WriteEndElement();
                                    }
                                }
                            }
                            else
                            {
                                if (val != null && ((Array)val).Length > 0)
                                {
                                    // Cast<object> boxes each element, so this branch also handles
                                    // arrays of value types.
                                    object[] objs = ((Array)val).Cast<object>().ToArray();
                                    if (objs != null)
                                    {
                                        for (int i = 0; i < objs.Length; i++)
                                        {
                                            WriteClass(writer, GetXMLTagString(sas, objs[i].GetType().Name), objs[i]);
                                        }
                                    }
                                }
                            }
                        }
                        else if (pi.PropertyType.IsClass) // Classes
                        {
                            // These class types are written as one text element from ToString();
                            // every other class property becomes a nested element filled by a
                            // recursive WriteObject.
                            if (pi.PropertyType == typeof(System.String) || pi.PropertyType == typeof(System.Version) || pi.PropertyType == typeof(CultureInfo) || pi.PropertyType == typeof(System.Object))
                            {
                                WriteElement(writer, GetXMLTagString(sas, pi.Name), val);
                            }
                            else
                            {
                                WriteClass(writer, GetXMLTagString(sas, pi.Name), val);
                            }

                        }
                        else if (pi.PropertyType.IsInterface) // Interfaces
                        {
                            // Localized strings and paths are written as text; the listed
                            // structured interfaces become nested elements; other interface types
                            // write nothing.
                            if (pi.PropertyType == typeof(ILocalizedString) || pi.PropertyType == typeof(ILocalizedPath) || pi.PropertyType == typeof(IPath))
                            {
                                WriteElement(writer, GetXMLTagString(sas, pi.Name), val);
                            }
                            else if (pi.PropertyType == typeof(IOverwrite) || pi.PropertyType == typeof(ICommandInsertionPosition) || pi.PropertyType == typeof(IPopup) || pi.PropertyType == typeof(IInsertionPath) || pi.PropertyType == typeof(IPopupInsertionPosition) || pi.PropertyType == typeof(IProcessInfo) || pi.PropertyType == typeof(IProcessExit) || pi.PropertyType == typeof(IStoreInfo))
                            {
                                WriteClass(writer, GetXMLTagString(sas, pi.Name), val);
                            }
                            else if (pi.PropertyType == typeof(IExternalCode))
                            {
                                // IExternalCode is flattened: its properties are written straight
                                // into the current element without a wrapper element.
                                WriteObject(writer, val);
                            }
                        }
                        else if (pi.PropertyType.IsValueType || pi.PropertyType.IsSerializable) // Values and Serializations
                        {
                            if (pi.PropertyType == typeof(System.Guid))
                            {
                                // An empty Guid is omitted, so an unset identifier leaves no
                                // element in the manifest.
                                if ((System.Guid)val != System.Guid.Empty)
                                {
                                    WriteElement(writer, GetXMLTagString(sas, pi.Name), val);
                                }
                            }
                            else
                            {
                                WriteElement(writer, GetXMLTagString(sas, pi.Name), val);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Produces an element of the form &lt;EnvironmentVariable Name="..." Value="..."/&gt;,
        /// keeping both parts as attributes instead of child elements.
        /// </summary>
        private static void WriteEnvironmentVariable(XmlTextWriter writer, PELTELOR.ElreVia.PackageManagement.Variable @var)
        {
            writer.WriteStartElement("EnvironmentVariable");
            WriteAttribute(writer, "Name", @var.VariableName);
            WriteAttribute(writer, "Value", @var.Value);
            writer.WriteEndElement();
        }

        private static void WriteAttribute(XmlTextWriter writer, string stAttributeName, string value)
        {
            writer.WriteAttributeString(stAttributeName, value);
        }

        private static void WriteElement(XmlTextWriter writer, string stElementName, object obj)
        {
            // A string containing '<', '>' or '/' that is well-formed markup is written with
            // WriteRaw, so its text goes into the manifest unescaped, exactly as given. All other
            // values go through
            // WriteElementString, which escapes them. The raw branch also keeps "Guid" in the
            // element name.
            if (obj != null && obj.GetType().Name == "String" && ContainsEscapeCharacters(obj.ToString()) && IsWellFormedFragment(obj.ToString()))
            {
                writer.WriteStartElement(stElementName);
                writer.WriteRaw(obj.ToString());
                writer.WriteEndElement();
                return;
            }
            // Every "Guid" substring is removed from the tag, so a property named ParentGuid is
            // written as a Parent element.
            writer.WriteElementString(stElementName.Replace("Guid", ""), obj.ToString());
        }

        /// <summary>
        /// Reads the whole string as an XML fragment; any XmlException means it is not well-formed,
        /// so "&lt;b&gt;x&lt;/b&gt;" returns true while "a&lt;b" returns false and is escaped by
        /// WriteElement.
        /// </summary>
        private static bool IsWellFormedFragment(string st)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(st), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                {
                    while (reader.Read()) { }
                }
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only a cheap pre-check before the full parse: a value such as "Data/Sub" passes it and
        /// then the fragment check, and is written raw as the same text escaping would give.
        /// </summary>
        private static bool ContainsEscapeCharacters(string st)
        {
            if(st.Contains('<'))
                return true;
            if(st.Contains('>'))
                return true;
            if(st.Contains('/'))
                return true;
            return false;
        }

        /// <summary>
        /// Opens the tag, lets WriteObject fill it from the object's properties, and closes it, so
        /// nesting depth follows the object graph.
        /// </summary>
        private static void WriteClass(XmlTextWriter writer, string stTag, object obj)
        {
            writer.WriteStartElement(stTag);
            WriteObject(writer, obj);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The package's own public browsable properties become the children of the General
        /// element.
        /// </summary>
        private static void CreateGeneral(Package package, XmlTextWriter writer)
        {
            writer.WriteStartElement("General");
            WriteObject(writer, package);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Creates the Icons folder on first use and removes any existing file of the same name,
        /// since FileMode.CreateNew throws when the file is already there.
        /// </summary>
        private static void SaveIcon(string directory, string filename, Icon ico)
        {

            if (!Directory.Exists(System.IO.Path.Combine(directory, "Icons")))
            {
                Directory.CreateDirectory(System.IO.Path.Combine(directory, "Icons"));
            }

            String stIconLocation = System.IO.Path.Combine(directory, "Icons\\" + filename);
            if (File.Exists(stIconLocation))
            {
                File.Delete(stIconLocation);
            }

            using (System.IO.FileStream sw = new FileStream(stIconLocation, FileMode.CreateNew))
            {
                ico.Save(sw);
            }
        }

        #endregion

        #region Import Package

        /// <summary>
        /// Returns false when any BrowsableAttribute on the property, inherited ones included, is
        /// set to false; a property with no such attribute counts as browsable.
        /// </summary>
        internal static bool IsBrowsable(PropertyInfo p)
        {
            bool btoReturn = true;

            foreach (var at in p.GetCustomAttributes(true))
            {
                if (at is System.ComponentModel.BrowsableAttribute)
                {
                    BrowsableAttribute ba = (BrowsableAttribute)at;
                    if (ba.Browsable == false)
                    {
                        btoReturn = false;
                    }
                }
            }
            return btoReturn;
        }

        #endregion

        #region StringTable

        /// <summary>
        /// Both tables go into a single Strings element, string table first and file table second.
        /// </summary>
        private static void CreateTable(ITable stringTable, ITable fileTable, XmlTextWriter writer)
        {
            writer.WriteStartElement("Strings");
            WriteTable(stringTable, writer);
            WriteTable(fileTable, writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// For each id writes a String element with an Id attribute, an optional Neutral child and
        /// one Localized child per culture; a null id list writes nothing.
        /// </summary>
        private static void WriteTable(ITable table, XmlTextWriter writer)
        {
            string[] stIdList = table.GetIdList();
            if (stIdList != null)
            {
                string st = null;
                foreach (string id in stIdList)
                {
                    writer.WriteStartElement("String");
                    writer.WriteAttributeString("Id", id);
                    //neutral
                    st = table.GetNeutralString(id);
                    // An empty or null neutral text leaves out the Neutral element rather than
                    // writing an empty one.
                    if (!string.IsNullOrEmpty(st))
                    {
                        writer.WriteElementString("Neutral", st);
                    }
                    //localized
                    CultureInfo[] cis = table.GetDefinedLanguages();
                    if (cis != null)
                    {
                        for (int i = 0; i < cis.Length; i++)
                        {
                            st = table.GetLocalizedString(id, cis[i]);
                            // Empty translations are skipped, and NeutralCulture entries are
                            // skipped because the neutral text was already written as Neutral.
                            if (!string.IsNullOrEmpty(st) && !(cis[i] is NeutralCulture))
                            {
                                writer.WriteStartElement("Localized");
                                writer.WriteAttributeString("Culture", cis[i].Name);
                                writer.WriteValue(st);
                                writer.WriteEndElement();
                            }
                        }
                    }
                    writer.WriteEndElement();
                }
            }
        }

        #endregion

    }
}
