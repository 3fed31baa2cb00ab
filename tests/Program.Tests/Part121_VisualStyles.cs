using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualStyles;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 121, the visualization styles: the repository (a system instance) installs a style file into
    /// a location, lists it by name and version and uninstalls it; its dialog opens by the batch words
    /// "installation visualizationstylesrepository".
    /// </summary>
    public class Part121_VisualStyles : IDisposable
    {
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part121_" + Guid.NewGuid().ToString("N"));

        public Part121_VisualStyles()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            Directory.Delete(_stFolder, true);
        }

        private static IVisualizationStylesRepository Repository
        {
            get { return (IVisualizationStylesRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationStylesRepository).FullName); }
        }

        [Fact]
        public void RepositoryCommandIsRegisteredUnderItsBatchWords()
        {
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "installation", "visualizationstylesrepository" });

            Assert.NotNull(command);
            Assert.Equal(new[] { "installation", "visualizationstylesrepository" }, command.BatchCommand);
        }

        [Fact]
        public void InstalledStyleIsListedByNameAndVersionAndUninstallRemovesIt()
        {
            IRepositorySource location = Repository.Sources.AddRepositorySource("Part121_" + Guid.NewGuid().ToString("N"), _stFolder, false);
            try
            {
                IVisualizationStyle style = Repository.InstallVisualizationStyle(location,
                    Path.Combine(Platform.BinFolder, "Data", "VisualStyles", "TestStyle.visualstyle.xml"));

                IVisualizationStyleIdentification listed = Repository.GetAllStyles(location).Single();
                Assert.Equal("TestStyle", listed.Name);
                Assert.Equal(new Version(1, 2, 0, 0), listed.Version);
                Assert.True(File.Exists(location.GetFilePath(listed)));

                Repository.UninstallVisualizationStyle(location, style);

                Assert.Empty(Repository.GetAllStyles(location));
            }
            finally
            {
                Repository.Sources.RemoveRepositorySource(location, false);
            }
        }
    }
}
