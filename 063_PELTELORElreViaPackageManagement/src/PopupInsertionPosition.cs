using System;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.PackageManagement.Properties;
using System.ComponentModel;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Describes the insertion position of a popup item within the menu hierarchy.
    /// </summary>
    [Serializable]
    class PopupInsertionPosition : IPopupInsertionPosition
    {
        /// <summary>
        /// Parsed from the text of the Where element. Which sibling elements are allowed depends on
        /// its value.
        /// </summary>
        private Where _where;
        /// <summary>
        /// Guid.Empty means there is no anchor command, so placement falls back to PopupName.
        /// </summary>
        private Guid _commandGuid;

        private ILocalizedString _lstPopupName;

        /// <summary>
        /// This constructor deserializes the popup insertion position with the help of the manifest.xml file.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="package"></param>
        internal PopupInsertionPosition(XmlElement element, Package package)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            // Where is read first because it decides which other children are permitted below. It
            // may hold only text: no child elements and no attributes.
            XmlElement where = XmlHelper.GetRequiredSingleElement(element, "Where");
            XmlHelper.CheckAllowedElementsNoAttributes(where, new string[0]);

            String sWhere = where.InnerText;
            // Matching is exact and case-sensitive, so "first" ends in the default branch.
            switch (sWhere)
            {
                case "First":
                    _where = Where.First;

                    // First and Last take no anchor, so a Command or PopupName next to them is an
                    // error.
                    XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "Where" });

                    break;

                case "Last":
                    _where = Where.Last;

                    XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "Where" });

                    break;

                case "Before":
                    _where = Where.Before;

                    // A non-empty Command wins. PopupName is then not required, but is still
                    // read as a fallback when present.
                    _commandGuid = XmlHelper.GetOptionalGuidElement(element, "Command", Guid.Empty);
                    if (_commandGuid == Guid.Empty || element["PopupName"] != null)
                    {
                        // Without a usable Command, the anchor popup name is mandatory.
                        _lstPopupName = XmlHelper.GetRequiredLocalizedStringElement(element, "PopupName", package.StringTable);
                    }

                    XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "Where", "Command", "PopupName" });

                    break;

                case "After":
                    _where = Where.After;

                    _commandGuid = XmlHelper.GetOptionalGuidElement(element, "Command", Guid.Empty);
                    if (_commandGuid == Guid.Empty || element["PopupName"] != null)
                    {
                        _lstPopupName = XmlHelper.GetRequiredLocalizedStringElement(element, "PopupName", package.StringTable);
                    }

                    XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "Where", "Command", "PopupName" });

                    break;

                default:
                    // The message names both the rejected value and the enclosing element.
                    throw new XmlSchemaException(String.Format(Resources.UnknownValue, sWhere, element.Name));
            }
        }

        /// <summary>
        /// This constructor creates an insertion position with the given parameters. It is used in the dialog.
        /// </summary>
        /// <param name="where"></param>
        /// <param name="commandGuid"></param>
        /// <param name="popupName"></param>
        internal PopupInsertionPosition(Where where, Guid commandGuid, ILocalizedString popupName)
        {
            // Nothing is validated here, unlike the XML constructor. For Before and After, the
            // caller must supply a guid or a popup name.
            _where = where;
            _commandGuid = commandGuid;
            _lstPopupName = popupName;
        }

        /// <summary>
        /// This constructor creates an empty InsertionPosition object ready to be filled with data. It is used as input in the dialog.
        /// </summary>
        internal PopupInsertionPosition()
        {

        }

        /// <summary>
        /// With the Where field of the InsertionPosition objects we give information about where we have to insert the popup item. The insertion is realized relatively to other menu items
        /// </summary>
        [LocalizedDescription("PropertyGridPopupInsertionPositionDescriptionAttributeWhere")]
        [LocalizedDisplayName("PropertyGridPopupInsertionPositionDisplayNameAttributeWhere")]
        public Where Where
        {
            // All properties are read-only, so a changed position needs a new instance.
            get
            {
                return _where;
            }
        }

        /// <summary>
        /// The guid of a command that determines the location of the menu item to be inserted if <see cref="Where">Where</see> is set to <see cref="PELTELOR.ElreVia.PackageManagement.Where.Before Where.Before"/> or <see cref="PELTELOR.ElreVia.PackageManagement.Where.After Where.After"/>.<BR/>
        /// If the CommandGuid is found the menu item becomes inserted exactly before or after this command item.
        /// </summary>
        [LocalizedDisplayName("PropertyGridPopupInsertionPositionDisplayNameAttributeCommand")]
        [LocalizedDescription("PropertyGridPopupInsertionPositionDescriptionAttributeCommand")]
        public Guid CommandGuid
        {
            get
            {
                return _commandGuid;
            }
        }

        /// <summary>
        /// The localized name of a menu item to be inserted relativly to in case that the command guid is not found.
        /// </summary>
        [TypeConverter(typeof(LocalizedStringConverter))]
        [Browsable(true)]
        public ILocalizedString PopupName   // only for when commandGuid not found 
        {
            get
            {
                return _lstPopupName;
            }
        }

    }
}
