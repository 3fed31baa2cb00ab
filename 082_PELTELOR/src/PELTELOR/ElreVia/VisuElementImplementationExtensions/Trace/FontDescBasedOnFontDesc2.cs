/*
 * Adapts an IFontDesc2 to the trace IFontDesc interface: it passes name and flags through
 * unchanged and narrows the size to a signed byte, ignoring the global context.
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
	internal sealed class FontDescBasedOnFontDesc2 : PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IFontDesc
	{
		IFontDesc2 _fontDesc;
        
		#region construction work
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fontDesc">A FontDesc2.</param>
		internal FontDescBasedOnFontDesc2(PELTELOR.ElreVia.VisualElem.IFontDesc2 fontDesc)
		{
			_fontDesc = fontDesc;
        }

        #endregion

        #region IFontDesc implementation
		public string GetName(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return _fontDesc.Name;
		}
		public sbyte /* SINT */ GetSize(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Convert.ToSByte throws OverflowException for any size outside -128..127.
			return Convert.ToSByte(_fontDesc.Size);
		}
		public long /* DWORD */ GetFlags(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return _fontDesc.Flags;
		}
		#endregion
	}
}
