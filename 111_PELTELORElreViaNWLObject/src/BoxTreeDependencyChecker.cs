/*
 * Walks a box tree through boxes, assignments and demux inputs, and records whether any operand
 * expression starts with an underscore, then an ASCII letter, then a digit, and is at least four
 * characters long. The flag is exposed as UseIntermediateResults and only goes from false to true,
 * so it reports a match anywhere in the visited part of the tree. Mux, terminator and parallel
 * nodes are not descended into.
 */
namespace PELTELOR.ElreVia.NWLObject
{
    public class BoxTreeDependencyChecker:IBoxTreeVisitor4
    {

        #region members

        private bool _bUseIntermediateResults;

        #endregion

        #region constructors

        public BoxTreeDependencyChecker()
        {
            _bUseIntermediateResults=false;
        }
                
        #endregion

        #region IBoxTreeVisitor Members
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            if (ibto.Operand.OperandExpr!=null)
            {
                string stOperandExpr=ibto.Operand.OperandExpr;
                // Needs more than three characters, so "_a12" matches while "_a1" and "_ab1" do
                // not; only the first three characters are inspected.
                if (stOperandExpr.Length>3 && stOperandExpr [0]=='_' && 
                    ((stOperandExpr[1]>='A' && stOperandExpr[1]<='Z') || (stOperandExpr[1]>='a' && stOperandExpr[1]<='z')) &&
                    (stOperandExpr[2]>='0' && stOperandExpr[2]<='9'))
                {
                    _bUseIntermediateResults=true;
                }
            }
        }

        public void VisitBox(IBoxTreeBox ibtb)
        {
            IBoxTree[] aInputItems=ibtb.InputItemList;          
            for (int i = 0; i < aInputItems.Length; ++i)
            {
                // Null input slots are skipped rather than visited.
                if (aInputItems[i] != null) 
                {
                    aInputItems[i].Visit(this);
                }
            }            
        }

        public void VisitAssign(IBoxTreeAssign ibta)
        {
            if (ibta.RValue!=null)
            {
                ibta.RValue.Visit(this);
            }
        }
        #endregion
        #region public properties
        public bool UseIntermediateResults
        {
            get{return _bUseIntermediateResults;}
        }

        #endregion

        #region IBoxTreeVisitor2 Members

        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            if (ibtdm.Input!=null)
            {
                ibtdm.Input.Visit(this);
            }
        }

        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        #endregion

        #region IBoxTreeVisitor3 Members

        public void Visit(IBoxTreeTerminator ibtt)
        {
        }

        public void Visit(IBoxTreeParallel ibtp)
        {
        }

        #endregion
    }
}
