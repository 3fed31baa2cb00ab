/*
 * Edits a trace packet's appearance in a working copy and writes it back into the packet's own
 * appearance object only when SaveChanges is called. The constructor copies the original into a
 * fresh default object, subscribes to the ConfigChanged event of both axis controllers and loads
 * the project's style colors and visualization style. Initialize gives each axis controller its
 * sub-settings of the working copy, pushes the background values to the view and draws the
 * preview. Each later edit changes the working copy and calls UpdatePreview, which rebuilds the
 * diagram and axis plot configs from it. Reset and UseAsDefault move settings between the working
 * copy and the user-option default through the static CopyTo.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem.Trace.Appearance.Axis;
using PELTELOR.ElreVia.VisualElem.Trace.Objects;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;
using AppearanceSettings = PELTELOR.ElreVia.VisualElem.Trace.Objects.AppearanceSettings;

namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance
{
	internal sealed class AppearanceSettingsDialogController : IAppearanceSettingsDialogViewListener
	{
		/// <summary>
		/// Receives every Show, SetEnabled and UpdatePreview call this controller makes.
		/// </summary>
		private IAppearanceSettingsDialogModelListener _appearanceSettingsDialogModelListener;

		/// <summary>
		/// The packet's own appearance object; in this class only SaveChanges writes to it, so
		/// edits stay out of the packet until then.
		/// </summary>
		private IAppearanceSettings _appearanceSettingsOriginal;
		/// <summary>
		/// Never replaced after construction, because CopyTo writes into its members. The scaler
		/// and the axis controllers therefore keep seeing current values after Reset.
		/// </summary>
		private IAppearanceSettings _appearanceSettingsWorkingCopy;
		private ITraceMgrPacket _traceMgrPacketWorkingCopy;

		private IAxisSettingsControlViewListener _xAxisController;
		private IAxisSettingsControlViewListener _yAxisController;
		/// <summary>
		/// Built once over the working copy and passed along with every preview update.
		/// </summary>
		private FixedScaler _scaler;

		/// <summary>
		/// Both values are looked up by project handle and visualization GUID and used to resolve
		/// named colors when the preview is built.
		/// </summary>
		private ICollection<IVisualizationStyleEntry> _styleColors;
		private IVisualizationStyle _visualizationStyle;

		internal AppearanceSettingsDialogController(IAppearanceSettingsDialogModelListener appearanceSettingsDialogModelListener, 
			ITraceMgrPacket traceMgrPacketWorkingCopy, IAxisSettingsControlViewListener xAxisController, 
			IAxisSettingsControlViewListener yAxisController, int iProjectHandle, Guid gdVisualization)
		{
			this._appearanceSettingsDialogModelListener = appearanceSettingsDialogModelListener;

			// Starting from a separate default object rather than the packet's instance keeps
			// dialog edits from reaching the packet before SaveChanges.
			this._appearanceSettingsWorkingCopy = AppearanceSettings.CreateDefault();

			this._appearanceSettingsOriginal = traceMgrPacketWorkingCopy.Appearance;
			AppearanceSettingsDialogController.CopyTo(_appearanceSettingsOriginal, _appearanceSettingsWorkingCopy);

			this._traceMgrPacketWorkingCopy = traceMgrPacketWorkingCopy;

			this._xAxisController = xAxisController;
			this._yAxisController = yAxisController;

			// Both axes share one handler, so an edit on either one refreshes the preview and
			// re-evaluates the OK button.
			xAxisController.ConfigChanged += OnAxisConfigChangedEventHandler;
			yAxisController.ConfigChanged += OnAxisConfigChangedEventHandler;

			this._scaler = new FixedScaler(_appearanceSettingsWorkingCopy);

			string stError = null;
			_styleColors = Common.Utils.GetStyleColors(iProjectHandle, gdVisualization, out stError);
			_visualizationStyle = Common.Utils.GetVisualizationStyle(iProjectHandle, gdVisualization, out stError);
		}


		#region IAppearanceSettingsDialogViewListener Members

		/// <summary>
		/// Each axis controller receives the working copy's own axis object, so its edits land
		/// directly in the working copy. The named background color is null when Diagram lacks
		/// IDiagramSettings3, and the raw ARGB value is sent alongside it.
		/// </summary>
		public void Initialize()
		{
			_xAxisController.Initialize(_appearanceSettingsWorkingCopy.TimeAxis, EAxis.TimeAxis, _traceMgrPacketWorkingCopy);
			_yAxisController.Initialize(_appearanceSettingsWorkingCopy.YAxisCommon, EAxis.YCommon, _traceMgrPacketWorkingCopy);

			IDiagramSettings3 diagramSettings3 = _appearanceSettingsWorkingCopy.Diagram as IDiagramSettings3;
			INamedStyleColor namedBgStyleColor = null;
			if (diagramSettings3 != null)
			{
				namedBgStyleColor = diagramSettings3.BgStyleColor;
			}
			_appearanceSettingsDialogModelListener.ShowStyleColors(_styleColors);
			_appearanceSettingsDialogModelListener.ShowBackColor(namedBgStyleColor, _appearanceSettingsWorkingCopy.Diagram.BgColor.ToArgb());

			// The use-background toggle is shown only when Diagram implements IDiagramSettings2;
			// otherwise the view keeps whatever state it had.
			IDiagramSettings2 diagramSettings2 = _appearanceSettingsWorkingCopy.Diagram as IDiagramSettings2;
			if (diagramSettings2 != null)
			{
				_appearanceSettingsDialogModelListener.ShowUseBackColor(diagramSettings2.UseBgColor);
				_appearanceSettingsDialogModelListener.SetEnabled(EditorPosition.BackColor, diagramSettings2.UseBgColor);
			}

			UpdatePreview();
		}

		/// <summary>
		/// Copies the working copy's values into the original object field by field. This is the
		/// only write to the original in this class.
		/// </summary>
		public void SaveChanges()
		{
			AppearanceSettingsDialogController.CopyTo(_appearanceSettingsWorkingCopy, _appearanceSettingsOriginal);
		}

		/// <summary>
		/// The toggle is stored only for IDiagramSettings2 diagrams, but the background color
		/// editor's enabled state follows it in every case.
		/// </summary>
		public void UseBackColorChanged(bool bUseBackColor)
		{
			IDiagramSettings2 diagramSettings2 = _appearanceSettingsWorkingCopy.Diagram as IDiagramSettings2;
			if (diagramSettings2 != null)
			{
				diagramSettings2.UseBgColor = bUseBackColor;
			}
			_appearanceSettingsDialogModelListener.SetEnabled(EditorPosition.BackColor, bUseBackColor);

			UpdatePreview();
		}

		/// <summary>
		/// Stores the named color where supported and always stores its OriginalColor as BgColor,
		/// which DiagramConfig uses when no named color is available. The color must not be null,
		/// because OriginalColor is read unconditionally.
		/// </summary>
		public void BackColorChanged(INamedStyleColor color)
		{
			IDiagramSettings3 diagramSettings3 = _appearanceSettingsWorkingCopy.Diagram as IDiagramSettings3;
			if (diagramSettings3 != null)
			{
				diagramSettings3.BgStyleColor = color;
			}
			_appearanceSettingsWorkingCopy.Diagram.BgColor = color.OriginalColor;

			UpdatePreview();
		}

		/// <summary>
		/// reset to default appearance
		/// </summary>
		public void Reset()
		{
			// find the options default
			IAppearanceSettings defaultAppearanceSettings = UserOptions.DefaultAppearance;
			// DefaultAppearance is null when no default has been saved.
			if (defaultAppearanceSettings == null)
			{
				// find a fallback
				defaultAppearanceSettings = AppearanceSettings.CreateDefault();
			}

			// overwrite the appearance settings with the default
			AppearanceSettingsDialogController.CopyTo(defaultAppearanceSettings, _appearanceSettingsWorkingCopy);

			// bring the dialog's controls up to date
			Initialize();
		}

		/// <summary>
		/// Copying into a newly created object means the stored default is not the working copy
		/// itself, so later dialog edits do not change it.
		/// </summary>
		public void UseAsDefault()
		{
			// copy the current settings to a fresh IAppearanceSettings object
			IAppearanceSettings defaultAppearanceSettings = AppearanceSettings.CreateDefault();
			AppearanceSettingsDialogController.CopyTo(_appearanceSettingsWorkingCopy, defaultAppearanceSettings);
			// save it in the options
			UserOptions.DefaultAppearance = defaultAppearanceSettings;

			SystemInstances.Engine.MessageService.Information(Strings.AppearanceSavedAsDefault);
		}

		#endregion

		#region Private Event Handlers

		/// <summary>
		/// The preview refreshes first. OK is then enabled only while both axis controllers report
		/// no recorded input errors.
		/// </summary>
		private void OnAxisConfigChangedEventHandler(object sender, EventArgs args)
		{
			UpdatePreview();

			// check the validity of the axis configurations, the OK button doesn't need to be explicitly validated, only the user input
			bool bValidInput = _xAxisController.HasValidConfiguration && _yAxisController.HasValidConfiguration;
			this._appearanceSettingsDialogModelListener.SetEnabled(EditorPosition.Ok, bValidInput);
		}

		#endregion

		/// <summary>
		/// The three config properties are re-evaluated on every call, so the preview always
		/// reflects the working copy's current state.
		/// </summary>
		private void UpdatePreview()
		{				
			_appearanceSettingsDialogModelListener.UpdatePreview(_scaler, DiagramConfig, XAxisConfig, YAxisConfig);
		}

		/// <summary>
		/// Picks the background color in three steps. A named style color, if present, is resolved
		/// against the style (the raw ARGB value is passed along). Otherwise the raw BgColor is
		/// used. When UseBgColor is off, White overrides both; for example, a named color with the
		/// toggle cleared still gives White.
		/// </summary>
		private PlotDiagramConfig DiagramConfig
		{
			get
			{
				Color colorInputBack;
				IDiagramSettings3 diagramSettings3 = _appearanceSettingsWorkingCopy.Diagram as IDiagramSettings3;
				if (diagramSettings3 != null && diagramSettings3.BgStyleColor != null)
				{
					// resolve named style color
					colorInputBack = Utils.DeriveEffectiveStyleColor(_visualizationStyle, _styleColors, diagramSettings3.BgStyleColor, diagramSettings3.BgColor.ToArgb());
				}
				else
				{
					colorInputBack = _appearanceSettingsWorkingCopy.Diagram.BgColor;
				}

				IDiagramSettings2 diagramSettings2 = _appearanceSettingsWorkingCopy.Diagram as IDiagramSettings2;
				if (diagramSettings2 != null && !diagramSettings2.UseBgColor)
				{
					colorInputBack = Color.White;
				}

				// The same color is passed for both constructor arguments.
				return new PlotDiagramConfig(colorInputBack, colorInputBack);
			}
		}

		/// <summary>
		/// The time axis is converted as horizontal and the common Y axis below as vertical. Both
		/// use the packet's microsecond-resolution flag and the loaded style for named colors and
		/// fonts.
		/// </summary>
		private PlotAxisConfig XAxisConfig
		{
			get
			{
				return CnfH.CnvtAxisSettings(_appearanceSettingsWorkingCopy.TimeAxis, PlotAxisConfig.EType.HORZ, CnfH.CreateViewSettings(_appearanceSettingsWorkingCopy.TimeAxis) , Utils.IsResolutionMicroseconds(_traceMgrPacketWorkingCopy), _visualizationStyle, _styleColors);
			}
		}

		private PlotAxisConfig YAxisConfig
		{
			get
			{
				return CnfH.CnvtAxisSettings(_appearanceSettingsWorkingCopy.YAxisCommon, PlotAxisConfig.EType.VERT, CnfH.CreateViewSettings(_appearanceSettingsWorkingCopy.YAxisCommon), Utils.IsResolutionMicroseconds(_traceMgrPacketWorkingCopy), _visualizationStyle, _styleColors);
			}
		}

		/// <summary>
		/// overwrite the content of target with that of source
		/// </summary>
		internal static void CopyTo(IAppearanceSettings source, IAppearanceSettings target)
		{
			// Writes into the target's existing sub-objects rather than replacing them. Versioned
			// diagram fields are copied only when both sides implement the interface; otherwise
			// the target keeps its own value. BgStyleColor is copied by reference.
			AxisSettingsControlController.CopyTo(source.TimeAxis, target.TimeAxis);
			AxisSettingsControlController.CopyTo(source.YAxisCommon, target.YAxisCommon);
			target.Diagram.BgColor = source.Diagram.BgColor;
			if (target.Diagram is IDiagramSettings2 && source.Diagram is IDiagramSettings2)
			{
				((IDiagramSettings2)target.Diagram).UseBgColor = ((IDiagramSettings2)source.Diagram).UseBgColor;
			}
			if (target.Diagram is IDiagramSettings3 && source.Diagram is IDiagramSettings3)
			{
				((IDiagramSettings3)target.Diagram).BgStyleColor = ((IDiagramSettings3)source.Diagram).BgStyleColor;
			}
		}
	}
}
