using System;
using System.Linq;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 073 VisualObject, its code generation: a visualization under an Application, as Add Object adds
    /// it, and the build of the application with the stand-in compiler, which takes the visualization's
    /// language model (its function block Name__vis) into the application.
    /// </summary>
    public class Part073_CodeGeneration : IDisposable
    {
        static readonly Guid VisualObjectFactory = new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}");

        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        [Fact]
        public void BuildTakesTheVisualizationsFunctionBlockIntoTheApplication()
        {
            Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visu1");

            SystemInstances.LanguageModelMgr.Compile(_p.Application);

            XElement model = XElement.Parse(_p.Read<ILanguageModelProvider>(visu).GetLanguageModel());
            Assert.Equal(_p.Application, new Guid(model.Attribute("application-id").Value));
            XElement pou = model.Elements("pou").Single(e => e.Attribute("name").Value == "Visu1__vis");
            Assert.Contains("FUNCTION_BLOCK Visu1__vis", pou.Element("interface").Value);
            ISignature signature = SystemInstances.LanguageModelMgr.GetPrecompileContext(_p.Application).GetSignature(new Guid(pou.Attribute("id").Value));
            Assert.Equal("Visu1__vis", signature.OrgName);
        }
        [Fact]
        public void ProbeUserMgmt() // PROBE
        {
            Guid visu = _p.Add(VisualObjectFactory, _p.Application, "Visu1");
            Guid manager = _p.Child(_p.Application, "Visualization Manager");
            var mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, manager);
            object um = mo.Object.GetType().GetMethod("CreateVisuUserManagement").Invoke(mo.Object, null);
            object groups = um.GetType().GetMethod("GetGroups").Invoke(um, null);
            System.Type tu = System.Type.GetType("PELTELOR.ElreVia.VisualObject.TimeUnit, PELTELOR.ElreVia.Platform");
            object grp = groups.GetType().GetMethod("Create", new[] { typeof(string), typeof(bool), typeof(int), tu, typeof(bool), typeof(string) }).Invoke(groups, new object[] { "Op", true, 5, Enum.ToObject(tu, 1), false, "" }); groups.GetType().GetMethod("AddGroupToObject").Invoke(groups, new object[] { grp, -1, um });
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            string st;
            try { st = _p.Read<ILanguageModelProvider>(manager).GetLanguageModel(); } catch (Exception e) { st = e.ToString(); }
            System.IO.File.WriteAllText("/tmp/h073/a7/manager.xml", st);
        }
    }
}
