/*
 * Turns a module connector's startup IDN lists into IDNITEM rows and back. Load reads the phase's
 * host parameter from the connector given to the constructor, removes the IEC string quoting and
 * splits entries on ';' and fields on '|'. Save is static: it joins the rows the same way, quotes
 * the result and writes it to the connector passed in. The phase wrappers only choose the
 * parameter id and, for a new parameter, its name.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Reads and writes the startup IDNs of a module connector. Each phase (CP2, CP3, CP4) is kept in
    /// one STRING host parameter of the connector (Sercos3Constants.SERCOS_PARAMETERS_PHASE2..4), one
    /// entry an IDN: "IDN|value|abort if error (0/1)|goto if error|name", entries separated by ';'.
    /// A parameter the device description lacks is added on the first save.
    /// </summary>
    internal class Sercos3ConfigHelper
    {
        private IConnector _connector;

        public Sercos3ConfigHelper(IConnector connector)
        {
            _connector = connector;
        }

        public ArrayList GetParametersPhase2() { return Load(Sercos3Constants.SERCOS_PARAMETERS_PHASE2); }
        public ArrayList GetParametersPhase3() { return Load(Sercos3Constants.SERCOS_PARAMETERS_PHASE3); }
        public ArrayList GetParametersPhase4() { return Load(Sercos3Constants.SERCOS_PARAMETERS_PHASE4); }

        public void SaveParametersPhase2(IConnector connector, ArrayList items) { Save(connector, Sercos3Constants.SERCOS_PARAMETERS_PHASE2, "CP2", items); }
        public void SaveParametersPhase3(IConnector connector, ArrayList items) { Save(connector, Sercos3Constants.SERCOS_PARAMETERS_PHASE3, "CP3", items); }
        public void SaveParametersPhase4(IConnector connector, ArrayList items) { Save(connector, Sercos3Constants.SERCOS_PARAMETERS_PHASE4, "CP4", items); }

        /// <summary>The IDNs of the device's object directory. The connector brings none.</summary>
        public ArrayList GetAvailableIDN()
        {
            return new ArrayList();
        }

        private ArrayList Load(long lParameterId)
        {
            ArrayList items = new ArrayList();
            // A null connector or a missing parameter gives an empty list, so the phase simply has
            // no IDNs yet.
            if (_connector == null || !_connector.HostParameterSet.Contains(lParameterId))
                return items;
            string stList = FromIecString(_connector.HostParameterSet.GetParameter(lParameterId).Value);
            foreach (string stEntry in stList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = stEntry.Split('|');
                EIDN eidn = EIDN.Parse(fields[0]);
                if (eidn == null)
                    continue;
                IDNITEM item = new IDNITEM();
                item.EIDN = eidn;
                // Lines count only the kept entries, so an entry whose IDN does not parse leaves
                // no gap: the kept rows are numbered 1, 2, 3.
                item.uiLine = (uint)(items.Count + 1);
                item.stValue = fields.Length > 1 ? fields[1] : string.Empty;
                item.bAbortIfError = fields.Length > 2 && fields[2] == "1";
                // A missing goto field leaves iGotoIfError as a new IDNITEM has it; one that does
                // not parse becomes 0, since TryParse clears its out value on failure.
                if (fields.Length > 3)
                    int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out item.iGotoIfError);
                item.stName = fields.Length > 4 ? fields[4] : string.Empty;
                items.Add(item);
            }
            return items;
        }

        private static void Save(IConnector connector, long lParameterId, string stName, ArrayList items)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IDNITEM item in items)
            {
                if (sb.Length > 0)
                    sb.Append(';');
                // Every row writes all five fields, e.g. '<idn>|5|1|0|N' for value 5, abort on,
                // goto 0 and name N.
                sb.Append(item.EIDN).Append('|').Append(item.stValue).Append('|').Append(item.bAbortIfError ? "1" : "0")
                    .Append('|').Append(item.iGotoIfError.ToString(CultureInfo.InvariantCulture)).Append('|').Append(item.stName);
            }
            IParameterSet parameters = connector.HostParameterSet;
            // Only a missing parameter is created, as a STRING named CP2, CP3 or CP4; an existing
            // one keeps its definition.
            IParameter parameter = parameters.Contains(lParameterId) ? parameters.GetParameter(lParameterId)
                : parameters.AddParameter(lParameterId, stName, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "std:STRING");
            parameter.Value = ToIecString(sb.ToString());
        }

        private static string ToIecString(string st)
        {
            // Doubles '$' before escaping quotes so the added '$' is not doubled again: it's $5
            // becomes 'it$'s $$5'.
            return "'" + st.Replace("$", "$$").Replace("'", "$'") + "'";
        }

        private static string FromIecString(string st)
        {
            if (string.IsNullOrEmpty(st))
                return string.Empty;
            if (st.Length >= 2 && st[0] == '\'' && st[st.Length - 1] == '\'')
                st = st.Substring(1, st.Length - 2);
            // Undoes '$'' before '$$', turning 'it$'s $$5' back into it's $5; the outer quotes
            // come off only when both ends have one.
            return st.Replace("$'", "'").Replace("$$", "$");
        }
    }
}
