using System;
using System.Linq;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualObject.VisualUserManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 073 VisualObject, its code generation: a visualization under an Application, as Add Object adds
    /// it, and the build of the application with the stand-in compiler, which takes the visualization's
    /// language model (its function block Name__vis) into the application; the code that the visualization
    /// manager generates for the user groups of its user management.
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
        public void ManagersCodeLogsUserGroupsOffAfterTheirTimeInTheirUnit()
        {
            _p.Add(VisualObjectFactory, _p.Application, "Visu1");
            Guid manager = _p.Child(_p.Application, "Visualization Manager");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, manager);
            IVisuUserManagement userMgmt = ((VisualManagerObject)mo.Object).CreateVisuUserManagement();
            VisuGroupList groups = (VisuGroupList)userMgmt.GetGroups();
            groups.AddGroupToObject(groups.Create("Operators", true, 5, TimeUnit.Hour, false, string.Empty), -1, userMgmt);
            groups.AddGroupToObject(groups.Create("Service", true, 2, TimeUnit.Day, false, string.Empty), -1, userMgmt);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stModel = _p.Read<ILanguageModelProvider>(manager).GetLanguageModel();

            Assert.Contains("UserGroups[0].tAutoLogout := T#5H;", stModel);
            Assert.Contains("UserGroups[1].tAutoLogout := T#2D;", stModel);
        }
    }
}
