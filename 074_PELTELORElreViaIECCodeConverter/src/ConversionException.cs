#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// Exception for errors of the code conversion.
	/// </summary>
	[ReleasedClass]
	public class ConversionException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConversionException"/> class.
		/// </summary>
		public ConversionException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConversionException"/> class.
		/// </summary>
		/// <param name="stMessage">The message of the exception.</param>
		public ConversionException(string stMessage) : base(stMessage)
		{
		}
	}
}
