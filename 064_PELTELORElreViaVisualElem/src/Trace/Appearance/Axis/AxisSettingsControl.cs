using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance.Axis
{
  /// <summary>
  /// Allows to specify Trace axis settings.
  /// Is part of the TraceScaleSettingsControl.
  /// </summary>
  /// <since>3.4.0.0</since>
  /// <created>16-05-2011</created>
  internal sealed class AxisSettingsControl : UserControl, IAxisSettingsControlModelListener
  {
    /// <summary>
    /// Stays null until Controller is first read. Every handler checks this field rather than the
    /// property, so user edits made before that point are not forwarded, and no event can create
    /// the controller.
    /// </summary>
    private IAxisSettingsControlViewListener _axisSettingsControlViewListener;
    private ITraceMgrPacket _traceMgrPacketWorkingCopy;
    private ulong? _ulTaskCycleTimeMicros;
    private int _iProjectHandle;
    private Guid _gdVisualization;
    private IVisualElem _element;

    /// <summary>
    /// Changes made by the Show methods raise the same events as user input. This flag keeps the
    /// handlers from echoing those values back to the controller. It is a plain bool, not a count,
    /// so a Show method must not call another Show method inside its try block, or the inner
    /// finally would clear the flag too early.
    /// </summary>
    private bool _bFromController;  // flag that is set while changes in the controller

    private GroupBox m_gpTickMarks;
    private IntegerTextBox m_tbTickMarkSubdivisions;
    private TextBox m_tbTickMarkDistance;
    private Label m_lbTickMarkSubdivisions;
    private Label m_lbTickMarkDistance;
    private CheckBox m_cbFixedSpacing;
    private StyleColorSelectionControl m_GridColorSelectionControl;
    private StyleFontSelectionControl m_FontSelectionControl;
    private Label m_lbFont;
    private IContainer components;
    private GroupBox m_gpMode;
    private RadioButton m_rbAuto;
    private RadioButton m_rbFixed;
    private RadioButton m_rbFixedLength;
    private TextBox m_tbMax;
    private TextBox m_tbMin;
    private TextBox m_tbDesc;
    private TextBox m_tbLength;
    private Label m_lbMax;
    private Label m_lbMin;
    private CheckBox m_cbGrid;
    private CheckBox m_cbDesc;
    private Label m_lbLength;
    private ErrorProvider m_errorProvider;
    private List<Control> m_errorCtrls;

    /// <summary>
    /// Creates a new axis settings control instance.
    /// </summary>
    /// <param name="traceMgrPacketWorkingCopy">editier Kopie eines TraceMgrPacket</param>
    /// <param name="ulTaskCycleTimeMicros">optionale Taskzykluszeit in Mikrosekunden (fuer Info an Eingabehilfe)</param>
    /// <param name="iProjectHandle">Projekthandle (fuer Info an Eingabehilfe)</param>
    /// <param name="gdVisualization">Visu-GUID (fuer Bindungsmoeglichkeiten in der Eingabehilfe)</param>
    /// <param name="element">where the trace is embedded (fuer Info an Eingabehilfe zur Anzeige der uebergeordneten Rahmenbedingungen)</param>
    internal AxisSettingsControl(ITraceMgrPacket traceMgrPacketWorkingCopy, ulong? ulTaskCycleTimeMicros, int iProjectHandle, Guid gdVisualization, IVisualElem element)
    {
      // The working copy and the editor context are only kept here. They are handed to the
      // controller when it is first requested.
      _traceMgrPacketWorkingCopy = traceMgrPacketWorkingCopy;
      _ulTaskCycleTimeMicros = ulTaskCycleTimeMicros;
      _iProjectHandle = iProjectHandle;
      _gdVisualization = gdVisualization;
      _element = element;

      // Created before InitializeComponent so the list exists before any handler wired there can
      // run.
      m_errorCtrls = new List<Control>();
      InitializeComponent();
    }

    /// <summary>
    /// Releases the resources used by this control.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release managed resources too</param>
    protected override void Dispose(bool disposing)
    {
      // components owns the error provider, so disposing it also removes the error icons.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Sizes, texts and icon alignments are loaded from the resource file under the control names.
    /// Renaming a control requires matching resource keys. The handlers are wired here, so a
    /// control added without wiring never reaches the controller.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(AxisSettingsControl));
      this.m_gpMode = new GroupBox();
      this.m_rbAuto = new RadioButton();
      this.m_rbFixed = new RadioButton();
      this.m_rbFixedLength = new RadioButton();
      this.m_tbMax = new TextBox();
      this.m_tbMin = new TextBox();
      this.m_tbDesc = new TextBox();
      this.m_tbLength = new TextBox();
      this.m_lbMax = new Label();
      this.m_lbMin = new Label();
      this.m_cbGrid = new CheckBox();
      this.m_cbDesc = new CheckBox();
      this.m_lbLength = new Label();
      this.m_errorProvider = new ErrorProvider(this.components);
      this.m_tbTickMarkSubdivisions = new IntegerTextBox();
      this.m_tbTickMarkDistance = new TextBox();
      this.m_gpTickMarks = new GroupBox();
      this.m_lbTickMarkSubdivisions = new Label();
      this.m_lbTickMarkDistance = new Label();
      this.m_cbFixedSpacing = new CheckBox();
      this.m_GridColorSelectionControl = new StyleColorSelectionControl();
      this.m_lbFont = new Label();
      this.m_FontSelectionControl = new StyleFontSelectionControl();
      this.m_gpMode.SuspendLayout();
      ((ISupportInitialize)(this.m_errorProvider)).BeginInit();
      this.m_gpTickMarks.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_gpMode
      // 
      resources.ApplyResources(this.m_gpMode, "m_gpMode");
      this.m_gpMode.Controls.Add(this.m_rbAuto);
      this.m_gpMode.Controls.Add(this.m_rbFixed);
      this.m_gpMode.Controls.Add(this.m_rbFixedLength);
      this.m_gpMode.Name = "m_gpMode";
      this.m_gpMode.TabStop = false;
      // 
      // m_rbAuto
      // 
      resources.ApplyResources(this.m_rbAuto, "m_rbAuto");
      this.m_errorProvider.SetIconAlignment(this.m_rbAuto, ((ErrorIconAlignment)(resources.GetObject("m_rbAuto.IconAlignment"))));
      this.m_rbAuto.Name = "m_rbAuto";
      this.m_rbAuto.TabStop = true;
      this.m_rbAuto.UseVisualStyleBackColor = true;
      this.m_rbAuto.CheckedChanged += new EventHandler(this.m_rbAuto_CheckedChanged);
      // 
      // m_rbFixed
      // 
      resources.ApplyResources(this.m_rbFixed, "m_rbFixed");
      this.m_errorProvider.SetIconAlignment(this.m_rbFixed, ((ErrorIconAlignment)(resources.GetObject("m_rbFixed.IconAlignment"))));
      this.m_rbFixed.Name = "m_rbFixed";
      this.m_rbFixed.TabStop = true;
      this.m_rbFixed.UseVisualStyleBackColor = true;
      this.m_rbFixed.CheckedChanged += new EventHandler(this.m_rbFixed_CheckedChanged);
      // 
      // m_rbFixedLength
      // 
      resources.ApplyResources(this.m_rbFixedLength, "m_rbFixedLength");
      this.m_errorProvider.SetIconAlignment(this.m_rbFixedLength, ((ErrorIconAlignment)(resources.GetObject("m_rbFixedLength.IconAlignment"))));
      this.m_rbFixedLength.Name = "m_rbFixedLength";
      this.m_rbFixedLength.TabStop = true;
      this.m_rbFixedLength.UseVisualStyleBackColor = true;
      this.m_rbFixedLength.CheckedChanged += new EventHandler(this.m_rbFixedLength_CheckedChanged);
      // 
      // m_tbMax
      // 
      resources.ApplyResources(this.m_tbMax, "m_tbMax");
      this.m_errorProvider.SetIconAlignment(this.m_tbMax, ((ErrorIconAlignment)(resources.GetObject("m_tbMax.IconAlignment"))));
      this.m_tbMax.Name = "m_tbMax";
      this.m_tbMax.TextChanged += new EventHandler(this.m_tbMax_TextChanged);
      // 
      // m_tbMin
      // 
      resources.ApplyResources(this.m_tbMin, "m_tbMin");
      this.m_errorProvider.SetIconAlignment(this.m_tbMin, ((ErrorIconAlignment)(resources.GetObject("m_tbMin.IconAlignment"))));
      this.m_tbMin.Name = "m_tbMin";
      this.m_tbMin.TextChanged += new EventHandler(this.m_tbMin_TextChanged);
      // 
      // m_tbDesc
      // 
      resources.ApplyResources(this.m_tbDesc, "m_tbDesc");
      this.m_errorProvider.SetIconAlignment(this.m_tbDesc, ((ErrorIconAlignment)(resources.GetObject("m_tbDesc.IconAlignment"))));
      this.m_tbDesc.Name = "m_tbDesc";
      this.m_tbDesc.TextChanged += new EventHandler(this.m_tbDesc_TextChanged);
      // 
      // m_tbLength
      // 
      resources.ApplyResources(this.m_tbLength, "m_tbLength");
      this.m_errorProvider.SetIconAlignment(this.m_tbLength, ((ErrorIconAlignment)(resources.GetObject("m_tbLength.IconAlignment"))));
      this.m_tbLength.Name = "m_tbLength";
      this.m_tbLength.TextChanged += new EventHandler(this.m_tbLength_TextChanged);
      // 
      // m_lbMax
      // 
      resources.ApplyResources(this.m_lbMax, "m_lbMax");
      this.m_lbMax.Name = "m_lbMax";
      // 
      // m_lbMin
      // 
      resources.ApplyResources(this.m_lbMin, "m_lbMin");
      this.m_lbMin.Name = "m_lbMin";
      // 
      // m_cbGrid
      // 
      resources.ApplyResources(this.m_cbGrid, "m_cbGrid");
      this.m_cbGrid.Name = "m_cbGrid";
      this.m_cbGrid.CheckedChanged += new EventHandler(this.m_cbGrid_CheckedChanged);
      // 
      // m_cbDesc
      // 
      resources.ApplyResources(this.m_cbDesc, "m_cbDesc");
      this.m_cbDesc.Name = "m_cbDesc";
      this.m_cbDesc.CheckedChanged += new EventHandler(this.m_cbDesc_CheckedChanged);
      // 
      // m_lbLength
      // 
      resources.ApplyResources(this.m_lbLength, "m_lbLength");
      this.m_lbLength.Name = "m_lbLength";
      // 
      // m_errorProvider
      // 
      this.m_errorProvider.ContainerControl = this;
      // 
      // m_tbTickMarkSubdivisions
      // 
      this.m_tbTickMarkSubdivisions.AllowNegativeValues = false;
      resources.ApplyResources(this.m_tbTickMarkSubdivisions, "m_tbTickMarkSubdivisions");
      this.m_errorProvider.SetIconAlignment(this.m_tbTickMarkSubdivisions, ((ErrorIconAlignment)(resources.GetObject("m_tbTickMarkSubdivisions.IconAlignment"))));
      this.m_tbTickMarkSubdivisions.Name = "m_tbTickMarkSubdivisions";
      this.m_tbTickMarkSubdivisions.TextChanged += new EventHandler(this.m_tbTickMarkSubdivisions_TextChanged);
      // 
      // m_tbTickMarkDistance
      // 
      resources.ApplyResources(this.m_tbTickMarkDistance, "m_tbTickMarkDistance");
      this.m_errorProvider.SetIconAlignment(this.m_tbTickMarkDistance, ((ErrorIconAlignment)(resources.GetObject("m_tbTickMarkDistance.IconAlignment"))));
      this.m_tbTickMarkDistance.Name = "m_tbTickMarkDistance";
      this.m_tbTickMarkDistance.TextChanged += new EventHandler(this.m_tbTickMarkDistance_TextChanged);
      // 
      // m_gpTickMarks
      // 
      resources.ApplyResources(this.m_gpTickMarks, "m_gpTickMarks");
      this.m_gpTickMarks.Controls.Add(this.m_tbTickMarkSubdivisions);
      this.m_gpTickMarks.Controls.Add(this.m_tbTickMarkDistance);
      this.m_gpTickMarks.Controls.Add(this.m_lbTickMarkSubdivisions);
      this.m_gpTickMarks.Controls.Add(this.m_lbTickMarkDistance);
      this.m_gpTickMarks.Controls.Add(this.m_cbFixedSpacing);
      this.m_gpTickMarks.Name = "m_gpTickMarks";
      this.m_gpTickMarks.TabStop = false;
      // 
      // m_lbTickMarkSubdivisions
      // 
      resources.ApplyResources(this.m_lbTickMarkSubdivisions, "m_lbTickMarkSubdivisions");
      this.m_lbTickMarkSubdivisions.Name = "m_lbTickMarkSubdivisions";
      // 
      // m_lbTickMarkDistance
      // 
      resources.ApplyResources(this.m_lbTickMarkDistance, "m_lbTickMarkDistance");
      this.m_lbTickMarkDistance.Name = "m_lbTickMarkDistance";
      // 
      // m_cbFixedSpacing
      // 
      resources.ApplyResources(this.m_cbFixedSpacing, "m_cbFixedSpacing");
      this.m_cbFixedSpacing.Name = "m_cbFixedSpacing";
      this.m_cbFixedSpacing.UseVisualStyleBackColor = true;
      this.m_cbFixedSpacing.CheckedChanged += new EventHandler(this.m_cbFixedSpacing_CheckedChanged);
      // 
      // m_GridColorSelectionControl
      // 
      resources.ApplyResources(this.m_GridColorSelectionControl, "m_GridColorSelectionControl");
      this.m_GridColorSelectionControl.Name = "m_GridColorSelectionControl";
      this.m_GridColorSelectionControl.SelectedColorChanged += new EventHandler(this.m_colorPickerGrid_SelectedColorChanged);
      // 
      // m_lbFont
      // 
      resources.ApplyResources(this.m_lbFont, "m_lbFont");
      this.m_lbFont.Name = "m_lbFont";
      // 
      // m_FontSelectionControl
      // 
      resources.ApplyResources(this.m_FontSelectionControl, "m_FontSelectionControl");
      this.m_FontSelectionControl.Name = "m_FontSelectionControl";
      this.m_FontSelectionControl.SelectedFontChanged += new EventHandler(this.m_FontSelectionControl_SelectedFontChanged);
      // 
      // AxisSettingsControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.m_FontSelectionControl);
      this.Controls.Add(this.m_lbFont);
      this.Controls.Add(this.m_GridColorSelectionControl);
      this.Controls.Add(this.m_gpTickMarks);
      this.Controls.Add(this.m_gpMode);
      this.Controls.Add(this.m_tbMax);
      this.Controls.Add(this.m_tbMin);
      this.Controls.Add(this.m_tbDesc);
      this.Controls.Add(this.m_tbLength);
      this.Controls.Add(this.m_lbMax);
      this.Controls.Add(this.m_lbMin);
      this.Controls.Add(this.m_cbGrid);
      this.Controls.Add(this.m_cbDesc);
      this.Controls.Add(this.m_lbLength);
      this.MinimumSize = new System.Drawing.Size(343, 326);
      this.Name = "AxisSettingsControl";
      this.m_gpMode.ResumeLayout(false);
      this.m_gpMode.PerformLayout();
      ((ISupportInitialize)(this.m_errorProvider)).EndInit();
      this.m_gpTickMarks.ResumeLayout(false);
      this.m_gpTickMarks.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Built lazily on first access with this view and the constructor arguments. From then on the
    /// same instance is reused for the lifetime of the control.
    /// </summary>
    internal IAxisSettingsControlViewListener Controller
    {
      get
      {
        if (_axisSettingsControlViewListener == null)
        {
          _axisSettingsControlViewListener = new AxisSettingsControlController(this, _traceMgrPacketWorkingCopy, _ulTaskCycleTimeMicros, _iProjectHandle, _gdVisualization, _element);
        }
        return _axisSettingsControlViewListener;
      }
    }

    /// <summary>
    /// Shows or hides the specified editor position.
    /// </summary>
    /// <param name="editorPosition">editor position</param>
    /// <param name="bVisible">indicates whether to show the editor position or hide it</param>
    public void SetVisible(EditorPosition editorPosition, bool bVisible)
    {
      switch (editorPosition)
      {
        case EditorPosition.DisplayMode:
          // Only hiding is handled. Passing true leaves the mode group and its buttons as they
          // are.
          if (!bVisible)
          {
            m_gpMode.Visible = false;
            m_rbAuto.Visible = false;
            m_rbFixed.Visible = false;
            m_rbFixedLength.Visible = false;
          }
          break;
        case EditorPosition.FixedLength:
          m_rbFixedLength.Visible = bVisible;
          if (!bVisible)
          {
            // Moves the fixed button into the hidden button's place so no gap remains. Passing
            // true later shows the fixed-length button again, but does not move the fixed button
            // back.
            m_rbFixed.Location = m_rbFixedLength.Location;
          }
          break;
        case EditorPosition.Minimum:
          m_lbMin.Visible = bVisible;
          m_tbMin.Visible = bVisible;
          break;
        case EditorPosition.Maximum:
          m_lbMax.Visible = bVisible;
          m_tbMax.Visible = bVisible;
          break;
        case EditorPosition.Length:
          m_lbLength.Visible = bVisible;
          m_tbLength.Visible = bVisible;
          break;
        case EditorPosition.DescriptionAvailable:
          m_cbDesc.Visible = bVisible;
          break;
        case EditorPosition.DescriptionText:
          m_tbDesc.Visible = bVisible;
          break;
        case EditorPosition.TickMarks:
          m_gpTickMarks.Visible = bVisible;
          break;
        // Listed so the position is accepted, but visibility of the colour picker is not changed
        // here.
        case EditorPosition.GridColor:
          break;
      }
    }

    /// <summary>
    /// Enables or disables the specified editor position.
    /// </summary>
    /// <param name="editorPosition">editor position</param>
    /// <param name="bEnable">indicates whether to enable the editor position resp. to disable it</param>
    public void SetEnabled(EditorPosition editorPosition, bool bEnable)
    {
      // Positions without a case here, such as DisplayMode and FixedLength, are ignored.
      switch (editorPosition)
      {
        case EditorPosition.Minimum:
          m_tbMin.Enabled = bEnable;
          m_lbMin.Enabled = bEnable;
          break;
        case EditorPosition.Maximum:
          m_tbMax.Enabled = bEnable;
          m_lbMax.Enabled = bEnable;
          break;
        case EditorPosition.Length:
          m_tbLength.Enabled = bEnable;
          m_lbLength.Enabled = bEnable;
          break;
        case EditorPosition.GridColor:
          m_GridColorSelectionControl.Enabled = bEnable;
          break;
        case EditorPosition.DescriptionText:
          m_tbDesc.Enabled = bEnable;
          break;
        case EditorPosition.TickMarks:
          // Disabling the group disables every tick-mark control inside it. The children keep
          // their own Enabled values, and those apply again once the group is enabled.
          m_gpTickMarks.Enabled = bEnable;
          break;
        case EditorPosition.FixedSpacing:
          m_cbFixedSpacing.Enabled = bEnable;
          break;
        case EditorPosition.TickMarkDistance:
          m_tbTickMarkDistance.Enabled = bEnable;
          m_lbTickMarkDistance.Enabled = bEnable;
          break;
        case EditorPosition.TickMarkSubdivisions:
          m_tbTickMarkSubdivisions.Enabled = bEnable;
          m_lbTickMarkSubdivisions.Enabled = bEnable;
          break;
        case EditorPosition.DescriptionAvailable:
          // cb remains always enabled
          break;
      }
    }

    /// <summary>
    /// Shows the specified error message at the specified editor position.
    /// </summary>
    /// <param name="editorPosition">editor position</param>
    /// <param name="stErrorMsg">error message to show</param>
    public void ShowError(EditorPosition editorPosition, string stErrorMsg)
    {
      // Passing an empty message clears the icon for that position. Positions without a case are
      // ignored, so no error can be shown on the mode buttons, grid, description or font.
      switch (editorPosition)
      {
        case EditorPosition.Minimum:
          m_errorProvider.SetError(m_tbMin, stErrorMsg);
          // Overrides the alignment loaded from resources each time an error is shown.
          m_errorProvider.SetIconAlignment(m_tbMin, ErrorIconAlignment.MiddleLeft);
          break;
        case EditorPosition.Maximum:
          m_errorProvider.SetError(m_tbMax, stErrorMsg);
          m_errorProvider.SetIconAlignment(m_tbMax, ErrorIconAlignment.MiddleLeft);
          break;
        case EditorPosition.Length:
          m_errorProvider.SetError(m_tbLength, stErrorMsg);
          m_errorProvider.SetIconAlignment(m_tbLength, ErrorIconAlignment.MiddleLeft);
          break;
        case EditorPosition.TickMarkDistance:
          m_errorProvider.SetError(m_tbTickMarkDistance, stErrorMsg);
          m_errorProvider.SetIconAlignment(m_tbTickMarkDistance, ErrorIconAlignment.MiddleLeft);
          break;
        case EditorPosition.TickMarkSubdivisions:
          m_errorProvider.SetError(m_tbTickMarkSubdivisions, stErrorMsg);
          m_errorProvider.SetIconAlignment(m_tbTickMarkSubdivisions, ErrorIconAlignment.MiddleLeft);
          break;
      }
    }

    /// <summary>
    /// Shows the specified display mode.
    /// </summary>
    /// <param name="eAxisScaleMode">mode to show</param>
    public void ShowDisplayMode(EAxisScaleMode eAxisScaleMode)
    {
      // This pattern recurs in every Show method: the flag is reset in finally so that an
      // exception cannot leave it set. A stuck flag would make every later user edit be dropped
      // without notice.
      _bFromController = true;
      try
      {
        // All three buttons are set explicitly. A mode that matches none of them leaves every
        // button cleared.
        m_rbAuto.Checked = (eAxisScaleMode == EAxisScaleMode.Auto);
        m_rbFixed.Checked = (eAxisScaleMode == EAxisScaleMode.Fixed);
        m_rbFixedLength.Checked = (eAxisScaleMode == EAxisScaleMode.FixedLength);
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows the specified minimum value.
    /// </summary>
    /// <param name="stValue">minimum value to show</param>
    public void ShowMinimumValue(string stValue)
    {
      _bFromController = true;
      try
      {
        // Setting Text raises TextChanged at once. The flag set above keeps that from being
        // reported back as a user edit.
        m_tbMin.Text = stValue;
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows the specified maximum value.
    /// </summary>
    /// <param name="stValue">maximum value to show</param>
    public void ShowMaximumValue(string stValue)
    {
      _bFromController = true;
      try
      {
        m_tbMax.Text = stValue;
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows the specified range.
    /// </summary>
    /// <param name="stRange">range to show</param>
    public void ShowRange(string stRange)
    {
      _bFromController = true;
      try
      {
        m_tbLength.Text = stRange;
      }
      finally
      {
        _bFromController = false;
      }
    }
    
    /// <summary>
    /// Show whether a grid has to be drawn.
    /// </summary>
    /// <param name="bGrid">flag whether a grid has to be drawn</param>
    public void ShowGrid(bool bGrid)
    {
      _bFromController = true;
      try
      {
        m_cbGrid.Checked = bGrid;
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows the specified color for the grid.
    /// </summary>
    /// <param name="styleColor">style color <c>null</c> if iColor specifies an individual color</param>
    /// <param name="iColor">individual color</param>
    public void ShowGridColor(INamedStyleColor styleColor, int iColor)
    {
      _bFromController = true;
      try
      {
        // A null style colour means iColor is shown as an individual colour.
        m_GridColorSelectionControl.SetSelectedNamedColor(styleColor, iColor);
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows whether the description should be displayed.
    /// </summary>
    /// <param name="bDescriptionAvailable"><c>true</c> if the description should be displayed;
    ///                                           <c>false</c> otherwise</param>
    public void ShowDescription(bool bDescriptionAvailable)
    {
      _bFromController = true;
      try
      {
        m_cbDesc.Checked = bDescriptionAvailable;
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows the specified description.
    /// </summary>
    /// <param name="stDescriptionText">description to show</param>
    public void ShowDescription(string stDescriptionText)
    {
      _bFromController = true;
      try
      {
        m_tbDesc.Text = stDescriptionText;
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows whether fixed spacing is selected.
    /// </summary>
    /// <param name="bFixedSpacing"><c>true</c> if fixed spacing is selected;
    ///                             <c>false</c> otherwise</param>
    public void ShowFixedSpacing(bool bFixedSpacing)
    {
      _bFromController = true;
      try
      {
        m_cbFixedSpacing.Checked = bFixedSpacing;
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows the specified distance between two adjacent tickmarks.
    /// </summary>
    /// <param name="stDistance">distance between two adjacent tickmarks to show</param>
    public void ShowTickMarkDistance(string stDistance)
    {
      _bFromController = true;
      try
      {
        m_tbTickMarkDistance.Text = stDistance;
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows the specified number of subdivisions between two adjacent tickmarks.
    /// </summary>
    /// <param name="iCountSubdivisions">number of subdivisions to show</param>
    public void ShowTickMarkSubdivisions(int iCountSubdivisions)
    {
      _bFromController = true;
      try
      {
        // The subdivision count is shown as plain integer text. For example, 4 becomes "4".
        m_tbTickMarkSubdivisions.Text = iCountSubdivisions.ToString();
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows all available style colors.
    /// </summary>
    /// <param name="styleColors">available style colors</param>
    public void ShowStyleColors(ICollection<IVisualizationStyleEntry> styleColors)
    {
      _bFromController = true;
      try
      {
        // Replaces the list of named colours offered in the grid colour picker. Any selection
        // events this raises are not reported back.
        m_GridColorSelectionControl.SetStyleColors(styleColors);
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Shows all available style fonts.
    /// </summary>
    /// <param name="styleFonts">available style fonts</param>
    public void ShowStyleFonts(ICollection<IVisualizationStyleEntry> styleFonts)
    {
      _bFromController = true;
      try
      {
        // Replaces the list of named fonts offered. As with colours, resulting selection events
        // are suppressed.
        m_FontSelectionControl.SetStyleFonts(styleFonts);
      }
      finally
      {
        _bFromController = false;
      }
    }

    /// <summary>
    /// Sets the specified font in the font picker.
    /// </summary>
    /// <param name="font">font to set; <c>null</c> to set no font</param>
    public void ShowFont(INamedFontDescription font)
    {
      _bFromController = true;
      try
      {
        // When the picker is absent the font is not shown. The font handler makes the same check,
        // so no change is reported either.
        if (m_FontSelectionControl.FontPicker != null)
          m_FontSelectionControl.FontPicker.NamedFontSelection = font;
      }
      finally
      {
        _bFromController = false;
      }
    }

    private void m_FontSelectionControl_SelectedFontChanged(object sender, EventArgs e)
    {
      // notify font change if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
        if (m_FontSelectionControl.FontPicker != null)
          _axisSettingsControlViewListener.FontChanged(m_FontSelectionControl.FontPicker.NamedFontSelection);
    }

    private void m_colorPickerGrid_SelectedColorChanged(object sender, EventArgs e)
    {
      // notify color change if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // May be null when an individual colour is chosen rather than a named one.
        INamedStyleColor styleColor = m_GridColorSelectionControl.SelectedNamedColor;
        _axisSettingsControlViewListener.GridColorChanged(styleColor);
      }
    }

    private void m_cbGrid_CheckedChanged(object sender, EventArgs e)
    {
      // notify grid painting if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        _axisSettingsControlViewListener.GridChanged(m_cbGrid.Checked);
      }
    }

    private void m_cbDesc_CheckedChanged(object sender, EventArgs e)
    {
      // notify description availability if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        _axisSettingsControlViewListener.DescriptionChanged(m_cbDesc.Checked);
      }
    }

    /// <summary>
    /// Gets called while typing takes place (and by code!).
    /// </summary>
    private void m_tbDesc_TextChanged(object sender, EventArgs e)
    {
      // notify description text if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // Raised on every keystroke, so the controller receives each intermediate text, not just
        // the final one.
        _axisSettingsControlViewListener.DescriptionChanged(m_tbDesc.Text);
      }
    }

    private void m_rbAuto_CheckedChanged(object sender, EventArgs e)
    {
      // notify display mode auto if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // Switching modes raises CheckedChanged on both the button being cleared and the one being
        // set. Reporting only the checked one sends a single DisplayModeChanged per switch.
        if (m_rbAuto.Checked)  // consider changed checkbox only, no changed radiobox
        {
          _axisSettingsControlViewListener.DisplayModeChanged(EAxisScaleMode.Auto);
        }
      }
    }

    private void m_rbFixedLength_CheckedChanged(object sender, EventArgs e)
    {
      // notify display mode fixed length if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        if (m_rbFixedLength.Checked)  // consider changed checkbox only, no changed radiobox
        {
          _axisSettingsControlViewListener.DisplayModeChanged(EAxisScaleMode.FixedLength);
        }
      }
    }

    private void m_rbFixed_CheckedChanged(object sender, EventArgs e)
    {
      // notify display mode fixed if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        if (m_rbFixed.Checked)  // consider changed checkbox only, no changed radiobox
        {
          _axisSettingsControlViewListener.DisplayModeChanged(EAxisScaleMode.Fixed);
        }
      }
    }
    
    private void m_tbMin_TextChanged(object sender, EventArgs e)
    {
      // notify minimum value if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // Both texts are passed on every edit so the controller can check the minimum against the
        // maximum. Editing one bound can therefore raise or clear an error on the other.
        _axisSettingsControlViewListener.MinimumValueChanged(m_tbMin.Text, m_tbMax.Text);
      }
    }

    private void m_tbMax_TextChanged(object sender, EventArgs e)
    {
      // notify maximum value if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // Same pair as for the minimum, for the same reason.
        _axisSettingsControlViewListener.MaximumValueChanged(m_tbMin.Text, m_tbMax.Text);
      }
    }

    private void m_tbLength_TextChanged(object sender, EventArgs e)
    {
      // notify length value if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // Raised per keystroke, so partial input such as an empty box reaches the controller. The
        // controller answers with ShowError.
        _axisSettingsControlViewListener.LengthChanged(m_tbLength.Text);
      }
    }

    private void m_cbFixedSpacing_CheckedChanged(object sender, EventArgs e)
    {
      // notify tickmark settings if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        _axisSettingsControlViewListener.FixedSpacingChanged(m_cbFixedSpacing.Checked);
      }
    }

    private void m_tbTickMarkDistance_TextChanged(object sender, EventArgs e)
    {
      // notify tickmark distance if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // Raised per keystroke with the raw text; parsing and range checks are left to the
        // controller.
        _axisSettingsControlViewListener.TickMarkDistanceChanged(m_tbTickMarkDistance.Text);
      }
    }

    private void m_tbTickMarkSubdivisions_TextChanged(object sender, EventArgs e)
    {
      // notify tickmark subdivisions if value has been changed by user
      // (not from controller)

      if ((!_bFromController) && (_axisSettingsControlViewListener != null))
      {
        // The box rejects negative input, but the text is still passed raw, and it may be empty.
        _axisSettingsControlViewListener.TickMarkSubdivisionsChanged(m_tbTickMarkSubdivisions.Text);
      }
    }
  }
}
