using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// Has only static members; being abstract keeps it from being instantiated.
	/// </summary>
	internal abstract class Common
	{
		// Singleton ////////////////////////////////////////////////////////
		#region singleton
		/// <summary>
		/// System-wide unique engine object</summary>
		public static IEngine Engine
		{
			get 
			{
				// Resolved on every access and never cached, so the instance current at that
				// moment is returned.
				return (IEngine)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
					typeof(IEngine).FullName);
			}
		}
		/// <summary>
		/// System-wide unique language model manager object. Is changed at every start 
		/// of the IW application!</summary>
		public static ILanguageModelManager LanguageModelMgr
		{
			get 
			{
				return (ILanguageModelManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
					typeof(ILanguageModelManager).FullName);
			}
		}
		#endregion
		#region focused members
		public static SFCEditor FocusedSFCEditor
		{
			get 
			{
				// Returns the first focused control that is an SFCEditor, in the order UIHelper
				// reports them, or null when there is none.
				Control[] active = UIHelper.GetFocusedControls();
				if(active != null)
				{
					foreach(Control c in active)
					{
						if(c is SFCEditor)
						{
							return (SFCEditor) c; 
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Same search as FocusedSFCEditor, for SFCViewer.
		/// </summary>
		public static SFCViewer FocusedSFCViewer
		{
			get 
			{
				Control[] active = UIHelper.GetFocusedControls();
				if(active != null)
				{
					foreach(Control c in active)
					{
						if(c is SFCViewer)
						{
							return (SFCViewer) c; 
						}
					}
				}
				return null;
			}
		}

		public static bool IsEditingSFCObject
		{
			get
			{
				IEditorView currentView = SystemInstances.Engine.Frame.EditorViewInFront;
				// The front editor's object must exist before its stub is fetched. A missing view
				// or object gives false.
				if(currentView != null && 
					SystemInstances.ObjectMgr.ExistsObject(
						currentView.Editor.ProjectHandle, 
						currentView.Editor.ObjectGuid)
					)
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(
						currentView.Editor.ProjectHandle, 
						currentView.Editor.ObjectGuid);
					System.Diagnostics.Debug.Assert(mos != null);
					Type[] etypes = mos.EmbeddedObjectTypes;
					if(etypes != null)
					{
						foreach(Type etype in etypes)
						{
							// One embedded type implementing ISFCImplementationObject is enough
							// for true.
							if(typeof(ISFCImplementationObject).
								IsAssignableFrom(etype))
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}
		#endregion
		#region Other auxiliary members
		public static string GetIdentifier(ISFCAttribute attribute)
		{
			// attribute and its Value must not be null.
			return GetIdentifier(attribute.Value.Value);
		} // GetIdentifier()
		public static string GetIdentifier(string st)
		{
			// Only the first token is scanned. The result is that identifier when the text starts
			// with one, otherwise an empty string. Null text also gives an empty string.
			if (st != null)
			{
				IToken token = null;
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(st,
					false, false, false, false);
				scanner.GetNext(ref token);
				// GetNext must set token; a null token here throws.
				if (token.Type == TokenType.Identifier)
					return scanner.GetIdentifier(token);
			}
			return String.Empty;
		}
		/// <summary>
		/// Returns input assistance categories for 'item'.
		/// </summary>
		/// <remarks>
		/// at first "item.InputAssistantCategories" is tested.
		/// If this array exists, it is returned.
		/// Otherwise the "InputAssistantCategories" are looked 
		/// in the element, that contains "item".
		/// </remarks>
		public static IInputAssistantCategory[] GetInputAssistentCategories(
			ISFCImplementationObject impl, ISFCItem item)
		{
			// The item's own categories take precedence over those of the enclosing element. An
			// ISFCElement2 can answer per item instead of for the whole element.
			if(item.InputAssistantCategories != null)
				return item.InputAssistantCategories;
			else
			{
				ISFCElement sfcelement = impl.GetElement(item);
				if(sfcelement != null)
				{
					if(sfcelement is ISFCElement2)
						return ((ISFCElement2)sfcelement).GetInputAssistantCategories(item);
					else
						return sfcelement.InputAssistantCategories;
				}
			}
			// Null when the item has no categories and no enclosing element is found.
			return null;
		} // GetInputAssistentCategories()
		/// <summary>
		/// Returns an icon for an <see cref="IIdentifierInfo"/>, depending on
		/// whether it describes a variable or a signature.</summary>
		/// <param name="iii">The identifier info (may not be <see langword="null"/>).</param>
		/// <returns>A proper icon for this identifier or
		/// <see langword="null"/>, if none can be found.
		/// </returns>
		public static Icon GetIcon(IIdentifierInfo iii)
		{
			if (iii == null)
				throw new ArgumentNullException("iii");
			// Variable is tested first, so an info flagged as both variable and signature gets a
			// variable icon.
			if ((iii.Flags & IdentifierInfoFlags.Variable) != 0)
				return GetIcon(iii.Variable);
			if ((iii.Flags & IdentifierInfoFlags.Signature) != 0)
				return GetIcon(iii.Signature);
			return null;
		} // GetIcon()
		/// <summary>
		/// Returns an icon representing 'signature' or <see langword="null"/> if we can't
		/// find the signature.
		/// </summary>
		/// <param name="signature">Signature.</param>
		private static Icon GetIcon(ISignature signature)
		{
			if(signature == null)
				return null;

			IPreCompileContext precomContext;
			SystemInstances.LanguageModelMgr.FindSignature(signature.ObjectGuid, 
				out precomContext);
			if(precomContext == null)
				return null;

			int nHandle = -1;

			string libraryPath = precomContext.LibraryPath;

			// An empty library path means the primary project. Otherwise the project whose Id
			// equals the path, ignoring case, is used.
			if((libraryPath == null) || (libraryPath.Length == 0))
			{
				nHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			}
			else
			{
				IProject[] projects = SystemInstances.Engine.Projects.Projects;
				System.Diagnostics.Debug.Assert(projects != null);
			
				foreach(IProject project in projects)
				{
					if(String.Compare(project.Id, libraryPath, StringComparison.OrdinalIgnoreCase) == 0)
					{
						nHandle = project.Handle;
						break;
					}
				}
			}
			// If no project matched, the handle is still -1 and goes to the lookup as it is. Any
			// exception from the lookup or the icon query ends in null.
			try
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nHandle, 
					signature.ObjectGuid);
				System.Diagnostics.Debug.Assert(mos != null);
				
				Icon icon = SystemInstances.Engine.Frame.GetIconForObject(mos, false);
				// Retries with the second flag set when the first query gives no icon.
				if (icon == null)
					icon = SystemInstances.Engine.Frame.GetIconForObject(mos, true);
				return icon;
			}
			catch
			{}
			return null;
		}
		/// <summary>
		/// Returns an icon for <see cref="IVariable"/>, guessing its
		/// type from the variable's flags.</summary>
		/// <param name="variable">The variable (may be <see langword="null"/>).</param>
		/// <returns>A proper icon for this type of variable or
		/// <see langword="null"/>, if <c>variable</c> is <see langword="null"/>.
		/// </returns>
		private static Icon GetIcon(IVariable variable)
		{
			if(variable == null)
			{
				return null;
			}
			else if(variable.GetFlag(VarFlag.Input))
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
					"PELTELOR.ElreVia.SFCEditor.Resources.VarInputSmall.ico");
			}
			else if(variable.GetFlag(VarFlag.Output))
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
					"PELTELOR.ElreVia.SFCEditor.Resources.VarOutputSmall.ico");
			}
			else if(variable.GetFlag(VarFlag.InOut))
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
					"PELTELOR.ElreVia.SFCEditor.Resources.VarInOutSmall.ico");
			}
			else if(variable.GetFlag(VarFlag.Static))
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
					"PELTELOR.ElreVia.SFCEditor.Resources.VarStatSmall.ico");
			}
			else if(variable.GetFlag(VarFlag.Temp))
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
					"PELTELOR.ElreVia.SFCEditor.Resources.VarTempSmall.ico");
			}
			else if(variable.GetFlag(VarFlag.IsEnumConstant))
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
					"PELTELOR.ElreVia.SFCEditor.Resources.EnumSmall.ico");
			}
			else if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
			{
				if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
				{
					return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
						"PELTELOR.ElreVia.SFCEditor.Resources.TransitionSmall.ico");
				}
				else
				{
					return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
						"PELTELOR.ElreVia.SFCEditor.Resources.PropertySmall.ico");
				}
			}
			// default icon for variables
			else
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common),
					"PELTELOR.ElreVia.SFCEditor.Resources.VarSmall.ico");
			}
		}
		internal static ISignature[] FindSignaturesByName(int nProjectHandle, 
			Guid callingObjectGuid, string stName, bool bForceLoadLibraries)
		{
			ISignature[] langElems = SystemInstances.LanguageModelMgr.FindSignaturesByName(
				nProjectHandle, callingObjectGuid, stName);

			// The second lookup runs only after an empty result and when forced loading is
			// requested. A non-empty result never triggers the load.
			if (langElems == null || langElems.Length == 0)
			{
				if (bForceLoadLibraries)
				{
					ForceLoad();
					langElems = SystemInstances.LanguageModelMgr.FindSignaturesByName(
						nProjectHandle, callingObjectGuid, stName);
				}
			}
			return langElems;
		}

		internal static ISignature FindSignature(
			Guid guidObject, out IPreCompileContext precom, 
			bool bForceLoadLibraries)
		{
			ISignature langElem = SystemInstances.LanguageModelMgr.FindSignature(
				guidObject, out precom);

			if (langElem == null)
			{
				if (bForceLoadLibraries)
				{
					ForceLoad();
					langElem = SystemInstances.LanguageModelMgr.FindSignature(
						guidObject, out precom);
				}
			}
			return langElem;
		}
		/// <summary>
		/// The language model manager must implement ILanguageModelManager4, or the cast throws.
		/// </summary>
		internal static IVariable2[] LMM4_GetAllVariables(ISignature2 sign, 
			bool bForceLoadLibraries)
		{
			IVariable2[] vars = 
				((ILanguageModelManager4)SystemInstances.LanguageModelMgr).
					GetAllVariables(sign);
			if (vars == null || vars.Length == 0)
			{
				if (bForceLoadLibraries)
				{
					ForceLoad();
					vars = ((ILanguageModelManager4)SystemInstances.LanguageModelMgr).
						GetAllVariables(sign);
				}
			}
			return vars;
		} // LMM4_GetAllVariables()
		private static void ForceLoad()
		{
			// Finishes loading the primary project first. Then, if the manager supports it, queued
			// library precompile contexts are processed, and the callers repeat their lookup
			// afterwards.
			SystemInstances.ObjectMgr.FinishLoadProject(SystemInstances.Engine.
				Projects.PrimaryProject.Handle);
			if (SystemInstances.LanguageModelMgr is ILanguageModelManager9)
				((ILanguageModelManager9)SystemInstances.LanguageModelMgr).
				ProcessQueuedLibraryPreCompileContexts(true);
		} // ForceLoad()
		/// <summary>
		/// Tries to find a variable, that is declared in the given object 
		/// (symbol 'stName' -> (nProjectHandle, objectGuid) ). 
		/// If list of language elements by name is empty 
		/// and bForceLoadLibraries is true the libraries are loaded and the search is done again.
		/// </summary>
		/// <param name="nProjectHandle">project handle</param>
		/// <param name="objectGuid">object guid</param>
		/// <param name="stName">Name of the searched item</param>
		/// <param name="bForceLoadLibraries">force library loading if array of language elements is empty</param>
		/// <returns>IMetaObjectStub of the found item -> name, flags, signature of that item</returns> 
		internal static IMetaObjectStub GetSubObjectByName(int nProjectHandle, 
			Guid objectGuid, string stName, bool bForceLoadLibraries)
		{
			Guid targetGuid = Guid.Empty;				
			IPreCompileContext precom = null;
			ISignature langElemContext = FindSignature(
				objectGuid, out precom, bForceLoadLibraries);
			
			IIdentifierInfo[] aInfos = null;
			if (langElemContext != null)
			{
				// precom is read only when a signature was found.
				aInfos = precom.GetIdentifierInfo(
					langElemContext.ObjectGuid,	stName);
			}
			// Only the first identifier info is examined; further matches are ignored.
			if(aInfos != null && aInfos.Length > 0 && aInfos[0] != null)
			{
				IVariable var = aInfos[0].Variable;
				ISignature sign = aInfos[0].Signature;
				if(var != null && sign != null)
				{
					// Only variables with a transition or property attribute go on; their
					// signature's object is then looked up in the given project.
					if(var.HasAttribute("transition") || var.HasAttribute("property") )
					{//now we know that this variable corresponds to either a transition or an action:
						targetGuid = sign.ObjectGuid;
						if(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle,
							targetGuid))
						{	
							IMetaObjectStub pouMOS = SystemInstances.ObjectMgr.GetMetaObjectStub(
								nProjectHandle, targetGuid);
							// The target must be a POU. Its first sub-object whose name equals the
							// variable name, ignoring case, is returned.
							if(typeof(PELTELOR.ElreVia.POUObject.IPOUObject).IsAssignableFrom(
								(Type)pouMOS.ObjectType))
							{
								//Search for SubObject with the same name as the variable var:
								foreach(Guid g in pouMOS.SubObjectGuids)
								{
									IMetaObjectStub subMOS = SystemInstances.ObjectMgr.GetMetaObjectStub(
										nProjectHandle, g);
									if(String.Compare(subMOS.Name, var.Name, StringComparison.OrdinalIgnoreCase) == 0)
									{
										return subMOS;
									}
								}
							}
						}
					}
				}
			}
			// Null in every other case: no signature, no identifier info, no matching attribute,
			// no POU, or no sub-object of that name.
			return null;
		} // GetSubObjectByName()
		/// <summary>
		/// A null stIdentifier throws. Only tab characters are rejected; every other character
		/// passes.
		/// </summary>
		internal static bool CheckInvalidChars(string stIdentifier)
		{
			// Search only for '\t' because no scanner is used here which sorts out invalid
			// characters. But the compiler deletes all tab characters in a name while
			// rebuilding the complete name. This is handled as a parameter mapping.
			if (stIdentifier.Contains("\t"))
				return false;
			return true;
		} // CheckInvalidChars()
		#endregion

    #region Command-GUIDs
    public static readonly Guid GUID_AUTODECLARESERVICE = new Guid("{6E2568C1-9E75-4f9e-891B-A13CEE274F51}");
    public static readonly Guid GUID_ADDOBJECTSERVICE = new Guid("{22C27AE6-4E33-497b-9097-1B46837E4290}");
    public static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
		public static readonly Guid GUID_SINGLELINEIECTEXTEDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
		#endregion
		#region Guids of other objects/components which are referenced in project files

    //EditorGuids are required to create Undo Information from OBS for the embedded editors of other objects
		public static readonly Guid GUID_POUEDITOR = new Guid("{2901B2C5-E7FE-4c1d-942A-14B41ED5B3F3}");
    public static readonly Guid GUID_ACTIONEDITOR = new  Guid("{CDE46CD3-C5A2-409d-91CE-5E74D22F761A}");
	
		#endregion
		#region Toolbar Button and Menu Item Guids

    /// <summary>
    /// ID des Buttons mit dem auf die zuletzt ausgeführte Operation zugegriffen werden kann.
    /// Wird von der Standard-Library verwendet und bei Aufruf mit den Informationen der letzten durchgeführten
    /// Operation versehen
    /// </summary>
    public static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");

    /// <summary>
    /// ID des Buttons mit dem auf die zuletzt zurückgenommene Operation zugegriffen werden kann
    /// </summary>
    public static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");

    /// <summary>
    /// ID des Buttons mit dem die aktuelle Selektion in die Zwischenablage kopiert, und aus der Objektliste
    /// entfernt wird
    /// </summary>
    public static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");

    /// <summary>
    /// ID des Buttons mit dem die aktuelle Selektion in die Zwischenablage kopiert wird
    /// </summary>
    public static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");

    /// <summary>
    /// ID des Buttons mit dem sich die zuletzt kopierten Objekte aus der Zwischenablage in die Objektliste einfügen lassen
    /// </summary>
    public static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");

    /// <summary>
    /// ID des Buttons mit dem die aktuell selektieren Elemente aus der Objektliste entfernt werden können
    /// </summary>
    public static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

    /// <summary>
    /// ID des Buttons mit dem alle Elemente der Objektliste selektiert werden können
    /// </summary>
    public static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");
		#endregion
		#region ArchiveAccess GUIDs
		public static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
		public static readonly Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
		#endregion
		#region PropertyView management service GUIDs
    /// <summary>
    /// Guid des Property View Factory Services für den PropertyviewSelectionChanger
    /// </summary>
    public static readonly Guid GUID_PROPERTYVIEWFACTORY = new Guid("{458169A4-3ABD-4340-AB70-8B75496D76AA}");

    /// <summary>
    /// Guid des Knotens im Property-View
    /// </summary>
    public static readonly Guid GUID_PROPERTYNODE = new Guid("{530D334F-62F9-464c-B237-9FCB837BA7B1}");

    /// <summary>
    /// Guid der Kinder-Elemente im Property-View (beschreibBare Eigenschaften)
    /// </summary>
    public static readonly Guid GUID_PROPERTYITEM = new Guid("{C0DB658F-ED98-4b76-9AB8-EA49F9A6A708}");
		#endregion

		////////////////////////////////////////////////////////////////////
		#region PropertyViewObject GUIDs
		public static readonly Guid GUID_NODEITEMFACTORY = new Guid("{2464F36C-FAA7-4680-AB6D-44DA67CA9035}");
		#endregion

		////////////////////////////////////////////////////////////////////
		#region SFCObject GUIDs

		public static readonly Guid GUID_SFCIMPLEMENATIONOBJECT = new Guid(
			"{74F81948-1328-492c-B6C1-A9EA72048B28}");
		public static readonly Guid GUID_SFCELEMENTFACTORY = new Guid(
			"{BAB5042C-F193-4f33-8783-01175F3B3267}");
		public static readonly Guid GUID_SFCOBJECTFACTORY = new Guid(
			"{BA020298-5C00-4558-8DA5-551CFF5B4AA9}");

		public static readonly Guid GUID_ATTRIBUTE_NAME = new Guid(
			"{38391C6D-6D4A-42f8-8EE7-9F45E5ADAFA8}");	// Attribute 'name'
		public static readonly Guid GUID_ATTRIBUTE_COMMENT = new Guid(
			"{7D894980-AEEA-405c-A0F6-E2B26429C58F}");	// Attribute 'comment' (in iec comment styles ))(*,*)(* )
		#endregion

		////////////////////////////////////////////////////////////////////
		#region Misc.
        /// <summary>
        /// Die Datenkennung für SFC-Segment-Objekte.
        /// </summary>
        public static readonly string CLIPBOARDDATA_SFCSEGMENT = "SFC-Segment";
        /// <summary>
        /// Die Datenkennung für SFC-Actionlist-Objekte.
        /// </summary>
        public static readonly string CLIPBOARDDATA_SFCACTIONLIST = "SFC-Actionlist";
    #endregion	

		////////////////////////////////////////////////////////////////////
		#region Diff Related Guids
		public static readonly Guid GUID_SFCEMBEDDEDDIFFVIEWER = new Guid("{D5CEA364-1748-4adb-A309-CC9322B01459}");
		public static readonly Guid GUID_POUEMBEDDEDDIFFVIEWER = new Guid("{5D7540D9-C9D7-42bb-839D-2F5572EB9889}");
		public static readonly Guid GUID_ACTIONEMBEDDEDDIFFVIEWER = new Guid("{A126F9C1-DBDB-44a6-883B-E40B13E727EB}");
		public static readonly Guid GUID_METHODEMBEDDEDDIFFVIEWER = new Guid("{5528E8DC-07D5-49e0-8102-7B034410D973}");
		public static readonly Guid GUID_IECEMBEDDEDDIFFVIEWER = new Guid("{CFE9061F-18DB-4df0-AE74-B876E42E3108}");
		public static readonly Guid GUID_PROPERTYACCESSOREMBEDDEDDIFFVIEWER = new Guid("{A805B1F1-583B-4b2b-A61F-C70CCF7A4086}");
		public static readonly Guid GUID_TRANSITIONEMBEDDEDDIFFVIEWER = new Guid("{DB2373D1-8B63-4a41-B9F1-460A8EF7F7E0}");

    #endregion
	}
}
