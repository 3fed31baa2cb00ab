using System;
using System.IO;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.ComposerSequenceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 009, the "Sequence" sub-editor of the application composer's module instances: its
    /// extension reads the "mse.Sequence" sections of the module declarations in Data/Part009Modules.
    /// </summary>
    public class Part009_ComposerSequenceEditor
    {
        private static readonly Guid ReadModuleDecls = new Guid("{32B0EB92-CE70-43b8-83D8-1AEACD8181E2}");

        [Fact]
        public void StepExtensionReadsTheSequenceSectionsOfTheModules()
        {
            Platform.Start();
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(ReadModuleDecls, Path.Combine(Platform.BinFolder, "Data", "Part009Modules"));

            IModuleStepDecl root = (IModuleStepDecl)ComposerHelper.Repository.Find("SeqRoot").GetExtensionDecl(ModuleStepExtension.SPrefix);
            IModuleStepDecl step = (IModuleStepDecl)ComposerHelper.Repository.Find("SeqStep").GetExtensionDecl(ModuleStepExtension.SPrefix);

            Assert.True(root.IsRoot);
            Assert.False(root.IsStep);
            Assert.Equal(new[] { "Speed" }, root.VisibleParams);
            Assert.True(step.IsStep);
            Assert.Equal(new[] { "nCount", "xDone" }, step.OnlineWatchVariables);
        }
    }
}
