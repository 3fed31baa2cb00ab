/*
 * Splits a char sequence into CSV tokens with a single-character delimiter. Each field becomes a
 * value token, each '\n' adds an end-of-line token after the field, and the sequence always ends
 * with an end-of-input token. Quotes get no special handling, so a delimiter always splits a
 * field. CSVToken carries either a string value or one of the two end markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace PELTELOR.ElreVia.Trace {

	public class CSVReader : IEnumerable<CSVToken> {

		/// <summary>
		/// Line-break characters cannot serve as delimiters because they already end lines.
		/// </summary>
		public CSVReader(char delim, IEnumerable<char> eInput) {
			if(delim == '\n' || delim == '\r') {
				throw new ArgumentException("CSVReader");
			}
			m_delim = delim;
			m_e = eInput;
		}

		/// <summary>
		/// CR means the previous char was a '\r' whose meaning depends on the next char.
		/// </summary>
		private enum EState {
			Re, // Read
			CR, // "\r"
		};

		/// <summary>
		/// Example: "a;b\r\nc" yields a, b, EOL, c, EOI. A trailing "\n" yields no extra empty
		/// value, while ";;" yields empty values.
		/// </summary>
		public IEnumerator<CSVToken> GetEnumerator() {

			// Parsing: EOI | ("str"* (Del "str"*)* CR? (EOL "str"* (Del "str"*)* CR?)*)? EOI
			// Result:  <EOI> | def CSVToken[]
			//                  { s = new CSVToken(def.CSVToken[] + <EOI>);
			//                    return s;
			//                  }
			//          
			//          with
			//          def.CSVToken[] = <'str'> 
			//                           | def.CSVToken[] + <Del> + <'str'>
			//                           | def.CSVToken[] + <CR>
			//                           | def.CSVToken[] + <EOL> + <'str'>
			//                           | def.CSVToken[] + <EOL> + <'str'> + <Del> + <'str'>
			//                           | def.CSVToken[] + <EOL> + <'str'> + <CR>
			//                           | def.CSVToken[]

			EState s = EState.Re;
			StringBuilder sbCur = new StringBuilder();

			foreach(char c in m_e) {

				switch(s) {

					case EState.Re: {
						break;
					}

					case EState.CR: {

						// A '\r' directly before '\n' is dropped so CRLF acts as one line break; a
						// lone '\r' is kept as field text. The current char is still processed
						// below.
						if(c != '\n') {
							sbCur.Append('\r');
						}
						s = EState.Re;
						break;
					}

					default: {
						Debug.Fail("Internal error");
						continue;
					}
				}

				// Each '\r' is held back until the next char shows whether it belongs to a CRLF
				// pair.
				if(c == '\r') {

					s = EState.CR;

				}
				else if(c == m_delim || c == '\n') {

					// Delimiter or newline: Emit current string.
					yield return new CSVToken(sbCur.ToString());
					// Clears the builder for the next field after its text has been emitted.
					sbCur.Remove(0, sbCur.Length);

					if(c == '\n') {
						// Newline: Also emit EOL.
						yield return new CSVToken(CSVToken.EType.EOL);
					}

				}
				else {
					sbCur.Append(c);
				}
			}

			// A '\r' at the very end of input has no following '\n', so it is kept as text.
			if(s == EState.CR) {
				sbCur.Append('\r');
			}

			// The last field is emitted only when non-empty, so input ending in a line break does
			// not produce an extra empty value.
			if(sbCur.Length > 0) {
				yield return new CSVToken(sbCur.ToString());
			}

			yield return new CSVToken(CSVToken.EType.EOI);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}

		private char m_delim;
		private IEnumerable<char> m_e;
	}

	/// <summary>
	/// Immutable token. Value tokens carry a string; EOL and EOI carry none.
	/// </summary>
	public class CSVToken {

		public enum EType {
			VAL,
			EOL,
			EOI,
		}

		public EType Type {
			get { return m_type; }
		}

		public string Value {
			get {
				// Reading Value on an end marker throws, so callers check Type first.
				if(m_type != EType.VAL) {
					throw new InvalidOperationException("Not a value");
				}
				return m_stValue;
			}
		}

		public CSVToken(EType t) {
			// Value tokens must be built with the string constructor.
			if(t == EType.VAL) {
				throw new ArgumentException("Expected EOL or EOF");
			}
			m_type = t;
			m_stValue = null;
		}

		public CSVToken(string stValue) {
			m_type = EType.VAL;
			m_stValue = stValue;
		}

		public override string ToString() {

			switch(m_type) {
				case EType.VAL: {
					return "Value: " + m_stValue;
				}
				case EType.EOL: {
					return "<EOL>";
				}
				case EType.EOI: {
					return "<EOI>";
				}
				default: {
					return "<ERROR>";
				}
			}
		}

		private EType m_type;
		private string m_stValue;
	}
}
