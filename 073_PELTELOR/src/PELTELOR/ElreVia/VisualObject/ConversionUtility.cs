/*
 * Turns a language-model XML text into a cache of POU entries and their methods. It lets callers
 * add or remove methods on the visualization function block, then writes the model back as XML,
 * carrying over the nodes and attributes it did not interpret. The constructor only reads the
 * version comment from the raw text. Prepare must then supply the generated entries before any
 * member that calls CheckPreparation. Each method change updates both the cached PouInfo and the
 * entries' function block description, and sets ConversionDone. The message classes report
 * conversion outcomes under one shared category.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Text;
using System.Collections;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Represents a VisualObject conversion message category.
	/// </summary>
	[Core.Components.TypeGuid("{43B2A435-15ED-43D5-9569-9D75337E96EE}")]
	public class VisualObjectConversionMessageCategory : Core.Messages.IMessageCategory
	{
		/// <summary>
		/// Singleton instance of this class.
		/// </summary>
		public static VisualObjectConversionMessageCategory Singleton = new VisualObjectConversionMessageCategory();

		/// <summary>
		/// <see cref="Core.Messages.IMessageCategory.Text">Messages.IMessageCategory.Text</see>.
		/// </summary>
		public string Text
		{
			get
			{
				return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualObjectConversionMessageCategory_Text");
			}
		}
		/// <summary>
		/// <see cref="Core.Messages.IMessageCategory.Icon">Messages.IMessageCategory.Icon</see>.
		/// </summary>
		public System.Drawing.Icon Icon
		{
			get
			{
				// No icon is supplied for this category, so callers receive null.
				return null;
			}
		}
	}
	
	#region MessageBase
	/// <summary>
	/// Holds the text, project handle and object guid shared by the failed and done messages;
	/// position, offset and length are fixed at zero and severity is always Information.
	/// </summary>
	public abstract class VisualObjectConversionMessageBase
	{
		private string _stMsg;
		private int _iProjectHandle;
		private Guid _objGuid;
		
		protected VisualObjectConversionMessageBase(string stMsg, int iProj, Guid objGuid)
		{
			// A null text is rejected here; an empty string is accepted.
			if (stMsg == null)
				throw new ArgumentNullException("stMsg");
			_stMsg = stMsg;
			_iProjectHandle = iProj;
			_objGuid = objGuid;
		}
		
		public int ProjectHandle
		{
			get { return _iProjectHandle; }
		}
		
		public System.Guid ObjectGuid
		{
			get {return _objGuid;}
		}
		public long Position
		{
			get { return 0;}
		}
		public short PositionOffset
		{
			get { return 0; }
		}
		public short Length
		{
			get { return 0; }
		}
		public string Text
		{
			get { return _stMsg; }
		}
		public Core.Messages.Severity Severity
		{
			get { return Core.Messages.Severity.Information; }
		}
	}
	#endregion

	#region FailedMessage
	public class VisualObjectConversionFailedMessage
		: VisualObjectConversionMessageBase, Core.Messages.IMessage
	{
		public VisualObjectConversionFailedMessage(string stMsg, int iProjHandle, System.Guid objGuid) : base(stMsg, iProjHandle, objGuid)
		{
		}
	}
	#endregion
	
	#region DoneMessage
	public class VisualObjectConversionDoneMessage : VisualObjectConversionMessageBase, Core.Messages.IMessage, IMessageMigrationInformation
	{
		public VisualObjectConversionDoneMessage(string stMsg, int iProjHandle, System.Guid objGuid) : base(stMsg, iProjHandle, objGuid)
		{
		}
	}
	#endregion
	
	/// <summary>
	/// Prepare must run before the query and edit methods, because they call CheckPreparation and
	/// throw InvalidOperationException until entries have been supplied.
	/// </summary>
	public class ConversionUtility
	{
		private GeneratedLanguageModelEntriesData _entries;
		private bool _bConversionDone = false;
		/// <summary>
		/// Maps each top-level POU name to its PouInfo. Method PouInfos live inside their parent,
		/// not here.
		/// </summary>
		private Hashtable _htNamePouInfoCache = new CodeGeneration.CaseInsensitiveHashtable();
		
		/// <summary>
		/// Root-level attributes and child nodes that FillCache did not interpret; WriteXml replays
		/// them so they survive the round trip.
		/// </summary>
		private XmlNode[] _savedUnknownNodes = new XmlNode[0];
		private XmlAttribute[] _savedUnknownAttributes = new XmlAttribute[0];
		
		/// <summary>
		/// Taken from the first comment that precedes the first element of the text, and stays 0
		/// when no such comment exists.
		/// </summary>
		private int _iLmVersion = 0;
		private string _stLm = null;
		
		public ConversionUtility(string stLm)
		{
			_stLm = stLm;
			_bConversionDone = false;
			// Only the version is read here; the POU cache is filled later by Prepare.
			ParseForLanguageModelVersion();
		}
		
		public bool ReadyForConversion
		{
			get {return _entries != null;}
		}
		
		public void Prepare(GeneratedLanguageModelEntriesData entries)
		{
			_entries = entries;
			// FillCache does not clear the cache, so preparing twice overwrites POUs of the same
			// name and keeps the others.
			FillCache(_stLm);	
		}
		
		public int LanguageModelVersion
		{
			get { return _iLmVersion; }	
		}
		public bool HasMethod(string stPou, string stMethod)
		{
			CheckPreparation();
			// An unknown POU yields false rather than an exception, which AddMethod relies on for
			// its duplicate check.
			if (!HasPou(stPou))
				return false;
			PouInfo pi = (PouInfo)_htNamePouInfoCache[stPou];
			if (pi.GetMethod(stMethod) != null)
				return true;
			return false;
		}
		
		public bool HasPou(string stPou)
		{
			CheckPreparation();
			return _htNamePouInfoCache.ContainsKey(stPou);
		}
		
		public void AddMethod(string stPou, string stMethod, string stInterface, string stBody) 
		{
			CheckPreparation();
			// The duplicate check runs first; for an unknown POU it returns false, so the next
			// check reports the missing POU.
			if (HasMethod(stPou, stMethod))
				throw new ArgumentException(string.Format("Method {0}.{1} already exists", stPou, stMethod));
			if (!HasPou(stPou))
				throw new ArgumentOutOfRangeException(string.Format("Pou {0} not found", stPou));
			PouInfo piPou = (PouInfo)_htNamePouInfoCache[stPou];
			Debug.Assert(piPou != null);
			// The == test is an ordinal, case-sensitive comparison, so stPou must match FbName
			// exactly. Any other POU ends in InvalidOperationException, and SetDirty is never
			// reached.
			if (stPou == VisuFb)
			{
				// One fresh guid is shared by the cached method and the description entry, so the
				// id written by WriteXml matches the one the description records.
				Guid gd = Guid.NewGuid();
				piPou.AddMethod(new PouInfo(gd, stMethod, stInterface, stBody, piPou));
				_entries.VisuFbDescription.AddMethod(stMethod, gd);
			}
			else throw new InvalidOperationException("Only methods on visualizations are supported in the ConversionUtility at the moment.");
			SetDirty();
		}

		public void AddEmptyMethod(string stPou, string stMethod, string stInterface)
		{
			// The body is a single ";" statement.
			AddMethod(stPou, stMethod, stInterface, ";");
		}
			
		public void AddPou(string stPou, string stInterface, string stBody)
		{
			CheckPreparation();
			throw new InvalidOperationException("AddPou is not yet supported in the ConversionUtility.");

		}
		
		public void RemoveMethod(string stPou, string stMethod)
		{
			CheckPreparation();
			if (!HasPou(stPou))
				throw new ArgumentOutOfRangeException(string.Format("Pou {0} not found", stPou));
			PouInfo piPou = (PouInfo)_htNamePouInfoCache[stPou];
			Debug.Assert(piPou != null);
			if (stPou == VisuFb)
			{
				// Removing a name the cache does not hold does nothing on this side, and SetDirty
				// still runs afterwards.
				piPou.RemoveMethod(stMethod);
				_entries.VisuFbDescription.RemoveMethod(stMethod);
			}
			else throw new InvalidOperationException("Only methods on visualizations are supported in the ConversionUtility at the moment.");
			SetDirty();
		}
		
		public void RemovePou(string stName)
		{
			CheckPreparation();
			throw new InvalidOperationException("RemovePou is not yet supported in the ConversionUtility.");
		}
		
		public string VisuFb
		{
			get
			{
				// There is no preparation check here; _entries must already be set or the access
				// fails.
				return _entries.VisuFbDescription.FbName;
			}
		}
		
		public GeneratedLanguageModelEntriesData LanguageModelEntries
		{
			get 
			{
				return _entries;
			}
		}
		
		public void AddEmptyPou(string stPou, string stInterface) 
		{
			CheckPreparation();
			// AddPou always throws, so this method never adds anything.
			AddPou(stPou, stInterface, ";");		
		}

		/// <summary>
		/// The version comment comes from iMaxLmVersion, not from the version read at construction.
		/// The returned list holds two nodes: that comment, then the language-model element.
		/// </summary>
		public XmlNodeList WriteXml(int iMaxLmVersion)
		{
			CheckPreparation();
			
			System.Xml.XmlDocument doc = new XmlDocument();
			
			doc.AppendChild(doc.CreateComment(LanguageModelVersionHelper.GetVersionString(iMaxLmVersion)));			
			XmlNode nodeLm = doc.CreateElement("language-model");
			
			foreach(XmlAttribute attr in _savedUnknownAttributes)
				XmlUtils.AddExternalAttribute(nodeLm, doc, attr);
			foreach(XmlNode node in _savedUnknownNodes)
				XmlUtils.AddExternalNode(nodeLm, doc, node);
			
			// POUs come out in hashtable order, not input order; each PouInfo writes its methods
			// as sibling elements right after itself.
			foreach(PouInfo pi in _htNamePouInfoCache.Values)
			{
				 pi.WriteToXmlDoc(nodeLm, doc);
			}

			doc.AppendChild(nodeLm);
			return doc.ChildNodes;
		}

		public bool ConversionDone
		{
			get
			{
				return _bConversionDone;
			}
		}
		#region private methods

		private void SetDirty()
		{
			// Once set, the flag is never reset, so ConversionDone stays true after the first
			// successful add or remove.
			_bConversionDone = true;
		}

		private void FillCache(string stLm)
		{
			try
			{	
				XmlDocument doc = new XmlDocument();
				// load the xml document
				// there must be an <a>-element around the xml doc, because
				// when the <language-model>-root element is missing, the spaces
				// before this element cause an error:
				// Data at the root level is invalid. Line 1, position 1.
				StringBuilder sb = new StringBuilder();
				// Wrapping also lets several top-level nodes be parsed as one document. Only "pou"
				// and "method" elements directly inside the text, or inside its <language-model>
				// root element, are parsed; everything else there, including comments, is kept and
				// written back unchanged.
				sb.Append("<a>");
				sb.Append(stLm);
				sb.Append("</a>");
				doc.LoadXml(sb.ToString());
				// When a language-model element exists, nodes outside it, such as the leading
				// version comment, are not saved; WriteXml writes a fresh comment instead.
				System.Xml.XmlNode root = doc["a"]["language-model"] ?? doc["a"];
				ParseAttributes(root);
				ParseChildren(root.ChildNodes);
			}
			catch (Exception ex)
			{
				// Malformed XML, a bad guid, a missing id and a method without pou-id all surface
				// as this one exception type, with the cause as inner exception.
				throw new InvalidLanguageModelException(ex);	
			}
		}

		/// <summary>
		/// No root attribute is interpreted, so every one is kept for output.
		/// </summary>
		private void ParseAttributes(XmlNode nodeRoot)
		{
			ArrayList unknown = new ArrayList();
			// enumerate attributes
			foreach (XmlAttribute nodeAttr in nodeRoot.Attributes)
			{
				unknown.Add(nodeAttr);
			}
			_savedUnknownAttributes = new XmlAttribute[unknown.Count];
			unknown.CopyTo(_savedUnknownAttributes);
		}
		/// <summary>
		/// Runs in two passes: POUs are collected by guid first, so a method may appear before its
		/// POU in the text. A method whose pou-id matches no POU here is discarded. A repeated guid
		/// or name keeps only the later entry.
		/// </summary>
		private void ParseChildren(XmlNodeList nodesChildren)
		{
			ArrayList unhandledNodes = new ArrayList();
			Hashtable pous = new Hashtable();
			ArrayList methods = new ArrayList();
			// enumerate child nodes
			foreach (XmlNode nodeChild in nodesChildren)
			{
				switch (nodeChild.Name)
				{
					case "pou":
						PouInfo piPou = new PouInfo(nodeChild);
						pous[piPou.Guid] = piPou;
						break;
					case "method":
						PouInfo piMethod = new PouInfo(nodeChild);
						methods.Add(piMethod);
						break;
					default:
						unhandledNodes.Add(nodeChild);
						break;
				}
			}
			
			// now add the methods
			foreach(PouInfo piMethod in methods)
			{
				PouInfo piParent = (PouInfo)pous[piMethod.ParentGuid];
				if (piParent != null)
					piParent.AddMethod(piMethod);
			}
			// .. and add the pous to the hash
			foreach(PouInfo piPou in pous.Values)
			{
				_htNamePouInfoCache[piPou.Name] = piPou;
			}

			
			// save unhandled nodes
			_savedUnknownNodes = new XmlNode[unhandledNodes.Count];
			unhandledNodes.CopyTo(_savedUnknownNodes);
		}
		
		

		/// <summary>
		/// Reads node by node up to the first element. With an XML declaration, a comment, then
		/// &lt;language-model&gt;, the version comes from that comment. If an element comes first,
		/// the version stays 0.
		/// </summary>
		private void ParseForLanguageModelVersion()
		{
			try
			{
				StringReader sr = new StringReader(_stLm);
				XmlReader reader = new XmlTextReader(sr);
				do
				{
					reader.Read();
					if (reader.NodeType == XmlNodeType.Comment)
					{
						_iLmVersion = LanguageModelVersionHelper.GetVersionNumber(reader.Value);
				
						break;
					}
				} while (reader.NodeType != XmlNodeType.Element);
				reader.Close();
				sr.Close();
				
			}
			catch
			{
				Debug.Assert(false, "ParseForLanguageModelVersion called with invalid languagemodel!");
				// The exception is rethrown, so invalid text makes the constructor itself fail.
				throw;
			}
		}

		private void CheckPreparation()
		{
			// ReadyForConversion only tests whether Prepare supplied non-null entries.
			if (!ReadyForConversion)
				throw new InvalidOperationException("ConversionUtilitiy not ready!");
		}

		#endregion

		/// <summary>
		/// Holds one POU or one method. A non-empty parent guid is what marks a method, both when
		/// reading and when writing.
		/// </summary>
		class PouInfo
		{
			string _stName;
			string _stInterface;
			string _stBody;
			Guid _gd = Guid.Empty;
			Guid _gdParent = Guid.Empty;
			
			
			Hashtable _htMethodNamePouInfo = new CodeGeneration.CaseInsensitiveHashtable();
			
			XmlNode[] _savedNodes = new XmlNode[0];
			XmlAttribute[] _savedAttributes = new XmlAttribute[0];
			
			public PouInfo(XmlNode node)
			{
				ParsePouInfo(node);
			}
			
			/// <summary>
			/// With no parent the guid stays empty, so the instance is written as a POU.
			/// </summary>
			public PouInfo(Guid gd, string stName, string stInterface, string stBody) : this(gd, stName, stInterface, stBody, null)
			{
			}
			
			public PouInfo(Guid gd, string stName, string stInterface, string stBody, PouInfo piParent)
			{
				_gd = gd;	_stName = stName;	_stInterface = stInterface; _stBody = stBody;
				if (piParent != null)
					_gdParent = piParent.Guid;
			}
			
			public string Name
			{
				get {return _stName;}
				set {_stName = value;}
			}
			public string Interface
			{
				get {return _stInterface;}
				set {_stInterface = value;}
			}
			public string Body
			{
				get {return _stBody;}
				set {_stBody = value;}
			}
			public Guid Guid
			{
				get {return _gd;}
			}
			public Guid ParentGuid
			{
				get {return _gdParent;}
			}
			
			public void AddMethod(PouInfo method)
			{
				if (method == null)
					throw new ArgumentNullException("method");
				// Methods are keyed by name, so adding one with an existing name replaces it.
				_htMethodNamePouInfo[method.Name] = method;
			}
			public void RemoveMethod(string stName)
			{
				_htMethodNamePouInfo.Remove(stName);
			}
			public PouInfo GetMethod(string stName)
			{
				return (PouInfo)_htMethodNamePouInfo[stName];
			}
			
			public void WriteToXmlDoc(XmlNode nodeParent, XmlDocument doc)
			{
				// The element name is chosen from the parent guid, not from the name the node was
				// parsed from, so a method is always written with its pou-id.
				bool bDoMethod = ParentGuid != Guid.Empty;
				XmlElement element = doc.CreateElement(bDoMethod ? "method" : "pou");
				
				XmlAttribute attr = doc.CreateAttribute("id");
				attr.InnerText = XmlConvert.ToString(Guid);
				element.Attributes.Append(attr);
				
				attr = doc.CreateAttribute("name");
				attr.InnerText = Name;
				element.Attributes.Append(attr);
				
				if (bDoMethod)
				{
					attr = doc.CreateAttribute("pou-id");
					attr.InnerText = XmlConvert.ToString(ParentGuid);
					element.Attributes.Append(attr);
				}
				
				// Saved attributes are appended after id, name and pou-id, and an imported
				// attribute with one of those names replaces the value set above.
				foreach(XmlAttribute extAttr in _savedAttributes)
				{
					XmlUtils.AddExternalAttribute(element, doc, extAttr);
				}
				
				XmlElement el = doc.CreateElement("interface");
				el.InnerText = _stInterface;
				element.AppendChild(el);
				
				XmlElement elBody = doc.CreateElement("body");
				elBody.InnerText = _stBody;
				element.AppendChild(elBody);


				// Unknown child nodes follow interface and body, so the output keeps its fixed
				// order: interface, body, then extras.
				foreach(XmlNode node in _savedNodes)
				{
					XmlUtils.AddExternalNode(element, doc, node);
				}
				
				nodeParent.AppendChild(element);	
				
				// recurse through the methods and add them:
				foreach(PouInfo piMethod in _htMethodNamePouInfo.Values)
				{
					piMethod.WriteToXmlDoc(nodeParent, doc);
				}
			}
			
			private void ParsePouInfo(XmlNode node)
			{
				ParseAttributes(node);
				// Attributes must be parsed first because this check needs _gdParent.
				if (node.Name == "method" && _gdParent == Guid.Empty)
					throw new ArgumentException("Node for a method does not contain a parent guid");
				ParseChildren(node);	
			}
			
			private void ParseAttributes(XmlNode node)
			{
				ArrayList unhandledAttributes = new ArrayList();
				foreach (XmlAttribute attr in node.Attributes)
				{
					switch(attr.Name)
					{
						case "id":
							// An unparsable guid throws FormatException here; FillCache wraps it
							// as InvalidLanguageModelException.
							_gd = new Guid(attr.InnerText);
							break;
						case "pou-id":
							_gdParent = new Guid(attr.InnerText);
							break;
						case "name":
							_stName = attr.InnerText;
							break;
						default:
							unhandledAttributes.Add(attr);
							break;
					}
				}
				// validate
				if (_gd == Guid.Empty)
					throw new ArgumentException("Node does not contain a ATTR_ID", "node");
					
				_savedAttributes = new XmlAttribute[unhandledAttributes.Count];
				unhandledAttributes.CopyTo(_savedAttributes);	
				
			}
			
			private void ParseChildren(XmlNode node)
			{
				ArrayList unhandledNodes = new ArrayList();
				// enumerate child nodes
				foreach (XmlNode nodeChild in node.ChildNodes)
				{
					// A repeated interface or body element overwrites the earlier text and is not
					// saved as an unknown node.
					switch (nodeChild.Name)
					{
						// the interface
						case "interface":
							_stInterface = nodeChild.InnerText;
							break;
							
						// the body
						case "body":
							_stBody = nodeChild.InnerText;
							break;
							
						default:
							unhandledNodes.Add(nodeChild);
							break;
					}
				}
				// and save the rest
				_savedNodes = new XmlNode[unhandledNodes.Count];
				unhandledNodes.CopyTo(_savedNodes);
			}
		}
	}
	
	internal class InvalidLanguageModelException : Exception
	{
		/// <summary>
		/// The message is empty, so the cause must be read from the inner exception.
		/// </summary>
		public InvalidLanguageModelException(Exception exBase) : base ("" , exBase) {}
		public InvalidLanguageModelException() {}
	}
	
	/// <summary>
	/// Copies nodes between documents via ImportNode, because a node owned by one XmlDocument
	/// cannot be appended to another.
	/// </summary>
	internal abstract class XmlUtils
	{
		public static void AddExternalNode(XmlNode nodeDestParent, XmlDocument docDest, XmlNode nodeSource)
		{
			// A deep import copies the whole subtree, so later edits to the source do not reach
			// the output.
			XmlNode nodeNew = docDest.ImportNode(nodeSource, true);
			nodeDestParent.AppendChild(nodeNew);
		}
	
		public static void AddExternalAttribute(XmlNode nodeDestParent, XmlDocument docDest, XmlAttribute attrSource)
		{
			XmlAttribute attrNew = (XmlAttribute)docDest.ImportNode(attrSource, false);
			// XmlAttributeCollection.Append replaces any attribute of the same name already on the
			// destination.
			nodeDestParent.Attributes.Append(attrNew);
		}
		
		public static string GetXmlAsString(XmlDocument doc)
		{
			XmlWriter writer = null;
			string stResult = string.Empty;

			try
			{
				StringWriter sw = new StringWriter();
				// An XmlTextWriter writes with no indentation by default, so the string comes out
				// on one line.
				writer = new XmlTextWriter(sw);
				doc.WriteTo(writer);
				// The writer is closed before reading the StringWriter so that all buffered output
				// is flushed into it.
				writer.Close();
				stResult = sw.ToString();
			}
			catch (Exception ex)
			{
				Debug.Assert(false, "Writing the xml of a visu conversion failed: " + ex.ToString());
				throw;
			}
			return stResult;
		}
		
		/// <summary>
		/// Writes each node in list order, which fits the comment-plus-element list returned by
		/// WriteXml.
		/// </summary>
		public static string GetXmlAsString(XmlNodeList nodes)
		{
			XmlWriter writer=null;
			string stResult = string.Empty;
			
			try 
			{
				StringWriter sw = new StringWriter();
				writer = new XmlTextWriter(sw);
				foreach(XmlNode node in nodes)
				{
					node.WriteTo(writer);
				}
				writer.Close();
				stResult = sw.ToString();
			}
			catch (Exception ex)
			{
				Debug.Assert(false, "Writing the xml of a visu conversion failed: " + ex.ToString());
				// After the debug assertion the exception is rethrown, so callers never receive a
				// partial string.
				throw;
			}
			return stResult;
		}
	}
}
