/*
 * Creates ChangeVisuInputAction objects and their editing controls. Before CreateInputAction is
 * called, a caller can preset the type, visu name and expression through write-only properties.
 * Those presets are kept in fields and passed to the full constructor only when they describe a
 * usable action; otherwise the parameterless constructor is used. Name, description and icons are
 * fixed, and both IsAvailable overloads accept every element, condition and event.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Factory for 'Change Visu' input-action.
	/// </summary>
	[TypeGuid( "{63A2CC67-9085-41BD-BF46-97F0908EFD56}" )]
	public class ChangeVisuInputActionFactory: IInputActionFactory2, IChangeVisuInputActionCreator
	{
		#region IInputActionFactory Members
		/// <summary>
		/// Presets written by the Type, Assign and AssignExpression setters. Their getters throw,
		/// so these fields are the only record of what was set.
		/// </summary>
		private ChangeVisuType _type;
		private string _stAssign;
		private string _stAssignExpression;

		/// <summary>
		/// <see cref="IInputActionFactory.IsAvailable(IVisualElem,string)"/>
		/// </summary>
		public bool IsAvailable( IVisualElem elem, string stEvent )
		{
			return true;
		}

		/// <summary>
		/// <see cref="IInputActionFactory.LargeIcon"/>
		/// </summary>
		public Icon LargeIcon
		{
			// The large icon reuses the small one.
			get { return SmallIcon; }
		}

		/// <summary>
		/// <see cref="IInputActionFactory.Description"/>
		/// </summary>
		public string Description
		{
			get { return Strings.ChangeVisu_Description; }
		}

		/// <summary>
		/// <see cref="IInputActionFactory.Name"/>
		/// </summary>
		public string Name
		{
			get { return Strings.ChangeVisu_Name; }
		}

		/// <summary>
		/// <see cref="IInputActionFactory.CreateControl"/>
		/// </summary>
		public Control CreateControl()
		{
			return new ChangeVisuInputActionControl();
		}

		/// <summary>
		/// <see cref="IInputActionFactory.CreateInputAction"/>
		/// </summary>
		public IInputAction CreateInputAction()
		{
			// A name, an expression, or the Next or Previous type is enough to use the full
			// constructor. For example, Assignment with no name and no expression takes the
			// parameterless constructor, leaving the name null.
			if ( !string.IsNullOrEmpty( _stAssignExpression ) || !string.IsNullOrEmpty( _stAssign ) || ChangeVisuType.Next == _type || ChangeVisuType.Previous == _type )
				return new ChangeVisuInputAction( _type, _stAssign, _stAssignExpression );
			return new ChangeVisuInputAction();
		}
		#endregion

		#region IInputActionFactory2 Members
		/// <summary>
		/// <see cref="IInputActionFactory2.SmallIcon"/>
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon( GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ExecuteSmall.ico" );
			}
		}

		/// <summary>
		/// <see cref="IInputActionFactory.Category"/>
		/// </summary>
		public string Category
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// <see cref="IInputActionFactory2.IsAvailable(IVisualElem,InputActionCondition,string)"/>
		/// </summary>
		public bool IsAvailable( IVisualElem elem, InputActionCondition condition, string stEvent )
		{
			return true;
		}

		/// <summary>
		/// <see cref="IInputActionFactory2.GetActionType"/>
		/// </summary>
		public Type GetActionType()
		{
			// Reports the concrete type that CreateInputAction returns.
			return typeof( ChangeVisuInputAction );
		}
		#endregion

		/// <summary>
		/// <see cref="IChangeVisuInputActionCreator.Type"/>
		/// </summary>
		public ChangeVisuType Type
		{
			get { throw new Exception( "The method or operation is not implemented." ); }
			set { _type = value; }
		}

		/// <summary>
		/// <see cref="IChangeVisuInputActionCreator.Assign"/>
		/// </summary>
		public string Assign
		{
			get { throw new Exception( "The method or operation is not implemented." ); }
			set { _stAssign = value; }
		}

		/// <summary>
		/// <see cref="IChangeVisuInputActionCreator.AssignExpression"/>
		/// </summary>
		public string AssignExpression
		{
			get { throw new Exception( "The method or operation is not implemented." ); }
			set { _stAssignExpression = value; }
		}
	}
}
