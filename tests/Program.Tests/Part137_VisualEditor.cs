using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using Xunit;

namespace Program.Tests
{
    public class Part137_VisualEditor
    {
        [Fact]
        public void Probe()
        {
            Platform.Start();
            IVisualElemCreatorFactory f = (IVisualElemCreatorFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C089B9CC-F170-4570-8EC0-F6ACF1116D4C}"));
            IVisualElem e = f.CreateInstance("VisuFbElemSimple").CreateVisualElement("r");
            Assert.NotNull(e);
        }
    }
}
