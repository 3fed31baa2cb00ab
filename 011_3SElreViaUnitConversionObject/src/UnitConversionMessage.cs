/*
 * Builds message-view entries for unit conversion, either as plain text tied to the primary
 * project or with a severity, object and position given by the caller, and reads the severity back
 * as the enum.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// derived from MessageStoraageMessage , mainly for Show messages in MessageView
    /// </summary>
    internal class UnitConversionMessage : MessageStorageMessage, IMessage, IMessage2
    {
        /// <summary>
        /// Uses Severity.Text, an empty object Guid and position 0; the project handle is -1 when
        /// no engine, project list or primary project is available.
        /// </summary>
        public UnitConversionMessage(string stText)
            : base(ProjectHandleIntern, Guid.Empty, stText, (int)Severity.Text, (short)IdentifierCategory.None, (long)0, (short)0)
		{}

		public UnitConversionMessage(string stText, Severity sev, Guid objGuid, int nProjectHandle, long lPosition)
            : base(nProjectHandle, objGuid, stText, (int)sev, (short)IdentifierCategory.None, lPosition, (short)0)
		{}

        public Severity Severity
        {
            get { return (Severity)this.SeverityInt; }
        }

        /// <summary>
        /// Each null check guards the next step of the chain, so a missing engine, project list or
        /// primary project gives -1 instead of an exception.
        /// </summary>
        private static int ProjectHandleIntern
        {
            get 
            {
                if (SystemInstances.Engine != null && SystemInstances.Engine.Projects != null
                    && SystemInstances.Engine.Projects.PrimaryProject != null)
                    return SystemInstances.Engine.Projects.PrimaryProject.Handle;
                else
                    return -1;
            }
        }
        #region IMessage interface members needed because of member name conflicts with MessageStorageReadMessage

        /// <summary>
        /// These forward to the base members, so the interface values are the ones passed to the
        /// base constructor.
        /// </summary>
        int IMessage.ProjectHandle
        {
            get { return base.ProjectHandle; }
        }

        Guid IMessage.ObjectGuid
        {
            get { return base.ObjectGuid; }
        }

        long IMessage.Position
        {
            get { return base.Position; }
        }

        short IMessage2.PositionOffset
        {
            get { return base.PositionOffset; }
        }

        short IMessage.Length
        {
            get { return base.Length; }
        }

        string IMessage.Text
        {
            get { return base.Text; }
        }

        #endregion
    }
}
