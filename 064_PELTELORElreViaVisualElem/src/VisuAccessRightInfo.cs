using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Implements IVisuAccessRightInfo
    /// </summary>
    [TypeGuid("{DDA8FB5A-E974-4696-9C31-85AED5B08E18}")]
    [StorageVersion("3.5.2.0")]
    public class VisuAccessRightInfo : PELTELOR.ElreVia.Core.Objects.GenericObject2, IVisuAccessRightInfo
    {
        /// <summary>
        /// Points to the group name in a string
        /// </summary>        
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("GroupName")]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Structural)]
        [StorageVersion("3.5.2.0")]
        private string _groupName = String.Empty;

        /// <summary>
        /// Contains the id from UserGroup
        /// </summary>        
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Structural)]
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("GroupId")]
        [StorageVersion("3.5.2.0")]
        private int _groupId = -1;

        /// <summary>
        /// Contains the rights for that group
        /// </summary>        
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("AccessRight")]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Structural)]
        [StorageVersion("3.5.2.0")]
        private VisuAccessRightType _accessRight;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public VisuAccessRightInfo()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public VisuAccessRightInfo(string stGroupName, int iId, VisuAccessRightType eAccessRight)
        {
            // The name is stored as given, including null. The GroupName setter, by contrast,
            // ignores null.
            _groupName = stGroupName;
            _groupId = iId;
            _accessRight = eAccessRight;
        }

        #region IVisuAccessRightInfo Members

        /// <summary>
        /// Name of the usergroup
        /// </summary>
        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                // A null value is ignored and the previous name kept, so this setter never stores
                // null.
                if (value != null)
                    _groupName = value;
            }
        }
        /// <summary>
        /// Id of the usergroup
        /// </summary>
        public int GroupId
        {
            get
            {
                return _groupId;
            }
            set
            {
                _groupId = value;
            }
        }
        /// <summary>
        /// Accessright (R, RW, off, on)
        /// </summary>
        public VisuAccessRightType AccessRight
        {
            get
            {
                return _accessRight;
            }
            set
            {
                _accessRight = value;
            }
        }

        #endregion
        /// <summary>
        /// Implements an explicit Tostring method
        /// </summary>
        /// <returns>String representation of this object.</returns>
        public override string ToString()
        {
            string stValue = String.Empty;

            // An empty group name marks the default entry, and its rights are not shown. For a
            // group named Operators the result is "Operators rights are set: " followed by the
            // enum member name.
            if (_groupName == String.Empty)
                stValue = "Defaultsettings";
            else
            {
                stValue = _groupName;
                stValue += " rights are set: ";
                stValue += _accessRight.ToString();
            }
            return stValue;
        }
    }
}
