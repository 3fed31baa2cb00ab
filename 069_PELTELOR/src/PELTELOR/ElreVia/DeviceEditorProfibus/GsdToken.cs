using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// Represents a single "readable unit" of a low level (token) stream of device descriptions
	/// </summary>
	internal class GsdToken
	{
		private string _string;
		private GsdTokenType _type;

		/// <summary>
		/// Shared instances: compare tokens by TokenType.
		/// </summary>
		internal static readonly GsdToken EndOfLine = new GsdToken("", GsdTokenType.EndOfLine);

		/// <summary>
		/// Always carries a tab, whatever whitespace was skipped.
		/// </summary>
		internal static readonly GsdToken Whitespace = new GsdToken("\t", GsdTokenType.Whitespace);

		/// <summary>
		/// Creates a new token of type GsdToken
		/// </summary>
		/// <param name="st">The string-content this tokens holds</param>
		/// <param name="type">the type of the token (whitespace, symbol, description keyword, ...</param>
		internal GsdToken(string st, GsdTokenType type)
		{
			_string = st;
			_type = type;
		}

		internal string String
		{
			get { return _string; }
		}

		internal GsdTokenType TokenType
		{
			get { return _type; }
		}
	}
}
