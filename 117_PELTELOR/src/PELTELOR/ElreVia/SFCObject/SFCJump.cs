/*
 * A jump element that adds no state to SFCElement. It dispatches visitors to VisitJump and reports
 * the jump input-assistant categories, which the base mapping also returns for its name attribute.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.CommonUtility.GenericValue;

namespace PELTELOR.ElreVia.SFCObject
{
    [TypeGuid("{7E39AC27-154F-419a-A255-6A6CF37D5ED0}")]
    [StorageVersion("3.3.0.0")]
    public class SFCJump : SFCElement, ISFCJump
    {
        public override void Accept(ISFCElementVisitor sfcvisitor)
        {
            sfcvisitor.VisitJump(this);
        }

        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get 
            {                
                return SFCItem.INPUT_ASSISTANT_CATEGORIES_JUMPS;
            }
        }
    }
}
