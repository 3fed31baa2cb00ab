/*
 * Supplies the cell values, renderers and editor used by the symbol configuration tree.
 * SymbolConfigSymbolData captures a node's name, check box, icon and color for the name column.
 * AccessRightTreeTableViewRenderer shows a SymbolAccessRightsData as a centered read, write or
 * read/write icon. AccessRightTreeTableViewEditor changes that value in one click by handing back
 * the result of NextAccess, which steps the access within the maximal access.
 * SymbolConfigTypeInfoButtonRenderer draws a "..." button in cells whose value is a variable node.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows;
using PELTELOR.ElreVia.SymbolConfigObject;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    internal class SymbolConfigSymbolData
    {
        /// <summary>
        /// Copies the node's display state at construction, so later changes to the node appear
        /// only once a new instance is made. Bold is true only for variable nodes.
        /// </summary>
        internal SymbolConfigSymbolData(AbstractSymbolConfigTreeTableNode node)
        {
            System.Diagnostics.Debug.Assert(node.Name != null);
            this.Name = node.Name;
            this.CheckBoxPresent = node.CheckBoxPresent;
            this.CheckBoxEnabled = node.CheckBoxEnabled;
            this.Checkstate = node.CheckState;
            this.Icon = node.Icon;
            this.Color = node.Color;
            this.Bold = node is SymbolConfigVariableTreeTableNode;
        }
        internal Icon Icon { get; private set; }
        internal string Name { get; private set; }
        internal Color Color { get; private set; }
        internal bool CheckBoxPresent { get; private set; }
        internal bool CheckBoxEnabled { get; private set; }
        internal CheckState Checkstate { get; private set; }
        internal bool Bold { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    class SymbolConfigTypeInfoButtonRenderer : LabelTreeTableViewRenderer
    {
        internal static readonly SymbolConfigTypeInfoButtonRenderer Singleton = new SymbolConfigTypeInfoButtonRenderer();

        internal SymbolConfigTypeInfoButtonRenderer() : base(false) { }
        #region ITreeTableViewRenderer Members
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // Fixed width for the small button, the same for every row.
            return 23;
        }
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // Any exception raised while drawing is swallowed, which leaves the cell partly drawn
            // or empty.
            try
            {
                // Only cells holding a variable node get a button. The variable node's GetValue
                // returns the node itself for the type info column when its type has details, and
                // "" otherwise.
                if (node.CellValues[nColumnIndex] is SymbolConfigVariableTreeTableNode)
                {
                    Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.CellContent);
                    // The bounds are inset by one pixel on each side, so the button border stays
                    // inside the cell.
                    ++bounds.X;
                    ++bounds.Y;
                    bounds.Width -= 2;
                    bounds.Height -= 2;
                    ControlPaint.DrawButton(g, bounds, ButtonState.Flat);
                    g.DrawString("...", node.View.Font, Brushes.Black, bounds, _centerFormat);
                }
            }
            catch { }
        }
        #endregion
    }
    #region SymbolAttributeRenderer
    /// <summary>
    /// Renderer for the SymbolAccessRightsData types
    /// </summary>
    public class AccessRightTreeTableViewRenderer : ITreeTableViewRenderer
    {
        #region ITreeTableViewRenderer Members

        /// <summary>
        /// Shared icons for the three visible access values. The read/write icon also sets the
        /// preferred column width.
        /// </summary>
        static readonly Icon s_iconReadWrite = CommonIcons.SmallReadWriteIcon;
        static readonly Icon s_iconWrite = CommonIcons.SmallWriteOnlyIcon;
        static readonly Icon s_iconRead = CommonIcons.SmallReadOnlyIcon;

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            object value = node.CellValues[nColumnIndex];
            SymbolAccessRightsData coloredString = value as SymbolAccessRightsData;
            if (coloredString != null)
            {
                Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Whole);
                SymbolAccess sa = coloredString.Access;
                // Hide and Error draw nothing. Read, ReadWrite and Write draw their icon centered
                // in the cell. Any other value leaves icon null, so nothing is drawn.
                switch (sa)
                {
                    case SymbolAccess.Hide:
                    case SymbolAccess.Error:
                        break;
                    default:
                        Icon icon = null;
                        switch (sa)
                        {
                            case SymbolAccess.Read:
                                icon = s_iconRead;
                                break;
                            case SymbolAccess.ReadWrite:
                                icon = s_iconReadWrite;
                                break;
                            case SymbolAccess.Write:
                                icon = s_iconWrite;
                                break;
                        }
                        if(icon != null)
                        {
                            Rectangle IconBounds = new Rectangle(
                                                       bounds.Left + (bounds.Width - icon.Width) / 2,
                                                       bounds.Top + (bounds.Height - icon.Height) / 2,
                                                       icon.Width, icon.Height);
                            g.DrawIcon(icon, IconBounds);
                        }
                        break;
                }
            }
        }


        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            return node.GetBounds(nColumnIndex, CellBoundsPortion.Whole);
        }

        public int GetPreferredWidth(TreeTableViewNode node,  int nColumnIndex, Graphics g)
        {
            // Icon width plus a 2 px margin on each side, the same for every row.
            return s_iconReadWrite.Width + 4;
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            // Cells that do not hold access data, such as the "" that GetValue returns when no
            // maximal or attribute access is known, give an empty string.
            SymbolAccessRightsData sa = node.CellValues[nColumnIndex] as SymbolAccessRightsData;
            if (sa != null)
                return sa.Access.ToString();
            else
                return "";
        }
        public AccessRightTreeTableViewRenderer() { }
        internal static readonly AccessRightTreeTableViewRenderer Singleton = new AccessRightTreeTableViewRenderer();
        #endregion
    }

    public class AccessRightTreeTableViewEditor : ITreeTableViewEditor
    {
        #region ITreeTableViewEditor
        /// <summary>
        /// The zero-size TextBox only carries the new value. Setting bEditComplete ends the edit at
        /// once, and the Tag holds the next access for AcceptEdit. For read-only data the Tag stays
        /// null. The cast requires the cell to hold a SymbolAccessRightsData.
        /// </summary>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            TextBox textbox = new TextBox();
            textbox.Bounds = Rectangle.Empty;
            SymbolAccessRightsData accessData = (SymbolAccessRightsData)node.CellValues[nColumnIndex];
            if (!accessData.Readonly)
            {
                textbox.Tag = accessData.NextAccess();
            }

            bEditComplete = true;
            return textbox;
        }
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // Returns the value stored by BeginEdit, or null when no new value was set.
            if (control.Tag != null && control.Tag is SymbolAccessRightsData)
            {
                return control.Tag;
            }
            return null;
        }
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            // One-click editing applies only to editable access data; read-only values and cells
            // without access data are not edited this way.
            SymbolAccessRightsData coloredString = node.CellValues[nColumnIndex] as SymbolAccessRightsData;
            return coloredString != null && !coloredString.Readonly;
        }
        public AccessRightTreeTableViewEditor() { }
        internal static readonly AccessRightTreeTableViewEditor Singleton = new AccessRightTreeTableViewEditor();
        #endregion
    }
    #endregion

    /// <summary>
    /// Pairs an access value with the maximal access allowed. Instances made with the one-argument
    /// constructor are read-only, and NextAccess never advances them.
    /// </summary>
    public class SymbolAccessRightsData
    {
        private SymbolAccess _sa;
        private SymbolAccess _saMax;

        internal readonly bool Readonly;

        /// <summary>
        /// Returns a new instance and leaves this one unchanged; read-only data returns itself.
        /// With a maximum that has both Read and Write flags, the cycle is Error, Read, ReadWrite,
        /// Write, Error. With only Read, it is Error, Read, Error. Write and Hide always go to
        /// Error.
        /// </summary>
        public SymbolAccessRightsData NextAccess()
        {
            if (Readonly)
                return this;
            switch (_sa)
            {
                case SymbolAccess.Error:
                    // When the maximum has neither flag there is nothing to step to, so the same
                    // instance is returned.
                    if (_saMax.HasFlag(SymbolAccess.Read))
                        return new SymbolAccessRightsData(SymbolAccess.Read, _saMax);
                    else if (_saMax.HasFlag(SymbolAccess.Write))
                        return new SymbolAccessRightsData(SymbolAccess.Write, _saMax);
                    else
                        return this;
                case SymbolAccess.Read:
                    if (_saMax.HasFlag(SymbolAccess.Write))
                        return new SymbolAccessRightsData(SymbolAccess.ReadWrite, _saMax);
                    else
                        return new SymbolAccessRightsData(SymbolAccess.Error, _saMax);
                case SymbolAccess.ReadWrite:
                    if (_saMax.HasFlag(SymbolAccess.Write))
                        return new SymbolAccessRightsData(SymbolAccess.Write, _saMax);
                    else
                        return new SymbolAccessRightsData(SymbolAccess.Error, _saMax);
                case SymbolAccess.Hide:
                default:
                    return new SymbolAccessRightsData(SymbolAccess.Error, _saMax);
            }
        }
        /// <summary>
        /// Editable form: the access can be stepped within accMax.
        /// </summary>
        public SymbolAccessRightsData(SymbolAccess acc, SymbolAccess accMax)
        {
            _sa = acc;
            _saMax = accMax;
            Readonly = false;
        }
        /// <summary>
        /// Read-only form for display. The maximum is set to Error, and NextAccess returns this
        /// instance unchanged.
        /// </summary>
        public SymbolAccessRightsData(SymbolAccess acc)
        {
            _sa = acc;
            _saMax = SymbolAccess.Error;
            Readonly = true;
        }
        /// <summary>
        /// The setters change the value in place, whatever Readonly says.
        /// </summary>
        public SymbolAccess Access
        {
            get { return _sa; }
            set { _sa = value; }
        }
        public SymbolAccess MaximalAccess
        {
            get { return _saMax; }
            set { _saMax = value; }
        }
    }
}
