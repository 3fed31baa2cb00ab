using System;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.GVLObject;

namespace PELTELOR.ElreVia.POUObject
{
	/// <summary>
	/// Handles convertion of Objects while copy and paste.
	/// </summary>
	internal class CopyPasteHelper
	{
		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CopyPasteHelper"/> class.
		/// </summary>
		public CopyPasteHelper()
		{
			// If the object manager offers no interception, pastes are never converted.
			ISVInterceptionProvider isv = SystemInstances.ObjectMgr as ISVInterceptionProvider;
			if (isv != null)
			{
				isv.SVNodesPastingInterception += new SVNodesPastingInterceptionHandler(OnSVNodesPastingInterception);
			}
		}
		#endregion
		#region private methods

		/// <summary>
		/// Returns the IMetaObject from SelectedNodeGuid.
		/// <para>To fix a POUPropertyIssue (ELREVIA 2.3.6.1 and later versions), in Structured View, while we drop a object, we need to strip out empty FolderStub</para>
		/// </summary>
		/// <param name="sview">StructuredView object</param>
		/// <param name="nProjectHandle">Current Project Handle</param>
		/// <param name="SelectedNodeGuid">Selected Node guid from Structured View</param>
		private IMetaObjectStub GetTargetObject(IStructuredView sview, int nProjectHandle, Guid SelectedNodeGuid)
		{
			IMetaObjectStub targetobject = null;
			ISVNode targetnode = sview.GetNode(SelectedNodeGuid);
			// Folders are skipped upward to the nearest real object. If only folders remain, the
			// result is null and the paste is left unchanged.
			while (targetnode != null && targetnode.IsFolder)
				targetnode = targetnode.Parent;

			if (targetnode != null)
			{
				targetobject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, targetnode.ObjectGuid);
			}
			return targetobject;
		}

		/// <summary>
		/// the IPastedObject is a root of a insertsubtree 
		/// </summary>
		private bool IsRootObject(IPastedObject pastedobject, Hashtable objects)
		{
			// Root means the object is pasted directly onto the target. It has no parent, or its
			// chain of pasted parents holds only folders, or the chain leaves the pasted set. An
			// accessor under a pasted property is not a root.
			if (pastedobject.ParentSVNodeGuid == Guid.Empty)
				return true;
			do
			{
				pastedobject = objects[pastedobject.ParentSVNodeGuid] as IPastedObject;
			} while (pastedobject != null && pastedobject.Object is IFolderObject);

			return pastedobject == null || pastedobject.Object is IFolderObject;
		}
		#endregion
		#region event handling

		/// <summary>
		/// These type guids identify the object kinds and are also used to create the replacements.
		/// </summary>
		static readonly Guid GUID_INTERFACEPROPERTYACCESSOR = new Guid("{28747452-a93d-4b34-8d05-d2c6018edd7d}");
		static readonly Guid GUID_PROPERTYACCESSOR = new Guid("{792f2eb6-721e-4e64-ba20-bc98351056db}");
		static readonly Guid GUID_INTERFACEMETHOD = new Guid("{F89F7675-27F1-46b3-8ABB-B7DA8E774FFD}");
		static readonly Guid GUID_METHOD = new Guid("{F8A58466-D7F6-439f-BBB8-D4600E41D099}");

		/// <summary>
		/// Called each time nodes are pasted into the structured view
		/// </summary>
		/// <param name="sender">StructuredView object</param>
		/// <param name="e">SVNodes Pasting EventArgs</param>
		private void OnSVNodesPastingInterception(object sender, SVNodesPastingEventArgs e)
		{
			try
			{
				// True until the user accepts the loss prompt, so the prompt is shown at most once
				// per paste.
				bool messageIsShown = true;
				// Chosen once per paste and reused for every accessor and method that needs a
				// body.
				IImplementationObjectFactory factory = null;
				IStructuredView sview = sender as IStructuredView;
				if (e.SelectedNodeGuid != Guid.Empty && sview != null)
				{
					IMetaObjectStub targetobject = GetTargetObject(sview, e.ProjectHandle, e.SelectedNodeGuid);
					if (targetobject != null)
					{
						bool targettoaddinterface = typeof(IInterfaceObject).IsAssignableFrom(targetobject.ObjectType);
						bool targettoaddproperty = typeof(IPropertyObject).IsAssignableFrom(targetobject.ObjectType);
						bool targetisSt = typeof(IPOUObject).IsAssignableFrom(targetobject.ObjectType);
						bool targetisGvl = typeof(IGVLObject).IsAssignableFrom(targetobject.ObjectType);
						// Returning here leaves the pasted objects untouched.
						if (!(targettoaddinterface || targettoaddproperty || targetisSt || targetisGvl))
							return; // target neither interface nor property nor POU nor GVL.

						if (targettoaddproperty)
						{ // for a property, ELREVIA allows to paste also to a interfaceobject if the parent fits.
							IMetaObjectStub parentobject = GetTargetObject(sview, e.ProjectHandle, targetobject.ParentObjectGuid);
							if (parentobject != null)
							{
								targettoaddinterface = typeof(IInterfaceObject).IsAssignableFrom(parentobject.ObjectType);
								targetisSt = typeof(IPOUObject).IsAssignableFrom(parentobject.ObjectType);
								targetisGvl = typeof(IGVLObject).IsAssignableFrom(parentobject.ObjectType);
							}
						}

						// find the IPastedObjects of the subtree
						Hashtable list = new Hashtable();
						// Keyed by guid so IsRootObject can walk parents within this paste. With
						// duplicate guids the later entry wins.
						foreach (IPastedObject o in e.ObjectsToPaste)
							list[o.ObjectGuid] = o;

						foreach (IPastedObject pastedObject in e.ObjectsToPaste)
						{
							if (TypeGuidAttribute.FromObject(pastedObject.Object).Guid == GUID_PROPERTYACCESSOR)
							{ // found a propertyaccessor in the subtree
								// Inner accessors are converted only when the target is an
								// interface. Root accessors are converted only when the target is
								// a property whose parent is an interface.
								bool propertyobjectisTarget = IsRootObject(pastedObject, list);
								if (targettoaddproperty)
								{
									if (!propertyobjectisTarget)
										continue; // a "inner" accessor, need not to modify
									if (!targettoaddinterface)
										continue; // add the all accessors
								}
								else
								{
									if (!targettoaddinterface || propertyobjectisTarget)
										continue;  // an "outer" one, need not to match to an interface
								}

								// at this point: we have a accessor to convert
								if (messageIsShown)
								{
									if (SystemInstances.Engine.MessageService.Prompt(
										SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), 
										                                                 "Prompt_ImplementionsWillBeLost"),
									                                             PromptChoice.YesNo,
									                                             PromptResult.Yes)
									                   == PromptResult.Yes)
									{
										messageIsShown = false;
									}
									else
									{
										// Clearing the list cancels the whole paste, including
										// objects already converted.
										e.ObjectsToPaste.Clear();
										return; // cancel the copy operation
									}
								}

								// change the intf accessor with the type keyword (we dont have mixed intf)
								bool isget = (pastedObject.Object as IPropertyAccessorObject).IsGetAccessor;
								// Only the get/set flag carries over. The new interface accessor
								// replaces the old object, so its code body is lost.
								pastedObject.Object = (IObject)ComponentManager.Singleton.CreateInstance(
									GUID_INTERFACEPROPERTYACCESSOR);
								(pastedObject.Object as IInterfacePropertyAccessorObject).IsGetAccessor = isget;
							}
							else if (TypeGuidAttribute.FromObject(pastedObject.Object).Guid == GUID_INTERFACEPROPERTYACCESSOR)
							{ // found a propertyinterfaceaccessor in the subtree
								// Interface accessors gain bodies only for POU or GVL targets: as
								// roots under a property there, or as inner accessors of a
								// property pasted there.
								bool propertyobjectisTarget = IsRootObject(pastedObject, list);
								if (targettoaddproperty)
								{ // we need accessors for a propert
									if (!propertyobjectisTarget)
										continue; // a "inner" accessor, need not to modify
									if (!(targetisSt || targetisGvl))
										continue; // dont add accessors to interfaces
								}
								else
								{ // only IST/GVL allows accessors of their own
									if (!(targetisSt || targetisGvl) || propertyobjectisTarget)
										continue;  // an "outer" one, need not to match to a POUObject
								}

								// ask for the implementation type
								if (factory == null)
								{
									using (SelectImplementationLanguageDialog d = 
										new SelectImplementationLanguageDialog(true))
									{
										// Cancelling, or closing without a factory, aborts the paste.
										if (d.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK
										    && d.Factory != null)
											factory = d.Factory;
										else
										{
											e.ObjectsToPaste.Clear();
											return; // cancel the copy operation
										}
									}
								}

								// change the intf accessor with the type keyword (we dont have mixed intf)
								bool isget = (pastedObject.Object as IInterfacePropertyAccessorObject).IsGetAccessor;
								// The new accessor gets a body from the chosen language and an
								// empty VAR block as its declaration.
								IPropertyAccessorObject typeAcc = (IPropertyAccessorObject)
										ComponentManager.Singleton.CreateInstance(GUID_PROPERTYACCESSOR);
								typeAcc.IsGetAccessor = isget;
								typeAcc.Implementation = factory.Create();
								(typeAcc.Interface as ITextVarDeclObject).TextDocument.Text = "VAR\r\nEND_VAR\r\n";
								pastedObject.Object = typeAcc;
							}
							else if (TypeGuidAttribute.FromObject(pastedObject.Object).Guid == GUID_METHOD)
							{ // found a POU's method in the tree
								// Methods become interface methods only when pasted into an
								// interface itself, not into a property.
								if (!targettoaddproperty && targettoaddinterface) // add intf methodes
								{
									if (messageIsShown)
									{
										if (SystemInstances.Engine.MessageService.Prompt(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Prompt_ImplementionsWillBeLost"), PromptChoice.YesNo, PromptResult.Yes) == PromptResult.Yes)
										{
											messageIsShown = false;
										}
										else
										{
											e.ObjectsToPaste.Clear();
											return; // cancel the copy operation
										}
									}

									IInterfaceMethodObject intfacemethod;

									// Only the declaration text is copied, so the method body is
									// dropped.
									intfacemethod = (IInterfaceMethodObject)
										ComponentManager.Singleton.CreateInstance(GUID_INTERFACEMETHOD);
									(intfacemethod.Interface as ITextVarDeclObject).TextDocument.Text
										= ((pastedObject.Object as IPOUMethodObject).Interface as ITextVarDeclObject).TextDocument.Text;
									pastedObject.Object = intfacemethod;
								}
							}
							else if (TypeGuidAttribute.FromObject(pastedObject.Object).Guid == GUID_INTERFACEMETHOD)
							{ // found a interface's method in the subtree
								// Interface methods gain bodies only when the target is a POU. GVL
								// targets keep them unchanged.
								if (!targettoaddproperty && targetisSt)
								{
									// ask for the implementation type
									if (factory == null)
									{
										using (SelectImplementationLanguageDialog d = new SelectImplementationLanguageDialog(true))
										{
											if (d.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK
											    && d.Factory != null)
												factory = d.Factory;
											else
											{
												e.ObjectsToPaste.Clear();
												return; // cancel the copy operation
											}
										}
									}
									IPOUMethodObject method = (IPOUMethodObject)
										ComponentManager.Singleton.CreateInstance(GUID_METHOD);
									(method.Interface as ITextVarDeclObject).TextDocument.Text
										= ((pastedObject.Object as IInterfaceMethodObject).Interface as ITextVarDeclObject).TextDocument.Text;
									method.Implementation = factory.Create();
									pastedObject.Object = method;
								}
							}
						}
					}
				}
			}
			catch (Exception _ex)
			{
				// Any failure is reported, and the paste is cancelled rather than completed
				// half-converted.
				SystemInstances.Engine.MessageService.Error(_ex.Message);
				e.ObjectsToPaste.Clear();
			}
		}

		/// <summary>
		/// checks if the singleton instance is created, if not it created it
		/// </summary>
		public static void CheckInstance()
		{
			// Creating only one instance keeps the paste handler from being registered more than
			// once.
			if (_instance == null)
			{
				_instance = new CopyPasteHelper();
			}
		}

		/// <summary>
		/// save the singleton instance
		/// </summary>
		static CopyPasteHelper _instance = null;
		#endregion
	}

}
