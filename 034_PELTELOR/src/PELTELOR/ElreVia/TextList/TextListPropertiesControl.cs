#region

using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

#endregion

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Properties-Kontrolle für Textlisten-Attribute und -Einstellungen.
	/// </summary>
	public class TextListPropertiesControl : UserControl, PELTELOR.ElreVia.Core.Views.IPropertiesEditorView, PELTELOR.ElreVia.Core.Objects.IEditor
	{
		#region Construction

		/// <summary>
		/// Konstruktor.
		/// </summary>
		public TextListPropertiesControl()
			: base()
		{
			InitializeComponent();
		}

		#endregion
		#region Used classes

		#region class VoidDelegate
		/// <summary>
		/// Delegate für den Aufruf einer Callback-Methode ohne Rückgabewert.
		/// </summary>
		private delegate void VoidDelegate();
		#endregion

		#endregion
		#region Private fields

		/// <summary>
		/// Dient der internen Kennzeichnung, daß gerade Werte ins Control geladen werden.
		/// </summary>
		private bool _bDuringReload;
		/// <summary>
		/// Der für die Kontrolle geltende Editor.
		/// </summary>
		private IEditor _editor;

		#endregion
		#region GUI portion

		// Required designer variable.
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox _cbDownloadByVisu;
		private System.Windows.Forms.ToolTip _tooltip;


		#endregion
		#region Event handling

		#region Control events

		#region _cbDownloadByVisu_CheckedChanged
		/// <summary>
		/// Callbackmethode für den CheckedChanged-Ereignis der Checkbox 'Download only by Visualization', die das automatische Download
		/// einer Textliste verhindert.
		/// </summary>
		/// <param name="sender">Der Absender des Ereignisses.</param>
		/// <param name="e">Die Ereignisdaten.</param>
		private void _cbDownloadByVisu_CheckedChanged(object sender, EventArgs e)
		{
			// Reload and ResetValue set the flag while they change the check box, so values loaded
			// from the object or reverted are not written back.
			if (!_bDuringReload)
			{
				TextListPropertiesObject textListPropertiesObject = GetProperty(true);
				if (textListPropertiesObject == null)
				{
					// No modifiable object was available, so the click is undone. ResetValue keeps
					// this second CheckedChanged from writing anything.
					ResetValue(delegate { _cbDownloadByVisu.Checked = !_cbDownloadByVisu.Checked; });
					return;
				}
				textListPropertiesObject.DownloadForVisu = _cbDownloadByVisu.Checked;
			}
		}
		#endregion
		#endregion

		#endregion

		#region Private functions

		#region ResetValue( VoidDelegate )
		/// <summary>
		/// Setzt in der Kontrolle einen ungültigen Wert zurück.
		/// </summary>
		/// <param name="callback">Der Aufruf des Callback-Delegaten bewirkt das Zurücksetzen des Wertes. Dieser Delegat darf nicht null sein.</param>
		/// <exception cref="ArgumentNullException"><i>callback</i> ist null.</exception>
		private void ResetValue(VoidDelegate callback)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			try
			{
				// Set the flag before invoking, so a CheckedChanged raised by the callback is
				// ignored. The finally block clears it even if the callback throws.
				_bDuringReload = true;
				callback.Invoke();
			}
			finally
			{
				_bDuringReload = false;
			}
		}
		#endregion
		#region GetProperty( bool )
		/// <summary>
		/// Liefert die modifizierte oder gelesene TextListPropertiesObject-Instanz des aktuell gültigen Objektes.
		/// </summary>
		/// <param name="bToModify">true liefert die modifizierbare Instanz, false liefert die nur lesbare Instanz.</param>
		/// <returns>Eine TextListPropertiesObject-Instanz.</returns>
		private TextListPropertiesObject GetProperty(bool bToModify)
		{
			IMetaObject metaObject;
			if (bToModify)
			{
				try
				{
					// Any failure to get a modifiable object is treated like having none, and the
					// caller then reverts the check box.
					metaObject = GetObjectToModify();
				}
				catch
				{
					metaObject = null;
				}
			}
			else
			{
				metaObject = GetObjectToRead();
			}

			if (metaObject != null)
			{
				TextListPropertiesObject textListPropertiesObject = (TextListPropertiesObject)metaObject.GetProperty(TextListPropertiesObject.TypeGuid);

				// A missing property is created and attached only on the modify path. On the read
				// path null is returned, and Reload shows DownloadForVisuDefault.
				if ((textListPropertiesObject == null) && (bToModify))
				{
					textListPropertiesObject = new TextListPropertiesObject();
					metaObject.AddProperty(textListPropertiesObject);
				}

				return textListPropertiesObject;
			}
			return null;
		}

		#endregion

		#endregion
		#region Component Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.TextList.TextListPropertiesControl));
			this._cbDownloadByVisu = new global::System.Windows.Forms.CheckBox();
			this._tooltip = new global::System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// _cbDownloadByVisu
			// 
			resources.ApplyResources(this._cbDownloadByVisu, "_cbDownloadByVisu");
			this._cbDownloadByVisu.Name = "_cbDownloadByVisu";
			this._tooltip.SetToolTip(this._cbDownloadByVisu, resources.GetString("_cbDownloadByVisu.ToolTip"));
			this._cbDownloadByVisu.UseVisualStyleBackColor = true;
			this._cbDownloadByVisu.CheckedChanged += new global::System.EventHandler(this._cbDownloadByVisu_CheckedChanged);
			// 
			// TextListPropertiesControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._cbDownloadByVisu);
			this.Name = "TextListPropertiesControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region IPropertiesEditorView Members
		/// <summary>
		/// Initialisiert die Kontrolle.
		/// </summary>
		/// <param name="editor">Der Editor, den die Control repräsentiert. Dieser Parameter darf nicht null sein.</param>
		/// <exception cref="ArgumentNullException"><i>editor</i> ist null.</exception>
		public void Initialize(IEditor editor)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");

			// Initialize must run before ProjectHandle, ObjectGuid, GetObjectToRead or
			// GetObjectToModify, because each of them dereferences _editor.
			_editor = editor;
		}
		public System.Windows.Forms.Control Control { get { return this; } }

		#endregion
		#region IEditor Members
		public int ProjectHandle
		{
			get { return _editor.ProjectHandle; }
		}

		public Guid ObjectGuid
		{
			get { return _editor.ObjectGuid; }
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
		}

		/// <summary>
		/// Lädt die zum Editor gehörenden Informationen neu.
		/// </summary>
		public void Reload()
		{
			try
			{
				// Setting Checked below raises CheckedChanged, which would otherwise write the
				// value back or create the property.
				_bDuringReload = true;

				TextListPropertiesObject textListPropertiesObject = GetProperty(false);
				if (textListPropertiesObject != null)
					_cbDownloadByVisu.Checked = textListPropertiesObject.DownloadForVisu;
				else
					_cbDownloadByVisu.Checked = TextListPropertiesObject.DownloadForVisuDefault;
			}
			finally
			{
				_bDuringReload = false;
			}
		}

		public void Save(bool bCommit)
		{
		}

		public IMetaObject GetObjectToRead()
		{
			return _editor.GetObjectToRead();
		}

		public IMetaObject GetObjectToModify()
		{
			return _editor.GetObjectToModify();
		}

		#endregion
	}
}
