/*
 * Helpers for creating visual elements from a repository type name and for the input workflow
 * around them. GetObjectByType resolves the installed element and packs the type name, identifier,
 * owner and optional sub-element value into init data. It then passes that data to the Init of a
 * newly created generic element. Other helpers check a visual object's elements for frames and
 * check whether an expression starts with a known interface variable. They also shorten old dotted
 * dialog references and find the enclosing application before asking the library loader for a
 * placeholder library.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.TextList;

namespace PELTELOR.ElreVia.VisualElem
{
	#region class IVisualElemInitData
	/// <summary>
	/// Read-only holder of the values a visual element is initialized from; every field is set once
	/// in the constructor.
	/// </summary>
	internal class VisualElemInitData : IVisualElemInitData
	{
		private ISignature _signature;
		private string _stIdentifier;
		private Guid _owningObjectGuid;
		private bool _bInitByDefault;
		private ISubElementType _subElementType;

		public VisualElemInitData(ISignature signature, string stIdentifier, Guid owningObjectGuid, bool bInitByDefault, ISubElementType subElementType)
		{
			_signature = signature;
			_stIdentifier = stIdentifier;
			_owningObjectGuid = owningObjectGuid;
			_bInitByDefault = bInitByDefault;
			_subElementType = subElementType;
		}

		#region IVisualElemInitData Members

		public ISignature Signature
		{
			get { return _signature; }
		}

		public string Identifier
		{
			get { return _stIdentifier; }
		}

		public Guid OwningObjectGuid
		{
			get { return _owningObjectGuid; }
		}

		public bool InitByDefault
		{
			get { return _bInitByDefault; }
		}

		public ISubElementType SubElementType
		{
			get { return _subElementType; }
		}
		#endregion
	}

	/// <summary>
	/// Names the element by its repository type name instead of a signature, so the inherited
	/// Signature is null for this variant.
	/// </summary>
	internal class VisualElemInitDataWithRepository : VisualElemInitData, IVisualElemInitData2
	{
		private string _stType;

		public VisualElemInitDataWithRepository(string stType, string stIdentifier, Guid owningObjectGuid, bool bInitByDefault, ISubElementType subElementType)
			: base(null, stIdentifier, owningObjectGuid, bInitByDefault, subElementType)
		{
			_stType = stType;
		}

		#region IVisualElemInitData2 Members

		public string TypeName
		{
			get { return _stType; }
		}

		#endregion
	}

	#endregion
	#region class SubElementType
	/// <summary>
	/// Pairs the enum member name that selects a sub-element with the value chosen for it.
	/// </summary>
	internal class SubElementType : ISubElementType
	{
		private string _stEnumMemberName;
		private string _stEnumValue;

		public SubElementType(string stEnumMemberName, string stEnumValue)
		{
			_stEnumMemberName = stEnumMemberName;
			_stEnumValue = stEnumValue;
		}

		#region ISubElementType Members

		public string EnumMemberName
		{
			get { return _stEnumMemberName; }
		}

		public string EnumValue
		{
			get { return _stEnumValue; }
		}
		#endregion
	}
	#endregion
	#region	class	InputUtilities
	/// <summary>
	/// This class contains all utility methods regarding the input workflow
	/// </summary>
	internal abstract class InputUtilities
	{
		#region Public
		public static IVisualElem GetObjectByType(string stElemType, string stSubElem, string stIdentifier, Guid owningObjectGuid, bool bInitByDefault)
		{
			// get all installed elements
			IVisualElementIdentification ei = Common.VisualElementRepository.FindInstalledElement(stElemType);
			// An element type name that is not installed throws, with a localized message
			// containing the name.
			if (ei == null)
			{
				throw new ArgumentException(string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ElementNotInstalled_Pattern"), stElemType));
			}

			SubElementType subElementType = null;
			// Sub-element data is attached only when the installed element defines sub-element
			// types; otherwise stSubElem is ignored and null is passed on.
			if (ei.SubElementTypes.Length > 0)
			{
				subElementType = new SubElementType(ei.SubElementMember, stSubElem);
			}

			// The instance is created by guid through the component manager and then cast to
			// GenericVisualElem for Init.
			IVisualElem result = (IVisualElem)ComponentManager.Singleton.CreateInstance(GUID_GENERICVISUALELEM);
			IVisualElemInitData initData = new VisualElemInitDataWithRepository(ei.TypeName, stIdentifier, owningObjectGuid, bInitByDefault, subElementType);
			((GenericVisualElem)result).Init(initData);
			return result;
		}

		public static bool IsVisuContainingAFrame(int iProjectHandle, Guid gdObject)
		{
			// The object read must be a visual object, or the cast throws InvalidCastException.
			IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, gdObject);
			IVisualObject vo = (IVisualObject)mo.Object;
			// Returns true at the first frame found, and false when none of the listed elements is
			// a frame.
			foreach (IVisualElem ve in GetElementListFlatIfPossible(vo))
			{
				if (ve.IsFrame)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Flatten the list of child elements if possible
		/// </summary>
		/// <param name="vo"> a visual object</param>
		/// <returns>a flat list</returns>
		public static System.Collections.IEnumerable GetElementListFlatIfPossible(IVisualObject vo)
		{
			if (vo == null)
				throw new ArgumentNullException("vo");
			try
			{
				// Any failure to create or initialize the flat list falls back to returning
				// vo.VisualElemList as it is.
				IFlatVisualElementList l = (IFlatVisualElementList)ComponentManager.Singleton.CreateInstance(Guids.FlatVisualElemList);
				l.Initialize(vo.VisualElemList);
				return l;
			}
			catch
			{
				return vo.VisualElemList;
			}
		}
		#endregion

		public const string SetVisuIndexMethod = "SETVISUINDEX";

		private static readonly Guid GUID_GENERICVISUALELEM = new Guid("{F86C2928-8614-4cca-824B-E819AC4D58C4}");

		private static readonly Guid ManagedLibraryManager = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

		#region UserManagement
		public static string GetOptionalInputVariableErrorMsg(string stExpression, IVisualInterfaceVariable[] inputVars)
		{
			IScanner scanner;
			IToken tok;
			try
			{
				// Only the first token of the upper-cased expression is examined. For example,
				// "myVar + 1" with an input variable named MYVAR returns the message. "1 + myVar"
				// does not, because its first token is not an identifier.
				scanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpression.ToUpperInvariant(), false, false, false, false);
				TokenType type = scanner.GetNext(out tok);
				if (type == TokenType.eIDENTIFIER)
				{
					foreach (IVisualInterfaceVariable tempVar in inputVars)
					{
						if (string.Compare(tempVar.Name, scanner.GetTokenText(tok), StringComparison.OrdinalIgnoreCase) == 0)
						{
							return string.Format(Strings.ExpressionPartOfInputVar, tempVar.Name);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Scanner errors are only written to the debug output; the method then returns
				// null, as when no match is found.
				Debug.WriteLine(ex);
			}

			return null;
		}

		internal static void ConvertOldReferencesDuringLoad(string stDialogOld, ref string stDialog)
		{
			// Runs only when no new reference is set and an old one exists. For example, "A.B.Dlg"
			// becomes "Dlg", while a name with any other number of dotted parts is copied as it
			// is.
			if (stDialog == null && stDialogOld != null)
			{
				string[] words = stDialogOld.Split('.');
				if (words.Length == 3)
				{
					stDialog = words[2];
				}
				else
				{
					stDialog = stDialogOld;
				}
			}
		}

		public static ILibraryLoader LibraryLoader
		{
			get { return (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName); }
		}
		
		public static void AddVisuDialogsLibrary(int nProjectHandle, Guid gdObject)
		{
			IMetaObjectStub mos = (IMetaObjectStub)SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			Guid gdApp = Guid.Empty;
			// Walks up the parent chain and stops at the first ancestor that is an application
			// object. If there is none, gdApp stays Guid.Empty and is passed to the loader as it
			// is.
			while (mos.ParentObjectGuid != Guid.Empty)
			{
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
				if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				{
					gdApp = mos.ObjectGuid;
					break;
				}
			}

			// Placeholder libraries are loaded only through a loader that implements
			// ILibraryLoader6; with any other loader, nothing is added.
			ILibraryLoader6 loader = LibraryLoader as ILibraryLoader6;
			if (loader != null)
			{
				string stVersion = "VisuDialogs, * (System)";
				// The last argument is false here, while AddVisuUserMgmtLibrary passes true.
				loader.LoadPlaceholderLibrary("VisuDialogs", stVersion, nProjectHandle, gdApp, Guid.Empty, false);
			}
		}

		public static void AddVisuUserMgmtLibrary(int nProjectHandle, Guid gdObject)
		{
			// Uses the same ancestor search as AddVisuDialogsLibrary to find the application guid.
			IMetaObjectStub mos = (IMetaObjectStub)SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			Guid gdApp = Guid.Empty;
			while (mos.ParentObjectGuid != Guid.Empty)
			{
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
				if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				{
					gdApp = mos.ObjectGuid;
					break;
				}
			}

			ILibraryLoader6 loader = LibraryLoader as ILibraryLoader6;
			if (loader != null)
			{
				string stVersion = "VisuUserMgmt, * (System)";
				loader.LoadPlaceholderLibrary("VisuUserManagement", stVersion, nProjectHandle, gdApp, Guid.Empty, true);
			}
		}
		#endregion
	}
	#endregion

	#region	class	InputAssistantButtonInfo
	/// <summary>
	/// Info that gets send to the input assistant by pressing the button at the end of the identifier text box
	/// </summary>
	internal sealed class InputAssistantButtonInfo
	{
		#region Public
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ed">the IEC text editor with the input assistant button</param>
		/// <param name="nProjectHandle">the project handle</param>
		/// <param name="gdApp">the application guid</param>
		public InputAssistantButtonInfo(PELTELOR.ElreVia.IECTextEditor.ISingleLineIECTextEditor ed, int nProjectHandle, Guid gdApp)
		{
			// Only the editor is checked; the project handle and the application guid are stored
			// without checks.
			if (ed == null)
				throw new ArgumentNullException("ed");
			_ed = ed;
			_gdApp = gdApp;
			_nProjectHandle = nProjectHandle;
		}
		/// <summary>
		/// The single line IEC text editor
		/// </summary>
		public PELTELOR.ElreVia.IECTextEditor.ISingleLineIECTextEditor SingleLineTextEditor
		{
			get {return _ed;}
		}
		/// <summary>
		/// The application guid
		/// </summary>
		public Guid ApplicationGuid
		{
			get {return _gdApp;}
		}

		/// <summary>
		/// The project handle
		/// </summary>
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}
		#endregion

		private int								_nProjectHandle;
		private Guid							_gdApp;
		private PELTELOR.ElreVia.IECTextEditor.ISingleLineIECTextEditor	_ed;
	}
	#endregion
}
