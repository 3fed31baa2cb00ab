using System;
using System.Globalization;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Key of a localized string: its language, namespace and identifier.
	/// </summary>
	public class LangRefKey
	{
		internal string _stLang;
		internal string _stNamespace;
		internal string _stIdentifier;

		public LangRefKey(string stLang, string stNamespace, string stIdentifier)
		{
			_stLang = stLang ?? string.Empty;
			_stNamespace = stNamespace ?? string.Empty;
			_stIdentifier = stIdentifier ?? string.Empty;
		}

		public override bool Equals(object obj)
		{
			LangRefKey other = obj as LangRefKey;
			return other != null && other._stLang == _stLang && other._stNamespace == _stNamespace && other._stIdentifier == _stIdentifier;
		}

		public override int GetHashCode()
		{
			return _stLang.GetHashCode() ^ _stNamespace.GetHashCode() ^ _stIdentifier.GetHashCode();
		}
	}

	/// <summary>
	/// A reference "namespace:identifier" to a string of the table, with the text of the
	/// description where the table has none.
	/// </summary>
	public class StringRef
	{
		public StringRef(string stNamespace, string stIdentifier, string stDefault)
		{
			Namespace = stNamespace ?? string.Empty;
			Identifier = stIdentifier ?? string.Empty;
			Default = stDefault;
		}

		/// <summary>Splits "local:DeviceName"; without a colon the whole text is the identifier.</summary>
		public static StringRef Parse(string stName, string stDefault)
		{
			if (string.IsNullOrEmpty(stName))
				return new StringRef(string.Empty, string.Empty, stDefault);
			int nColon = stName.IndexOf(':');
			if (nColon < 0)
				return new StringRef(string.Empty, stName, stDefault);
			return new StringRef(stName.Substring(0, nColon), stName.Substring(nColon + 1), stDefault);
		}

		public string Namespace { get; private set; }

		public string Identifier { get; private set; }

		public string Default { get; private set; }

		/// <summary>"namespace:identifier", or the identifier alone.</summary>
		public string Name
		{
			get { return Namespace.Length > 0 ? Namespace + ":" + Identifier : Identifier; }
		}
	}

	/// <summary>
	/// The localized strings of a description:
	/// &lt;Strings namespace="local"&gt;&lt;Language lang="en"&gt;&lt;String identifier="X"&gt;text&lt;/String&gt;...
	/// </summary>
	internal class LocalizedStringTable : IStringTable3
	{
		private LDictionary<LangRefKey, string> _dictionary = new LDictionary<LangRefKey, string>();

		internal LDictionary<LangRefKey, string> Dictionary
		{
			get { return _dictionary; }
		}

		/// <summary>
		/// Reads the &lt;Strings&gt; element the reader is on and leaves the reader after it. With
		/// bOverwrite false a string already in the table is kept.
		/// </summary>
		internal void AddStringTable(XmlReader reader, bool bOverwrite)
		{
			string stNamespace = reader.GetAttribute("namespace") ?? string.Empty;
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
								if (reader.NodeType == XmlNodeType.Element && reader.Name == "String")
								{
									LangRefKey key = new LangRefKey(stLang, stNamespace, reader.GetAttribute("identifier"));
									string stText = reader.ReadElementString();
									if (bOverwrite || !_dictionary.ContainsKey(key))
										_dictionary[key] = stText;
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

		/// <summary>
		/// The text of the reference in the user's language, else in English, else in any
		/// language; the reference's default where the table has none.
		/// </summary>
		internal string Resolve(StringRef stringRef)
		{
			if (stringRef == null)
				return null;
			if (stringRef.Identifier.Length == 0)
				return stringRef.Default;

			CultureInfo culture = CultureInfo.CurrentUICulture;
			string stText;
			foreach (string stLang in new string[] { culture.Name, culture.TwoLetterISOLanguageName, "en" })
			{
				if (_dictionary.TryGetValue(new LangRefKey(stLang, stringRef.Namespace, stringRef.Identifier), out stText))
					return stText;
			}
			foreach (System.Collections.Generic.KeyValuePair<LangRefKey, string> pair in _dictionary)
			{
				if (pair.Key._stNamespace == stringRef.Namespace && pair.Key._stIdentifier == stringRef.Identifier)
					return pair.Value;
			}
			return stringRef.Default;
		}
	}
}
