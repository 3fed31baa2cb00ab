/*
 * Represents an action association of an SFC step. It exposes the mandatory Qualifier attribute
 * and builds a generated variable name and type for the association. It dispatches visitors to
 * VisitActionAssociation and supplies input-assistant categories, picking the qualifier categories
 * only for the qualifier attribute.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
    [TypeGuid("{A94BB75D-5FB3-40ad-9D01-41D5B980784D}")]	
    [StorageVersion("3.3.0.0")]
    public class SFCActionAssociation : SFCElement, ISFCActionAssociation
	{
        public ISFCAttribute Qualifier
        {
            get
            {
                return GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_QUALIFIER);
            }
        }

        public override string VariableName
        {
            get
            {
                // The Name attribute is encoded and then prefixed with an underscore.
                return string.Format("_{0}", Common.EncodeIdentifier(this.Name));
            }
        }

        public override string GetVariableType(string stNamespace)
        {
            // With a non-empty namespace it recurses once with null to get the bare type, so "NS"
            // gives "NS.SFCActionType". A null or empty namespace returns the bare name.
            if (stNamespace != null && stNamespace.Length > 0)
                return stNamespace+"."+GetVariableType(null);
            else
                return "SFCActionType";
        }

        public override void Accept(ISFCElementVisitor sfcvisitor)
		{
			sfcvisitor.VisitActionAssociation(this);
		}

        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] InputAssistantCategories
        {
            get
            {
                return SFCItem.INPUT_ASSISTANT_CATEGORIES_ACTIONS;
            }
        }

        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] GetInputAssistantCategories(Guid guidAttribute)
        {
            // Only the qualifier attribute gets its own categories. Every other attribute falls
            // back to the base lookup, which maps the name attribute to this element's action
            // categories.
            if (guidAttribute == SFCAttributeFactory.GUID_ATTRIBUTE_QUALIFIER)
                return SFCItem.INPUT_ASSISTANT_CATEGORIES_QUALIFIERS;
            return base.GetInputAssistantCategories(guidAttribute);
        }
	}
}
