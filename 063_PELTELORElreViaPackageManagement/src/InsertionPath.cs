using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;


namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// A specialized insertion path. It consist of several popups, whereby each popup describes its insertion position itself.
    /// </summary>
    [Serializable]
    class InsertionPath : AbstractCustomTypeDescriptor, IInsertionPath
    {
        /// <summary>
        /// Ordered from the top-level popup down. Index 0 is looked up directly in the menu
        /// configuration, and each later entry is looked up inside the previous one.
        /// </summary>
        private IPopup[] _popups;
        
        /// <summary>
        /// This constructor deserializes the insertion path with the help of the manifest.xml file.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="package"></param>
        public InsertionPath(XmlElement element, Package package)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            
            // Rejects any child other than Popup, and any attribute, before anything is parsed.
            XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "Popup" });

            XmlElement[] popups = XmlHelper.GetRequiredMultipleElements(element, "Popup");

            // Document order of the Popup elements becomes the path order. A null package is
            // passed on to the Popup constructor, which throws for it.
            _popups = Array.ConvertAll<XmlElement, IPopup>(popups, (XmlElement popupElement) =>
                {
                    return new Popup(popupElement, package);
                });

        }

        /// <summary>
        /// This constructor creates an empty InsertionPath object ready to be filled with data. It is used as input in the dialog.
        /// </summary>
        public InsertionPath()
        {
            // Starts with one blank popup so the dialog shows a single entry to fill in.
            Popup popup = new Popup();

            List<IPopup> popupList = new List<IPopup>();
            popupList.Add(popup);

            _popups = popupList.ToArray();
        }

        /// <summary>
        /// A <see cref="IPopup IPopup array"/> that determines where the item will be inserted
        /// </summary>
        [LocalizedDisplayName("PropertyGridInsertionPathDisplayNameAttributePopups")]
        [Browsable(true), Mandatory(MandatoryCheckType.Enumeration), LocalizedDescription("PropertyGridInsertionPathDescriptionAttributePopups")]
        [RefreshProperties(RefreshProperties.All)]
        public IPopup[] Popups
        {
            get
            {
                return _popups;
            }
            set
            {
                _popups = value;
            }
        }

        /// <summary>
        /// Here the property grids are mapped to the model classes in order to avoid cast exceptions.
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns></returns>
        protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
        {
            //get default collection
            PropertyDescriptorCollection originalCollection = TypeDescriptor.GetProperties(this, attributes, true);
            //enlargen it with custom properties
            PropertyDescriptorCollection newCollection = new PropertyDescriptorCollection(new PropertyDescriptor[] { });
            foreach (PropertyDescriptor p in originalCollection)
            {
                if (p.Name == "Popups")
                {
                        // Declaring the element type as the concrete Popup lets the array editor
                        // create new entries, which it cannot do for the IPopup interface.
                        newCollection.Add(new CustomPropertyDescriptor(p, typeof(Popup[]), new System.ComponentModel.Design.ArrayEditor(typeof(Popup[])), new CustomArrayConverter()));
                }
                else
                {
                    newCollection.Add(p);
                }
            }
            return newCollection;
        }
    }
}
