using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using VisuGenerated = PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// External visu library content: Represents a factory for <see cref="ChangeLanguageInputAction" />.
    /// </summary>
    [TypeGuid("{3DBB0386-31B1-4f27-8FF8-C6C6653F90A8}")]
    public class ChangeLanguageInputActionFactory : IInputActionFactory2
    {
        #region IInputActionFactory2 Members
        /// <summary>
        /// Name of this input action.
        /// </summary>
        public string Name
        {
            get { return PELTELOR.ElreVia.VisualElem.Strings.ChangeLanguageInput_Name; }
        }

        /// <summary>
        /// Description of this input action.
        /// </summary>
        public string Description
        {
            get { return PELTELOR.ElreVia.VisualElem.Strings.ChangeLanguageInput_Description; }
        }

        /// <summary>
        /// Category of this input action.
        /// </summary>
        public string Category
        {
            get
            {
                // An empty category means the action is not grouped.
                return String.Empty;
            }
        }

        /// <summary>
        /// Gets the small icon of input action.
        /// </summary>
        public Icon SmallIcon
        {
            // The icon is loaded from an embedded resource by its full name. LargeIcon returns
            // this same icon.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ChangeLanguageSmall.ico"); }
        }

        /// <summary>
        /// Gets the large icon of input action.
        /// </summary>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        /// <summary>
        /// Determines whether this input action is available on a given visualization element.
        /// </summary>
        /// <param name="elem">Visualization element.</param>
        /// <param name="stEvent">Event to test for or String.Empty for any event.</param>
        /// <returns>True if available, otherwise false.</returns>
        public bool IsAvailable(IVisualElem elem, string stEvent)
        {
            // The action is offered on every element and for every event. The overload that takes
            // a condition below also ignores it.
            return true;
        }

        /// <summary>
        /// Creates a new control for editing the input action.
        /// </summary>
        /// <returns>Control, not null.</returns>
        public Control CreateControl()
        {
            // A new control is created on each call. Load and Save accept only this type.
            ChangeLanguageInputActionControl control = new ChangeLanguageInputActionControl();
            return control;
        }

        /// <summary>
        /// Creates a new input action.
        /// </summary>
        /// <returns>Input action, not null.</returns>
        public IInputAction CreateInputAction()
        {
            return new ChangeLanguageInputAction();
        }

        #endregion

        #region IInputActionFactory Members

        /// <summary>
        /// Determines whether this input action is available on the given visualization element and event.
        /// </summary>
        /// <param name="elem">Visualization element.</param>
        /// <param name="condition">Condition.</param>
        /// <param name="stEvent">Event to test for or <c>String.Empty</c> for any event. </param>
        /// <returns>True if available, otherwise false.</returns>
        public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)
        {
            return true;
        }

        #endregion

        #region IInputActionFactory2 Members

        /// <summary>
        /// Gets the <see cref="Type" /> of the input action this factory creates.
        /// </summary>
        /// <returns>Type of the created input action.</returns>
        public Type GetActionType()
        {
            // This must match the type that CreateInputAction returns.
            return typeof(ChangeLanguageInputAction);
        }

        #endregion
    }
}
