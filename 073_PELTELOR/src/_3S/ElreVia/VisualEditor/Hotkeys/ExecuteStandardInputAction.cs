using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{    
    /// <summary>
    /// Implementation of the hotkey action that executes standard 
    /// visualization actions (e.g. i/o actions, changing pages, executing c code).
    /// </summary>
    [TypeGuid("{18AF8FAB-67C9-47a8-83C5-9C17EB22167D}")]
    [StorageVersion("3.3.1.0")]
    public class ExecuteStandardInputAction : GenericObject2, IExecuteStandardAction
    {
        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("Action")]
        private IInputAction _inputAction;

        /// <summary>
        /// default ctor
        /// </summary>
        public ExecuteStandardInputAction()
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="action">the action that should be executed</param>
        /// <exception cref="ArgumentNullException">If parameter is null</exception>
        public ExecuteStandardInputAction(IInputAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            _inputAction = action;
        }


        /// <summary>
        /// see <see cref="IExecuteStandardAction.InputAction"/>
        /// </summary>
        public IInputAction InputAction
        {
            get
            {
                return _inputAction;
            }
            set
            {
                // Null is rejected here just as in the constructor.
                if (value == null)
                {
                    throw new ArgumentNullException("InputAction");
                }
                _inputAction = value;
            }
        }
    }
}
