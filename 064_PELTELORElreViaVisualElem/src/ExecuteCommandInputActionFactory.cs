/*
 * Registers the execute-command input action with the host under a fixed TypeGuid. It supplies a
 * localized name and description from the engine's resource manager and an embedded icon, and
 * creates both the editing control and the ExecuteCommandInputAction it edits. Both availability
 * overloads return true whatever element, condition or event is passed, so the action is offered
 * everywhere.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualPaintCommands;


namespace PELTELOR.ElreVia.VisualElem
    {
    [TypeGuid("{3B0725DB-F6C2-404d-9122-55DA535C5065}")]
    public class ExecuteCommandInputActionFactory : IInputActionFactory2, IInputActionFactory
        {
        #region IInputActionFactory Members
        public string Name
            {
            get
                {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
                    "ExecuteCommandInput_Name");
                }
            }

        public string Description
            {
            get
                {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
                    "ExecuteCommandInput_Description");
                }
            }

        public string Category
            {
            get
                {
                // No category is given. An empty string is returned rather than null.
                return String.Empty;
                }
            }

        public Icon SmallIcon
            {
            get
                {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), 
                    "PELTELOR.ElreVia.VisualElem.Resources.ExecuteSmall.ico");
                }
            }

        public Icon LargeIcon
            {
            get
                {
                // No separate large icon exists; the small icon is reused.
                return this.SmallIcon;
                }
            }

        public bool IsAvailable(IVisualElem elem, string stEvent)
            {
            return true;
            }

        public Control CreateControl()
            {
            // Each call creates a new control whose command list is set later through its
            // ExecuteCommandList property.
            ExecuteCommandInputActionControl ucControl = new ExecuteCommandInputActionControl();
            return ucControl;
            }

        #endregion
        #region IInputActionFactory2 Members
        public IInputAction CreateInputAction()
            {
            return new ExecuteCommandInputAction();
            }

        public bool IsAvailable(IVisualElem elem, InputActionCondition condition, string stEvent)
            {
            return true;
            }

        public System.Type GetActionType()
            {
            // Must name the same type that CreateInputAction instantiates.
            return typeof(ExecuteCommandInputAction);
            }
        #endregion
        }
    }
