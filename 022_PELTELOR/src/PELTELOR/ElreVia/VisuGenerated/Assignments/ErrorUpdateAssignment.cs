/*
 * Represents an element member whose update failed, by its error code and source position. It has
 * no value, path or online expression, so Value is null, CompletePath is empty and the monitoring
 * calls do nothing.
 */
using System;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// Stands for an element member that can't be updated: it carries the error code registered for
    /// it, which UpdateAssignments.GetAssignments reports for the element.
    /// </summary>
    public class ErrorUpdateAssignment : IUpdateAssignment, IErrorUpdateAssignment
    {
        uint _uiErrorCode;
        long _lSourcePosition;
        /// <summary>
        /// Initialize leaves this at zero; the owner sets it through Id.
        /// </summary>
        long _lId;

        public void Initialize(uint uiErrorCode, long lSourcePosition, IVisualizationData visualizationData)
        {
            _uiErrorCode = uiErrorCode;
            _lSourcePosition = lSourcePosition;
        }

        internal uint ErrorCode
        {
            get { return _uiErrorCode; }
        }

        internal long SourcePosition
        {
            get { return _lSourcePosition; }
        }

        public object Value
        {
            get { return null; }
        }

        public long Id
        {
            get { return _lId; }
            set { _lId = value; }
        }

        public string CompletePath
        {
            get { return string.Empty; }
        }

        public IAssignment CreateCopy(object value)
        {
            // The value argument is dropped: the copy keeps the error code, the position and the
            // id, so it still reports the same error.
            ErrorUpdateAssignment copy = new ErrorUpdateAssignment();
            copy._uiErrorCode = _uiErrorCode;
            copy._lSourcePosition = _lSourcePosition;
            copy._lId = _lId;
            return copy;
        }

        /// <summary>
        /// This is empty because there is no online expression to resume or suspend.
        /// </summary>
        public void ResumeMonitoring()
        {
        }

        public void SuspendMonitoring()
        {
        }
    }
}
