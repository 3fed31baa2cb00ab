/*
 * Creates GVLEditor views and supplies dynamic icons for global variable list objects.
 * AcceptsObjectType limits the factory to GVL objects that embed exactly one variable declaration
 * object. Create returns an editor that still has to receive its object through SetObject. Icons
 * are chosen per object: persistent list, parameter list, network variables enabled, or the
 * default list icon.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.GVLEditor
{
	/// <summary>
	/// Factory of <see cref="GVLEditor"/>.
    /// </summary>
	[TypeGuidAttribute("{3CBD6D6E-5E95-49f4-9EE1-58BD286F4FBC}")]
	public class GVLEditorFactory : IModelessEditorViewFactory, IHasDynamicComplexIcons
	{
		#region IEditorViewFactory Members

		/// <summary>
		/// Creates a new instance of <see cref="GVLEditor"/>.
		/// </summary>
		/// <returns>
		/// <see cref="GVLEditor"/>. Has to be initialized with <see cref="GVLEditor.SetObject"/>.
		/// </returns>
		public IEditorView Create()
		{
			return new GVLEditor();
		}

        /// <summary>
        /// Returns <c>true</c> for <see cref="IGVLObject"/>, <see cref="IVarDeclObject"/> (aggregated).
        /// </summary>
		public bool AcceptsObjectType(Type objectItfType, Type[] embeddedObjectItfTypes)
		{
			// Example: a GVL type with embedded types [an IVarDeclObject type] is accepted. A null
			// array or an array with two embedded types is rejected.
			return (
				typeof(IGVLObject).IsAssignableFrom(objectItfType)
				&& embeddedObjectItfTypes != null
				&& embeddedObjectItfTypes.Length == 1
				&& typeof(IVarDeclObject).IsAssignableFrom(embeddedObjectItfTypes[0])
				);
		}
		
		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}
		
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GVLEditorFactory_Description"); }
		}
		
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GVLEditorFactory_Name"); }
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.GVLEditor.Resources.GVLSmall.ico"); }
		}

		public static Guid TypeGuid
		{
			get {return ((TypeGuidAttribute)typeof(GVLEditorFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;}
		}

		#endregion		// IEditorFactory Members

		#region IHasDynamicComplexIcons Members

		public Image GetSmallComplexIcon(IMetaObjectStub mos)
		{
		    // Persistent lists are recognised from the stub's type alone, so the object is never
		    // read for them.
		    if (typeof(IPersistentGVLObject).IsAssignableFrom(mos.ObjectType))
		    {
                Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.GVLEditor.Resources.Persistent.ico");

                return Bitmap.FromHicon(icon.Handle);
		    }
		    if (typeof(IGVLObject).IsAssignableFrom(mos.ObjectType))
		    {
				// A GVL object is read only if the object manager cannot report load state or
				// reports it as loaded. Unloaded objects fall through to the default icon.
				if (!(SystemInstances.ObjectMgr is IObjectManager2) || ((IObjectManager2)SystemInstances.ObjectMgr).IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
				{
					IGVLObject2 obj = (IGVLObject2)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object;
                    // The parameter list check comes before the network variable check, so a
                    // parameter list never gets the network variable icon.
                    if (obj != null && obj is IGVLObject3  && (obj as IGVLObject3).ParameterList)
                    {
                        Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.GVLEditor.Resources.VarParameter.ico");
                        return Bitmap.FromHicon(icon.Handle);
                    }
                    // A null object, missing network variable properties or disabled network
                    // variables give the default icon.
                    if (obj == null || obj.NetVarProperties == null || !obj.NetVarProperties.Enabled)
                        return Bitmap.FromHicon(SmallIcon.Handle);
					
					Icon netVarIcon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.GVLEditor.Resources.GVLNetVarSmall.ico");

					return Bitmap.FromHicon(netVarIcon.Handle);
				}
		    }
			return Bitmap.FromHicon(SmallIcon.Handle);
		}

		/// <summary>
		/// The large icon reuses the small icon image.
		/// </summary>
		public Image GetLargeComplexIcon(IMetaObjectStub mos)
		{
			return GetSmallComplexIcon(mos);
		}

		#endregion	// IHasDynamicComplexIcons Members
	}
}
