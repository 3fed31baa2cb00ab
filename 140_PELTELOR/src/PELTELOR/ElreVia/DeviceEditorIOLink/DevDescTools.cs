using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
	/// <summary>
	/// Handling of code-components
	/// </summary>
	public class DevDescTools
	{
		public DeviceDescription DevDesc;

		/// <summary>
		///  This Constructor creates an object from the embedded template-devdesc
		/// </summary>
		public DevDescTools()
		{
			// load the embedded devdesc-template-file
			using (Stream s = Resources.ResourceManager.GetStreamFromResource("DeviceDescription.template.devdesc.xml"))
			{

			// and deserialize it
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(DeviceDescription));

			// XmlSerializer throws InvalidOperationException if the template's root element does
			// not match DeviceDescription.
			using (XmlReader rdr = XmlReader.Create(s))
				this.DevDesc = (DeviceDescription)xmlSerializer.Deserialize(rdr);
			}
		}

		/// <summary>
		/// Adds a file reference to the IODD; the actual text-file has to be added by the caller
		/// </summary>
		public void AddFile(string fileName, string identifier)
		{
			// get the english Language Element of the DevDesc
			DeviceDescriptionFilesLanguage lang = this.DevDesc.Files.Language.Find(
				delegate(DeviceDescriptionFilesLanguage l)
				{ return l.Lang == "en"; }
			);

			// create the new File-Element
			FileType newFile = new FileType(fileName, FileTypeFileref.Local, identifier);
			// The template must contain a Files language element with Lang "en". Without one, lang
			// is null and this line throws.
			lang.File.Add(newFile);
		}

		/// <summary>
		/// Adds an additional file reference to the IODD; the actual text-file has to be added by the caller
		/// </summary>
		public void AddAdditionalFile(string fileName, string identifier)
		{
			// add new <AdditionalFile>-Element
			DeviceDescriptionDeviceDeviceInfoFile newFile = new DeviceDescriptionDeviceDeviceInfoFile(identifier);
			// The AdditionalFile and the File element both carry the same identifier. Its Name is
			// the identifier prefixed with "localFiles:".
			newFile.Name = "localFiles:" + identifier;
			newFile.Value = fileName;
			this.DevDesc.Device.DeviceInfo.AdditionalFiles.Add(newFile);

			// add new <File>-Element
			this.AddFile( fileName, identifier );
		}

		/// <summary>
		/// Gets the language element with the given "lang" parameter (en, de, ...); if a language element with the given 
		/// parameter doesn't exist, a new one is added
		/// </summary>
		public DeviceDescriptionStringsLanguage GetDevDescLanguage( string lang )
		{
			// find the right strings-identifier
			DeviceDescriptionStrings stringsNS = this.DevDesc.Strings.Find(delegate(DeviceDescriptionStrings s)
			{ return s.Namespace == "localStrings"; }
			);

			// find the language-element
			DeviceDescriptionStringsLanguage language = stringsNS.Language.Find(delegate(DeviceDescriptionStringsLanguage l)
			{ return l.Lang == lang; }
			);

			// create new if not available
			if (language == null)
			{
				// The String list is created empty so that callers can add entries straight away.
				// A later call with the same lang finds this element and does not create a second
				// one.
				language = new DeviceDescriptionStringsLanguage();
				language.Lang = lang;
				language.String = new List<DeviceDescriptionStringsLanguageString>();
				stringsNS.Language.Add(language);
			}

			return language;
		}

		/// <summary>
		/// Adds a new Element to the default-tag of the given parameter
		/// </summary>
		public void AddDefaultElement(ParameterType parameter, string elementName, string elementValue)
		{
			// Only the first Default entry is extended, so the parameter must have at least one.
			ValueType valueType = parameter.Default[0];

			// add new devdesc-valuelement-entry
			ValueTypeElement newElement = new ValueTypeElement();
			// No check is made for an existing element with this name, so a repeated call adds a
			// duplicate.
			newElement.Name = elementName;
			newElement.Text = new List<string>();
			newElement.Text.Add(elementValue);
			valueType.Element.Add(newElement);
		}
	}  // DevDescTools
}  // PELTELOR.ElreVia.DeviceEditorIOLink
