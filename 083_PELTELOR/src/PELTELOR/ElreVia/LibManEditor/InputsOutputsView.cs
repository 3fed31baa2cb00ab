/*
 * Shows a one-line declaration caption above a table of variables, for either a signature or a
 * property. The internal Initialize picks the signature when one is present and otherwise the
 * property; with neither it throws. For a signature, the caption combines the POU type, the
 * visibility, the name, the EXTENDS and IMPLEMENTS clauses and, for functions, the result type,
 * and the table receives a new InputsOutputsTreeTableModel. For a property, only the caption is
 * set, and the table's model is left as it was.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	public class InputsOutputsView : System.Windows.Forms.UserControl
	{
		#region Constructor & Destructor
		public InputsOutputsView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		#endregion
		#region Operations

		internal void Initialize(SignatureOrPropertyInfo signOrPropInfo)
		{
			if (signOrPropInfo == null)
				throw new ArgumentNullException("signOrPropInfo");

			if (signOrPropInfo.Signature != null)
			{
				Initialize(signOrPropInfo.Signature);
				return;
			}
			if (signOrPropInfo.PropertyInfo != null)
			{
				Initialize(signOrPropInfo.PropertyInfo);
				return;
			}
			throw new ArgumentNullException("signOrPropInfo");
		}

		private void Initialize(ISignature signature)
		{
			Debug.Assert(signature != null);

			LStringBuilder sb = new LStringBuilder();

			// Example of a caption: a POU type, a visibility and a name, followed by " EXTENDS
			// Base IMPLEMENTS I1, I2"; the first interface gets the keyword and each later one a
			// comma.
			sb.AppendFormat("{0} {1} {2}", Common.GetPOUTypeString(signature), Common.GetVisibilityString(signature), signature.OrgName);

			ISignature2 signature2 = signature as ISignature2;
			if (signature2 != null)
			{
				if (signature2.BaseExpression != null)
				{
					sb.AppendFormat(" EXTENDS {0}", signature2.BaseExpression.ToString());
				}
				if (signature2.InterfaceExpressions != null && signature2.InterfaceExpressions.Length > 0)
				{
					for (int i=0; i < signature2.InterfaceExpressions.Length; i++)
					{
						if (i == 0) sb.AppendFormat(" IMPLEMENTS {0}", signature2.InterfaceExpressions[i].ToString());
						else sb.AppendFormat(", {0}", signature2.InterfaceExpressions[i].ToString());
					}
				}
			}

			// A function's result is taken from the first entry of All, so a function with no
			// variables shows no result type.
			if (signature.GetFlag(SignatureFlag.Function)
				&& (signature.All.Length > 0)
				)
			{
				sb.AppendFormat(" : " + signature.All[0].Type);		// Result variable should be at first position
			}

			_captionLabel.Text = sb.ToString();

			_signatureView.Model = new InputsOutputsTreeTableModel(signature);
		}

		private void Initialize(PropertyInfo propertyInfo)
		{
			Debug.Assert(propertyInfo != null);

			LStringBuilder sb = new LStringBuilder();

			// Builds "PROPERTY name: type" followed by the accessors in parentheses. Trim drops
			// the trailing space when the visibility string is empty, so a getter with no
			// visibility reads "(GET)".
			sb.AppendFormat("PROPERTY {0}: {1}",
				propertyInfo.Variable.OrgName,
				propertyInfo.Variable.Type);

			string strGetter = string.Empty;
			if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_GET))
				strGetter = ("GET " + Common.GetVisibilityString(propertyInfo.GetterVisibility)).Trim();

			string strSetter = string.Empty;
			if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_SET))
				strSetter = ("SET " + Common.GetVisibilityString(propertyInfo.SetterVisibility)).Trim();

			string strAccessSpecifiers;
			if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_GET) && propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_SET))
			{
				strAccessSpecifiers = String.Format("({0}, {1})", strGetter, strSetter);
			}
			else if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_GET))
			{
				strAccessSpecifiers = String.Format("({0})", strGetter);
			}
			else if (propertyInfo.Variable.HasAttribute(CompileAttributes.ATTRIBUTE_SET))
			{
				strAccessSpecifiers = String.Format("({0})", strSetter);
			}
			else
			{
				// With neither accessor the caption ends in a single trailing space.
				strAccessSpecifiers = string.Empty;
			}

			sb.Append(" " + strAccessSpecifiers);

			_captionLabel.Text = sb.ToString();
		}

		#endregion
		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputsOutputsView));
			this._captionLabel = new System.Windows.Forms.Label();
			this._signatureView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.SuspendLayout();
			// 
			// _captionLabel
			// 
			resources.ApplyResources(this._captionLabel, "_captionLabel");
			this._captionLabel.Name = "_captionLabel";
			// 
			// _signatureView
			// 
			resources.ApplyResources(this._signatureView, "_signatureView");
			this._signatureView.BackColor = System.Drawing.SystemColors.Window;
			this._signatureView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._signatureView.DoNotShrinkColumnsAutomatically = false;
			this._signatureView.ForceFocusOnClick = false;
			this._signatureView.GridLines = true;
			this._signatureView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._signatureView.HideSelection = false;
			this._signatureView.ImmediateEdit = false;
			this._signatureView.Indent = 20;
			this._signatureView.KeepColumnWidthsAdjusted = true;
			this._signatureView.Model = null;
			this._signatureView.MultiSelect = true;
			this._signatureView.Name = "_signatureView";
			this._signatureView.NoSearchStrings = false;
			this._signatureView.OpenEditOnDblClk = false;
			this._signatureView.ReadOnly = false;
			this._signatureView.Scrollable = true;
			this._signatureView.ShowLines = false;
			this._signatureView.ShowPlusMinus = false;
			this._signatureView.ShowRootLines = false;
			this._signatureView.ToggleOnDblClk = false;
			// 
			// InputsOutputsView
			// 
			this.Controls.Add(this._signatureView);
			this.Controls.Add(this._captionLabel);
			resources.ApplyResources(this, "$this");
			this.Name = "InputsOutputsView";
			this.ResumeLayout(false);

		}
		#endregion

		private Label _captionLabel;
		private TreeTableView _signatureView;
		private System.ComponentModel.Container components = null;
	}
}
