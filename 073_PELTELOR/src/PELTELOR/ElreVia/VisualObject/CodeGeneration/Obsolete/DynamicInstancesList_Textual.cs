/*
 * Resolves the textual instance expression for a pointer type node from the base class's pointer
 * and type tables.
 */
using System;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.VisualObject.ActionTable;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    internal class DynamicInstancesList_Textual : DynamicInstancesList_Base
    {
        internal DynamicInstancesList_Textual(
            CodeGenContext cgContext,
            ComplexElementInitialization_Base complexElementInit)
            : base(cgContext, complexElementInit)
        {
        }

        /// <summary>
        /// Returns null when node is null or either lookup yields null. A type with more than one
        /// instance is indexed: name inst, count 3, index 2 gives inst[2]; with count 1 the bare
        /// name is returned.
        /// </summary>
        public string GetInstance(IPointerTypeNode node)
        {
            if (node == null)
                return null;

            PointerNodeEntry entry = _pointerNodes[node];
            if (entry == null)
                return null;

            TypeEntry typeEntry = _typeEntries[entry.type];
            if (typeEntry == null)
                return null;

            if (typeEntry.count > 1)
                return string.Format("{0}[{1}]", typeEntry.name, entry.index);
            else
                return typeEntry.name;
        }
    }
}
