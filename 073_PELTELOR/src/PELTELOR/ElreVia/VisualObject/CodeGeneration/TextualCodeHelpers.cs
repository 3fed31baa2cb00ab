// The textual code builders the visualization code generation uses (variables, declarations, statements,
// function blocks and methods as structured text); the classes were missing from the source.
// (Session 6: declared; their members follow from the callers.)
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    public class VarInfo
    {
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        /// <summary>Adds the attribute {attribute 'attr' := 'attrValue'}; a key added again replaces its value.</summary>
        public virtual void AddAttribute(string attr, string attrValue)
        {
            if (attr == null)
                throw new ArgumentNullException("attr");
            int i = _attributes.FindIndex(kv => kv.Key == attr);
            if (i >= 0)
                _attributes[i] = new KeyValuePair<string, string>(attr, attrValue);
            else
                _attributes.Add(new KeyValuePair<string, string>(attr, attrValue));
        }

        /// <summary>The value of the attribute, null where it is not set.</summary>
        public virtual string GetAttributeValue(string attr)
        {
            foreach (KeyValuePair<string, string> kv in _attributes)
                if (kv.Key == attr)
                    return kv.Value;
            return null;
        }

        /// <summary>The attributes in the order they were added.</summary>
        public virtual IEnumerable<KeyValuePair<string, string>> AttributesEnumeration
        {
            get { return _attributes; }
        }
    }

    public class VarInfoList
    {
    }

    public class Statement
    {
    }

    public class StatementList
    {
    }

    public class DeclarationHelper
    {
    }

    public class MethodHelper
    {
    }

    public class FbHelper
    {
    }

    public class ForHelper
    {
    }

    public class UniqueIdentifierGenerator
    {
    }

    public class AttributeCollection
    {
    }
}
