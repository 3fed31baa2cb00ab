/*
 * Initializes new alarm table and alarm banner elements. On creation it sizes the element and
 * fills the column dynamic array with two default columns, a timestamp and a message column,
 * setting their selection, titles, data types, widths and alignment. When a column is inserted
 * later, the new column gets width 60, an empty title, centred alignment and is selected. The
 * remaining delegate callbacks do nothing, or return their input, null or false. Both subclasses
 * differ only in the default height that AfterCreate applies.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository;
using System.Collections;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.VisualElem.AlarmTable
{
    internal abstract class AlarmTablularElemDelegate : IVisualElemDelegate2
    {
        #region Private

        /// <summary>
        /// Parallel arrays: entry i of each describes column i, and SetValues pairs them with the
        /// found nodes by position, so keep them the same length or later columns miss that value.
        /// </summary>
        private static readonly string[] DEFAULT_COLUMN_TITLES = { Strings.AlarmTableColumnTimestamp_Title, Strings.AlarmTableColumnMessage_Title };
        private static readonly string[] DEFAULT_COLUMN_TYPES = { "TIMESTAMP_LAST", "MESSAGE" };
        private static readonly short[] DEFAULT_COLUMN_WIDTHS = { 120, 270 };

        #endregion


        #region IVisualElemDelegate2 implementation

        public void AfterCreate(IVisualElemMemberProvider visualElemMemberProvider)
        {
            // Only the call's effect on the provider matters here, with a single space as the
            // initial value; its result is discarded.
            visualElemMemberProvider.GetVisualElemMember("ComplexElementCall", true, " ");
            // The height comes from the concrete subclass, while the width of 450 is shared by
            // both element kinds.
            SetDefaultValue(visualElemMemberProvider, "m_StaticPosition.iHeight", DefaultElementHeight);
            SetDefaultValue(visualElemMemberProvider, "m_StaticPosition.iWidth", 450);
            // This yields null unless the provider is a GenericVisualElem, and then all column
            // setup below is skipped.
            ITypeNode columnRootNode = FindColumnRootNode(visualElemMemberProvider);
            IDynamicArrayNode dynamicArrayNode = FindDynamicArrayNode(columnRootNode);
            if (dynamicArrayNode != null)
            {
                // The parent node itself is stored as the value of the member at its own path.
                SetDefaultValue(visualElemMemberProvider, dynamicArrayNode.Parent.CompletePath, dynamicArrayNode.Parent);
                // Two children are added, one per default title, so that the indices 0 and 1 used
                // below exist.
                dynamicArrayNode.AddChildren(DEFAULT_COLUMN_TITLES.Length);

                for (int j = 0; j < DEFAULT_COLUMN_TITLES.Length; j++)
                {
                    // Produces "Columns.Column.[0].Selected" and "Columns.Column.[1].Selected";
                    // this assumes the column array lives at that path.
                    string stSelectedPath = String.Format("Columns.Column.[{0}].Selected", j);
                    SetDefaultValue(visualElemMemberProvider, stSelectedPath, true);
                }


                ITypeNode[] nodes = Utilities.FindTypeNodesByPathSuffix(dynamicArrayNode, "].Title.pstColumnTitle");
                SetValues(nodes, DEFAULT_COLUMN_TITLES, visualElemMemberProvider);
                nodes = Utilities.FindTypeNodesByPathSuffix(dynamicArrayNode, "].DataType");
                SetValues(nodes, DEFAULT_COLUMN_TYPES, visualElemMemberProvider);
                nodes = Utilities.FindTypeNodesByPathSuffix(dynamicArrayNode, "].Width");
                SetValues(nodes, DEFAULT_COLUMN_WIDTHS, visualElemMemberProvider);
                nodes = Utilities.FindTypeNodesByPathSuffix(dynamicArrayNode, "].TextAlignment");
                // With a single value, only the first matched alignment node is set, because
                // SetValues stops at the shorter of the two lengths.
                SetValues(nodes, new string[] { "HCENTER" }, visualElemMemberProvider);
            }
        }

        /// <summary>
        /// Loading needs no follow-up work for these elements.
        /// </summary>
        public void AfterDeserialize(ITypeNodeTree typeNodeTree, IVisualElemMemberProvider visualElemMemberProvider)
        {
        }

        public Hashtable AfterCreatePropertyTree(Hashtable subelements, Guid guidOwningObject, Hashtable htObject2PropertyViewNode, IVisualElem caller)
        {
            return subelements;
        }

        public void BeforeGetSubElements(Hashtable subelements, IVisualElem callingElem)
        {
        }

        /// <summary>
        /// Reports that there is nothing to do after serialization, which matches the empty
        /// AfterSerialize.
        /// </summary>
        public bool NeedsAfterSerialize()
        {
            return false;
        }

        public void AfterSerialize(ITypeNodeTree typeNodeTree, IVisualElemMemberProvider visualElemMemberProvider)
        {
        }

        public object GetAdditionalData(object whichData, IVisualElemMemberProvider visualElemMemberProvider)
        {
            return null;
        }

        public IInputEvent[] GetInternalInputEvents(Hashtable subelements, IVisualElem callingElem)
        {
            return null;
        }

        public bool IsSubelementActive(IVisualElem element, IVisualElem subElement)
        {
            return false;
        }

        /// <summary>
        /// Gives a newly inserted column its defaults by searching only below the new child, so
        /// existing columns keep their values.
        /// </summary>
        public void DynamicArrayChildInserted(IVisualElemMemberProvider visualElemMemberProvider, IDynamicArrayNode dynamicArrayNode, ITypeNode child)
        {
            ITypeNode[] widthNodes = Utilities.FindTypeNodesByPathSuffix(child, "].Width");
            SetValues(widthNodes, new short[] { 60 }, visualElemMemberProvider);
            ITypeNode[] titleNodes = Utilities.FindTypeNodesByPathSuffix(child, "].Title.pstColumnTitle");
            SetValues(titleNodes, new string[] { String.Empty }, visualElemMemberProvider);
            ITypeNode[] alignNodes = Utilities.FindTypeNodesByPathSuffix(child, "].TextAlignment");
            SetValues(alignNodes, new string[] { "HCENTER" }, visualElemMemberProvider);
            IVisualElemMember selectedMember = null;
            ITypeNode[] selectedNodes = Utilities.FindTypeNodesByPathSuffix(child, "].Selected");
            if (selectedNodes != null)
            {
                for (int i = 0; i < selectedNodes.Length; i++)
                {


                    if (selectedNodes[i] is IBasicTypeNode)
                    {
                         
                        IBasicTypeNode basicNode = selectedNodes[i] as IBasicTypeNode;

                        // Unlike SetValues, this sets only the member value and leaves the type
                        // node's own Value untouched.
                        selectedMember = visualElemMemberProvider.GetVisualElemMember(basicNode.CompletePath, true, true);
                        if (selectedMember != null)
                        {
                            selectedMember.Value = true;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Deleting a column needs no cleanup here.
        /// </summary>
        public void DynamicArrayChildDeleted(IVisualElemMemberProvider visualElemMemberProvider, IDynamicArrayNode dynamicArrayNode, int iDeleteIndex)
        {
        }

        /// <summary>
        /// Supplies the height that AfterCreate writes to m_StaticPosition.iHeight.
        /// </summary>
        internal abstract int DefaultElementHeight { get; }

        #endregion

        #region private helpers

        /// <summary>
        /// Ensures the member exists and then assigns the value in any case, so an existing member
        /// is reset to the default.
        /// </summary>
        private void SetDefaultValue(IVisualElemMemberProvider visualElemMemberProvider, string stPath, object initValue)
        {

            IVisualElemMember member = visualElemMemberProvider.GetVisualElemMember(stPath, true, initValue);
            if (member != null)
            {
                member.Value = initValue;
            }
        }

        /// <summary>
        /// Scans the top-level nodes of the description tree in order and returns the first node
        /// carrying the TableColumns attribute, or null.
        /// </summary>
        private ITypeNode FindColumnRootNode(IVisualElemMemberProvider visualElemMemberProvider)
        {
            ITypeNode foundColumnRootNode = null;
            if (visualElemMemberProvider is GenericVisualElem)
            {
                GenericVisualElem ge = (GenericVisualElem)visualElemMemberProvider;
                ITypeNodeTree descriptionTree = ge.DescriptionTree;
                ITypeNode[] nodes = descriptionTree.TypeNodes;
                bool bFound = false;
                int i = 0;
                if (nodes != null && nodes.Length > 0)
                {
                    while (!bFound && i < nodes.Length)
                    {
                        if (nodes[i].Attributes.HasAttribute("TableColumns"))
                        {
                            foundColumnRootNode = nodes[i];
                            bFound = true;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
            }
            return foundColumnRootNode;
        }

        /// <summary>
        /// Returns the first direct child that is a dynamic array node, or null when there is none
        /// or the root is null.
        /// </summary>
        private IDynamicArrayNode FindDynamicArrayNode(ITypeNode columnRootNode)
        {
            IDynamicArrayNode dynamicArrayNode = null;
            if (columnRootNode != null && columnRootNode != null)
            {
                foreach (ITypeNode tn in columnRootNode)
                {
                    if (tn is IDynamicArrayNode)
                    {
                        dynamicArrayNode = (IDynamicArrayNode)tn;
                        break;
                    }
                }
            }
            return dynamicArrayNode;
        }

        /// <summary>
        /// Writes each value to both the type node and its member. Example: three nodes and one
        /// value set only the first node.
        /// </summary>
        private void SetValues(ITypeNode[] nodes, object[] values, IVisualElemMemberProvider visualElemMemberProvider)
        {
            if (nodes != null)
            {
                int iLen = Math.Min(nodes.Length, values.Length);
                for (int i = 0; i < iLen; i++)
                {
                    if (nodes[i] is IBasicTypeNode)
                    {
                        IBasicTypeNode basicNode = nodes[i] as IBasicTypeNode;
                        
                        basicNode.Value = values[i];

                        IVisualElemMember selectedMember = visualElemMemberProvider.GetVisualElemMember(basicNode.CompletePath, true, values[i]);
                        if (selectedMember != null)
                        {
                            selectedMember.Value = values[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A separate overload is needed because a short[] cannot be passed as object[]; array
        /// covariance applies only to reference types.
        /// </summary>
        private void SetValues(ITypeNode[] nodes, short[] values, IVisualElemMemberProvider visualElemMemberProvider)
        {
            if (nodes != null)
            {
                int iLen = Math.Min(nodes.Length, values.Length);
                for (int i = 0; i < iLen; i++)
                {
                    if (nodes[i] is IBasicTypeNode)
                    {
                        IBasicTypeNode basicNode = nodes[i] as IBasicTypeNode;
                        IVisualElemMember selectedMember = visualElemMemberProvider.GetVisualElemMember(basicNode.CompletePath, true, values[i]);
                        basicNode.Value = values[i];
                        if (selectedMember != null)
                        {
                            selectedMember.Value = values[i];
                        }
                    }
                }
            }
        }

        #endregion
    }


    [TypeGuid("{07F4BD45-60EC-4376-8CD1-D24D8BCD655E}")]
    internal sealed class VisualAlarmBannerElemDelegate : AlarmTablularElemDelegate
    {
        #region Private

        /// <summary>
        /// Banner height in the same units as m_StaticPosition.iHeight.
        /// </summary>
        private const int DEFAULT_ELEM_HEIGHT = 25;

        #endregion

        internal override int DefaultElementHeight
        {
            get { return DEFAULT_ELEM_HEIGHT; }
        }
    }


    [TypeGuid("{0B9363A7-9A1A-4838-B320-C4948A5839D2}")]
    internal sealed class VisualAlarmTableElemDelegate : AlarmTablularElemDelegate
    {
        #region Private

        /// <summary>
        /// Table height; it is taller than the banner's 25.
        /// </summary>
        private const int DEFAULT_ELEM_HEIGHT = 130;

        #endregion

        internal override int DefaultElementHeight
        {
            get { return DEFAULT_ELEM_HEIGHT; }
        }

    }
}
