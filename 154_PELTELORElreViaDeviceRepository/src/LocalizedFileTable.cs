using System;
using System.Globalization;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// The files of a description, by language:
	/// &lt;Files namespace="local"&gt;&lt;Language lang="en"&gt;&lt;File fileref="local" identifier="X"&gt;&lt;LocalFile&gt;name&lt;/LocalFile&gt;...
	/// A local file lies beside the installed description.
	/// </summary>
	internal class LocalizedFileTable
	{
		private string _stNamespace = string.Empty;
		private LDictionary<LangRefKey, DeviceCacheClass.FileType> _files = new LDictionary<LangRefKey, DeviceCacheClass.FileType>();

		/// <summary>The location of the installed description, null for one that isn't installed.</summary>
		internal IRepositorySource Location { get; set; }

		/// <summary>The description the files belong to; set once its identification is read.</summary>
		internal IDeviceIdentification DeviceIdentification { get; set; }

		internal string Namespace
		{
			get { return _stNamespace; }
		}

		/// <summary>Reads the &lt;Files&gt; element the reader is on and leaves the reader after it.</summary>
		internal void AddFileTable(XmlReader reader)
		{
			_stNamespace = reader.GetAttribute("namespace") ?? string.Empty;
			if (!reader.IsEmptyElement)
			{
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "Language")
					{
						string stLang = reader.GetAttribute("lang") ?? string.Empty;
						if (!reader.IsEmptyElement)
						{
							reader.Read();
							while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
							{
								if (reader.NodeType == XmlNodeType.Element && reader.Name == "File")
								{
									DeviceCacheClass.FileType file = new DeviceCacheClass.FileType();
									file.fileref = reader.GetAttribute("fileref");
									file.identifier = reader.GetAttribute("identifier");
									if (!reader.IsEmptyElement)
									{
										reader.Read();
										while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
										{
											if (reader.NodeType == XmlNodeType.Element && reader.Name == "LocalFile")
												file.Item = reader.ReadElementString().Trim();
											else
												reader.Skip();
										}
									}
									reader.Read();
									_files[new LangRefKey(stLang, _stNamespace, file.identifier)] = file;
								}
								else
								{
									reader.Skip();
								}
							}
						}
						reader.Read();
					}
					else
					{
						reader.Skip();
					}
				}
			}
			reader.Read();
		}

		/// <summary>The file entry of the reference in the user's language, else English, else any language; null for none.</summary>
		internal DeviceCacheClass.FileType GetFile(StringRef fileRef, out string stLang)
		{
			stLang = null;
			if (fileRef == null || fileRef.Identifier.Length == 0)
				return null;
			CultureInfo culture = CultureInfo.CurrentUICulture;
			DeviceCacheClass.FileType file;
			foreach (string stTry in new string[] { culture.Name, culture.TwoLetterISOLanguageName, "en" })
			{
				if (_files.TryGetValue(new LangRefKey(stTry, fileRef.Namespace, fileRef.Identifier), out file))
				{
					stLang = stTry;
					return file;
				}
			}
			foreach (System.Collections.Generic.KeyValuePair<LangRefKey, DeviceCacheClass.FileType> pair in _files)
			{
				if (pair.Key._stNamespace == fileRef.Namespace && pair.Key._stIdentifier == fileRef.Identifier)
				{
					stLang = pair.Key._stLang;
					return pair.Value;
				}
			}
			return null;
		}

		/// <summary>Adds the entries of the reference, in every language, to the files of the device cache.</summary>
		internal void ExportForDeviceCache(StringRef fileRef, FileTypeNameSpace namespaceFiles)
		{
			if (fileRef == null)
				return;
			namespaceFiles.stNameSpace = _stNamespace;
			foreach (System.Collections.Generic.KeyValuePair<LangRefKey, DeviceCacheClass.FileType> pair in _files)
			{
				if (pair.Key._stNamespace != fileRef.Namespace || pair.Key._stIdentifier != fileRef.Identifier)
					continue;
				FileTypeLanguageList list = null;
				foreach (FileTypeLanguageList current in namespaceFiles.languages)
				{
					if (current.stLanguage == pair.Key._stLang)
						list = current;
				}
				if (list == null)
				{
					list = new FileTypeLanguageList();
					list.stLanguage = pair.Key._stLang;
					namespaceFiles.languages.Add(list);
				}
				if (!list.filelist.Contains(pair.Value))
					list.filelist.Add(pair.Value);
			}
		}
	}

	/// <summary>
	/// A reference to a file of the description: an entry of its file table, or (older
	/// descriptions) the name of a file beside it.
	/// </summary>
	internal class RepositoryFileReference : IRepositoryFileReference
	{
		private LocalizedFileTable _fileTable;
		private StringRef _fileRef;
		private string _stFileName;

		internal RepositoryFileReference(LocalizedFileTable fileTable, StringRef fileRef, string stFileName)
		{
			_fileTable = fileTable;
			_fileRef = fileRef;
			_stFileName = stFileName;
		}

		internal StringRef FileRef
		{
			get { return _fileRef; }
		}

		/// <summary>The name of the file beside the description, null for none.</summary>
		internal string LocalFileName
		{
			get
			{
				string stLang;
				DeviceCacheClass.FileType file = _fileTable == null ? null : _fileTable.GetFile(_fileRef, out stLang);
				if (file != null && !string.IsNullOrEmpty(file.Item))
					return file.Item;
				return string.IsNullOrEmpty(_stFileName) ? null : Path.GetFileName(_stFileName);
			}
		}

		public Stream OpenFileStream()
		{
			string stName = LocalFileName;
			if (stName == null || _fileTable == null || _fileTable.Location == null || _fileTable.DeviceIdentification == null)
				return null;
			return FileSystemRepository.OpenLocalFile(_fileTable.Location, _fileTable.DeviceIdentification, stName);
		}
	}

	/// <summary>The file references of a description by key.</summary>
	internal class RepositoryFileReferenceCollection : IRepositoryFileReferenceCollection2
	{
		private LDictionary<string, IRepositoryFileReference> _references = new LDictionary<string, IRepositoryFileReference>();

		internal void Add(string stKey, IRepositoryFileReference reference)
		{
			_references[stKey] = reference;
		}

		internal System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, IRepositoryFileReference>> Entries
		{
			get { return _references; }
		}

		public IRepositoryFileReference this[string stKey]
		{
			get
			{
				IRepositoryFileReference reference;
				_references.TryGetValue(stKey, out reference);
				return reference;
			}
		}

		public System.Collections.Generic.IEnumerable<string> FileRefKeys
		{
			get { return _references.Keys; }
		}
	}
}
