using System;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// the CombinedId of IElementPosition (an additional GOBlock Id)
    /// contains the real item Id (i.e. box id, operand connector id, etc.) 
    /// and describes the position type (i.e. Main, Text, OpIn, ...)
    /// 
    /// Format: Id2253462360 (63 bit) 
    /// real item Id: 2 ^ 44, type: 2 ^ 45 - 2 ^ 48
    /// </summary>
    abstract class NWLElementPosition
    {
        public const long Text = 0;
        /// <summary>
        /// Each type is a multiple of 2^44 = 0x1000_0000_0000, so types 1 to 14 occupy bits 44 to
        /// 47 and item ids must stay below 2^44.
        /// </summary>
        public const long BoxInConnector = 16 * (1L << 40);         // 16*(1L<<40) == 2 ^ 44
        public const long BoxOutConnector = 2 * BoxInConnector;
        public const long OperandInConnector = 3 * BoxInConnector;
        public const long OperandOutConnector = 4 * BoxInConnector;
        public const long MainConnector = 5 * BoxInConnector;       // connector on the left side of the tree
        public const long Box = 6 * BoxInConnector;
        public const long Comment = 7 * BoxInConnector;
        public const long SymbolComment = 8 * BoxInConnector;
        public const long Address = 9 * BoxInConnector;
        public const long Monitoring = 10 * BoxInConnector;
        public const long SubNetwork = 11 * BoxInConnector;
        public const long Void = 12 * BoxInConnector;
        public const long OperandIn = 13 * BoxInConnector;
        public const long OperandOut = 14 * BoxInConnector;
        // Network positions always refer to a network's Id property
        public const long Network = 0;                              // network shape at the left
        /// <summary>
        /// Network positions reuse the low type values: Network equals Text, NetworkTitle equals
        /// BoxInConnector, and NetworkLabel equals BoxOutConnector. The type alone cannot tell them
        /// apart; the kind of id they are combined with decides.
        /// </summary>
        public const long NetworkTitle = BoxInConnector;            // network's title
        public const long NetworkLabel = BoxOutConnector;           // network's label (top right)
        // the item itself, no element of it; the wire into it
        public const long NoElement = Text;
        public const long Wiring = 15 * BoxInConnector;

        // combine real item id with position type
        public static long Combine(long idItem, long positionType)
        {
            // Example: Combine(5, Box) = 5 | 6*2^44 = 0x0000_6000_0000_0005. An item id of 2^44 or
            // more would spill into the type bits.
            return idItem | positionType;
        }

        // split combined id 
        public static void Split(long idCombined, out long idElement, out long positionType)
        {
            // Bits above 47 are dropped by both masks.
            idElement = idCombined & (BoxInConnector - 1);                  // 0x00000FFFFFFFFFFF
            positionType = idCombined & (15 * BoxInConnector);              // 0x0000F00000000000
        }

        public static long GetItemId(long idCombined)
        {
            return idCombined & (BoxInConnector - 1);                   // 0x00000FFFFFFFFFFF
        }

        public static long GetPositionType(long idCombined)
        {
            return idCombined & (15 * BoxInConnector);                  // 0x0000F00000000000
        }
    }
}
