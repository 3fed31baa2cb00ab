/*
 * Describes the toggle-variable input action and creates it: a localized name and description from
 * resources, an icon, an empty category, and the matching action and editor control. Both
 * IsAvailable overloads accept any element and event, so the action is offered everywhere.
 * GetActionType returns the type that CreateInputAction instantiates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VisualElemStrings = PELTELOR.ElreVia.VisualElem.Strings;
using VisuGenerated = PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem
{
    [TypeGuid("{FE580EE8-3FC9-4610-A8C3-5866318034E1}")]
    public class ToggleVarInputActionFactory : IInputActionFactory2, IInputActionFactory
    {
        #region IInputActionFactory Members

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ToggleVarInput_Name");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ToggleVarInput_Description");
            }
        }

        public string Category
        {
            get
            {
                return string.Empty;
            }
        }

        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.VarInputSmall.ico");
            }
        }

        public Icon LargeIcon
        {
            // Reuses the small icon.
            get { return SmallIcon; }
        }

        public bool IsAvailable(IVisualElem elem, String stEvent)
        {
            return true;
        }

        /// <summary>
        /// The action's Load and Save throw unless they are given this control type.
        /// </summary>
        public Control CreateControl()
        {
            return new ToggleVarInputActionControl();
        }

        public IInputAction CreateInputAction()
        {
            return new ToggleVarInputAction();
        }
        #endregion

        #region IInputActionFactory2 Members

        public bool IsAvailable(IVisualElem elem, InputActionCondition condition, String stEvent)
        {
            return true;
        }

        public Type GetActionType()
        {
            return typeof(ToggleVarInputAction);
        }

        #endregion
    }
}
