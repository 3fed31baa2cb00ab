using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Messages
{    
    /// <summary>
    /// Message category for alarm configuration editor errors. The constructor is private, so the
    /// only instance is the one Instance creates on first use.
    /// </summary>
    [TypeGuid("{BAF0BC39-FAFB-4369-9581-BF8B0A686070}")]
    internal sealed class AlarmManagementMessageCategory : IMessageCategory
    {
        #region References to other objects

        /// <summary>
        /// singleton instance
        /// </summary>
        private static AlarmManagementMessageCategory _instance;

        #endregion
        #region Constructors

        private AlarmManagementMessageCategory()
        {
        }
        #endregion
        #region IMessageCategory Members

        public string Text
        {
            get { return Strings.MessageCategory_Text; }
        }

        public Icon Icon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmConfigurationSmall.ico");
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// helper method for adding an error message of this category to the message storage
        /// </summary>
        /// <param name="stErrMsg"></param>
        /// <param name="iProjectHandle"></param>
        /// <param name="gdObject"></param>
        /// <param name="position"></param>
        internal static void AddErrorMessage(string stErrMsg, int iProjectHandle, Guid gdObject, EditorPosition position)
        {
            IMessageStorage messageStorage = SystemInstances.MessageStorage;
            IMessageCategory messageCategory = Instance;

            AlarmManagementMessage message = new AlarmManagementMessage();
            message.ProjectHandle = iProjectHandle;
            message.Severity = Severity.Error;
            // The text is stored as given, not passed through String.Format, so braces in it
            // need no escaping.
            message.Text = stErrMsg;
            message.ObjectGuid = gdObject;
            // The EditorPosition travels in Position as its numeric value, so it must be cast back
            // to EditorPosition when read.
            message.Position = (long)position;

            messageStorage.AddMessage(messageCategory, message);
        }

        #endregion

        #region private / internal properties

        /// <summary>
        /// accesses singleton 
        /// </summary>
        private static AlarmManagementMessageCategory Instance
        {
            get
            {
                if (_instance == null) _instance = new AlarmManagementMessageCategory();
                return _instance;
            }
        }

        #endregion
    }
}
