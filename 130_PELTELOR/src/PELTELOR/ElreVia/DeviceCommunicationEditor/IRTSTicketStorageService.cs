using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// A licence ticket kept for a runtime licence that is still to be activated (written here: no part
    /// held it; 025 creates <see cref="StoreTicket"/> by its TypeGuid and fills these two).
    /// </summary>
    public interface ISingleLicenseStoreTicket
    {
        string TicketId { get; set; }

        string ProductName { get; set; }
    }

    /// <summary>
    /// The store of licence tickets (<see cref="RTSTicketStorageService"/>, written here from its
    /// implementation and the calls of 025).
    /// </summary>
    public interface IRTSTicketStorageService
    {
        bool AddTicket(ISingleLicenseStoreTicket ticket);

        bool AddTicket(string stTicketId, string stProductName);

        bool AddTickets(IList<ISingleLicenseStoreTicket> tickets);
    }
}
