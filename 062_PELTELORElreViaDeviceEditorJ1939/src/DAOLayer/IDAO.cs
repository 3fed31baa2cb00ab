using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer
{
    /// <summary>
    /// Reads the parameter groups of a J1939 database (table PG; the signals of a group through PG_Signal).
    /// </summary>
    public interface IPGDAO
    {
        List<ParameterGroup> GetAllPGs();

        /// <summary>The groups whose PGN lies between the bounds (both inclusive).</summary>
        List<ParameterGroup> GetAllPGsByRange(uint uiPGNMin, uint uiPGNMax);

        /// <summary>The group of the PGN, null for none.</summary>
        ParameterGroup FindPGByPGN(uint PGN);

        /// <summary>Fills the signal lists of the groups.</summary>
        void LoadSignalRelations(List<ParameterGroup> list);

        void LoadSignalRelations(ParameterGroup PG);

        /// <summary>The groups whose PGN, name or description, or one of whose signals, matches the LIKE pattern.</summary>
        List<ParameterGroup> FindByText(string stSearchText);

        void Close();

        bool IsClosed();
    }

    /// <summary>
    /// Reads the signals of a J1939 database (table Signal; their groups and bit positions in PG_Signal).
    /// </summary>
    public interface ISignalDAO
    {
        List<Signal> GetAllSignals();

        /// <summary>The signal of the SPN, null for none.</summary>
        Signal FindSignalBySPN(uint SPN);

        /// <summary>The signals of the group, ordered by their bit position, each with its link to the group.</summary>
        List<Signal> FindSignalsByPGN(uint PGN);

        /// <summary>The signals whose SPN or name matches the LIKE pattern.</summary>
        List<Signal> FindByText(string stSearchText);

        void Close();

        bool IsClosed();
    }
}
