/*
 * Works on a clone of the settings. Initialize must run first, since it creates the working copy,
 * and it then raises one Changed event per value so the view can show it. The View methods write
 * the user's choices into that copy, which GeneratorSettings exposes. The list of visualization
 * names is built once and shared by both choice lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Utilities;

namespace ApplicationComposerDeviceDiagnosis
{
	/// <summary>
	/// The model of the settings editor: it edits a copy of the settings, so the settings handed in
	/// change only when the composer takes the saved ones. Initialize tells the view every value; the
	/// View methods store what the user chose.
	/// </summary>
	internal class GenSettingsModel : IGenSettingsModel
	{
		GenSettings m_Settings;
		IList<string> m_Visus;

		public void Initialize(GenSettings settings)
		{
			m_Settings = (GenSettings)settings.Clone();
			// Events with no subscriber at this point are skipped, so a view has to subscribe
			// before Initialize to receive the values.
			Raise(DDGVisuChanged, m_Settings.DDGVisuTemp);
			Raise(PLCTempChanged, m_Settings.PLCTemp);
			Raise(BusTempChanged, m_Settings.BusTemp);
			Raise(StackTempChanged, m_Settings.StackTemp);
			Raise(ParentDevTempChanged, m_Settings.ParentDeviceTemp);
			Raise(ChildDevTempChanged, m_Settings.ChildDeviceTemp);
			Raise(DetailsTempChanged, m_Settings.DetailsTemp);
			// Width and height go out together as one Size, while the view can set them together
			// or one at a time.
			Raise(VisuSizeChanged, new Size(m_Settings.WidthVisu, m_Settings.HeightVisu));
			Raise(VisuSpacingChanged, m_Settings.Spacing);
		}

		void Raise<T>(EventHandlerTT<T> handler, T value)
		{
			if (handler != null)
				handler(this, new EventArgsT<T>(value));
		}

		/// <summary>The names of the visualizations available in the primary project and its libraries.</summary>
		IList<string> AvailableVisus
		{
			get
			{
				// Built on first use and kept for the model's life, so visualizations added later
				// do not appear.
				if (m_Visus == null)
				{
					// Searches the primary project with no application (Guid.Empty).
					DDGArgs args = new DDGArgs(GH.PrimaryProjectHandle, Guid.Empty);
					// Only the name, the first item of each tuple, is kept.
					m_Visus = Fun.Map<Tuple<string, PELTELOR.ElreVia.VisualObject.IVisualObject>, string>(t => t.Item1, VH.GetAvailableVisualizations(args, args.ProjectHandle, args.AppGuid));
				}
				return m_Visus;
			}
		}

		public IList<string> PossibleTemps
		{
			get { return AvailableVisus; }
		}

		/// <summary>
		/// Both lists are the same instance.
		/// </summary>
		public IList<string> PossibleDDGVisus
		{
			get { return AvailableVisus; }
		}

		public IGeneratorSettings GeneratorSettings
		{
			// Returns the working copy, including any choices stored by the View methods.
			get { return m_Settings; }
		}

		public void ViewDDGVisu(string visuName)
		{
			m_Settings.DDGVisuTemp = visuName;
		}

		public void ViewPLCTemp(string visuName)
		{
			m_Settings.PLCTemp = visuName;
		}

		public void ViewBusTemp(string visuName)
		{
			m_Settings.BusTemp = visuName;
		}

		public void ViewStackTemp(string visuName)
		{
			m_Settings.StackTemp = visuName;
		}

		public void ViewParentDevTemp(string visuName)
		{
			m_Settings.ParentDeviceTemp = visuName;
		}

		public void ViewChildDevTemp(string visuName)
		{
			m_Settings.ChildDeviceTemp = visuName;
		}

		public void ViewDetailsTemp(string visuName)
		{
			m_Settings.DetailsTemp = visuName;
		}

		public void ViewVisuSize(Size siz)
		{
			m_Settings.WidthVisu = siz.Width;
			m_Settings.HeightVisu = siz.Height;
		}

		public void ViewVisuWidth(int width)
		{
			m_Settings.WidthVisu = width;
		}

		public void ViewVisuHeight(int height)
		{
			m_Settings.HeightVisu = height;
		}

		public void ViewVisuSpacing(int space)
		{
			m_Settings.Spacing = space;
		}

		public event EventHandlerTT<string> DDGVisuChanged;
		public event EventHandlerTT<string> PLCTempChanged;
		public event EventHandlerTT<string> BusTempChanged;
		public event EventHandlerTT<string> StackTempChanged;
		public event EventHandlerTT<string> ParentDevTempChanged;
		public event EventHandlerTT<string> ChildDevTempChanged;
		public event EventHandlerTT<string> DetailsTempChanged;
		public event EventHandlerTT<Size> VisuSizeChanged;
		public event EventHandlerTT<int> VisuSpacingChanged;
	}
}
