/*
 * Supplies a message of the cross reference category that carries only text: its other fields are
 * fixed values that point at no project, object or position, and its text comes from a localized
 * format.
 */
using System;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    /// <summary>
    /// The last message of a cross reference listing: how many references of the name were found.
    /// </summary>
    internal class CountMessage : IMessage
    {
        private readonly int _nCount;
        private readonly string _stName;

        public CountMessage(int nCount, string stName)
        {
            _nCount = nCount;
            _stName = stName;
        }

        public string Text
        {
            // The localized format receives the count as argument 0 and the name as argument 1.
            get { return string.Format(CrossReferenceView.I18N("CountMessage"), _nCount, _stName); }
        }

        public Severity Severity
        {
            get { return Severity.Text; }
        }

        public int ProjectHandle
        {
            get { return -1; }
        }

        public Guid ObjectGuid
        {
            get { return Guid.Empty; }
        }

        public long Position
        {
            get { return -1; }
        }

        public short Length
        {
            get { return 0; }
        }
    }
}
