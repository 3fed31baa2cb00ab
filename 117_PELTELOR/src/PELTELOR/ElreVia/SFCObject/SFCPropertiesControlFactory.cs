using System;
using System.Drawing;
using System.ComponentModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Core.Components;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Factory for creating IPropertiesControlView objects.
	/// </summary>
	[TypeGuid("{34AA04B6-EEC4-4d1b-A9C8-73060A73C3BC}")]
	public class SFCPropertiesControlFactory : IPropertiesEditorViewFactory
	{
		// IPropertiesEditorViewFactory Members
	
		/// <summary>
		/// Creates IPropertiesControlView objects.
		/// </summary>
		/// <param name="mos">IMetaObjectStub to edit.</param>
		/// <returns>The created IPropertiesControlView.</returns>
		public IPropertiesEditorView Create(IMetaObjectStub mos)
		{
			// The stub is not used. Each call returns a fresh control, which is bound later
			// through Initialize.
			return new SFCPropertiesControl();
		}

		/// <summary>
		/// Determines the editor that the editor factory can handle. In this case only SFCImplementations.
		/// </summary>
		/// <param name="objectType">The type of the object to find a matching editor for. </param>
		/// <param name="embeddedObjectTypes">For SFCImplementation objects: Single embedded VarDeclObject object types that are associated with object.</param>
		/// <returns>True, if the editor factory can handle the object type in any role without previous execution of AddObject.</returns>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// Accepts exactly two shapes. A POU must have two embedded types, declarations first
			// and SFC implementation second. An action must have exactly one embedded SFC
			// implementation. Example: a POU with [IVarDeclObject, ISFCImplementationObject]
			// passes. The same types in reverse order, or a third embedded type, fail. && binds
			// tighter than ||, so each branch checks its own count.
			return objectType != null && 
                    ( typeof( IPOUObject ).IsAssignableFrom( objectType ) &&
                    embeddedObjectTypes != null && embeddedObjectTypes.Length == 2 &&
                    typeof( IVarDeclObject ).IsAssignableFrom( embeddedObjectTypes[0] ) &&
                    typeof( ISFCImplementationObject ).IsAssignableFrom(embeddedObjectTypes[1])
                    ||
                    typeof( IActionObject ).IsAssignableFrom( objectType ) &&
                    embeddedObjectTypes != null && embeddedObjectTypes.Length == 1 &&
                    typeof( ISFCImplementationObject ).IsAssignableFrom( embeddedObjectTypes[0] ) );
		}

        public string Description
        {
            get
            {
                return Strings.GetString("SFCPropertiesControlFactory.Description");
            }
        }

        public string Name
        {
            get
            {
                return Strings.GetString("SFCPropertiesControlFactory.Name");
            }
        }

        public Icon LargeIcon
        {
            get 
            {
                // The same icon serves both sizes.
                return SmallIcon; 
            }
        }

        public Icon SmallIcon
        {
            get
            {
                return Strings.GetIcon("SFCSmall.ico");
            }
        }
	}
}
