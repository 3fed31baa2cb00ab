// Part of the stand-in for the platform: the unit conversion editor that hosts a kind's control; the control's changes go through its undo manager.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionTypeControlHost
    {
        void ExecuteUndoAction(IUndoableAction action);

        void ExecuteCompoundUndoAction(IUndoableAction[] actions);
    }
}
