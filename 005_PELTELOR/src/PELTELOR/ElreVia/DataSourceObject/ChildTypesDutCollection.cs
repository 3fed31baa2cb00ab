using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// The structures and enumerations that a data source's selection needs: one structure per
    /// selected parent item and per structured type, with a member for each child that has a
    /// type, and one enumeration per enumeration type with its values.
    /// </summary>
    internal class ChildTypesDutCollection
    {
        private class DutDeclaration
        {
            public string Name;
            public bool IsEnum;
            public Guid LanguageModelGuid;
            public readonly List<KeyValuePair<string, string>> Members = new List<KeyValuePair<string, string>>();
        }

        private readonly List<DutDeclaration> _duts = new List<DutDeclaration>();
        private readonly Dictionary<string, DutDeclaration> _byName = new Dictionary<string, DutDeclaration>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A structure named stType for the item; a root item without a type is named after the
        /// object. Each child with a type becomes a member of that type. A name declared before
        /// is not declared again.
        /// </summary>
        public void CreateDut(IDataSourceItem item, ICompileNameInfoProvider names, bool bRoot, string stType,
            IMetaObject metaObject, ArrayList childTypes, string stObjectName, IDataSourceItem sentinel)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            string stName = stType;
            if (string.IsNullOrEmpty(stName))
            {
                if (!bRoot)
                    return;
                stName = names.Get2ndLevelName(stObjectName, item.Name, false);
            }
            if (_byName.ContainsKey(stName))
                return;
            DutDeclaration dut = new DutDeclaration { Name = stName, IsEnum = false, LanguageModelGuid = names.GetLanguageModelGuid(stName) };
            foreach (IDataSourceItem child in item.GetItems())
            {
                if (!string.IsNullOrEmpty(child.Type))
                    dut.Members.Add(new KeyValuePair<string, string>(child.Name, child.Type));
            }
            _byName.Add(stName, dut);
            _duts.Add(dut);
        }

        /// <summary>An enumeration named stType with the names of the type's children.</summary>
        public void CreateEnum(SymbolTypeItem type, ICompileNameInfoProvider names, string stType,
            IMetaObject metaObject, ArrayList childTypes, string stObjectName)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (string.IsNullOrEmpty(stType) || _byName.ContainsKey(stType))
                return;
            DutDeclaration dut = new DutDeclaration { Name = stType, IsEnum = true, LanguageModelGuid = names.GetLanguageModelGuid(stType) };
            foreach (IDataSourceItem child in type.GetItems())
                dut.Members.Add(new KeyValuePair<string, string>(child.Name, null));
            _byName.Add(stType, dut);
            _duts.Add(dut);
        }

        /// <summary>The declarations as data-type elements of a textual language model.</summary>
        public string AllDutDeclarationsLmm(string stMessageGuidPragma)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                foreach (DutDeclaration dut in _duts)
                {
                    writer.WriteStartElement("data-type");
                    writer.WriteAttributeString("id", XmlConvert.ToString(dut.LanguageModelGuid));
                    writer.WriteAttributeString("name", dut.Name);
                    writer.WriteElementString("interface", stMessageGuidPragma + Declaration(dut));
                    writer.WriteEndElement();
                }
            }
            return sb.ToString();
        }

        private static string Declaration(DutDeclaration dut)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("TYPE {0} :\r\n", dut.Name);
            if (dut.IsEnum)
            {
                List<string> values = new List<string>();
                foreach (KeyValuePair<string, string> member in dut.Members)
                    values.Add(member.Key);
                sb.AppendFormat("({0});\r\n", string.Join(", ", values.ToArray()));
            }
            else
            {
                sb.Append("STRUCT\r\n");
                foreach (KeyValuePair<string, string> member in dut.Members)
                    sb.AppendFormat("\t{0} : {1};\r\n", member.Key, member.Value);
                sb.Append("END_STRUCT\r\n");
            }
            sb.Append("END_TYPE\r\n");
            return sb.ToString();
        }

        /// <summary>The declarations for the structured language model, their messages going to the object.</summary>
        public IEnumerable<BasePOU> AllDUTDeclarations(LanguageModelContainer lmContainer, Guid objectGuid)
        {
            List<BasePOU> result = new List<BasePOU>();
            foreach (DutDeclaration dut in _duts)
            {
                TypeBase type;
                if (dut.IsEnum)
                    type = new ENUM(dut.Name, dut.LanguageModelGuid);
                else
                    type = new DUT(dut.Name, dut.LanguageModelGuid);
                foreach (KeyValuePair<string, string> member in dut.Members)
                    type.DeclareVariable(new CodeGeneration.Variable(member.Key, member.Value, VarFlag.StructMemberVar));
                type.MessageGuid = objectGuid;
                result.Add(type);
            }
            return result;
        }
    }
}
