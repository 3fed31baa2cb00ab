using System;
using System.Xml;
using System.ComponentModel;
using System.Drawing.Design;


namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// A popup is the name of a popup menu item together with the information of where in the popup hierarchy it will be inserted.
    /// </summary>
    [Serializable]
    [Browsable(true)]
    [TypeConverter(typeof(PopupConverter))]
    [Editor(typeof(PopupEditor), typeof(UITypeEditor))]
    class Popup : IPopup
    {
        /// <summary>
        /// Both fields stay null when the parameterless constructor is used. Building a menu path
        /// reads the Name of every popup, and reads InsertionPosition for each popup it creates, so
        /// both must be set first.
        /// </summary>
        private ILocalizedString    _lstName;
        private IPopupInsertionPosition    _insertionPosition;

        /// <summary>
        /// This constructor deserializes the popup with the help of the manifest.xml file.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="package"></param>
        public Popup(XmlElement element, Package package)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }
            // Unknown children or any attribute fail here, before Name is resolved against the
            // string table.
            XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "Name", "InsertionPosition" });

            _lstName = XmlHelper.GetRequiredLocalizedStringElement(element, "Name", package.StringTable);

            XmlElement insertionPosition = XmlHelper.GetRequiredSingleElement(element, "InsertionPosition");
            // This is the popup's own place among its siblings. It is not where the command goes
            // inside the last popup.
            _insertionPosition = new PopupInsertionPosition(insertionPosition, package);
        }

        /// <summary>
        /// This constructor creates a popup with the given parameters. It is used in the dialog.
        /// </summary>
        /// <remarks>
        /// The name contains a "::" separated path by the popup name itself and its ancestors.<BR/>
        /// This is an example for such a title: "File::Export::Archive"
        /// </remarks>
        /// <param name="name"></param>
        /// <param name="insertPosition"></param>
        public Popup(ILocalizedString name, IPopupInsertionPosition insertPosition)
        {
            // Unlike the XML constructor, this one checks neither argument for null.
            _lstName = name;
            _insertionPosition = insertPosition;
        }

        /// <summary>
        /// This constructor creates an empty InsertionPosition object ready to be filled with data. It is used as input for the dialog.
        /// </summary>


        public Popup()
        {

        }

        /// <summary>
        /// The localized name of the popup item
        /// </summary>
        [TypeConverter(typeof(LocalizedStringConverter))]
        [Browsable(true), LocalizedDescription("PropertyGridPopupDescriptionAttributeName"), Mandatory(MandatoryCheckType.String)]
        [LocalizedDisplayName("PropertyGridPopupDisplayNameAttributeName")]
        public ILocalizedString Name
        {
            get
            {
                return _lstName;
            }
            set
            {
                _lstName = value;
            }
        }

        /// <summary>
        /// The insertion position of the popup menu item
        /// </summary>
        /// <remarks>WARNING! Do not confuse this with the insertion position of an item's insertion path. These two are different things.</remarks>
        [TypeConverter(typeof(PopupInsertionPositionConverter))]
        [Browsable(true), LocalizedDescription("PropertyGridPopupDescriptionAttributeInsertionPosition"), Mandatory(MandatoryCheckType.Null)]
        [LocalizedDisplayName("PropertyGridPopupDisplayNameAttributeInsertionPosition")]
        public IPopupInsertionPosition InsertionPosition
        {
            get
            {
                return _insertionPosition;
            }
            set
            {
                _insertionPosition = value;
            }
        }
        public override string ToString()
        {
            // This text labels the entry in the array editor list. An unnamed or untranslated
            // popup shows as an empty entry rather than null.
            if (Name == null)
            {
                return String.Empty;
            }
            if (Name.LocalizedString == null)
            {
                return String.Empty;
            }
            return Name.LocalizedString;
        }
    }
}
