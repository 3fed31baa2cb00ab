using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Renderer;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Editor
{
    /// <summary>
    /// ComboBox with tabular features (the combobox renders the string of items tabular)
    /// </summary>
    /// <remarks>
    /// Workflow:
    /// Drawing is done in OnDrawItem:
    /// the border is drawn by calling DrawBackground and DrawFocusRectangle;
    /// the index is checked; if it is -1, the Text is drawn and the method returns in the middle; otherwise the item is retrieved by index;
    /// then it is checked whether an instance of IconComboBoxItem has been recieved; if not it is drawn using ToString() as text and the method returns;
    /// for an IconComboBoxItem, it is checked whether there is an icon; if not, the drop down item is drawn using IconComboBoxItem.Text as text and the method returns;
    /// otherwise another check takes place whether there is an alarm as Tag object associated with the IconComboBoxItem; if not IconComboBoxItem.Text is drawn beside the space of the icon and the method returns;
    /// if there is an alarm, it is drawn using the assistent method DrawAlarm
    /// </remarks>   
    internal sealed class TabularComboBox : IconComboBox
    {
        /// <summary>
        /// Space reserved for the icon. The first separator line sits at ICON_WIDTH + 2 from the
        /// left edge.
        /// </summary>
        internal const int ICON_WIDTH = 16;

        /// <summary>
        /// Shared by all instances for drawing the column separator lines.
        /// </summary>
        private static readonly Pen LINE_PEN = new Pen(new SolidBrush(Color.LightGray));

        /// <summary>
        /// Width in pixels of the widest alarm ID among the items, for the given font. Items
        /// without an IAlarm tag are ignored, and 0 is returned when no item has one.
        /// </summary>
        internal int GetMaxWithID(Font font)
        {
            int iMaxLength = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                IconComboBoxItem item = Items[i] as IconComboBoxItem;
                if (item != null)
                {
                    IAlarm alarm = item.Tag as IAlarm;
                    if (alarm != null)
                    {
                        iMaxLength = Math.Max(iMaxLength, TextRenderer.MeasureText(alarm.ID, font).Width);
                    }
                }
            }
            return iMaxLength;
        }

        /// <summary>
        /// Works like GetMaxWithID, but measures the observation type details. Alarms whose Details
        /// throws IncompleteConfigurationException are not measured.
        /// </summary>
        internal int GetMaxWithDetails(Font font)
        {
            int iMaxLength = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                IconComboBoxItem item = Items[i] as IconComboBoxItem;
                if (item != null)
                {
                    IAlarm alarm = item.Tag as IAlarm;
                    if (alarm != null)
                    {
                        try
                        {
                            iMaxLength = Math.Max(iMaxLength, TextRenderer.MeasureText(alarm.ObservationType.Details, font).Width);
                        }
                        catch (IncompleteConfigurationException)
                        {
                        }
                    }
                }
            }
            return iMaxLength;
        }

        protected override void OnDrawItem(DrawItemEventArgs ea)
        {
            ea.DrawBackground();
            ea.DrawFocusRectangle();

            Rectangle rectBounds = ea.Bounds;
            using (SolidBrush brush = new SolidBrush(ea.ForeColor))
            {

            // Both widths are measured over all items on every draw, so every row uses the same
            // column positions.
            int iMaxLengthID = GetMaxWithID(ea.Font);
            int iMaxLengthDetails = GetMaxWithDetails(ea.Font);

            /// correspond to editBox (it is not the drop down list)
            if (-1 == ea.Index)
            {
                ea.Graphics.DrawString(Text, ea.Font, brush, rectBounds.Left, rectBounds.Top);
                return;
            }
            /// else, drop down IconComboItem
            IconComboBoxItem item = Items[ea.Index] as IconComboBoxItem;
            if (item == null)
            {
                ea.Graphics.DrawString(Items[ea.Index].ToString(), ea.Font, brush, rectBounds.Left, rectBounds.Top);
                return;
            }
            // Items without an icon are drawn flush left, outside the tabular layout.
            if (item.Icon == null)
            {
                ea.Graphics.DrawString(item.Text, ea.Font, brush, rectBounds.Left, rectBounds.Top);
                return;
            }
            IAlarm alarm = item.Tag as IAlarm;
            if (alarm == null)
            {
                ea.Graphics.DrawString(item.Text, ea.Font, brush, rectBounds.Left + item.Icon.Size.Width, rectBounds.Top);
                return;
            }
            DrawAlarm(alarm, ea.Graphics, rectBounds, brush, ea.Font, iMaxLengthID, iMaxLengthDetails);
            }
        }

        /// <summary>
        /// Draws the icon, a separator, the ID, a separator and the details in one row. Example
        /// with bounds.Left 0 and iMaxLengthID 50: first line at 18, ID at 20, second line at 72,
        /// details at 74. Each part is drawn only while its start still lies inside the bounds.
        /// </summary>
        internal static void DrawAlarm(IAlarm alarm, Graphics graphics, Rectangle bounds, Brush brush, Font font, int iMaxLengthID, int iMaxLengthDetails)
        {
            ///Caluculate tabular distance
            Icon icon = AlarmTreeTableModel.DetermineIcon(alarm.ObservationType);
            if (icon != null)
            {
                graphics.DrawIcon(icon, bounds.Left, bounds.Top);
            }

            int iCurrentLeft = bounds.Left + ICON_WIDTH + 2;    // the gap between icon and line
            if (iCurrentLeft < bounds.Left + bounds.Width)  ///Still has space to draw
            {
                /// draw the first line
                graphics.DrawLine(LINE_PEN, iCurrentLeft, bounds.Top, iCurrentLeft, bounds.Bottom);
                /// the gap between line and string
                iCurrentLeft += 2;

                string text = null;

                /// draw the name
                graphics.DrawString(alarm.ID, font, brush, iCurrentLeft, bounds.Top);

                /// the stirng length
                iCurrentLeft += iMaxLengthID + 2;
                if (iCurrentLeft < bounds.Left + bounds.Width) ///Still has space to draw
                {
                    /// draw the second line
                    graphics.DrawLine(LINE_PEN, iCurrentLeft, bounds.Top, iCurrentLeft, bounds.Bottom);
                    /// the gap between line and string
                    iCurrentLeft += 2;
                    // An incomplete configuration throws from Details, and the details column is
                    // then left empty.
                    try
                    {
                        int iStillAvaliable = bounds.Left + bounds.Width - iCurrentLeft;
                        text = alarm.ObservationType.Details;
                        text = ProblemIndicatingTreeTableViewRenderer.GetTruncatedText(text, iStillAvaliable, font);
                        // Below this margin even the truncated text is not drawn.
                        if (30 < iStillAvaliable) // leave at lest the length of "..." to show
                        {
                            graphics.DrawString(text, font, brush, iCurrentLeft, bounds.Top);
                        }
                    }
                    catch (IncompleteConfigurationException)
                    {
                    }
                }
            }
        }
    }
}
