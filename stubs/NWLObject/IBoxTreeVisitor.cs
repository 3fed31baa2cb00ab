// Part of the stand-in for the platform: the visitors of the box trees and of the items of a
// network-language implementation, which part 111's walkers, checkers and snippet providers implement.
namespace PELTELOR.ElreVia.NWLObject
{
    public interface IBoxTreeVisitor
    {
        void VisitOperand(IBoxTreeOperand ibto);

        void VisitBox(IBoxTreeBox ibtb);

        void VisitAssign(IBoxTreeAssign ibta);
    }

    public interface IBoxTreeVisitor2 : IBoxTreeVisitor
    {
        void VisitDemux(IBoxTreeDemux ibtdm);

        void VisitMux(IBoxTreeMux ibtm);
    }

    public interface IBoxTreeVisitor3 : IBoxTreeVisitor2
    {
        void Visit(IBoxTreeTerminator ibtt);
    }

    public interface IBoxTreeVisitor4 : IBoxTreeVisitor3
    {
        void Visit(IBoxTreeParallel ibtp);
    }

    public interface INWLItemVisitor : IBoxTreeVisitor4
    {
        void Visit(INWLImplementationObject impl);

        void Visit(INetwork inw);

        void Visit(IILStatement iILStatement);

        void Visit(IOperand iop);
    }

    public interface INWLItemVisitor2 : INWLItemVisitor
    {
    }
}
