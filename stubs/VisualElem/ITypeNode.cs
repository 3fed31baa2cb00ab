// Part of the stand-in for the platform: the type node tree of a visual element (parts 064/047, not built), as far as the data server (part 005) reads frames.
using System;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITypeNode : IEnumerable
    {
        void Accept(ITypeNodeVisitor vis);

        ITypeNodeAttributes Attributes { get; }

        long CRCIdNumber { get; }

        int ChildCount { get; }

        string CompletePath { get; }

        ITypeNode FlatCopy { get; }

        ITypeNode GetChild(int iPos);

        string Name { get; set; }

        ITypeNode Parent { get; set; }

        bool PathEquals(ITypeNode tnOther);

        ITypeNodeType Type { get; set; }

        short IdNumber { get; }
    }

    /// <summary>A node of a frame that stands for a visualization that it shows.</summary>
    public interface IVisualizationNode : ITypeNode
    {
        /// <summary>The (qualified) name of the visualization.</summary>
        string ReferencedVisualization { get; }
    }

    /// <summary>A node of an array whose length changes (the references of a frame before 3.4.3).</summary>
    public interface IDynamicArrayNode : ITypeNode
    {

        void AddChildren(int iCount);

        /// <summary>Appends one element to the array.</summary>
        void AddChild();

        /// <summary>Removes the element at the index.</summary>
        void RemoveChild(int iNumber);

        /// <summary>The node that holds the number of elements.</summary>
        IBasicTypeNode CounterNode { get; set; }

    }

    /// <summary>A leaf of the tree: a parameter with its value and attributes.</summary>
    public interface IBasicTypeNode : ITypeNode
    {
        string Name { get; }

        object Value { get; set; }

        ITypeNodeAttributes Attributes { get; }

        bool AcceptsExpression { get; }

        string[] EnumValues { get; }

        void CreateValueContent();
    }

    /// <summary>The attributes of a type node.</summary>
    public interface ITypeNodeAttributes
    {
        bool HasAttribute(string stName);

        string GetAttributeValue(string stName);
    }

    /// <summary>What a frame element shows.</summary>
    public interface IVisualFrameInfo
    {
        /// <summary>The names of the visualizations that the frame shows.</summary>
        string[] ContainedVisualizations { get; }
    }
}
