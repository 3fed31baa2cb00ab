/*
 * Draws the cells of a tree-table view in which each cell holds XML diff data, writes archivable
 * object graphs as indented XML, and keeps this feature's user options. The renderer reads a
 * GenericDiffViewNodeData from the cell, optionally shifts it right by the node's depth, and
 * paints its colors and a tag-like text for the XML node it wraps. The archive writer is
 * initialized with a file or a stream and then walks the object graph recursively, picking one
 * element shape per runtime kind. The options helper reads and writes typed values under one sub
 * key of the user option root and supplies defaults when a value is missing. Because DEBUG is
 * defined at the top of this file, the Debug.Assert calls below are compiled in.
 */
#define DEBUG

using System;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using System.Xml;
using PELTELOR.ElreVia.XmlArchive;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>
    /// Renders one tree-table cell whose value is a GenericDiffViewNodeData; cells holding anything
    /// else get only the right-hand separator line.
    /// </summary>
    internal class GenericDiffViewNodeRenderer : ITreeTableViewRenderer
    {
        /// <summary>
        /// When true, content is shifted right by depth times the view's Indent, so this renderer
        /// suits the tree column; when false the cell is used at full width.
        /// </summary>
        readonly bool _bIndent;
        public static readonly GenericDiffViewNodeRenderer Indent = new GenericDiffViewNodeRenderer(true);
        public static readonly GenericDiffViewNodeRenderer NoIndent = new GenericDiffViewNodeRenderer(false);
        /// <summary>
        /// One format shared by every instance and call; it is set up once in the static
        /// constructor below.
        /// </summary>
        private static readonly StringFormat STRING_FORMAT = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);

        /// <summary>
        /// Single line with no wrapping, trailing spaces included in measuring, text centered
        /// vertically in the row, and an ellipsis when the text is longer than the cell.
        /// </summary>
        static GenericDiffViewNodeRenderer()
        {
            STRING_FORMAT.Alignment = System.Drawing.StringAlignment.Near;
            STRING_FORMAT.FormatFlags = System.Drawing.StringFormatFlags.MeasureTrailingSpaces | System.Drawing.StringFormatFlags.NoWrap;
            STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            STRING_FORMAT.LineAlignment = System.Drawing.StringAlignment.Center;
            STRING_FORMAT.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
        }

        internal GenericDiffViewNodeRenderer(bool bIndent)
        {
            _bIndent = bIndent;
        }

        #region ITreeTableViewRenderer Members

        /// <summary>
        /// The node must belong to a view, because the font and indent width come from it.
        /// </summary>
        public void DrawCell(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");
            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");
            GenericDiffViewNodeData nodeData = node.CellValues[nColumnIndex] as GenericDiffViewNodeData;
            Rectangle cellBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Everything);
            Rectangle textBounds;
            if (_bIndent)
            {
                // Example: a node two levels below a root, so GetLevel returns 2, with an Indent
                // of 16 moves X right by 32 and shrinks Width by 32, which leaves Right unchanged.
                cellBounds.X += GetLevel(node) * node.View.Indent;
                cellBounds.Width -= GetLevel(node) * node.View.Indent;
                textBounds = cellBounds;
            }
            else
                textBounds = cellBounds;
            if (nodeData != null)
            {
                // In the indented case the background fills the region the view returns for
                // EverythingLeftOfContent, not the shifted text rectangle; otherwise it fills the
                // whole cell.
                using (Brush brush = new SolidBrush(nodeData.BackColor))
                    g.FillRectangle(brush,
                        _bIndent ? node.GetBounds(nColumnIndex, CellBoundsPortion.EverythingLeftOfContent) : textBounds);
                // Keeps the text 2 pixels away from the left edge of its cell or indent.
                textBounds.X += 2;
                textBounds.Width -= 2;
                using (Brush brush = new SolidBrush(nodeData.ForeColor))
                using (Font font = new Font(view.Font, nodeData.FontStyle))
                    g.DrawString(GetString(nodeData.Node, node.Nodes.Count > 0), font, brush, textBounds, STRING_FORMAT);
            }
            // The separator is drawn at the cell's right edge even when there is no node data, so
            // columns stay visually split.
            g.DrawLine(Pens.Gray, cellBounds.Right - 1, cellBounds.Top, cellBounds.Right - 1, cellBounds.Bottom);
        }

        /// <summary>
        /// Returns the same rectangle DrawCell builds before its 2-pixel text inset.
        /// </summary>
        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            GenericDiffViewNodeData nodeData = node.CellValues[nColumnIndex] as GenericDiffViewNodeData;
            Rectangle cellBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Everything);
            Rectangle textBounds;
            if (_bIndent)
            {
                cellBounds.X += GetLevel(node) * node.View.Indent;
                cellBounds.Width -= GetLevel(node) * node.View.Indent;
                textBounds = cellBounds;
            }
            else
                textBounds = cellBounds;
            return textBounds;
        }

        /// <summary>
        /// Preferred width is the measured text width plus the depth indent when indenting, or just
        /// the indent when the cell has no node data.
        /// </summary>
        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");
            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");
            GenericDiffViewNodeData nodeData = node.CellValues[nColumnIndex] as GenericDiffViewNodeData;
            int nWidth = 0;
            if (nodeData != null)
                using (Font font = new Font(view.Font, nodeData.FontStyle))
                    nWidth += (int)g.MeasureString(GetString(nodeData.Node, node.Nodes.Count > 0), font, -1, STRING_FORMAT).Width;
            if (_bIndent)
                nWidth += GetLevel(node) * node.View.Indent;
            return nWidth;
        }

        /// <summary>
        /// Gives the same text that DrawCell paints, or an empty string for cells without node
        /// data.
        /// </summary>
        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            GenericDiffViewNodeData nodeData = node.CellValues[nColumnIndex] as GenericDiffViewNodeData;
            return nodeData == null ? string.Empty : GetString(nodeData.Node, node.Nodes.Count > 0);
        }

        #endregion

        /// <summary>
        /// Counts the nodes on the parent chain including this one, minus one, so a node with no
        /// parent is level 0 and a grandchild of a top-level node is level 2.
        /// </summary>
        private static int GetLevel(TreeTableViewNode node)
        {
            int nLevel = -1;
            for (; node != null; node = node.Parent)
                nLevel++;
            return nLevel;
        }

        /// <summary>
        /// Elements become a start tag with attributes in single quotes, for example element a with
        /// x="1" and no child rows gives &lt;a x='1'/&gt;; attribute values are appended as they
        /// are.
        /// </summary>
        private static string GetString(System.Xml.XmlNode node, bool bHasChildNodes)
        {
            if (node is System.Xml.XmlElement)
            {
                LStringBuilder builder = new LStringBuilder();
                builder.Append("<");
                builder.Append(node.Name);
                foreach (XmlAttribute attr in node.Attributes)
                {
                    builder.Append(" ");
                    builder.Append(attr.Name);
                    builder.Append("='");
                    builder.Append(attr.Value);
                    builder.Append("'");
                }
                builder.Append(bHasChildNodes ? ">" : "/>");
                return builder.ToString();
            }
            // Text nodes longer than 1024 characters are cut to the first 1024 plus "..."; any
            // other node kind, such as a comment, gives an empty string.
            if (node is System.Xml.XmlText)
                return node.Value.Length <= 1024 ? node.Value : node.Value.Substring(0, 1024) + "...";
            return string.Empty;
        }
    }

    /// <summary>
    /// One of the two Initialize overloads must run before Save, or Save throws
    /// InvalidOperationException.
    /// </summary>
    internal class PrettyXmlArchiveWriter : PELTELOR.ElreVia.Core.Objects.IArchiveWriter
    {
        public void Initialize(string stFileName, System.Text.Encoding encoding)
        {
            _xmlWriter = new XmlTextWriter(stFileName, encoding);
            _xmlWriter.Formatting = Formatting.Indented;
            // A writer created here from a file name belongs to this object, so Save closes it.
            _bCloseWriter = true;
            _bInitialized = true;
        }

        public void Initialize(System.IO.Stream stream, System.Text.Encoding encoding)
        {
            _xmlWriter = new XmlTextWriter(stream, encoding);
            _xmlWriter.Formatting = Formatting.Indented;
            // A caller-supplied stream is left open after Save; only the XML writer is flushed.
            _bCloseWriter = false;
            _bInitialized = true;
        }

        public void Save(IArchivable obj)
        {
            if (!_bInitialized)
                throw new InvalidOperationException("The writer has not been initialized yet.");
            try
            {
                _xmlWriter.WriteStartDocument();
                // The root element is named after the object's runtime type, or "Nothing" for
                // null, and only this top-level call adds xml:space="preserve".
                _objectWriter.Write(_xmlWriter, obj == null ? "Nothing" : obj.GetType().Name, obj, true);
                _xmlWriter.WriteEndDocument();
                // Flushing pushes the buffered XML into the stream even when the writer is not
                // closed.
                _xmlWriter.Flush();
            }
            finally
            {
                // Runs even when serialization throws, so an owned file is not left open.
                if (_bCloseWriter)
                    _xmlWriter.Close();
            }
        }

        private XmlTextWriter _xmlWriter;
        private readonly ObjectWriter _objectWriter = new ObjectWriter();
        private bool _bCloseWriter;
        private bool _bInitialized;

        class ObjectWriter
        {
            /// <summary>
            /// Order matters: arrays also implement IList, so they are tested first; lists are
            /// tested before dictionaries; everything else is a single value. Every element written
            /// carries a Type attribute with the runtime type's short name, or "null" for null.
            /// </summary>
            internal void Write(XmlTextWriter writer, string stName, object obj, bool bTopLevel)
            {
                if (writer == null)
                    throw new ArgumentNullException("writer");
                if (obj == null)
                    WriteNullObject(writer, stName, bTopLevel);
                else if (obj.GetType().IsArray)
                    WriteArrayObject(writer, stName, obj, bTopLevel);
                else if (typeof(IList).IsAssignableFrom(obj.GetType()))
                    WriteListObject(writer, stName, obj, bTopLevel);
                else if (typeof(IDictionary).IsAssignableFrom(obj.GetType()))
                    WriteDictionaryObject(writer, stName, obj, bTopLevel);
                else
                    WriteSingleObject(writer, stName, obj, bTopLevel);
            }

            private void WriteNullObject(XmlTextWriter writer, string stName, bool bTopLevel)
            {
                System.Diagnostics.Debug.Assert(writer != null);
                System.Diagnostics.Debug.Assert(stName != null);
                
                writer.WriteStartElement(stName);
                writer.WriteAttributeString("Type", "null");
                if (bTopLevel)
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                writer.WriteEndElement();
            }

            private void WriteArrayObject(XmlTextWriter writer, string stName, object obj, bool bTopLevel)
            {
                System.Diagnostics.Debug.Assert(writer != null);
                System.Diagnostics.Debug.Assert(stName != null);
                System.Diagnostics.Debug.Assert(obj as Array != null);
                
                // Only one-dimensional arrays starting at index 0 are accepted; anything else
                // throws before the start element is closed.
                if (obj.GetType().GetArrayRank() > 1)
                    throw new MultiDimensionalArraysNotSupportedException();
                
                writer.WriteStartElement(stName);
                writer.WriteAttributeString("Type", obj.GetType().Name);
                if (bTopLevel)
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                
                Type elementType = obj.GetType().GetElementType();
                Array arr = (Array)obj;
                int cnt = arr.GetLength(0);
                if (arr.GetLowerBound(0) != 0)
                    throw new NonZeroLowerBoundNotSupportedException();
                // Arrays of primitives are written as one base64 block of their raw memory bytes
                // in the machine's byte order; for example an int[] of 3 items becomes 12 bytes of
                // base64 text.
                if (elementType.IsPrimitive)
                {
                    byte[] data = new byte[System.Buffer.ByteLength(arr)];
                    System.Buffer.BlockCopy(arr, 0, data, 0, data.Length);
                    writer.WriteBase64(data, 0, data.Length);
                }
                else
                    for (int i = 0; i < cnt; i++)
                    {
                        object value = arr.GetValue(i);
                        Write(writer, "Element", value, false);
                    }
                writer.WriteEndElement();
            }

            private void WriteListObject(XmlTextWriter writer, string stName, object obj, bool bTopLevel)
            {
                System.Diagnostics.Debug.Assert(writer != null);
                System.Diagnostics.Debug.Assert(stName != null);
                System.Diagnostics.Debug.Assert(obj as IList != null);
                
                writer.WriteStartElement(stName);
                writer.WriteAttributeString("Type", obj.GetType().Name);
                if (bTopLevel)
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                // List items keep their list order, each as an "Element" child.
                foreach (object elem in (IList)obj)
                    Write(writer, "Element", elem, false);
                writer.WriteEndElement();
            }

            private void WriteDictionaryObject(XmlTextWriter writer, string stName, object obj, bool bTopLevel)
            {
                System.Diagnostics.Debug.Assert(writer != null);
                System.Diagnostics.Debug.Assert(stName != null);
                System.Diagnostics.Debug.Assert(obj as IDictionary != null);
                
                writer.WriteStartElement(stName);
                writer.WriteAttributeString("Type", obj.GetType().Name);
                if (bTopLevel)
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                IDictionary dict = obj as IDictionary;
                // Entries are copied and sorted with CompareKeys so the output order does not
                // depend on the dictionary's enumeration order; each entry becomes an Element
                // holding a Key child and then a Value child.
                LList<DictionaryEntry> list = new LList<DictionaryEntry>(dict.Count);
                foreach (DictionaryEntry entry in dict)
                    list.Add(entry);
                list.Sort(new Comparison<DictionaryEntry>(CompareKeys));
                foreach (DictionaryEntry entry in list)
                {
                    writer.WriteStartElement("Element");
                    Write(writer, "Key", entry.Key, false);
                    Write(writer, "Value", entry.Value, false);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            private void WriteSingleObject(XmlTextWriter writer, string stName, object obj, bool bTopLevel)
            {
                System.Diagnostics.Debug.Assert(writer != null);
                System.Diagnostics.Debug.Assert(stName != null);
                System.Diagnostics.Debug.Assert(obj != null);

                writer.WriteStartElement(stName);
                writer.WriteAttributeString("Type", obj.GetType().Name);
                if (bTopLevel)
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                // Archivable objects get one child element per serializable value; any other
                // object is written as its ToString text.
                if (obj is IArchivable)
                    WriteIArchivableValue(writer, obj);
                else
                    writer.WriteString(obj.ToString());
                writer.WriteEndElement();
            }

            private void WriteIArchivableValue(XmlTextWriter writer, object obj)
            {
                System.Diagnostics.Debug.Assert(writer != null);
                System.Diagnostics.Debug.Assert(obj as IArchivable != null);

                IArchivable archivable = (IArchivable)obj;
                // Called before SerializableValueNames is read, so anything it changes is seen by
                // the names and values read next.
                archivable.BeforeSerialize();
                string[] astSerializableValueNames = archivable.SerializableValueNames;
                foreach (string stName in astSerializableValueNames)
                {
                    object value = archivable.GetSerializableValue(stName);
                    Write(writer, stName, value, false);
                }
            }

            /// <summary>
            /// Total for any keys and never throws: equal keys give 0, null keys sort after
            /// non-null ones, then each key's IComparable is tried in turn, then type full names,
            /// then ToString text.
            /// </summary>
            internal static int CompareKeys(DictionaryEntry entry1, DictionaryEntry entry2)
            {
                try
                {
                    if (object.Equals(entry1.Key, entry2.Key))
                        return 0;
                    // Two null keys were already matched by Equals above, so this returns 1 and a
                    // null first key sorts last.
                    if (entry1.Key == null)
                        return entry2.Key == null ? 0 : 1;
                    if (entry2.Key == null)
                        return -1;
                    if (entry1.Key is IComparable)
                    {
                        try
                        {
                            // A CompareTo that rejects the other key's type throws, and the catch
                            // falls through to the next rule.
                            return ((IComparable)entry1.Key).CompareTo(entry2.Key);
                        }
                        catch
                        {
                        }
                    }
                    if (entry2.Key is IComparable)
                    {
                        try
                        {
                            // The sign is flipped because the comparison runs from the second
                            // key's side.
                            return -Math.Sign(((IComparable)entry2.Key).CompareTo(entry1.Key));
                        }
                        catch
                        {
                        }
                    }
                    // Example: keys 5 and "a" make both CompareTo calls throw, so System.Int32 is
                    // compared with System.String and the int key sorts first.
                    int nResult = entry1.Key.GetType().FullName.CompareTo(entry2.Key.GetType().FullName);
                    return nResult == 0 ? entry1.Key.ToString().CompareTo(entry2.Key.ToString()) : nResult;
                }
                catch
                {
                    // Any failure here, such as ToString throwing, treats the keys as equal.
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Every property reads or writes a typed value under one user sub key; getters fall back to a
    /// default when the value is missing or not stored with the expected type.
    /// </summary>
    internal static class OptionsHelper
    {
        #region Properties

        internal static bool ProjectOnDisk
        {
            // Defaults to true unless a bool false is stored; OpposeChanges uses the same rule.
            get { return !OptionKey.HasValue(PROJECT_ON_DISK, typeof(bool)) || (bool)OptionKey[PROJECT_ON_DISK]; }
            set { OptionKey[PROJECT_ON_DISK] = value; }
        }

        internal static string FileLocation
        {
            // Defaults to an empty string when no string value is stored.
            get { return OptionKey.HasValue(FILE_LOCATION, typeof(string)) ? (string)OptionKey[FILE_LOCATION] : string.Empty; }
            set { OptionKey[FILE_LOCATION] = value; }
        }

        internal static bool IgnoreWhitespace
        {
            // Defaults to false unless a bool true is stored; IgnoreComments and IgnoreProperties
            // use the same rule.
            get { return OptionKey.HasValue(IGNORE_WHITESPACE, typeof(bool)) && (bool)OptionKey[IGNORE_WHITESPACE]; }
            set { OptionKey[IGNORE_WHITESPACE] = value; }
        }

        internal static bool IgnoreComments
        {
            get { return OptionKey.HasValue(IGNORE_COMMENTS, typeof(bool)) && (bool)OptionKey[IGNORE_COMMENTS]; }
            set { OptionKey[IGNORE_COMMENTS] = value; }
        }

        internal static bool IgnoreProperties
        {
            get { return OptionKey.HasValue(IGNORE_PROPERTIES, typeof(bool)) && (bool)OptionKey[IGNORE_PROPERTIES]; }
            set { OptionKey[IGNORE_PROPERTIES] = value; }
        }

        internal static bool OpposeChanges
        {
            get { return !OptionKey.HasValue(OPPOSE_CHANGES, typeof(bool)) || (bool)OptionKey[OPPOSE_CHANGES]; }
            set { OptionKey[OPPOSE_CHANGES] = value; }
        }

        private static IOptionKey OptionKey
        {
            get
            {
                // The key is fetched through CreateSubKey of the user root on every access, so
                // nothing is cached in this class.
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
            }
        }

        #endregion

        #region Constants

        private static readonly string PROJECT_ON_DISK = "ProjectOnDisk";
        private static readonly string FILE_LOCATION = "FileLocation";
        private static readonly string IGNORE_WHITESPACE = "IgnoreWhitespace";
        private static readonly string IGNORE_COMMENTS = "IgnoreComments";
        private static readonly string IGNORE_PROPERTIES = "IgnoreProperties";
        private static readonly string OPPOSE_CHANGES = "OpposeChanges";
        /// <summary>
        /// Fixed sub key name under the user root that all the values above share.
        /// </summary>
        private static readonly string SUB_KEY = "{1FD5B586-C8A7-438f-8A7D-D0B2C06C38E4}";

        #endregion
    }
}
