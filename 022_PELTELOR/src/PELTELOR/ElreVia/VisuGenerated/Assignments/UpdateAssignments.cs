/*
 * Collects the current online values of a set of update assignments into a Hashtable keyed by
 * assignment Id, and reduces their failures to a single error code. Values are taken only from
 * assignments whose online expression is in the Ok state and has a non-null value. Other states,
 * and explicit error assignments, feed the error code instead.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    internal sealed class UpdateAssignments 
    {
        IUpdateAssignment[] assignments;

        internal IUpdateAssignment[] Assignments
        {
            get { return assignments;  }
            set { assignments = value;  }
        }

        /// <summary>
        /// Erzeugt die Hashtable mit den Online-Werten
        /// </summary>
        /// <param name="updateAssignments">Array with assignments</param>
        /// <param name="globalContext">GlobalContext</param>
        /// <param name="errorHandling">IElementErrorHandling object</param>
        /// <param name="lErrorCode">out: error code</param>
        /// <returns>Hashtable of values</returns>
        static internal Hashtable GetAssignments(IUpdateAssignment[] updateAssignments, IGlobalContext globalContext, IElementErrorHandling errorHandling, out long lErrorCode)
        {
            // Zero means no error. The first failing expression sets the code, and later failing
            // expressions leave it unchanged.
            uint nErrorCode = 0u;
            Hashtable hashTable = new Hashtable();
            // A null array yields an empty table and error code 0.
            if (updateAssignments != null)
            {
                // Entries that are neither an error assignment nor an update assignment are
                // skipped.
                for (int i = 0; i < updateAssignments.Length; i++)
				{
                    // An error assignment overwrites any code already set, so the last one in the
                    // array wins over earlier failures of either kind.
                    if (updateAssignments[i] is ErrorUpdateAssignment)
                    {
                        ErrorUpdateAssignment errorUpdateAssignment = (ErrorUpdateAssignment) updateAssignments[i];
                        nErrorCode = errorUpdateAssignment.ErrorCode;
					}
					else if (updateAssignments[i] is UpdateAssignment)
                    {
					    VisuOnlineExpression visuOE = ((UpdateAssignment)updateAssignments[i]).VisuOnlineExpression;
                        VarRefState state = visuOE.State;
					    if (state == VarRefState.Ok)
					    {
                            IAssignment assignment = updateAssignments[i] ;
                            // Hashtable.Add throws ArgumentException when two Ok assignments share
                            // the same Id.
                            if(visuOE.Value != null)
                                // do not allow null values; otherwise one has in Hashtable a situation, that TypedValue == null
                                hashTable.Add(assignment.Id, visuOE.Value);
					    }
					    else if (nErrorCode == 0u)
					    {
					        // A captured creation exception is registered only when an error
					        // handler is given. Otherwise the code is derived from the state
					        // alone.
					        if (visuOE.CreationException != null && errorHandling != null)
					        {
					            nErrorCode = errorHandling.RegisterException(visuOE.CreationException);
					        }
					        else
                            {
                                nErrorCode = ElementErrorCodes.GetMonitoringErrorCode(state);
                            }
					    }
					}
				}
			}
		    lErrorCode = nErrorCode;
            return hashTable;
		}
    }
}
