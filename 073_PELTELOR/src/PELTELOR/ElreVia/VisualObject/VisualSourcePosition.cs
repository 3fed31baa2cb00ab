/*
 * Packs the location of a visualization item into one 64-bit value and reads it back through typed
 * properties. Bits 44–47 hold a setting flag (compile or settings). Bits 36–43 hold a single
 * position-kind code (input, init, update, element, hotkey and so on). Bits 20–35 hold a 16-bit
 * element number, and bits 0–19 hold details whose meaning depends on the kind. Input lines reuse
 * bits 16–35 instead. Most getters return -1 or false unless the matching kind is stored, so
 * callers set the kind first (or let a setter set it) and then fill in the fields.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.VisualObject
{
	[TypeGuid("{9396B9A4-7FBE-41C6-A8AA-ACA7F0FDC04F}")]
	public class VisualSourcePosition : ICloneable, IVisualSourcePosition5
	{
		/// <summary>
		/// Raw packed value; 0 means no setting and no position kind, so every kind test is false
		/// and the number getters return -1.
		/// </summary>
		long	_lSourcePosition = 0x0;

		/// <summary>
		/// Bit masks and codes for the packed layout. GeneralPosition values are codes compared for
		/// equality, not independent flags.
		/// </summary>
		internal abstract class Constants
		{
			/// <summary>
			/// Encoding of element numbers in source position (lower bound, not shifted)
			/// </summary>
			public const long ElementNumberMask = 0x0000000ffff00000;

			/// <summary>
			/// Setting nibble at bits 44–47; Compile is bit 44 and Settings is bit 45.
			/// </summary>
			public abstract class GeneralSettings
			{
				public const long Mask			= 0x0000f00000000000;
				public const long Compile		= 0x0000100000000000;
				public const long Settings		= 0x0000200000000000;
			}

			/// <summary>
			/// Eight-bit field at bits 36–43 holding one code from 1 to 9, so a position has
			/// exactly one kind at a time.
			/// </summary>
			public abstract class GeneralPosition
			{
				// all positions with element number
				public const long Mask						= 0x00000ff000000000;
				public const long VisualizationInput		= 0x0000001000000000;	// that's not an element reference!
				public const long ElementInput				= 0x0000002000000000;	// that's not an element reference!

				// front end compile output
				public const long VisualizationInitMethod	= 0x0000003000000000;
				public const long VisualizationUpdateMethod	= 0x0000004000000000;
				public const long ElementName				= 0x0000005000000000;

				// back end compile output
				public const long Element					= 0x0000006000000000;

				// istn output
				public const long HotkeyInput				= 0x0000007000000000;
				public const long VisuInstantiation			= 0x0000008000000000;

				// more general / double positions
				public const long VisuManagerGeneral		= 0x0000009000000000;

				// may be extended to 0xf
				public const long NextFree					= 0x000000a000000000;
			}

			/// <summary>
			/// Bits 0–19: a flag nibble at bits 16–19 above a 16-bit position. TypeNode and
			/// Hotkey_Key share bit 16 and are told apart only by the position kind.
			/// </summary>
			public abstract class PositionDetails
			{
				public const long Mask			= 0x00000000000fffff;
				public const long Flags			= 0x00000000000f0000;
				public const long PositionMask		= 0x000000000000ffff;
				
				// found in Element
				public const long TypeNode		= 0x0000000000010000;
				
				// found in MouseHotkey
				public const long	Hotkey_Key		= 0x0000000000010000;
				public const long	Hotkey_Action	= 0x0000000000020000;

				/// <summary>
				/// Twelve-bit type node id kept in bits 4–15, so ids above 0xfff are cut off.
				/// </summary>
				public const long TypeNodeMask	= 0x000000000000fff0;

				/// <summary>
				/// Configured input layout: bit 17 marks it, the event number sits in bits 12–15
				/// (0–15), the action in bits 6–11 (0–63) and the action data in bits 0–5 (0–63).
				/// </summary>
				public abstract class ConfiguredInput
				{
					public const long InputPosition		= 0x0000000000020000;
					public const long EventMask			= 0x000000000000f000;
					public const long ActionMask		= 0x0000000000000fc0;
					public const long ActionDataMask	= 0x000000000000003f;
				}
			}

			/// <summary>
			/// The input line occupies bits 16–35 (20 bits), overlapping the element number field,
			/// which input positions do not use.
			/// </summary>
			public abstract class InputPosition
			{
				public const long Mask						= 0x0000000fffffffff;
				public const long LineMask					= 0x0000000fffff0000;
			}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="lSetValue"></param>
		public VisualSourcePosition(long lSetValue)
		{
			_lSourcePosition = lSetValue;
		}

		/// <summary>
		/// constructor
		/// </summary>
		public VisualSourcePosition()
		{
		}
		/// <summary>
		/// constructor for element (instance) preparation in compile
		/// </summary>
		/// <param name="elemIndexOrID"></param>
		public static VisualSourcePosition GetCompilePositionForElement(VisualElemIndexOrID elemIndexOrID)
		{
			// Clamps the index or ID into short range because the element field holds 16 bits. For
			// example, 40000 becomes 32767 and -40000 becomes -32768.
			short ID;
			if (elemIndexOrID._iElemIndexOrID < Int16.MinValue)
				ID = Int16.MinValue;
			else if (elemIndexOrID._iElemIndexOrID > Int16.MaxValue)
				ID = Int16.MaxValue;
			else
				ID = (short)elemIndexOrID._iElemIndexOrID;
			// The ElementNumber setter also switches the kind to Element, since a fresh instance
			// has no element reference.
			return new VisualSourcePosition()
			{
				CompilePosition = true,
				ElementNumber = ID
			};
		}
		/// <summary>
		/// constructor for visu input preparation in compile
		/// </summary>
		/// <param name="iLine"></param>
		/// <returns></returns>
		public static VisualSourcePosition GetCompilePositionForInputLine(int iLine)
		{
			// Setting VisuInputLine sets the input kind again anyway; the line is stored at bits
			// 16–35.
			return new VisualSourcePosition()
			{
				CompilePosition = true,
				VisuInputdefinition = true,
				VisuInputLine = iLine
			};
		}
		/// <summary>
		/// Gives the hotkey kind code as start value and the element-number field as mask.
		/// </summary>
		public static void GetHotkeysRange(out long lStart, out long lMask)
		{
			lStart = ((long)Constants.GeneralPosition.HotkeyInput);
			lMask = ((long)Constants.ElementNumberMask);
		}
		public static void GetVisuInstantiationRange(out long lStart, out long lMask)
		{
			lStart = ((long)Constants.GeneralPosition.VisuInstantiation);
			lMask = ((long)Constants.ElementNumberMask);
		}
		#region IVisualSourcePosition Members

		public long Position
		{
			get
			{
				return _lSourcePosition;
			}
			set
			{
				_lSourcePosition = value;
			}
		}
		public bool CompilePosition								// compile positions: either src or warning
		{
			get
			{
				// Tests only that the Compile bit is present, not the whole nibble.
				return IsGeneralSettingSet(Constants.GeneralSettings.Compile);
			}
			set
			{
				// SetGeneralSetting clears the whole nibble, so Compile and Settings exclude each
				// other; setting either to false clears both.
				SetGeneralSetting(Constants.GeneralSettings.Compile, value);
			}
		}
		public void SetCompilePosition(bool bValue)
		{
			CompilePosition = bValue;
		}
		public bool SettingsPosition							// settings positions: find in edit mode only
		{
			get
			{
				return IsGeneralSettingSet(Constants.GeneralSettings.Settings);
			}
			set
			{
				SetGeneralSetting(Constants.GeneralSettings.Settings, value);
			}
		}

		public bool VisuInitMethod
		{
			get
			{
				return IsGeneralPositionSet(Constants.GeneralPosition.VisualizationInitMethod);
			}
			set
			{
				SetGeneralPosition(Constants.GeneralPosition.VisualizationInitMethod, value);
			}
		}
		public bool VisuUpdateMethod
		{
			get
			{
				return IsGeneralPositionSet(Constants.GeneralPosition.VisualizationUpdateMethod);
			}
			set
			{
				SetGeneralPosition(Constants.GeneralPosition.VisualizationUpdateMethod, value);
			}
		}
		public bool VisuInputdefinition
		{
			get
			{
				return IsGeneralPositionSet(Constants.GeneralPosition.VisualizationInput);
			}
			set
			{
				SetGeneralPosition(Constants.GeneralPosition.VisualizationInput, value);
			}
		}
		public bool HotkeyPosition
		{
			get
			{
				return IsGeneralPositionSet(Constants.GeneralPosition.HotkeyInput);
			}
			set
			{
				SetGeneralPosition(Constants.GeneralPosition.HotkeyInput, value);
			}
		}
		public bool IsInstantiationPosition
		{
			get
			{
				return IsGeneralPositionSet(Constants.GeneralPosition.VisuInstantiation);
			}
			set
			{
				SetGeneralPosition(Constants.GeneralPosition.VisuInstantiation, value);
			}
		}
		public bool IsHotkeyKeyPosition
		{
			get
			{
				// The flag nibble must equal Hotkey_Key exactly, so a nibble with both key and
				// action bits reads false here.
				return HotkeyPosition && IsPositionDetailSet(Constants.PositionDetails.Hotkey_Key);
			}
			set
			{
				// Does nothing unless the kind is hotkey; otherwise it replaces the flag nibble
				// and leaves bits 0–15 alone, and false clears the nibble.
				if (HotkeyPosition)
				{
					if (value)
						SetPositionDetail(Constants.PositionDetails.Hotkey_Key);
					else
						SetPositionDetail(0L);
				}
			}
		}
		public bool IsHotkeyActionPosition
		{
			get
			{
				return HotkeyPosition && IsPositionDetailSet(Constants.PositionDetails.Hotkey_Action);
			}
			set
			{
				if (HotkeyPosition)
				{
					if (value)
						SetPositionDetail(Constants.PositionDetails.Hotkey_Action);
					else
						SetPositionDetail(0L);
				}
			}
		}
		public bool IsVisuManagerGeneralPosition
		{
			get
			{
				return IsGeneralPositionSet(Constants.GeneralPosition.VisuManagerGeneral);
			}
			set
			{
				SetGeneralPosition(Constants.GeneralPosition.VisuManagerGeneral, value);
			}
		}
		/// <summary>The positions of the visual manager's settings (VisuManagerGeneralPosition); the enum was
		/// missing from the source: 1 is the position the manager gives its style check (VisualManagerObject).</summary>
		public enum VisuManagerPositionEnum : ushort
		{
			StyleProperty = 1
		}

		public ushort VisuManagerGeneralPosition
        {
            get
            {
				// Yields the low 16 bits. It does not check the kind, so callers test
				// IsVisuManagerGeneralPosition themselves.
				return (ushort)(_lSourcePosition &
					Constants.PositionDetails.Mask &
					Constants.PositionDetails.PositionMask);
            }
			set
			{
				// Replaces bits 0–15 but does not set the VisuManagerGeneral kind; that needs its
				// own setter call.
				_lSourcePosition &= ~Constants.PositionDetails.PositionMask;
				_lSourcePosition |= value;
			}
        }
		private bool IsPositionDetailSet(long lValue)
		{
			// Compares the whole flag nibble against the value rather than testing single bits.
			return ((_lSourcePosition & Constants.PositionDetails.Flags) == lValue);
		}
		private void SetPositionDetail (long lValue)
		{
			_lSourcePosition &= ~Constants.PositionDetails.Flags;
			_lSourcePosition |= (lValue & Constants.PositionDetails.Flags);
		}
		public bool ElementName
		{
			get
			{
				return IsGeneralPositionSet(Constants.GeneralPosition.ElementName);
			}
			set
			{
				SetGeneralPosition(Constants.GeneralPosition.ElementName, value);
			}
		}
		public void SetElementName(bool bValue)
		{
			ElementName = bValue;
		}
		public bool GeneratedCode								// compile output positions
		{
			get
			{
				// True for the init-method, update-method and Element kinds, which are the compile
				// output positions.
				return VisuInitMethod
					|| VisuUpdateMethod
					|| IsGeneralPositionSet(Constants.GeneralPosition.Element);
			}
		}
		public short ElementNumber								/* element number / ID */
		{
			get
			{
				// Casting the 16 bits back to short restores the sign: stored 0xFFFF reads back as
				// -1. A real -1 therefore cannot be told from "no element reference".
				if (IsElementReference())
					return (short)((_lSourcePosition & Constants.ElementNumberMask) >> 20);
				else
				    return -1;
			}
			set
			{
				// An existing element-reference kind (init, update, input, name) is kept; any
				// other kind, such as hotkey, is replaced by Element.
				if (!IsElementReference())
					SetGeneralPosition(Constants.GeneralPosition.Element, true);
				_lSourcePosition &= ~Constants.ElementNumberMask;
				// Masking to 16 bits keeps a negative short from spilling into the kind bits: -2
				// stores 0xFFFE << 20.
				_lSourcePosition |= (value & 0xFFFFL) << 20;
			}
		}
		public void SetElementNumber(short iElementIndexOrID)
		{
			ElementNumber = iElementIndexOrID;
		}
		public bool IsTypeNodePosition
		{
			get
			{
				// Requires a generated-code kind and bit 16 in the flag nibble.
				return (GeneratedCode && !HotkeyPosition) && ((_lSourcePosition & Constants.PositionDetails.TypeNode) != 0);
			}
			set
			{
				if (GeneratedCode && !HotkeyPosition)
				{
					// Clears all 20 detail bits, so any type node id written earlier is lost
					// before bit 16 is set.
					ErasePositionDetails();
					if (value)
						_lSourcePosition |= (Constants.PositionDetails.TypeNode);
				}
			}
		}
		public short TypeNodeId			// VisualizationInterface or ExecInterface
		{
			set
			{
				// -1 means no type node and clears the details through IsTypeNodePosition.
				if (value == -1)
				{
					IsTypeNodePosition = false;
					return;
				}
				IsTypeNodePosition = true;
				// Keeps 12 bits: 0x1234 is stored as 0x234 and reads back as 564.
				short shortVal = (short)(value & 0xfff);
				_lSourcePosition &= ~Constants.PositionDetails.TypeNodeMask;
				_lSourcePosition |= (long)((long)shortVal << 4);
			}
			get
			{
				if (IsTypeNodePosition)
					return (short)((_lSourcePosition & Constants.PositionDetails.TypeNodeMask) >> 4);
				else
					return -1;
			}
		}
		public void SetTypeNodeId(short id)
		{
			TypeNodeId = id;
		}
		public int VisuInputLine
		{
		   get
		    {
				// Returns the zero-based line from bits 16–35, or -1 for other kinds.
				if (VisuInputdefinition)
					return (int) ((_lSourcePosition & Constants.InputPosition.LineMask) >> 16);
				else
				    return -1;
		    }
		   set 
            {
				VisuInputdefinition = true;
				_lSourcePosition &= ~ Constants.InputPosition.LineMask;
				// Lines wrap at 20 bits: 0x100005 is stored as 5, and -1 is stored as 0xFFFFF
				// (1048575).
				_lSourcePosition |= ((long)value << 16) & Constants.InputPosition.LineMask; 
           	}
		}
		public bool ConfiguredInput
		{
			get
			{
				// Needs all three: the Compile setting, the ElementInput kind and bit 17.
				return CompilePosition
					&& IsGeneralPositionSet(Constants.GeneralPosition.ElementInput)
					&& ((_lSourcePosition & Constants.PositionDetails.ConfiguredInput.InputPosition) != 0);
			}
			set
			{
				if (CompilePosition)
				{
					// Does nothing without the Compile setting. It first erases the detail bits,
					// so the action, event and data fields start at zero.
					ErasePositionDetails();
					if (value)
					{
						// Setting false only erases details and leaves the ElementInput kind in
						// place.
						SetGeneralPosition(Constants.GeneralPosition.ElementInput, true);
						_lSourcePosition |= (Constants.PositionDetails.ConfiguredInput.InputPosition);
					}
				}
			}
		}
		public void SetConfiguredInput(bool bValue)
		{
			ConfiguredInput = bValue;
		}
		public int ConfiguredInputActionNr
		{
			get
			{
				if (ConfiguredInput)
					return (int)((_lSourcePosition & Constants.PositionDetails.ConfiguredInput.ActionMask) >> 6);
				else
					return -1;
			}
			set
			{
				// This setter only ORs bits in, so it relies on ConfiguredInput = true having
				// erased the field first; set ConfiguredInput before the three number properties.
				_lSourcePosition |= (long)(value & 63) << 6;
			}
		}
		public int ConfiguredInputEventNr
		{
			get
			{
				if (ConfiguredInput)
					return (int)((_lSourcePosition & Constants.PositionDetails.ConfiguredInput.EventMask) >> 12);
				else
					return -1;
			}
			set
			{
				_lSourcePosition |= (long)(value & 15) << 12;
			}
		}
		public int ConfiguredInputActionData
		{
			get
			{
				if (ConfiguredInput)
					return (int)(_lSourcePosition & 0x3f);
				else
					return -1;
			}
			set
			{
				_lSourcePosition |= (long) (value & 0x3f);
			}
		}


		#endregion
		#region ToString

		public override string ToString()
		{
			if (VisuInputdefinition)
				return string.Format (SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualSourcePosition_VisualizationInput_Pattern"), VisuInputLine + 1);
			else if (GeneratedCode)
				return string.Format(SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "VisualSourcePosition_ElementID_Pattern"), ElementNumber);
			else if (ConfiguredInput)
				return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualSourcePosition_ElementIDInput_Pattern"), ElementNumber);
			else if (ElementName)
				return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualSourcePosition_ElementIDName_Pattern"), ElementNumber);
			else if (HotkeyPosition)
				return Strings.VisualSourcePosition_Hotkey;
			else
				return string.Empty;
		}
		#endregion
		#region internal

		internal string PositionPragma
		{
			get
			{
				// Doubled braces escape to literal braces, so a value of 0x100000000000 yields "{p
				// 17592186044416}".
				return string.Format("{{p {0}}}", _lSourcePosition) ;
			}
		}

		#region internal settings overlays

		private bool IsGeneralSettingSet(long lVal)
		{
			// True only when every bit of lVal is present.
			return ((_lSourcePosition & lVal) == lVal);
		}
		private void SetGeneralSetting (long lVal, bool bSet)
		{
			_lSourcePosition &= ~(Constants.GeneralSettings.Mask);
			if (bSet)
				_lSourcePosition |= (lVal & Constants.GeneralSettings.Mask) ;
		}
		private bool IsGeneralPositionSet(long lValPos)
		{
			return ((_lSourcePosition & Constants.GeneralPosition.Mask) == lValPos);
		}
		private void SetGeneralPosition(long lValPos, bool bSet)
		{
			// Clears the whole code field first, so setting any kind to false removes whatever
			// kind was stored.
			_lSourcePosition &= ~(Constants.GeneralPosition.Mask );
			if (bSet)
				_lSourcePosition |= (lValPos & Constants.GeneralPosition.Mask);
		}
		private void ErasePositionDetails ()
		{
			// Clears bits 0–19 but keeps the element number and the kind.
			_lSourcePosition &= ~(Constants.PositionDetails.PositionMask |
				Constants.PositionDetails.Flags);
		}
		private bool IsElementReference()
		{
			// Five kinds carry an element number; input, hotkey, instantiation and visu-manager
			// positions do not.
			return IsGeneralPositionSet(Constants.GeneralPosition.VisualizationInitMethod)
				|| IsGeneralPositionSet(Constants.GeneralPosition.ElementInput)
				|| IsGeneralPositionSet(Constants.GeneralPosition.VisualizationUpdateMethod)
                || IsGeneralPositionSet(Constants.GeneralPosition.ElementName)
                || IsGeneralPositionSet(Constants.GeneralPosition.Element);
		}
		#endregion
		#endregion
		#region ICloneable Members

		public object Clone()
		{
			// The state is a single long, so the copy is fully independent of the original.
			return new VisualSourcePosition (_lSourcePosition);
		}
		#endregion
	}
}
