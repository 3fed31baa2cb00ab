/*
 * Holds the settings of one saved favourite. The favourites dialog turns each instance into a root
 * row and turns each description pair into a child row beneath it. The dialog hands the list back,
 * in the user's order, through GetFavorites.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// One saved favourite: the identifier shown in the list, key/value description pairs, tracking
    /// mode, gateway ID and Elrevia address. Mode defaults to NodeAddress and Gateway to
    /// Guid.Empty.
    /// </summary>
    internal class FavoriteData
    {
        Guid _guidGateway = Guid.Empty;
        string _stElreviaAddress = String.Empty;
        string _stIdentifier = string.Empty;
        List<Tuple<string,string>> _descriptions = new List<Tuple<string,string>>();
        DeviceTrackingMode _mode = DeviceTrackingMode.NodeAddress;

        /// <summary>
        /// The descriptions list is stored by reference, so changes the caller later makes to that
        /// list also show up here.
        /// </summary>
        internal FavoriteData(string stIdentifier, List<Tuple<string, string>> descriptions, DeviceTrackingMode addDeviceMode, Guid guidGateway, string stElreviaAddress)
        {
            this._stIdentifier = stIdentifier;
            this._descriptions = descriptions;
            this._mode = addDeviceMode;
            this._guidGateway = guidGateway;
            this._stElreviaAddress = stElreviaAddress;
        }

        /// <summary>
        /// This constructor leaves the descriptions as an empty list and the gateway as Guid.Empty.
        /// </summary>
        internal FavoriteData(string stIdentifier, DeviceTrackingMode addDeviceMode, string stElreviaAddress)
        {
            this._stIdentifier = stIdentifier;
            this._mode = addDeviceMode;
            this._stElreviaAddress = stElreviaAddress;
        }
        
        public Guid Gateway
        {
            get { return this._guidGateway; }
            set { this._guidGateway = value; }
        }

        public string ElreviaAddress
        {
            get { return this._stElreviaAddress; }
            set { this._stElreviaAddress = value; }
        }
        
        public string Identifier
        {
            get { return this._stIdentifier; }
            set { this._stIdentifier = value; }
        }

        /// <summary>
        /// The dialog's model builds one child row per pair, with Item1 in the identifier column
        /// and Item2 in the description column.
        /// </summary>
        public List<Tuple<string,string>> Descriptions
        {
            get { return this._descriptions; }
            set { this._descriptions = value; }
        }
       
        public DeviceTrackingMode AddDeviceMode
        {
            get { return this._mode; }
            set { this._mode = value; }
        }

        /// <summary>
        /// List boxes and debug views show the identifier text.
        /// </summary>
        public override string ToString()
        {
            return Identifier;
        }
    }
}
