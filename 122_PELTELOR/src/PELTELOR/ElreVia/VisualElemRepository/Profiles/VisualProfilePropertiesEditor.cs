/*
 * Registers the visualization profile page as a workspace option editor. It creates a
 * ProfileProperties control, supplies a localized name and description plus a large and a small
 * icon from resources, and delegates saving to that control.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using Microsoft.Win32;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// Option dialog for visualization profiles
	/// </summary>
	[TypeGuid("{003030FB-D9FF-4f7f-AA73-03BC0D2E7E8C}")]
	public class VisualProfilePropertiesEditor : IOptionEditor
	{
        #region IOptionEditor Members

        public System.Windows.Forms.Control CreateControl()
        {
            // Each call returns a new control, which reads the current profile and extension
            // settings in its constructor.
            return new ProfileProperties();
        }

        public string Description
        {
            get
            {
                return Strings.ProfileProperties_Description;
            }
        }

        public Icon LargeIcon
        {
            get
            {
				// The large and small icons are loaded by resource name, together with this type,
				// from separate .ico resources.
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElemRepository.Resources.VisualElemLarge.ico");
            }
        }


        public string Name
        {
            get 
            {
				return Strings.ProfileProperties_Name;
            }
        }

        public OptionRoot OptionRoot
        {
            get
            {
				// Places this page among the workspace options.
				return OptionRoot.WorkspaceOptions;
            }
        }


        public bool Save(System.Windows.Forms.Control control, ref string stMessage, ref Control failedControl)
        {
            // The control passed in must be a ProfileProperties, such as the one CreateControl
            // returned; any other type makes the cast throw.
            return ((ProfileProperties)control).Save(control, ref stMessage, ref failedControl);
        }

        public Icon SmallIcon
        {
            get 
            {
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElemRepository.Resources.VisualElemSmall.ico");
            }
        }

        #endregion
    }
}
