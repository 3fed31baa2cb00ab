/*
 * Parses a PLCopen XML content header element into fixed values exposed through read-only
 * properties. The constructor does all the work: it requires a name attribute and keeps each
 * optional attribute as null when it is absent. It also parses the modification timestamp, takes
 * the Comment child's inner XML and collects additional data through the shared import helper. A
 * missing name or an unparsable timestamp is reported as an XmlSchemaException.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>
	/// Information about the content of the XML file 
	/// </summary>
	internal class PLCopenXMLContentHeader : IPLCopenXMLContentHeader2
	{
		private string _stName;
		private string _stVersion;
		private DateTime? _modificationDateTime;
		private string _stOrganization;
		private string _stAuthor;
		private string _stLanguage;
		private string _stComment;
		private IData[] _addData;

		/// <summary>Creates a new PLCopenXMLContentHeader instance</summary>
		/// <param name="element">Content header element.</param>
		internal PLCopenXMLContentHeader(XmlElement element)
		{
			// The assert runs only in debug builds; elsewhere a null element fails at the first
			// attribute lookup.
			Debug.Assert(element != null);

			// Only the presence of the name attribute is checked, so an empty name is accepted.
			if (!element.HasAttribute("name"))
			{
				throw new XmlSchemaException(Resources.ImportError_ContentHeader_NameMissing);
			}

			_stName = element.GetAttribute("name");
			// GetAttribute returns an empty string for a missing attribute, so HasAttribute is
			// what makes an absent attribute null rather than empty.
			_stVersion = element.HasAttribute("version") ? element.GetAttribute("version") : null;
			try
			{
				_modificationDateTime = element.HasAttribute("modificationDateTime") ? (DateTime?) XmlConvert.ToDateTime(element.GetAttribute("modificationDateTime"), XmlDateTimeSerializationMode.Unspecified) : null;
			}
			catch (Exception e)
			{
				// Any parse failure is rethrown as a schema error with the original exception kept
				// as the inner exception.
				throw new XmlSchemaException(Resources.ImportError_ModificationDateTimeMalformed, e);
			}
			_stOrganization = element.HasAttribute("organization") ? element.GetAttribute("organization") : null;
			_stAuthor = element.HasAttribute("author") ? element.GetAttribute("author") : null;
			_stLanguage = element.HasAttribute("language") ? element.GetAttribute("language") : null;

			// The indexer returns the first child element named Comment, or null, which leaves the
			// comment null.
			XmlElement tmp = element["Comment"];
			if (tmp != null)
			{
				// InnerXml keeps any nested markup rather than only the text.
				_stComment = tmp.InnerXml;
			}
			// The addData child may be null here when the element has none.
			_addData = AbstractPLCopenXMLImportObject.GetAddData(element["addData"], null);
		}


		/// <summary>Name of the content</summary>
		public string Name
		{
			get { return _stName; }
		}

		/// <summary>Version of this PLCopen XML file</summary>
		public string Version
		{
			get { return _stVersion; }
		}

		/// <summary>Creation or last modification date (ISO 8601 format)</summary>
		public DateTime? ModificationDateTime
		{
			get { return _modificationDateTime; }
		}

		/// <summary>Content provider</summary>
		public string Organization
		{
			get { return _stOrganization; }
		}

		/// <summary>Original author of the content</summary>
		public string Author
		{
			get { return _stAuthor; }
		}

		/// <summary>Project languages</summary>
		public string Language
		{
			get { return _stLanguage; }
		}

		/// <summary>Free format</summary>
		public string Comment
		{
			get { return _stComment; }
		}
		
		 /// <summary>Additional data</summary>
		public IData[] AddData
		{
			get { return _addData; }
		}
	}
}
