/*
 * Adapts an INamedFontDescription to the trace IFontDesc interface, returning its name, a size
 * narrowed to a signed byte, and flags that TraceComplexElementCall2.GetFontFlags derives from its
 * style.
 */
using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
	/// <summary>
	/// Implements the runtime functions for a font.
	/// </summary>
	internal sealed class FontDescBasedOnNamedFontDescription : PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IFontDesc
	{
		INamedFontDescription _namedFontDescription;
        
		#region construction work
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="namedFontDescription">A NamedFontDescription.</param>
		internal FontDescBasedOnNamedFontDescription(PELTELOR.ElreVia.VisualElem.INamedFontDescription namedFontDescription)
		{
			_namedFontDescription = namedFontDescription;
        }

        #endregion

        #region IFontDesc implementation
		public string GetName(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return _namedFontDescription.Name;
		}
		public sbyte /* SINT */ GetSize(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Convert.ToSByte throws OverflowException for any size outside -128..127.
			return Convert.ToSByte(_namedFontDescription.Size);
		}
		public long /* DWORD */ GetFlags(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Flags are computed from the style, as in the other style-based adapter.
			return TraceComplexElementCall2.GetFontFlags(_namedFontDescription.Style);
		}
		#endregion
	}
}
