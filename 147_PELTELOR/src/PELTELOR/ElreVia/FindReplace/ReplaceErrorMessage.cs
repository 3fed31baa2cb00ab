/*
 * Reports an occurrence that could not be replaced as an error message tied to the object's stub
 * and project; the reason is inserted into a resource format string each time Text is read.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.FindReplace
{
    [TypeGuid("{8EC418EF-9091-4108-BB45-8273CCA6C9BB}")]
    public class ReplaceErrorMessage : IMessage
    {
        private IMetaObjectStub _mos = null;
        private string _stReason = null;

		/// <summary>
		/// Needed for History.
		/// </summary>
		public ReplaceErrorMessage() { }

        /// <summary>
        /// Only the stub is checked; the reason may be null.
        /// </summary>
        public ReplaceErrorMessage(IMetaObjectStub mos, string stReason)
        {
            if (mos == null)
                throw new ArgumentNullException("mos");

            _mos = mos;
            _stReason = stReason;
        }

        #region IMessage Members

        public short Length
        {
            get 
            {
                return 0;
            }
        }

        public long Position
        {
            get
            {
                // Position -1 and zero length give the message no location within the object's
                // content.
                return -1;
            }
        }

        public Severity Severity
        {
            get 
            {
                return Severity.Error;
            }
        }

		/// <summary>
		/// For serialization.
		/// </summary>
		public Guid ObjectGuid
		{
			get
			{
				return _mos.ObjectGuid;
			}
		}

        public short PositionOffset
        {
            get 
            {
                return 0;
            }
        }

        public string Text
        {
            get 
            { 
                // The reason is the format's only argument, {0}.
                string stFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "OccurrenceCouldNotBeReplaced");
                return string.Format(stFormat, _stReason);
            }
        }

        public int ProjectHandle
        {
            get 
            { 
                return _mos.ProjectHandle; 
            }
        }
        #endregion
    }
}
