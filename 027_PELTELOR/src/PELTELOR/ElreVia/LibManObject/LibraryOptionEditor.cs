/*
 * Registers the library mapping page under the Tools options, supplying its localized name,
 * description and icons, and creating a new LibraryOptionControl each time one is requested.
 */
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.LibManObject
{
	[TypeGuid("{C02E5EF4-119F-41b2-AB63-80CDC73C02E7}")]
    public class LibraryOptionEditor : IOptionEditor
    {
        #region IOptionEditor members

		public OptionRoot OptionRoot
		{
			get { return OptionRoot.Tools; }
		}

		public string Name
		{
			get { return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibraryOptionEditor_Name"); }
		}

		public string Description
		{
			get { return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibraryOptionEditor_Description"); }
		}

		public Icon SmallIcon
		{
            get 
            { 
                // Icons are loaded from embedded resources looked up relative to this type.
                return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.LibManObject.Resources.LibManObjectSmall.ico");
			}
		}

		public Icon LargeIcon
		{
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.LibManObject.Resources.LibManObjectLarge.ico");
			}
		}

		public Control CreateControl()
		{
			return new LibraryOptionControl();
		}

        /// <summary>
        /// Reports success without reading the control and leaves the message and failed-control
        /// outputs untouched; the mapping model writes each edit to the library manager as soon as
        /// it is made.
        /// </summary>
        public bool Save(Control control, ref string stMessage, ref Control failedControl)
        {
            return true;
        }
        #endregion
    }
}
