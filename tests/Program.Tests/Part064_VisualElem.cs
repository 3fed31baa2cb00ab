using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using Xunit;

namespace Program.Tests
{
    // Part 064 VisualElem: the expression generator {09042DCE-...} that the visualization's code
    // generation (part 073) asks for the IEC access path of a node of an element's type-node tree.
    public class Part064_VisualElem
    {
        static readonly Guid ExpressionGenerator = new Guid("{09042DCE-016A-4E51-AD46-BF1D9859039B}");

        /// <summary>A type of a type node by its name (the language model's types give it otherwise).</summary>
        class NamedType : TypeNodeType
        {
            public NamedType(string stName)
            {
                m_name = stName;
                m_qualifiedName = stName;
            }
        }

        /// <summary>The member iX of the element's position m_Pos (a VisuStructPoint).</summary>
        static ITypeNode PositionX()
        {
            StructuredTypeNode position = new StructuredTypeNode(null, "m_Pos", false, new NamedType("VisuStructPoint"), null, null);
            return new BasicTypeNode(position, "iX", new NamedType("INT"), true, null, null);
        }

        static ITypeNodeExpressionGenerator Generator()
        {
            Platform.Start();
            return (ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance(ExpressionGenerator);
        }

        [Fact]
        public void PathRunsFromTheRootNodeBehindThePrefix()
        {
            ITypeNodeExpressionGenerator generator = Generator();
            generator.Prefix = "inst";
            generator.Node = PositionX();

            Assert.Equal("inst.m_Pos.iX", generator.Expression);
        }

        [Fact]
        public void PathStartsBelowTheNodeOfTheGivenType()
        {
            ITypeNodeExpressionGenerator generator = Generator();
            generator.Prefix = "inst.";
            generator.GenerateUpToTypeName = "visustructpoint";
            generator.Node = PositionX();

            Assert.Equal("inst.iX", generator.Expression);
        }
    }
}
