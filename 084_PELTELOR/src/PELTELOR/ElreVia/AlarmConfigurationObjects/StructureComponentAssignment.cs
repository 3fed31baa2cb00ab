/*
 * Describes one assignment to a structure component: a target text, a value expression text, a
 * type class and a mandatory flag. Only the value text is offered for text search. Cloning copies
 * the four fields into a new instance. ToString renders the assignment as "target := value
 * (type)", adding ", Mandatory" when the flag is set.
 */
using System;
using System.Text;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [StorageVersion("3.4.3.0")]
    [Core.Components.TypeGuid("{38C7A059-8D24-4913-ADDD-2907D6EFBE6F}")]
    internal sealed class StructureComponentAssignment : GenericObject2, IStructureComponentAssignment, ICloneable
    {
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("LValue")]
        string _stLValue;

        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("RValue")]
        string _stRValue;

        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("Type")]
        ElreVia.Core.LanguageModel.TypeClass _type;

        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("Mandatory")]
        bool _bMandatory;

        #region IStructureComponentAssignment Members

        public string LValue
        {
            get
            {
                return _stLValue;
            }
            set
            {
                _stLValue = value;
            }
        }

        public string RValue
        {
            get
            {
                return _stRValue;
            }
            set
            {
                _stRValue = value;
            }
        }

        public ElreVia.Core.LanguageModel.TypeClass Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public bool Mandatory
        {
            get
            {
                return _bMandatory;
            }
            set
            {
                _bMandatory = value;
            }
        }

        #endregion

        #region ILocalizedTextContainer Members

        /// <summary>
        /// Only RValue can be searched. When it is null or empty, an empty array is returned.
        /// </summary>
        public ElreVia.Core.Objects.SearchableTextBlock[] GetSearchableTextBlocks(EditorPosition tablePosition)
        {
            List<ElreVia.Core.Objects.SearchableTextBlock> result = new List<ElreVia.Core.Objects.SearchableTextBlock>();

            if (false == string.IsNullOrEmpty(_stRValue))
            {
                AlarmConfigurationChildObject.AddSearchableTextBlock(result, this._stRValue, tablePosition);
            }

            return result.ToArray();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The copy is made with the parameterless constructor plus the four assignment fields, so
        /// it carries nothing else over from this instance.
        /// </summary>
        public override object Clone()
        {
            return new StructureComponentAssignment()
            {
                _stLValue = _stLValue,
                _stRValue = _stRValue,
                _type = _type,
                _bMandatory = _bMandatory
            };
        }

        #endregion

        /// <summary>
        /// Example: LValue "x", RValue "5", not mandatory gives "x := 5 (T)", where T is the type's
        /// ToString text. An empty LValue prints "?". An empty RValue prints nothing, which leaves
        /// two spaces before the parenthesis.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            if (string.IsNullOrEmpty(_stLValue))
            {
                result.Append("?");
            }
            else
            {
                result.Append(_stLValue); 
            }
            
            result.Append(" := ");
            if (false == string.IsNullOrEmpty(_stRValue))
            {
                result.Append(_stRValue);
            }
            result.Append(" (").Append(_type);
            if (_bMandatory)
            {
                result.Append(", Mandatory");
            }
            result.Append(")");

            return result.ToString();
        }
    }
}
