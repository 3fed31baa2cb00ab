// Part of the stand-in for the platform: the application composer's generate run ("Generate", batch
// "composer generate"): runs the generators of the composer's extensions for the primary project; from the
// menu it first shows the generators' settings, each in its editor.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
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

        /// <summary>The composer's settings dialog: a page for each generator with settings, in its editor; Generate keeps
        /// what the editors saved, Cancel generates nothing.</summary>
        public string[] CreateBatchArguments()
        {
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            var editors = new System.Collections.Generic.Dictionary<IGeneratorFactory2, IGeneratorSettingsEditor>();
            using (Form form = new Form { Text = "Generator Settings", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(440, 390) })
            {
                TabControl tabs = new TabControl { Location = new Point(8, 8), Size = new Size(424, 340) };
                Button ok = new Button { Text = "Generate", Location = new Point(276, 356), Size = new Size(75, 25) };
                Button cancel = new Button { Text = "Cancel", Location = new Point(357, 356), Size = new Size(75, 25) };
                ok.Click += (s, e) => form.DialogResult = DialogResult.OK;
                cancel.Click += (s, e) => form.DialogResult = DialogResult.Cancel;
                foreach (IGeneratorFactory2 factory in ComposerHelper.Extensions.SelectMany(e => e.GeneratorFactories).OfType<IGeneratorFactory2>())
                {
                    IGeneratorSettingsEditor editor = factory.CreateSettingsEditor();
                    editor.OnValidityChanged += (s, e) => ok.Enabled = e.Data;
                    editor.Initialize(GetGeneratorSettings(nProjectHandle, factory));
                    TabPage page = new TabPage(factory.Name);
                    editor.Control.Dock = DockStyle.Fill;
                    page.Controls.Add(editor.Control);
                    tabs.TabPages.Add(page);
                    editors[factory] = editor;
                }
                if (editors.Count == 0)
                    return new string[0];
                form.Controls.AddRange(new Control[] { tabs, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK)
                    return null;
                foreach (var pair in editors)
                    SetGeneratorSettings(nProjectHandle, pair.Key, pair.Value.Save());
            }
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
                    if (generator is IGenerator2 && factory is IGeneratorFactory2)
                        ((IGenerator2)generator).Generate(nProjectHandle, GetGeneratorSettings(nProjectHandle, (IGeneratorFactory2)factory));
                    else
                        generator.Generate(nProjectHandle);
                    generators.Add(generator);
                }
            }
            LastGenerators = generators.ToArray();
        }

        private static readonly System.Collections.Generic.Dictionary<string, IGeneratorSettings> s_settings = new System.Collections.Generic.Dictionary<string, IGeneratorSettings>();

        private static string SettingsKey(int nProjectHandle, IGeneratorFactory2 factory)
        {
            return nProjectHandle + "|" + factory.GetType().FullName;
        }

        /// <summary>The settings kept for the factory's generators in the project; new ones with their defaults at first.</summary>
        public static IGeneratorSettings GetGeneratorSettings(int nProjectHandle, IGeneratorFactory2 factory)
        {
            IGeneratorSettings settings;
            if (!s_settings.TryGetValue(SettingsKey(nProjectHandle, factory), out settings))
            {
                settings = factory.CreateSettings();
                s_settings[SettingsKey(nProjectHandle, factory)] = settings;
            }
            return settings;
        }

        /// <summary>Keeps the settings (as the factory's settings editor saved them) for the factory's generators in the project.</summary>
        public static void SetGeneratorSettings(int nProjectHandle, IGeneratorFactory2 factory, IGeneratorSettings settings)
        {
            s_settings[SettingsKey(nProjectHandle, factory)] = settings;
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
