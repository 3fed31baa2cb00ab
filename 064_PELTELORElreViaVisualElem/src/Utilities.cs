#region Using Directives

using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.Versioning;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

#endregion

namespace PELTELOR.ElreVia.VisualElem
{

	/// <summary>
	/// Holds static members only; being abstract, it cannot be instantiated.
	/// </summary>
	internal abstract class Utilities
	{

		private static readonly Guid GUID_TARGET_VISU_LIGHT = new Guid("{53494E0C-D7F0-4C55-98DF-D4005C12C4D8}");

		private static readonly Guid GUID_GLOBALTEXTLISTSEARCHER = new Guid("{3FD0BDD1-F4C3-4E69-B5F6-1C9DE5476845}");

		private static readonly Guid GUID_GLOBALIMAGEPOOLSEARCHER = new Guid("{EEC06958-B52A-493D-AE6B-46BDE39BA11C}");

		public static ITargetVisuLight TargetVisuLight
		{
			get
			{
				object objTargetVisuLight = ComponentManager.Singleton.CreateInstance(GUID_TARGET_VISU_LIGHT);
				// Null when the component cannot be created or does not implement
				// ITargetVisuLight; callers must handle null.
				if (objTargetVisuLight == null || !(objTargetVisuLight is ITargetVisuLight))
				{
					return null;
				}
				else
				{
					return (ITargetVisuLight)objTargetVisuLight;
				}
			}
		}

		#region internal methods used in mctrllb
		/// <summary>
		/// Prüft, ob es bereits eine GlobalTextList für das angegebene Objekt mit der angegebenen ID gibt.
		/// </summary>
		/// <param name="guidOwningObject">Die Guid des Projektes</param>
		/// <param name="stText">Der Name des Textes</param>
		/// <param name="bExists">RETURN: Gibt true, wenn es eine GlobalTextList mit dem Text gibt.</param>
		/// <param name="stId">RETURN: Gibt im Falle von bExists==true die Id des globalen Textes in der globalen Textliste zurück und ansonsten den zu vergebenden eindeutigen Id-String.</param>
		/// <returns>Die Kennung des öffentlichen Objekts oder Guid.Empty, wenn es keines gibt</returns>
		public static Guid GetGlobalTextListGuid(Guid guidOwningObject, string stText, out bool bExists, out string stId)
		{
			// Without a primary project the handle is -1, and only debug builds stop on it.
			int iVisualProjectHandle = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
			System.Diagnostics.Debug.Assert(iVisualProjectHandle >= 0);
			IGlobalTextListSearcher sgTextSearcher = (IGlobalTextListSearcher)ComponentManager.Singleton.CreateInstance(GUID_GLOBALTEXTLISTSEARCHER);
			sgTextSearcher.Initialize(iVisualProjectHandle, guidOwningObject, false);
			IMetaObjectStub mosTextList = sgTextSearcher.SearchForTextList(stText, out bExists, out stId);
			return mosTextList.ObjectGuid;
		}

		/// <summary>
		/// Fügt einen neuen Text in irgendeine globale Textliste ein.
		/// </summary>
		/// <param name="guidOwningObject">Die Guid des Projektes.</param>
		/// <param name="stText">Der einzufügende Text</param>
		/// <param name="textListsToModify">Liste für die von der Utility zum Einfügen von Texten verwendeten IMetaObjects.</param>
		/// <returns>Der Index des Textes in der globalen Textliste oder Null, wenn der Text nicht eingefügt werden konnte</returns>
		public static string AddTextToGlobalTextList(Guid guidOwningObject, string stText, List<IMetaObject> textListsToModify)
		{
			IMetaObject metaObjectForEdit = null;
			string stID = String.Empty;
			bool createMetaObjectForEdit = false;
			bool bExist = false;
			try
			{
				int iVisualProjectHandle = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
				System.Diagnostics.Debug.Assert(iVisualProjectHandle >= 0);
				Guid globalTextListGuid = GetGlobalTextListGuid(guidOwningObject, stText, out bExist, out stID);

				if (textListsToModify != null)
				{
					createMetaObjectForEdit = true;
					foreach (IMetaObject metaObject in textListsToModify)
					{
						// An object already in the caller's list is reused only if it is the same
						// text list and still open for modification. This avoids opening one text
						// list twice within a batch.
						if (metaObject.ObjectGuid == globalTextListGuid && metaObject.IsToModify)
						{
							createMetaObjectForEdit = false;
							metaObjectForEdit = metaObject;
							break;
						}
					}
				}
				else
				{
					createMetaObjectForEdit = true;
				}

				if (createMetaObjectForEdit)
				{
					metaObjectForEdit = SystemInstances.ObjectMgr.GetObjectToModify(iVisualProjectHandle, globalTextListGuid);
				}
			}
			catch (Exception ex)
			{
				IMessageCategory msgCategory = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
				string stMessage = String.Format(Strings.ModifyingGlobalTextListFailed_Pattern, ex.Message);
				SystemInstances.MessageStorage.AddMessage(msgCategory, new VisualMessage(Severity.Error, stMessage, guidOwningObject));
				if (!bExist)
					stID = null;
			}

			if (metaObjectForEdit != null)
			{
				try
				{
					IGlobalTextListObject glTextObj = (IGlobalTextListObject)metaObjectForEdit.Object;
					stID = glTextObj.AddText(stText);
				}
				finally
				{
					// Ownership rule: without a caller list, the object is stored back at once,
					// even if AddText throws. With a list, only objects opened here are appended,
					// and the caller must store them. Objects found in the list stay the caller's.
					if (textListsToModify == null)
					{
						SystemInstances.ObjectMgr.SetObject(metaObjectForEdit, true, null);
					}
					else
					{
						if (createMetaObjectForEdit)
						{
							textListsToModify.Add(metaObjectForEdit);
						}
					}
				}
			}
			return stID;
		}

		/// <summary>
		/// Prüft, ob es bereits einen globalen Imagepool für das angegebene Objekt mit der angegebenen Datei gibt.
		/// </summary>
		/// <param name="guidOwningObject">Die Guid des Projektes</param>
		/// <param name="stFileName">Der Name der Datei</param>
		/// <param name="bExists">RETURN: Gibt true, wenn es einen globalen Imagepool für die Datei gibt.</param>
		/// <param name="stId">RETURN: Gibt im Falle von bExists==true die Id des globalen Images im globalen Imagepool zurück und ansonsten den zu vergebenden eindeutigen Id-String.</param>
		/// <returns>Die Kennung des öffentlichen Objekts  oder Guid.Empty, wenn es keines gibt</returns>
		public static Guid GetGlobalImagePoolGuid(Guid guidOwningObject, string stFileName, out bool bExists, out string stId)
		{
			int iVisualProjectHandle = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
			System.Diagnostics.Debug.Assert(iVisualProjectHandle >= 0);
			IGlobalImagePoolSearcher sgImagePoolSearcher = (IGlobalImagePoolSearcher)ComponentManager.Singleton.CreateInstance(GUID_GLOBALIMAGEPOOLSEARCHER);
			sgImagePoolSearcher.Initialize(iVisualProjectHandle, guidOwningObject, false);
			IMetaObjectStub mosImagePool = sgImagePoolSearcher.SearchForImagePool(stFileName, out bExists, out stId);
			return mosImagePool.ObjectGuid;
		}

		/// <summary>
		/// Fügt eine neue Datei in einen globalen Imagepool ein.
		/// </summary>
		/// <param name="guidOwningObject">Die Guid des Projektes.</param>
		/// <param name="stFileName">Die einzufügende Datei</param>
		/// <returns>Die Id des Images im globalen Imagepool oder ein leerer String, wenn es nicht eingefügt werden konnte</returns>
		public static string AddGlobalImagePoolItem(Guid guidOwningObject, string stFileName)
		{
			IMetaObject metaGlImagePool = null;
			string stId = String.Empty;
			try
			{
				int iVisualProjectHandle = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
				System.Diagnostics.Debug.Assert(iVisualProjectHandle >= 0);
				bool bExist;
				Guid guidGlobalImagePool = GetGlobalImagePoolGuid(guidOwningObject, stFileName, out bExist, out stId);
				// A file that is already pooled returns its existing id without opening any pool
				// for modification.
				if (bExist)
				{
					return stId;
				}
				metaGlImagePool = SystemInstances.ObjectMgr.GetObjectToModify(iVisualProjectHandle, guidGlobalImagePool);
			}
			catch (Exception ex)
			{
				IMessageCategory msgCategory = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
				string stMessage = String.Format(Strings.ModifyingGlobalImagePoolFailed_Pattern, ex.Message);
				SystemInstances.MessageStorage.AddMessage(msgCategory, new VisualMessage(Severity.Error, stMessage, guidOwningObject));
				stId = String.Empty;
			}
			if (metaGlImagePool != null)
			{
				try
				{
					IGlobalImagePoolObject TextObj = (IGlobalImagePoolObject)metaGlImagePool.Object;
					IImagePoolItem item = TextObj.AddImagePoolItem(stFileName);
					stId = item.ID;
				}
				finally
				{
					SystemInstances.ObjectMgr.SetObject(metaGlImagePool, true, null);
				}
			}
			return stId;
		}

		public static string GetFullVisuname(IMetaObjectStub mosVisu)
		{
			// Uses the stub's own project and parent as the search context.
			return GetFullVisuname(mosVisu, mosVisu.ProjectHandle, mosVisu.ParentObjectGuid);
		}

		public static string GetFullVisuname(IMetaObjectStub mosVisu, int iSearchingProjectHandle, Guid gdSearchApplication)
		{
			if (mosVisu == null)
			{
				throw new ArgumentNullException("mosVisu");
			}
			else if (!(typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType)))
			{
				throw new ArgumentException("mosVisu");
			}
			string stResult = mosVisu.Name;
			IVisualObjectSearchAlgorithms2 voa = (IVisualObjectSearchAlgorithms2)ComponentManager.Singleton.CreateInstance(Guids.VisualObjectSearchAlgorithms);
			// The path depends on the searching project and application, so one visualization can
			// get different names in different contexts. GetAllDialogs relies on this.
			stResult = voa.GetVisualizationPathWithContext(mosVisu.ProjectHandle, mosVisu.ObjectGuid, iSearchingProjectHandle, gdSearchApplication);
			return stResult;
		}
		#endregion

		#region internal methods used in mctrldlg
		/// <summary>
		/// Returns the Id-String of an IPropertyViewNode instance
		/// </summary>
		internal static string GetKey(IPropertyViewNode propertyViewNode)
		{
			IPropertyViewNode3 node = propertyViewNode as IPropertyViewNode3;

			// Nodes without IPropertyViewNode3 have no id and yield an empty string.
			if (node != null)
				return node.GetId();

			return string.Empty;
		}

		internal static readonly string ATTRIBUTE_PERMANENTLY_INVISIBLE = "PermanentlyInvisible";

		internal static void SetNodeVisible(ITypeNode node, bool bVisible)
		{
			// Only nodes whose attributes are TypeNodeAttributes are changed. The recursion also
			// stops there, so a node with other attribute types shields its whole subtree.
			if (node.Attributes is TypeNodeAttributes)
			{
				TypeNodeAttributes typeNodeAttributes = node.Attributes as TypeNodeAttributes;

				if (bVisible)
				{
					// do not remove visible attribute, if the node is really permanently invisible
					if (!(typeNodeAttributes.HasAttribute(ATTRIBUTE_PERMANENTLY_INVISIBLE)))
					{
						typeNodeAttributes.RemoveAttribute("Visible");
					}
				}
				else
				{
					// Hiding a node that already carries Visible=false marks it
					// PermanentlyInvisible, so a later SetNodeVisible(true) leaves it hidden. This
					// check must run before Visible is set below; otherwise every hidden node
					// would look permanently hidden. Hiding the same node twice through this
					// method therefore also makes it permanent, and nothing here removes the
					// marker.
					if (typeNodeAttributes.HasAttribute("Visible") && typeNodeAttributes.GetAttributeValue("Visible").ToLowerInvariant().Equals("false"))
					{
						typeNodeAttributes.AddAttribute(ATTRIBUTE_PERMANENTLY_INVISIBLE, "true");
					}
					typeNodeAttributes.AddAttribute("Visible", "false");
				}

				int iCount = node.ChildCount;
				for (int i = 0; i < iCount; ++i)
				{
					SetNodeVisible(node.GetChild(i), bVisible);
				}
			}
		}

		internal static void SetNodeAndChildrenVisible(ITypeNode node, bool bVisible)
		{
			// Unlike SetNodeVisible, this does not recurse and ignores PermanentlyInvisible.
			// VisibleChildren covers the subtree, and showing removes both attributes
			// unconditionally.
			if (node.Attributes is TypeNodeAttributes)
			{
				TypeNodeAttributes typeNodeAttributes = node.Attributes as TypeNodeAttributes;

				if (bVisible)
				{
					typeNodeAttributes.RemoveAttribute("Visible");
					typeNodeAttributes.RemoveAttribute("VisibleChildren");
				}
				else
				{
					typeNodeAttributes.AddAttribute("Visible", "false");
					typeNodeAttributes.AddAttribute("VisibleChildren", "false");
				}
			}
		}

		private static readonly string ATTRIBUTE_PERMANENTLY_DISABLED = "PermanentlyDisabled";

		internal static void SetNodeEnabled(ITypeNode node, bool bEnable)
		{
			if (node.Attributes is TypeNodeAttributes)
			{
				TypeNodeAttributes typeNodeAttributes = node.Attributes as TypeNodeAttributes;

				if (bEnable)
				{
					// do not remove editable attribute, if the node is really permanently disabled
					if (!(typeNodeAttributes.HasAttribute(ATTRIBUTE_PERMANENTLY_DISABLED)))
					{
						typeNodeAttributes.RemoveAttribute("Editable");
					}
				}
				else
				{
					// Same rule as for visibility: a node already Editable=false gets
					// PermanentlyDisabled before being disabled, so re-enabling keeps it
					// read-only. Disabling twice has the same effect.
					if (typeNodeAttributes.HasAttribute("Editable") && typeNodeAttributes.GetAttributeValue("Editable").ToLowerInvariant().Equals("false"))
					{
						typeNodeAttributes.AddAttribute(ATTRIBUTE_PERMANENTLY_DISABLED, "true");
					}
					typeNodeAttributes.AddAttribute("Editable", "false");
				}

				int iCount = node.ChildCount;
				for (int i = 0; i < iCount; ++i)
				{
					SetNodeEnabled(node.GetChild(i), bEnable);
				}
			}
		}
		#endregion

		#region internal methods used in mctrldlp, mvisustudio
		public static readonly Guid VisualPropertyGuid = new Guid("{477D844B-9B2A-407E-90A4-D36FD6DDE2FC}");

		/// <summary>
		/// Liefert die Guid-Stubs aller verfügbaren Visus im Projekt,
		/// gruppiert nach den Applications.
		/// </summary>
		/// <returns>Die IMetaObjectStub-Array aller verfügbaren Visus im Projekt.</returns>
		public static IMetaObjectStub[] GetAllVisualizationStubs()
		{
			ArrayList alStubs = new ArrayList();
			IProjects projectList = SystemInstances.Engine.Projects;
			// Covers every open project, not only the primary one. Order follows projects, then
			// objects.
			foreach (IProject prj in projectList.Projects)
			{
				Guid[] avisusGuids = SystemInstances.ObjectMgr.GetAllObjects(prj.Handle);
				foreach (Guid guidVisu in avisusGuids)
				{
					IMetaObjectStub mosVisu = SystemInstances.ObjectMgr.GetMetaObjectStub(prj.Handle, guidVisu);

					if (typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType))
					{
						alStubs.Add(mosVisu);
					}
				}
			}

			IMetaObjectStub[] retVal = new IMetaObjectStub[alStubs.Count];
			alStubs.CopyTo(retVal);

			return retVal;
		}
		#endregion

		#region internal methods used in mctrldlp
		// keine Unterscheidung UmlaufPhase, Task, Global-Var
		internal static IVisualInterfaceVariable[] DetermineDialogParameters(string stDialogName, int projectHandle, System.Guid callingObject)
		{
			bool visuFound;
			return DetermineDialogParameters(stDialogName, projectHandle, callingObject, out visuFound);
		}

		internal static IVisualInterfaceVariable[] DetermineDialogParameters(string stDialogName, int projectHandle, System.Guid callingObject, out bool visuFound)
		{
			IVisualInterfaceVariable[] aviRet = new IVisualInterfaceVariable[0];;
			IMetaObjectStub mos = FindDialog(stDialogName, projectHandle, callingObject);

			visuFound = false;

			// An empty array is returned, never null. visuFound tells "no such dialog" apart from
			// "dialog without parameters".
			if (mos != null)
			{
				IMetaObject metaDlg = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				_visualInterfaceService.Initialize((IVisualObject)metaDlg.Object);
				aviRet = _visualInterfaceService.GetVariables(GetVariablesRequest.OnlyDialogRelevant);

				visuFound = true;
			}

			return aviRet;
		}

		internal static IVisualInterfaceVariable[] DetermineDialogParametersObsolete(string stDialogName)
		{
            IVisualInterfaceVariable [] aviRet = new IVisualInterfaceVariable[0];;
            IMetaObjectStub mos = FindDialogObsolete(stDialogName);

            if (mos != null)
            {
                IMetaObject metaDlg = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                _visualInterfaceService.Initialize((IVisualObject)metaDlg.Object);
                aviRet = _visualInterfaceService.GetVariables(GetVariablesRequest.OnlyDialogRelevant);
            }

            return aviRet;
		}

		private static IMetaObjectStub FindDialog(string stDialogName, int projectHandle, Guid callingObject)
		{
			// A context-aware search runs only when this flag is set and the handle is valid. If
			// it runs and finds nothing, null is returned without the name-based fallback. The
			// fallback runs only when the flag is unset, the handle is negative, or the search
			// component does not implement IVisualObjectSearchAlgorithms2.
			if (CompilerVersions.GE_V35_4 && projectHandle >= 0)
			{
				IVisualObjectSearchAlgorithms2 searchAlgorithms = ComponentManager.Singleton.CreateInstance(Guids.VisualObjectSearchAlgorithms) as IVisualObjectSearchAlgorithms2;

				if (searchAlgorithms != null)
				{
					Guid guidAppFromVisu = DeriveAppGuidFromObjectGuid(projectHandle, callingObject);
					int foundVisuProjectHandle = 0;
					Guid foundVisuGuid = new Guid();

					if (searchAlgorithms.FindVisualization(
						stDialogName,
						projectHandle,
						guidAppFromVisu,
						out foundVisuProjectHandle,
						out foundVisuGuid))
					{
						return SystemInstances.ObjectMgr.GetMetaObjectStub(foundVisuProjectHandle, foundVisuGuid);
					}
					else
					{
						return null;
					}
				}
			}

			return FindDialogObsolete(stDialogName);
		}

		private static Guid DeriveAppGuidFromObjectGuid(int projectHandle, Guid objectGuid)
		{
			// An application guid is derived only for the primary project, or when no primary
			// project exists. Other projects yield Guid.Empty, which leaves the search without an
			// application context.
			if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle != projectHandle)
			{
				return Guid.Empty;
			}

			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
			System.Diagnostics.Debug.Assert(mos != null, "mos != null");

			return mos.ParentObjectGuid;
		}

		private static IMetaObjectStub FindDialogObsolete(string stDialogName)
		{
			IMetaObjectStub[] visuStubs = GetAllVisualizationStubs();

			if (visuStubs != null && 0 < visuStubs.Length)
			{
				bool fFound = false;
				int j = 0;
				while (!fFound && j < visuStubs.Length)
				{
					string stFullVisuName = Utilities.GetFullVisuname(visuStubs[j]);

					// Comparison is ordinal and case-sensitive, and the first match in stub order
					// wins.
					if (stDialogName.Equals(stFullVisuName))
					{
						fFound = true;
					}
					else
					{
						j++;
					}
				}

				if (fFound)
				{
					return visuStubs[j];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns all Dialogs currently known in the current project
		/// </summary>
		/// <returns>Dialog Names</returns>
		public static string[] GetAllDialogs(int searchType)
		{
			return Utilities.GetAllDialogs(searchType, false);
		}

		public static string[] GetAllDialogs(int searchType, bool bFromAllApplications)
		{
			IMetaObjectStub[] visuStubs = Utilities.GetAllVisualizationStubs();
			Dictionary<string, object> dict = new Dictionary<string, object>();

			int primaryProject = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
			List<Guid> appGuids = new List<Guid>();
			if (bFromAllApplications && primaryProject != -1)
			{
				foreach (Guid objGuid in SystemInstances.ObjectMgr.GetAllObjects(primaryProject))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(primaryProject, objGuid);
					if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
					{
						appGuids.Add(objGuid);
					}
				}
			}

			foreach (IMetaObjectStub mosVisu in visuStubs)
			{
				IVisualProperty visuProp = mosVisu.GetProperty(VisualPropertyGuid) as IVisualProperty;
				if (visuProp != null && visuProp.UsageType != VisualUsageType.None)
				{
					// searchType is compared against DialogSearchType values, and visualizations
					// with usage None are never dialogs.
					if (searchType == DialogSearchType.AllDialogs
						|| (searchType == DialogSearchType.OnlyNumpadsKeypads && visuProp.UsageType == VisualUsageType.NumpadKeypad)
						|| (searchType == DialogSearchType.AllWithoutNumpadsKeypads && visuProp.UsageType != VisualUsageType.NumpadKeypad)
						)
					{
						IList<string> visuNames;

						if (primaryProject == -1 || !bFromAllApplications)
						{
							visuNames = new string[] { Utilities.GetFullVisuname(mosVisu) };
						}
						else
						{
							visuNames = new List<string>();

							foreach (Guid appGuid in appGuids)
							{
								string visuNameWithPrefix = GetFullVisuname(mosVisu, primaryProject, appGuid);
								// Names with two or more dots are skipped: "Dlg" and "App.Dlg"
								// pass, "Lib.App.Dlg" does not.
								if (visuNameWithPrefix.Contains("."))
								{
									int point1 = visuNameWithPrefix.IndexOf(".");
									int point2 = visuNameWithPrefix.IndexOf(".", point1 + 1);
									if (point2 > -1) continue;
								}

								// From projects other than the primary, only prefixed names are
								// kept, which requires at least one dot.
								if (mosVisu.ProjectHandle == primaryProject || visuNameWithPrefix.Contains("."))
								{
									visuNames.Add(visuNameWithPrefix);
								}
							}
						}
						
						foreach (string visuName in visuNames)
						{
							// Names containing any of these substrings are never offered as
							// dialogs.
							if (!visuName.Contains("VUM_UserManagement") && !visuName.Contains("VUM_Login") && !visuName.Contains("VUM_ChangePassword"))
							{
								// The dictionary serves as a set: a name reachable from several
								// applications or projects is listed once.
								dict[visuName] = null;
							}
						}
					}
				}
			}
			List<String> retList = new List<String>(dict.Keys);

			// Sorting uses the default string comparer of the current culture.
			retList.Sort();

			return retList.ToArray();
		}
		#endregion

		#region public methods used in mctrlvis, mctrldat, mctrlini
		public static IMetaObjectStub FindMetaObjectStubInAllProjects(Guid guid)
		{
			IObjectManager mgr = SystemInstances.ObjectMgr;
			IProjects projects = SystemInstances.Engine.Projects;

			// The primary project is searched first, so when a guid exists in several projects the
			// primary project's stub wins.
			if (projects.PrimaryProject != null && mgr.ExistsObject(projects.PrimaryProject.Handle, guid))
			{
				return mgr.GetMetaObjectStub(projects.PrimaryProject.Handle, guid);
			}

			foreach (IProject proj in projects.Projects)
			{
				if (mgr.ExistsObject(proj.Handle, guid))
				{
					return mgr.GetMetaObjectStub(proj.Handle, guid);
				}
			}

			return null;
		}

		public static IMetaObjectStub FindMetaObjectStubInAllProjects(string stObjectName)
		{
			IObjectManager mgr = SystemInstances.ObjectMgr;
			IProjects projects = SystemInstances.Engine.Projects;

			Guid[] guids = projects.PrimaryProject == null ? new Guid[0] : mgr.GetAllObjects(projects.PrimaryProject.Handle, stObjectName);

			foreach (Guid objGuid in guids)
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projects.PrimaryProject.Handle, objGuid);
				// Only visual objects count. Other objects with the same name are passed over, and
				// the primary project is searched first.
				if (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
				{
					return mos;
				}
			}

			foreach (IProject proj in projects.Projects)
			{
				guids = mgr.GetAllObjects(proj.Handle, stObjectName);
				foreach (Guid guid in guids)
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, guid);
					if (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
					{
						return mos;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the Template of an ITypeNode having been a DynamicArrayNode 
		/// at the place where the ITypeNode is in the tree. Prerequisite for
		/// this is, that the tree contains only definition nodes, i.e. the
		/// IDynamicArrayNode must not have a child!
		/// </summary>
		/// <param name="tnToSearchFor">
		/// The ITypeNode which was a child of a formerly existing IDynamicArrayNode.
		/// </param>
		/// <param name="tnToSearchIn">The ITypeNodes representing a structure of variables.</param>
		/// <param name="stPath">The path of the TypeNode to search for.</param>
		/// <returns>The template of the DynamicArrayNode or null if no matching IDynamicArrayNode was found.</returns>
		public static ITypeNode FindTemplateNode(ITypeNode tnToSearchFor, ITypeNode[] tnToSearchIn, string stPath)
		{
			System.Diagnostics.Debug.Assert(tnToSearchFor.Parent != null, "tnToSearchFor.Parent != null");
			List<ITypeNode> templateNodes = new List<ITypeNode>();
			FindNodesByNameAndType(tnToSearchFor, tnToSearchIn, templateNodes);

			bool multipleSimilarTemplateNodesFound = false;
			ITypeNode foundTemplateNode = null;
			foreach (ITypeNode templateNode in templateNodes)
			{
				// Candidates must match name and runtime type, and their parent must have the same
				// name. More than one such candidate is treated as ambiguous, and zero candidates
				// also give null.
				if (templateNode.Parent.Name == tnToSearchFor.Parent.Name)
				{
					if (foundTemplateNode != null)
					{
						multipleSimilarTemplateNodesFound = true;
					}
					else
					{
						foundTemplateNode = templateNode;
					}
				}
			}
			if (multipleSimilarTemplateNodesFound) return null;

			DynamicArrayNode darrNode = foundTemplateNode as DynamicArrayNode;
			if (darrNode != null)
			{
				return darrNode.ChildTemplate;
			}
			else
			{
				return null;
			}

		}

		/// <summary>
		/// Recursive method to find all ITypeNode's with the same name and type as 
		/// the ITypeNode given.
		/// </summary>
		/// <param name="tnToSearchFor">The ITypeNode to search for.</param>
		/// <param name="tnsToSearchIn">The IEnumerables in which to search.</param>
		/// <param name="lstFoundNodes">The list in which to put the results.</param>
		private static void FindNodesByNameAndType(ITypeNode tnToSearchFor, System.Collections.IEnumerable tnsToSearchIn, List<ITypeNode> lstFoundNodes)
		{
			System.Diagnostics.Debug.Assert(tnToSearchFor != null, "tnToSearchFor != null");
			System.Diagnostics.Debug.Assert(tnsToSearchIn != null, "tnsToSearchIn != null");
			System.Diagnostics.Debug.Assert(lstFoundNodes != null, "lstFoundNodes != null");

			foreach (ITypeNode tnCurrent in tnsToSearchIn)
			{
				if (tnCurrent.Name == tnToSearchFor.Name && tnCurrent.GetType() == tnToSearchFor.GetType())
				{
					lstFoundNodes.Add(tnCurrent);
				}
				// Recursion enumerates a node's children, so matches are searched below as well,
				// and every node in the forest is visited.
				FindNodesByNameAndType(tnToSearchFor, tnCurrent, lstFoundNodes);
			}
		}
		#endregion

		#region internal methods used in mctrldat, mctrlini
		public static TypeNode FindEquivalentTypeNodeByNameAndType(System.Collections.ICollection tns, TypeNode tnToSearchFor)
		{
			foreach (TypeNode tn in tns)
			{
				// Only the top level is searched, with a case-insensitive name and the exact
				// runtime type. The first match is returned.
				if (String.Compare(tn.Name, tnToSearchFor.Name, StringComparison.OrdinalIgnoreCase) == 0
					&& tn.GetType() == tnToSearchFor.GetType())
				{
					return tn;
				}
			}

			return null;
		}

		public static ITypeNode[] FindTypeNodesByPath(ITypeNode typeNode, string sPath)
		{
			ArrayList alRet = new ArrayList();

			if (sPath != null)
			{
				// The search starts at the children, so typeNode itself is never matched. Path
				// comparison is ordinal and case-sensitive. A null path gives an empty array.
				foreach (ITypeNode tnCurrent in typeNode)
				{
					FindTypeNodesByPath(tnCurrent, sPath, alRet);
				}
			}

			ITypeNode[] aRet = new ITypeNode[alRet.Count];
			alRet.CopyTo(aRet);

			return aRet;
		}

		private static void FindTypeNodesByPath(ITypeNode typeNode, string sPath, ArrayList alRet)
		{
			System.Diagnostics.Debug.Assert(null != alRet);

			if (typeNode.CompletePath.Equals(sPath))
			{
				alRet.Add(typeNode);
			}

			foreach (ITypeNode tnCurrent in typeNode)
			{
				FindTypeNodesByPath(tnCurrent, sPath, alRet);
			}
		}

		public static ITypeNode[] FindTypeNodesByPathSuffix(ITypeNode typeNode, string sPathSuffix)
		{
			ArrayList alRet = new ArrayList();

			if (sPathSuffix != null)
			{
				// Suffix matching is not segment-aware: "b" matches both "a.b" and "ab".
				// EndsWith(string) compares with the current culture.
				foreach (ITypeNode tnCurrent in typeNode)
				{
					FindTypeNodesByPathSuffix(tnCurrent, sPathSuffix, alRet);
				}
			}

			ITypeNode[] aRet = new ITypeNode[alRet.Count];
			alRet.CopyTo(aRet);

			return aRet;
		}

		private static void FindTypeNodesByPathSuffix(ITypeNode typeNode, string sPathSuffix, ArrayList alRet)
		{
			System.Diagnostics.Debug.Assert(null != alRet);

			if (typeNode.CompletePath.EndsWith(sPathSuffix))
			{
				alRet.Add(typeNode);
			}

			foreach (ITypeNode tnCurrent in typeNode)
			{
				FindTypeNodesByPathSuffix(tnCurrent, sPathSuffix, alRet);
			}
		}

		public static ITypeNode FindRoot(ITypeNode typeNode)
		{
			if (typeNode.Parent == null)
			{
				return typeNode;
			}

			return FindRoot(typeNode.Parent);
		}


		public static ITypeNode[] FindTypeNodesByAttribute(ITypeNode tn, string stAttr)
		{
			ArrayList alRet = new ArrayList();

			if (stAttr != null)
			{
				// Unlike the path searches, tn itself is included.
				if (tn.Attributes.HasAttribute(stAttr))
				{
					alRet.Add(tn);
				}
				foreach (ITypeNode child in tn)
				{
					FindTypeNodesByAttribute(child, stAttr, alRet);
				}
			}

			ITypeNode[] aRet = new ITypeNode[alRet.Count];
			alRet.CopyTo(aRet);

			return aRet;
		}

		public static ITypeNode[] FindTypeNodesByAttribute(ITypeNodeTree tnt, string stAttr)
		{
			ArrayList alRet = new ArrayList();

			if (stAttr != null && tnt != null)
			{
				foreach (ITypeNode tn in tnt.TypeNodes)
				{
					FindTypeNodesByAttribute(tn, stAttr, alRet);
				}
			}

			ITypeNode[] aRet = new ITypeNode[alRet.Count];
			alRet.CopyTo(aRet);

			return aRet;
		}

		private static bool NodeHasAttribute(ITypeNode node, CommonAttributes ca, uint currentLanguagemodelVersion, string stAttr)
		{
			TypeNodeAttributes2 nodeAttr_L2 = node.Attributes as TypeNodeAttributes2;
			if (nodeAttr_L2 != null)
			{
				bool bPreferCommonAttribute;
				bool bHasCa = nodeAttr_L2.HasAttribute(ca, currentLanguagemodelVersion, out bPreferCommonAttribute);
				// The version-aware answer is used only when the attributes do not prefer the
				// common attribute. Otherwise the plain attribute name decides.
				if (!bPreferCommonAttribute)
				{
					return bHasCa;
				}
			}

			return node.Attributes.HasAttribute(stAttr);
		}

		private static void FindTypeNodesByCommonAttribute(ITypeNode tn, CommonAttributes ca, uint currentLanguageModelVersion, string stAttr, List<ITypeNode> ret)
		{
			System.Diagnostics.Debug.Assert(ret != null, "ret != null");
			System.Diagnostics.Debug.Assert(tn != null, "tn != null");

			if (NodeHasAttribute(tn, ca, currentLanguageModelVersion, stAttr))
			{
				ret.Add(tn);
			}

			foreach (ITypeNode child in tn)
			{
				FindTypeNodesByCommonAttribute(child, ca, currentLanguageModelVersion, stAttr, ret);
			}
		}

		public static ITypeNode[] FindTypeNodesByCommonAttribute(ITypeNodeTree tnt, CommonAttributes ca, uint currentLanguageModelVersion, string stAttr)
		{
			List<ITypeNode> ret = new List<ITypeNode>();

			if (stAttr != null && tnt != null)
			{
				foreach (ITypeNode tn in tnt.TypeNodes)
				{
					FindTypeNodesByCommonAttribute(tn, ca, currentLanguageModelVersion, stAttr, ret);
				}
			}

			return ret.ToArray();
		}


		public static Guid GetApplicationGuidFromVisuGuid(Guid visuObjGuid)
		{
			IMetaObjectStub objSearch = FindMetaObjectStubInAllProjects(visuObjGuid);
			if (objSearch != null)
			{
				return objSearch.ParentObjectGuid;
			}
			return Guid.Empty;
		}

		public static Guid GetApplicationGuid(int nProjectHandle, Guid objectGuid)
		{
			// A negative handle or an empty guid never resolves.
			if (nProjectHandle < 0 || objectGuid == Guid.Empty)
			{
				return Guid.Empty;
			}
			// Walks up the parent chain until an application object is found. It stops at an empty
			// parent guid or a missing stub and then returns Guid.Empty.
			for (IMetaObjectStub mosNext = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid); mosNext != null; mosNext = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mosNext.ParentObjectGuid))
			{
				if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mosNext.ObjectType))
				{
					return mosNext.ObjectGuid;
				}
				if (mosNext.ParentObjectGuid == Guid.Empty)
				{
					break;
				}
			}
			return Guid.Empty;
		}

		public static ScaleType DetermineFrameType(ITypeNodeTree tnt)
		{
			ITypeNode[] tns = FindTypeNodesByAttribute(tnt, "ScaleType");

			// Only the first node carrying ScaleType, in depth-first order, decides. Matching is
			// case-insensitive, and any other value or a non-string value gives Dynamic.
			if (tns.Length > 0 && tns[0] is IBasicTypeNode && ((IBasicTypeNode)tns[0]).Value is string)
			{
				IBasicTypeNode btn = tns[0] as IBasicTypeNode;
				string value = (string)btn.Value;

				if (string.Compare(value, "ANISOTROPIC", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return ScaleType.Anisotropic;
				}
				else if (string.Compare(value, "FIXED", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return ScaleType.Fixed;
				}
			}

			return ScaleType.Dynamic;
		}

		/// <summary>
		/// Checks the given array, if it is a dynamic array, or not. 
		/// A dynamic array exists only if there is a IDynamicArrayNode and and IBasicTypeNode in this children.
		/// If this condition was checked, the IBasicTypeNode will set to the CounterNode from the IDynamicArrayNode.
		/// If there is only one child in the array, this check will ignored -> becase the child can not 
		/// be an IDynamicArrayNode and a IBasicTypeNode together. A conclusion that it is a dynamic array, is not 
		/// possible because it can be a static array AND a basic type node.
		/// </summary>
		/// <param name="tns">The array, that children should check.</param>
		public static void CheckForDynamicArray(TypeNode[] tns)
		{
			// we need two children: One BasicTypeNode, which describes the actual dimension of the Array and one
			// DynamicArrayNode which describes the Template within the array
			// otherwise it is no dynamic array because dynamic arrays in ELREVIA have exactly two childs only
			if (tns.Length != 2)
			{
				return;
			}

			IBasicTypeNode counter = null;
			ArrayList stuffToFix = new ArrayList();

			for (int i = 0; i < tns.Length; i++)
			{
				if (tns[i] is IBasicTypeNode)
				{
					if (counter != null)
					{
						return;
					}

					counter = (IBasicTypeNode)tns[i];
				}
				else if (tns[i] is IDynamicArrayNode)
				{
					stuffToFix.Add((IDynamicArrayNode)tns[i]);
				}
			}

			// dynamic arrays must contain the basic type node, which is buried in the DynamicArrayNode
			// during compilation, the CounterNode is not set
			if (counter != null && stuffToFix.Count > 0)
			{
				foreach (IDynamicArrayNode darr in stuffToFix)
				{
					darr.CounterNode = counter;
				}
			}
		}

		/// <summary>
		/// Searches an ITypeNode tree to find the ITypeNode, which
		/// might represent a datatype.
		/// </summary>
		/// <param name="tnRoot">The root node of the ITypeNode tree.</param>
		/// <param name="stNames">contains two values (the datatype name and the BaseDataSource)</param>
		/// <returns>Returns the TypeNode pointed by the two names of the path</returns>
		public static ITypeNode FindTypeNodeByPath(ITypeNode tnRoot, string[] stNames)
		{
			if (tnRoot == null || stNames == null || stNames.Length == 0)
			{
				return null;
			}

			// Names are matched case-insensitively, one path element per tree level. The first
			// child subtree that resolves the remainder wins.
			if (stNames.Length == 1 && string.Compare(tnRoot.Name, stNames[0], StringComparison.OrdinalIgnoreCase) == 0)
			{
				return tnRoot;
			}

			System.Diagnostics.Debug.Assert(stNames.Length > 0);

			if (string.Compare(stNames[0], tnRoot.Name, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return null;
			}

			string[] stRemainder = new string[stNames.Length - 1];
			Array.Copy(stNames, 1, stRemainder, 0, stNames.Length - 1);

			foreach (ITypeNode tnChild in tnRoot)
			{
				ITypeNode tnFound = FindTypeNodeByPath(tnChild, stRemainder);
				if (tnFound != null)
				{
					return tnFound;
				}
			}

			return null;
		}

		/// <summary>
		/// Recursively collects all ITypeNodes having the attribute stAttr
		/// </summary>
		/// <param name="tn"></param>
		/// <param name="stAttr"></param>
		/// <param name="alRet"></param>
		private static void FindTypeNodesByAttribute(ITypeNode tn, string stAttr, ArrayList alRet)
		{
			System.Diagnostics.Debug.Assert(alRet != null);

			if (tn.Attributes.HasAttribute(stAttr))
			{
				alRet.Add(tn);
			}

			foreach (ITypeNode child in tn)
			{
				FindTypeNodesByAttribute(child, stAttr, alRet);
			}
		}

		public static IPropertyViewNode CreatePropertyViewNode(string stName, string stDesc, string stCategory, PropertyViewAccess access, PropertyViewType type, object dataObject, object tag)
		{
			// Null texts and a null data object become empty strings, so the item never holds null
			// for them.
			if (stName == null)
			{
				stName = string.Empty;
			}
			if (stDesc == null)
			{
				stDesc = string.Empty;
			}
			if (stCategory == null)
			{
				stCategory = string.Empty;
			}
			if (dataObject == null)
			{
				dataObject = string.Empty;
			}

			IPropertyViewNodeItemFactory ivnif = (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory);

			IPropertyViewItem pvi = ivnif.CreatePropertyViewItem();
			System.Diagnostics.Debug.Assert(pvi != null);
			IPropertyViewNode pvn = ivnif.CreatePropertyViewNode();
			System.Diagnostics.Debug.Assert(pvn != null);

			// Die Id muss nach dem PropertyViewNode, wenn dieser Nodes 
			// enthalten kann, aber noch bevor der Clone dieses Nodes erzeugt wird, gesetzt sein.
			if (pvn is IPropertyViewNode3)
			{
				((IPropertyViewNode3)pvn).SetId(stName);
			}

			pvi.Name = stName;
			pvi.Description = stDesc;
			pvi.Category = stCategory;
			pvi.Access = access;
			pvi.Type = type;
			pvi.DataObject = dataObject;
			pvi.Tag = tag;
			pvn.Item = pvi;

			if (pvn is IPropertyViewNode4)
			{
				((IPropertyViewNode4)pvn).AdditionalFlag |= 1;
			}

			return pvn;
		}

		public static long CalculateCrc32(string st)
		{
			byte[] trainer = new byte[st.Length];
			System.Diagnostics.Debug.Assert(st != null);
			PELTELOR.ElreVia.Compression.Checksums.Crc32 crc = new PELTELOR.ElreVia.Compression.Checksums.Crc32();

			char[] sc = st.ToCharArray();
			int i;
			// Each char keeps only its low 8 bits: 'A' (U+0041) gives 0x41, and U+20AC gives 0xAC.
			// Strings differing only in high bytes therefore share a checksum. An empty string
			// gives the checksum of zero bytes.
			for (i = 0; i < st.Length; i++)
			{
				trainer[i] = (byte)sc[i];
			}
			int stLen = st.Length;
			crc.Update(trainer, 0, stLen);

			return crc.Value;
		}

		internal static System.Drawing.Color GetColorOrNamedColor(ColorOrNamedColor ColValue)
		{
			// A named colour takes precedence over an explicit one. Every branch assigns the
			// returned colour to ColValue.Color, and a missing colour becomes Black.
			if (NamedColorHelper.IsNamedColor(ColValue.NamedColor))
			{
				ColValue.Color = NamedColorHelper.GetColor(ColValue.NamedColor);
				return ColValue.Color.Value;
			}
			else if (ColValue.Color != null)
			{
				return ColValue.Color.Value;
			}
			else
			{
				ColValue.Color = System.Drawing.Color.Black;
				return ColValue.Color.Value;
			}
		}

		public static readonly Guid VISUAL_INTERFACE_VARIABLE_SERVICE = new Guid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}");

		/// <summary>
		/// One shared instance, created when the class is first initialized. Each dialog lookup
		/// re-initializes it before reading variables.
		/// </summary>
		private static IVisualInterfaceService _visualInterfaceService = (IVisualInterfaceService)ComponentManager.Singleton.CreateInstance(VISUAL_INTERFACE_VARIABLE_SERVICE);
		#endregion

		/// <summary>
		/// Whether the visualization user management is there for an element of the object: the
		/// visualization manager of the object's application has one. The method was missing from
		/// the source; the user management belongs to the application's visualization manager and
		/// is the same for every element type, so the type name and the last argument (set where no
		/// element is at hand) change nothing.
		/// </summary>
		internal static bool VisuUsermanagementExists(string stElementTypeName, Guid gdOwningObject, bool bNoElement)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject == null || gdOwningObject == Guid.Empty)
				return false;
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdOwningObject))
				return false;
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdOwningObject);
			while (mos != null && !typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				mos = mos.ParentObjectGuid == Guid.Empty ? null : SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
			if (mos == null)
				return false;
			foreach (Guid guidSub in mos.SubObjectGuids)
			{
				IMetaObjectStub sub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidSub);
				if (!typeof(IVisualManagerObject).IsAssignableFrom(sub.ObjectType))
					continue;
				IVisualManagerObject5 visualManager = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidSub).Object as IVisualManagerObject5;
				if (visualManager != null && visualManager.VisuUserMgmt != null)
					return true;
			}
			return false;
		}
	}
}
