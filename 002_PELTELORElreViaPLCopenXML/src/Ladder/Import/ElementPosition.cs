/*
 * Packs an element id and a position tag into one long, and takes them apart again. CombineId ORs
 * a position constant onto an id, and GetId masks the id back out. SplitId also masks, then
 * decides the position from the kind of graphical element whose LocalId equals the combined value.
 */
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.PLCopenXML.Ladder.Import
{
    internal abstract class ElementPosition
    {
        /// <summary>
        /// Position tags that CombineId adds to element ids. Several names share one value, for
        /// example Box and MuxInConnector, so a tag alone does not show which name produced it.
        /// </summary>
        public const long Text = 0L;
        public const long BoxInConnector = 17592186044416L;
        public const long BoxOutConnector = 35184372088832L;
        public const long OperandInConnector = 52776558133248L;
        public const long OperandOutConnector = 70368744177664L;
        public const long MainConnector = 87960930222080L;
        public const long MuxInConnector = 105553116266496L;
        public const long MuxOutConnector = 123145302310912L;
        public const long BarLeft = 140737488355328L;
        public const long BarRight = 158329674399744L;
        public const long Box = 105553116266496L;
        public const long Comment = 123145302310912L;
        public const long SymbolComment = 140737488355328L;
        public const long Address = 158329674399744L;
        public const long Monitoring = 175921860444160L;
        public const long SubNetwork = 193514046488576L;
        public const long Void = 211106232532992L;
        public const long Network = 0L;
        public const long NetworkTitle = 17592186044416L;
        public const long NetworkLabel = 35184372088832L;
        public const long DemuxLine = 17592186044416L;

        /// <summary>
        /// IdMask selects the id part and PositionMask the tag part. SplitId and GetId depend on
        /// them.
        /// </summary>
        private const long IdMask = 17592186044415L;
        private const long PositionMask = 263882790666240L;

        /// <summary>
        /// If id has bits inside the position mask, GetId and SplitId will not return it intact.
        /// </summary>
        public static long CombineId(long id, long idPosition)
        {
            return id | idPosition;
        }

        /// <summary>
        /// The masked position is only a starting value, because every path below overwrites it. A
        /// Contact gives SubNetwork, or Box when workingOnParallelTree is set. A Block gives
        /// BoxOutConnector. Any other element, or no element with a matching LocalId, gives 0.
        /// </summary>
        public static void SplitId(long idCombined, out long id, out long idPosition, List<GraphicalObjectBase> gobList, bool workingOnParallelTree)
        {
            id = idCombined & IdMask;
            idPosition = idCombined & PositionMask;
            // The lookup compares LocalId with the full combined value, not the stripped id, and
            // the first match wins.
            GraphicalObjectBase element = gobList.Where(x => (long)x.LocalId == idCombined).FirstOrDefault();
            if (element is Contact)
            {
                idPosition = SubNetwork;
                if (workingOnParallelTree)
                {
                    idPosition = Box;
                    return;
                }
            }
            else
            {
                if (element is Block)
                {
                    idPosition = BoxOutConnector;
                    return;
                }
                idPosition = 0L;
            }
        }

        public static long GetId(long idCombined)
        {
            return idCombined & IdMask;
        }
    }
}
