using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>Initializes an input action that shows a dialog when the trigger is actuated at runtime.</summary>
    [TypeGuidAttribute("{34C88520-F488-4CA7-8382-57B033C01C6F}")]
    public class InputBoxInputActionFactory : IInputActionFactory2, IInputActionFactory
    {
        /// <summary>
        /// Determines whether the factory accepts the specified visual element 
        /// </summary>
        /// <param name="elem">current visual element</param>
        /// <param name="stEvent">The event which occurred, e.g. device variable exchange
        /// </param>
        /// <returns>true : the factory accepts the <paramref name="elem"/>
        /// </returns>
        public bool IsAvailable(IVisualElem elem, string stEvent)
        {
            // Delegates with the element-function condition, so this overload accepts only a
            // non-null element and ignores stEvent.
            return IsAvailable(elem, InputActionCondition.InputActionConditionIfElementfunction, stEvent);
        }

        /// <summary>
        /// Large pict for the factory
        /// </summary>
        /// <returns>pict</returns>
        public Icon LargeIcon
        {
            // There is no separate large picture; both sizes return the same small icon.
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// description for the input action
        /// </summary>
        /// <returns>Name of the action</returns>
        public string Description
        {
            get
            {
                // The text is looked up through the engine resource manager by the Strings type
                // and key, so renaming the key breaks the lookup.
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputBoxInput_Description");
            }
        }

        /// <summary>
        /// Name of the factory
        /// </summary>
        /// <returns>Name</returns>
        public string Name
        {
            get
            {
                return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InputBoxInput_Name");
            }
        }

        /// <summary>
        /// Creates the configuration control for the factory
        /// </summary>
        /// <returns>control that configures the action when the action is created</returns>
        public Control CreateControl()
        {
            return new InputBoxInputControl();
        }

        /// <summary>
        /// creates an instance of the action
        /// </summary>
        public IInputAction CreateInputAction()
        {
            return new InputBoxInputAction();
        }

        /// <summary>
        /// Small pict for the factory
        /// </summary>
        /// <returns>pict</returns>
        public Icon SmallIcon
        {
            get { return InputIcons.InputBoxSmallIcon; }
        }

        /// <summary>
        /// Returns category of the factory
        /// </summary>
        /// <returns></returns>
		public string Category
		{
			// An empty category, not null.
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets the type of the action this factory produces
		/// </summary>
		/// <returns></returns>
        public Type GetActionType()
		{
			// Must name the same type that CreateInputAction instantiates.
			return typeof(InputBoxInputAction);
        }
        #region IInputActionFactory2 Members

        /// <summary>
        /// Determines whether the factory accepts the specified visual element 
        /// </summary>
        /// <param name="elem">current visual element</param>
        /// <param name="condition">When should the action be called</param>
        /// <param name="stEvent">The event which occurred, e.g. device variable exchange
        /// </param>
        /// <returns>true : the factory accepts the <paramref name="elem"/>
        /// </returns>
        public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)
        {
			// Only Always accepts without an element, and IfElementfunction needs one. Unknown,
			// Deployment and any other value are rejected.
			switch (condition)
			{
				case InputActionCondition.InputActionConditionUnknown:
					return false;
				case InputActionCondition.InputActionConditionIfElementfunction:
					return elem != null;
				case InputActionCondition.InputActionConditionAlways:
					return true;
				case InputActionCondition.InputActionConditionDeployment:
					return false;
                default :
                    return false;
			}
        }

        #endregion
    }

	/// <summary>
	/// Creates an action to write an operating system variable.
	/// </summary>
    internal class WriteVariableInputActionCreator : IWriteVariableInputActionCreator, IInputActionCreator
	{
		#region IWriteVariableInputActionCreator Members
		/// <summary>
		/// Gets or sets the variable
		/// </summary>
		public string Variable
		{
			get { return _variable; }
			set { _variable = value; }
			}
		private string _variable;

		/// <summary>
		/// Gets or sets the type of a text input control
		/// </summary>
		public string InputType
		{
			get { return _inputType; }
			set
			{
				// Null or empty falls back to "Edit", so the getter never returns null or empty.
				// "Edit" is also the initial value.
				if (String.IsNullOrEmpty(value))
				{
					_inputType = "Edit";
				}
				else
				{
					_inputType = value;
				}
			}
		}
		private string _inputType = "Edit";

		/// <summary>
		/// Gets or sets a value indicating whether the text output variable is used.
		/// </summary>
		public bool UseTextoutputVariable
		{
			get { return _useTextOutputVar; }
			set { _useTextOutputVar = value; }
		}
		/// <summary>
		/// The text output variable is used unless a caller turns it off.
		/// </summary>
		private bool _useTextOutputVar = true;

        /// <summary>
        /// Gets or sets the minimum input value.
        /// </summary>
        public string MinimumValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }
        /// <summary>
        /// Minimum and maximum stay strings and are passed on unparsed; no range check happens
        /// here.
        /// </summary>
        private string _minValue;

        /// <summary>
        /// Gets or sets the maximum input value.
        /// </summary>
        public string MaximumValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }
        private string _maxValue;

        /// <summary>
        /// Gets or sets the dialog title.
        /// </summary>
        public string DialogTitle
        {
            get { return _dialogTitle; }
            set { _dialogTitle = value; }
        }
        private string _dialogTitle;

        /// <summary>
        /// Gets or sets a value indicating whether the password charactes are used for the edit.
        /// </summary>
        public bool PasswordInput
        {
            get { return _passwordInput; }
            set { _passwordInput = value; }
        }
        private bool _passwordInput;

		#endregion

		#region IInputActionCreator Members
		/// <summary>Creates the input action initialized based on the settings of this instance.</summary>
		/// <returns></returns>
		public IInputAction CreateInputAction()
		{
			// The argument order must match the InputBoxInputAction constructor. Values are copied
			// at call time, so later changes to this creator leave existing actions unchanged.
			return new  InputBoxInputAction(_useTextOutputVar, _variable, _inputType,_minValue,_maxValue,_dialogTitle, _passwordInput);
		}
		#endregion
	}
}
