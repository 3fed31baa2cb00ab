
/*
 * A transition element whose generated variable is always of type BOOL. Its variable name is kept
 * in a field set through SetVariableName. Once a spare transition has been set, the name is taken
 * from that transition instead.
 */
namespace PELTELOR.ElreVia.SFCObject
{
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{4ECB29E8-A90A-4646-84AC-2FF54215AB29}")]
    [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.3.0.0")]
    public class SFCTransition : SFCElement, ISFCTransition
    {
        /// <summary>
        /// Read by VariableName only while no spare transition is set.
        /// </summary>
        [PELTELOR.ElreVia.Core.Objects.StorageVersion("3.4.0.0")]
        [PELTELOR.ElreVia.Core.Objects.DefaultSerialization("VariableName")]
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Deep)]
        protected  string _stVariableName;

        /// <summary>
        /// When non-null, VariableName delegates to this transition. Setting it back to null
        /// restores the stored name.
        /// </summary>
        [PELTELOR.ElreVia.Core.Objects.DefaultDuplication(PELTELOR.ElreVia.Core.Objects.DuplicationMethod.Deep)]
        ISFCTransition _sfcTransSpare;

        internal void SetSpareTransition(ISFCTransition sfcTransSpare)
        {
            this._sfcTransSpare = sfcTransSpare;
        }

        public override string VariableName
        {
            get 
            {
                if(this._sfcTransSpare != null)
                    return this._sfcTransSpare.VariableName;
                else
                    return this._stVariableName;
            }
        }

        internal void SetVariableName(string st)
        {
            this._stVariableName = st;
        }

        public override void Accept(ISFCElementVisitor sfcvisitor)
		{
			sfcvisitor.VisitTransition(this);
		}

        public override string GetVariableType(string stNamespace)
        {
            // Ignores stNamespace, so the type is BOOL with or without a namespace.
            return "BOOL";
        }

        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get 
            {
                return SFCItem.INPUT_ASSISTANT_CATEGORIES_TRANS;
            }
        }
    }
}
