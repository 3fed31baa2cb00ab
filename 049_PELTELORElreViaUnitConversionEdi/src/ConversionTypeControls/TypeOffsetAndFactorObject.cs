/*
 * Holds the factor and offset expressions of a linear conversion y = x * factor + offset, moves
 * them between itself and a TypeOffsetAndFactorControl, and builds the expression text for the
 * conversion and its inverse. Load and Update write the stored strings into the control with its
 * load flag raised, and Save reads them back. The expression builders mark each operand with a
 * source position made from the conversion id and a fixed number, 1 for factor and 2 for offset.
 * The error-position methods and the control's selection use the same numbers to map a reported
 * position back to a label, a text and a box.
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
	/// Summary description for TypeOffsetAndFactor.
	/// </summary>
	[TypeGuid("{0d133102-249d-474d-b62c-d96688507825}")]
	[StorageVersion("3.5.4.0")]
	public class TypeOffsetAndFactorObject : GenericObject2, IConversionType, IConversionTypeGeneratesSTCode, IConversionTypeUsesErrorPosition, IImportV2TypeSettings, IConversionTypeReplacer
	{
		#region Meamber variables
		/// <summary>
		/// The defaults "0" for offset and "1" for factor make a new object the identity
		/// conversion, which TypeSettingsInfo shows as "* 1 + 0".
		/// </summary>
		[DefaultSerialization("Offset")]
		[StorageVersion("3.5.4.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		private string _offset = "0";

		[StorageVersion("3.5.4.0")]
		[DefaultDuplication(DuplicationMethod.ByValue)]
		[DefaultSerialization("Factor")]
		private string _factor = "1";

		/// <summary>
		/// Position numbers of the two operands. TypeOffsetAndFactorControl.GetSelection returns
		/// the same 1 and 2.
		/// </summary>
		private static readonly int _FactorPos = 1;
		private static readonly int _OffsetPos = 2;

		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		public TypeOffsetAndFactorObject()
			: base()
		{
		}

		#region External Properties

		public string Factor
		{
			get { return this._factor; }
			set { this._factor = value; }
		}

		public string Offset
		{
			get { return this._offset; }
			set { this._offset = value; }
		}
		
		public void SetFactorValue(string factor)
		{
			this._factor = factor;
		}

		public void SetOffsetValue(string offset)
		{
			this._offset = offset;
		}
		#endregion
		#region IConversionType Members

		public System.Windows.Forms.Control CreateControl(IConversionTypeControlHost Hosteditor)
		{
			return new TypeOffsetAndFactorControl(Hosteditor);
		}
		public string Name
		{
			get
			{
				return Strings.OffsetAndFactor;
			}
		}
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.OffsetAndFactor.ico");
			}
		}

		/// <summary>
		/// Factor "2" with offset "5" gives "* 2 + 5". Only offset "5" gives "+ 5", only factor "2"
		/// gives "* 2", and both empty or null give an empty string.
		/// </summary>
		public string TypeSettingsInfo()
		{
			string settingsInfo = string.Empty;

			if (!string.IsNullOrEmpty(this._offset) && !string.IsNullOrEmpty(this._factor))
			{
				settingsInfo = string.Format("* {0} + {1}", this._factor, this._offset);
			}
			else if (!string.IsNullOrEmpty(this._offset))
			{
				settingsInfo = string.Format("+ {0}", this._offset);
			}
			else if (!string.IsNullOrEmpty(this._factor))
			{
				settingsInfo = string.Format("* {0}", this._factor);
			}
			return settingsInfo;
		}

		public void Load(System.Windows.Forms.Control control, int nProjectHandle, System.Guid gdOwningObject, IUnitConversionBase conversion)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOffsetAndFactorControl))
				throw new ArgumentException("control");
			TypeOffsetAndFactorControl linControl = (TypeOffsetAndFactorControl)control;
			// Intellisense set-up attaches the control's text-change handlers; the load flag then
			// stops the writes below from creating undo actions. The flag is cleared only after
			// both values are set.
			linControl.InitializeIntellisense(nProjectHandle, gdOwningObject);
			linControl.DuringLoad = true;
			linControl.Offset = this._offset;
			linControl.Factor = this._factor;
			linControl.DuringLoad = false;
		}

		public void Save(System.Windows.Forms.Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOffsetAndFactorControl))
				throw new ArgumentException("control");

			TypeOffsetAndFactorControl linControl = (TypeOffsetAndFactorControl)control;
			// The texts are copied as they stand. An empty value is not rejected here;
			// GetConversionExpression reports it instead.
			this._offset = linControl.Offset;
			this._factor = linControl.Factor;
		}
		
		public void Update(Control control, IConversionType typeValues)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (!(control is TypeOffsetAndFactorControl))
				throw new ArgumentException("control");

			TypeOffsetAndFactorControl linControl = (TypeOffsetAndFactorControl)control;
			
			// Refreshes the control from this object's own fields, as Load does but without the
			// intellisense set-up.
			linControl.DuringLoad = true;
			linControl.Offset = this._offset;
			linControl.Factor = this._factor;
			linControl.DuringLoad = false;
		}
		
		public string GetConversionExpression(string stVariable, PELTELOR.ElreVia.UnitConversionObject.IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid, out IMessage message, out System.Collections.Generic.List<string> lstVariableForAssignment)
		{
			message = null;
			lstVariableForAssignment = null;
			// A new source position object is created for each operand on every call. Each pairs
			// the conversion id with the fixed position number, and its Position goes into the {p
			// ...} marker.
			IUnitConversionSourcePosition conversionTypeOffsetpos = ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos) as IUnitConversionSourcePosition;
			conversionTypeOffsetpos.SetConversionTypePos(conversion.ConversionId, _OffsetPos);

			IUnitConversionSourcePosition conversionTypeFactorpos = ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos) as IUnitConversionSourcePosition;
			conversionTypeFactorpos.SetConversionTypePos(conversion.ConversionId, _FactorPos);

			if (!string.IsNullOrEmpty(this._offset) && !string.IsNullOrEmpty(this._factor))
			{
				// The assignment list holds the operand texts used, offset first, in the same
				// order as GetTypeSetting.
				lstVariableForAssignment = new List<string>();
				lstVariableForAssignment.Add(this._offset);
				lstVariableForAssignment.Add(this._factor);
				// With variable "x", factor "2" and offset "5" this yields "(x * {p F}(2)) + {p
				// O}(5)", where F and O are the factor and offset positions.
				string conversionExpression = "(" + stVariable + " * {p " + conversionTypeFactorpos.Position + "}(" + this._factor.ToString() + ")) + {p " + conversionTypeOffsetpos.Position + "}(" + this._offset.ToString() + ")";
				return conversionExpression;
			}

			else if (!string.IsNullOrEmpty(this._offset) && string.IsNullOrEmpty(this._factor))
			{
				// When only one value is set, an expression is still returned, together with an
				// error message at the position of the value that is missing.
				lstVariableForAssignment = new List<string>();
				lstVariableForAssignment.Add(this._offset);
				// With offset "5" and an empty factor the result is "x + {p O}(5)", and the
				// assignment list holds only "5".
				string conversionExpression = stVariable + " + {p " + conversionTypeOffsetpos.Position + "}(" + this._offset.ToString() + ")";
				message = new UnitConversionMessage(Strings.message_offsetAndFactor, Severity.Error, ObjGuid, nProjectHandle, conversionTypeFactorpos.Position);
				return conversionExpression;
			}
			else if (!string.IsNullOrEmpty(this._factor) && string.IsNullOrEmpty(this._offset))
			{
				lstVariableForAssignment = new List<string>();
				lstVariableForAssignment.Add(this._factor);
				// With factor "2" and an empty offset the result is "x * {p F}(2)", and the error
				// points at the offset position.
				string conversionExpression = stVariable + " * {p " + conversionTypeFactorpos.Position + "}(" + this._factor.ToString() + ")";
				message = new UnitConversionMessage(Strings.message_offsetAndFactor, Severity.Error, ObjGuid, nProjectHandle, conversionTypeOffsetpos.Position);
				return conversionExpression;
			}
			// When both values are empty, the variable comes back unchanged, the assignment list
			// stays null and the error is placed at the factor position.
			message = new UnitConversionMessage(Strings.message_offsetAndFactor, Severity.Error, ObjGuid, nProjectHandle, conversionTypeFactorpos.Position);
			return stVariable;
		}

		/// <summary>
		/// With variable "y", factor "2" and offset "5" the result is "(y - {p Q}(5)) / {p P}(2)", the
		/// inverse of the conversion, each operand wrapped in parentheses as there. No message is ever returned, and with both
		/// values empty the variable comes back unchanged.
		/// </summary>
		public string GetRevertExpression(string stVariable, IUnitConversionBase conversion, int nProjectHandle, Guid ObjGuid, out IMessage message)
		{
			message = null;

			// Both positions are created before the checks, even when one of the values is empty.
			IUnitConversionSourcePosition conversionTypeOffsetpos = ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos) as IUnitConversionSourcePosition;
			conversionTypeOffsetpos.SetConversionTypePos(conversion.ConversionId, _OffsetPos);

			IUnitConversionSourcePosition conversionTypeFactorpos = ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos) as IUnitConversionSourcePosition;
			conversionTypeFactorpos.SetConversionTypePos(conversion.ConversionId, _FactorPos);

			if (!string.IsNullOrEmpty(this._offset) && !string.IsNullOrEmpty(this._factor))
			{
				string revertExpression = "(" + stVariable + " - {p " + conversionTypeOffsetpos.Position + "}(" + this._offset.ToString() + ")) / {p " + conversionTypeFactorpos.Position + "}(" + this._factor.ToString() + ")";
				return revertExpression;
			}
			else if (!string.IsNullOrEmpty(this._offset))
			{
				// Only offset "5" with variable "y" gives "y - {p O}(5)".
				string revertExpression = stVariable + " - {p " + conversionTypeOffsetpos.Position + "}(" + this._offset.ToString() + ")";
				return revertExpression;
			}
			else if (!string.IsNullOrEmpty(this._factor))
			{
				// Only factor "2" with variable "y" gives "y / {p F}(2)".
				string revertExpression = stVariable + " / {p " + conversionTypeFactorpos.Position + "}(" + this._factor.ToString() + ")";
				return revertExpression;
			}
			return stVariable;
		}

		public List<string> GetTypeSetting()
		{
			// The order is offset then factor, which UpdateTypeSetting reads back by index.
			return new List<string>() { _offset, _factor };
		}

		public void UpdateTypeSetting(List<string> lstUpdatedValues)
		{
			// A list of any other length leaves both values untouched; a null list throws when
			// Count is read.
			if (lstUpdatedValues.Count == 2)
			{
				_offset = lstUpdatedValues[0];
				_factor = lstUpdatedValues[1];
			}
		}

		#region IConversionTypeUsesErrorPosition
		public string GetPositionText(int iPosition)
		{
			// Maps the position numbers used in the expressions back to a label; any other number
			// gives an empty string.
			if (iPosition == _FactorPos)
			{
				return Strings.Factor;
			}

			else if (iPosition == _OffsetPos)
			{
				return Strings.Offset;
			}
			return string.Empty;
		}

		public string GetContentString(int iPosition, int nLength, bool bWord)
		{
			// Returns the full stored operand text for position 1 or 2 and an empty string
			// otherwise.
			if (iPosition == _FactorPos)
			{
				return this._factor;
			}

			else if (iPosition == _OffsetPos)
			{
				return this._offset;
			}
			return string.Empty;
		}

		public void Select(Control control, int iPosition)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOffsetAndFactorControl))
				throw new ArgumentException("control");

			TypeOffsetAndFactorControl linControl = (TypeOffsetAndFactorControl)control;

			// Positions other than 1 and 2 leave the focus where it is.
			if (iPosition == _FactorPos)
			{
				linControl.SetFocusToFactor();
			}

			else if (iPosition == _OffsetPos)
			{
				linControl.SetFocusToOffset();
			}
		}

		public int GetSelection(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			if (!(control is TypeOffsetAndFactorControl))
				throw new ArgumentException("control");
			TypeOffsetAndFactorControl linControl = (TypeOffsetAndFactorControl)control;
			// The control's 1, 2 or -1 is passed through unchanged.
			return linControl.GetSelection();
		}
		#endregion
		#endregion
	}
}
