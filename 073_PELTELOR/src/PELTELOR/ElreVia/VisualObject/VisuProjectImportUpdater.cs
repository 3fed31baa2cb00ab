/*
 * Rewrites visualizations imported into a project so that frames name library visualizations
 * together with their namespace, then refreshes the language model. Callers register visualization
 * guids with AddVisualization and then call ExecuteUpdates. ExecuteUpdates first builds a
 * name-to-namespace map from the library managers of the importing project. It then edits each
 * registered visualization while language-model updates are held back, and adds the VisuDialogs
 * library if any input action referenced it. Finally it updates the language model for each
 * visualization.
 */
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Performes necessary updates of imported visualizations during project import.
	/// </summary>
	internal class VisuProjectImportUpdater
	{
		private readonly int _nImportingProjectHandle;
		/// <summary>
		/// Guids registered for this import, in registration order; duplicates are not filtered.
		/// </summary>
		private readonly List<System.Guid> _lstVisusToCheck = new List<System.Guid>();
		/// <summary>
		/// Maps visualization name to library namespace, ignoring case; filled by
		/// FillAvailableLibVisualizations and read by UpdateVisualization.
		/// </summary>
		private readonly Dictionary<string, string> _dictVisuName2Namespace = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Set by CheckForNecessaryLibraries once any element references a VisuDialogs
		/// visualization, and stays set for the rest of the import.
		/// </summary>
		private bool _bHaveToAddVisuDialogs = false;

		public VisuProjectImportUpdater(int nImportingProjectHandle)
		{
			_nImportingProjectHandle = nImportingProjectHandle;
		}

		public void AddVisualization(System.Guid gdVisualization)
		{
			_lstVisusToCheck.Add(gdVisualization);
		}

		public void ExecuteUpdates()
		{
			// The namespace map must exist before visualizations are rewritten, and the language
			// model is updated only after all edits are stored.
			FillAvailableLibVisualizations();
			DoExecuteUpdates();
			DoUpdateLanguageModel();
		}

		private void DoUpdateLanguageModel()
		{
			IEngine2 engine2 = SystemInstances.Engine as IEngine2;
			if(engine2 != null)
				foreach(System.Guid gd in _lstVisusToCheck)
					engine2.UpdateLanguageModel(_nImportingProjectHandle, gd);
		}

		private void DoExecuteUpdates()
		{
			IEngine5 eng5 = SystemInstances.Engine as IEngine5;
			try
			{
				// Language-model updates are suspended during the edits and resumed in the finally
				// block even if the loop throws.
				if(eng5 != null)
					eng5.BeginSuppressUpdateLanguageModel();
			
				foreach(System.Guid gdVisual in _lstVisusToCheck)
				{
					IMetaObject metaObjectNew = null;
					try
					{
						// A failure on one visualization is swallowed so the others are still
						// processed; the inner finally stores the object whenever it was obtained
						// for modifying, even after a partial update.
						metaObjectNew = SystemInstances.ObjectMgr.GetObjectToModify(_nImportingProjectHandle, gdVisual);
						UpdateVisualization((IVisualObject)metaObjectNew.Object);
					}
					catch{}
					finally
					{
						if(metaObjectNew != null)
							SystemInstances.ObjectMgr.SetObject(metaObjectNew, true, null);
					}
				}
			}
			finally
			{
				if(eng5 != null)
					eng5.EndSuppressUpdateLanguageModel();
			}
			
			// Neue Bibliothek "VisuDialogs" muss dem Projekt\Applikation hinzugefuegt werden.
			if(_bHaveToAddVisuDialogs)
				AddVisuDialogsLibrary();
		}
		#region copy by ClientSymbols
		/// <summary>
		/// Loads VisuDialogs as a placeholder library under the project's first application object,
		/// or under Guid.Empty when there is none; nothing happens if the loader lacks
		/// ILibraryLoader6.
		/// </summary>
		private void AddVisuDialogsLibrary()
		{
			ILibraryLoader6 libLoader = Common.LibraryLoader as ILibraryLoader6;
			if(libLoader != null)
			{
				string stVD = "VisuDialogs";
				string stVDLib = "VisuDialogs, * (System)";
				libLoader.LoadPlaceholderLibrary(stVD, stVDLib, _nImportingProjectHandle, this.FindApplicationGuid(), System.Guid.Empty, false);
			}
		}

		/// <summary>
		/// Returns the first object of application type, in the order GetAllObjects lists them.
		/// </summary>
		private System.Guid FindApplicationGuid()
		{
			foreach(System.Guid g in SystemInstances.ObjectMgr.GetAllObjects(this._nImportingProjectHandle))
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(this._nImportingProjectHandle, g);
				if(typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
					return g;
			}
			return System.Guid.Empty;
		}

		private List<ILibManObject> BuildLibraryManagerList()
		{
			List<ILibManObject> allLibMans = new List<ILibManObject>();

			foreach(System.Guid gdLibMan in SystemInstances.ObjectMgr.GetAllObjects(_nImportingProjectHandle))
			{
				IMetaObjectStub mosLibMan = SystemInstances.ObjectMgr.GetMetaObjectStub(_nImportingProjectHandle, gdLibMan);
				if(typeof(ILibManObject).IsAssignableFrom(mosLibMan.ObjectType))
				{
					ILibManObject iLibMan = (ILibManObject)SystemInstances.ObjectMgr.GetObjectToRead(_nImportingProjectHandle, gdLibMan).Object;
					allLibMans.Add(iLibMan);
				}
			}
			// Moves the first library manager without a parent to the end of the list; the break
			// is needed because changing the list while enumerating it would make the next
			// iteration throw.
			foreach(ILibManObject l in allLibMans)
			{
				if(l.MetaObject.ParentObjectGuid == System.Guid.Empty)
				{
					allLibMans.Remove(l);
					allLibMans.Add(l);
					break;
				}
			}
			return allLibMans;
		}
		#endregion

		private static IVisualizationNode[] FindAllVisualizationNodes(ITypeNode[] roots)
		{
			List<IVisualizationNode> lVisNodes = new List<IVisualizationNode>();
			foreach(ITypeNode root in roots)
				FindAllVisualizationNodesRec(root, lVisNodes);
			return lVisNodes.ToArray();
		}

		/// <summary>
		/// Depth-first walk: a visualization node is collected, and its children are searched as
		/// well.
		/// </summary>
		private static void FindAllVisualizationNodesRec(ITypeNode root, List<IVisualizationNode> lVisNodes)
		{
			if(root is IVisualizationNode)
				lVisNodes.Add((IVisualizationNode)root);

			foreach(ITypeNode tn in root)
				FindAllVisualizationNodesRec(tn, lVisNodes);
		}

		private void UpdateVisualization(IVisualObject vobj)
		{
			System.Diagnostics.Debug.Assert(vobj != null, "vobj != null");
			System.Diagnostics.Debug.Assert(vobj.MetaObject != null, "vobj.MetaObject != null");
			System.Diagnostics.Debug.Assert(vobj.MetaObject.IsToModify, "vobj.MetaObject.IsToModify");

			foreach(PELTELOR.ElreVia.VisualElem.IVisualElem vel in vobj.VisualElemList)
			{
				if(vel.IsFrame && vel.FrameInformation is PELTELOR.ElreVia.VisualElem.IVisualFrameInfo3)
				{
					// replace references to visualization names with namespaces
					PELTELOR.ElreVia.VisualElem.IVisualFrameInfo3 vfi = ((PELTELOR.ElreVia.VisualElem.IVisualFrameInfo3)vel.FrameInformation);
					string[] names = new string[vfi.ContainedVisualizations.Length];
					bool bAtLeastOneUpdated = false;
					// Example: with Dialog1 mapped to namespace MyLib, the name becomes
					// MyLib.Dialog1; names not in the map are kept unchanged.
					for(int i = 0; i < vfi.ContainedVisualizations.Length; i++)
					{
						string stVisuNameNew = vfi.ContainedVisualizations[i];
						string stNamespace;
						if(_dictVisuName2Namespace.TryGetValue(stVisuNameNew, out stNamespace))
						{
							stVisuNameNew = string.Format("{0}.{1}", stNamespace, stVisuNameNew);
							bAtLeastOneUpdated = true;
						}
						names[i] = stVisuNameNew;
					}
					
					// Reference names and frame assignments are rewritten only when at least one
					// name received a namespace.
					if(bAtLeastOneUpdated)
					{
						vfi.UpdateReferenceNames(names);
						UpdateFrameElementAssignments(vobj, vel);
					}
				}

				CheckForNecessaryLibraries(vel);
			}
		}
		
		private static void UpdateFrameElementAssignments(IVisualObject vobj, IVisualElem elem)
		{
			IVisualizationNode[] vizNodes = FindAllVisualizationNodes(elem.DescriptionTree.TypeNodes);

			// all match to only one visualization
			bool bUpdatedAtLeastOne = false;
			foreach(IVisualizationNode vizNode in vizNodes)
			{
				IVisualizationNode4 vizNode4 = vizNode as IVisualizationNode4;
				if(vizNode4 == null)
					continue;
				// Obtains a copy of the node holding the children the referenced visualization
				// currently defines, then copies over the values of imported children that match.
				IVisualizationNode2 vizNodeNew = vizNode4.GetDuplicateWithRecentChildren(vobj.MetaObject.ProjectHandle,
					vobj.MetaObject.ParentObjectGuid);

				// loops to children to update properties (Border_enum ...)
				foreach(ITypeNode to in vizNode)
				{
					IBasicTypeNode imported = to as IBasicTypeNode;
					if(imported == null)
						continue;
					
					foreach(ITypeNode tn in vizNodeNew)
					{
						IBasicTypeNode tnNew = tn as IBasicTypeNode;
						if(tnNew == null)
							continue;
						
						// Children match by name, plus the one renamed pair handled by
						// IsSpecialSM3NodeToUpdate; the first match for each imported child takes
						// its value.
						if(tnNew.Name == imported.Name || IsSpecialSM3NodeToUpdate(imported, tnNew))
						{
							tnNew.Value = imported.Value;
							bUpdatedAtLeastOne = true;
							break;
						}
					}
				}
				
				// The flag is declared outside the node loop, so after a first match every later
				// node is also passed to UpdateChildren.
				if(bUpdatedAtLeastOne)
					vizNode4.UpdateChildren(vizNodeNew, elem);
			}
		}
		
		private static bool IsSpecialSM3NodeToUpdate(IBasicTypeNode btnImported, IBasicTypeNode btnNew)
		{
			System.Diagnostics.Debug.Assert(btnImported != null);
			System.Diagnostics.Debug.Assert(btnNew != null);
			
			// Treats an imported m_input_startup child as the counterpart of a new m_startup
			// child, ignoring case.
			return btnImported.Name.Equals("m_input_startup", System.StringComparison.OrdinalIgnoreCase)
				&& btnNew.Name.Equals("m_startup", System.StringComparison.OrdinalIgnoreCase);
		}

		private void CheckForNecessaryLibraries(IVisualElem elem)
		{
			System.Diagnostics.Debug.Assert(elem != null, "elem != null");
			if(_bHaveToAddVisuDialogs)
				return;

			IInputEvent[] events;
			IVisualElem8 elem8 = elem as IVisualElem8;
			// Elements offering IVisualElem8 supply their events directly; others supply them
			// through their input configuration.
			if(elem8 != null)
				events = elem8.InputEvents;
			else
				events = elem.InputConfiguration.InputEvents;

			foreach(IInputEvent inev in events)
			{
				foreach(IInputAction ina in inev.Actions)
				{
					IInputActionReferencesVisualizations IARV = ina as IInputActionReferencesVisualizations;
					// Prefix test on the lower-cased name, so a name such as VisuDialogs.Login
					// matches, as does any name starting with those letters.
					if(IARV != null && IARV.ReferencedVisuNames != null)
						foreach(string stVisuName in IARV.ReferencedVisuNames)
							if(stVisuName != null && stVisuName.ToLowerInvariant().StartsWith("visudialogs"))
							{
								_bHaveToAddVisuDialogs = true;
								return;
							}
				}
			}
		}
		/// <summary>
		/// erstellt Dictionary visuName->namespance
		/// </summary>
		private void FillAvailableLibVisualizations()
		{
			// Maps namespace to project handle; the first library item seen for a namespace wins,
			// and items whose project is not open are skipped.
			Dictionary<string, int> dict = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
			List<ILibManObject> allLibMans = this.BuildLibraryManagerList();

			System.Diagnostics.Debug.Assert(allLibMans != null, "allLibMans != null");
			foreach(ILibManObject libMan in allLibMans)
			{
				foreach(ILibManItem lmi in libMan.GetAllLibraries(/*bDereferenceReferences*/false))
				{
					if(lmi.Namespace != null && !dict.ContainsKey(lmi.Namespace))
					{
						// Add libraryProject with namespace to dictionary
						int handle = this.GetProjectHandleByLibManItem(lmi);
						if(handle >= 0)
							dict.Add(lmi.Namespace, handle);
					}
				}
			}
			foreach(KeyValuePair<string, int> kvp in dict)
			{
				int handle = kvp.Value;
				string stNamespace = kvp.Key;
				
				// Every visualization in that library project is mapped to the namespace; when two
				// libraries share a visualization name, the later assignment overwrites the
				// earlier one.
				foreach(System.Guid g in SystemInstances.ObjectMgr.GetAllObjects(handle))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, g);
					if(typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
						this._dictVisuName2Namespace[mos.Name] = stNamespace;
				}
			}
		}

		private int GetProjectHandleByLibManItem(ILibManItem lmi)
		{
			System.Diagnostics.Debug.Assert(lmi != null, "lmi != null");

			// Returns -1 when no open project has the derived Id.
			string stId = GetProjectIdFromLibManItem(lmi);
			IProject proj = GetProjectById(stId);
			if(proj == null)
				return -1;

			return proj.Handle;
		}

		private string GetProjectIdFromLibManItem(ILibManItem lmi)
		{
			System.Diagnostics.Debug.Assert(lmi != null, "lmi != null");
			IPlaceholderLibManItem lmiPh = lmi as IPlaceholderLibManItem;
			IManagedLibManItem lmiManaged = lmi as IManagedLibManItem;

			// Takes the Id from, in priority order, the placeholder's effective resolution, the
			// managed library, then the item's own name.
			if(lmiPh != null && lmiPh.EffectiveResolution != null)
				return lmiPh.EffectiveResolution.DisplayName;
			else if(lmiManaged != null && lmiManaged.ManagedLibrary != null)
				return lmiManaged.ManagedLibrary.DisplayName;

			return lmi.Name;
		}

		private IProject GetProjectById(string stId)
		{
			// Linear case-insensitive scan that returns the first project with a matching Id.
			foreach(IProject p in SystemInstances.Engine.Projects.Projects)
				if(string.Compare(p.Id, stId, System.StringComparison.OrdinalIgnoreCase) == 0)
					return p;

			return null;
		}
	}
}
