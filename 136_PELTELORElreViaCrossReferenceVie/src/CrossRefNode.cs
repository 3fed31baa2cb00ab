/*
 * Wraps one cross reference node from the service so that it serves both as a row of the view's
 * table and as a message. The constructor computes every cell text once, looking up object names,
 * the declared type and the position text through the object manager and the language model. Rows,
 * messages, sorting and printing then all read that fixed array. The row is a leaf: it has no
 * children or parent and refuses edits.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    /// <summary>
    /// One cross reference (a read or write of the name) as a row of the view and as a message of
    /// the cross reference category. Columns: POU, Variable, Access, Type, Scope, Address, Location,
    /// Comment.
    /// </summary>
    internal class CrossRefNode : ITreeTableNode, IMessage
    {
        /// <summary>
        /// The service's node; the properties and message fields forward to it, and the constructor
        /// rejects null.
        /// </summary>
        private readonly ICrossReferenceNode _node;
        private readonly int _nSequenceNumber;
        /// <summary>
        /// Cell texts by column index: 0 POU, 1 Variable, 2 Access, 3 Type, 4 Scope, 5 Address, 6
        /// Location, 7 Comment; 5 and 7 are set empty and never change.
        /// </summary>
        private readonly string[] _values;

        public CrossRefNode(ICrossReferenceNode node, int nSequenceNumber)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            _node = node;
            _nSequenceNumber = nSequenceNumber;
            // A new row starts shown.
            Visible = true;
            // Column 0 names the object in which the reference stands, and column 4 the object
            // that declares the name; a declaration shows the localized word instead of its access
            // kind.
            _values = new string[]
            {
                ObjectName(node.PositionGuid),
                node.Name,
                node.IsDeclaration ? CrossReferenceView.I18N("Declaration") : node.AccessInfo.Access.ToString(),
                DeclaredType(),
                ObjectName(node.ObjectGuid),
                string.Empty,
                PositionText(),
                string.Empty
            };
        }

        private string ObjectName(Guid guid)
        {
            // An empty guid or an object no longer in the project gives an empty cell instead of a
            // stub lookup on a missing object.
            if (guid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(_node.ProjectHandle, guid))
                return string.Empty;
            return SystemInstances.ObjectMgr.GetMetaObjectStub(_node.ProjectHandle, guid).Name;
        }

        /// <summary>The data type of the declaration that the name has in its declaring object.</summary>
        private string DeclaredType()
        {
            IPreCompileContext context;
            // Without a declaring object there is no signature to search; the context from the
            // lookup is not used.
            ISignature signature = _node.ObjectGuid == Guid.Empty ? null : SystemInstances.LanguageModelMgr.FindSignature(_node.ObjectGuid, out context);
            // The signature is indexed by the bare name; a name it doesn't declare, or a variable
            // without a type, leaves the Type cell empty.
            IVariable variable = signature != null ? signature[_node.Name] : null;
            return variable != null && variable.Type != null ? variable.Type.ToString() : string.Empty;
        }

        private string PositionText()
        {
            // A position object that no longer exists gives an empty Location.
            if (!SystemInstances.ObjectMgr.ExistsObject(_node.ProjectHandle, _node.PositionGuid))
                return string.Empty;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_node.ProjectHandle, _node.PositionGuid);
            // The object turns the stored position into readable text; null from it becomes empty.
            return mo.Object.GetPositionText(_node.AccessInfo.Position.PositionCombination) ?? string.Empty;
        }

        public IAccessInfo AccessInfo
        {
            get { return _node.AccessInfo; }
        }

        public int ProjectHandle
        {
            get { return _node.ProjectHandle; }
        }

        /// <summary>The object in whose text the reference stands.</summary>
        public Guid PositionGuid
        {
            get { return _node.PositionGuid; }
        }

        /// <summary>The object that declares the name.</summary>
        public Guid ObjectGuid
        {
            get { return _node.ObjectGuid; }
        }

        /// <summary>The order in which the service gave the references.</summary>
        public int SequenceNumber
        {
            get { return _nSequenceNumber; }
        }

        public string Location
        {
            get { return _values[6]; }
        }

        public bool Visible { get; set; }

        /// <summary>The row the view showed last (the start of next and previous).</summary>
        public bool Activated { get; set; }

        public string GetNameText()
        {
            return _node.Name;
        }

        public string GetStringValue(int nColumn, bool bForSorting)
        {
            // Sorting compares upper-case invariant copies, so "abc" and "ABC" sort together in
            // any culture.
            return bForSorting ? _values[nColumn].ToUpperInvariant() : _values[nColumn];
        }

        /// <summary>The declaration of the name: its object and position, null where none is known.</summary>
        public ISourcePosition GetDeclarationPosition(out IMetaObjectStub mos)
        {
            mos = null;
            // mos stays null while the declaring object is unknown; once that object exists, mos
            // is set even if no declaration is found below.
            if (_node.ObjectGuid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(_node.ProjectHandle, _node.ObjectGuid))
                return null;
            mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_node.ProjectHandle, _node.ObjectGuid);
            // Creates the cross reference service, which is asked for exact-match declarations of
            // the name inside the declaring object's signature.
            ICrossReferenceService service = (ICrossReferenceService)Core.Components.ComponentManager.Singleton.InstanceFactory.CreateInstance(new Guid("46B78F02-D871-41DF-A993-382AFF8FC20C"), null);
            foreach (ICrossReferenceNode node in service.GetCrossReferenceNodesWithinSignature(_node.Name, string.Empty, _node.ObjectGuid,
                CrossRefSearchType.Declarations, CrossRefOccurence.All, CrossReferenceMatchType.ExactMatch, _node.ObjectGuid))
            {
                // Of the declarations returned, only the one written in the declaring object
                // itself counts, and its position is returned.
                if (node.PositionGuid == _node.ObjectGuid)
                    return node.AccessInfo.Position;
            }
            return null;
        }

        /// <summary>
        /// Prints the row into the rectangle, each column in its width; the height used, or -1 where
        /// the row doesn't fit.
        /// </summary>
        public int Print(Graphics g, Rectangle rect, Font font, Brush brush, Pen pen, LList<int> alColumnWidths)
        {
            // The row height is that of the tallest cell wrapped to its column width; cells beyond
            // the shorter of the two counts are ignored. Example: widths 100 and 80 with cell
            // heights 14 and 28 give 28.
            int nHeight = 0;
            for (int i = 0; i < alColumnWidths.Count && i < _values.Length; i++)
                nHeight = Math.Max(nHeight, g.MeasureString(_values[i], font, alColumnWidths[i]).ToSize().Height);
            // A row that doesn't fit is not drawn at all, so -1 means nothing was printed.
            if (nHeight > rect.Height)
                return -1;
            int x = rect.X;
            for (int i = 0; i < alColumnWidths.Count && i < _values.Length; i++)
            {
                g.DrawString(_values[i], font, brush, new RectangleF(x, rect.Y, alColumnWidths[i], nHeight));
                x += alColumnWidths[i];
            }
            // A separator line under the row spans the printed columns; the extra pixel returned
            // covers it, so the example above returns 29.
            g.DrawLine(pen, rect.X, rect.Y + nHeight, x, rect.Y + nHeight);
            return nHeight + 1;
        }

        #region ITreeTableNode

        public int ChildCount
        {
            get { return 0; }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // A leaf has no child at any index.
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            // The POU column is handed over as icon label data, with no icon, for the icon label
            // renderer; the other columns go out as plain strings.
            if (nColumnIndex == 0)
                return new IconLabelTreeTableViewCellData(null, _values[0]);
            return _values[nColumnIndex];
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("Cross references are read-only.");
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        #endregion

        #region IMessage

        public string Text
        {
            // The message reads "POU: Variable Access Location", from columns 0, 1, 2 and 6.
            get { return string.Format("{0}: {1} {2} {3}", _values[0], _values[1], _values[2], _values[6]); }
        }

        public Severity Severity
        {
            get { return Severity.Text; }
        }

        long IMessage.Position
        {
            // The message position is the reference's encoded position combination.
            get { return _node.AccessInfo.Position.PositionCombination; }
        }

        short IMessage.Length
        {
            get { return (short)_node.Length; }
        }

        Guid IMessage.ObjectGuid
        {
            // Unlike the public ObjectGuid, the message points at the object in whose text the
            // reference stands, so going to the message leads to the reference rather than to the
            // declaration.
            get { return _node.PositionGuid; }
        }

        #endregion
    }
}
