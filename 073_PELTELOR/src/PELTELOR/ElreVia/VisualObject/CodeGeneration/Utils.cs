using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Shared helpers for code generation: font flags, IEC number literals and the object manager
	/// utilities.
	/// </summary>
	internal static class Utils
	{
        readonly internal static Guid GUID_OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");
        static PELTELOR.ElreVia.ObjectManagerUtilities.IObjectManagerUtilities s_ObjectManagerUtilities = null; 
        
        /// <summary>
        /// Creates the flag from given font style
        /// </summary>
        /// <param name="style">.net font style</param>
        /// <returns>corresponding flag for font style</returns>
        internal static ushort GetFontFlags(FontStyle style)
        {
            // Bit mapping: Italic 1, Bold 2, Underline 4, Strikeout 8; Regular gives 0. For
            // example, Bold | Underline gives 0x0006. Both overloads must keep the same bits.
            ushort flags = 0;
            if ((style & FontStyle.Italic) != 0)
                flags |= 0x0001;
            if ((style & FontStyle.Bold) != 0)
                flags |= 0x0002;
            if ((style & FontStyle.Underline) != 0)
                flags |= 0x0004;
            if ((style & FontStyle.Strikeout) != 0)
                flags |= 0x0008;

            return flags;
        }

        /// <summary>
        /// Same bit mapping as the FontStyle overload, read from the font's properties; the font
        /// must not be null.
        /// </summary>
        internal static ushort GetFontFlags(Font font)
        {
            ushort flags = 0;
            if (font.Italic)
            {
                flags |= 0x0001;
            }
            if (font.Bold)
            {
                flags |= 0x0002;
            }
            if (font.Underline)
            {
                flags |= 0x0004;
            }
            if (font.Strikeout)
            {
                flags |= 0x0008;
            }
            return flags;
        }

        /// <summary>
        /// Returns the for IEC languages necessary culture invariant string representation of the a float value
        /// </summary>
        /// <param name="fValue">The float value</param>
        /// <returns>culture inavariant string representation</returns>
        internal static string FloatToIecStringLiteral(float fValue)
        {
        	// The invariant culture always writes "." as the decimal separator, e.g. 1.5f gives
        	// "1.5" on any locale. The default format can still produce exponent notation such as
        	// "1E-05".
        	return fValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Returns the for IEC languages necessary culture invariant string representation of the a double value
        /// </summary>
        /// <param name="dValue">The double value</param>
        /// <returns>culture inavariant string representation</returns>
        internal static string DoubleToIecStringLiteral(double dValue)
        {
        	return dValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// returns ObjectManagerUtilities
        /// </summary>
        internal static PELTELOR.ElreVia.ObjectManagerUtilities.IObjectManagerUtilities ObjectManagerUtilities
        {
            get 
            { 
                // Lazy and unsynchronized. If CreateInstance returns nothing of this interface,
                // the field stays null and creation is retried on the next access.
                if(s_ObjectManagerUtilities == null)
                    s_ObjectManagerUtilities = ComponentManager.Singleton.CreateInstance(GUID_OBJECT_MANAGER_UTILITIES) as PELTELOR.ElreVia.ObjectManagerUtilities.IObjectManagerUtilities;
                return s_ObjectManagerUtilities; 
            }
        }
	}
}
