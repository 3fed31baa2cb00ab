using System;
using System.Drawing;
using PELTELOR.ElreVia.VisuGenerated;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Creates input actions responsible for changing the active frame
    /// </summary>
    [TypeGuid("{93D9172B-13C9-4BDB-A583-6601CC4E36C7}")]
    public class FrameSelectionChangeInputActionFactory : IInputActionFactory2, IInputActionFactory, IFrameSelectionChangeInputActionCreator, IInputActionCreator
    {
        private FrameSelectionConfigurationType _type;
        private ILocalFrameSelectionChange _localConfiguration;
        private IGlobalFrameSelectionChange _globalConfiguration;

        #region IInputActionFactory Members

        /// <summary>
        /// Gets whether the input action factory is currently available.
        /// </summary>
        /// <param name="elem">The element calling this factory.</param>
        /// <param name="stEvent">The event within the element.</param>
        /// <returns>true if the input action is available, false otherwise</returns>
        public bool IsAvailable(IVisualElem elem, string stEvent)
        {
            // This overload ignores the element and the event and always reports the action as
            // available.
            return true;
        }

        /// <summary>
        /// Gets the large icon to be displayed in the input actions list.
        /// </summary>
        public Icon LargeIcon
        {
            // The small icon is reused as the large one.
            get { return SmallIcon; }
        }

        /// <summary>
        /// Gets the description of the input action factory.
        /// </summary>
        public string Description
        {
            get { return Strings.FrameSelectionInput_Description; }
        }

        /// <summary>
        /// Gets the name of the input action factory.
        /// </summary>
        public string Name
        {
            get { return Strings.FrameSelectionInput_Name; }
        }

        /// <summary>
        /// Gets the name of the category the input action shall be assigned to (empty string = no category - then the action is added to the top level node)
        /// </summary>
        public string Category
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Creates a control that will be used to modify the properties of the
        /// input action created using the <c>CreateInputAction</c> method.
        /// </summary>
        /// <returns>
        /// A Windows Forms control that will be used to modify the 
        /// input action.
        /// </returns>
        public Control CreateControl()
        {
            return new FrameSelectionControl();
        }

        /// <summary>
        /// Creates the input action.<BR/>
        /// The object returned also has to support the <c>IInputAction</c> interface.
        /// </summary>
        /// <returns>A newly created input action.</returns>
        public IInputAction CreateInputAction()
        {
            // The configured constructor is used as soon as either configuration is set; otherwise
            // the action starts with no selection and default global settings. The settings stay
            // in the factory, so every action created afterwards gets the same configuration until
            // they are changed.
            if (null != _localConfiguration || null != _globalConfiguration)
            {
                return new FrameSelectionChangeInputAction(_type, _localConfiguration, _globalConfiguration);
            }
            else
            {
                return new FrameSelectionChangeInputAction();
            }
        }

        /// <summary>
        /// Gets the icon to be used in the input action list
        /// </summary>
        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ExecuteSmall.ico");
            }
        }
        #endregion

        #region IInputActionFactory2 Members

        /// <summary>
        /// Gets whether the input action factory is currently available.
        /// </summary>
        /// <param name="elem">The element calling this factory, may be null</param>
        /// <param name="condition">The available visualization conditions</param>
        /// <param name="stEvent">The event within the element</param>
        /// <returns>true if the input action is available, false otherwise</returns>
        public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)
        {
            // Unlike the older overload, no action is offered for the None condition or for any
            // condition not listed here.
            switch (condition)
            {
                case InputActionCondition.EveryVisualization:
                case InputActionCondition.ObjectOnly:
                case InputActionCondition.SingletonVisualization:
                    return true;
                case InputActionCondition.None:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the type of the action produced by this factory.
        /// </summary>
        /// <returns>Type of this factory's action.</returns>
        public Type GetActionType()
        {
            return typeof(FrameSelectionChangeInputAction);
        }
        #endregion

        #region IFrameSelectionChangeInputActionCreator Members

        /// <summary>
        /// Get or sets the type of the frame selection
        /// </summary>
        public FrameSelectionConfigurationType Type
        {
            get
            {
                // Read by CreateInputAction only when a local or global configuration is also set.
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Get or sets the configuration of the local frame selection
        /// </summary>
        public ILocalFrameSelectionChange LocalConfiguration
        {
            get
            {
                return _localConfiguration;
            }
            set
            {
                _localConfiguration = value;
            }
        }

        /// <summary>
        /// Get or sets the configuration of the global frame selection
        /// </summary>
        public IGlobalFrameSelectionChange GlobalConfiguration
        {
            get
            {
                return _globalConfiguration;
            }
            set
            {
                _globalConfiguration = value;
            }
        }
        #endregion
    }
}
