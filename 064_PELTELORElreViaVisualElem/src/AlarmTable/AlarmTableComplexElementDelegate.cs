/*
 * Supplies an alarm table element with its priority range, alarm group and class filters, filter
 * criterion and visible row count. It reads named members of the visual element it was bound to,
 * and falls back to a fixed default whenever a member is missing, null or of an unexpected type.
 * Initialize must be called first, because every member reader goes through the stored element.
 * Application lookups go either to the object manager for a given project handle or to a
 * configuration evaluator that is created on first use and shared by all instances.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElem.AlarmTable
{
    [TypeGuid("{7BCD4C55-FDB9-4143-8DC7-7E77FF1F8352}")]
    public sealed class AlarmTableComplexElementDelegate : IAlarmTableComplexElementDelegate3
    {
        #region Private

        /// <summary>
        /// Set only by Initialize; every private reader dereferences it, so calling a member-based
        /// getter before Initialize throws a NullReferenceException.
        /// </summary>
        private IVisualElem _visuElem;

        /// <summary>
        /// Marker meaning "no restriction"; GetAllValue exposes it so callers can compare filter
        /// results against it, and it is the default alarm class filter.
        /// </summary>
        private const string ALL_VALUE = "__All";

        private static readonly Guid APPLICATION_CONFIGURATION_EVALUATOR = new Guid("{A5C89243-982C-48A0-A732-871B6E664B87}");

        /// <summary>
        /// Shared by all instances; stays null until the property below first succeeds in creating
        /// it.
        /// </summary>
        private static IApplicationConfigurationEvaluator s_ApplicationConfigurationEvaluator;

        /// <summary>
        /// Creates the evaluator on first access and reuses it afterwards; if the component manager
        /// returns nothing or an object of another type, the field stays null and the next access
        /// tries again.
        /// </summary>
        private static IApplicationConfigurationEvaluator ApplicationConfigurationEvaluator
        {
            get
            {
                if (s_ApplicationConfigurationEvaluator == null)
                {
                    s_ApplicationConfigurationEvaluator = (ComponentManager.Singleton.CreateInstance(APPLICATION_CONFIGURATION_EVALUATOR) as IApplicationConfigurationEvaluator);
                }
                return s_ApplicationConfigurationEvaluator;
            }
        }

        /// <summary>
        /// Accepts only a value boxed exactly as byte; a member holding an int 5, for example,
        /// yields the default, because unboxing needs the exact type.
        /// </summary>
        private byte GetVisualElemMemberUSIntValue(string stMember, byte byDefaultValue)
        {
            byte toReturn = byDefaultValue;

            IVisualElemMember visuElemMem = _visuElem.GetVisualElemMember(stMember);

            if (visuElemMem != null && visuElemMem.Value != null && visuElemMem.Value is byte)
            {
                toReturn = (byte)visuElemMem.Value;
            }
            return toReturn;
        }

        /// <summary>
        /// Unlike the byte reader, this converts any non-null value with Convert.ToInt16, so an int
        /// 30 gives 30, while a value outside -32768..32767 throws OverflowException and a
        /// non-numeric string throws FormatException.
        /// </summary>
        private short GetVisualElemMemberIntValue(string stMember, short sDefaultValue)
        {
            short toReturn = sDefaultValue;

            IVisualElemMember visuElemMem = _visuElem.GetVisualElemMember(stMember);

            if (visuElemMem != null && visuElemMem.Value != null)
            {
                toReturn = Convert.ToInt16(visuElemMem.Value);
            }
            return toReturn;
        }

        /// <summary>
        /// Returns the member value only when it is boxed as bool; any other type gives the
        /// default.
        /// </summary>
        private bool GetVisualElemMemberBoolValue(string stMember, bool bDefaultValue)
        {
            bool toReturn = bDefaultValue;

            IVisualElemMember visuElemMem = _visuElem.GetVisualElemMember(stMember);

            if (visuElemMem != null && visuElemMem.Value != null && visuElemMem.Value is bool)
            {
                toReturn = (bool)visuElemMem.Value;
            }
            return toReturn;
        }

        /// <summary>
        /// Only string values are taken; an empty string is returned as is and does not fall back
        /// to the default.
        /// </summary>
        private string GetVisualElemMemberSTRINGValue(string stMember, string stDefaultValue)
        {

            string toReturn = stDefaultValue;

            IVisualElemMember visuElemMem = _visuElem.GetVisualElemMember(stMember);

            if (visuElemMem != null && visuElemMem.Value != null && visuElemMem.Value is string)
            {
                toReturn = visuElemMem.Value as string;
            }
            return toReturn;
        }

            




        #endregion


        #region IAlarmTableComplexElementDelegate members
        /// <summary>
        /// Binds the element that all member-based getters read from; it must run before any of
        /// them.
        /// </summary>
        public void Initialize(IVisualElem visualElem)
        {
            _visuElem = visualElem;
        }

        #region IAlarmTableComplexElementDelegate implementation

        // Returns the lower priority border of data contained in this alarm table.
        public byte GetPriorityFrom()
        {
            // Defaults 0 here and 255 for the upper border, so an unconfigured table spans the
            // whole byte range.
            byte bytePriFrom = GetVisualElemMemberUSIntValue("AlarmConfiguration.PriorityFrom", (byte)0);
            
            return bytePriFrom;
        }

        // Returns the upper priority border of data contained in this alarm table.
        public byte GetPriorityTo()
        {
            byte bytePriTo = GetVisualElemMemberUSIntValue("AlarmConfiguration.PriorityTo", (byte)255);
           

            return bytePriTo;
        }

        // Returns the alarm groups data of this alarm table should be filtered to.
        // May return an unitialized value if no filter on the alarm groups shall
        // be applied.
        public string GetAlarmGroups()
        {
            // The null default lets callers tell "no group filter" apart from a configured empty
            // string.
            return GetVisualElemMemberSTRINGValue("AlarmConfiguration.AlarmGroups", null);
        }

        // Returns the alarm classes data of this alarm table should be filtered to.
        public string GetAlarmClasses()
        {
           // Unlike the group filter, a missing class filter yields the "__All" marker rather than
           // null.
           string stAlarmClasses = GetVisualElemMemberSTRINGValue("AlarmConfiguration.AlarmClasses", ALL_VALUE);

            return stAlarmClasses;
        }

        public string GetFilterCriterion()
        {
            // A missing criterion yields an empty string, never null.
            string stFilterCriterion = GetVisualElemMemberSTRINGValue("GeneralTableConfiguration.FilterCriterion", String.Empty);

            return stFilterCriterion;
        }

        public IMetaObjectStub GetApplication(Guid gdApplication, int iProjectHandle)
        {

            // Plain lookup in the object manager; it does not use the bound element.
            IMetaObjectStub moApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdApplication);

            return moApplication;
        }

        public string GetAllValue()
        {
            return ALL_VALUE;
        }

        public int GetMaximumNumberOfVisibleRows()
        {
            // Stays 0 when the row height is missing or not positive, which also avoids dividing
            // by zero.
            int iMaxVisibleRows = 0;

            short sRowHeight = GetVisualElemMemberIntValue("GeneralTableConfiguration.RowHeight", 0);

            if (0 < sRowHeight)
            {
                float fRowHeight = (float)sRowHeight;

                float fTableHeight = (float)GetVisualElemMemberIntValue("m_StaticPosition.iHeight", 0);

                // Example: table height 130 and row height 20 give 6.5, rounded up to 7 because a
                // partly shown row still counts.
                float fVisibleRows = fTableHeight / fRowHeight;

                iMaxVisibleRows = (int)Math.Ceiling((double)fVisibleRows);


                // exclude the header row
                if (GetVisualElemMemberBoolValue("GeneralTableConfiguration.ShowColumnHeader", false))
                {
                    // With the header shown, 7 becomes 6; a table height of 0 with the header
                    // shown gives -1.
                    iMaxVisibleRows--;
                }
            }

            return iMaxVisibleRows;
        }

        public string GetAlarmConfigurationContainingApplication()
        {
            // Returns the name of the application whose data the bound element relies on.
            string stApplicationName = AlarmTableComplexElementDelegate.ApplicationConfigurationEvaluator.GetDataContainingApplication(_visuElem);

            return stApplicationName;
        }
        #endregion

        /// <summary>
        /// Unlike the parameterless overload, this one returns the container as an object stub,
        /// resolved for the given visualization object.
        /// </summary>
        public IMetaObjectStub GetAlarmConfigurationContainingApplication(IMetaObject moVisu)
        {
            IMetaObjectStub moAppConfigurationContainer = AlarmTableComplexElementDelegate.ApplicationConfigurationEvaluator.GetDataContainingApplication(moVisu, _visuElem);

            return moAppConfigurationContainer;
        }

        #endregion

    }
}
