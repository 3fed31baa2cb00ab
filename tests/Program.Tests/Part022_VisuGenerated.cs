using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests
{
    public class Part022_VisuGenerated : IDisposable
    {
        static readonly Guid VisualElemCreatorFactory = new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}");
        readonly TaskProject _p = new TaskProject();
        readonly ITestOutputHelper _out;
        public Part022_VisuGenerated(ITestOutputHelper o) { _out = o; }
        public void Dispose() { _p.Dispose(); }

        static IVisualElem Create(string stType, string stName, params object[] members)
        {
            object creator = ((IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(VisualElemCreatorFactory)).CreateInstance(stType);
            for (int i = 0; i < members.Length; i += 2)
                creator.GetType().GetProperty((string)members[i]).SetValue(creator, members[i + 1]);
            return ((IVisualElemCreator)creator).CreateVisualElement(stName);
        }

        void Dump(ITypeNode n, string ind)
        {
            _out.WriteLine(ind + n.GetType().Name + " " + n.Name + " " + n.CompletePath + " " + ((n as IBasicTypeNode)?.Value));
            for (int i = 0; i < n.ChildCount && ind.Length < 12; i++) Dump(n.GetChild(i), ind + "  ");
        }

        [Fact]
        public void Explore()
        {
            IVisualElem rect = Create("VisuFbElemSimple", "GenElemInst_1", "Position", new Rectangle(10, 10, 100, 50), "ColorExpression", "GVL.dwColor");
            _out.WriteLine("tree: " + (rect.DescriptionTree == null ? "null" : rect.DescriptionTree.GetType().Name));
            foreach (ITypeNode n in rect.DescriptionTree.TypeNodes) Dump(n, "");
        }
    }
}
