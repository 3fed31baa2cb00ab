using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject;
using System;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualEditor.Hotkeys
{
    /// <summary>
    /// Standard implementation of hotkey input which can be added as input to a <see cref="IHotkeysConfiguration"/>
    /// </summary>
    [TypeGuidAttribute("{B36C4830-66BB-4798-AA52-839AA91713F0}")]
    [StorageVersion("3.3.1.0")]
    public class HotkeyInput : GenericObject2, IHotkeyInput2
    {
        #region Serialized members
        /// <summary>
        /// Serialized Property
        /// </summary>        
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("Id")]
        private long _lBaseId;

        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("Key")]
        private Hotkey _hotKey;

        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("ActionToExecute")]
        private IHotkeyAction _action;

        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.5.3.0"),
        DefaultDuplication(DuplicationMethod.Relevant),
        DefaultSerialization("AccessRights"),
        StorageDefaultValue(null)]
        private List<IVisuAccessRightHotkeyInfo> _accessRights;

        /// <summary>
        /// Serialized property
        /// </summary>
        [StorageVersion("3.3.1.0"), DefaultDuplication(DuplicationMethod.Relevant), DefaultSerialization("VisuElemId")]
        private int _iElementId = -1;
        #endregion
        
        /// <summary>
        /// default ctor
        /// </summary>
        public HotkeyInput()
        {

        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="lBaseId">see <see cref="IHotkeyInput.Id"/></param>
        /// <param name="hotKey">a Hotkey</param>
        /// <param name="iOptElementId">element id</param>
        /// <exception cref="ArgumentNullException">If the hotkey is null</exception>
        public HotkeyInput(long lBaseId, Hotkey hotKey, int iOptElementId)
        {
            if (hotKey == null)
            {
                throw new ArgumentNullException("hotKey");
            }
            _lBaseId = lBaseId;
            _hotKey = hotKey;
            _iElementId = iOptElementId;
        }

        /// <summary>
        /// see <see cref="IHotkeyInput.Id"/>. Setting the property is
        /// internal, because the id is configured by the hotkeys configuration object
        /// using the function <see cref="IHotkeysConfiguration.SetHotkeyInputId"/>
        /// </summary>
        public long Id
        {
            get { return _lBaseId; }
            // Internal so that id changes stay under the control of
            // HotkeyConfiguration.SetHotkeyInputId, which enforces uniqueness and range.
            internal set { _lBaseId = value; }
        }

        /// <summary>
        /// see <see cref="IHotkeyInput.Hotkey"/>
        /// </summary>
        public IHotkey Hotkey
        {
            get { return _hotKey; }
        }

        /// <summary>
        /// see <see cref="IHotkeyInput.InputAction"/>
        /// </summary>
        public IHotkeyAction InputAction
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

        /// <summary>
        /// see <see cref="IHotkeyInput.ElementId"/>
        /// </summary>
        public int ElementId
        {
            get
            {
                return _iElementId;
            }
            set
            {
                _iElementId = value;
            }
        }

        /// <summary>
        /// see <see cref="IHotkeyInput2.AccessRights"/>
        /// </summary>
        public List<IVisuAccessRightHotkeyInfo> AccessRights
        {
            get
            {
                return _accessRights;
            }

            set
            {
                if (_accessRights == null)
                {
                    _accessRights = new List<IVisuAccessRightHotkeyInfo>();
                }
                _accessRights = value;
            }
        }
    }
}
