// Part of the stand-in for the platform: the application composer's generate run ("Generate", batch
// "composer generate"): runs the generators of the composer's extensions for the primary project.
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Composer
{
    [TypeGuid("{7E3C1F4A-9B52-4D8E-A0C6-3F1B2D5E8A71}")]
    public class GenerateCommand : IStandardCommand
    {
        private static readonly Guid GUID_COMPOSERCATEGORY = new Guid("{7E3C1F4A-9B52-4D8E-A0C6-3F1B2D5E8A70}");

        public Guid Category { get { return GUID_COMPOSERCATEGORY; } }
        public string Name { get { return "Generate"; } }
        public string Description { get { return "Runs the generators of the module instances."; } }
        public string ToolTipText { get { return Name; } }
        public Icon SmallIcon { get { return null; } }
        public Icon LargeIcon { get { return null; } }

        public bool Enabled
        {
            get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
        }

        public string[] BatchCommand { get { return new[] { "composer", "generate" }; } }

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        /// <summary>The generators that ran last, in the order of the extensions and their factories.</summary>
        public static IGenerator[] LastGenerators { get; private set; }

        public void ExecuteBatch(string[] arguments)
        {
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            System.Collections.Generic.List<IGenerator> generators = new System.Collections.Generic.List<IGenerator>();
            foreach (IComposerExtension2 extension in ComposerHelper.Extensions)
            {
                foreach (IGeneratorFactory factory in extension.GeneratorFactories)
                {
                    IGenerator generator = factory.CreateGenerator();
                    generator.Generate(nProjectHandle);
                    generators.Add(generator);
                }
            }
            LastGenerators = generators.ToArray();
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }
    }
}
