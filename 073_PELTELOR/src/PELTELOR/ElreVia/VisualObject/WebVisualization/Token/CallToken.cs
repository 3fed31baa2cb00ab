/*
 * Defines the expression tokens behind IExpressionToken. Each one gives an XML rendering, a
 * display text and a text for address info. Calls, conversions and variables render as a single
 * element-string snippet. Literals and operators render as a start element, attributes and an end
 * element. Dereference and plain-text tokens render no XML at all. Literal tokens normalize their
 * value when they are constructed: string delimiters are stripped and integers with a base prefix
 * become decimal. Placeholder tokens differ from the rest only in their address-info text, which
 * casts a numbered slot of a fixed variable instead of using the placeholder's name.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Token
{
	internal sealed class CallToken : IExpressionToken
	{
		private string _stCalledFunction;

		internal CallToken( string stCalledFunction )
		{
			_stCalledFunction = stCalledFunction;
		}

		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			// A new one-element array is built on every read, with the called function's name as
			// the text of a "Call" element.
			get { return new IXmlSnippet[] { new ElementStringSnippet( "Call", _stCalledFunction ) }; }
		}

		public string TokenText
		{
			get { return _stCalledFunction; }
		}

		public string TokenTextForAddressInfo
		{
			get { return TokenText; }
		}
		#endregion
	}


	internal sealed class ConversionToken : IExpressionToken
	{
		private string _stCalledFunction;

		internal ConversionToken( string stCalledFunction )
		{
			_stCalledFunction = stCalledFunction;
		}

		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			get { return new IXmlSnippet[] { new ElementStringSnippet( "Conversion", _stCalledFunction ) }; }
		}

		public string TokenText
		{
			get { return _stCalledFunction; }
		}

		public string TokenTextForAddressInfo
		{
			get { return TokenText; }
		}

		#endregion
	}


	internal sealed class DeRefToken : IExpressionToken
	{
		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			// A dereference contributes no XML; it appears only as the text "^".
			get { return new IXmlSnippet[0]; }
		}

		public string TokenText
		{
			get { return "^"; }
		}

		public string TokenTextForAddressInfo
		{
			get { return TokenText; }
		}

		#endregion
	}


	internal sealed class VariableToken : IExpressionToken
	{
		private string _stVariable;

		internal VariableToken( string stVariable )
		{
			_stVariable = stVariable;
		}

		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			get { return new IXmlSnippet[] { new ElementStringSnippet( "Var", _stVariable ) }; }
		}

		public string TokenText
		{
			get { return _stVariable; }
		}

		public string TokenTextForAddressInfo
		{
			get { return TokenText; }
		}
		#endregion
	}


	internal sealed class PlaceholderToken : IExpressionToken
	{
		/// <summary>
		/// Base variable for placeholder address info; the placeholder index selects a member of
		/// it.
		/// </summary>
		internal const string ALWAYS_AVAILABLE_VARIABLE = "__targetInfo.uiMajor";

		private IVisualInterfaceVariable _placeholder;
		private int _iPlaceholderIndex;

		internal PlaceholderToken( IVisualInterfaceVariable placeholder, int iPlaceholderIndex )
		{
			_placeholder = placeholder;
			_iPlaceholderIndex = iPlaceholderIndex;
		}

		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			get { return new IXmlSnippet[] { new ElementStringSnippet( "Var", _placeholder.Name ) }; }
		}

		public string TokenText
		{
			get { return _placeholder.Name; }
		}

		public string TokenTextForAddressInfo
		{
			// If the index is 3 and the type formats as INT, this yields
			// "__CAST(__targetInfo.uiMajor.3, INT)".
			get { return String.Format( "__CAST({0}.{1}, {2})", ALWAYS_AVAILABLE_VARIABLE, _iPlaceholderIndex, _placeholder.Type ); }
		}

		#endregion
	}


	internal sealed class LiteralToken : IExpressionToken
	{
		private string _stLiteralValue;
		private ILiteralExpression _literal;
		private string _stType;
		internal LiteralToken( ILiteralExpression literal )
		{

			ILiteralValue lv = literal.LiteralValue;

			_stType = null;
			// Starts from the literal's full source text; the steps below trim delimiters or base
			// prefixes from this copy only.
			_stLiteralValue = literal.ToString();
			_literal = literal;
			// Wir müssen die PLC-Repräsentation der benötigten Werte an das File-Format von Java anpassen,
			// nicht zu verwechseln mit der Serialisierung nach XML!
			switch( lv.KindOf )
			{
				case KindOfLiteral.BOOL:
					// The Java type name comes from passing a sample value of the matching C# type
					// to the generator.
					_stType = XmlGenerator.GetJavaTypeForCSharpType( true );
					break;

				case KindOfLiteral.FLOAT:
					_stType = XmlGenerator.GetJavaTypeForCSharpType( (double)1 );
					break;

				case KindOfLiteral.SIGNED_INT:
					_stType = XmlGenerator.GetJavaTypeForCSharpType( (long)1 );
					break;

				case KindOfLiteral.STRING:
					{
						_stType = XmlGenerator.GetJavaTypeForCSharpType( string.Empty );
						// WSTRING literals are delimited by double quotes, all other strings by
						// single quotes. At most one delimiter is removed from each end, so 'abc'
						// becomes abc.
						string stDelimiter = "'";

						if( TypeClass.WSTRING == literal.ConstantType )
						{
							stDelimiter = "\"";
						}

						if( _stLiteralValue.StartsWith( stDelimiter ) )
							_stLiteralValue = _stLiteralValue.Substring( 1 );

						if( _stLiteralValue.EndsWith( stDelimiter ) )
							_stLiteralValue = _stLiteralValue.Substring( 0, _stLiteralValue.Length - 1 );

					}
					break;

				case KindOfLiteral.UNSIGNED_INT:
					// Unsigned integers map to the same type as signed ones, through long.
					_stType = XmlGenerator.GetJavaTypeForCSharpType( (long)1 );
					break;
			}

			// Bei Binärkonstanten müssen wir den vorangestellten Funktionsbezeichner abschneiden:
			if( KindOfLiteral.STRING != lv.KindOf )
			{
				// An example is "16#FF", which splits into "16" and "FF". Bases 2, 8 and 16 are
				// replaced by the decimal text of the parsed value, 255, but only for integer
				// kinds; other kinds keep the text unchanged. Any other prefix, such as a type
				// name in "INT#5", leaves the part after '#', here "5". Text with no '#' or with
				// more than one is left as it is.
				string[] g_stBinConst = _stLiteralValue.Split( new char[] { '#' } );

				if( null != g_stBinConst && 2 == g_stBinConst.Length )
				{
					switch( g_stBinConst[0] )
					{
						case "2":
						case "8":
						case "16":
							switch( lv.KindOf )
							{
								case KindOfLiteral.SIGNED_INT:
									_stLiteralValue = lv.SignedLong.ToString();
									break;

								case KindOfLiteral.UNSIGNED_INT:
									_stLiteralValue = lv.UnsignedLong.ToString();
									break;
							}
							break;

						default:
							_stLiteralValue = g_stBinConst[1];
							break;
					}
				}
			}
		}

		/// <summary>
		/// Builds a literal from a plain value with no language-model literal, so TokenText falls
		/// back to the value's text. A null value makes ToString throw.
		/// </summary>
		internal LiteralToken( object value )
		{
			_literal = null;
			_stType = XmlGenerator.GetJavaTypeForCSharpType( value );
			_stLiteralValue = value.ToString();
		}

		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			get
			{
				// _stType stays null for literal kinds that the constructor's switch does not
				// handle.
				return new IXmlSnippet[] {
               new StartElementSnippet("Literal"),
               new AttributeStringSnippet("Value", _stLiteralValue),
               new AttributeStringSnippet("Type", _stType),
               new EndElementSnippet()
            };
			}
		}

		public string TokenText
		{
			get 
			{
				// Literal-built tokens show the untrimmed source text here, so "16#FF" displays as
				// typed while the XML carries 255.
				if (null != _literal)
					return _literal.ToString();
				if (null != _stLiteralValue)
					return _stLiteralValue;
				return null;
			}
		}

		public string TokenTextForAddressInfo
		{
			get { return TokenText; }
		}
		#endregion
	}


	internal sealed class OperatorToken : IExpressionToken
	{
		private Operator _operator;
		private int _iCountOperands;

		internal OperatorToken( Operator op, int iCountOperands )
		{
			_operator = op;
			_iCountOperands = iCountOperands;
		}

		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			get 
			{
				// The operand count is written only when it is not 2, which makes binary the
				// implied default; the array therefore holds 3 or 4 snippets.
				bool bSnippetNeeded = ( 2 != _iCountOperands );
				int iLength = 3;
				
				if( bSnippetNeeded )
					iLength++;

				IXmlSnippet[] items = new IXmlSnippet[iLength];
				int iIndex = 0;

				items[iIndex++] = new StartElementSnippet("Operator");
				items[iIndex++] = new AttributeStringSnippet("Operator", _operator.ToString());
				if( bSnippetNeeded )
					items[iIndex++] = new AttributeStringSnippet("CountOperands", _iCountOperands.ToString());
				items[iIndex++] = new EndElementSnippet();
				
				return items;
			}
		}

		public string TokenText
		{
			get
			{
				// A new scanner is created on every read, only to look up the operator's source
				// spelling.
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( string.Empty, false, false, false, false );
				return scanner.GetOperatorText( _operator );
			}
		}

		public string TokenTextForAddressInfo
		{
			get { return TokenText; }
		}
		#endregion
	}


	internal sealed class SimpleTextToken : IExpressionToken
	{
		private string _stText;

		internal SimpleTextToken( string stText )
		{
			_stText = stText;
		}

		#region IExpressionToken Members

		public System.Collections.Generic.ICollection<IXmlSnippet> XmlSnippets
		{
			// Plain text contributes only to the token text and never to the XML.
			get { return new IXmlSnippet[0]; }
		}

		public string TokenText
		{
			get
			{
				return _stText;
			}
		}

		public string TokenTextForAddressInfo
		{
			get { return TokenText; }
		}
		#endregion
	}

}
