using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// A page that shows the listed host parameters of the connector, one row each with the
	/// parameter's name: a check box for a BOOL, else a text box. Parameters the connector lacks
	/// get no row; read-only ones are shown disabled. A changed text is written when it is a
	/// literal of the parameter's type (REAL/LREAL or integer), else the error provider tells why.
	/// </summary>
	internal abstract class SMParameterPage : UserControl, ISMEditorPage
	{
		protected ISMDeviceContext m_smc;
		private readonly uint[] m_uiParams;
		private readonly Dictionary<uint, Control> m_controls = new Dictionary<uint, Control>();
		private readonly ErrorProvider m_ep = new ErrorProvider();
		private readonly Panel m_panel = new Panel();
		private bool _bUpdatingData;

		protected SMParameterPage(ISMDeviceContext smc, uint[] uiParams)
		{
			m_smc = smc;
			m_uiParams = uiParams;
			m_ep.ContainerControl = this;
			m_panel.Dock = DockStyle.Fill;
			m_panel.AutoScroll = true;
			Controls.Add(m_panel);
		}

		/// <summary>The panel that holds the parameter rows; a page may dock more beside it.</summary>
		protected Panel ParameterPanel
		{
			get { return m_panel; }
		}

		public bool AllNeededParamsPresent()
		{
			IConnector con = m_smc.GetConnector(false);
			if (con == null)
				return false;
			foreach (uint uiParam in m_uiParams)
			{
				if (con.HostParameterSet.GetParameter(uiParam) == null)
					return false;
			}
			return true;
		}

		private static bool IsBool(IParameter par)
		{
			return par.GetTypeString().EndsWith("BOOL", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Makes the rows for the parameters present (once), then shows their values.</summary>
		public virtual void ReadParams()
		{
			IConnector con = m_smc.GetConnector(false);
			if (_bUpdatingData || con == null)
				return;
			_bUpdatingData = true;
			foreach (uint uiParam in m_uiParams)
			{
				IParameter par = con.HostParameterSet.GetParameter(uiParam);
				if (par == null)
					continue;
				Control c;
				if (!m_controls.TryGetValue(uiParam, out c))
					c = AddRow(uiParam, par);
				if (c is CheckBox)
					((CheckBox)c).Checked = ParamAccessor.ToBool(par.Value);
				else
					c.Text = par.Value;
				c.Enabled = par.GetAccessRight(false) == AccessRight.ReadWrite;
			}
			_bUpdatingData = false;
		}

		private Control AddRow(uint uiParam, IParameter par)
		{
			int iRow = m_controls.Count;
			Control c;
			if (IsBool(par))
			{
				c = new CheckBox() { Text = par.VisibleName, AutoSize = true, Location = new Point(8, 8 + iRow * 28) };
				((CheckBox)c).CheckedChanged += _ehDataChanged;
			}
			else
			{
				m_panel.Controls.Add(new Label() { Text = par.VisibleName, AutoSize = true, Location = new Point(8, 8 + iRow * 28 + 3) });
				c = new TextBox() { Location = new Point(240, 8 + iRow * 28), Size = new Size(120, 20) };
				c.TextChanged += _ehDataChanged;
			}
			c.Name = "par" + uiParam;
			c.Tag = uiParam;
			m_panel.Controls.Add(c);
			m_controls.Add(uiParam, c);
			return c;
		}

		private void _ehDataChanged(object sender, EventArgs e)
		{
			if (_bUpdatingData)
				return;
			_bUpdatingData = true;
			Control c = (Control)sender;
			IConnector con = m_smc.GetConnector(true);
			IParameter par = con != null ? con.HostParameterSet.GetParameter((uint)c.Tag) : null;
			if (par != null)
			{
				if (c is CheckBox)
					par.Value = ((CheckBox)c).Checked ? "TRUE" : "FALSE";
				else if (IsLiteralOfType(par, c))
					par.Value = c.Text;
			}
			_bUpdatingData = false;
		}

		private bool IsLiteralOfType(IParameter par, Control c)
		{
			bool bOk = true;
			if (par.GetTypeString().EndsWith("REAL", StringComparison.OrdinalIgnoreCase))
			{
				General.CheckREALSetEP(m_ep, c, c.Text, true, true, true, out bOk);
				return bOk;
			}
			try
			{
				ParamAccessor.ToLong(c.Text);
				m_ep.SetError(c, null);
			}
			catch
			{
				m_ep.SetError(c, Strings.NoCorrectINT);
				bOk = false;
			}
			return bOk;
		}

		public virtual void BeforeLogin()
		{
		}

		public virtual void AfterLogin()
		{
		}

		public virtual void BeforeLogout()
		{
		}

		public Control Control
		{
			get { return this; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public abstract string PageName { get; }

		public abstract string PageIdentifier { get; }
	}
}
