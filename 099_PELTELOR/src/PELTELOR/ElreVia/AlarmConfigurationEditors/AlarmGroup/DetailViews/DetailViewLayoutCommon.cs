/*
 * Holds the pixel sizes the detail view layout engines share. For a 600-pixel view,
 * GetAvailableWidth leaves 500 after the label column and the right margin, and
 * GetDigitalViewTextBoxWidth turns that into (500 - 60 - 30) / 2 = 205.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.DetailViews
{
    internal static class DetailViewLayoutCommon
    {
        internal const int LABEL_WIDTH = 95;
        internal const int COMBOBOX_WIDTH = 60;
        internal const int FILLER_WIDTH = 15;
        internal const int TEXTBOX_HEIGHT = 25;
        private const int RIGHT_MARGIN = 5;

        internal static int GetAvailableWidth(int iWidthParentControl)
        {
            return iWidthParentControl - LABEL_WIDTH - RIGHT_MARGIN;
        }

        internal static int GetDigitalViewTextBoxWidth(int iAvailableWidth)
        {
            return (iAvailableWidth - COMBOBOX_WIDTH - (2 * FILLER_WIDTH)) / 2;
        }
    }
}
