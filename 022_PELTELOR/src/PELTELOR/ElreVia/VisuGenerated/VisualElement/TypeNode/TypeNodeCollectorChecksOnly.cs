using System;
using System.Diagnostics;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuGenerated.Assignments;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{   
    /// <summary>
    /// Used for creating Visualizations.
    /// Traverses a typenode tree and collects assignments to initialize visualization index variables.
    /// Is used as TypeNodeCollectorCallback by UpdateForceIndexDelegates.
    /// </summary>
    [TypeGuid("{CDDC583D-C964-4a83-9F3E-F2367251511C}")]
    public class TypeNodeCollectorChecksOnly : TypeNodeCollectorComplete
    {
        #region locals
        /// <summary>
        /// Counter for avoiding that SubElements get processed multiple times.
        /// </summary>
        private int _iTraversingDynamicArray=0;
        #endregion

        /// <summary>
        /// Add an UpdateAssignment to the online _assignments collection. Do it in a checked environment.
        /// Only used by Frameparameterscollector for visualisation frames.
        /// </summary>
        /// <param name="typeNode"></param>
        /// <param name="lId"></param>
        /// <param name="stCompletePath"></param>
        /// <param name="value"></param>
        /// <param name="lSourcePosition"></param>
        protected override void AddUpdateAssignmentIfNecessary(ITypeNode typeNode, long lId, string stCompletePath, object value, long lSourcePosition)
        {
            // Routes the checked path into the unchecked override below, so every value becomes a
            // plain initialize assignment and no UpdateAssignment is created.
            AddUpdateAssignmentIfNecessaryUnchecked(typeNode, lId, stCompletePath, value, lSourcePosition);
        }

        /// <summary>
        /// Standard Initialization Assignment. Must be overriden for more specialized cases.
        /// Created for FrameParamtersCollectorChecksOnly.
        /// </summary>
        /// <param name="typeNode"></param>
        /// <param name="lId"></param>
        /// <param name="stCompletePath"></param>
        /// <param name="value"></param>
        /// <param name="lSourcePosition"></param>
        protected override void AddUpdateAssignmentIfNecessaryUnchecked(ITypeNode typeNode, long lId, string stCompletePath, object value, long lSourcePosition)
        {            
            // No constant check and no online resolution. The assignment always goes to
            // _initializeAssignments.
            Assignment assignment = new Assignment();
            assignment.Initialize(lId, value, stCompletePath, IsExpressionAllowed(typeNode), lSourcePosition, typeNode.Type.Name);
            _initializeAssignments.Add(assignment);
        }

        #region visitor      
        /// <summary>
        /// Checks if the current node honors the attribute "visucodeconversion_complexelement_initprovider" and additional criteria.
        /// </summary>
        /// <param name="node">The given node that should be checked if it is relevant.</param>
        /// <returns>True when visucodeconversion_complexelement_initprovider is present in the node, its VariableValueType is "string" and no "preventassignmentcheck" attribute is set, false otherwise.</returns>
        private bool IsRelevantComplexInitProviderNode(IBasicTypeNode node)
        {
            if (!node.Attributes.HasAttribute("visucodeconversion_complexelement_initprovider"))
            {
                return false;
            }

            // Compared case-insensitively. A missing attribute counts the same as a non-string
            // type.
            if (!node.Attributes.HasAttribute("VariableValueType") ||
                !node.Attributes.GetAttributeValue("VariableValueType").Equals("string", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (node.Attributes.HasAttribute("preventassignmentcheck"))
            {
                return false;
            }

            return true;
        }

        private void AddTraceVariableIfConfigured(IBasicTypeNode node, string stVariable)
        {
            // Null or empty names are skipped. Id -1 and an empty path mark a bare variable
            // reference with expressions allowed.
            if (!string.IsNullOrEmpty(stVariable))
            {
                Assignment assignment = new Assignment();
                assignment.Initialize(-1,stVariable, string.Empty, true, DetermineSourcePosition(node), string.Empty);
                _initializeAssignments.Add(assignment);
            }
        }

        /// <summary>
        /// Collects basic type nodes that must be assigned for initialization.
        /// Basic type nodes with a string value and a type assignment destination are skipped.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool BasicTypeNodeSpecialHandling(IBasicTypeNode node)
        {
            Debug.Assert(node != null);//guaranteed by TypeNodeCollector

            if (IsRelevantComplexInitProviderNode(node) || node.Attributes.HasAttribute("ColumnVariable"))
            {
                // Trace editor nodes are claimed without producing any assignment.
                if (node.Attributes.HasAttribute("EditorType") && node.Attributes.GetAttributeValue("EditorType").Equals("trace", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // Special case in property grid: Get initial values from trace data
                if (node.Attributes.HasAttribute("ComplexElementInitProvider") &&
                    "12B4033F-6D14-4D79-B133-64FAE9DCF0CA".Equals(node.Attributes.GetAttributeValue("ComplexElementInitProvider")))
                {
                    var tracMgrContainer = node.Value as ITraceMgrPacketContainer;
                    if (tracMgrContainer != null)
                    {
                        // The packet must be non-null whenever the container is present.
                        ITraceMgrPacket packet = tracMgrContainer.Packet;
                        AddTraceVariableIfConfigured(node, packet.TriggerVariable);
                        AddTraceVariableIfConfigured(node, packet.Condition);
                        ITraceMgrVariable[] vars = packet.Variables;
                        if (vars != null)
                        {
                            foreach (ITraceMgrVariable traceVariable in vars)
                            {
                                AddTraceVariableIfConfigured(node, traceVariable.VariableName);
                            }
                        }
                    }
                    // Claimed even when node.Value is not a trace container, in which case no
                    // assignment is made.
                    return true;
                }

                // Built from the node's own id, value and path, with expressions always allowed.
                Assignment assignment = new Assignment();
                // checks haven't been done before, redo it => was already done in VisuAssignments collecting methods
                assignment.Initialize(node.CRCIdNumber, node.Value, node.CompletePath, true, DetermineSourcePosition(node), node.Type.Name);
                _initializeAssignments.Add(assignment);
                return true;
            }
            else if (node.Value != null && node.Attributes.HasAttribute("TypeAssignDest") && node.Value is string)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Processes structured type nodes that need special hanling.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool StructuredTypeNodeSpecialHandling(IStructuredTypeNode node)
        {
            Debug.Assert(node != null);//guaranteed by TypeNodeCollector
            // Counter above zero only while DynamicArrayNodeSpecialHandling is traversing.
            if (_iTraversingDynamicArray>0 && node.Attributes.HasAttribute("SubElement"))
            {
                return true;//subelements of dynarray are processed by array itself; do not process by traversing
            }
            return false;
        }

        protected override bool DynamicArrayNodeSpecialHandling(IDynamicArrayNode node)
        {
            Debug.Assert(node!=null);
            // The try/finally keeps the counter balanced if TraverseChilds throws. A counter
            // rather than a flag keeps nested arrays correct.
            try
            {
                _iTraversingDynamicArray++;
                TraverseChilds(node);
                return true;
            }
            finally
            {
                _iTraversingDynamicArray--;
            }
        }
        #endregion

    }
}
