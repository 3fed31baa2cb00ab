/*
 * Wraps a comparison operator so it can sit in a combo box. The combo displays ToString, which
 * gives a symbol such as "<=", and selecting by value works because equality compares the wrapped
 * operator. AreaDetailView fills its operator lists with these adapters and passes the selected
 * one to its listener.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup
{
    public sealed class OperatorAdapter
    {
        private Operator _operator;
        /// <summary>
        /// Built once in the static constructor and only read afterwards; an operator missing from
        /// it falls back to its own ToString.
        /// </summary>
        private static Dictionary<Operator, string> s_htStringRepresentations;

        static OperatorAdapter()
        {
            s_htStringRepresentations = new Dictionary<Operator, string>();
            s_htStringRepresentations.Add(Operator.EqualTo, "=");
            s_htStringRepresentations.Add(Operator.NotEqualTo, "<>");
            s_htStringRepresentations.Add(Operator.LessThan, "<");
            s_htStringRepresentations.Add(Operator.LessThanOrEqualTo, "<=");
            s_htStringRepresentations.Add(Operator.GreaterThan, ">");
            s_htStringRepresentations.Add(Operator.GreaterThanOrEqualTo, ">=");
        }

        private OperatorAdapter(Operator op)
        {
            this._operator = op;
        }

        internal static OperatorAdapter CreateInstance(Operator op)
        {
            return new OperatorAdapter(op);
        }

        /// <summary>
        /// Returns null, not an empty array, for null input, and FillComboBox in AreaDetailView
        /// then leaves the combo empty.
        /// </summary>
        internal static OperatorAdapter[] CreateInstances(Operator[] operators)
        {
            OperatorAdapter[] instances = null;
            if (operators != null)
            {
                instances = new OperatorAdapter[operators.Length];
                for (int iCount = 0; iCount < operators.Length; iCount++)
                {
                    instances[iCount] = new OperatorAdapter(operators[iCount]);
                }
            }
            return instances;
        }

        internal Operator Operator
        {
            get { return this._operator; }
        }
        public override string ToString()
        {
            string stStringRepresentation = null;
            if (!s_htStringRepresentations.TryGetValue(this._operator, out stStringRepresentation))
            {
                stStringRepresentation = this._operator.ToString();
            }
            return stStringRepresentation;
        }
        /// <summary>
        /// Two separate adapters for the same operator compare equal, so setting a combo's
        /// SelectedItem to a freshly created adapter selects the matching entry. GetHashCode
        /// follows the same rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OperatorAdapter)
            {
                OperatorAdapter otherOperatorAdapter = (OperatorAdapter)obj;
                return (this._operator == otherOperatorAdapter._operator);
            }
            return false;
        }
        public override int GetHashCode()
        {
            return this._operator.GetHashCode();
        }
    }
}
