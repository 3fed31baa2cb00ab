using System;
using System.Collections;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// Turns the collected assignments into the table (id -> value) that an element's generic setter
    /// takes (SetValuesGeneric).
    /// </summary>
    internal sealed class AssignmentTools : IAssignmentTools
    {
        static readonly AssignmentTools s_instance = new AssignmentTools();

        internal static AssignmentTools Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The values of the initialize assignments by their id; a later assignment of the same id wins.
        /// </summary>
        public Hashtable GetAssignments(IAssignment[] assignments)
        {
            Hashtable hashTable = new Hashtable();
            if (assignments != null)
            {
                foreach (IAssignment assignment in assignments)
                {
                    hashTable[assignment.Id] = assignment.Value;
                }
            }
            return hashTable;
        }

        /// <summary>
        /// The current online values of the update assignments by their id, and the element's error code.
        /// </summary>
        public Hashtable GetAssignments(IUpdateAssignment[] updateAssignments, IGlobalContext globalContext, IElementErrorHandling errorHandling, out long lErrorCode)
        {
            return UpdateAssignments.GetAssignments(updateAssignments, globalContext, errorHandling, out lErrorCode);
        }
    }
}
