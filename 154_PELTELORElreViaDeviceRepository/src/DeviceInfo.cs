/*
 * Parses a <DeviceInfo> element into string and file references and resolves them only when a
 * property is read. Text properties go through the shared LocalizedStringTable on each read. File
 * properties open their file through a RepositoryFileReference and the LocalizedFileTable. Icon is
 * loaded once and cached until DestroyIcon, while Image is read again on every call.
 * ExportForDeviceCache writes the same data into a device cache entry, collecting the string
 * references into a list and the file entries into a namespace's file lists.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// What a description says about its device (&lt;DeviceInfo&gt;): name, description and vendor
	/// as references into the string table, order number, icon and picture as references into the
	/// file table, the categories and families it is filed under, and additional files by key.
	/// A device without categories is filed under the category of its device type.
	/// </summary>
	internal class DeviceInfo : IDeviceInfo3
	{
		private LocalizedStringTable _strings;
		private LocalizedFileTable _files;
		private StringRef _name;
		private StringRef _description;
		private StringRef _vendor;
		private StringRef _defaultInstanceName;
		private string _stOrderNumber;
		private RepositoryFileReference _icon;
		private RepositoryFileReference _image;
		/// <summary>
		/// Category numbers in document order. When the description has none, this holds the device
		/// type.
		/// </summary>
		private LList<int> _categories = new LList<int>();
		private LList<string> _families = new LList<string>();
		private RepositoryFileReferenceCollection _additionalFiles = new RepositoryFileReferenceCollection();
		/// <summary>
		/// Cached result of the Icon getter. It is owned here and released by DestroyIcon.
		/// </summary>
		private Icon _loadedIcon;

		/// <summary>Reads the &lt;DeviceInfo&gt; element the reader is on and leaves the reader after it.</summary>
		internal DeviceInfo(LocalizedStringTable stringTable, LocalizedFileTable fileTable, XmlReader reader, IRepositorySource location, int nType)
		{
			_strings = stringTable;
			_files = fileTable;
			if (!reader.IsEmptyElement)
			{
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType != XmlNodeType.Element)
					{
						reader.Skip();
						continue;
					}
					switch (reader.Name)
					{
						case "Name":
							_name = ReadStringRef(reader);
							break;
						case "Description":
							_description = ReadStringRef(reader);
							break;
						case "Vendor":
							_vendor = ReadStringRef(reader);
							break;
						case "DefaultInstanceName":
							_defaultInstanceName = ReadStringRef(reader);
							break;
						case "OrderNumber":
							_stOrderNumber = reader.ReadElementString().Trim();
							break;
						case "Icon":
							_icon = ReadFileRef(reader);
							break;
						case "Image":
							_image = ReadFileRef(reader);
							break;
						case "Category":
							// Parsing uses the invariant culture; text that isn't an integer
							// throws and stops the read.
							_categories.Add(int.Parse(reader.ReadElementString().Trim(), CultureInfo.InvariantCulture));
							break;
						case "Family":
							_families.Add(reader.ReadElementString().Trim());
							break;
						case "AdditionalFiles":
							ReadAdditionalFiles(reader);
							break;
						default:
							reader.Skip();
							break;
					}
				}
			}
			// Consumes the end tag, or the empty element, before the category default is applied.
			reader.Read();

			// For example, a description without <Category> read with nType 4096 gets Categories
			// {4096}. A negative nType leaves the list empty.
			if (_categories.Count == 0 && nType >= 0)
				_categories.Add(nType);
		}

		private static StringRef ReadStringRef(XmlReader reader)
		{
			string stName = reader.GetAttribute("name");
			// The attribute must be read before ReadElementString, which moves the reader off the
			// element. For example, name="local:DevName" with text "My Device" gives namespace
			// "local", identifier "DevName" and default "My Device".
			return StringRef.Parse(stName, reader.ReadElementString().Trim());
		}

		private RepositoryFileReference ReadFileRef(XmlReader reader)
		{
			string stName = reader.GetAttribute("name");
			string stText = reader.ReadElementString().Trim();
			// The element text is kept as a fallback file name for descriptions without a file
			// table entry; the reference has no default text.
			return new RepositoryFileReference(_files, StringRef.Parse(stName, null), stText);
		}

		private void ReadAdditionalFiles(XmlReader reader)
		{
			if (!reader.IsEmptyElement)
			{
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "File")
					{
						// The key is read before ReadFileRef moves the reader. A File without a
						// key is still consumed but dropped, and a repeated key replaces the
						// earlier reference.
						string stKey = reader.GetAttribute("key");
						RepositoryFileReference reference = ReadFileRef(reader);
						if (!string.IsNullOrEmpty(stKey))
							_additionalFiles.Add(stKey, reference);
					}
					else
					{
						reader.Skip();
					}
				}
			}
			reader.Read();
		}

		#region IDeviceInfo

		public string Name
		{
			get { return Resolve(_name); }
		}

		public string Description
		{
			get { return Resolve(_description); }
		}

		public string Vendor
		{
			get { return Resolve(_vendor); }
		}

		public string OrderNumber
		{
			get { return _stOrderNumber; }
		}

		public int[] Categories
		{
			get { return _categories.ToArray(); }
		}

		public string[] Families
		{
			get { return _families.ToArray(); }
		}

		/// <summary>The icon file of the description, null where it has none or the file can't be read.</summary>
		public Icon Icon
		{
			get
			{
				if (_loadedIcon == null)
				{
					Stream stream = _icon == null ? null : _icon.OpenFileStream();
					if (stream != null)
					{
						try
						{
							// Requests the 16x16 image. A load failure is swallowed and leaves the
							// cache null, so the next read tries the file again.
							_loadedIcon = new Icon(stream, 16, 16);
						}
						catch
						{
						}
						finally
						{
							stream.Close();
						}
					}
				}
				return _loadedIcon;
			}
		}

		public Image Image
		{
			get
			{
				Stream stream = _image == null ? null : _image.OpenFileStream();
				if (stream == null)
					return null;
				try
				{
					// Image.FromStream needs its stream for the image's whole life. A Bitmap copy
					// is returned instead, so the stream can be closed in finally.
					using (Image image = Image.FromStream(stream))
						return new Bitmap(image);
				}
				catch
				{
					return null;
				}
				finally
				{
					stream.Close();
				}
			}
		}

		public IRepositoryFileReferenceCollection AdditionalFiles
		{
			get { return _additionalFiles; }
		}

		public string DefaultInstanceName
		{
			get { return Resolve(_defaultInstanceName); }
		}

		public void DestroyIcon()
		{
			// After disposal the field is cleared, so a later Icon read loads the file again.
			if (_loadedIcon != null)
				_loadedIcon.Dispose();
			_loadedIcon = null;
		}

		#endregion

		private string Resolve(StringRef stringRef)
		{
			if (stringRef == null)
				return null;
			// Without a string table, the text written in the description itself is returned.
			return _strings == null ? stringRef.Default : _strings.Resolve(stringRef);
		}

		/// <summary>
		/// Writes the info into the device cache entry; the string and file references it uses are
		/// collected so that their tables can be written with it.
		/// </summary>
		internal void ExportForDeviceCache(DeviceCacheClass.DeviceCacheDescriptionDevicesDeviceDeviceInfo info, FileTypeNameSpace namespaceFiles, LList<StringRef> liStrings)
		{
			info.Name = ExportStringRef(_name, liStrings);
			info.Description = ExportStringRef(_description, liStrings);
			info.Vendor = ExportStringRef(_vendor, liStrings);
			info.DefaultInstanceName = ExportStringRef(_defaultInstanceName, liStrings);
			info.OrderNumber = _stOrderNumber;
			info.Icon = ExportFileRef(_icon, namespaceFiles);
			info.Image = ExportFileRef(_image, namespaceFiles);
			info.Category = _categories.ToArray();
			info.Family = _families.ToArray();
			LList<DeviceCacheClass.AdditionalFileType> files = new LList<DeviceCacheClass.AdditionalFileType>();
			foreach (System.Collections.Generic.KeyValuePair<string, IRepositoryFileReference> pair in _additionalFiles.Entries)
			{
				// Additional files that give no cache reference are left out: a null entry, or one
				// that isn't a RepositoryFileReference.
				DeviceCacheClass.FileRefType fileRef = ExportFileRef(pair.Value as RepositoryFileReference, namespaceFiles);
				if (fileRef == null)
					continue;
				DeviceCacheClass.AdditionalFileType file = new DeviceCacheClass.AdditionalFileType();
				file.key = pair.Key;
				file.name = fileRef.name;
				file.Value = fileRef.Value;
				files.Add(file);
			}
			// When there are no additional files, the field is left null rather than set to an
			// empty array.
			info.AdditionalFiles = files.Count > 0 ? files.ToArray() : null;
		}

		private static DeviceCacheClass.StringRefType ExportStringRef(StringRef stringRef, LList<StringRef> liStrings)
		{
			if (stringRef == null)
				return null;
			// Only references with an identifier need the string table written alongside. A plain
			// text value travels inline as the default.
			if (stringRef.Identifier.Length > 0)
				liStrings.Add(stringRef);
			DeviceCacheClass.StringRefType result = new DeviceCacheClass.StringRefType();
			// For example, namespace "local" and identifier "DevName" give name "local:DevName",
			// with the default text as the value.
			result.name = stringRef.Identifier.Length > 0 ? stringRef.Name : null;
			result.Value = stringRef.Default;
			return result;
		}

		private DeviceCacheClass.FileRefType ExportFileRef(RepositoryFileReference reference, FileTypeNameSpace namespaceFiles)
		{
			if (reference == null)
				return null;
			if (_files != null)
				_files.ExportForDeviceCache(reference.FileRef, namespaceFiles);
			DeviceCacheClass.FileRefType result = new DeviceCacheClass.FileRefType();
			result.name = reference.FileRef.Identifier.Length > 0 ? reference.FileRef.Name : null;
			string stLang;
			bool bInTable = _files != null && _files.GetFile(reference.FileRef, out stLang) != null;
			// A value holding the local file name is written only when the table has no entry;
			// otherwise the name alone points into the exported table.
			result.Value = bInTable ? null : reference.LocalFileName;
			return result;
		}
	}
}
