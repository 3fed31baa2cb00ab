/*
 * A step element that is also a container of action associations. Its mandatory attributes are
 * read through GetMandatoryAttribute, which throws when one is missing: minimum and maximum time,
 * main, entry and exit actions, and the initial-step flag. The step's generated variable is named
 * from its Name attribute and typed as SFCStepType, optionally prefixed by a namespace. Input
 * assistance offers action categories for the three action attributes and time categories for the
 * two time attributes.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.CommonUtility.GenericValue;

namespace PELTELOR.ElreVia.SFCObject
{
    [TypeGuid("{86EE92A2-D863-4136-BE27-82B36D84211C}")]
    [StorageVersion("3.3.0.0")]
    public class SFCStep : SFCContainer, ISFCStep
    {
        public ISFCAttribute MinTime
        {
            get
            {
                return GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_MINTIME);
            }
        }

        public ISFCAttribute MaxTime
        {
            get
            {
                return GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_MAXTIME);
            }
        }

        public ISFCAttribute MainAction
        {
            get
            {
                return GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_MAINACTION);
            }
        }

        public ISFCAttribute EntryAction
        {
            get
            {
                return GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_ENTRYACTION);
            }
        }

        public ISFCAttribute ExitAction
        {
            get
            {
                return GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_EXITACTION);
            }
        }

        /// <summary>
        /// Both accessors throw InvalidOperationException if the attribute is missing or its value
        /// is not a BOOL. The setter changes the existing value object in place.
        /// </summary>
        public bool InitStep
        {
            get
            {
                ISFCAttribute instance = GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_INITSTEP);
                IBoolValue value = instance.Value as IBoolValue;
                if (value == null)
                    throw new System.InvalidOperationException("Attribute InitStep is not of type BOOL");

                return value.TypedValue;
            }
            set
            {
                ISFCAttribute instance = GetMandatoryAttribute(SFCAttributeFactory.GUID_ATTRIBUTE_INITSTEP);
                IBoolValue org = instance.Value as IBoolValue;
                if (org == null)
                    throw new System.InvalidOperationException("Attribute InitStep is not of type BOOL");

                org.TypedValue = value;
            }
        }
                
        public override string VariableName
        {
            get 
            {
                // Unlike an action association, no underscore prefix is added; the identifier
                // comes straight from Common.GetIdentifier on the Name attribute.
                return Common.GetIdentifier(this.Name);     
            }
        }

        public override string GetVariableType(string stNamespace)
        {
            // For example, "Prog" gives "Prog.SFCStepType", and null or empty gives "SFCStepType".
            if (stNamespace != null && stNamespace.Length>0)
                return stNamespace+"."+GetVariableType(null);
            else
                return "SFCStepType";
        }

        public ISFCActionAssociation GetActionAssociation(int idx)
		{
			// Returns null if the child at idx is not an action association.
			return (Get(idx) as ISFCActionAssociation);
		}

		public void InsertActionAssociation(int idx, ISFCActionAssociation aa)
		{
			Insert(idx, aa);
		}

		public void AppendActionAssociation(ISFCActionAssociation aa)
		{
			Append(aa);
		}

        public void RemoveActionAssociation(int idx)
		{
			Remove(idx);
		}

		public int ActionCount
		{
			get
			{
				// Every child counts as an action, since all children share the one inherited
				// list.
				return Count;
			}
		}

		public override void Accept(ISFCElementVisitor sfcvisitor)
		{
			sfcvisitor.VisitStep(this);
		}

        public override PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] GetInputAssistantCategories(Guid guidAttribute)
        {
            // Attributes not matched here fall back to the base, which maps only the name
            // attribute.
            if (guidAttribute == SFCAttributeFactory.GUID_ATTRIBUTE_ENTRYACTION
                || guidAttribute == SFCAttributeFactory.GUID_ATTRIBUTE_EXITACTION
                || guidAttribute == SFCAttributeFactory.GUID_ATTRIBUTE_MAINACTION)
                return SFCItem.INPUT_ASSISTANT_CATEGORIES_ACTIONS;
            if(guidAttribute == SFCAttributeFactory.GUID_ATTRIBUTE_MINTIME
                || guidAttribute == SFCAttributeFactory.GUID_ATTRIBUTE_MAXTIME)
                return SFCItem.INPUT_ASSISTANT_CATEGORIES_TIMES;
            return base.GetInputAssistantCategories(guidAttribute);
        }
	}
}
