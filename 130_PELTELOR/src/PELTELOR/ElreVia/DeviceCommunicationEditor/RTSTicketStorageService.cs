/*
 * Keeps license store tickets in the list held by OptionsHelper.TicketStorage, and defines the
 * serializable ticket object that is kept there. Each change reads the whole list from
 * OptionsHelper, changes it in memory, and assigns it back through the setter. StoreTicket holds
 * an id and a product name. Its ToString shows a well-formed id as it is and passes any other id
 * through the dashed ticket mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    [TypeGuid("{B2FFC8F9-F2C7-46FD-B08F-A74697E05F1C}")]
    class RTSTicketStorageService : IRTSTicketStorageService, IDisposable
    {
        #region IRTSTicketStorageService Members

        /// <summary>
        /// Returns false instead of throwing when reading, adding or storing fails. No check is
        /// made for duplicate tickets.
        /// </summary>
        public bool AddTicket(ISingleLicenseStoreTicket ticket)
        {
            bool bRes = true;
            try
            {
                IList<ISingleLicenseStoreTicket> tickets = OptionsHelper.TicketStorage;
                tickets.Add(ticket);
                // The list is assigned back so that the change is stored through OptionsHelper and
                // does not stay in a local list only.
                OptionsHelper.TicketStorage = tickets;
            }
            catch (System.Exception)
            {
                bRes = false;
            }
            return bRes;
        }

        public bool AddTicket(string stTicketId, string stProductName)
        {
            StoreTicket newTicket = new StoreTicket(stTicketId, stProductName);
            return AddTicket(newTicket);
        }

        /// <summary>
        /// The setter runs only after every ticket has been added. If an add throws, the method
        /// returns false before anything is assigned back.
        /// </summary>
        public bool AddTickets(IList<ISingleLicenseStoreTicket> tickets)
        {
            bool bRes = true;
            try
            {
                IList<ISingleLicenseStoreTicket> existingTickets = OptionsHelper.TicketStorage;
                foreach (ISingleLicenseStoreTicket ticket in tickets)
                {
                    existingTickets.Add(ticket);
                }
                OptionsHelper.TicketStorage = existingTickets;
            }
            catch (System.Exception)
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Matches against the masked form of each stored id, so stTicketId must be given in dashed
        /// form. For example, a stored "ABCDEABCDEABCDEABCDEABCDE" is found with
        /// "ABCDE-ABCDE-ABCDE-ABCDE-ABCDE". Only the first match is removed. When there is no
        /// match, nothing is stored. Exceptions are not caught here.
        /// </summary>
        internal static void DeleteTicket(string stTicketId)
        {
            IList<ISingleLicenseStoreTicket> existingTickets = OptionsHelper.TicketStorage;
            ISingleLicenseStoreTicket existing = existingTickets.FirstOrDefault(p => p.TicketId.FormatWithMask(Extensions.TICKET_MASK_STRING) == stTicketId);
            if (existing != null)
            {
                existingTickets.Remove(existing);
                OptionsHelper.TicketStorage = existingTickets;
            }
        }
        
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

    }

    /// <summary>
    /// Both fields are serialized under the names TicketId and ProductName and are cloned when the
    /// object is duplicated.
    /// </summary>
    [StorageVersion("3.5.4.0")]
    [TypeGuid("{99253A1F-7215-4A75-9048-93258ACBBC9E}")]
    class StoreTicket : GenericObject2, ISingleLicenseStoreTicket, ICloneable
    {
        // member variables



        [StorageVersion("3.5.4.0")]
        [DefaultSerialization("TicketId")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        string _stTicketId;

        [DefaultSerialization("ProductName")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.5.4.0")]
        string _stProductName;

        // constructors
        public StoreTicket()
        {
        }

        /// <summary>
        /// The id is stored as it is given. Masking is applied only when the ticket is displayed or
        /// looked up.
        /// </summary>
        public StoreTicket(string stTicketId, string stProductName)
        {
            _stTicketId = stTicketId;
            _stProductName = stProductName;
        }

        // properties

        #region ISingleLicenseStoreTicket Members
        public string TicketId
        {
            get
            {
                return _stTicketId;
            }
            set
            {
                _stTicketId = value;
            }
        }

        public string ProductName
        {
            get
            {
                return _stProductName;
            }
            set
            {
                _stProductName = value;
            }
        }

        #endregion

        // implementation
        public override string ToString()
        {
            // A 25-character id with no dashes fails this check and is shown masked, as
            // "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY (product)". A null id throws.
            if (IsValidTicketId(_stTicketId))
            {
                return string.Format(_stTicketId + " ({0})", _stProductName);
            }
            else
            {
                return string.Format(_stTicketId.FormatWithMask(Extensions.TICKET_MASK_STRING) + " ({0})", _stProductName);
            }
        }

        /// <summary>
        /// True only for exactly 29 characters: five groups of five letters or digits, with '-' at
        /// indexes 5, 11, 17 and 23. The id must not be null.
        /// </summary>
        internal static bool IsValidTicketId(string stTicketId)
        {
            return (stTicketId.Length == 29 &&
                    Char.IsLetterOrDigit(stTicketId[0]) &&
                    Char.IsLetterOrDigit(stTicketId[1]) &&
                    Char.IsLetterOrDigit(stTicketId[2]) &&
                    Char.IsLetterOrDigit(stTicketId[3]) &&
                    Char.IsLetterOrDigit(stTicketId[4]) &&
                    stTicketId[5] == '-' &&

                    Char.IsLetterOrDigit(stTicketId[6]) &&
                    Char.IsLetterOrDigit(stTicketId[7]) &&
                    Char.IsLetterOrDigit(stTicketId[8]) &&
                    Char.IsLetterOrDigit(stTicketId[9]) &&
                    Char.IsLetterOrDigit(stTicketId[10]) &&
                    stTicketId[11] == '-' &&

                    Char.IsLetterOrDigit(stTicketId[12]) &&
                    Char.IsLetterOrDigit(stTicketId[13]) &&
                    Char.IsLetterOrDigit(stTicketId[14]) &&
                    Char.IsLetterOrDigit(stTicketId[15]) &&
                    Char.IsLetterOrDigit(stTicketId[16]) &&
                    stTicketId[17] == '-' &&

                    Char.IsLetterOrDigit(stTicketId[18]) &&
                    Char.IsLetterOrDigit(stTicketId[19]) &&
                    Char.IsLetterOrDigit(stTicketId[20]) &&
                    Char.IsLetterOrDigit(stTicketId[21]) &&
                    Char.IsLetterOrDigit(stTicketId[22]) &&
                    stTicketId[23] == '-' &&

                    Char.IsLetterOrDigit(stTicketId[24]) &&
                    Char.IsLetterOrDigit(stTicketId[25]) &&
                    Char.IsLetterOrDigit(stTicketId[26]) &&
                    Char.IsLetterOrDigit(stTicketId[27]) &&
                    Char.IsLetterOrDigit(stTicketId[28]));
        }
    }
}
