/*
 * Tests the project information object that every new project holds. The constructor starts the
 * platform and creates a unique temporary folder. Dispose closes every open project and deletes
 * that folder with its contents, so each test works in its own folder. LibraryWithAccessors checks
 * out the information object, sets Title, turns the accessor functions on and commits, then
 * returns the GUID of the single GetTitle object. The tests check that such a function can be
 * neither removed nor renamed, survives save and reopen, disappears when the accessors are turned
 * off, and has quotes and dollar signs escaped in its ST text.
 */
using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectInfoObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 048: every new project (a library too) holds its project information object; with the
    /// accessors on, the generated functions (GetTitle, ...) can be neither removed nor renamed.
    /// </summary>
    public class Part048_ProjectInfoObject : IDisposable
    {
        /// <summary>
        /// Each project's information object is read and modified under this GUID.
        /// </summary>
        static readonly Guid ProjectInfoGuid = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p048_" + Guid.NewGuid().ToString("N"));

        public Part048_ProjectInfoObject()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // Every project open in the engine is closed, not only the ones this test created,
            // before the folder is deleted.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>A new library with the title set and the accessors on; the GUID of its GetTitle.</summary>
        static Guid LibraryWithAccessors(IProject project)
        {
            // The object is checked out for change, and the edits below take effect only when
            // SetObject commits it.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, ProjectInfoGuid);
            IProjectInfoObject info = (IProjectInfoObject)mo.Object;
            info.PutValue("Title", "Lib");
            info.GeneratePropertyAccessorFunctions = true;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // Single fails if the commit produced no GetTitle or more than one.
            return SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "GetTitle").Single();
        }

        [Fact]
        public void LibraryCarriesItsProjectInformationAndGetTitleCannotBeRemoved()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Lib.library", ProjectAttributes.Primary);
            Guid getTitle = LibraryWithAccessors(project);

            // Any exception type is accepted, and only its message is checked.
            Exception refused = Assert.ThrowsAny<Exception>(() => SystemInstances.ObjectMgr.RemoveObject(project.Handle, getTitle));
            Assert.Contains("cannot be removed", refused.Message);
            // The path is taken before Close, so the project can be reopened from it.
            string stPath = project.Path;
            project.Save();
            project.Close();

            IProject reopened = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            IProjectInfoObject info = (IProjectInfoObject)SystemInstances.ObjectMgr.GetObjectToRead(reopened.Handle, ProjectInfoGuid).Object;
            Assert.Equal("Lib", info.GetValue("Title"));
            Assert.True(info.GeneratePropertyAccessorFunctions);
            // After reopening, GetTitle keeps its GUID, so it was stored with the project rather
            // than generated anew.
            Assert.Equal(new[] { getTitle }, SystemInstances.ObjectMgr.GetAllObjects(reopened.Handle, "GetTitle"));
        }

        [Fact]
        public void GeneratedFunctionCannotBeRenamedAndGoesWhenTheAccessorsAreTurnedOff()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Renamed", ProjectAttributes.Primary);
            Guid getTitle = LibraryWithAccessors(project);

            Exception refused = Assert.ThrowsAny<Exception>(() => SystemInstances.ObjectMgr.RenameObject(project.Handle, getTitle, "Title2"));
            Assert.Contains("cannot be renamed", refused.Message);

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, ProjectInfoGuid);
            ((IProjectInfoObject)mo.Object).GeneratePropertyAccessorFunctions = false;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // Turning the accessors off and committing removes the generated function from the
            // project.
            Assert.False(SystemInstances.ObjectMgr.ExistsObject(project.Handle, getTitle));
        }

        [Fact]
        public void DollarAndQuoteInTheProjectInformationAreEscapedInTheGeneratedFunctions()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Escaped", ProjectAttributes.Primary);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, ProjectInfoGuid);
            IProjectInfoObject info = (IProjectInfoObject)mo.Object;
            // The ST escaping is expected to double $ ("5$ off" becomes "5$$ off") and to write a
            // double quote as $" in the key "Say \"n\"".
            info.PutValue("Title", "5$ off");
            info.PutValue("Say \"n\"", 7);
            info.GeneratePropertyAccessorFunctions = true;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // body returns the ST source text of the single object with the given name.
            Func<string, string> body = stName => ((PELTELOR.ElreVia.STObject.ISTImplementationObject)((PELTELOR.ElreVia.POUObject.IPOUObject)SystemInstances.ObjectMgr.GetObjectToRead(
                project.Handle, SystemInstances.ObjectMgr.GetAllObjects(project.Handle, stName).Single()).Object).Implementation).TextDocument.Text;
            Assert.Contains("GetTitle := \"5$$ off\";", body("GetTitle"));
            // A numeric property leads to a GetNumberProperty function that compares stKey with
            // each escaped key.
            Assert.Contains("IF stKey = \"Say $\"n$\"\" THEN", body("GetNumberProperty"));
        }
    }
}
