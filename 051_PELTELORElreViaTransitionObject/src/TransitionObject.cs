/*
 * Implements a transition as a project object that wraps one embedded implementation object and
 * exposes it to the language model, search and refactoring services. GetLanguageModel walks up to
 * the parent and grandparent objects, then builds an XML document whose interface and body come
 * from GetLanguageModelInterface and GetLanguageModelImplementation. The body turns the
 * implementation text into a BOOL method named __get plus the object name. Search and replace
 * calls go to the implementation, either through its own find-replace interfaces or through a
 * generic XML function call, and CallFunction writes results in that same XML layout.
 * TransitionObjectFactory builds instances from one batch argument, the type GUID of an
 * implementation factory, which the wizard page can produce and accept.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Refactoring;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.TransitionObject;

namespace PELTELOR.ElreVia.TransitionObject
{	
	#region TransitionObject
	
	[TypeGuid("{A10C6218-CB94-436f-91C6-E1652575253D}"),
	StorageVersion("3.3.0.0")]
	public class TransitionObject : GenericObject2, ITransitionObject2, ITransitionObject, IObject, IGenericObject, IArchivable, ICloneable, IComparable, ILanguageModelProvider, IFindReplace2, IFindReplace, IImplicitDeclarationSnippetProvider, ILanguageModelProviderWithDependencies, IGenericInterfaceExtensionProvider, ISupportRefactoring
	{
		#region fields
		/// <summary>
		/// The embedded implementation; EmbeddedObjects, search, replace and refactoring all go
		/// through it, and the search and replace calls return null or do nothing while it is null.
		/// </summary>
		private IImplementationObject _implementation = null;
		/// <summary>
		/// Set through MetaObject; GetLanguageModel throws while it is null, and the name used in
		/// every generated snippet comes from it.
		/// </summary>
		private IMetaObject _metaObject = null;	
		/// <summary>
		/// Stays null if the component manager fails to create the provider, because the
		/// constructor swallows that exception; the event methods then throw
		/// NotImplementedException.
		/// </summary>
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		#endregion	
		
		#region construction / destruction
		public TransitionObject()
		{
			try
			{
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch
			{}
		}
		
		#endregion
		
		#region helper
		
		private static IRefactoringHelper RefactoringHelper
		{
			get
			{					
				// Resolves the refactoring service on first access through the lazy field
				// s_RefactoringService.
				return s_RefactoringService.Value.Helper;
			}
		}
		
		#endregion
		
		#region IEmbeddedObject
		
		public IMetaObject MetaObject
		{
			get
			{
				return _metaObject;
			}
			set
			{
				_metaObject = value;
				// Re-links the implementation's owner; setting Implementation makes the same call,
				// so either property may be assigned first.
				UpdateImplementation();
			}
		}
	
		/// <summary>
		/// Persisted as a string through UniqueIdGeneratorString rather than directly.
		/// </summary>
		private IUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
		
		[DefaultSerialization ("Implementation"),
		StorageVersion("3.3.0.0"),
		DefaultDuplication(DuplicationMethod.Reference)]
		public IImplementationObject Implementation
		{
			get
			{
				return _implementation;
			}
			set
			{
				_implementation = value;
				UpdateImplementation();
			}
		}		
		
		public void SetImplementation(IImplementationObject implObj)
		{
			Implementation = implObj;
		}
		
		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				// Always a one-element array, which holds null when no implementation is set.
				return new IEmbeddedObject[] { _implementation };
			}
		}
		
		public Guid Namespace
		{
			get
			{
				return  NamespaceGuid;
			}
		}
		#endregion
		
		#region property
		
		public static Guid TypeGuid
		{
			get
			{
				// Reads the GUID from the TypeGuid attribute on this class by reflection, so it
				// always matches the attribute; the factory uses it to create instances through
				// the component manager.
				return ((TypeGuidAttribute)typeof(TransitionObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}		
		
		static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
		static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER	= new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

		public static Guid NamespaceGuid
		{
			get
			{
				return GUID_POUNAMESPACE;
			}
		}
		#endregion

		#region IGenericObject		
		public bool CheckName(string stName)
		{
			return CheckIdentifier(stName);
		}
		
		public static bool CheckIdentifier(string stText)
		{
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
			Debug.Assert(scanner != null);

			IToken token;
			// A name is accepted when the scanner's Match for an identifier token returns a
			// positive value.
			return scanner.Match(TokenType.Identifier, true, out token) > 0;
		}
		
		public void HandleRenamed()
		{
		}
		#endregion
		
		#region language model framework
		
		private const string ANALYZATIONCODE =
			"\r\n" +
			"{{implicit on}}\r\n" +
			"{{IF defined(variable: __AnalyzeExpression) AND defined(variable: SFCErrorAnalyzation) AND defined(variable: SFCError)}}\r\n" +
			"__AnalyzeExpression(InputExp := {0}, DoAnalyze := SFCError, OutString => SFCErrorAnalyzation);\r\n" +
			"{{END_IF}}\r\n" +
			"{{IF defined(variable: __AnalyzeExpressionTable) AND defined(variable: SFCErrorAnalyzationTable) AND defined(variable: SFCError)}}\r\n" +
			"__AnalyzeExpressionTable(InputExp := {0}, DoAnalyze := SFCError, OutTable => SFCErrorAnalyzationTable);\r\n" +
			"{{END_IF}}\r\n" +
			"{{implicit off}}\r\n";
		
		/// <summary>
		/// Returns the snippet that has to be declared implicitly for this object.
		/// </summary>
		/// <returns>The snippet that has to be declared implicitly for this object.</returns>
		public string GetImplicitDeclarationSnippet()
		{
			string prefix = string.Empty;
			string suffix = string.Empty;
			if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 3, 0))
			{
				prefix = "{implicit on}\r\n";
				suffix = "{implicit off}\r\n";
			}
			var languageModelGuid = _metaObject.ObjectGuid;
			string declarations = "VAR\r\n" +
				"{messageguid '" + languageModelGuid.ToString() + "'}\r\n" +
				"{attribute 'property'}\r\n" +
				"{attribute 'transition'}\r\n" +
				prefix +
				GetDeclaration() +
				";\r\n" +
				"END_VAR\r\n" +
				suffix;
			return declarations;
		}
				
		private string GetDeclaration()
		{
			return string.Format("{0} : BOOL", _metaObject.Name);
		}
		
		/// <summary>
		/// Method name used in the language model, e.g. __getT1 for a transition named T1; the
		/// Error placeholder is only reached without a meta object.
		/// </summary>
		private string GetLanguageModelName()
		{
			if(_metaObject == null)
			{
				return "Error";
			}
			return "__get" + _metaObject.Name;
		}
		
		private string GetLanguageModelInterface()
		{
			// Propagates null when there is no meta object.
			string declaration = GetLanguageModelInterfaceRaw();
			if(declaration == null)
			{
				return null;
			}
			
			string signatureAttributes = string.Empty;
			if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.3.30"))
			{
				if(Implementation is ISignatureAttribute)
				{
					signatureAttributes = (Implementation as ISignatureAttribute).SignatureAttributes;
				}
				if (!string.IsNullOrEmpty(signatureAttributes))
				{
					signatureAttributes = "\r\n" + signatureAttributes;
				}
			}

			string implDeclaration = null;
			if (Implementation != null)
			{
				if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.2.10"))
				{
					implDeclaration = ((ILanguageModelSnippetProvider)Implementation).GetDeclarationSnippet();
				}
			}
			if (implDeclaration == null)
			{
				implDeclaration = string.Empty;
			}
			
			return "{implicit on}" +
			"\r\n{attribute 'property'}" +
			"\r\n{attribute 'transition'}" +
			signatureAttributes +
			declaration +
			implDeclaration +
			"\r\n{implicit off}";
		}
		
		private string GetLanguageModelInterfaceRaw()
		{
			if(_metaObject == null)
			{
				return null;
			}
			// get parent POU because the usertype does not exist here 
			IMetaObject parent = SystemInstances.ObjectMgr.GetObjectToRead
					(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
			Debug.Assert(parent != null);
	
			// Declares a BOOL method __get plus the name, with a local BOOL variable of the
			// transition's own name; the body from GetLanguageModelImplementation assigns that
			// local and copies it to the return value.
			return String.Format(@"
			METHOD {0} : BOOL
			VAR
				{1} : BOOL;
			END_VAR
			", GetLanguageModelName(), _metaObject.Name);
		}
		
		/// <summary>
		/// Builds the method body from the implementation text and reports through stExpression the
		/// single expression to analyze, or null when the text does not parse to one statement.
		/// </summary>
		private string GetLanguageModelImplementation(out string stExpression)
		{
			stExpression = null;
			
			string implementation =  ((ILanguageModelSnippetProvider)Implementation).GetImplementationSnippet();
			if(_metaObject == null)
			{
				return null;
			}
			stExpression = implementation;
			// set returnvalue of method as the text of the implementation
			string returnValueText = string.Format("{0} := {1};\r\n", _metaObject.Name, implementation);
			
			// check if there are pragmas in the text, and if so, 
			// add it to the text inside the implicit section
			// this is for compatibility reasons due to a change in the 
			// scanner introduced by FHSXX-6023
			if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 5, 2, 0) ||
			    Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 4, 70) &&
			    !(Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 5, 0, 0)))
			{
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(implementation);
				StringBuilder oldPragmas = new StringBuilder();
				
				IToken token = default(IToken);
				// append all pragmas in implementation with their position information to oldPragmas
				while(scanner.GetNext(ref token) == TokenType.Pragma)
				{
					oldPragmas.Append("{p " + token.Position + "}");
					oldPragmas.Append("{" + scanner.GetPragma(token) + "}");
				}
				returnValueText = oldPragmas.ToString() + returnValueText;
				// The analyzed expression is cut at its first semicolon, so x > 5; yields x > 5.
				int semicolonIndex = stExpression.IndexOf(';');
				if(semicolonIndex >= 0)
				{
					stExpression = stExpression.Substring(0, semicolonIndex);
				}
			}
			// modify method implementation to check for syntax errors in it
			IScanner impScanner = SystemInstances.LanguageModelMgr.CreateScanner(returnValueText, false,false,false,false);
			impScanner.AllowMultipleUnderlines = true;
			IParser impParser = SystemInstances.LanguageModelMgr.CreateParser(impScanner);
			// Parses the assignment so its non-empty statements can be counted.
			ISequenceStatement methodBody = impParser.ParseStatement();
			if (methodBody != null)
			{
				IStatement[] stats = methodBody.Statements;
				bool notEmpty = false;
				// notEmpty flips on each non-empty statement: the first sets it, and a second
				// clears it, drops stExpression and ends the loop. So the assignment text replaces
				// the implementation only when exactly one non-empty statement was parsed; zero,
				// two or more, or a failed parse leave the raw implementation text.
				foreach (IStatement i in stats)
				{
					if (!(i is IEmptyStatement))
					{
						notEmpty = !notEmpty;
						if(!notEmpty)
						{
							stExpression = null;
							break;
						}
					}
				}

				if (notEmpty)
				{
					implementation = returnValueText;
				}
			}
			// Every body ends with an implicit copy of the local into the return value, e.g.
			// __getT1 := T1;.
			return string.Concat(implementation, "{implicit on}\r\n", GetLanguageModelName(), " := ", _metaObject.Name,";\r\n{implicit off}\r\n");
		}
		
		/// <summary>
		/// Returns the language model of this transition.
		/// </summary>
		public string GetLanguageModel()
		{
			if(_metaObject == null)
			{
				throw new InvalidOperationException("This object does not belong to a meta object.");
			}
			Guid applicationId = Guid.Empty;
			Guid plcLogicId = Guid.Empty;		
			Guid POUCallerId = Guid.Empty;
			
			// get further information about the environment from the surrounding objects.
			if(_metaObject.ParentObjectGuid != Guid.Empty)
			{
				IMetaObject parentObj = SystemInstances.ObjectMgr.GetObjectToRead
					(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
				Debug.Assert(parentObj != null);
				
				POUCallerId = parentObj.ObjectGuid;
				
				// get application environment
				if(parentObj.ParentObjectGuid != Guid.Empty)
				{
					IMetaObject exchangeObject = SystemInstances.ObjectMgr.GetObjectToRead
						(_metaObject.ProjectHandle, parentObj.ParentObjectGuid);
					Debug.Assert(exchangeObject != null);
					if(exchangeObject.Object is IApplicationObject)
					{
						applicationId = exchangeObject.ObjectGuid;
					}
					else if(exchangeObject.Object is IPlcLogicObject)
					{
						plcLogicId = exchangeObject.ObjectGuid;
					}
				}
			}
			
			// create xml structure
			System.IO.StringWriter writer = new System.IO.StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(writer);
			xmlWriter.WriteStartElement("language-model");
			if(applicationId != Guid.Empty)
			{
				xmlWriter.WriteAttributeString("application-id", applicationId.ToString());
			}
			if(plcLogicId != Guid.Empty)
			{
				xmlWriter.WriteAttributeString("plclogic-id", plcLogicId.ToString());
			}
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			Debug.Assert(project != null);
			// library-id is only added for projects flagged as libraries.
			if(project.Library == true)
			{
				xmlWriter.WriteAttributeString("library-id", project.Id);
			}
			xmlWriter.WriteStartElement("method");
			xmlWriter.WriteAttributeString("id", XmlConvert.ToString(_metaObject.ObjectGuid));
			xmlWriter.WriteAttributeString("pou-id", XmlConvert.ToString(POUCallerId));
			xmlWriter.WriteAttributeString("name", GetLanguageModelName());
			xmlWriter.WriteElementString("interface", GetLanguageModelInterface());
			string stExpression = null;
			string _LanguageModel = GetLanguageModelImplementation(out stExpression);
			if (_LanguageModel != null)
			{
				if (Common.CompilerVersionManager.CompilerVersionToUse() >= s_V3520)
				{
					_LanguageModel = _LanguageModel + GetAnalyzationLanguageModel(stExpression);
				}
				xmlWriter.WriteElementString("body", _LanguageModel);		
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			return writer.ToString();
		}
		/// <summary>
		/// Version threshold for appending the analysis code in GetLanguageModel.
		/// </summary>
		static Version s_V3520 = new Version(3, 5, 2, 0);
		
		/// <summary>
		/// Return the analyzation for the <paramref name="stExpression"/>.
		/// </summary>
		/// <param name="stExpression">Expression to analyse.</param>
		/// <returns><paramref name="stExpression"/> transformed to an analyzation-language-model.</returns>
		internal static string GetAnalyzationLanguageModel(string stExpression)
		{
			// A null expression, as GetLanguageModelImplementation reports when the body is not a
			// single statement, produces no analysis code.
			if (stExpression == null)
			{
				return string.Empty;
			}

			return string.Format(CultureInfo.InvariantCulture, ANALYZATIONCODE,
				           stExpression);
		}


		/// <summary>
		/// Returns a List of guids to the objects that contain texts or language model references to this object.
		/// </summary>
		public Guid[] ObjectsToUpdate
		{
			get
			{
				Debug.Assert(_metaObject != null);
				
				// Only the parent object is listed; it is the same object whose GUID
				// GetLanguageModel writes as pou-id.
				return new Guid[] { _metaObject.ParentObjectGuid };
			}
		}
		
		public bool CanRename
		{
			get
			{
				return true;
			}
		}
		
		#endregion
		
		#region IFindReplaceAccess
		
		public string GetPositionText(long nPosition)
		{
			// Returns null without an implementation; otherwise the implementation resolves the
			// position.
			if(_implementation == null)
			{
				return null;
			}
			return ((IEmbeddedObject)_implementation).GetPositionText(nPosition);
		}

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			if(_implementation == null)
			{
				return null;
			}
			return ((IEmbeddedObject)_implementation).GetContentString(ref nPosition, ref nLength, bWord);
		}	
		
		#endregion
		
		#region ISupportUniqueIdGenerator
		
		[DefaultSerialization ("UniqueIdGenerator"),
		StorageVersion("3.3.0.0"),
		DefaultDuplication(DuplicationMethod.Standard)]
		private string UniqueIdGeneratorString 
		{
			get
			{
				// Serialization reads and writes the generator through this string, and restoring
				// overwrites the state of _idGen.
				return _idGen.StoreToString ();
			}
			
			set
			{
				_idGen.RestoreFromString (value);
			}
		}
	   
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return _idGen;
			}
		}

		#endregion
		
		#region Parent-child-relationship
		
		public bool AcceptsChildObject(Type childObjectType)
		{
			return Common.AcceptsChildObject(childObjectType);
		}
		
		public bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObject(parentObject);
		}
		
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return Common.CheckRelationships(parentObject, childObjects);
		}
		
		#endregion
		
		#region event methdos
		
		/// <summary>
		/// update implementation object.
		/// </summary>
		private void UpdateImplementation()
		{
			// Setting OwnerObject lets the implementation reach back to this transition; a null
			// implementation is skipped.
			if(_implementation != null)
			{
				_implementation.OwnerObject = this;
			}
		}
		
		#endregion
		
		#region IFindReplace

		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// Returns null when the implementation does not support find and replace.
			IFindReplace search = _implementation as IFindReplace;
			if(search == null)
				return null;
			return search.GetSearchableTextBlocks();
		}
		
		public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
		{
			SearchableTextBlock[] ret = null;
			// Prefers the implementation's IFindReplace2 interface, otherwise falls back to the
			// generic extension call, and returns null when neither is available.
			if(_implementation != null && _implementation is IFindReplace2)
			{
				ret = ((IFindReplace2)_implementation).GetSearchableTextBlocks(nPosition, nLength);
			}
			else if(_implementation != null && _implementation is IGenericInterfaceExtensionProvider &&
			        ((IGenericInterfaceExtensionProvider)_implementation).IsFunctionAvailable
			        ("GetSearchableTextBlocks") == true)
			{
				// Builds an Input document with nPosition and nLength children, the same layout
				// CallFunction parses.
				XmlDocument input = new XmlDocument();
				input.AppendChild(input.CreateElement("Input"));		
				input.DocumentElement.AppendChild(input.CreateElement("nPosition"));
				input.DocumentElement["nPosition"].InnerText = nPosition.ToString();
				input.DocumentElement.AppendChild(input.CreateElement("nLength"));
				input.DocumentElement["nLength"].InnerText = nLength.ToString();
				XmlDocument output = ((IGenericInterfaceExtensionProvider)_implementation).CallFunction("GetSearchableTextBlocks", input);
				List<SearchableTextBlock> blocks = new List<SearchableTextBlock>();
				// Reads SearchableTextBlock elements back from Output; missing Text, PositionIds
				// or PositionOffsets children become null, and entries that fail to parse as
				// numbers are skipped.
				foreach(XmlNode blockNode in output.DocumentElement.ChildNodes)
				{
					if(blockNode is XmlElement && blockNode.Name == "SearchableTextBlock")
					{
						SearchableTextBlock block = new SearchableTextBlock();
						block.Text = ((XmlElement)blockNode)["Text"] != null ? ((XmlElement)blockNode)["Text"].InnerText : null;
						if(((XmlElement)blockNode)["PositionIds"] != null )
						{
							List<long> positionIds = new List<long>();
							foreach(XmlNode positionIdNode in ((XmlElement)blockNode)["PositionIds"].ChildNodes)
							{
								if(positionIdNode is XmlElement && positionIdNode.Name == "PositionId")
								{
									long val;
									if(long.TryParse(((XmlElement)positionIdNode).InnerText, out val) == true)
									{
										positionIds.Add(val);
									}
								}
							}
							block.PositionIds = positionIds.ToArray();
						}
						else
						{
							block.PositionIds = null;
						}
						if(((XmlElement)blockNode)["PositionOffsets"] != null )
						{
							List<int> offsets = new List<int>();
							foreach(XmlNode offsetNode in ((XmlElement)blockNode)["PositionOffsets"].ChildNodes)
							{
								if(offsetNode is XmlElement && offsetNode.Name == "PositionOffset")
								{
									int val;
									if(int.TryParse(((XmlElement)offsetNode).InnerText, out val) == true)
									{
										offsets.Add(val);
									}
								}
							}
							block.PositionOffsets = offsets.ToArray();
						}
						else
						{
							block.PositionOffsets = null;
						}
						blocks.Add(block);
					}
				}
				ret = blocks.ToArray();
			}
			return ret;
		}

		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			// Replacement is skipped without notice when the implementation does not support
			// IFindReplace.
			IFindReplace search = _implementation as IFindReplace;
			if(search != null)
			{
				search.Replace(nPosition, nLength, stReplacement);
			}
		}
		#endregion
		
		#region IGenericInterfaceExtensionProvider
		
		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			// Event handling is passed on to the base provider created in the constructor.
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
				return;
			}
			throw new NotImplementedException();
		}

		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
				return;
			}
			throw new NotImplementedException();
		}

		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
				return;
			}
			throw new NotImplementedException();
		}
	
		public bool IsFunctionAvailable(string stFunction)
		{
			if(stFunction == null)
				throw new ArgumentNullException("stFunction");

			// Only GetSearchableTextBlocks is offered; every other name, including an empty one,
			// reports false.
			switch(stFunction)
			{
				case "GetSearchableTextBlocks":
					return true;
				default:
					return false;
			}
		}


		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if(stFunction == null)
				throw new ArgumentNullException("stFunction");
			if(functionData == null)
				throw new ArgumentNullException("functionData");
			
			// The result always has an Output root; unknown function names and a null block array
			// return it empty.
			XmlDocument functionResult = new XmlDocument();
			functionResult.AppendChild(functionResult.CreateElement("Output"));

			switch(stFunction)
			{
				case "GetSearchableTextBlocks":
					// Expects nPosition and nLength children under the root, as built by
					// GetSearchableTextBlocks; a missing child or non-numeric text throws.
					long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
					int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
					SearchableTextBlock[] blocks = GetSearchableTextBlocks(nPosition, nLength);

					if(blocks != null)
					{
						foreach(SearchableTextBlock block in blocks )
						{					
							// Writes each block in the layout GetSearchableTextBlocks parses,
							// omitting null Text, PositionIds and PositionOffsets so they read
							// back as null.
							XmlElement blockNode = functionResult.CreateElement("SearchableTextBlock");
							functionResult.DocumentElement.AppendChild(blockNode);
							if(block.Text != null)
							{
								XmlElement textNode = functionResult.CreateElement("Text");
								blockNode.AppendChild(textNode);
								textNode.InnerText = block.Text;
							}
							if(block.PositionIds != null)
							{
								XmlElement positionIdsNode = functionResult.CreateElement("PositionIds");
								blockNode.AppendChild(positionIdsNode);
								foreach(long posId in block.PositionIds)
								{
									XmlElement posIdNode = functionResult.CreateElement("PositionId");
									positionIdsNode.AppendChild(posIdNode);
									posIdNode.InnerText = posId.ToString();
								}
							}
							if(block.PositionOffsets != null)
							{
								XmlElement positionOffsNode = functionResult.CreateElement("PositionOffsets");
								blockNode.AppendChild(positionOffsNode);
								foreach(int posOffs in block.PositionOffsets)
								{
									XmlElement posOffNode = functionResult.CreateElement("PositionOffset");
									positionOffsNode.AppendChild(posOffNode);
									posOffNode.InnerText = posOffs.ToString();
								}
							}
						}
					}
					break;
				default:
					break;
			}
			return functionResult;
		}				
		
		#endregion
		
		#region ISupportRefactoring
		
		public bool Supports(Type operation)
		{
			// The implementation is passed as the only embedded object, so refactoring support and
			// execution depend entirely on it.
			return RefactoringHelper.CheckRefactoringSupportForEmbeddedObjects(
				operation,
				new IEmbeddedObject[] { Implementation });
		}

		public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, ICrossRefCollection crossReferences)
		{
			return RefactoringHelper.PerformRefactoringForEmbeddedObjects(
				refactoringEvent,
				crossReferences,
				new IEmbeddedObject[] { Implementation });
		}
		
		/// <summary>
		/// Resolved from the component manager's system instances on first use and then shared by
		/// all transition objects.
		/// </summary>
		private static readonly Lazy<IRefactoringService> s_RefactoringService =
			new Lazy<IRefactoringService>(
				() => (IRefactoringService)ComponentManager.Singleton.InstanceFactory.
				GetSystemInstance(typeof(IRefactoringService).ToString()));
		
		#endregion
	}

	#endregion
	
	#region TransitionObjectFactory
	
	[TypeGuid("{49F5A79E-8F4C-4bb7-9D1E-B78C0AA7A4F8}")]
	public class TransitionObjectFactory : IObjectFactory, IObjectFactory2
	{
		#region fields

		/// <summary>
		/// One wizard page per factory; Create() reads the chosen implementation factory from it.
		/// </summary>
		private ActionWizardPage _wizardPage = new ActionWizardPage(); 

		#endregion
	
		#region properties
		
		public Control ObjectNameControl
		{
			get
			{
				return _wizardPage.ObjectNameControl;
			}
		}
		
		public Icon LargeIcon
		{
			get
			{
				// Reuses the small icon for the large one.
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return Strings.GetString("TransitionObject.Description");
			}
		}
	
		public Guid Namespace 
		{
			get
			{
				return TransitionObject.NamespaceGuid;
			}
		}
		
		public string ObjectBaseName
		{
			get
			{
				// Base name offered for new objects of this type.
				return "TRANS";
			}
		}
				
		#endregion
	
		#region IObjectFactory	
		public IObject Create(string[] stBatchArguments)
		{
			// stBatchArguments[0] must hold the type GUID of an implementation object factory; new
			// Guid throws FormatException on text that is not a GUID, and further elements are
			// ignored.
			CheckBatchArguments(stBatchArguments);
			
			IImplementationObjectFactory factory = (IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stBatchArguments[0]));

			// The transition is created through the component manager by its TypeGuid, and its
			// implementation comes from the chosen factory.
			TransitionObject obj = (TransitionObject)ComponentManager.Singleton.CreateInstance(TransitionObject.TypeGuid);
			obj.Implementation = factory.Create();
			
			return obj;
		}
		
		public IObject Create()
		{
			// Sends the wizard choice through the batch-argument path, so interactive and batch
			// creation share one path.
			return Create(CreateBatchArgumentsFromWizardPage(_wizardPage));
		}

		public void ObjectCreated(int nProjectHandle, Guid guidObject)
		{
		}
			
		public string Name
		{
			get
			{
				return Strings.GetString("TransitionObject.Name");
			}
		}
	
		public Icon SmallIcon
		{
			get
			{
				return Strings.GetIcon("TransitionSmall.ico");
			}
		}
		
		public Control WizardPage
		{
			get
			{
				return _wizardPage;
			}
		}
		public bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObject(parentObject);
		}

		public Type ObjectType
		{
			get
			{
				return typeof(TransitionObject);
			}
		}
				
		#endregion	
	
		#region IObjectFactory2
		
		public Type[] EmbeddedObjectTypes
		{
			get
			{
				return new Type[] { typeof(IImplementationObject) };
			}
		}

		public string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
		{
			if (wizardPage == null)
			{
				throw new ArgumentNullException("wizardPage");
			}
			
			ActionWizardPage page = (ActionWizardPage)wizardPage;

            // The single argument is the type GUID of the implementation factory picked on the
            // page, as Create expects.
            return new string[] { Common.TypeGuidFromPublicObject(page.ImplementationObjectFactory).ToString() };
		}

		public void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments)
		{
			if (wizardPage == null)
			{
				throw new ArgumentNullException("wizardPage");
			}
			
			CheckBatchArguments(stsArguments);
			
			ActionWizardPage page = (ActionWizardPage)wizardPage;
			
			// Recreates the factory from the GUID only to select the matching language entry on
			// the page.
			IImplementationObjectFactory factory = 
				(IImplementationObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid(stsArguments[0]));
			ImplObjectFactoryEntry entry = new ImplObjectFactoryEntry(factory);
			page.SelectLanguage(entry.TypeGuidString);
		}	
		
		public void ObjectCreated(int nProjectHandle, Guid guidObject, string[] stsArguments)
		{}

		#endregion
		
		#region command implementation
		/// <summary>
		/// Requires a non-null array with at least one element; callers in this class read only the
		/// first element.
		/// </summary>
		private void CheckBatchArguments(string[] stsArguments)
		{
			if (stsArguments == null)
			{
				throw new ArgumentNullException("stsArguments");
			}
			if (stsArguments.Length < 1)
			{
				// Reports the actual count against the required minimum of one.
				throw new BatchTooFewArgumentsException(new string[0], stsArguments.Length, 1);
			}
		}
	
		#endregion
	}
	
	#endregion
}
