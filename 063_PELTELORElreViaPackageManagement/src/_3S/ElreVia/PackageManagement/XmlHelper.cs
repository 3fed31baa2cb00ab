/*
 * Static validation and parsing helpers for package XML that report problems as XmlSchemaException
 * with localized messages. Structural checks reject unexpected child elements, text or attributes,
 * and the single-element getters find a direct child by name and reject duplicates. Each typed
 * getter builds on them: it requires the found element to be a leaf without attributes, then
 * converts its text and turns a conversion failure into a schema error. Optional getters return a
 * caller-supplied default or null when the child is absent, required ones throw a missing-element
 * error, and the attribute getters follow the same pattern.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// <para>Provides auxiliary methods for reading XML files.</para>
    /// <para>This class cannot be inherited.</para>
    /// </summary>
    internal static class XmlHelper
    {

        /// <summary>
        /// Combines the child check with a ban on all attributes; child errors are raised first,
        /// and of the attributes only the first is named in the message. Called with no names, it
        /// describes a leaf: text only, no child elements, no attributes.
        /// </summary>
        internal static void CheckAllowedElementsNoAttributes(XmlElement element, params string[] names)
        {
            CheckAllowedElements(element, names);
            if (element.HasAttributes)
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.UnknownAttribute,
                    element.Attributes[0].Name, element.Name)
                );
            }
        }

        /// <summary>
        /// A null element throws ArgumentNullException; every other failure is an
        /// XmlSchemaException whose message names the offending child and the parent.
        /// </summary>
        internal static void CheckAllowedElements(XmlElement element, params string[] names)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // With names given the element is a container: any text child and any element child
            // not in the list is rejected, while comments, whitespace and CDATA nodes pass. Names
            // are compared exactly, including prefix and case.
            if (names.Length > 0)
            {
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Text)
                    {
                        throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.UnknownElement,
                            child.InnerText, element.Name));
                    }
                    if (child.NodeType == XmlNodeType.Element &&
                        Array.IndexOf(names, child.Name) < 0)
                    {
                        throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.UnknownElement,
                            child.Name, element.Name));
                    }
                }
            }
            else
            {
                // Without names the element is a leaf: text is allowed but any child element is
                // rejected, so <Key>A<b/></Key> fails on b.
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.UnknownElement,
                            child.Name, element.Name));
                    }
                }
            }
        }

        internal static void CheckAllowedAttributes(XmlElement element, params string[] names)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            foreach (XmlAttribute attribute in element.Attributes)
            {
                // Attributes are matched by local name, so a prefixed attribute passes when its
                // local part is listed; the error message still shows the full name.
                if (Array.IndexOf(names, attribute.LocalName) < 0)
                {
                    throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.UnknownAttribute,
                        attribute.Name, element.Name));
                }
            }
        }

        /// <summary>
        /// Only direct children are searched, matched by qualified name and case; a second match
        /// throws the duplicate error, and no match returns null.
        /// </summary>
        internal static XmlElement GetOptionalSingleElement(XmlElement element, string stName)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            XmlElement single = null;
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == stName)
                {
                    if (single == null)
                    {
                        single = (XmlElement)child;
                    }
                    else
                    {
                        throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.DuplicateElement,
                            element.Name, stName));
                    }
                }
            }
            return single;
        }

        /// <summary>
        /// Builds on the optional lookup, so a duplicate still raises the duplicate error and only
        /// absence raises the missing-element error.
        /// </summary>
        internal static XmlElement GetRequiredSingleElement(XmlElement element, string stName)
        {
            XmlElement single = GetOptionalSingleElement(element, stName);
            if (single == null)
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.MissingElement,
                    stName, element.Name));
            }
            return single;
        }

        /// <summary>
        /// Returns every direct child with that name in document order, as an empty array when
        /// there are none.
        /// </summary>
        internal static XmlElement[] GetOptionalMultipleElements(XmlElement element, string stName)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            List<XmlElement> multiple = new List<XmlElement>();
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == stName)
                {
                    multiple.Add((XmlElement)child);
                }
            }
            return multiple.ToArray();
        }

        internal static XmlElement[] GetRequiredMultipleElements(XmlElement element, string stName)
        {
            XmlElement[] multiple = GetOptionalMultipleElements(element, stName);
            // An empty result means the child is missing; any count above zero is accepted.
            if (multiple.Length == 0)
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.MissingElement,
                    stName, element.Name));
            }
            return multiple;
        }

        /// <summary>
        /// Any string the Guid constructor accepts is taken, such as 32 hex digits with or without
        /// hyphens and braces; a missing element returns defaultGuid, while a present but empty
        /// element throws the not-a-GUID error.
        /// </summary>
        internal static Guid GetOptionalGuidElement(XmlElement element, string stName, Guid defaultGuid)
        {
            XmlElement target = GetOptionalSingleElement(element, stName);
            if (target == null)
            {
                return defaultGuid;
            }
            CheckAllowedElementsNoAttributes(target);
            try
            {
                // The catch turns every exception from the conversion, of whatever type, into the
                // same not-a-GUID error.
                return new Guid(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAGuid,
                    stName));
            }
        }

        internal static Guid GetRequiredGuidElement(XmlElement element, string stName)
        {
            XmlElement target = GetRequiredSingleElement(element, stName);
            CheckAllowedElementsNoAttributes(target);
            try
            {
                return new Guid(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAGuid,
                    stName));
            }
        }

        internal static int GetOptionalIntElement(XmlElement element, string name, int defaultValue)
        {
            XmlElement target = GetOptionalSingleElement(element, name);
            if (target == null)
            {
                return defaultValue;
            }
            CheckAllowedElementsNoAttributes(target);
            try
            {
                // Parsing uses the current culture and rejects decimals, hex and values outside
                // Int32 such as 2147483648, all reported as the not-an-int error.
                return Int32.Parse(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAnInt,
                    name));
            }
        }

        /// <summary>
        /// Works like the overload above, but absence gives null instead of a default, so callers
        /// can tell a missing element from any explicit number.
        /// </summary>
        internal static int? GetOptionalIntElement(XmlElement element, string name)
        {
            XmlElement target = GetOptionalSingleElement(element, name);
            if (target == null)
            {
                return null;
            }
            CheckAllowedElementsNoAttributes(target);
            try
            {
                return Int32.Parse(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAnInt,
                    name));
            }
        }

        internal static int GetRequiredIntElement(XmlElement element, string name)
        {
            XmlElement target = GetRequiredSingleElement(element, name);
            CheckAllowedElementsNoAttributes(target);
            try
            {
                return Int32.Parse(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAnInt,
                    name));
            }
        }

        internal static Version GetOptionalVersionElement(XmlElement element, string stName, Version defaultVersion)
        {
            XmlElement target = GetOptionalSingleElement(element, stName);
            if (target == null)
            {
                return defaultVersion;
            }
            CheckAllowedElementsNoAttributes(target);
            try
            {
                return new Version(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAVersion,
                    stName));
            }
        }

        /// <summary>
        /// There is no default here: a missing element returns null, while an empty element returns
        /// an empty string.
        /// </summary>
        internal static string GetOptionalStringElement(XmlElement element, string stName)
        {
            XmlElement target = GetOptionalSingleElement(element, stName);
            if (target == null)
            {
                return null;
            }
            CheckAllowedElementsNoAttributes(target);
            return target.InnerText;
        }

        internal static Version GetRequiredVersionElement(XmlElement element, string stName)
        {
            XmlElement target = GetRequiredSingleElement(element, stName);
            CheckAllowedElementsNoAttributes(target);
            try
            {
                return new Version(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAVersion,
                    stName));
            }
        }

        internal static Shortcut GetRequiredShortcutElement(XmlElement element, string stName)
        {
            XmlElement target = GetRequiredSingleElement(element, stName);
            CheckAllowedElementsNoAttributes(target);
            try
            {
                // Enum.Parse is case-sensitive here and also accepts a numeric value or a
                // comma-separated list of member names.
                return (Shortcut)Enum.Parse(typeof(Shortcut), target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotAShortcut,
                    stName));

            }
        }

        internal static bool GetOptionalBoolElement(XmlElement element, string stName, bool bDefault)
        {
            XmlElement target = GetOptionalSingleElement(element, stName);
            if (target == null)
            {
                return bDefault;
            }
            CheckAllowedElementsNoAttributes(target);
            try
            {
                // Boolean.Parse accepts True or False in any letter case; other text such as 1 or
                // yes becomes the not-a-bool error.
                return Boolean.Parse(target.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotABool,
                    stName));
            }
        }

        internal static ILocalizedString GetRequiredLocalizedStringElement(XmlElement element, string stName, StringTable stringTable)
        {
            XmlElement child = GetRequiredSingleElement(element, stName);
            CheckAllowedElementsNoAttributes(child);
            return AbstractLocalizedString.Create(child.InnerText, stringTable);
        }

        /// <summary>
        /// A missing element doesn't yield null here: the default text goes through the same
        /// AbstractLocalizedString.Create call with the string table.
        /// </summary>
        internal static ILocalizedString GetOptionalLocalizedStringElement(XmlElement element, string stName, string stDefault, StringTable stringTable)
        {
            XmlElement child = GetOptionalSingleElement(element, stName);
            if (child != null)
            {
                CheckAllowedElementsNoAttributes(child);
                return AbstractLocalizedString.Create(child.InnerText, stringTable);
            }
            else
            {
                return AbstractLocalizedString.Create(stDefault, stringTable);
            }
        }

        internal static ILocalizedPath GetOptionalLocalizedPathElement(XmlElement element, string stName, ILocalizedPath defaultPath, Package package)
        {
            XmlElement child = GetOptionalSingleElement(element, stName);
            if (child != null)
            {
                CheckAllowedElementsNoAttributes(child);
                // Only a present element creates a new path from its text and the package; a
                // missing one returns the caller's defaultPath object itself.
                return AbstractLocalizedPath.Create(child.InnerText, package);
            }
            else
            {
                return defaultPath;
            }
        }

        internal static Icon GetOptionalIconElement(XmlElement element, string stName, Icon defaultIcon, string stBaseDir)
        {
            XmlElement child = GetOptionalSingleElement(element, stName);
            if (child == null)
            {
                return defaultIcon;
            }
            CheckAllowedElementsNoAttributes(child);
            // The path is relative to stBaseDir, but rooted text is used unchanged by
            // System.IO.Path.Combine. Failures from the Icon constructor are not turned into schema errors.
            string stIconFile = System.IO.Path.Combine(stBaseDir, child.InnerText);
            return new Icon(stIconFile);
        }

        internal static bool GetOptionalBooleanAttribute(XmlElement element, string stAttribute, bool bDefault)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (!element.HasAttribute(stAttribute))
            {
                return bDefault;
            }
            try
            {
                // The value is trimmed and lowercased before parsing, so " TRUE " gives true; an
                // absent attribute returns bDefault, while a present but empty one throws.
                return Boolean.Parse(element.GetAttribute(stAttribute).Trim().ToLowerInvariant());
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.AttributeNotABoolean,
                    stAttribute, element.Name));
            }
        }

        internal static string GetRequiredStringAttribute(XmlElement element, string stAttribute)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (!element.HasAttribute(stAttribute))
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.MissingAttribute,
                    stAttribute, element.Name));
            }
            // A present but empty attribute returns an empty string rather than an error.
            return element.GetAttribute(stAttribute);
        }

        internal static CultureInfo GetRequiredCultureInfoAttribute(XmlElement element, string stAttribute)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // A missing attribute throws the missing-attribute error before any culture parsing; a
            // tag the CultureInfo constructor rejects becomes the not-a-culture error.
            string stTag = GetRequiredStringAttribute(element, stAttribute);
            try
            {
                return new CultureInfo(stTag);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.AttributeIsNotACulture,
                    stAttribute, element.Name));
            }
        }

        internal static CultureInfo GetRequiredCultureInfoElement(XmlElement element, string stName)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // The child's text is used as the culture name, so a name CultureInfo rejects surfaces
            // as the not-a-culture schema error instead of the constructor's own exception.
            XmlElement child = GetRequiredSingleElement(element, stName);
            CheckAllowedElementsNoAttributes(child);
            try
            {
                return new CultureInfo(child.InnerText);
            }
            catch
            {
                throw new XmlSchemaException(string.Format(PELTELOR.ElreVia.PackageManagement.Properties.Resources.ElementIsNotACulture,
                    stName));
            }
        }

    }

}
