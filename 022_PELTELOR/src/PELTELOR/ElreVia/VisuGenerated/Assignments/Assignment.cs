/*
 * Holds one assignment of a value to an element member, together with its id, path, source
 * position and type. Initialize fills all of these except ExactType, which is set on its own.
 * CreateCopy builds an equal assignment around a different value.
 */
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// An initialize assignment of a visual element: the value for the member with the given id and
    /// complete path, as the type node collectors find it.
    /// </summary>
    [DebuggerDisplay("Assignment: {_stCompletePath} = {_value}")]
    public class Assignment : IAssignment3
    {
        /// <summary>
        /// This is the key under which AssignmentTools.GetAssignments files Value, and it can still
        /// be changed after Initialize.
        /// </summary>
        long _lId;
        object _value;
        string _stCompletePath;
        bool _bExpressionAllowed;
        long _lSourcePosition;
        string _stType;
        /// <summary>
        /// Initialize does not set this, so it stays null until the ExactType setter runs.
        /// </summary>
        string _stExactType;

        public void Initialize(long lId, object value, string stCompletePath, bool bExpressionAllowed, long lSourcePosition, string stType)
        {
            _lId = lId;
            _value = value;
            _stCompletePath = stCompletePath;
            _bExpressionAllowed = bExpressionAllowed;
            _lSourcePosition = lSourcePosition;
            _stType = stType;
        }

        public object Value
        {
            get { return _value; }
        }

        public long Id
        {
            get { return _lId; }
            set { _lId = value; }
        }

        public string CompletePath
        {
            get { return _stCompletePath; }
            set { _stCompletePath = value; }
        }

        public bool ExpressionAllowed
        {
            get { return _bExpressionAllowed; }
        }

        public long SourcePosition
        {
            get { return _lSourcePosition; }
        }

        public string Type
        {
            get { return _stType; }
        }

        public string ExactType
        {
            get { return _stExactType; }
            set { _stExactType = value; }
        }

        /// <summary>
        /// The same assignment (id, path, type) with another value.
        /// </summary>
        public virtual IAssignment CreateCopy(object value)
        {
            // The copy is a new object rather than a clone, which is why UpdateAssignment
            // overrides this method to attach its own online expression.
            Assignment copy = new Assignment();
            copy.Initialize(_lId, value, _stCompletePath, _bExpressionAllowed, _lSourcePosition, _stType);
            // This is copied apart from Initialize because Initialize has no parameter for it;
            // without this line the copy would lose its exact type.
            copy._stExactType = _stExactType;
            return copy;
        }
    }
}
