/*
 * Reads and holds a profile selection from XML: two optional boolean attributes, Hide and
 * ActiveProfileOnly, both defaulting to false, and the trimmed text of each Profile child in
 * document order. The properties carry designer and serialization attributes for these three
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable()]
    internal class ProfileSelectionList : IProfileSelectionList
    {
        private Boolean _bHide;
        private Boolean _bActiveProfileOnly;
        private String[] _astProfileNames;

        public ProfileSelectionList(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // The other readers use CheckAllowedElementsNoAttributes; this element carries the
            // Hide and ActiveProfileOnly attributes, which are read next.
            XmlHelper.CheckAllowedElements(element, new String[] { "Profile" });

            _bHide = XmlHelper.GetOptionalBooleanAttribute(element, "Hide", false);
            _bActiveProfileOnly = XmlHelper.GetOptionalBooleanAttribute(element, "ActiveProfileOnly", false);

            //note that we support one or more profile elements
            List<String> profileLst = new List<string>();
            // Only element nodes are examined; text, comment and whitespace nodes are skipped.
            foreach (XmlNode childElement in element.ChildNodes)
            {
                if (childElement.NodeType == XmlNodeType.Element)
                {
                    switch (childElement.Name)
                    {
                        case "Profile":
                            // Whitespace around each name is trimmed, and duplicates are kept; for
                            // example, <Profile> A </Profile> gives "A".
                            profileLst.Add(childElement.InnerText.Trim());
                            break;
                        default:
                            // Any other element name raises XmlSchemaException, naming both the
                            // child and the parent.
                            throw new XmlSchemaException(String.Format(Properties.Resources.UnknownElement, childElement.Name, element.Name));
                    }
                }
            }
            // With zero Profile children the result is an empty array, not null; only the
            // parameterless constructor leaves Profiles null.
            _astProfileNames = new string[profileLst.Count];
            profileLst.CopyTo(_astProfileNames);
        }

        public ProfileSelectionList()
        {

        }

        [LocalizedDescription("PropertyGridProfileSelectionListDescriptionAttributeHide")]
        [SerializationInformation(SerializationType.Attribute)]
        [LocalizedDisplayName("PropertyGridProfileSelectionListDisplayNameAttributeHide")]
        public Boolean Hide
        {
            get
            {
                return _bHide;
            }
            set
            {
                _bHide = value;
            }
        }

        [SerializationInformation(SerializationType.Attribute)]
        [LocalizedDescription("PropertyGridProfileSelectionListDescriptionAttributeActiveProfileOnly")]
        [LocalizedDisplayName("PropertyGridProfileSelectionListDisplayNameAttributeActiveProfileOnly")]
        public Boolean ActiveProfileOnly
        {
            get
            {
                return _bActiveProfileOnly;
            }
            set
            {
                _bActiveProfileOnly = value;
            }
        }

        [TypeConverter(typeof(StringArrayConverter))]
        [LocalizedDisplayName("PropertyGridProfileSelectionListDisplayNameAttributeProfiles")]
        [LocalizedDescription("PropertyGridProfileSelectionListDescriptionAttributeProfiles")]
        [SerializeAs("Profile")]
        public String[] Profiles
        {
            get
            {
                return _astProfileNames;
            }
            // The array is stored by reference, so later changes to the caller's array show
            // through Profiles.
            set
            {
                _astProfileNames = value;
            }
        }
    }
}
