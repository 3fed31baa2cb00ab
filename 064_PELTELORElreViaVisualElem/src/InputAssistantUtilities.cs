/*
 * Replaces plain WinForms controls with single-line IEC text editors that are wired to input
 * assistant categories and an IntelliSense callback, and can turn a button into a "..." launcher
 * for the input assistant. The button's Tag carries the editor, project handle and application
 * GUID, and OnButtonClick reads it back to call the assistant service and splice the returned text
 * into the editor. The IntelliSense helpers resolve a context from a project handle and object
 * GUID, then query either an IntelliSense builder or the precompile context. They flatten the
 * results through private adapter items into parallel arrays of icons, texts and descriptions.
 * FillConversionCategory collects unit conversion objects from the relevant application, the
 * project and non-primary projects into input assistant categories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualElem.InputAssistant;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Security;
using System.Drawing.Design;

namespace PELTELOR.ElreVia.VisualElem
{
	// ************************************************************************
	// InputAssistant methods are not visu specific
	internal abstract class InputAssistantUtilities
	{
		#region ***** Methods *****
		/// <summary>
		/// The editor copies bounds, text, font and colors from the control, so it takes the
		/// control's place in the layout. The control must already have a parent, because both the
		/// add and the remove go through Parent.Controls. The button is optional: without it, no
		/// input assistant launcher is wired up.
		/// </summary>
		public static ISingleLineIECTextEditor ReplaceControlsWithSingleLineIecTextEditor(
			Control controlToReplaceWithTextEd, Button btnToAttachInputAssistant,
			IInputAssistantCategory[] categories, IntelliSenseItemsCallback intelliSenseCallback,
			int nProjectHandle, Guid gdApp )
		{
			if ( controlToReplaceWithTextEd == null )
				throw new ArgumentNullException("controlToReplaceWithTextEd");

			if ( intelliSenseCallback == null )
				throw new ArgumentNullException("intelliSenseCallback");

			// A control whose Tag is already set is rejected with an ArgumentException before
			// anything is created or changed.
			if ( controlToReplaceWithTextEd.Tag != null )
				throw new ArgumentException("The tag of a control to be used with ReplaceControlsWithSingleLineIecTextEditor must be null",
					"controlToReplaceWithTextEd");

			// Create Textditor
			ISingleLineIECTextEditor textEd = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SingleLineIECTextEditor);
			textEd.InputAssistantCategories = categories;
			textEd.Bounds = controlToReplaceWithTextEd.Bounds;
			textEd.Text = controlToReplaceWithTextEd.Text;
			textEd.Font = controlToReplaceWithTextEd.Font;
			textEd.ForeColor = controlToReplaceWithTextEd.ForeColor;
			textEd.BackColor = controlToReplaceWithTextEd.BackColor;
			textEd.SetIntelliSenseItemsCallback(intelliSenseCallback);

			// OnButtonClick depends on the InputAssistantButtonInfo stored in Tag, so the Tag and
			// the handler belong together. Passing the same button again adds a second Click
			// handler and overwrites the Tag.
			if ( btnToAttachInputAssistant != null )
			{
				btnToAttachInputAssistant.FlatStyle = FlatStyle.Standard;
				btnToAttachInputAssistant.Text = "...";
				btnToAttachInputAssistant.Click += new EventHandler(OnButtonClick);
				btnToAttachInputAssistant.Tag = new InputAssistantButtonInfo(textEd, nProjectHandle, gdApp);
			}

			// The editor joins the same parent first, and the original control is removed
			// afterwards, so the editor ends up where the control was.
			controlToReplaceWithTextEd.Parent.Controls.Add(textEd.Control);
			controlToReplaceWithTextEd.Parent.Controls.Remove(controlToReplaceWithTextEd);

			return textEd;
		}

		//trying to resolve intellisense context is wasted for non-app objects
		//so use an alternative method for non-appobject user controls
		public static ISingleLineIECTextEditor ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(
			Control controlToReplaceWithTextEd, Button btnToAttachInputAssistant,
			IInputAssistantCategory[] categories, IntelliSenseItemsCallback intelliSenseCallback,
			int nProjectHandle, Guid gdObject)
		{
			// If the context lookup fails, the handle is -1 and the GUID is Guid.Empty.
			// OnButtonClick later replaces a negative handle with the primary project's handle.
			int nProjectHandleIntelli;
			Guid gdAppIntelli;
			GetIntellisenseContext( nProjectHandle, gdObject, out nProjectHandleIntelli, out gdAppIntelli );
			return ReplaceControlsWithSingleLineIecTextEditor(
					controlToReplaceWithTextEd, btnToAttachInputAssistant, categories, intelliSenseCallback,
					nProjectHandleIntelli, gdAppIntelli );
		}

		/// <summary>
		/// Returns null when the handle names no project or the object does not exist there.
		/// GeneralIntellisenseCallbackHelper then falls back to the precompile context for
		/// Guid.Empty.
		/// </summary>
		private static VisualizationContext DeriveVisualizationContext(int nProjectHandle, Guid gdObject)
		{
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle( nProjectHandle );
			if ( project != null && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdObject) )
				return new VisualizationContext( SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject) );
			else
				return null;
		}
		#endregion

		/// <summary>
		/// An empty or whitespace-only path, such as "  ", takes the builder route and lists
		/// top-level expression items for the context. Any other path, such as "a.b", asks the
		/// precompile context for the subelements of that path, with locals, globals and the
		/// RaiseErrNoField flag.
		/// </summary>
		public static void GeneralIntellisenseCallbackHelper( string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions,
			out bool bIncludeKeywordsIfAppropriate, int nProjectHandle, Guid gdObject, bool bProvideIndexPlaceholder )
		{
			bIncludeKeywordsIfAppropriate = false;
			List<IIntellisenseItem> retVal = null;

			if ( stAccessPath == null || stAccessPath.Trim().Length == 0 )
			{
				IIntelliSenseBuilder bld = (IIntelliSenseBuilder)ComponentManager.Singleton.CreateInstance( Guids.IntellisenseBuilder );
				bld.Categories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext( nProjectHandle, gdObject );
				retVal = BuildIntellisensItems( bld.GetItems( string.Empty, nProjectHandle, gdObject ) );
			}
			else
			{
				// The parameter is overwritten here, so the "INDEX" placeholder can only be
				// appended to top-level suggestions, never to member lists.
				bProvideIndexPlaceholder = false;
				IPreCompileContext pci;
				Guid gdContext;
				// When no visualization context can be derived, the lookup runs against the
				// precompile context for Guid.Empty, with an empty context GUID.
				VisualizationContext visCtx = DeriveVisualizationContext( nProjectHandle, gdObject );
				if ( visCtx != null )
				{
					pci = SystemInstances.LanguageModelMgr.GetPrecompileContext( visCtx.ApplicationGuid );
					gdContext = visCtx.LanguageModelContextGuid;
				}
				else
				{
					pci = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
					gdContext = Guid.Empty;
				}

				bool isIndexed;
				retVal = BuildIntellisensItems( pci.FindSubelements( gdContext, 
					stAccessPath,
					FindSubelementsFlags.IncludeLocals | FindSubelementsFlags.IncludeGlobal | FindSubelementsFlags.RaiseErrNoField,
					out isIndexed ) );
			}

			// Both BuildIntellisensItems overloads turn a null input into an empty list, so retVal
			// is set on either path.
			Debug.Assert( retVal != null );

			// The three lists are filled in step, so index i in icons, texts and descriptions
			// always refers to the same item.
			List<Icon> iconsTmp = new List<Icon>( retVal.Count );
			List<string> textsTmp = new List<string>( retVal.Count );
			List<string> descriptionsTmp = new List<string>( retVal.Count );

			for ( int i = 0; i < retVal.Count; i++ )
			{
				iconsTmp.Add( retVal[i].Icon );
				textsTmp.Add(retVal[i].Name);
				descriptionsTmp.Add(retVal[i].Description);
			}

			// The placeholder entry has a null icon and an empty description, and it always comes
			// last.
			if ( bProvideIndexPlaceholder )
			{
				iconsTmp.Add( null );
				textsTmp.Add( "INDEX" );
				descriptionsTmp.Add( string.Empty );
			}

			icons = iconsTmp.ToArray();
			texts = textsTmp.ToArray();
			descriptions = descriptionsTmp.ToArray();
		}

		/// <summary>
		/// An enabled editor gets the Window background. A disabled one gets the Control background
		/// and its selection collapsed to position 0 with length 0.
		/// </summary>
		public static void EnableIecTextEditor(bool bEnable, ISingleLineIECTextEditor editor)
		{
			if ( editor == null )
				throw new ArgumentNullException("editor");

			editor.Control.Enabled = bEnable;
			if ( bEnable )
				editor.BackColor = System.Drawing.SystemColors.Window;
			else
			{
				editor.BackColor = System.Drawing.SystemColors.Control;
				// no unterline in read-only state
				editor.Select(0, 0);
			}
		}

		#region ***** Event handlers *****
		/// <summary>
		/// Returns silently if the sender's Tag holds no InputAssistantButtonInfo with an editor,
		/// or if the stored handle is negative and there is no primary project.
		/// </summary>
		internal static void OnButtonClick(object sender, EventArgs e)
		{
			InputAssistantButtonInfo info = ((Control)sender).Tag as InputAssistantButtonInfo;
			if ( info == null || info.SingleLineTextEditor == null )
				return;

			if ( info.ProjectHandle < 0 && SystemInstances.Engine.Projects.PrimaryProject == null )
				return;

			int nProjectHandle = info.ProjectHandle >= 0 ? info.ProjectHandle : SystemInstances.Engine.Projects.PrimaryProject.Handle;

			// Invoke input assistant
			IInputAssistantService svc = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
			Debug.Assert(svc != null);
			// A null result means nothing is inserted, but the editor still gets focus below.
			string stInsert = svc.Invoke( info.SingleLineTextEditor.InputAssistantCategories,
				null, null, null, null , null, nProjectHandle, info.ApplicationGuid, (Control)sender);

			ISingleLineIECTextEditor textEd = info.SingleLineTextEditor;
			if ( stInsert != null )
			{
				// insert returned string at selection position
				if ( textEd.SelectionLength == 0 || textEd.SelectionStart < 0 )
				{
					// With no selection, or a negative start, the text is appended at the end
					// rather than at the caret, and the caret moves after it. For example, "a+"
					// with "b" inserted becomes "a+b" with the caret at 3.
					textEd.Text = textEd.Text + stInsert;
					textEd.Select(textEd.Text.Length, 0);
				}
				else
				{
					// The start is saved before Text is replaced, and the inserted text ends up
					// selected. For example, "x+y" with start 2, length 1 and "z" inserted becomes
					// "x+z" with 2..3 selected.
					int nSelectionStart = textEd.SelectionStart;
					textEd.Text = textEd.Text.Substring(0, textEd.SelectionStart) + stInsert + textEd.Text.Substring(textEd.SelectionStart+textEd.SelectionLength);
					textEd.Select(nSelectionStart, stInsert.Length);
				}
			}
			// this is to make sure that no visual problems occur when changes were made
			textEd.Control.Focus();
		}
		#endregion

		/// <summary>
		/// On success the handle is passed through unchanged, and the application GUID is the
		/// object's direct parent GUID. The outputs are preset, so an exception from the stub
		/// lookup leaves -1 and Guid.Empty.
		/// </summary>
		public static void GetIntellisenseContext( int nProjectHandleToTry, Guid gdChildObjectToTry, out int nProjectHandleIntelli, out Guid gdAppIntelli )
		{
			nProjectHandleIntelli = -1;
			gdAppIntelli = Guid.Empty;
			try
			{
				IMetaObjectStub objStub = SystemInstances.ObjectMgr.GetMetaObjectStub( nProjectHandleToTry, gdChildObjectToTry );
				nProjectHandleIntelli = nProjectHandleToTry;
				gdAppIntelli = objStub.ParentObjectGuid;
			}
			catch{} //try failed...well, doesn't matter...we catch silent
		}

		#region ***** IIntellisenseItem interfaces *****
		/// <summary>
		/// Gives identifier infos and input assistant items one shape, so
		/// GeneralIntellisenseCallbackHelper can flatten either result type with the same loop.
		/// </summary>
		private interface IIntellisenseItem
		{
			string Name { get; }
			string Description { get; }
			Icon Icon { get; }
		}

		/// <summary>
		/// Adapts a language model identifier; a null comment becomes an empty description, and the
		/// icon comes from IconHelper for the identifier.
		/// </summary>
		private class IdentifierInfoIntellisenseItem : IIntellisenseItem
		{
			private IIdentifierInfo _identInfo;

			public IdentifierInfoIntellisenseItem( IIdentifierInfo ident )
			{
				if ( ident == null )
					throw new ArgumentNullException("ident");

				_identInfo = ident;
			}

			#region IIntellisenseItem Members
			public string Name { get { return _identInfo.Name; } }
			public string Description { get { return _identInfo.Comment != null ? _identInfo.Comment : string.Empty; } }
			public Icon Icon { get { return IconHelper.GetIcon(_identInfo); } }
			#endregion
		}

		/// <summary>
		/// Adapts an input assistant item; a null comment becomes an empty description, and the
		/// item's own icon is passed through.
		/// </summary>
		private class InputAssistantItemIntellisenseItem : IIntellisenseItem
		{
			private IInputAssistantItem2 _item;

			public InputAssistantItemIntellisenseItem( IInputAssistantItem2 item )
			{
				if ( item == null )
					throw new ArgumentNullException("item");

				_item = item;
			}

			#region IIntellisenseItem Members
			public string Name { get { return _item.Name; } }
			public string Description { get { return _item.Comment != null ? _item.Comment : string.Empty; } }
			public Icon Icon { get { return _item.Icon; } }
			#endregion
		}
		#endregion

		/// <summary>
		/// A null array yields an empty list rather than null, and each identifier gets one wrapper
		/// in array order.
		/// </summary>
		private static List<IIntellisenseItem> BuildIntellisensItems( IIdentifierInfo[] iis )
		{
			if ( iis == null )
				return new List<IIntellisenseItem>();
			
			List<IIntellisenseItem> items = new List<IIntellisenseItem>( iis.Length );
			foreach ( IIdentifierInfo ii in iis )
				items.Add( new IdentifierInfoIntellisenseItem( ii ) );

			return items;
		}

		private static List<IIntellisenseItem> BuildIntellisensItems( IInputAssistantItem[] ias )
		{
			if ( ias == null )
				return new List<IIntellisenseItem>();

			List<IIntellisenseItem> items = new List<IIntellisenseItem>( ias.Length );
			IInputAssistantItem2 item2;
			foreach ( IInputAssistantItem ia in ias )
			{
				// This is a hard cast, so every item in the array must implement
				// IInputAssistantItem2, or an InvalidCastException is thrown.
				item2 = (IInputAssistantItem2)ia;
				items.Add( new InputAssistantItemIntellisenseItem( item2 ) );
			}

			return items;
		}

		/// <summary>
		/// Uses the caller's categories and passes the access path straight to the builder, with no
		/// split between empty and non-empty paths. If the builder returns null, all three arrays
		/// stay null. Items without IInputAssistantItem2, or without a comment, get an empty
		/// description.
		/// </summary>
		public static void EditorConversionIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions,
			out bool bIncludeKeywordsIfAppropriate, int nProjectHandle, Guid gdObject, bool bProvideIndexPlaceholder, IInputAssistantCategory[] categories)
		{
			bIncludeKeywordsIfAppropriate = false;
			icons = null;
			texts = null;
			descriptions = null;
			IIntelliSenseBuilder bld = (IIntelliSenseBuilder)ComponentManager.Singleton.CreateInstance(Guids.IntellisenseBuilder);
			bld.Categories = categories;
			IInputAssistantItem[] items = bld.GetItems( stAccessPath, nProjectHandle, gdObject );
			if ( items != null )
			{
				List<Icon> iconsToFill = new List<Icon>( items.Length );
				List<string> stTextsToFill = new List<string>( items.Length );
				List<string> stDescriptionsToFill = new List<string>( items.Length );
				for ( int i = 0; i < items.Length; i++ )
				{
					iconsToFill.Add( (Icon)items[i].Icon );
					stTextsToFill.Add( items[i].Name );
					string comment = string.Empty;
					IInputAssistantItem2 item = items[i] as IInputAssistantItem2;
					if ( item != null && item.Comment != null )
						comment = item.Comment;
					stDescriptionsToFill.Add( comment );
				}

				icons = iconsToFill.ToArray();
				texts = stTextsToFill.ToArray();
				descriptions = stDescriptionsToFill.ToArray();
			}
		}

		/// <summary>
		/// Returns null when there is no primary project or no unit conversion object is found. The
		/// application is chosen in this order: the application reached through the object's
		/// device, or the primary project's active application when the object has no device.
		/// </summary>
		public static IInputAssistantCategory[] FillConversionCategory(int nProjectHandle, Guid objectGuid)
		{
			List<IInputAssistantCategory> lstCategories = new List<IInputAssistantCategory>();
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return null;
			Guid gdApp = Guid.Empty;
			if (objectGuid != Guid.Empty)
			{
				Guid gdDevice = Common.GetDeviceGuid( nProjectHandle, objectGuid );
				if ( gdDevice == Guid.Empty )
				{
					IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					gdApp = project.ActiveApplication;
				}
				else
				{
					IMetaObjectStub stubDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdDevice);
					// Each child of the device that is a PLC logic object is searched for its
					// first application child. The break ends only the inner loop, so with several
					// PLC logic children the last one holding an application sets gdApp.
					foreach( Guid gdChild in stubDevice.SubObjectGuids )
					{
						IMetaObjectStub stubChild = SystemInstances.ObjectMgr.GetMetaObjectStub( nProjectHandle, gdChild );
						if ( typeof( IPlcLogicObject ).IsAssignableFrom( stubChild.ObjectType ) )
						{
							foreach( Guid gdSubChild in stubChild.SubObjectGuids )
							{
								IMetaObjectStub stubSubChild = SystemInstances.ObjectMgr.GetMetaObjectStub( nProjectHandle, gdSubChild );
								if ( typeof( IApplicationObject ).IsAssignableFrom( stubSubChild.ObjectType ) )
								{
									gdApp = stubSubChild.ObjectGuid;
									break;
								}
							}
						}
					}
				}
			}
			// When an application is known, its direct unit conversion children are added,
			// followed by parentless unit conversion objects of the project. Otherwise every unit
			// conversion object in the project is added, whatever its parent.
			if (gdApp != Guid.Empty)
			{
				IMetaObjectStub stubApp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdApp);
				Guid[] gdObjects = stubApp.SubObjectGuids;

                foreach (Guid gdSubObj in gdObjects)
				{
					IMetaObjectStub stubSubObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdSubObj);
					if (typeof(IUnitConversionObject).IsAssignableFrom(stubSubObj.ObjectType))
					{
						IUnitConversionInputAssistantCategory ia = (IUnitConversionInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.AvailableUnitConversions);
						ia.SetObjectData( stubSubObj.ProjectHandle, stubSubObj.ObjectGuid, stubSubObj.Name );
						lstCategories.Add( ia );
					}
				}

				gdObjects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
				foreach (Guid gdObj in gdObjects)
				{
					IMetaObjectStub stubObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObj);
					if (stubObj.ParentObjectGuid == Guid.Empty && typeof(IUnitConversionObject).IsAssignableFrom(stubObj.ObjectType))
					{
						IUnitConversionInputAssistantCategory ia = (IUnitConversionInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.AvailableUnitConversions);
						ia.SetObjectData( stubObj.ProjectHandle, stubObj.ObjectGuid, stubObj.Name );
						lstCategories.Add( ia );
					}
				}
			}
			else
			{
				Guid[] objs = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
				{
                    foreach (Guid obj in objs)
					{
						IMetaObjectStub stubObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, obj);
						if (typeof(IUnitConversionObject).IsAssignableFrom(stubObj.ObjectType))
						{
							IUnitConversionInputAssistantCategory ia = (IUnitConversionInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.AvailableUnitConversions);
							ia.SetObjectData( stubObj.ProjectHandle, stubObj.ObjectGuid, stubObj.Name );
							lstCategories.Add( ia );
						}
					}
				}
			}
			// Non-primary projects add only their parentless unit conversion objects, and their
			// category names are prefixed with the project ID by MakeCategorynameForLib.
			foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
			{
				if (proj.Primary == false)
				{
					Guid[] objs = SystemInstances.ObjectMgr.GetAllObjects(proj.Handle);
					foreach (Guid obj in objs)
					{
						IMetaObjectStub stubObj = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, obj);
						if (stubObj.ParentObjectGuid == Guid.Empty)
						{
							if (typeof(IUnitConversionObject).IsAssignableFrom(stubObj.ObjectType))
							{
								IUnitConversionInputAssistantCategory ia = (IUnitConversionInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.AvailableUnitConversions);
								string stName = MakeCategorynameForLib(proj.Id, stubObj.Name);
								ia.SetObjectData(stubObj.ProjectHandle, stubObj.ObjectGuid, stName);
								lstCategories.Add(ia);
							}
						}
					}
				}
			}
			if (lstCategories.Count > 0)
			{
				IInputAssistantCategory[] categories = new IInputAssistantCategory[lstCategories.Count];
				categories = lstCategories.ToArray();
				return categories;
			}
			return null;
		}

        /// <summary>
        /// make Category name for lib Object - or evtl. later others
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
        private static string MakeCategorynameForLib(string Id, string Name)
        {
            // Split always returns at least one element, so vals[0] exists. For example, Id
            // "Lib,x" with Name "Conv" gives "Lib.Conv", while Id ",x" leaves vals[0] empty and
            // returns "Conv" alone.
            string[] vals = Id.Split(',');
            if (vals != null && !string.IsNullOrEmpty(vals[0]))
            {
                return string.Format("{0}.{1}", vals[0], Name);
            }
            else
                return Name;
        }
	}
}
