/*
 * Tests for the logging service with a category that is valid only for a project and keeps its
 * entries in the project's auxiliary files. Entries are added through ILogging, and the project is
 * saved, closed and reopened before they are read back. The tests check the text, severity and
 * object position of entries, clearing by time, and the event raised when a category is added. The
 * constructor starts the platform, registers the test assembly's types when the category's type
 * guid is still unknown, and makes a fresh temp folder; Dispose closes every open project and
 * deletes that folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Logging;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 065, the system service ILogging: entries of a project-only category are kept in the
    /// project's auxiliary files (ProjectAuxiliaryFileBackend) and its category with the project.
    /// </summary>
    public class Part065_Logging : IDisposable
    {
        /// <summary>A category kept with the project, as the parts that log define theirs.</summary>
        [TypeGuid("{5B0E2C7D-91A4-4F3B-8E26-C4D7A1F09B38}")]
        [StorageVersion("3.3.0.0")]
        public class Part065TestCategory : GenericObject2, ILogCategory
        {
            /// <summary>
            /// The name is a serialized field with its own storage version, so it is stored with
            /// the project, and Name returns it again once the category has been restored.
            /// </summary>
            [DefaultSerialization("Name")]
            [StorageVersion("3.3.0.0")]
            public string CategoryName = "Part065";

            /// <summary>
            /// Created on first use by Backend and kept for this category instance only.
            /// </summary>
            private ProjectAuxiliaryFileBackend _backend;

            public string Name { get { return CategoryName; } }
            /// <summary>
            /// Immediate storage together with project-only validity is what the tests depend on:
            /// entries end up with the project, and adding one while no project is open throws.
            /// </summary>
            public LogStorageType StorageType { get { return LogStorageType.Immediately; } }
            public LogCategoryValidity Validity { get { return LogCategoryValidity.ProjectOnly; } }
            public ILogSubCategory SubCategory { get { return null; } }
            public ILogBackend Backend
            {
                // The ??= pattern builds the backend on the first read only and points it back at
                // this category; later reads reuse the same object.
                get { return _backend ?? (_backend = new ProjectAuxiliaryFileBackend { Category = this }); }
            }
        }

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own random
        /// folder and projects from different tests never share files.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part065_" + Guid.NewGuid().ToString("N"));

        public Part065_Logging()
        {
            Platform.Start();
            // The test assembly is no plug-in of the profile: its category type is made known to the
            // component manager, so that the archive reader can create it again from the project.
            if (ComponentManager.Singleton.GetPlugInType(new Guid("{5B0E2C7D-91A4-4F3B-8E26-C4D7A1F09B38}")) == null)
            {
                // AddTypes is non-public, so it is called by reflection with the test assembly;
                // after that, the type guid of Part065TestCategory resolves to a plug-in type when
                // the project is read back.
                PlugInCache cache = ComponentManager.Singleton.PlugInCache;
                typeof(PlugInCache).GetMethod("AddTypes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cache, new object[] { typeof(Part065TestCategory).Assembly, null });
            }
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // Closes every project the engine holds, including the one reopened by
            // SaveCloseAndReopen, which the tests do not keep a reference to.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        private static ILogging Logging
        {
            get { return (ILogging)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILogging).FullName); }
        }

        private static ILogEntry[] Entries(ILogCategory category)
        {
            ILogEntry[] entries;
            ILogCategory according;
            // Reads at most 100 entries starting at index 0; the category returned in the second
            // out parameter is ignored.
            Logging.GetEntries(category, 0, 100, out entries, out according);
            return entries;
        }

        private IProject SaveCloseAndReopen(IProject project)
        {
            // The path is read before Close so the same project file can be opened again
            // afterwards.
            string stPath = project.Path;
            project.Save();
            project.Close();
            return SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
        }

        [Fact]
        public void EntriesWithAPositionSurviveAReopen()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Logged", ProjectAttributes.Primary);
            Guid gdObject = Guid.NewGuid();
            // The entries are written through separate new category instances and later read
            // through yet another one, so the lookup cannot depend on the object itself.
            Logging.AddEntry(new Part065TestCategory(), LogSeverity.Warning, "global entry");
            // Position 1234 is passed as a long, offset 5 and length 7 as plain numbers; after the
            // reload they come back as long and short values.
            Logging.AddObjectEntry(new Part065TestCategory(), LogSeverity.Error, "at a position", gdObject, 1234L, 5, 7);

            SaveCloseAndReopen(project);

            Part065TestCategory category = new Part065TestCategory();
            // After the reopen, the category is listed again only because the archive reader could
            // recreate it from its registered type guid.
            Assert.Contains(Logging.Categories, c => c is Part065TestCategory);
            Assert.Equal(2, Logging.GetNumOfEntries(category));
            ILogEntry[] entries = Entries(category);
            Assert.Equal("global entry", entries[0].Text);
            Assert.Equal(LogSeverity.Warning, entries[0].Severity);
            // Only the second entry carries a position; IsAssignableFrom checks this and returns
            // the entry cast to that interface.
            IObjectPositionInformation position = Assert.IsAssignableFrom<IObjectPositionInformation>(entries[1]);
            Assert.Equal("at a position", entries[1].Text);
            Assert.Equal(LogSeverity.Error, entries[1].Severity);
            Assert.Equal(gdObject, position.ObjectGuid);
            Assert.Equal(1234L, position.Position);
            Assert.Equal((short)5, position.PositionOffset);
            Assert.Equal((short)7, position.Length);
        }

        [Fact]
        public void ClearingBeforeADateKeepsTheNewerEntries()
        {
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Cleared", ProjectAttributes.Primary);
            Part065TestCategory category = new Part065TestCategory();
            Logging.AddEntry(category, LogSeverity.Information, "older");
            // A 50 ms pause on each side of the limit keeps both entries' timestamps clearly away
            // from it, even with a coarse clock.
            System.Threading.Thread.Sleep(50);
            DateTime limit = DateTime.Now;
            System.Threading.Thread.Sleep(50);
            Logging.AddEntry(category, LogSeverity.Information, "newer");

            Logging.ClearBefore(category, limit);

            Assert.Equal(new[] { "newer" }, Entries(category).Select(e => e.Text).ToArray());
            // After the reopen the result is still only "newer", so the clearing was saved with
            // the project and not only done in memory.
            SaveCloseAndReopen(project);
            Assert.Equal(new[] { "newer" }, Entries(new Part065TestCategory()).Select(e => e.Text).ToArray());
        }

        [Fact]
        public void TheFirstEntryOfACategoryAnnouncesTheCategory()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Announced", ProjectAttributes.Primary);
            System.Collections.Generic.List<string> added = new System.Collections.Generic.List<string>();
            LogCategoryEventHandler handler = c => added.Add(c.Name);
            Logging.CategoryAdded += handler;
            try
            {
                Logging.AddEntry(new Part065TestCategory(), LogSeverity.Information, "first");
                // The second entry of the same category announces nothing, so the list holds the
                // name exactly once.
                Logging.AddEntry(new Part065TestCategory(), LogSeverity.Information, "second");
            }
            finally
            {
                // The handler is removed in finally because the service is shared, and a leftover
                // handler would keep adding to this list during later tests.
                Logging.CategoryAdded -= handler;
            }
            Assert.Equal(new[] { "Part065" }, added.ToArray());
        }

        [Fact]
        public void AProjectOnlyCategoryNeedsAnOpenProject()
        {
            // No project is created in this test, so the project-only category has nowhere to
            // write; the message has to name the category.
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => Logging.AddEntry(new Part065TestCategory(), LogSeverity.Information, "no project"));
            Assert.Contains("Part065", e.Message);
        }
    }
}
