using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels
{
    /// <summary>
    /// This class compares the nodes of a tree table to restore the original sorting.
    /// </summary>
    internal sealed class AlarmSortingRestorer : IComparer
    {
        // data members
        private Dictionary<AlarmTreeTableNode, int> _mapNodesToSortFlag = null;


        /// <summary>
        /// Creates a new restorer for sorting according to the specified array of nodes.
        /// </summary>
        /// <param name="nodes">The nodes array to restore the sorting for.</param>
        internal AlarmSortingRestorer(AlarmTreeTableNode[] nodes)
        {
            // Each node's position in the given array becomes its sort key. A null array gives an
            // empty map, so every pair compares equal. A duplicate node makes Dictionary.Add throw
            // ArgumentException, and a null entry throws ArgumentNullException.
            _mapNodesToSortFlag = new Dictionary<AlarmTreeTableNode, int>();
            if (nodes != null)
            {
                for (int iNodeIndex = 0; iNodeIndex < nodes.Length; iNodeIndex++)
                {
                    _mapNodesToSortFlag.Add(nodes[iNodeIndex], iNodeIndex);
                }
            }
        }


        /// <summary>
        /// Compare method for IComparer at nodes of trees
        /// </summary>
        public int Compare(Object x, Object y)
        {
            AlarmTreeTableNode leftNode = (AlarmTreeTableNode)x;
            AlarmTreeTableNode rightNode = (AlarmTreeTableNode)y;

            int iResult = AlarmColumnComparer.EQUAL;

            int iSortValueLeft = 0;
            int iSortValueRight = 0;

            // Nodes missing from the snapshot get int.MaxValue. They sort after all known nodes
            // and equal to each other.
            if (!_mapNodesToSortFlag.TryGetValue(leftNode, out iSortValueLeft))
                iSortValueLeft = int.MaxValue;

            if (!_mapNodesToSortFlag.TryGetValue(rightNode, out iSortValueRight))
                iSortValueRight = int.MaxValue;

            if (iSortValueLeft < iSortValueRight)
                iResult = AlarmColumnComparer.LESS;
            else if (iSortValueLeft > iSortValueRight)
                iResult = AlarmColumnComparer.GREATER;
            else
                iResult = AlarmColumnComparer.EQUAL;

            return iResult;
        }
    }
}
