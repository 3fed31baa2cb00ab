using System;
using System.Text;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	/// <summary>
	/// Indentation is written only at the start of AppendLine, so Append and AppendFormat continue
	/// the current line unindented. The indentation state lives in the IIndentation object, so
	/// Indent and DeIndent affect every builder sharing it.
	/// </summary>
	internal class IndentedStringBuilder
	{
		StringBuilder _sb;
		IIndentation _indent;


		public IndentedStringBuilder(IIndentation indent)
			: this(null, indent) {}
		
		/// <summary>
		/// When given an existing builder, output goes into that same builder. Null starts a new
		/// one.
		/// </summary>
		public IndentedStringBuilder(StringBuilder sbExisting, IIndentation indent)
		{
			if (indent == null)
			{
				throw new ArgumentNullException("indent");
			}

			if (sbExisting == null)
			{
				sbExisting = new StringBuilder();
			}

			_sb = sbExisting;
			_indent = indent;
		}

		public void Indent()
		{
			_indent.IncrementIndentation();
		}
	
		public void DeIndent()
		{
			_indent.DecrementIndentation();
		}

		/// <summary>
		/// Gets the indentation object.
		/// </summary>
		public IIndentation Indentation
		{
			get{return _indent;}
		}

		/// <summary>
		/// Append the String.
		/// </summary>
		/// <param name="st"><see cref="System.String"/> value to be appended</param>      
		public IndentedStringBuilder Append(string st)
		{
			_sb.Append(st);
			return this;
		}

		/// <summary>
		/// Appends 'lineFeed' to the string.
		/// </summary>
		public IndentedStringBuilder AppendLine()
		{
			return AppendLine(string.Empty);
		}

		/// <summary>
		///  Appends 'string' and 'lineFeed' to the string.
		/// </summary>
		/// <param name="st"><see cref="System.String"/> value to be appended</param> 
		public IndentedStringBuilder AppendLine(string st)
		{
			// The prefix is written at the current position, so AppendLine should follow a
			// completed line. Otherwise the indent lands mid-line.
			_sb.Append(_indent.Indent);
			return Append(st + Environment.NewLine);
		}

		/// <summary>
		/// Append of formatted <see cref="System.String"/>.
		/// </summary>
		/// <param name="stFormat"><see cref="System.String"/> value (format) to be appended</param> 
		/// <param name="args"> <see cref="System.Array"/> of params for formating st value</param>      
		public IndentedStringBuilder AppendFormat(string stFormat, params object[] args)
		{
			return Append(string.Format(stFormat, args));
		}

		/// <summary>
		/// Append of formatted <see cref="System.String"/> and 'lineFeed'.
		/// </summary>
		/// <param name="stFormat"><see cref="System.String"/> value (format) to be appended</param>
		/// <param name="args"><see cref="System.Array"/> of params for formating st value</param>      
		public IndentedStringBuilder AppendLineFormat(string stFormat, params object[] args)
		{
			return AppendLine(string.Format(stFormat, args));
		}

		/// <summary>
		/// Cast to <see cref="System.String"/>.
		/// </summary>
		/// <returns><see cref="System.String"/></returns>
		public override string ToString()
		{
			return _sb.ToString();
		}
	
	}
}
