/*
 * Wraps a type plus an optional list of embedded types as a value key whose equality and hash both
 * come from one string form, so two instances naming the same types compare equal.
 */
using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare
{
    class ObjectType
    {
        private Type _objectType;
        private Type[] _embeddedObjectTypes;
        
        internal ObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            _objectType = objectType;
            _embeddedObjectTypes = embeddedObjectTypes;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

			if (this.GetType() != obj.GetType())
				return false;

            // Comparing string forms means types with the same FullName from different assemblies
            // count as equal.
            return obj.GetType() == this.GetType() && this.ToString() == obj.ToString();
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// For type A.B with embedded C.D and E.F this yields "A.B (C.D, E.F)"; a null array yields
        /// just "A.B", while an empty array yields "A.B ()", so those two are different keys.
        /// </summary>
        public override string ToString()
        {
            LStringBuilder s = new LStringBuilder();
            s.Append(_objectType.FullName);

            if (_embeddedObjectTypes != null)
            {
                s.Append(" (");
                bool first = true;
                foreach (Type t in _embeddedObjectTypes)
                {
                    if (first)
                        first = false;
                    else
                        s.Append(", ");
                    s.Append(t.FullName);
                }
                s.Append(")");
            }

            return s.ToString();
        }
    }
}
