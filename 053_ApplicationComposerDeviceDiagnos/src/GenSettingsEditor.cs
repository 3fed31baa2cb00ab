/*
 * Edits a GenSettings object through an IGenSettingsModel. Model change events push values into
 * the combo boxes and text boxes, and control events push user edits back through the model's View
 * methods. Initialize must run first, because every handler uses m_Model: it builds a new
 * GenSettingsModel, subscribes to it, fills the lists and then loads the settings. Save returns
 * the model's GeneratorSettings rather than reading the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;

namespace ApplicationComposerDeviceDiagnosis
{
	public partial class GenSettingsEditor : UserControl, IGeneratorSettingsEditor
	{
		/// <summary>
		/// Null until Initialize creates it, and every control handler dereferences it.
		/// </summary>
		IGenSettingsModel m_Model;

		public GenSettingsEditor()
		{
			InitializeComponent();
		}

		#region IGeneratorSettingsEditor Members

		public Control Control
		{
			get { return this; }
		}

		public void Initialize(IGeneratorSettings settings)
		{
			m_Model = new GenSettingsModel();

			// Handlers are attached before m_Model.Initialize, so any change events raised while
			// the settings load already reach the controls.
			m_Model.DDGVisuChanged += OnDDGVisuChanged;
			m_Model.PLCTempChanged += OnPLCTempChanged;
			m_Model.BusTempChanged += OnBusTempChanged;
			m_Model.StackTempChanged += OnStackTempChanged;
			m_Model.ParentDevTempChanged += OnParentDevTempChanged;
			m_Model.ChildDevTempChanged += OnChildDevTempChanged;
			m_Model.DetailsTempChanged += OnDetailsTempChanged;

			m_Model.VisuSizeChanged += OnVisuSizeChanged;
			m_Model.VisuSpacingChanged += OnVisuSpacingChanged;
				
			// The same PossibleTemps list fills all six template boxes. The lists are filled
			// before loading so that values set afterwards can match an item.
			m_cbDDGVisu.Items.AddRange(m_Model.PossibleDDGVisus.ToArray());
			m_cbPLCTemp.Items.AddRange(m_Model.PossibleTemps.ToArray());
			m_cbBusTemp.Items.AddRange(m_Model.PossibleTemps.ToArray());
			m_cbStackTemp.Items.AddRange(m_Model.PossibleTemps.ToArray());
			m_cbParentDevTemp.Items.AddRange(m_Model.PossibleTemps.ToArray());
			m_cbChildDevTemp.Items.AddRange(m_Model.PossibleTemps.ToArray());
			m_cbDetailsTemp.Items.AddRange(m_Model.PossibleTemps.ToArray());

			// Throws InvalidCastException if the host passes any IGeneratorSettings other than
			// GenSettings.
			m_Model.Initialize((GenSettings)settings);

			// The event is raised without a null check, so a subscriber must be attached before
			// Initialize. The editor reports itself valid once, and CheckIfValid agrees by always
			// returning true.
			OnValidityChanged(this, new EventArgsT<Boolean>(true));
		}

		public void OnDDGVisuChanged(Object sender, EventArgsT<string> e)
		{
			m_cbDDGVisu.Text = e.Data;
		}

		public void OnPLCTempChanged(Object sender, EventArgsT<string> e)
		{
			m_cbPLCTemp.Text = e.Data;
		}

		public void OnBusTempChanged(Object sender, EventArgsT<string> e)
		{
			m_cbBusTemp.Text = e.Data;
		}

		public void OnStackTempChanged(Object sender, EventArgsT<string> e)
		{
			m_cbStackTemp.Text = e.Data;
		}

		public void OnParentDevTempChanged(Object sender, EventArgsT<string> e)
		{
			m_cbParentDevTemp.Text = e.Data;
		}

		public void OnChildDevTempChanged(Object sender, EventArgsT<string> e)
		{
			m_cbChildDevTemp.Text = e.Data;
		}

		public void OnDetailsTempChanged(Object sender, EventArgsT<string> e)
		{
			m_cbDetailsTemp.Text = e.Data;
		}

		/// <summary>
		/// Width and height are written one after the other. Each changed text raises TextChanged,
		/// which sends that single value back to the model.
		/// </summary>
		public void OnVisuSizeChanged(Object sender, EventArgsT<Size> e)
		{
			m_tbWidth.Text = e.Data.Width.ToString();
			m_tbHeight.Text = e.Data.Height.ToString();
		}

		public void OnVisuSpacingChanged(Object sender, EventArgsT<Int32> e)
		{
			m_tbSpacing.Text = e.Data.ToString();
		}

		public bool CheckIfValid()
		{
			return true;
		}

		public IGeneratorSettings Save()
		{
			return m_Model.GeneratorSettings;
		}

		public event EventHandler<EventArgsT<Boolean>> OnValidityChanged;

		#endregion

		private void m_cbDDGVisu_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is used without a null check, so this expects a selection to exist
			// whenever the index changes.
			m_Model.ViewDDGVisu(m_cbDDGVisu.SelectedItem.ToString());
		}

		private void m_cbPLCTemp_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_Model.ViewPLCTemp(m_cbPLCTemp.SelectedItem.ToString());
		}

		private void m_cbBusTemp_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_Model.ViewBusTemp(m_cbBusTemp.SelectedItem.ToString());
		}

		private void m_cbStackTemp_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_Model.ViewStackTemp(m_cbStackTemp.SelectedItem.ToString());
		}

		private void m_cbParentDevTemp_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_Model.ViewParentDevTemp(m_cbParentDevTemp.SelectedItem.ToString());
		}

		private void m_cbChildDevTemp_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_Model.ViewChildDevTemp(m_cbChildDevTemp.SelectedItem.ToString());
		}

		private void m_tbWidth_TextChanged(object sender, EventArgs e)
		{
			// Only text that GH.TryToParseInt accepts reaches the model. Typing 800 digit by digit
			// raises TextChanged three times, with 8, 80 and 800.
			var i = GH.TryToParseInt(m_tbWidth.Text);
			if(i != null)
			{
				m_Model.ViewVisuWidth(i.Value);
			}
		}

		private void m_tbHeight_TextChanged(object sender, EventArgs e)
		{
			var i = GH.TryToParseInt(m_tbHeight.Text);
			if(i != null)
			{
				m_Model.ViewVisuHeight(i.Value);
			}
		}

		private void m_tbSpacing_TextChanged(object sender, EventArgs e)
		{
			var i = GH.TryToParseInt(m_tbSpacing.Text);
			if(i != null)
			{
				m_Model.ViewVisuSpacing(i.Value);
			}
		}

		private void m_cbDetailsTemp_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_Model.ViewDetailsTemp(m_cbDetailsTemp.SelectedItem.ToString());
		}
	}
}
