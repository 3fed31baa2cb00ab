/*
 * Lets the property view show and edit an input action attached to a visual element.
 * InputActionData bundles the action with its element and its event and action numbers, and the
 * property view hands it to the renderer and the editor as the node value. The renderer draws the
 * action's small icon and then its ToString text. The editor finds the factory for the action's
 * runtime type, gets an edit control from it, calls the action's Load in BeginEdit and its Save in
 * AcceptEdit. Renderer and editor are lazily created singletons returned by the two factory
 * classes, and the editor's type-to-factory map is filled from the plug-in cache on first use.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisualElem
{
	#region	class	InputActionData
	/// <summary>
	/// Helper class that presents Input Actios to the Property view
	/// </summary>
	public class InputActionData : IInputActionData
	{
		/// <summary>
		/// Stores the four arguments as given, without null checks; each one stays replaceable
		/// later through its property.
		/// </summary>
		public InputActionData(IInputAction action, IVisualElem elem, int eventNr, int actionNr)
		{
			_action		= action;
			_elem		= elem;
			_eventNr	= eventNr;
			_actionNr	= actionNr;
		} 
		#region IInputActionData Members

		public IInputAction InputAction
		{
			get
			{
				return _action;
			}
			set
			{
				_action = value;
			}
		}
		public IVisualElem VisualElem
		{
			get
			{
				return _elem;
			}
			set
			{
				_elem = value;
			}
		}
		public int EventNr
		{
			get
			{
				return _eventNr;
			}
			set
			{
				_eventNr = value;
			}
		}
		public int ActionNr
		{
			get
			{
				return _actionNr;
			}
			set
			{
				_actionNr = value;
			}
		} 
		#endregion

		private IInputAction _action;
		private IVisualElem _elem;
		private int _eventNr;
		private int _actionNr;
	}
	#endregion



	#region	class	GenericInputActionEditorFactory
	/// <summary>
	/// Editor factory for the generic of an input action
	/// </summary>
	public class GenericInputActionEditorFactory : IPropertyViewEditorFactory
	{
		/// <summary>
		/// Construtor
		/// </summary>
		public GenericInputActionEditorFactory()
		{
		}

		#region IPropertyViewEditorFactory Members
		/// <summary>
		/// Ignores the guid and returns the shared editor singleton, so all input action cells are
		/// edited by the same instance.
		/// </summary>
		public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
		{
			return GenericInputActionTreeTableViewEditor.GenericEditor;
		}
		#endregion
	}
	#endregion
	#region	class	GenericInputActionRendererFactory
	/// <summary>
	/// Editor factory for the generic of an input action
	/// </summary>
	public class GenericInputActionRendererFactory : IPropertyViewRendererFactory
	{
		/// <summary>
		/// Construtor
		/// </summary>
		public GenericInputActionRendererFactory()
		{
		}

		#region IPropertyViewEditorFactory Members
		/// <summary>
		/// Ignores the guid and returns the shared renderer singleton.
		/// </summary>
		public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
		{
			return GenericInputActionTreeTableViewRenderer.GenericRenderer;
		}
		#endregion
	}
	#endregion

	#region	class	GenericInputActionTreeTableViewRenderer
	/// <summary>
	/// Renderer for the  Input Action presentation in the Property view
	/// </summary>
	[TypeGuid("{107A5320-8231-4fc9-BD3E-4C34750BE843}")]
	public class GenericInputActionTreeTableViewRenderer : IPropertyViewRenderer
	{
		// lazy instantiation:
		// to avoid problem with initialization order of statics with static constructor,
		// even using BeforeFieldInit,
		// create singleton on demand in static method
		#region Public
		public static IPropertyViewRenderer GenericRenderer
		{
			get 
			{
				AssureSingletonCreated();
				return s_inputRenderer;
			}
		}

		/// <summary>
		/// Creates the renderer and the shared StringFormat in the same step, so an instance
		/// obtained through GenericRenderer finds _format ready when DrawCell or GetPreferredWidth
		/// use it.
		/// </summary>
		private static void AssureSingletonCreated()
		{
			if( s_inputRenderer == null )
			{
				s_inputRenderer = new GenericInputActionTreeTableViewRenderer();
				_format			= new StringFormat(StringFormat.GenericTypographic);
				_format.Alignment			= StringAlignment.Near;
				// Text is drawn on a single line, trailing spaces count toward the measured width,
				// and overflow ends in an ellipsis.
				_format.FormatFlags			= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
				_format.LineAlignment		= StringAlignment.Center;
				_format.Trimming			= StringTrimming.EllipsisCharacter;
			}
		}
		/// <summary>
		/// Returns the GUID of this renderer
		/// </summary>
		public static Guid Guid
		{
			get 
			{
				// Reads the TypeGuid attribute declared on this class; index 0 works because one
				// such attribute is applied.
				return ((TypeGuidAttribute)typeof(GenericInputActionTreeTableViewRenderer).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}
		#endregion

		static GenericInputActionTreeTableViewRenderer()
		{}

		#region IPropertyViewRenderer Members

		private Brush GetForeColorBrush(IPropertyViewNodeDescription nodeDescription, int nColumnIndex) 
		{
			// Returns a new brush on each call; DrawCell disposes it through a using block.
			return new SolidBrush(nodeDescription.ForeColor);
		}

		private Brush GetBackColorBrush(IPropertyViewNodeDescription nodeDescription, int nColumnIndex) 
		{
			// A transparent fill, so filling the text area leaves the background the view has
			// already painted.
			return new SolidBrush(Color.Transparent);
		}

		public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
		{
			if (nodeDescription == null)
				throw new ArgumentNullException("nodeDescription");
			if (g == null) 
				throw new ArgumentNullException("g");

			// A node value that is not InputActionData draws nothing.
			InputActionData cla = nodeDescription.Value as InputActionData;
			Rectangle r			= nodeDescription.Bounds;
			// draw the icon
			if (cla != null) 
			{
				// The icon comes from the factory registered for the action's runtime type; an
				// action type with no factory has no icon, and only its text is drawn.
				Icon icon	= GenericInputActionTreeTableViewEditor.GetActionSmallIcon(cla.InputAction);
				Image img	= icon != null ? icon.ToBitmap() : null;
				if (img != null) 
				{
					// The icon sits 2 pixels in from the left and is centred vertically: with a
					// 30-pixel row and a 16-pixel small icon, the top offset is (30 - 16) / 2 = 7.
					// ToBitmap makes a new bitmap, so it is disposed straight after drawing.
					g.DrawImageUnscaled(img, r.Left + 2, r.Top + (r.Height - SystemInformation.SmallIconSize.Height) / 2, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);					
					img.Dispose();
				}

				// draw the type informtion
				// string lit is sufficient
				String strLit = cla.InputAction.ToString();
				// The text area starts after the icon plus a 6-pixel gap. With 16-pixel icons,
				// bounds at X=100 and width 200 become X=122 and width 178. The shift happens even
				// when no icon was drawn, so text stays aligned across rows.
				r.X += SystemInformation.SmallIconSize.Width + 6;
				r.Width -= SystemInformation.SmallIconSize.Width + 6;
				if (strLit != null) 
				{
					using (Brush bkBrush = GetBackColorBrush(nodeDescription, nColumnIndex)) 
					{
						g.FillRectangle(bkBrush, r);
					}

					using (Brush brush = GetForeColorBrush(nodeDescription, nColumnIndex)) 
					{
						g.DrawString(strLit, (Font)nodeDescription.Font, brush, r, _format);
					}
				}
			}
		}

		/// <summary>
		/// The editable area skips the icon plus 4 pixels, which is two pixels less than the text
		/// offset used in DrawCell.
		/// </summary>
		public Rectangle GetEditableArea(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
		{
			Rectangle retVal = nodeDescription.Bounds;
			// adjust location
			// adjust length
			retVal.X += SystemInformation.SmallIconSize.Width + 4;
			retVal.Width -= SystemInformation.SmallIconSize.Width + 4;
			return retVal;
		}

		public int GetPreferredWidth(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
		{
			int nWidth = 0;
			if (nodeDescription == null)
				throw new ArgumentNullException("nodeDescription");
			if (g == null) 
				throw new ArgumentNullException("g");

			InputActionData cla = nodeDescription.Value as InputActionData;
			String strLit = cla.InputAction.ToString();
			if (strLit != null) 
			{
				// Measures with unlimited width (-1) and the same no-wrap format used for drawing.
				// The float width is truncated, then 1 and 2 pixels of padding are added.
				nWidth = (int)g.MeasureString(strLit, (Font)nodeDescription.Font, -1, _format).Width + 1;
				nWidth += 2;
			}

			// Adds the icon width and a 4-pixel gap. For example, text measuring 80.6 gives 80 + 1
			// + 2 = 83, plus 16 + 4 = 103. A null text yields just the icon width plus 4.
			return nWidth + SystemInformation.SmallIconSize.Width + 4;
		}

		public string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
		{
			if (nodeDescription == null)
				throw new ArgumentNullException("nodeDescription");
			InputActionData cla = nodeDescription.Value as InputActionData;
			// Returns the same text that DrawCell draws, which is the action's ToString.
			return cla.InputAction.ToString();
		}

		#endregion
		#region Private
		private static IPropertyViewRenderer s_inputRenderer;
		private static StringFormat _format;
		#endregion
	}
	#endregion

	#region	class	GenericInputActionTreeTableViewEditor
	/// <summary>
	/// Property view editor for InputActionData
	/// </summary>
	[TypeGuid("{7AB66CFE-0737-4d79-AFA8-C8104C7391B5}")]
	public class GenericInputActionTreeTableViewEditor : IPropertyViewEditor3
	{
		// lazy instantiation:
		// to avoid problem with initialization order of statics with static constructor, 
		// even using BeforeFieldInit,
		// create singleton on demand in static method
		#region Public
		/// <summary>
		/// Returns the generic editor
		/// </summary>
		public static IPropertyViewEditor GenericEditor
		{
			get 
			{
				AssureSingletonCreated();
				return s_inputEditor;
			}
		}
		/// <summary>
		/// Gets the guid of this editor
		/// </summary>
		public static Guid Guid
		{
			get 
			{
				return ((TypeGuidAttribute)typeof(GenericInputActionTreeTableViewEditor).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}
		/// <summary>
		/// Creates singleton, if necessary
		/// </summary>
		private static void AssureSingletonCreated()
		{
			// Creates the editor and the type-to-factory map together; the static lookups below
			// all call this first, so the map exists before it is read.
			if( s_inputEditor == null )
			{
				// construct the editor
				s_inputEditor = new GenericInputActionTreeTableViewEditor();

				// create the action controls
				_actionControlMap = new ControlByAction();
				// Registers each factory that AllInputActionFactories managed to create; factories
				// whose creation threw were already dropped there.
				IInputActionFactory[] ff = AllInputActionFactories;
				foreach (IInputActionFactory i in ff) 
				{
					_actionControlMap.AddFactory(i);
				}

			}
		}
		#endregion
		private static ControlByAction _actionControlMap = null;
		private static IPropertyViewEditor s_inputEditor = null;
		/// <summary>
		/// Returned as the name and the description when no factory is registered for an action's
		/// type.
		/// </summary>
		private static string UNDEFINEDACTION = "UndefinedAction";

		#region Action Controls
		/// <summary>
		/// Maps an action's runtime Type to the factory that produced it. The key is learned by
		/// asking each factory for a sample action.
		/// </summary>
		private class ControlByAction 
		{
			private System.Collections.Hashtable _htContent = new System.Collections.Hashtable();

			public void AddFactory(IInputActionFactory factory) 
			{
				if (factory == null)
					throw new ArgumentNullException("factory");

				// The key is the type of a sample action. A factory that returns null is not
				// registered, and when two factories create the same type, the later one replaces
				// the earlier.
				IInputAction action = factory.CreateInputAction();
				if (action != null) 
				{
					_htContent[action.GetType()] = factory;	
				}
			}

			/// <summary>
			/// Returns the factory for an action
			/// </summary>
			/// <param name="action"></param>
			/// <returns></returns>
			public IInputActionFactory GetFactory(IInputAction action) 
			{
				if (action == null)
					return null;
				// The lookup uses the exact runtime type, so a subclass of a registered action
				// type finds no entry and gets null.
				return (IInputActionFactory)_htContent[action.GetType()];
			}

			public Control GetControl(IInputAction action) 
			{
				if (action == null)
					return null;
				// Each call asks the factory for a fresh control.
				return GetFactory(action).CreateControl();
			}
		}
		#endregion

		#region Public
		/// <summary>
		/// Name of the action
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public static string GetActionName(IInputAction action) 
		{
			AssureSingletonCreated();
			// A null action also gets the undefined text, because GetFactory returns null for it.
			IInputActionFactory factory = _actionControlMap.GetFactory(action);
			if (factory != null)
				return factory.Name;
			else
				return UNDEFINEDACTION;
		}

		/// <summary>
		/// Description of the action
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public static string GetActionDescription(IInputAction action) 
		{
			AssureSingletonCreated();
			IInputActionFactory factory = _actionControlMap.GetFactory(action);
			if (factory != null)
				return factory.Description;
			else
				return UNDEFINEDACTION;
		}

		/// <summary>
		/// Small icon of the action
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public static Icon GetActionSmallIcon(IInputAction action)
		{
			AssureSingletonCreated();
			IInputActionFactory factory = _actionControlMap.GetFactory(action);
			if (factory != null)
				return factory.SmallIcon;
			else
				return null;
		}

		/// <summary>
		/// Large icon of the action
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public static Icon GetActionLargeIcon(IInputAction action) 
		{
			AssureSingletonCreated();
			IInputActionFactory factory = _actionControlMap.GetFactory(action);
			if (factory != null)
				return factory.LargeIcon;
			else
				return null;

		}
		#endregion

		#region IPropertyViewEditor3 Members

		public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (nodeDescription == null)
				throw new ArgumentNullException("nodeDescription");

			// This is a direct cast, unlike the renderer's as-cast: a node value of another type
			// throws InvalidCastException here.
			InputActionData cla = (InputActionData) nodeDescription.Value;

			// get the control
			Control result = _actionControlMap.GetControl(cla.InputAction);

			// Only controls that implement IInputActionControl, on nodes that also provide view
			// bounds, are styled, tagged and positioned. Other controls come back without a Tag,
			// which makes AcceptEdit return null for them.
			if (result is IInputActionControl && nodeDescription is IPropertyViewNodeDescription2) 
			{
				result.BackColor = System.Drawing.SystemColors.Control;
				result.ForeColor = nodeDescription.ForeColor;
				result.Font = (Font)nodeDescription.Font;
				// The Tag carries the data to AcceptEdit and ConvertToString, which read it from
				// the control rather than from the node.
				result.Tag = cla;
				((IInputActionControl)result).InitializeBounds(nodeDescription.Bounds, ((IPropertyViewNodeDescription2)nodeDescription).ViewBounds);
			}

			// load the input action
			cla.InputAction.Load(result, cla.VisualElem);
			return result;
		}

		public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
		{
			// Only controls tagged in BeginEdit are saved. Save writes the control's state into
			// the action, and the same InputActionData instance is returned as the node value.
			if (control.Tag is InputActionData)
			{
				InputActionData cla = (InputActionData)control.Tag;
				cla.InputAction.Save(control);
				return cla;
			}
			else
			{
				return null;
			}
		}

		public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
		{
			return false;
		}

		#endregion


		#region IPropertyViewEditor2 Members

		public void SetPositionOffset(long lPositionOffset, Control control)
		{
			// Offsets are forwarded only to controls that implement IInputActionControl; for any
			// other control GetPositionOffset reports 0.
			if (control is IInputActionControl)
				((IInputActionControl)control).SetPositionOffset(lPositionOffset, control);
		}

		public long GetPositionOffset(Control control)
		{
			long retVal = 0;
			if (control is IInputActionControl)
				retVal = ((IInputActionControl)control).GetPositionOffset(control);
			return retVal;
		}

		#endregion

		#region Private
		/// <summary>
		/// Get all input action factories
		/// </summary>
		private static IInputActionFactory[] AllInputActionFactories
		{
			get 
			{
				System.Collections.ArrayList arrList = new System.Collections.ArrayList();
				// Creates an instance for each type the plug-in cache lists under
				// IInputActionFactory. A guid whose creation throws is skipped silently, so the
				// remaining factories still load.
				foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IInputActionFactory).FullName, null)) 
				{
					try 
					{
						object o = ComponentManager.Singleton.CreateInstance(guid);
						arrList.Add(o);
					}
					catch {}
				}
				IInputActionFactory[] result = new IInputActionFactory[arrList.Count];
				// CopyTo into the typed array requires every created object to be an
				// IInputActionFactory.
				arrList.CopyTo(result);
				return result;
			}
		}
		#endregion

		#region IPropertyViewEditor3 Members


		/// <summary>
		/// Returns the control unchanged, so a button click leaves the edit state as it was.
		/// </summary>
		public Control PerformButtonClick(IWin32Window owner, Control control)
		{
			// nothing to do
			return control;
		}

		/// <summary>
		/// The action is changed only through its own control, never by typing text into the cell.
		/// </summary>
		public bool IsTextEditable(Control control)
		{
			return false;
		}
		#endregion

		#region IPropertyViewEditor3 Members


		public string ConvertToString(Control control)
		{
			InputActionData inputActionData = control != null ? control.Tag as InputActionData : null;
			// Returns empty text for a null or untagged control; otherwise the action's ToString,
			// the same text the renderer draws.
			return inputActionData == null ? string.Empty : inputActionData.InputAction.ToString();
		}

		/// <summary>
		/// Text input is ignored, which matches IsTextEditable returning false.
		/// </summary>
		public void ConvertFromString(string stText, Control control)
		{
		}

		#endregion

	}
	#endregion
}
