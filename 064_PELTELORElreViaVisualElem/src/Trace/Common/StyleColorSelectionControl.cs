/*
 * Provides a user control that pairs a color picker showing the style's preset colors with a
 * button that opens the standard color dialog. Preset and chosen colors are passed to the picker
 * as three-item object arrays: the Color, a key and a display name. SelectedNamedColor and
 * SetSelectedNamedColor convert between those arrays and INamedStyleColor through Utils helpers.
 * Color changes in the picker are raised again as SelectedColorChanged, with this control as the
 * sender.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem.Trace.Common
{
    [TypeGuid("{AB22BCDF-AA68-40EC-8D06-54632EADEF56}")]
	public class StyleColorSelectionControl : UserControl, IStyleColorSelectionControl
	{
		#region Construction

		public StyleColorSelectionControl()
		{
			InitializeComponent();
		}

		#endregion

		#region IStyleColorSelectionControl Implementation

		/// <summary>
		/// The window owning the control
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public IWin32Window OwningWindow
		{
			set
			{
				// Write-only; used only as the parent window of the color dialog opened by the
				// button.
				_owningWindow = value;
			}
		}

		/// <summary>
		/// Supplies the style colors to be displayed in the control as preselected boxes
		/// </summary>
		public void SetStyleColors( ICollection<IVisualizationStyleEntry> styleColors )
		{
			// Stored even when null or empty for SetSelectedNamedColor. In that case the picker's
			// preset list is not replaced and keeps whatever it had.
			_styleColors = styleColors;

			if ( styleColors != null && 0 < styleColors.Count )
			{
				int i = 0;
                object[][] colors = new object[ styleColors.Count ][];
				foreach ( IVisualizationStyleEntry col in styleColors )
				{
                    // Each entry's Value must be a boxed Color, or the unboxing cast throws
                    // InvalidCastException.
                    Color colSys = (Color)col.Value;

                    colors[i] = new object[3];
                    colors[i][0] = colSys;
                    colors[i][1] = col.Key;
                    colors[i][2] = col.LocalizedKey;

                    ++i;
				}

				// Every array has slot 0 = Color, 1 = key and 2 = localized name; the button
				// handler builds arrays of the same shape.
				_colorPicker.NamedColors = colors;
            }
		}

		/// <summary>
		/// Supplies the currently selected color if the user selected a preselected color box,
		/// otherwise null.
		/// </summary>
		public INamedStyleColor SelectedNamedColor
		{
			get
			{
				// Null when the picker's selection is not an object array.
				object[] namedColorArray = _colorPicker.SelectedNamedColor as object[];
                return Utils.DeriveNamedStyleColorFromNamedColorArray(namedColorArray);
			}
		}

        public void SetSelectedNamedColor(INamedStyleColor color, int iColor)
        {
            // The style list and index are resolved to a style color first, then turned into the
            // three-item array the picker expects.
            INamedStyleColor styleColor = Utils.DeriveNamedStyleColor(_styleColors, color, iColor);
            _colorPicker.SelectedNamedColor = Utils.DeriveNamedColorArrayFromNamedStyleColor(styleColor);
        }

        public event EventHandler SelectedColorChanged
		{
			add
			{
				// Handlers are kept in a WeakMulticastDelegate, not in a normal event field; each
				// add and remove replaces the stored delegate with the helper's result.
				_ehSelectedColorChanged = WeakMulticastDelegate.CombineUnique(_ehSelectedColorChanged, value);
			}
			remove
			{
				_ehSelectedColorChanged = WeakMulticastDelegate.Remove(_ehSelectedColorChanged, value);
			}
		}

		private void _colorPickerSelectedColorChanged( object sender, EventArgs e )
		{
			if ( null != _ehSelectedColorChanged )
			{
				// Passes this control as the sender, not the inner picker, so subscribers see the
				// control they subscribed to.
				_ehSelectedColorChanged.Invoke( new object[] { this, EventArgs.Empty } );
			}
		}

		private void _btSelectColor_Click( object sender, EventArgs e )
		{
			// The using block disposes the dialog after ShowDialog returns.
			using (ColorDialog dlg = new ColorDialog())
			{

			object[] oNamedColor = _colorPicker.SelectedNamedColor as object[];
            // A preset array with a Color in slot 0 opens the dialog on that color; otherwise it
            // opens on the picker's plain Color.
            if (null != oNamedColor && 3 == oNamedColor.Length && oNamedColor[0] is Color)
			{
				dlg.Color = (Color)oNamedColor[0];
			}
			else
			{
				dlg.Color = _colorPicker.Color;
			}
           

			if ( DialogResult.OK == dlg.ShowDialog( _owningWindow ) )
			{
                // Builds a new array with the same three slots as the preset entries, using the
                // color's Name as the key.
                oNamedColor = new object[3];
                oNamedColor[0] = dlg.Color;
                oNamedColor[1] = dlg.Color.Name;
                
                //this is a really silly implementation of a color name derivation:
                Color knownColor = KnownColorFinder.Instance.FindKnownColor(dlg.Color.ToArgb());
                // Color.Empty means no known color has this ARGB value, so a user-defined name is
                // made instead of dlg.Color.Name.
                if (Color.Empty == knownColor)
                    oNamedColor[2] = Utils.GetUserDefinedColorName(dlg.Color);
                else
                    oNamedColor[2] = dlg.Color.Name;
                
				_colorPicker.SelectedNamedColor = oNamedColor;
			}
			}
		}

		#endregion

		#region Implementation

		protected override void Dispose( bool disposing )
		{
			if ( disposing && null != components )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StyleColorSelectionControl));
            this._btSelectColor = new System.Windows.Forms.Button();
            this._colorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this.SuspendLayout();
            // 
            // _btSelectColor
            // 
            resources.ApplyResources(this._btSelectColor, "_btSelectColor");
            this._btSelectColor.Name = "_btSelectColor";
            this._btSelectColor.UseVisualStyleBackColor = true;
            this._btSelectColor.Click += new System.EventHandler(this._btSelectColor_Click);
            // 
            // _colorPicker
            // 
            resources.ApplyResources(this._colorPicker, "_colorPicker");
            this._colorPicker.Color = System.Drawing.Color.Black;
            this._colorPicker.Name = "_colorPicker";
            this._colorPicker.SelectedNamedColor = null;
            this._colorPicker.SelectedColorChanged += new System.EventHandler(this._colorPickerSelectedColorChanged);
            // 
            // StyleColorSelectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._colorPicker);
            this.Controls.Add(this._btSelectColor);
            this.Name = "StyleColorSelectionControl";
            this.ResumeLayout(false);

		}
		#endregion

		private Button _btSelectColor;
		private ColorPicker _colorPicker;

		private System.ComponentModel.IContainer components = null;

		private IWin32Window _owningWindow;
		private WeakMulticastDelegate _ehSelectedColorChanged;
		private ICollection<IVisualizationStyleEntry> _styleColors;


		#endregion
	}
}
