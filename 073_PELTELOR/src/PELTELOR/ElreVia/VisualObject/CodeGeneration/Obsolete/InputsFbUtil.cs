/*
 * Keeps static tables read from the embedded resource InputMethodDeclarations.xml: declarations
 * and variables for each input method, an event-to-method map, the hotkey down and up methods,
 * special variable names and locked variable names. FillInformation clears and refills these
 * tables; both instance constructors run it, and it runs again whenever LibraryIdentifiersFactory
 * raises LibraryIdentifersChanged. An instance collects content for each method through its
 * indexer. CreateLanguageModel then writes the function block and each used method into the
 * language model, and removes the language models of the FB description's methods that got no
 * content. Static lookups assert in debug builds that the name is known and then index the
 * dictionaries directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Reflection;
using System.IO;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
  internal class InputsFbUtil
  {
		private Dictionary<string, InputsMethodContent> _methods = new Dictionary<string, InputsMethodContent>(StringComparer.OrdinalIgnoreCase);
		private string _stAdditionalDeclarations = string.Empty;

		#region ctor

		internal InputsFbUtil()
		{
			// Unsubscribing before subscribing keeps the static handler attached once, however
			// many instances are created.
			LibraryIdentifiersFactory.LibraryIdentifersChanged -= new EventHandler(OnLibraryIdentifiersChanged);
			LibraryIdentifiersFactory.LibraryIdentifersChanged += new EventHandler(OnLibraryIdentifiersChanged);
			FillInformation();
    }

		/// <summary>
		/// The static flag is set before loading because FillInformation passes it to
		/// ResourceXMLMethodInformation.FromXml. It stays set for later reloads and for instances
		/// made with the parameterless constructor.
		/// </summary>
		internal InputsFbUtil(bool bGenerateAccessRightsCode)
		{
			GenerateAccessRightsCode = bGenerateAccessRightsCode;
			LibraryIdentifiersFactory.LibraryIdentifersChanged -= new EventHandler(OnLibraryIdentifiersChanged);
			LibraryIdentifiersFactory.LibraryIdentifersChanged += new EventHandler(OnLibraryIdentifiersChanged);
			FillInformation();
		}
		
		#endregion

		#region event handling

		private static void OnLibraryIdentifiersChanged(object sender, EventArgs e)
		{
			FillInformation();
		}
		
		#endregion event handling

		#region static methods

		private static bool GenerateAccessRightsCode
		{
			get
			{
				return _bGenerateAccessRightsCode;
			}
			set
			{
				_bGenerateAccessRightsCode = value;
			}
		}

		// declaration lines that have to be inserted in FB, used by all message methods
		public static string GetDeclaration(string stMethod)
		{
			// The lookup is case-insensitive; in release builds an unknown name surfaces as a
			// KeyNotFoundException from the dictionary.
			System.Diagnostics.Debug.Assert(IsKnownMethod(stMethod));
			return s_methods[stMethod].Declaration;
		}
	
		public static bool IsKnownMethod(string stMethod)
		{
			return s_methods.ContainsKey(stMethod);
		}

		// name of variable containing elementnumber

		public static string ElemNrVariable
		{
			get
			{
				return s_ElemNrVariable;
			}
		}


		public static string OwningElemVariable
		{
			get
			{
				return s_OwningElemVariable;
			}
		}

		public static string ParentVisuVariable
		{
			get
			{
				return s_ParentVisuVariable;
			}
		}

		public static string ParentVisuParameterVariable
		{
			get
			{
				return s_ParentVisuParamVariable;
			}
		}

		public static string ClientDataVariable
		{
			get
			{
				return s_ClientDataVariable;
			}
		}

		public static string MousePositionVariable
		{
			get
			{
				return s_MousePosVariable;
			}
		}

		public static string KeyCodeVariable
		{
			get
			{
				return s_KeyCodeParamVariable;
			}
		}

		public static string KeyModifiersVariable
		{
			get
			{
				return s_KeyModifiersParamVariable;
			}
		}

		/// <summary>
		/// ToArray returns a copy, so callers cannot change the stored list.
		/// </summary>
		public static string[] GetLockedVariables()
		{
			return s_lstLockedVars.ToArray();
		}

		#endregion

		#region methods

		public string AdditionalDeclarations
		{
			get
			{
				return _stAdditionalDeclarations;
			}
			set 
			{
				// Null is rejected so that GetFbDeclaration can always insert the text; the empty
				// default adds nothing to the FB declaration.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				_stAdditionalDeclarations = value;
			}
		}

		// Indexer Methodcontent; if not existing, get new instance
		public InputsMethodContent this[string stMethod]
		{
			get
			{
				// The method must be known from the resource, which is checked only in debug
				// builds. The first access for a name creates and stores empty content, so reading
				// the indexer marks the method as used for AllUsedMethods and CreateLanguageModel.
				System.Diagnostics.Debug.Assert(IsKnownMethod(stMethod));
				if (_methods.ContainsKey(stMethod))
				{
						return _methods[stMethod];
				}
				else
				{
					InputsMethodContent meth = new InputsMethodContent(stMethod);
					_methods.Add(stMethod, meth);
					return meth;
				}
			}
		}

		public InputsMethodContent[] AllUsedMethods
		{
			get
			{
				// Returns a snapshot array, so content added afterwards is not included.
				InputsMethodContent[] methods = new InputsMethodContent[_methods.Count];
				_methods.Values.CopyTo(methods, 0);
				return methods;
			}
		}

		public static IEnumerable<VarInfo> GetMethodVariables(string stMethodCalling)
		{
      System.Diagnostics.Debug.Assert(IsKnownMethod(stMethodCalling));
      ResourceXMLMethodInformation mth = s_methods[stMethodCalling];
			return mth.Variables;
		}

		public static string GetMethodByEvent(string stEvent)
		{
			System.Diagnostics.Debug.Assert(s_Event2Method.ContainsKey(stEvent));
			// Only methods whose event name differs from their method name are in this map, so an
			// event named exactly like its method cannot be looked up here.
			return s_Event2Method[stEvent];
		}

		public static string GetMethodByHotkey(IHotkey hotkey)
		{
			System.Diagnostics.Debug.Assert(hotkey != null);
			return GetMethodByHotkeyKeyDirection(hotkey.ReactToKeyDown);
		}

		internal static string GetMethodByHotkeyKeyDirection(bool bReactToKeyDown)
		{
      // Both names stay empty until the resource marks a method with usage HotkeyDown or HotkeyUp.
      return bReactToKeyDown
        ? s_HotkeyDownMethod
        : s_HotkeyUpMethod;
		}

		#endregion

		#region construction

		private static void Clear()
		{
			// Only the two maps and the locked list are emptied. The special variable names and
			// hotkey methods keep their old values until the resource sets them again.
			s_Event2Method.Clear();
			s_methods.Clear();
			s_lstLockedVars.Clear();
		}

		private static void FillInformation()
		{
			Clear();

			// get xml information from assembly ressource
			Assembly thisAssembly = Assembly.GetAssembly(typeof(InputsFbUtil));
			string stXML;
			// The name must match the embedded resource. GetManifestResourceStream returns null
			// for an unknown name, and the StreamReader constructor then throws.
			using (Stream xmlData = thisAssembly.GetManifestResourceStream("PELTELOR.ElreVia.VisualObject.Resources.InputMethodDeclarations.xml"))
			using (StreamReader sr = new StreamReader(xmlData))
			{
				stXML = sr.ReadToEnd();
			}

			ILibraryIdentifiers lkupIdents = LibraryIdentifiersFactory.CreateLibraryIdentifiers(null);
			
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(stXML);						
			// Child sections methods, specialvariables and lockedvariables are matched
			// case-insensitively, and any other children are skipped.
			XmlElement xeRoot = doc["inputmethods"];
			if (xeRoot.NodeType == XmlNodeType.Element)
			{
				foreach (XmlNode xnChild in xeRoot.ChildNodes)
				{
					if (xnChild.NodeType == XmlNodeType.Element)
					{
						if (String.Compare(xnChild.Name, "methods", StringComparison.OrdinalIgnoreCase) == 0)
						{
							foreach (XmlNode xn in xnChild.ChildNodes)
							{
								if (xn.NodeType == XmlNodeType.Element && String.Compare(xn.Name, "method", StringComparison.OrdinalIgnoreCase) == 0)
								{
									ResourceXMLMethodInformation rxmi = ResourceXMLMethodInformation.FromXml(lkupIdents, (XmlElement)xn, GenerateAccessRightsCode);
									// Entries for which FromXml returns null are skipped. A
									// repeated method name or event makes Dictionary.Add throw,
									// after the debug assertion.
									if (rxmi != null)
									{
										System.Diagnostics.Debug.Assert(!s_methods.ContainsKey(rxmi.MethodName));
										s_methods.Add(rxmi.MethodName, rxmi);
										if (rxmi.MethodName != rxmi.AccordingEvent)
										{
											System.Diagnostics.Debug.Assert(!s_Event2Method.ContainsKey(rxmi.AccordingEvent));
											s_Event2Method.Add(rxmi.AccordingEvent, rxmi.MethodName);
										}

                    foreach (XmlAttribute objectAttribute in xn.Attributes)
                    {
                      // The attribute name usage is compared case-sensitively and its value
                      // case-insensitively. If several methods carry the same usage, the last one
                      // in the document wins.
                      if (objectAttribute.Name == "usage")
                      {
                        if (objectAttribute.Value.Equals("HotkeyDown", StringComparison.OrdinalIgnoreCase))
                        {
                          s_HotkeyDownMethod = rxmi.MethodName;
                        }
                        else if (objectAttribute.Value.Equals("HotkeyUp", StringComparison.OrdinalIgnoreCase))
                        {
                          s_HotkeyUpMethod = rxmi.MethodName;
                        }
                      }
                    }
                  }

                 
								}
							}
						}
						else if (String.Compare(xnChild.Name, "specialvariables", StringComparison.OrdinalIgnoreCase) == 0)
						{
							foreach (XmlNode xn in xnChild.ChildNodes)
							{
								if (xn.NodeType == XmlNodeType.Element)
								{
									if (String.Compare(xn.Name, "elementnumber", StringComparison.OrdinalIgnoreCase) == 0)
									{
										// Each recognised tag sets one special variable name to
										// its inner text. A repeated tag overwrites the earlier
										// value, and unknown tags are ignored.
										s_ElemNrVariable = xn.InnerText;
									}
									else if (String.Compare(xn.Name, "owningelement", StringComparison.OrdinalIgnoreCase) == 0)
									{
										s_OwningElemVariable = xn.InnerText;
									}
									else if (String.Compare(xn.Name, "parentvisu", StringComparison.OrdinalIgnoreCase) == 0)
									{
										s_ParentVisuVariable = xn.InnerText;
									}
									else if (String.Compare(xn.Name, "clientdata", StringComparison.OrdinalIgnoreCase) == 0)
									{
										s_ClientDataVariable = xn.InnerText;
									}
									else if (String.Compare(xn.Name, "mouseposition", StringComparison.OrdinalIgnoreCase) == 0)
									{
										s_MousePosVariable = xn.InnerText;
									}
									else if (String.Compare(xn.Name, "parentvisuparam", StringComparison.OrdinalIgnoreCase) == 0)
									{
										s_ParentVisuParamVariable = xn.InnerText;
									}
									else if (xn.Name.Equals("keycode", StringComparison.OrdinalIgnoreCase))
									{ 
										s_KeyCodeParamVariable = xn.InnerText;
									}
									else if (xn.Name.Equals("keymodifiers", StringComparison.OrdinalIgnoreCase))
									{
										s_KeyModifiersParamVariable = xn.InnerText;
									}
								}
							}
						}
						else if (String.Compare(xnChild.Name, "lockedvariables", StringComparison.OrdinalIgnoreCase) == 0)
						{
							foreach (XmlNode xn in xnChild.ChildNodes)
							{
								if (xn.NodeType == XmlNodeType.Element && String.Compare(xn.Name, "lockedvariable", StringComparison.OrdinalIgnoreCase) == 0)
								{
									// Locked variable names are appended in document order,
									// duplicates included.
									s_lstLockedVars.Add(xn.InnerText);
								}
							}
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Writes the FB declaration first, then one method model for each used method, with its
		/// GUID looked up in fbDesc.Methods by method name. Every GUID in fbDesc.Methods starts out
		/// as removable; each written method takes its GUID off that set, and whatever is left has
		/// its language model deleted from the project. For example, if fbDesc lists three methods
		/// and two have content, the third one's language model is removed.
		/// </summary>
		internal void CreateLanguageModel(XmlWriter xmlwriter, int nProjectHandle, string stPouBaseName, string stOptAdditionalInterface, GenericFbDescription fbDesc, string stMessageGuidPragma, InputHandlingVariableDeclarationTable_Base vars)
		{
			System.Diagnostics.Debug.Assert(xmlwriter != null);
			System.Diagnostics.Debug.Assert(fbDesc != null);

      string stFbDeclaration = GetFbDeclaration(stPouBaseName, stOptAdditionalInterface);

			// create FB language model

			TextualLanguageModelUtils.GeneratePouLanguagemodel(
				xmlwriter, Common.GetVisuInputFbName(stPouBaseName), fbDesc.FbGuid, stFbDeclaration, null, stMessageGuidPragma);

			Hashtable htIgnorableMethodGuids = new Hashtable();
			foreach (Guid methodGuid in fbDesc.Methods.Values)
			{
				// Hashtable.Add throws if two methods in fbDesc share a GUID.
				htIgnorableMethodGuids.Add(methodGuid, null);
			}
			Guid theGuid;
			
			foreach (InputsMethodContent inputmethod in AllUsedMethods)
			{
				System.Diagnostics.Debug.Assert(fbDesc.Methods.ContainsKey(inputmethod.Method));
				theGuid = (Guid)fbDesc.Methods[inputmethod.Method];

				// write method language model
				TextualLanguageModelUtils.GenerateMethodLanguageModel(
					xmlwriter, inputmethod.Method, fbDesc.FbGuid, theGuid, inputmethod.GetDeclaration(vars), inputmethod.GetImplementation(), stMessageGuidPragma, false);

				htIgnorableMethodGuids.Remove(theGuid);
			}

			// remove language model of non existing methods
			foreach (DictionaryEntry de in htIgnorableMethodGuids)
			{
				LanguageModelUtilities.RemoveLanguageModelOfObject(nProjectHandle, (Guid)de.Key);
			}
		}

    internal void CreateLanguageModel(XmlWriter xmlwriter, VisualObject vo, InputHandlingVariableDeclarationTable_Base vars)
    {
      CreateLanguageModel(xmlwriter, vo.MetaObject.ProjectHandle, vo.MetaObject.Name, null /*no additional interface for visu elements*/, vo.LanguageModelEntries.VisuInputsPou, vo.MessageGuidPragma, vars);
    }

    #region Declaration Code Generation 

		private string GetFbDeclaration(string stPouBaseName, string stOptImplementingItf)
		{
			string stImplements = string.Empty;
			if (stOptImplementingItf != null)
			{
				stImplements = " IMPLEMENTS " + stOptImplementingItf;
			}

			return string.Format("{{implicit}}\r\nFUNCTION_BLOCK {0} EXTENDS VisuFbInputBase2 {2}\r\n{1}\r\n", 
					Common.GetVisuInputFbName(stPouBaseName),
					_stAdditionalDeclarations, stImplements);
		}
		#endregion // Code Generation

		/// <summary>
		/// Keys compare case-insensitively, so callers' method names need not match the resource's
		/// casing; the event map below behaves the same way.
		/// </summary>
		private static Dictionary<string, ResourceXMLMethodInformation> s_methods = new Dictionary<string, ResourceXMLMethodInformation>(StringComparer.OrdinalIgnoreCase);

		private static Dictionary<string, string> s_Event2Method = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private static string s_ElemNrVariable = String.Empty;
		private static string s_OwningElemVariable = String.Empty;
		private static string s_ParentVisuVariable = String.Empty;
		private static string s_ClientDataVariable = String.Empty;
		private static string s_MousePosVariable = String.Empty;
		private static string s_ParentVisuParamVariable = String.Empty;
		private static string s_KeyCodeParamVariable = string.Empty;
		private static string s_KeyModifiersParamVariable = string.Empty;


		private static List<string> s_lstLockedVars;
     
		static InputsFbUtil()
		{
			s_lstLockedVars = new List<string>();
		}

		private static string s_HotkeyDownMethod = String.Empty;
		private static string s_HotkeyUpMethod = String.Empty;
		
    private static bool _bGenerateAccessRightsCode = false; // <> standard code generation (changed declaration and method calls when GenerateAccessRightsCode = true)
				
    #region nested class SpecialVariables

    /// <summary>
    /// Exposes five of the special variable names through IInputSpecialVariables. Each getter reads
    /// the current static value, so it reflects any reload.
    /// </summary>
    public static readonly IInputSpecialVariables SpecialVariablesSingleton = new SpecialVariables();

    private class SpecialVariables : IInputSpecialVariables
    {
      public string ElementNumberVariable
      {
        get
        {
          return ElemNrVariable;
        }
      }

      public string OwningElementVariable
      {
        get
        {
          return OwningElemVariable;
        }
      }

      public string ParentVisuVariable
      {
        get
        {
          return InputsFbUtil.ParentVisuVariable;
        }
      }

      public string ClientDataVariable
      {
        get
        {
          return InputsFbUtil.ClientDataVariable;
        }
      }

      public string MousePositionVariable
      {
        get
        {
          return InputsFbUtil.MousePositionVariable;
        }
      }
    }
    #endregion
  }
}
