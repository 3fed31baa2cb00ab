/*
 * Deletes one child of a dynamic array node from a property view button and keeps the stored
 * values of the later children in step. Execute reads the child index from the selected node's
 * path and resolves the owner node through the member id. It then moves each later child's member
 * values down one slot with CopyConfiguration, clears the last slot with
 * DeleteExistingConfiguration, removes the child and refreshes the tree. The utilities share
 * TypeNodeConfiguration, a path-to-value map. ReadConfiguration fills it by walking the child
 * template, and the delete and write steps act on it through Caller.
 */
using PELTELOR.ElreVia.PropertyView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using static PELTELOR.ElreVia.Core.SystemInstances;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem.RendererEditor.Object;

namespace PELTELOR.ElreVia.VisualElem
{
    internal sealed class DeleteDynamicArrayNodeButtonRendererEditor : AbstractDynamicArrayNodeButtonRendererEditor
    {
        /// <summary>
        /// Static, so the icon is loaded once and shared by every instance of the button.
        /// </summary>
        private static Icon _iconDelete = Engine.ResourceManager.GetIcon(typeof(InsertDynamicArrayNodeButtonRendererEditor), "PELTELOR.ElreVia.VisualElem.Resources.DeleteDynamicArrayNode.ico");

        /// <summary>
        /// Id of the member whose value, when it is a type node, replaces the selected node as the
        /// owner of the dynamic array.
        /// </summary>
        private long _lMemberId = 0;

        internal DeleteDynamicArrayNodeButtonRendererEditor(GenericVisualElem caller, long lMemberId)
            : base(caller)
        {
            _lMemberId = lMemberId;
        }

        protected override string GetButtonTitleKey()
        {
            return "DeleteDynamicArrayNode_Title";
        }

        protected override Icon GetIcon()
        {
            return _iconDelete;
        }

        protected override void Execute()
        {
            // The selected node is expected to be the array child itself, so its path carries the
            // index to delete.
            ITypeNode typeNode = TypeNode;
            if (typeNode == null)
            {
                return;
            }

            string stPath = typeNode.CompletePath;
            // Only paths that contain "[" and end with "]" name an array child; any other path
            // leaves the tree untouched.
            if ((stPath.IndexOf("[") < 0) || !stPath.EndsWith("]"))
            {
                return;
            }

            // Takes the text between the last "[" and the "]" after it. For a path ending in
            // "[3]" the index is 3. Non-numeric or empty text keeps -1, and nothing is deleted.
            int iDynamicArrayNodeChildIndex = -1;
            int iStartIndex = stPath.LastIndexOf("[");
            if (-1 < iStartIndex)
            {
                int iEndIndex = stPath.IndexOf("]", iStartIndex);
                string stSubPath = stPath.Substring(iStartIndex + 1, iEndIndex - iStartIndex - 1);
                if (!string.IsNullOrEmpty(stSubPath))
                {
                    try
                    {
                        iDynamicArrayNodeChildIndex = int.Parse(stSubPath);
                    }
                    catch (FormatException)
                    {
                    }
                }
            }

            if (iDynamicArrayNodeChildIndex < 0)
            {
                return;
            }

            IVisualElemMember member = Caller.GetVisualElemMember(_lMemberId, "", false, null);
            // Without a matching member whose value is a type node, the selected node itself is
            // kept as the owner.
            if ((member != null) && (member.Value != null) && (member.Value is ITypeNode))
            {
                typeNode = member.Value as ITypeNode;
            }

            // The owner needs at least two children, and its first child must be the dynamic array
            // node; otherwise nothing changes.
            if ((typeNode != null) && (1 < typeNode.ChildCount))
            {
                ITypeNode firstNode = typeNode.GetChild(0);
                typeNode.GetChild(1);

                if (firstNode is IDynamicArrayNode)
                {
                    IDynamicArrayNode dynamicArrayNode = firstNode as IDynamicArrayNode;

                    int iChildCount = dynamicArrayNode.ChildCount;
                    // The cast requires the concrete DynamicArrayNode class, whose ChildTemplate
                    // describes the nodes under each child.
                    ITypeNode childTemplate = ((DynamicArrayNode)dynamicArrayNode).ChildTemplate;
                    // Puts the template under the array node; ReadConfiguration only reads
                    // template nodes whose CompletePath starts with the array node's path.
                    childTemplate.Parent = dynamicArrayNode;
                    string stDynArrayNodePrefix = dynamicArrayNode.CompletePath;

                    // Shifts values down one slot. With four children and index 1, this copies 2
                    // to 1 and 3 to 2, then clears slot 3, so the stored values follow the
                    // children that remain.
                    for (int iInd = iDynamicArrayNodeChildIndex; iInd < iChildCount - 1; iInd++)
                    {
                        CopyConfiguration(childTemplate, stDynArrayNodePrefix, iInd + 1, iInd);
                    }
                    DeleteExistingConfiguration(childTemplate, stDynArrayNodePrefix, iChildCount - 1);
                    // Only the node count changes here; the member values were already moved by
                    // the loop above.
                    dynamicArrayNode.RemoveChild(iDynamicArrayNodeChildIndex);
                    // Refreshes the property view so it shows the shortened array.
                    UpdatePropertyTree();
                }
            }
        }

        /// <summary>
        /// Returns the same constant string for any node and control, not a value taken from the
        /// edit.
        /// </summary>
        public override object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            return "UGLYHACK_RaisePropertiesChanged_{6490893A-F058-4F9C-93A6-179A743A27E5}";
        }

        #region utilities

        /// <summary>
        /// Copies the configuration of the descendants of <paramref name="childTemplate"/>
        /// referring to the <paramref name="stDynArrayNodePrefix"/>/[<paramref name="iFromIndex"/>]
        /// path to the <paramref name="stDynArrayNodePrefix"/>/[<paramref name="iToIndex"/>] path.
        /// </summary>
        /// <param name="childTemplate">The type node that represents the child template of some dynamic array node.</param>
        /// <param name="stDynArrayNodePrefix">The path part containing the name of the dynamic array node for which <paramref name="childTemplate"/> is defined.</param>
        /// <param name="iFromIndex">The index of the child node in the dynamic array node for which <paramref name="childTemplate"/> is defined that holds the configuration to copy.</param>
        /// <param name="iToIndex">The index of the child node in the dynamic array node for which <paramref name="childTemplate"/> is defined to which the configuration of <paramref name="iFromIndex"/> will be copied.</param>
        private void CopyConfiguration(ITypeNode childTemplate, string stDynArrayNodePrefix, int iFromIndex, int iToIndex)
        {
            // Values are read from the source slot but keyed by the target paths, so writing them
            // back lands them in the target slot.
            TypeNodeConfiguration currentConfiguration = new TypeNodeConfiguration();
            ReadConfiguration(currentConfiguration, childTemplate, stDynArrayNodePrefix, iFromIndex, iToIndex);
            // Clearing the target first means a value present only at the target, and not at the
            // source, does not survive the copy.
            DeleteExistingConfiguration(childTemplate, stDynArrayNodePrefix, iToIndex);
            WriteConfiguration(currentConfiguration);
        }

        /// <summary>
        /// Removes from Caller each member that holds a non-null value under slot iIndex; reading
        /// with the same from and to index yields exactly those slot paths.
        /// </summary>
        private void DeleteExistingConfiguration(ITypeNode childTemplate, string stDynArrayNodePrefix, int iIndex)
        {
            TypeNodeConfiguration currentConfiguration = new TypeNodeConfiguration();
            ReadConfiguration(currentConfiguration, childTemplate, stDynArrayNodePrefix, iIndex, iIndex);
            ICollection paths = currentConfiguration.GetPaths();

            IVisualElemMember visualElementMember = null;
            // Hashtable keys come in no fixed order, and each path is removed independently of the
            // others.
            foreach (object xPath in paths)
            {
                if (xPath is string)
                {
                    visualElementMember = Caller.GetVisualElemMember((string)xPath);
                    if (visualElementMember != null)
                    {
                        Caller.Remove(visualElementMember);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each stored value back by path: the member is requested from Caller with the flag
        /// set and the value, and the value is then assigned to it.
        /// </summary>
        private void WriteConfiguration(TypeNodeConfiguration currentConfiguration)
        {
            ICollection paths = currentConfiguration.GetPaths();

            IVisualElemMember visualElementMember = null;
            string stPath = null;
            object xValue = null;
            foreach (object xPath in paths)
            {
                if (xPath is string)
                {
                    stPath = (string)xPath;
                    xValue = currentConfiguration.GetValue(stPath);
                    visualElementMember = Caller.GetVisualElemMember(stPath, true, xValue);
                    if (visualElementMember != null)
                    {
                        visualElementMember.Value = xValue;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the template depth-first. For each node under the array node's path, it records
        /// the value found at slot iFromIndex under the matching path for slot iToIndex.
        /// </summary>
        private void ReadConfiguration(TypeNodeConfiguration configuration, ITypeNode typeNode, string stDynArrayNodePrefix, int iFromIndex, int iToIndex)
        {
            string stPath = typeNode.CompletePath;
            if (stPath.StartsWith(stDynArrayNodePrefix))
            {
                StringBuilder format = new StringBuilder();
                // Builds a format string with the slot index as its placeholder. Prefix P and node
                // path P.Q give P.[{0}]Q, so index 2 reads P.[2]Q; the Substring skips the prefix
                // and the one character after it.
                format.Append(stDynArrayNodePrefix).Append(".[{0}]");
                format.Append(stPath.Substring(stDynArrayNodePrefix.Length + 1)); // Hack: plus 1 -> because "." inside format would be wrong
                string stFormat = format.ToString();

                string stFromPath = string.Format(stFormat, iFromIndex);
                IVisualElemMember member = Caller.GetVisualElemMember(stFromPath);
                // Members that are missing or hold null are not recorded, so they are neither
                // copied nor removed.
                if ((member != null) && (member.Value != null))
                {
                    string stToPath = string.Format(stFormat, iToIndex);
                    configuration.AddConfigurationItem(stToPath, member.Value);
                }
            }

            if (0 < typeNode.ChildCount)
            {
                for (int iInd = 0; iInd < typeNode.ChildCount; iInd++)
                {
                    // The recursion reaches every descendant of the template, at any depth.
                    ReadConfiguration(configuration, typeNode.GetChild(iInd), stDynArrayNodePrefix, iFromIndex, iToIndex);
                }
            }
        }
        #endregion

        #region nested types
        /// <summary>
        /// Path-to-value map filled by one read pass and consumed by the delete or write step that
        /// follows.
        /// </summary>
        private class TypeNodeConfiguration
        {
            private Hashtable _configuration = new Hashtable();

            internal void AddConfigurationItem(string stPath, object value)
            {
                // The first value added for a path wins; later duplicates are ignored.
                if (!_configuration.ContainsKey(stPath))
                {
                    _configuration.Add(stPath, value);
                }
            }

            internal ICollection GetPaths()
            {
                // Returns the live key collection of the Hashtable.
                return _configuration.Keys;
            }

            internal object GetValue(string stPath)
            {
                return _configuration[stPath];
            }
        }
        #endregion
    }
}
