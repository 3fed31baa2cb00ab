/*
 * Cell renderer for the library-browser tree. It draws an icon plus text chosen by the model
 * node's type: a bold category name, a title with a gray italic company, a plain version, or a
 * title with a gray version and a gray italic company. Icons and the shared string format are
 * loaded once in the static constructor and reused for every cell. In insert mode, nodes whose
 * parent is selected get a light yellow background. Preferred width and string representation read
 * the view node's cell values rather than the model node.
 */
using System;
using PELTELOR.ElreVia.Controls;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManEditor
{
    class LibraryBrowserTreeTableViewRenderer : ITreeTableViewRenderer
    {
        private bool _bInsertMode;
        /// <summary>
        /// When set, title-version-company nodes are drawn without their version text.
        /// </summary>
        private bool _bOmitVersions;

        public LibraryBrowserTreeTableViewRenderer(bool bInsertMode, bool bOmitVersions)
        {
            _bInsertMode = bInsertMode;
            _bOmitVersions = bOmitVersions;
        }

        private static readonly StringFormat STRING_FORMAT;

        private static readonly Icon ICON_CATEGORY;
        private static readonly Icon ICON_TITLECOMPANY;
        private static readonly Icon ICON_VERSION;

        static LibraryBrowserTreeTableViewRenderer()
        {
            ICON_CATEGORY = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryBrowserTreeTableViewRenderer), "PELTELOR.ElreVia.LibManEditor.Resources.Category.ico");
            ICON_TITLECOMPANY = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryBrowserTreeTableViewRenderer), "PELTELOR.ElreVia.LibManEditor.Resources.DependentLibrary.ico");
            ICON_VERSION = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryBrowserTreeTableViewRenderer), "PELTELOR.ElreVia.LibManEditor.Resources.ManagedLibrary.ico");

            STRING_FORMAT = new StringFormat(StringFormat.GenericTypographic);
            STRING_FORMAT.Alignment = StringAlignment.Near;
            // No wrapping plus ellipsis trimming keeps each text segment on one line, cut with an
            // ellipsis when its rectangle is too narrow. HotkeyPrefix.None draws '&' literally.
            STRING_FORMAT.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            STRING_FORMAT.LineAlignment = StringAlignment.Center;
            STRING_FORMAT.Trimming = StringTrimming.EllipsisCharacter;
        }

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            // The model node's type decides what is drawn; the column index only selects the cell
            // bounds.
            ITreeTableNode modelNode = view.GetModelNode(node);

            Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.EditableArea);
            rect.X += 2;
            rect.Width -= 2;
            // A transparent fill leaves the background unchanged. Yellow appears only in insert
            // mode, on rows whose parent is selected.
            g.FillRectangle(_bInsertMode && node.Parent != null && node.Parent.Selected ? Brushes.LightYellow : Brushes.Transparent, rect);
            Icon icon;
            if (modelNode is LibraryCategoryNode)
            {
                icon = ICON_CATEGORY;
            }
            else if (modelNode is LibraryTitleCompanyNode)
            {
                icon = ICON_TITLECOMPANY;
            }
            else if (modelNode is LibraryVersionNode)
            {
                icon = ICON_VERSION;
            }
            else if (modelNode is LibraryTitleVersionCompanyNode)
            {
                icon = ICON_VERSION;
            }
            else
            {
                icon = null;
            }
            if (icon != null)
            {
                g.DrawIcon(icon, rect.X, rect.Y);
                // Text starts 4 px after the icon, so a 16 px icon moves it 20 px to the right.
                rect.X += icon.Width + 4;
                rect.Width -= icon.Width + 4;
            }
            if (modelNode is LibraryCategoryNode)
            {
                using (Font font = new Font(view.Font, FontStyle.Bold))
                {
                    g.DrawString(((LibraryCategoryNode)modelNode).Category, font, Brushes.Black, rect, STRING_FORMAT);
                }
            }
            else if (modelNode is LibraryTitleCompanyNode)
            {
                string title = ((LibraryTitleCompanyNode)modelNode).Title;
                string company = ((LibraryTitleCompanyNode)modelNode).Company;

                int nTitleWidth = (int)g.MeasureString(title, view.Font).ToSize().Width;
                // Leaves a 10 px gap between title and company. The company gets whatever width
                // remains in the cell.
                nTitleWidth += 10;
                Rectangle titleRect = new Rectangle(rect.X, rect.Y, nTitleWidth, rect.Height);
                Rectangle companyRect = new Rectangle(rect.X + nTitleWidth, rect.Y, rect.Width - nTitleWidth, rect.Height);

                g.DrawString(title, view.Font, Brushes.Black, titleRect, STRING_FORMAT);
                using (Font italicFont = new Font(view.Font, FontStyle.Italic))
                {
                    g.DrawString(company, italicFont, Brushes.Gray, companyRect, STRING_FORMAT);
                }
            }
            else if (modelNode is LibraryVersionNode)
            {
                // Drawn without STRING_FORMAT, so the default format applies to version text.
                g.DrawString(((LibraryVersionNode)modelNode).Version, view.Font, Brushes.Black, rect);
            }
            else if (modelNode is LibraryTitleVersionCompanyNode)
            {
                string title = ((LibraryTitleVersionCompanyNode)modelNode).Title;
                string company = ((LibraryTitleVersionCompanyNode)modelNode).Company;
                // With versions omitted, the empty string is still measured and padded by 10, so
                // at least 10 px stay between title and company.
                string version = _bOmitVersions ? string.Empty : ((LibraryTitleVersionCompanyNode)modelNode).Version;

                int nTitleWidth = (int)g.MeasureString(title, view.Font).ToSize().Width + 10;
                int nVersionWidth = (int)g.MeasureString(version, view.Font).ToSize().Width + 10;
                Rectangle titleRect = new Rectangle(rect.X, rect.Y, nTitleWidth, rect.Height);
                Rectangle versionRect = new Rectangle(rect.X + nTitleWidth, rect.Y, nVersionWidth, rect.Height);
                Rectangle companyRect = new Rectangle(rect.X + nTitleWidth + nVersionWidth, rect.Y, rect.Width - nTitleWidth - nVersionWidth, rect.Height);

                g.DrawString(title, view.Font, Brushes.Black, titleRect, STRING_FORMAT);
                g.DrawString(version, view.Font, Brushes.Gray, versionRect, STRING_FORMAT);
                using (Font italicFont = new Font(view.Font, FontStyle.Italic))
                {
                    g.DrawString(company, italicFont, Brushes.Gray, companyRect, STRING_FORMAT);
                }

            }
        }

        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // Returns the whole editable bounds, without the 2 px inset or the icon offset that
            // DrawCell applies.
            return node.GetBounds(nColumnIndex, CellBoundsPortion.EditableArea);
        }

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            TreeTableView view = node.View;
            if (view == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }
            // The cast throws InvalidCastException if the cell value is not a string. A null value
            // gives a preferred width of 0.
            string val = (string)node.CellValues[nColumnIndex];
            int x = 0;
            if (val != null)
            {
                // The measured width plus 1 is then enlarged by half, so 100 px measured gives 101
                // and then 151.
                x = (int)g.MeasureString(val, view.Font, -1, STRING_FORMAT).Width + 1;
                // Take into account possible effects from bold font.
                x = (x * 3) / 2;
            }
            return x;
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // Returns the raw cell value, not the title and company text that DrawCell draws, and
            // uses the same string cast as GetPreferredWidth.
            return (string)node.CellValues[nColumnIndex];
        }
    }
}
