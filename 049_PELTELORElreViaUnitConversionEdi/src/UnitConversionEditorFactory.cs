/*
 * Plugs the unit conversion editor into the host's modeless editor framework. The host asks
 * AcceptsObjectType whether an object fits, then calls Create to get a view and reads the name,
 * description and icons for display.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;

using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	#region Class UnitConversionEditorFactory
	/// <summary> Class UnitConversionEditorFactory <br></br>
    ///  Class that creates the editor for UnitConversion objects
	/// </summary>
	[TypeGuid( "{110A6BEE-5BCB-4B25-822D-CD46A6EA0AB3}" )]
    internal class UnitConversionEditorFactory : IModelessEditorViewFactory
    {
        #region IEditorViewFactory

		public IEditorView Create()
		{
            // Each call builds a separate editor instance, and nothing is cached or shared between
            // views.
            return new UnitConversionEditor();
		}

		public bool AcceptsObjectType( Type objectItfType, Type[] embeddedObjectItfTypes )
		{
			// Only the object's interface type decides and the embedded types are ignored, so any
			// type implementing or deriving from IUnitConversionObject is accepted.
			return typeof(IUnitConversionObject).IsAssignableFrom( objectItfType );
		}

		public System.Drawing.Icon LargeIcon
		{
            // The icon is fetched from embedded resources on every read of this property.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.UnitConversion_EditorLarge.ico"); }
		}

		public string Description
		{
			get{ return Strings.UnitConversionDescription; }
		}

		public string Name
		{
            get { return Strings.UnitConversion; }
		}

		public System.Drawing.Icon SmallIcon
		{
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.UnitConversion_Editor.ico"); }
		}

        #endregion

       
    }
	#endregion

}
