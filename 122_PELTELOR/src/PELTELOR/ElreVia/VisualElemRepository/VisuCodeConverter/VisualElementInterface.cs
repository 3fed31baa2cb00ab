/*
 * Parses a multi-line text into three header values and a table that maps parameter names to one
 * of two alternative names, and exposes them through the IVisualElementInterface properties.
 * LoadFromComment must run before ElementInterfaceIdentifiers is read, because the dictionary is
 * only created there. Each call replaces the previous table. The declaration and implementation
 * properties always return an empty string.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	internal class VisualElementInterface : IECCodeConverter.IVisualElementInterface
	{
		public const int INTERFACE_VERSION = 0;

		private string _stInterfaceVersion = string.Empty;
		private string _stHighestObfuscatingValueUppercase = string.Empty;
		private string _stHighestObfuscatingValueLowercase = string.Empty;

		public const int HIGHESTOBFUSCATINGVALUEUPPERCASE = 1;
		public const int HIGHESTOBFUSCATINGVALUELOWERCASE = 2;

		private Dictionary<string, string> _elementInterfaceIdentifiers;
		
		public VisualElementInterface()
		{
		}

		internal void LoadFromComment( string stSignName, string stComment, bool bObfuscated )
		{			
			_elementInterfaceIdentifiers = new Dictionary<string,string>();

			// CRLF text leaves an empty entry between CR and LF; the empty check skips it, so i
			// counts only non-empty lines.
			string[] stLines = stComment.Split( '\r', '\n' );
			int i = 0;
			foreach( string stLine in stLines )			
			{
				if( !string.IsNullOrEmpty( stLine ) )
				{
					if( i < 3 )
					{
						// Each header keeps the text between its first and second colon,
						// untrimmed, so "V: 3" stores " 3".
						string[] stHeader = stLine.Split( ':' );
						 
						switch( i )
						{
							case 0:
								_stInterfaceVersion = stHeader[1];
								break;
							case 1:
								_stHighestObfuscatingValueUppercase = stHeader[1];
								break;
							case 2:
								_stHighestObfuscatingValueLowercase = stHeader[1];
								break;
						}
						++i;				
					}
					else
					{
						string[] stKeyValuePair = stLine.Split( ':' );
						// Every later line needs exactly three colon-separated fields (name,
						// second, third), or the whole text is rejected.
						if( stKeyValuePair.Length != 3 )
						{
							throw new InvalidTypeTableEntryException( stSignName, stComment );
						}
						string stParameterName = stKeyValuePair[0].Trim();
						string stOriginalName = stKeyValuePair[1].Trim();
						string stObfuscatedName = stKeyValuePair[2].Trim();

						string stExistingValue;

						// A repeated parameter is allowed only if the name it would map to equals
						// the stored one ignoring case; the first entry is kept.
						if( _elementInterfaceIdentifiers.TryGetValue( stParameterName, out stExistingValue ) )
						{
							string stNameValue = bObfuscated ? stObfuscatedName : stOriginalName;
							if( !stNameValue.Equals( stExistingValue, StringComparison.OrdinalIgnoreCase ) )
							{
								throw new DuplicateTypeTableEntryException( stSignName, stParameterName );
							}
						}

						// When obfuscation is turned off and a symbol is defined multiple times there is no problem
						if(!_elementInterfaceIdentifiers.ContainsKey(stParameterName))
						{
							// The flag picks the third field when true and the second when false.
							_elementInterfaceIdentifiers.Add( stParameterName, bObfuscated ? stObfuscatedName : stOriginalName );
						}
					}
				}
			}
		}

		public Dictionary<string, string> ElementInterfaceIdentifiers
		{
			get { return _elementInterfaceIdentifiers; }
		}

		public string ElementInterfaceDecl
		{
			get { return string.Empty; }

		}

		public string ElementInterfaceImpl
		{
			get { return string.Empty; }
		}

		public string InterfaceVersion
		{
			get { return _stInterfaceVersion; }
		}

		public string HighestObfuscatingValueUppercase
		{
			get { return _stHighestObfuscatingValueUppercase; }
		}

		public string HighestObfuscatingValueLowercase
		{
			get { return _stHighestObfuscatingValueLowercase; }
		}
	}
}
