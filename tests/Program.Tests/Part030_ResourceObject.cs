/*
 * Tests saving and reloading the resource object, and its language model. The constructor starts
 * the platform, creates a temporary folder and replaces the engine's message service with a
 * MessageRecorder. Dispose closes every open project, restores the original service and deletes
 * the folder. Each test adds the object to a new project through the object manager and reads it
 * back by the returned Guid.
 */
using System;
using System.IO;
using System.Xml.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ResourceObject;
using Xunit;

namespace Program.Tests
{
    // Part 030 ResourceObject: the obsolete resource object, which has no factory; it comes with old
    // projects, loads, tells the user that it is obsolete and compiles to an error.
    public class Part030_ResourceObject : IDisposable
    {
        static readonly Guid ResourceObjectType = new Guid("{1C347513-F7D1-407b-9DF7-28F32B0E6DE7}");

        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p030_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Receives the engine's messages while a test runs, in place of the original service.
        /// </summary>
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly IMessageService _original;

        public Part030_ResourceObject()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            // Saved before the replacement so that Dispose can put it back.
            _original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        public void Dispose()
        {
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
            Directory.Delete(_stFolder, true);
        }

        [Fact]
        public void ProjectWithAResourceObjectReopensAndItsLanguageModelHasTheObsoleteError()
        {
            // An old project: the resource object at the top level with its stored settings (which the
            // object doesn't copy when it is duplicated, so they are set on the object in the project).
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Old");
            // The returned Guid is the one used for every later lookup, including after the
            // reload.
            Guid guid = SystemInstances.ObjectMgr.AddObject(project.Handle, Guid.Empty, Guid.NewGuid(),
                (IObject)ComponentManager.Singleton.CreateInstance(ResourceObject.TypeGuid), "Resource", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(project.Handle, guid);
            ((ResourceObject)mo.Object).SetNetworkPath("Gateway-1", "0000.0001");
            ((ResourceObject)mo.Object).TargetId = 4096;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            string stPath = project.Path;
            project.Save();
            project.Close();

            // Reopens the saved file as the primary project. The same Guid still finds the object.
            project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            IResourceObject loaded = (IResourceObject)SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, guid).Object;
            Assert.Equal("0000.0001", ((ResourceObject)loaded).DeviceAddress);
            Assert.Equal(4096, ((ResourceObject)loaded).TargetId);
            XElement model = XDocument.Parse(loaded.GetLanguageModel()).Root.Element("global-interface");
            Assert.Equal("Resource", (string)model.Attribute("name"));
            Assert.Contains("{error 'Ihr Projekt enthält das Resource Objekt <Resource>.", (string)model.Element("interface"));
        }

        [Fact]
        public void InALibraryTheResourceObjectGivesAnEmptyLanguageModel()
        {
            IProject library = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Lib", ProjectAttributes.Library);
            Guid guid = SystemInstances.ObjectMgr.AddObject(library.Handle, Guid.Empty, Guid.NewGuid(),
                (IObject)ComponentManager.Singleton.CreateInstance(ResourceObject.TypeGuid), "Resource", -1);
            // In a library project the language model is the empty string, not XML.
            Assert.Equal(string.Empty, ((IResourceObject)SystemInstances.ObjectMgr.GetObjectToRead(library.Handle, guid).Object).GetLanguageModel());
        }
    }
}
