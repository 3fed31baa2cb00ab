using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>
	/// Wizard page of a new data source: its name and the source of its provider, chosen from the
	/// possible sources (the applications of the project's devices) of the standard PLC provider.
	/// A batch creation gives the provider's guid and its arguments instead.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/Data_Source.htm")]
	public class DataSourceConfigWizardPage : UserControl, PELTELOR.ElreVia.Core.Views.IValidateableControl
	{
		internal static readonly Guid StandardPLCDataSourceProviderGuid = new Guid("{88BE0D5C-19D6-4463-9D1B-7DE80693D247}");

		private readonly int _nProjectHandle;
		private readonly Guid _gdParentObject;
		private readonly Label _nameLabel = new Label();
		private readonly TextBox _nameTextBox = new TextBox();
		private readonly Label _sourceLabel = new Label();
		private readonly TreeView _sourceTree = new TreeView();
		private IDataSourceProvider _provider;

		public DataSourceConfigWizardPage(int nProjectHandle, Guid gdParentObject)
		{
			_nProjectHandle = nProjectHandle;
			_gdParentObject = gdParentObject;

			_nameLabel.Text = Strings.DataSourceObject_Name;
			_nameLabel.SetBounds(8, 8, 300, 16);
			_nameTextBox.SetBounds(8, 26, 300, 20);
			_sourceLabel.Text = Strings.DataSourceObject_Description;
			_sourceLabel.SetBounds(8, 54, 300, 46);
			_sourceTree.SetBounds(8, 102, 300, 170);
			_sourceTree.AfterSelect += SourceTree_AfterSelect;
			Controls.AddRange(new Control[] { _nameLabel, _nameTextBox, _sourceLabel, _sourceTree });
			Size = new System.Drawing.Size(320, 280);

			FillSources();
		}

		internal Control NameControl
		{
			get { return _nameTextBox; }
		}

		/// <summary>The provider of the new data source, null while no source is chosen.</summary>
		public IDataSourceProvider Provider
		{
			get { return _provider; }
		}

		/// <summary>Without a chosen source the user is told so and no data source is added.</summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			if (_provider != null)
				return true;
			stMessage = Strings.NoProviderSelected;
			failedControl = _sourceTree;
			return false;
		}

		private void FillSources()
		{
			IDataSourceProvider2 provider = ComponentManager.Singleton.CreateInstance(StandardPLCDataSourceProviderGuid) as IDataSourceProvider2;
			if (provider == null)
				return;
			foreach (IDataSourceProviderSourceNode node in provider.GetPossibleProviderSources(_nProjectHandle, _gdParentObject))
				_sourceTree.Nodes.Add(CreateTreeNode(node));
			_sourceTree.ExpandAll();
		}

		private static TreeNode CreateTreeNode(IDataSourceProviderSourceNode node)
		{
			TreeNode treeNode = new TreeNode(node.Name) { Tag = node };
			foreach (IDataSourceProviderSourceNode child in node.Children)
				treeNode.Nodes.Add(CreateTreeNode(child));
			return treeNode;
		}

		/// <summary>A selectable source gets a new provider of its own; another clears the provider.</summary>
		private void SourceTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			IDataSourceProviderSourceNode node = e.Node == null ? null : e.Node.Tag as IDataSourceProviderSourceNode;
			if (node == null || !node.Selectable)
			{
				_provider = null;
				return;
			}
			IDataSourceProvider2 provider = (IDataSourceProvider2)ComponentManager.Singleton.CreateInstance(StandardPLCDataSourceProviderGuid);
			provider.ProviderSource = node;
			_provider = provider;
		}

		/// <summary>The provider of the guid, initialized with the arguments where it takes them.</summary>
		internal void ConfigureByBatchArguments(Guid gdProvider, string[] stProviderSpecificData)
		{
			IDataSourceProvider provider = (IDataSourceProvider)ComponentManager.Singleton.CreateInstance(gdProvider);
			IParameterizableDataSourceProvider parameterizable = provider as IParameterizableDataSourceProvider;
			if (parameterizable != null)
				parameterizable.Initialize(stProviderSpecificData);
			_provider = provider;
		}
	}
}
