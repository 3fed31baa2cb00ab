/*
 * Maps packed text flag words to GDI+ text settings: an alignment word becomes a StringFormat and
 * a style word becomes a FontStyle. The instance methods only forward to the static ones, which
 * FontCommandHelper.GetFontFlags also calls directly.
 */
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    [Core.Components.TypeGuid("{EE8E55F8-7453-465a-91B1-D65E9D19FA43}")]
    public class TextPropertiesService : ITextPropertiesService
    {
        public System.Drawing.StringFormat DetermineStringFormat(uint dwAlignmentCombination)
        {
            return TextPropertiesService.DetermineStringFormatStatic(dwAlignmentCombination);
        }

        public System.Drawing.FontStyle DetermineFontStyle(uint dwFlags)
        {
            return TextPropertiesService.DetermineFontStyleStatic(dwFlags);
        }

        /// <summary>
        /// Each call returns a new StringFormat that the caller is responsible for disposing. Bit
        /// 0x10 chooses wrapping with ellipsis trimming instead of a single unwrapped line. In each
        /// axis the higher bit is tested first, so 0x16 gives wrapped text, far horizontal
        /// alignment and centered vertical alignment.
        /// </summary>
        public static System.Drawing.StringFormat DetermineStringFormatStatic(uint dwAlignmentCombination)
        {
            System.Drawing.StringFormat sf = null;

            // Is multilines allowed
            if ((dwAlignmentCombination & 0x10 /* TEXT_WRAP */) == 0x00)
            {
                sf = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
                sf.Trimming = System.Drawing.StringTrimming.None;
            }
            else
            {
                sf = new System.Drawing.StringFormat();
                sf.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            }

            // If gdi should "cut" with ellipses (standard: No wordbreak, Trim characters as needed)

            // HorizontalAlignment
            if ((dwAlignmentCombination & (uint)FontCommandHelper.HorizontalAlignmentFlags.Right /* TEXT_H_RIGHT */) != 0x00)
            {
                sf.Alignment = System.Drawing.StringAlignment.Far;
            }
            else if ((dwAlignmentCombination & (uint)FontCommandHelper.HorizontalAlignmentFlags.Center /* TEXT_H_CENTER */) != 0x00)
            {
                sf.Alignment = System.Drawing.StringAlignment.Center;
            }
            else
            {
                sf.Alignment = System.Drawing.StringAlignment.Near;
            }

            // VerticalAlignment
            if ((dwAlignmentCombination & (uint)FontCommandHelper.VerticalAlignmentFlags.Bottom /* TEXT_V_BOTTOM */) != 0x00)
            {
                sf.LineAlignment = System.Drawing.StringAlignment.Far;
            }
            else if ((dwAlignmentCombination & (uint)FontCommandHelper.VerticalAlignmentFlags.Center /* TEXT_V_CENTER */) != 0x00)
            {
                sf.LineAlignment = System.Drawing.StringAlignment.Center;
            }
            else
            {
                sf.LineAlignment = System.Drawing.StringAlignment.Near;
            }

            // Sets two tab stops, each 50 units past the previous one, starting from offset 0.
            float[] arTabs = { 50, 50 };
            sf.SetTabStops(0, arTabs);

            return sf;
        }

        /// <summary>
        /// Each set bit adds one style: 0x01 italic, 0x02 bold, 0x04 underline and 0x08 strikeout.
        /// Other bits are ignored, so 0x03 yields Bold | Italic and 0 yields Regular.
        /// </summary>
        public static System.Drawing.FontStyle DetermineFontStyleStatic(uint dwFlags)
        {
            System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;

            if ((dwFlags & 0x02) != 0x0)
                fs |= System.Drawing.FontStyle.Bold;

            if ((dwFlags & 0x01) != 0x0)
                fs |= System.Drawing.FontStyle.Italic;

            if ((dwFlags & 0x04) != 0x0)
                fs |= System.Drawing.FontStyle.Underline;

            if ((dwFlags & 0x08) != 0x0)
                fs |= System.Drawing.FontStyle.Strikeout;

            return fs;
        }
    }
}
