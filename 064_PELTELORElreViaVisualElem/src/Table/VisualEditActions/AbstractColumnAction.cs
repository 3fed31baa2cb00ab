using System.Collections;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem.Table.VisualEditActions
{
    /// <summary>
    /// This abstract class represents an action that can transfer column configuration data
    /// from one source to another. A source may be the visual element itself.
    /// </summary>
    abstract class AbstractColumnAction : IColumnAction
    {
        #region Methods

        /// <summary>
        /// Execute a column action by transferring column configuration data
        /// according to the action type.
        /// </summary>
        /// <param name="owner">Owner of the table settings.</param>
        /// <param name="columnConfiguration">The column configuration.</param>
        /// <param name="newSubelements">Hashtable with new subelements.</param>
        /// <returns>Column configuration if read from source.</returns>
        public abstract ColumnConfiguration Execute(GenericVisualElem owner, ColumnConfiguration columnConfiguration, System.Collections.Hashtable newSubelements);

        /// <summary>
        /// Get the root tree node which corresponds to the given column
        /// in the visual element.
        /// </summary>
        /// <param name="owner">The visual element.</param>
        /// <param name="iColIndex">The zero-based index of the column.</param>
        /// <returns>The root node or null.</returns>
        protected ITypeNode GetColumnRootNode(GenericVisualElem owner, int iColIndex)
        {
            ITypeNode retVal = null;
            StringBuilder sb = new StringBuilder();
            // Example: index 3 gives "Columns.Column.[3]", resolved below the root node marked as
            // holding the table columns.
            sb.Append("Columns.Column.[").Append(iColIndex).Append("]");

            // Find root description node.
            bool bFound = false;
            ITypeNode[] aRootNodes = owner.DescriptionTree.TypeNodes;
            int iAttribNo = 0;
            // Takes the first root node with the "TableColumns" attribute. With none, the method
            // returns null.
            while (!bFound && iAttribNo < aRootNodes.Length)
            {
                if (aRootNodes[iAttribNo].Attributes.HasAttribute("TableColumns"))
                {
                    bFound = true;
                }
                else
                {
                    iAttribNo++;
                }
            }
            if (bFound)
            {
                ITypeNode[] aColumnNodes = Utilities.FindTypeNodesByPath(aRootNodes[iAttribNo], sb.ToString());
                if (aColumnNodes != null && aColumnNodes.Length > 0)
                {
                    // Only the first node found for the path is used.
                    retVal = aColumnNodes[0];
                }
            }
            return retVal;
        }

        /// <summary>
        /// Read the complete configuration for the given node.
        /// </summary>
        /// <param name="typeNode">The type tree node.</param>
        /// <param name="owner">The owner of the configuration.</param>
        /// <param name="columnConfiguration">Column configuration.</param>
        /// <param name="iPrefixCutLength">Character count that have to be cut from path start.</param>
        protected void ReadConfiguration(ITypeNode typeNode, GenericVisualElem owner, ColumnConfiguration columnConfiguration, int iPrefixCutLength)
        {
            ReadConfiguration(typeNode, owner, columnConfiguration, null, iPrefixCutLength);
        }
        /// <summary>
        /// Walks the node and all its descendants depth-first. It records a value only where the
        /// owner has a member for the path, but still visits the children of nodes without one. The
        /// prefix is prepended before the lookup. iPrefixCutLength characters are then cut from
        /// that combined path, so a cut longer than the path throws ArgumentOutOfRangeException.
        /// </summary>
        protected void ReadConfiguration(ITypeNode typeNode, GenericVisualElem owner, ColumnConfiguration columnConfiguration, string stPrefix, int iPrefixCutLength)
        {
            string stFullPath = typeNode.CompletePath;
            if (stPrefix != null)
            {
                stFullPath = stPrefix + stFullPath;
            }
            IVisualElemMember member = owner.GetVisualElemMember(stFullPath);
            if (member != null)
            {
                columnConfiguration.AddConfigurationItem(stFullPath.Substring(iPrefixCutLength), member.Value);
            }
            int iChildCount = typeNode.ChildCount;
            for (int iChildNo = 0; iChildNo < iChildCount; iChildNo++)
            {
                ReadConfiguration(typeNode.GetChild(iChildNo), owner, columnConfiguration, stPrefix, iPrefixCutLength);
            }
        }

        /// <summary>
        /// Delete the existing configuration for the given column.
        /// </summary>
        /// <param name="owner">The owner whose configuration data should be deleted.</param>
        /// <param name="iColumnIndex">Zero-based index of the column to be deleted.</param>
        protected void DeleteExistingConfiguration(GenericVisualElem owner, int iColumnIndex)
        {
            // The index is only a label here; the paths come from the column's type node.
            ColumnConfiguration columnConfiguration = new ColumnConfiguration(iColumnIndex);
            ITypeNode typeNodeColumn = GetColumnRootNode(owner, iColumnIndex);
            if (typeNodeColumn != null)
            {
                // A cut length of 0 keeps full paths, so each stored path can be looked up again
                // as a member below. All paths are collected before any member is removed.
                ReadConfiguration(typeNodeColumn, owner, columnConfiguration, 0);
                System.Collections.ICollection paths = columnConfiguration.GetPaths();
                IVisualElemMember member = null;
                foreach (object objPath in paths)
                {
                    if (objPath is string)
                    {
                        member = owner.GetVisualElemMember((string)objPath);
                        if (member != null)
                        {
                            owner.Remove(member);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write the column configuration into the visual element.
        /// </summary>
        /// <param name="stColumnRootPath">Root of the column's path configuration entries.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="columnConfiguration">The column configuration data.</param>
        protected void WriteColumnConfiguration(string stColumnRootPath, GenericVisualElem owner, ColumnConfiguration columnConfiguration)
        {
            // Each stored path is appended to the root path unchanged, so the paths must be
            // relative to stColumnRootPath. A member is written only when the lookup returns one.
            ICollection paths = columnConfiguration.GetPaths();
            object objValue = null;
            string stPath = null;
            StringBuilder sb = null;
            IVisualElemMember member = null;
            foreach (object key in paths)
            {
                if (key is string)
                {
                    stPath = (string)key;
                    objValue = columnConfiguration.GetValue(stPath);
                    sb = new StringBuilder();
                    sb.Append(stColumnRootPath).Append(stPath);
                    member = owner.GetVisualElemMember(sb.ToString(), true, objValue);
                    if (member != null)
                    {
                        member.Value = objValue;
                    }
                }
            }
        }

        /// <summary>
        /// Get the subelement key of the template of a column.
        /// </summary>
        /// <param name="iColumnIndex">Zero-based column index.</param>
        /// <returns>The template key.</returns>
        internal static string GetTemplateKey(int iColumnIndex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Columns.Column.[").Append(iColumnIndex).Append("].Template");
            return sb.ToString();
        }

        /// <summary>
        /// Get the dynamic array node that holds the columns of the visual element.
        /// </summary>
        /// <param name="owner">The visual element.</param>
        /// <returns>The columns node or null.</returns>
        protected IDynamicArrayNode GetColumnsNode(GenericVisualElem owner)
        {
            IDynamicArrayNode retVal = null;
            IVisualElemMember member = owner.GetVisualElemMember("Columns");
            // Returns the columns node only if "Columns" holds a type node with exactly two
            // children and the first child is an IDynamicArrayNode. In every other case it returns
            // null.
            if (member != null && member.Value is ITypeNode)
            {
                ITypeNode typeNodeColumns = (ITypeNode)member.Value;
                if (typeNodeColumns.ChildCount == 2)
                {
                    ITypeNode typeNodeFirstChild = typeNodeColumns.GetChild(0);
                    if (typeNodeFirstChild is IDynamicArrayNode)
                    {
                        retVal = (IDynamicArrayNode)typeNodeFirstChild;
                    }
                }
            }
            return retVal;
        }
        #endregion
    }
}
