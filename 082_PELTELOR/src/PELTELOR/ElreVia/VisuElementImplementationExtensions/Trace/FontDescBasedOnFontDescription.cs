/*
 * Adapts an IFontDescription to the trace IFontDesc interface, passing the name through, narrowing
 * the size to a signed byte, and turning the font style into flags with
 * TraceComplexElementCall2.GetFontFlags.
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
	internal sealed class FontDescBasedOnFontDescription : PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IFontDesc
	{
		IFontDescription _fontDescription;
        
		#region construction work
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fontDescription">A FontDescription.</param>
		internal FontDescBasedOnFontDescription(PELTELOR.ElreVia.VisualElem.IFontDescription fontDescription)
		{
			_fontDescription = fontDescription;
        }

        #endregion

        #region IFontDesc implementation
		public string GetName(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return _fontDescription.Name;
		}
		public sbyte /* SINT */ GetSize(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Convert.ToSByte throws OverflowException for any size outside -128..127.
			return Convert.ToSByte(_fontDescription.Size);
		}
		public long /* DWORD */ GetFlags(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// The style is mapped to flags here instead of being read as stored flags.
			return TraceComplexElementCall2.GetFontFlags(_fontDescription.Style);
		}
		#endregion
	}
}
