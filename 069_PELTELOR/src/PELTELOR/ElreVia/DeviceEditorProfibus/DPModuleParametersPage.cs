using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// The user parameters of a DP module: its ExtPrmData bytes, read from the module's parameter and
	/// written back to it when a value is changed.
	/// </summary>
	internal class DPModuleParametersPage : UserControl, IDPEditorPage
	{
		protected UserParameterControl _userParameter;
		protected IUsrPrmFactory _factory;

		public DPModuleParametersPage(IConnectorEditor editor, IUsrPrmFactory factory)
		{
			_factory = factory;
			_userParameter = new UserParameterControl();
			_userParameter.Dock = DockStyle.Fill;
			_userParameter.Factory = factory;
			_userParameter.UsrPrmContainer = new FactoryUsrPrmContainer(factory);
			Controls.Add(_userParameter);
		}

		public virtual string PageName
		{
			get { return Strings.DPModuleParametersPage_Name; }
		}

		public virtual string PageIdentifier
		{
			get { return "DPModuleParametersPage"; }
		}

		public System.Drawing.Icon Icon
		{
			get { return null; }
		}

		public Control Control
		{
			get { return this; }
		}

		public void Reload()
		{
			_userParameter.Reload();
		}

		public void Save(bool bCommit)
		{
			_userParameter.EndEdit(!bCommit);
		}

		public void UpdateParameter(IParameter parameter, IDataElement dataelement, string[] path)
		{
			if (parameter != null && parameter.Id == ModuleParams.ExtPrmData.Id)
				_userParameter.RefreshDisplay(_userParameter.UsrPrmContainer);
		}

		/// <summary>
		/// The data image of the factory's container: read from the parameter as it is, written to
		/// it taken for change.
		/// </summary>
		private class FactoryUsrPrmContainer : IUsrPrmContainer
		{
			private IUsrPrmFactory _factory;

			internal FactoryUsrPrmContainer(IUsrPrmFactory factory)
			{
				_factory = factory;
			}

			public byte[] DataImage
			{
				get { return _factory.CreateContainer(false).DataImage; }
				set { _factory.CreateContainer(true).DataImage = value; }
			}

			public void SetToDefault()
			{
				_factory.CreateContainer(true).SetToDefault();
			}
		}
	}

	/// <summary>
	/// The F parameters (PROFIsafe) of a DP slave or module, shown like the user parameters.
	/// </summary>
	internal class DPFParameterPage : DPModuleParametersPage
	{
		public DPFParameterPage(IConnectorEditor editor, IUsrPrmFactory factory)
			: base(editor, factory)
		{
		}

		public override string PageName
		{
			get { return Strings.DPFParameterPage_Name; }
		}

		public override string PageIdentifier
		{
			get { return "DPFParameterPage"; }
		}
	}
}
