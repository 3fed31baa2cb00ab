// Part of the stand-in for the platform: an operand of a network (its expression, type, comment,
// address, flags), the IL statement and the lists of outputs and parameters that part 111 implements.
namespace PELTELOR.ElreVia.NWLObject
{
    public interface IOperand : INWLItem, ISplitPoint
    {
        string OperandExpr { get; set; }

        string Type { get; set; }

        string Comment { get; set; }

        string SymbolComment { get; set; }

        string Address { get; set; }

        IFlags Flags { get; }

        bool IsLValue { get; set; }

        bool Boolean { get; set; }
    }

    public interface IOperand2 : IOperand
    {
    }

    public interface IOperand3 : IOperand2
    {
        void Accept(INWLItemVisitor visitor);
    }

    public interface IILStatement : INWLItem
    {
        string Operator { get; set; }

        string PreFix { get; set; }

        IOperand Operand { get; set; }

        string PostFix { get; set; }
    }

    public interface IOutputItemList
    {
        IOperand[] List { get; }

        void AppendOutputItem(IOperand iop);

        void InsertOutputItem(int i, IOperand iop);

        void RemoveOutputItem(int i);
    }

    public interface IParamList
    {
        string[] Names { get; }

        string[] Types { get; }

        bool SetType(string st, string stType);

        void AppendParam(string st, string stType);

        void InsertParam(int i, string st, string stType);

        void RemoveParam(int i);
    }
}
