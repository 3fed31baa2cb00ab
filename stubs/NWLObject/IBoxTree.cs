// Part of the stand-in for the platform: the box trees of an FBD/LD network (operand, box,
// assignment, parallel branch, mux, demux, terminator) that part 111 implements.
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
    public enum OperationMode
    {
        Sequence,
        Parallel,
        IfThenMany
    }

    public interface IBoxTree : INWLItem, IInput
    {
        void Visit(IBoxTreeVisitor ibtv);

        bool IsOperand();

        IFlags Flags { get; }

        void ClearID();

        void SetInputTree(int iIndex, IBoxTree ibtTree);
    }

    public interface IBoxTreeOperand : IBoxTree
    {
        IOperand Operand { get; }
    }

    public interface IBoxTreeAssign : IBoxTree
    {
        IBoxTree RValue { get; set; }

        IOutputItemList Outputs { get; }
    }

    public interface IBoxTreeTerminator : IBoxTree
    {
        IBoxTree Input { get; }
    }

    public interface IBoxTreeMux : IBoxTree
    {
        int VarId { get; set; }

        IBoxTreeBox Merger { get; }

        int InputIndex { get; }
    }

    public interface IBoxTreeDemux : IBoxTree
    {
        int VarId { get; set; }

        IBoxTree Input { get; }
    }

    public interface IBoxTreeParallel : IBoxTree
    {
        IBoxTree[] Trees { get; }

        OperationMode Mode { get; set; }

        IBoxTree Input { get; }

        IBoxTree GetTree(int i);

        void Set(int i, IBoxTree ibt);

        void Append(IBoxTree ibt);

        void Insert(int i, IBoxTree ibt);

        void Remove(int i);

        void RemoveAll();
    }

    public interface IBoxTreeBox : IBoxTree, IBoxTreeMerger
    {
        string BoxType { get; set; }

        Operator CallType { get; set; }

        IOperand Instance { get; }

        IOutputItemList Outputs { get; }

        new IBoxTree[] InputItemList { get; }

        void AppendInputItem(IBoxTree ibt);

        void InsertInputItem(int i, IBoxTree ibt);

        void RemoveInputItem(int i);

        IParamList InputParams { get; }

        IParamList OutputParams { get; }
    }

    public interface IBoxTreeBox2 : IBoxTreeBox
    {
        int MinInputPinCount { get; }

        int MaxInputPinCount { get; }

        int MinOutputPinCount { get; }

        int MaxOutputPinCount { get; }

        bool EnEnoPossible { get; }
    }

    public interface IBoxTreeBox3 : IBoxTreeBox2
    {
        IFlags2[] InputFlags { get; }

        void SetInputFlag(int nIndex, IFlags2 flags);

        void ReplaceInput(int nIndex, IBoxTree ibt);
    }

    public interface IBoxTreeBox4 : IBoxTreeBox3
    {
    }

    public interface IBoxTreeBox5 : IBoxTreeBox4
    {
        bool? En { get; set; }

        bool? Eno { get; set; }

        bool Ordinary { get; }
    }

    public interface IBoxTreeBox6 : IBoxTreeBox5
    {
        bool EnEno { get; }
    }
}
