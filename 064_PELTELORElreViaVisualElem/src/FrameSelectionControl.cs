/*
 * Lets the user choose between local and global frame selection using two radio buttons, and shows
 * the matching editor in a panel below them. The radios' CheckedChanged events and the
 * ConfigurationType setter both call UpdateShownControl, which swaps the panel contents to the
 * editor for the current mode. Setting CallingObject passes the object to the global editor and,
 * if that object contains no frame, forces global mode and disables the local radio. Position
 * offset calls reach the global editor only while global mode is selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElem
{
	public class FrameSelectionControl : UserControl, IInputActionControl
    {
		private GroupBox groupBox1;
		private RadioButton _rbLocal;
		private Panel _pnConfiguration;
		private RadioButton _rbGlobally;

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FrameSelectionControl));
			groupBox1 = new GroupBox();
			_rbGlobally = new RadioButton();
			_rbLocal = new RadioButton();
			_pnConfiguration = new Panel();
			groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add(_rbGlobally);
			groupBox1.Controls.Add(_rbLocal);
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// _rbGlobally
			// 
			resources.ApplyResources(_rbGlobally, "_rbGlobally");
			_rbGlobally.Name = "_rbGlobally";
			_rbGlobally.CheckedChanged += new EventHandler(SelectionTypeCheckedChanged);
			// 
			// _rbLocal
			// 
			_rbLocal.Checked = true;
			resources.ApplyResources(_rbLocal, "_rbLocal");
			_rbLocal.Name = "_rbLocal";
			_rbLocal.TabStop = true;
			_rbLocal.CheckedChanged += new EventHandler(SelectionTypeCheckedChanged);
			// 
			// _pnConfiguration
			// 
			resources.ApplyResources(_pnConfiguration, "_pnConfiguration");
			_pnConfiguration.Name = "_pnConfiguration";
			// 
			// FrameSelectionControl
			// 
			this.BackColor = SystemColors.Control;
			this.Controls.Add(_pnConfiguration);
			this.Controls.Add(groupBox1);
			this.Name = "FrameSelectionControl";
			resources.ApplyResources(this, "$this");
			groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Both editors are created once and kept for the control's lifetime; switching modes only
		/// moves them in and out of the panel, so their settings persist across switches.
		/// </summary>
		private FrameSelectionGloballyControl _globalSelection = new FrameSelectionGloballyControl();
		private FrameSelectionLocallyControl _localSelection = new FrameSelectionLocallyControl();

		/// <summary>
		/// ctor
		/// </summary>
		public FrameSelectionControl()
		{
			InitializeComponent();
			// The panel follows the radios only through UpdateShownControl, so it is called
			// here to match the radio checked by default.
			_pnConfiguration.Controls.Add(_globalSelection);
			UpdateShownControl();
		}

		/// <summary>
		/// Initialize the IntelliSense from visuelements located in global variables
		/// </summary>
		/// <param name="nProjectHandle"></param>
        public void InitializeIntellisense(int nProjectHandle, Guid gdOwningObj)
        {
			// Only the global editor gets IntelliSense; the local editor is not initialized here.
			_globalSelection.InitializeIntellisense(nProjectHandle, gdOwningObj);
		}

		/// <summary>
		/// Gets the FrameSelectionGloballyControl
		/// </summary>
		public FrameSelectionGloballyControl GlobalSelection
		{
			get { return _globalSelection; }
		}

		/// <summary>
		/// Gets the FrameSelectionLocallyControl
		/// </summary>
		public FrameSelectionLocallyControl LocalSelection
		{
			get { return _localSelection; }
		}

		/// <summary>
		/// Gets or sets the type of the Configuration
		/// </summary>
		public FrameSelectionConfigurationType ConfigurationType
		{
			get
			{
				// No separate mode field exists; the checked radio is the single source of the
				// mode.
				if (_rbLocal.Checked)
				{
					return FrameSelectionConfigurationType.Locally;
				}
				return FrameSelectionConfigurationType.Globally;				
			}
			set
			{
				if (value == FrameSelectionConfigurationType.Locally)
				{
					_rbLocal.Checked = true;
				}
				else
				{
					_rbGlobally.Checked = true;
				}
				// Setting Checked to a value the radio already has raises no CheckedChanged, so
				// this explicit call keeps the panel in step; when the mode does change, the radio
				// events also run UpdateShownControl, which is harmless because it is idempotent.
				UpdateShownControl();
			}
		}

		/// <summary>
		/// Sets the calling object
		/// </summary>
		public Guid CallingObject
		{
			set
			{
				_globalSelection.CallingObject = value;
				// The global editor receives the object before the frame check, which may then
				// switch the mode to global.
				OnCallingObjectSet(value);
			}
		} 

		private void UpdateShownControl()
		{
			Control controlToShow = null;

			if (ConfigurationType == FrameSelectionConfigurationType.Locally)
			{
				controlToShow = _localSelection;
			}
			else
			{
				controlToShow = _globalSelection;
			}

			// Clear only removes the hidden editor without disposing it, so it can be shown again
			// later.
			_pnConfiguration.Controls.Clear();
			_pnConfiguration.Controls.Add(controlToShow);
		}

		private void SelectionTypeCheckedChanged(object sender, EventArgs e)
		{
			UpdateShownControl();
		}

        private void OnCallingObjectSet(Guid gdObject)
        {
            // An empty Guid skips the frame check and leaves both radios enabled.
            if (gdObject != Guid.Empty)
            {
                bool bContainingFrame = PELTELOR.ElreVia.VisualElem.InputUtilities.IsVisuContainingAFrame(PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle, gdObject);
                
                if (!bContainingFrame)
                {
                    // Going through the setter also swaps the panel to the global editor; nothing
                    // in this control enables the local radio again, even if a later object
                    // contains a frame.
                    ConfigurationType = FrameSelectionConfigurationType.Globally;
                    _rbLocal.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Initialize bounds 
        /// </summary>
        /// <param name="nodeBounds">bounds of the rectangle to configure</param>
        /// <param name="viewBounds">bounds of the graphical view</param>
        public void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds)
        {
            // The bounds arguments are not read; each call adds 20 to the size and shifts the
            // children by 10, for example 300x200 becomes 320x220, and calling it again grows the
            // control further.
            this.Location = new Point(20, 30); 
            this.Size = new Size(this.Size.Width + 20, this.Size.Height + 20);
            groupBox1.Location = new Point(groupBox1.Location.X + 10, groupBox1.Location.Y + 10);
            _pnConfiguration.Location = new Point(_pnConfiguration.Location.X + 10, _pnConfiguration.Location.Y + 10);
            this.BorderStyle = BorderStyle.FixedSingle;
        }

        #region IInputActionControl Members

        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            // In local mode the offset is ignored, because only the global editor handles offsets.
            if(_rbLocal.Checked)
            {
                return;
            }

            // Focus moves to this control and then to the global editor before the offset is
            // forwarded.
            this.Focus();
            _globalSelection.Focus();
            ((IInputActionControl)_globalSelection).SetPositionOffset(lPositionOffset, control);
        }

        public long GetPositionOffset(Control control)
        {
            // Local mode always reports 0, whatever control is passed.
            if (_rbLocal.Checked)
            {
                return 0;
            }
            return ((IInputActionControl)_globalSelection).GetPositionOffset(control);
        }
        #endregion
    }
}
