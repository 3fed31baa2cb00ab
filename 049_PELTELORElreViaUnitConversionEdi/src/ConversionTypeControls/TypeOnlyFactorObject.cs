/*
 * Holds the single factor expression of a scaling conversion y = x * factor, exchanges it with a
 * TypeOnlyFactorControl and builds the expression text for the conversion and its inverse. Load
 * and Update write the factor into the control with its load flag raised, and Save copies the
 * control's text back. The expression builders tag the factor with a source position made from the
 * conversion id and the fixed number 1. The error-position methods and Select use that same number
 * to find the factor again.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
	/// <summary>
	/// Summary description for TypeOnlyFactor.
	/// </summary>
	[TypeGuid("{82b43b9b-8b18-4ab5-8cd7-d4a652c2b833}")]
	[StorageVersion("3.5.4.0")]
	public class TypeOnlyFactorObject : GenericObject2, IConversionType, IConversionTypeGeneratesSTCode, IConversionTypeUsesErrorPosition,  IConversionTypeReplacer
	{
		#region Meamber variables
		/// <summary>
		/// The default "1" makes a new object the identity scaling, which TypeSettingsInfo shows as
		/// "* 1".
		/// </summary>
		[DefaultSerialization("Factor")]
		[StorageVersion("3.5.4.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		private string _factor = "1";

		/// <summary>
		/// The only position number; it ties the {p ...} marker in the generated text to the
		/// factor's label, text and box.
		/// </summary>
		private static readonly int _FactorPos = 1;
		#endregion
		
		/// <summary>
		/// Constructor
		/// </summary>
		public TypeOnlyFactorObject()
			: base()
		{
		}
		
		#region External Properties

		public string Factor
		{
			get { return this._factor; }
			set { this._factor = value; }
		}

		#endregion
		
		#region IConversionType Members

		public System.Windows.Forms.Control CreateControl(IConversionTypeControlHost Hosteditor)
		{
			return new TypeOnlyFactorControl(Hosteditor);
		}		
		public string TypeSettingsInfo()
		{
			string settingsInfo = string.Empty;

			// Factor "2" gives "* 2"; an empty or null factor gives an empty string.
			if (!string.IsNullOrEmpty(this._factor))
			{
				settingsInfo = string.Format("* {0}", this._factor);
			}
			return settingsInfo;
		}

		public string Name
		{
			get
			{
				return Strings.OnlyFactor;
			}
		}
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.Scaling.ico");
			}
		}

		public void Load(System.Windows.Forms.Control control, int nProjectHandle, System.Guid gdOwningObject, IUnitConversionBase conversion)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOnlyFactorControl))
				throw new ArgumentException("control");
			TypeOnlyFactorControl linControl = (TypeOnlyFactorControl)control;
			// The factor is written between raising and clearing the control's DuringLoad flag, in
			// the same order the offset-and-factor type uses.
			linControl.InitializeIntellisense(nProjectHandle, gdOwningObject);
			linControl.DuringLoad = true;
			linControl.Factor = this._factor;
			linControl.DuringLoad = false;
		}

		public void Save(System.Windows.Forms.Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOnlyFactorControl))
				throw new ArgumentException("control");

			TypeOnlyFactorControl linControl = (TypeOnlyFactorControl)control;
			// The text is copied as it stands; an empty factor is reported later by
			// GetConversionExpression.
			this._factor = linControl.Factor;	
		}
		
		public void Update(Control control, IConversionType typeValues)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (!(control is TypeOnlyFactorControl))
				throw new ArgumentException("control");

			TypeOnlyFactorControl linControl = (TypeOnlyFactorControl)control;
			
			// Refreshes the control from the stored factor, as Load does but without the
			// intellisense set-up.
			linControl.DuringLoad = true;
			linControl.Factor = this._factor;
			linControl.DuringLoad = false;
		}
		
		public string GetConversionExpression(string stVariable, PELTELOR.ElreVia.UnitConversionObject.IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid, out IMessage message, out System.Collections.Generic.List<string> lstVariableForAssignment)
		{
			message = null;
			lstVariableForAssignment = null;
			// The position is created before the check because the error message needs it when the
			// factor is empty.
			IUnitConversionSourcePosition conversionTypeFactorpos = ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos) as IUnitConversionSourcePosition;
			conversionTypeFactorpos.SetConversionTypePos(conversion.ConversionId, _FactorPos);

			if (!string.IsNullOrEmpty(this._factor))
			{
				lstVariableForAssignment = new List<string>();
				lstVariableForAssignment.Add(this._factor);
				// With variable "x" and factor "2" this yields "x * {p F}(2)", where F is the
				// factor position, and the assignment list holds just "2".
				string conversionExpression = stVariable + " * {p " + conversionTypeFactorpos.Position + "}(" + this._factor.ToString() + ")";
				return conversionExpression;
			}
			// With an empty or null factor, the variable comes back unchanged, the assignment list
			// stays null and an error is reported at the factor position.
			message = new UnitConversionMessage(Strings.message_factor, Severity.Error, ObjGuid, nProjectHandle, conversionTypeFactorpos.Position);
			return stVariable;
		}

		/// <summary>
		/// With variable "y" and factor "2" the result is "y / {p P}(2)", bracketed as the factor of
		/// the conversion. No
		/// message is ever returned. An empty factor returns the variable unchanged and creates no
		/// position.
		/// </summary>
		public string GetRevertExpression(string stVariable, IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid, out IMessage message)
		{
			message = null;

			if (!string.IsNullOrEmpty(this._factor))
			{
				IUnitConversionSourcePosition conversionTypeFactorpos = ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos) as IUnitConversionSourcePosition;
				conversionTypeFactorpos.SetConversionTypePos(conversion.ConversionId, _FactorPos);
				string revertExpression = stVariable + " / {p " + conversionTypeFactorpos.Position + "}(" + this._factor.ToString() + ")";
				return revertExpression;
			}
			return stVariable;
		}

		public List<string> GetTypeSetting()
		{
			// Holds one entry; UpdateTypeSetting accepts only a list of exactly one value and
			// otherwise keeps the current factor.
			return new List<string>() { _factor };
		}

		public void UpdateTypeSetting(List<string> lstUpdatedValues)
		{
			if (lstUpdatedValues.Count == 1)
			{
				_factor = lstUpdatedValues[0];
			}
		}

		#region IConversionTypeUsesErrorPosition
		public string GetPositionText(int iPosition)
		{
			// Only position 1 has a label; other numbers give an empty string.
			if (iPosition == _FactorPos)
			{
				return Strings.Factor;
			}
			return string.Empty;
		}

		public string GetContentString(int iPosition, int nLength, bool bWord)
		{
			// Returns the full factor for position 1 and an empty string otherwise.
			if (iPosition == _FactorPos)
			{
				return this._factor;
			}
			return string.Empty;
		}

		public void Select(Control control, int iPosition)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOnlyFactorControl))
				throw new ArgumentException("control");

			// The control is cast only for position 1; any other number does nothing after the
			// type checks.
			if (iPosition == _FactorPos)
			{
				TypeOnlyFactorControl linControl = (TypeOnlyFactorControl)control;
				linControl.SetFocusToPosition(iPosition);
			}
		}

		public int GetSelection(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOnlyFactorControl))
				throw new ArgumentException("control");
			TypeOnlyFactorControl linControl = (TypeOnlyFactorControl)control;
			// The control's selection value is passed through unchanged.
			return linControl.GetSelection();
		}
		#endregion
		#endregion
	}
}
