using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Only one instance of a ComplexInputTag is created for each node in DescriptionTree (just to save some memory)
    /// </summary>
    internal class ComplexInputTag
    {
       
        /// <summary>
        /// Set only in the constructor, so one instance can be shared by many nodes.
        /// </summary>
        private Guid _gdElem;
        private string _stName;

        public ComplexInputTag(Guid gdVisualElemId, string stComplexInputName)
        {
            _gdElem = gdVisualElemId;
            _stName = stComplexInputName;
        }

        public Guid ElementIdentification
        {
            get { return _gdElem; }
        }

        public string ComplexInputName
        {
            get { return _stName; }
        }
    }
    /// <summary>
    /// check if all member of an description tree are configured and if all required configurations are confugred
    /// </summary>
    internal class IsConfiguredTypeNodeTreeVisitor : ITypeNodeVisitor
    {
        /// <summary>
        /// Both flags are reset by every IsConfigured call, so one visitor can be reused.
        /// </summary>
        bool _isConfigured;
        bool _bAllRequiredConfigured;
        /// <summary>
        ///  returns true if one configured and if all required configurations are confugred
        /// </summary>
        public bool IsConfigured(ITypeNodeTree tnt)
        {
            _isConfigured = false;
            _bAllRequiredConfigured = true;
            tnt.Accept(this);
            return _isConfigured && _bAllRequiredConfigured;
        }

        #region ITypeNodeVisitor Members

        public void visit(IVisualizationNode node)
        {
            VisitAllChildren(node);
        }

        public void visit(IDynamicArrayNode node)
        {
            VisitAllChildren(node);
        }

        /// <summary>
        /// An empty required node clears the required flag and does not count as configured.
        /// Example: one empty required node and one set optional node give false overall.
        /// </summary>
        public void visit(IBasicTypeNode node)
        {
            bool isC = node.Value != null && node.Value.ToString().Length > 0;
            if (node.Attributes.HasAttribute("RequiredConfiguration")
                && !isC)
            {
                _bAllRequiredConfigured = false;
            }
            else
            {
                _isConfigured |= isC;
            }
        }

        public void visit(IPointerTypeNode node)
        {
            VisitAllChildren(node);
        }

        public void visit(IArrayTypeNode node)
        {
            VisitAllChildren(node);
        }

        public void visit(IStructuredTypeNode node)
        {
            VisitAllChildren(node);
        }

        #endregion

        /// <summary>
        /// Container nodes only forward to their children; only basic nodes are judged.
        /// </summary>
        private void VisitAllChildren(ITypeNode tn)
        {
            foreach (ITypeNode tnChild in tn)
            {
                tnChild.Accept(this);
            }
        }
    }
}
